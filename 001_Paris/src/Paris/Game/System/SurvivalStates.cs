namespace Paris.Game.System
{
    /// <summary>
    /// States of SurvivalManager's FSM. A state's id is its position in SurvivalManager.AddStates,
    /// so this order must stay the order the states are added in.
    /// </summary>
    public enum SurvivalStates : byte
    {
        Inactive,
        Loading,
        Syncing,
        NewDimensionIntro,
        Pending,
        SpawnIn,
        PreArena,
        Arena,
        CelebrationPending,
        Celebration,
        RewardPortal,
        RewardPortalResultsSelection,
        RewardPortalResultsMove,
        RewardPortalResultsPerk,
        RewardPortalResultsCrystalShards,
        RewardPortalResultsClose,
        RewardPortalResultsFadeOut,
        CrystalMeterAcquisition,
        CrystalMeterRevive,
        CrystalMeterCelebration,
        DimensionControlPanel,
        DimensionControlPanelResultsSelection,
        DimensionControlPanelResultsMove,
        DimensionControlPanelResultsClose,
        DimensionControlPanelResultsFadeOut,
        ReturnHome,
        TravelDeeper,
        GameOverPending,
        GameOverMotesMoving,
        GameOverPortalClosing,
        GameOverDimensionCollapse,
    }
}
