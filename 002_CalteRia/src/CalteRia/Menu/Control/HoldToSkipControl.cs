/*
 * Shows a "hold to skip" prompt with a fill gauge. Triggered becomes true once the hold timer
 * reaches HELD_TIME. Tick reads only the local host player's input: holding fills the timer,
 * releasing drains it at the same rate, and any activity keeps the prompt visible for 2 seconds.
 * Render draws the prompt and a three-layer gauge at a fixed screen position. Reset clears both
 * timers.
 */
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Graphics.Font;
using CalteRia.Menu.Control;
using CalteRia.System;
using CalteRia.System.Localisation;
using System;
using System.Text;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using CalteRia.System.Networking;
using Paris;

namespace CalteRia.Menu.Control
{
    public class HoldToSkipControl : MenuObject
    {
        private float _renderTimer = 0f;
        private float _heldTimer = 0f;
        private readonly static LocID SKIP_TEXT = new("mnuHoldToSkip");
        private readonly static LocID SKIP_TEXT_TOUCH = new("mnuHoldToSkipTouch");
        private readonly static FontID SKIP_FONT = new("NutshellNewsOutline");
        private readonly static Color SKIP_OUTLINE = new(0, 80, 208);

        private readonly static Color GUAGE_OUTLINE = new(0, 0, 0);
        private readonly static Color GUAGE_FILL = new(255, 251, 63);
        private readonly static Color GUAGE_NOTFILLED = new(30, 42, 89);

        private const int GUAGE_HEIGHT = 5;
        private int _guageWidth = 22;
        private Vector2 _guageOffset = new(8f, -6f);
        private const int GUAGE_EXTRA_X_PADDING = 2;

        private const float HELD_TIME = 1f;//in seconds
        /// <summary>
        /// Tick caps the timer at HELD_TIME, so Triggered stays true while the input is held and
        /// turns false again once draining begins.
        /// </summary>
        public bool Triggered { get => _heldTimer >= HELD_TIME; }

        public override void Reset()
        {
            base.Reset();
            _heldTimer = 0f;
            _renderTimer = 0f;
        }
        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            var hostPlayer = PlayerManager.Singleton.LocalHostPlayer;
            // When there is no local host player, or this instance is not the network host, the
            // timer is zeroed. This means only the host's input can trigger the skip.
            if (hostPlayer != null && NetworkManagerBase.Singleton.IsHost)
            {
                // The controller is switched to the "Menu" input set on every tick before any menu
                // actions are queried.
                hostPlayer.Controller.ActiveSet = "Menu";
                if (hostPlayer.Controller.GetControllerType()== Paris.System.Input.ParisInputType.Touch)
                {
                    bool touching = Paris.System.Input.InputManagerBase.Singleton.IsTouchingScreen();
                    if (!touching)
                    {
                        // Both timers drain only while they are above zero, so they can dip by at
                        // most one tick's deltaTime below zero. Render's ratio > 0 check keeps a
                        // negative value from drawing any fill.
                        if (_renderTimer > 0f) _renderTimer -= deltaTime;
                        if (_heldTimer > 0f) _heldTimer -= deltaTime;
                    }
                    else _renderTimer = 2f;

                    if (touching)
                    {
                        _heldTimer += deltaTime;
                        if (_heldTimer > HELD_TIME) _heldTimer = HELD_TIME;
                    }
                }
                else
                {
                    bool pressing = Paris.System.Input.InputManagerBase.Singleton.IsPressingSomething(
                        hostPlayer.Controller.GetControllerType(), hostPlayer.Controller.InputHandle);
                    if (!pressing)
                    {
                        if (_renderTimer > 0f) _renderTimer -= deltaTime;
                        if (_heldTimer > 0f) _heldTimer -= deltaTime;
                    }
                    else _renderTimer = 2f;

                    // Pausing with Y and LB together in the same tick sets the timer straight to 1
                    // (HELD_TIME), which triggers the skip at once.
                    if (hostPlayer.Controller.IsTriggered(hostPlayer.Controller.MenuPause) &&
                            hostPlayer.Controller.IsTriggered(hostPlayer.Controller.MenuActionY) &&
                                hostPlayer.Controller.IsTriggered(hostPlayer.Controller.MenuActionLB))
                        _heldTimer = 1;
                    // On non-touch input, the gauge fills only while the menu pause action reports
                    // triggered. Any other pressed input merely stops the drain above.
                    if (hostPlayer.Controller.IsTriggered(hostPlayer.Controller.MenuPause))
                    {
                        if (hostPlayer.Controller.IsTriggered(hostPlayer.Controller.MenuPause) ||
                                hostPlayer.Controller.IsTriggered(hostPlayer.Controller.MenuAccept))
                        {
                            _heldTimer += deltaTime;
                            if (_heldTimer > HELD_TIME) _heldTimer = HELD_TIME;
                        }
                    }
                }
            }
            else
                _heldTimer = 0f;
        }

        public override void Render()
        {
            base.Render();
            // The prompt is always drawn in editor mode so it can be positioned even without
            // input.
            if (_renderTimer > 0f || ContextManager.Singleton.EditorMode)
            {
                var renderer = Renderer.Singleton;
                var pos = new Vector2(440, 260);
                var hostPlayer = PlayerManager.Singleton.LocalHostPlayer;
                // The touch or standard prompt text is chosen by the host's controller type and
                // uppercased. It is right-aligned so that it ends at pos, leaving the gauge to its
                // right.
                renderer.DrawTextAligned(SKIP_FONT.GetFontIndex(), pos, ((hostPlayer!=null && hostPlayer.Controller.GetControllerType() == Paris.System.Input.ParisInputType.Touch) ? SKIP_TEXT_TOUCH : SKIP_TEXT).GetString().ToUpper(),
                    Color.White, SKIP_OUTLINE, Renderer.Alignment.Right);

                float ratio = _heldTimer / HELD_TIME;
                Rectangle gauge = new Rectangle((int)(pos.X + _guageOffset.X), (int)(pos.Y + _guageOffset.Y), _guageWidth, GUAGE_HEIGHT);
                renderer.DrawBox(gauge, GUAGE_OUTLINE, 0f);
                // Shrinking by one pixel on each side leaves a 1 px black border. The 22x5 outline
                // becomes a 20x3 unfilled area.
                gauge = ParisMath.InflateExt(gauge, -1, -1);
                renderer.DrawBox(gauge, GUAGE_NOTFILLED, 0f);
                if (ratio > 0f)
                {
                    // The fill width is rounded up, so any positive progress shows at least 1 px.
                    // For example, ratio 0.5 gives 10 of the 20 inner pixels.
                    gauge.Width = (int)Math.Ceiling(gauge.Width * ratio);
                    renderer.DrawBox(gauge, GUAGE_FILL, 0f);
                }
            }
        }
    }
}
