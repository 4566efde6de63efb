/*
 * Holds the state of one survival run: crystal shard progress and requirement, level, current and
 * visited dimensions, arena count, perk stamps, pending pizza and mutation rewards, and the active
 * arena modifier. The shard count and requirement setters push their values to the active MainHUD,
 * so most state changes refresh the HUD as a side effect. A run starts with Reset and Start, which
 * picks a starting dimension on the host. Each arena then passes through OnArenaStart, OnArenaStop
 * and OnCelebration, and OnTravelDeeper raises the level and the shard requirement. Perks are
 * tracked as arena-count stamps, and the JoinGame and NetworkGameSync method pairs serialize parts
 * of this state in matching field order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Graphics;
using CalteRia.Messaging;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.System.Networking;
using CalteRia.Types;
using Paris.Game.Actor;
using Paris.Game.Data;
using Paris.Game.HUD;
using Paris.System.Utilities;
using Microsoft.Xna.Framework;

namespace Paris.Game.System;
public class SurvivalInfo
{
    /// <summary>
    /// Number of visited dimensions after which SelectNextDimension clears DimensionsVisited and
    /// allows repeats again.
    /// </summary>
    public const byte DimensionCount = 5;
    public const byte CrystalTypesCount = 6;

    /// <summary>
    /// Count marks the number of modifiers and is not a modifier itself. Modifiers are sent over
    /// the network as a byte in WriteJoinGame.
    /// </summary>
    public enum ArenaModifier {
        None,
        FasterEnemies,
        ExplodingEnemies,
        LowGravity,
        BouncingEnemies,
        MissileAttacks,
        StrongWinds,
        Count
    }

    /// <summary>
    /// Set once the wave count passes the lock threshold in CheckShouldLockLobby; cleared by Reset.
    /// </summary>
    public bool IsLocked { get; set; }

    public bool IsSuccess { get; set; }

    public bool CanComboPointsExpire { get; set; }

    public SurvivalDimensionInfo CurrentDimension { get; set; }

    public List<SurvivalDimensionInfo> DimensionsVisited { get; set; } = new List<SurvivalDimensionInfo>();

    /// <summary>
    /// Every assignment, including the ones in Reset, Tick and network sync, refreshes the HUD
    /// counter when the active scene's HUD is a MainHUD.
    /// </summary>
    public int CrystalShardCount
    {
        get => _crystalShardCount;
        set
        {
            // The old count is kept so the HUD can be told whether the count was below the
            // requirement before this change, not only whether it is at or above it now.
            int previousCount = _crystalShardCount;
            _crystalShardCount = value;
            if (Scene2d.Active != null && Scene2d.Active.HUD != null && Scene2d.Active.HUD is MainHUD)
            {
                MainHUD hud = Scene2d.Active.HUD as MainHUD;
                hud.SetCrystalShardsCount(CrystalShardCount, CrystalShardsRequired);
                hud.SetCrystalAcquired(
                    CrystalShardCount >= CrystalShardsRequired,
                    CurrentDimension?.Name ?? "",
                    previousCount < CrystalShardsRequired
                );
            }
        }
    }

    /// <summary>
    /// True while Tick is still draining shards queued by SetCrystalShardCountEach.
    /// </summary>
    public bool IsCrystalShardsCountingEach => _crystalShardCountEach > 0;

    /// <summary>
    /// Values above 255 are clamped to byte.MaxValue, the same limit AddCrystalShards puts on the
    /// counts it sends. This setter refreshes only the counter on the HUD, not the acquired state.
    /// </summary>
    public int CrystalShardsRequired
    {
        get => _crystalsRequired;
        set
        {
            _crystalsRequired = Math.Min(value, byte.MaxValue);
            if (Scene2d.Active != null && Scene2d.Active.HUD != null && Scene2d.Active.HUD is MainHUD)
            {
                MainHUD hud = Scene2d.Active.HUD as MainHUD;
                hud.SetCrystalShardsCount(CrystalShardCount, CrystalShardsRequired);
            }
        }
    }

    public int Level { get; set; }

    /// <summary>
    /// When set, Start begins at this level and raises the starting shard requirement by one
    /// increment for each skipped level.
    /// </summary>
    public int? SkipToLevel { get; set; }

    public bool KidsMode { get; set; }

    /// <summary>
    /// Only read in kids mode, where it selects the starting dimension by index in
    /// SurvivalDimensionList.
    /// </summary>
    public int? GoToDimensionIndex { get; set; }

    public bool KeepSkipToLevelOnRestart { get; set; }

    public bool HasDefeatedFinalBoss { get; set; }

    public bool IsGameOverDone { get; set; }

    /// <summary>
    /// Only changed by IncreaseWaveCount, Reset and ReadNetworkGameSync.
    /// </summary>
    public int WaveCount { get; private set; }

    private readonly SoundID LOW_GRAVITY_SOUND = new SoundID("StageModifier_LowGravity");
    private readonly SoundID CRYSTAL_SHARD_ADD_SOUND = new SoundID("CrystalShardAdd");
    private readonly SoundID NINJA_POWER_PIZZA_SOUND = new SoundID("Object_NinpoPizza");
    private readonly SoundID POWER_PIZZA_SOUND = new SoundID("Object_PowerPizza");
    private readonly SoundID PERK_HEALTHIER_HEAL_SOUND = new SoundID("Object_Pizza");
    private readonly SoundID STRONG_WIND_START_SOUND = new SoundID("StrongWind");

    /// <summary>
    /// Reset sets this to SurvivalRewardType.Count, which serves as the "no reward yet" value.
    /// </summary>
    public SurvivalRewardType LastReward { get; set; }
    public bool PendingNinjaPizza { get; set; }
    public bool PendingPowerPizza { get; set; }
    /// <summary>
    /// byte.MaxValue in these three bytes means "no player" or "no mutation". OnSpawnedIn checks
    /// the pending ID against it before applying anything.
    /// </summary>
    public byte PendingMutationPlayerID { get; set; } = byte.MaxValue;
    public byte SpawningMutationPlayerID { get; set; } = byte.MaxValue;
    public byte PendingMutationMutationIndex { get; set; } = byte.MaxValue;
    /// <summary>
    /// Arena-count stamps. Network sync writes null as 0 and reads 0 back as null, so a stamp of 0
    /// and no stamp look the same to the receiver.
    /// </summary>
    public int? LastArenaPartyPizza { get; set; }
    public int? LastArenaPerks { get; set; }
    /// <summary>
    /// Holds one slot per perk status effect from PerkStatusEffectFirst to PerkStatusEffectLast (3
    /// to 10, eight slots). Each slot stores ArenaCount + 1 from the moment the perk was granted,
    /// or null when the perk is not stamped.
    /// </summary>
    public int?[] PerkStartingArenaStamp { get; set; } = new int?[8];
    private List<CrystalTracker> _crystalTrackers = new List<CrystalTracker>();
    public int ArenaCount { get; set; }

    public ArenaModifier ActiveModifier { get; set; }

    public ArenaModifier? LastActiveModifier { get; set; }

    public int? LastPortalTier { get; set; }
    public SurvivalModifierProfile ModifierProfile { get; private set; } = new SurvivalModifierProfile();
    public bool ManuallyTriggerCameraBlocks { get; set; }
    /// <summary>
    /// IDs of players who held the UltraRad status when the last arena stopped. OnArenaStart and
    /// ReapplyPerksTo restart UltraRad only for these players.
    /// </summary>
    public List<int> PlayerIDUltraRadActive { get; private set; } = new List<int>();
    /// <summary>
    /// Drives the random pick among candidate dimensions in SelectNextDimension.
    /// </summary>
    public MersenneTwister WaveRandomizer = new MersenneTwister();

    /// <summary>
    /// Returns every run field to its starting value. The shard fields are assigned through their
    /// properties, so the HUD ends up showing 0 against the starting requirement.
    /// </summary>
    public void Reset()
    {
        IsSuccess = false;
        IsLocked = false;
        CanComboPointsExpire = false;
        CrystalShardCount = 0;
        _crystalShardCountEach = 0;
        _crystalShardCountTimer = 0;
        CurrentDimension = null;
        _crystalTrackers.Clear();
        DimensionsVisited.Clear();
        PlayerIDUltraRadActive.Clear();
        IsGameOverDone = false;
        WaveCount = 0;
        _previousPerkRatio = 0;
        
        Level = 1;
        HasDefeatedFinalBoss = false;
        LastReward = SurvivalRewardType.Count;
        PendingNinjaPizza = false;
        PendingPowerPizza = false;
        PendingMutationPlayerID = byte.MaxValue;
        SpawningMutationPlayerID = byte.MaxValue;
        PendingMutationMutationIndex = byte.MaxValue;
        LastArenaPartyPizza = null;
        LastArenaPerks = null;
        for (int i = 0; i < PerkStartingArenaStamp.Length; ++i) {
            PerkStartingArenaStamp[i] = null;
        }
        ArenaCount = 0;
        ActiveModifier = ArenaModifier.None;
        LastActiveModifier = null;
        LastPortalTier = null;
        ManuallyTriggerCameraBlocks = false;
        
        // Besides clearing the modifier, this resets ModifierProfile and reruns pushback setup on
        // every player in the active scene.
        SetActiveModifier(ArenaModifier.None);
        
        CrystalShardsRequired = GameSettings.Singleton.SurvivalStartingCrystalsRequired;

        // Undoes the game-creation block that CheckShouldLockLobby sets.
        GameContextManager.Singleton.MultiDash.DisableGameCreation = false;
    }

    private int _crystalShardCount;
    private int _crystalsRequired;

    private int _crystalShardCountEach;
    private float _crystalShardCountTimer;

    /// <summary>
    /// Does nothing while loading or before the MainHUD is initialized. Otherwise it adds one
    /// queued shard per 0.05 seconds, playing the add sound for each, which animates a batch of
    /// shards counting up.
    /// </summary>
    public void Tick(float deltaTime)
    {
        if (!GameContextManager.Singleton.Loading && Scene2d.Active != null)
        {
            MainHUD hud = Scene2d.Active.HUD as MainHUD;
            if (hud != null && hud.Initialized)
            {
                // While the MaxCrystals cheat is active, the shard count is forced back to 0 on
                // every tick.
                if (CheatManager.Singleton.IsActive((int)CheatType.MaxCrystals))
                {
                    CrystalShardCount = 0;
                }

                if (_crystalShardCountEach > 0)
                {
                    if (_crystalShardCountTimer > 0)
                    {
                        _crystalShardCountTimer -= deltaTime;
                    }
                    else
                    {
                        _crystalShardCountEach--;
                        // The interval is added to the timer rather than assigned, so any
                        // overshoot carries over. For example, a timer at -0.01 becomes 0.04,
                        // which keeps the rate near 20 shards a second whatever the frame rate.
                        _crystalShardCountTimer += 0.05f;
                        CrystalShardCount++;

                        AudioManager.Singleton.PlaySound(CRYSTAL_SHARD_ADD_SOUND, -1);
                    }
                }

            }
        }
    }

    /// <summary>
    /// Maps a dimension name to its crystal animation name. Any other name, including the empty
    /// string used when there is no current dimension, gets the prehistoric crystal.
    /// </summary>
    public static string GetCrystalAnimation(string dimensionName)
    {
        switch (dimensionName)
        {
            case "Future":
                return "Crystalfuture";
            case "Usagi":
                return "Crystaledo";
            case "Gaming":
                return "Crystalgaming";
            case "Comics":
                return "Crystalcomic";
            case "Aftermath":
                return "Crystalaftermath";

            default:
                return "Crystalprehistoric";
        }
    }

    /// <summary>
    /// Uses the same name list as GetCrystalAnimation. Unlisted names, including the empty string,
    /// get palette 2.
    /// </summary>
    public static int GetCrystalPalette(string dimensionName)
    {
        switch (dimensionName)
        {
            case "Future":
                return 1;
            case "Usagi":
                return 3;
            case "Gaming":
                return 4;
            case "Comics":
                return 5;
            case "Aftermath":
                return 6;

            default:
                return 2;
        }
    }

    public int GetCurrentDimensionCrystalPalette()
    {
        return GetCrystalPalette(CurrentDimension?.Name ?? "");
    }

    /// <summary>
    /// Adds at most one tracker per player info, matched with ==, so calling this again for the
    /// same player does nothing.
    /// </summary>
    public void SetupCrystalTracker(GamePlayerInfo playerInfo)
    {
        CrystalTracker tracker = _crystalTrackers.Find(x => x.PlayerInfo == playerInfo);
        if (tracker == null)
        {
            _crystalTrackers.Add(new CrystalTracker(playerInfo));
        }
    }

    public CrystalTracker GetCrystalTracker(GamePlayerInfo playerInfo)
    {
        return _crystalTrackers.Find(x => x.PlayerInfo == playerInfo);
    }

    /// <summary>
    /// The field order here must match ReadJoinGame exactly. The visited count is cast to a byte,
    /// and a null current dimension is written as an empty string.
    /// </summary>
    public void WriteJoinGame(BinaryWriter writer)
    {
        writer.Write(CurrentDimension?.Name ?? "");
        writer.Write((byte)DimensionsVisited.Count);
        foreach (SurvivalDimensionInfo dimension in DimensionsVisited)
        {
            writer.Write(dimension.Name);
        }
        writer.Write((byte)ActiveModifier);
        writer.Write(KidsMode);
    }

    /// <summary>
    /// Visited names that do not resolve fail the assert and are then skipped. The modifier is
    /// applied through SetActiveModifier rather than a plain assignment, so the profile and player
    /// pushback are set up for it.
    /// </summary>
    public void ReadJoinGame(BinaryReader reader)
    {
        string dimensionName = reader.ReadString();
        CurrentDimension = SurvivalDimensionList.Singleton.GetDimensionByName(dimensionName);
        DimensionsVisited.Clear();
        byte dimensionCount = reader.ReadByte();
        for (int i = 0; i < dimensionCount; ++i)
        {
            string name = reader.ReadString();
            SurvivalDimensionInfo info = SurvivalDimensionList.Singleton.GetDimensionByName(name);
            Assert.Throw(info != null, $"Dimension not found: {name}");
            if (info != null) {
	            DimensionsVisited.Add(info);
            }
        }
        SetActiveModifier((ArenaModifier)reader.ReadByte());
        KidsMode = reader.ReadBoolean();
    }

    /// <summary>
    /// Must stay in the same order as ReadNetworkGameSync. The nullable arena stamps are written as
    /// 0 when they have no value.
    /// </summary>
    public void WriteNetworkGameSync(BinaryWriter writer)
    {
        writer.Write((byte)LastReward);
        writer.Write(WaveCount);
        writer.Write(PendingNinjaPizza);
        writer.Write(PendingPowerPizza);
        writer.Write(PendingMutationPlayerID);
        writer.Write(SpawningMutationPlayerID);
        writer.Write(PendingMutationMutationIndex);
        writer.Write(LastArenaPartyPizza.HasValue ? LastArenaPartyPizza.Value : 0);
        writer.Write(LastArenaPerks.HasValue ? LastArenaPerks.Value : 0);
        for (int i = 0; i < PerkStartingArenaStamp.Length; ++i) {
            writer.Write(PerkStartingArenaStamp[i].HasValue ? PerkStartingArenaStamp[i].Value : 0);
        }
        writer.Write(ArenaCount );
        writer.Write(ManuallyTriggerCameraBlocks);
        writer.Write(Level);
        writer.Write(HasDefeatedFinalBoss);
        writer.Write(IsLocked);
        writer.Write(CrystalShardCount);
        writer.Write(CrystalShardsRequired);
    }

    /// <summary>
    /// Always returns true. The final two assignments go through the property setters, so the HUD
    /// is refreshed with the received counts.
    /// </summary>
    public bool ReadNetworkGameSync(BinaryReader reader)
    {
        LastReward = (SurvivalRewardType)reader.ReadByte();
        WaveCount = reader.ReadInt32();
        PendingNinjaPizza = reader.ReadBoolean();
        PendingPowerPizza = reader.ReadBoolean();
        PendingMutationPlayerID = reader.ReadByte();
        SpawningMutationPlayerID = reader.ReadByte();
        PendingMutationMutationIndex = reader.ReadByte();
        LastArenaPartyPizza = reader.ReadInt32();
        if (LastArenaPartyPizza == 0) {
            LastArenaPartyPizza = null;
        }
        LastArenaPerks = reader.ReadInt32();
        if (LastArenaPerks == 0) {
            LastArenaPerks = null;
        }
        // Each slot is cleared first and only refilled for a non-zero stamp, which is how the
        // 0-for-null encoding of the writer is undone.
        for (int i = 0; i < PerkStartingArenaStamp.Length; ++i) {
            PerkStartingArenaStamp[i] = null;
            int stamp = reader.ReadInt32();
            if (stamp != 0) {
                PerkStartingArenaStamp[i] = stamp;
            }
        }
        ArenaCount = reader.ReadInt32();
        ManuallyTriggerCameraBlocks = reader.ReadBoolean();
        Level = reader.ReadInt32();
        HasDefeatedFinalBoss = reader.ReadBoolean();
        IsLocked = reader.ReadBoolean();
        CrystalShardCount = reader.ReadInt32();
        CrystalShardsRequired = reader.ReadInt32();
        return true;
    }

    /// <summary>
    /// Only the host decides whether the lobby gets locked; other machines just count waves.
    /// </summary>
    public void IncreaseWaveCount()
    {
        ++WaveCount;
        if (NetworkManagerBase.Singleton.IsHost)
        {
            CheckShouldLockLobby();
        }
    }

    /// <summary>
    /// Once the wave count exceeds the configured threshold outside kids mode, this blocks new game
    /// creation, locks the network lobby and sets IsLocked.
    /// </summary>
    public void CheckShouldLockLobby()
    {
        if (WaveCount > GameSettings.Singleton.SurvivalWaveCountLock && KidsMode == false)
        {
            GameContextManager.Singleton.MultiDash.DisableGameCreation = true;
            NetworkManagerBase.Singleton.ChangeLobbyLocked(true);
            IsLocked = true;
        }
    }

    public void Start()
    {
        Level = 1;
        if (SkipToLevel.HasValue)
        {
            Level = SkipToLevel.Value;
        }

        DimensionsVisited.Clear();

        CrystalShardsRequired = GameSettings.Singleton.SurvivalStartingCrystalsRequired;
        if (KidsMode == false)
        {
            if (SkipToLevel.HasValue)
            {
                CrystalShardsRequired += GameSettings.Singleton.SurvivalIncrementCrystalsRequired * (SkipToLevel.Value - 1);
            }
        }
        
        CurrentDimension = null;
        if (NetworkManagerBase.Singleton.IsHost)
        {
            // In kids mode an invalid index fails the asserts and falls back to index 0. The level
            // then jumps to the chosen dimension's minimum available level.
            if (KidsMode)
            {
                Assert.Throw(GoToDimensionIndex.HasValue, "No GoToDimensionIndex");
                Assert.Throw(GoToDimensionIndex.HasValue && GoToDimensionIndex.Value >= 0 && GoToDimensionIndex.Value < SurvivalDimensionList.Singleton.Items.Count, "Bad GoToDimensionIndex");
                int dimensionIndex = 0;
                if (GoToDimensionIndex.HasValue && GoToDimensionIndex.Value >= 0 && GoToDimensionIndex.Value < SurvivalDimensionList.Singleton.Items.Count)
                {
                    dimensionIndex = GoToDimensionIndex.Value;
                }
                CurrentDimension = SurvivalDimensionList.Singleton.Items[dimensionIndex];
                Level = (int)CurrentDimension.LevelsAvailable.Min;
            }
            else
            {
                // CurrentDimension was just set to null and the visited list cleared, so
                // SelectNextDimension skips the fixed-successor branch and picks at random among
                // dimensions for the current level.
                CurrentDimension = GetRandomStartingDimension();
            }

            Assert.Throw(CurrentDimension != null, "Dimension not found by GetRandomStartingDimension");
            if (CurrentDimension != null)
            {
                DimensionsVisited.Add(CurrentDimension);
            }
        }
    }

    public void IncrementLevel()
    {
        ++Level;
    }

    /// <summary>
    /// Returns the fixed NextDimension of the current dimension when it has one, unless that
    /// successor has a final boss that is already defeated. Otherwise it picks at random among
    /// dimensions for the effective level that have not been visited yet. The choice is not added
    /// to DimensionsVisited here; Start adds the starting one itself.
    /// </summary>
    public SurvivalDimensionInfo SelectNextDimension()
    {
        if (CurrentDimension != null && CurrentDimension.NextDimension != null && !string.IsNullOrEmpty(CurrentDimension.NextDimension)) {
	        SurvivalDimensionInfo dimension = SurvivalDimensionList.Singleton.GetDimensionByName(CurrentDimension.NextDimension);
	        if (dimension.HasFinalBoss == false || HasDefeatedFinalBoss == false) {
		        return dimension;
	        }
        }
		
        if (DimensionsVisited.Count >= DimensionCount) {
            DimensionsVisited.Clear();
        }
		
        var availableDims = new List<SurvivalDimensionInfo>();
        // Levels cycle through 1 to 5. For example, Level 7 gives ((6 % 5) + 1) = 2, and Level 10
        // gives 5.
        var effectiveLevel = (((Level - 1) % 5) + 1);
        availableDims.AddRange(SurvivalDimensionList.Singleton.GetDimensionsByLevel(effectiveLevel, true));
		
        Assert.Throw(availableDims.Count > 0, $"No available dimensions for effectiveLevel={effectiveLevel} (Level={Level})");

        if (availableDims.Count > 0) {
            foreach (var visitedDim in DimensionsVisited) {
                availableDims.Remove(visitedDim);
            }
			
            Assert.Throw(availableDims.Count > 0, $"No more available dimensions after preventing repetition for effectiveLevel={effectiveLevel} (Level={Level})");

            if (availableDims.Count > 0) {
                var dimension = availableDims[ParisMath.GetRandom(WaveRandomizer, 0, availableDims.Count - 1)];
                return dimension;
            }
        }
		
        // Reached only when no candidate is left after the filtering above.
        SurvivalDimensionInfo fallback = SurvivalDimensionList.Singleton.Items[0];
        return fallback;
    }

    /// <summary>
    /// Adds the amount to every player's score, then broadcasts the new shard value instead of
    /// changing CrystalShardCount directly. With showCountEach, the amount is clamped to 255 and
    /// bit 8 is set as a flag, so 12 is sent as 268. Without it, the new total is sent, clamped to
    /// 255: a count of 250 plus 10 sends 255.
    /// </summary>
    public void AddCrystalShards(int amount, bool showCountEach = false)
    {
        var players = Scene2d.Active.GetGameObjectsOfType<Player>();
        foreach (Player player in players)
        {
            player.IncrementScore(amount);
        }

        if (showCountEach)
        {
            int value = Math.Min(amount, byte.MaxValue);
            value |= 1 << 8;
            MessageSystem.Singleton.SendMessage(null, (int)GameNetworkMessageType.SurvivalCrystalShardsCountChanged, new IntNetworkMessageExtraInfo(value), true, true);
        }
        else
        {
            int value = Math.Min(CrystalShardCount + amount, byte.MaxValue);
            MessageSystem.Singleton.SendMessage(null, (int)GameNetworkMessageType.SurvivalCrystalShardsCountChanged, new IntNetworkMessageExtraInfo(value), true, true);
        }
    }

    public void StampLastArenaPartyPizza()
    {
        LastArenaPartyPizza = ArenaCount;
    }

    /// <summary>
    /// perk is a status-effect value from 3 to 10 that maps to slot perk - 3. The stamp is
    /// ArenaCount + 1, so the perk's duration is counted from the next arena. For example, granting
    /// perk 5 at ArenaCount 4 stores 5 in slot 2.
    /// </summary>
    public void StampPerk(int perk)
    {
        PerkStartingArenaStamp[perk - PerkStatusEffectFirst] = ArenaCount + 1;
        LastArenaPerks = ArenaCount;
    }

    public int? GetPerkStartingArenaStamp(int perk)
    {
        return PerkStartingArenaStamp[perk - PerkStatusEffectFirst];
    }

    public void ResetPerkStartingArenaStamp(int perk)
    {
        PerkStartingArenaStamp[perk - PerkStatusEffectFirst] = null;
    }

    /// <summary>
    /// Durations are counted in arenas and indexed like the stamp array.
    /// </summary>
    public int GetPerkDuration(int perk)
    {
        return GameSettings.Singleton.SurvivalPerkDurations[perk - PerkStatusEffectFirst];
    }

    /// <summary>
    /// The eight perk status effects (3 to 10) match the eight stamp slots. The perk rewards (6 to
    /// 13) are the same eight perks shifted by 3, and the boss transformations occupy 14 to 16.
    /// </summary>
    public const int PerkStatusEffectFirst = 3;
    public const int PerkStatusEffectLast = 10;

    public const int PerkRewardFirst = 6;
    public const int PerkRewardLast = 13;

    public const int BossTransformationFirst = PerkRewardLast + 1;
    public const int BossTransformationLast = BossTransformationFirst + 2;

    /// <summary>
    /// A perk is active while fewer arenas than its duration have passed since the stamp. With
    /// stamp 5 and duration 3, it is active for ArenaCount 4 (difference -1) through 7, and
    /// inactive from 8.
    /// </summary>
    public bool IsPerkActive(int perk)
    {
        int? stamp = GetPerkStartingArenaStamp(perk);
        return stamp != null && ((ArenaCount - (int)stamp) < GetPerkDuration(perk));
    }

    public bool IsAnyPerkActive()
    {
        for (int i = PerkStatusEffectFirst; i <= PerkStatusEffectLast; ++i) {
            if (IsPerkActive(i)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// While a queue is already draining, the new count is added to what remains. Otherwise a new
    /// queue starts with the timer at 0, so Tick adds the first shard immediately.
    /// </summary>
    public void SetCrystalShardCountEach(int count)
    {
        if (_crystalShardCountEach > 0)
        {
            _crystalShardCountEach += count;
        }
        else
        {
            _crystalShardCountEach = count;
            _crystalShardCountTimer = 0;
        }
    }

    /// <summary>
    /// The survival info panel is hidden in final-boss dimensions even when show is true, while the
    /// second flag follows show as given. Any perk display is hidden either way.
    /// </summary>
    public void ToggleHUD(bool show)
    {
        MainHUD hud = Scene2d.Active.HUD as MainHUD;
        if (show)
        {
            hud.SetCrystalShardsCount(CrystalShardCount, CrystalShardsRequired);
        }
        hud.ToggleSurvivalInfo(show && (CurrentDimension == null || !CurrentDimension.HasFinalBoss), show);
        hud.HidePerk();
    }

    /// <summary>
    /// The pending mutation is cleared whether or not it could be applied, so a missing or dead
    /// player loses it. SpawningMutationPlayerID is recorded only when the mutation was actually
    /// loaded and activated.
    /// </summary>
    public void OnSpawnedIn() {
        if (PendingMutationPlayerID != byte.MaxValue && PendingMutationMutationIndex < PlayerMutationList.Singleton.Items.Count) {
            PlayerInfo playerInfo = PlayerManager.Singleton.GetPlayerByID(PendingMutationPlayerID);
            PlayerMutationInfo mutationInfo = PlayerMutationList.Singleton.Items[PendingMutationMutationIndex];
            Player player = (Player)Scene2d.Active.GetPlayer(playerInfo);
            if (player != null && !player.IsDead) {
                player.LoadMutation(PlayerMutation.Create(mutationInfo));
                player.ActivateMutation(false, true);
                SpawningMutationPlayerID = PendingMutationPlayerID;
            }
            PendingMutationPlayerID = byte.MaxValue;
            PendingMutationMutationIndex = byte.MaxValue;
        }
    }

    /// <summary>
    /// Enables combo expiry, then consumes the pending pizzas: each applies a timed status to
    /// living players, plays its sound once and clears its flag. Every stamped perk is then either
    /// restarted on living, unmutated players with its remaining time shown on the HUD, or cleared
    /// once it has expired.
    /// </summary>
    public void OnArenaStart()
    {
        CanComboPointsExpire = true;

        if (PendingNinjaPizza) {
            foreach (Player player in Scene2d.Active.GetGameObjectsOfType<Player>()) {
                if (player.IsDead == false) {
                    player.AddStatusEffect(Player.StatusEffectTypes.InfiniteNinjaPower, GameSettings.Singleton.SurvivalInfiniteNinjaPowerDuration);
                }
            }

            AudioManager.Singleton.PlaySound(NINJA_POWER_PIZZA_SOUND, -1);
            PendingNinjaPizza = false;
        }
        if (PendingPowerPizza) {
            foreach (Player player in Scene2d.Active.GetGameObjectsOfType<Player>()) {
                if (player.IsDead == false) {
                    player.AddStatusEffect(Player.StatusEffectTypes.Whirlwind, GameSettings.Singleton.SurvivalWhirlwindDuration);
                }
            }

            AudioManager.Singleton.PlaySound(POWER_PIZZA_SOUND, -1);
            PendingPowerPizza = false;
        }
        for (int i = PerkStatusEffectFirst; i <= PerkStatusEffectLast; ++i) {
            int? stamp = GetPerkStartingArenaStamp(i);
            if (stamp != null) {
                if (IsPerkActive(i) ) {
                    foreach (Player player in Scene2d.Active.GetGameObjectsOfType<Player>()) {
	                    // UltraRad is restarted only for players recorded by OnArenaStop as
	                    // holding it.
	                    if (i == (int)Player.StatusEffectTypes.UltraRad && !PlayerIDUltraRadActive.Contains(player.GamePInfo.PlayerID) ) {
		                    continue;
	                    }
                        if (player.IsDead == false && !player.IsMutationApplied) {
                            player.StartPerk((Player.StatusEffectTypes)i);
                        }
                    }
                    // If no living recorded player still holds UltraRad, its stamp is dropped
                    // instead of being shown on the HUD.
                    if (i == (int)Player.StatusEffectTypes.UltraRad && IsUltraRadActive() == false) {
                        ResetPerkStartingArenaStamp((int)Player.StatusEffectTypes.UltraRad);
                    } else {
                        MainHUD hud = Scene2d.Active.HUD as MainHUD;
                        float duration = GetPerkDuration(i);
                        Assert.Throw(duration > 0, $"Bad perk duration for: {(Player.StatusEffectTypes)i}");
                        if (duration > 0) {
                            // The division is done in floating point. For example, with stamp 5
                            // and duration 3, ArenaCount 5 gives 1 and ArenaCount 6 gives about
                            // 0.667. The previous ratio passed to the HUD is a single field shared
                            // by all perks.
                            float remainingRatio = 1 - ((ArenaCount - (int)stamp) / duration);
                            hud.SetPerk((Player.StatusEffectTypes)i, remainingRatio, _previousPerkRatio);
                            _previousPerkRatio = remainingRatio;
                        }
                    }
                } else {
                    ResetPerkStartingArenaStamp(i);
                }
            }
        }
        

        // Players with authority who hold the Healthier status regain a fixed amount of HP each
        // arena. The heal effect spawns 0.1 above the player in Y and half a frame's height up in
        // Z, and is linked to the player so it follows them. The sound plays only once however
        // many players heal.
        bool _alreadyPlayed = false;
        foreach (Player player in Scene2d.Active.GetGameObjectsOfType<Player>()) {
            if (player.HasAuthority && player.HasStatusEffect(Player.StatusEffectTypes.Healthier)) {
                player.Heal(GameSettings.Singleton.SurvivalHealthierHPGain);

                GameObject2d healFX = GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.HealFXPath, player.Position + Vector3.UnitY * 0.1f + (player.Animator.GetCurrentFrameRect(false).Height / 2) * Vector3.UnitZ);
                healFX.Link = player;

                if (!_alreadyPlayed) {
                    AudioManager.Singleton.PlaySound(PERK_HEALTHIER_HEAL_SOUND, -1);
                    _alreadyPlayed = true;
                }
            }
        }
    }

    /// <summary>
    /// True only while the UltraRad perk is active and at least one living player is in
    /// PlayerIDUltraRadActive.
    /// </summary>
    private bool IsUltraRadActive()
    {
        if (IsPerkActive((int)Player.StatusEffectTypes.UltraRad)) {
            foreach (Player player in Scene2d.Active.GetGameObjectsOfType<Player>()) {
                if (PlayerIDUltraRadActive.Contains(player.GamePInfo.PlayerID) && player.IsDead == false) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// The HUD perk display is cleared only after the last living UltraRad holder is removed.
    /// </summary>
    public void RemoveUltraRadFrom(GamePlayerInfo playerInfo)
    {
        PlayerIDUltraRadActive.Remove(playerInfo.PlayerID);
        if (IsUltraRadActive() == false) 
        {
            MainHUD hud = Scene2d.Active.HUD as MainHUD;
            hud.UnsetPerk();
        }
    }

    /// <summary>
    /// Applies the same active-perk and UltraRad-holder filter as OnArenaStart, but does not check
    /// whether the player is dead or mutated.
    /// </summary>
    public void ReapplyPerksTo(Player player)
    {
        if (player == null) {
            return;
        }
        for (int i = PerkStatusEffectFirst; i <= PerkStatusEffectLast; ++i) {
            if (GetPerkStartingArenaStamp(i) != null && IsPerkActive(i)) {
                if ( !(i == (int)Player.StatusEffectTypes.UltraRad && !PlayerIDUltraRadActive.Contains(player.GamePInfo.PlayerID)) ) {
	                player.StartPerk((Player.StatusEffectTypes)i);
                }
            }
        }
    }

    /// <summary>
    /// The UltraRad holder list is rebuilt from each player's status before the perks are stopped,
    /// so OnArenaStart can later restart UltraRad for the same players.
    /// </summary>
    public void OnArenaStop()
    {
        PlayerIDUltraRadActive.Clear();
        foreach (Player player in Scene2d.Active.GetGameObjectsOfType<Player>()) {
            if (player.HasStatusEffect(Player.StatusEffectTypes.UltraRad)) {
                PlayerIDUltraRadActive.Add(player.GamePInfo.PlayerID);
            }
            for (int i = PerkStatusEffectFirst; i <= PerkStatusEffectLast; ++i) {
                player.StopPerk((Player.StatusEffectTypes)i);
            }
        }

        // Switching to None resets the modifier profile and stops any strong-wind emitters left by
        // the arena.
        SetActiveModifier(ArenaModifier.None);
        
        CanComboPointsExpire = false;
    }

    /// <summary>
    /// Slot PerkStatusEffectFirst + 2 (perk 5) is treated as the Healthier perk. When the arena
    /// ending now is that perk's last one, living players are fully healed. For example, with stamp
    /// 5 and duration 3, that happens at ArenaCount 7 (7 - 5 = 2 = 3 - 1).
    /// </summary>
    public bool OnCelebration()
    {
        int? stamp = GetPerkStartingArenaStamp(PerkStatusEffectFirst + 2);
        int healthierDuration = GetPerkDuration(PerkStatusEffectFirst + 2);
        if (stamp != null && (ArenaCount - (int)stamp == healthierDuration - 1)) {
            foreach (Player player in Scene2d.Active.GetGameObjectsOfType<Player>()) {
                if (player.IsDead == false) {
                    player.Heal(player.MaxHP);

                    GameObject2d healFX = GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.HealFXPath, player.Position + Vector3.UnitY * 0.1f + (player.Animator.GetCurrentFrameRect(false).Height / 2) * Vector3.UnitZ);
                    healFX.Link = player;

                    player.StartReviveFlashFX();
                }
            }
        }

        // The ratios here are computed as if the arena count were one higher, so the HUD shows the
        // state after this arena. done is overwritten for each shown perk, so it reports whether
        // the last one in loop order reaches 0. With stamp 5, duration 3 and ArenaCount 7, the
        // ratio is 1 - 3/3 = 0, so done is true.
        bool done = false;
        for (int i = PerkStatusEffectFirst; i <= PerkStatusEffectLast; ++i) {
            int? stamp2 = GetPerkStartingArenaStamp(i);
            if (stamp2 != null && IsPerkActive(i)) {
	            if (!(i == (int)Player.StatusEffectTypes.UltraRad && !IsUltraRadActive())) {
	                MainHUD hud = Scene2d.Active.HUD as MainHUD;
	                float duration = GetPerkDuration(i);
	                Assert.Throw(duration > 0, $"Bad perk duration for: {(Player.StatusEffectTypes)i}");
	                float remainingRatio = 0;
	                if (duration > 0) {
	                    remainingRatio = 1 - ((ArenaCount + 1 - (int)stamp2) / duration);
	                    hud.SetPerk((Player.StatusEffectTypes)i, remainingRatio, _previousPerkRatio);
	                    _previousPerkRatio = remainingRatio;
	                }
	                done = remainingRatio <= 0;
	            }
            }
        }

        return done;
    }

    /// <summary>
    /// Keeps the surplus: 23 shards against a requirement of 20 leaves 3. The setter refreshes the
    /// HUD.
    /// </summary>
    public void OnCrystalMeterFilled()
    {
        CrystalShardCount -= CrystalShardsRequired;
    }

    /// <summary>
    /// Final-boss dimensions raise neither the requirement nor the level. The travel score is
    /// awarded only on the host.
    /// </summary>
    public void OnTravelDeeper()
    {
        if (CurrentDimension == null || CurrentDimension.HasFinalBoss == false)
        {
            CrystalShardsRequired += GameSettings.Singleton.SurvivalIncrementCrystalsRequired;
            IncrementLevel();
        }

        if (NetworkManagerBase.Singleton.IsHost)
        {
            var players = Scene2d.Active.GetGameObjectsOfType<Player>();
            foreach (Player player in players)
            {
                player.IncrementScore(GameSettings.Singleton.SurvivalTravelDeeperScore);
            }
        }
    }

    public SurvivalDimensionInfo GetRandomStartingDimension()
    {
        return SelectNextDimension();
    }

    /// <summary>
    /// The profile is reset first, so only the new modifier's settings remain in it. MissileAttacks
    /// and StrongWinds set nothing in the profile; strong winds are started through
    /// StartStrongWinds. Any other unlisted value, such as Count, hits Fail.Throw. Players rerun
    /// SetupPushback at the end so they pick up the new profile.
    /// </summary>
    public void SetActiveModifier(ArenaModifier modifier)
    {
        ModifierProfile.Reset();
        
        if (ActiveModifier != ArenaModifier.None) {
            switch (ActiveModifier) {
                case ArenaModifier.StrongWinds: {
                    // These stop calls leave the references in place; StopStrongWinds is what
                    // clears them.
                    _fxStrongWinds?.StopEmitters();
                    _fxStrongWindsIntro?.StopEmitters();
                } break;
            }
        }
        
        ActiveModifier = modifier;
        if (ActiveModifier != ArenaModifier.None) {
            LastActiveModifier = ActiveModifier;
            switch (ActiveModifier) {
                case ArenaModifier.MissileAttacks: break;
                case ArenaModifier.StrongWinds: break;
                case ArenaModifier.FasterEnemies: ModifierProfile.SetValue(CustomGameSetting.FasterEnemies, true); break;
                case ArenaModifier.ExplodingEnemies: ModifierProfile.SetValue(CustomGameSetting.ExplodingEnemies, true); break;
                case ArenaModifier.LowGravity:
                    ModifierProfile.SetValue(SurvivalModifier.LowGravity, true);
                    AudioManager.Singleton.PlaySound(LOW_GRAVITY_SOUND);
                    break;
                case ArenaModifier.BouncingEnemies: ModifierProfile.SetValue(SurvivalModifier.BouncingEnemies, true); break;
                default: Fail.Throw($"Unsupported arena modifier: {ActiveModifier}"); break;
            }
        }

        if (Scene2d.Active != null) {
            foreach (Player player in Scene2d.Active.GetGameObjectsOfType<Player>()) {
                player.SetupPushback();
            }
        }
    }

    /// <summary>
    /// The particle effect is spawned at the camera's center X, with the camera height as Y and the
    /// camera's center Y as Z. Its angle offset is turned by pi when the wind blows right, flipping
    /// the emitters' direction.
    /// </summary>
    public void StartStrongWinds(bool blowingRight)
    {
        GameCamera2d camera = Scene2d.Active.CurrentCamera;
        Vector2 cameraPos = camera.CenterPos;
        Vector2 cameraSize = camera.Size;

        _fxStrongWinds = GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.SurvivalStrongWindsFX, new Vector3(cameraPos.X, cameraSize.Y, cameraPos.Y)) as ParticleFX;
        if (_fxStrongWinds != null) {
            _fxStrongWinds.AngleOffsetRadians = new AnglePair(blowingRight ? MathHelper.Pi : 0, 0);
            _fxStrongWinds.StartEmitters();
        }
    }

    /// <summary>
    /// Same placement and direction handling as StartStrongWinds, plus the wind start sound.
    /// </summary>
    public void StartStrongWindsIntro(bool blowingRight)
    {
        GameCamera2d camera = Scene2d.Active.CurrentCamera;
        Vector2 cameraPos = camera.CenterPos;
        Vector2 cameraSize = camera.Size;

        _fxStrongWindsIntro = GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.SurvivalStrongWindsIntroFX, new Vector3(cameraPos.X, cameraSize.Y, cameraPos.Y)) as ParticleFX;
        if (_fxStrongWindsIntro != null) {
            _fxStrongWindsIntro.AngleOffsetRadians = new AnglePair(blowingRight ? MathHelper.Pi : 0, 0);
            _fxStrongWindsIntro.StartEmitters();
        }
        
        AudioManager.Singleton.PlaySound(STRONG_WIND_START_SOUND);
    }

    /// <summary>
    /// Clearing the references stops a later SetActiveModifier from stopping these effects a second
    /// time.
    /// </summary>
    public void StopStrongWinds()
    {
        _fxStrongWinds?.StopEmitters();
        _fxStrongWinds = null;
        _fxStrongWindsIntro?.StopEmitters();
        _fxStrongWindsIntro = null;
    }
    
    /// <summary>
    /// Last perk ratio sent to the HUD, passed as the previous value on the next update; Reset sets
    /// it to 0.
    /// </summary>
    private float _previousPerkRatio;
    private ParticleFX _fxStrongWinds;
    private ParticleFX _fxStrongWindsIntro;
}
