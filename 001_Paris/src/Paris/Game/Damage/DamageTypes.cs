/*
 * Attack target filters and damage kinds.
 */
namespace Paris.Game.Damage;

/// <summary>
/// NotSet is 3, not 0, so a default-initialized value means PlayersAndEnemies.
/// </summary>
public enum AttackTargetType
{
    PlayersAndEnemies = 0,
    Enemies = 1,
    Players = 2,
    NotSet = 3,
}

public enum DamageType
{
    Normal = 0,
    Burn = 1,
    Freeze = 2,
    Electric = 3,
    Squished = 4,
    Spinning = 5,
    Hole = 6,
    RatKingGrab = 7,
    Dizzy = 8,
    Slip = 9,
    PokeTrigger = 10,
    PokeDamage = 11,
    Stomach = 12,
    NoKO = 13,
    NoKOGrabAntic = 14,
    ParadoxCrystalFreeze = 15,
}
