/*
 * Unlock kinds per power level; None is 0 in each.
 */
namespace Paris.Game.System.Progression;

public enum BonusPowerLevelUnlockType
{
    None = 0,
    SpecialAttackAir = 1,
    SpecialAttackDodge = 2,
    RadicalMode = 3,
}

public enum PowerLevelUnlockType
{
    None = 0,
    ExtraNP = 1,
    ExtraHP = 2,
    ExtraLife = 3,
    CharacterUnlock = 4,
}

/// <summary>
/// Values 0 to 3 match PowerLevelUnlockType, but 4 is DimensionSkip here and CharacterUnlock there.
/// </summary>
public enum SurvivalPowerLevelUnlockType
{
    None = 0,
    ExtraNP = 1,
    ExtraHP = 2,
    ExtraLife = 3,
    DimensionSkip = 4,
    PaletteUnlock = 5,
}
