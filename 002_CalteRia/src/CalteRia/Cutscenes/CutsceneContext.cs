using System;
using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.Messaging;
using CalteRia.System;
using CalteRia.System.Networking;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Plays the cutscenes of CutscenesToLoad one after the other, full screen, then switches to
    /// NextContext (DefaultContext when none is set). The statics are set before switching here.
    /// </summary>
    public class CutsceneContext : global::CalteRia.Context.Context
    {
        public static string[] CutscenesToLoad = new string[0];
        public static string NextContext = "";

        /// <summary>
        /// Where to go after the cutscenes when NextContext is empty.
        /// </summary>
        public static string DefaultContext = "";

        /// <summary>
        /// Leave the network session when the cutscenes start; cleared once done.
        /// </summary>
        public static bool DisconnectOnStart = false;

        private static bool _clearPlayerInfosOnStart = false;

        private CutscenePlayer _cutscenePlayer = null;
        private int _currentIndex = 0;
        private bool _leaving = false;

        /// <summary>
        /// Switches to this context with a fade to black. With shouldClearPlayerInfos, the
        /// players' match state (character choice, game started) is reset when it starts.
        /// </summary>
        public static void SwitchTo(float fadeDuration, bool shouldClearPlayerInfos = false)
        {
            _clearPlayerInfosOnStart = shouldClearPlayerInfos;
            ContextManager.Singleton.SwitchToContext(typeof(CutsceneContext).AssemblyQualifiedName, fadeDuration, Color.Black);
        }

        public override void Init()
        {
            base.Init();
            _currentIndex = 0;
            _leaving = false;

            if (DisconnectOnStart)
            {
                DisconnectOnStart = false;
                if (NetworkManagerBase.Singleton.IsConnected)
                {
                    NetworkManagerBase.Singleton.Disconnect();
                }
            }

            if (_clearPlayerInfosOnStart)
            {
                _clearPlayerInfosOnStart = false;
                foreach (PlayerInfo player in PlayerManager.Singleton.Players)
                {
                    player.Reset();
                }
            }

            LoadCurrentCutscene();
        }

        public override void Uninit()
        {
            base.Uninit();
            ReleaseCutscenePlayer();
        }

        /// <summary>
        /// Starts the cutscene at _currentIndex, or leaves when there is none left.
        /// </summary>
        private void LoadCurrentCutscene()
        {
            ReleaseCutscenePlayer();

            string[] cutscenes = CutscenesToLoad ?? new string[0];
            if (_currentIndex >= cutscenes.Length)
            {
                Leave();
                return;
            }

            _cutscenePlayer = new CutscenePlayer();
            _cutscenePlayer.CutscenePath = cutscenes[_currentIndex];
            _cutscenePlayer.Init();
            _cutscenePlayer.Start();
        }

        private void ReleaseCutscenePlayer()
        {
            if (_cutscenePlayer != null)
            {
                _cutscenePlayer.Uninit();
                _cutscenePlayer = null;
            }
        }

        private void Leave()
        {
            if (_leaving)
            {
                return;
            }
            _leaving = true;
            string next = string.IsNullOrEmpty(NextContext) ? DefaultContext : NextContext;
            ContextManager.Singleton.SwitchToContext(next, 1f, Color.Black);
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            if (_cutscenePlayer != null)
            {
                _cutscenePlayer.Tick(deltaTime);
                // A file that holds no cutscene never plays; it is passed over like a finished one.
                if (_cutscenePlayer.IsDone || _cutscenePlayer.Cutscene == null)
                {
                    // Listeners learn which cinematic has been watched (an ending unlocks things).
                    if (_cutscenePlayer.Cutscene != null)
                    {
                        MessageSystem.Singleton.SendMessage(null, (int)MessageType.CinematicDone, new CinematicDoneMessageExtraInfo(_cutscenePlayer.CutscenePath));
                    }
                    _currentIndex++;
                    LoadCurrentCutscene();
                }
            }
        }

        public override void Render()
        {
            base.Render();
            _cutscenePlayer?.Render();
        }
    }
}
