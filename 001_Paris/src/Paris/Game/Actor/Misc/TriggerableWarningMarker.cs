/*
 * Shows a warning animation on the HUD for a limited time when a Trigger3D fires on it or a camera
 * wave starts. Start chooses the display time and makes the warning visible; Tick plays the
 * animation and counts the time down, hiding it at zero; RenderHUD draws it at the marker's screen
 * position while visible. Reset, also called when focus is lost, hides it again outside the
 * editor.
 */
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Gameplay;
using CalteRia;
using CalteRia.Scene;
using Microsoft.Xna.Framework;
using CalteRia.Messaging;
using CalteRia.Context;
using CalteRia.System;
using Paris.Game.Actor;
using Paris.Game.Data;
using CalteRia.System.Attributes;
using System.ComponentModel;

namespace Paris.Game.Actor.Misc
{
    [DirectInstanceAttribute]
    public class TriggerableWarningMarker : GameObject2d, CalteRia.Gameplay.ITrigger3DListener
    {
        /// <summary>
        /// The warning sprite owned by this marker; the chosen animation and the marker's screen
        /// visibility are forwarded to it.
        /// </summary>
        private AnimatedObject2d _warning = new AnimatedObject2d();
        private AnimationID _animation = new AnimationID();
        private float _localTimer;
        
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category("Instance"), Description("Animation to play")]
        public AnimationID CurrentAnimation { 
            get 
            { 
                return _animation; 
            } 
            set 
            { 
                _animation = value;
                // Setting the animation also switches the warning sprite to it at once, not only
                // on the next Start.
                _warning.CurrentAnimationID = _animation.GetAnimID();
            }
        }
        
        /// <summary>
        /// Any value of 0 or below falls back to the animation's own length.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category("Instance"), Description("Animation duration. 0 will use animation duration")]
        public float Duration { get; set; }

        public override bool IsVisibleOnScreen { 
            get => base.IsVisibleOnScreen; 
            protected set 
            {
                base.IsVisibleOnScreen = value;
                _warning.IsVisibleOnScreen = value; 
            }
        }

        public void OnTriggerSetup(CalteRia.Gameplay.Trigger3D trigger) { }

        public void OnTriggered(CalteRia.Gameplay.Trigger3D trigger, GameObject2d activator)
        {
            Start();
        }

        public override void Init()
        {
            base.Init();

            // Loads the fixed HUD warning animation set, then makes the sprite the Source of the
            // AnimationID used for every lookup.
            _warning.AnimationSetPath = @"2d\Animations\HUD\Warning\Warning";
            _warning.Init();

            _animation.Source = _warning;

        }

        public override Rectangle GetSelectionZone()
        {
            Rectangle zone = _warning.GetCurrentFrameRect(true);
            // A frame 2 wide or less is widened to 10 by 10 so the marker still has something to
            // select.
            if (zone.Width <= 2)
            {
                zone.Width = 10;
                zone.Height = 10;
            }
            return zone;
        }

        public override void Reset()
        {
            base.Reset();

            // In the editor visibility is left alone; in play the warning starts hidden until
            // Start.
            if (!ContextManager.Singleton.EditorMode)
            {
                _warning.Visible = false;
            }

            _localTimer = 0;
        }

        public override void LoseFocus()
        {
            base.LoseFocus();

            // Losing focus cancels a running warning by resetting.
            Reset();
        }

        private void Start()
        {
            // Example: Duration 2 shows the warning for two seconds, Duration 0 uses the
            // animation's length; calling Start on a visible warning refills the timer.
            if (Duration > 0)
                _localTimer = Duration;
            else
                _localTimer = _warning.GetAnimationDuration(_animation.GetAnimID());

            _warning.Visible = true;
            _warning.CurrentAnimationID = _animation.GetAnimID();
        }

        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);

            GameMessageType gameMessage = (GameMessageType)messageType;
            switch (gameMessage)
            {
                case GameMessageType.CameraTriggerWaveStart:
                    Start();
                    break;
            }
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            // The timer only runs while the warning is visible.
            if (_warning.Visible)
            {
                _warning.Tick(deltaTime);
                _localTimer -= deltaTime;

                if (_localTimer <= 0)
                {
                    _warning.Visible = false;
                }
            }
        }

        public override void RenderEditor()
        {
            base.RenderEditor();

            // The editor always draws the warning at the world position, visible or not.
            _warning.SetPosition(Position);
            _warning.Render();            
        }

        public override void RenderHUD()
        {
            base.RenderHUD();

            if (_warning.Visible)
            {
                // In play it is drawn at screen position on the HUD, and only while visible.
                _warning.SetPosition(GetScreenPosition());
                _warning.Render();
            }
        }
    }
}
