using System.Collections.Generic;
using CalteRia;
using CalteRia.Scene;

namespace Paris.Game.System
{
    /// <summary>
    /// The userdata a Stage gives each of its scenes: the scene's path and the entrances
    /// (RoomEntrance or PlayerSpawnPoint objects) that players can arrive at, by name.
    /// </summary>
    public class StageRoom : SceneUserdata
    {
        public string ScenePath { get; set; }

        /// <summary>
        /// Used when players arrive without an entrance name or with a name the room lacks.
        /// </summary>
        public GameObject2d DefaultEntrance { get; set; }

        public Dictionary<string, GameObject2d> Entrances { get; } = new Dictionary<string, GameObject2d>();
    }
}
