/*
 * Controller rumble strengths from light to big, with None last.
 */
namespace Paris.System.Input;

public enum RumbleLevel
{
	Light,
	Mid,
	Big,
	None
}
