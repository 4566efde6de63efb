/*
 * Stores one player's saved progress and turns it into a binary stream and back. It holds story
 * level records, side-mission ids, menu flags, the best survival level and one progress record per
 * hero. Write and Read handle the full save, and fields added in later formats are read only when
 * the stored version is high enough. WriteStoryProperties and ReadStoryProperties also have a
 * shorter network form that WritePacket and ReadPacket use. The side-mission methods change the id
 * collections and raise RequestSave, while the static helpers load raw save bytes and choose
 * between a local and a remote copy that disagree.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Paris.Game.Data;
using Paris.Game.System;
using CalteRia;
using CalteRia.Data;
using CalteRia.Game.Data;
using CalteRia.Graphics;
using CalteRia.Save;
using CalteRia.System;
using CalteRia.System.Leaderboards;
using Paris.Game.System.Achievements;
using Paris.Game.System.Progression;
using static Paris.Game.Actor.SideMissionCollectible;

namespace Paris.Game
{
    /// <summary>
    /// Serializable player save whose binary layout is defined entirely by Write/Read below; any
    /// new field must be appended in the same position in both and gated on a bumped
    /// SAVEGAME_CURRENTVERSION when read.
    /// </summary>
    [Serializable]
    public class SaveGame : PlayerSave
    {
        /// <summary>
        /// Base file name; Filename appends the slot suffix and extension to it.
        /// </summary>
        public static string SaveGameName { get; set; } = "GameSave";

        // Story Mode
        public List<SaveGameLevelInfo> LevelsInfo { get; set; } = new List<SaveGameLevelInfo>();
        /// <summary>
        /// Stored as a single byte in WriteStoryProperties, so the enum's values must fit in
        /// 0..255.
        /// </summary>
        public Difficulty StoryDifficulty { get; set; } = Difficulty.Normal;

        /// <summary>
        /// Collectible ids picked up, grouped by collectible type; a type's list length is compared
        /// against the stage list's collection size to unlock its side mission.
        /// </summary>
        public Dictionary<Actor.SideMissionCollectible.SideMissionCollectibleType, List<Guid>> PickedUpSideMissionCollectibles = new Dictionary<Actor.SideMissionCollectible.SideMissionCollectibleType, List<Guid>>();
        /// <summary>
        /// Cameo ids that have been freed but whose type has not been revealed yet;
        /// OnCameoTypeRevealed moves a type's whole list from here into UnlockedSideMissionNPCs.
        /// </summary>
        public Dictionary<Actor.CameoPickup.CameoType, List<Guid>> UnlockedSideMissionNPCsToReveal = new Dictionary<Actor.CameoPickup.CameoType, List<Guid>>();
        /// <summary>
        /// Cameo ids whose type has been revealed; for network reads this is rebuilt from each
        /// level's CameosPickedUp instead of being sent.
        /// </summary>
        public Dictionary<Actor.CameoPickup.CameoType, List<Guid>> UnlockedSideMissionNPCs = new Dictionary<Actor.CameoPickup.CameoType, List<Guid>>();

        /// <summary>
        /// Side missions finished; kept free of duplicates by OnSideMissionCompleted.
        /// </summary>
        public List<Guid> CompletedSideMissions = new List<Guid>();
        /// <summary>
        /// Side missions that became redeemable and have not yet been shown to the player;
        /// OnRedeemableSideMissionRevealed removes an id once it is shown.
        /// </summary>
        public List<Guid> RedeemableSideMissionsToReveal = new List<Guid>();

        /// <summary>
        /// UTC tick count stamped by Write; Merge and MergeFromBytes use it to decide which of two
        /// saves is newer.
        /// </summary>
        public long Timestamp { get; set; }

        // Settings.
        public bool Vibration { get; set; }

        // Story progress.
        public string LastStagePlayed { get; set; }
        /// <summary>
        /// Guid.Empty means no waypoint; only stored from save version 4 on.
        /// </summary>
        public Guid LastVisitedWaypoint { get; set; }
        
        // Save booleans to skip a few ahead on first play
        public bool HasSeenHowToPlayStory { get; set; } = false;
        /// <summary>
        /// Both flags are only present in saves of version 13 or later, so older saves load with
        /// them false.
        /// </summary>
        public bool HasSeenHowToPlayArcade { get; set; } = false;

        // Arcade Progress.
        public int HighestSurvivalLevel { get; set; } = 0;

        // Lists of all heroes, and progression.
        public List<HeroInfo> Heroes = new List<HeroInfo>();

        // Random constants.
        public const int SAVEGAME_CURRENTVERSION = 16;
        /// <summary>
        /// Holds the version number read from the stream while Read runs, which the hero records
        /// use, and is reset to the current version once Read succeeds.
        /// </summary>
        public int _version = SAVEGAME_CURRENTVERSION;
        /// <summary>
        /// -1 marks a time value that was never set.
        /// </summary>
        public static readonly float INVALID_TIME = -1;

        /// <summary>
        /// Reset clears settings and story data, then ResetHeroProgression builds one HeroInfo per
        /// character so Heroes lines up with CharacterManager's character list from the start.
        /// </summary>
        public SaveGame(int playerIndex) : base(playerIndex)
        {
            Reset();
            ResetHeroProgression();
        }

        /// <summary>
        /// Builds the file name from SaveGameName, adding the slot only when more than one slot
        /// exists: with slot 2 it yields "GameSave_2.sav", with a single slot "GameSave.sav".
        /// </summary>
        public override string Filename
        {
            get
            {
                var name = SaveGameName;
                if (EngineSettings.Singleton.SaveSlots > 1)
                {
                    name += "_" + SaveSlot;
                }
                name += ".sav";
                return name;
            }
        }

        /// <summary>
        /// Restores defaults but leaves Heroes untouched; hero state is reset separately by
        /// ResetHeroProgression, ResetArcade and ResetSurvival.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            Vibration = true;

            HasSeenHowToPlayStory = false;
            HasSeenHowToPlayArcade = false;
            HighestSurvivalLevel = 0;

            ResetStory();            
            
            // A freshly reset save does not write itself; methods that record progress clear this
            // flag together with setting RequestSave.
            SaveDisabled = true;
        }

        /// <summary>
        /// Clears only story-mode data, leaving settings, flags, survival level and heroes as they
        /// are.
        /// </summary>
        public void ResetStory()
        {
            LevelsInfo.Clear();
            LastStagePlayed = "";
            LastVisitedWaypoint = Guid.Empty;

            CompletedSideMissions.Clear();
            RedeemableSideMissionsToReveal.Clear();
            PickedUpSideMissionCollectibles.Clear();
            UnlockedSideMissionNPCs.Clear();
            UnlockedSideMissionNPCsToReveal.Clear();
            
            StoryDifficulty = Difficulty.Normal;
        }

        /// <summary>
        /// Delegates to each hero's own arcade reset; the list itself is not rebuilt.
        /// </summary>
        public void ResetArcade()
        {
            foreach (var hero in Heroes)
            {
                hero.ResetArcade();
            }
        }

        /// <summary>
        /// Delegates to each hero's own survival reset; the list itself is not rebuilt.
        /// </summary>
        public void ResetSurvival()
        {
            foreach (var hero in Heroes)
            {
                hero.ResetSurvival();
            }
        }

        /// <summary>
        /// With keepSurvivalProgression the existing records are reset in place through
        /// Reset(true). Otherwise the list is rebuilt in CharacterManager order, and a character
        /// with a non-empty UnlockCondition starts Locked. Keeping that order matters because
        /// WriteStoryProperties pairs Heroes[i] with Characters[i].
        /// </summary>
        public void ResetHeroProgression(bool keepSurvivalProgression = false)
        {
            if (keepSurvivalProgression)
            {
                foreach (var hero in Heroes)
                {
                    hero.Reset(true);
                }
                return;
            }

            Heroes.Clear();
            foreach (var character in CharacterManager.Singleton.Characters)
            {
                var hero = new HeroInfo();
                hero.Reset();
                hero.Lockstate = character.UnlockCondition.Length > 0 ? LockState.Locked : LockState.Unlocked;
                Heroes.Add(hero);
            }
        }

        /// <summary>
        /// The version int goes first because Read takes it from the stream before anything else
        /// and uses it to choose which later fields exist.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            writer.Write(SAVEGAME_CURRENTVERSION);

            // Write common game save data.
            base.Write(writer);

            // The username is only written while a leaderboard manager exists, and Read makes the
            // same check, so both sides must agree on its existence for the following fields to
            // line up.
            if (LeaderboardManagerBase.Singleton != null)
                writer.Write(LeaderboardManagerBase.Singleton.Username);

            writer.Write(PlayerName);
            writer.Write(Vibration);

            // Full, non-network form: includes the last stage by name, the waypoint and all
            // side-mission collections.
            WriteStoryProperties(writer, false);

            writer.Write(HasSeenHowToPlayStory);
            writer.Write(HasSeenHowToPlayArcade);
            writer.Write(HighestSurvivalLevel);

            // Custom game config is written in every save but read back only for versions of 12
            // and later.
            CustomGameConfig.Singleton.Write(writer);
            
            // Stamped at write time so the stored timestamp reflects this save; Merge and
            // MergeFromBytes prefer the larger value.
            Timestamp = DateTime.UtcNow.Ticks;
            writer.Write(Timestamp);

            // A save that has just been written counts as loaded.
            _loaded = true;
        }

        /// <summary>
        /// Writes difficulty, level records, the last stage, side-mission data and heroes. With
        /// forNetwork the stage is sent as a one-byte index, and the waypoint and side-mission
        /// collections are left out entirely. ReadStoryProperties must be called with the same
        /// flag.
        /// </summary>
        public void WriteStoryProperties(BinaryWriter writer, bool forNetwork)
        {
            writer.Write((byte)StoryDifficulty);
            writer.Write(LevelsInfo.Count);
            foreach (var levelInfo in LevelsInfo)
            {
                levelInfo.Write(writer, forNetwork);
            }

            // Network form: a positive stage index is sent as that byte (index 3 sends 3), and any
            // other result sends 255, which the reader turns back into an empty stage name.
            if(forNetwork)
            {
                int stageIndex = StageList.Singleton.GetStageIndexByName(LastStagePlayed);
                if (stageIndex > 0)
                    writer.Write((byte)stageIndex);
                else
                    writer.Write((byte)255);
            }
            else
            {
                // Each id collection below is written as a count followed by its entries.
                // Dictionaries write one (key as int, list count, Guids) group per key, and a null
                // dictionary writes a count of 0.
                writer.Write(LastStagePlayed);
                NetworkHelper.Write(writer, LastVisitedWaypoint);

                //Pickups

                if (PickedUpSideMissionCollectibles != null)
                {
                    writer.Write(PickedUpSideMissionCollectibles.Count);
                    foreach (var key in PickedUpSideMissionCollectibles)
                    {
                        writer.Write((int)key.Key);
                        writer.Write(key.Value.Count);

                        foreach (Guid id in key.Value)
                        {
                            NetworkHelper.Write(writer, id);
                        }
                    }
                }
                else
                {
                    writer.Write((int)0);
                }

                // NPCs

                if (UnlockedSideMissionNPCsToReveal != null)
                {
                    writer.Write(UnlockedSideMissionNPCsToReveal.Count);
                    foreach (var key in UnlockedSideMissionNPCsToReveal)
                    {
                        writer.Write((int)key.Key);
                        writer.Write(key.Value.Count);

                        foreach (Guid id in key.Value)
                        {
                            NetworkHelper.Write(writer, id);
                        }
                    }
                }
                else
                {
                    writer.Write((int)0);
                }

                if (UnlockedSideMissionNPCs != null)
                {
                    writer.Write(UnlockedSideMissionNPCs.Count);
                    foreach (var key in UnlockedSideMissionNPCs)
                    {
                        writer.Write((int)key.Key);
                        writer.Write(key.Value.Count);

                        foreach (Guid id in key.Value)
                        {
                            NetworkHelper.Write(writer, id);
                        }
                    }
                }
                else
                {
                    writer.Write((int)0);
                }

                // Missions
                writer.Write(CompletedSideMissions.Count);
                foreach (Guid id in CompletedSideMissions)
                {
                    NetworkHelper.Write(writer, id);
                }

                writer.Write(RedeemableSideMissionsToReveal.Count);
                foreach (Guid id in RedeemableSideMissionsToReveal)
                {
                    NetworkHelper.Write(writer, id);
                }
            }

            // Each hero is prefixed by the internal name of the character at the same index, so
            // the reader can match records by name even if the character order changes; this
            // depends on Heroes being parallel to Characters.
            writer.Write(Heroes.Count);
            for (int i = 0; i < Heroes.Count; ++i)
            {
                writer.Write(CharacterManager.Singleton.Characters[i].InternalName);
                Heroes[i].Write(writer);
            }
        }
        /// <summary>
        /// The version argument is not used; the real version is read from the stream. Resetting
        /// first means any field that an older version lacks keeps its default. Returns false only
        /// when the base class rejects its part, and leaves reading further fields to exceptions
        /// from the reader.
        /// </summary>
        public override bool Read(BinaryReader reader, int version)
        {
            Console.WriteLine("Read SaveGame");

            Reset();
            ResetHeroProgression();

            Console.WriteLine("Reset Done");

            _version = reader.ReadInt32();
            Console.WriteLine("Version Read {0}", _version);
            // Base data is read with the stream's version, and nothing else is read if the base
            // rejects it.
            if (base.Read(reader, _version))
            {
                if (LeaderboardManagerBase.Singleton != null)
                {
                    LeaderboardManagerBase.Singleton.Username = reader.ReadString();
                }

                PlayerName = reader.ReadString();
                Vibration = reader.ReadBoolean();
                Console.WriteLine("PlayerName Read {0}, Vibration {1}", PlayerName, Vibration);
                Console.WriteLine("ReadStoryProperties");
                ReadStoryProperties(reader, _version, false);
                Console.WriteLine("ReadStoryProperties Done");
                // Fields are gated on the version that introduced them: flags at 13, survival
                // level at 15, custom config at 12; the timestamp is read in every version.
                if (_version >= 13)
                {
                    HasSeenHowToPlayStory = reader.ReadBoolean();
                    HasSeenHowToPlayArcade = reader.ReadBoolean();
                }

                if (_version >= 15)
                {
                    HighestSurvivalLevel = reader.ReadInt32();
                }

                if (_version >= 12)
                    CustomGameConfig.Singleton.Read(reader);

                Timestamp = reader.ReadInt64();
                // After a successful read the in-memory save is treated as current-format, so the
                // next Write produces a current-version file.
                _version = SAVEGAME_CURRENTVERSION;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mirror of WriteStoryProperties, branching on the same forNetwork flag. The version
        /// argument decides which optional fields exist: difficulty from 11, waypoint and completed
        /// missions from 4, legacy stats up to 6, string Guids before 9, redeemable missions from
        /// 10 and the hero block above 4.
        /// </summary>
        public void ReadStoryProperties(BinaryReader reader, int version, bool forNetwork)
        {
            Console.WriteLine("ReadStoryProperties start");

            if (version >= 11)
            {
                Console.WriteLine("StoryDifficulty");
                StoryDifficulty = (Difficulty)reader.ReadByte();
            }
            Console.WriteLine("LevelsInfoClear");
            // Level records are replaced, not merged.
            LevelsInfo.Clear();

            var levelCount = reader.ReadInt32();

            for (int j = 0; j < levelCount; ++j)
            {
                Console.WriteLine("LevelsCount read {0}", j);
                var levelInfo = new SaveGameLevelInfo();
                levelInfo.Read(reader, version, forNetwork);
                LevelsInfo.Add(levelInfo);
            }

            if (forNetwork)
            {
                Console.WriteLine("ForNetwork, stageIndex");
                var stageIndex = (int)reader.ReadByte();
                // 255 is the writer's marker for no stage. An index that StageList cannot resolve
                // also yields an empty name.
                if (stageIndex == 255)
                {
                    LastStagePlayed = "";
                }
                else
                {
                    var data = StageList.Singleton.GetStageDataByIndex(stageIndex);
                    if (data != null)
                    {
                        LastStagePlayed = data.Name;
                    }
                    else
                    {
                        LastStagePlayed = "";
                    }
                }
            }
            else
            {
                Console.WriteLine("Else read lastStagePlayed");
                LastStagePlayed = reader.ReadString();
                if (version >= 4)
                {
                    Console.WriteLine("Read LastVisitedWayPoint");
                    LastVisitedWaypoint = NetworkHelper.ReadGuid(reader);
                }
                // Saves of version 6 and older carry a stats block at this point, which must be
                // consumed to reach the dictionaries that follow.
                if (version <= 6)
                {
                    Console.WriteLine("Read Stats");
                    ReadStats(reader, version);
                }

                Console.WriteLine("Reading dictionary for collectible items");
                // Each collection below is cleared before filling, so its content comes only from
                // the stream. Before version 9 each Guid was stored as a string and is parsed;
                // from 9 it uses NetworkHelper's Guid format.
                var pickupDictionarySize = reader.ReadInt32();
                PickedUpSideMissionCollectibles.Clear();
                for (int i = 0; i < pickupDictionarySize; ++i)
                {
                    Console.WriteLine("{0}", i);
                    var idealKey = reader.ReadInt32();
                    var idsArraySize = reader.ReadInt32();
                    List<Guid> ids = new List<Guid>(idsArraySize);
                    for(int idsIndex = 0; idsIndex < idsArraySize; ++idsIndex)
                    {
                        if (version < 9)
                        {
                            ids.Add(Guid.Parse(reader.ReadString()));
                        }
                        else
                        {
                            ids.Add(NetworkHelper.ReadGuid(reader));
                        }
                    }
                    // Dictionary.Add throws if the stream repeats a key, which CreateFromBytes
                    // turns into a null result.
                    PickedUpSideMissionCollectibles.Add((SideMissionCollectibleType)idealKey, ids);
                }

                Console.WriteLine("Count unlocked NPCs to reveal");
                int npcRevealDictionarySize = reader.ReadInt32();
                UnlockedSideMissionNPCsToReveal.Clear();
                for (int dictionaryIndex = 0; dictionaryIndex < npcRevealDictionarySize; ++dictionaryIndex)
                {
                    Console.WriteLine("{0}", dictionaryIndex);
                    var entityType = reader.ReadInt32();
                    var idsArraySize = reader.ReadInt32();
                    List<Guid> ids = new List<Guid>(idsArraySize);
                    for (int idsIndex = 0; idsIndex < idsArraySize; ++idsIndex)
                    {
                        if (version < 9)
                        {
                            ids.Add(Guid.Parse(reader.ReadString()));
                        }
                        else
                        {
                            ids.Add(NetworkHelper.ReadGuid(reader));
                        }
                    }
                    UnlockedSideMissionNPCsToReveal.Add((Actor.CameoPickup.CameoType)entityType, ids);
                }

                Console.WriteLine("Count unlocked NPCs");
                int npcDictionarySize = reader.ReadInt32();
                UnlockedSideMissionNPCs.Clear();
                for (int dictionaryIndex = 0; dictionaryIndex < npcDictionarySize; ++dictionaryIndex)
                {
                    Console.WriteLine("{0}", dictionaryIndex);
                    var entityType = reader.ReadInt32();
                    var idsArraySize = reader.ReadInt32();
                    List<Guid> ids = new List<Guid>(idsArraySize);
                    for (int idsIndex = 0; idsIndex < idsArraySize; ++idsIndex)
                    {
                        if (version < 9)
                        {
                            ids.Add(Guid.Parse(reader.ReadString()));
                        }
                        else
                        {
                            ids.Add(NetworkHelper.ReadGuid(reader));
                        }
                    }
                    UnlockedSideMissionNPCs.Add((Actor.CameoPickup.CameoType)entityType, ids);
                }

                if (version >= 4)
                {
                    Console.WriteLine("Completed Side Missions Id Count");
                    CompletedSideMissions.Clear();
                    int completedSideMissionsCount = reader.ReadInt32();
                    for(int idIndex = 0; idIndex < completedSideMissionsCount; ++idIndex)
                    {
                        CompletedSideMissions.Add(NetworkHelper.ReadGuid(reader));
                    }
                }

                if (version >= 10)
                {
                    Console.WriteLine("RedeemableSideMissionsToReveal");
                    RedeemableSideMissionsToReveal.Clear();
                    int revealedSidesMissionCount = reader.ReadInt32();
                    for (int i = 0; i < revealedSidesMissionCount; ++i)
                    {
                        RedeemableSideMissionsToReveal.Add(NetworkHelper.ReadGuid(reader));
                    }
                }
            }

            // Network packets do not carry the NPC dictionaries, so revealed cameos are rebuilt
            // from each level's CameosPickedUp, grouped by the cameo type StageList reports; ids
            // whose type is Invalid are skipped.
            if (forNetwork)
            {
                foreach (var levelInfo in LevelsInfo)
                {
                    foreach (var cameoPickedup in levelInfo.CameosPickedUp)
                    {
                        Actor.CameoPickup.CameoType type = StageList.Singleton.GetTypeOfCameo(cameoPickedup);
                        if (type != Actor.CameoPickup.CameoType.Invalid)
                        {
                            if (!UnlockedSideMissionNPCs.ContainsKey(type))
                            {
                                UnlockedSideMissionNPCs.Add(type, new List<Guid>());
                            }
                            UnlockedSideMissionNPCs[type].Add(cameoPickedup);
                        }
                    }
                }
            }

            // Version 3 saves are rejected by throwing after the story data has been read.
            if (version == 3)
            {
                throw new NotImplementedException("No longer supported.");
            }

            // Version 4 saves have no hero block, so heroes keep the defaults from
            // ResetHeroProgression.
            if (version > 4)
            {
                var heroCount = reader.ReadInt32();
                for (int idx = 0; idx < heroCount; ++idx)
                {
                    Console.WriteLine("Hero internal name {0}", idx);
                    string heroInternalName = reader.ReadString();
                    // Records whose name no longer maps to a valid index are read into a discarded
                    // HeroInfo, purely to advance the reader past their bytes.
                    int heroIndex = CharacterManager.Singleton.GetCharacterIndexByInternalName(heroInternalName);
                    if (heroIndex >= 0 && heroIndex < Heroes.Count)
                    {
                        // Hero records are read with the _version field, not with the version
                        // argument; on the Read path that field already holds the stream's
                        // version.
                        Heroes[heroIndex].Read(reader, _version);
                    }
                    else
                    {
                        HeroInfo nullHero = new HeroInfo();
                        nullHero.Read(reader, _version);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the incoming save into a scratch instance and, if its timestamp is strictly newer,
        /// rewinds the same stream and reads it into this save. This requires a seekable stream,
        /// and an equal or older timestamp keeps local data. Either way the save ends up marked as
        /// loaded and merged.
        /// </summary>
        public override void Merge(BinaryReader reader)
        {
            var remoteSaveGame = new SaveGame(PlayerIndex);
            remoteSaveGame.SaveSlot = SaveSlot;
            remoteSaveGame.Read(reader, 0);

            if (remoteSaveGame.Timestamp > Timestamp)
            {
                reader.BaseStream.Seek(0, SeekOrigin.Begin);
                Read(reader, 0);
            }

            _loaded = true;
            _isMerged = true;
        }

        /// <summary>
        /// Story data goes first and base data second, the same order ReadPacket uses.
        /// </summary>
        public override void WritePacket(BinaryWriter writer, PlayerInfo playerInfo)
        {
            WriteStoryProperties(writer, true);
            base.WritePacket(writer, playerInfo);
        }
        /// <summary>
        /// Network data is always read as the current version, so both peers must run the same
        /// format.
        /// </summary>
        public override void ReadPacket(BinaryReader reader)
        {
            Console.WriteLine("Read Packet SaveGame");

            ReadStoryProperties(reader, SAVEGAME_CURRENTVERSION, true);
            base.ReadPacket(reader);
        }

        /// <summary>
        /// Indexes LevelsInfo directly, so an out-of-range index throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public SaveGameLevelInfo GetLevelInfo(int index)
        {
            var levelInfo = LevelsInfo[index];
            return levelInfo;
        }

        /// <summary>
        /// Returns null when no record has that stage name.
        /// </summary>
        public SaveGameLevelInfo GetLevelInfo(string levelName)
        {
            var levelInfo = LevelsInfo.Find(x => x.StageName == levelName);
            return levelInfo;
        }

        /// <summary>
        /// "All" is a special name: it recurses over every non-debug stage in StageList and is true
        /// only if each has a completion count above zero. Any other name is true only when its
        /// record exists and has been completed at least once.
        /// </summary>
        public bool IsLevelCompleted(string levelname)
        {
            if (levelname == "All")
            {
                foreach (var l in StageList.Singleton.Items)
                {
                    if (l.IsDebugOnly == false && IsLevelCompleted(l.Name) == false)
                        return false;
                }
                return true;
            }
            else
            {
                var info = GetLevelInfo(levelname);
                if (info != null)
                {
                    return info.CompletionCount > 0;
                }
                return false;
            }
        }

        /// <summary>
        /// Finds the record for a stage or appends a new one with zero completions, so callers
        /// always get a record stored in LevelsInfo.
        /// </summary>
        public SaveGameLevelInfo GetOrCreateLevelInfo(string stageName)
        {
            var info = LevelsInfo.Find(x => x.StageName == stageName);
            if (info == null)
            {
                info = new SaveGameLevelInfo
                {
                    StageName = stageName,
                    CompletionCount = 0
                };

                LevelsInfo.Add(info);
            }
            return info;
        }

        /// <summary>
        /// Multi-line debug dump of the save header, each hero's survival crystals and the story
        /// data.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append("SaveGame: " + Filename);
            builder.Append("\n VERSION: " + _version + " (CURRENTVERSION: " + SAVEGAME_CURRENTVERSION + ")");
            builder.Append("\n Timestamp: " + Timestamp);
            builder.Append("\n Vibration: " + Vibration);
            builder.Append("\n HighestSurvivalLevel: " + HighestSurvivalLevel);
            builder.Append("\n Survival Crystals: ");
            foreach (var hero in Heroes)
            {
                builder.Append("[");
                // Reads exactly six crystal slots per hero, joined by dashes, for example
                // "[1-0-2-0-0-3] ".
                for (int idx = 0; idx < 6; ++idx)
                {
                    builder.Append(hero.SurvivalCrystals[idx] + (idx < 5 ? "-" : ""));
                }
                builder.Append("] ");
            }
            builder.Append("\n Story Save: ");
            builder.Append(StoryPropertiesToString());
            return builder.ToString();
        }

        /// <summary>
        /// Debug text for the story fields; Guids are appended back to back and dictionary entries
        /// are shown as "[TypeName(count): ids] ".
        /// </summary>
        public string StoryPropertiesToString()
        {
            var builder = new StringBuilder();

            builder.Append("\n LevelsInfo: ");
            foreach (var info in LevelsInfo)
            {
                builder.Append(info.ToString());
            }
            builder.Append("\n LastStagePlayed: " + LastStagePlayed);
            builder.Append("\n LastVisitedWaypoint: " + LastVisitedWaypoint);

            builder.Append("\n CompletedSideMissions (" + CompletedSideMissions.Count + "): ");
            foreach(var completed in CompletedSideMissions)
            {
                builder.Append(completed.ToString());
            }

            builder.Append("\n RedeemableSideMissionsToReveal (" + RedeemableSideMissionsToReveal.Count + "): ");
            foreach (var revealed in RedeemableSideMissionsToReveal)
            {
                builder.Append(revealed.ToString());
            }

            builder.Append("\n UnlockedSideMissionNPCsToReveal (" + UnlockedSideMissionNPCsToReveal.Count + "): ");
            foreach (var revealed in UnlockedSideMissionNPCsToReveal)
            {
                builder.Append("[" + Enum.GetName(typeof(Actor.CameoPickup.CameoType), revealed.Key) + "(" + revealed.Value.Count + "):");
                foreach (var element in revealed.Value)
                {
                    builder.Append(" " + element.ToString());
                }
                builder.Append("] ");
            }

            builder.Append("\n UnlockedSideMissionNPCs (" + UnlockedSideMissionNPCs.Count + "): ");
            foreach (var revealed in UnlockedSideMissionNPCs)
            {
                builder.Append("[" + Enum.GetName(typeof(Actor.CameoPickup.CameoType), revealed.Key) + "(" + revealed.Value.Count + "):");
                foreach (var element in revealed.Value)
                {
                    builder.Append(" " + element.ToString());
                }
                builder.Append("] ");
            }

            return builder.ToString();
        }

        public override void RenderDebug()
        {
        }

        // Data related methods

        public bool IsSideMissionCollectiblePickedUp(SideMissionCollectibleType type, Guid Id )
        {
            PickedUpSideMissionCollectibles.TryGetValue(type, out List<Guid> ids);
            if (ids == null)
                return false;

            return ids.Contains(Id);
        }

        /// <summary>
        /// Convenience overload that takes the type and id from the pickup actor.
        /// </summary>
        public void OnSideMissionCollectiblePickUp(string stageName, global::Paris.Game.Actor.SideMissionCollectible pickup, bool save = true)
        {
            OnSideMissionCollectiblePickUp(stageName, pickup.CollectibleType, pickup.Id, save);
        }
        
        /// <summary>
        /// Records a collectible once per id. It also adds the id to the stage's level record when
        /// a stage name is given, then checks whether the type is now complete. Repeat ids return
        /// early with no side effects.
        /// </summary>
        public void OnSideMissionCollectiblePickUp(string stageName, SideMissionCollectibleType type, Guid id, bool save = true)
        {
            if (PickedUpSideMissionCollectibles.TryGetValue(type, out List<Guid> ids))
            {
                if (ids.Contains(id))
                    return; // Don't add repeated.
            }
            else
            {
                ids = new List<Guid>();
                PickedUpSideMissionCollectibles.Add(type, ids);
            }
            ids.Add(id);

            if (!string.IsNullOrEmpty(stageName))
            {
                var info = GetOrCreateLevelInfo(stageName);
                info.CollectiblesPickedUp.Add(id);
            }
            
            // When the number picked up reaches the stage list's collection size, the type's side
            // mission becomes redeemable. For example, with 5 collectibles of a type, the 5th
            // distinct pickup triggers it. OnSideMissionRedeemable runs with its default save
            // flag, so it raises a save request even when save is false.
            if (StageList.Singleton.CollectibleList.TryGetValue(type, out var collection))
            {
                var pickedUpCount = GetNumberOfPickupType(type);
                if (pickedUpCount >= collection.Count)
                {
                    Guid missionId = GameSettings.Singleton.GetSideMissionID(type);

                    OnSideMissionRedeemable(missionId);
                }
            }
            // Saving and the achievement check run only when the caller asks for it.
            if (save)
            {
                SaveDisabled = false;
                RequestSave = true;

                AntiqueStoreAchievementInfo.UpdateAntiqueStoreAchievement(this);
            }
        }

        /// <summary>
        /// Undoes a pickup. A type whose list becomes empty is removed entirely, and the stage's
        /// record is created if missing before the id is removed from it.
        /// </summary>
        public void ResetSideMissionCollectible(string stageName, SideMissionCollectibleType type, Guid id)
        {
            if (PickedUpSideMissionCollectibles.TryGetValue(type, out List<Guid> ids))
            {
                ids.Remove(id);
                if (ids.Count <= 0)
                {
                    PickedUpSideMissionCollectibles.Remove(type);
                }
            }

            if (!string.IsNullOrEmpty(stageName))
            {
                var info = GetOrCreateLevelInfo(stageName);
                info.CollectiblesPickedUp.Remove(id);
            }
        }

        /// <summary>
        /// Number of distinct ids picked up for a type; 0 when the type has none.
        /// </summary>
        public int GetNumberOfPickupType(SideMissionCollectibleType type)
        {
            if (PickedUpSideMissionCollectibles.TryGetValue(type, out List<Guid> ids) == false)
            {
                return 0;
            }
            return ids.Count;
        }

        /// <summary>
        /// A cameo counts as freed if its id is in either the revealed or the pending dictionary.
        /// </summary>
        public bool IsSideMissionCameoFreed(Actor.CameoPickup.CameoType type, Guid Id)
        {
            UnlockedSideMissionNPCs.TryGetValue(type, out List<Guid> ids);
            if(ids != null)
            {
                if (ids.Contains(Id))
                    return true;
            }

            UnlockedSideMissionNPCsToReveal.TryGetValue(type, out ids);
            if (ids != null)
            {
                if (ids.Contains(Id))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Convenience overload that takes the type and id from the cameo actor.
        /// </summary>
        public void OnSideMissionCameoFreed(string stageName, Actor.CameoPickup cameo, bool save = true)
        {
            OnSideMissionCameoFreed(stageName, cameo.CameoPickupType, cameo.Id, save);
        }
        
        /// <summary>
        /// Returns early if the id is already listed under a revealed type. Otherwise, for a type
        /// that is already revealed, the id is added to that list. The id is then added to the
        /// pending list for its type too, unless it is already there. Saving is requested only when
        /// a stage name is given.
        /// </summary>
        public void OnSideMissionCameoFreed(string stageName, Actor.CameoPickup.CameoType type, Guid id, bool save = true)
        {
            if (UnlockedSideMissionNPCs.ContainsKey(type))
            {
                UnlockedSideMissionNPCs.TryGetValue(type, out List<Guid> current);
                if (current.Contains(id))
                    return;
                current?.Add(id);
            }

            List<Guid> toReveal;
            if (UnlockedSideMissionNPCsToReveal.ContainsKey(type))
            {
                UnlockedSideMissionNPCsToReveal.TryGetValue(type, out toReveal);
                if (toReveal.Contains(id))
                    return; // Don't add repeated.
            }
            else
            {
                toReveal = new List<Guid>();
                UnlockedSideMissionNPCsToReveal.Add(type, toReveal);
            }
            toReveal?.Add(id);
            
            if (!string.IsNullOrEmpty(stageName))
            {
                var info = GetOrCreateLevelInfo(stageName);
                info.CameosPickedUp.Add(id);

                if (save)
                {
                    SaveDisabled = false;
                    RequestSave = true;
                }
            }
        }

        /// <summary>
        /// Removes the id from both cameo dictionaries, dropping any type whose list becomes empty,
        /// and from the stage's cameo list, creating that record if it is missing.
        /// </summary>
        public void ClearMissionCameoFreed(string stageName, Actor.CameoPickup.CameoType type, Guid id)
        {
            if (UnlockedSideMissionNPCs.ContainsKey(type))
            {
                UnlockedSideMissionNPCs.TryGetValue(type, out List<Guid> ids);

                if (ids.Contains(id))
                {
                    ids.Remove(id);
                }

                if (ids.Count <= 0)
                {
                    UnlockedSideMissionNPCs.Remove(type);
                }
            }

            if (UnlockedSideMissionNPCsToReveal.ContainsKey(type))
            {
                UnlockedSideMissionNPCsToReveal.TryGetValue(type, out List<Guid> ids);

                if (ids.Contains(id))
                {
                    ids.Remove(id);
                }

                if (ids.Count <= 0)
                {
                    UnlockedSideMissionNPCsToReveal.Remove(type);
                }
            }

            if (!string.IsNullOrEmpty(stageName))
            {
                var info = GetOrCreateLevelInfo(stageName);
                info.CameosPickedUp.Remove(id);
            }
        }

        /// <summary>
        /// Count of revealed cameo ids for a type, or 0 if the type has not been revealed.
        /// </summary>
        public int GetNumberOfCameoType(Actor.CameoPickup.CameoType type)
        {
            if (UnlockedSideMissionNPCs.ContainsKey(type))
            {
                UnlockedSideMissionNPCs.TryGetValue(type, out List<Guid> ids);
                return ids.Count;
            }

            return 0;
        }

        /// <summary>
        /// Count of cameo ids still waiting to be revealed for a type, or 0.
        /// </summary>
        public int GetNumberOfCameoTypeToReveal(Actor.CameoPickup.CameoType type)
        {
            if (UnlockedSideMissionNPCsToReveal.ContainsKey(type))
            {
                UnlockedSideMissionNPCsToReveal.TryGetValue(type, out List<Guid> ids);
                return ids.Count;
            }

            return 0;
        }

        /// <summary>
        /// Reveals a type once: its pending id list, or an empty list if there is none, becomes the
        /// revealed list, and the pending entry is removed. If the type is already revealed nothing
        /// changes, and any pending ids for it stay where they are.
        /// </summary>
        public void OnCameoTypeRevealed(Actor.CameoPickup.CameoType type, bool save = true)
        {
            if (!UnlockedSideMissionNPCs.ContainsKey(type))
            {
                List<Guid> toAdd = new List<Guid>();
                // TryGetValue sets toAdd to null on a miss, so a new list is created again here.
                if (!UnlockedSideMissionNPCsToReveal.TryGetValue(type, out toAdd))
                    toAdd = new List<Guid>();
                UnlockedSideMissionNPCs.Add(type, toAdd);
                UnlockedSideMissionNPCsToReveal.Remove(type);

                if (save)
                {
                    SaveDisabled = false;
                    RequestSave = true;

                    BiggestFanAchievementInfo.UpdateBiggestFanAchievement(this);
                }
            }
        }

        /// <summary>
        /// Also returns false if the completed list is null.
        /// </summary>
        public bool IsSideMissionCompleted(Guid id)
        {
            if (CompletedSideMissions != null && CompletedSideMissions.Contains(id))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds the mission to the reveal queue at most once; a save is still requested on repeat
        /// calls when save is true.
        /// </summary>
        public void OnSideMissionRedeemable(Guid id, bool save = true)
        {
            if (!RedeemableSideMissionsToReveal.Contains(id))
            {
                RedeemableSideMissionsToReveal.Add(id);
            }
            if (save)
            {
                SaveDisabled = false;
                RequestSave = true;
            }
        }
        /// <summary>
        /// Removes the mission from the reveal queue after it has been shown; removing an absent id
        /// changes nothing.
        /// </summary>
        public void OnRedeemableSideMissionRevealed(Guid id, bool save = true)
        {
            RedeemableSideMissionsToReveal.Remove(id);
            if (save)
            {
                SaveDisabled = false;
                RequestSave = true;
            }
        }
        /// <summary>
        /// Marks the mission completed at most once; saving also refreshes the Multitasker
        /// achievement.
        /// </summary>
        public void OnSideMissionCompleted(Guid id, bool save = true)
        {
            if (!CompletedSideMissions.Contains(id))
            {
                CompletedSideMissions.Add(id);
            }
            if (save)
            {
                SaveDisabled = false;
                RequestSave = true;

                MultitaskerAchievementInfo.UpdateMultitaskerAchievement(this);
            }
        }

        /// <summary>
        /// Drops the mission from both the completed and the redeemable lists without requesting a
        /// save.
        /// </summary>
        public void ResetSideMission(Guid id)
        {
            CompletedSideMissions.Remove(id);
            RedeemableSideMissionsToReveal.Remove(id);
        }


        /// <summary>
        /// Converts cumulative crystal requirements into values relative to the current level. For
        /// example, if level 1 needs 10 crystals, level 2 needs 25 and the player has 18 at power
        /// level 2, the outputs are 15 for the level and 8 for the total. Level 0 uses 0 as the
        /// previous requirement. The return value is false when powerLevel is at or past the last
        /// entry in the list.
        /// </summary>
        public static bool GetSurvivalPowerLevelStrictRequirements(int powerLevel, int crystalTotal, out int strictLevelRequirement, out int strictCrystalTotal)
        {
            var prevLevelCrystalRequirement = powerLevel > 0 ? SurvivalPowerLevelList.Singleton.GetCrystalRequirement(powerLevel - 1) : 0;
            var levelCrystalRequirement = SurvivalPowerLevelList.Singleton.GetCrystalRequirement(powerLevel);
            strictLevelRequirement = levelCrystalRequirement - prevLevelCrystalRequirement;
            strictCrystalTotal = crystalTotal - prevLevelCrystalRequirement;

            // Return false if we're already at max level.
            return powerLevel < SurvivalPowerLevelList.Singleton.Items.Count;
        }

        public void LogDump()
        {
            
        }


        // GPGS save conflicts
        public static int GetProgressLevel(byte[] save, int playerIndex = 0)
        {
            // Returns the sum of all heroes' power levels, or 0 when the bytes cannot be read.
            SaveGame saveGame = CreateFromBytes(save, playerIndex);
            if (saveGame == null)
            {
                Console.WriteLine("GetProgressLevel - Save corrupted, progress level will be 0");
                return 0;
            }
            else
            {
                return saveGame.GetPowerLevelScore();
            }
        }
        /// <summary>
        /// Uses -1 so the main overload falls back to the player index currently being loaded.
        /// </summary>
        public static bool MergeFromBytes(byte[] local, byte[] remote)
        {
            return MergeFromBytes(local, remote, -1);
        }

        /// <summary>
        /// Returns true to keep the local save and false to take the remote one. Unreadable input
        /// decides first: if only local fails, remote wins; if remote fails or both fail, the
        /// result is true. Otherwise it compares total power level, then total hero score, then the
        /// summed completion counts, and finally timestamps. Equal timestamps pick remote, because
        /// the test is strictly greater.
        /// </summary>
        public static bool MergeFromBytes(byte[] local, byte[] remote, int playerIndex = -1)
        {
            if (playerIndex == -1)
            {
                playerIndex = SaveSystemBase.Singleton.CurrentLoadingPlayerIndex;
            }

            // GPGS can be run with null, or saves that are shorter than the current save version. Fix for these cases.
            SaveGame localSave = CreateFromBytes(local, playerIndex);
            SaveGame remoteSave = CreateFromBytes(remote, playerIndex);

            // Return 'true' if corrupted save, never do so for valid saves, which would cause an upload overriding progress.
            if (localSave == null && remoteSave == null)
            {
                Console.WriteLine("[SaveConflicts] Both conflicts corrupted!");
                return true;
            }
            else if (localSave == null)
            {
                Console.WriteLine("[SaveConflicts] Local save conflicts corrupted, using remote!");
                return false;
            }
            else if (remoteSave == null)
            {
                Console.WriteLine("[SaveConflicts] Remote save conflicts corrupted, using local!");
                return true;
            }

            // Compare save game scores, in this order.
            // If the values somehow invert between conflicts, we need to respect each pair of saves by picking the correct and same variables.

            // Return 'true' if chosing local, 'false' if chosing remote.
            bool usingLocal;

            // 1. Power Level (Total Survival Crystal count)
            int localPowerLevel = localSave.GetPowerLevelScore();
            int remotePowerLevel = remoteSave.GetPowerLevelScore();
            if (localPowerLevel != remotePowerLevel)
            {
                usingLocal = localPowerLevel > remotePowerLevel;
                Console.WriteLine("[SaveConflicts] Local powerLevel {0}, remote powerLevel {1}, using {2}.", localPowerLevel, remotePowerLevel, usingLocal ? "local" : "remote");
                return usingLocal;
            }

            // 2. Total Character Score
            int localScore = localSave.GetTotalScore();
            int remoteScore = remoteSave.GetTotalScore();
            if (localScore != remoteScore)
            {
                usingLocal = localScore > remoteScore;
                Console.WriteLine("[SaveConflicts] Local score {0}, remote score {1}, using {2}.", localScore, remoteScore, usingLocal ? "local" : "remote");
                return usingLocal;
            }

            // 3. Story levels completed count
            int localLevelCompleted = localSave.GetLevelCompletedCount();
            int remoteLevelCompleted = remoteSave.GetLevelCompletedCount();
            if (localLevelCompleted != remoteLevelCompleted)
            {
                usingLocal = localLevelCompleted > remoteLevelCompleted;
                Console.WriteLine("[SaveConflicts] Local level completed count {0}, remote level completed count {1}, using {2}.", localLevelCompleted, remoteLevelCompleted, usingLocal ? "local" : "remote");
                return usingLocal;
            }

            // 4. Last save timestamp
            usingLocal = localSave.Timestamp > remoteSave.Timestamp;
            Console.WriteLine("[SaveConflicts] Local timestamp {0}, remote timestamp {1}, using {2}.", localSave.Timestamp, remoteSave.Timestamp, usingLocal ? "local" : "remote");
            return usingLocal;
        }

        /// <summary>
        /// Parses a full save from bytes and returns null instead of throwing. A false result from
        /// Read and any exception count as failure; null data makes the MemoryStream constructor
        /// throw, so it fails too. The 0 passed to Read is ignored, since Read takes the version
        /// from the data itself.
        /// </summary>
        public static SaveGame CreateFromBytes(byte[] data, int playerIndex)
        {
            bool failedToRead = false;
            SaveGame save = new SaveGame(playerIndex);
            try
            {
                using (var stream = new MemoryStream(data))
                {
                    using (var reader = new BinaryReader(stream))
                    {
                        failedToRead = !save.Read(reader, 0);
                    }
                }
            }
            catch (Exception exc)
            {
                failedToRead = true;
                Console.WriteLine("CreateFromBytes error: {0}", exc.ToString());
            }

            // If failed to read, it means the save is corrupted, and can't be read.
            if (failedToRead == true)
            {
                return null;
            }
            else
            {
                return save;
            }
        }

        /// <summary>
        /// Sum of hero power levels; first tie-breaker in MergeFromBytes.
        /// </summary>
        private int GetPowerLevelScore()
        {
            int val = 0;
            if(Heroes != null)
            {
                foreach (var hero in Heroes)
                {
                    val += hero.PowerLevel;
                }
            }

            return val;
        }
        /// <summary>
        /// Sum of hero scores; second tie-breaker in MergeFromBytes.
        /// </summary>
        private int GetTotalScore()
        {
            int val = 0;
            if (Heroes != null)
            {
                foreach (var hero in Heroes)
                {
                    val += hero.Score;
                }
            }

            return val;
        }
        /// <summary>
        /// Sum of completion counts over all level records, so replays count. For example, two
        /// levels finished 3 and 1 times give 4.
        /// </summary>
        private int GetLevelCompletedCount()
        {
            int val = 0;
            if(LevelsInfo != null)
            {
                foreach (var info in LevelsInfo)
                {
                    val += info.CompletionCount;
                }
            }

            return val;
        }
    }
}
