/*
 * Runs a pooled projectile actor from spawn to despawn. The static Spawn overloads take an object
 * from the pool, derive its motion from the attack stats and call Throw, then replicate the spawn
 * to peers when connected; the SpawnFromNetwork variants rebuild the same projectile on the
 * receiving side and give it the sender's pooled id. Throw picks a directional animation through
 * ApplyThrowDirection, sets the body's motion, chooses which collision groups the projectile may
 * hit from its owner and from this machine's authority, and builds the damage info that attack
 * boxes return once the arming delay has run out. A two-state machine does the rest: Idle ticks
 * the trail, the pre-active timer, the time limit, dynamic animation and wall checks, and Dead
 * plays death effects, sounds and animations before despawning. Reset clears every per-flight
 * field, rerolls the bounce total and returns the machine to Idle, so it must run before each
 * reuse.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.Data;
using CalteRia.Game.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Save;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.System.Networking;
using CalteRia.Types;
using Paris.Game.Combat;
using Paris.Game.Data;
using Paris.Game.Damage;
using Paris.Game.Effects;
using Paris.Game.System;
using Paris.System.FSM;
using Paris.System.Utilities;
using System;
using System.ComponentModel;
using Range = CalteRia.Types.Range;

namespace Paris.Game.Actor
{
    public class Projectile : Actor2d, IAutoScrollObject
    {
        #region - Properties -
        /// <summary>
        /// Category names for the editor property grid; the Category attributes below use the same
        /// strings.
        /// </summary>
        protected const string CATEGORY_CLASS_SOUND = "Class - Sound";
        protected const string CATEGORY_CLASS_BEHAVIOUR = "Class - Behaviour";
        protected const string CATEGORY_INSTANCE_BEHAVIOUR = "Instance - Behaviour";
        protected const string CATEGORY_CLASS_VISUAL = "Class - Visual";
        /// <summary>
        /// One second, the same threshold OnMovedOutsideScene compares _timeAlive against before
        /// despawning.
        /// </summary>
        private const float MinimumTimeBeforeDestroyingOutside = 1f;

        /// <summary>
        /// Shadow drawn under the projectile. It is initialised, ticked, reset and rendered only
        /// when HasShadow is true, and the Position setter keeps its object position and floor
        /// height in step.
        /// </summary>
        protected ShadowRenderer _shadow = new ShadowRenderer();

        /// <summary>
        /// Played by OnHitWall only while the projectile is visible on screen, including hits that
        /// turn into bounces, and by Deflect when DieOnDeflect is set.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Sound")]
        [Description("Sound to be played when hitting a playfield collision.")]
        public SoundID HitWallSound { get; set; } = new SoundID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Sound")]
        [Description("Sound to be played when hitting an object.")]
        public SoundID HitTargetSound { get; set; } = new SoundID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Sound")]
        [Description("Sound to be played on death.")]
        public SoundID DeathSound { get; set; } = new SoundID();

        /// <summary>
        /// StateIdle requests this sound on every tick while the projectile is visible and has a
        /// non-zero speed in the X/Y plane.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Sound")]
        [Description("")]
        public SoundID FlySoundLoop { get; set; } = new SoundID("");

        /// <summary>
        /// Played once per death, when the death animation or its duration has ended;
        /// _hasPlayedPostDeathSound stops it from repeating on later Dead ticks.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Sound")]
        [Description("Sound to be played on post death.")]
        public SoundID PostDeathSound { get; set; } = new SoundID();

        /// <summary>
        /// Seconds copied into _armingDelayTimer by every Throw, including the one made for each
        /// bounce. While that timer is above zero GetAttackBoxDamageInfo returns null, so targets
        /// take no damage, but the wall checks in StateIdle still run. For example, 0.25 at ticks
        /// of about 0.0167 s keeps the projectile harmless for about 15 ticks.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Behaviour")]
        [Description("Time before projectile can hit enemies but not collisions")]
        public float ArmingDelay { get; set; }

        /// <summary>
        /// Depth range of the vulnerability box; Get3DVulnerabilityBoxDepth offsets it by the
        /// current Position.Y.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class")]
        [Description("Depth range sof the vulnerability box")]
        public Range VulnerabilityBoxDepth { get; set; } = GameSettings.Singleton.DefaultVulnerabilityDepth;

        /// <summary>
        /// Lifetime in seconds compared against _timeAlive in StateIdle; a non-null
        /// OverrideTimeLimit takes its place through CurrentTimeLimit.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Behaviour")]
        [Description("Time limit to apply to this projectile")]
        public float TimeLimit { get; set; } = 3f;

        /// <summary>
        /// When false, StateIdle never calls OnTimeLimit, and the projectile lives until a wall, a
        /// target, the off-screen timer or leaving the scene ends it.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Behaviour")]
        [Description("Should this projectile die on time limit")]
        public bool DieOnTimeLimit { get; set; } = true;

        /// <summary>
        /// Read only by OnHitTarget; the ProjectileHit message is still sent to the owner whether
        /// or not the projectile dies.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Behaviour")]
        [Description("Will this projtile die when hitting an object, or can it only die hitting playfield collisions?")]
        public bool DieOnHitTarget { get; set; } = true;

        /// <summary>
        /// Read by OnMovedOutsideScene, which despawns the projectile only after it has been alive
        /// for at least one second.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Behaviour")]
        [Description("Will this projtile die when outside of the scene?")]
        public bool DieOnOutsideScene { get; set; } = true;

        /// <summary>
        /// Read by the off-screen check in Tick: a projectile heading away from the camera is kept
        /// alive only when this is set, its max speed on Z is negative and its 2D Y lies above the
        /// camera centre.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Behaviour")]
        [Description("Can this projectile stay alive if it leaves above the top of the screen on the Z axis?")]
        public bool CanBeAboveScreenWhileDropping { get; set; }

        /// <summary>
        /// Checked by CanBeDeflected, together with WasDeflected, the Idle state and a non-zero
        /// speed.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Behaviour")]
        [Description("Can this projectile be deflected?")]
        public bool Deflectable { get; set; }

        /// <summary>
        /// When set, Deflect plays HitWallSound and kills the projectile instead of reversing it.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Behaviour")]
        [Description("Will this projtile die as soon as it's deflected?")]
        public bool DieOnDeflect { get; set; }

        /// <summary>
        /// Applied by Reset: when false, the PLAYFIELD bit is removed from the collision mask and
        /// tile collisions are turned off.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Behaviour")]
        [Description("Can this projectile do collisions with physical tiles?")]
        public bool CanCollideWithTiles { get; set; } = true;

        /// <summary>
        /// The three CanHitWallOn flags only decide whether a playfield contact on that axis counts
        /// as a wall hit in StateIdle; the body still collides on that axis either way.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Behaviour")]
        [Description("Can this projectile hit walls if it collides on the X axis?")]
        public bool CanHitWallOnX { get; set; } = true;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Behaviour")]
        [Description("Can this projectile hit walls if it collides on the Y axis?")]
        public bool CanHitWallOnY { get; set; } = true;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Behaviour")]
        [Description("Can this projectile hit walls if it collides on the Z axis?")]
        public bool CanHitWallOnZ { get; set; } = true;

        /// <summary>
        /// When either this flag or ActivateDamageOnPostDeath is set, Throw nullifies the damage
        /// info at launch. StateDead refreshes it only when NullifyDamageOnDeath is false, so with
        /// the default true the projectile never deals damage.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Behaviour")]
        [Description("Is damage not applied until death?")]
        public bool ActivateDamageOnDeath { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Behaviour")]
        [Description("Is damage not applied until post-death?")]
        public bool ActivateDamageOnPostDeath { get; set; }

        /// <summary>
        /// On entering Dead the damage info is nullified when this is true, which also blocks the
        /// deferred activation flags above.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Behaviour")]
        [Description("Is damage no longer applied after death?")]
        public bool NullifyDamageOnDeath { get; set; } = true;

        /// <summary>
        /// Copied into AutoScrollType on every Reset, so runtime changes to AutoScrollType last
        /// only until the object is reused.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Behaviour")]
        [Description("How will auto-scroll affect this projectile? (none = no effect)")]
        public AutoScrollTypes AutoScrollStartingType { get; set; }

        /// <summary>
        /// When set, StateIdle picks the directional animation again on every tick from the current
        /// velocity instead of only when the projectile is thrown.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Behaviour")]
        [Description("")]
        public bool ChangeAnimDynamically { get; set; }

        /// <summary>
        /// Any value other than NotSet wins over every rule in GetAttackTarget.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Behaviour")]
        [Description("Custom attack target, to use instead of default by system.")]
        public AttackTargetType CustomAttackTarget { get; set; } = AttackTargetType.NotSet;

        /// <summary>
        /// When set, ApplyThrowDirection mirrors the sprite whenever ThrowDirection.X is negative,
        /// and StateIdle does the same from the current velocity when ChangeAnimDynamically is set.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("Can this projectile flip horizontally, based on throw direction in X?")]
        public bool CanFlipHorizontal { get; set; } = true;

        /// <summary>
        /// When set, the vertical flip is the flip chosen for the animation toggled by the
        /// direction test: ThrowDirection.Z &gt; 0 in 3D scenes, ThrowDirection.Y &lt; 0 otherwise.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("Can this projectile flip vertically, based on throw direction in Z?")]
        public bool CanFlipVertical { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("")]
        public bool HasShadow { get; set; } = true;

        /// <summary>
        /// The setter pushes the palette to the animator at once; Init also points this ID at the
        /// animator.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("Palette used for this projectile")]
        public AnimationTextureID DefaultPalette
        {
            get
            {
                return _defaultPalette;
            }

            set
            {
                _defaultPalette = value;
                // Keeps the animator's texture in step with the palette without waiting for the
                // next Reset.
                Animator.CurrentAnimationTextureID = value.GetTextureID();
            }
        }
        protected AnimationTextureID _defaultPalette = new AnimationTextureID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("Active animation")]
        public AnimationID ActiveAnimation
        {
            get
            {
                return _activeAnimation;
            }

            // The setter changes the shown animation only in editor mode, as an editor preview; at
            // runtime ApplyThrowDirection picks the animation.
            set
            {
                _activeAnimation = value;
                if (ContextManager.Singleton.EditorMode)
                {
                    Animator.CurrentAnimationID = _activeAnimation.GetAnimID();
                }
            }
        }
        protected AnimationID _activeAnimation = new AnimationID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("Active animation - Vertical up")]
        public AnimationID ActiveVerticalUpAnimation { get; set; } = new AnimationID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("Active animation - Vertical down")]
        public AnimationID ActiveVerticalDownAnimation { get; set; } = new AnimationID();

        /// <summary>
        /// Returned as the vertical flip when SelectDirectionalAnimation picks
        /// ActiveVerticalDownAnimation.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("Should this flip the ActiveDiagonalDown animation vertically?")]
        public bool ActiveVerticalDownAnimationVerticalFlip { get; set; } = true;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("Active animation - Diagonal up")]
        public AnimationID ActiveDiagonalUpAnimation { get; set; } = new AnimationID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("Active animation - Diagonal Down")]
        public AnimationID ActiveDiagonalDownAnimation { get; set; } = new AnimationID();

        /// <summary>
        /// Returned as the vertical flip when SelectDirectionalAnimation picks
        /// ActiveDiagonalDownAnimation.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("Should this flip the ActiveDiagonalDown animation vertically?")]
        public bool ActiveDiagonalDownAnimationVerticalFlip { get; set; } = true;

        /// <summary>
        /// Applied only when the fallback Active animation is chosen and ThrowDirection.X is
        /// negative; the animator then plays it reversed.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("Should the Active animation be played in reverse if the projectile is horizontally flipped?")]
        public bool ActiveAnimationReverseOnFlip { get; set; }

        /// <summary>
        /// When not empty, the first ApplyThrowDirection after a Reset uses the pre-active set and
        /// starts _preActiveTimer at that animation's duration; when the timer runs out, StateIdle
        /// applies the direction again, which switches to the active set.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("Pre-active animation")]
        public AnimationID PreActiveAnimation { get; set; } = new AnimationID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("Pre-active animation - Vertical up")]
        public AnimationID PreActiveVerticalUpAnimation { get; set; } = new AnimationID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("Pre-active animation - Vertical down")]
        public AnimationID PreActiveVerticalDownAnimation { get; set; } = new AnimationID();

        /// <summary>
        /// Returned as the vertical flip when SelectDirectionalAnimation picks
        /// PreActiveVerticalDownAnimation.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("Should this flip the PreActiveDiagonalDown animation vertically?")]
        public bool PreActiveVerticalDownAnimationVerticalFlip { get; set; } = true;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("Pre-active animation - Diagonal up")]
        public AnimationID PreActiveDiagonalUpAnimation { get; set; } = new AnimationID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("Pre-active animation - Diagonal Down")]
        public AnimationID PreActiveDiagonalDownAnimation { get; set; } = new AnimationID();

        /// <summary>
        /// Returned as the vertical flip when SelectDirectionalAnimation picks
        /// PreActiveDiagonalDownAnimation.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("Should this flip the PreActiveDiagonalDown animation vertically?")]
        public bool PreActiveDiagonalDownAnimationVerticalFlip { get; set; } = true;

        /// <summary>
        /// Reverse flag passed to SelectDirectionalAnimation together with the pre-active set.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("Should the Active animation be played in reverse if the projectile is horizontally flipped?")]
        public bool PreActiveAnimationReverseOnFlip { get; set; }

        /// <summary>
        /// Switches SelectDirectionalAnimation to a test on the Z part of the given direction, in
        /// which only the diagonal animations or the fallback can be chosen.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("When using PreActive & Active animations, strictly 2D will ignore the Y axis & only use Diagonal up/down.")]
        public bool IsStrictly2D { get; set; }

        /// <summary>
        /// True once the pre-active set has been chosen for this flight; _preActiveTimer counts
        /// down that animation's duration in StateIdle.
        /// </summary>
        protected bool _playedPreActive;
        protected float _preActiveTimer;
        /// <summary>
        /// Counts down from ArmingDelay in Tick; attack boxes carry no damage while it is above
        /// zero.
        /// </summary>
        protected float _armingDelayTimer;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("Death animation")]
        public AnimationID DeathAnimation { get; set; } = new AnimationID();

        /// <summary>
        /// With 0, the Dead state waits for the animator to finish the death animation; with a
        /// positive value, it waits until _deathTimer reaches this many seconds.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("Amount of time the projectile will loop playing the Death animation before playing the optional Post Death or becoming inactive; 0 means just play & wait for anim to finish.")]
        public float DeathAnimationDuration { get; set; }

        /// <summary>
        /// Chosen by CurrentDeathAnimation instead of DeathAnimation when the death came from a
        /// Z-axis playfield hit and this ID is not empty.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("If specified, Death animation specific to hitting the ground")]
        public AnimationID DeathGroundAnimation { get; set; } = new AnimationID();

        /// <summary>
        /// Set by OnHitWall from the Z-axis branch of the wall check in StateIdle; Reset clears it.
        /// </summary>
        protected bool _isDeathByGroundHit;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("Post-death animation; played immediately before going inactive")]
        public AnimationID PostDeathAnimation { get; set; } = new AnimationID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("Does this projectile blink when dying?")]
        public bool BlinkOnDeath { get; set; }

        /// <summary>
        /// With BlinkOnDeath, entering Dead pauses the object so the blink shows a still frame.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("")]
        public bool StopAnimationForBlinkOnDeath { get; set; } = true;

        /// <summary>
        /// With BlinkOnDeath, blinking and its timer start only after the animator reports that the
        /// death animation has finished.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("")]
        public bool WaitForAnimationFinishForBlinkOnDeath { get; set; }

        /// <summary>
        /// Outside editor mode, Init builds a one-definition ParticleFX from this path with its
        /// emitters stopped; StateIdle starts the emitters on the first Idle tick after each Reset.
        /// </summary>
        [ParticlePath()]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("The particle system path used to emit trails, attached to the particle itself.")]
        public string TrailParticleSystemPath { get; set; } = "";

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("The delay before trails should occur")]
        public float TrailParticleDelay { get; set; }

        /// <summary>
        /// Init creates a pool of 20 for this path, and StateDead spawns one instance at the
        /// projectile's position when the Dead state begins.
        /// </summary>
        [ActorPath("FX", typeof(ParticleFX))]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("The particle effect to spawn when the death animation plays.")]
        public string DeathParticleFXPath { get; set; } = "";

        /// <summary>
        /// Init also pools 20 of these, and StateDead spawns one when the death animation or its
        /// duration ends.
        /// </summary>
        [ActorPath("FX", typeof(ParticleFX))]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("The particle effect to spawn when the death animation finishes.")]
        public string PostDeathParticleFXPath { get; set; } = "";

        /// <summary>
        /// The trail is started once per flight; Reset clears the flag so the next flight starts it
        /// again.
        /// </summary>
        protected bool _trailStarted;
        protected ParticleFX _trailParticleFX;

        /// <summary>
        /// The death effects are kept so the Dead state can delay despawning while they are still
        /// active; the references are dropped on Reset, Uninit and when leaving Dead.
        /// </summary>
        protected ParticleFX _deathFX;
        protected ParticleFX _postDeathFX;

        /// <summary>
        /// Reset rolls a random integer from this range into _bounceTotal. Each wall hit while
        /// fewer bounces have happened becomes a bounce instead of a death, so Range.Zero gives no
        /// bounces.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("Number of times the projectile can bounce")]
        public Range BounceCount { get; set; } = Range.Zero;

        /// <summary>
        /// When not empty, Reset hands this animation to the shadow renderer as its override;
        /// otherwise the override is null.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Visual")]
        [Description("Overriden animation to use for the shadow.")]
        public AnimationID ShadowOverrideAnimation { get; set; } = new AnimationID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Class - Behaviour")]
        [Description("If the attack box is not on all animation frames.")]
        public bool HasAnimatedBoxes { get; set; }

        /// <summary>
        /// When true, Role and RemoteRole both report None. Reset sets it back to false, so it has
        /// to be set again after each spawn.
        /// </summary>
        public bool LocallyControlled { get; set; }

        /// <summary>
        /// Feeds the base class's dynamic-box query from HasAnimatedBoxes.
        /// </summary>
        public override bool HasDynamicBoxes
        {
            get
            {
                return HasAnimatedBoxes;
            }
        }

        public enum AutoScrollTypes : int
        {
            None,
            AirHazard,
            GroundHazard
        }

        /// <summary>
        /// Idle is 0 and Dead is 1; Custom equals Count, which is 2, so subclasses can number extra
        /// states after Dead.
        /// </summary>
        protected enum ProjectileState : int
        {
            Idle,
            Dead,
            Count,
            Custom = Count
        }

        /// <summary>
        /// Advanced only by Idle ticks, so time spent in Dead does not count toward the time limit.
        /// </summary>
        protected float _timeAlive;
        /// <summary>
        /// Seconds spent off screen while not heading toward the camera centre; Tick despawns the
        /// projectile once it reaches MinimumOffScreenTimeBeforeDestroying.
        /// </summary>
        protected float _offscreenTimer;
        protected bool _deathComplete;
        /// <summary>
        /// Shared by the blink phase and by the DeathAnimationDuration check in StateDead; zeroed
        /// on entering Dead.
        /// </summary>
        protected float _deathTimer;
        protected DamageInfoEx _currentDamageInfo;
        protected ProjectileAttackStats _currentAttack;
        protected bool _isInvisible;
        protected bool _hasPlayedPostDeathSound;
        /// <summary>
        /// Bounces done this flight, compared in OnHitWall against the total rolled from
        /// BounceCount in Reset.
        /// </summary>
        protected int _bounceCounter;
        protected int _bounceTotal;
        /// <summary>
        /// Example: a Z-axis hit with an empty DeathGroundAnimation still plays DeathAnimation.
        /// </summary>
        private AnimationID CurrentDeathAnimation
        {
            get
            {
                return _isDeathByGroundHit && !DeathGroundAnimation.IsEmpty ? DeathGroundAnimation : DeathAnimation;
            }
        }

        public override Vector3 Position
        {
            get
            {
                return base.Position;
            }

            // The shadow follows every position change; its floor height is taken from the body,
            // or 0 when there is no body.
            set
            {
                base.Position = value;

                if (HasShadow)
                {
                    _shadow.ObjectPosition = value;
                    _shadow.FloorHeight = BodyComponent != null ? BodyComponent.FloorHeight : 0;
                }
            }
        }
        /// <summary>
        /// Set by Throw and cleared by Reset. OnHitTarget sends the hit message to it, and
        /// GetAttackTarget reads it to choose the targets.
        /// </summary>
        public GameObject2d Owner { get; protected set; }
        /// <summary>
        /// Set only by the non-replicated path of Deflect(GameObject2d, bool), and read by
        /// Deflect() to credit a deflecting player in the stats.
        /// </summary>
        public GameObject2d Deflector { get; protected set; }
        public GameObject2d[] ObjectsToIgnore { get; protected set; }

        /// <summary>
        /// Mode the auto-scroll logic reads through CanAutoScroll and AutoScrollSpeedFactor; Reset
        /// restores it from AutoScrollStartingType.
        /// </summary>
        public Projectile.AutoScrollTypes AutoScrollType { get; set; }

        /// <summary>
        /// Opaque value written by both Spawn overloads after Throw and carried in the network
        /// spawn info.
        /// </summary>
        public int Userdata { get; set; }

        /// <summary>
        /// Unit vector from Throw, taken from max speed or speed, or Vector3.Zero when the chosen
        /// vector is zero; Deflect negates it.
        /// </summary>
        public Vector3 ThrowDirection { get; protected set; }
        public ProjectileAttackStats CurrentAttack
        {
            get
            {
                return _currentAttack;
            }
        }

        public bool WasDeflected { get; protected set; }
        public virtual bool CanBeDeflected
        {
            get
            {
                // Needs a non-zero speed, so a projectile stopped in Idle cannot be deflected; a
                // projectile in Dead cannot be deflected either.
                return Deflectable && !WasDeflected && (_fsm.IsInState((byte)ProjectileState.Idle) && BodyComponent.Displacement.Speed.LengthSquared() > 0);
            }
        }

        public override NetworkRole Role
        {
            // A locally controlled projectile reports no role. Otherwise, while connected, the
            // host holds authority and clients hold simulated proxies, whatever the base class
            // would say.
            get
            {
                if (LocallyControlled)
                {
                    return NetworkRole.None;
                }
                else if (NetworkManager.Singleton.IsConnected)
                {
                    if (!NetworkManager.Singleton.IsHost)
                    {
                        return NetworkRole.SimulatedProxy;
                    }
                    else
                    {
                        return NetworkRole.Authority;
                    }
                }

                return base.Role;
            }
        }

        public override NetworkRole RemoteRole
        {
            // Mirror of Role: while connected, a client sees the host as authority and the host
            // sees clients as simulated proxies.
            get
            {
                if (LocallyControlled)
                {
                    return NetworkRole.None;
                }
                else if (NetworkManager.Singleton.IsConnected)
                {
                    if (!NetworkManager.Singleton.IsHost)
                    {
                        return NetworkRole.Authority;
                    }
                    else
                    {
                        return NetworkRole.SimulatedProxy;
                    }
                }

                return base.RemoteRole;
            }
        }

        /// <summary>
        /// Per-flight time limit in seconds; Reset sets it back to null so TimeLimit applies again.
        /// </summary>
        public float? OverrideTimeLimit { get; set; }
        public float CurrentTimeLimit
        {
            get
            {
                return OverrideTimeLimit ?? TimeLimit;
            }
        }

        public virtual bool CanAutoScroll
        {
            get
            {
                return AutoScrollType != Projectile.AutoScrollTypes.None;
            }
        }

        public virtual bool CanDespawnOutsideAutoScroll
        {
            get
            {
                return true;
            }
        }

        public virtual bool ShouldSpawnFromAutoScrollEdge
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Scroll speed factor for each hazard type from the engine settings; None, and any other
        /// value, gives 0.
        /// </summary>
        public virtual float AutoScrollSpeedFactor
        {
            get
            {
                switch (AutoScrollType)
                {
                    case Projectile.AutoScrollTypes.AirHazard:
                        return EngineSettings.Singleton.AutoScrollAirHazardSpeedFactor;
                    case Projectile.AutoScrollTypes.GroundHazard:
                        return EngineSettings.Singleton.AutoScrollGroundHazardSpeedFactor;
                    case Projectile.AutoScrollTypes.None:
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Seconds a projectile may stay off screen while heading away from the camera before Tick
        /// despawns it. With 0.1 and ticks of about 0.0167 s, that is about six consecutive ticks.
        /// </summary>
        public float MinimumOffScreenTimeBeforeDestroying { get; set; } = 0.1f;
        #endregion

        #region - Functions -
        /// <summary>
        /// Rebuilds a projectile announced by a peer: it goes through the direction-based Spawn
        /// with sendOverNetwork false, then receives the sender's unique id so later messages about
        /// it reach this copy.
        /// </summary>
        public static Projectile SpawnFromNetwork(GameObject2d owner, ProjectileSpawnedExtraInfo info)
        {
            if (GameInfoBase.DebugReplication)
            {
                // Checked only when replication debugging is on; outside that mode nothing here
                // stops the host from running this path.
                Assert.Throw(!NetworkManager.Singleton.IsHost, "Replicating a spawned projectile on the host.");
            }

            var result = Projectile.Spawn(owner, info.Attack, info.Position, info.Direction, info.ObjectsToIgnore, info.Userdata, false);

            GameObjectPoolManager.Singleton.SetPooledObjectUniqueId(info.Attack.ProjectilePath, result, info.ID);

            return result;
        }

        /// <summary>
        /// Rebuilds from the sender's acceleration, speed and max speed as given, so gravity and
        /// max speed are not derived again from this machine's settings.
        /// </summary>
        public static Projectile SpawnFromNetwork(GameObject2d owner, ProjectileSpawnedExExtraInfo info)
        {
            if (GameInfoBase.DebugReplication)
            {
                Assert.Throw(!NetworkManager.Singleton.IsHost, "Replicating a spawned projectile on the host.");
            }

            var result = Projectile.Spawn(owner, info.Attack, info.Position, info.Acceleration, info.Speed, info.MaxSpeed, info.ObjectsToIgnore, info.Userdata);

            GameObjectPoolManager.Singleton.SetPooledObjectUniqueId(info.Attack.ProjectilePath, result, info.ID);

            return result;
        }

        /// <summary>
        /// Receives a projectile spawned by a player whose own machine is authoritative for it; the
        /// debug assertion expects that player to have no authority on this machine.
        /// </summary>
        public static Projectile PlayerAuthoritativeSpawnFromNetwork(GameObject2d owner, ProjectileSpawnedExtraInfo info)
        {
            if (GameInfoBase.DebugReplication)
            {
                Assert.Throw(owner is Player && !owner.HasAuthority, "Replicating a spawned projectile on the authoritative player.");
            }

            var result = Projectile.Spawn(owner, info.Attack, info.Position, info.Direction, info.ObjectsToIgnore, info.Userdata, false);

            GameObjectPoolManager.Singleton.SetPooledObjectUniqueId(info.Attack.ProjectilePath, result, info.ID);

            return result;
        }

        public static Projectile PlayerAuthoritativeSpawnFromNetwork(GameObject2d owner, ProjectileSpawnedExExtraInfo info)
        {
            if (GameInfoBase.DebugReplication)
            {
                Assert.Throw(owner is Player && !owner.HasAuthority, "Replicating a spawned projectile on the authoritative player.");
            }

            var result = Projectile.Spawn(owner, info.Attack, info.Position, info.Acceleration, info.Speed, info.MaxSpeed, info.ObjectsToIgnore, info.Userdata);

            GameObjectPoolManager.Singleton.SetPooledObjectUniqueId(info.Attack.ProjectilePath, result, info.ID);

            return result;
        }

        /// <summary>
        /// Returns null without spawning when the attack has no projectile path, so callers must
        /// handle null.
        /// </summary>
        public static Projectile Spawn(GameObject2d owner, ProjectileAttackStats attack, Vector3 pos, Vector3 dir, GameObject2d[] objectsToIgnore = null, int userdata = 0, bool sendOverNetwork = false)
        {
            if (string.IsNullOrEmpty(attack.ProjectilePath))
            {
                return null;
            }

            // Replication needs a connection and a Character owner. Player projectiles under
            // LocalPlayersAuthoritative are replicated by the player with authority, and other
            // owners' projectiles by the host.
            bool projectile3DOnlineEnabled = NetworkManager.Singleton.IsConnected && owner != null && owner is Character;
            bool isPlayerProjectile = owner is Player && EngineSettings.Singleton.LocalPlayersAuthoritative;
            bool isPlayerAuthoritative = projectile3DOnlineEnabled && isPlayerProjectile && owner.HasAuthority;
            bool isHostCreated = projectile3DOnlineEnabled && !isPlayerProjectile && NetworkManager.Singleton.IsHost;

            if (sendOverNetwork)
            {
                // A spawn that will be replicated explicitly below is not also sent through the
                // pool, so peers do not get it twice.
                sendOverNetwork = !isPlayerAuthoritative && !isHostCreated;
            }

            var projectile = (Projectile)GameObjectPoolManager.Singleton.SpawnObject(attack.ProjectilePath, pos, sendOverNetwork, true, true);

            // Acceleration is the attack's acceleration scaled by the size of each direction
            // component. With an acceleration of 100 on every axis and dir (-0.6, 0, 0.8) it is
            // (60, 0, 80), before Z may be replaced by gravity.
            Vector3 acceleration = attack.Acceleration * ParisMath.Abs(dir);

            if (attack.ApplyGameGravityAndMaxSpeed)
            {
                // Z is replaced by the game's gravity, using the low-gravity value when low
                // gravity is on.
                acceleration = ParisMath.WithZ(acceleration, GameInfo.Singleton.IsLowGravity ? GameSettings.Singleton.SurvivalLowGravityAcceleration : GameSettings.Singleton.GravityAcceleration);
            }

            // Speed and max speed keep the direction's signs, which is where Throw later reads the
            // direction back from.
            Vector3 speed = attack.Speed * dir;
            Vector3 maxSpeed = attack.MaxSpeed * dir;

            if (attack.ApplyGameGravityAndMaxSpeed)
            {
                maxSpeed = ParisMath.WithZ(maxSpeed, GameInfo.Singleton.IsLowGravity ? GameSettings.Singleton.SurvivalLowGravityMaxSpeed : GameSettings.Singleton.GravityMaxSpeed);
            }

            // Throw runs before replication so the replicated projectile already has its owner,
            // attack and motion set.
            projectile.Throw(owner, attack, acceleration, speed, maxSpeed, objectsToIgnore);
            projectile.Userdata = userdata;

            if (isPlayerAuthoritative)
            {
                (owner as Player).ReplicatePlayerAuthoritativeProjectileSpawned(projectile, attack, pos, dir);
            }
            else if (isHostCreated)
            {
                (owner as Character).ReplicateProjectileSpawned(projectile, attack, pos, dir);
            }

            return projectile;
        }

        /// <summary>
        /// Takes acceleration, speed and max speed as given, without gravity or direction scaling,
        /// and does not send the spawn through the pool.
        /// </summary>
        public static Projectile Spawn(GameObject2d owner, ProjectileAttackStats attack, Vector3 pos, Vector3 accel, Vector3 speed, Vector3 maxSpeed, GameObject2d[] objectsToIgnore = null, int userdata = 0)
        {
            if (string.IsNullOrEmpty(attack.ProjectilePath))
            {
                return null;
            }

            var projectile = (Projectile)GameObjectPoolManager.Singleton.SpawnObject(attack.ProjectilePath, pos, false, false, true);
            projectile.Throw(owner, attack, accel, speed, maxSpeed, objectsToIgnore);
            projectile.Userdata = userdata;

            // This overload never sends through the pool. When connected, a player owner replicates
            // it only when it has authority, and other owners only on the host.
            if (NetworkManager.Singleton.IsConnected && owner != null && owner is Character)
            {
                if (owner is Player && EngineSettings.Singleton.LocalPlayersAuthoritative)
                {
                    if (owner.HasAuthority)
                    {
                        (owner as Player).ReplicatePlayerAuthoritativeProjectileSpawnedEx(projectile, attack, pos, accel, speed, maxSpeed, objectsToIgnore);
                    }
                }
                else if (NetworkManager.Singleton.IsHost)
                {
                    (owner as Character).ReplicateProjectileSpawnedEx(projectile, attack, pos, accel, speed, maxSpeed, objectsToIgnore);
                }
            }

            return projectile;
        }

        /// <summary>
        /// Prepares the data that lasts across pooled reuse: effect pools, animation sources, the
        /// shadow and the trail effect. Per-flight state is left to Reset.
        /// </summary>
        public override void Init()
        {
            base.Init();

            if (!string.IsNullOrEmpty(DeathParticleFXPath))
            {
                // Pools of 20 are made here so that StateDead can take death effects from the
                // pool.
                GameObjectPoolManager.Singleton.AddPool(DeathParticleFXPath, 20, true);
            }
            if (!string.IsNullOrEmpty(PostDeathParticleFXPath))
            {
                GameObjectPoolManager.Singleton.AddPool(PostDeathParticleFXPath, 20, true);
            }

            // Every animation ID is pointed at this animator so that IsEmpty, GetAnimID and
            // GetTextureID resolve against it.
            DefaultPalette.Source = Animator;
            ActiveAnimation.Source = Animator;
            ActiveVerticalUpAnimation.Source = Animator;
            ActiveVerticalDownAnimation.Source = Animator;
            ActiveDiagonalUpAnimation.Source = Animator;
            ActiveDiagonalDownAnimation.Source = Animator;
            PreActiveAnimation.Source = Animator;
            PreActiveVerticalUpAnimation.Source = Animator;
            PreActiveVerticalDownAnimation.Source = Animator;
            PreActiveDiagonalUpAnimation.Source = Animator;
            PreActiveDiagonalDownAnimation.Source = Animator;
            DeathAnimation.Source = Animator;
            DeathGroundAnimation.Source = Animator;
            PostDeathAnimation.Source = Animator;
            ShadowOverrideAnimation.Source = Animator;

            if (HasShadow)
            {
                _shadow.ShadowSource = Animator;
                _shadow.Init();
            }

            // No trail is built in editor mode, and neither Reset nor ApplyThrowDirection touches
            // a trail that was not built.
            if (!GameContextManager.Singleton.EditorMode && !string.IsNullOrEmpty(TrailParticleSystemPath))
            {
                _trailParticleFX = new ParticleFX();
                _trailParticleFX.Definitions.Add(new ParticleFXSystemDefinition(TrailParticleSystemPath, 0, TrailParticleDelay));
                _trailParticleFX.Init();
                // Emitters stay off until the first Idle tick, so the trail does not start at a
                // position before the projectile is placed.
                _trailParticleFX.StopEmitters();
            }
        }

        public override void Uninit()
        {
            if (HasShadow)
            {
                _shadow.Uninit();
            }

            // Drops the effect references; the pooled death effects themselves are left to the
            // pool.
            _trailParticleFX = null;
            _deathFX = null;
            _postDeathFX = null;

            base.Uninit();
        }

        /// <summary>
        /// Added in ProjectileState order, Idle before Dead; SetState and ChangeState select the
        /// states by those enum values cast to byte.
        /// </summary>
        protected override void AddStates()
        {
            base.AddStates();
            _fsm.AddState(new FSM.State(StateIdle));
            _fsm.AddState(new FSM.State(StateDead));
        }

        /// <summary>
        /// Restores per-flight state for a pooled object; Throw then sets the owner, motion,
        /// targets and damage for the next flight.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            if (BodyComponent != null)
            {
                // Collision mask and tile collisions are rebuilt from CanCollideWithTiles each
                // time, so changes made during a flight do not carry over.
                BodyComponent.CollisionMask = CollisionFlag.ALL;

                if (CanCollideWithTiles)
                {
                    BodyComponent.CollideWithTiles = PlayfieldFlag.ALL;
                }
                else
                {
                    BodyComponent.CollisionMask &= (~CollisionFlag.PLAYFIELD);
                    BodyComponent.CollideWithTiles = PlayfieldFlag.NONE;
                }

                // Boundary collision on X and Y is turned off, so the projectile can leave the
                // play area and be removed by the off-screen and outside-scene checks instead.
                BodyComponent.CollideWithBoundaryX = false;
                BodyComponent.CollideWithBoundaryY = false;
                BodyComponent.LinkIgnore = true;
            }

            _offscreenTimer = 0;
            _armingDelayTimer = 0;
            _isDeathByGroundHit = false;
            _timeAlive = 0;
            OverrideTimeLimit = null;
            _deathComplete = false;
            _deathTimer = 0;
            _currentAttack = null;
            _currentDamageInfo = null;
            WasDeflected = false;
            _isInvisible = false;
            _bounceCounter = 0;
            // The bounce total is rolled again for each flight; with a range of 1 to 3, one flight
            // may bounce once and the next three times.
            _bounceTotal = BounceCount.GetRandomInt();
            AutoScrollType = AutoScrollStartingType;
            LocallyControlled = false;

            // The trail is placed at its attachment point, its emitters are stopped again and it
            // is linked back to this projectile.
            if (!GameContextManager.Singleton.EditorMode && _trailParticleFX != null)
            {
                _trailParticleFX.InitialPosition = GetChildPosition(_trailParticleFX);
                _trailParticleFX.Position = _trailParticleFX.InitialPosition;
                _trailParticleFX.Reset();
                _trailParticleFX.StopEmitters();
                _trailParticleFX.Link = this;
            }
            _trailStarted = false;

            _playedPreActive = false;
            _preActiveTimer = 0;

            _deathFX = null;
            _postDeathFX = null;

            Owner = null;
            ObjectsToIgnore = null;
            ThrowDirection = Vector3.Zero;

            if (HasShadow)
            {
                _shadow.ShadowType = ShadowRenderer.GetLevelDefaultShadowType();
                // A reticle shadow from the level default is replaced with no shadow.
                if (_shadow.ShadowType == ShadowRenderer.ShadowTypes.Reticle)
                {
                    _shadow.ShadowType = ShadowRenderer.ShadowTypes.None;
                }
                _shadow.Reset();
                _shadow.OverrideAnimationID = ShadowOverrideAnimation.IsEmpty ? null : ShadowOverrideAnimation.GetAnimID();
            }

            // Every reuse starts in Idle, whatever state the previous flight ended in.
            _fsm.SetState((byte)ProjectileState.Idle);
        }

        /// <summary>
        /// A pooled projectile is only deactivated, and the pool resets it on reuse; any other
        /// projectile is reset in place.
        /// </summary>
        public override void LoseFocus()
        {
            base.LoseFocus();

            if (PoolObject)
            {
                Active = false;
            }
            else
            {
                Reset();
            }
        }

        public override bool OnCollision(RigidBody childBody, RigidBody otherBody)
        {
            // A bumper that lets projectiles through stops the collision here, before the base
            // class handles it.
            var bumper = otherBody.Owner as Bumper;
            if (bumper != null && bumper.PermitProjectiles)
            {
                return false;
            }

            return base.OnCollision(childBody, otherBody);
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            if (HasShadow)
            {
                _shadow.Tick(deltaTime);
            }

            _trailParticleFX?.Tick(deltaTime);

            // The off-screen check runs only when the current frame is wider than one pixel.
            if (!IsVisibleOnScreen && Animator.GetCurrentFrameRect().Width > 1)
            {
                var camera = Scene2d.Active.CurrentCamera;
                float directionAlign = 0f;

                if (camera != null)
                {
                    Vector2 camCenter = camera.CenterPos;
                    Vector3 directionToCenter = ParisMath.To3D(camCenter) - Position;
                    directionToCenter = ParisMath.NormalizedOrZero(directionToCenter);

                    Vector3 velocityDir = ParisMath.NormalizedOrZero(BodyComponent.Displacement.Speed);
                    // Dot product of the unit velocity and the unit vector toward the camera
                    // centre: 1 heads straight at it, 0 is sideways or stationary, and -1 heads
                    // straight away.
                    directionAlign = Vector3.Dot(velocityDir, directionToCenter);
                }

                // Sideways and stationary projectiles count as moving toward the screen, so only
                // those heading away from the centre build up off-screen time.
                bool movingToScreen = directionAlign >= 0;
                Vector2 position2D = ParisMath.To2D(Position);
                bool canSurviveAboveScreen = !movingToScreen && CanBeAboveScreenWhileDropping && BodyComponent.Displacement.MaxSpeed.Z < 0 && position2D.Y < camera.CenterPos.Y;

                if (movingToScreen || canSurviveAboveScreen)
                {
                    _offscreenTimer = 0;
                }
                else
                {
                    // Time accumulates only over consecutive ticks spent heading away; turning
                    // toward the screen or becoming visible sets it back to 0.
                    _offscreenTimer += deltaTime;
                    if (_offscreenTimer >= MinimumOffScreenTimeBeforeDestroying)
                    {
                        Despawn();
                        _offscreenTimer = 0;
                    }
                }
            }
            else
            {
                _offscreenTimer = 0;
            }

            // Counted down on every tick, in either state, until it is no longer positive.
            if (_armingDelayTimer > 0)
            {
                _armingDelayTimer -= deltaTime;
            }
        }

        /// <summary>
        /// The trail is attached at the animator's first anchor point, mirrored by facing and moved
        /// 0.1 back along Y; other children use the base attachment.
        /// </summary>
        protected override Vector3 GetChildAttachmentPoint(GameObject2d child)
        {
            if (_trailParticleFX != null && child == _trailParticleFX)
            {
                Vector2 animPoint = ParisMath.InvertFacing(Animator.GetAnchorPoint(0), IsFacingRight);
                return Position + ParisMath.To3D(animPoint) + (-.1f * Vector3.UnitY);
            }

            return base.GetChildAttachmentPoint(child);
        }

        public override void Render()
        {
            // The trail is drawn before the projectile itself.
            _trailParticleFX?.Render();

            base.Render();
        }

        public override void RenderShadow()
        {
            // No shadow is drawn while the projectile is hidden, such as during a blink or a death
            // with no animation.
            if (HasShadow && Visible)
            {
                _shadow.Render(GetRenderFlatPriority());
            }

            base.RenderShadow();
        }

        /// <summary>
        /// The editor always previews the plain Active animation, whatever the direction.
        /// </summary>
        public override void RenderEditor()
        {
            base.RenderEditor();

            Animator.CurrentAnimationID = ActiveAnimation.GetAnimID();
        }

        /// <summary>
        /// Priority order: a custom target, then friendly fire to everyone, then enemies for
        /// projectiles from players, from players' projectiles or from enemies thrown by an
        /// opponent, and otherwise players.
        /// </summary>
        protected virtual AttackTargetType GetAttackTarget()
        {
            if (CustomAttackTarget != AttackTargetType.NotSet)
            {
                return CustomAttackTarget;
            }
            else if (_currentAttack?.CanFriendlyFire == true)
            {
                return AttackTargetType.PlayersAndEnemies;
            }
            else if (Owner is Player || (Owner as Projectile)?.Owner is Player || (Owner is Enemy && (Owner as Enemy).IsThrownByOpponent))
            {
                return AttackTargetType.Enemies;
            }

            return AttackTargetType.Players;
        }

        /// <summary>
        /// Sets the animator to a directional animation and reports its vertical flip;
        /// horizontalFlip always comes back false, and the horizontal flip is left to the callers.
        /// The strict-2D branch tests the given dir, while the other branch tests the
        /// ThrowDirection property. Only the fallback animation can be reversed.
        /// </summary>
        protected void SelectDirectionalAnimation(Vector3 dir, AnimationID diagonalUpAnim, AnimationID diagonalDownAnim, bool diagonalDownAnimVerticalFlip, AnimationID verticalUpAnim, AnimationID verticalDownAnim, bool verticalDownAnimVerticalFlip, AnimationID defaultAnim, bool reverseOnFlip, out bool horizontalFlip, out bool verticalFlip)
        {
            horizontalFlip = false;
            verticalFlip = false;
            if (IsStrictly2D)
            {
                // Strict 2D: for example dir (0.6, 0, 0.8) has |Z| above 0.55 and Z positive, so
                // the diagonal-up animation is chosen; with that animation empty, it falls through
                // to the fallback.
                if (Math.Abs(dir.Z) > 0.55f)
                {
                    if (dir.Z > 0 && !diagonalUpAnim.IsEmpty)
                    {
                        Animator.CurrentAnimationID = diagonalUpAnim.GetAnimID();

                        verticalFlip = false;

                        return;
                    }
                    else if (dir.Z < 0 && !diagonalDownAnim.IsEmpty)
                    {
                        Animator.CurrentAnimationID = diagonalDownAnim.GetAnimID();

                        verticalFlip = diagonalDownAnimVerticalFlip;

                        return;
                    }
                }
            }
            else
            {
                // Example: ThrowDirection (0.5, -0.8, 0) has |X| above 0.3 and a negative Y, so
                // diagonal up is chosen. For (0.2, 0.98, 0), |X| is at most 0.3 and |Y| above 0.7,
                // so vertical down is chosen with its own flip flag.
                if (Math.Abs(ThrowDirection.X) > 0.3f)
                {
                    if (ThrowDirection.Y < 0 && !diagonalUpAnim.IsEmpty)
                    {
                        Animator.CurrentAnimationID = diagonalUpAnim.GetAnimID();

                        verticalFlip = false;

                        return;
                    }
                    else if (ThrowDirection.Y > 0 && !diagonalDownAnim.IsEmpty)
                    {
                        Animator.CurrentAnimationID = diagonalDownAnim.GetAnimID();

                        verticalFlip = diagonalDownAnimVerticalFlip;

                        return;
                    }
                }
                else if (Math.Abs(ThrowDirection.Y) > 0.7f)
                {
                    if (ThrowDirection.Y < 0 && !verticalUpAnim.IsEmpty)
                    {
                        Animator.CurrentAnimationID = verticalUpAnim.GetAnimID();

                        verticalFlip = false;

                        return;
                    }
                    else if (ThrowDirection.Y > 0 && !verticalDownAnim.IsEmpty)
                    {
                        Animator.CurrentAnimationID = verticalDownAnim.GetAnimID();

                        verticalFlip = verticalDownAnimVerticalFlip;

                        return;
                    }
                }
            }

            // Fallback: an empty default sets animation id 0.
            Animator.CurrentAnimationID = defaultAnim.IsEmpty ? 0 : defaultAnim.GetAnimID();

            if (ThrowDirection.X < 0 && reverseOnFlip)
            {
                Animator.PlayReversed();
            }
        }

        /// <summary>
        /// Records the direction, picks the pre-active or active animation set, then works out the
        /// horizontal and vertical flips and keeps the trail in step.
        /// </summary>
        protected virtual void ApplyThrowDirection(Vector3 dir)
        {
            ThrowDirection = dir;

            bool horizontalFlip = false;
            bool verticalFlip = false;

            // The pre-active set is used once per flight; a later call, such as the one StateIdle
            // makes when _preActiveTimer runs out, switches to the active set.
            if (!_playedPreActive && !PreActiveAnimation.IsEmpty)
            {
                SelectDirectionalAnimation(dir, PreActiveDiagonalUpAnimation, PreActiveDiagonalDownAnimation, PreActiveDiagonalDownAnimationVerticalFlip, PreActiveVerticalUpAnimation, PreActiveVerticalDownAnimation, PreActiveVerticalDownAnimationVerticalFlip, PreActiveAnimation, PreActiveAnimationReverseOnFlip, out horizontalFlip, out verticalFlip);
                _playedPreActive = true;
                _preActiveTimer = Animator.GetAnimationDuration(Animator.CurrentAnimationID);
            }
            else
            {
                SelectDirectionalAnimation(dir, ActiveDiagonalUpAnimation, ActiveDiagonalDownAnimation, ActiveDiagonalDownAnimationVerticalFlip, ActiveVerticalUpAnimation, ActiveVerticalDownAnimation, ActiveVerticalDownAnimationVerticalFlip, ActiveAnimation, ActiveAnimationReverseOnFlip, out horizontalFlip, out verticalFlip);
            }

            if (CanFlipHorizontal)
            {
                horizontalFlip = ThrowDirection.X < 0;
            }
            if (CanFlipVertical)
            {
                // The direction test is XORed with the animation's own flip. In a 3D scene with Z
                // > 0, a diagonal-down animation that is already flipped ends up unflipped.
                verticalFlip = (Scene.Is3D ? ThrowDirection.Z > 0 : ThrowDirection.Y < 0) != verticalFlip;
            }
            HorizontalFlipped = horizontalFlip;
            VerticalFlipped = verticalFlip;

            // The trail is mirrored with the sprite and moved to the new attachment point at once,
            // so it does not lag behind the new orientation.
            if (_trailParticleFX != null)
            {
                _trailParticleFX.HorizontalFlipped = horizontalFlip;
                _trailParticleFX.Position = GetChildPosition(_trailParticleFX);
                _trailParticleFX.ResetLinkPosition();
            }
        }

        /// <summary>
        /// Sets up one flight. It is also called again for each bounce, which applies the
        /// direction, collision targets, damage info and arming delay anew.
        /// </summary>
        public virtual void Throw(GameObject2d owner, ProjectileAttackStats attack, Vector3 acceleration, Vector3 speed, Vector3 maxSpeed, GameObject2d[] objectsToIgnore = null)
        {
            // Without an attack, the direction comes from max speed. A zero vector on the chosen
            // source leaves the direction at zero.
            bool isDirBasedOnMaxSpeed = attack?.IsProjectileDirFromMaxSpeed ?? true;
            Vector3 dir = Vector3.Zero;
            if (isDirBasedOnMaxSpeed && maxSpeed != Vector3.Zero)
            {
                dir = Vector3.Normalize(maxSpeed);
            }
            else if (!isDirBasedOnMaxSpeed && speed != Vector3.Zero)
            {
                dir = Vector3.Normalize(speed);
            }

            ApplyThrowDirection(dir);

            // Acceleration is stored as magnitudes per axis, while speed and max speed keep their
            // signs.
            BodyComponent.Displacement.Acceleration = ParisMath.Abs(acceleration);
            BodyComponent.Displacement.Speed = speed;
            BodyComponent.Displacement.MaxSpeed = maxSpeed;

            Owner = owner;
            ObjectsToIgnore = objectsToIgnore;

            _currentAttack = attack;

            // Only a machine with authority detects enemy hits. Player hits are detected by the
            // authority, or by every machine when local players are authoritative. For example, an
            // Enemies target on a client without authority gets no collision type at all.
            switch (GetAttackTarget())
            {
                case AttackTargetType.PlayersAndEnemies:
                    {
                        BodyComponent.CollisionType = CollisionFlag.NONE;

                        if (HasAuthority)
                        {
                            BodyComponent.CollisionType |= CollisionFlag.ENEMY;
                        }

                        if (HasAuthority || EngineSettings.Singleton.LocalPlayersAuthoritative)
                        {
                            BodyComponent.CollisionType |= CollisionFlag.PLAYER;
                        }

                        break;
                    }
                case AttackTargetType.Enemies:
                    {
                        BodyComponent.CollisionType = HasAuthority ? CollisionFlag.ENEMY : CollisionFlag.NONE;
                        break;
                    }
                case AttackTargetType.Players:
                default:
                    {
                        BodyComponent.CollisionType = (HasAuthority || EngineSettings.Singleton.LocalPlayersAuthoritative) ? CollisionFlag.PLAYER : CollisionFlag.NONE;
                        break;
                    }
            }

            // Damage info is rebuilt for every throw; with deferred activation it starts nullified
            // and StateDead may bring it back.
            _currentDamageInfo = attack?.GenerateDamageInfo(this);

            if (ActivateDamageOnDeath || ActivateDamageOnPostDeath)
            {
                _currentDamageInfo?.NullifyAttack();
            }

            // Invalidated so the collision manager reads the new collision type and damage
            // information.
            Scene2d.Active.CollisionManager.InvalidateGameObject(this);

            _armingDelayTimer = ArmingDelay;
        }

        /// <summary>
        /// Only the authority kills the projectile at the time limit; elsewhere it stays in Idle,
        /// so this runs again on every later Idle tick while the limit is still reached.
        /// </summary>
        protected virtual void OnTimeLimit()
        {
            if (HasAuthority)
            {
                _fsm.ChangeState((byte)ProjectileState.Dead);
            }
            else
            {
                StopAnimation();
            }
        }

        protected virtual void OnHitWall(bool hasHitGround)
        {
            // Ignored when inactive or already dead, so several wall contacts cannot start a
            // second death.
            if (!Active || _fsm.IsInState((byte)ProjectileState.Dead))
            {
                return;
            }

            _isDeathByGroundHit = hasHitGround;

            if (IsVisibleOnScreen)
            {
                AudioManager.Singleton.PlaySound(HitWallSound);
            }

            // Bounce: the speed on each collided axis is reversed and scaled. For example, a
            // ground hit at (200, 0, -150) becomes Z 105 and X 240, while Y, which is under 30,
            // becomes ±30 with a random sign because the old Y was zero.
            if (_bounceCounter < _bounceTotal)
            {
                var bouncePercentX = 0.7f;
                var bouncePercentY = bouncePercentX;
                var bouncePercentZ = 1.2f;
                var minimumUpwardsForce = 30;

                var vel = BodyComponent.Displacement.Speed;

                // A contact on X or Y reverses that axis and keeps 70 percent of it.
                if (BodyComponent.HasCollidedWithPlayfieldOnX)
                {
                    vel.X *= -bouncePercentX;
                }
                if (BodyComponent.HasCollidedWithPlayfieldOnY)
                {
                    vel.Y *= -bouncePercentY;
                }

                // A contact on Z reverses Z and keeps 70 percent of it, and scales X and Y by 1.2.
                if (BodyComponent.HasCollidedWithPlayfieldOnZ)
                {
                    vel.Z *= -bouncePercentX;

                    vel.X *= bouncePercentZ;
                    vel.Y *= bouncePercentZ;

                    if (Math.Abs(vel.X) < minimumUpwardsForce)
                    {
                        int sign = Math.Sign(BodyComponent.Displacement.Speed.X);
                        if (sign == 0)
                        {
                            sign = ParisMath.GetRandom() < 0.5 ? -1 : 1;
                        }
                        vel.X = sign * minimumUpwardsForce;
                    }
                    if (Math.Abs(vel.Y) < minimumUpwardsForce)
                    {
                        int sign = Math.Sign(BodyComponent.Displacement.Speed.Y);
                        if (sign == 0)
                        {
                            sign = ParisMath.GetRandom() < 0.5 ? -1 : 1;
                        }
                        vel.Y = sign * minimumUpwardsForce;
                    }
                }

                // The bounce goes through Throw with the same owner and attack, so the arming
                // delay and damage info start again; no ignore list is passed, so ObjectsToIgnore
                // becomes null.
                _bounceCounter++;

                Throw(Owner, _currentAttack, BodyComponent.Displacement.Acceleration, vel, BodyComponent.Displacement.MaxSpeed);
            }
            else if (HasAuthority)
            {
                _fsm.ChangeState((byte)ProjectileState.Dead);
            }
            else
            {
                StopAnimation();
            }
        }

        /// <summary>
        /// Runs only for damaging outcomes; only the authority changes state or notifies the owner.
        /// </summary>
        protected virtual void OnHitTarget(AttackResult attackResult)
        {
            if (!Active)
            {
                return;
            }

            if (!_fsm.IsInState((byte)ProjectileState.Dead) && DieOnHitTarget)
            {
                if (HasAuthority)
                {
                    _fsm.ChangeState((byte)ProjectileState.Dead);
                }
            }

            if (HasAuthority)
            {
                SendMessage(Owner, (int)GameMessageType.ProjectileHit, new ProjectileHitMessageInfo(this, attackResult));
            }
        }

        public override void OnMovedOutsideScene()
        {
            // A machine without authority reacts only when the despawn is meant to be notified.
            if (!HasAuthority)
            {
                if (!ShouldNotifyDespawn)
                {
                    return;
                }
            }

            // Projectiles younger than one second survive leaving the scene, which gives ones
            // spawned near the edge time to enter.
            if (DieOnOutsideScene && _timeAlive >= 1)
            {
                Despawn();
            }
        }

        public override void OnAttackOutcome(AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex)
        {
            base.OnAttackOutcome(attackResult, attackBoxIndex, vulnerabilityBoxIndex);

            var victim = attackResult.Victim as Character;

            // Only outcomes that did damage count as target hits; hit effects are spawned for any
            // extended result, damaging or not.
            if (attackResult.DidDamage)
            {
                OnHitTarget(attackResult);
            }

            if (attackResult is AttackResultEx)
            {
                AttackResultEx attackResultEx = (AttackResultEx)attackResult;
                attackResultEx.SpawnHitFX();
            }
        }

        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);

            // Deflections received from the network are applied with replicate false, so they are
            // not sent out again.
            if (messageType == (int)GameNetworkMessageType.ProjectileDeflected)
            {
                GameObjectNetworkMessageExtraInfo info = (GameObjectNetworkMessageExtraInfo)param;
                Assert.Throw(info.GameObject != null, "No matching GameObject found for Deflect.");

                Deflect(info.GameObject, false);
            }
        }

        public void Deflect(GameObject2d instigator, bool replicate = true)
        {
            // While connected, the deflection is marked at once, so CanBeDeflected turns false,
            // and is sent as a message; the reversal itself runs when ProcessMessage receives it
            // and calls back here with replicate false.
            if (replicate && NetworkManager.Singleton.IsConnected)
            {
                WasDeflected = true;
                SendMessage(this, (int)GameNetworkMessageType.ProjectileDeflected, new GameObjectNetworkMessageExtraInfo(instigator), true, true);
                return;
            }

            Deflector = instigator;

            Deflect();
        }

        /// <summary>
        /// Credits a deflecting player in the stats, then either kills the projectile or reverses
        /// its direction, speed and max speed. Acceleration is stored as magnitudes and is left as
        /// it is.
        /// </summary>
        protected virtual void Deflect()
        {
            if (Deflector is Player)
            {
                StatsManager.Singleton.IncrementStatForSave(((Player)Deflector).CurrentSave, (int)GameStatsID.ProjectilesDeflected, 1f);
            }

            if (DieOnDeflect)
            {
                AudioManager.Singleton.PlaySound(HitWallSound);

                Kill();

                return;
            }

            // After the pre-active phase, this picks the active animation set for the reversed
            // direction and flips the sprite to match.
            ApplyThrowDirection(-ThrowDirection);

            BodyComponent.Displacement.Speed = -BodyComponent.Displacement.Speed;
            BodyComponent.Displacement.MaxSpeed = -BodyComponent.Displacement.MaxSpeed;
            Scene2d.Active.CollisionManager.InvalidateGameObject(this);
            WasDeflected = true;
        }

        /// <summary>
        /// Only the authority can kill; on other machines this does nothing.
        /// </summary>
        public virtual void Kill()
        {
            if (HasAuthority)
            {
                _fsm.ChangeState((byte)ProjectileState.Dead);
            }
        }

        public override DamageInfo GetAttackBoxDamageInfo(int index)
        {
            // During the arming delay attack boxes carry no damage; after it they return the
            // current damage info, which may be nullified.
            if (_armingDelayTimer <= 0)
            {
                return _currentDamageInfo;
            }

            return null;
        }

        /// <summary>
        /// Maps the body's collision type, WasDeflected and authority to the attack box type.
        /// Example: a body of exactly ENEMY with authority and no deflection gives BREAKABLE |
        /// PLAYER. A combined PLAYER | ENEMY type falls through to the third branch.
        /// </summary>
        public override CollisionFlag GetAttackBoxDefaultType()
        {
            if (BodyComponent != null)
            {
                if (BodyComponent.CollisionType == CollisionFlag.ENEMY)
                {
                    if (WasDeflected)
                        return CollisionFlag.BREAKABLE | CollisionFlag.ENEMY;
                    else if (!HasAuthority)
                        return CollisionFlag.BREAKABLE;
                    else
                        return CollisionFlag.BREAKABLE | CollisionFlag.PLAYER;
                }
                else if (BodyComponent.CollisionType == CollisionFlag.PLAYER)
                {
                    if (WasDeflected)
                    {
                        if (!HasAuthority)
                            return CollisionFlag.BREAKABLE;
                        else
                            return CollisionFlag.BREAKABLE | CollisionFlag.PLAYER;
                    }
                    else
                        return CollisionFlag.BREAKABLE | CollisionFlag.ENEMY;
                }
                else if ((BodyComponent.CollisionType & CollisionFlag.ENEMY) != 0)
                {
                    if (!HasAuthority)
                        return CollisionFlag.BREAKABLE | CollisionFlag.ENEMY;
                    else
                        return CollisionFlag.BREAKABLE | CollisionFlag.ENEMY | CollisionFlag.PLAYER;
                }
            }

            return CollisionFlag.NONE;
        }

        public override Range Get3DAttackBoxDepth(int index)
        {
            // The damage depth range is moved to the projectile's Y position; with no damage info
            // the range is zero.
            if (_currentDamageInfo != null)
                return _currentDamageInfo.Depth.Offset(Position.Y);
            else
                return Range.Zero;
        }

        /// <summary>
        /// The count falls back from vulnerability boxes, to attack boxes, to a single body box;
        /// GetVulnerabilityBox follows the same order, so its indices match this count.
        /// </summary>
        public override int GetVulnerabilityBoxCount()
        {
            if (Animator.GetVulnerabilityBoxCount() > 0)
            {
                return Animator.GetVulnerabilityBoxCount();
            }
            else if (Animator.GetAttackBoxCount() > 0)
            {
                return Animator.GetAttackBoxCount();
            }
            else if (BodyComponent != null)
            {
                return 1;
            }

            return 0;
        }

        public override Rectangle GetVulnerabilityBox(int index, bool global = true)
        {
            if (Animator.GetVulnerabilityBoxCount() > 0)
            {
                return Animator.GetVulnerabilityBox(index, global);
            }
            else if (Animator.GetAttackBoxCount() > 0)
            {
                return Animator.GetAttackBox(index, global);
            }
            else if (BodyComponent != null)
            {
                // Global requests get the body's collision at its world position, local ones its
                // raw collision rectangle.
                if (global)
                    return BodyComponent.GetCollisionAtWorldPos();
                else
                    return BodyComponent.CollisionRect;
            }

            return Rectangle.Empty;
        }

        public override Range Get3DVulnerabilityBoxDepth(int index)
        {
            return VulnerabilityBoxDepth.Offset(Position.Y);
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Only the Tick step is handled. Each tick runs the trail, the pre-active timer, the
        /// flying sound, the time limit, dynamic animation and the wall checks, in that order.
        /// </summary>
        public virtual void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Tick:
                    {
                        if (_trailParticleFX != null)
                        {
                            // The trail is aimed opposite to the velocity: the direction is turned
                            // by pi and the tilt is negated, after mirroring by facing.
                            AnglePair angles = ParisMath.GetAnglePair(ParisMath.InvertFacing(BodyComponent.Displacement.Speed, IsFacingRight));

                            _trailParticleFX.AngleOffsetRadians = new AnglePair(angles.Direction + MathHelper.Pi, -angles.Tilt);

                            if (!_trailStarted)
                            {
                                _trailParticleFX.StartEmitters();
                                _trailStarted = true;
                            }
                        }

                        // When the pre-active animation runs out, the direction is applied again,
                        // which switches to the active set.
                        if (_preActiveTimer > 0)
                        {
                            _preActiveTimer -= deltaTime;

                            if (_preActiveTimer <= 0)
                            {
                                ApplyThrowDirection(ThrowDirection);
                            }
                        }

                        if (IsVisibleOnScreen && ParisMath.ToVector2(BodyComponent.Displacement.Speed) != Vector2.Zero)
                        {
                            AudioManager.Singleton.PlaySound(FlySoundLoop);
                        }

                        _timeAlive += deltaTime;
                        // At or past the limit, for example 3 s reached after 180 ticks of about
                        // 0.0167 s, OnTimeLimit runs.
                        if (DieOnTimeLimit && _timeAlive >= CurrentTimeLimit)
                        {
                            OnTimeLimit();
                        }

                        if (ChangeAnimDynamically)
                        {
                            // Skipped while the squared speed is within 0.01 of zero, where
                            // normalizing the speed would not give a usable direction.
                            if (!ParisMath.WithinEpsilon(BodyComponent.Displacement.Speed.LengthSquared(), 0, 0.01f))
                            {
                                Vector3 dir = Vector3.Normalize(BodyComponent.Displacement.Speed);

                                bool horizontalFlip = false;
                                bool verticalFlip = false;

                                // The same set ApplyThrowDirection would pick now: the active set
                                // once the pre-active one has been used or when there is none.
                                // Unlike there, the vertical flip is not XORed here.
                                if (_playedPreActive || PreActiveAnimation.IsEmpty)
                                {
                                    SelectDirectionalAnimation(dir, ActiveDiagonalUpAnimation, ActiveDiagonalDownAnimation, ActiveDiagonalDownAnimationVerticalFlip, ActiveVerticalUpAnimation, ActiveVerticalDownAnimation, ActiveVerticalDownAnimationVerticalFlip, ActiveAnimation, ActiveAnimationReverseOnFlip, out horizontalFlip, out verticalFlip);
                                }
                                else
                                {
                                    SelectDirectionalAnimation(dir, PreActiveDiagonalUpAnimation, PreActiveDiagonalDownAnimation, PreActiveDiagonalDownAnimationVerticalFlip, PreActiveVerticalUpAnimation, PreActiveVerticalDownAnimation, PreActiveVerticalDownAnimationVerticalFlip, PreActiveAnimation, PreActiveAnimationReverseOnFlip, out horizontalFlip, out verticalFlip);
                                }

                                if (CanFlipHorizontal)
                                {
                                    horizontalFlip = dir.X < 0;
                                }

                                HorizontalFlipped = horizontalFlip;
                                VerticalFlipped = verticalFlip;
                            }
                        }

                        // Check for playfield collisions
                        var playfieldWallCollision = false;
                        // A Z-axis hit counts when the speed's sign matches the collision's sign
                        // on Z; on X and Y, when the signs are opposite. For example, X speed 50
                        // against a collision X of -3 gives 1 = -(-1), so it counts.
                        if (CanHitWallOnZ && BodyComponent.HasCollidedWithPlayfieldOnZ && Math.Sign(BodyComponent.Displacement.Speed.Z) == Math.Sign(BodyComponent.PlayfieldCollision.Z))
                        {
                            playfieldWallCollision = true;
                        }
                        if ((CanHitWallOnX && BodyComponent.HasCollidedWithPlayfieldOnX && Math.Sign(BodyComponent.Displacement.Speed.X) == -Math.Sign(BodyComponent.PlayfieldCollision.X)) ||
                            (CanHitWallOnY && BodyComponent.HasCollidedWithPlayfieldOnY && Math.Sign(BodyComponent.Displacement.Speed.Y) == -Math.Sign(BodyComponent.PlayfieldCollision.Y)) ||
                            playfieldWallCollision)
                        {
                            // A projectile pushed against a breakable body, whose own attack box
                            // type includes BREAKABLE, leaves the tick without a wall hit.
                            if (BodyComponent.PushedAgainst != null && (GetAttackBoxDefaultType() & CollisionFlag.BREAKABLE) != 0 && (BodyComponent.PushedAgainst.CollisionType & CollisionFlag.BREAKABLE) != 0)
                            {
                                break;
                            }

                            // The Z flag is passed on so a ground hit can choose the ground death
                            // animation.
                            OnHitWall(playfieldWallCollision);
                        }

                        break;
                    }
            }

        }
        /// <summary>
        /// Constructor sets up the death; each Tick moves through the death animation, post-death
        /// effects and blinking until _deathComplete; Destructor drops the effect references.
        /// </summary>
        public virtual void StateDead(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        if (_trailParticleFX != null)
                        {
                            _trailParticleFX.StopEmitters();
                        }

                        // Damage is nullified first. Only with NullifyDamageOnDeath false can
                        // on-death activation bring back a damage info nullified at throw.
                        if (NullifyDamageOnDeath)
                        {
                            _currentDamageInfo?.NullifyAttack();
                        }

                        if (!NullifyDamageOnDeath && ActivateDamageOnDeath && _currentAttack != null && _currentDamageInfo != null && !_currentDamageInfo.IsValid)
                        {
                            _currentDamageInfo?.RefreshAttack();

                            Scene2d.Active.CollisionManager.InvalidateGameObject(this);
                        }

                        // Movement stops as soon as the projectile dies.
                        BodyComponent.Displacement.ResetSpeed();

                        if (_deathFX == null && !string.IsNullOrEmpty(DeathParticleFXPath))
                        {
                            _deathFX = (ParticleFX)GameObjectPoolManager.Singleton.SpawnObject(DeathParticleFXPath, Position);
                        }

                        AudioManager.Singleton.PlaySound(DeathSound);

                        // With no death animation the projectile is hidden at once and the Tick
                        // step goes straight to the post-death handling.
                        if (CurrentDeathAnimation.IsEmpty)
                        {
                            Visible = false;
                        }
                        else
                        {
                            Animator.CurrentAnimationID = CurrentDeathAnimation.GetAnimID();
                        }

                        if (StopAnimationForBlinkOnDeath && BlinkOnDeath)
                        {
                            Paused = true;
                        }

                        _hasPlayedPostDeathSound = false;

                        _deathTimer = 0;

                        break;
                    }
                case FSM.StateStep.Tick:
                    {
                        // Blinking replaces the animation-based flow; once the blink duration has
                        // passed, the death is complete.
                        if (BlinkOnDeath)
                        {
                            if (!WaitForAnimationFinishForBlinkOnDeath || Animator.Finished)
                            {
                                // The projectile is visible for the first half of each double
                                // interval. With an interval of 0.1, it shows for timer values in
                                // [0, 0.1), hides for [0.1, 0.2), and so on.
                                Visible = _deathTimer % (GameSettings.Singleton.DeathBlinkInterval * 2) < GameSettings.Singleton.DeathBlinkInterval;

                                _deathTimer += deltaTime;
                                if (_deathTimer > GameSettings.Singleton.DeathBlinkDuration)
                                {
                                    _deathComplete = true;
                                }
                            }
                        }
                        else
                        {
                            // Without blinking, _deathTimer measures how long the death animation
                            // has been running, for DeathAnimationDuration.
                            _deathTimer += deltaTime;

                            if (CurrentDeathAnimation.IsEmpty || Animator.CurrentAnimationID == CurrentDeathAnimation.GetAnimID())
                            {
                                // The death phase ends when there is no death animation, when the
                                // animator finishes with a zero duration, or when a positive
                                // duration has elapsed.
                                if (CurrentDeathAnimation.IsEmpty ||
                                    (DeathAnimationDuration <= 0 && Animator.Finished) ||
                                    (DeathAnimationDuration > 0 && _deathTimer >= DeathAnimationDuration))
                                {
                                    // Post-death effects, the post-death sound and deferred damage
                                    // follow; each is guarded so it happens at most once per
                                    // death.
                                    if (_postDeathFX == null && !string.IsNullOrEmpty(PostDeathParticleFXPath))
                                    {
                                        _postDeathFX = (ParticleFX)GameObjectPoolManager.Singleton.SpawnObject(PostDeathParticleFXPath, Position);
                                    }

                                    if (!_hasPlayedPostDeathSound)
                                    {
                                        AudioManager.Singleton.PlaySound(PostDeathSound);
                                        _hasPlayedPostDeathSound = true;
                                    }

                                    if (!NullifyDamageOnDeath && ActivateDamageOnPostDeath && _currentAttack != null && _currentDamageInfo != null && !_currentDamageInfo.IsValid)
                                    {
                                        _currentDamageInfo?.RefreshAttack();

                                        Scene2d.Active.CollisionManager.InvalidateGameObject(this);
                                    }

                                    // A post-death animation extends the death; without one, the
                                    // death is complete at once.
                                    if (!PostDeathAnimation.IsEmpty)
                                    {
                                        Animator.CurrentAnimationID = PostDeathAnimation.GetAnimID();
                                    }
                                    else
                                    {
                                        _deathComplete = true;
                                    }
                                }
                            }
                            else if (!PostDeathAnimation.IsEmpty || Animator.CurrentAnimationID == PostDeathAnimation.GetAnimID())
                            {
                                if (Animator.Finished)
                                {
                                    _deathComplete = true;
                                }
                            }
                        }

                        if (_deathComplete)
                        {
                            StopAnimation();

                            // Despawning waits while either death effect is still active, and is
                            // skipped on a machine without authority while the despawn is meant to
                            // be notified.
                            if ((_deathFX != null && _deathFX.Active) ||
                                (_postDeathFX != null && _postDeathFX.Active) ||
                                (!HasAuthority && ShouldNotifyDespawn))
                            {
                                break;
                            }

                            Despawn();
                        }

                        break;
                    }
                case FSM.StateStep.Destructor:
                    {
                        // The effect references are cleared when the machine leaves Dead, so a
                        // later death can spawn new ones.
                        _deathFX = null;
                        _postDeathFX = null;
                        break;
                    }
            }
        }
        #endregion
    }
}
