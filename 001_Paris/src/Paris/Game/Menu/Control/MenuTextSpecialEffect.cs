/*
 * Drives a timed colour and scale animation and pushes each step to every registered float-text
 * control, menu-text control and title header. Headers only receive scale. Start sets the
 * parameters without touching the controls. Each Tick then advances the timer and applies the
 * current values until the duration has passed. While the timer is under the flash duration, the
 * flash colours are used; after that, colours blend from start to end by overall progress.
 */
using Microsoft.Xna.Framework;
using CalteRia.Menu.Control;
using Paris.System.Helper;
using System.Collections.Generic;

namespace Paris.Game.Menu.Control
{
    public class MenuTextSpecialEffect
    {
        private Color _flashColor = Color.White;
        private Color _flashOutline = Color.Black;
        private Color _startOutline = Color.Black;
        private Color _startColor = Color.White;
        private Color _endColor = Color.White;
        private Color _endOutline = Color.Black;
        private float _startScale = 1f;
        private float _endScale = 1f;
        /// <summary>
        /// Scale finishes at this fraction of the duration and holds for the rest.
        /// </summary>
        private float _scaleBias = 0.8f;
        private float _effectTimer = 0f;
        private float _effectDuration = 0f;
        private float _flashDuration = 0f;
        public List<FloatTextControl> FloatTextControls { get; set; } = new List<FloatTextControl>();
        public List<MenuTextControl> MenuTextControls { get; set; } = new List<MenuTextControl>();
        public List<MenuTitleHeader> MenuTitleHeaders { get; set; } = new List<MenuTitleHeader>();
        /// <summary>
        /// A zero duration counts as already finished, so Tick does nothing after Reset or after
        /// Start with duration 0.
        /// </summary>
        public bool IsFinished => _effectTimer >= _effectDuration;
        public float Progress => _effectDuration <= 0f ? 1f : ParisMath.Clamp(_effectTimer / _effectDuration, 0f, 1f);
        /// <summary>
        /// Example: with a 1 s duration and 0.4 s elapsed, Progress is 0.4 and this is 0.5. At 0.9
        /// s it would be 1.125, clamped to 1.
        /// </summary>
        public float ScaleProgress => _scaleBias <= 0f ? 1f : ParisMath.Clamp(Progress / _scaleBias, 0f, 1f);
        public Color CurrentColor => _effectTimer < _flashDuration ? _flashColor : ParisMath.Lerp(_startColor, _endColor, Progress);
        public Color CurrentOutline => _effectTimer < _flashDuration ? _flashOutline : ParisMath.Lerp(_startOutline, _endOutline, Progress);
        /// <summary>
        /// Quintic ease-in: the size barely changes at first and moves most near the end of the
        /// scale phase.
        /// </summary>
        public float CurrentScale => Easing.EaseIn((double)_startScale, (double)_endScale, (double)ScaleProgress, EasingType.Quintic);
        public void Add(FloatTextControl control)
        {
            FloatTextControls.Add(control);
        }
        public void Add(MenuTextControl control)
        {
            MenuTextControls.Add(control);
        }
        public void Add(MenuTitleHeader control)
        {
            MenuTitleHeaders.Add(control);
        }
        /// <summary>
        /// Restores defaults without pushing them to the controls and without changing the scale
        /// bias.
        /// </summary>
        public void Reset()
        {
            _effectTimer = 0f;
            _effectDuration = 0f;
            _flashColor = Color.White;
            _flashOutline = Color.Black;
            _flashDuration = 0f;
            _startColor = Color.White;
            _startOutline = Color.Black;
            _endColor = Color.White;
            _endOutline = Color.Black;
            _startScale = 1f;
            _endScale = 1f;
        }
        public void Start(float duration, Color flashColor, Color flashOutline, float flashDuration, Color startColor, Color startOutline, float startScale, Color endColor, Color endOutline, float endScale)
        {
            _effectTimer = 0f;
            _effectDuration = duration;
            _flashColor = flashColor;
            _flashOutline = flashOutline;
            _flashDuration = flashDuration;
            _startColor = startColor;
            _startOutline = startOutline;
            _endColor = endColor;
            _endOutline = endOutline;
            _startScale = startScale;
            _endScale = endScale;
        }

        public void Stop()
        {
            // Zeroing the duration makes Progress and ScaleProgress read 1, so the end scale is
            // applied to the controls at once.
            _effectTimer = _effectDuration = 0f;
            ApplyEffectProgress();
        }

        public void Tick(float deltaTime)
        {
            if (IsFinished)
            {
                return;
            }
            // The last tick may step past the duration; Progress clamps at 1, so it settles on the
            // end values.
            _effectTimer += deltaTime;
            ApplyEffectProgress();
        }

        private void ApplyEffectProgress()
        {
            Color color = CurrentColor;
            Color outline = CurrentOutline;
            float scale = CurrentScale;
            foreach (var control in FloatTextControls)
            {
                control.TextColor = color;
                control.OutlineColor = outline;
                control.Scale = scale;
            }
            foreach (var control in MenuTextControls)
            {
                control.TextColor = color;
                control.OutlineColor = outline;
                control.Scale = scale;
            }
            foreach (var control in MenuTitleHeaders)
            {
                control.Scale = scale;
            }
        }
    }

}
