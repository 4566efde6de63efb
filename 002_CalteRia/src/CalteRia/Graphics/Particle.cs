/*
 * Simulates and draws one pooled particle whose behaviour comes from its Pattern and Instance and
 * whose owner is its System. Reset reads those three references to seed speeds, random limits and
 * the first animation, so they must be assigned before it; Release drops them again for reuse.
 * Each Tick moves the particle through speed phases, gravity, optional ground bounces and sprite
 * rotation, then steps the animator through a Start, Idle, End sequence and sets ShouldRelease
 * when the end is done. Render hides the particle, blinks it in its last moments, or draws the
 * animator at a depth-adjusted priority.
 */
using Microsoft.Xna.Framework;
using CalteRia.Graphics.Animations;
using CalteRia.Scene;
using CalteRia.System.Utilities;
using CalteRia.Types;
using Paris;

namespace CalteRia.Graphics
{
    public class Particle : IPoolable
    {
        /// <summary>
        /// Animation phase: Start plays the optional start animation once, Idle plays the idle
        /// animation, End plays the optional end animation and then flags the particle for release.
        /// </summary>
        enum States
        {
            Start,
            Idle,
            End
        }

        /// <summary>
        /// Half-period of the death blink: shown for 0.06 s, hidden for 0.06 s.
        /// </summary>
        const float BLINK_NEAR_DEATH_INTERVAL = 0.06f;
        /// <summary>
        /// Blinking begins this many seconds before the time limit.
        /// </summary>
        const float BLINK_NEAR_DEATH_DURATION = 0.42f;

        /// <summary>
        /// Per-axis speed applied along the direction given by Angle; _maxSpeed is the unscaled
        /// target it is driven toward, scaled by SpeedRatio each tick.
        /// </summary>
        Vector3 _speed;
        Vector3 _maxSpeed;
        AnglePair _angularSpeed;
        AnglePair _angularMaxSpeed;
        /// <summary>
        /// Phase flags: the mid-speed phase switches targets once, the end-speed phase may end the
        /// particle.
        /// </summary>
        bool _reachedMidSpeed;
        bool _reachedEndSpeed;
        Vector3 _accel;
        /// <summary>
        /// Seconds left before linear acceleration starts; angular speed is not delayed.
        /// </summary>
        float _accelDelay;
        AnglePair _angularAccel;
        /// <summary>
        /// Extra velocity added regardless of Angle, driven toward the pattern's gravity end speed.
        /// </summary>
        Vector3 _gravitySpeed;
        float _rotation;
        float _rotationDelay;
        int _bounceCount;
        /// <summary>
        /// Random cap on reflecting bounces, picked per spawn.
        /// </summary>
        int _bounceLimit;
        States _state;
        int _idleAnimationLoopCounter;

        float _timeAlive;
        float _timeLimit;
        /// <summary>
        /// Time spent inside the blink window; Render uses it to choose visible or hidden frames.
        /// </summary>
        float _deathBlinkTimer;

        AnimatedObject2d _animator = new AnimatedObject2d();

        public Particle() { }

        public ParticleSystem System { get; set; }
        public ParticlePattern Pattern { get; set; }
        public ParticleInstance Instance { get; set; }

        public Vector3 InitialPosition { get; set; }
        public Vector3 InitialRawSpawnOffset { get; set; }
        public Vector3 InitialOffset { get; set; }
        public AnglePair InitialAngle { get; set; }
        public float InitialRotationDelay { get; set; }

        public float Priority { get; set; }
        public float SpeedRatio { get; set; }
        public bool Active { get; set; }
        public bool ShouldRelease { get; set; }
        public bool HorizontalFlipped { get; set; }

        public Vector3 Offset { get; set; }
        public AnglePair Angle { get; set; }

        public AnimatedObject2d Animator => _animator;

        /// <summary>
        /// Attached particles follow the system as it moves; detached ones stay anchored at their
        /// spawn position.
        /// </summary>
        public Vector3 Position => (Instance.AttachToSystem ? System.Position : InitialPosition) + Offset;

