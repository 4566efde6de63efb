namespace Paris.System.Input;

public enum MenuAction
{
	Accept,
	Cancel,
	Pause,
	Start,
	Back,
	X,
	Y,
	Move, // 2-way analog control, not a dpad
	PageLeft,  // might not be used
	PageRight,
	/// <summary>
	/// Count is ten, the number of actions before it.
	/// </summary>
	Count
}
