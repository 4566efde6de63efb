/*
 * Plays a list of video files one after another, fit to the screen, then switches to another
 * context. Callers set the static VideoPathes and NextContext before the context runs. The FSM
 * goes Idle, Loading, Playing, then either back to Loading for the next file, to Skipping, or to
 * Done. Pressing A or Start fades the picture and sound out over half a second and ends the whole
 * sequence. A forced anisotropic clamp sampler and a disabled display shader are kept while the
 * context is active.
 */
using Foundation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;
using System.Linq;
using System.IO;
using CalteRia.Controller;
using CalteRia.Context;
using CalteRia.Graphics;
using Paris.System.FSM;
using Paris.System.Input;
using Paris.System;
using System.Net.NetworkInformation;
using UIKit;
using CalteRia.Data;
using CalteRia.Audio;

namespace CalteRia.Cutscenes
{
    public class VideoContext : global::CalteRia.Context.Context
    {
        /// <summary>
        /// At most one player exists at a time. It is created in Loading and disposed by Clean or
        /// Uninit.
        /// </summary>
        SuperVideoPlayer _videoPlayer = null;
        string _video = string.Empty;

        /// <summary>
        /// Static and shared. It must hold at least one path, because Loading reads the entry at
        /// the current index starting from 0.
        /// </summary>
        public static string[] VideoPathes = null;
        /// <summary>
        /// Names the context that StateDone switches to.
        /// </summary>
        public static string NextContext = "";
        /// <summary>
        /// Index of the current video in VideoPathes. It returns to 0 on every Reset.
        /// </summary>
        int _currentIndex = 0;

        FSM _fsm = new FSM();
        ColorFadeFX _colorFadeFX = new ColorFadeFX();

        /// <summary>
        /// Length of the skip fade, in seconds.
        /// </summary>
        const float SKIP_FADE_OUT_DURATION = 0.5f;

        public override bool HasCustomRenderPass => true;

        public override void Init()
        {
            base.Init();
            // Stays off until Uninit turns it back on.
            ContextManager.Singleton.DisplayShaderEnabled = false;
            _fsm.Init();
            _fsm.AddState(StateIdle);
            _fsm.AddState(StateLoading);
            _fsm.AddState(StatePlaying);
            _fsm.AddState(StateSkipping);
            _fsm.AddState(StateDone);
        }

        public override void Uninit()
        {
            base.Uninit();

            ContextManager.Singleton.DisplayShaderEnabled = true;
            Renderer.Singleton.ForcedSamplerState = null;
            if (_videoPlayer != null)
            {
                _videoPlayer.Dispose();
                _videoPlayer = null;
            }
        }

        public override void Reset()
        {
            base.Reset();
            // The sampler is forced in Reset and RegainFocus, and released in LoseFocus and
            // Uninit.
            Renderer.Singleton.ForcedSamplerState = SamplerState.AnisotropicClamp;
            // Stops leftover playback without disposing the player. The next Loading replaces it.
            if (_videoPlayer != null && _videoPlayer.State != MediaState.Stopped)
                _videoPlayer.Stop();

            _currentIndex = 0;
            _fsm.SetState((byte)States.Idle);
        }

        public override void RegainFocus()
        {
            base.RegainFocus();
            Renderer.Singleton.ForcedSamplerState = SamplerState.AnisotropicClamp;
            // Resumes only a player that Pause left in the Paused state.
            if (_videoPlayer != null && _videoPlayer.State == MediaState.Paused)
            {
                _videoPlayer.Resume();
            }
        }

        public override void LoseFocus()
        {
            base.LoseFocus();
            Renderer.Singleton.ForcedSamplerState = null;
        }

        public override void Pause(MenuController controller)
        {
            if (_videoPlayer != null && _videoPlayer.State == MediaState.Playing)
            {
                _videoPlayer.Pause();
            }
        }

        enum States
        {
            Idle,
            Loading,
            Playing,
            Skipping,
            Done
        }

        public override void Render()
        {
            base.Render();

            if (_videoPlayer != null && _videoPlayer.State == MediaState.Playing)
            {
                Renderer r = Renderer.Singleton;
                Texture2D texture = _videoPlayer.GetTexture();

                if (texture != null)
                {
                    // Uses the smaller ratio so the whole frame fits while keeping its aspect
                    // ratio. For example, a 1920x1080 frame on a 2048x1536 screen gives min(1.067,
                    // 1.422) = 1.067, which fills the width and leaves bands above and below.
                    float scale = (float)Math.Min((r.ScreenSize.X / texture.Width), (r.ScreenSize.Y / texture.Height));
                    r.DrawTexture(texture, new Rectangle(0, 0, texture.Width, texture.Height), r.ScreenSize / 2, new Vector2((int)(texture.Width / 2), (int)(texture.Height / 2)), 0, scale,
                                  SpriteEffects.None, Color.White);
                    // The fade is drawn over the video only on frames where a texture is
                    // available.
                    _colorFadeFX.Render(Vector2.Zero, r.ScreenSize);
                }
            }
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            // The fade ticks before the FSM, so Skipping reads this frame's intensity.
            _colorFadeFX.Tick(deltaTime);

            _fsm.Tick(deltaTime);
        }

