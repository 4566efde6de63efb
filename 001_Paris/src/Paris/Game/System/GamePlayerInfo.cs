/*
 * Extends the base player record with game-specific state: the chosen character and palette,
 * health, ninja power and lives, combo tracking and per-level statistics. Score, power level and
 * survival crystals are not stored on the object but read and written through the hero entry in
 * the SaveGame, with a different entry for each game mode. StartGame sets the starting values for
 * each mode and then calls StartLevel, which re-applies the Story or Survival bonuses and, for the
 * local player, clears the level's counters and sends the info to the network. WritePacket and
 * ReadPacket carry the same fields in the same order.
 */
using System;
using System.IO;
using System.Linq;
using Paris.System.Input;
using CalteRia.System;
using CalteRia.System.Input;
using CalteRia.Controller;
using CalteRia.Graphics;
using CalteRia.Scene;
using CalteRia.Save;
using CalteRia.Context;
using CalteRia.System.Networking;
using Paris.Game.Data;
using Paris.Game.Actor;
using Paris.Game.System.Progression;

namespace Paris.Game.System
{
    public class GamePlayerInfo : PlayerInfo
    {
        /// <summary>
        /// Used as the "none" marker for the selected character and for both mutation indexes.
        /// </summary>
        public const byte INVALID_CHARACTER = 255;

        /// <summary>
        /// Score is stored in the save, keyed by the selected character. Story uses the hero's
        /// single Score, Survival uses SurvivalScore keyed by PlayerID, and any other mode uses
        /// ArcadeScore keyed by PlayerID.
        /// </summary>
        public int Score
        {
            set
            {
                // With no character chosen or no save attached, the write is dropped.
                if (SelectedCharacter == INVALID_CHARACTER || Save == null)
                    return;

                switch (GameInfo.Singleton.GameMode)
                {
                    case GameMode.Story:
                        ((SaveGame)Save).Heroes[SelectedCharacter].Score = value;
                        break;
                    case GameMode.Survival:
                        ((SaveGame)Save).Heroes[SelectedCharacter].SurvivalScore[PlayerID] = value;
                        break;
                    default:
                        ((SaveGame)Save).Heroes[SelectedCharacter].ArcadeScore[PlayerID] = value;
                        break;
                }
            }
            get
            {
                if (SelectedCharacter == INVALID_CHARACTER || Save == null)
                    return 0;

                var heroInfo = ((SaveGame)Save).Heroes[SelectedCharacter];
                switch (GameInfo.Singleton.GameMode)
                {
                    case GameMode.Story:
                        return heroInfo.Score;
                    case GameMode.Survival:
                        // A player with no entry yet reads as 0 rather than failing the lookup;
                        // the setter's indexer assignment creates the entry.
                        if (!heroInfo.SurvivalScore.ContainsKey(PlayerID))
                            return 0;

                        return heroInfo.SurvivalScore[PlayerID];
                    default:
                        if (!heroInfo.ArcadeScore.ContainsKey(PlayerID))
                            return 0;

                        return heroInfo.ArcadeScore[PlayerID];
                }
            }
        }

        /// <summary>
        /// Power level exists only in Story. In other modes the getter returns 0 and the setter
        /// does nothing, which also makes GetPowerLevelBonuses yield no bonuses there.
        /// </summary>
        public int PowerLevel
        {
            set
            {
                if (SelectedCharacter == INVALID_CHARACTER || Save == null)
                    return;

                if (GameInfo.Singleton.GameMode == GameMode.Story)
                {
                    ((SaveGame)Save).Heroes[SelectedCharacter].PowerLevel = value;
                }
            }
            get
            {
                if (SelectedCharacter == INVALID_CHARACTER || Save == null)
                    return 0;

                if (GameInfo.Singleton.GameMode != GameMode.Story)
                    return 0;

                return ((SaveGame)Save).Heroes[SelectedCharacter].PowerLevel;
            }
        }

        /// <summary>
        /// Sum over all dimensions as computed by the hero save; 0 outside Survival or with no
        /// character or save.
        /// </summary>
        public int SurvivalCrystalTotal
        {
            get
            {
                if (SelectedCharacter == INVALID_CHARACTER || Save == null)
                    return 0;
                if (GameInfo.Singleton.GameMode != GameMode.Survival)
                    return 0;

                return ((SaveGame)Save).Heroes[SelectedCharacter].GetSurvivalCrystalTotal();
            }
        }

