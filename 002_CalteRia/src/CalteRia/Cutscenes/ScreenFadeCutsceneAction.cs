using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using CalteRia.Graphics;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Fades the whole cutscene (its player's fade) over Duration seconds: Out covers it with
    /// FadeColor, In uncovers it.
    /// </summary>
    [DisplayName("Screen Fade")]
    public class ScreenFadeCutsceneAction : FadeCutsceneAction, INeedCutscenePlayer
    {
        [Browsable(false)]
        [XmlIgnore]
        public CutscenePlayer CutscenePlayer { get; set; }

        protected override FadeFX Fader => CutscenePlayer?.FadeFX;

        public override string UIDisplay => $"Screen fade {FadeType} to #{ColorHelper.ToHexColorString(FadeColor)} over {Duration} seconds";
    }
}
