/*
 * Whether an input action is digital or analog.
 */
namespace Paris.System.Input;

public enum ActionType
{
	Digital,
	Analog
}
