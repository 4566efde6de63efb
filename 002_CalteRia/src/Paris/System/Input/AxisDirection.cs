/*
 * Sign of an input axis direction: positive or negative.
 */
namespace Paris.System.Input;

public enum AxisDirection
{
	Positive,
	Negative
}
