/*
 * Axis that an auto-scroll transition runs along; Horizontal is 0, the default.
 */
namespace Paris.Game.Actor.Camera;

public enum AutoScrollTransitionAxis
{
    Horizontal = 0,
    Vertical = 1,
}
