/*
 * Balloon update codes; End and Winner are negative, so they fall outside Start to CountDownMax (0
 * to 4).
 */
namespace Paris.Game.Actor.ExoticGameplay;

public enum BalloonUpdate
{
    Start = 0,
    CountDownMax = 4,
    End = -1,
    Winner = -100,
}
