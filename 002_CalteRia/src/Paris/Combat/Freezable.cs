using System.Linq;
using System.Runtime.CompilerServices;

using CalteRia;
using CalteRia.GameObject;
using CalteRia.Physic;
using Syriren.Combat;

namespace Paris.Combat
{
    /// <summary>
    /// Manages freeze state for an animated game object, supporting timed freezes, pausing, and suspension of displacement.
    /// </summary>
    public class Freezable : IFreezable
    {
        /// <summary>
        /// The ignore window is twice the freeze length. Example: after a 0.1 s freeze, non-forced
        /// freezes are refused for 0.2 s from its start, which is 0.1 s after it ends.
        /// </summary>
        private const float FREEZE_IGNORE_DURATION_FACTOR = 2.0f;
        private float _freezeTimer = 0.0f;
        private float _ignoreTimer = 0.0f;
        private AnimatedGameObject _owner = null;
        private RigidBody _ownerBody = null;
        private bool _waitingForFreezableFrame = false;
        public bool DebugMode = false;

        /// <summary>
        /// Gets a value indicating whether the resource is currently frozen.
        /// </summary>
        public bool IsFrozen { get => (_freezeTimer > 0.0f); }

        /// <summary>
        /// Gets a value indicating whether this object wants to replicate its state.
        /// If the freeze flag from replication has not consumed, will return true.
        /// </summary>
        public bool WantsReplication { get; private set; }

        /// <summary>
        /// Initializes a new instance of the Freezable class.
        /// </summary>
        public Freezable()
        {
        }

        /// <summary>
        /// Configures the instance with the specified owner and body components, enabling freeze functionality for the associated game object and rigid body.
        /// </summary>
        /// <param name="owner">The animated game object that will be managed and made freezable. Cannot be null.</param>
        /// <param name="ownerBody">The rigid body component associated with the owner object, used for physics interactions.</param>
        public void Setup(AnimatedGameObject owner, RigidBody ownerBody)
        {
            _owner = owner;
            _ownerBody = ownerBody;
        }

        /// <summary>
        /// Resets timers and freeze state.
        /// </summary>
        public void Reset()
        {
            StopFreeze();
            _ignoreTimer = 0.0f;
        }

        /// <summary>
        /// Arms freeze for a specified duration and ignore window.
        /// The actual pause may wait until a Freezable frame.
        /// </summary>
        /// <param name="duration">The freeze duration in seconds.</param>
        /// <param name="forced">If set to <c>true</c> forces the freeze even when the ignore timer is active.</param>
        /// <returns>True if the freeze was applied; otherwise false.</returns>
        public bool StartFreeze(float duration, bool forced = false)
        {
            // The cheat scales the duration before the timers are set, so the ignore window scales
            // with it. Values outside 1 to 4 leave the duration unchanged.
            switch (CheatManager.Singleton.GetValue(Syriren.Cheats.FreezeMultiplier))
            {
                case (int)Syriren.FreezeMultiplierCheatValues.Normal:
                    break;

                case (int)Syriren.FreezeMultiplierCheatValues.Double:
                    duration *= 2.0f;
                    break;

                case (int)Syriren.FreezeMultiplierCheatValues.Triple:
                    duration *= 3.0f;
                    break;

                case (int)Syriren.FreezeMultiplierCheatValues.FiveTimes:
                    duration *= 5.0f;
                    break;

                case (int)Syriren.FreezeMultiplierCheatValues.TenTimes:
                    duration *= 10.0f;
                    break;
            }

            // A refused freeze leaves any freeze already running untouched.
            if (_ignoreTimer > 0.0f && !forced)
            {
                return false;
            }

            // A forced freeze replaces the remaining time rather than adding to it.
            _freezeTimer = duration;
            _ignoreTimer = duration * FREEZE_IGNORE_DURATION_FACTOR;

            // When the animator only freezes on allowed frames, the pause is deferred while the
            // timer already runs. The visible pause can therefore be shorter, or skipped if no
            // freezable frame arrives before the timer expires.
            if (_owner.Animator.FreezeOnAllowedFrames && !_owner.Animator.CurrentFrame.Freezable)
            {
                _waitingForFreezableFrame = true;
            }
            else
            {
                _owner.Paused = true;
            }

            // Displacement stops right away, even while the pause is still waiting for a freezable
            // frame.
            if (_ownerBody != null)
                _ownerBody.Displacement.Enabled = false;

            return true;
        }

        /// <summary>
        /// Advances freeze timers and applies delayed pause when Freezable frames are required.
        /// </summary>
        /// <param name="deltaTime">The time elapsed since the last update, in seconds.</param>
        public void Tick(float deltaTime)
        {
            if (IsFrozen)
            {
                _freezeTimer -= deltaTime;

                // StopFreeze always unpauses the owner and re-enables displacement.
                if (_freezeTimer <= 0.0f)
                {
                    // stop freeze
                    StopFreeze();
                }
            }

            // The ignore window keeps counting down on its own after the freeze has ended.
            if (_ignoreTimer > 0.0f)
                _ignoreTimer -= deltaTime;

            if (_waitingForFreezableFrame)
            {
                // freeze when a "freezable" animation frame is encountered
                if (_owner.Animator.CurrentFrame.Freezable || !_owner.Animator.FreezeOnAllowedFrames)
                {
                    _owner.Paused = true;

                    _waitingForFreezableFrame = false;
                }
            }
        }

        /// <summary>
        /// Stops (ends) the freeze.
        /// </summary>
        public void StopFreeze()
        {
            _freezeTimer = 0.0f;
            _waitingForFreezableFrame = false;
            _owner.Paused = false;
            if (_ownerBody != null)
                _ownerBody.Displacement.Enabled = true;

            // Every stop flags replication when the owner can replicate, including the stop done
            // by Reset. OnReplicationDone clears the flag.
            WantsReplication = _owner.CanReplicate;
        }

        /// <summary>
        /// Called when replication has occurred.
        /// Will clear the WantsReplication flag for a single cycle.
        /// </summary>
        public void OnReplicationDone()
        {
            WantsReplication = false;
        }
    }
}
