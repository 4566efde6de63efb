/*
 * When started, copies BackgroundColor to whatever CutscenePlayer property holds; with the
 * property null, Start changes nothing beyond the base behaviour.
 */
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Sets the colour the cutscene player fills the screen with behind the cutscene.
    /// </summary>
    [DisplayName("Change Background Color")]
    public class ChangeBackgroundColorCutsceneAction : CutsceneAction, INeedCutscenePlayer
    {
        /// <summary>
        /// Black unless a value is set through the property or read from a stream.
        /// </summary>
        private Color _backgroundColor = Color.Black;

        [Browsable(false)]
        [XmlIgnore]
        public CutscenePlayer CutscenePlayer { get; set; }

        [Category("Specific")]
        public Color BackgroundColor
        {
            get => _backgroundColor;
            set { _backgroundColor = value; updateUIDisplay(); }
        }

        public override string UIDisplay => $"Change background color to #{ColorHelper.ToHexColorString(BackgroundColor)}";

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);
            if (CutscenePlayer != null)
            {
                CutscenePlayer.BackgroundColor = BackgroundColor;
            }
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // Assigning through the property also refreshes the UI display text; the bytes taken
            // are those ColorHelper.ReadRGBA reads, matching WriteRGBA in Write.
            BackgroundColor = ColorHelper.ReadRGBA(reader);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            ColorHelper.WriteRGBA(writer, BackgroundColor);
        }
    }
}
