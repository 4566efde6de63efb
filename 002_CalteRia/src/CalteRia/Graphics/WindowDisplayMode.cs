/*
 * Three ways the game window can occupy the screen.
 */
namespace CalteRia.Graphics;

public enum WindowDisplayMode
{
	Windowed,
	BorderlessFullscreen,
	ExclusiveFullscreen
}