        int _comboPoints = 0;
        /// <summary>
        /// The setter also updates the statistics. An increase adds the difference to TotalHitCount
        /// (for example 3 to 5 adds 2) and a decrease adds nothing. LongestStreak is raised if the
        /// new value beats it. In a survival context the survival manager is notified. Every
        /// assignment, including setting it to 0, restarts the expiration timer.
        /// </summary>
        public int ComboPoints
        {
            get
            {
                return _comboPoints;
            }
            set
            {
                if (value > _comboPoints)
                {
                    TotalHitCount += (value - _comboPoints);
                }

                if (value > LongestStreak)
                {
                    LongestStreak = value;
                }

                _comboPoints = value;
                var survivalContext = ContextManager.Singleton.CurrentContext as SurvivalContext;
                if (survivalContext != null)
                {
                    survivalContext.Manager.OnComboPointsChanged(this, ComboPoints);
                }
                ComboPointsExpirationTimer = GameSettings.Singleton.ComboExpirationTime;
            }
        }
        public float ComboPointsExpirationTimer { get; set; }
        public int TotalHitCount { get; set; }
        public int LongestStreak { get; set; }
        public int EnemiesDefeated { get; set; }
        public bool FinalHitOnBoss { get; set; }
        public float TimeInAir { get; set; }
        public float TimeSprinting { get; set; }
        public float TimeDodging { get; set; }
        public int EnemiesThrown { get; set; }
        public int TotalDamageTaken { get; set; }
        public int TotalPickupsCollected { get; set; }
        public float TotalTimeIdle { get; set; }
        public int TotalDestroyedObjects { get; set; }
        public int MaxHP { get; set; } = 1;
        public int HP { get; set; } = 1;
        public byte LoadedMutationIndex { get; set; } = INVALID_CHARACTER;
        public byte ActiveMutationIndex { get; set; } = INVALID_CHARACTER;
        public int MutationMaxHP { get; set; } = 1;
        public int MutationHP { get; set; } = 1;
        public int NP { get; set; } = 1;
        public int NPStacks { get; set; } = 1;
        public int MaxNPStacks { get; set; } = 1;
        public int Lives { get; set; } = 1;
        public byte SelectedCharacter { get; set; } = INVALID_CHARACTER;
        public byte SelectedPalette { get; set; } = 1;
        public bool CanVote { get; set; }
        /// <summary>
        /// A player counts as ready for the opening cutscene only once a character has been chosen.
        /// </summary>
        public override bool IsReadyForStartingCutscene { get { return base.IsReadyForStartingCutscene && SelectedCharacter != INVALID_CHARACTER; } }

        public override bool CanCurrentlySpawn
        {
            get
            {
                // Story mode does not limit spawning by lives; other modes need at least one life
                // left.
                return base.CanCurrentlySpawn &&
                    (GameInfo.Singleton.GameMode == GameMode.Story || Lives > 0);
            }
        }
        public bool ShouldBeGameOverSurvival 
        { 
            get 
            { 
                // True only while this player is in the active scene with no lives left, in
                // Survival, and while the scene's spawner is enabled.
                return Scene2d.Active.HasPlayer(this) 
                    && Lives <= 0 
                    && GameInfo.Singleton.GameMode == GameMode.Survival
                    && Scene2d.Active.SpawnerEnabled;
            } 
        }

        public bool CanBeConsideredToVote
        {
            get
            {
                return Scene2d.Active.HasPlayer(this) && Lives > 0;
            }
        }

        public GamePlayerInfo(ParisInputType inputType, byte playerID, MainController controller, PlayerSave save)
            : base(inputType, playerID, controller, save) { }

        /// <summary>
        /// Clears the character choice and sets the palette back to 1 after the base reset.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            SelectedCharacter = INVALID_CHARACTER;
            SelectedPalette = 1;
        }

