/*
 * Draws a screen-sized colour box over the camera view, made from a steady ambient colour plus an
 * optional timed flash. StartFlash sets the flash parameters and restarts its timers. TickFlash
 * runs on both normal and freeze-frame ticks, merges the flash onto AmbientColor and stores raw
 * and premultiplied results. Render fills the game resolution plus padding at the camera position
 * with the premultiplied colour. Reset returns to InitialAmbientColor with no flash.
 */
using Microsoft.Xna.Framework;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Scene;
using CalteRia.System.Attributes;
using System.ComponentModel;
using Paris;

namespace CalteRia.GameObject
{
    public class ColorOverlayGameObject : GameObject2d
    {
        /// <summary>
        /// Pixels added on each side of the game resolution in Render.
        /// </summary>
        private int OVERLAY_PADDING = 32;
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Ambient color to use at start")]
        public Color InitialAmbientColor { get; set; }
        public override bool IsTranslucent => true;
        public Color FlashBlendStartColor { get; set; }
        public Color FlashBlendEndColor { get; set; }
        public float FlashBlendDuration { get; set; }
        public float FlashBlendProgress => _flashBlendTimer != 0 ? _flashBlendTimer / FlashBlendDuration : 0;
        public float FlashOpacity { get; set; }
        public float FlashDuration { get; set; }
        public float FlashProgress => FlashDuration != 0 ? _flashTimer / FlashDuration : 0;
        public float _flashTimer;
        private float _flashBlendTimer;
        public Color AmbientColor { get; set; }
        private Color _outputRawColor;
        private Color _outputPremultipliedColor;

        public Color OutputRawColor => _outputRawColor;
        public Color OutputPremultipliedColor => _outputPremultipliedColor;

        public override void Reset()
        {
            base.Reset();

            ResetFlash();
            AmbientColor = InitialAmbientColor;
            // The drawn colour stays transparent until the first tick computes one.
            _outputPremultipliedColor = Color.Transparent;
        }

        public void ResetFlash()
        {
            _flashTimer = 0;
            _flashBlendTimer = 0;
            FlashBlendStartColor = Color.Transparent;
            FlashBlendEndColor = Color.Transparent;
            FlashBlendDuration = 0;
            FlashOpacity = 0;
            FlashDuration = 0;
        }

        public void StartFlash(Color blendStartColor, Color blendEndColor, float blendDuration, float opacity, float totalDuration)
        {
            // Restarting both timers means a new call replaces any flash still running.
            _flashTimer = 0;
            _flashBlendTimer = 0;
            FlashBlendStartColor = blendStartColor;
            FlashBlendEndColor = blendEndColor;
            FlashBlendDuration = blendDuration; 
            FlashOpacity = opacity;
            FlashDuration = totalDuration;
        }

        private void TickFlash(float deltaTime)
        {
            _flashTimer += deltaTime;
            _flashBlendTimer += deltaTime;

            Color finalColor = AmbientColor;
            if (_flashTimer < FlashDuration)
            {
                // The blend weight runs from 0 to 255 over FlashBlendDuration, or is 255 at once
                // when that duration is zero.
                Color blendedFlashColor = ColorHelper.AlphaBlendMerge(FlashBlendStartColor, FlashBlendEndColor, (int)ParisMath.Clamp(FlashBlendDuration > 0 ? _flashBlendTimer * 255 / FlashBlendDuration : 255, 0, 255));
                // Flash alpha is the elapsed share times FlashOpacity. Example: FlashDuration 1,
                // opacity 0.8 and 0.5 elapsed give alpha 0.4. After FlashDuration the output is
                // plain AmbientColor.
                finalColor = ColorHelper.AlphaBlendMerge(finalColor, ColorHelper.WithAlpha(blendedFlashColor, ParisMath.Clamp(FlashDuration > 0 ? (_flashTimer / FlashDuration) * FlashOpacity : 1, 0, 1)), 255);
            }
            _outputRawColor = finalColor;
            _outputPremultipliedColor = Color.FromNonPremultiplied(finalColor.ToVector4());
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            TickFlash(deltaTime);

        }
        public override void TickFreezeFrame(float deltaTime)
        {
            base.TickFreezeFrame(deltaTime);
            // Flashes keep advancing during freeze frames.
            TickFlash(deltaTime);
        }
        public override void Render()
        {
            base.Render();

            Renderer r = Renderer.Singleton;
            Vector2 res = EngineSettings.Singleton.GameResolution;
            GameCamera2d cam = Scene2d.Active?.CurrentCamera;
            // Requires an active scene with a camera, since cam.Position is read. The box is the
            // game resolution grown by OVERLAY_PADDING on each side and moved by the camera
            // position.
            Microsoft.Xna.Framework.Rectangle overlayRect = new Microsoft.Xna.Framework.Rectangle(0, 0, (int)res.X, (int)res.Y).InflateExt(OVERLAY_PADDING, OVERLAY_PADDING).OffsetExt(cam.Position);

            float layer = GetRenderPriority();
            r.DrawBox(overlayRect, _outputPremultipliedColor, layer);
        }
    }
}
