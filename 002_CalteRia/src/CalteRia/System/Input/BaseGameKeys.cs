namespace CalteRia.System.Input;

// This can be anything that the game wants to refer to. Avoid specific gamepad and keyboard inputs
// and instead use more generic names related to what the button does. 
// Can be tied to buttons in the new input system
public enum BaseGameKeys
{
	// Menu
	MenuUp,
	MenuLeft,
	MenuDown,
	MenuRight,

	// Gameplay - movement, attack, duct, etc.
	MoveUp,
	MoveLeft,
	MoveDown,
	MoveRight,

	/// <summary>
	/// Keep Count after the last built-in key. Game-specific keys start at Custom.
	/// </summary>
	Count,
	Custom = Count, // First index for custom enum entries.
}
