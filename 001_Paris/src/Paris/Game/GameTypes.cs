/*
 * Enums shared across gameplay: end-of-stage awards, boss messages, cheat identifiers and their
 * values, camera projection, game modes, network message kinds, online presence and vehicles.
 * Several ranges don't start at 0, so the default value of such an enum has no name. Where a Count
 * member exists, check whether it equals the member count or is only one past the last value.
 */
namespace Paris.Game;

/// <summary>
/// Count (11) equals the number of awards, as values run 0 to 10.
/// </summary>
public enum AwardType
{
    MostEnemiesDefeated = 0,
    FinalHitOnBoss = 1,
    MostTimeInAir = 2,
    MostTimeSprinting = 3,
    MostTimeDodging = 4,
    MostEnemiesThrown = 5,
    MostDamageTaken = 6,
    MostPickupsCollected = 7,
    MostTimeSpentMeditating = 8,
    MostPacifistTeammate = 9,
    MostObjectsBroken = 10,
    Count = 11,
}

public enum BossMessageType
{
    Started = 0,
    Update = 1,
    GaugeHide = 2,
}

/// <summary>
/// Off is 0, so an unset cheat value is off.
/// </summary>
public enum CameraBlockCheatValues
{
    Off = 0,
    OnUIDisabled = 1,
    OnUIEnabled = 2,
}

/// <summary>
/// LineDrag is 0, the default when no mode is set.
/// </summary>
public enum CameraProjectionMode
{
    LineDrag = 0,
    Flat = 1,
    SquareAngle = 2,
    FollowGroup = 3,
}

/// <summary>
/// Values run 22 to 64 without gaps; 0 to 21 carry no name here.
/// </summary>
public enum GameCheats
{
    SkipIntro = 22,
    PlayerSpeedUp = 23,
    PlayerImmortal = 24,
    PlayerKill = 25,
    PlayerHurt = 26,
    PlayerKillLocalHost = 27,
    PlayerHurtLocalHost = 28,
    EnemyKillAll = 29,
    EnemyKillNearest = 30,
    EnemyHurtAll = 31,
    EnemyAutoKillAll = 32,
    PassiveEnemies = 33,
    AddDebugPlayer = 34,
    RemoveDebugPlayer = 35,
    CompleteCurrentLevel = 36,
    InfiniteNinjaPowerPoints = 37,
    AddScore = 38,
    AddMegaScore = 39,
    UnlockAllLevels = 40,
    Hide6PlayerHUD = 41,
    WorldMapManualDrive = 42,
    WorldMapCompleteCurrent = 43,
    ToggleBossHUD = 44,
    SkipToLastRoom = 45,
    PlayerBotMode = 46,
    CaptureMode = 47,
    CameraBlockDebug = 48,
    UnlockAllCharacters = 49,
    InfiniteLives = 50,
    TeleportToBoss = 51,
    CameraProjectionMode = 52,
    DisableCamBlocks = 53,
    ChallengeComplete = 54,
    ChallengeFail = 55,
    CyclePalette = 56,
    AddCrystalShards = 57,
    PlayerMutationType = 58,
    PlayerMutationApply = 59,
    SurvivalLevel = 60,
    SurvivalNoCrystals = 61,
    LowGravity = 62,
    SurvivalArenaModifier = 63,
    SurvivalPassive = 64,
}

/// <summary>
/// Story is 0, the default mode.
/// </summary>
public enum GameMode
{
    Story = 0,
    Arcade = 1,
    Survival = 2,
}

/// <summary>
/// Values run 7 to 31 without gaps.
/// </summary>
public enum GameNetworkMessageExtraInfoType
{
    CharacterThrown = 7,
    PlayerThrown = 8,
    ActorSpawned = 9,
    OwnedActorSpawned = 10,
    ProjectileSpawned = 11,
    ProjectileSpawnedEx = 12,
    EnemyCombatRingSlotChanged = 13,
    RatKingStartPiedPierStampede = 14,
    BossHUD = 15,
    LevelCompleted = 16,
    ChromeDomeFPSPunch = 17,
    SuperFlyingKickHit = 18,
    CheeredUp = 19,
    KrangTornado = 20,
    MouserModel3Pounce = 21,
    RoomExit = 22,
    CharacterKill = 23,
    SurvivalWaveStart = 24,
    SurvivalPortalOpen = 25,
    SurvivalPortalStartVote = 26,
    SurvivalPortalVote = 27,
    SurvivalPortalWinner = 28,
    ScoreIncrease = 29,
    ArcadePastPlayerScoreSync = 30,
    PlayerSuckedInSurvivalPortal = 31,
}

