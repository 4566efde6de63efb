/*
 * Fixed ids of special playfield tiles. The values skip numbers, so they are not contiguous.
 */
namespace CalteRia.Physic;

public enum TileIds
{
	Empty = 0,
	SolidBox = 2,
	SolidWall = 5,
	Fallthrough = 9,
	Quicksand = 10,
	ConveyorLeft = 11,
	ConveyorRight = 12
}
