/*
 * Collision categories as single bits, so one mask can test several at once. ALL covers the low
 * sixteen bits, more than the eleven categories defined.
 */
using System;

namespace CalteRia.Physic;

[Flags]
public enum CollisionFlag
{
	PLAYFIELD     = 0b0000000000000001,
	PLAYER        = 0b0000000000000010,
	ENEMY         = 0b0000000000000100,
	PROJECTILE    = 0b0000000000001000,
	TRIGGER       = 0b0000000000010000,
	PICKUP        = 0b0000000000100000,
	LADDER        = 0b0000000001000000,
	BREAKABLE     = 0b0000000010000000,
	HOOKABLE      = 0b0000000100000000,
	FAKE_TILE     = 0b0000001000000000,
	CAMERA        = 0b0000010000000000,
	// Masks
	NONE          = 0,
	ALL           = 0xFFFF,
}
