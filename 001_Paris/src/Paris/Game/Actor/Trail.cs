/*
 * Wraps a MotionTrail that follows an animated object and tints it through one of two flash
 * filters, which Init picks once. Init must run before Reset or Start: Reset hands the chosen
 * filter to the effect, and Start fills that filter's colors. Each Tick decides whether the trail
 * keeps following its target. Render draws it, and skips alternate blink intervals when an
 * interval is set.
 */
using CalteRia.Graphics.Animations;
using Microsoft.Xna.Framework;
using CalteRia.Graphics;
using Paris.Game.Effects;

namespace Paris.Game.Actor
{
    public class Trail
    {
        protected bool _active;

        protected float _blinkTimer;
        protected float _blinkInterval;

        protected MotionTrail _effect;
        protected TintedFlashMotionTrailFilter _tintedFlashFilter;
        protected IndexedTintedFlashMotionTrailFilter _indexedTintedFlashFilter;

        public bool ForceActive { get; set; }

        public float ExtraTimer { get; set; }

        /// <summary>
        /// Reading prefers the indexed filter and gives null when neither filter exists; writing
        /// updates every filter that exists.
        /// </summary>
        public int? HueOverride
        {
            get
            {
                if (_indexedTintedFlashFilter != null)
                    return _indexedTintedFlashFilter.HueOverride;
                return _tintedFlashFilter?.HueOverride;
            }
            set
            {
                if (_tintedFlashFilter != null)
                    _tintedFlashFilter.HueOverride = value;
                if (_indexedTintedFlashFilter != null)
                    _indexedTintedFlashFilter.HueOverride = value;
            }
        }

        public Trail(int trailSize, float interval, int interpolationLevel)
        {
            _effect = new MotionTrail(trailSize, interval, interpolationLevel);
        }

        public void Init(bool useIndexed)
        {
            if (useIndexed)
            {
                _indexedTintedFlashFilter = 
                    new IndexedTintedFlashMotionTrailFilter(GameContextManager.Singleton.IndexedTintedFlashShader);
            }
            else
            {
                _tintedFlashFilter =
                    new TintedFlashMotionTrailFilter(GameContextManager.Singleton.TintedFlashShader);
            }
        }

        public void Setup(AnimatedObject2d animator)
        {
            _effect.Target = animator;
        }

        public void Reset()
        {
            _active = false;
            ExtraTimer = 0f;

            _effect.Reset();

            if (_indexedTintedFlashFilter == null)
                _effect.Filter = _tintedFlashFilter;
            else
                _effect.Filter = _indexedTintedFlashFilter;
        }

        public void Tick(float deltaTime)
        {
            // Count down the extra timer
            if (ExtraTimer > 0f)
                ExtraTimer -= deltaTime;

            // The trail follows while it is started, forced, or while ExtraTimer is still
            // positive; the timer can drop below zero and then just counts as expired.
            bool wants_to_be_active = _active || ForceActive || ExtraTimer > 0f;

            if (wants_to_be_active)
            {
                _effect.Following = true;
                _blinkTimer += deltaTime;
            }
            else
            {
                _effect.Following = false;
                // Going inactive clears the blink state, so the next activation starts from a zero
                // timer.
                _blinkTimer = _blinkInterval = 0f;
            }

            _effect.Tick(deltaTime);
        }

        /// <summary>
        /// Replaces the flash colors of whichever filter Init created. With activate false the
        /// colors are loaded, but the trail only shows through ForceActive or ExtraTimer.
        /// </summary>
        public void Start(Color[] colors, bool activate = true)
        {
            _active = activate;

            if (_indexedTintedFlashFilter == null)
            {
                _tintedFlashFilter.FlashColors.Clear();
                foreach (var color in colors)
                    _tintedFlashFilter.FlashColors.Add(color);
            }
            else
            {
                _indexedTintedFlashFilter.FlashColors.Clear();
                foreach (var color in colors)
                    _indexedTintedFlashFilter.FlashColors.Add(color);
            }

            _blinkInterval = 0f;
        }

        public void Stop()
        {
            _active = false;
        }

        public void Render(float renderPriority)
        {
            // With no positive interval the trail always draws. Otherwise it alternates: with
            // interval 0.1 and timer 0.15, 0.15 % 0.2 = 0.15, which is at least 0.1, so it draws,
            // while a timer of 0.05 hides it.
            if (_blinkInterval <= 0f ||
                _blinkTimer % (_blinkInterval * 2) >= _blinkInterval)
            {
                _effect.Render(renderPriority);
            }
        }
    }
}
