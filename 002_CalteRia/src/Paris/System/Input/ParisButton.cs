using System.ComponentModel;

namespace Paris.System.Input;

public enum ParisButton
{
	// Version of ControlButtons with normalized buttons
	A,
	B,
	X,
	Y,
	Start,
	Back,
	LeftShoulder,
	RightShoulder,
	LeftTrigger,
	RightTrigger,
	LeftStickClick,
	RightStickClick,
	BigButton,

	// Special buttons for analog sticks
	LeftStickUp,
	LeftStickDown,
	LeftStickLeft,
	LeftStickRight,
	RightStickUp,
	RightStickDown,
	RightStickLeft,
	RightStickRight,

	DPadUp,
	DPadDown,
	DPadLeft,
	DPadRight,

	DPad,
	LeftStick,
	RightStick,

	/// <summary>
	/// Count is 28. Custom shares that value, so game buttons start right after RightStick.
	/// </summary>
	[Browsable(false)]
	Count,
	Custom = Count, // First index for custom enum entries.
}
