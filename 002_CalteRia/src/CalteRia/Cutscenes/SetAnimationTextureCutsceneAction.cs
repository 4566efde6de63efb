/*
 * Cutscene action that sets which animation texture a cast's animator uses. The TextureID is
 * pointed at an animator first, through the CutscenePlayer when the ID is replaced or the display
 * text is built, and through the started cast in Start. GetTextureID then resolves it and the
 * result is assigned to the animator.
 */
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using CalteRia.Graphics.Animations;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Sets the animation texture of the cutscene cast's animator
    /// </summary>
    /// <seealso cref="CalteRia.Cutscenes.CutsceneAction" />
    /// <seealso cref="CalteRia.Cutscenes.INeedCutscenePlayer" />
    [DisplayName("Set Animation Texture")]
    public class SetAnimationTextureCutsceneAction : CutsceneAction, INeedCutscenePlayer
    {
        /// <summary>
        /// Created up front so that Read can assign its ID without going through the TextureID
        /// setter.
        /// </summary>
        private AnimationTextureID _textureID = new AnimationTextureID();

        /// <inheritdoc />
        [Browsable(false)]
        [XmlIgnore]
        public CutscenePlayer CutscenePlayer { get; set; }

        /// <summary>
        /// Gets or sets the animation texture id.
        /// </summary>
        /// <value>The animation.</value>
        [Category("Specific")]
        public AnimationTextureID TextureID
        {
            get => _textureID;
            set
            {
                _textureID = value;

                SetAnimationSource();

                updateUIDisplay();
            }
        }

        /// <summary>
        /// Looks up this action's cast through the cutscene player and makes its animator the
        /// texture ID's source; with no player, no cast or no animator nothing changes.
        /// </summary>
        void SetAnimationSource()
        {
            CutsceneCast cast = null;

            if (cast == null && CutscenePlayer != null)
            {
                cast = CutscenePlayer.Cutscene.GetCastInstance(Cast);
            }

            if (cast != null)
            {
                if (cast is ICutsceneCastWithAnimator withAnimCast)
                {
                    if (withAnimCast.Animator != null)
                    {
                        TextureID.Source = withAnimCast.Animator;
                    }
                }
            }
        }

        /// <inheritdoc />
        public override string UIDisplay
        {
            get
            {
                SetAnimationSource();

                var name =
                    $"Set texture id {TextureID.ID} on '{CastName}'";

                return name;
            }
        }

        /// <inheritdoc />
        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            if (cast is ICutsceneCastWithAnimator animCastSet)
            {
                if (animCastSet.Animator != null)
                {
                    // The source must be set before GetTextureID is called below, so the ID
                    // resolves against this cast's animator.
                    TextureID.Source = animCastSet.Animator;
                }
            }

            if (cast is ICutsceneCastWithAnimator animCast)
            {
                if (animCast.Animator != null)
                {
                    // A null cast, or a cast without an animator, is left unchanged.
                    animCast.Animator.CurrentAnimationTextureID = TextureID.GetTextureID();
                }
            }
        }

        /// <inheritdoc />
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // Read and Write exchange only the texture ID string, in the same position.
            TextureID.ID = reader.ReadString();
        }

        /// <inheritdoc />
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(TextureID.ID);
        }
    }
}
