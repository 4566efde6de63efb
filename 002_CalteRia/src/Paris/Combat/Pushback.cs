using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Damage;
using CalteRia.Game.Data;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Syriren.Combat;

namespace Paris.Combat
{
    /// <summary>
    /// Represents a pushback.
    /// </summary>
    public class Pushback : IPushback
    {
        /// <summary>
        /// Multiplier applied on the mirrored pushback.
        /// </summary>
        protected const float MIRRORED_PUSHBACK_IMPULSE_FACTOR = 1.0f;

        /// <summary>
        /// Duration of the deceleration override applied during pushback effects.
        /// </summary>
        protected const float PUSHBACK_OVERRIDE_DECEL_DURATION = 0.15f;

        /// <summary>
        /// Gets a value indicating whether the pushback was mirrored.
        /// </summary>
        public bool WasPushbackMirrored { get => _isMirrored; }

        /// <summary>
        /// Gets or sets a value indicating whether the instance can be pushed back.
        /// </summary>
        public bool CanBePushedBack { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can be pushed back in a direction directly opposite to its motion.
        /// </summary>
        public bool CanPushbackBeMirrored { get; set; }

        /// <summary>
        /// Gets the object that can be pushed back.
        /// </summary>
        protected Actor2d _owner = null;
        /// <summary>
        /// Gets the direction.
        /// </summary>
        protected Vector3 _dir = Vector3.Zero;
        /// <summary>
        /// Gets the initial speed.
        /// </summary>
        protected Vector3 _initialSpeed = Vector3.Zero;
        /// <summary>
        /// Gets the impulse appliedPushback.
        /// </summary>
        protected Impulse _impulse = new Impulse();
        /// <summary>
        /// Gets the instigator.
        /// </summary>
        protected IPushback _instigator = null;
        /// <summary>
        /// Gets the last position.
        /// </summary>
        protected Vector3 _lastPosition = Vector3.Zero;
        /// <summary>
        /// Gets a boolean indicating whether the pushback is mirrored.
        /// </summary>
        protected bool _isMirrored = false;
        /// <summary>
        /// Gets a flag indicating whether to check for mirroring during the update process.
        /// </summary>.
        protected bool _checkForMirror = false;
        /// <summary>
        /// Gets a value indicating whether to wait for an additional frame before applying mirroring logic.
        /// </summary>
        protected bool _waitFrameForMirror = false;
        /// <summary>
        /// Gets a timer controlling the deceleration override duration applied during pushback effects. 
        /// When this value exceeds zero, the object's deceleration is temporarily overridden.
        /// </summary>
        protected float _decelOverrideTimer = 0f;
        /// <summary>
        /// This factor only scales the impulse in ApplyPushback. A mirrored pushback reuses the
        /// already scaled speed.
        /// </summary>
        protected float _speedFactor = 1f;

        /// <summary>
        /// Initializes a new instance of the Pushback class.
        /// </summary>
        public Pushback()
        {
            // By default an actor can be pushed and can have its pushback mirrored back onto it.
            CanBePushedBack = true;
            CanPushbackBeMirrored = true;
        }

        /// <summary>
        /// Setups the pushback component for a two-dimensional actor.
        /// </summary>
        /// <param name="owner">The two dimensional actor that will use this pushback. Cannot be null.</param>
        public void Setup(Actor2d owner, float speedFactor = 1f)
        {
            _owner = owner;
            _speedFactor = speedFactor;
        }

        /// <summary>
        ///  Resets the values.
        /// </summary>
        public void Reset()
        {
            _dir = Vector3.Zero;
            _initialSpeed = Vector3.Zero;
            // Reset does not clear an override deceleration that is already set on the owner's
            // body.
            _impulse = new Impulse();
            _instigator = null;
            _lastPosition = Vector3.Zero;
            _isMirrored = false;
            _checkForMirror = false;
            _waitFrameForMirror = false;
            _decelOverrideTimer = 0f;
        }

        /// <summary>
        /// Initializes the pushback effects using the specified attack result containing the pushback impulse and collision normal information.
        /// </summary>
        /// <param name="result">The attack result that provides the pushback impulse and collision normal. Cannot be null.</param>
        public virtual void InitializePushback(AttackResult result)
        {
            // The pushback direction is the collision normal from the attack result.
            InitializePushback(result.DamageInfo.PushbackImpulse, result.Normal);
        }

        /// <summary>
        /// Initialize the pushback immediately.
        /// </summary>
        /// <param name="normal"></param>
        public virtual void InitializePushback(Impulse impulse, Vector3 normal)
        {
            // This only records the direction and impulse; nothing moves until ApplyPushback. It
            // also cancels any pending mirror check, which stops a mirrored bounce from chaining
            // back again.
            _dir = normal;
            _impulse = impulse;
            _checkForMirror = false;
            _waitFrameForMirror = false;
        }

        /// <summary>
        /// Applies the pushback to the game object based on the specified instigator.
        /// </summary>
        /// <remarks>If the object is configured to not be pushed back, or if the pushback direction is
        /// zero, the method returns without applying any pushback. The resulting pushback vector combines the current
        /// velocity with the impulse in the pushback direction, clamped to force the object to reach its target speed
        /// value.</remarks>
        /// <param name="instigator">The object that causes the pushback, which may implement the IPushback interface to provide mirrored
        /// pushback behavior.</param>
        public void ApplyPushback(GameObject2d instigator)
        {
            // A zero direction means no pushback was initialized since the last Reset, or the
            // normal was zero.
            if (!CanBePushedBack || _dir == Vector3.Zero)
                return;

            Vector3 currSpeed = _owner.BodyComponent.Displacement.Speed;
            Vector3 newSpeed = _dir * _impulse.Speed * _speedFactor;
            // Per axis, a push along the current motion does not stack, while a push against it
            // adds. Example: current 2 and push 5 gives 5; current -3 and push 5 gives 2; current
            // 0 gives the push.
            Vector3 speedClamped = Vector3.Clamp(currSpeed + newSpeed, Vector3.Min(currSpeed, newSpeed), Vector3.Max(currSpeed, newSpeed)); // force pushback to reach the target speed value

            _owner.BodyComponent.Displacement.Speed = speedClamped;
            // Deceleration is overridden on all axes for 0.15 s. Tick clears the override when
            // that time runs out.
            _owner.BodyComponent.Displacement.OverrideDeceleration = _impulse.Deceleration * Vector3.One;
            _decelOverrideTimer = PUSHBACK_OVERRIDE_DECEL_DURATION;

            // Clearing first means a hit with no instigator cannot run a mirror check left over
            // from an earlier hit.
            _instigator = null;
            if (instigator != null)
            {
                // The speed is captured after the clamp, and a mirrored pushback sends this X
                // speed back to the instigator.
                _initialSpeed = _owner.BodyComponent.Displacement.Speed;
                // Only an instigator that implements IPushback can receive a mirrored pushback.
                _instigator = instigator is IPushback ? instigator as IPushback : null;

                _lastPosition = _owner.Position;
                _checkForMirror = (_instigator != null && _instigator.CanPushbackBeMirrored);
                // The mirror check skips the next Tick before it runs.
                _waitFrameForMirror = true;
            }
        }

        /// <summary>
        /// Tick method called when the simulation is updated.
        /// </summary>
        /// <param name="deltaTime"></param>
        public void Tick(float deltaTime)
        {
            //
            // smooth override deceleration
            //
            float lastDecelOverrideTimer = _decelOverrideTimer;
            // The timer keeps going below zero. The override is only cleared on the tick it
            // crosses zero, so an override set later without restarting the timer is kept.
            _decelOverrideTimer -= deltaTime;
            if ((lastDecelOverrideTimer > 0) && (_decelOverrideTimer <= 0))
            {
                _owner.BodyComponent.Displacement.OverrideDeceleration = null;
            }

            // While CanBePushedBack is false the mirror check is postponed, not dropped.
            if (_checkForMirror && (_instigator != null) && CanBePushedBack)
            {
                // only wait one frame (motion is computed one frame each two frames, so
                // the instigator position will update every two frames only)
                if (_waitFrameForMirror)
                {
                    _waitFrameForMirror = false;
                    return;
                }

                //
                // detect mirrored pushback, if the X direction is exactly opposed by its last collision contacts or its displacement speed
                // (example : back to a wall regardless of collision actually done)
                //
                if ((_dir.X != 0f && _owner.BodyComponent.PlayfieldCollision.X != 0f && Math.Sign(_dir.X) != Math.Sign(_owner.BodyComponent.PlayfieldCollision.X)) ||
                    (_dir.Y != 0f && _owner.BodyComponent.PlayfieldCollision.Y != 0f && Math.Sign(_dir.Y) != Math.Sign(_owner.BodyComponent.PlayfieldCollision.Y)) ||
                    (_dir.X != 0f && _owner.BodyComponent.CameraCollision.X != 0f && Math.Sign(_dir.X) != Math.Sign(_owner.BodyComponent.CameraCollision.X)) ||
                    (_owner.Scene != null && _owner.Scene.Is3D && _dir.Z != 0f && _owner.BodyComponent.PlayfieldCollision.Z != 0f && Math.Sign(_dir.Z) != Math.Sign(_owner.BodyComponent.PlayfieldCollision.Z)))
                {
                    // clear speed in this direction
                    _owner.BodyComponent.Displacement.Speed = new Vector3(0f, _owner.BodyComponent.Displacement.Speed.Y, _owner.BodyComponent.Displacement.Speed.Z);
                    // With X speed zeroed, the owner goes back to normal deceleration.
                    _owner.BodyComponent.Displacement.OverrideDeceleration = null;

                    // back applied to the other instigator
                    _instigator.InitializePushback(_impulse, -_dir);
                    // The instigator's X speed becomes minus this owner's captured X speed.
                    // Example: pushed at +4 into a wall gives the instigator -4. The instigator's
                    // own speed factor and clamp are not applied.
                    _instigator.ApplyMirroredPushback(_initialSpeed);
                }

                // only check once
                _checkForMirror = false;
            }

        }

        /// <summary>
        /// Applies a mirrored pushback to the associated object, initiating or updating the object's displacement accordingly.
        /// </summary>
        /// <remarks>This method should be called when a mirrored pushback effect is required. It applies
        /// the pushback in the opposite direction of the provided initial velocity.</remarks>
        /// <param name="initialSpeed">The initial velocity vector that determines the direction and magnitude of the mirrored pushback effect. The
        /// pushback is applied opposite to this vector.</param>
        public void ApplyMirroredPushback(Vector3 initialSpeed)
        {
            _isMirrored = true;
            // Only X is reversed. Y and Z keep their current speed.
            _owner.BodyComponent.Displacement.Speed = new Vector3(-initialSpeed.X * MIRRORED_PUSHBACK_IMPULSE_FACTOR, _owner.BodyComponent.Displacement.Speed.Y, _owner.BodyComponent.Displacement.Speed.Z);
            _owner.BodyComponent.Displacement.OverrideDeceleration = _impulse.Deceleration * Vector3.One;
            _decelOverrideTimer = PUSHBACK_OVERRIDE_DECEL_DURATION;
        }

        /// <summary>
        /// Resets the state of a mirrored pushback operation, clearing any transient effects and restoring default movement behavior.
        /// </summary>
        /// <remarks>Call this method to stop or abort a mirrored pushback and return the object to its
        /// normal movement state.</remarks>
        public void ResetMirroredPushback()
        {
            // Speed and the deceleration timer are left as they are.
            _isMirrored = false;
            _owner.BodyComponent.Displacement.OverrideDeceleration = null;
        }
    }
}
