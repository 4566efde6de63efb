using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Paris;
using Paris.System.Helper;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Moves a cast from where it is at Start to a position, or to another cast's position taken
    /// at Start, over Duration seconds along an easing curve.
    /// </summary>
    [DisplayName("Easing Translation")]
    public class EasingTranslationAction : CutsceneAction, INeedCutscenePlayer
    {
        private float _timer = 0f;
        private Vector3 _startPosition;
        private Vector3 _endPosition;
        private float _duration;
        private Vector3 _target;
        private Guid _targetCastID;

        [Browsable(false)]
        [XmlIgnore]
        public CutscenePlayer CutscenePlayer { get; set; }

        [Category("Specific")]
        public float Duration
        {
            get => _duration;
            set { _duration = value; updateUIDisplay(); }
        }

        [Category("Specific")]
        public EasingDirection EaseDirection { get; set; }

        [Category("Specific")]
        public EasingType EaseType { get; set; }

        /// <summary>
        /// Used only when TargetCastID is Guid.Empty.
        /// </summary>
        [Category("Specific")]
        public Vector3 Target
        {
            get => _target;
            set { _target = value; updateUIDisplay(); }
        }

        /// <summary>
        /// Guid.Empty moves to Target; any other value moves to that cast's position at Start.
        /// </summary>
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
                return $"Move '{CastName}' to '{target}' over {Duration} seconds ({EaseType} {EaseDirection})";
            }
        }

        public override bool IsDone => _timer >= Duration;

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);
            _timer = 0f;

            if (cast == null || !cast.CanDoCutsceneActions || ShouldSkip(cast, fastforward))
            {
                // Nothing moves; the step still lasts Duration unless fast-forwarded.
                CastInstance = null;
                if (fastforward)
                    _timer = Duration;
                return;
            }

            _startPosition = cast.Position;
            _endPosition = Target;
            // A target cast that is not found leaves the cast where it is.
            if (TargetCastID != Guid.Empty)
            {
                CutsceneCast targetCast = CutscenePlayer?.Cutscene.GetCastInstance(TargetCastID);
                _endPosition = targetCast != null ? targetCast.Position : _startPosition;
            }

            // Fast-forwarding places the cast at the end at once.
            if (fastforward)
            {
                _timer = Duration;
                cast.Position = _endPosition;
            }
        }

        public override void Tick(float deltaTime)
        {
            _timer += deltaTime;

            if (CastInstance != null)
            {
                float step = Duration > 0f ? ParisMath.Clamp(_timer / Duration) : 1f;
                CastInstance.Position = GetPosition(step);
            }

            base.Tick(deltaTime);
        }

        /// <summary>
        /// Snaps to the end, as the last Tick may stop short of it.
        /// </summary>
        public override void End(bool fastforward = false)
        {
            if (CastInstance != null)
            {
                CastInstance.Position = _endPosition;
            }
            base.End(fastforward);
        }

        private Vector3 GetPosition(float step)
        {
            switch (EaseDirection)
            {
                case EasingDirection.In:
                    return _startPosition.EaseInTo(_endPosition, step, EaseType);
                case EasingDirection.Out:
                    return _startPosition.EaseOutTo(_endPosition, step, EaseType);
                default:
                    return _startPosition.EaseTo(_endPosition, step, EaseType);
            }
        }

        #region IO
        /// <summary>
        /// Duration, the two enums as ints, Target as three floats, then TargetCastID as text.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            Duration = reader.ReadSingle();
            EaseDirection = (EasingDirection)reader.ReadInt32();
            EaseType = (EasingType)reader.ReadInt32();
            float x = reader.ReadSingle();
            float y = reader.ReadSingle();
            float z = reader.ReadSingle();
            Target = new Vector3(x, y, z);
            TargetCastID = new Guid(reader.ReadString());
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(Duration);
            writer.Write((int)EaseDirection);
            writer.Write((int)EaseType);
            writer.Write(Target.X);
            writer.Write(Target.Y);
            writer.Write(Target.Z);
            writer.Write(TargetCastID.ToString());
        }
        #endregion
    }
}
