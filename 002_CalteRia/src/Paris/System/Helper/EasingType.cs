/*
 * Shapes of easing curves, from step and linear to bounce.
 */
namespace Paris.System.Helper;

public enum EasingType
{
	Step,
	Linear,
	Sine,
	Quadratic,
	Cubic,
	Quartic,
	Quintic,
	Elastic,
	Back,
	Bounce
}
