/*
 * Plays scripted input for a bot during a how-to-play sequence. A caller queues one step at a
 * time: PrepareInput presses named actions after a delay and holds them for a set time, while
 * PrepareMovement steers the analog stick toward a target after a delay until the bot is within a
 * stopping distance. Tick advances the step's timers and keeps pressed and just-pressed flags. The
 * IsTriggered, IsJustTriggered and GetDirection overrides answer from those flags only while the
 * step is unfinished. Finished tells the caller when it can queue the next step, and the first
 * MenuAccept query reports one press so the bot can join.
 */
using CalteRia;
using CalteRia.Controller;
using CalteRia.GameObject;
using CalteRia.System;
using Paris.Game.Actor;
using Paris.System.Input;
using Paris.System.Utilities;
using System;
using Microsoft.Xna.Framework;

namespace Paris.Game.Controller
{
    public class HowToPlayPlayerController : GamePlayerController
    {
        /// <summary>
        /// Set by the first MenuAccept query; Reset clears it so the bot can join again.
        /// </summary>
        private bool _initialized = false;

        // Input preparation
        private bool _finished;
        private string[] _playerActions;
        private float _delayTimer;
        private float _delayDuration;
        private float _holdTimer;
        private float _holdDuration;
        private bool _justPressed;
        private bool _isPressed;
        private bool _wasPressed;

        // Find ways to cancel or finish it
        private GameObject2d _movementTarget; // We stop the bot if they are close to the target
        private float _movementStoppingDistance; // distance threshold

        public Player Owner { get; set; }
        public int HowToPlayerIndex { get; set; }
        public bool Finished { get { return _finished; } }

        public HowToPlayPlayerController() : base()
        {
        }

        public override void Reset()
        {
            base.Reset();

            // reset the input preparation process
            ClearInput();

            _initialized = false;
        }

        public void ClearInput()
        {
            // Marks the step finished and forgets its actions and target, so every query returns
            // false or zero until another step is prepared.
            _finished = true;
            _playerActions = null;
            _delayTimer = 0;
            _delayDuration = 0;
            _holdTimer = 0;
            _holdDuration = 0;
            _justPressed = false;
            _isPressed = false;
            _wasPressed = false;
            _movementTarget = null;
        }

        /// <summary>
        /// A movement step has no action names, so only the analog direction responds. A stopping
        /// distance of zero or below never ends it by distance. With no Owner, Tick takes the hold
        /// branch, and since the hold is zero the step ends on the tick its delay elapses.
        /// </summary>
        public void PrepareMovement(GameObject2d target, float delay, float stoppingDistance)
        {
            ClearInput();

            _finished = false;
            _delayDuration = delay;
            _movementTarget = target;
            _movementStoppingDistance = stoppingDistance;
        }

        // actions is a string separated by + for simultaneous actions. For example, "up+left"
        // delay is the waiting time before the action(s) will be simulated
        // holdDuration is how long the action(s) will last after its pressed
        public void PrepareInput(string actions, float delay, float holdDuration)
        {
            ClearInput();

            _finished = false;
            // Each part must equal an action ID exactly, including the direction actions' IDs used
            // by GetDirection.
            _playerActions = actions.Split('+');
            _delayDuration = delay;
            _holdDuration = holdDuration;
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            if (_finished == false)
            {
                // The press starts on the tick the delay is reached, and that tick's deltaTime
                // also counts toward the hold. With delay 0.5, hold 0.5 and ticks of 0.25, the
                // press begins on the second tick and ends on the third.
                _delayTimer += deltaTime;

                if (_delayTimer >= _delayDuration)
                {
                    _isPressed = true;
                    if (_movementTarget != null && Owner != null)
                    {
                        // Find out if movemet is finished
                        if (_movementStoppingDistance > 0 && Vector2.DistanceSquared(_movementTarget.Position2D, Owner.Position2D) <= _movementStoppingDistance * _movementStoppingDistance)
                        {
                            _finished = true;
                        }
                    }
                    else
                    {
                        _holdTimer += deltaTime;
                        if (_holdTimer >= _holdDuration)
                        {
                            _finished = true;
                            _isPressed = false;
                        }
                    }
                }
            }

            // Edge detection: _justPressed is true only on the tick the press starts, so it must
            // be computed after the timers above.
            _justPressed = (_wasPressed == false && _isPressed == true);
            _wasPressed = _isPressed;
        }

        public override bool IsJustTriggered(InputActionID action)
        {
            // Answers the join query once, before any scripted action. Later MenuAccept queries
            // only match if MenuAccept is one of the prepared actions.
            if (_initialized == false && action.ID == "MenuAccept")
            {
                _initialized = true;
                return true;
            }

            if (_playerActions != null)
            {
                foreach (string actionS in _playerActions)
                {
                    // All listed actions share one press state, so simultaneous actions start and
                    // stop together.
                    if (_finished == false && action.ID == actionS)
                    {
                        return _justPressed;
                    }
                }
            }

            return false;
        }

        public override bool IsTriggered(InputActionID action)
        {
            if (_playerActions != null)
            {
                foreach (string actionS in _playerActions)
                {
                    if (_finished == false && action.ID == actionS)
                    {
                        return _isPressed;
                    }
                }
            }

            return false;
        }

        public override Vector2 GetDirection(bool justPressed)
        {
            Vector2 direction = Vector2.Zero;

            // Unlike the base class, both actions are used without null checks, so Reset must have
            // run first.
            direction += GetDirection(MovementAnalog, justPressed);
            direction += GetDirection(MovementDigital, justPressed);

            return direction;
        }

        public override Vector2 GetDirection(InputDirectionActionID inputId, bool justPressed, bool shouldGetMouseDelta = false)
        {
            Vector2 direction = Vector2.Zero;
            if (_finished == false)
            {
                // Only the analog stick follows the target. The digital stick takes the
                // action-based branch, which answers zero during a movement step because that step
                // has no action names.
                if (_movementTarget != null && inputId == MovementAnalog)
                {
                    if (_isPressed)
                    {
                        // We are seeking movement and it's time
                        // Find out the direction we have to go
                        direction = ParisMath.NormalizedOrZero(_movementTarget.Position2D - Owner.Position2D);

                        // Inverse Y for input of move
                        direction.Y = -direction.Y; 
                    }
                }
                else
                {
                    // Handle horizontal axis
                    if (justPressed)
                    {
                        // When both are listed, Left wins over Right and Down wins over Up. The
                        // digital directions come from the step's action names matching the
                        // direction action IDs.
                        if (IsJustTriggered(inputId.Action.Left))
                        {
                            direction -= Vector2.UnitX;
                        }
                        else if (IsJustTriggered(inputId.Action.Right))
                        {
                            direction += Vector2.UnitX;
                        }

                        // Handle vertical axis
                        if (IsJustTriggered(inputId.Action.Down))
                        {
                            direction -= Vector2.UnitY;
                        }
                        else if (IsJustTriggered(inputId.Action.Up))
                        {
                            direction += Vector2.UnitY;
                        }
                    }
                    else
                    {
                        // Handle horizontal axis
                        if (IsTriggered(inputId.Action.Left))
                        {
                            direction -= Vector2.UnitX;
                        }
                        else if (IsTriggered(inputId.Action.Right))
                        {
                            direction += Vector2.UnitX;
                        }

                        // Handle vertical axis
                        if (IsTriggered(inputId.Action.Down))
                        {
                            direction -= Vector2.UnitY;
                        }
                        else if (IsTriggered(inputId.Action.Up))
                        {
                            direction += Vector2.UnitY;
                        }
                    }
                }
            }

            return direction;
        }
    }
}