        /// <summary>
        /// Adds up the unlock at each power level from 1 up to the current level. ExtraLife and
        /// ExtraHP add the level's Amount, while ExtraNP always adds one stack whatever its Amount.
        /// For example, ExtraHP levels with Amount 10 at levels 2 and 4 plus an ExtraLife Amount 1
        /// at level 3 give extraHP 20 and extraLives 1 at power level 4. Levels with no stats entry
        /// are skipped.
        /// </summary>
        private void GetPowerLevelBonuses(out int extraHP, out int extraNPStacks, out int extraLives)
        {
            extraHP = 0;
            extraNPStacks = 0;
            extraLives = 0;

            int powerLevel = PowerLevel;
            for (int i = 1; i <= powerLevel; ++i)
            {
                PowerLevelStats powerLevelStats = PowerLevelList.Singleton.GetPowerLevel(i);
                if (powerLevelStats != null && powerLevelStats.Type == PowerLevelUnlockType.ExtraLife)
                {
                    extraLives += powerLevelStats.Amount;
                }
                else if (powerLevelStats != null && powerLevelStats.Type == PowerLevelUnlockType.ExtraNP)
                {
                    extraNPStacks += 1;
                }
                else if (powerLevelStats != null && powerLevelStats.Type == PowerLevelUnlockType.ExtraHP)
                {
                    extraHP += powerLevelStats.Amount;
                }
            }
        }

        public void ApplyStoryStats()
        {
            int extraHP;
            int extraNPStacks;
            int extraLives;
            GetPowerLevelBonuses(out extraHP, out extraNPStacks, out extraLives);

            MaxHP = GameSettings.Singleton.StartingMaxHP + extraHP;
            // The base stack plus one per ExtraNP unlock, clamped to [1, MaxNinjaPowerStacks].
            // With a maximum of 3, two unlocks give 3 and four unlocks also give 3.
            MaxNPStacks = ParisMath.Clamp(extraNPStacks + 1, 1, GameSettings.Singleton.MaxNinjaPowerStacks);
            Lives = GameSettings.Singleton.StartingLifeCount + extraLives;
        }

        #region Survival Data Interface
        /// <summary>
        /// Returns 0 unless a character is chosen, a save is attached and the mode is Survival.
        /// </summary>
        public byte GetSurvivalCrystals(int dimension)
        {
            if (SelectedCharacter != INVALID_CHARACTER && Save != null && GameInfo.Singleton.GameMode == GameMode.Survival)
            {
                return ((SaveGame)Save).Heroes[SelectedCharacter].SurvivalCrystals[dimension];
            }
            return 0;
        }

        public void AddSurvivalCrystals(byte val, int dimension)
        {
            if (SelectedCharacter != INVALID_CHARACTER && Save != null && GameInfo.Singleton.GameMode == GameMode.Survival)
            {
                SaveGame save = Save as SaveGame;
                byte[] crystals = save.Heroes[SelectedCharacter].SurvivalCrystals;
                // A dimension outside the crystal array is ignored and nothing is saved.
                if (dimension >= 0 && dimension < crystals.Length)
                {
                    int i = crystals[dimension] + val;
                    // The count saturates at 255: 250 + 10 = 260 is stored as 255.
                    if (i > byte.MaxValue)
                    {
                        save.Heroes[SelectedCharacter].SurvivalCrystals[dimension] = byte.MaxValue;
                    }
                    else
                    {
                        save.Heroes[SelectedCharacter].SurvivalCrystals[dimension] = (byte)i;
                    }
                    // Any accepted change re-enables saving and asks for a save.
                    save.SaveDisabled = false;
                    save.RequestSave = true;
                }
            }
        }

        /// <summary>
        /// Same rules as GetPowerLevelBonuses, but indexed by crystal counts from 1 to the hero's
        /// total. Each count can match a survival power level and grant its unlock.
        /// </summary>
        private void GetSurvivalPowerLevelBonuses(out int extraHP, out int extraNPStacks, out int extraLives)
        {
            extraHP = 0;
            extraNPStacks = 0;
            extraLives = 0;

            int crystals = this.SurvivalCrystalTotal;
            if (GameInfo.Singleton.SurvivalInfo.KidsMode == true)
            {
                // Kids mode replaces the hero's total with the crystal requirement of the list's
                // last item, so every level up to that requirement counts.
                crystals = SurvivalPowerLevelList.Singleton.Items[SurvivalPowerLevelList.Singleton.Items.Count - 1].CrystalRequirement;
            }
            for (int i = 1; i <= crystals; ++i)
            {
                SurvivalPowerLevelStats powerLevelStats = SurvivalPowerLevelList.Singleton.GetSurvivalPowerLevel(i);
                if (powerLevelStats != null && powerLevelStats.Type == SurvivalPowerLevelUnlockType.ExtraLife)
                {
                    extraLives += powerLevelStats.Amount;
                }
                else if (powerLevelStats != null && powerLevelStats.Type == SurvivalPowerLevelUnlockType.ExtraNP)
                {
                    extraNPStacks += 1;
                }
                else if (powerLevelStats != null && powerLevelStats.Type == SurvivalPowerLevelUnlockType.ExtraHP)
                {
                    extraHP += powerLevelStats.Amount;
                }
            }
        }

