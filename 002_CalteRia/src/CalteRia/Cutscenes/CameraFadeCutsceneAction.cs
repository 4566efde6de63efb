using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia.Graphics;
using CalteRia.Scene;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Fades the active scene's camera over Duration seconds: Out covers the view with FadeColor,
    /// In uncovers it.
    /// </summary>
    [DisplayName("Camera Fade")]
    public class CameraFadeCutsceneAction : FadeCutsceneAction
    {
        protected override FadeFX Fader => Scene2d.Active?.CurrentCamera?.Fader;

        public override string UIDisplay => $"Camera fade {FadeType} to #{ColorHelper.ToHexColorString(FadeColor)} over {Duration} seconds";
    }
}
