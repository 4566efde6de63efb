using CalteRia.Messaging;

namespace Paris
{
    /// <summary>
    /// Message ids of the survival mode and of the other game systems that send through
    /// ParisObject.SendMessage. Ids that mean a message the engine (MessageType) or GameMessageType
    /// already has take that value, so the same message is not sent under two ids. The others
    /// start at FIRST_ID, above every id used by number in the game (the highest is 151), and must
    /// stay below 256, as some senders pass the id as a byte.
    /// </summary>
    public enum GameMessages
    {
        // Ids shared with the engine and GameMessageType.
        JoinLeaveGame = (int)MessageType.LeaveGame,
        CheatMessage = (int)MessageType.Cheat,
        LoadingComplete = (int)MessageType.ContextLoaded,
        AttackWorld = (int)GameMessageType.CharacterAttacked,
        SurvivalPerkChanged = (int)GameMessageType.SurvivalShowPerkReward,
        PlayerRevive = (int)GameMessageType.PlayerRevived,
        /// <summary>
        /// Enemy handles it by this number (IntNetworkMessageExtraInfo with the rank).
        /// </summary>
        EnemySetRank = 140,

        // Ids of their own.
        FIRST_ID = 160,
        SurvivalWaveStart = FIRST_ID,
        SurvivalWaveComplete,
        SurvivalPortalOpen,
        SurvivalPortalBeginVote,
        SurvivalPortalWinner,
        SurvivalCrystalShardAcquisition,
        SurvivalCrystalShards,
        SurvivalNinjaPizza,
        SurvivalPartyPizzaActivated,
        SurvivalPowerPizza,
        SurvivalPerkReward,
        SurvivalMutation,
        SurvivalModifierActivated,
        SurvivalExitRewardPortal,
        SurvivalExitDimensionControlPanel,
        SurvivalGeneratePortals,
        AttackPlayer,
        AttackEnemy,
        RemotePlayerResultPromptReady,
        RemotePlayerResultPromptComplete,
        HUDTargeting,
        ProjectileSpawned,
        ExitSurvivalArena,
        BossStatusUpdate,
        GameObjectHeatUp,
        StartTut,
        StopTut,
    }
}
