using System.ComponentModel;

namespace Paris.System.Input;

public enum ParisVirtualButton
{
	// Platform agnostic buttons used for reusability
	JumpAttack,            // Button was melded the old way. 
	Jump,
	Attack,                // Button was not melded the old way. 
	SpecialAttack,
	Backflip,
	CheerUpRevive,         // Button was not melded the old way. 
	Taunt,

	// DPad buttons, must be ordered UP, Down, Left, Right
	DPadUp,
	DPadDown,
	DPadLeft,
	DPadRight,

	// Left analog stick buttons, must be ordered UP, Down, Left, Right
	StickUp,
	StickDown,
	StickLeft,
	StickRight,

	/// <summary>
	/// Count is 17: seven actions, two four-way groups and these two combined entries.
	/// </summary>
	DPad,
	Stick,

	[Browsable(false)]
	Count
}
