/*
 * Four input directions, with Count equal to 4.
 */
namespace Paris.System.Input;

public enum InputDirection
{
	Up,
	Down,
	Left,
	Right,
	Count
}