        /// <summary>
        /// Any device pressing A or Start counts. The returned handle is discarded.
        /// </summary>
        public bool CheckSkip()
        {
            ulong h;
            if (InputManagerBase.Singleton.SomeonePressedA(false, false, out h) != ParisInputType.None)
            {
                return true;
            }

            if (InputManagerBase.Singleton.SomeonePressedStart(false, false, out h) != ParisInputType.None)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Disposes the current player so the next Loading starts with a fresh one.
        /// </summary>
        void Clean()
        {
            if (_videoPlayer != null)
            {
                _videoPlayer.Dispose();
                _videoPlayer = null;
            }
        }

        public void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        _colorFadeFX.Reset();
                        break;
                    }
                case FSM.StateStep.Tick:
                    // Idle lasts a single tick before loading begins.
                    _fsm.ChangeState((byte)States.Loading);
                    break;
            }
        }

        public void StateLoading(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        // ios workaround: pathesare fucked up for some reason
                        string relPath = VideoPathes[_currentIndex];
                        _videoPlayer = new SuperVideoPlayer();
                        // For example, a relative path "clip" becomes
                        // ResourceRoot/ResourcesIOS/Content/clip.mp4, with all backslashes turned
                        // into forward slashes.
                        _video = Path.Combine("Content", relPath + ".mp4");
                        _video = Path.Combine("ResourcesIOS", _video);
                        _video = Path.Combine(NSBundle.MainBundle.ResourcePath, _video);
                        _video = _video.Replace("\\", "/");

                        // The volume is music volume times the video factor. With sound disabled,
                        // the player is silenced and muted.
                        if (!AudioManager.NoSound)
                        {
                            _videoPlayer.Volume = AudioManager.Singleton.FinalMusicVolume * EngineSettings.Singleton.VideoVolumeFactor;
                        }
                        else
                        {
                            _videoPlayer.Volume = 0.0f;
                            _videoPlayer.IsMuted = true;
                        }
                    }
                    break;
                case FSM.StateStep.Tick:
                    _fsm.ChangeState((byte)States.Playing);
                    break;
            }
        }

        public void StatePlaying(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        if (!AudioManager.NoSound)
                        {
                            _videoPlayer.Volume = AudioManager.Singleton.FinalMusicVolume * EngineSettings.Singleton.VideoVolumeFactor;
                        }
                        else
                        {
                            _videoPlayer.Volume = 0.0f;
                            _videoPlayer.IsMuted = true;
                        }

                        // Starts playback from the full bundle path built in Loading.
                        _videoPlayer.Play(_video); //This is the place where we should argue about async and enumerators and stuff

                        break;
                    }
                case FSM.StateStep.Tick:
                    {

                        // The volume is re-applied every tick so setting changes take effect
                        // during playback. With sound disabled, the player stays muted.
                        if (!AudioManager.NoSound)
                        {
                            _videoPlayer.Volume = AudioManager.Singleton.FinalMusicVolume * EngineSettings.Singleton.VideoVolumeFactor;
                        }

                        // A stopped player means the current video ended. For example, with two
                        // paths, the first stop moves the index to 1 and reloads, and the second
                        // moves it to 2 and goes to Done.
                        if (_videoPlayer.State == MediaState.Stopped)
                        {
                            _currentIndex++;
                            if (_currentIndex < VideoPathes.Length)
                            {
                                Clean();
                                _fsm.ChangeState((byte)States.Loading);
                            }
                            else
                            {
                                _fsm.ChangeState((byte)States.Done);
                            }
                        }


                        // Skipping ends every remaining video, not just the current one, because
                        // Skipping leads straight to Done.
                        if (CheckSkip())
                        {
                            _fsm.ChangeState((byte)States.Skipping);
                        }
                        break;
                    }
            }
        }

        public void StateSkipping(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        _colorFadeFX.StartFade(SKIP_FADE_OUT_DURATION);
                        break;
                    }
                case FSM.StateStep.Tick:
                    {
                        if (!AudioManager.NoSound)
                        {
                            // The volume falls as the fade rises. For example, at intensity 0.5 it
                            // is half the normal level.
                            _videoPlayer.Volume = (1.0f - _colorFadeFX.CurrentFadeIntensity) * AudioManager.Singleton.FinalMusicVolume * EngineSettings.Singleton.VideoVolumeFactor;
                        }

                        // Once the screen is fully faded, playback stops and the context moves to
                        // Done.
                        if (_colorFadeFX.Fadestate == FadeState.FadedOut)
                        {
                            _videoPlayer.Stop();
                            _fsm.ChangeState((byte)States.Done);
                        }
                        break;
                    }
            }
        }

        public void StateDone(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    _videoPlayer.Stop();
                    // The switch happens with a zero duration and black colour. The stopped player
                    // is disposed later in Uninit.
                    ContextManager.Singleton.SwitchToContext(NextContext, 0.0f, Color.Black, false, true);
                    break;
            }
        }
    }
}
