/*
 * Runs a motorcycle enemy that waits hidden off-camera, shows a side warning, charges horizontally
 * across the view, and on knockout slides to a stop, drops a rider and explodes. Reset disables
 * the body and hides the bike. StateSeeking or StateIdle call TryStartAttack to enter
 * AttackWarning, which repositions the bike just outside the camera. PreAttack then starts the
 * movement and counts down AttackDelay, and AttackDefault runs the charge until the bike leaves
 * view on the far side, returning to Idle or despawning. Both KO states route to Sliding, which
 * spawns the rider through SpawnRider (relayed to peers with ActorSpawned) and explodes once speed
 * reaches zero. Extra speed and cooldown factors carry over between charges and are reset in
 * Reset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Effects;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.System.Networking;
using CalteRia.Types;
using Paris.Game.Actor.Camera;
using Paris.Game.Data;
using Paris.Game.Damage;
using Paris.Game.System;
using Paris.System.FSM;
using Paris.System.Utilities;

using Range = CalteRia.Types.Range;

namespace Paris.Game.Actor;

/// <summary>
/// Enemy spawn whose behaviour lives in FSM state handlers; it never grabs or is grabbed, and every
/// knockout ends in the Sliding state.
/// </summary>
public class FootMotorcycle : EnemySpawn
{
    /// <summary>
    /// Extra FSM states registered in AddStates; the values are cast to byte wherever the FSM or
    /// network code compares states.
    /// </summary>
    public enum FootMotorcycleState
    {
        Sliding = 40, // 40 = 0x28
        AttackWarning, // 41 = 0x29
        PreAttack // 42 = 0x2A
    }

    // Categories //
    protected const string CATEGORY_CLASS_MOTO = "Class - Motorcycle";
    protected const string CATEGORY_INSTANCE_MOTO = "Instance - Motorcycle";

    // Properties //
    [ActorPath("Enemy", typeof(Enemy))]
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_MOTO)]
    [Description("")]
    public string RiderPath { get; set; }

    /// <summary>
    /// Pooled in Init (6 instances) and spawned by PlayAnimation whenever "MotorcycleWheelie"
    /// starts outside the editor.
    /// </summary>
    [ActorPath("FX", typeof(FX))]
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_MOTO)]
    [Description("")]
    public string WheelieDustFXPath { get; set; } = "FX\\FootMotoWheelieDust";

    /// <summary>
    /// Radius handed to ExplodeOnCharacters when the slide comes to a stop.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_MOTO)]
    [Description("")]
    public float ExplosionRadius { get; set; } = 72f;

    /// <summary>
    /// Added to Position for running dust in Tick; InvertFacing mirrors it to match the facing.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_MOTO)]
    [Description("")]
    public Vector3 DustFXOffset { get; set; } = new Vector3(0f, 0.1f, 0f);

    /// <summary>
    /// Written as the X acceleration in StateSliding while MaxSpeed is zeroed; the slide's tick
    /// waits for Speed.X to read exactly 0 before exploding.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_MOTO)]
    [Description("")]
    public float SlidingDeceleration { get; set; } = 250f;

    /// <summary>
    /// Example: camera X 1000, width 480, offset 50 puts a flipped bike at X 1530 and an unflipped
    /// one at X 950.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_MOTO)]
    [Description("Offset in X to place the motorcycle outside the screen before attacking.")]
    public float AttackStartOffset { get; set; } = 50f;

    /// <summary>
    /// Its Source is bound to this Animator in Init so GetAnimID can be compared with the current
    /// animation.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_MOTO)]
    [Description("")]
    public AnimationID SlideAnim { get; set; } = new AnimationID("MotorcycleFall");

    /// <summary>
    /// Added to Position at each local rider spawn in StateSliding; rider spawns received from
    /// peers use the position carried in the message instead.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_MOTO)]
    [Description("")]
    public Vector3 RiderSpawnOffset { get; set; } = new Vector3(0f, 0f, 32f);

    /// <summary>
    /// Loaded into _localTimer when PreAttack starts; AttackDefault begins once it runs out.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_MOTO)]
    [Description("Delay before exiting the screen to attack and the attack itself.")]
    public float AttackDelay { get; set; } = 0.15f;

    /// <summary>
    /// Loaded in Init only when the game mode is Survival and the path is not empty.
    /// </summary>
    [AnimationPath]
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_MOTO)]
    [Description("Rider Rank 2 Overlay Animation Set")]
    public string RiderRank2OverlayAnimationSet { get; set; } = "";

    [AnimationPath]
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_MOTO)]
    [Description("Rider Rank 3 Overlay Animation Set")]
    public string RiderRank3OverlayAnimationSet { get; set; } = "";


    /// <summary>
    /// Checked only when a charge leaves the view: true despawns the bike, false returns it to Idle
    /// with its speed and cooldown ramps advanced.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE_MOTO)]
    [Description("Should the motorcycle attack only once and then disappear offscreen when the attack is finished?")]
    public bool AttackOnceAndDisappear { get; set; }

    /// <summary>
    /// Ignored on the first attack, when the bike only turns toward the target; later attacks use
    /// BoundsY when true and LanesY when false.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE_MOTO)]
    [Description("Should aim for the player when ready to enter the screen? If so, see BoundsY. Else it will select a lane, the closest to the player; see LanesY.")]
    public bool AimAtPlayer { get; set; } = true;

    /// <summary>
    /// Reset clamps this to ExtraAttackSpeedMax; negative values are treated as 0 wherever the
    /// extra is applied.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE_MOTO)]
    [Description("Extra attack speed to begin with, in pixels per second. 0 for no difference.")]
    public float ExtraAttackSpeedStart { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE_MOTO)]
    [Description("Maximimum extra attack speed that can be given to the motorcycle attack.")]
    public float ExtraAttackSpeedMax { get; set; } = 100f;

    /// <summary>
    /// Example: start 0, increase 40, max 100 gives extra speeds 0, 40, 80, 100, 100 over
    /// successive charges.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE_MOTO)]
    [Description("Amount to increase the motorcycle's extra speed, each time an attack is completed, in pixels per second. 0 for no increase.")]
    public float ExtraAttackSpeedIncrease { get; set; }

    /// <summary>
    /// Reset clamps this to CooldownSpeedFactorMax; values below 1 are raised to 1 wherever the
    /// factor divides the cooldown or sets the warning speed.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE_MOTO)]
    [Description("Starting speed factor used to scale the cooldown. 1.0 = default speed, 2.0 = twice as fast, etc")]
    public float CooldownSpeedFactorStart { get; set; } = 1f;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE_MOTO)]
    [Description("Maximum speed factor used to scale the cooldown. 1.0 = default speed, 2.0 = twice as fast, etc")]
    public float CooldownSpeedFactorMax { get; set; } = 3f;

    /// <summary>
    /// Example: start 1, increase 0.5, max 3 with a 2 s base cooldown gives 2 s, 1.33 s, 1 s, 0.8
    /// s, then 0.67 s.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE_MOTO)]
    [Description("Amount to speed up the cooldown, each time an attack is completed, in terms of speed-up ratio. 0 = no increase.")]
    public float CooldownSpeedFactorIncrease { get; set; }

    /// <summary>
    /// Compared against Range.Zero; when equal, the aimed Y is the target's Y with no clamping.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE_MOTO)]
    [Description("Global limits to the position on the Y axis the motorcyle can be. Leave 0,0 for disabled.")]
    public Range BoundsY { get; set; } = Range.Zero;

    /// <summary>
    /// With an empty list no lane is found and the bike keeps its current Y.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE_MOTO)]
    [Description("The position on the Y axis the motorcyle can be. If more than one, the nearest to the player will be chosen.")]
    public List<float> LanesY { get; set; } = new List<float>();

    /// <summary>
    /// Bypasses both the base NeedsTokenToAttack check and the RequestPlayerToken call in
    /// TryStartAttack.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE_MOTO)]
    [Description("Ignore the require token on the target to attack.")]
    public bool IgnoreToken { get; set; }

    /// <summary>
    /// PlaySound is called on every tick of PreAttack and AttackDefault.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Sound")]
    [Description("")]
    public SoundID RollSoundLoop { get; set; } = new SoundID("");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Sound")]
    [Description("")]
    public SoundID ExplodeSound { get; set; } = new SoundID("");

    // Getters //
    protected override byte KnockdownKOState => (byte)FootMotorcycleState.Sliding;
    /// <summary>
    /// Mapping both KO kinds to Sliding means any knockout, hard or light, ends with the slide, the
    /// rider spawn and the explosion.
    /// </summary>
    protected override byte KOState => (byte)FootMotorcycleState.Sliding;

    /// <summary>
    /// Lets auto-scroll continue while the bike slides away after a knockout, in addition to every
    /// case the base allows.
    /// </summary>
    public override bool CanAutoScroll
    {
        get
        {
            if (base.CanAutoScroll)
            {
                // Parent says it can.
                return true;
            }
            if (_fsm.IsInState(KnockdownKOState))
            {
                // Sliding off-screen.
                return true;
            }
            return false;
        }
    }
    /// <summary>
    /// A token is needed only when IgnoreToken is off and the base class also requires one.
    /// </summary>
    protected override bool NeedsTokenToAttack => !IgnoreToken && base.NeedsTokenToAttack;
    public override bool CanUseKOHitVFX => false;
    public override bool CanBeVacuumTarget => false;
    protected override bool CanBeHurtInactive => false;
    public override bool ShouldNotifyDespawn => true;
    protected override bool CanReenterKOState => false;
    protected override bool ShouldCheckSurvivalPickupDrop => false;
    protected override bool CanBeAffectedByPlayfieldPassiveSpeed => false;

    /// <summary>
    /// Refuses a PreAttack change from the network, so each peer enters PreAttack only through its
    /// own warning tick; every other state follows the base rule.
    /// </summary>
    public override bool CanNetworkChangeToState(byte newState)
    {
        if (newState == (byte)FootMotorcycleState.PreAttack)
        {
            return false;
        }
        return base.CanNetworkChangeToState(newState);
    }


    // Fields //
    protected WarningIcon _warning = new WarningIcon();
    /// <summary>
    /// Fetched as "FootMotoExplosion" in Init (outside the editor) and used for the area damage at
    /// the end of the slide.
    /// </summary>
    protected MeleeAttackStats _explosionAttack;
    /// <summary>
    /// Set by Reset and cleared when the first charge starts; while it is set, AttackWarning only
    /// faces the target and neither moves the bike on Y nor flips its side.
    /// </summary>
    protected bool _isFirstAttack;
    /// <summary>
    /// Grows after each completed charge, up to ExtraAttackSpeedMax; it is added to WalkSpeed for
    /// the charge and for the initial slide speed.
    /// </summary>
    private float _currentExtraAttackSpeed;
    /// <summary>
    /// Divides the attack cooldown and sets the warning playback speed; it is floored at 1 wherever
    /// it is used.
    /// </summary>
    private float _currentCooldownSpeedFactor = 1f;
    /// <summary>
    /// Countdown in seconds before a networked rider spawn; 0 means no spawn is pending, and while
    /// it is positive the slide cannot explode.
    /// </summary>
    private float _spawnDelayedRider;
    /// <summary>
    /// Refreshed from GetUniqueGuidForSpawn on each Reset and passed to SpawnObject, so the rider
    /// created for one spawn cycle gets that cycle's id.
    /// </summary>
    private Guid _riderGuid = Guid.Empty;


    // Initialization //
    public FootMotorcycle()
        : base()
    {
        CanBeGrabbed = false;
        CanGrab = false;
        // Base charge speed; PreAttack, AttackDefault and the slide all add the current extra
        // speed on top of it.
        WalkSpeed = 250f;
    }

    public override void Init()
    {
        base.Init();
        SlideAnim.Source = Animator;

        if (!ContextManager.Singleton.EditorMode)
        {
            // Attack data and pools are set up only outside the editor, so in the editor
            // _explosionAttack stays unset.
            _defaultAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootMotoAttack");
            _explosionAttack = (MeleeAttackStats)AttackList.Singleton.GetAttack("FootMotoExplosion");

            // Pools //
            // Rider
            if (!string.IsNullOrEmpty(RiderPath))
            {
                // Pool of 10 riders, created only when RiderPath is set; SpawnRider draws from it.
                GameObjectPoolManager.Singleton.AddPool(RiderPath, 10, true);
            }

            // FX
            if (!string.IsNullOrEmpty(WheelieDustFXPath))
            {
                GameObjectPoolManager.Singleton.AddPool(WheelieDustFXPath, 6, true);
            }
        }

        // Warning animations must be chosen before Init so the icon initialises with the enemy
        // set.
        _warning.SetEnemyWarningAnimations();
        _warning.Init();

        // Survival Mode
        if (GameInfo.Singleton.GameMode == GameMode.Survival)
        {
            if (!string.IsNullOrEmpty(RiderRank2OverlayAnimationSet))
            {
                AnimatedObject2dData.Load(RiderRank2OverlayAnimationSet);
            }
            if (!string.IsNullOrEmpty(RiderRank3OverlayAnimationSet))
            {
                AnimatedObject2dData.Load(RiderRank3OverlayAnimationSet);
            }
        }

        // Default Trigger for former Enemies.
        if (Trigger == SpawnTrigger.CameraView)
        {
            // A bike left on the CameraView trigger is switched to the CamBlockTrigger.
            Trigger = SpawnTrigger.CamBlockTrigger;
        }
    }

    public override void Reset()
    {
        base.Reset();

        _isFirstAttack = true;

        _warning.Reset();

        // Clamped so that a start above the maximum never exceeds the cap before the first ramp
        // step.
        _currentExtraAttackSpeed = Math.Min(ExtraAttackSpeedStart, ExtraAttackSpeedMax);
        _currentCooldownSpeedFactor = Math.Min(CooldownSpeedFactorStart, CooldownSpeedFactorMax);

        _spawnDelayedRider = 0f;
        _riderGuid = GetUniqueGuidForSpawn();

        // Editor //
        if (ContextManager.Singleton.EditorMode)
        {
            // In the editor the bike stays visible and placeable; everything below would hide it.
            return;
        }

        // Game //
        StopAnimation();
        // In game the bike starts invisible with its body off, and boundary collision is disabled
        // on both axes so it can be placed outside the camera edges before charging.
        ToggleShadow(false);
        BodyComponent.Enabled = false;
        BodyComponent.CollideWithBoundaryX = false;
        BodyComponent.CollideWithBoundaryY = false;
    }

    // State Machines

    protected override void AddStates()
    {
        // Base states are added first, then the three motorcycle states keyed by their enum bytes.
        base.AddStates();
        _fsm.AddState(new FSM.State(StateSliding));
        _fsm.AddState(new FSM.State(StateAttackWarning));
        _fsm.AddState(new FSM.State(StatePreAttack));
    }

    protected override void AddMessageLinks()
    {
        base.AddMessageLinks();
        // Subscribes to ActorSpawned so ProcessMessage receives rider spawns relayed by the bike
        // that owns the spawn.
        LinkMessage((int)GameNetworkMessageType.ActorSpawned);
    }

    // Networking

    public override bool ReadPacket(BinaryReader packetReader, bool forGameSync)
    {
        // Runs the base read first so _fsm.HasChanged reflects any state the packet applied.
        bool stateChanged = base.ReadPacket(packetReader, forGameSync);

        // Changed the state? Also for sync and as player takes effect instantly. 
        if (_fsm.HasChanged && _fsm.IsInState((byte)FootMotorcycleState.AttackWarning))
        {
            // Plays the warning at the same speed and on the same side rule as the
            // StateAttackWarning constructor: the side is chosen by the bike's X against the
            // camera centre.
            float speed = Math.Max(_currentCooldownSpeedFactor, 1f);
            if (Position.X > Scene2d.Active.CurrentCamera.CenterPos.X)
            {
                _warning.PlayRight(speed);
            }
            else
            {
                _warning.PlayLeft(speed);
            }
        }

        return stateChanged;
    }

    public override void ProcessMessage(ParisObject sender, int messageType,
            MessageExtraInfo param)
    {
        base.ProcessMessage(sender, messageType, param);

        // Message for when the character spawns a rider
        if (messageType == (int)GameNetworkMessageType.ActorSpawned)
        {
            // Only handled when RemoteRole is Authority; the rider is spawned at the position and
            // facing carried in the message.
            if (RemoteRole == NetworkRole.Authority)
            {
                var extraInfo = param as ActorSpawnedExtraInfo;
                // SpawnRider sends UnitX times HorizontalValue, so a negative X here means the
                // bike was flipped.
                SpawnRider(extraInfo.Position, extraInfo.Direction.X < 0f);

                // Restarts the slide animation only if it is not already playing, so a late
                // message does not reset it.
                if (Animator.CurrentAnimationID != SlideAnim.GetAnimID())
                {
                    PlayAnimation(SlideAnim.ID, false, 1f);
                }

                if (!_fsm.IsInState((byte)FootMotorcycleState.Sliding))
                {
                    // Forces Sliding if this copy has not reached it yet, keeping the slide and
                    // explosion in step with the sender.
                    _fsm.ChangeState((byte)FootMotorcycleState.Sliding);
                }
            }
        }
    }

    /// <summary>
    /// Takes a rider from the pool under _riderGuid, sets it up and keeps it inside the walls, and
    /// adds it to the camera block wave when a BeatEmUpCamera with a block is active.
    /// </summary>
    private void SpawnRider(Vector3 pos, bool horizontalFlipped)
    {
        var rider = GameObjectPoolManager.Singleton.SpawnObject(RiderPath,
            pos, _riderGuid) as FootMotorcycleRider;
        // A null result (nothing spawned or not a FootMotorcycleRider) skips the setup, but the
        // countdown and mask updates below still run.
        if (rider != null)
        {
            rider.Setup(horizontalFlipped);
            rider.RepositionOutsideWalls();
            rider.SetRank(Rank);

            // Server-only notify fellow players.
            if (HasAuthority)
            {
                // Peers receive the rider's id, position and the bike's facing sign, which
                // ProcessMessage turns back into a flip.
                SendMessage(this, (int)GameNetworkMessageType.ActorSpawned,
                    new ActorSpawnedExtraInfo(rider.Id, rider.Position, Vector3.UnitX * HorizontalValue));
            }

            (Scene2d.Active.CurrentCamera as BeatEmUpCamera)?.CameraBlock?.AddToWave(rider);
        }

        // Zeroing the countdown stops the Sliding tick from spawning again and lets the
        // stop-and-explode check proceed.
        _spawnDelayedRider = 0f;
        // Clears the ENEMY bit so the slide no longer collides with enemies, including the rider
        // just spawned next to it.
        BodyComponent.CollisionMask &= ~CollisionFlag.ENEMY;
    }

    // Targeting + Attack start

    protected override bool TryStartAttack(bool isPriorityRequest)
    {
        // The && chain short-circuits, so no token is requested without a target or while not
        // ready, and none when IgnoreToken is set.
        return Target != null && IsReadyToAttack && (IgnoreToken || (RequestPlayerToken(Target, isPriorityRequest)));
    }

    public override void RenderHUD()
    {
        base.RenderHUD();

        // Drawn every HUD pass at the bike's screen position; whether it shows depends on the
        // Visible flag toggled by AttackWarning.
        _warning.RenderHUD(GetScreenPosition());
    }

    /// <summary>
    /// When the bike is selected, draws the Y limits in effect for the current mode across the full
    /// playfield width: yellow BoundsY lines when aiming, orange lane lines otherwise.
    /// </summary>
    public override void RenderEditor()
    {
        base.RenderEditor();

        // Editor
        if (Selected)
        {
            if (AimAtPlayer)
            {
                // Bounds on the Y axis
                if (BoundsY != Range.Zero && Scene != null)
                {
                    Vector2 sceneSize = Scene.PlayfieldSize;
                    // Render a line on the Y axis at the bounds
                    Renderer.Singleton.DrawLine(new Vector2(0f, BoundsY.Min),
                        new Vector2(sceneSize.X, BoundsY.Min),
                        Color.Yellow, 0f);
                    Renderer.Singleton.DrawLine(new Vector2(0f, BoundsY.Max),
                        new Vector2(sceneSize.X, BoundsY.Max),
                        Color.Yellow, 0f);
                }
            }
            else
            {
                // Render a line on the Y axis for each of the available lanes
                if (Scene != null)
                {
                    foreach (var laneY in LanesY)
                    {
                        Vector2 sceneSize = Scene.PlayfieldSize;
                        Renderer.Singleton.DrawLine(new Vector2(0f, laneY),
                            new Vector2(sceneSize.X, laneY),
                            Color.Orange, 0f);
                    }
                }
            }
        }
    }

    // Overrides //

    public override void Tick(float deltaTime)
    {
        // Each time the roll animation finishes while the bike is visible on screen, a new
        // running-dust FX is spawned, so dust repeats once per roll cycle.
        base.Tick(deltaTime);

        // Would be better for the Fx to just be attached to the tire.
        if (IsVisibleOnScreen && Visible && Animator.CurrentAnimationName == "MotorcycleRoll" && Animator.Finished)
        {
            var dust = (FX)GameObjectPoolManager.Singleton.SpawnObject(
                GameSettings.Singleton.EnvironmentalVFXPath,
                Position + ParisMath.InvertFacing(DustFXOffset, IsFacingRight));
            dust.PlayAnimation("Dustrunning", false, 1f);
            dust.HorizontalFlipped = HorizontalFlipped;
        }
    }

    /// <summary>
    /// Hooks dust FX into animation changes before delegating to the base; nothing extra is spawned
    /// in the editor.
    /// </summary>
    public override void PlayAnimation(string animation, bool keepFrame = false, float speed = 1)
    {
        // Spawn some dust when doing a wheelie or instantly accelerating/running
        // Do not spawn wheelie dust in the editor.
        if (!GameContextManager.Singleton.EditorMode)
        {
            switch (animation)
            {
                case "MotorcycleWheelie":
                    var dust = (FX)GameObjectPoolManager.Singleton.SpawnObject(
                        WheelieDustFXPath,
                        new Vector3(Position.X, Position.Y + 0.1f, Position.Z));
                    dust.PlayAnimation("Dustwheelie", false, 1f);
                    dust.HorizontalFlipped = HorizontalFlipped;
                    break;
                case "MotorcycleRoll":
                    // Spawn some dust when starting to run
                    if (BodyComponent.Displacement.MaxSpeed.X != 0f)
                    {
                        var runDust = (FX)GameObjectPoolManager.Singleton.SpawnObject(
                            GameSettings.Singleton.EnvironmentalVFXPath,
                            new Vector3(Position.X, Position.Y + 0.1f, Position.Z));
                        runDust.PlayAnimation("Dustrunning", false, 1f);
                        runDust.HorizontalFlipped = HorizontalFlipped;
                    }
                    break;
            }
        }

        base.PlayAnimation(animation, keepFrame, speed);
    }

    /// <summary>
    /// The Constructor step does nothing, so the bike stays hidden as Reset left it; every other
    /// step runs the base logic.
    /// </summary>
    protected override void SpawnStateWaitForCamBlock(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // Do nothing. Hold on the spawn.
                break;
            default:
                base.SpawnStateWaitForCamBlock(stateStep, deltaTime);
                break;
        }
    }

    protected override void SpawnStateWaitingToSpawn(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // Do nothing. Hold on the spawn.
                break;
            default:
                base.SpawnStateWaitingToSpawn(stateStep, deltaTime);
                break;
        }
    }

    /// <summary>
    /// While pending the bike is frozen, shadowless and cannot be hurt; the Destructor restores all
    /// three.
    /// </summary>
    protected override void StatePending(FSM.StateStep stateStep, float deltaTime)
    {
        base.StatePending(stateStep, deltaTime);

        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                StopAnimation();
                ToggleShadow(false);
                CanBeHurt = false;
                break;
            case FSM.StateStep.Destructor:
                ResumeAnimation();
                ToggleShadow(HasShadow);
                CanBeHurt = true;
                break;
        }
    }

    /// <summary>
    /// Same hide-and-restore pairing as StatePending, applied around the base roaming logic.
    /// </summary>
    protected override void StateRoaming(FSM.StateStep stateStep, float deltaTime)
    {
        base.StateRoaming(stateStep, deltaTime);

        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                StopAnimation();
                ToggleShadow(false);
                CanBeHurt = false;
                break;
            case FSM.StateStep.Destructor:
                ResumeAnimation();
                ToggleShadow(HasShadow);
                CanBeHurt = true;
                break;
        }
    }

    /// <summary>
    /// Does not call the base handler: the constructor hides the bike, and only the authority
    /// decides each tick between starting the attack and falling back to Idle.
    /// </summary>
    protected override void StateSeeking(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                StopAnimation();
                ToggleShadow(false);
                CanBeHurt = false;
                break;
            case FSM.StateStep.Tick:
                if (HasAuthority)
                {
                    if (Target == null)
                    {
                        // With no target the state is kept and the check repeats next tick.
                        break;
                    }

                    // Try start attack, else idle
                    if (TryStartAttack(false))
                    {
                        _fsm.ChangeState((byte)FootMotorcycleState.AttackWarning);
                    }
                    else
                    {
                        _fsm.ChangeState((byte)EnemyState.Idle);
                    }
                }
                break;
            case FSM.StateStep.Destructor:
                ResumeAnimation();
                ToggleShadow(HasShadow);
                // The body is enabled here as the bike leaves Seeking for either next state.
                BodyComponent.Enabled = true;
                CanBeHurt = true;
                break;
        }
    }

    protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            // Clears all motion and freezes the idle animation right after starting it, hides the
            // shadow and the body, and drops any current attack so no stale hit data carries into
            // the next charge.
            case FSM.StateStep.Constructor:
                BodyComponent.Displacement.Speed = Vector3.Zero;
                BodyComponent.Displacement.Acceleration = Vector3.Zero;
                BodyComponent.Displacement.MaxSpeed = Vector3.Zero;
                PlayAnimation(GetIdleAnim());
                StopAnimation();
                ToggleShadow(false);
                BodyComponent.Enabled = false;
                CanBeHurt = false;
                CurrentAttack = null;
                _currentAttackDamageInfo = null;
                break;
            case FSM.StateStep.Tick:
                // Unlike Seeking, this tick is not gated on HasAuthority; the target is refreshed
                // every tick before the attack is tried.
                UpdateTarget();

                if (TryStartAttack(false))
                {
                    _fsm.ChangeState((byte)FootMotorcycleState.AttackWarning);
                }
                break;
            case FSM.StateStep.Destructor:
                CanBeHurt = true;
                BodyComponent.Enabled = true;
                ResumeAnimation();
                ToggleShadow(HasShadow);
                break;
        }
    }

    /// <summary>
    /// Sets up each charge: the authority places the bike off-camera on the side it will enter
    /// from, then every peer shows the warning until it finishes and moves to PreAttack.
    /// </summary>
    protected void StateAttackWarning(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                if (HasAuthority)
                {
                    // Rotate, reposition
                    if (_isFirstAttack)
                    {
                        // The first attack keeps the spawn position and only turns toward the
                        // target.
                        Face(Target);
                    }
                    else if (Target != null)
                    {
                        if (AimAtPlayer)
                        {
                            // Aim at player. Constrain to bounds on the Y axis.
                            float targetY = Target.Position.Y;
                            if (BoundsY != Range.Zero)
                            {
                                // Example: bounds 100..200 with the target at Y 250 puts the bike
                                // at Y 200.
                                targetY = ParisMath.Clamp(Target.Position.Y, BoundsY.Min, BoundsY.Max);
                            }
                            Position = Position.WithY(targetY);
                        }
                        else
                        {
                            // Nearest attack lane
                            float? nearestLane = null;
                            float nearestDistance = float.MaxValue;
                            foreach (var lane in LanesY)
                            {
                                float dist = Math.Abs(lane - Target.Position.Y);
                                // The strict < keeps the first of two equally near lanes: lanes
                                // 100 and 160 with the target at 130 pick 100.
                                if (dist < nearestDistance)
                                {
                                    nearestDistance = dist;
                                    nearestLane = lane;
                                }
                            }
                            if (nearestLane.HasValue)
                            {
                                Position = Position.WithY(nearestLane.Value);
                            }
                        }

                        // Invert facing at good intervals to come from alternate sides.
                        HorizontalFlipped = !HorizontalFlipped;
                    }

                    // Reposition at the left or right outside of view
                    if (HorizontalFlipped)
                    {
                        Position = Position.WithX(Scene.CurrentCamera.Position.X + Scene.CurrentCamera.Size.X + AttackStartOffset);
                    }
                    else
                    {
                        Position = Position.WithX(Scene.CurrentCamera.Position.X - AttackStartOffset);
                    }
                }

                _warning.Visible = true;
                // A higher cooldown factor also speeds up the warning; it never plays slower than
                // normal.
                float speed = Math.Max(_currentCooldownSpeedFactor, 1f);
                if (Position.X > Scene2d.Active.CurrentCamera.CenterPos.X)
                {
                    _warning.PlayRight(speed);
                }
                else
                {
                    _warning.PlayLeft(speed);
                }
                // The bike cannot be hurt while waiting off-camera during the warning.
                CanBeHurt = false;
                break;
            case FSM.StateStep.Tick:
                _warning.Tick(deltaTime);
                if (_warning.Finished)
                {
                    // Each peer advances from its own finished warning, because network changes to
                    // PreAttack are refused.
                    _fsm.ChangeState((byte)FootMotorcycleState.PreAttack);
                }
                break;
            case FSM.StateStep.Destructor:
                _warning.Visible = false;
                CanBeHurt = true;
                break;
        }
    }

    protected void StatePreAttack(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // Example: WalkSpeed 250 and extra 100 give ratio 0.4, so the bike moves at 350
                // with 1.4 times WalkAcceleration; the guard avoids dividing by zero.
                float extra = Math.Max(_currentExtraAttackSpeed, 0f);
                float ratio = WalkSpeed > 0f ? extra / WalkSpeed : WalkSpeed;
                MoveInDirection(Vector2.UnitX * HorizontalValue, WalkSpeed + extra, WalkAcceleration * (1f + ratio), true);
                // The PreAttack tick counts _localTimer down, and AttackDefault starts once it
                // reaches zero.
                _localTimer = AttackDelay;
                break;

            case FSM.StateStep.Tick:
                _localTimer -= deltaTime;
                if (_localTimer <= 0f)
                {
                    // Once AttackDelay has elapsed, the charge itself starts.
                    _fsm.ChangeState((byte)EnemySpawnCombatState.AttackDefault);
                }

                AudioManager.Singleton.PlaySound(RollSoundLoop);

                //prevent the enemy from getting stuck if something glitches :
                if (BodyComponent.PlayfieldCollision.X != 0f)
                {
                    Fail.Throw("Forced despawn of stuck FootMotorcycle: " + Name);
                    Despawn();
                }
                break;
        }
    }

    /// <summary>
    /// Runs the base attack step first, then reapplies the charge movement with the same speed and
    /// acceleration formula as PreAttack.
    /// </summary>
    protected override void StateAttackDefault(FSM.StateStep stateStep, float deltaTime)
    {
        base.StateAttackDefault(stateStep, deltaTime);

        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                float extra = Math.Max(_currentExtraAttackSpeed, 0f);
                float ratio = WalkSpeed > 0f ? extra / WalkSpeed : WalkSpeed;
                MoveInDirection(Vector2.UnitX * HorizontalValue, WalkSpeed + extra, WalkAcceleration * (1f + ratio), true);

                // Example: a 2 s difficulty cooldown with factor 2 gives an override of 1 s; the
                // factor is floored at 1 so the cooldown is never lengthened.
                AttackCooldownOverride = AttackCooldown.Get(GameInfo.Singleton.DifficultySetting) / Math.Max(_currentCooldownSpeedFactor, 1f);
                _attackLoopTimer = null;
                // From here on, AttackWarning repositions the bike on Y and alternates its side.
                _isFirstAttack = false;
                break;
            case FSM.StateStep.Tick:
                // Only the authority ends the charge, and only once the bike is off screen past
                // the edge it was heading toward: the left edge when flipped, the right edge
                // otherwise.
                if (HasAuthority && !IsVisibleOnScreen)
                {
                    // Finished attack.
                    if ((HorizontalFlipped && Position.X < Scene.CurrentCamera.Position.X)
                        || (!HorizontalFlipped && Position.X > Scene.CurrentCamera.Position.X + Scene.CurrentCamera.Size.X))
                    {
                        if (AttackOnceAndDisappear)
                        {
                            Despawn();
                        }
                        else
                        {
                            // Each completed charge raises both ramps, each capped at its maximum,
                            // before the bike idles for its next attack.
                            _currentExtraAttackSpeed = Math.Min(_currentExtraAttackSpeed + ExtraAttackSpeedIncrease, ExtraAttackSpeedMax);
                            _currentCooldownSpeedFactor = Math.Min(_currentCooldownSpeedFactor + CooldownSpeedFactorIncrease, CooldownSpeedFactorMax);
                            _fsm.ChangeState((byte)EnemyState.Idle);
                        }

                        // Leaving the switch skips the sound and stuck checks for the tick that
                        // ends the charge.
                        break;
                    }
                }

                // Sounds
                AudioManager.Singleton.PlaySound(RollSoundLoop);

                //prevent the enemy from getting stuck if something glitches :
                if (BodyComponent.PlayfieldCollision.X != 0f)
                {
                    Fail.Throw("Forced despawn of stuck FootMotorcycle: " + Name);
                    Despawn();
                }
                break;
        }
    }

    /// <summary>
    /// Handles the knockout: the bike slides with decaying speed, spawns its rider, and explodes
    /// once it has stopped and no rider spawn is pending.
    /// </summary>
    protected void StateSliding(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // Slide backwards
                IgnoreReplicatedSpeed = true;
                float extra = Math.Max(_currentExtraAttackSpeed, 0f);
                // The starting slide speed is the bike's charge speed with the horizontal sign of
                // HorizontalValue; Z is taken from the current MaxSpeed before MaxSpeed is zeroed.
                BodyComponent.Displacement.Speed = new Vector3(
                    HorizontalValue * (WalkSpeed + extra),
                    0f,
                    BodyComponent.Displacement.MaxSpeed.Z
                );
                BodyComponent.Displacement.MaxSpeed = Vector3.Zero;
                BodyComponent.Displacement.Acceleration = Vector3.UnitX * SlidingDeceleration;
                if (_pendingHitReceivedResult != null)
                {
                    // A hit still pending from the knockout is started here; StopNormalHit in the
                    // Destructor ends it.
                    StartNormalHit(false);
                }

                // Spawn the rider //
                _spawnDelayedRider = 0f;

                // Connected: a 5 s countdown is set and the spawn happens in the tick or through
                // an incoming ActorSpawned message; offline: the rider spawns at once.
                if (NetworkManagerBase.Singleton.IsConnected)
                {
                    // Offset spawn by 5 seconds in multiplayer. The client must spawn
                    // locally to actually posses it. Server will eventually "sync"
                    // see ReadPacket.
                    _spawnDelayedRider = 5f;
                }
                else
                {
                    PlayAnimation(SlideAnim.ID, false, 1f);
                    SpawnRider(Position + RiderSpawnOffset, HorizontalFlipped);
                }

                // Auto-slide rely on this.
                if (Role == NetworkRole.Authority)
                {
                    // Only the authority broadcasts EnemyKO.
                    SendMessage(this, (int)GameNetworkMessageType.EnemyKO);
                }
                break;
            case FSM.StateStep.Tick:
                // Delayed spawn for connected
                if (_spawnDelayedRider > 0f)
                {
                    _spawnDelayedRider -= deltaTime;
                    if (HasAuthority)
                    {
                        PlayAnimation(SlideAnim.ID, false, 1f);
                        SpawnRider(Position + RiderSpawnOffset, HorizontalFlipped);
                    }
                }

                // Sync step death exploding!
                if (BodyComponent.Displacement.Speed.X == 0f && _spawnDelayedRider <= 0f)
                {
                    // Only the peer with damage authority applies the player damage; the death,
                    // the sound and the deactivation run on every peer.
                    if (HasDamageAuthority)
                    {
                        Character.ExplodeOnCharacters(this, _explosionAttack, Position, ExplosionRadius, AttackTargetType.Players);
                    }

                    StartDeath();
                    AudioManager.Singleton.PlaySound(ExplodeSound);
                    EndDeath();

                    Active = false;
                }
                break;
            case FSM.StateStep.Destructor:
                // Clears the pending spawn, ends the hit started in the Constructor and hands
                // speed back to replication.
                _spawnDelayedRider = 0f;
                StopNormalHit(false);
                IgnoreReplicatedSpeed = false;
                break;
        }
    }
}