/// <summary>
/// Values run 49 to 154 without gaps, so there are 106 kinds. An array of length Count indexed by
/// value leaves slots 0 to 48 unused.
/// </summary>
public enum GameNetworkMessageType
{
    EnemyTargetChanged = 49,
    EnemyCombatRingSlotChanged = 50,
    /// <summary>
    /// The same name is 7 in GameNetworkMessageExtraInfoType and 28 in GameMessageType, so casting
    /// the integer between these enums does not keep the meaning.
    /// </summary>
    CharacterThrown = 51,
    CharacterSlammed = 52,
    CharacterTossed = 53,
    CharacterSuplexed = 54,
    CharacterGrabRecovered = 55,
    CharacterAttacked = 56,
    WaveStarted = 57,
    IntroWaveStarted = 58,
    CameraBlockStart = 59,
    CameraBlockEnd = 60,
    CameraBlockTriggerActivating = 61,
    CameraBlockTriggerDone = 62,
    CameraBlockTriggerRemoteAddToWave = 63,
    ActorSpawned = 64,
    ActorSpawnedToGrab = 65,
    ProjectileSpawned = 66,
    ProjectileSpawnedEx = 67,
    GrabMiss = 68,
    ObjectDropped = 69,
    ObjectThrown = 70,
    PlayerCheeredUp = 71,
    PlayerRevived = 72,
    PlayerThrown = 73,
    PlayerSuperDiveKickImpact = 74,
    LevelCompleted = 75,
    EndStage = 76,
    MetalheadMissileRain = 77,
    MetalheadExtendedPunch = 78,
    RatKingStartPiedPierStampede = 79,
    ChargeHitWall = 80,
    BossHUD = 81,
    BossHenchmanCharge = 82,
    BossGrudgeReactionAvailable = 83,
    EnemySpawningAnimUnpaused = 84,
    BoomerangChangeDir = 85,
    ProjectileDeflected = 86,
    CounterReaction = 87,
    EnemySuckInPortal = 88,
    ChromeDomeFPSPunch = 89,
    ChromeDomeGetUp = 90,
    PlayerAuthoritativeProjectileSpawned = 91,
    PlayerAuthoritativeProjectileSpawnedEx = 92,
    SuperFlyingKickHit = 93,
    CheeredUp = 94,
    PlayerReviveRequest = 95,
    PlayerReviveAcknowledge = 96,
    PlayerReviveCancelled = 97,
    PlayerReviveAnimPauseChange = 98,
    PlayerReviveAnimVisible = 99,
    PlayerSetTubularSpinThrown = 100,
    PlayerStartTubularSpin = 101,
    PlayerCancelTubularSpinThrown = 102,
    PlayerCancelTubularSpinThrower = 103,
    PlayerDiveKickBounce = 104,
    KrangSplit = 105,
    KrangTornado = 106,
    PlayerLoseLife = 107,
    CharacterKill = 108,
    EnemyForceSpawn = 109,
    BaxterFireLaser = 110,
    EnemyKO = 111,
    DoPickup = 112,
    PlayerReplicatedRatKingSwingCount = 113,
    MouserModel3Pounce = 114,
    RoomExit = 115,
    PizzaMonsterMiss = 116,
    EnemyStopsGrabReaction = 117,
    IncreasePlayerCombo = 118,
    IncrementScore = 119,
    RemotePopupIncrementScore = 120,
    PlayerSomersaultAdditionalAttack = 121,
    PlayerSuperJump = 122,
    PlayerStartBoss = 123,
    PlayerEndBoss = 124,
    PastPlayerScoreSync = 125,
    SurvivalWaveStart = 126,
    SurvivalWaveClear = 127,
    SurvivalCrystalAcquired = 128,
    SurvivalDimensionControlPortalGenerate = 129,
    SurvivalPortalOpen = 130,
    SurvivalPortalStartVote = 131,
    SurvivalPortalVote = 132,
    SurvivalPortalWinner = 133,
    SurvivalCrystalShardsCountChanged = 134,
    SurvivalPartyPizza = 135,
    SurvivalNinjaPizza = 136,
    SurvivalPowerPizza = 137,
    SurvivalPerk = 138,
    SurvivalMutation = 139,
    EnemyRankSet = 140,
    SurvivalBombChangeDirX = 141,
    SurvivalBombChangeDirY = 142,
    SurvivalModifierSet = 143,
    PlayerStopStatusEffect = 144,
    PlayerSuckedInSurvivalPortal = 145,
    SurvivalRewardPortalClose = 146,
    PlayerMutationDeactivated = 147,
    SurvivalDimensionControlPortalClose = 148,
    SurvivalSuccess = 149,
    SurvivalStartGameOver = 150,
    PlayerIsKOAtRest = 151,
    SurvivalFinishCrystalMeterAcquisition = 152,
    SurvivalMissileSpawned = 153,
    KaraiLightningModeUpdated = 154,
    /// <summary>
    /// Count (155) is one past the last value, not the number of members.
    /// </summary>
    Count = 155,
}

/// <summary>
/// Unknown (6) follows Count (5), so it lies outside the 0 to Count-1 range of real presences.
/// </summary>
public enum OnlineGamePresence
{
    CharacterSelect = 0,
    WorldMap = 1,
    Stage = 2,
    Arcade = 3,
    Survival = 4,
    Count = 5,
    Unknown = 6,
}

/// <summary>
/// Off is 0, so bot mode is off by default. The values are sequential (3 equals 1 or 2 bitwise), so
/// they can't be combined as bit flags.
/// </summary>
public enum PlayerBotCheatValues
{
    Off = 0,
    AggressiveMode = 1,
    PassiveMode = 2,
    StandingAttackMode = 3,
    Revive = 4,
    CheerUp = 5,
    Grabber = 6,
    SuperKick = 7,
}

/// <summary>
/// None is 0, so a default value means no vehicle.
/// </summary>
public enum VehicleType
{
    None = 0,
    CheapskateFoot = 1,
    CheapskatePlayer = 2,
    HoverCheapskateFoot = 3,
    HoverCheapskatePlayer = 4,
}
