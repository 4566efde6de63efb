using System.Collections.Generic;
using CalteRia;
using CalteRia.Context;

namespace Paris.Game.Data
{
    /// <summary>
    /// The survival player mutations. Network messages and saves refer to a mutation by its index
    /// in Items.
    /// </summary>
    [ParisSerializable]
    public class PlayerMutationList
    {
        public static string PROJECT_PATH = "Survival\\PlayerMutations";

        private static PlayerMutationList _singleton;

        public static PlayerMutationList Singleton => _singleton;

        public List<PlayerMutationInfo> Items { get; set; } = new List<PlayerMutationInfo>();

        public static void Load()
        {
            _singleton = ContextManager.Singleton.LoadContent<PlayerMutationList>(PROJECT_PATH, true, false);
            foreach (PlayerMutationInfo info in _singleton.Items)
            {
                info.Init();
            }
        }
    }
}
