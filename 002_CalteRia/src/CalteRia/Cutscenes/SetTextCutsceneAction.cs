/*
 * Cutscene action that shows a localised text on a text cast for a set duration. A text cast has
 * at most one owning action: Start ends the previous owner before taking over, and End clears the
 * text only if this action still owns it. The action counts as done once the ticked timer reaches
 * Duration.
 */
using System.ComponentModel;
using System.IO;
using CalteRia.System.Localisation;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Shows a text UI
    /// </summary>
    /// <seealso cref="CalteRia.Cutscenes.CutsceneAction" />
    [DisplayName("Set Text")]
    public class SetTextCutsceneAction : CutsceneAction
    {
        /// <summary>
        /// Seconds added up by Tick since Start; for example, Duration 2 with 0.5-second ticks is
        /// done after the fourth tick, and a Duration of zero or less is done at once.
        /// </summary>
        private float _timer;

        private float _duration;

        private LocID _textID = new LocID();

        /// <summary>
        /// Gets or sets the duration that the text should be shown for
        /// </summary>
        /// <value>The duration.</value>
        [Category("Specific")]
        public float Duration
        {
            get => _duration;
            set
            {
                _duration = value;

                updateUIDisplay();
            }
        }

        /// <summary>
        /// Gets or sets the text identifier.
        /// </summary>
        /// <value>The text identifier.</value>
        [Category("Specific")]
        public LocID TextID
        {
            get => _textID;
            set
            {
                _textID = value;

                updateUIDisplay();
            }
        }

        /// <inheritdoc />
        public override bool IsDone => _timer >= Duration;

        /// <inheritdoc />
        public override string UIDisplay => $"Set text '{TextID.GetString()}' on '{CastName}' for {Duration} seconds";

        /// <summary>
        /// Initializes a new instance of the <see cref="T:CalteRia.Cutscenes.SetTextCutsceneAction" /> class.
        /// </summary>
        public SetTextCutsceneAction()
        {
            // A newly created action starts with a cleared text ID.
            TextID.Clear();
        }

        /// <inheritdoc />
        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            if (CastInstance is TextCutsceneCast)
            {
                var textCast = (TextCutsceneCast) CastInstance;

                // The previous owner is ended first, while it is still the owner, so its End
                // clears the text and releases the cast before this action takes over.
                if (textCast.CurrentTextAction != null)
                {
                    textCast.CurrentTextAction.End();
                }

                textCast.CurrentTextAction = this;


                // The cast gets a new LocID holding this action's ID, so clearing the cast's
                // TextID in End does not touch this action's own TextID.
                textCast.TextID = new LocID(TextID.ID);
            }

            _timer = 0;
        }

        /// <inheritdoc />
        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            _timer += deltaTime;
        }

        /// <inheritdoc />
        public override void End(bool fastforward = false)
        {
            base.End(fastforward);

            if (CastInstance is TextCutsceneCast)
            {
                var textCast = (TextCutsceneCast) CastInstance;

                // An action that has been superseded no longer owns the cast, so its End leaves
                // the newer text in place.
                if (textCast.CurrentTextAction == this)
                {
                    textCast.TextID.Clear();
                    textCast.CurrentTextAction = null;
                }
            }
        }

        /// <inheritdoc />
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            Duration = reader.ReadSingle();
            // Duration is read before the text ID, matching the order Write uses.
            TextID = new LocID(reader.ReadString());
        }

        /// <inheritdoc />
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(Duration);
            writer.Write(TextID.ID);
        }
    }
}
