/*
 * Movement enums; each Count equals the number of named values before it.
 */
namespace Paris.Game.Actor.Movement;

public enum AttackDelayGroup
{
    FootWhip = 0,
    Count = 1,
}

public enum WanderSpotHeight
{
    Top = 0,
    Middle = 1,
    Bottom = 2,
    Count = 3,
}

public enum WanderSpotSide
{
    Left = 0,
    Right = 1,
    Count = 2,
}
