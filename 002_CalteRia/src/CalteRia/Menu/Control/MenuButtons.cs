/*
 * Menu buttons as bit flags, so one value can combine several. All sets every bit below the sign
 * bit, and None sets none.
 */
using System;

namespace CalteRia.Menu.Control;

[Flags]
public enum MenuButtons
{
	Accept         = 0b0000_0001,
	MenuActionX    = 0b0000_0010,
	MenuActionY    = 0b0000_0100,
	Back           = 0b0000_1000,
	RS             = 0b0001_0000,
	Cancel         = 0b0010_0000,
	MenuActionLB   = 0b0100_0000,
	MenuActionRB   = 0b1000_0000,
	/// <summary>
	/// The hex values continue the single-bit sequence past the first byte.
	/// </summary>
	MenuPause      = 0x100,
	MenuStart      = 0x200,
	All            = 0x7FFF_FFFF,
	None           = 0
}
