/*
 * Applies Scale once, at Start. Text casts take the value directly, and other casts take it on
 * their animator. A cast that is missing or cannot act, or that has neither form, is left
 * unchanged.
 */
using System.ComponentModel;
using System.IO;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Sets the scale of a text cast, or of the cast's animator.
    /// </summary>
    [DisplayName("Set Scale")]
    public class SetScaleCutsceneAction : CutsceneAction
    {
        /// <summary>
        /// A new action defaults to a scale of 1.
        /// </summary>
        private float _scale = 1f;

        [Category("Specific")]
        public float Scale
        {
            get => _scale;
            set { _scale = value; updateUIDisplay(); }
        }

        public override string UIDisplay => $"Set scale of '{CastName}' to {Scale}";

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);
            if (CastInstance == null || !CastInstance.CanDoCutsceneActions)
                return;

            // The text branch is checked first, so a text cast never has its animator scaled here.
            if (CastInstance is TextCutsceneCast text)
                text.Scale = Scale;
            else if (CastInstance is ICutsceneCastWithAnimator ca && ca.Animator != null)
                ca.Animator.Scale = Scale;
        }

        /// <summary>
        /// Reads the single float that Write stores.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            Scale = reader.ReadSingle();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(Scale);
        }
    }
}
