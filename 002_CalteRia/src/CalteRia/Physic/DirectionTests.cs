/*
 * Sides to test for collision, as bit flags. All sets every non-sign bit.
 */
using System;

namespace CalteRia.Physic;

[Flags]
public enum DirectionTests
{
	All = 0x7FFF_FFFF,
	Left = 0b0001,
	Right = 0b0010,
	Ceiling = 0b0100,
	Floor = 0b1000
}
