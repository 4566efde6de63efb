/*
 * Runs a pickup box that opens when a living player comes near, then shows a steam overlay that
 * fades out by blinking. All of the logic runs in the idle state's Tick step and moves through
 * three phases: waiting for a player, playing the opening animation, and opened. StartOpening
 * begins the opening phase, IsOpeningFinished checks for its end, and FinishOpening switches to
 * the opened phase. The steam is a second animated object that shares this box's animation set and
 * position. Visibility changes on the box are passed on to the steam, so both appear and disappear
 * on screen together.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using static CalteRia.GameObjectAttributes;
using CalteRia.Graphics.Animations;
using CalteRia.GameObject;
using CalteRia.Scene;
using Paris.System.FSM;
using System.ComponentModel;

namespace Paris.Game.Actor
{
    public class BoxPickup : Pickup
    {
        /// <summary>
        /// After opening finishes, the steam stays fully shown for 15 seconds, then blinks for 0.5
        /// seconds in 0.05-second on and off steps, and is then hidden.
        /// </summary>
        protected const float STEAM_VISIBLE_DURATION = 15f;
        protected const float STEAM_BLINK_DURATION = 0.5f;
        protected const float STEAM_BLINK_INTERVAL = 0.05f;

        /// <summary>
        /// Overlay drawn over the box. It only ticks and renders while it is Visible.
        /// </summary>
        protected AnimatedObject2d _steamAnim = new AnimatedObject2d();

        [GameObjectAttributes(PropertyScope.All)]
        [Category("Animation")]
        [Description("Opened loop animation.")]
        public AnimationID UnopenedIdleAnim { get; set; } = new AnimationID("Idle");

        [GameObjectAttributes(PropertyScope.All)]
        [Category("Animation")]
        [Description("Opened loop animation.")]
        public AnimationID OpenedIdleAnim { get; set; } = new AnimationID("Loop");
        
        [GameObjectAttributes(PropertyScope.All)]
        [Category("Animation")]
        [Description("Opened loop animation.")]
        public AnimationID OpenedIdleSteamAnim { get; set; } = new AnimationID("LoopSteam");

        [GameObjectAttributes(PropertyScope.All)]
        [Category("Animation")]
        [Description("Box opening animation.")]
        public AnimationID OpeningAnim { get; set; } = new AnimationID("Open");

        [GameObjectAttributes(PropertyScope.All)]
        [Category("Animation")]
        [Description("Box opening steam animation.")]
        public AnimationID OpeningSteamAnim { get; set; } = new AnimationID("StartSteam");

        [GameObjectAttributes(PropertyScope.All)]
        [Category("Class")]
        [Description("Radius required before opening the box.")]
        public float OpenBoxDetectionRadius { get; set; } = 88f;

        /// <summary>
        /// With neither flag set the box is waiting for a player; _isOpening means the opening
        /// animation is playing; _isOpened means it is open. _timeOpened counts seconds since the
        /// box finished opening.
        /// </summary>
        protected bool _isOpening;
        protected bool _isOpened;
        protected float _timeOpened;
        protected bool _steamActive;

        /// <summary>
        /// The setter passes the on-screen flag to the steam, so screen culling hides both
        /// together.
        /// </summary>
        public override bool IsVisibleOnScreen
        {
            get => base.IsVisibleOnScreen;

            protected set
            {
                base.IsVisibleOnScreen = value;
                _steamAnim.IsVisibleOnScreen = value;
            }
        }

        public override void Init()
        {
            base.Init();

            // The steam loads the same animation set because its IDs (OpeningSteamAnim,
            // OpenedIdleSteamAnim) are resolved against this box's Animator.
            _steamAnim.AnimationSetPath = this.AnimationSet;
            _steamAnim.Init();

            // Binds every ID to this object's Animator so that IsValid and GetAnimID refer to it.
            UnopenedIdleAnim.Source = Animator;
            OpenedIdleAnim.Source = Animator;
            OpenedIdleSteamAnim.Source = Animator;
            OpeningAnim.Source = Animator;
            OpeningSteamAnim.Source = Animator;
        }

        public override void Reset()
        {
            base.Reset();

            _steamAnim.Reset();
            // After a reset the steam stays stopped. Only FinishOpening shows it again.
            _steamAnim.Stop();

            if (UnopenedIdleAnim.IsValid)
                Animator.CurrentAnimationID = UnopenedIdleAnim.GetAnimID();

            _isOpening = false;
            _isOpened = false;
            _timeOpened = 0f;
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            // The steam advances only while visible, so its animation holds still during the
            // hidden half of each blink.
            if (_steamAnim.Visible)
                _steamAnim.Tick(deltaTime);
        }

        public override void Render()
        {
            base.Render();

            if (_steamAnim.Visible)
            {
                // The steam is moved to the box every frame and drawn at the box's render
                // priority.
                _steamAnim.SetPosition(Position);
                _steamAnim.Render(GetRenderPriority());
            }
        }

        protected virtual void StartOpening()
        {
            _isOpening = true;
            // Clears the timer so the steam schedule is counted from this opening.
            _timeOpened = 0f;

            if (OpeningAnim.IsValid)
                Animator.CurrentAnimationID = OpeningAnim.GetAnimID();
        }

        protected virtual bool IsOpeningFinished()
        {
            // With no valid opening animation this returns true at once, and the box becomes
            // opened on the next Tick. Otherwise it waits until the Animator is on the opening
            // animation and reports Finished. The && binds before the ||.
            return !OpeningAnim.IsValid || Animator.CurrentAnimationID == OpeningAnim.GetAnimID() && Animator.Finished;
        }

        protected virtual void FinishOpening()
        {
            _isOpened = true;
            _isOpening = false;

            if (OpenedIdleAnim.IsValid)
                Animator.CurrentAnimationID = OpenedIdleAnim.GetAnimID();

            // If no start-steam animation is valid, no steam is shown.
            if (OpeningSteamAnim.IsValid)
            {
                _steamAnim.CurrentAnimationID = OpeningSteamAnim.GetAnimID();
                _steamAnim.Visible = true;
                _steamActive = true;
            }
        }

        protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateIdle(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    if (UnopenedIdleAnim.IsValid)
                        Animator.CurrentAnimationID = UnopenedIdleAnim.GetAnimID();

                    _steamAnim.Visible = false;
                    _isOpening = false;
                    _isOpened = false;
                    _timeOpened = 0f;

                    break;

                case FSM.StateStep.Tick:
                    if (_isOpened)
                    {
                        _timeOpened += deltaTime;

                        if (_steamActive)
                        {
                            // When the one-shot start-steam animation has finished, the steam
                            // switches to the looping steam. If no loop animation is valid, the
                            // start-steam animation stays.
                            if (_steamAnim.CurrentAnimationID == OpeningSteamAnim.GetAnimID() && OpenedIdleSteamAnim.IsValid)
                            {
                                if (_steamAnim.Finished)
                                    _steamAnim.CurrentAnimationID = OpenedIdleSteamAnim.GetAnimID();
                            }

                            // Example: at 15.5 seconds or later the steam is hidden. Clearing
                            // _steamActive also stops this whole block from running again.
                            if (_timeOpened >= STEAM_VISIBLE_DURATION + STEAM_BLINK_DURATION)
                            {
                                _steamAnim.Visible = false;
                                _steamActive = false;
                            }
                            else if (_timeOpened >= STEAM_VISIBLE_DURATION)
                            {
                                // Blink worked example: at t=15.02 the value 0.02 % 0.1 is below
                                // 0.05, so the steam is hidden; at t=15.07 the value is 0.07, so
                                // it is shown. The steam alternates every 0.05 seconds.
                                _steamAnim.Visible = (_timeOpened - STEAM_VISIBLE_DURATION) % (STEAM_BLINK_INTERVAL * 2f) >= STEAM_BLINK_INTERVAL;
                            }
                        }
                    }
                    else if (_isOpening)
                    {
                        if (IsOpeningFinished())
                            FinishOpening();
                    }
                    else if (!_isOpened && !_isOpening)
                    {
                        // Checks every player in the active scene. The cast assumes each IPlayer
                        // is a Player and throws otherwise. Comparing squared distances avoids a
                        // square root: the default radius of 88 becomes 7744.
                        foreach (IPlayer p in Scene2d.Active.Players.Values)
                        {
                            Player player = (Player)p;

                            if (player.Active && !player.IsDead && 
                                (Vector3.DistanceSquared(player.Position, Position) <= OpenBoxDetectionRadius * OpenBoxDetectionRadius))
                            {
                                // The box opens only if it cannot move vertically or has landed,
                                // so a box that is still in the air does not open.
                                if (BodyComponent.Displacement.MaxSpeed.Z == 0f || IsOnGround)
                                    StartOpening();
                            }
                        }
                    }

                    break;

                case FSM.StateStep.Destructor:
                    // Hides the steam when the box leaves the idle state.
                    _steamAnim.Visible = false;
                    break;
            }
        }
    }
}
