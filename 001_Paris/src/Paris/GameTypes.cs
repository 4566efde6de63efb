/*
 * Top-level enums for game message and packet kinds and for launch parameters. ParamFlag bits
 * carry Description text, and ParamOptions ties an option to its value enum through an attribute.
 */
using System;
using System.ComponentModel;

namespace Paris;

/// <summary>
/// Values run 24 to 49 without gaps, so 0 to 23 have no name here.
/// </summary>
public enum GameMessageType
{
    CombatRingSlotReleased = 24,
    ProjectileHit = 25,
    NotEnoughNinjaPowerPoints = 26,
    CharacterAttacked = 27,
    CharacterThrown = 28,
    CharacterDead = 29,
    ChallengeUpdate = 30,
    PlayerAction = 31,
    CameraTriggerInit = 32,
    CameraTriggerWaveStart = 33,
    PowerLevelUp = 34,
    SurvivalShowPerkReward = 35,
    GoToSideMissionMenu = 36,
    PlayerFellInPit = 37,
    TossedInPit = 38,
    PlayerGrabbed = 39,
    PlayerHurt = 40,
    TossBreak = 41,
    UpdateBalloonMiniGame = 42,
    ShowPlayerID = 43,
    PlayerMutationStart = 44,
    PlayerMutationEnd = 45,
    SurvivalMiniGameFailed = 46,
    PlayerRespawnAfterKO = 47,
    PlayerRevived = 48,
    Custom = 49,
}

/// <summary>
/// Count (20) is one past the last value, not the number of packet kinds, which is 3.
/// </summary>
public enum GamePacketType
{
    SwitchToStage = 17,
    SwitchToDimension = 18,
    UpdatePlayerInfo = 19,
    Count = 20,
}

/// <summary>
/// Default is 0, so an option left unset is neither Off nor On.
/// </summary>
public enum OnOffParamValues
{
    Default = 0,
    Off = 1,
    On = 2,
}

/// <summary>
/// Each value is a single bit: 2 to 512 are bits 1 to 9, and the last two are bits 21 and 22, so
/// any subset combines without overlap.
/// </summary>
[Flags]
public enum ParamFlag
{
    [Browsable(false)]
    None = 0,
    [Description("Force windowed start")]
    Windowed = 2,
    [Description("Always render 1 frame for 1 update. Recommended for PCs that don't have any issues running at 60.")]
    ForceDraw = 4,
    [Description("Try to render as fast as possible.")]
    DisableVSync = 8,
    [Description("Singlethread loading. Can improve load times.")]
    SingleThread = 16,
    [Description("Will sleep instead of looping to run at 60. Less accurate.")]
    PowerSave = 32,
    [Description("Allows main game thread to run on a multiple threads.")]
    MultiThreadGame = 64,
    [Description("Mute all sounds.")]
    NoSound = 128,
    [Description("Disable mouse grab inside window?")]
    EnableMouseGrab = 256,
    [Description("Disable threads inside SaveSystem.")]
    SingleThreadSaving = 512,
    [Browsable(false)]
    AllowMultiInstance = 2097152,
    [Description("Disable Steam Input.")]
    DisableSteamInput = 4194304,
}

public enum ParamOptions
{
    [ParamOptionsAttribute(typeof(OnOffParamValues))]
    Discord = 0,
    [Browsable(false)]
    None = 1,
}
