/*
 * Runs a hop as a small state machine over Phase. Start picks the end point and enters Antic, or
 * goes straight to Air when no anticipation animation can play, or to Done when the action is
 * skipped or fast-forwarded. Each Tick advances the current phase. Antic and Land wait for the
 * animator to finish, and Air moves the cast along its arc and switches animations at the halfway
 * point. Play and AnimationFinished treat a missing name or animator as nothing to wait for, so no
 * phase can stall. End snaps a hop that was cut short to its end point.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Paris;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Makes a cast hop to a position, or to another cast's position taken at Start: the
    /// anticipation animation plays first, then the cast flies there in Duration seconds along
    /// an arc Intensity high (on Z), with the jump, peak and fall animations, and lands with the
    /// land animation. An empty animation name skips that animation.
    /// </summary>
    [DisplayName("Hop")]
    public class HopCutsceneAction : CutsceneAction, INeedCutscenePlayer
    {
        /// <summary>
        /// Phases run in this order, and a hop may jump ahead but never goes back.
        /// </summary>
        private enum Phase
        {
            Antic,
            Air,
            Land,
            Done,
        }

        /// <summary>
        /// Starting at Done makes an action that was never started report IsDone.
        /// </summary>
        private Phase _phase = Phase.Done;
        private float _timer = 0f;
        /// <summary>
        /// These flags make the peak and fall animations each play at most once per hop, and Start
        /// clears them.
        /// </summary>
        private bool _peaked = false;
        private bool _falling = false;
        private Vector3 _startPosition;
        private Vector3 _endPosition;
        private Vector3 _target;
        private Guid _targetCastID;

        [Browsable(false)]
        [XmlIgnore]
        public CutscenePlayer CutscenePlayer { get; set; }

        /// <summary>
        /// A value of zero or less gives progress 1 on the first air tick, so the cast lands at
        /// once.
        /// </summary>
        [Category("Specific")]
        public float Duration { get; set; }

        /// <summary>
        /// Height of the arc at its middle.
        /// </summary>
        [Category("Specific")]
        public float Intensity { get; set; }

        [Category("Specific")]
        public string AnticAnim { get; set; } = "";

        [Category("Specific")]
        public string JumpAnim { get; set; } = "";

        [Category("Specific")]
        public string PeakAnim { get; set; } = "";

        [Category("Specific")]
        public string FallAnim { get; set; } = "";

        [Category("Specific")]
        public string LandAnim { get; set; } = "";

        /// <summary>
        /// Used only when TargetCastID is Guid.Empty.
        /// </summary>
        [Category("Specific")]
        public Vector3 Target
        {
            get => _target;
            set { _target = value; updateUIDisplay(); }
        }

        [Category("Specific")]
        public Guid TargetCastID
        {
            get => _targetCastID;
            set { _targetCastID = value; updateUIDisplay(); }
        }

        public override string UIDisplay
        {
            get
            {
                string target = Target.ToString();
                if (TargetCastID != Guid.Empty && CutscenePlayer != null)
                {
                    target = CutscenePlayer.Cutscene.CastNameForId(TargetCastID);
                }
                return $"Hop '{CastName}' to '{target}' in {Duration} seconds";
            }
        }

        /// <summary>
        /// Completion depends only on the phase; the timer is used only while in the air.
        /// </summary>
        public override bool IsDone => _phase == Phase.Done;

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);
            _timer = 0f;
            _peaked = false;
            _falling = false;

            // A skipped action is done at once, with no wait, and it does not move the cast.
            if (cast == null || !cast.CanDoCutsceneActions || ShouldSkip(cast, fastforward))
            {
                CastInstance = null;
                _phase = Phase.Done;
                return;
            }

            _startPosition = cast.Position;
            _endPosition = Target;
            // If the target cast is not found, the end equals the start, so the cast hops in
            // place: it rises by Intensity and comes back down where it stood.
            if (TargetCastID != Guid.Empty)
            {
                CutsceneCast targetCast = CutscenePlayer?.Cutscene.GetCastInstance(TargetCastID);
                _endPosition = targetCast != null ? targetCast.Position : _startPosition;
            }

            // Fast-forward places the cast at the end and plays none of the animations.
            if (fastforward)
            {
                cast.Position = _endPosition;
                _phase = Phase.Done;
                return;
            }

            _phase = Phase.Antic;
            // Play returns false when there is no name or no animator, which skips the
            // anticipation phase.
            if (!Play(AnticAnim))
            {
                EnterAir();
            }
        }

        public override void Tick(float deltaTime)
        {
            switch (_phase)
            {
                case Phase.Antic:
                    // With no animator this reports finished, so the hop moves on next tick.
                    if (AnimationFinished())
                    {
                        EnterAir();
                    }
                    break;

                case Phase.Air:
                    TickAir(deltaTime);
                    break;

                case Phase.Land:
                    if (AnimationFinished())
                    {
                        _phase = Phase.Done;
                    }
                    break;
            }

            base.Tick(deltaTime);
        }

        private void EnterAir()
        {
            _phase = Phase.Air;
            // The air timer starts from zero here, so time spent in anticipation does not shorten
            // the flight.
            _timer = 0f;
            Play(JumpAnim);
        }

        private void TickAir(float deltaTime)
        {
            _timer += deltaTime;
            float progress = Duration > 0f ? ParisMath.Clamp(_timer / Duration) : 1f;

            // Straight line from start to end, lifted on Z by a parabola that is 0 at both ends
            // and Intensity halfway.
            Vector3 position = Vector3.Lerp(_startPosition, _endPosition, progress);
            // The parabola gives the lift. For example, with Intensity 2, progress 0.25 lifts by
            // 2·4·0.25·0.75 = 1.5, and progress 0.5 lifts by the full 2.
            position.Z += Intensity * 4f * progress * (1f - progress);
            CastInstance.Position = position;

            // The peak animation starts on the first tick at or past halfway. The fall animation
            // starts on a later tick, once the peak has finished or there is no PeakAnim. If
            // progress reaches 1 on the same tick as the peak, the fall animation never plays.
            if (progress >= 0.5f)
            {
                if (!_peaked)
                {
                    _peaked = true;
                    Play(PeakAnim);
                }
                else if (!_falling && (string.IsNullOrEmpty(PeakAnim) || AnimationFinished()))
                {
                    _falling = true;
                    Play(FallAnim);
                }
            }

            // Snapping makes the final position exactly the end point. The hop waits in Land only
            // when a landing animation actually plays.
            if (progress >= 1f)
            {
                CastInstance.Position = _endPosition;
                _phase = Play(LandAnim) ? Phase.Land : Phase.Done;
            }
        }

        /// <summary>
        /// Plays the animation on the cast; false when there is none to play.
        /// </summary>
        private bool Play(string anim)
        {
            if (string.IsNullOrEmpty(anim) || !(CastInstance is ICutsceneCastWithAnimator cast) || cast.Animator == null)
            {
                return false;
            }
            cast.Play(anim);
            return true;
        }

        private bool AnimationFinished()
        {
            // A missing animator counts as finished, so phases that wait on an animation never
            // hang.
            return !(CastInstance is ICutsceneCastWithAnimator cast) || cast.Animator == null || cast.Animator.Finished;
        }

        /// <summary>
        /// A cutscene that ends early leaves the cast at the end of the hop.
        /// </summary>
        public override void End(bool fastforward = false)
        {
            // Only a hop still in progress is snapped. A finished or skipped hop leaves the cast
            // where it is.
            if (CastInstance != null && _phase != Phase.Done)
            {
                CastInstance.Position = _endPosition;
            }
            _phase = Phase.Done;
            base.End(fastforward);
        }

        #region IO
        /// <summary>
        /// Same order as the serializer: the fields alphabetically, Target as three floats and
        /// TargetCastID as text.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            // Read must follow the same field order as Write, or every later value is misread. The
            // Guid is parsed from its text form.
            base.Read(reader);
            AnticAnim = reader.ReadString();
            Duration = reader.ReadSingle();
            FallAnim = reader.ReadString();
            Intensity = reader.ReadSingle();
            JumpAnim = reader.ReadString();
            LandAnim = reader.ReadString();
            PeakAnim = reader.ReadString();
            float x = reader.ReadSingle();
            float y = reader.ReadSingle();
            float z = reader.ReadSingle();
            Target = new Vector3(x, y, z);
            TargetCastID = new Guid(reader.ReadString());
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // Null names are written as empty strings, because BinaryWriter cannot write a null
            // string and Read expects one string per name.
            writer.Write(AnticAnim ?? "");
            writer.Write(Duration);
            writer.Write(FallAnim ?? "");
            writer.Write(Intensity);
            writer.Write(JumpAnim ?? "");
            writer.Write(LandAnim ?? "");
            writer.Write(PeakAnim ?? "");
            writer.Write(Target.X);
            writer.Write(Target.Y);
            writer.Write(Target.Z);
            writer.Write(TargetCastID.ToString());
        }
        #endregion
    }
}
