/*
 * Bit values choosing which player info to sync; All is int.MaxValue, which sets every non-sign
 * bit.
 */
namespace Paris.Game.System.Network.Packets;

public enum PlayerInfoToUpdate
{
    EnemiesDefeated = 2,
    Score = 4,
    ComboPoints = 8,
    All = 2147483647,
}
