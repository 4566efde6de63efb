using System;

namespace CalteRia.Data
{
    /// <summary>
    /// What a game mode needs to be played. The DLC requirements are bit flags (one bit per DLC
    /// id, see DLCManager.ConvertDLCIdToFlag) added onto None.
    /// </summary>
    [Flags]
    public enum GameRequirements
    {
        None = 0,
    }
}
