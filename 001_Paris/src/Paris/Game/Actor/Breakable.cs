/*
 * Runs a destructible scene object as a state machine that goes from Idle through PreDeath, Death
 * and PostDeath, with side branches for being kicked around by players (Bumped) and carried by
 * another object (HeldByNPC). Class-scoped editor properties pick the death stage at which the
 * pickup drops, the on-death attacks fire, the shadow hides and the object despawns. Each
 * death-stage constructor calls the Process helpers with its own stage, so each configured event
 * fires in at most one stage. Hits arrive through ProcessAttackResult, which either flashes the
 * object or, once it is dead, starts PreDeath; hits processed from a network message are queued
 * and applied at the start of the next Tick. Init resolves the on-death attack names and fills
 * object pools, Reset restores physics and bump fields and re-enters Idle, and the packet
 * write/read pair mirrors state, animation and the holder link.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.Game.Data;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Save;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.Types;
using Paris.Game.Actor.Camera;
using Paris.Game.Damage;
using Paris.Game.Data;
using Paris.Game.Effects;
using Paris.Game.System;
using Paris.System.FSM;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Range = CalteRia.Types.Range;

namespace Paris.Game.Actor;

/// <summary>
/// Behaves as a non-player character that never reports being hurt, knocked down or jumping, and
/// reports KO while in any of the three death states. ICameraBlockWaveObject lets the camera block
/// and wave logic wait on it, and IHeldItem lets another object carry and throw it.
/// </summary>
public class Breakable : NonPlayerCharacter, ICameraBlockWaveObject, IHeldItem
{
    /// <summary>
    /// Chooses the stage at which a configured event fires. The Process helpers are only ever
    /// called with PreDeath, Death or PostDeath, so None makes an event never fire.
    /// </summary>
    public enum BreakableDeathState
    {
        None = 0,
        PreDeath = 1,
        Death = 2,
        PostDeath = 3,
    }

    /// <summary>
    /// State ids for the state machine; AddStates registers the handlers in this same order, and
    /// the ids are sent as bytes by the packet code and the pending state change.
    /// </summary>
    protected enum BreakableState
    {
        Idle = 0,

        PreDeath,
        Death,
        PostDeath,

        Bumped,
        HeldByNPC,

        Count,

        /// <summary>
        /// Equal to Count (6 here), the first id free for states added after HeldByNPC.
        /// </summary>
        Custom = Count,
    }

    protected const string CATEGORY_CLASS_BREAKABLE = "Class - Breakable";
    protected const string CATEGORY_INSTANCE_BREAKABLE = "Instance - Breakable";

    /// <summary>
    /// Played when PreDeath starts. If the object is flipped and the animator has an animation
    /// named with this ID plus "flip", that variant plays instead; an empty ID plays nothing.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Animation")]
    [Description("The animation to play when this breakable dies.")]
    public AnimationID PreDeathAnimation { get; set; } = new AnimationID();

    /// <summary>
    /// An empty ID makes DisapearOnDeath true and makes Death either despawn at once (DespawnEvent
    /// Death) or move to PostDeath on its first tick.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Animation")]
    [Description("The animation to play when this breakable dies.")]
    public AnimationID DeathAnimation { get; set; } = new AnimationID();

    /// <summary>
    /// Played when PostDeath starts, with the same "flip" variant lookup as the other death
    /// animations.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Animation")]
    [Description("The animation to play after this breakable has died.")]
    public AnimationID PostDeathAnimation { get; set; } = new AnimationID();

    /// <summary>
    /// At zero or less, PreDeath ends when the animation is invalid or finished; above zero, it
    /// ends once that many seconds of unfrozen time have passed, whatever the animation is doing.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Animation")]
    [Description("Amount of time the breakable will loop playing the PreDeath animation before playing the Death.")]
    public float PreDeathAnimationDuration { get; set; }

    /// <summary>
    /// Only read when DespawnEvent is not Death; with Death despawning, the game-wide blink
    /// duration times the stage instead.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Animation")]
    [Description("Amount of time the breakable will loop playing the Death animation before playing the optional Post Death or becoming inactive (see DespawnEvent); 0 means just play & wait for anim to finish.")]
    public float DeathAnimationDuration { get; set; }

    /// <summary>
    /// Only read when DespawnEvent is PostDeath, since PostDeath does nothing on its ticks
    /// otherwise.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Animation")]
    [Description("Amount of time the breakable will loop playing the PostDeath animation becoming inactive (see DespawnEvent); 0 means just play & wait for anim to finish.")]
    public float PostDeathAnimationDuration { get; set; }

    /// <summary>
    /// Copied into AnimationOffset on every Reset.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Animation")]
    [DisplayName("AnimationOffset")]
    [Description("")]
    public Vector3 ManualAnimationOffset { get; set; } = Vector3.Zero;

    /// <summary>
    /// Pooled with three instances in Init and spawned at the object's position when PostDeath
    /// starts; while the spawned effect is active it holds off the final despawn.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - VFX")]
    [ActorPath("FX", typeof(ParticleFX))]
    [Description("The particle effect to spawn when the death animation finishes.")]
    public string PostDeathFXPath { get; set; } = "";

    /// <summary>
    /// Only applied when the spawned object is a ParticleFX.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - VFX")]
    [Description("Should the particle effect adhere to the dying actor's flip? (for directional deaths)")]
    public bool PostDeathFXInheritFlip { get; set; }

    /// <summary>
    /// Used when PreDeath starts: a negative hit direction flips the object, a positive one unflips
    /// it, and zero keeps the current facing.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("Change facing depending on hit's origin upon death?")]
    public bool FaceHitOnDeath { get; set; } = true;

    /// <summary>
    /// Resolved in Init to either melee or projectile stats; a lookup result of any other type
    /// leaves both fields null and nothing fires.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("(Optional) Attack to apply upon death.")]
    public string AttackOnDeath { get; set; } = "";

    /// <summary>
    /// Resolved the same way as AttackOnDeath, but fired by ProcessAttack2, which ignores the
    /// radius settings and AttackOnDeathShoot.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("(Optional) Second attack to apply upon death.")]
    public string AttackOnDeath2 { get; set; } = "";

    /// <summary>
    /// Only used for a melee AttackOnDeath: the attack starts normally and ExplodeOnCharacters is
    /// also run with a sphere centred at Position plus AttackRadiusOffset.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("(Optional) If > 0, instead of using attack boxes the attack will use a sphere with this radius to detect victims.")]
    public float AttackRadius { get; set; }

    /// <summary>
    /// With both radii set and targets PlayersAndEnemies, two explosions run: players with this
    /// radius and enemies with AttackRadius, e.g. 20 for players and 40 for enemies.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("(Optional) If > 0 and AttackRadius > 0, instead of using AttackRadius against players, the attack will use this radius.")]
    public float AttackRadiusPlayer { get; set; }

    /// <summary>
    /// Also chooses the collision flags of attack boxes in GetAttackBoxDefaultType, which throws
    /// for any value other than its three cases.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("(Optional) Type of targets to whom apply the attack upon death.")]
    public AttackTargetType AttackTargets { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("(Optional) If a radius is set, this will be the offset of the sphere.")]
    public Vector3 AttackRadiusOffset { get; set; } = Vector3.Zero;

    /// <summary>
    /// Stage at which AttackOnDeath fires; for a projectile with AttackOnDeathShoot set, this is
    /// instead the stage that must be active when the Shoot animation message arrives.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("For AttackOnDeath")]
    public BreakableDeathState AttackEvent { get; set; } = BreakableDeathState.PreDeath;

    /// <summary>
    /// Stage at which AttackOnDeath2 fires.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("For AttackOnDeath2")]
    public BreakableDeathState AttackEvent2 { get; set; } = BreakableDeathState.PreDeath;

    /// <summary>
    /// Only affects a projectile AttackOnDeath; a melee attack always fires when its stage starts.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("Should the Attack to apply upon death wait for the Shoot message in the animation?")]
    public bool AttackOnDeathShoot { get; set; }

    /// <summary>
    /// With DespawnEvent Death, makes blinking start on the first Death tick instead of after the
    /// death animation finishes.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("Blink while playing the Death animation, or blink after the Death animation has finished?")]
    public bool BlinkDuringDeath { get; set; }

    /// <summary>
    /// Only reached when DespawnEvent is PostDeath: at the end of PostDeath the object revives at
    /// full HP and returns to Idle instead of despawning, waiting for the ground if it has vertical
    /// death speed.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("")]
    public bool PostDeathResetToIdle { get; set; }

    /// <summary>
    /// Reset uses this to give the body gravity on Z, or zero acceleration and zero max speed.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("Whether this breakable is affected by gravity (falls down onto the nearest collision) or not.")]
    public bool UseGravity { get; set; }

    /// <summary>
    /// While set, Idle makes the object unhurtable until its first landing on the playfield.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("")]
    public bool CanOnlyBreakOnGround { get; set; }

    /// <summary>
    /// Stage at which DropPickup runs, the death trigger is messaged and PickupPath is spawned.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("")]
    public BreakableDeathState PickupSpawnEvent { get; set; } = BreakableDeathState.PreDeath;

    /// <summary>
    /// Stage at which the shadow is hidden; the blink-out paths also hide it through ToggleShadow.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("")]
    public BreakableDeathState RemoveShadowEvent { get; set; } = BreakableDeathState.PostDeath;

    /// <summary>
    /// PreDeath despawns at the end of PreDeath and skips Death; Death blinks out; PostDeath waits
    /// for the post-death animation or duration; None never despawns through these states.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("Remove object completely after pre/death/post? If set to Death: will blink out.")]
    public BreakableDeathState DespawnEvent { get; set; } = BreakableDeathState.Death;

    /// <summary>
    /// When not empty, Death sets X speed to this impulse's speed times HorizontalValue and uses
    /// its deceleration as X acceleration, with gravity on Z.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("")]
    public Impulse DeathHorizontalImpulse { get; set; } = new Impulse();

    /// <summary>
    /// Initial Z speed given when Death starts; when non-zero, a PostDeathResetToIdle revive waits
    /// until the object is on the ground.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("")]
    public float DeathVerticalSpeed { get; set; }

    /// <summary>
    /// Transparent turns flashing off; any other colour makes Death alternate the animator colour
    /// between this and white.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("(Optional) ")]
    public Color ColorFlashOnDeath { get; set; } = Color.Transparent;

    /// <summary>
    /// Seconds between colour toggles; with 0.05 the timer starts at 0.05 and each toggle adds 0.05
    /// back, so time overshooting zero carries into the next period.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("(Optional) ")]
    public float ColorFlashFrequency { get; set; } = 0.05f;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("(Playfield breakables) Disable repelling objects on the X axis?")]
    public bool ClassDisableRepulseOnX { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("(Playfield breakables) Disable repelling objects on the Y axis?")]
    public bool ClassDisableRepulseOnY { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance - Breakable")]
    [Description("(Playfield breakables) Disable repelling objects on the X axis?")]
    public bool InstanceDisableRepulseOnX { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance - Breakable")]
    [Description("(Playfield breakables) Disable repelling objects on the Y axis?")]
    public bool InstanceDisableRepulseOnY { get; set; }

    /// <summary>
    /// Either the class or the instance flag disables repulsion on an axis; Reset applies these
    /// only to playfield breakables.
    /// </summary>
    public bool DisableRepulseOnX => ClassDisableRepulseOnX || InstanceDisableRepulseOnX;
    public bool DisableRepulseOnY => ClassDisableRepulseOnY || InstanceDisableRepulseOnY;

    /// <summary>
    /// When false, DetectBump returns at once and the editor does not draw the bump zone.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("Whether or not characters can can bump into the breakable")]
    public bool BumpEnabled { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("Animation to play when bumped.")]
    public AnimationID BumpAnimation { get; set; } = new AnimationID();

    /// <summary>
    /// Offset by the object's position before testing; the default covers x from -6 to 6 and y from
    /// -8 to 0 relative to Position.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("Where to detect for bumps")]
    public Rectangle BumpZone { get; set; } = new Rectangle(-6, -8, 12, 8);

    /// <summary>
    /// A count drawn from this range on entering Bumped is the number of floor contacts before the
    /// object starts to fade.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("Number of times the bumped object can bounce")]
    public Range BumpBounceCount { get; set; } = new Range(3f, 5f);

    /// <summary>
    /// A random value in degrees from this range is added to the launch angle, with its sign set by
    /// where the bumping player is.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("Randomness to apply to the bump angle, in degrees")]
    public Range BumpBounceAngleRandomness { get; set; } = new Range(5f, 70f);

    /// <summary>
    /// After each floor contact, an X speed smaller than this is raised to it, keeping its sign or
    /// picking one at random when X is zero.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("Minimum X speed to give if a vertical bounce occurs")]
    public float BumpBounceVerticalReboundMinSpeedX { get; set; } = 15;

    /// <summary>
    /// Launch speed added along the bump direction; rebounds also cap X speed at three times this
    /// value, 450 by default.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("Initial XY impulse of the bounce")]
    public float BumpLaunchImpulseXY { get; set; } = 150;

    /// <summary>
    /// Initial Z speed given when the bump starts.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("Initial Z impulse of the bounce when a normal attack initiates the bounce")]
    public float BumpLaunchImpulseZ { get; set; } = 220;

    /// <summary>
    /// Used as both the X and Y acceleration while bumped.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("Deceleration of the bounce in XY")]
    public float BumpBounceDecelXY { get; set; } = 120;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("Rebound scale vector when bouncing horizontally")]
    public Vector3 BumpBounceHorizontalReboundMultiplier { get; set; } = new Vector3(1.3f, 0f, 1.1f);

    /// <summary>
    /// Its absolute value scales X and Y speed at each floor contact; 100 on X becomes 130 with the
    /// default 1.3, below the 450 cap.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("Rebound scale in X when bouncing vertically")]
    public float BumpBounceVerticalReboundMultiplierXY { get; set; } = 1.3f;

    /// <summary>
    /// Each floor contact draws a Z speed from this range and divides it by the larger of one and
    /// the bounce count times BumpBounceVerticalReboundExtraFactor; with 0.8, a draw of 130 gives
    /// 130, then 81.25, then about 54.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("Rebound speed in Z when bouncing vertically")]
    public Range BumpBounceVerticalReboundZ { get; set; } = new Range(120f, 140f);

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("Rebound speed in Z when bouncing vertically")]
    public float BumpBounceVerticalReboundExtraFactor { get; set; } = 0.8f;

    /// <summary>
    /// Seconds of blinking after BumpBlinkAwayDelay before the bumped object despawns.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("Duration to take until disappearing when bumping")]
    public float BumpDisappearDuration { get; set; } = 0.24f;

    /// <summary>
    /// Drawn when the bump starts; the delay only begins counting once the bounce count has been
    /// reached.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("Delay before blinking begins.")]
    public Range BumpBlinkAwayDelay { get; set; } = new Range(0.5f, 0.7f);

    /// <summary>
    /// Also makes SendReliable true once the object is KO.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("Should the camera block / combat wave system wait for this breakable to complete?")]
    public bool BlockWaveCompletion { get; set; }

    /// <summary>
    /// Pooled with five instances in Init; only the authority spawns it, at the object's position.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [ActorPath("Pickup", typeof(Pickup))]
    [Category("Instance - Breakable")]
    [Description("")]
    public string PickupPath { get; set; } = "";

    /// <summary>
    /// Returned by GetDeathSound.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Sound")]
    [Description("The sound to play when this breakable dies.")]
    public SoundID PreDeathSound { get; set; } = new SoundID();

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Sound")]
    [Description("The sound to play after this breakable has died.")]
    public SoundID PostDeathSound { get; set; } = new SoundID();

    /// <summary>
    /// Played once, on the first playfield contact on Z in Idle, unless the object is set to be
    /// destroyed on landing.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Sound")]
    [Description("The sound to play when this breakable lands (if it ever was falling and touches the ground).")]
    public SoundID LandingSound { get; set; } = new SoundID();

    /// <summary>
    /// Reset gives playfield breakables the playfield collision type, flags and mask; others are
    /// breakables that only collide with the playfield.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("Does it act as a physical playfield object")]
    public bool IsPlayfield { get; set; }

    /// <summary>
    /// The on-death attacks, filled in Init from the attack names; they stay null in editor mode or
    /// when a name is empty.
    /// </summary>
    protected MeleeAttackStats _meleeAttackOnDeath;
    protected MeleeAttackStats _meleeAttackOnDeath2;

    protected ProjectileAttackStats _projectileAttackOnDeath;
    protected ProjectileAttackStats _projectileAttackOnDeath2;

    /// <summary>
    /// Effect returned by StartDeath; while it is active, the blink-out at the end of Death waits
    /// before despawning.
    /// </summary>
    protected ParticleFX _deathFX;
    /// <summary>
    /// Spawned when PostDeath starts; while it is active, the end of PostDeath waits before
    /// despawning.
    /// </summary>
    protected ParticleFX _postDeathFX;

    /// <summary>
    /// Instigator of the hit that started PreDeath; it owns projectiles fired after death and is
    /// credited in the stats.
    /// </summary>
    protected GameObject2d _deathInstigator;
    /// <summary>
    /// Null when no colour flash is running; otherwise counts down to the next colour toggle.
    /// </summary>
    protected float? _colorFlashTimer;
    /// <summary>
    /// True when the scene holds an AutoScrollController, which makes the object block wave
    /// completion until KO.
    /// </summary>
    private bool _isAutoScollLevel;

    /// <summary>
    /// Player speed captured by DetectBump and added to the launch speed in Bumped.
    /// </summary>
    protected Vector2 _bumpBaseSpeed = Vector2.Zero;
    protected Vector2 _bumpDirection = Vector2.Zero;

    /// <summary>
    /// State queued by a hit processed from a network message; Tick applies it once at the start of
    /// the next frame.
    /// </summary>
    protected byte? _pendingStateChange;

    /// <summary>
    /// Floor contacts counted in Bumped against the limit drawn from BumpBounceCount.
    /// </summary>
    protected int _bumpBounceCounter;
    protected int _bumpBounceMaxCount;

    /// <summary>
    /// Blink delay drawn from BumpBlinkAwayDelay for the current bump.
    /// </summary>
    protected float _bumpBlinkAwayDelay;

    /// <summary>
    /// Signed angle offset in radians captured by DetectBump and added to the launch angle.
    /// </summary>
    protected float _bumpBounceAngleOffset;

    /// <summary>
    /// Counts down in Idle and blocks bump detection while above zero; a revive sets it to 0.1
    /// seconds.
    /// </summary>
    protected float _bumpCooldown;

    /// <summary>
    /// Keeps the landing sound to once per Reset.
    /// </summary>
    private bool _hasLanded;

    /// <summary>
    /// Sets up base character behaviour: hits give no invulnerability, the object cannot grab or be
    /// grabbed, does not collide with the camera and does not shake when hurt.
    /// </summary>
    public Breakable()
    {
        _damageTaker.InvulnerableOnHurt = false;

        CanGrab = false;
        CanBeGrabbed = false;
        CanCollideWithCamera = false;

        ShakeOnHurt = false;
        KnockdownThreshold = -1;
    }

    /// <summary>
    /// In editor mode, changing the idle animation replays it at once through
    /// OnIdleAnimationChanged.
    /// </summary>
    public override AnimationID IdleAnim
    {
        get => base.IdleAnim;
        set
        {
            base.IdleAnim = value;

            if (ContextManager.Singleton.EditorMode)
            {
                OnIdleAnimationChanged();
            }
        }
    }

    /// <summary>
    /// Set by ThrowItem and cleared by Reset; Idle kills the object on its next playfield contact
    /// on Z while this is set.
    /// </summary>
    public bool DestroyOnLanding { get; set; }

    public bool DisapearOnDeath => DeathAnimation.IsEmpty;

    public bool ShootsProjectileOnDeath => _projectileAttackOnDeath != null || _projectileAttackOnDeath2 != null;

    public override bool IsInStateHurt => false;
    /// <summary>
    /// True in any of the three death states; drives IsDespawning, the early return in Kill and
    /// wave blocking.
    /// </summary>
    public override bool IsInStateKO => _fsm.IsInState((int)BreakableState.Death) || _fsm.IsInState((int)BreakableState.PreDeath) || _fsm.IsInState((int)BreakableState.PostDeath);
    public override bool IsInStateKnockdown => false;

    public override bool IsJumping => false;

    /// <summary>
    /// Blocks when configured or on an auto-scroll level, but stops blocking as soon as the object
    /// is KO.
    /// </summary>
    public virtual bool CanBlockWaveCompletion => (BlockWaveCompletion || _isAutoScollLevel) && !IsInStateKO;

    public override bool CanCurrentlyDoDamage => true;

    public override bool CanDie => false;

    public override bool CanHitNewVictim => true;

    /// <summary>
    /// Forced true while a wave-blocking object is KO, so its death stages are sent reliably.
    /// </summary>
    public override bool SendReliable
    {
        get => base.SendReliable || (BlockWaveCompletion && IsInStateKO);
        set => base.SendReliable = value;
    }
    public override bool ShouldNotifyDespawn => true;
    public override bool ShouldGameSync => true;

    public override bool IsDespawning => IsInStateKO;
    public GameObject2d DeathInstigator => _deathInstigator;

    public override bool ShouldSpawnFromAutoScrollEdge => true;

    /// <summary>
    /// Returns zero while bumped, or, when death movement is configured, while KO or while the bump
    /// cooldown is positive; e.g. after a revive, for the first 0.1 seconds of Idle.
    /// </summary>
    public override float AutoScrollSpeedFactor
    {
        get
        {
            if (_fsm.IsInState((int)BreakableState.Bumped) || ((DeathHorizontalImpulse.Speed != 0 || DeathVerticalSpeed != 0) && (IsInStateKO || _bumpCooldown > 0)))
            {
                return 0;
            }

            return base.AutoScrollSpeedFactor;
        }
    }

    public bool CanBlockCameraWhenInactive => false;
    public bool IsBlockingWaveCompletion => CanBlockWaveCompletion;

    /// <summary>
    /// Decides which state changes a network source may request; other states fall through to the
    /// base rules.
    /// </summary>
    public override bool CanNetworkChangeToState(byte newState)
    {
        // Death and PostDeath are only reached through PreDeath's own ticks.
        if (newState == (int)BreakableState.Death || newState == (int)BreakableState.PostDeath)
        {
            return false;
        }

        // A late PreDeath request must not restart a death already past PreDeath.
        if (newState == (int)BreakableState.PreDeath)
        {
            if (_fsm.IsInState((int)BreakableState.Death) || _fsm.IsInState((int)BreakableState.PostDeath))
            {
                return false;
            }
        }

        // Holding arrives through the held flag in the packet instead.
        if (newState == (int)BreakableState.HeldByNPC)
        {
            return false;
        }

        return base.CanNetworkChangeToState(newState);
    }

    /// <summary>
    /// Follows the owner through Link and turns off the body; also called when a packet reports the
    /// object as held.
    /// </summary>
    public void HoldItem(GameObject2d owner)
    {
        this.Link = owner;
        BodyComponent.Enabled = false;

        _fsm.ChangeState((int)BreakableState.HeldByNPC);
    }

    /// <summary>
    /// Restores the body with the thrower's motion and returns to Idle; DestroyOnLanding makes the
    /// object break on its first playfield contact.
    /// </summary>
    public void ThrowItem(Vector3 acceleration, Vector3 speed, Vector3 maxSpeed)
    {
        this.Link = null;
        BodyComponent.Enabled = true;

        BodyComponent.Displacement.Enabled = true;
        BodyComponent.Displacement.Acceleration = acceleration;
        BodyComponent.Displacement.Speed = speed;
        BodyComponent.Displacement.MaxSpeed = maxSpeed;

        DestroyOnLanding = true;
        _fsm.ChangeState((int)BreakableState.Idle);
    }

    /// <summary>
    /// Binds each animation ID to this object's animator, then, outside the editor, resolves the
    /// on-death attacks and fills the object pools.
    /// </summary>
    public override void Init()
    {
        base.Init();

        _pushback.CanBePushedBack = false;

        IdleAnim.Source = Animator;
        PreDeathAnimation.Source = Animator;
        DeathAnimation.Source = Animator;
        PostDeathAnimation.Source = Animator;
        BumpAnimation.Source = Animator;

        ContextManager context = ContextManager.Singleton;
        if (!context.EditorMode)
        {
            if (!string.IsNullOrEmpty(AttackOnDeath))
            {
                AttackStats attack = AttackList.Singleton.GetAttack(AttackOnDeath);
                // A melee result fills the melee field and a projectile result the projectile
                // field; anything else leaves both null.
                if (attack is MeleeAttackStats att)
                {
                    _meleeAttackOnDeath = att;
                }
                else if (attack is ProjectileAttackStats projectile)
                {
                    _projectileAttackOnDeath = projectile;
                }
            }

            if (!string.IsNullOrEmpty(AttackOnDeath2))
            {
                AttackStats attack2 = AttackList.Singleton.GetAttack(AttackOnDeath2);
                if (attack2 is MeleeAttackStats att)
                {
                    _meleeAttackOnDeath2 = att;
                }
                else if (attack2 is ProjectileAttackStats projectile)
                {
                    _projectileAttackOnDeath2 = projectile;
                }
            }

            if (!string.IsNullOrEmpty(this.PostDeathFXPath))
            {
                GameObjectPoolManager.Singleton.AddPool(this.PostDeathFXPath, 3, true);
            }

            if (!string.IsNullOrEmpty(this.PickupPath))
            {
                GameObjectPoolManager.Singleton.AddPool(this.PickupPath, 5, true);
            }
        }
    }

    /// <summary>
    /// A queued state from network processing is applied before base.Tick runs and then cleared, so
    /// it applies exactly once.
    /// </summary>
    public override void Tick(float deltaTime)
    {
        if (_pendingStateChange != null)
        {
            _fsm.ChangeState(_pendingStateChange.Value);
            _pendingStateChange = null;
        }

        base.Tick(deltaTime);
    }

    /// <summary>
    /// Drops the effect references so later checks do not see effects from the old use of this
    /// object.
    /// </summary>
    public override void Uninit()
    {
        base.Uninit();
        _deathFX = null;
        _postDeathFX = null;
    }

    /// <summary>
    /// Restores physics, collision flags, bump fields and landing flags for a fresh use, then
    /// enters Idle outside the editor when a body exists.
    /// </summary>
    public override void Reset()
    {
        base.Reset();

        if (!ContextManager.Singleton.EditorMode)
        {
            // Searches the active scene for an AutoScrollController; only done outside the editor.
            _isAutoScollLevel = Scene2d.Active.GetGameObjectsOfType<AutoScrollController>().FirstOrDefault() != null;
        }

        _deathFX = null;
        _postDeathFX = null;
        _deathInstigator = null;

        if (BodyComponent != null)
        {
            if (IsPlayfield)
            {
                BodyComponent.CollisionType = CollisionFlag.BREAKABLE | CollisionFlag.PLAYFIELD;
                BodyComponent.PlayfieldType = PlayfieldFlag.AI | PlayfieldFlag.PLAYER | PlayfieldFlag.WALL;
                BodyComponent.CollisionMask = CollisionFlag.ALL;

                BodyComponent.IsAffectedByPlayfieldPassiveSpeed = false;

                BodyComponent.DisableRepulseOnX = DisableRepulseOnX;
                BodyComponent.DisableRepulseOnY = DisableRepulseOnY;
            }
            else
            {
                BodyComponent.CollisionType = CollisionFlag.BREAKABLE;
                BodyComponent.CollisionMask = CollisionFlag.PLAYFIELD;
            }

            // With UseGravity off, both acceleration and max speed become zero, so the object
            // stays still on Z.
            BodyComponent.Displacement.Acceleration = Vector3.UnitZ * (UseGravity ? GravityAcceleration : 0);
            BodyComponent.Displacement.MaxSpeed = Vector3.UnitZ * (UseGravity ? GravityMaxSpeed : 0);
            BodyComponent.Displacement.Speed = Vector3.Zero;
        }

        AnimationOffset = ManualAnimationOffset;

        _bumpBounceCounter = 0;
        _bumpBounceMaxCount = 0;
        _bumpBlinkAwayDelay = 0;

        _bumpBaseSpeed = Vector2.Zero;
        _bumpBounceAngleOffset = 0;

        _bumpDirection = Vector2.Zero;
        _bumpCooldown = 0;

        DestroyOnLanding = false;

        _hasLanded = false;

        if (!ContextManager.Singleton.EditorMode && BodyComponent != null)
        {
            _fsm.SetState((byte)BreakableState.Idle);
        }
    }

    /// <summary>
    /// Registers the state handlers in the order of BreakableState, after the base states.
    /// </summary>
    protected override void AddStates()
    {
        base.AddStates();
        _fsm.AddState(new FSM.State(StateIdle));
        _fsm.AddState(new FSM.State(StatePreDeath));
        _fsm.AddState(new FSM.State(StateDeath));
        _fsm.AddState(new FSM.State(StatePostDeath));
        _fsm.AddState(new FSM.State(StateBumped));
        _fsm.AddState(new FSM.State(StateHeldByNPC));
    }

    /// <summary>
    /// When a Shoot message arrives on the authority, fires the projectile AttackOnDeath if
    /// AttackOnDeathShoot is set and the current state matches AttackEvent.
    /// </summary>
    public override void AnimationMessageReceived(AnimatedObject2d animator, string messageName)
    {
        base.AnimationMessageReceived(animator, messageName);

        if (messageName == ANIMATION_MESSAGE_SHOOT && HasAuthority)
        {
            if (_projectileAttackOnDeath != null && AttackOnDeathShoot)
            {
                if ((AttackEvent == BreakableDeathState.PreDeath && _fsm.IsInState((int)BreakableState.PreDeath)) ||
                    (AttackEvent == BreakableDeathState.Death && _fsm.IsInState((int)BreakableState.Death)) ||
                    (AttackEvent == BreakableDeathState.PostDeath && _fsm.IsInState((int)BreakableState.PostDeath)))
                {
                    MeleeAttackStats att = CurrentAttack;
                    // Fires only when the current attack is null or has no projectile attack of
                    // its own.
                    if (att == null || att.ProjectileAttack == null)
                    {
                        ShootProjectileAttack(_projectileAttackOnDeath);
                    }
                }
            }
        }
    }

    protected override SoundID GetDeathSound()
    {
        return PreDeathSound;
    }

    /// <summary>
    /// Only acts in the editor: plays the idle animation, preferring the "flip" variant when the
    /// object is flipped and that animation exists.
    /// </summary>
    public void OnIdleAnimationChanged()
    {
        if (ContextManager.Singleton.EditorMode)
        {
            string newAnim = IdleAnim.ID + "flip";
            if (HorizontalFlipped && Animator.HasAnimationByName(newAnim))
            {
                PlayAnimation(newAnim, false);
            }
            else
            {
                PlayAnimation(IdleAnim.ID, false);
            }
        }
    }

    /// <summary>
    /// Maps AttackTargets to collision flags; any value other than the three shown throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public override CollisionFlag GetAttackBoxDefaultType()
    {
        switch (AttackTargets)
        {
            case AttackTargetType.PlayersAndEnemies:
                return CollisionFlag.ENEMY | CollisionFlag.PLAYER;
            case AttackTargetType.Players:
                return CollisionFlag.PLAYER;
            case AttackTargetType.Enemies:
                return CollisionFlag.ENEMY;
        }

        throw new ArgumentOutOfRangeException(nameof(AttackTargets));
    }

    public override CollisionFlag GetVulnerabilityBoxDefaultType()
    {
        return CollisionFlag.BREAKABLE;
    }

    /// <summary>
    /// Draws the bump zone in magenta at the object's position when bumping is enabled;
    /// RenderEditor calls it only for the selected object.
    /// </summary>
    protected void RenderBumpZone()
    {
        if (BumpEnabled)
        {
            Rectangle rect = ParisMath.OffsetExt(BumpZone, Position);
            Renderer.Singleton.DrawRectangle(rect, Color.Magenta, 0);
        }
    }

    public override void RenderEditor()
    {
        base.RenderEditor();

        if (Selected)
        {
            RenderBumpZone();
        }
    }

    /// <summary>
    /// Hits, knockdowns and juggles either start the death of an object that is already dead or
    /// play hurt feedback; sounds are played for every result type.
    /// </summary>
    protected override void ProcessAttackResult(AttackResult attackResult, AttackResultProcessType processType)
    {
        switch (attackResult.Result)
        {
            case (int)AttackResultType.Hit:
            case (int)global::Paris.Game.Combat.AttackResultTypeEx.Knockdown:
            case (int)global::Paris.Game.Combat.AttackResultTypeEx.Juggle:
                {
                    if (this.IsDead)
                    {
                        // Local hits always pass; hits from a network actor or message pass only
                        // if a network change to PreDeath is allowed, which fails once Death or
                        // PostDeath has begun.
                        if (processType != AttackResultProcessType.NetworkActor && processType != AttackResultProcessType.NetworkMessage
                            || CanNetworkChangeToState((byte)BreakableState.PreDeath))
                        {
                            // A break caused by an enemy that an opponent threw sends TossBreak to
                            // all receivers.
                            if (attackResult.Instigator is Enemy enemy)
                            {
                                if (enemy.IsThrownByOpponent)
                                {
                                    SendMessageAll((int)GameMessageType.TossBreak, null);
                                }
                            }

                            // PreDeath reads the current hit for facing and the instigator, so the
                            // pending hit is copied before the state changes.
                            _currentHitReceivedResult = _pendingHitReceivedResult;

                            // A network message hit is queued for the next Tick instead of
                            // changing state in the middle of message processing.
                            if (processType == AttackResultProcessType.NetworkMessage)
                            {
                                _pendingStateChange = (byte)BreakableState.PreDeath;
                            }
                            else
                            {
                                _fsm.ChangeState((int)BreakableState.PreDeath);
                            }
                        }
                    }
                    else
                    {
                        bool skipFlash = false;
                        // A network-processed hit whose instigator is a local player skips the
                        // flash and shake.
                        if ((processType == AttackResultProcessType.NetworkActor || processType == AttackResultProcessType.NetworkMessage) &&
                            attackResult.Instigator is Player player && player.PInfo?.IsLocalPlayer == true)
                        {
                            skipFlash = true;
                        }

                        if (!skipFlash)
                        {
                            // Starts and stops the normal hit at once around the flash and shake.
                            StartNormalHit(true);

                            if (FlashOnHurt)
                            {
                                StartTintedFlashEffect(TintedFlashAnimation.HURT, TintedFlashFX.LoopType.PlayOnce);
                            }

                            if (ShakeOnHurt)
                            {
                                StartHitShake();
                            }

                            StopNormalHit(true);
                        }
                    }
                }
                break;
        }
        PlayProcessedAttackSounds(attackResult, processType);
    }

    /// <summary>
    /// Spawns the projectile, passing this object in the one-element array argument.
    /// </summary>
    protected override Projectile ShootProjectileAttack(ProjectileAttackStats attack, int animNumber = 0)
    {
        // After death the death instigator owns the projectile, which may be null if no instigator
        // was recorded.
        Projectile projectile = Projectile.Spawn((IsDead ? _deathInstigator : this), attack,
                                                 GetProjectileSpawnPosition(attack), GetProjectileSpawnDirection(attack),
                                                 new GameObject2d[] { this },
                                                 animNumber);
        return projectile;
    }

    /// <summary>
    /// Forces a death with a synthetic hit that has no damage source; ignored while already KO, so
    /// repeated calls do not restart the death.
    /// </summary>
    public override void Kill()
    {
        if (IsInStateKO)
        {
            return;
        }

        base.Kill();

        // Drops HP to the minimum so the object counts as dead.
        this.HP = MinHP;

        _pendingHitReceivedResult = new global::Paris.Game.Combat.AttackResultEx(this, new DamageInfoEx(null));
        _fsm.ChangeState((int)BreakableState.PreDeath);
    }

    /// <summary>
    /// DropPickup runs on every peer at the matching stage, while messaging the death trigger and
    /// spawning PickupPath are left to the authority.
    /// </summary>
    private void ProcessPickup(BreakableDeathState deathState)
    {
        if (PickupSpawnEvent == deathState)
        {
            DropPickup();

            if (HasAuthority)
            {
                GameObject2d deathTrigger = DeathTriggerHandle.Object;
                if (deathTrigger != null)
                {
                    SendMessage(deathTrigger, (int)MessageType.Trigger, null, true);
                }

                if (!string.IsNullOrEmpty(this.PickupPath))
                {
                    GameObjectPoolManager.Singleton.SpawnObject(this.PickupPath, this.Position);
                }
            }
        }
    }

    /// <summary>
    /// Fires AttackOnDeath at the stage chosen by AttackEvent. A melee attack needs damage
    /// authority and may add radius explosions; a projectile needs authority and is skipped here
    /// when it waits for the Shoot message.
    /// </summary>
    private void ProcessAttackOnDeath(BreakableDeathState deathState)
    {
        if (HasDamageAuthority && AttackEvent == deathState)
        {
            if (_meleeAttackOnDeath != null)
            {
                CurrentAttack = _meleeAttackOnDeath;
                StartAttack(CurrentAttack, HomingDataType.Normal, true);

                if (AttackRadius > 0)
                {
                    // With a separate player radius, players and enemies are tested in two calls
                    // using their own radius.
                    if (AttackRadiusPlayer > 0)
                    {
                        if (AttackTargets == AttackTargetType.PlayersAndEnemies || AttackTargets == AttackTargetType.Players)
                        {
                            ExplodeOnCharacters(this, CurrentAttack, Position + AttackRadiusOffset, AttackRadiusPlayer, AttackTargetType.Players, null, null);
                        }

                        if (AttackTargets == AttackTargetType.PlayersAndEnemies || AttackTargets == AttackTargetType.Enemies)
                        {
                            ExplodeOnCharacters(this, CurrentAttack, Position + AttackRadiusOffset, AttackRadius, AttackTargetType.Enemies, null, null);
                        }
                    }
                    else
                    {
                        ExplodeOnCharacters(this, CurrentAttack, Position + AttackRadiusOffset, AttackRadius, AttackTargets, null, null);
                    }
                }
            }
            else if (HasAuthority && _projectileAttackOnDeath != null && !AttackOnDeathShoot)
            {
                ShootProjectileAttack(_projectileAttackOnDeath);
            }
        }
    }

    /// <summary>
    /// Fires AttackOnDeath2 on the authority at the stage chosen by AttackEvent2, melee first, with
    /// no radius explosion and no Shoot wait.
    /// </summary>
    private void ProcessAttack2(BreakableDeathState deathState)
    {
        if (HasAuthority && AttackEvent2 == deathState)
        {
            if (_meleeAttackOnDeath2 != null)
            {
                CurrentAttack = _meleeAttackOnDeath2;
                StartAttack(CurrentAttack, HomingDataType.Normal, true);
            }
            else if (_projectileAttackOnDeath2 != null)
            {
                ShootProjectileAttack(_projectileAttackOnDeath2);
            }
        }
    }

    /// <summary>
    /// Hides the shadow only at the stage chosen by RemoveShadowEvent.
    /// </summary>
    private void ProcessShadow(BreakableDeathState deathState)
    {
        if (RemoveShadowEvent == deathState)
        {
            _shadow.Visible = false;
        }
    }

    /// <summary>
    /// Packet layout: for game sync the current state and the animator data, then always a held
    /// flag, followed by the holder reference when held; ReadPacketInternal reads in the same
    /// order.
    /// </summary>
    protected override void WritePacketInternal(BinaryWriter packetWriter, bool forGameSync)
    {
        if (forGameSync)
        {
            packetWriter.Write(_fsm.CurrentState);

            if (Animator != null)
            {
                Animator.WritePacket(packetWriter);
            }
        }

        packetWriter.Write(_fsm.IsInState((int)BreakableState.HeldByNPC));

        if (_fsm.IsInState((int)BreakableState.HeldByNPC))
        {
            NetworkHelper.WriteGORef(packetWriter, this.Link);
        }
    }

    /// <summary>
    /// Reads the layout written by WritePacketInternal; a game-sync packet changes state only when
    /// it differs, so an unchanged state is not restarted.
    /// </summary>
    protected override void ReadPacketInternal(BinaryReader packetReader, bool forGameSync)
    {
        if (forGameSync)
        {
            byte newState = packetReader.ReadByte();

            if (newState != _fsm.CurrentState)
            {
                _fsm.ChangeState(newState);
            }

            if (Animator != null)
            {
                Animator.ReadPacket(packetReader, false);
            }
        }

        // When held, HoldItem re-links the object to the received holder; otherwise only the link
        // is cleared.
        bool isHeldByNPC = packetReader.ReadBoolean();
        if (isHeldByNPC)
        {
            GameObject2d receivedLink = NetworkHelper.ReadGORef(packetReader);

            HoldItem(receivedLink);
        }
        else
        {
            this.Link = null;
        }
    }

    /// <summary>
    /// On the authority, starts a bump when any player's hitbox overlaps the bump zone and the
    /// player is within 16 units on Z.
    /// </summary>
    protected void DetectBump()
    {
        if (!BumpEnabled || !HasAuthority)
        {
            return;
        }

        Rectangle bumpZone = ParisMath.OffsetExt(BumpZone, Position);

        foreach (IPlayer playerI in Scene.Players.Values)
        {
            Player player = (Player)playerI;

            Rectangle playerHitbox = player.BodyComponent.GetCollisionAtWorldPos();
            if (bumpZone.Intersects(playerHitbox) && Math.Abs(player.Position.Z - this.Position.Z) < 16)
            {
                // The object takes the bumping player's facing, which sets the launch direction in
                // Bumped.
                HorizontalFlipped = player.HorizontalFlipped;

                // A player whose hitbox centre has a larger Y than the zone centre, or a body
                // whose max Y speed is positive, gives a positive angle offset; otherwise it is
                // negative.
                bool isPlayerMovingDown = playerHitbox.Center.Y > bumpZone.Center.Y || BodyComponent.Displacement.MaxSpeed.Y > 0;
                // The player's XY speed, passed through ParisMath.Clamp with bounds of zero and
                // 60, becomes the base added to the launch.
                _bumpBaseSpeed = ParisMath.Clamp(ParisMath.ToVector2(player.BodyComponent.Displacement.Speed), Vector2.Zero, Vector2.One * 60);
                _bumpBounceAngleOffset = (isPlayerMovingDown ? 1 : -1) * ParisMath.DegreeToRadian(BumpBounceAngleRandomness.GetRandomFloat());

                _fsm.ChangeState((int)BreakableState.Bumped);
            }
        }
    }

    /// <summary>
    /// Idle plays the idle animation, handles bump detection once the cooldown runs out, and
    /// handles landing: a thrown object is killed, otherwise the first landing plays its sound and
    /// re-enables hurt.
    /// </summary>
    protected virtual void StateIdle(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:

                // Prefers the "flip" variant of the idle animation when flipped and the animator
                // has it.
                string newAnim = IdleAnim.ID + "flip";
                if (HorizontalFlipped && Animator.HasAnimationByName(newAnim))
                {
                    PlayAnimation(newAnim, false);
                }
                else
                {
                    PlayAnimation(IdleAnim.ID, false);
                }

                if (CanOnlyBreakOnGround)
                {
                    CanBeHurt = false;
                }
                break;

            case FSM.StateStep.Tick:

                // The cooldown keeps decreasing below zero; only its sign matters.
                _bumpCooldown -= deltaTime;
                if (_bumpCooldown <= 0)
                {
                    DetectBump();
                }

                if (BodyComponent.HasCollidedWithPlayfieldOnZ)
                {
                    // Kill is followed by a break so the landing sound and flag are skipped for a
                    // thrown object.
                    if (DestroyOnLanding)
                    {
                        Kill();
                        break;
                    }
                    else if (!_hasLanded)
                    {
                        AudioManager.Singleton.PlaySound(LandingSound);
                        _hasLanded = true;

                        if (CanOnlyBreakOnGround)
                        {
                            CanBeHurt = true;
                        }
                    }
                }
                break;

            case FSM.StateStep.Destructor:
                // Leaving Idle always restores the ability to be hurt, even if
                // CanOnlyBreakOnGround kept it off.
                CanBeHurt = true;
                break;
        }
    }

    /// <summary>
    /// PreDeath plays its animation and hit reaction, sets facing, records the instigator, fires
    /// the PreDeath events, then waits for its animation or duration before despawning or moving to
    /// Death.
    /// </summary>
    protected virtual void StatePreDeath(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // A dying object takes no further hits; each death state turns hurt off again on
                // entry and back on on exit.
                CanBeHurt = false;

                if (!PreDeathAnimation.IsEmpty)
                {
                    string newAnim = PreDeathAnimation.ID + "flip";
                    if (HorizontalFlipped && Animator.HasAnimationByName(newAnim))
                    {
                        PlayAnimation(newAnim, false);
                    }
                    else
                    {
                        PlayAnimation(PreDeathAnimation.ID, false);
                    }
                }

                StartNormalHit(false);

                // Override facing depending on the hit's direction
                if (FaceHitOnDeath && _currentHitReceivedResult != null)
                {
                    // With a direction of -1 the object ends up flipped, with 1 it ends up
                    // unflipped.
                    int hitDirection = _currentHitReceivedResult.GetHitDirection(null);
                    if (hitDirection != 0)
                    {
                        HorizontalFlipped = hitDirection < 0;
                    }
                }

                StartPreDeath();

                // Null when there is no current hit.
                _deathInstigator = _currentHitReceivedResult?.Instigator;

                Player instigatorPlayer = _deathInstigator as Player;

                Projectile projectile;
                // When a projectile broke the object, credit goes to the player who deflected it,
                // or else to its owner if that is a player.
                if ((projectile = _deathInstigator as Projectile) != null && instigatorPlayer == null)
                {
                    instigatorPlayer = (projectile.Deflector is Player ? projectile.Deflector : projectile.Owner) as Player;
                }

                if (instigatorPlayer != null)
                {
                    instigatorPlayer.TotalDestroyedObjects++;
                }

                // PreDeath events run after the instigator is recorded, so projectiles fired here
                // already have their owner.
                ProcessPickup(BreakableDeathState.PreDeath);
                ProcessAttackOnDeath(BreakableDeathState.PreDeath);
                ProcessAttack2(BreakableDeathState.PreDeath);
                ProcessShadow(BreakableDeathState.PreDeath);

                _localTimer = 0;
                break;

            case FSM.StateStep.Tick:

                UpdateNormalHit(deltaTime);

                // While frozen, the timer and the end checks pause, though the hit reaction still
                // updates.
                if (!IsFrozen)
                {
                    _localTimer += deltaTime;

                    // The stage can only end once UpdatePreDeath returns true.
                    if (UpdatePreDeath(deltaTime))
                    {
                        if ((PreDeathAnimationDuration <= 0 && (!PreDeathAnimation.IsValid || Animator.Finished)) ||
                            (PreDeathAnimationDuration > 0 && _localTimer >= PreDeathAnimationDuration))
                        {
                            // Despawning here skips Death and PostDeath and their events.
                            if (DespawnEvent == BreakableDeathState.PreDeath)
                            {
                                this.Despawn();
                                break;
                            }
                            else
                            {
                                _fsm.ChangeState((int)BreakableState.Death);
                            }
                        }
                    }
                }
                break;

            case FSM.StateStep.Destructor:

                StopNormalHit(false);
                EndPreDeath();

                // Restored on exit so a later revive can be hurt again.
                CanBeHurt = true;
                break;
        }
    }

    /// <summary>
    /// Death fires the Death events, starts the death effect, animation, movement, colour flash and
    /// sound, then either blinks out and despawns or moves on to PostDeath, depending on
    /// DespawnEvent.
    /// </summary>
    protected virtual void StateDeath(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:

                ProcessPickup(BreakableDeathState.Death);
                ProcessAttackOnDeath(BreakableDeathState.Death);
                ProcessAttack2(BreakableDeathState.Death);
                ProcessShadow(BreakableDeathState.Death);

                // StartDeath's effect is kept so the blink-out can wait for it to end.
                _deathFX = StartDeath();

                CanBeHurt = false;

                // With no death animation and Death despawning, the object despawns at once,
                // though the rest of this step still runs.
                if (DeathAnimation.IsEmpty)
                {
                    if (DespawnEvent == BreakableDeathState.Death)
                    {
                        this.Despawn();
                    }
                }
                else
                {
                    string newAnim = DeathAnimation.ID + "flip";
                    if (HorizontalFlipped && Animator.HasAnimationByName(newAnim))
                    {
                        PlayAnimation(newAnim, false);
                    }
                    else
                    {
                        PlayAnimation(DeathAnimation.ID, false);
                    }
                }

                // Move the breakable when dying
                if (!DeathHorizontalImpulse.IsEmpty || DeathVerticalSpeed != 0)
                {
                    // X speed follows facing through HorizontalValue and is slowed by the
                    // impulse's deceleration, while Z starts at DeathVerticalSpeed under gravity.
                    BodyComponent.Displacement.Speed = new Vector3(DeathHorizontalImpulse.Speed * HorizontalValue, 0, DeathVerticalSpeed);
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
                    BodyComponent.Displacement.Acceleration = new Vector3(DeathHorizontalImpulse.Deceleration, 0, GravityAcceleration);
                }

                _localTimer = 0;

                _colorFlashTimer = null;
                if (ColorFlashOnDeath != Color.Transparent)
                {
                    Animator.AnimColor = ColorFlashOnDeath;
                    _colorFlashTimer = ColorFlashFrequency;
                }

                AudioManager.Singleton.PlaySound(DeathSound);

                // Only a player instigator adds to the destroyed-breakables stat.
                if (_deathInstigator != null && _deathInstigator is Player player)
                {
                    StatsManager.Singleton.IncrementStatForSave(player.CurrentSave, (int)GameStatsID.BreakablesDestroyed, 1f);
                }

                break;

            case FSM.StateStep.Tick:

                // Toggles the colour between white and the flash colour each period; the first
                // toggle turns the initial flash colour to white.
                if (_colorFlashTimer != null)
                {
                    _colorFlashTimer -= deltaTime;
                    if (_colorFlashTimer <= 0)
                    {
                        _colorFlashTimer += ColorFlashFrequency;

                        if (Animator.AnimColor == Color.White)
                        {
                            Animator.AnimColor = ColorFlashOnDeath;
                        }
                        else
                        {
                            Animator.AnimColor = Color.White;
                        }
                    }
                }


                // In Death-despawn mode the timer only advances while blinking, so the blink
                // duration is measured from when the blinking starts.
                if (DespawnEvent == BreakableDeathState.Death)
                {
                    AnimationID deathFlipAnim = new AnimationID { ID = DeathAnimation.ID + "flip", Source = Animator };
                    // Blinking starts when the death animation or its "flip" variant has finished,
                    // or at once with BlinkDuringDeath.
                    if ((Animator.Finished && (Animator.CurrentAnimationID == DeathAnimation.GetAnimID() ||
                        (HorizontalFlipped && Animator.HasAnimationByName(deathFlipAnim.ID) && Animator.CurrentAnimationID == deathFlipAnim.GetAnimID()))) || BlinkDuringDeath)
                    {
                        // Visible for the first half of each double interval; with an interval of
                        // 0.1, 0.05 is visible and 0.15 is hidden.
                        Visible = (_localTimer % (GameSettings.Singleton.DeathBlinkInterval * 2)) < GameSettings.Singleton.DeathBlinkInterval;

                        _localTimer += deltaTime;

                        if (_localTimer > GameSettings.Singleton.DeathBlinkDuration)
                        {
                            StopAnimation();
                            ToggleShadow(false);

                            // Once the blink duration is over, the animation and shadow stop, but
                            // the despawn waits for the death effect to end.
                            if (_deathFX == null || !_deathFX.Active)
                            {
                                this.Despawn();
                            }
                        }
                    }
                }
                else
                {
                    // Without a death animation the object moves to PostDeath on the first tick.
                    if (DeathAnimation.IsEmpty)
                    {
                        _fsm.ChangeState((int)BreakableState.PostDeath);
                        break;
                    }
                    else
                    {
                        _localTimer += deltaTime;

                        // At zero or less, Death waits for the animation to finish; above zero, it
                        // waits that many seconds.
                        if ((DeathAnimationDuration <= 0 && Animator.Finished) ||
                            (DeathAnimationDuration > 0 && _localTimer >= DeathAnimationDuration))
                        {
                            _fsm.ChangeState((int)BreakableState.PostDeath);
                            break;
                        }
                    }
                }
                break;

            case FSM.StateStep.Destructor:

                EndDeath();

                CanBeHurt = true;

                // When a flash was running, leaving Death sets the animator colour to the flash
                // colour.
                if (_colorFlashTimer != null)
                {
                    Animator.AnimColor = ColorFlashOnDeath;
                }
                break;
        }
    }

    /// <summary>
    /// PostDeath fires the PostDeath events, spawns the post-death effect and plays its animation
    /// and sound; its ticks act only when DespawnEvent is PostDeath, then either revive the object
    /// or despawn it.
    /// </summary>
    protected virtual void StatePostDeath(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                CanBeHurt = false;

                ProcessPickup(BreakableDeathState.PostDeath);
                ProcessAttackOnDeath(BreakableDeathState.PostDeath);
                ProcessAttack2(BreakableDeathState.PostDeath);
                ProcessShadow(BreakableDeathState.PostDeath);

                // Needs a body and a non-empty effect path.
                if (BodyComponent != null && !string.IsNullOrEmpty(this.PostDeathFXPath))
                {
                    _postDeathFX = GameObjectPoolManager.Singleton.SpawnObject(this.PostDeathFXPath, Position) as ParticleFX;
                    if (_postDeathFX != null && PostDeathFXInheritFlip)
                    {
                        _postDeathFX.HorizontalFlipped = HorizontalFlipped;
                    }
                }

                if (!PostDeathAnimation.IsEmpty)
                {
                    string newAnim = PostDeathAnimation.ID + "flip";
                    if (HorizontalFlipped && Animator.HasAnimationByName(newAnim))
                    {
                        PlayAnimation(newAnim, false);
                    }
                    else
                    {
                        PlayAnimation(PostDeathAnimation.ID, false);
                    }
                }

                AudioManager.Singleton.PlaySound(PostDeathSound);

                _localTimer = 0;
                break;

            case FSM.StateStep.Tick:

                if (DespawnEvent == BreakableDeathState.PostDeath)
                {
                    bool shouldComplete = false;
                    // Without a post-death animation the stage completes on its first tick.
                    if (PostDeathAnimation.IsEmpty)
                    {
                        shouldComplete = true;
                    }
                    else
                    {
                        _localTimer += deltaTime;

                        if ((PostDeathAnimationDuration <= 0 && Animator.Finished) ||
                            (PostDeathAnimationDuration > 0 && _localTimer >= PostDeathAnimationDuration))
                        {
                            shouldComplete = true;
                        }
                    }

                    if (shouldComplete)
                    {
                        if (PostDeathResetToIdle)
                        {
                            // An object launched on Z must be on the ground to revive; one that
                            // falls below -500 on Z is despawned instead, and otherwise it keeps
                            // waiting.
                            if (DeathVerticalSpeed == 0 || IsOnGround)
                            {
                                Revive();
                                HP = MaxHP;
                                _bumpCooldown = 0.1f;

                                _fsm.ChangeState((int)BreakableState.Idle);
                            }
                            else if (Position.Z < -500)
                            {
                                this.Despawn();
                            }
                        }
                        else
                        {
                            StopAnimation();
                            ToggleShadow(false);

                            // Despawning waits until the post-death effect has ended.
                            if (_postDeathFX == null || !_postDeathFX.Active)
                            {
                                this.Despawn();
                            }
                        }
                    }
                }
                break;

            case FSM.StateStep.Destructor:
                // Leaving PostDeath, including a revive, clears the remaining speed from the death
                // movement.
                BodyComponent.Displacement.ResetSpeed();

                CanBeHurt = true;
                break;
        }
    }

    /// <summary>
    /// Bumped launches the object from the player's kick, rebounds it on each floor contact up to a
    /// random count, then blinks it out and despawns it.
    /// </summary>
    protected void StateBumped(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // The launch angle is 0 when facing right and pi otherwise, plus the signed random
                // offset from DetectBump.
                _bumpDirection = ParisMath.Vector2FromAngle((IsFacingRight ? 0 : MathHelper.Pi) + _bumpBounceAngleOffset);

                BodyComponent.Displacement.Acceleration = new Vector3(BumpBounceDecelXY, BumpBounceDecelXY, GravityAcceleration);
                // The launch is the player's clamped speed plus the XY impulse along the bump
                // direction, with BumpLaunchImpulseZ on Z.
                BodyComponent.Displacement.Speed = ParisMath.ToVector3(_bumpBaseSpeed) + new Vector3(_bumpDirection.X * BumpLaunchImpulseXY, _bumpDirection.Y * BumpLaunchImpulseXY, BumpLaunchImpulseZ);
                // Allows 1.2 times the normal gravity speed on Z while bouncing.
                BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed * 1.2f);

                PlayAnimation(BumpAnimation.ID, false);

                _localTimer = 0;
                _bumpBounceCounter = 0;

                _bumpBounceMaxCount = BumpBounceCount.GetRandomInt();
                _bumpBlinkAwayDelay = BumpBlinkAwayDelay.GetRandomFloat();

                if (!BumpAnimation.IsEmpty)
                {
                    PlayAnimation(BumpAnimation.ID, false);
                }
                break;

            case FSM.StateStep.Tick:
                // After the last counted contact, the timer waits out the blink delay, blinks for
                // BumpDisappearDuration and then despawns; rebounds stop.
                if (_bumpBounceCounter >= _bumpBounceMaxCount)
                {
                    _localTimer += deltaTime;

                    if (_localTimer > _bumpBlinkAwayDelay + BumpDisappearDuration)
                    {
                        this.Despawn();
                    }
                    else if (_localTimer > _bumpBlinkAwayDelay)
                    {
                        Visible = (_localTimer % (GameSettings.Singleton.DeathBlinkInterval * 2)) < GameSettings.Singleton.DeathBlinkInterval;
                    }
                }
                else
                {
                    if (BodyComponent.HasCollidedWithPlayfieldOnZ)
                    {
                        _bumpBounceCounter++;
                        // X is scaled and capped at three launch impulses with its sign kept, Y is
                        // scaled, and Z is a fresh random rebound that shrinks with each bounce.
                        BodyComponent.Displacement.Speed = new Vector3(Math.Sign(BodyComponent.Displacement.Speed.X) * Math.Min(Math.Abs(BodyComponent.Displacement.Speed.X) * Math.Abs(BumpBounceVerticalReboundMultiplierXY), BumpLaunchImpulseXY * 3),
                                                                       BodyComponent.Displacement.Speed.Y * Math.Abs(BumpBounceVerticalReboundMultiplierXY),
                                                                       BumpBounceVerticalReboundZ.GetRandomFloat() / Math.Max(_bumpBounceCounter * BumpBounceVerticalReboundExtraFactor, 1));

                        // With X speed 10 and the default minimum 15, X becomes 15 with the same
                        // sign.
                        if (Math.Abs(BodyComponent.Displacement.Speed.X) < BumpBounceVerticalReboundMinSpeedX)
                        {
                            int sign = Math.Sign(BodyComponent.Displacement.Speed.X);
                            if (sign == 0)
                            {
                                sign = ((ParisMath.GetRandom() < 0.5) ? -1 : 1);
                            }

                            BodyComponent.Displacement.Speed = BodyComponent.Displacement.Speed.WithX(sign * BumpBounceVerticalReboundMinSpeedX);
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Only plays the idle animation; following the holder and disabling the body are handled by
    /// HoldItem.
    /// </summary>
    protected void StateHeldByNPC(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                PlayAnimation(IdleAnim.ID, false);
                break;
        }
    }
}
