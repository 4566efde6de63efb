using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Cutscenes;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Graphics.Playfield;
using CalteRia.Messaging;
using CalteRia.Save;
using CalteRia.Scene;
using CalteRia.System;
using Paris.Game;
using Paris.Game.Actor;
using Paris.Game.Actor.Camera;
using Paris.Game.Data;
using Paris.Game.Triggers;
using Paris.System.Input;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;

namespace Paris.Game.System
{
    /// <summary>
    /// Extra information associated with single cameo pickups
    /// GameInfo persists this data during a playthrough.
    /// </summary>
    public class CameoPickupInfo
    {
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(""), Description("")]
        public CameoPickup.CameoType Cameo { get; set; } = CameoPickup.CameoType.Invalid;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(""), Description("")]
        public Guid ID { get; set; } = Guid.Empty;

        public override string ToString()
        {
            return Cameo.ToString();
        }
    }

    /// <summary>
    /// Extra information associated with single collectible pickups
    /// GameInfo persists this data during a playthrough.
    /// </summary>
    public class CollectiblePickupInfo
    {
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(""), Description("")]
        public SideMissionCollectible.SideMissionCollectibleType Collectible { get; set; } = SideMissionCollectible.SideMissionCollectibleType.Invalid;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(""), Description("")]
        public Guid ID { get; set; } = Guid.Empty;

        public override string ToString()
        {
            return Collectible.ToString();
        }
    }

    /// <summary>
    /// A game stage
    /// </summary>
    public class Stage : CalteRia.Context.Context
    {
        private const float SCENE_SWITCH_FADE_IN_OUT_DURATION = 0.30f; // When switching scenes, this is the fade in and out duration
        private const float SCENE_SWITCH_DELAY = 0.10f; // When switching scenes, this is the short delay to let the screen fade out prior to switching the screens
        private const float SCENE_SWITCH_AUTO_SCROLL_FADE_OUT_DURATION = 1.00f; // Has a longer fade out when using the auto scroll camera

        private const float ONLINE_PRESENCE_DELAY = 15.0f;

        private Dictionary<string, StageRoom> _roomsByPaths = new Dictionary<string, StageRoom>();
        private float _delayLevelIntroVO = 0.5f;
        private string _nextScenePath;
        private string _nextSceneEntranceName;
        private bool _nextSceneWaitingForFadeOut;
        private float _nextSceneDelayTimer;
        private List<Scene2d> _scenes = new List<Scene2d>();
        private float _onlinePresenceUpdateTimer;

        private bool _playedLevelIntroVO;
        private float _delayRoomExit;
        private RoomExit _roomExit;

        private string _overrideMusic = "";
        private bool _overrideMusicLoop;

        private StageData _stageData;

        public Dictionary<string, StageRoom> RoomsByPaths => _roomsByPaths;

        /// <summary>
        /// All the scenes
        /// </summary>
        public List<Scene2d> Scenes => _scenes;

        /// <summary>
        /// Stage data
        /// </summary>
        public StageData Data => _stageData;

        /// <summary>
        /// If true, the this stage is waiting until the screen completely fades out before switching to the next Scene2d
        /// </summary>
        public bool IsSwitchingScene => !string.IsNullOrEmpty(_nextScenePath); // If this is set, then a scene switch is required, so it's a scene switch

        /// <summary>
        /// Each stage gets its own block of three channels above the base channel. For example,
        /// base 10 and stage Index 2 give channel 16. The sum is cast to byte, so values above 255
        /// wrap.
        /// </summary>
        public override byte NetworkChannel { get { return (byte)((base.NetworkChannel) + (_stageData.Index * 3)); } }

        /// <summary>
        /// Create a new stage
        /// </summary>
        public Stage()
        {

        }

        /// <summary>
        /// Init this stage
        /// </summary>
        public override void Init()
        {
            base.Init();
            // NetworkChannel, Reset and the presence updates all read _stageData, so it must be
            // set before anything else here uses it.
            _stageData = GameInfo.Singleton.CurrentStageData;

            if (GameInfo.Singleton.GameMode == GameMode.Story)
            {
                GameInfo.Singleton.SetOnlinePresence(OnlineGamePresence.Stage, _stageData.Index, 0f);
            }

            _roomsByPaths.Clear();
            _scenes.Clear();
            foreach (string path in this.Data.ScenePaths)
            {
                // Empty paths are skipped without taking a slot, so scene indices count only the
                // non-empty paths.
                if (string.IsNullOrEmpty(path))
                {
                    continue;
                }

                // Deep unload just incase
                // Otherwise the next scene load will be discarded and we won't have a
                // new scene to initialize. This is a SERIOUS bug we've run into with stages
                // that revisit a scene more than once.
                // Note: This will invalidate any Textures that were created for this scene
                ContextManager.Singleton.UnloadContent(path);

                // Deserialize the scene
                Scene2d scene = ContextManager.Singleton.LoadContent<Scene2d>(path);

                // Generate userData and gather entrances
                StageRoom userData = new StageRoom();
                scene.Userdata = userData;
                List<GameObjectData> gameObjectDataList = scene.GameObject2dList;
                // Walking backwards makes the last entrance or spawn point in the list the
                // default. If two entrances share a name, the one earlier in the list overwrites
                // the later one.
                for (int i = gameObjectDataList.Count - 1; i >= 0; i--)
                {
                    GameObjectData gameObjectData = gameObjectDataList[i];
                    GameObject2d gameObject2d = gameObjectData.GameObject;
                    if (gameObject2d is RoomEntrance || gameObject2d is PlayerSpawnPoint)
                    {
                        if (userData.Entrances.Count == 0 || userData.DefaultEntrance == null)
                        {
                            userData.DefaultEntrance = gameObject2d;
                        }
                        userData.Entrances[gameObject2d.Name] = gameObject2d;
                    }
                }

                // Init and add
                scene.Init();
                // SceneID is the scene's index in _scenes. GotoRoom and the network sync use that
                // same index, so the two must stay in step. A path listed twice keeps both scenes,
                // but _roomsByPaths points only at the last one.
                userData.ScenePath = path;
                _roomsByPaths[path] = userData;
                scene.SceneID = (byte)_scenes.Count;
                _scenes.Add(scene);

                // Start out of focus
                scene.LoseFocus();
            }
        }

        /// <summary>
        /// Uninit this stage
        /// </summary>
        public override void Uninit()
        {
            base.Uninit();

            // Scene2d active free
            foreach (Scene2d scene in _scenes)
            {
                if (scene != null)
                {
                    // Each scene is made current before its Uninit, so the teardown acts on that
                    // scene's own room.
                    Scene2d.SwitchToScene(scene.Userdata, false);
                    scene.Uninit();
                }
            }
            _roomsByPaths.Clear();
            _scenes.Clear();
            Scene2d.ClearOpenScenes();

            if (GameInfo.Singleton.GameMode == GameMode.Story)
            {
                GameInfo.Singleton.SetOnlinePresence(OnlineGamePresence.Unknown, 0, -1f);
            }

            AudioManager.Singleton.StopMusic(1.5f);

            if (GameInfo.Singleton.GameMode == GameMode.Arcade)
            {
                // Arcade stats are saved when the stage is torn down.
                SaveSystemBase.Singleton.RequestSave(typeof(StatsAchievementsSave));
            }
        }

        /// <summary>
        /// Lose focus
        /// </summary>
        public override void LoseFocus()
        {
            base.LoseFocus();

            // Scene2d
            if (Scene2d.Active != null)
            {
                Scene2d.Active.LoseFocus();
            }
        }

        /// <summary>
        /// Reset this stage
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            // Let the game info manager know
            GameInfo.Singleton.OnBeforeResetStage();

            // Reset vars
            _nextScenePath = null;
            _nextSceneEntranceName = null;
            _nextSceneWaitingForFadeOut = false;
            _nextSceneDelayTimer = 0;
            _roomExit = null;

            // Setup the default chosen scene
            // Force the non-active scenes to not reset
            Scene2d defaultScene = _scenes[0];
            if (CheatManager.Singleton.IsCheatDebugEnabled() && CheatManager.Singleton.IsActive((int)CheatType.DebugChallengeStage))
            {
                defaultScene = _scenes[_scenes.Count - 1];
            }

            foreach (Scene2d scene in Scenes)
            {
                Scene2d.SwitchToScene(scene.Userdata, false);

                // The forced spawn position is saved, cleared for every non-default scene, and
                // restored after each reset. Only the default scene ever spawns at it.
                Vector3 forcedPos = Scene2d.ForcedSpawnPos;
                if (scene != defaultScene)
                {
                    // Prevent a temp spawn pos from being set and applied to any scenes that get cleared and unpaused
                    Scene2d.ForcedSpawnPos = Vector3.Zero;
                }

                // Reset will be where all the spawn points are called and TV signal is set
                scene.Reset();

                // Start paused by default
                scene.LoseFocus();
                Scene2d.ForcedSpawnPos = forcedPos;
            }

            // The default scene is switched to last, so it is the active one after the loop paused
            // all the others.
            Scene2d.SwitchToScene(defaultScene.Userdata, true);

            // Check for intro
            _playedLevelIntroVO = _stageData.SkipGenericIntroVO || ParisMath.GetRandom(0, 100) > GameSettings.Singleton.LevelIntroChangeToPlay;
        }

        /// <summary>
        /// Context fade in callback
        /// </summary>
        public override void ContextFadeIn()
        {
            base.ContextFadeIn();
            // Music sent by the network sync wins once, then is cleared so later fade-ins use the
            // room's own music.
            if (!string.IsNullOrEmpty(_overrideMusic))
            {
                AudioManager.Singleton.PlayMusic(_overrideMusic, _overrideMusicLoop, false, 1f);
                _overrideMusic = "";
            }
            else if (Scene2d.Active != null)
            {
                Scene2d.Active.PlayMusic(false);
            }
        }

        /// <summary>
        /// Process a message
        /// </summary>
        /// <param name="sender">Sender object, which is null for system generated messages</param>
        /// <param name="messageType">Message type</param>
        /// <param name="param">Extra param</param>
        public override void ProcessMessage(ParisObject sender, Int32 messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);
            if (Data != null)
            {
                Data.ProcessMessage(sender, messageType, param);
            }

            // Trigger a room exit
            if (messageType == (Int32)MessageType.ExitingLevel && sender is RoomExit)
            {
                // A stale forced spawn position must not carry into the room this exit leads to.
                Scene2d.ForcedSpawnPos = Vector3.Zero;
                RoomExit exit = (RoomExit)sender;
                if (exit.RoomExitDelay > 0)
                {
                    _roomExit = exit;
                    _delayRoomExit = exit.RoomExitDelay;
                }
                else
                {
                    DoRoomExit(exit);
                }
            }
        }

        /// <summary>
        /// Do room exit
        /// </summary>
        /// <param name="roomExit"></param>
        private void DoRoomExit(RoomExit roomExit)
        {
            RequestSceneSwitch(roomExit.TargetScenePath, roomExit.TargetEntrance);
        }

        /// <summary>
        /// Read a context message
        /// </summary>
        /// <param name="packetReader">Packet</param>
        /// <returns></returns>
        public override bool ReadContextMessage(BinaryReader packetReader)
        {
            Scene2d scene2d = Scene2d.Active;
            if (scene2d != null)
            {
                return scene2d.ReadContextMessage(packetReader);
            }
            return base.ReadContextMessage(packetReader);
        }

        /// <summary>
        /// Called when the active scene requests a reset
        /// </summary>
        public void JustResetSingleScene()
        {
        }

        /// <summary>
        /// Bool to determine if the time should be advancing
        /// </summary>
        /// <returns></returns>
        private bool ShouldUpdateTimeInStage()
        {
            Scene2d scene = Scene2d.Active;
            if (scene == null || scene.Paused)
                return false;
            return true;
        }

        /// <summary>
        /// Tick
        /// </summary>
        /// <param name="deltaTime">Delta time in seconds</param>
        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            // This allows the player to die before going to a new scene
            if (_roomExit != null)
            {
                // A delayed exit fires once its timer runs out and is then cleared, so it fires
                // only once.
                _delayRoomExit -= deltaTime;
                if (_delayRoomExit <= 0f)
                {
                    DoRoomExit(_roomExit);
                    _roomExit = null;
                }
            }

            // Progress the time in stage
            Scene2d scene = Scene2d.Active;
            if (scene != null)
            {
                // Scene2d
                scene.Tick(deltaTime);

                // Modify times
                if (ShouldUpdateTimeInStage())
                {
                    // Update the time in stage value
                    GameInfo.Singleton.TimeInStage += deltaTime;

                    // Time in stage is capped at just under one hour (3599.99 s, shown as
                    // 59:59.99).
                    if (GameInfo.Singleton.TimeInStage > 3599.99f)
                        GameInfo.Singleton.TimeInStage = 3599.99f;
                }


                if (_playedLevelIntroVO == false)
                {
                    // Until some player has control, this retries every 0.5 s.
                    _delayLevelIntroVO -= 1 * deltaTime;
                    if (_delayLevelIntroVO <= 0)
                    {
                        // This is for the banter when entering the stage...
                        List<GameObject2d> selectedPlayers = Scene2d.Active.GetGameObjectsOfType<Player>();
                        if (selectedPlayers != null)
                        {
                            // Random players are drawn without repeats. Players that lack control
                            // or character info are removed, so the loop ends when a line plays or
                            // the list is empty.
                            while (selectedPlayers.Count > 0 && _playedLevelIntroVO == false)
                            {
                                // Pick a random player and intialize
                                int randomIndex = ParisMath.GetRandom(0, selectedPlayers.Count - 1);
                                Player playerSelected = (Player)selectedPlayers[randomIndex];

                                // If a Player has control and has a CharacterInfo object, that means the Player has just spawned
                                // and has the ability to initialize anything new, in our case, we want to know what character
                                // that Player is playing as...
                                if (playerSelected.HasControl == true && playerSelected.CharacterInfo != null)
                                {
                                    AudioManager.Singleton.PlaySound(playerSelected.CharacterCommonInfo.LevelIntroSound);
                                    selectedPlayers.Clear();
                                    _playedLevelIntroVO = true;
                                }
                                else
                                {
                                    selectedPlayers.RemoveAt(randomIndex);
                                }
                            }
                        }
                        _delayLevelIntroVO = 0.5f;
                    }
                }

                // Online presence
                _onlinePresenceUpdateTimer -= deltaTime;
                if (_onlinePresenceUpdateTimer <= 0)
                {
                    // Progression
                    float progression = 0;
                    GameCamera2d cam = scene.CurrentCamera;
                    if (cam != null && cam is global::Paris.Game.Actor.Camera.BeatEmUpCamera)
                    {
                        global::Paris.Game.Actor.Camera.BeatEmUpCamera camera = (global::Paris.Game.Actor.Camera.BeatEmUpCamera)cam;
                        progression = camera.GetLevelProgression();
                        // The camera's progress is scaled to this stage's share of its scenes. For
                        // example, 0.5 progress with 4 scenes gives 0.125.
                        progression /= _scenes.Count;

                        if (GameInfo.Singleton.GameMode == GameMode.Arcade)
                        {
                            int stagesNotDebug = 0;
                            foreach (StageData stageData in StageList.Singleton.Items)
                            {
                                if (!stageData.IsDebugOnly)
                                {
                                    ++stagesNotDebug;
                                }
                            }
                            // In Arcade mode the value becomes overall run progress across
                            // non-debug stages. For example, 0.125 with 5 stages at Index 3 gives
                            // 0.125 / 5 + 2 / 5 = 0.425.
                            progression /= stagesNotDebug;
                            progression += (float)(_stageData.Index - 1) / (float)stagesNotDebug;
                        }
                    }

                    // Update
                    if (GameInfo.Singleton.GameMode == GameMode.Story)
                    {
                        GameInfo.Singleton.SetOnlinePresence(OnlineGamePresence.Stage, _stageData.Index, progression);
                    }
                    else
                    {
                        GameInfo.Singleton.SetOnlinePresence(OnlineGamePresence.Arcade, _stageData.Index, progression);
                    }
                    _onlinePresenceUpdateTimer = ONLINE_PRESENCE_DELAY;
                }

                // Catch the reset call
                if (scene.ShouldReset == true)
                {
                    // A scene reset ends this tick early. The pending scene switch and virtual
                    // inputs are not processed this frame.
                    JustResetSingleScene();
                    return;
                }
                else // Otherwise, let the scene switching completion take over...
                {
                    // If we're switching scene...
                    if (string.IsNullOrEmpty(_nextScenePath) == false)
                    {
                        // If we're waiting for a fade out...
                        if (scene.CurrentCamera.Fader.Fadestate == FadeState.FadedOut)
                            _nextSceneWaitingForFadeOut = false;
                        // If we're not waiting for a fadeout, then run the timer down for a little bit
                        if (_nextSceneWaitingForFadeOut == false)
                        {
                            _nextSceneDelayTimer -= deltaTime;
                            if (_nextSceneDelayTimer <= 0)
                            {
                                CompleteSceneSwitch(_nextScenePath, _nextSceneEntranceName);
                                _nextScenePath = null;
                                _nextSceneEntranceName = null;

                                // CompleteSceneSwitch changed the active scene, so the fade is
                                // ended on the new room's camera over 0.3 s.
                                scene = Scene2d.Active;
                                scene.CurrentCamera.Fader.StopFade(SCENE_SWITCH_FADE_IN_OUT_DURATION);
                            }
                        }
                    }
                }

                TickVirtualInputs(deltaTime);
            }
        }

        /// <summary>
        /// Requests that we switch to a new scene
        /// </summary>
        /// <param name="path">The target scene path</param>
        /// <param name="entranceName">The target entrance within the scene</param>
        public void RequestSceneSwitch(string path, string entranceName)
        {
            // If we're already switching a scenes, don't allow another switch...
            if (string.IsNullOrEmpty(_nextScenePath) == false)
                return;

            // Set the next scene
            _nextScenePath = path;
            _nextSceneEntranceName = entranceName;

            // Trigger and wait
            _nextSceneWaitingForFadeOut = true;
            _nextSceneDelayTimer = SCENE_SWITCH_DELAY;

            Scene2d scene2d = Scene2d.Active;
            if (scene2d != null)
            {
                float fadeDur = SCENE_SWITCH_FADE_IN_OUT_DURATION;
                // Rooms with auto-scroll fade out over 1.0 s instead of 0.3 s.
                if (scene2d.GetGameObjectsOfType<AutoScrollController>().Any())
                {
                    fadeDur = SCENE_SWITCH_AUTO_SCROLL_FADE_OUT_DURATION;
                }

                // Immediately fade out
                if (scene2d.CurrentCamera.Fader.Fadestate != FadeState.FadedOut && scene2d.CurrentCamera.Fader.Fadestate != FadeState.FadingOut)
                {
                    scene2d.CurrentCamera.Fader.StartFade(fadeDur);
                }
            }
        }

        /// <summary>
        /// Complete the actual scene switch after the fade out is complete
        /// </summary>
        /// <param name="path"></param>
        /// <param name="entranceName"></param>
        private void CompleteSceneSwitch(string path, string entranceName)
        {
            Scene2d scene2d = Scene2d.Active;

            // reset the damage display
            scene2d.DmgDisplay.Reset();

            // Swap scene
            StageRoom room = _roomsByPaths[path];

            Scene2d.SwitchToScene(room, true);
            Scene2d scene = Scene2d.Active;
            scene.PlayMusic(false);

            GameObject2d spawner = GameInfo.Singleton.DetectCutsceneSpawnAtEntrance(scene, entranceName);

            // The cutscene-skip flag and forced spawn position are cleared while players spawn and
            // the camera snaps. They are then put back so they outlast this switch.
            bool forceSpawn = CutscenePlayer.ForceSpawnPositionShouldSkipCutscene;
            Vector3 spawnPos = Scene2d.ForcedSpawnPos;

            CutscenePlayer.ForceSpawnPositionShouldSkipCutscene = false;
            Scene2d.ForcedSpawnPos = Vector3.Zero;

            if (spawner != null)
            {
                scene.RequestSpawnerDisabled(spawner);
            }
            else
            {
                scene.SpawnPlayers(true, Vector3.Zero);
            }

            GameInfo.Singleton.SnapCameraToSpawnPosition();

            CutscenePlayer.ForceSpawnPositionShouldSkipCutscene = forceSpawn;
            Scene2d.ForcedSpawnPos = spawnPos;
        }

        /// <summary>
        /// Render this stage
        /// </summary>
        public override void Render()
        {
            base.Render();

            if (Scene2d.Active != null)
            {
                // Scene2d
                Scene2d.Active.Render();
            }

            RenderVirtualInputs();
        }

        /// <summary>
        /// Render over the main drapes 
        /// </summary>
        public override void RenderOverDrapes()
        {
            base.RenderOverDrapes();

            if (Scene2d.Active != null)
            {
                Scene2d.Active.RenderOverDrapes();
            }
        }

        private void RenderVirtualInputs()
        {
            VirtualButtonRenderer virtualButtons = GameContextManager.Singleton.VirtualButtonRender;
            if (virtualButtons == null)
            {
                return;
            }

            // Values from Off upward in the cheat enum hide the buttons, so only lower values draw
            // them.
            if (CheatManager.Singleton.GetValue((int)CheatType.VirtualButtons) >= (int)VirtualButtonsCheatValues.Off) // Off or Gizmo only
            {
                return;
            }

            Renderer render = Renderer.Singleton;
            // A transparent clear keeps the buttons an overlay on the separate virtual-button
            // target.
            render.ClearColor = Color.Transparent;
            render.Push(true, Vector2.Zero, virtualButtons.Viewport, 1f, false, virtualButtons.Target, virtualButtons.Projection);

            for (int playerAction = 0; playerAction < (int)PlayerActions.Count; ++playerAction)
            {
                IEnumerable<InputData> inputDatas;
                // Only inputs bound to the local host's controller with a virtual source are
                // drawn; other players' bindings are ignored.
                if (InputActionManager.Singleton.GetInputsForAction(PlayerManager.Singleton.GetLocalHost()?.Controller, new InputActionID(((PlayerActions)playerAction).ToString()), out inputDatas))
                {
                    foreach (InputData inputData in inputDatas)
                    {
                        if (inputData.Source == InputSource.Touch)
                        {
                            GameContextManager.Singleton.VirtualButtonRender?.Render(inputData);
                        }
                    }
                }
            }

            render.Pop();
        }

        private void TickVirtualInputs(float deltaTime)
        {
            for (int playerAction = 0; playerAction < (int)PlayerActions.Count; ++playerAction)
            {
                IEnumerable<InputData> inputDatas;
                if (InputActionManager.Singleton.GetInputsForAction(PlayerManager.Singleton.GetLocalHost()?.Controller, new InputActionID(((PlayerActions)playerAction).ToString()), out inputDatas))
                {
                    foreach (InputData inputData in inputDatas)
                    {
                        if (inputData.Source == InputSource.Touch)
                        {
                            GameContextManager.Singleton.VirtualButtonRender?.TickInput(deltaTime, inputData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pause the context
        /// </summary>
        /// <param name="controller">Controller initiating this menu</param>
        public override void Pause(MenuController controller)
        {
            // Scene2d
            Scene2d.Active?.Pause(controller);
        }

        /// <summary>
        /// Go to a specific room
        /// </summary>
        /// <param name="index">Scene to go to</param>
        public void GotoRoom(int index, bool quiet = false)
        {
            // Out-of-range indices are ignored. This covers the 255 a sync packet carries when the
            // sender's active scene was not in its list.
            if (index < 0 || index >= Scenes.Count)
            {
                return;
            }

            // Only the base context is reset. Rooms keep their state, and any pending scene switch
            // is dropped.
            base.Reset();
            _nextScenePath = null;
            _nextSceneEntranceName = null;

            Scene2d active = Scenes[index];
            StageRoom userData = (StageRoom)active.Userdata;
            Scene2d.SwitchToScene(userData, true);
            // Quiet mode is used by the network sync, which sets the music itself.
            if (!quiet)
            {
                active.PlayMusic(false);
            }
        }

        /// <summary>
        /// Write the network game sync message
        /// Receiving end does not create/destroy/reset the stage
        /// </summary>
        /// <param name="packetWriter">Packet</param>
        public override void WriteNetworkGameSync(BinaryWriter packetWriter)
        {
            base.WriteNetworkGameSync(packetWriter);

            // Activate scene
            byte currentSceneIndex = (byte)Scenes.IndexOf(Scene2d.Active);
            packetWriter.Write(currentSceneIndex);

            // Room exit
            Scene2d.Active.WriteNetworkGameSync(packetWriter);
            NetworkHelper.WriteGORef(packetWriter, _roomExit);
            packetWriter.Write(_delayRoomExit);
            // Nulls go out as empty strings. The reader gets them back as empty, which
            // IsSwitchingScene and ContextFadeIn treat as unset.
            packetWriter.Write(_nextScenePath ?? "");
            packetWriter.Write(_nextSceneEntranceName ?? "");
            packetWriter.Write(_nextSceneWaitingForFadeOut);
            packetWriter.Write(_nextSceneDelayTimer);

            // While loading, an empty music name is sent, so the receiver keeps its room's own
            // music.
            packetWriter.Write(ContextManager.Singleton.Loading ? "" : AudioManager.Singleton.CurrentMusicName);
            packetWriter.Write(AudioManager.Singleton.IsMusicLooping);
        }

        /// <summary>
        /// Read the network game sync message
        /// Receiving end does not create/destroy/reset the stage
        /// </summary>
        /// <param name="packetReader">Packet</param>
        /// <returns></returns>
        public override bool ReadNetworkGameSync(BinaryReader packetReader)
        {
            if (!base.ReadNetworkGameSync(packetReader))
            {
                return false;
            }

            byte currentSceneIndex = (byte)Scenes.IndexOf(Scene2d.Active);
            int sceneIndex = packetReader.ReadByte();
            // The room is switched quietly only when the peers disagree, so music is not restarted
            // on every sync.
            if (currentSceneIndex != sceneIndex)
            {
                GotoRoom(sceneIndex, true);
            }

            // The active scene may have changed just above, so its state is read after the room
            // switch.
            if (!Scene2d.Active.ReadNetworkGameSync(packetReader))
            {
                return false;
            }

            _roomExit = NetworkHelper.ReadGORef(packetReader) as RoomExit;
            _delayRoomExit = packetReader.ReadSingle();

            _nextScenePath = packetReader.ReadString();
            _nextSceneEntranceName = packetReader.ReadString();
            _nextSceneWaitingForFadeOut = packetReader.ReadBoolean();
            _nextSceneDelayTimer = packetReader.ReadSingle();
            _overrideMusic = packetReader.ReadString();

            _overrideMusicLoop = packetReader.ReadBoolean();

            // Music matching the room's own track is not treated as an override, so ContextFadeIn
            // plays it the normal way.
            if (Scene2d.Active != null && _overrideMusic == Scene2d.Active.Music)
            {
                _overrideMusic = "";
            }

            return true;
        }
    }
}
