/*
 * Two orientations for 3D playfield rendering, with Count equal to 2.
 */
namespace CalteRia.Graphics.Playfield;

public enum RenderOrientation3D
{
	Upright,
	Flat,
	Count
}
