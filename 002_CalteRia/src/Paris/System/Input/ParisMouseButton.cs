/*
 * Five mouse buttons. Count equals 5 and is hidden from property grids.
 */
using System.ComponentModel;

namespace Paris.System.Input;

public enum ParisMouseButton
{
	Left,
	Middle,
	Right,
	X1,
	X2,
	[Browsable(false)]
	Count
}
