/*
 * Grid pathfinding contracts. An IPathFinder searches a byte grid between two points, tuned by
 * heuristic, diagonal, tie-break and search-limit settings, and returns a list of nodes. A debug
 * event reports cells with their node type and costs.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Paris.Game.System.Pathfinding;

/// <summary>
/// Numbering starts at 1, so default(HeuristicFormula) is not a named formula.
/// </summary>
public enum HeuristicFormula
{
    Manhattan = 1,
    MaxDXDY = 2,
    DiagonalShortCut = 3,
    Euclidean = 4,
    EuclideanNoSQR = 5,
    Custom1 = 6,
}

internal interface IPathFinder
{
    event PathFinderDebugHandler PathFinderDebug;

    byte[,] Grid { get; }

    bool Stopped { get; }

    HeuristicFormula Formula { get; set; }

    bool Diagonals { get; set; }

    bool HeavyDiagonals { get; set; }

    int HeuristicEstimate { get; set; }

    bool PunishChangeDirection { get; set; }

    bool TieBreaker { get; set; }

    int SearchLimit { get; set; }

    bool DebugProgress { get; set; }

    bool DebugFoundPath { get; set; }

    void FindPathStop();

    List<PathFinderNode> FindPath(Point start, Point end);
}

public interface IPriorityQueue<T>
{
    int Push(T item);

    T Pop();

    T Peek();

    void Update(int i);
}

public delegate void PathFinderDebugHandler(int fromX, int fromY, int x, int y, PathFinderNodeType type, int totalCost, int cost);

public struct PathFinderNode
{
    public int F;
    public int G;
    public int H;
    public int X;
    public int Y;
    public int PX;
    public int PY;
}

/// <summary>
/// Powers of two from 1 to 32, so values combine bitwise even without a Flags attribute.
/// </summary>
public enum PathFinderNodeType
{
    Start = 1,
    End = 2,
    Open = 4,
    Close = 8,
    Current = 16,
    Path = 32,
}
