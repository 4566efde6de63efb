/*
 * Numeric identifiers for achievements, downloadable content, tracked stats, languages and move
 * types. The ComponentModel Browsable attribute hides the content Count sentinel from property
 * grids.
 */
using System.ComponentModel;

namespace Paris.Game.Data;

/// <summary>
/// Count (34) is one past the last achievement, so it can size a per-achievement array.
/// </summary>
public enum AchievementID
{
    SpecialReport = 0,
    PipedPieper = 1,
    Buffoons = 2,
    EmpireStrikes = 3,
    WhosGoingTo = 4,
    CompleteSeason = 5,
    CompleteCast = 6,
    ClassicCouch = 7,
    LikeTheOldDays = 8,
    MasterOfOne = 9,
    MostFearsome = 10,
    Teamwork = 11,
    KindBrother = 12,
    SharingIsCaring = 13,
    BiggestFan = 14,
    Multitasker = 15,
    BewareLawbreakers = 16,
    Elephant = 17,
    Ineffective = 18,
    ButtonMasher = 19,
    AB = 20,
    Mode7 = 21,
    Cowabunga = 22,
    ComeOn = 23,
    WhoNeedsADock = 24,
    PizzaTime = 25,
    AntiqueStore = 26,
    NoNeedMutagen = 27,
    GettingAlong = 28,
    ReturnSender = 29,
    SplinterOnSquizzedTail = 30,
    AC_MiniGameBalloonWin = 31,
    Serendipity = 32,
    WeHaveItFrozen = 33,
    Count = 34,
}

/// <summary>
/// None is -1, outside 0 to Count-1, so it can't collide with a real content index.
/// </summary>
public enum DLCIds
{
    DimensionShellshock = 0,
    ReptileRumble = 1,
    [Browsable(false)]
    Count = 2,
    None = -1,
}

/// <summary>
/// Values start at 1 and Count is 13, one past the last stat, so an array of length Count has an
/// unused slot 0.
/// </summary>
public enum GameStatsID
{
    PlayerDeaths = 1,
    PizzasEaten = 2,
    BreakablesDestroyed = 3,
    EnemiesTossedAtScreen = 4,
    CameosFreed = 5,
    EndingsViewed = 6,
    KickflipCheapSkate = 7,
    ProjectilesDeflected = 8,
    HeroesMaxedOut = 9,
    UniqueCollectiblesPickedUp = 10,
    TeamAttacks = 11,
    SideMissionsCompleted = 12,
    Count = 13,
}

/// <summary>
/// Count (9) equals the number of languages, as values run 0 to 8 without gaps.
/// </summary>
public enum Languages
{
    English = 0,
    French = 1,
    Japanese = 2,
    German = 3,
    Spanish = 4,
    Italian = 5,
    PortugueseBR = 6,
    Korean = 7,
    ChineseTrad = 8,
    Count = 9,
}

/// <summary>
/// Values run 0 to 31 without gaps and, unlike the enums above, there is no Count member.
/// </summary>
public enum MovesTypes
{
    Walk = 0,
    Run = 1,
    Jump = 2,
    SuperJump = 3,
    Backflip = 4,
    Roundoff = 5,
    Attack = 6,
    ComboAttack = 7,
    BackKick = 8,
    Grab = 9,
    ShoulderThrow = 10,
    FlingToss = 11,
    FlingSlam = 12,
    HeavySwing = 13,
    RisingKick = 14,
    DiveKick = 15,
    ShoulderBash = 16,
    SomersaultSlice = 17,
    FlyingKick = 18,
    SlidingKick = 19,
    EscapeRoll = 20,
    WakeupRoll = 21,
    SpecialAttack = 22,
    SuperDiveKick = 23,
    SuperFlyingKick = 24,
    Taunt = 25,
    RadicalMode = 26,
    CheerUp = 27,
    Reanimate = 28,
    SandwichAttack = 29,
    TubularSpin = 30,
    HomerunSwing = 31,
}
