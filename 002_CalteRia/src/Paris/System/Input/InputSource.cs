namespace Paris.System.Input;

/// <summary>
/// Defines the type of input source for game controls
/// </summary>
public enum InputSource
{
	GamepadButton,
	GamepadAxis,
	Keyboard,
	MouseButton,
	Touch,
	/// <summary>
	/// None is last, not zero, so an unset source is GamepadButton.
	/// </summary>
	None
}
