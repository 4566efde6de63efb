using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalteRia;
using CalteRia.Context;
using CalteRia.System;
using Paris.Game.Actor;
using Paris.Game.Data;

namespace Paris.Game.System
{
    /// <summary>
    /// The playable characters, in list order (ListPriority). A character's index in Characters is
    /// the index GamePlayerInfo.SelectedCharacter and SaveGame.Heroes use.
    /// </summary>
    public class CharacterManager
    {
        /// <summary>
        /// Content folder holding one CharacterInfo asset per character.
        /// </summary>
        public static string PROJECT_PATH = "Characters";

        private static CharacterManager _singleton;

        private List<CharacterInfo> _characters = new List<CharacterInfo>();
        private int _setupCount;
        private bool _setup;

        public static CharacterManager Singleton
        {
            get
            {
                if (_singleton == null)
                {
                    _singleton = new CharacterManager();
                }
                return _singleton;
            }
        }

        public List<CharacterInfo> Characters => _characters;

        /// <summary>
        /// Share of the characters that Setup has prepared, from 0 to 1.
        /// </summary>
        public float SetupProgress
        {
            get
            {
                if (_setup)
                {
                    return 1f;
                }
                return _characters.Count == 0 ? 0f : (float)_setupCount / _characters.Count;
            }
        }

        /// <summary>
        /// Loads every character of the characters folder and sorts them by ListPriority; characters
        /// of equal priority keep the folder's (name) order.
        /// </summary>
        public void Init()
        {
            _characters.Clear();
            _setupCount = 0;
            _setup = false;

            ParisContentManager content = ContextManager.Singleton.GlobalContentManager;
            string folder = content.GetFilePath(PROJECT_PATH);
            if (!Directory.Exists(folder))
            {
                return;
            }

            // A data asset may be stored in any of the content formats other than textures (xnb);
            // each is loaded once by name.
            List<string> extensions = content.NOT_COMPRESSED_EXTENSIONS.Concat(content.COMPRESSED_EXTENSIONS).Where(e => !e.EndsWith("xnb")).ToList();
            IEnumerable<string> names = Directory.GetFiles(folder)
                .Where(f => extensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .Select(f => Path.GetFileNameWithoutExtension(f))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(n => n, StringComparer.OrdinalIgnoreCase);

            List<CharacterInfo> loaded = new List<CharacterInfo>();
            foreach (string name in names)
            {
                string assetPath = PROJECT_PATH + "\\" + name;
                CharacterInfo info = ContextManager.Singleton.LoadContent<CharacterInfo>(assetPath, true, false);
                if (info != null)
                {
                    loaded.Add(info);
                }
            }
            _characters.AddRange(loaded.OrderBy(c => c.ListPriority));
        }

        /// <summary>
        /// Prepares each character (sounds, flash animations); runs on the preload thread once the
        /// attack list is loaded. SetupProgress follows it.
        /// </summary>
        public void Setup()
        {
            _setupCount = 0;
            foreach (CharacterInfo info in _characters)
            {
                info.Init();
                ++_setupCount;
            }
            _setup = true;
        }

        /// <summary>
        /// The character that the player with this id has selected, or null.
        /// </summary>
        public CharacterInfo GetCharacterInfo(byte playerID)
        {
            GamePlayerInfo player = PlayerManager.Singleton.GetPlayerByID(playerID) as GamePlayerInfo;
            if (player == null || player.SelectedCharacter >= _characters.Count)
            {
                return null;
            }
            return _characters[player.SelectedCharacter];
        }

        /// <summary>
        /// int.MaxValue when no character has that internal name.
        /// </summary>
        public int GetCharacterIndexByInternalName(string internalName)
        {
            for (int i = 0; i < _characters.Count; i++)
            {
                if (_characters[i].InternalName == internalName)
                {
                    return i;
                }
            }
            return int.MaxValue;
        }

        /// <summary>
        /// The id of the player who has selected this character, or Character.ID_Error.
        /// </summary>
        public byte GetPlayerIDForCharacter(int characterIndex)
        {
            foreach (PlayerInfo player in PlayerManager.Singleton.Players)
            {
                GamePlayerInfo gamePlayer = player as GamePlayerInfo;
                if (gamePlayer != null && gamePlayer.SelectedCharacter == characterIndex)
                {
                    return gamePlayer.PlayerID;
                }
            }
            return Character.ID_Error;
        }

        public int GetNextAvailableCharacterIndex(int currentIndex, SaveGame save, bool skipTakenCharacters)
        {
            return GetAvailableCharacterIndex(currentIndex, 1, save, skipTakenCharacters);
        }

        public int GetPreviousAvailableCharacterIndex(int currentIndex, SaveGame save, bool skipTakenCharacters)
        {
            return GetAvailableCharacterIndex(currentIndex, -1, save, skipTakenCharacters);
        }

        /// <summary>
        /// Steps from currentIndex in the given direction, wrapping around, to the first character
        /// that is enabled, unlocked in the save and, if asked, not selected by a player. Returns
        /// currentIndex when no other character fits.
        /// </summary>
        private int GetAvailableCharacterIndex(int currentIndex, int step, SaveGame save, bool skipTakenCharacters)
        {
            int count = _characters.Count;
            if (count == 0)
            {
                return currentIndex;
            }
            int index = currentIndex;
            for (int i = 0; i < count; i++)
            {
                index = ((index + step) % count + count) % count;
                if (IsCharacterAvailable(index, save, skipTakenCharacters))
                {
                    return index;
                }
            }
            return currentIndex;
        }

        private bool IsCharacterAvailable(int index, SaveGame save, bool skipTakenCharacters)
        {
            if (_characters[index].Disabled)
            {
                return false;
            }
            if (save != null && index < save.Heroes.Count && save.Heroes[index].Lockstate == LockState.Locked)
            {
                return false;
            }
            if (skipTakenCharacters && GetPlayerIDForCharacter(index) != Character.ID_Error)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlocks the save's locked characters whose unlock condition is now met. They wait in
        /// JustUnlocked until the unlock menu shows them. True if any was unlocked.
        /// </summary>
        public bool CheckNewUnlocks(SaveGame save)
        {
            if (save == null)
            {
                return false;
            }
            bool unlocked = false;
            for (int i = 0; i < _characters.Count && i < save.Heroes.Count; i++)
            {
                HeroInfo hero = save.Heroes[i];
                if (hero.Lockstate == LockState.Locked && IsUnlockConditionMet(_characters[i].UnlockCondition, save))
                {
                    hero.Lockstate = LockState.JustUnlocked;
                    unlocked = true;
                }
            }
            if (unlocked)
            {
                save.RequestSave = true;
            }
            return unlocked;
        }

        /// <summary>
        /// An unlock condition names a stage: the character unlocks once that stage is completed
        /// ("All" for every stage). An empty condition is always met.
        /// </summary>
        private bool IsUnlockConditionMet(string condition, SaveGame save)
        {
            if (string.IsNullOrEmpty(condition))
            {
                return true;
            }
            return save.IsLevelCompleted(condition);
        }
    }
}