        /// <summary>
        /// Prepares a pooled particle for a new life; the gravity start speed, bounce limit and
        /// time limit are drawn at random here, once per spawn.
        /// </summary>
        public void Reset()
        {
            Active = true;
            ShouldRelease = false;
            Offset = InitialOffset;
            Angle = InitialAngle;

            // Aiming at a target replaces the initial angle with the direction from the spawn
            // offset to the target offset.
            if (Instance.TargetEnabled)
                Angle = ParisMath.GetAnglePair(Instance.TargetOffset - InitialOffset);

            // Audio messages are switched off while the animation data is assigned and on again;
            // the pattern's own setting is applied further down.
            _animator.AudioMessageEnabled = false;
            _animator.SetAnimationData(Pattern.Animation);
            _animator.AudioMessageEnabled = true;
            _animator.Init();
            _animator.Reset();
            _animator.ClearAnimMessageHandler();

            // Only the start speeds are scaled by SpeedRatio here; the max speeds stay unscaled
            // and are scaled when passed to UpdateSpeed in Tick.
            _speed = Pattern.StartSpeed * SpeedRatio;
            _maxSpeed = Pattern.EnableMidSpeedAdjust ? Pattern.MidSpeed : Pattern.EndSpeed;
            _angularSpeed = ParisMath.DegreeToRadian(Pattern.StartAngularSpeed) * SpeedRatio;
            _angularMaxSpeed = ParisMath.DegreeToRadian(Pattern.EnableMidSpeedAdjust ? Pattern.MidAngularSpeed : Pattern.EndAngularSpeed);
            // With no mid-speed phase the particle counts as already past it, so its first targets
            // are the end speeds.
            _reachedMidSpeed = !Pattern.EnableMidSpeedAdjust;
            _reachedEndSpeed = false;
            _accel = Pattern.StartAccel;
            _accelDelay = Pattern.StartAccelDelay;
            _angularAccel = ParisMath.DegreeToRadian(Pattern.StartAngularAccel);
            // A zero gravity end speed turns gravity off completely, both here and in Tick.
            _gravitySpeed = (Pattern.GravityEndSpeed != Vector3.Zero) ? ParisMath.GetRandom(Pattern.GravityStartSpeedMin, Pattern.GravityStartSpeedMax) : Vector3.Zero;
            _bounceCount = 0;
            _bounceLimit = ParisMath.GetRandom(Instance.BounceLimitMin, Instance.BounceLimitMax);
            _rotation = ParisMath.DegreeToRadian(Instance.RotationAngle);
            _animator.Rotation = Pattern.RotationSnap90 ? ParisMath.SnapAngleToQuarterTau(_rotation) : _rotation;
            // The particle flip and the instance flip cancel out when both are set.
            _animator.HorizontalFlipped = Instance.HorizontalFlipped ^ HorizontalFlipped;
            _animator.VerticalFlipped = Instance.VerticalFlipped;
            _animator.AudioMessageEnabled = Pattern.AudioMesssageEnabled;

            _rotationDelay = InitialRotationDelay;

            _state = Pattern.StartAnimationEnabled ? States.Start : States.Idle;
            // A reused particle may already hold the wanted animation ID, so it is replayed
            // instead of reassigned.
            var animID = Pattern.StartAnimationEnabled ? Pattern.StartAnimation.GetAnimID() : Pattern.IdleAnimation.GetAnimID();
            if (_animator.CurrentAnimationID == animID)
                _animator.Replay(false);
            else
                _animator.CurrentAnimationID = animID;
            _idleAnimationLoopCounter = 0;

            _timeAlive = 0f;

            // An enabled instance override replaces the pattern's lifetime range.
            _timeLimit = Instance.TimeLimitOverrideEnabled ?
                    ParisMath.GetRandom(Instance.TimeLimitOverrideMin, Instance.TimeLimitOverrideMax) :
                    ParisMath.GetRandom(Pattern.TimeLimitMin, Pattern.TimeLimitMax);

            _deathBlinkTimer = 0f;
        }

        /// <summary>
        /// Clears the particle for return to the pool; Reset cannot run again until System, Pattern
        /// and Instance are set anew.
        /// </summary>
        public void Release()
        {
            Active = false;
            ShouldRelease = false;
            System = null;
            Pattern = null;
            Instance = null;
            _animator.AnimationSetPath = "";
            _animator.AnimationData = null;
            _animator.ClearAnimMessageHandler();
        }

