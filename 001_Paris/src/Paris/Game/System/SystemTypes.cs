/*
 * Gameplay and survival-mode enums: attacker effects, custom game settings, hit direction rules,
 * survival modifiers, portals, rewards and wave types.
 */
namespace Paris.Game.System;

public enum AttackerEffectType
{
    None = 0,
    IsArmor = 1,
    IsArmorNoKO = 2,
    IsInvincible = 3,
}

/// <summary>
/// Count (11) equals the number of settings, as values run 0 to 10.
/// </summary>
public enum CustomGameSetting
{
    Freeplay = 0,
    RadicalModeAndExtraNP = 1,
    SameCharacterPicks = 2,
    KeepNinjaPowerWhenHit = 3,
    OldSchoolSuper = 4,
    NoTaunt = 5,
    NoRevive = 6,
    FasterEnemies = 7,
    ExplodingEnemies = 8,
    TougherEnemies = 9,
    AggressiveEnemies = 10,
    Count = 11,
}

public enum HitDirectionReaction
{
    FacingDir = 0,
    InvFacingDir = 1,
    RelativeToPivot = 2,
    DisplacementDirection = 3,
    VictimBackwards = 4,
    AlwaysLeft = 5,
    AlwaysRight = 6,
}

public enum SurvivalModifier
{
    LowGravity = 0,
    BouncingEnemies = 1,
    Count = 2,
}

public enum SurvivalPortalCategory
{
    Reward = 0,
    Dimension = 1,
    Count = 2,
}

public enum SurvivalPortalType
{
    ReturnHome = 0,
    TravelDeeper = 1,
    Reward = 2,
    Spawn = 3,
    Count = 4,
}

/// <summary>
/// Grouped by value: crystal shards 0 to 2, pizzas 3 to 5, perks 6 to 13, boss transformations 14
/// to 16, and Count is 17.
/// </summary>
public enum SurvivalRewardType
{
    CrystalShardsSmall = 0,
    CrystalShardsMed = 1,
    CrystalShardsLarge = 2,
    PartyPizza = 3,
    NinjaPizza = 4,
    PowerPizza = 5,
    PerkVampire = 6,
    PerkBrute = 7,
    PerkAllIn = 8,
    PerkTrickster = 9,
    PerkUltraRad = 10,
    PerkChef = 11,
    PerkRush = 12,
    PerkHealthier = 13,
    BossTransformationRocksteady = 14,
    BossTransformationBebop = 15,
    BossTransformationShredder = 16,
    Count = 17,
}

/// <summary>
/// There is no Count member here; FinalBossBattle (3) is the highest value.
/// </summary>
public enum SurvivalWaveType
{
    ModerateBattle = 0,
    HardBattle = 1,
    BossBattle = 2,
    FinalBossBattle = 3,
}