        public void ApplySurvivalStats()
        {
            int extraHP;
            int extraNPStacks;
            int extraLives;
            GetSurvivalPowerLevelBonuses(out extraHP, out extraNPStacks, out extraLives);

            MaxHP = GameSettings.Singleton.StartingMaxHP + extraHP;
            MaxNPStacks = ParisMath.Clamp(extraNPStacks + 1, 1, GameSettings.Singleton.MaxNinjaPowerStacks);
            // Same formula as ApplyStoryStats except for the starting life count, which comes from
            // the survival setting.
            Lives = GameSettings.Singleton.SurvivalStartingLifeCount + extraLives;
        }
        #endregion

        public override void StartGame()
        {
            // Sets defaults first, then overrides them for each mode. Arcade lives depend on
            // difficulty: Freeplay sets them to 99 and the radical custom setting allows 3 ninja
            // power stacks. Story and Survival apply their bonus formulas. Other modes keep the
            // defaults of one life and one stack.
            base.StartGame();
            MaxHP = GameSettings.Singleton.StartingMaxHP;
            MaxNPStacks = 1;
            Lives = 1;

            switch (GameInfo.Singleton.GameMode)
            {
                case GameMode.Arcade:
                    Lives = GameSettings.Singleton.ArcadeStartingLifeCount.Get(GameInfo.Singleton.DifficultySetting);
                    if (CustomGameConfig.Singleton.IsActive(CustomGameSetting.Freeplay))
                    {
                        Lives = 99;
                    }
                    if (CustomGameConfig.Singleton.IsActive(CustomGameSetting.RadicalModeAndExtraNP))
                    {
                        MaxNPStacks = 3;
                    }
                    break;
                case GameMode.Story:
                    ApplyStoryStats();
                    break;
                case GameMode.Survival:
                    ApplySurvivalStats();
                    break;
            }

            // Arcade values set above last for the whole game, because StartLevel recomputes stats
            // only for Story and Survival.
            StartLevel();
        }

        public override void StartLevel()
        {
            // Story and Survival stats are recalculated at every level start, so a power level or
            // crystal gained since the last level counts right away.
            base.StartLevel();
            if (GameInfo.Singleton.GameMode == GameMode.Story)
            {
                ApplyStoryStats();
            }
            else if (GameInfo.Singleton.GameMode == GameMode.Survival)
            {
                ApplySurvivalStats();
            }

            // Only the local player resets its level state and sends it. Remote players' values
            // come from their own PlayerInfo packets through ReadPacket.
            if (IsLocalPlayer)
            {
                HP = MaxHP;
                NP = 0;
                NPStacks = 0;
                LoadedMutationIndex = INVALID_CHARACTER;
                ActiveMutationIndex = INVALID_CHARACTER;
                // The ComboPoints setter restarts the timer, so the timer is cleared afterwards.
                // The setter also leaves TotalHitCount and LongestStreak as they were, which is
                // why they are cleared explicitly below.
                ComboPoints = 0;
                ComboPointsExpirationTimer = 0;
                TotalHitCount = 0;
                LongestStreak = 0;
                EnemiesDefeated = 0;
                FinalHitOnBoss = false;
                TimeInAir = 0.0f;
                TimeSprinting = 0.0f;
                TimeDodging = 0.0f;
                EnemiesThrown = 0;
                TotalDamageTaken = 0;
                TotalPickupsCollected = 0;
                TotalTimeIdle = 0.0f;
                TotalDestroyedObjects = 0;
                // Broadcasts this player's freshly reset state as a PlayerInfo packet.
                NetworkManagerBase.Singleton.PacketMan.Write(
                        (byte)PacketType.PlayerInfo,
                        this,
                        true,
                        null
                        );
            }
        }

        
        public override string GetActorTemplate()
        {
            // The chosen character's actor template; with no character chosen, the base template
            // is used.
            if (SelectedCharacter != INVALID_CHARACTER)
            {
                return CharacterManager.Singleton.Characters[SelectedCharacter].ActorTemplate;
            }

            return base.GetActorTemplate();
        }
        public override void JoinNetworkGame()
        {
            base.JoinNetworkGame();
            // Joining a network game clears any local character choice after the base join logic
            // runs.
            Reset();
        }

