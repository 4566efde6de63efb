using CalteRia.Menu.Control;
using Microsoft.Xna.Framework;

namespace Paris.Game.HUD
{
    /// <summary>
    /// The HUD parts of one boss health bar. A gauge whose Name has no text is free for the next
    /// boss.
    /// </summary>
    public class BossGauge
    {
        private const float SHAKE_DISTANCE = 1f;

        public MenuTextControl Name;
        public TiledAnimatedObjectControl NameBackground;
        public AnimatedObjectControl NameBackgroundTip;
        /// <summary>
        /// Survival only: the stars shown for ranks 2 and 3.
        /// </summary>
        public AnimatedObjectControl Rank2Star;
        public AnimatedObjectControl Rank3Star;
        public AnimatedGaugeBar BackGauge;
        public AnimatedGaugeBar Gauge;

        public int Rank;
        /// <summary>
        /// Room taken by the visible rank stars, in pixels.
        /// </summary>
        public int RankWidth;

        /// <summary>
        /// While above zero the bar is shaken to one side, the side given by ShakeDirection.
        /// </summary>
        public float ShakeTimer;
        public bool ShakeDirection;
        /// <summary>
        /// While above zero the bar fill is hidden.
        /// </summary>
        public float FlashTimer;

        public Vector3 ShakeOffset => ShakeTimer > 0f ? Vector3.UnitX * (ShakeDirection ? SHAKE_DISTANCE : -SHAKE_DISTANCE) : Vector3.Zero;
    }
}