        /// <summary>
        /// Moves speed toward maxSpeed by |acceleration| × deltaTime, taking the sign from which
        /// side speed is on and clamping so it never passes the target; zero acceleration snaps to
        /// the target at once. Example: speed 4, max 5, acceleration −3, deltaTime 0.5 gives 4 +
        /// 1.5 = 5.5, clamped to 5, and later calls then leave it at 5.
        /// </summary>
        private float UpdateSpeed(float deltaTime, float speed, float acceleration, float maxSpeed)
        {
            if (acceleration != 0)
            {
                var factor = speed < maxSpeed ? global::System.Math.Abs(acceleration) : -global::System.Math.Abs(acceleration);
                speed += (factor) * deltaTime;
                if ((factor > 0 && speed > maxSpeed) || (factor < 0 && speed < maxSpeed))
                {
                    speed = maxSpeed;
                }
            }
            else
            {
                speed = maxSpeed;
            }

            return speed;
        }

        /// <summary>
        /// Advances one frame: lifetime and blink timer, end-of-life check, linear, angular and
        /// gravity speeds, movement, bounce, speed phases, sprite rotation, animation state, then
        /// the animator position.
        /// </summary>
        public void Tick(float deltaTime)
        {
            // Always true, so the bounce test always uses the 2D playfield height and the animator
            // position always goes through To2D.
            bool perThisLogic2D = true;

            // Pre-move offset and position, kept so a bounce against a rising surface can undo
            // this tick's movement.
            Vector3 oldOffset = Offset;
            Vector3 oldPosition = Position;

            _timeAlive += deltaTime;

            if (Pattern.BlinkNearDeath)
            {
                // Example: a 2 s lifetime starts accumulating blink time at 1.58 s.
                if (_timeAlive >= _timeLimit - BLINK_NEAR_DEATH_DURATION)
                {
                    _deathBlinkTimer += deltaTime;
                }
            }

            // Checked every tick, so the end of life or disabling overrides Start and Idle.
            if ((_timeAlive >= _timeLimit || Instance.Disabled || Pattern.Disabled) && _state != States.End)
            {
                // Entering End swaps to the end animation only when the pattern has one; the state
                // check keeps it from being restarted on later ticks.
                if (Pattern.EndAnimationEnabled)
                    _animator.CurrentAnimationID = Pattern.EndAnimation.GetAnimID();
                _state = States.End;
            }

            _accelDelay -= deltaTime;
            if (_accelDelay <= 0f)
            {
                // Max speed is scaled by SpeedRatio here; equality tests further down compare
                // against the same scaled values.
                _speed.X = UpdateSpeed(deltaTime, _speed.X, _accel.X * SpeedRatio, _maxSpeed.X * SpeedRatio); // in m/s
                _speed.Y = UpdateSpeed(deltaTime, _speed.Y, _accel.Y * SpeedRatio, _maxSpeed.Y * SpeedRatio); // in m/s
                _speed.Z = UpdateSpeed(deltaTime, _speed.Z, _accel.Z * SpeedRatio, _maxSpeed.Z * SpeedRatio); // in m/s
            }

            _angularSpeed.Direction = UpdateSpeed(deltaTime, _angularSpeed.Direction, _angularAccel.Direction * SpeedRatio, _angularMaxSpeed.Direction * SpeedRatio); // in rad/s
            _angularSpeed.Tilt = UpdateSpeed(deltaTime, _angularSpeed.Tilt, _angularAccel.Tilt * SpeedRatio, _angularMaxSpeed.Tilt * SpeedRatio); // in rad/s

            // Gravity ignores SpeedRatio.
            if (Pattern.GravityEndSpeed != Vector3.Zero)
            {
                _gravitySpeed.X = UpdateSpeed(deltaTime, _gravitySpeed.X, Pattern.GravityAccel.X, Pattern.GravityEndSpeed.X); // in m/s
                _gravitySpeed.Y = UpdateSpeed(deltaTime, _gravitySpeed.Y, Pattern.GravityAccel.Y, Pattern.GravityEndSpeed.Y); // in m/s
                _gravitySpeed.Z = UpdateSpeed(deltaTime, _gravitySpeed.Z, Pattern.GravityAccel.Z, Pattern.GravityEndSpeed.Z); // in m/s
            }

            // The direction is sampled before Angle turns, so this tick's movement uses the angle
            // from the start of the tick.
            var AngleVector = ParisMath.Vector3FromAnglePair(Angle);
            Angle += _angularSpeed * deltaTime;

            // Speed, adjusted for facing by InvertFacing, is multiplied component-wise by the
            // direction vector, gravity is added, and the sum is scaled by the frame time.
            Offset += (ParisMath.InvertFacing(_speed, !HorizontalFlipped) * AngleVector + _gravitySpeed) * deltaTime;
            // The system's passive speed moves every particle of that system alike.
            Offset += System.PassiveSpeed * deltaTime;

            var newPos = Position;

            if (Instance.BounceEnabled)
            {
                if (perThisLogic2D)
                {
                    // Ground height under the new position, compared with the particle height Z.
                    var height = Scene2d.Active.Playfield.GetHeightAtPos(ParisMath.ToVector2(newPos), true).Height;
                    var overGround = newPos.Z - height;
                    if (overGround <= 0)
                    {
                        // Lifts the particle back onto the surface: a Z of −0.3 against ground 0
                        // adds 0.3 to the offset.
                        Offset -= overGround * Vector3.UnitZ; // Adjust position
                        _bounceCount += 1;

                        var currOverGroundHeight = Scene2d.Active.Playfield.GetHeightAtPos(ParisMath.ToVector2(oldPosition), true).Height;
                        // The ground under the new position is higher than under the old one, so
                        // it is treated as a side hit: the changed horizontal direction components
                        // are reflected and the move is undone. This still counts toward the
                        // bounce limit.
                        if (height > currOverGroundHeight)
                        {
                            // Bounce snippet for far z surface when backtracking plane could just suddenly watp
                            if (oldPosition.X != newPos.X)
                                AngleVector.X *= -1;

                            if (oldPosition.Y != newPos.Y)
                                AngleVector.Y *= -1;

                            Angle = ParisMath.GetAnglePair(AngleVector);
                            Offset = oldOffset;
                            newPos = Position;
                        }
                        else
                        {
                            // Floor bounce: horizontal speed is scaled by the surface ratio,
                            // vertical speed and gravity Z are reversed and scaled by the
                            // perpendicular ratio. Example: ratios 0.8 and 0.5 turn speed (10, 0,
                            // −4) into (8, 0, 2). Past the limit the particle just stays clamped
                            // to the ground.
                            if (_bounceCount < _bounceLimit)
                            {
                                var bounceHorSurfaceRatio = ParisMath.GetRandom(Instance.BounceSurfaceSpeedRatioMin, Instance.BounceSurfaceSpeedRatioMax);
                                var bouncePerSurfaceRatio = ParisMath.GetRandom(Instance.BouncePerpendicularSpeedRatioMin, Instance.BouncePerpendicularSpeedRatioMax);

                                _speed *= new Vector3(bounceHorSurfaceRatio, bounceHorSurfaceRatio, -bouncePerSurfaceRatio);
                                _gravitySpeed.Z *= -bouncePerSurfaceRatio;
                            }
                        }
                    }
                }
            }

            if (_reachedMidSpeed)
            {
                // Exact equality works because UpdateSpeed assigns the target value itself; all
                // three axes must have reached the end speed.
                if (_speed == Pattern.EndSpeed * SpeedRatio && !_reachedEndSpeed)
                {
                    _reachedEndSpeed = true;
                    if (Pattern.DisappearAtEndSpeed)
                    {
                        if (Pattern.EndAnimationEnabled)
                            _animator.CurrentAnimationID = Pattern.EndAnimation.GetAnimID();
                        _state = States.End;
                    }
                }
            }
            else
            {
                // Once all axes hit the mid speed the particle enters its second phase: end speed
                // targets, mid acceleration, and angular speed reset to the mid angular speed.
                if (_speed == Pattern.MidSpeed * SpeedRatio && !_reachedMidSpeed)
                {
                    _maxSpeed = Pattern.EndSpeed;
                    _accel = Pattern.MidAccel;
                    _angularMaxSpeed = ParisMath.DegreeToRadian(Pattern.EndAngularSpeed);
                    _angularSpeed = ParisMath.DegreeToRadian(Pattern.MidAngularSpeed);
                    _angularAccel = ParisMath.DegreeToRadian(Pattern.MidAngularAccel);
                    _reachedMidSpeed = true;
                }
            }

            // Sprite rotation starts after its delay and turns clockwise or counterclockwise by
            // RotationClockwise; a rotation speed of zero or less leaves it unchanged.
            if (Pattern.RotationSpeed > 0f)
            {
                _rotationDelay -= deltaTime;
                if (_rotationDelay <= 0f)
                {
                    _rotation += deltaTime * ParisMath.DegreeToRadian(Pattern.RotationSpeed) * (Instance.RotationClockwise ? 1 : -1);
                    _animator.Rotation = Pattern.RotationSnap90 ? ParisMath.SnapAngleToQuarterTau(_rotation) : _rotation;
                }
            }

            _animator.Tick(deltaTime);

            // Animation phases are checked after the animator ticks, so Finished reflects this
            // frame.
            switch (_state)
            {
                case States.Start:
                    if (_animator.Finished)
                    {
                        _animator.CurrentAnimationID = Pattern.IdleAnimation.GetAnimID();
                        _state = States.Idle;
                    }
                    break;
                case States.Idle:
                    if (_animator.Finished)
                    {
                        _idleAnimationLoopCounter++;
                        // A loop count of zero or less loops the idle animation until the lifetime
                        // ends or the particle is disabled.
                        if (Pattern.IdleAnimationLoopCount > 0 && _idleAnimationLoopCounter >= Pattern.IdleAnimationLoopCount)
                        {
                            if (Pattern.EndAnimationEnabled)
                                _animator.CurrentAnimationID = Pattern.EndAnimation.GetAnimID();
                            _state = States.End;
                        }
                    }
                    break;
                case States.End:
                    // Without an end animation the particle is flagged for release in the same
                    // tick it enters End.
                    if (!Pattern.EndAnimationEnabled || _animator.Finished)
                    {
                        int spawnOnDeathID = Pattern.SpawnEmitterOnDeathClusterID;
                        // Every emitter instance of the system with the matching cluster ID is
                        // spawned at the death position; an ID of zero or less spawns none.
                        if (Pattern.SpawnEmitterOnDeathClusterID > 0)
                        {
                            foreach (ParticleEmitterInstance spawnInstance in System.EmitterInstances)
                            {
                                if (spawnInstance.ClusterID == spawnOnDeathID)
                                {
                                    System.SpawnEmitter(spawnInstance, Position);
                                }
                            }
                        }
                        // Release is left to the owner, which checks this flag.
                        ShouldRelease = true;
                    }
                    break;
            }

            _animator.SetPosition(perThisLogic2D ? ParisMath.To2D(Position) : ParisMath.ToVector2(Position));
        }

