/*
 * Easing directions: at the start, at the end, or at both ends.
 */
namespace Paris.System.Helper;

public enum EasingDirection
{
	In,
	Out,
	InOut,
}
