namespace Paris
{
    /// <summary>
    /// Message ids that GameNetworkMessageType lacks, numbered from its Count (155) up, plus the
    /// names under which Tenderizer sends two of its ids. The other game messages go by
    /// GameNetworkMessageType, GameMessageType and the engine's MessageType.
    /// </summary>
    public enum GameMessages
    {
        /// <summary>
        /// The host ends the survival arena at the start of the celebration.
        /// </summary>
        ExitSurvivalArena = Game.GameNetworkMessageType.Count,
        /// <summary>
        /// Sent to each member of a survival boss wave as the wave is activated.
        /// </summary>
        GameObjectHeatUp,

        StartTut = Game.GameNetworkMessageType.PlayerStartBoss,
        StopTut = Game.GameNetworkMessageType.PlayerEndBoss,
    }
}
