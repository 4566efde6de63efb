using CalteRia;

namespace Paris.Game.System.Pathfinding;

/// <summary>
/// Scene object for the level's pathfinding. It has no data of its own: the level files store
/// only what the ParisObject handler writes (PathfindingManagerReadWriter adds no bytes).
/// </summary>
public class PathfindingManager : ParisObject
{
}
