using Paris.Game.System.DLC;

namespace Paris.Game.Data
{
    /// <summary>
    /// Sets up the DLC manager with the game's DLCs.
    /// </summary>
    public static class DLCData
    {
        /// <summary>
        /// Creates the game's DLC manager and registers every DLC of DLCIds under its number.
        /// </summary>
        public static void Init()
        {
            GameDLCManager manager = GameDLCManager.Singleton;
            manager.Init();
            manager.Reset();
            for (int id = 0; id < (int)DLCIds.Count; id++)
            {
                manager.Add(id);
            }
        }
    }
}
