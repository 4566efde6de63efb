/*
 * Input sources. Six controllers span ControllerMin to ControllerMax, 0 to 5, followed by
 * keyboard, touch, network and debug.
 */
namespace Paris.System.Input;

public enum ParisInputType
{
	ControllerMin = Controller1,
	Controller1 = 0,
	Controller2,
	Controller3,
	Controller4,
	Controller5,
	Controller6,
	ControllerMax = Controller6,

	Keyboard,
	Touch,
	Network,
	Debug,

	/// <summary>
	/// Max and All both equal 10, and the entries after them continue from 11.
	/// </summary>
	Max,
	All = Max,
	None,
	Custom,

	// Used for the legacy input system
	CustomPlatformControllers
}
