/*
 * Holds the game's tunable values, such as timings, speeds, colors, scores, asset paths and screen
 * contexts, as properties grouped by Category, and publishes an instance through the static
 * Singleton. Two hooks finish setup after the values are loaded. GameLoaded builds six cached
 * TintedFlashAnimation objects from the current enemy death and mutation settings, and rebuilds a
 * static Guid-to-collectible lookup from the five side-mission ID properties. EditorLoaded sorts
 * three challenge lists, forces SurvivalRewardWeights to 17 entries and fills empty particle path
 * lists with default paths. The cached animations and the lookup hold the values present when
 * GameLoaded last ran, so later changes reach them only when it runs again.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Data;
using CalteRia.Effects;
using CalteRia.Game.Data;
using CalteRia.Graphics;
using CalteRia.System.Networking;
using CalteRia.Types;
using Paris.Game.Actor;
using Paris.Game.Effects;
using Paris.System.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Color = Microsoft.Xna.Framework.Color;
using Range = CalteRia.Types.Range;

namespace Paris.Game.Data {
    /// <summary>
    /// Most settings are auto-properties with a default initializer. An instance that is
    /// constructed and then given only some stored values keeps the defaults written here for the
    /// rest. The short blocks at the top of the class have no initializer and start at the language
    /// default instead.
    /// </summary>
    public class GameSettings : GlobalSettings {
        /// <summary>
        /// A static readonly field is set once when the type initializes and cannot be reassigned
        /// afterwards, so every instance and every reader sees the same name.
        /// </summary>
        public static readonly string FILENAME = "GameSettings";
        // Progression
        [Category("Progression")] public RewardType DiscoverCameoScoreRewardType { get; set; }

        // Survival
        [Category("Survival")] public float SurvivalForegroundFadeDelayAfterNormalIntro { get; set; }

        // Player
        [Category("Player")] public float BackflipAcceleration { get; set; }
        /// <summary>
        /// Like the other properties in these top blocks, this one has no initializer. Until a
        /// value is assigned, floats here hold 0, bools hold false and DiscoverCameoScoreRewardType
        /// holds the zero value of RewardType.
        /// </summary>
        [Category("Player")] public float RoundOffAcceleration { get; set; }
        [Category("Player")] public float RollAcceleration { get; set; }
        [Category("Player")] public float DiveKickInitialVerticalSpeed { get; set; }

        // Combat
        [Category("Combat")] public float CombatRingTokenPlayerMaxHPCooldown { get; set; }
        /// <summary>
        /// Starts false because it has no initializer. GameLoaded builds the enemy death animations
        /// whatever this flag holds, and nothing in this class reads the flag.
        /// </summary>
        [Category("Combat")] public bool UseEnemyDeathAnim { get; set; }

        // Boss
        [Category("Boss")] public bool BossHUDEnabled { get; set; }

        // Challenge
        [Category("Challenge")] public bool ShowChallengesOnTitleCard { get; set; }

        // Combo
        [Category("Combo")] public float ComboLossSaturationScaleEnd { get; set; }

        // Globals
        public static GameSettings Singleton { get; set; }

        /// <summary>
        /// Browsable(false) hides this derived value from property grids that honour
        /// System.ComponentModel attributes, and XmlIgnore keeps XmlSerializer from writing or
        /// reading it. Only the colors and durations it is built from are edited and stored.
        /// </summary>
        [Browsable(false), XmlIgnore]
        public TintedFlashAnimation EnemyDeathFlashAnimation {
            // Returns the cached smooth flash built in GameLoaded. It is null until GameLoaded has
            // run on this instance, because the backing field starts null and nothing else in the
            // class assigns it.
            get { return _enemyDeathFlashAnimation; }
        }
        [Browsable(false), XmlIgnore]
        public TintedFlashAnimation EnemyDeathDimStartAnimation {
            // This is the first of the three dim phases: the lerp from EnemyDeathDimStartColor to
            // EnemyDeathDimEndColor. Like the other five getters, it returns null before
            // GameLoaded runs.
            get { return _enemyDeathDimStartAnimation; }
        }
        [Browsable(false), XmlIgnore]
        public TintedFlashAnimation EnemyDeathDimLoopAnimation {
            // This is the middle dim phase. Its start and end colors are both
            // EnemyDeathDimEndColor, so it only holds that dim level for its whole length.
            get { return _enemyDeathDimLoopAnimation; }
        }
        [Browsable(false), XmlIgnore]
        public TintedFlashAnimation EnemyDeathDimStopAnimation {
            // This is the last dim phase. It fades from EnemyDeathDimEndColor, the color the loop
            // holds, to fully transparent.
            get { return _enemyDeathDimStopAnimation; }
        }
        [Browsable(false), XmlIgnore]
        public TintedFlashAnimation PlayerMutationMorphStartAnimation {
            // Mutation morph fade-in from transparent to white. The backing field is named
            // _playerMutationMorphStartFlashAnimation, not after the property, so trace it by that
            // name.
            get { return _playerMutationMorphStartFlashAnimation; }
        }
        [Browsable(false), XmlIgnore]
        public TintedFlashAnimation PlayerMutationMorphStopAnimation {
            // Mutation morph fade-out from white back to transparent, the reverse of the start
            // animation, with its own fixed timings.
            get { return _playerMutationMorphStopFlashAnimation; }
        }
        /// <summary>
        /// The six caches are per instance and only GameLoaded writes them. Each run replaces every
        /// one with a new object, so a caller that kept a reference from an earlier run keeps the
        /// old animation, built from the old settings.
        /// </summary>
        private TintedFlashAnimation _enemyDeathFlashAnimation = null;
        private TintedFlashAnimation _enemyDeathDimStartAnimation = null;
        private TintedFlashAnimation _enemyDeathDimLoopAnimation = null;
        private TintedFlashAnimation _enemyDeathDimStopAnimation = null;
        private TintedFlashAnimation _playerMutationMorphStartFlashAnimation = null;
        private TintedFlashAnimation _playerMutationMorphStopFlashAnimation = null;

        /// <summary>
        /// Runs the base GlobalSettings step first, then turns settings into derived objects: four
        /// enemy death animations from the current Combat colors and durations, two mutation
        /// flashes from fixed literals, and the static side-mission lookup from the five ID
        /// properties. The values are read here, not on each getter call, so edits to
        /// EnemyDeathFlash or EnemyDeathDim properties made later do not show until GameLoaded is
        /// called again.
        /// </summary>
        public override void GameLoaded() {
            base.GameLoaded();

            // The smooth flash takes four colors, then a duration and a step count for each of its
            // start, blend and end stages, plus EnemyDeathFlashHoldDuration. With the defaults the
            // durations are 0.08, 0.08, 0.1 and 0.65 seconds, with 16 steps in each stage. Its
            // fourth color is EnemyDeathDimStartColor, the same color the dim start animation
            // begins from.
            _enemyDeathFlashAnimation = TintedFlashAnimation.CreateSmoothFlash(
                TintedFlashMode.AlphaBlend,
                EnemyDeathFlashPreFlashColor,
                EnemyDeathFlashFlashStartColor,
                EnemyDeathFlashFlashEndColor,
                EnemyDeathDimStartColor,
                EnemyDeathFlashStartDuration,
                EnemyDeathFlashStartStepCount,
                EnemyDeathFlashBlendDuration,
                EnemyDeathFlashBlendStepCount,
                EnemyDeathFlashHoldDuration,
                EnemyDeathFlashEndDuration,
                EnemyDeathFlashEndStepCount,
                1
            );

            // The loop animation below labels the arguments as time before, lerp time and time
            // after. Read that way, this call lerps over EnemyDeathDimFadeInDuration with no
            // lead-in or tail. With the defaults that is 0.15 seconds, from black at 0.6 alpha to
            // black at 0.5 alpha, both passed through ColorHelper.WithAlpha.
            _enemyDeathDimStartAnimation = TintedFlashAnimation.CreateLerp(
                TintedFlashMode.AlphaBlend,
                EnemyDeathDimStartColor,
                EnemyDeathDimEndColor,
                0,
                EnemyDeathDimFadeInDuration,
                0
            );
            // Start and end are both EnemyDeathDimEndColor, so the 30 seconds only hold the dim
            // level. The 30 is a literal, not a setting, so changing it means editing this call.
            _enemyDeathDimLoopAnimation = TintedFlashAnimation.CreateLerp(
                TintedFlashMode.AlphaBlend,
                EnemyDeathDimEndColor,
                EnemyDeathDimEndColor,
                0, // Dur. Before
                30, // Looping duration
                0 // Dur. after
            );
            // Fades from the loop's color to Color.Transparent over EnemyDeathDimFadeOutDuration,
            // 0.15 seconds by default, with no delay before or after.
            _enemyDeathDimStopAnimation = TintedFlashAnimation.CreateLerp(
                TintedFlashMode.AlphaBlend,
                EnemyDeathDimEndColor,
                Color.Transparent,
                0,
                EnemyDeathDimFadeOutDuration,
                0
            );

            // These are fixed values, not settings. Following the before, lerp, after order, there
            // is no delay, then a 0.3 second lerp from transparent to white, then 0.1 seconds
            // after, for 0.4 seconds in total.
            _playerMutationMorphStartFlashAnimation = TintedFlashAnimation.CreateLerp(
               TintedFlashMode.AlphaBlend,
               Color.Transparent,
               Color.White,
               0,
               0.3f,
               0.1f
            );

            // Waits 0.06 seconds, lerps from white to transparent over 0.3 seconds and adds
            // nothing after, 0.36 seconds in total. These literals cannot be changed from the
            // settings.
            _playerMutationMorphStopFlashAnimation = TintedFlashAnimation.CreateLerp(
               TintedFlashMode.AlphaBlend,
               Color.White,
               Color.Transparent,
               0.06f,
               0.3f,
               0
            );

            // Initializing SideMission ID <-> Type Dictionnary
            _sideMissionCollectableTypeByID.Clear();
            // The walk covers the types from Headline up to Count. A new collectible type needs
            // a case in GetSideMissionID, or it never reaches the lookup.
            for (SideMissionCollectible.SideMissionCollectibleType type = SideMissionCollectible.SideMissionCollectibleType.Headline;
                type < SideMissionCollectible.SideMissionCollectibleType.Count;
                type += 1) {
                // A type with no case in GetSideMissionID comes back as Guid.Empty, and so does a
                // type whose ID property is still unset.
                Guid id = GetSideMissionID(type);
                // Skipping Guid.Empty keeps unconfigured types out of the table; without this
                // check, a second type with an empty ID would collide with the first. All five ID
                // properties default to Guid.Empty, so with default values the table ends up empty
                // and every lookup returns Count.
                if (id != Guid.Empty) {
                    // Dictionary.Add throws ArgumentException on a key that is already present. If
                    // two ID properties hold the same non-empty Guid, GameLoaded stops here with
                    // the table only partly filled, and the later types are missing from it.
                    _sideMissionCollectableTypeByID.Add(id, type);
                }
            }
        }

        /// <summary>
        /// Editor-side preparation, separate from GameLoaded: it builds no animations and leaves
        /// the side-mission table untouched. It reorders three challenge lists, forces
        /// SurvivalRewardWeights to exactly 17 entries and supplies default paths for any of five
        /// particle lists that are empty. The changes are made on this instance's lists, so they
        /// stay part of its settings from then on.
        /// </summary>
        public override void EditorLoaded() {
            base.EditorLoaded();

            // Both StringPair lists are ordered by their ToString text using string.CompareTo,
            // which compares by the current culture's rules. List.Sort is not stable, so two
            // entries with equal text may swap places.
            DefeatChallengeAttacksGroups.Sort((StringPair a, StringPair b) => {
                return a.ToString().CompareTo(b.ToString());
            });
            DefeatChallengeEnemiesGroups.Sort((StringPair a, StringPair b) => {
                return a.ToString().CompareTo(b.ToString());
            });
            // The plain strings are ordered the same culture-aware way, so all three challenge
            // lists read in sorted order after this hook.
            ChallengeHurtFromType.Sort((string a, string b) => {
                return a.CompareTo(b);
            });

            // Pads with zeros until there are 17 entries. For example, a list loaded with 12
            // weights gains 5 entries of 0.0, so the new slots carry zero weight.
            while (SurvivalRewardWeights.Count < 17) {
                SurvivalRewardWeights.Add(0.0f);
            }
            // Trims from the end, so a list of 20 loses its last 3 entries and the first 17 keep
            // their positions. At most one of the two loops does any work, and afterwards the
            // count is exactly 17.
            while (SurvivalRewardWeights.Count > 17) {
                SurvivalRewardWeights.RemoveAt(SurvivalRewardWeights.Count - 1);
            }
            // Defaults apply only to an empty list; a list with any entries, even fewer than
            // seven, is kept as it is. The seven entries repeat paths, so positions 0 to 2, 3 to 4
            // and 5 to 6 each share one asset.
            if (ParticleHitLightVFXPath.Count == 0) {
                ParticleHitLightVFXPath = new List<String> {
                    "FX\\ParticleHitLight",
                    "FX\\ParticleHitLight",
                    "FX\\ParticleHitLight",
                    "FX\\ParticleHitLight2",
                    "FX\\ParticleHitLight2",
                    "FX\\ParticleHitLight3",
                    "FX\\ParticleHitLight3"
                };
            }
            // The heavy hit list follows the same rule and the same seven-entry layout as the
            // light hit list, using the heavy hit assets.
            if (ParticleHitHeavyVFXPath.Count == 0) {
                ParticleHitHeavyVFXPath = new List<String> {
                    "FX\\ParticleHitHeavy",
                    "FX\\ParticleHitHeavy",
                    "FX\\ParticleHitHeavy",
                    "FX\\ParticleHitHeavy2",
                    "FX\\ParticleHitHeavy2",
                    "FX\\ParticleHitHeavy3",
                    "FX\\ParticleHitHeavy3"
                };
            }
            // The KO, ground KO and projectile deflect lists each get a single default path, again
            // only when empty. In every case a new list replaces the empty one; the path is not
            // added to the existing list.
            if (ParticleKOVFXPath.Count == 0) {
                ParticleKOVFXPath = new List<String> {
                    "FX\\ParticleKO"
                };
            }
            if (ParticleGroundKOVFXPath.Count == 0) {
                ParticleGroundKOVFXPath = new List<String> {
                    "FX\\ParticleGroundKO"
                };
            }
            if (ProjectileDeflectVFXPath.Count == 0) {
                ProjectileDeflectVFXPath = new List<String> {
                    "FX\\ProjectileDeflect"
                };
            }
        }

        /// <summary>
        /// A fixed switch maps five collectible types to their configured ID properties, so this
        /// mapping lives in code, not in data. The GameLoaded loop relies on it to fill the reverse
        /// table.
        /// </summary>
        public Guid GetSideMissionID(SideMissionCollectible.SideMissionCollectibleType collectibleType) {
            switch (collectibleType) {
                case SideMissionCollectible.SideMissionCollectibleType.Headline: return SideMissionNPCBurneID;
                case SideMissionCollectible.SideMissionCollectibleType.SecretDiary: return SideMissionNPCIrmaID;
                case SideMissionCollectible.SideMissionCollectibleType.DisgustingBug: return SideMissionNPCPunkFrogsID;
                case SideMissionCollectible.SideMissionCollectibleType.VHSTape: return SideMissionNPCVernonID;
                case SideMissionCollectible.SideMissionCollectibleType.CrystalShard: return SideMissionNPCNeutrinoKidsID;
            }

            // Any type without a case ends here, including Count itself, so Guid.Empty serves as
            // the "no ID" result that GameLoaded filters out.
            return Guid.Empty;
        }

        /// <summary>
        /// The table is static, so one table serves every GameSettings instance even though its
        /// keys come from instance properties. Each GameLoaded run clears and refills it, so the
        /// instance that ran GameLoaded last decides its contents.
        /// </summary>
        private static Dictionary<Guid, SideMissionCollectible.SideMissionCollectibleType> _sideMissionCollectableTypeByID = new Dictionary<Guid, SideMissionCollectible.SideMissionCollectibleType>();

        /// <summary>
        /// This is the reverse of GetSideMissionID. Once the ID property returned for SecretDiary
        /// holds some Guid and GameLoaded has run, passing that Guid here returns SecretDiary.
        /// Passing Guid.Empty or an unknown Guid returns Count.
        /// </summary>
        public SideMissionCollectible.SideMissionCollectibleType GetSideMissionCollectibleTypeByID(Guid id) {
            if (_sideMissionCollectableTypeByID.TryGetValue(id, out SideMissionCollectible.SideMissionCollectibleType result)) {
                return result;
            }
            // Count is never stored in the table, because the GameLoaded loop stops before it, so
            // it acts as the not-found result. Callers can detect a miss by comparing the result
            // against Count.
            return SideMissionCollectible.SideMissionCollectibleType.Count;
        }

        // Progression
        [Category("Progression"), ScenePath] public string FirstStageName { get; set; } = "Stage01";
        /// <summary>
        /// These plain int rewards and starting values are single numbers. The Arcade variants
        /// below are DifficultyInt values built from three numbers each.
        /// </summary>
        [Category("Progression")] public int LevelCompleteScoreReward { get; set; } = 5;
        [Category("Progression")] public int LevelCompleteScorePerLifeReward { get; set; } = 5;
        [Category("Progression")] public int CameoFoundScoreReward { get; set; } = 5;
        [Category("Progression")] public int DiscoverCameoScoreReward { get; set; } = 5;
        [Category("Progression")] public int StartingLifeCount { get; set; } = 3;
        [Category("Progression")] public int StartingMaxHP { get; set; } = 16;
        /// <summary>
        /// Each DifficultyInt here is built from three numbers: 0, 5 and 10 for this reward, then
        /// 5, 3, 3 and 5, 4, 3 for the two counts that follow.
        /// </summary>
        [Category("Progression")] public DifficultyInt ArcadeLevelCompleteScoreReward { get; set; } = new DifficultyInt(0, 5, 10);
        [Category("Progression")] public DifficultyInt ArcadeStartingLifeCount { get; set; } = new DifficultyInt(5, 3, 3);
        [Category("Progression")] public DifficultyInt ArcadeStartingContinueCount { get; set; } = new DifficultyInt(5, 4, 3);
        [Category("Progression")] public int ArcadeScoreForLife { get; set; } = 200;
        [Category("Progression")] public int SpecialRewardScoreBonus { get; set; } = 1;

        // Survival
        [Category("Survival")] public int SurvivalDimensionSkipLevelMax { get; set; } = 6;
        /// <summary>
        /// This is a public field, not a property. XmlSerializer handles public fields as well as
        /// properties, but property grids built on TypeDescriptor list only properties.
        /// </summary>
        [Category("Survival")] public string SurvivalCommonWaveFolder = "2d\\Level\\Scene2d\\Survival\\Dimension_common_Waves";
        [Category("Survival")] public int SurvivalStartingLifeCount { get; set; } = 1;
        [Category("Survival")] public float SurvivalBossBattleStartingChance { get; set; } = 0.5f;
        [Category("Survival")] public float SurvivalBossBattleCumulativeChance { get; set; } = 0.25f;
        [Category("Survival")] public float SurvivalInfiniteNinjaPowerDuration { get; set; } = 7f;
        [Category("Survival")] public float SurvivalWhirlwindDuration { get; set; } = 7f;
        [Category("Survival")] public float SurvivalPortalMaxDuration { get; set; } = 7f;
        [Category("Survival")] public int SurvivalWaveCountLock { get; set; } = 3;
        /// <summary>
        /// The nine per-level weight lists start empty and take their length from the stored
        /// settings. Neither hook resizes them, so their lengths are whatever the loaded data
        /// gives.
        /// </summary>
        [Category("Survival")] public List<float> SurvivalSoloEnemyRank1WeightsPerLevel { get; set; } = new List<float>();
        [Category("Survival")] public List<float> SurvivalSoloEnemyRank2WeightsPerLevel { get; set; } = new List<float>();
        [Category("Survival")] public List<float> SurvivalSoloEnemyRank3WeightsPerLevel { get; set; } = new List<float>();
        [Category("Survival")] public List<float> SurvivalTwoThreeEnemyRank1WeightsPerLevel { get; set; } = new List<float>();
        [Category("Survival")] public List<float> SurvivalTwoThreeEnemyRank2WeightsPerLevel { get; set; } = new List<float>();
        [Category("Survival")] public List<float> SurvivalTwoThreeEnemyRank3WeightsPerLevel { get; set; } = new List<float>();
        [Category("Survival")] public List<float> SurvivalFourPlusEnemyRank1WeightsPerLevel { get; set; } = new List<float>();
        [Category("Survival")] public List<float> SurvivalFourPlusEnemyRank2WeightsPerLevel { get; set; } = new List<float>();
        [Category("Survival")] public List<float> SurvivalFourPlusEnemyRank3WeightsPerLevel { get; set; } = new List<float>();
        [Category("Survival")] public int SurvivalPartyPizzaArenaCooldown { get; set; } = 3;
        [Category("Survival")] public int SurvivalPartyPizzaArenaForceDropThreshold { get; set; } = 10;
        [Category("Survival")] public int SurvivalPerksArenaCooldown { get; set; } = 5;
        [Category("Survival")] public float SurvivalVampireHPLossPerSec { get; set; } = 0.25f;
        [Category("Survival")] public int SurvivalVampireHPGainPerKill { get; set; } = 2;
        /// <summary>
        /// A fixed eight-slot array, zero in every slot by default. Nothing in this class checks or
        /// changes its length, so a stored array of another length stays as loaded.
        /// </summary>
        [Category("Survival")] public int[] SurvivalPerkDurations { get; set; } = new int[8];
        [Category("Survival")] public float SurvivalBruteEnemyDamageMulti { get; set; } = 2.0f;
        [Category("Survival")] public float SurvivalBrutePlayerDamageMulti { get; set; } = 2.0f;
        [Category("Survival")] public float SurvivalAllInEnemyDamageMulti { get; set; } = 2.0f;
        [Category("Survival")] public int SurvivalStartingCrystalsRequired { get; set; } = 50;
        [Category("Survival")] public int SurvivalIncrementCrystalsRequired { get; set; } = 25;
        [Category("Survival")] public int SurvivalCrystalShardsSmall { get; set; } = 5;
        [Category("Survival")] public int SurvivalCrystalShardsMedium { get; set; } = 10;
        /// <summary>
        /// The shard amounts double from size to size: 5 small, 10 medium, 20 large. The kids mode
        /// amount equals the small one.
        /// </summary>
        [Category("Survival")] public int SurvivalCrystalShardsLarge { get; set; } = 20;
        [Category("Survival")] public int SurvivalCrystalShardsKidsMode { get; set; } = 5;
        [Category("Survival")] public int SurvivalTravelDeeperScore { get; set; } = 20;
        [Category("Survival")] public float SurvivalCruiserCrusherTime { get; set; } = 15f;
        [Category("Survival")] public float SurvivalVolcanicControlTime { get; set; } = 15f;
        [Category("Survival")] public int SurvivalVolcanicControlReward { get; set; } = 20;
        [Category("Survival")] public Range SurvivalVolcanicControlInitialDelay { get; set; } = new Range(1, 3);
        [Category("Survival")] public Range SurvivalVolcanicControlDelay { get; set; } = new Range(3, 5);
        [Category("Survival")] public float SurvivalVolcanicControlDelayReduction { get; set; } = 0.2f;
        [Category("Survival")] public float SurvivalVolcanicControlPreShakeDuration { get; set; } = 1f;
        [Category("Survival")] public float SurvivalVolcanicControlShakeDuration { get; set; } = 1.5f;
        [Category("Survival")] public float SurvivalVolcanicControlShakeReduction { get; set; } = 0.1f;
        [Category("Survival")] public int SurvivalBouncingBlastShardLimit { get; set; } = 25;
        [Category("Survival")] public float SurvivalReversePoppinTime { get; set; } = 30f;
        [Category("Survival")] public int SurvivalReversePoppinReward { get; set; } = 10;
        /// <summary>
        /// ActorPath is given a folder and a type, here Survival and Pickup. The verbatim string
        /// @"Survival\ChefPickup" holds one backslash, the same text the escaped form
        /// "Survival\\ChefPickup" produces.
        /// </summary>
        [ActorPath("Survival", typeof(Pickup))]
        [Category("Survival")] public String SurvivalChefPickup { get; set; } = @"Survival\ChefPickup";
        [ActorPath("Survival", typeof(Pickup))]
        [Category("Survival")] public String SurvivalCrystalShardPickup { get; set; } = @"Survival\CrystalShardPickup";
        [Category("Survival"), ActorPath("FX", typeof(ParticleFX))] public String SurvivalStrongWindsFX { get; set; } = "FX\\SurvivalStrongWinds";
        [Category("Survival"), ActorPath("FX", typeof(ParticleFX))] public String SurvivalStrongWindsIntroFX { get; set; } = "FX\\SurvivalStrongWindsIntro";
        [Category("Survival")] public float SurvivalChefPickupSpawnDistance { get; set; } = 64.0f;
        [Category("Survival")] public int SurvivalChefComboPointsStep { get; set; } = 10;
        [Category("Survival")] public float SurvivalRushSpeedMultiplierMax { get; set; } = 1.2f;
        [Category("Survival")] public float SurvivalRushComboPointsFactor { get; set; } = 0.01f;
        [Category("Survival")] public int SurvivalHealthierHPGain { get; set; } = 3;
        /// <summary>
        /// This is the only list EditorLoaded resizes; after that hook it holds exactly 17 weights.
        /// The Kids variant on the next line is not resized by either hook.
        /// </summary>
        [Category("Survival")] public List<float> SurvivalRewardWeights { get; set; } = new List<float>();
        [Category("Survival")] public List<float> SurvivalRewardWeightsKids { get; set; } = new List<float>();
        [Category("Survival")] public List<float> SurvivalModifierChance { get; set; } = new List<float>();
        [Category("Survival")] public float SurvivalModifierChanceAddBeyond { get; set; } = 0.05f;
        [Category("Survival")] public float SurvivalModifierChanceMax { get; set; } = 0.75f;
        [Category("Survival")] public List<float> SurvivalCrystalShardDropChance { get; set; } = new List<float>();
        [Category("Survival")] public List<int> SurvivalCrystalShardDropAmount { get; set; } = new List<int>();
        /// <summary>
        /// The low gravity values pair with the normal Player values further down: an acceleration
        /// of 450 against GravityAcceleration of 800, and a cap of -800 against GravityMaxSpeed of
        /// -1800.
        /// </summary>
        [Category("Survival")] public float SurvivalLowGravityAcceleration { get; set; } = 450;
        [Category("Survival")] public float SurvivalLowGravityMaxSpeed { get; set; } = -800;
        [Category("Survival")] public float SurvivalLowGravityJumpAcceleration { get; set; } = 700;
        [Category("Survival")] public float SurvivalLowGravityDiveKick { get; set; } = 500;
        [Category("Survival")] public float SurvivalLowGravitySuperDiveKick { get; set; } = 500;
        [Category("Survival")] public float SurvivalLowGravityFlyingGuillotine { get; set; } = 450;
        [Category("Survival")] public float SurvivalLowGravityRisingKick { get; set; } = 700;
        [Category("Survival")] public float SurvivalBouncingEnemiesPushbackFactor { get; set; } = 1.4f;
        [Category("Survival")] public float SurvivalMissileAttackInitialCooldown { get; set; } = 5;
        [Category("Survival")] public float SurvivalMissileAttackCooldown { get; set; } = 15;
        [Category("Survival")] public Range SurvivalMissileAttackCount { get; set; } = new Range(5, 10);
        [Category("Survival")] public float SurvivalMissileAttackSpawnDelay { get; set; } = 0.75f;
        [Category("Survival")] public float SurvivalStrongWindSpeed { get; set; } = 100;
        [Category("Survival")] public float SurvivalStrongWindAcceleration { get; set; } = 250;
        [Category("Survival")] public float SurvivalStrongWindInitialCooldown { get; set; } = 3;
        [Category("Survival")] public float SurvivalStrongWindIntroDuration { get; set; } = 0.5f;
        [Category("Survival")] public float SurvivalStrongWindCooldown { get; set; } = 6;
        [Category("Survival")] public float SurvivalStrongWindDuration { get; set; } = 3;
        [Category("Survival")] public float SurvivalArenaPendingDuration { get; set; } = 0.5f;
        [Category("Survival")] public float SurvivalNewDimensionWaitDuration { get; set; } = 0.5f;
        [Category("Survival")] public float SurvivalNewDimensionDisplayDuration { get; set; } = 2.5f;
        [Category("Survival")] public float SurvivalSpawnPortalOpenDuration { get; set; } = 1.0f;
        [Category("Survival")] public float SurvivalRewardPortalSuckInIntensity { get; set; } = 400.0f;
        [Category("Survival")] public float SurvivalRewardPortalSuckInDuration { get; set; } = 0.5f;
        [Category("Survival")] public EasingDirection SurvivalRewardPortalMoveEaseDirection { get; set; } = EasingDirection.Out;
        [Category("Survival")] public EasingType SurvivalRewardPortalMoveEaseType { get; set; } = EasingType.Quadratic;
        [Category("Survival")] public float SurvivalRewardPortalMoveDuration { get; set; } = 0.75f;
        [Category("Survival")] public float SurvivalResultsMenuCrystalCountSpeed { get; set; } = 2.5f;
        [Category("Survival")] public float SurvivalUnlockBannerShowDuration { get; set; } = 5.0f;
        [Category("Survival")] public float SurvivalHUDSpawnCrystalShardInitialSpeed { get; set; } = 280.0f;
        [Category("Survival")] public float SurvivalHUDSpawnCrystalShardDelay { get; set; } = 0.025f;
        [Category("Survival")] public float SurvivalHUDSpawnCrystalShardSpeedIncrease { get; set; } = 0.02f;
        [Category("Survival")] public float SurvivalHUDSpawnCrystalShardOrientationFactor { get; set; } = 0.2f;
        [Category("Survival")] public float SurvivalHUDCrystalSpinSpeed { get; set; } = -6f;
        [Category("Survival")] public float SurvivalHUDCrystalSpinSpeedIncrease { get; set; } = 0.007f;
        [Category("Survival")] public float SurvivalHUDCrystalSpinCircleShrinkSpeed { get; set; } = 1f; // 100% a second
        [Category("Survival")] public float SurvivalHUDCrystalSpinCenterShiftFactor { get; set; } = 0.65f;
        [Category("Player")] public string SurvivalPerkSound { get; set; } = @"Player_LevelUp";
        [Category("Survival")] public float SurvivalPendingCelebrationDuration { get; set; } = 1f;
        /// <summary>
        /// Vector2(6, 6) gives the same shake intensity on both axes, matching
        /// SuperDiveKickGroundImpactShakeIntensity.
        /// </summary>
        [Category("Survival")] public Vector2 SurvivalGameOverCollapseShake { get; set; } = new Vector2(6.0f, 6.0f);
        [Category("Survival")] public float SurvivalPreArenaDuration { get; set; } = 1.0f;
        [Category("Survival")] public float SurvivalBackgroundFadeInDuration { get; set; } = 0.5f;
        [Category("Survival")] public float SurvivalBossDeathShakeDuration { get; set; } = 0.7f;
        [Category("Survival")] public float SurvivalBossPostDeathWaitDuration { get; set; } = 0.3f;
        [Category("Survival")] public int SurvivalRewardBossTransformationPortalTier { get; set; } = 1;
        [Category("Survival")] public float SurvivalForegroundFadeDelayAfterMutationIntro { get; set; } = 0.85f;


        // Player
        [Category("Player")] public int MaxNP { get; set; } = 16;
        /// <summary>
        /// Vertical settings carry a sign. Downward caps and starting speeds are negative, such as
        /// GravityMaxSpeed -1800 and SuperDiveKickInitialVerticalSpeed -450, while accelerations
        /// and impulses such as JumpImpulse 384 are positive.
        /// </summary>
        [Category("Player")] public float GravityAcceleration { get; set; } = 800;
        [Category("Player")] public float GravityMaxSpeed { get; set; } = -1800;
        [Category("Player")] public float SprintMaxVerticalSpeed { get; set; } = 24;
        [Category("Player")] public float SprintAnalogFlickTime { get; set; } = 0.15f;
        [Category("Player")] public float SprintAnalogDoubleTapTime { get; set; } = 0.35f;
        [Category("Player")] public float SprintDigitalDoubleTapTime { get; set; } = 0.25f;
        [Category("Player")] public float JumpGravityAcceleration { get; set; } = 1000;
        [Category("Player")] public float JumpImpulse { get; set; } = 384;
        [Category("Player")] public float SuperJumpDoubleTapTime { get; set; } = 0.35f;
        [Category("Player")] public Range SuperJumpImpulseDoubleTap { get; set; } = new Range(367, 457);
        [Category("Player")] public float SuperJumpImpulseSprint { get; set; } = 478;
        [Category("Player"), ActorPath("FX", typeof(FX))] public string SuperJumpFX { get; set; } = @"FX\SuperJump";
        [Category("Player")] public float SuperJumpFlashLightUpDuration { get; set; } = 0.1f;
        [Category("Player")] public float SuperJumpFlashDarkenDuration { get; set; } = 0.1f;
        [Category("Player")] public float SuperJumpFlashFadeDuration { get; set; } = 0.12f;
        /// <summary>
        /// A repeat count stored as an int, alongside the three float durations above it.
        /// </summary>
        [Category("Player")] public int SuperJumpFlashFadeRepeats { get; set; } = 3;
        [Category("Player")] public float JumpPeakRequiredSpeed { get; set; } = 60;
        [Category("Player")] public float JumpMoveAcceleration { get; set; } = 1600;
        [Category("Player")] public float BackflipSpeed { get; set; } = 432;
        [Category("Player")] public float BackflipDeceleration { get; set; } = 1600;
        [Category("Player")] public float RoundOffSpeed { get; set; } = 750;
        [Category("Player")] public float RoundOffDeceleration { get; set; } = 1600;
        [Category("Attack Stats")] public float Roll { get; set; } = 0.66f;
        [Category("Player")] public float RollSpeed { get; set; } = 350;
        [Category("Player")] public float RollDeceleration { get; set; } = 1000;
        [Category("Player")] public float RollFromKnockdownDuration { get; set; } = 0.05f;
        [Category("Player")] public float SprintDeceleration { get; set; } = 1200;
        [Category("Player")] public float SprintMinimumDuration { get; set; } = 0.25f;
        [Category("Player")] public float InputBackBufferDuration { get; set; } = 0.15f;
        [Category("Player")] public float InputMenuPauseBackBufferDuration { get; set; } = 1f;
        /// <summary>
        /// Both back kick detection depths are the symmetric Range -16 to 16 with a length of 64,
        /// so the front and back checks match unless they are changed separately.
        /// </summary>
        [Category("Player")] public Range BackKickFrontDetectionDepth { get; set; } = new Range(-16, 16);
        [Category("Player")] public float BackKickFrontDetectionLength { get; set; } = 64;
        [Category("Player")] public Range BackKickBackDetectionDepth { get; set; } = new Range(-16, 16);
        [Category("Player")] public float BackKickBackDetectionLength { get; set; } = 64;
        [Category("Player")] public float HeavySwingChargeDuration { get; set; } = 0.66f;
        [Category("Player")] public float RisingKickHeight { get; set; } = 100;
        [Category("Player")] public float RisingKickVerticalAcceleration { get; set; } = 1400;
        [Category("Player")] public Impulse RisingKickHorizontalImpulse { get; set; } = new Impulse(200, 10);
        [Category("Player")] public float DiveKickGravity { get; set; } = 1000;
        [Category("Player")] public float SuperDiveKickInitialVerticalSpeed { get; set; } = -450;
        [Category("Player")] public Vector2 SuperDiveKickGroundImpactReach { get; set; } = new Vector2(128, 48);
        [Category("Player")] public float SuperDiveKickGroundImpactHeight { get; set; } = 32;
        [Category("Player")] public float SuperDiveKickGravity { get; set; } = 1080;
        [Category("Player")] public Vector2 SuperDiveKickGroundImpactShakeIntensity { get; set; } = new Vector2(6.0f, 6.0f);
        [Category("Player")] public float SuperDiveKickGroundImpactShakeDuration { get; set; } = 0.4f;
        [Category("Player")] public float SuperDiveKickGroundImpactFreeze { get; set; } = 0.3f;
        [Category("Player"), ActorPath("FX", typeof(FX))] public string SuperDiveKickFX { get; set; } = @"FX\SuperDiveKick";
        [Category("Player")] public float SuperDiveKickSpeedLineFadeOpacityStepCount { get; set; } = 8.0f;
        [Category("Player")] public float SuperDiveKickSpeedLineFadeInDuration { get; set; } = 0.1f;
        [Category("Player")] public float SuperDiveKickSpeedLineFadeOutDelay { get; set; } = 0.2f;
        [Category("Player")] public float SuperDiveKickSpeedLineFadeOutDuration { get; set; } = 0.2f;
        [Category("Player")] public float SuperDiveKickImpactFadeOutDelay { get; set; } = 0.06f;
        [Category("Player")] public float SuperDiveKickImpactFadeOutDuration { get; set; } = 0.24f;
        [Category("Player")] public float SuperDiveKickImpact2SpawnDelay { get; set; } = 0.07f;
        [Category("Player"), ActorPath("FX", typeof(ParticleFX))] public string SuperDiveKickImpactAprilDunkFXPath { get; set; } = @"FX\AprilDunk";
        [Category("Player"), ActorPath("FX", typeof(ParticleFX))] public string SuperDiveKickImpactCaseyDunkFXPath { get; set; } = @"FX\CaseyDunk";

        [Category("Player")] public float FlyingGuillotineGravityAcceleration { get; set; } = 800;
        [Category("Player")] public float SomersaultGravityAcceleration { get; set; } = 140;
        [Category("Player")] public float SomersaultGravityMaxSpeed { get; set; } = -200;
        [Category("Player")] public int SomersaultAttackMax { get; set; } = 3;
        [Category("Player")] public Range IdleWaitDelay { get; set; } = new Range(10, 15);
        [Category("Player")] public float IdleWaitConsecutiveDelayAdd { get; set; } = 2;
        [Category("Player")] public Range IdleWaitInitialDelay { get; set; } = new Range(2, 3);
        [Category("Player")] public float HeavyAttackHoldButtonDuration { get; set; } = 0.2f;
        [Category("Player")] public float HeavyAttackTiggerDelay { get; set; } = 0.4f;
        [Category("Player")] public float GrabTiggerDelay { get; set; } = 0.15f;
        [Category("Player")] public float PlayerSmallBiteGrabCooldown { get; set; } = 3f;
        [Category("Player")] public float TauntHoldButtonDuration { get; set; } = 2f;
        [Category("Player")] public Impulse SlidingKickImpulse { get; set; } = new Impulse(250, 10);
        [Category("Player")] public float SlidingKickDeceleration { get; set; } = 1000;
        [Category("Player")] public Range PlayerPickupCollectionDepth { get; set; } = new Range(-4, 4);

        [Category("Player")] public int CheerUpHPTransfered { get; set; } = 2;
        [Category("Player")] public float KO_BNO_Duration { get; set; } = 10.0f;
        [Category("Player")] public int KO_BNO_NPRequirement { get; set; } = 6;
        [Category("Player")] public int RevivedHP { get; set; } = 6;

        // Player Revive Hold
        [Category("Player")] public float ReviveInstigatorHoldDuration { get; set; } = 2.5f;
        [Category("Player")] public Vector2 ReviveMutatedInstigatorHUDOffset { get; set; } = new Vector2(-16, -132);
        [Category("Player")] public float ReviveFlashLightupDuration { get; set; } = 0.35f;
        [Category("Player")] public float ReviveFlashDarkenDuration { get; set; } = 0.35f;
        [Category("Player")] public float ReviveFlashFadeDuration { get; set; } = 0.28f;

        // Player Special Attack Reminder
        [Category("Player")] public Vector2 SpecialAttackReminderHUDOffset { get; set; } = new Vector2(-16, -98);
        [Category("Player")] public float SpecialAttackReminderInitialDelay { get; set; } = 30f;
        [Category("Player")] public float SpecialAttackReminderRepeatDelay { get; set; } = 60f;
        [Category("Player")] public float SpecialAttackReminderDuration { get; set; } = 10f;
        [Category("Player")] public float SpecialAttackReminderBlinkInterval { get; set; } = 0.1f;
        [Category("Player")] public float SpecialAttackReminderBlinkInDuration { get; set; } = 0.5f;
        [Category("Player")] public float SpecialAttackReminderBlinkOutDuration { get; set; } = 1f;

        // Player Special/NPower Activation
        [Category("Player")] public float SpecialActivationFreezeFrameDuration { get; set; } = 0.4f;
        [Category("Player")] public float SpecialActivationScreenDimInOutDuration { get; set; } = 0.1f;
        [Category("Player")] public float SpecialActivationScreenDimOpacity { get; set; } = 0.35f;
        [Category("Player")] public float SpecialActivationShakeIntensity { get; set; } = 4f;
        [Category("Player")] public float SpecialActivationShakeSpeed { get; set; } = 7f;
        [Category("Player")] public float SpecialActivationShakeDelay { get; set; } = 0.08f;
        /// <summary>
        /// 24 / 100f is float division because 100f is a float, so it gives 0.24. Written as 24 /
        /// 100 it would be integer division, giving 0 and then 0f.
        /// </summary>
        [Category("Player")] public float SpecialActivationShakeDuration { get; set; } = 24 / 100f;
        [Category("Player")] public float SpecialFlashInterval { get; set; } = 0.15f;
        [Category("Player")] public float SpecialFlashIntervalTimeVisible { get; set; } = 0.06f;
        [Category("Player"), ActorPath("FX", typeof(GameObject2d))] public string SpecialSparkFX { get; set; } = @"FX\SpecialAttackSparkFX";

        [Category("Player"), ActorPath("FX", typeof(GameObject2d))] public string HeavyAttackChargeFX { get; set; } = @"FX\HeavySwingCharge";
        [Category("Player"), ActorPath("FX", typeof(GameObject2d))] public string HeavyAttackChargeSparkFX { get; set; } = @"FX\HeavySwingChargeSpark";

        [Category("Player"), ActorPath("FX", typeof(GameObject2d))] public string WhirlwindAttackFX { get; set; } = @"FX\WhirlwindAttackFX";

        [Category("Player")] public float WhirlwindAttackFXDelay { get; set; } = 0.05f;

        // Player whirlwind Burst Attack FX
        [Category("Player"), ActorPath("FX", typeof(GameObject2d))] public string WhirlwindAttackBurstStartFX { get; set; } = @"FX\WhirlwindAttackBurstStartFX";
        /// <summary>
        /// With the three-argument XNA Color constructor, alpha is 255 and each channel here is 64.
        /// </summary>
        [Category("Player")] public Color WhirlwindFlashColorAdjust { get; set; } = new Color(64, 64, 64);
        [Category("Player")] public float WhirlwindFlashFadeInDuration { get; set; } = 0.06f;
        [Category("Player")] public float WhirlwindFlashFadeInHoldDuration { get; set; } = 0.04f;
        [Category("Player")] public float WhirlwindFlashFadeOutDuration { get; set; } = 0.06f;
        [Category("Player")] public float WhirlwindFlashFadeOutHoldDuration { get; set; } = 0.08f;
        [Category("Player")] public int WhirlwindPulseOpacityStepCount { get; set; } = 16;

        [Category("Player")] public float FrozenDamageDelay { get; set; } = 1.0f;
        /// <summary>
        /// Frozen damage repeats 4 times with a 1 second delay setting; the ParadoxShredder variant
        /// on the next line uses 6 repetitions.
        /// </summary>
        [Category("Player")] public int FrozenDamageRepetitions { get; set; } = 4;
        [Category("Player")] public int FrozenDamageParadoxShredderRepetitions { get; set; } = 6;
        [Category("Player")] public float QuickStandAnimationSpeedMultiplier { get; set; } = 2f;
        [Category("Player")] public float FallInHoleDuration { get; set; } = 2.5f;
        [Category("Player")] public float FallInHoleMessageDelay { get; set; } = 0.8f;
        [Category("Player")] public int FallInHoleDamage { get; set; } = 1;

        // Player Sandwich Attack
        [Category("Player")] public Microsoft.Xna.Framework.Rectangle SandwichAttackTriggerZone { get; set; } = new Microsoft.Xna.Framework.Rectangle(74, -8, 32, 16);
        [Category("Player")] public float SandwichAttackInputWindow { get; set; } = 0.06f;
        [Category("Player")] public Impulse SandwichAttackHorizontalImpulse { get; set; } = new Impulse(350.0f, 300.0f);
        [Category("Player")] public Impulse SandwichAttackVerticalImpulse { get; set; } = new Impulse(250.0f, 1440.0f);

        // Player Tubular spin attack
        [Category("Player")] public Microsoft.Xna.Framework.Rectangle TubularSpinTriggerZone { get; set; } = new Microsoft.Xna.Framework.Rectangle(17, 17, 24, 1);
        [Category("Player")] public Range TubularSpinTriggerZoneDepth { get; set; } = new Range(-12, 12);
        [Category("Player")] public float TubularSpinTriggerWindow { get; set; } = 0.2f;
        [Category("Player")] public Impulse TubularSpinBounceHorizontalImpulse { get; set; } = new Impulse(100.0f, 50.0f);
        [Category("Player")] public Impulse TubularSpinBounceVerticalImpulse { get; set; } = new Impulse(300.0f, 1440.0f);
        [Category("Player")] public float TubularSpinProjectileOffsetX { get; set; } = 72.0f;

        // Pickups
        [Category("Player")] public string PowerLevelUpSound { get; set; } = @"Player_LevelUp";

        // Player HUD
        [Category("Player")] public float ShowPlayerIdDoubleTapTimer { get; set; } = 0.35f;

        // Player low health blinking
        [Category("Player")] public float PlayerHealthBlinkHPRatio { get; set; } = 0.25f;
        [Category("Player")] public float PlayerHealthBlinkFadeInDuration { get; set; } = 0.3f;
        [Category("Player")] public float PlayerHealthBlinkFadeInHoldDuration { get; set; } = 0.04f;
        [Category("Player")] public float PlayerHealthBlinkFadeOutDuration { get; set; } = 0.25f;
        [Category("Player")] public float PlayerHealthBlinkFadeOutHoldDuration { get; set; } = 0.1f;
        /// <summary>
        /// The fourth argument is alpha: 204 of 255 is 80 percent opacity on pure red.
        /// BossHealthBlinkColor uses the same alpha.
        /// </summary>
        [Category("Player")] public Color PlayerHealthBlinkColor { get; set; } = new Color(255, 0, 0, 204);
        [Category("Player")] public int PlayerHealthBlinkOpacityStepCount { get; set; } = 8;

        [Category("Player")] public int PlayerHUDLowHPPulseSpeed { get; set; } = 6;
        [Category("Player")] public Color PlayerHUDLowHPPulseFrameColorStart { get; set; } = Color.White;
        [Category("Player")] public Color PlayerHUDLowHPPulseFrameColorEnd { get; set; } = Color.Red;
        [Category("Player")] public float PlayerHUDLowHPPulseFrameBaseAlpha { get; set; } = 0.8f;
        [Category("Player")] public float PlayerHUDLowHPPulseFrameAlphaIntensity { get; set; } = 0.2f;
        [Category("Player")] public int PlayerHUDLowHPPulseOpacityStepCount { get; set; } = 8;

        // Player Ninja Power Mode
        [Category("Player")] public int MaxHitsToGainNinjaPoints { get; set; } = 4;

        // Ninja Power Gain Flash
        [Category("Player")] public float NinjaPowerGainFlashLightupDuration { get; set; } = 0.14f;
        [Category("Player")] public float NinjaPowerGainFlashDarkenDuration { get; set; } = 0.14f;
        /// <summary>
        /// 21 / 200f evaluates to 0.105 as float division, shorter than the 0.14 second lightup and
        /// darken durations above.
        /// </summary>
        [Category("Player")] public float NinjaPowerGainFlashFadeDuration { get; set; } = 21 / 200f;

        // Player Infinite Ninja Power Flash
        [Category("Player")] public float InfiniteNinjaPowerFlashHueCycleDuration { get; set; } = 0.32f;
        [Category("Player")] public int InfiniteNinjaPowerFlashHueBase { get; set; } = 200;
        [Category("Player")] public int InfiniteNinjaPowerFlashSaturation { get; set; } = 192;
        [Category("Player")] public int InfiniteNinjaPowerFlashValue { get; set; } = 255;
        /// <summary>
        /// The alpha cycle of 0.8 seconds fits three times into the 2.4 second overall cycle, and
        /// the alpha bounds below keep it between 0.65 and 0.85.
        /// </summary>
        [Category("Player")] public float InfiniteNinjaPowerFlashAlphaCycleDuration { get; set; } = 0.8f;
        [Category("Player")] public float InfiniteNinjaPowerFlashOverallCycleDuration { get; set; } = 2.4f;
        [Category("Player")] public Color InfiniteNinjaPowerFlashColorAdjust { get; set; } = new Color(-16, -16, -16);
        [Category("Player")] public float InfiniteNinjaPowerFlashMinAlpha { get; set; } = 0.65f;
        [Category("Player")] public float InfiniteNinjaPowerFlashMaxAlpha { get; set; } = 0.85f;

        // Player invulnerability
        [Category("Player")] public float PlayerGetUpInvulnerabilityDuration { get; set; } = 0.5f;
        [Category("Player")] public float PlayerBurntInvulnerabilityDuration { get; set; } = 0.5f;
        [Category("Player"), ActorPath("FX", typeof(ParticleFX))]
        public string CheerUpFXPath { get; set; } = "FX\\CheerUp";
        [Category("Player"), ActorPath("FX", typeof(ParticleFX))]
        public string ReviveFXPath { get; set; } = "FX\\Revive";
        [Category("Player"), ActorPath("FX", typeof(ParticleFX))]
        public string HealFXPath { get; set; } = "FX\\Heal";
        [Category("Player")] public float KaraiLightningModeComboPointsFactor { get; set; } = 1f;
        [Category("Player")] public int KaraiLightningModeComboPointsMin { get; set; } = 10;
        [Category("Player")] public int KaraiLightningModeComboPointsMax { get; set; } = 50;
        [Category("Player")] public float KaraiLightningModeDecay { get; set; } = 16f;

        // Player Mutation
        [Category("Player Mutations")] public string PlayerMutationMorphFXPath { get; set; } = "FX\\MutationFX";
        [Category("Player Mutations")] public int RocksteadyMutationBlastSpreadCount { get; set; } = 3;
        [Category("Player Mutations")] public int RocksteadyMutationBlastSpreadAngle { get; set; } = 20;
        [Category("Player Mutations")] public int RocksteadyMutationSpecialGrenadeCount { get; set; } = 8;
        [Category("Player Mutations")] public bool MutationOutlineTrailEnabled { get; set; } = true;

        // Movement
        [Category("Movement")] public float MaxHopStepSize { get; set; } = 16;

        // Combat
        // Toss
        [Category("Combat")] public float TossScaleStepDuration { get; set; } = 0.06f;
        [Category("Combat")] public int TossScaleStepCount { get; set; } = 4;
        [Category("Combat")] public Range TossScaleValues { get; set; } = new Range(1, 3.5f);
        [Category("Combat")] public EasingType TossScaleEasingType { get; set; } = EasingType.Sine;
        /// <summary>
        /// RenderPriorityID is built from the name string "AboveForeground", not from a number.
        /// </summary>
        [Category("Combat")] public RenderPriorityID TossedOverridePriority { get; set; } = new RenderPriorityID("AboveForeground");

        // Slam
        [Category("Combat")] public Vector2 SlamShakeIntensity { get; set; } = new Vector2(3, 3);
        [Category("Combat")] public float SlamShakeDuration { get; set; } = 0.3f;
        [Category("Combat")] public float SlamFreezeDuration { get; set; } = 0.25f;

        // Suplex
        [Category("Combat")] public Vector2 SuplexShakeIntensity { get; set; } = new Vector2(3, 3);
        [Category("Combat")] public float SuplexShakeDuration { get; set; } = 0.3f;
        [Category("Combat")] public float SuplexFreezeDuration { get; set; } = 0.25f;

        // Thrown
        [Category("Combat")] public Vector2 ThrownBounceShakeIntensity { get; set; } = new Vector2(2, 3);
        [Category("Combat")] public float ThrownBounceShakeDuration { get; set; } = 0.3f;

        // Hit
        [Category("Combat")] public float HitShakeDuration { get; set; } = 0.4f;
        [Category("Combat")] public float HitShakeAmplitude { get; set; } = 1.5f;
        [Category("Combat")] public float HitShakeFrequency { get; set; } = 12f;

        // Block
        [Category("Combat")] public float BlockShakeDuration { get; set; } = 0.2f;
        [Category("Combat")] public float BlockShakeAmplitude { get; set; } = 0.75f;
        [Category("Combat")] public float BlockShakeFrequency { get; set; } = 6f;

        // Enemy Death Effect
        // Blink
        [Category("Combat")] public float EnemyDeathBlinkDelay { get; set; } = 0.5f;
        [Category("Combat")] public float EnemyDeathBlinkDuration { get; set; } = 1f;

        // Flash
        [Category("Combat")] public Color EnemyDeathFlashPreFlashColor { get; set; } = ColorHelper.WithAlpha(Color.Black, 0.2f);
        [Category("Combat")] public Color EnemyDeathFlashFlashStartColor { get; set; } = ColorHelper.WithAlpha(Color.White, 0.1f);
        [Category("Combat")] public Color EnemyDeathFlashFlashEndColor { get; set; } = ColorHelper.WithAlpha(Color.Black, 0.6f);
        [Category("Combat")] public float EnemyDeathFlashStartDuration { get; set; } = 0.08f;
        [Category("Combat")] public int EnemyDeathFlashStartStepCount { get; set; } = 16;
        [Category("Combat")] public float EnemyDeathFlashBlendDuration { get; set; } = 0.08f;
        [Category("Combat")] public int EnemyDeathFlashBlendStepCount { get; set; } = 16;
        [Category("Combat")] public float EnemyDeathFlashHoldDuration { get; set; } = 0.1f;
        [Category("Combat")] public float EnemyDeathFlashEndDuration { get; set; } = 0.65f;
        [Category("Combat")] public int EnemyDeathFlashEndStepCount { get; set; } = 16;

        // Dim
        [Category("Combat")] public Color EnemyDeathDimStartColor { get; set; } = ColorHelper.WithAlpha(Color.Black, 0.6f);
        [Category("Combat")] public Color EnemyDeathDimEndColor { get; set; } = ColorHelper.WithAlpha(Color.Black, 0.5f);
        [Category("Combat")] public float EnemyDeathDimFadeInDuration { get; set; } = 0.15f;
        [Category("Combat")] public float EnemyDeathDimFadeOutDuration { get; set; } = 0.15f;

        // Combat Ring
        [Category("Combat")] public float EnemyReachableHeight { get; set; } = 48;
        [Category("Combat")] public DifficultyInt CombatRingTokens { get; set; } = new DifficultyInt(2, 3, 4);
        /// <summary>
        /// DifficultyFloat is built from 1, 0.5 and 0 here, in the same three-number form as the
        /// DifficultyInt token counts above.
        /// </summary>
        [Category("Combat")] public DifficultyFloat CombatRingTokenBaseCooldown { get; set; } = new DifficultyFloat(1f, 0.5f, 0f);
        [Category("Combat")] public float CombatRingTokenPlayerHighHPCooldown { get; set; } = 0.3f;
        [Category("Combat")] public float CombatRingTokenPlayerMedHPCooldown { get; set; } = 0.6f;
        [Category("Combat")] public float CombatRingTokenPlayerLowHPCooldown { get; set; } = 1f;
        [Category("Combat")] public Vector2 CombatRingWaitSlotOffset { get; set; } = new Vector2(48, 48);

        // Combat Ring Taunt
        [Category("Combat")] public Rectangle CombatRingBuzzArea { get; set; } = new Rectangle(-128, -64, 256, 128);
        [Category("Combat")] public float CombatRingBuzzMinDistFromOtherSlots { get; set; } = 24;
        [Category("Combat")] public float CombatRingBuzzMinDistFromOwner { get; set; } = 60;

        // Hit FX
        [Category("Combat")] public String HitVFXPath { get; set; } = "FX\\Hits";
        [Category("Combat"), ActorPath("FX", typeof(FX))] public string HitstunFrozenVFXPath { get; set; } = "FX\\HitstunFrozen";
        [Category("Combat"), ActorPath("FX", typeof(FX))] public string EnvironmentalVFXPath { get; set; } = "FX\\Environmental";
        [Category("Combat"), ActorPath("FX", typeof(FX))] public string FootboardFXPath { get; set; } = "FX\\FootboardFX";
        [Category("Combat"), ActorPath("FX", typeof(FX))] public string FootboardFlyingFXPath { get; set; } = "FX\\FootboardFlyingFX";
        [Category("Combat"), ActorPath("FX", typeof(FX))] public string NinjaPowerFlashFXPath { get; set; } = "FX\\NinjaPowerFlash";
        [Category("Combat"), ActorPath("FX", typeof(FX))] public string CheapskateFXPath { get; set; } = "FX\\CheapskateFX";
        [Category("Combat"), ActorPath("FX", typeof(FX))] public string CheapskateFlyingFXPath { get; set; } = "FX\\CheapskateFlyingFX";
        /// <summary>
        /// All five particle path lists start empty here. EditorLoaded fills any that are still
        /// empty with its defaults, but GameLoaded does not, so an instance that only goes through
        /// GameLoaded keeps whatever the stored settings hold.
        /// </summary>
        [Category("Combat")] public List<String> ParticleHitLightVFXPath { get; set; } = new List<String>();
        [Category("Combat")] public List<String> ParticleHitHeavyVFXPath { get; set; } = new List<String>();
        [Category("Combat")] public List<String> ParticleKOVFXPath { get; set; } = new List<String>();
        [Category("Combat")] public List<String> ParticleGroundKOVFXPath { get; set; } = new List<String>();
        [Category("Combat")] public List<String> ProjectileDeflectVFXPath { get; set; } = new List<String>();

        [Category("Combat")] public float GrabReactionLengthReductionPerInput { get; set; } = 0.15f;
        [Category("Combat")] public float GrabReactionMinimumLengthFactor { get; set; } = 0.5f;
        [Category("Combat")] public float GrabReactionShakeDuration { get; set; } = 0.4f;
        [Category("Combat")] public float GrabReactionShakeAmplitude { get; set; } = 2.5f;
        [Category("Combat")] public float GrabReactionShakeFrequency { get; set; } = 12f;
        [Category("Combat")] public float WallSplatDuration { get; set; } = 0.5f;
        [Category("Combat")] public float KODurationSingle { get; set; } = 1f;
        [Category("Combat")] public float KODurationMulti { get; set; } = 3f;
        [Category("Combat")] public float KOSurvivalGameOver { get; set; } = 0.65f;
        [Category("Combat")] public float FootWhipGroupAttackDelay { get; set; } = 6;

        [Category("Combat")] public float GrabFacingDistanceThreshold { get; set; } = 16;

        // Shield damage
        [Category("Combat")] public Color EnforcerShieldDamageTintShaderColor { get; set; } = new Color(119, 17, 34);
        [Category("Combat")] public Color EnforcerShieldDamageTextureModulateColor { get; set; } = new Color(255, 0, 0);

        [Category("Combat")] public Impulse WeakGrabAbortPushbackImpulse { get; set; } = new Impulse(100, 600);
        [Category("Combat")] public float EnemyStrongGrabReactionDuration { get; set; } = 0.5f;
        [Category("Combat")] public float EnemyWeakGrabReactionDuration { get; set; } = 2f;
        [Category("Combat")] public float GrabReactionPushAwayShakeDuration { get; set; } = 0.25f;
        [Category("Combat")] public float GrabReactionPushAwayShakeAmplitude { get; set; } = 1.5f;
        [Category("Combat")] public float GrabReactionPushAwayShakeFrequency { get; set; } = 12f;

        // Attack Stats
        [Category("Attack Stats")] public Range DefaultAttackDepth { get; set; } = new Range(-8, 8);
        [Category("Attack Stats")] public Range DefaultVulnerabilityDepth { get; set; } = new Range(-8, 8);
        [Category("Attack Stats")] public Impulse DefaultPushbackImpulse { get; set; } = new Impulse(100, 600);
        [Category("Attack Stats")] public float DefaultHurtDuration { get; set; } = 0.66f;
        [Category("Attack Stats")] public float DefaultDizzyDuration { get; set; } = 1.5f;

        // World Map
        [Category("World Map")] public float WorldMapPanSpeed { get; set; } = 250f;
        /// <summary>
        /// Vector2(64) sets both X and Y to 64.
        /// </summary>
        [Category("World Map")] public Vector2 WorldMapPanPositionClamp { get; set; } = new Vector2(64);
        [Category("World Map")] public Vector2 WorldMapCameraOffset { get; set; } = new Vector2(0.0f, -64.0f);

        // Death Blink
        [Category("Death Blink")] public float DeathBlinkDuration { get; set; } = 0.2f;
        [Category("Death Blink")] public float DeathBlinkInterval { get; set; } = 0.06f;
        [Category("Death Blink")] public float DeathBlinkVehicleDuration { get; set; } = 1.3f;
        [Category("Death Blink")] public float DeathBlinkVehicleInterval { get; set; } = 0.06f;

        // Boss
        // Boss Health Blink: Standard
        [Category("Boss")] public float BossHealthBlinkStandardHPRatio { get; set; } = 0.3f;
        [Category("Boss")] public float BossHealthBlinkStandardFadeInDuration { get; set; } = 0.05f;
        [Category("Boss")] public float BossHealthBlinkStandardFadeOutDuration { get; set; } = 0.45f;

        // Boss Health Blink: Faster
        [Category("Boss")] public float BossHealthBlinkFasterHPRatio { get; set; } = 0.15f;
        [Category("Boss")] public float BossHealthBlinkFasterFadeInDuration { get; set; } = 0.05f;
        [Category("Boss")] public float BossHealthBlinkFasterFadeOutDuration { get; set; } = 0.22f;

        // Boss Health Blink: Fastest
        [Category("Boss")] public float BossHealthBlinkFastestHPRatio { get; set; } = 0.05f;
        [Category("Boss")] public float BossHealthBlinkFastestFadeInDuration { get; set; } = 0.05f;
        [Category("Boss")] public float BossHealthBlinkFastestFadeOutDuration { get; set; } = 0.05f;

        // Boss Health Blink: Parameters
        [Category("Boss")] public Color BossHealthBlinkColor { get; set; } = new Color(251, 42, 236, 204);
        [Category("Boss")] public int BossHealthBlinkOpacityStepCount { get; set; } = 8;

        // Boss post death wait duration
        [Category("Boss")] public float BossPostDeathWaitDuration { get; set; } = 2.0f;

        // Challenge
        [Category("Challenge")] public int ChallengeCompleteScoreReward { get; set; } = 10;

        /// <summary>
        /// Title and description share the same outline color in each state: 0, 80, 208 for update,
        /// 106, 210, 0 for completed and 241, 23, 30 for failed. All six fill colors are white.
        /// </summary>
        [Category("Challenge")] public Color ChallengeTitleColorUpdate { get; set; } = Color.White;
        [Category("Challenge")] public Color ChallengeTitleColorCompleted { get; set; } = Color.White;
        [Category("Challenge")] public Color ChallengeTitleColorFailed { get; set; } = Color.White;
        [Category("Challenge")] public Color ChallengeTitleOutlineColorUpdate { get; set; } = new Color(0, 80, 208);
        [Category("Challenge")] public Color ChallengeTitleOutlineColorCompleted { get; set; } = new Color(106, 210, 0);
        [Category("Challenge")] public Color ChallengeTitleOutlineColorFailed { get; set; } = new Color(241, 23, 30);
        [Category("Challenge")] public Color ChallengeDescriptionColorUpdate { get; set; } = Color.White;
        [Category("Challenge")] public Color ChallengeDescriptionColorCompleted { get; set; } = Color.White;
        [Category("Challenge")] public Color ChallengeDescriptionColorFailed { get; set; } = Color.White;
        [Category("Challenge")] public Color ChallengeDescriptionOutlineColorUpdate { get; set; } = new Color(0, 80, 208);
        [Category("Challenge")] public Color ChallengeDescriptionOutlineColorCompleted { get; set; } = new Color(106, 210, 0);
        [Category("Challenge")] public Color ChallengeDescriptionOutlineColorFailed { get; set; } = new Color(241, 23, 30);
        [Category("Challenge")] public List<StringPair> DefeatChallengeAttacksGroups { get; set; } = new List<StringPair>();
        [Category("Challenge")] public List<StringPair> DefeatChallengeEnemiesGroups { get; set; } = new List<StringPair>();
        [Category("Challenge")] public List<string> ChallengeHurtFromType { get; set; } = new List<string>();

        // Side Mission
        [Category("Side Mission")] public Guid SideMissionNPCBurneID { get; set; } = Guid.Empty;
        [Category("Side Mission")] public Guid SideMissionNPCIrmaID { get; set; } = Guid.Empty;
        [Category("Side Mission")] public Guid SideMissionNPCPunkFrogsID { get; set; } = Guid.Empty;
        [Category("Side Mission")] public Guid SideMissionNPCVernonID { get; set; } = Guid.Empty;
        [Category("Side Mission")] public Guid SideMissionNPCNeutrinoKidsID { get; set; } = Guid.Empty;

        // Combo System
        [Category("Combo")] public Color ComboColorBase { get; set; } = Color.LimeGreen;
        /// <summary>
        /// ComboColorHueStep is an int step of 24 applied against ComboColorBase, which is
        /// LimeGreen by default.
        /// </summary>
        [Category("Combo")] public int ComboColorHueStep { get; set; } = 24;
        [Category("Combo")] public Color ComboFlashColorText { get; set; } = new Color(249, 255, 244);
        [Category("Combo")] public Color ComboFlashColorOutline { get; set; } = new Color(232, 43, 0);
        [Category("Combo")] public Color ComboLossFlashColor { get; set; } = Color.Red;
        [Category("Combo")] public float ComboExpirationTime { get; set; } = 8f;
        [Category("Combo")] public float ComboExpirationWarningTime { get; set; } = 5f;
        [Category("Combo")] public float ComboExpirationWarningBlinkFrequency { get; set; } = 0.2f;
        [Category("Combo")] public float ComboLossFadeTime { get; set; } = 1f;
        [Category("Combo")] public float ComboLossShakeDuration { get; set; } = 0.3f;
        [Category("Combo")] public float ComboLossShakeAmplitude { get; set; } = 2.5f;
        [Category("Combo")] public float ComboLossShakeFrequency { get; set; } = 12f;

        /// <summary>
        /// ComboLossSaturationScaleStart is 0.5 here. ComboLossSaturationScaleEnd, declared at the
        /// top without an initializer, starts at 0.
        /// </summary>
        [Category("Combo")] public float ComboLossSaturationScaleStart { get; set; } = 0.5f;

        // Player Lives HUD
        [Category("HUD")] public float PlayerLifeLostInitialSpeed { get; set; } = -80.0f;
        [Category("HUD")] public float PlayerLifeLostGravity { get; set; } = 1000.0f;
        [Category("HUD")] public Color PlayerLifeLostFlashColor { get; set; } = Color.White;
        [Category("HUD")] public float PlayerLifeLostFlashTime { get; set; } = 0.1f;
        [Category("HUD")] public float PlayerLifeLostFadeInDelay { get; set; } = 0.2f;
        [Category("HUD")] public float PlayerLifeLostFadeInTime { get; set; } = 0.1f;
        [Category("HUD")] public float PlayerLifeLostFadeOutTime { get; set; } = 0.3f;
        [Category("HUD")] public float PlayerLifeLostShakeDuration { get; set; } = 0.3f;
        [Category("HUD")] public float PlayerLifeLostShakeAmplitude { get; set; } = 2.5f;
        [Category("HUD")] public float PlayerLifeLostShakeFrequency { get; set; } = 12f;

        // Ninja Power
        [Category("NinjaPower")] public Color NinjaPowerColorStack0 { get; set; } = new Color(255, 255, 255);
        [Category("NinjaPower")] public Color NinjaPowerColorStack1 { get; set; } = new Color(191, 255, 222);
        [Category("NinjaPower")] public Color NinjaPowerColorStack2 { get; set; } = new Color(215, 247, 135);
        [Category("NinjaPower")] public Color NinjaPowerColorStack3 { get; set; } = new Color(255, 207, 81);
        [Category("NinjaPower")] public int MaxNinjaPowerStacks { get; set; } = 3;
        [Category("NinjaPower")] public float RadicalModeTime { get; set; } = 15.0f;
        [Category("NinjaPower")] public float RadicalModeDmgMultiplier { get; set; } = 2.0f;

        // Completion
        [Category("Completion")] public string CompletionMusic { get; set; } = "";
        [Category("Completion")] public float CompletionPreAnimDelay { get; set; } = 1.2f;

        // FX
        [Category("FX")] public string SpeechBubbleFX { get; set; } = "FX\\SpeechBubbleFX";

        [Category("FX")] public List<String> SpawnFXObjectPaths { get; set; } = new List<String>();

        // Sounds
        [Category("Sounds")] public int LevelIntroChangeToPlay { get; set; } = 25;
        [Category("Sounds")] public int SpecialAttackVOChanceToPlay { get; set; } = 25;


        // Custom Game Modal
        [Category("Custom Game")] public bool CustomGameModeEnabled { get; set; } = true;
        [Category("Custom Game")] public int CustomGameOldSchoolSuperHPCost { get; set; } = 3;
        [Category("Custom Game")] public int CustomGameTougherEnemiesHPScalePercent { get; set; } = 200;
        [Category("Custom Game")] public int CustomGameLongerNinjaPowerFillMaxNP { get; set; } = 32;
        [Category("Custom Game")] public float CustomGameFasterEnemiesDefaultMoveSpeedFactor { get; set; } = 1.5f;
        [Category("Custom Game")] public float CustomGameAggressiveEnemiesDefaultAttackCooldownFactor { get; set; } = 0.5f;
        [Category("Custom Game")] public DifficultyInt CustomGameAggressiveEnemiesExtraCombatRingTokens { get; set; } = new DifficultyInt(1, 2, 3);

        // Game Context
        [Category("Game Context")] public string GameContextEntryPoint { get; set; } = typeof(Menu.LogoScreen).AssemblyQualifiedName;
        [Category("Game Context")] public string GameContextLogo { get; set; } = typeof(Menu.LogoScreen).AssemblyQualifiedName;
        [Category("Game Context")] public string GameContextMainMenu { get; set; } = typeof(Menu.MainMenu).AssemblyQualifiedName;
        [Category("Game Context")] public string GameContextArcadeLeaderboard { get; set; } = typeof(Menu.ArcadeLeaderboard).AssemblyQualifiedName;
        [Category("Game Context")] public string GameContextSurvivalLeaderboard { get; set; } = typeof(Menu.SurvivalLeaderboard).AssemblyQualifiedName;
        [Category("Game Context")] public string GameContextCustomGameResults { get; set; } = typeof(Menu.CustomGameResultsMenu).AssemblyQualifiedName;
        [Category("Game Context")] public string GameContextCharacterSelect { get; set; } = typeof(Menu.CharacterSelect).AssemblyQualifiedName;
        /// <summary>
        /// This entry and the world map entry hold scene paths instead of type names, so the Game
        /// Context values come in two forms.
        /// </summary>
        [Category("Game Context")] public string GameContextHowToPlay { get; set; } = @"2d\Level\Scene2d\HowToPlay";
        [Category("Game Context")] public string GameContextWorldMap { get; set; } = @"2d\Level\Scene2d\WorldMap";
        [Category("Game Context")] public string GameContextThanksForPlaying { get; set; } = typeof(Menu.ThanksForPlaying).AssemblyQualifiedName;
        /// <summary>
        /// The opening video list is an array with two paths by default; its length is whatever the
        /// stored settings give.
        /// </summary>
        [Category("Game Context")] public string[] OpeningVideoPathes { get; set; } = new string[] { "Videos\\bribetix", "Videos\\TMNT_GameIntro" };

        // Network
        [Category("Network")] public List<NetworkChannelInfo> NetworkChannels { get; set; } = new List<NetworkChannelInfo>();

        // Multiplayer
        [Category("Multiplayer")] public int MaxCharacterAllowedDecrement { get; set; } = 2;
    }
}
