/*
 * Box control that can blink and, when its parent is a DialogControl, follows that dialog's text
 * cursor. Reset captures the parent and restarts the cursor visible. Tick runs the blink timer
 * and, while the dialog plays, moves the box to the cursor position plus Offset. Render skips
 * drawing during the off phase.
 */
using Microsoft.Xna.Framework;
using CalteRia.Graphics;
using CalteRia.DialogSystem;

namespace CalteRia.Menu.Control
{
    public class CursorControl : ColoredBoxControl
    {
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("The amount of time the cursor blinks on (visible)")]
        public float BlinkTimeOn { get; set; } = 0.0f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("The amount of time the cursor blinks off (invisible)")]
        public float BlinkTimeOff { get; set; } = 0.0f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Offset position to parent's current cursor position")]
        public Vector2 Offset { get; set; } = Vector2.Zero;

        float _blinkTimer = 0.0f;
        bool _doRender = true;
        DialogControl _parentDialog = null;

        public override void Reset()
        {
            base.Reset();

            _blinkTimer = 0.0f;
            _doRender = true;
            // The parent is read only here, so a parent assigned after Reset is not picked up
            // until the next Reset.
            _parentDialog = Parent is DialogControl ? (DialogControl)Parent : null;
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            // Blinking needs both durations above zero; otherwise the cursor stays visible. The
            // timer starts at 0, so the first tick hides the cursor. With off at 0.25, the timer
            // becomes 0.25 minus the overshoot; adding instead of assigning keeps the period
            // steady across uneven frames.
            if (BlinkTimeOn > 0.0f && BlinkTimeOff > 0.0f)
            {
                _blinkTimer -= deltaTime;
                if (_blinkTimer <= 0.0f)
                {
                    if (_doRender)
                    {
                        _doRender = false;
                        _blinkTimer += BlinkTimeOff;
                    }
                    else
                    {
                        _doRender = true;
                        _blinkTimer += BlinkTimeOn;
                    }
                }
            }

            if (_parentDialog != null && _parentDialog.Dlg.IsPlaying)
            {
                // Follows the cursor only while the dialog is playing; otherwise the last position
                // is kept.
                Position2D = _parentDialog.Dlg.CursorPosition + Offset;
            }
        }

        public override void Render()
        {
            if (_doRender)
                base.Render();
        }
    }
}
