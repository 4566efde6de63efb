/*
 * Defines cutscene actions that each act on one cast or on the cutscene as a whole: animator
 * control, alpha and colour changes, object, screen and camera shakes, follow and flip settings,
 * dialog playback, achievement unlocks and spawning objects or players. Every action overrides
 * some of Start (given the cast and a fastforward flag), Tick (given deltaTime), IsDone and End.
 * Timed actions zero a timer in Start, advance it in Tick and report done once it reaches
 * Duration, while End restores or snaps the affected state. Actions that implement
 * INeedCutscenePlayer read a CutscenePlayer property to reach the cutscene, look up other casts by
 * Guid or change RenderOffset. Editable properties call updateUIDisplay from their setters, and
 * Read and Write handle the base fields first, then each action's own fields in one fixed,
 * matching order.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.System.Achievements;
using CalteRia.System.Localisation;
using static CalteRia.Scene.Scene2d;
using Paris;

namespace CalteRia.Cutscenes
{
    #region Animation
    /// <summary>
    /// Clears the Paused flag on the cast's animator; casts without the animator interface, or with
    /// a null Animator, are left untouched.
    /// </summary>
    [DisplayName("Unpause Animation")]
    public class UnpauseAnimationCutsceneAction : CutsceneAction
    {
        public override string UIDisplay => "Unpause animation on '" + this.CastName + "'";
        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);
            if (this.CastInstance is ICutsceneCastWithAnimator ca)
                if (ca.Animator != null)
                    ca.Animator.Paused = false;
        }
    }

    /// <summary>
    /// Blocks until the cast's animation reports Finished, and completes at once when there is no
    /// animation to wait on.
    /// </summary>
    [DisplayName("Wait for Animation Finish")]
    public class WaitAnimationFinishCutsceneAction : CutsceneAction
    {
        public WaitAnimationFinishCutsceneAction() : base()
        {
            // Set in the constructor, so every instance of this action is blocking, whatever the
            // base default is.
            this.IsBlocking = true;
        }

        public override string UIDisplay => "Wait for Animation on '" + this.CastName + "' to finish";
        public override bool IsDone
        {
            get
            {
                // A cast without the animator interface, or with a null Animator, counts as done,
                // so the wait cannot hang on it.
                if (this.CastInstance is ICutsceneCastWithAnimator ca)
                    return ca.Animator == null || ca.Animator.Finished;
                return true;
            }
        }
    }

    [DisplayName("Set Alpha")]
    public class SetAlphaCutsceneAction : CutsceneAction
    {
        private float _alpha = 0;

        [Category("Specific")]
        public float Alpha
        {
            get { return _alpha; }
            set { _alpha = value; updateUIDisplay(); }

        }

        public override string UIDisplay => $"Set Alpha on '{this.CastName}' to {this.Alpha}";

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);
            // Alpha is applied to the cast passed in, once, in Start; nothing is interpolated, and
            // Tick and End are left to the base class.
            cast.Alpha = this.Alpha;
        }

        #region IO
        /// <summary>
        /// Reads base fields first and then one float; this must stay in step with Write, or stored
        /// actions read back misaligned.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            this.Alpha = (float)reader.ReadSingle();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(this.Alpha);
        }
        #endregion
    }

    /// <summary>
    /// Fades the animator's RGB from the colour it had when Start ran to TargetColor over Duration
    /// seconds, while the alpha channel follows the cast's own Alpha.
    /// </summary>
    [DisplayName("Anim Color Fade")]
    public class ColorFadeCutsceneAction : CutsceneAction
    {
        private float _timer = 0;
        private Color _startColor;
        private Color _targetColor;
        private float _duration;

        [Category("Specific")]
        public Color TargetColor
        {
            get { return _targetColor; }
            set { _targetColor = value; updateUIDisplay(); }
        }

        [Category("Specific")]
        public float Duration
        {
            get { return _duration; }
            set { _duration = value; updateUIDisplay(); }
        }

        public override string UIDisplay => $"Fade color on '{this.CastName}' to #{ColorHelper.ToHexColorString(this.TargetColor)} over {Duration} seconds";

        public override bool IsDone => _timer >= Duration;

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);
            _timer = 0;

            // The start colour is captured only when an animator exists; otherwise _startColor
            // keeps any earlier value and Tick does nothing visible.
            if (this.CastInstance is ICutsceneCastWithAnimator ca)
                if (ca.Animator != null)
                    _startColor = ca.Animator.AnimColor;
        }

        public override void End(bool fastforward = false)
        {
            base.End(fastforward);

            // Snaps to the exact target on End, since the last Tick uses a t a frame short of 1
            // and would stop slightly before TargetColor.
            if (CastInstance is ICutsceneCastWithAnimator ca)
                if (ca.Animator != null)
                    ca.Animator.AnimColor = ColorHelper.WithAlpha(this.TargetColor, this.CastInstance.Alpha);
        }

        public override void Tick(float deltaTime)
        {
            if (this.CastInstance is ICutsceneCastWithAnimator ca)
            {
                if (ca.Animator != null)
                {
                    // Example: Duration 2 and _timer 0.5 give t = 0.25, so a start R of 0 and a
                    // target R of 200 give R = 50 this frame.
                    float t = _timer / Duration;

                    // Alpha is rebuilt from the cast's Alpha each frame instead of being lerped;
                    // an Alpha of 0.5 becomes (int)127.5 = 127.
                    Color newColor = new Color(
                        (int)ParisMath.Lerp(_startColor.R, TargetColor.R, t),
                        (int)ParisMath.Lerp(_startColor.G, TargetColor.G, t),
                        (int)ParisMath.Lerp(_startColor.B, TargetColor.B, t), (int)(this.CastInstance.Alpha * 255)
                    );
                    ca.Animator.AnimColor = newColor;
                }
            }

            // The timer advances after the colour is applied, so the first Tick draws the start
            // colour (t = 0) and IsDone is tested on the updated time.
            _timer += deltaTime;

            base.Tick(deltaTime);
        }

        #region IO
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            this.Duration = reader.ReadSingle();
            this.TargetColor = ColorHelper.ReadRGBA(reader);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(this.Duration);
            ColorHelper.WriteRGBA(writer, this.TargetColor);
        }
        #endregion
    }

    /// <summary>
    /// Sets the animator colour in one step, with no fade and no timer.
    /// </summary>
    [DisplayName("Set Anim Color")]
    public class SetAnimColorCutsceneAction : CutsceneAction
    {
        private Color _targetColor;
        public Color TargetColor
        {
            get { return _targetColor; }
            set { _targetColor = value; updateUIDisplay(); }
        }

        public override string UIDisplay => "Set Anim Color on '" + this.CastName + "' to #" + ColorHelper.ToHexColorString(this.TargetColor);

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            if (cast is ICutsceneCastWithAnimator ca)
                if (ca.Animator != null)
                    ca.Animator.AnimColor = ColorHelper.WithAlpha(this.TargetColor, cast.Alpha);
        }

        #region IO
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            this.TargetColor = ColorHelper.ReadRGBA(reader);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            ColorHelper.WriteRGBA(writer, this.TargetColor);
        }
        #endregion
    }

    [DisplayName("Set Anim Flash Color (Animation Casts Only)")]
    public class SetFlashColorCutsceneAction : CutsceneAction
    {
        private Color _targetColor;
        public Color TargetColor
        {
            get { return _targetColor; }
            set { _targetColor = value; updateUIDisplay(); }
        }

        public override string UIDisplay => "Set Anim Flash Color on '" + this.CastName + "' to #" + ColorHelper.ToHexColorString(this.TargetColor);

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            // Only AnimationCutsceneCast instances take a flash colour; other cast types ignore
            // this action.
            if (cast is AnimationCutsceneCast ca)
                ca.FlashColor = Color.FromNonPremultiplied((int)TargetColor.R, (int)TargetColor.G, (int)TargetColor.B, (int)TargetColor.A);
        }

        #region IO
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            this.TargetColor = ColorHelper.ReadRGBA(reader);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            ColorHelper.WriteRGBA(writer, this.TargetColor);
        }
        #endregion
    }
    #endregion
    #region Camera
    /// <summary>
    /// Jitters the cast's Offset, and optionally a second cast's, with random offsets whose bound
    /// grows from MinShake to MaxShake over Duration.
    /// </summary>
    [DisplayName("Shake Object")]
    public class ShakeStuffCutsceneAction : CutsceneAction, INeedCutscenePlayer
    {
        private float _timer = 0;
        private float _shakeTimer = 0;
        /// <summary>
        /// Resolved in Start from SecondCast through the cutscene; it stays null when there is no
        /// player, no such cast, or a cast without the animator interface.
        /// </summary>
        private ICutsceneCastWithAnimator _secondCast;

        [Browsable(false)]
        [XmlIgnore]
        public CutscenePlayer CutscenePlayer { get; set; }

        [Category("Specific")]
        public Vector3 MinShake { get; set; }
        [Category("Specific")]
        public Vector3 MaxShake { get; set; }
        [Category("Specific")]
        public Guid SecondCast { get; set; }
        private float _duration;
        [Category("Specific")]
        public float Duration
        {
            get { return _duration; }
            set { _duration = value; updateUIDisplay(); }
        }


        [Category("Specific")]
        public float ShakeTime { get; set; }

        public ShakeStuffCutsceneAction()
        {
            this.ShakeTime = 1f / 60f;
            this.MinShake = new Vector3(1, 1, 0);
            this.MaxShake = new Vector3(6, 6, 0);
        }


        public override bool IsDone => _timer >= Duration;
        public override string UIDisplay => $"Shake-Shake '{this.CastName}' over {Duration} seconds";



        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            _timer = 0;
            // Offsets are zeroed before shaking starts, so the shake is measured from a clean base
            // instead of stacking on an earlier one.
            cast.Offset = Vector3.Zero;

            if (this.CutscenePlayer != null)
                _secondCast = this.CutscenePlayer.Cutscene.GetCastInstance(SecondCast) as ICutsceneCastWithAnimator;

            if (_secondCast != null)
            {
                _secondCast.Cast.Offset = Vector3.Zero;
            }

            // Starting the countdown at ShakeTime, not zero, means the first random offset appears
            // only after one ShakeTime has gone by.
            _shakeTimer = ShakeTime;
        }

        public override void End(bool fastforward = false)
        {
            base.End(fastforward);

            this.CastInstance.Offset = Vector3.Zero;
            if (_secondCast != null) _secondCast.Cast.Offset = Vector3.Zero;
        }

        public override void Tick(float deltaTime)
        {
            _shakeTimer -= deltaTime;

            if (_shakeTimer <= 0)
            {
                // Bound example: MinShake (1,1,0), MaxShake (6,6,0), Duration 2 and _timer 1 give
                // t = 0.5 and v = (3.5,3.5,0), so X and Y are each drawn from -3.5 to 3.5.
                Vector3 v = ParisMath.Lerp(this.MinShake, this.MaxShake, _timer / Duration);
                Vector3 offset = new Vector3(ParisMath.GetRandom(-v.X, v.X), ParisMath.GetRandom(-v.Y, v.Y), ParisMath.GetRandom(-v.Z, v.Z));

                this.CastInstance.Offset = offset;
                // Both casts get the same offset, so they move together rather than separately.
                if (_secondCast != null) _secondCast.Cast.Offset = offset;

                // With the default ShakeTime of 1/60 a new offset is drawn roughly once per 60 Hz
                // frame; bigger values make the shake coarser.
                _shakeTimer = ShakeTime;
            }

            _timer += deltaTime;

            // Offsets are cleared in the same Tick that finishes the action, so the last frame
            // does not leave a cast displaced, even before End runs.
            if (IsDone)
            {
                this.CastInstance.Offset = Vector3.Zero;
                if (_secondCast != null) _secondCast.Cast.Offset = Vector3.Zero;
            }

            base.Tick(deltaTime);
        }

        #region IO
        /// <summary>
        /// Fields come in the order MinShake, MaxShake, ShakeTime, Duration, SecondCast, the same
        /// order Write uses.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            this.MinShake = NetworkHelper.ReadVector3(reader);
            this.MaxShake = NetworkHelper.ReadVector3(reader);
            this.ShakeTime = reader.ReadSingle();
            this.Duration = reader.ReadSingle();
            this.SecondCast = NetworkHelper.ReadGuid(reader);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            NetworkHelper.Write(writer, this.MinShake);
            NetworkHelper.Write(writer, this.MaxShake);
            writer.Write(this.ShakeTime);
            writer.Write(this.Duration);
            NetworkHelper.Write(writer, this.SecondCast);
        }
        #endregion
    }

    /// <summary>
    /// Starts a shake on the active scene's current camera and then waits on the camera's own
    /// IsShaking state instead of a local timer.
    /// </summary>
    [DisplayName("Shake Camera")]
    public class ShakeCameraCutsceneAction : CutsceneAction, INeedCutscenePlayer
    {
        [Browsable(false)]
        [XmlIgnore]

        public CutscenePlayer CutscenePlayer { get; set; }

        [Category("Specific")]
        public Vector2 Shake { get; set; }
        float _duration;

        [Category("Specific")]
        public float Duration
        {
            get { return _duration; }
            set { _duration = value; updateUIDisplay(); }
        }

        public ShakeCameraCutsceneAction()
        {
            this.Duration = 1f / 60f;
            this.Shake = new Vector2(6, 6);
        }

        /// <summary>
        /// Done when there is no active scene or camera, or the camera has stopped shaking; the
        /// null-coalescing turns a missing camera into done.
        /// </summary>
        public override bool IsDone => !(Scene2d.Active?.CurrentCamera?.IsShaking ?? false);
        public override string UIDisplay => $"Shake camera over {Duration} seconds";

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            // When fast-forwarding no shake is started, so unless the camera is already shaking
            // IsDone is true at once and the action is skipped.
            if (Scene2d.Active != null && Scene2d.Active.CurrentCamera != null)
                if(fastforward==false)
                    Scene2d.Active.CurrentCamera.ApplyCameraShake(this.Shake, Duration);
        }

        #region IO
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            this.Shake = NetworkHelper.ReadVector2(reader);
            this.Duration = reader.ReadSingle();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            NetworkHelper.Write(writer, this.Shake);
            writer.Write(this.Duration);
        }
        #endregion
    }

    /// <summary>
    /// Shakes the whole cutscene by moving its RenderOffset instead of any one cast, reusing the
    /// same timer and ShakeTime scheme as the object shake.
    /// </summary>
    [DisplayName("Shake Cutscene")]
    public class ShakeCutsceneAction : CutsceneAction, INeedCutscenePlayer
    {
        private float _timer = 0;
        private float _shakeTimer = 0;

        [Browsable(false)]
        [XmlIgnore]
        public CutscenePlayer CutscenePlayer { get; set; }

        [Category("Specific")]
        public Vector2 MinShake { get; set; }
        [Category("Specific")]
        public Vector2 MaxShake { get; set; }
        private float _duration;
        [Category("Specific")]
        public float Duration
        {
            get { return _duration; }
            set { _duration = value; updateUIDisplay(); }
        }

        [Category("Specific")]
        public float ShakeTime { get; set; }

        public ShakeCutsceneAction()
        {
            this.ShakeTime = 1f / 60f;
            this.MinShake = new Vector2(1, 1);
            this.MaxShake = new Vector2(6, 6);
        }

        public override bool IsDone => _timer >= Duration;
        public override string UIDisplay => $"Shake screen over {Duration} seconds";

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            _timer = 0;
            _shakeTimer = ShakeTime;
        }

        public override void End(bool fastforward = false)
        {
            base.End(fastforward);
            // End resets RenderOffset so a cutscene that finishes early is not drawn displaced.
            this.CutscenePlayer.Cutscene.RenderOffset = Vector2.Zero;
        }

        public override void Tick(float deltaTime)
        {
            _shakeTimer -= deltaTime;

            if (_shakeTimer <= 0)
            {
                Vector2 v = ParisMath.Lerp(this.MinShake, this.MaxShake, _timer / Duration);
                // Offsets are drawn from 0 to v rather than -v to v, so the image moves only in
                // the positive direction; with v = (4,4) each axis falls between 0 and 4.
                Vector2 offset = new Vector2(ParisMath.GetRandom(0, v.X), ParisMath.GetRandom(0, v.Y));

                this.CutscenePlayer.Cutscene.RenderOffset = offset;

                _shakeTimer = ShakeTime;
            }

            _timer += deltaTime;

            if (IsDone)
            {
                this.CutscenePlayer.Cutscene.RenderOffset = Vector2.Zero;
            }

            base.Tick(deltaTime);
        }


        #region IO
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            this.MinShake = NetworkHelper.ReadVector2(reader);
            this.MaxShake = NetworkHelper.ReadVector2(reader);
            this.ShakeTime = reader.ReadSingle();
            this.Duration = reader.ReadSingle();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            NetworkHelper.Write(writer, this.MinShake);
            NetworkHelper.Write(writer, this.MaxShake);
            writer.Write(this.ShakeTime);
            writer.Write(this.Duration);
        }
        #endregion
    }
    #endregion


    #region Cast Management
    /// <summary>
    /// Makes the cast follow another cast found by Guid, or stop following when that Guid does not
    /// resolve to a cast.
    /// </summary>
    [DisplayName("Set follow cast")]
    public class SetFollowCastAction : CutsceneAction, INeedCutscenePlayer
    {
        [Browsable(false)]
        [XmlIgnore]
        public CutscenePlayer CutscenePlayer { get; set; }

        private Guid _followCast;

        [Category("Specific")]
        public virtual Guid FollowCast
        {
            get { return _followCast; }
            set { _followCast = value; updateUIDisplay(); }
        }

        /// <summary>
        /// Names the followed cast when CutscenePlayer can resolve FollowCast to a non-empty name;
        /// with no player or no name the text reads as stop-following.
        /// </summary>
        public override string UIDisplay
        {
            get
            {
                string s = "";

                if (s.Length == 0 && this.CutscenePlayer != null)
                {
                    s = this.CutscenePlayer.Cutscene.CastNameForId(FollowCast) ?? "";
                }

                if (s.Length > 0)
                    return String.Format("Start following '{0}' on '{1}'", s, this.CastName);
                else
                    return String.Format("Stop following on '{0}'", this.CastName);
            }
        }

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            // With no CutscenePlayer the Follow field is left as it was; with one, an unresolved
            // Guid assigns whatever GetCastInstance returns for it.
            if(this.CutscenePlayer!=null)
                cast.Follow = this.CutscenePlayer.Cutscene.GetCastInstance(FollowCast);
        }

        #region IO
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            this.FollowCast = NetworkHelper.ReadGuid(reader);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            NetworkHelper.Write(writer, this.FollowCast);
        }
        #endregion
    }


    /// <summary>
    /// Sets the horizontal flip state on the cast in Start; it runs once and has no timer.
    /// </summary>
    [DisplayName("Set Horizontal Flip")]
    public class SetHorizontalFlipCutsceneAction : CutsceneAction
    {
        private bool _isFlipped;

        [Category("Specific")]
        public bool IsFlipped
        {
            get { return _isFlipped; }
            set { _isFlipped = value; updateUIDisplay(); }

        }

        public override string UIDisplay => $"Set Horizontal Flip to {this.IsFlipped} on '{this.CastName}'";

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            // The flip is applied only when the cast exists and its CastInstance reports that it
            // accepts cutscene actions.
            if(cast != null && CastInstance.CanDoCutsceneActions)
            {
                cast.HorizontalFlipped = this.IsFlipped;
            }
        }

        #region IO
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            this.IsFlipped = reader.ReadBoolean();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(this.IsFlipped);
        }
        #endregion
    }
    #endregion

    /// <summary>
    /// Holds the cutscene until the context manager stops loading; in editor mode it is done at
    /// once, since there is nothing to load.
    /// </summary>
    [DisplayName("Wait for context load")]
    public class WaitForContextLoadAction : CutsceneAction
    {
        public override bool IsDone => ContextManager.Singleton.EditorMode || !ContextManager.Singleton.Loading;
        public override string UIDisplay => "Wait for the context to finish loading";
    }

    #region UI
    /// <summary>
    /// Hands localized text to a dialog cast to play over Duration seconds and stays active until
    /// its timer reaches Duration.
    /// </summary>
    [DisplayName("Set Dialog")]
    public class DialogAction : CutsceneAction
    {
        private float _timer = 0;
        private float _duration;
        private LocID _textID = new LocID();
        private SoundID _soundID = new SoundID();
        private bool _soundEnabled = false;

        [Category("Specific")]
        public float Duration
        {
            get { return _duration; }
            set { _duration = value; updateUIDisplay(); }
        }


        [Category("Specific")]
        public LocID TextID
        {
            get { return _textID; }
            set { _textID = value; updateUIDisplay(); }
        }

        [Category("Specific")]
        public SoundID DialogSoundID
        {
            get { return _soundID; }
            set { _soundID = value; updateUIDisplay(); }
        }

        [Category("Specific")]
        public bool DialogSoundEnabled
        {
            get { return _soundEnabled; }
            set { _soundEnabled = value; updateUIDisplay(); }
        }

        public override bool IsDone => _timer >= Duration;

        public override string UIDisplay => $"Show Dialog {_textID.ID} on '{this.CastName}' over {Duration} seconds";
        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);
            _timer = 0;

            if (cast is DialogCutsceneCast dc)
            {
                // An empty sound ID leaves the cast's existing text sound in place instead of
                // clearing it, but the enabled flag is always copied.
                if (!_soundID.IsEmpty)
                {
                    dc.TextSound = _soundID;
                }
                dc.TextSoundEnabled = _soundEnabled;

                // Text is resolved through the localisation ID when Start runs, so the string
                // comes from the localisation system at that moment.
                dc.Play(_textID.GetString(), Duration);
            }
        }

        public override void Tick(float deltaTime)
        {
            // The timer only counts time; dialog progress is driven by the cast's Play, and this
            // timer alone decides when the action ends.
            _timer += deltaTime;

            base.Tick(deltaTime);
        }

        #region IO
        /// <summary>
        /// Order is Duration, text ID string, sound ID string, matching Write; both IDs are rebuilt
        /// from their stored strings.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            this.Duration = reader.ReadSingle();
            this.TextID = new LocID(reader.ReadString());
            this.DialogSoundID = new SoundID(reader.ReadString());
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(this.Duration);
            writer.Write(this.TextID.ID);
            writer.Write(this.DialogSoundID.ID);
        }
        #endregion
    }
    #endregion

    /// <summary>
    /// Unlocks one achievement by its integer ID when the action starts.
    /// </summary>
    [DisplayName("Unlock Achievement")]
    public class UnlockAchievementCutsceneAction : CutsceneAction
    {
        int _achievementID;

        [Category("Specific")]
        public int AchievementID
        {
            get { return _achievementID; }
            set { _achievementID = value; updateUIDisplay(); }
        }

        public override string UIDisplay => $"Unlock achievement ID {_achievementID}";
        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            // No fastforward check comes first, so skipping through the cutscene still unlocks the
            // achievement.
            AchievementManagerBase.Singleton.UnlockAchievementAll(this._achievementID);
        }
        #region IO
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            this.AchievementID = reader.ReadInt32();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(this.AchievementID);
        }
        #endregion
    }
    #region Game Objects
    /// <summary>
    /// Shared base for spawn actions: works out a spawn position from a fixed point or another
    /// cast, then passes it to the subclass's Spawn together with the cast to bind.
    /// </summary>
    public abstract class BasicSpawnGameObjectCutsceneAction : CutsceneAction, INeedCutscenePlayer
    {
        Vector3 _spawnTargetPosition;
        Guid _spawnTargetCastID;

        [Browsable(false)]
        [XmlIgnore]
        protected abstract string SpawnDescription { get; }

        [Browsable(false)]
        [XmlIgnore]
        public CutscenePlayer CutscenePlayer { get; set; }

        [Category("Specific")]
        public Vector3 SpawnTargetPosition
        {
            get { return _spawnTargetPosition; }
            set { _spawnTargetPosition = value; updateUIDisplay(); }
        }

        [Category("Specific")]
        public Guid SpawnTargetCastID
        {
            get { return _spawnTargetCastID; }
            set { _spawnTargetCastID = value; updateUIDisplay(); }
        }

        /// <summary>
        /// With a target cast ID the label shows that cast's name (empty if no player is set);
        /// without one it shows the raw position vector, and it notes the assigned cast when
        /// CastName is non-empty.
        /// </summary>
        public override string UIDisplay
        {
            get
            {
                string s = "";

                if (SpawnTargetCastID != Guid.Empty)
                {
                    if (String.IsNullOrEmpty(s) && this.CutscenePlayer != null)
                    {
                        s = this.CutscenePlayer.Cutscene.CastNameForId(SpawnTargetCastID);
                    }
                }
                else
                {
                    s = SpawnTargetPosition.ToString();
                }

                return $"Spawn {SpawnDescription} at '{s}'{(!String.IsNullOrEmpty(this.CastName) ? " and assign to '" + this.CastName + "'" : "")}";
            }
        }

        protected abstract void Spawn(CutsceneCast cast, Vector3 spawnPosition);

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            //Since we don't have a Scene2d during the editor, we don't spawn anything
            if (!ContextManager.Singleton.EditorMode && fastforward==false)
            {
                // The fixed position is the fallback; it is replaced only when the target cast ID
                // is set and resolves to a cast.
                Vector3 pos = this.SpawnTargetPosition;

                if (this.CutscenePlayer != null)
                {
                    // Example: a target cast at (100, 50, 0) overrides a SpawnTargetPosition of
                    // (0, 0, 0), so the object appears at the cast's position.
                    if (SpawnTargetCastID != Guid.Empty)
                    {
                        CutsceneCast parentCast = this.CutscenePlayer.Cutscene.GetCastInstance(SpawnTargetCastID);

                        if (parentCast != null)
                        {
                            pos = parentCast.Position;
                        }
                    }

                    // Spawn is called only when a CutscenePlayer is present, even if only the
                    // fixed position would be used.
                    Spawn(cast, pos);
                }
            }
        }

        #region IO
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            this.SpawnTargetPosition = NetworkHelper.ReadVector3(reader);
            this.SpawnTargetCastID = NetworkHelper.ReadGuid(reader);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            NetworkHelper.Write(writer, this.SpawnTargetPosition);
            NetworkHelper.Write(writer, this.SpawnTargetCastID);
        }
        #endregion
    }

    [DisplayName("Spawn Game Object")]
    public class SpawnGameObjectCutsceneAction : BasicSpawnGameObjectCutsceneAction
    {
        string _gameObjectPath = "";

        [ActorPath]
        [Category("Specific")]
        public string GameObjectPath
        {
            get { return _gameObjectPath; }
            set { _gameObjectPath = value; updateUIDisplay(); }
        }

        protected override string SpawnDescription => "'" + _gameObjectPath + "'";

        /// <summary>
        /// Outside editor mode, reserves a pool of one object for GameObjectPath on the cutscene,
        /// ahead of Spawn, which draws its object through the pool manager.
        /// </summary>
        public override void Init()
        {
            base.Init();

            if (ContextManager.Singleton.EditorMode == false)
                CutscenePlayer.Cutscene.AddGameObjectPool(GameObjectPath, 1);
        }

        protected override void Spawn(CutsceneCast cast, Vector3 spawnPosition)
        {
            // The spawned object is bound to the cast only when the cast is a
            // GameObjectCutsceneCast; for any other cast it is spawned but not assigned.
            GameObject2d gameObj = GameObjectPoolManager.Singleton.SpawnObject(GameObjectPath, spawnPosition, false, false, true);

            if (cast is GameObjectCutsceneCast goc)
            {
                goc.SetGameObject(gameObj);
            }
        }

        #region IO
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            this.GameObjectPath = reader.ReadString();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(this.GameObjectPath);
        }
        #endregion
    } // End Class SpawnGameObjectCutsceneAction
    
    /// <summary>
    /// Spawns the player that a PlayerCast stands for, at the resolved position, unless that player
    /// already exists.
    /// </summary>
    [DisplayName("Spawn Player")]
    public class SpawnPlayerCutsceneAction : BasicSpawnGameObjectCutsceneAction
    {
        protected override string SpawnDescription => "Player '" + CastName + "'";

        protected override void Spawn(CutsceneCast cast, Vector3 spawnPosition)
        {
            Scene2d scene = Scene2d.Active;
            // Without an active scene there is nowhere to spawn, so the action does nothing.
            if (scene == null)
                return;

            if (cast is PlayerCast pc)
            {
                PlayerInfo playerInfo = pc.FindPlayerInfo();

                //Resolve the player, if it exists then nothing is done.
                if (!pc.ResolvePlayer())
                {
                    if(playerInfo!=null)
                    {
                        // A player is spawned only when player info was found; afterwards
                        // ResolvePlayer runs again so the cast binds to the new player.
                        scene.SpawnPlayer(playerInfo, true, spawnPosition, true);
                        pc.ResolvePlayer();
                    }
                }
            }
        } // End Void Spawn
    } // End Class SpawnPlayerCutsceneAction
    
    /// <summary>
    /// Re-binds every player cast in the cutscene to its current player, for example after players
    /// were spawned or replaced.
    /// </summary>
    [DisplayName("Refresh All Players")]
    public class RefreshAllPlayerCastsCutsceneAction : CutsceneAction, INeedCutscenePlayer
    {
        public override string UIDisplay => "Refresh All Player Casts";

        [Browsable(false)]
        [XmlIgnore]
        public CutscenePlayer CutscenePlayer { get; set; }

        public override void Init()
        {
            base.Init();
        }

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            // OfType filters Casting down to PlayerCast entries, so other cast types are skipped
            // and an empty cast list does nothing.
            foreach (PlayerCast pc in this.CutscenePlayer.Cutscene.Casting.OfType<PlayerCast>())
            {
                pc.ResolvePlayer();
            }
        }
    } // End Class RefreshAllPlayerCastsCutsceneAction
    #endregion


} // End Namespace CalteRia.Cutscenes
