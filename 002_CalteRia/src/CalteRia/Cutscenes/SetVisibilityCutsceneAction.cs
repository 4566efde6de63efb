using System.ComponentModel;
using System.IO;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Sets the visibility of the the cast.
    /// </summary>
    /// <seealso cref="CalteRia.Cutscenes.CutsceneAction" />
    [DisplayName("Set Visibility")]
    public class SetVisibilityCutsceneAction : CutsceneAction
    {
        private bool _isVisible;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is visible.
        /// </summary>
        /// <value><c>true</c> if this instance is visible; otherwise, <c>false</c>.</value>
        [Category("Specific")]
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;

                updateUIDisplay();
            }
        }

        /// <inheritdoc />
        public override string UIDisplay => (IsVisible ? "Show" : "Hide") + " '" + CastName + "'";

        /// <inheritdoc />
        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            // A null cast is ignored.
            if (cast != null)
            {
                // The value is set outright, so the same action can show or hide depending on
                // IsVisible.
                cast.IsVisible = IsVisible;
            }
        }

        /// <inheritdoc />
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // A single boolean, matching Write.
            IsVisible = reader.ReadBoolean();
        }

        /// <inheritdoc />
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(IsVisible);
        }
    }
}