        /// <summary>
        /// ReadPacket reads these fields in exactly this order and with the same types, so any
        /// field added here must be added there at the same position.
        /// </summary>
        public override void WritePacket(BinaryWriter writer)
        {
            base.WritePacket(writer);

            writer.Write(StartedGame);
            writer.Write(MaxHP);
            writer.Write(HP);
            writer.Write(LoadedMutationIndex);
            writer.Write(ActiveMutationIndex);
            writer.Write(MutationMaxHP);
            writer.Write(MutationHP);
            writer.Write(NP);
            writer.Write(NPStacks);
            writer.Write(MaxNPStacks);
            writer.Write(Lives);
            writer.Write(SelectedCharacter);
            writer.Write(SelectedPalette);
            writer.Write(Score);
            writer.Write(PowerLevel);
            writer.Write(ComboPoints);
            writer.Write(ComboPointsExpirationTimer);
            writer.Write(TotalHitCount);
            writer.Write(LongestStreak);
            writer.Write(EnemiesDefeated);
            writer.Write(FinalHitOnBoss);
            writer.Write(TimeInAir);
            writer.Write(TimeSprinting);
            writer.Write(TimeDodging);
            writer.Write(EnemiesThrown);
            writer.Write(TotalDamageTaken);
            writer.Write(TotalPickupsCollected);
            writer.Write(TotalTimeIdle);
            writer.Write(TotalDestroyedObjects);
            writer.Write(CanVote);
        }

        public override void ReadPacket(BinaryReader reader)
        {
            base.ReadPacket(reader);

            StartedGame = reader.ReadBoolean();
            MaxHP = reader.ReadInt32();
            HP = reader.ReadInt32();
            LoadedMutationIndex = reader.ReadByte();
            ActiveMutationIndex = reader.ReadByte();
            MutationMaxHP = reader.ReadInt32();
            MutationHP = reader.ReadInt32();
            NP = reader.ReadInt32();
            NPStacks = reader.ReadInt32();
            MaxNPStacks = reader.ReadInt32();
            Lives = reader.ReadInt32();
            byte character = reader.ReadByte();
            // An index outside the character list, or outside the save's hero list, is stored as
            // "none". This keeps the Score and PowerLevel setters below from indexing an unknown
            // hero.
            SelectedCharacter = IsKnownCharacter(character) ? character : INVALID_CHARACTER;
            byte palette = reader.ReadByte();
            // When the classic palette is forced, the received palette is read but discarded and
            // the local choice is kept.
            if (!SettingsSaveGame.StaticForceClassicPalette)
            {
                SelectedPalette = palette;
            }
            // Assigned through the setter, so with a save attached the received score is written
            // into the local save entry for the current mode.
            Score = reader.ReadInt32();
            PowerLevel = reader.ReadInt32();
            // The setter's side effects on TotalHitCount, LongestStreak and the timer are
            // overwritten by the values read right after it, which must stay after this line.
            ComboPoints = reader.ReadInt32();
            ComboPointsExpirationTimer = reader.ReadSingle();
            TotalHitCount = reader.ReadInt32();
            LongestStreak = reader.ReadInt32();
            EnemiesDefeated = reader.ReadInt32();
            FinalHitOnBoss = reader.ReadBoolean();
            TimeInAir = reader.ReadSingle();
            TimeSprinting = reader.ReadSingle();
            TimeDodging = reader.ReadSingle();
            EnemiesThrown = reader.ReadInt32();
            TotalDamageTaken = reader.ReadInt32();
            TotalPickupsCollected = reader.ReadInt32();
            TotalTimeIdle = reader.ReadSingle();
            TotalDestroyedObjects = reader.ReadInt32();
            CanVote = reader.ReadBoolean();
        }

        /// <summary>
        /// A character index is known if it is below the character count and, when a SaveGame is
        /// attached, also below the number of saved heroes. With no SaveGame, only the character
        /// count is checked.
        /// </summary>
        private bool IsKnownCharacter(byte index)
        {
            if (index >= CharacterManager.Singleton.Characters.Count())
                return false;

            SaveGame save = Save as SaveGame;
            return save == null || index < save.Heroes.Count();
        }
    }
}
