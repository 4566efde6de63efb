 /*
  * Keeps the session state for a run as a lazily created singleton: the current stage, game mode,
  * arcade and survival scores, per-stage cheer-up counts and cheat-driven spawn overrides. A stage
  * passes through it in order: OnBeforeResetStage prepares it, SceneReset places the camera and
  * holds back spawners for an opening cutscene, Tick advances timers, and OnEndStage or OnGameOver
  * fold per-save scores into session totals and pick the next context. Paired Write/Read methods
  * mirror this state over the network, and the host broadcasts the running score total of players
  * who left. It also picks end-of-level awards and feeds the arcade and survival leaderboards.
  */
 using Microsoft.Xna.Framework;
 using CalteRia;
 using CalteRia.Context;
 using CalteRia.Cutscenes;
 using CalteRia.Data;
 using CalteRia.Game.Data;
 using CalteRia.GameObject;
 using CalteRia.Graphics;
 using CalteRia.Messaging;
 using CalteRia.Save;
 using CalteRia.Scene;
 using CalteRia.System;
 using CalteRia.System.Achievements;
 using CalteRia.System.DLC;
 using CalteRia.System.Helper;
 using CalteRia.System.Localisation;
 using CalteRia.System.Networking;
 using Paris.Game.Actor;
 using Paris.Game.Actor.Camera;
 using Paris.Game.Actor.Movement;
 using Paris.Game.Data;
 using Paris.Game.System;
 using System;
 using System.Collections.Generic;
 using System.IO;
 using System.Linq;
 using CalteRia.System.Leaderboards;
 using Paris.Game.Menu;
 using Paris.Game.System.Achievements;
 using Paris.Game.Triggers;
 using Paris.System.Utilities;
 
 namespace Paris.Game
 {
     /// <summary>
     /// Derives from GameInfoBase and overrides its networking, message and DLC hooks. The
     /// constructor is private, so the only instance comes from Singleton.
     /// </summary>
     public class GameInfo : GameInfoBase
     {
         /// <summary>
         /// Created on first access and stored in the base class's shared _singleton field, which
         /// is why the getter casts it back to GameInfo.
         /// </summary>
         public static GameInfo Singleton
         {
             get
             {
                 if (_singleton == null)
                 {
                     _singleton = new GameInfo();
                 }
 
                 return (GameInfo)_singleton;
             }
         }
 
         /// <summary>
         /// Calls Uninit on the outgoing StageData before storing the new value. This happens even
         /// when the same instance is assigned again. Assigning null leaves no stage, and
         /// OnEndStage then returns to the main menu.
         /// </summary>
         public StageData CurrentStageData
         {
             get => _currentStageData;
             set
             {
                 if (_currentStageData != null)
                 {
                     _currentStageData.Uninit();
                 }
                 
                 _currentStageData = value;
             }
         }
 
         /// <summary>
         /// OnEndStage sets this to true only when the finished stage was played in Story mode, and
         /// to false for every other mode.
         /// </summary>
         public bool HasJustCompletedCurrentLevel { get; set; }
 
         public GameMode GameMode { get; set; }
 
         public override string GameModeName => GameMode.ToString();
 
         public bool IsCustomGameMode { get; set; }
 
         /// <summary>
         /// Set to the engine's MaxPlayers value in Init.
         /// </summary>
         public int CurrentMaxPlayerAllowed { get; set; }
 
         public GroupAttackDelayManager GroupAttackDelayManager => _groupAttackDelayManager;
 
         public byte MainMenuSaveState { get; set; } = 255;
 
         /// <summary>
         /// ResetArcade refills it from the difficulty table, or sets it to 99 under the Freeplay
         /// custom setting. OnEndStage compares it with the starting count to detect a run that
         /// spent no continue. WriteArcadeStats sends it as a single byte.
         /// </summary>
         public int ArcadeContinuesLeft { get; set; } = 1;
 
         public int ArcadeHighestPlayerCount { get; set; } = 0;
 
         public int ArcadeScore { get; set; } = 1;
         public float ArcadeSessionTime { get; set; } = 0;
         public bool ArcadeClear { get; set; } = false;
 
         /// <summary>
         /// Rebuilt from scratch at each arcade level end or game over, with one entry for each
         /// player whose character info is found. Sent to clients with the arcade stats.
         /// </summary>
         public List<PlayerScoreItem> ArcadePlayerScoreItems { get; set; } = new List<PlayerScoreItem>();
 
         /// <summary>
         /// Running total of scores from network players who left the arcade session. It is added
         /// to the live per-save scores whenever ArcadeScore is recomputed.
         /// </summary>
         public int ArcadePastScoreTotal { get; set; } = 0;
         /// <summary>
         /// Unique IDs of leavers whose score the host has already folded into
         /// ArcadePastScoreTotal. A LeaveGame for an ID in this list is consumed without adding the
         /// score again. A JoinGame removes the ID, so a later leave counts again.
         /// </summary>
         public List<int> ArcadePastScoreAlreadySyncedUserIDs { get; set; } = new List<int>();
 
         /// <summary>
         /// Survival-mode state. StartSurvival resets and starts it, and Tick advances it only in
         /// Survival mode.
         /// </summary>
         public SurvivalInfo SurvivalInfo { get; set; } = new SurvivalInfo();
 
         public int SurvivalHighestPlayerCount { get; set; } = 0;
 
         public int SurvivalScore { get; set; } = 1;
         public float SurvivalSessionTime { get; set; } = 0;
 
         public List<PlayerScoreItem> SurvivalPlayerScoreItems { get; set; } = new List<PlayerScoreItem>();
 
         public int SurvivalPastScoreTotal { get; set; } = 0;
         public List<int> SurvivalPastScoreAlreadySyncedUserIDs { get; set; } = new List<int>();
 
         /// <summary>
         /// Seconds spent in the current stage. OnBeforeResetStage zeroes it, and the arcade and
         /// survival end-of-stage updates move it into the session time.
         /// </summary>
         public float TimeInStage { get; set; }
 
         public bool HasSeenSurvivalIntro { get; set; } = false;
 
         public bool ReloadAssetPacksOnReturnToTitle { get; set; } = false;
 
         /// <summary>
         /// True only when the stage began with the TeleportToBoss cheat and the current context is
         /// not the world map. In that case the level-start cutscene is reported as disabled.
         /// </summary>
         public override bool IsLevelStartCutsceneDisabled =>
             _startedStageWithTeleportToBossCheat &&
             ContextManager.Singleton.CurrentContextPath != GameSettings.Singleton.GameContextWorldMap;       
         
         /// <summary>
         /// Low gravity comes either from the Survival modifier profile, which is checked only in
         /// Survival mode, or from the LowGravity cheat in any mode.
         /// </summary>
         public bool IsLowGravity => (GameMode == GameMode.Survival && SurvivalInfo.ModifierProfile.IsActive(SurvivalModifier.LowGravity)) 
                                         || CheatManager.Singleton.IsActive((int)CheatType.LowGravity);
 
         /// <summary>
         /// Init sets it up with the FootWhip group, SceneReset resets it for each scene, and Tick
         /// advances it every frame.
         /// </summary>
         private GroupAttackDelayManager _groupAttackDelayManager = new GroupAttackDelayManager();
         /// <summary>
         /// Holds the forced spawn position that was in place before the teleport cheat overwrote
         /// it; Vector3.Zero means nothing is stored. It is restored when a stage starts with the
         /// cheat switched off again.
         /// </summary>
         private Vector3 _forcedSpawnPositionBeforeTeleportToBossCheat = Vector3.Zero;
         /// <summary>
         /// Read from the cheat state only in OnBeforeResetStage, so toggling the cheat mid-stage
         /// has no effect until the next stage reset.
         /// </summary>
         private bool _startedStageWithTeleportToBossCheat = false;
         /// <summary>
         /// Per-stage cheer-up counts, indexed first by the giving player's selected character and
         /// then by the receiving player's. OnBeforeResetStage rebuilds it as a square table of
         /// zeros.
         /// </summary>
         private Dictionary<int, Dictionary<int, int>> _stagePlayerCheerUps = new Dictionary<int, Dictionary<int, int>>();
         /// <summary>
         /// Accumulates frame time while the AutoKillEnemies cheat is on. Tick fires the cheat
         /// action and zeroes the timer once it reaches 0.1 seconds.
         /// </summary>
         private float _autoKillEnemyCheatTimer;
 
         private StageData _currentStageData;
 
         /// <summary>
         /// Shuffle-bag state for one FX collection, used by SelectRandomizedFX.
         /// </summary>
         private class RandomizedFXSequence
         {
             /// <summary>
             /// Shuffled indices still to be used. Indices are popped from the end, and the list is
             /// refilled and reshuffled once it is empty.
             /// </summary>
             public List<int> Order = new List<int>();
             /// <summary>
             /// The collection's distinct paths. Their count lets the redraw loop stop after one
             /// draw when only one distinct path exists.
             /// </summary>
             public List<string> UniquePaths = new List<string>();
             public string LastPath = "";
         }
 
         /// <summary>
         /// Keyed by the List instance itself. List&lt;string&gt; does not override equality, so
         /// two separate lists holding the same paths each get their own sequence.
         /// </summary>
         private Dictionary<List<string>, RandomizedFXSequence> _randomizedFXSequences = new Dictionary<List<string>, RandomizedFXSequence>();
 
         /// <summary>
         /// Registered leaderboards by name, filled by AddLeaderboard. The field is static rather
         /// than per instance.
         /// </summary>
         private static Dictionary<string, Leaderboard> _listLeaderboard = new Dictionary<string, Leaderboard>();
         /// <summary>
         /// The index that LeaderboardManager.Add returned for each registered name, kept alongside
         /// _listLeaderboard.
         /// </summary>
         private static Dictionary<string, int> _listLeaderboardIndices = new Dictionary<string, int>();
 
         private GameInfo() : base()
         {
         }
 
         /// <summary>
         /// Pre-creates an object pool for each effect path with a fixed size per effect. It then
         /// sets up the attack delay group, registers leaderboards outside the editor and takes the
         /// player cap from engine settings.
         /// </summary>
         public void Init()
         {
             GameObjectPoolManager.Singleton.AddPool(GameSettings.Singleton.HitVFXPath, 15);
             GameObjectPoolManager.Singleton.AddPool(GameSettings.Singleton.HitstunFrozenVFXPath, 6);
             GameObjectPoolManager.Singleton.AddPool(GameSettings.Singleton.EnvironmentalVFXPath, 40);
             GameObjectPoolManager.Singleton.AddPool(GameSettings.Singleton.FootboardFXPath, 16);
             GameObjectPoolManager.Singleton.AddPool(GameSettings.Singleton.FootboardFlyingFXPath, 16);
             GameObjectPoolManager.Singleton.AddPool(GameSettings.Singleton.CheapskateFXPath, 16);
             GameObjectPoolManager.Singleton.AddPool(GameSettings.Singleton.CheapskateFlyingFXPath, 16);
             GameObjectPoolManager.Singleton.AddPool(GameSettings.Singleton.NinjaPowerFlashFXPath, 6);
             GameObjectPoolManager.Singleton.AddPool(GameSettings.Singleton.SuperDiveKickImpactAprilDunkFXPath, 8);
             GameObjectPoolManager.Singleton.AddPool(GameSettings.Singleton.SuperDiveKickImpactCaseyDunkFXPath, 8);
             // Each path in a list gets its own pool of the same size, so a list of three
             // light-hit paths reserves 3 × 24 = 72 objects.
             foreach (var path in GameSettings.Singleton.ParticleHitLightVFXPath)
             {
                 GameObjectPoolManager.Singleton.AddPool(path, 24);
             }
             foreach (var path in GameSettings.Singleton.ParticleHitHeavyVFXPath)
             {
                 GameObjectPoolManager.Singleton.AddPool(path, 12);
             }
             foreach (var path in GameSettings.Singleton.ParticleKOVFXPath)
             {
                 GameObjectPoolManager.Singleton.AddPool(path, 8);
             }
             foreach (var path in GameSettings.Singleton.ParticleGroundKOVFXPath)
             {
                 GameObjectPoolManager.Singleton.AddPool(path, 6);
             }
             foreach (var path in GameSettings.Singleton.ProjectileDeflectVFXPath)
             {
                 GameObjectPoolManager.Singleton.AddPool(path, 4);
             }
             foreach (var path in GameSettings.Singleton.SpawnFXObjectPaths)
             {
                 GameObjectPoolManager.Singleton.AddPool(path, 16);
             }
             _groupAttackDelayManager.Setup(AttackDelayGroup.FootWhip, GameSettings.Singleton.FootWhipGroupAttackDelay);
 
             // Leaderboards are registered only outside the editor. In the editor the name lookups
             // below return null, or the fallback index.
             if (!ContextManager.Singleton.EditorMode)
             {
                 InitLeaderboard();
             }
 
             CurrentMaxPlayerAllowed = EngineSettings.Singleton.MaxPlayers;
         }
 
         /// <summary>
         /// Restores a fresh arcade session. The continue count comes from the difficulty table.
         /// Every score, score list, leaver total, synced-ID list, highest player count, session
         /// time and the clear flag go back to zero or empty. Finally each SaveGame's own arcade
         /// data is reset.
         /// </summary>
         public void ResetArcade()
         {
             ArcadeContinuesLeft = GameSettings.Singleton.ArcadeStartingContinueCount.Get(GameInfo.Singleton.DifficultySetting);
             // Freeplay overrides the table value after it is read, so the difficulty lookup has
             // no effect in that case.
             if (CustomGameConfig.Singleton.IsActive(CustomGameSetting.Freeplay))
             {
                 ArcadeContinuesLeft = 99;
             }
             ArcadeScore = 0;
             ArcadePlayerScoreItems.Clear();
             ArcadePastScoreAlreadySyncedUserIDs.Clear();
             ArcadePastScoreTotal = 0;
             ArcadeHighestPlayerCount = 0;
             ArcadeSessionTime = 0;
             ArcadeClear = false;
 
             var saves = SaveSystem.Singleton.GetSavesOfType<SaveGame>(true);
             foreach (var save in saves)
             {
                 save.ResetArcade();
             }
         }
 
         /// <summary>
         /// Survival counterpart of ResetArcade. Survival has no continues or clear flag, and
         /// SurvivalInfo resets its own state first.
         /// </summary>
         public void ResetSurvival()
         {
             SurvivalInfo.Reset();
             SurvivalScore = 0;
             SurvivalPlayerScoreItems.Clear();
             SurvivalPastScoreAlreadySyncedUserIDs.Clear();
             SurvivalPastScoreTotal = 0;
             SurvivalHighestPlayerCount = 0;
             SurvivalSessionTime = 0;
 
             var saves = SaveSystem.Singleton.GetSavesOfType<SaveGame>(true);
             foreach (var save in saves)
             {
                 save.ResetSurvival();
             }
         }
 
         /// <summary>
         /// Resets scores and saves before each player's StartGame. The host then unlocks the
         /// lobby, and SurvivalInfo.Start runs last on the cleared state. HasSeenSurvivalIntro is
         /// set at the end.
         /// </summary>
         public void StartSurvival()
         {
             ResetSurvival();
             foreach (var pInfo in PlayerManager.Singleton.Players)
             {
                 pInfo.StartGame();
             }
             if (NetworkManager.Singleton.IsHost)
             {
                 NetworkManager.Singleton.ChangeLobbyLocked(false);
             }
             SurvivalInfo.Start();
 
             HasSeenSurvivalIntro = true;
         }
 
         /// <summary>
         /// In Survival mode, adds the DimensionShellshock DLC flag to the base requirements by
         /// addition. Other modes return the base flags unchanged.
         /// </summary>
         public override int GetDLCRequirementFlags()
         {
             var superFlags = base.GetDLCRequirementFlags();
 
             var gameMode = GameMode;
             if (gameMode == GameMode.Survival)
             {
                 superFlags += DLCManager.Singleton.ConvertDLCIdToFlag((byte)DLCIds.DimensionShellshock);
             }
 
             return superFlags;
         }
 
         /// <summary>
         /// After the base join handling, clears both modes' local totals and every save's per-mode
         /// data, so nothing from an earlier session remains.
         /// </summary>
         public override void JoinNetworkGame()
         {
             base.JoinNetworkGame();
 
             ResetArcade();
             ResetSurvival();
         }
 
         /// <summary>
         /// Picks an effect path from a shuffle bag, so each index of fxCollection is used once, in
         /// random order, before any index repeats. With three distinct paths, three calls return
         /// each path once, and the fourth call reshuffles. The collection must hold at least one
         /// path and keep its length once used, because the cached indices point into it. A path
         /// listed twice keeps both indices and comes up twice per cycle.
         /// </summary>
         public string SelectRandomizedFX(List<string> fxCollection)
         {
             RandomizedFXSequence seq;
             // The first use of a collection builds its sequence and caches its distinct paths.
             if (!_randomizedFXSequences.TryGetValue(fxCollection, out seq))
             {
                 seq = new RandomizedFXSequence();
                 seq.UniquePaths = fxCollection.Distinct().ToList();
                 _randomizedFXSequences[fxCollection] = seq;
             }
             int tries = 30;
 
             string pickedPath = "";
             // Redraws while the pick equals the sequence's LastPath, for at most 30 draws, and
             // only when there is more than one distinct path. A single-path collection therefore
             // returns after one draw.
             do
             {
                 List<int> indicesOrder = seq.Order;
 
                 // Once the bag runs out, refills it with the indices 0 to Count-1 and shuffles it
                 // with the shared randomizer.
                 if (indicesOrder.Count == 0)
                 {
                     for (int i = 0; i < fxCollection.Count; i++)
                     {
                         indicesOrder.Add(i);
                     }
                     indicesOrder.Shuffle(ParisMath.DefaultRandomizer);
                 }
                 // PopBack takes the last shuffled index, shrinking the bag by one.
                 pickedPath = fxCollection[indicesOrder.PopBack()];
                 --tries;
 
             } while (pickedPath == seq.LastPath &&
                      tries > 0 &&
                      seq.UniquePaths.Count > 1);
 
             return pickedPath;
         }
 
         /// <summary>
         /// True only when at least one player exists and every player has a selected character. An
         /// empty player list gives false.
         /// </summary>
         public bool EveryoneReady()
         {
             foreach (var pInfo in PlayerManager.Singleton.Players)
             {
                 if (((GamePlayerInfo)pInfo).SelectedCharacter == GamePlayerInfo.INVALID_CHARACTER)
                 {
                     return false;
                 }
             }
 
             return PlayerManager.Singleton.Players.Count > 0;
         }
 
         /// <summary>
         /// Publishes lobby presence: the state, the difficulty as a number string, and either
         /// "NORMAL" or "CUSTOM|" followed by the active custom profile's data string.
         /// </summary>
         public void SetOnlinePresence(OnlineGamePresence state, int stageIndex = 0, float completion = -1)
         {
             NetworkManager.Singleton.UpdateLobbyExtraInfo(ONLINEGAME_PRESENCE_KEY, (int)state);
             NetworkManager.Singleton.UpdateLobbyExtraInfo(ONLINEGAME_EXTRAINFO_PRESENCE_KEY, ((int)DifficultySetting).ToString());
             NetworkManager.Singleton.UpdateLobbyExtraInfo(ONLINEGAME_CUSTOMGAME_PRESENCE_KEY, IsCustomGameMode ? "CUSTOM|" + CustomGameConfig.Singleton.ActiveProfile.GetDataString() : "NORMAL");
 
             // Stage index and completion are written only for the Stage and Arcade states.
             // Completion is clamped to 0..1, so the default of -1 is published as 0 and a value
             // of 1.4 as 1.
             if (state == OnlineGamePresence.Stage || state == OnlineGamePresence.Arcade)
             {
                 NetworkManager.Singleton.UpdateLobbyExtraInfo(ONLINEGAME_STAGEINDEX_PRESENCE_KEY, stageIndex);
                 NetworkManager.Singleton.UpdateLobbyExtraInfo(ONLINEGAME_COMPLETION_PRESENCE_KEY, ParisMath.Clamp(completion, 0, 1));
             }
         }
 
         /// <summary>
         /// Runs gameplay scene setup only outside the editor. Attack delay groups restart and the
         /// camera snaps to the spawn. An opening cutscene found at the default entrance (a null
         /// entrance name is passed) has its spawner disabled. Camera shake follows the player's
         /// shaking setting.
         /// </summary>
         public override void SceneReset()
         {
             if (!ContextManager.Singleton.EditorMode)
             {
                 _groupAttackDelayManager.Reset();
 
                 SnapCameraToSpawnPosition();
 
                 var firstCutscenePlayer = DetectCutsceneSpawnAtEntrance(Scene2d.Active, null);
                 if (firstCutscenePlayer != null)
                 {
                     Scene2d.Active.RequestSpawnerDisabled(firstCutscenePlayer);
                 }
 
                 Scene2d.Active.DisableCameraShake = !SettingsSaveGame.StaticShakingEnabled;
             }
         }
 
         /// <summary>
         /// Base handling runs first. This class then handles four messages: cinematic completion
         /// for character endings, and the join, leave and host sync messages that keep the leaver
         /// score total consistent between host and clients.
         /// </summary>
         public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
         {
             base.ProcessMessage(sender, messageType, param);
 
             switch (messageType)
             {
                 case (int)MessageType.CinematicDone:
                     var cinematicInfo = (CinematicDoneMessageExtraInfo)param;
                     // An ending cinematic carries the character's internal name after its last
                     // underscore, so a path ending in "CharacterEnding_Abc" yields "Abc". A name
                     // that is not found returns int.MaxValue, and nothing is recorded.
                     if (cinematicInfo.CinematicPath.Contains("CharacterEnding_"))
                     {
                         var charStrIndex = cinematicInfo.CinematicPath.LastIndexOf("_");
                         if (charStrIndex > 0)
                         {
                             var str = cinematicInfo.CinematicPath.Substring(charStrIndex + 1);
                             var characterIndex = CharacterManager.Singleton.GetCharacterIndexByInternalName(str);
                             if (characterIndex != int.MaxValue)
                             {
                                 var saves = SaveSystem.Singleton.GetSavesOfType<SaveGame>(true);
                                 foreach (var save in saves)
                                 {
                                     // Every SaveGame returned marks the ending as seen, not only
                                     // the save of the player who watched it.
                                     save.Heroes[characterIndex].EndingViewed = true;
 
                                     var endingViewedCount = 0;
                                     foreach (var hero in save.Heroes)
                                     {
                                         if (hero.EndingViewed)
                                         {
                                             ++endingViewedCount;
                                         }
                                     }
 
                                     // The stat rises only by the gap between endings marked
                                     // viewed and its current value. For example, 4 viewed with
                                     // the stat at 3 adds 1, so rewatching an ending never
                                     // inflates it.
                                     var unreportedEndings = endingViewedCount - (int)save.Stats[(int)GameStatsID.EndingsViewed].GetValue();
                                     if (unreportedEndings > 0)
                                     {
                                         StatsManager.Singleton.IncrementStatForSave(save, (int)GameStatsID.EndingsViewed, unreportedEndings);
                                     }
                                 }
                                 AchievementManager.Singleton.UpdateAchievements(typeof(CompleteCastAchievementInfo));
                             }
                         }
                     }
                     break;
                 case (int)MessageType.JoinGame:
                     var pJoinInfo = (JoinLeaveGameExtraInfo)param;
                     var pJoinGamePInfo = pJoinInfo.PlayerInfo as GamePlayerInfo;
                     // Tracks only network players who are not guests, in Arcade or Survival.
                     // Their ID is dropped from the synced list so that a later leave is counted
                     // again.
                     if (pJoinGamePInfo != null &&
                         (GameMode == GameMode.Arcade || GameMode == GameMode.Survival) &&
                         pJoinGamePInfo.IsNetworkPlayer &&
                         !pJoinGamePInfo.NetInfo.IsGuest)
                     {
                         if (GameMode == GameMode.Arcade)
                         {
                             ArcadePastScoreAlreadySyncedUserIDs.Remove(pJoinGamePInfo.NetInfo.GetUniqueID());
                         }
                         else
                         {
                             SurvivalPastScoreAlreadySyncedUserIDs.Remove(pJoinGamePInfo.NetInfo.GetUniqueID());
                         }
                     }
                     break;
                 case (int)MessageType.LeaveGame:
                     var pLeaveInfo = (JoinLeaveGameExtraInfo)param;
                     var pLeaveGamePInfo = pLeaveInfo.PlayerInfo as GamePlayerInfo;
                     if (pLeaveGamePInfo != null &&
                         (GameMode == GameMode.Arcade || GameMode == GameMode.Survival))
                     {
                         // A player without network info uses ID 0.
                         var userId = pLeaveGamePInfo.NetInfo?.GetUniqueID() ?? 0;
                         // Local players, guests and the local host count as this machine's own
                         // players and never feed the leaver total.
                         bool wasMyPlayer = !pLeaveGamePInfo.IsNetworkPlayer ||
                                            (pLeaveGamePInfo.NetInfo?.IsGuest ?? false) ||
                                            pLeaveGamePInfo == PlayerManager.Singleton.LocalHostPlayer;
                         var repeatGuestIndex = GameMode == GameMode.Arcade
                             ? ArcadePastScoreAlreadySyncedUserIDs.IndexOf(userId)
                             : SurvivalPastScoreAlreadySyncedUserIDs.IndexOf(userId);
                         
                         if (wasMyPlayer)
                         {
                             break;
                         }
 
                         // A listed ID means the host's synced total already holds this leaver's
                         // score, so the ID is consumed and nothing is added.
                         if (repeatGuestIndex >= 0)
                         {
                             if (GameMode == GameMode.Arcade)
                             {
                                 ArcadePastScoreAlreadySyncedUserIDs.RemoveAt(repeatGuestIndex);
                             }
                             else
                             {
                                 SurvivalPastScoreAlreadySyncedUserIDs.RemoveAt(repeatGuestIndex);
                             }
                         }
                         else
                         {
                             // Capture the leaver's score
                             var leaverScore = 0;
                             // The leaver's score is the sum, over every hero in their save, of
                             // the entry stored under their player ID for the current mode.
                             // Entries of 700 and 300 on two heroes add 1000.
                             var leaverSave = pLeaveGamePInfo.Save as SaveGame;
                             if (leaverSave != null)
                             {
                                 foreach (var chara in leaverSave.Heroes)
                                 {
                                     if (GameMode == GameMode.Arcade)
                                     {
                                         if (chara.ArcadeScore.ContainsKey(pLeaveGamePInfo.PlayerID))
                                         {
                                             leaverScore += chara.ArcadeScore[pLeaveGamePInfo.PlayerID];
                                         }
                                     }
                                     else
                                     {
                                         if (chara.SurvivalScore.ContainsKey(pLeaveGamePInfo.PlayerID))
                                         {
                                             leaverScore += chara.SurvivalScore[pLeaveGamePInfo.PlayerID];
                                         }
                                     }
                                 }
                             }
                             if (GameMode == GameMode.Arcade)
                             {
                                 ArcadePastScoreTotal += leaverScore;
                             }
                             else
                             {
                                 SurvivalPastScoreTotal += leaverScore;
                             }
 
                             // Only the host broadcasts the new total together with the leaver's
                             // ID. Clients overwrite their own total from this message in the
                             // PastPlayerScoreSync case.
                             if (NetworkManager.Singleton.IsHost)
                             {
                                 MessageSystem.Singleton.SendMessage(null, 
                                     (int)GameNetworkMessageType.PastPlayerScoreSync, 
                                     new PastPlayerSyncExtraInfo(GameMode == GameMode.Arcade 
                                             ? ArcadePastScoreTotal 
                                             : SurvivalPastScoreTotal,
                                         userId));
                             }
                         }
                     }
                     break;
                 case (int)GameNetworkMessageType.PastPlayerScoreSync:
                     if (GameMode == GameMode.Arcade || GameMode == GameMode.Survival)
                     {
                         // The host sent this total itself, so it ignores the message.
                         if (NetworkManager.Singleton.IsHost)
                             break;
 
                         var pastInfo = (PastPlayerSyncExtraInfo)param;
                         if (GameMode == GameMode.Arcade)
                         {
                             ArcadePastScoreTotal = pastInfo.PastScoreTotal;
                             // Records the ID once, so that a LeaveGame for this ID processed
                             // afterwards is consumed instead of adding the same score again.
                             if (pastInfo.MostRecentPlayerUniqueID != null &&
                                 !ArcadePastScoreAlreadySyncedUserIDs.Contains((int)pastInfo.MostRecentPlayerUniqueID))
                             {
                                 ArcadePastScoreAlreadySyncedUserIDs.Add((int)pastInfo.MostRecentPlayerUniqueID);
                             }
                         }
                         else
                         {
                             SurvivalPastScoreTotal = pastInfo.PastScoreTotal;
                             if (pastInfo.MostRecentPlayerUniqueID != null &&
                                 !SurvivalPastScoreAlreadySyncedUserIDs.Contains((int)pastInfo.MostRecentPlayerUniqueID))
                             {
                                 SurvivalPastScoreAlreadySyncedUserIDs.Add((int)pastInfo.MostRecentPlayerUniqueID);
                             }
                         }
                     }
                     break;
             }
         }
 
         /// <summary>
         /// Names game-level message IDs. IDs from EnemyTargetChanged up to
         /// GameNetworkMessageType.Count print as network types. IDs from CombatRingSlotReleased up
         /// to GameMessageType.Custom print as game types; both upper bounds are excluded.
         /// Everything else falls to the base class. The output is the enum name, the member, and
         /// the number in parentheses.
         /// </summary>
         public override string GetMessageTypeString(int messageType)
         {
             if (messageType >= (int)GameNetworkMessageType.EnemyTargetChanged &&
                 messageType < (int)GameNetworkMessageType.Count)
             {
                 return $"{nameof(GameNetworkMessageType)}.{((GameNetworkMessageType)messageType).ToString()} ({messageType})";
             }
 
             if (messageType >= (int)GameMessageType.CombatRingSlotReleased &&
                 messageType < (int)GameMessageType.Custom)
             {
                 return $"{nameof(GameMessageType)}.{((GameMessageType)messageType).ToString()} ({messageType})";
             }
 
             return base.GetMessageTypeString(messageType);
         }
 
         public void SnapCameraToSpawnPosition()
         {
             var scene = Scene2d.Active;
 
             Vector3? spawnPos = null;
 
             // A non-zero ForcedSpawnPos takes priority over the scene's first PlayerSpawnPoint.
             // With neither, cameras are left untouched.
             var forcedSpawnPos = Scene2d.ForcedSpawnPos;
             if (forcedSpawnPos != Vector3.Zero)
             {
                 spawnPos = forcedSpawnPos;
             }
             else
             {
                 spawnPos = scene.GetGameObjectsOfType<PlayerSpawnPoint>()?.FirstOrDefault()?.Position;
             }
 
             if (spawnPos != null)
             {
                 foreach (GameCamera2d go in scene.GetGameObjectsOfType<GameCamera2d>())
                 {
                     // Beat-'em-up cameras snap to their closest waypoint. Any other camera is
                     // centred on the spawn by placing its top-left corner half a screen back,
                     // with ForceReset set. For example, a 640×360 resolution and a spawn at
                     // (1000, 500) give position (680, 320).
                     if (go is BeatEmUpCamera cam)
                     {
                         cam.SnapToClosestWaypoint(((Vector3)spawnPos).ToVector2());
                     }
                     else
                     {
                         go.Position2D = ((Vector3)spawnPos).ToVector2() - EngineSettings.Singleton.GameResolution / 2;
                         go.ForceReset = true;
                     }
                 }
             }
         }
 
         /// <summary>
         /// Returns a CutscenePlayer to start the scene with, or null, testing in order. It returns
         /// null when the stage began with the teleport cheat, or when a forced spawn applies to a
         /// standalone scene or to the stage's first scene. Next comes the first CutscenePlayer
         /// marked StartActive. Last comes a CutscenePlayer in the first wave of an active,
         /// unfinished camera-block trigger whose zone holds the player's entry point.
         /// </summary>
         public GameObject2d DetectCutsceneSpawnAtEntrance(Scene2d scene, string entranceName)
         {
             var roomData = (StageRoom)scene.Userdata;
 
             GameObject2d playerSpawn = null;
             if (_startedStageWithTeleportToBossCheat)
             {
                 return null;
             }
             
             if (Scene2d.ForcedSpawnPos != Vector3.Zero &&
                 (ContextManager.Singleton.CurrentContext is Scene2d ||
                  (ContextManager.Singleton.CurrentContext is Stage stage && stage.Scenes.Count > 0 && Scene2d.Active == stage.Scenes[0])))
             {
                 //this means we're running a cheat that teleports to a special forced spawn position that shouldn't be overriden by entrances
                 return null;
             }
 
             foreach (var go in scene.GetGameObjectsOfType<CutscenePlayer>())
             {
                 if (go.StartActive)
                 {
                     return go;
                 }
             }
 
 
             if (roomData != null)
             {
                 // With no name, or a name the room lacks, the room's default entrance is used.
                 // Scenes without room data fall back to their first PlayerSpawnPoint.
                 if ((string.IsNullOrEmpty(entranceName)) ||
                     !roomData.Entrances.TryGetValue(entranceName, out playerSpawn))
                 {
                     playerSpawn = roomData.DefaultEntrance;
                 }
             }
             else
             {
                 playerSpawn = scene.GetGameObjectsOfType<PlayerSpawnPoint>()?.FirstOrDefault();
             }
 
             if (playerSpawn != null)
             {
                 var spawnPos = (Vector3)playerSpawn.Position;
                 foreach (var go in scene.GetGameObjectsOfType<CameraBlockTrigger>())
                 {
                     var trigger = (CameraBlockTrigger)go;
                     // A trigger qualifies only if it starts active, is still active and not done,
                     // contains the spawn position and has at least one wave. Only its first
                     // wave's group members are searched.
                     if (trigger.StartActive && trigger.Active && !trigger.Done && trigger.ZoneAtWorldPos.Contains(spawnPos) && trigger.Waves.Count > 0)
                     {
                         var group = trigger.Waves[0].Group.GetGroup();
                         foreach (var member in group.Members)
                         {
                             var memberObj = scene.Registry.Resolve(member.Key);
                             if (memberObj is CutscenePlayer cutscenePlayer)
                             {
                                 return cutscenePlayer;
                             }
                         }
                     }
                 }
             }
 
             return null;
         }
 
         /// <summary>
         /// Per-frame update: attack delays always, survival only in Survival mode, and the
         /// auto-kill cheat every 0.1 seconds. The timer is zeroed rather than reduced, so any
         /// overshoot is dropped. At 60 fps (about 0.0167 s a frame) the action fires every sixth
         /// frame. While the cheat is off, the timer keeps its value.
         /// </summary>
         public void Tick(float deltaTime)
         {
             _groupAttackDelayManager.Tick(deltaTime);
 
             if (GameMode == GameMode.Survival)
             {
                 SurvivalInfo.Tick(deltaTime);
             }
 
             if (CheatManager.Singleton.IsActive((int)CheatType.AutoKillEnemies))
             {
                 _autoKillEnemyCheatTimer += deltaTime;
 
                 if (_autoKillEnemyCheatTimer >= 0.1f)
                 {
                     CheatManager.Singleton.DoAction((int)CheatType.AutoKillEnemies);
                     _autoKillEnemyCheatTimer = 0;
                 }
             }
         }
 
         public void Uninit()
         {
         }
 
         /// <summary>
         /// Prepares per-stage state before a stage starts or restarts. In order: stage time, the
         /// cheer-up table, Story challenges, each player's StartLevel, then the teleport-to-boss
         /// spawn override.
         /// </summary>
         public void OnBeforeResetStage()
         {
             TimeInStage = 0;
             _stagePlayerCheerUps.Clear();
 
             // Reset all character cheer up usage counters
             for (int i = 0; i < CharacterManager.Singleton.Characters.Count; i++)
             {
                 // For N characters this builds an N×N table of zeros, giving every ordered
                 // giver/receiver pair a counter.
                 _stagePlayerCheerUps.Add(i, new Dictionary<int, int>());
 
                 for (int j = 0; j < CharacterManager.Singleton.Characters.Count; j++)
                 {
                     _stagePlayerCheerUps[i].Add(j, 0);
                 }
             }
 
             // Prepare the completed Achievement Challenges lists for the newly started stage.
             if (CurrentStageData != null && GameMode == GameMode.Story)
             {
                 CurrentStageData.ResetChallenges();
                 var challenges = CurrentStageData.GetChallenges();
 
                 // We only pull out the saved data for the local host.
                 var localHost = PlayerManager.Singleton.LocalHostPlayer;
                 var save = localHost?.Save as SaveGame;
 
                 if (save != null)
                 {
                     foreach (var challenge in challenges)
                     {
                         // Each challenge checks the local host's save to mark the ones already
                         // completed.
                         challenge.CheckAlreadyCompleted(save);
                     }
                 }
             }
 
             foreach (var pInfo in PlayerManager.Singleton.Players)
             {
                 pInfo.StartLevel();
             }
 
             // The previous value is kept to detect the cheat turning on or off between stage
             // starts.
             var prevStartedStageWithTeleportToBossCheat = _startedStageWithTeleportToBossCheat;
             _startedStageWithTeleportToBossCheat = CheatManager.Singleton.IsActive((int)CheatType.TeleportToBoss);
 
             if (_startedStageWithTeleportToBossCheat)
             {
                 // Saves the pre-cheat forced spawn only on a stage start that follows one made
                 // without the cheat, and only if nothing is stored yet and a forced spawn is
                 // actually set.
                 if (!prevStartedStageWithTeleportToBossCheat && _forcedSpawnPositionBeforeTeleportToBossCheat == Vector3.Zero && Scene2d.ForcedSpawnPos != Vector3.Zero)
                 {
                     _forcedSpawnPositionBeforeTeleportToBossCheat = Scene2d.ForcedSpawnPos;
                 }
 
                 var bosses = Scene2d.Active.GetGameObjectsOfType<Boss>();
 
                 foreach (var go in bosses)
                 {
                     var boss = (Boss)go;
                     if (!boss.MidBoss)
                     {
                         // Places the spawn one screen width to the left of the first boss that is
                         // not a mid-boss, at the floor height there. A boss at X 5000 with a
                         // 1920-wide screen gives X 3080. Only that first boss is used.
                         var spawnPos = boss.Position - Vector3.UnitX * Renderer.Singleton.ScreenSize.X;
                         var floorHeight = Scene2d.Active.Playfield.GetHeightAtPos(spawnPos.ToVector2()).Height;
 
                         Scene2d.ForcedSpawnPos = spawnPos.WithZ(floorHeight);
 
                         break;
                     }
                 }
             }
             else if (prevStartedStageWithTeleportToBossCheat)
             {
                 // With the cheat now off, restores and clears the saved pre-cheat spawn, or
                 // clears the forced spawn to zero when none was saved.
                 if (_forcedSpawnPositionBeforeTeleportToBossCheat != Vector3.Zero)
                 {
                     Scene2d.ForcedSpawnPos = _forcedSpawnPositionBeforeTeleportToBossCheat;
                     _forcedSpawnPositionBeforeTeleportToBossCheat = Vector3.Zero;
                 }
                 else
                 {
                     Scene2d.ForcedSpawnPos = Vector3.Zero;
                 }
             }
         }
 
         /// <summary>
         /// Only a local reviver earns the KindBrother achievement. A missing player or player info
         /// returns without effect.
         /// </summary>
         public void PerformedPlayerRevive(Player reviver, Player revivee)
         {
             if (reviver == null ||
                 revivee == null ||
                 reviver.GamePInfo == null ||
                 revivee.GamePInfo == null ||
                 !reviver.GamePInfo.IsLocalPlayer)
             {
                 return;
             }
 
             AchievementManager.Singleton.UnlockAchievement((int)AchievementID.KindBrother, reviver.CurrentSave);
         }
 
         /// <summary>
         /// Counts one cheer-up from p1's character to p2's for the current stage, and only when p1
         /// is local. Character indices missing from the table are ignored. Any cheer-up between
         /// one specific pair of internal character names unlocks GettingAlong.
         /// </summary>
         public void IncrementPlayerCheerUp(Player p1, Player p2)
         {
             if (p1 == null ||
                 p2 == null ||
                 p1.GamePInfo == null ||
                 p2.GamePInfo == null ||
                 !p1.GamePInfo.IsLocalPlayer)
             {
                 return;
             }
 
             if (!_stagePlayerCheerUps.ContainsKey(p1.GamePInfo.SelectedCharacter) ||
                 !_stagePlayerCheerUps[p1.GamePInfo.SelectedCharacter].ContainsKey(p2.GamePInfo.SelectedCharacter))
             {
                 return;
             }
 
             _stagePlayerCheerUps[p1.GamePInfo.SelectedCharacter][p2.GamePInfo.SelectedCharacter]++;
 
             // The check is >= 3, so the third cheer-up for the same pair in a stage unlocks
             // SharingIsCaring, and each later one calls the unlock again.
             if (_stagePlayerCheerUps[p1.GamePInfo.SelectedCharacter][p2.GamePInfo.SelectedCharacter] >= 3)
             {
                 AchievementManager.Singleton.UnlockAchievement((int)AchievementID.SharingIsCaring, p1.CurrentSave);
             }
 
             var charMan = CharacterManager.Singleton;
             if (charMan.Characters[p1.GamePInfo.SelectedCharacter].InternalName == "Casey" &&
                 charMan.Characters[p2.GamePInfo.SelectedCharacter].InternalName == "Raphael")
             {
                 AchievementManager.Singleton.UnlockAchievement((int)AchievementID.GettingAlong, p1.CurrentSave);
             }
         }
 
         /// <summary>
         /// Direction of an award: with Greatest the highest value wins, with Least the lowest.
         /// </summary>
         public enum AwardComparison
         {
             Greatest,
             Least
         }
 
         /// <summary>
         /// Pairs a Player stat getter with the award's direction. The getter returns a boxed value
         /// that is compared through IComparable.
         /// </summary>
         public class AwardTypeRanking
         {
             public AwardTypeRanking(Func<Player, object> rank, AwardComparison comparison)
             {
                 Rank = rank;
                 Comparison = comparison;
             }
 
             public Func<Player, object> Rank { get; }
             public AwardComparison Comparison { get; }
         }
 
         /// <summary>
         /// One entry per ranked award type. MostPacifistTeammate reuses the defeat count with
         /// Least, so the player with the fewest defeats wins it. For a type missing here,
         /// TryGetAwardRankInfo fails and CompareAwardRank returns 0.
         /// </summary>
         private static readonly Dictionary<AwardType, AwardTypeRanking> AWARD_RANK_INFO =
             new Dictionary<AwardType, AwardTypeRanking>
             {
                 {
                     AwardType.MostEnemiesDefeated,
                     new AwardTypeRanking(p => p.EnemiesDefeated,
                         AwardComparison.Greatest)
                 },
                 {
                     AwardType.FinalHitOnBoss,
                     new AwardTypeRanking(p => p.FinalHitOnBoss,
                         AwardComparison.Greatest)
                 },
                 {
                     AwardType.MostTimeInAir,
                     new AwardTypeRanking(p => p.TimeInAir,
                         AwardComparison.Greatest)
                 },
                 {
                     AwardType.MostTimeSprinting,
                     new AwardTypeRanking(p => p.TimeSprinting,
                         AwardComparison.Greatest)
                 },
                 {
                     AwardType.MostTimeDodging,
                     new AwardTypeRanking(p => p.TimeDodging,
                         AwardComparison.Greatest)
                 },
                 {
                     AwardType.MostEnemiesThrown,
                     new AwardTypeRanking(p => p.EnemiesThrown,
                         AwardComparison.Greatest)
                 },
                 {
                     AwardType.MostDamageTaken,
                     new AwardTypeRanking(p => p.TotalDamageTaken,
                         AwardComparison.Greatest)
                 },
                 {
                     AwardType.MostPickupsCollected,
                     new AwardTypeRanking(p => p.TotalPickupsCollected,
                         AwardComparison.Greatest)
                 },
                 {
                     AwardType.MostTimeSpentMeditating,
                     new AwardTypeRanking(p => p.TotalTimeIdle,
                         AwardComparison.Greatest)
                 },
                 {
                     AwardType.MostPacifistTeammate,
                     new AwardTypeRanking(p => p.EnemiesDefeated,
                         AwardComparison.Least)
                 },
                 {
                     AwardType.MostObjectsBroken,
                     new AwardTypeRanking(p => p.TotalDestroyedObjects,
                         AwardComparison.Greatest)
                 }
             };
 
         /// <summary>
         /// Fails on a null player or on an award type with no ranking. Otherwise it evaluates the
         /// getter and succeeds when the value is not null.
         /// </summary>
         public bool TryGetAwardRankInfo(AwardType type, Player player, out AwardTypeRanking ranking, out object rank)
         {
             ranking = null;
             rank = null;
             if (player == null)
             {
                 return false;
             }
 
             if (!AWARD_RANK_INFO.TryGetValue(type, out ranking))
             {
                 return false;
             }
 
             rank = ranking.Rank(player);
             return rank != null;
         }
 
         /// <summary>
         /// Greatest awards need a positive int or float, or true: 0 defeats or a false value rule
         /// the player out. Least awards accept any value, including 0.
         /// </summary>
         public bool IsValidAwardRank(AwardType type, Player player)
         {
             AwardTypeRanking ranking;
             object rank;
             if (!TryGetAwardRankInfo(type, player, out ranking, out rank))
             {
                 return false;
             }
             
             if (ranking.Comparison == AwardComparison.Greatest)
             {
                 if ((rank is int && (int)rank <= 0) || 
                     (rank is float && (float)rank <= 0) || 
                     rank is false)
                 {
                     return false;
                 }
             }
 
             return true;
         }
 
         /// <summary>
         /// Returns a negative value when a ranks below b for this award, a positive one when it
         /// ranks above, and 0 when they are level or the type has no ranking. Least negates the
         /// comparison, so a with 2 defeats against b with 5 returns a positive value. A null a, a
         /// null b or a null rank for a gives -1; a null rank for b gives 1.
         /// </summary>
         public int CompareAwardRank(AwardType type, Player a, Player b)
         {
             if (a == null)
             {
                 return -1;
             }
 
             if (b == null)
             {
                 return -1;
             }
 
             AwardTypeRanking ranking;
             if (!AWARD_RANK_INFO.TryGetValue(type, out ranking))
             {
                 return 0;
             }
 
             var aRank = ranking.Rank(a) as IComparable;
             var bRank = ranking.Rank(b) as IComparable;
             if (aRank == null)
             {
                 return -1;
             }
             if (bRank == null)
             {
                 return 1;
             }
 
             switch (ranking.Comparison)
             {
                 case AwardComparison.Greatest:
                     return aRank.CompareTo(bRank);
                 case AwardComparison.Least:
                     return -aRank.CompareTo(bRank);
             }
 
             return 0;
         }
 
         /// <summary>
         /// True as soon as any player in the active scene qualifies under IsValidAwardRank.
         /// </summary>
         public bool IsValidAwardType(AwardType type)
         {
             foreach (var pInfo in PlayerManager.Singleton.Players)
             {
                 var player = (Player)Scene2d.Active.GetPlayer(pInfo);
                 if (player != null && IsValidAwardRank(type, player))
                 {
                     return true;
                 }
             }
 
             return false;
         }
 
         /// <summary>
         /// Returns the PlayerID of the best qualifying player, or 255 when no player qualifies.
         /// Each qualifying player is compared with the current best through CompareAwardRank. The
         /// best is replaced when it ranks strictly lower, or on a tie by the distance rule below.
         /// </summary>
         public byte PickAwardWinner(AwardType type)
         {
             int maxIndex = -1;
             Player maxPlayer = null;
 
             var players = PlayerManager.Singleton.Players;
             var randomPlayerIndex = ParisMath.GetRandom(0, players.Count - 1);
             for (var playerIndex = 0; playerIndex < players.Count; playerIndex++)
             {
                 var player = (Player)Scene2d.Active.GetPlayer(players[playerIndex]);
                 AwardTypeRanking ranking;
                 object rank;
                 var validRank = TryGetAwardRankInfo(type, player, out ranking, out rank);
                 if (player != null && IsValidAwardRank(type, player))
                 {
                     var compare = false;
                     {
                         if (maxPlayer == null)
                         {
                             compare = true;
                         }
                         else
                         {
                             var compareInt = CompareAwardRank(type, maxPlayer, player);
                             if (compareInt == 0)
                             {
                                 // Tie breaker
                                 compareInt = Math.Abs(maxIndex - randomPlayerIndex).CompareTo(Math.Abs(playerIndex - randomPlayerIndex));
                             }
 
                             // On a tie, the current best's distance from randomPlayerIndex is
                             // compared with the new player's, and the new player takes over only
                             // when the current best is closer. With random index 0, a best at 0
                             // and a tied player at 1 give -1, so player 1 wins. Equal distances
                             // keep the earlier player.
                             compare = compareInt < 0;
                         }
                     }
 
                     if (compare)
                     {
                         maxPlayer = player;
                         maxIndex = playerIndex;
                     }
                 }
             }
 
             if (maxPlayer == null)
             {
                 return 255;
             }
 
             return maxPlayer.PInfo.PlayerID;
         }
 
         /// <summary>
         /// Among award types at least one player qualifies for, picks the one whose enum value is
         /// closest to a random index from GetRandom(0, 10); on equal distance the earlier type is
         /// kept. For valid types 1, 4 and 7 and a random 5, the distances are 4, 1 and 2, so type
         /// 4 wins. Returns AwardType.Count when no type is valid.
         /// </summary>
         public AwardType PickAward()
         {
             var randomAwardIndex = ParisMath.GetRandom(0, 10);
             var randomAward = AwardType.Count;
             for (AwardType awardType = AwardType.MostEnemiesDefeated;
                  (int)awardType < (int)AwardType.Count;
                  ++awardType)
             {
                 var valid = IsValidAwardType(awardType);
                 if (valid)
                 {
                     if (randomAward == AwardType.Count || 
                         Math.Abs((int)awardType - randomAwardIndex) < Math.Abs((int)randomAward - randomAwardIndex))
                     {
                         randomAward = awardType;
                     }
                 }
             }
 
             return randomAward;
         }
 
         /// <summary>
         /// Sums TotalHitCount over players that have a Player object in the active scene.
         /// </summary>
         public int GetTotalHitCount()
         {
             var totalHits = 0;
             foreach (var pInfo in PlayerManager.Singleton.Players)
             {
                 var player = (Player)Scene2d.Active.GetPlayer(pInfo);
                 if (player != null)
                 {
                     totalHits += player.TotalHitCount;
                 }
             }
             return totalHits;
         }
 
         /// <summary>
         /// Collects every player tied for the longest streak, so streaks of 5, 8 and 8 give 8 with
         /// the last two IDs. A streak of 0 never qualifies, so with no hits the list stays empty.
         /// </summary>
         public void GetLongestHitStreakInfo(out int longestHitStreak, out List<byte> longestHitStreakWinners)
         {
             longestHitStreak = 0;
             longestHitStreakWinners = new List<byte>();
             foreach (var pInfo in PlayerManager.Singleton.Players)
             {
                 var player = (Player)Scene2d.Active.GetPlayer(pInfo);
                 if (player != null)
                 {
                     if (player.LongestStreak > longestHitStreak)
                     {
                         longestHitStreak = player.LongestStreak;
                         longestHitStreakWinners.Clear();
                         longestHitStreakWinners.Add(pInfo.PlayerID);
                     }
                     else if (player.LongestStreak == longestHitStreak && longestHitStreak > 0)
                     {
                         longestHitStreakWinners.Add(pInfo.PlayerID);
                     }
                 }
             }
         }
 
         /// <summary>
         /// Builds the level summary: the award and its winner (255 when no award), stage time and
         /// total hits. It also holds the longest streak with its winners, or null when there are
         /// none, plus per-player KO counts and characters indexed by PlayerID.
         /// </summary>
         public LevelCompletedExtraInfo CreateLevelCompleteInfo()
         {
             var type = PickAward();
             byte winner = 255;
             if (type != AwardType.Count)
             {
                 winner = PickAwardWinner(type);
             }
 
             var totalHits = GetTotalHitCount();
             int longestHitStreak;
             List<byte> longestHitStreakWinners;
             GetLongestHitStreakInfo(out longestHitStreak, out longestHitStreakWinners);
 
             var extraInfo = new LevelCompletedExtraInfo() {
                 TimeInStage = TimeInStage,
                 AwardType = type,
                 AwardWinnerPlayerID = winner,
                 TotalHitCount = totalHits,
                 LongestHitStreak = longestHitStreak,
                 LongestHitStreakWinners = longestHitStreakWinners.Count > 0
                     ? longestHitStreakWinners.ToArray()
                     : null,
             };
 
             foreach (var pInfo in PlayerManager.Singleton.Players)
             {
                 var player = (Player)Scene2d.Active.GetPlayer(pInfo);
                 if (player != null && player.GamePInfo != null)
                 {
                     extraInfo.TotalKOs[pInfo.PlayerID] = player.EnemiesDefeated;
                     extraInfo.TotalKOCharacterID[pInfo.PlayerID] = player.GamePInfo.SelectedCharacter;
                 }
             }
 
             return extraInfo;
         }
 
         /// <summary>
         /// Returns null when no character info is found for the player's ID; callers then leave
         /// that player out. The name is the network display name, or the character's short name
         /// when that is empty. A one-based player number is appended, so PlayerID 0 adds " (P1)".
         /// </summary>
         private PlayerScoreItem CreatePlayerScoreItem(GamePlayerInfo gamePlayerInfo)
         {
             var playerScore = gamePlayerInfo.Score;
             var displayName = "";
             var netInfo = gamePlayerInfo.NetInfo;
             if (netInfo != null)
             {
                 displayName = netInfo.CroppedDisplayName;
             }

             var charInfo = CharacterManager.Singleton.GetCharacterInfo(gamePlayerInfo.PlayerID);
             if (charInfo == null)
             {
                 return null;
             }

             if (string.IsNullOrEmpty(displayName))
             {
                 displayName = charInfo.ShortName.GetString();
             }
             displayName += " (P" + (gamePlayerInfo.PlayerID + 1) + ")";

             var item = new PlayerScoreItem();
             item.DisplayName = displayName;
             item.CharacterInternalName = charInfo.InternalName;
             item.PaletteID = gamePlayerInfo.SelectedPalette;
             item.Score = playerScore;

             return item;
         }


         /// <summary>
         /// Closes an arcade level. Stage time moves into the session time and the score items are
         /// rebuilt. ArcadeScore becomes the sum of each counted save's hero scores under that
         /// player's ID, plus the leaver total. Two players with 1200 and 800 and a leaver total of
         /// 500 give 2500.
         /// </summary>
         private void ApplyLevelEndArcadeStats()
         {
             ArcadeSessionTime += GameInfo.Singleton.TimeInStage;
             TimeInStage = 0;
             var totalScore = 0;
             ArcadePlayerScoreItems.Clear();
             foreach (var info in PlayerManager.Singleton.Players)
             {
                 if (info is GamePlayerInfo gamePlayerInfo)
                 {
                     var item = CreatePlayerScoreItem(gamePlayerInfo);
                     if (item == null)
                     {
                         // A player without a score item is skipped entirely, including their
                         // save's score.
                         continue;
                     }
                     ArcadePlayerScoreItems.Add(item);
                 }

                 var save = info.Save as SaveGame;
                 if (save != null)
                 {
                     // Saves of guests other than the local host are not summed.
                     if (info != PlayerManager.Singleton.LocalHostPlayer && (info.NetInfo?.IsGuest ?? false))
                     {
                         continue;                        
                     }

                     foreach (var chara in save.Heroes)
                     {
                         if (chara.ArcadeScore.ContainsKey(info.PlayerID))
                         {
                             totalScore += chara.ArcadeScore[info.PlayerID];
                         }
                     }
                 }
             }
             // The leaver total is added once, after every current player has been summed.
             totalScore += ArcadePastScoreTotal;
             ArcadeScore = totalScore;
 
             // Only the host sends the refreshed arcade stats to the clients.
             if (NetworkManager.Singleton.IsHost)
             {
                 NetworkManager.Singleton.PacketMan.Write((byte)PacketType.RefreshGameInfo, null, true);
             }
         }
         
         /// <summary>
         /// Survival counterpart of the arcade level-end update, summing each save's SurvivalScore
         /// entries. It runs at the end of each arena and on game over.
         /// </summary>
         private void ApplyArenaEndSurvivalStats()
         {
             SurvivalSessionTime += GameInfo.Singleton.TimeInStage;
             TimeInStage = 0;
             var totalScore = 0;
             SurvivalPlayerScoreItems.Clear();
             foreach (var info in PlayerManager.Singleton.Players)
             {
                 if (info is GamePlayerInfo gamePlayerInfo)
                 {
                     var item = CreatePlayerScoreItem(gamePlayerInfo);
                     if (item == null)
                     {
                         continue;
                     }
                     SurvivalPlayerScoreItems.Add(item);
                 }
                 
                 var save = info.Save as SaveGame;
                 if (save != null)
                 {
                     if (info != PlayerManager.Singleton.LocalHostPlayer && (info.NetInfo?.IsGuest ?? false))
                     {
                         continue;                        
                     }

                     foreach (var chara in save.Heroes)
                     {
                         if (chara.SurvivalScore.ContainsKey(info.PlayerID))
                         {
                             totalScore += chara.SurvivalScore[info.PlayerID];
                         }
                     }
                 }
             }
             totalScore += SurvivalPastScoreTotal;
             SurvivalScore = totalScore;
 
             if (NetworkManager.Singleton.IsHost)
             {
                 NetworkManager.Singleton.PacketMan.Write((byte)PacketType.RefreshGameInfo, null, true);
             }
         }
 
         /// <summary>
         /// Game over finalises the running totals of the active mode; in Survival it also clears
         /// the current dimension. Other modes leave the state unchanged.
         /// </summary>
         public void OnGameOver()
         {
             if (GameMode == GameMode.Arcade)
             {
                 ApplyLevelEndArcadeStats();
             }
             else if (GameMode == GameMode.Survival)
             {
                 ApplyArenaEndSurvivalStats();
                 SurvivalInfo.CurrentDimension = null;
             }
         }
 
         /// <summary>
         /// Ends a finished stage and chooses what follows; with no stage data it returns to the
         /// main menu. Otherwise it gathers the stage's general ending and the local host's
         /// character ending. The next context defaults to the world map. The last level adds a
         /// fixed cutscene and leads to credits. In Arcade, play moves to the next arcade stage, or
         /// to results or the leaderboard once the chain ends.
         /// </summary>
         public void OnEndStage()
         {
             if (CurrentStageData == null)
             {
                 ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextMainMenu,
                     1f, Color.Black, false, true);
             }
             else
             {
                 HasJustCompletedCurrentLevel = GameMode == GameMode.Story;
                 if (GameMode == GameMode.Arcade)
                 {
                     ApplyLevelEndArcadeStats();
                 }
 
                 // stageData keeps the finished stage even after the Arcade branch below replaces
                 // CurrentStageData.
                 var stageData = GameInfo.Singleton.CurrentStageData;
 
                 var cutscenes = new List<string>();
                 // An empty GeneralEnding means the stage has none.
                 if (stageData != null && stageData.GeneralEnding != "")
                 {
                     cutscenes.Add(stageData.GeneralEnding);
                 }
 
                 // Only the local host's character decides the character ending.
                 var chara = CharacterManager.Singleton.GetCharacterInfo(PlayerManager.Singleton.LocalHostPlayer.PlayerID);
                 if (chara != null)
                 {
                     var ending = stageData.GetCharacterEnding(chara.InternalName);
                     if (ending != "")
                     {
                         cutscenes.Add(ending);
                     }
                 }
 
                 var nextContext = GameSettings.Singleton.GameContextWorldMap;
                 if (stageData != null && stageData.IsLastLevel)
                 {
                     cutscenes.Add("Cutscenes\\PizzaParty");
                     nextContext = typeof(CreditsMenu).AssemblyQualifiedName;
 
                     // Finishing the last level in Arcade unlocks MostFearsome on Hard and
                     // LikeTheOldDays with more than one player. MasterOfOne unlocks when
                     // ArcadeContinuesLeft still equals the difficulty's starting count.
                     if (GameMode == GameMode.Arcade)
                     {
                         if (DifficultySetting == Difficulty.Hard)
                         {
                             AchievementManager.Singleton.UnlockAchievementAll((int)AchievementID.MostFearsome);
                         }
 
                         if (PlayerManager.Singleton.Players.Count > 1)
                         {
                             AchievementManager.Singleton.UnlockAchievementAll((int)AchievementID.LikeTheOldDays);
                         }
 
                         if (ArcadeContinuesLeft == GameSettings.Singleton.ArcadeStartingContinueCount.Get(GameInfo.Singleton.DifficultySetting))
                         {
                             AchievementManager.Singleton.UnlockAchievementAll((int)AchievementID.MasterOfOne);
                         }
 
                         ArcadeClear = true;
                         // Custom games never post to the leaderboards.
                         if (!IsCustomGameMode)
                         {
                             PostArcadeHighScore(GetArcadeLeaderboards());
                         }
                     }
 
                     CutsceneContext.DisconnectOnStart = true;
                 }
                 else if (GameMode == GameMode.Arcade)
                 {
                     // Assigning the next stage through the setter uninitialises the finished one.
                     // If the lookup returns null, nextContext stays the world map.
                     if (stageData != null && stageData.ArcadeNextScenePath != "")
                     {
                         GameInfo.Singleton.CurrentStageData =
                             StageList.Singleton.GetStageDataByScenePath(stageData.ArcadeNextScenePath);
                         if (GameInfo.Singleton.CurrentStageData != null)
                         {
                             nextContext = typeof(Stage).AssemblyQualifiedName;
                         }
                     }
                     else
                     {
                         // An empty ArcadeNextScenePath marks the last arcade stage. The run is
                         // marked cleared and goes to custom results, or posts the high score and
                         // shows the arcade leaderboard.
                         ArcadeClear = true;
                         if (IsCustomGameMode)
                         {
                             nextContext = GameSettings.Singleton.GameContextCustomGameResults;
                         }
                         else
                         {
                             PostArcadeHighScore(GetArcadeLeaderboards());
                             nextContext = GameSettings.Singleton.GameContextArcadeLeaderboard;
                         }
                     }
                 }
 
                 AchievementManager.Singleton.UpdateAchievements(typeof(StoryProgressionAchievementInfo));
 
                 // With cutscenes, the cutscene context is entered with player infos cleared and
                 // leads to nextContext afterwards. Without any, the switch goes straight to
                 // nextContext.
                 CutsceneContext.CutscenesToLoad = cutscenes.ToArray();
                 CutsceneContext.NextContext = nextContext;
                 if (CutsceneContext.CutscenesToLoad.Length > 0)
                 {
                     CutsceneContext.SwitchTo(1f, shouldClearPlayerInfos: true);
                 }
                 else
                 {
                     ContextManager.Singleton.SwitchToContext(nextContext,
                         1f, Color.Black, false, true);
                 }
             }
         }
 
         public void OnEndSurvivalArena()
         {
             ApplyArenaEndSurvivalStats();
         }
 
         /// <summary>
         /// Returns four boards for one score: the exact player-count and difficulty board, the
         /// overall board, the difficulty-only board and the player-count-only board. For a best of
         /// 3 players on Normal, the first is "Arcade_2PPlus_Normal". Names that were never
         /// registered give null entries.
         /// </summary>
         public List<Leaderboard> GetArcadeLeaderboards()
         {
             // ArcadeHighestPlayerCount, not the current player list, picks the player bracket.
             var playerCount = GetPlayerLBFilter(ArcadeHighestPlayerCount);
             var difficulty = GetDifficultyLBFilter(DifficultySetting);
             var ret = new List<Leaderboard>();
             ret.Add(GetArcadeLeaderboard(difficulty, playerCount));
             ret.Add(GetLeaderboardByName("Arcade_All_All"));
             ret.Add(GetLeaderboardByName("Arcade_All_" + difficulty.ToString()));
             ret.Add(GetLeaderboardByName("Arcade" + playerCount.ToString() + "_All"));
 
             return ret;
         }
 
         /// <summary>
         /// Survival boards are split only by player count, plus the overall survival board.
         /// </summary>
         public List<Leaderboard> GetSurvivalLeaderboards()
         {
             var playerCount = GetPlayerLBFilter(SurvivalHighestPlayerCount);
             var ret = new List<Leaderboard>();
             ret.Add(GetSurvivalLeaderboard(playerCount));
             ret.Add(GetLeaderboardByName("Survival_All"));
 
             return ret;
         }
 
         /// <summary>
         /// Every board in the list receives ArcadeScore; a null list posts nothing.
         /// </summary>
         public void PostArcadeHighScore(List<Leaderboard> leaderboards)
         {
             if (leaderboards != null)
             {
                 foreach (var lb in leaderboards)
                 {
                     lb.PostScore(ArcadeScore);
                 }
             }
         }
         
         public void PostSurvivalHighScore(List<Leaderboard> leaderboards)
         {
             // Survival posts a single value that combines the score with the survival level
             // through SurvivalManager.EncodeLeaderboardScore.
             var score = SurvivalManager.EncodeLeaderboardScore(SurvivalScore, SurvivalInfo.Level);
             if (leaderboards != null)
             {
                 foreach (var lb in leaderboards)
                 {
                     lb.PostScore(score);
                 }
             }
         }
 
         /// <summary>
         /// The field order must match ReadArcadeStats exactly: score (int), continues (byte),
         /// highest player count (byte), session time, clear flag, stage time, item count, items,
         /// leaver total. Continues and player count are narrowed to a byte, so values above 255
         /// wrap.
         /// </summary>
         public void WriteArcadeStats(BinaryWriter writer)
         {
             writer.Write(ArcadeScore);
             writer.Write((byte)ArcadeContinuesLeft);
             writer.Write((byte)ArcadeHighestPlayerCount);
             writer.Write(ArcadeSessionTime);
             writer.Write(ArcadeClear);
             writer.Write(TimeInStage);
             var list = ArcadePlayerScoreItems;
             // Removes null entries from the live list before writing the count, so the count
             // matches the items that follow.
             for (var i = list.Count - 1; i >= 0; --i)
             {
                 var item = list[i];
                 if (item == null)
                 {
                     list.RemoveAt(i);
                 }
             }
             writer.Write(list.Count);
             foreach (var item in list)
             {
                 item.WritePacket(writer);
             }
             writer.Write(ArcadePastScoreTotal);
         }
 
         /// <summary>
         /// Reads the layout written by WriteArcadeStats and replaces the score items. It also
         /// clears the synced-ID list, so each refresh from the host starts that list afresh.
         /// </summary>
         private void ReadArcadeStats(BinaryReader reader)
         {
             ArcadeScore = reader.ReadInt32();
             ArcadeContinuesLeft = reader.ReadByte();
             ArcadeHighestPlayerCount = reader.ReadByte();
             ArcadeSessionTime = reader.ReadSingle();
             ArcadeClear = reader.ReadBoolean();
             TimeInStage = reader.ReadSingle();
             ArcadePlayerScoreItems.Clear();
             var count = reader.ReadInt32();
             for (var i = 0; i < count; ++i)
             {
                 var item = new PlayerScoreItem();
                 item.ReadPacket(reader);
                 ArcadePlayerScoreItems.Add(item);
             }
             ArcadePastScoreAlreadySyncedUserIDs.Clear();
             ArcadePastScoreTotal = reader.ReadInt32();
         }
         
         /// <summary>
         /// Survival layout: score, highest player count (byte), session time, item count, items,
         /// leaver total. It has no continues, clear flag or stage time.
         /// </summary>
         private void WriteSurvivalStats(BinaryWriter writer)
         {
             writer.Write(SurvivalScore);
             writer.Write((byte)SurvivalHighestPlayerCount);
             writer.Write(SurvivalSessionTime);
             var list = SurvivalPlayerScoreItems;
             for (var i = list.Count - 1; i >= 0; --i)
             {
                 var item = list[i];
                 if (item == null)
                 {
                     list.RemoveAt(i);
                 }
             }
             writer.Write(list.Count);
             foreach (var item in list)
             {
                 item.WritePacket(writer);
             }
             writer.Write(SurvivalPastScoreTotal);
         }
 
         /// <summary>
         /// Mirrors WriteSurvivalStats and likewise clears the synced-ID list.
         /// </summary>
         private void ReadSurvivalStats(BinaryReader reader)
         {
             SurvivalScore = reader.ReadInt32();
             SurvivalHighestPlayerCount = reader.ReadByte();
             SurvivalSessionTime = reader.ReadSingle();
             SurvivalPlayerScoreItems.Clear();
             var count = reader.ReadInt32();
             for (var i = 0; i < count; ++i)
             {
                 var item = new PlayerScoreItem();
                 item.ReadPacket(reader);
                 SurvivalPlayerScoreItems.Add(item);
             }
             SurvivalPastScoreAlreadySyncedUserIDs.Clear();
             SurvivalPastScoreTotal = reader.ReadInt32();
         }
 
         /// <summary>
         /// Join packet layout, read back in the same order by ReadJoinGame: mode, custom flag,
         /// then the mode's stats. Custom Arcade adds the custom profile, and Survival adds
         /// SurvivalInfo's join data. After that come difficulty, the stripped current context
         /// name, and the stage name, which is empty when there is no stage.
         /// </summary>
         public override void WriteJoinGame(BinaryWriter writer)
         {
             writer.Write((byte)GameMode);
             writer.Write(IsCustomGameMode);
             if (GameMode == GameMode.Arcade)
             {
                 WriteArcadeStats(writer);
                 if (IsCustomGameMode)
                 {
                     CustomGameConfig.Singleton.ActiveProfile.Write(writer);
                 }
             }
             else if (GameMode == GameMode.Survival)
             {
                 WriteSurvivalStats(writer);
                 SurvivalInfo.WriteJoinGame(writer);
             }
             writer.Write((byte)DifficultySetting);
             writer.Write(ContextManager.Singleton.CurrentContextNameStripped);
             writer.Write(CurrentStageData?.Name ?? "");
         }
 
         /// <summary>
         /// Applies the host's join data and moves this machine to the host's context. The custom
         /// profile is reset before reading, so a profile from an earlier game does not survive.
         /// Returns false without switching when a load toward the same stage or context is already
         /// running, and true after starting the switch.
         /// </summary>
         public override bool ReadJoinGame(BinaryReader reader)
         {
             GameMode = (GameMode)reader.ReadByte();
             IsCustomGameMode = reader.ReadBoolean();
             CustomGameConfig.Singleton.ActiveProfile.Reset();
             if (GameMode == GameMode.Arcade)
             {
                 ReadArcadeStats(reader);
                 if (IsCustomGameMode)
                 {
                     CustomGameConfig.Singleton.ActiveProfile.Read(reader);
                 }
             }
             else if (GameMode == GameMode.Survival)
             {
                 ReadSurvivalStats(reader);
                 SurvivalInfo.ReadJoinGame(reader);
             }
 
             DifficultySetting = (Difficulty)reader.ReadByte();
 
             var context = reader.ReadString();
             var stageName = reader.ReadString();
             var stageData = !String.IsNullOrEmpty(stageName) ? StageList.Singleton.GetStageDataByName(stageName) : null;
 
             // The context counts as the stage context when Stage's assembly-qualified name begins
             // with the received stripped name.
             var isStageContext = typeof(Stage).AssemblyQualifiedName.StartsWith(context);
 
             var forceDisableCriticalAchievements = (GameMode == GameMode.Arcade && IsCustomGameMode) || (GameMode == GameMode.Survival && SurvivalInfo.KidsMode);
             // Achievements and stat updates are turned off for custom Arcade and for Survival in
             // KidsMode. They are set before the early returns below, so they apply even when no
             // switch happens.
             AchievementManager.Singleton.CanUnlockAchievements = !forceDisableCriticalAchievements;
             StatsManager.Singleton.CanUpdateStats = !forceDisableCriticalAchievements;
 
             if (ContextManager.Singleton.Loading)
             {
                 if (isStageContext)
                 {
                     if (CurrentStageData == stageData)
                     {
                         return false;
                     }
                 }
                 else
                 {
                     if (Helpers.SimplifyContextName(ContextManager.Singleton.NextContext) == context)
                     {
                         return false;
                     }
                 }
             }
 
 
             // The setter uninitialises the previous stage before the stage switch or the context
             // load starts.
             CurrentStageData = stageData;
             if (isStageContext)
             {
                 StageList.Singleton.SwitchToStage(CurrentStageData);
             }
             else
             {
                 ContextManager.Singleton.SwitchToContext(context, 1f,
                     Color.Black, false, true);
             }
 
             return true;
         }
 
         /// <summary>
         /// Sync packet: the mode byte, then SurvivalInfo's data only in Survival.
         /// ReadNetworkGameSync fails when that data cannot be read.
         /// </summary>
         public override void WriteNetworkGameSync(BinaryWriter writer)
         {
             writer.Write((byte)GameMode);
             if (GameMode == GameMode.Survival)
             {
                 SurvivalInfo.WriteNetworkGameSync(writer);
             }
         }
 
         public override bool ReadNetworkGameSync(BinaryReader reader)
         {
             GameMode = (GameMode)reader.ReadByte();
             if (GameMode == GameMode.Survival)
             {
                 if (!SurvivalInfo.ReadNetworkGameSync(reader))
                 {
                     return false;
                 }
             }
 
             return true;
         }
 
 
         /// <summary>
         /// Refresh packet: the mode byte followed by the active mode's stats only. Story sends the
         /// mode alone, and reading it back always succeeds.
         /// </summary>
         public override void WriteRefreshGameInfo(BinaryWriter writer)
         {
             writer.Write((byte)GameMode);
             if (GameMode == GameMode.Arcade)
             {
                 WriteArcadeStats(writer);
             }
             else if (GameMode == GameMode.Survival)
             {
                 WriteSurvivalStats(writer);
             }
         }
 
         public override bool ReadRefreshGameInfo(BinaryReader reader)
         {
             GameMode = (GameMode)reader.ReadByte();
 
             if (GameMode == GameMode.Arcade)
             {
                 ReadArcadeStats(reader);
             }
             else if (GameMode == GameMode.Survival)
             {
                 ReadSurvivalStats(reader);
             }
 
             return true;
         }
 
         /// <summary>
         /// Registers one arcade board per pair of player and difficulty filters, with the first
         /// LEADERBOADS entry's sort and display settings. It also registers one survival board per
         /// player filter, with the second entry's settings. Names join enum member names, so "_1P"
         /// and "Easy" give "Arcade_1P_Easy", the same format the getters build.
         /// </summary>
         public void InitLeaderboard()
         {
             var lb = LeaderboardData.LEADERBOADS[0];
             foreach (var playerCount in Enum.GetNames(typeof(FilterSelectionPlayer)))
             {
                 foreach (var difficulty in Enum.GetNames(typeof(FilterSelectionDifficulty)))
                 {
                     string playerCountAndDifficultyFilter = "Arcade" + playerCount + "_" + difficulty;
                     AddLeaderboard(LeaderboardData.LeaderboardType.Arcade, playerCountAndDifficultyFilter, lb.SortMode, lb.DisplayType);
                 }
             }
 
             lb = LeaderboardData.LEADERBOADS[1];
             foreach (var playerCount in Enum.GetNames(typeof(FilterSelectionPlayer)))
             {
                 string playerCountFilter = "Survival" + playerCount;
                 AddLeaderboard(LeaderboardData.LeaderboardType.Survival, playerCountFilter, lb.SortMode, lb.DisplayType);
             }
         }
 
         /// <summary>
         /// Creates a Leaderboard titled by mode, adds it to the LeaderboardManager, and stores
         /// both the board and its returned index under the name. A later call with the same name
         /// replaces the stored entries. An unknown type trips the assertion and registers nothing.
         /// </summary>
         private void AddLeaderboard(LeaderboardData.LeaderboardType type, string name, LeaderboardBase.SortMode sortMode,
             LeaderboardBase.DisplayType display)
         {
             var lbMan = LeaderboardManager.Singleton;
             Leaderboard lb = null;
             switch (type)
             {
                 case LeaderboardData.LeaderboardType.Arcade:
                     lb = new Leaderboard(new LocID("mnuArcadeMode"), name, sortMode, display);
                     break;
                 case LeaderboardData.LeaderboardType.Survival:
                     lb = new Leaderboard(new LocID("mnuSurvivalMode"), name, sortMode, display);
                     break;
             }
             Assert.Throw(lb != null, "Unsupported leaderboard type");
 
             if (lb != null)
             {
                 _listLeaderboardIndices[name] = lbMan.Add(lb);
                 _listLeaderboard[name] = lb;
             }
         }
 
         public Leaderboard GetLeaderboardByName(string name)
         {
             if (!_listLeaderboard.ContainsKey(name))
             {
                 return null;
             }
 
             return _listLeaderboard[name];
         }
 
         /// <summary>
         /// Returns 0 for an unknown name, while the arcade and survival index getters below return
         /// -1.
         /// </summary>
         public int GetLeaderboardIndexByName(string name)
         {
             if (!_listLeaderboardIndices.ContainsKey(name))
             {
                 return 0;
             }
 
             return _listLeaderboardIndices[name];
         }
 
         /// <summary>
         /// 0 or 1 player maps to _1P, 2 or 3 players to _2PPlus, and 4 or more to _4PPlus.
         /// </summary>
         public FilterSelectionPlayer GetPlayerLBFilter(int playerCount)
         {
             if (playerCount < 2)
             {
                 return FilterSelectionPlayer._1P;
             }
             else if (playerCount < 4)
             {
                 return FilterSelectionPlayer._2PPlus;
             }
             else
             {
                 return FilterSelectionPlayer._4PPlus;
             }
         }
 
         /// <summary>
         /// Only Easy, Normal and Hard have a mapping. Any other value goes through Fail.Throw, and
         /// All is returned if execution continues past it.
         /// </summary>
         public FilterSelectionDifficulty GetDifficultyLBFilter(Difficulty difficulty)
         {
             switch (difficulty)
             {
                 case Difficulty.Easy:
                     return FilterSelectionDifficulty.Easy;
                 case Difficulty.Normal:
                     return FilterSelectionDifficulty.Normal;
                 case Difficulty.Hard:
                     return FilterSelectionDifficulty.Hard;
             }
 
             Fail.Throw("Unsupported Difficulty");
             return FilterSelectionDifficulty.All;
         }
 
         /// <summary>
         /// Builds the same "Arcade" plus player name, underscore, difficulty name format as
         /// InitLeaderboard, and returns null when that name was not registered.
         /// </summary>
         public Leaderboard GetArcadeLeaderboard(FilterSelectionDifficulty difficulty,
             FilterSelectionPlayer playerCount)
         {
             var filterStr = "Arcade" + Enum.GetName(typeof(FilterSelectionPlayer), playerCount) + "_" +
                             Enum.GetName(typeof(FilterSelectionDifficulty), difficulty);
 
             if (!_listLeaderboard.ContainsKey(filterStr))
             {
                 return null;
             }
             else
             {
                 return _listLeaderboard[filterStr];
             }
         }
 
         public int GetArcadeLeaderboardIndex(FilterSelectionDifficulty difficulty,
             FilterSelectionPlayer playerCount)
         {
             var filterStr = "Arcade" + Enum.GetName(typeof(FilterSelectionPlayer), playerCount) + "_" +
                             Enum.GetName(typeof(FilterSelectionDifficulty), difficulty);
 
             if (!_listLeaderboardIndices.ContainsKey(filterStr))
             {
                 return -1;
             }
             else
             {
                 return _listLeaderboardIndices[filterStr];
             }
         }
 
         /// <summary>
         /// The survival name is "Survival" plus the player filter name, such as "Survival_4PPlus".
         /// </summary>
         public Leaderboard GetSurvivalLeaderboard(FilterSelectionPlayer playerCount)
         {
             var filterStr = "Survival" + Enum.GetName(typeof(FilterSelectionPlayer), playerCount);
 
             if (!_listLeaderboard.ContainsKey(filterStr))
             {
                 return null;
             }
             else
             {
                 return _listLeaderboard[filterStr];
             }
         }
 
         public int GetSurvivalLeaderboardIndex(FilterSelectionPlayer playerCount)
         {
             var filterStr = "Survival" + Enum.GetName(typeof(FilterSelectionPlayer), playerCount);
 
             if (!_listLeaderboardIndices.ContainsKey(filterStr))
             {
                 return -1;
             }
             else
             {
                 return _listLeaderboardIndices[filterStr];
             }
         }
 
         private const string LEADERBOARD_NAME_1PLAYER_SUFFIX = "1P";
         private const string LEADERBOARD_NAME_2PLAYERPLUS_SUFFIX = "2PPlus";
         private const string LEADERBOARD_NAME_4PLAYERPLUS_SUFFIX = "4PPlus";
         private const string LEADERBOARD_NAME_EASY_SUFFIX = "Easy";
         private const string LEADERBOARD_NAME_MEDIUM_SUFFIX = "Medium";
         private const string LEADERBOARD_NAME_HARD_SUFFIX = "Hard";
         private const string LEADERBOARD_NAME_ALL_FILTER = "All";
 
         // Online Lobby Presence
         public const string ONLINEGAME_PRESENCE_KEY = "ONLINEGAMEPRESENCE";
         public const string ONLINEGAME_STAGEINDEX_PRESENCE_KEY = "STAGEINDEX";
         public const string ONLINEGAME_COMPLETION_PRESENCE_KEY = "GAMECOMPLETION";
         public const string ONLINEGAME_EXTRAINFO_PRESENCE_KEY = "EXTRAINFO";
         public const string ONLINEGAME_CUSTOMGAME_PRESENCE_KEY = "CUSTOMGAME";
 
         public static bool DebugEnemyCombat = false;
         public static bool DebugCombatRing = false;
         public static bool DebugCombatMovement = false;
     }
 }