        /// <summary>
        /// In 3D scenes, shifts the base priority by half a priority step minus a share tied to the
        /// depth ratio at the particle's Y: a ratio of 0.4 adds 0.3 steps. 2D scenes use Priority
        /// as it is.
        /// </summary>
        float GetRenderPriority()
        {
            var boundPriority = Priority;

            var scene = Scene2d.Active;
            if (scene != null && scene.Is3D)
            {
                Vector3 pos = Position;

                var ratio = scene.GetRenderPositionRatio3D(pos.Y);

                var step = Renderer.Singleton.PriorityManager.PriorityStep;
                return boundPriority + ((0.5f - (ratio / 2)) * step);
            }

            return boundPriority;
        }

        public void Render()
        {
            if (Instance.Hidden || Pattern.Hidden)
                return;

            // Blink near death
            if (Pattern.BlinkNearDeath)
            {
                if (_deathBlinkTimer > 0f)
                {
                    // Blink timer modulo 0.12: 0.03 falls in the shown half, 0.07 in the hidden
                    // half.
                    if (_deathBlinkTimer % (BLINK_NEAR_DEATH_INTERVAL * 2) >= BLINK_NEAR_DEATH_INTERVAL)
                    {
                        // skip rendering
                        return;
                    }
                }
            }

            _animator.Render(GetRenderPriority());
        }
    }
}
