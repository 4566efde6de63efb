using System.Collections.Generic;
using CalteRia;
using CalteRia.Context;
using Paris;

namespace Paris.Game.System
{
    /// <summary>
    /// Every attack of the game, loaded once at start-up. Attacks are looked up by name, or by the
    /// deterministic hash of their name when they come over the network.
    /// </summary>
    [ParisSerializable]
    public class AttackList
    {
        public static string PROJECT_PATH = "Global\\AttackList";

        static AttackList _singleton;
        bool _loaded;

        Dictionary<string, AttackStats> _attacksByName = new Dictionary<string, AttackStats>();
        Dictionary<int, AttackStats> _attacksByHash = new Dictionary<int, AttackStats>();

        public static AttackList Singleton
        {
            get { return _singleton; }
        }

        /// <summary>
        /// True once the lookups are built. CharacterManagerPreload waits on it from its own thread.
        /// </summary>
        public bool Loaded
        {
            get { return _loaded; }
        }

        public List<AttackStats> Items { get; set; } = new List<AttackStats>();

        public static void Load()
        {
            AttackList list = ContextManager.Singleton.LoadContent<AttackList>(PROJECT_PATH, true, false);
            list.Setup();
            _singleton = list;
        }

        public void Setup()
        {
            if (!_loaded)
            {
                _attacksByName.Clear();
                _attacksByHash.Clear();
                foreach (AttackStats attack in Items)
                {
                    if (attack == null || string.IsNullOrEmpty(attack.Name))
                        continue;

                    _attacksByName[attack.Name] = attack;
                    _attacksByHash[attack.Name.GetDeterministicHashCode()] = attack;
                }
                _loaded = true;
            }
        }

        /// <summary>
        /// Null for a null, empty or unknown name.
        /// </summary>
        public AttackStats GetAttack(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            AttackStats attack;
            _attacksByName.TryGetValue(name, out attack);
            return attack;
        }

        /// <summary>
        /// Looks an attack up by ParisMath.GetDeterministicHashCode of its name. 0 (no attack) and
        /// unknown hashes give null.
        /// </summary>
        public AttackStats GetAttack(int nameHash)
        {
            AttackStats attack;
            _attacksByHash.TryGetValue(nameHash, out attack);
            return attack;
        }
    }
}
