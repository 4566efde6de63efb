namespace Paris
{
    /// <summary>
    /// The game's cheats. They follow the engine's (Syriren.Cheats) in the cheat menu, so a cheat's
    /// id is its value, counted on from Syriren.Cheats.Count. Some ids are used by number in the
    /// code (37 no ninja power spent, 40 world map unlocked, 47 no challenge popups, 49 camera block
    /// debug, 50 infinite lives, 57 and 60 survival actions) and keep those values; the others fill
    /// the ids in between. ParisCheats.Init adds them to the cheat menu.
    /// </summary>
    public enum CheatType
    {
        AllowAccessToUntriggeredStages = (int)Syriren.Cheats.Count,
        DebugChallengeStage,
        /// <summary>
        /// Valued by VirtualButtonsCheatValues.
        /// </summary>
        VirtualButtons,
        AutoKillEnemies,
        TeleportToBoss,
        LowGravity,
        DisableEnemyCombat,
        IgnoreBossReactionDelaySpecials,
        IgnoreCombatRing,
        OneHitKO,
        GodMode,
        GodNoScore,
        NoPits,
        display,
        Unlock05,
        InfiniteNinjaPower = 37,
        PlayerScoreInformation,
        SuperDuperFourPlayer,
        UnlockWorldMap = 40,
        BossHealthBarOff,
        AddCoopPlayer,
        RemoveCoopPlayer,
        PLAYER_KO_by_me,
        PLAYER_TAKE_A_HIT,
        PLAYER_TAKE_ALL_DAMAGE,
        ChallengeUpdatesOff = 47,
        TAKE_A_HIT,
        /// <summary>
        /// Valued by DebugCam: camera blocks advance their waves by key only, and Frozen also
        /// draws their debug view.
        /// </summary>
        CameraBlockDebug = 49,
        Inf_lives = 50,
        TAKE_3_HITS,
        KO_by_me,
        ALL_ENEMIES_KILL_AWARD_PTS,
        NEXT_ENEMY_KILL_AWARD_PTS,
        FINISH_LEVEL,
        ADD_50_PTS,
        SurvivalAddCrystalShards = 57,
        ADD_1K_PTS,
        SurvivalTest1,
        SurvivalIncrementLevel = 60,
        MaxCrystals,
        /// <summary>
        /// Valued by SurvivalInfo.ArenaModifier: the modifier every arena gets.
        /// </summary>
        SurvivalArenaForceModifier,
        CHANGE_PALETTES,
        SWITCH_MUTATIONS,
        SELECTED_MUTATION,
        CHEAT_CHALLENGE_COMPLETE,
        CHEAT_CHALLENGE_RESET,
        Count,
    }

    /// <summary>
    /// Values of CheatType.VirtualButtons. The touch buttons are drawn below Off; from Off on they
    /// are hidden and give no visual feedback, GizmoOnly leaving only their zones.
    /// </summary>
    public enum VirtualButtonsCheatValues
    {
        On,
        Faded,
        Off,
        GizmoOnly,
    }

    /// <summary>
    /// Values of CheatType.CameraBlockDebug.
    /// </summary>
    public enum DebugCam
    {
        Off,
        Manual,
        Frozen,
    }
}
