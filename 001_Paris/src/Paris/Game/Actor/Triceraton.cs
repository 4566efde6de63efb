/*
 * An enemy built on EnemySpawn that adds its own states: a poke counterattack, an aimed or
 * straight charge, a run-in charge from off screen, a charge recovery, a ranged shot and a
 * three-step teleport. Each Idle and Seeking tick first tries a ranged attack (a shot when the
 * depth fits and the target is past the shot minimum, otherwise a charge past the charge minimum).
 * Idle, Seeking and Roaming then check the teleport timer once Rank is at least 2. A Teleporter
 * helper owns teleport timing and animation; Init creates it and Reset rearms it, so Reset relies
 * on Init having run. Most state changes are made only on the instance with HasAuthority.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.Effects;
using CalteRia.Game.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.Types;
using Paris.Game.Actor.Movement;
using Paris.Game.Combat;
using Paris.Game.System;
using Paris.System.FSM;
using System;
using System.ComponentModel;

namespace Paris.Game.Actor
{
    public class Triceraton : EnemySpawn
    {
        protected const string CATEGORY_CLASS_TRICERATON = "Class - Triceraton";

        /// <summary>
        /// Values start at EnemySpawnCombatState.Custom so they follow on from the base ids without
        /// clashing, and they are passed to the FSM cast to byte. The trailing Custom is where
        /// further custom ids can begin.
        /// </summary>
        protected enum TriceratonState
        {
            PokeAttack = EnemySpawnCombatState.Custom,
            Charge,
            RunInCharge,
            ChargeRecovery,
            Shoot,
            TeleportOut,
            TeleportWait,
            TeleportIn,
            Custom
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_TRICERATON)]
        public float ShootMinimumDistance { get; set; } = 64.0f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_TRICERATON)]
        public float ChargeMinimumDistance { get; set; } = 128.0f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_TRICERATON),
            Description("Maximum diagonal charge angle from straight-ahead, in degrees.")]
        public float ChargeMaxAngle { get; set; } = 45.0f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_TRICERATON),
            Description("Time it takes Triceraton to stop after passing the player when charging.")]
        public float ChargeStopDelay { get; set; } = 0.5f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_TRICERATON)]
        public DifficultyInt ShootRepeatCount { get; set; } = new(1, 2, 3);

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_TRICERATON),
            Description("Survival: teleport")]
        public CalteRia.Types.Range TeleportCooldownInitial { get; set; } = new(2.0f, 3.0f);

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_TRICERATON),
            Description("Survival: teleport")]
        public CalteRia.Types.Range TeleportCooldown { get; set; } = new(3.0f, 4.0f);

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_TRICERATON),
            Description("Survival: teleport")]
        public float TeleportInDelay { get; set; } = 1.0f;

        [ActorPath("FX", typeof(FX)), GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_TRICERATON)]
        public string PokeFXPath { get; set; } = "";

        /// <summary>
        /// Looked up by name from AttackList in Init, but only outside editor mode, so they stay
        /// null in the editor.
        /// </summary>
        protected EnemyAttackStats? _chargeAttack;
        protected EnemyAttackStats? _pokeTriggerAttack;
        protected EnemyAttackStats? _pokeAttack;
        protected EnemyAttackStats? _shootAttack;

        /// <summary>
        /// Squared thresholds let TryRangedAttack compare them directly with
        /// Vector2.DistanceSquared.
        /// </summary>
        protected float _shootMinDistSqr;
        protected float _chargeMinDistSqr;

        protected Teleporter _teleporter;

        /// <summary>
        /// Set by StampedeCharge and never cleared by the Charge destructor, so Tick can still see
        /// that a stampede happened after the charge ends.
        /// </summary>
        protected bool _wasStampedeCharge;
        /// <summary>
        /// True only while a stampede charge is running. The Charge destructor clears it.
        /// </summary>
        protected bool _isStampedeCharge;
        /// <summary>
        /// True when the stampede is not part of an active encounter. The charge then never goes to
        /// recovery and despawns once it has entered and then left the screen.
        /// </summary>
        protected bool _despawnAfterStampede;
        /// <summary>
        /// Lets a despawning stampede tell "not yet on screen" apart from "already crossed and
        /// left".
        /// </summary>
        protected bool _chargeEnteredScreen;

        /// <summary>
        /// The attack cooldown is paused for the whole of both charge states.
        /// </summary>
        protected override bool CanProcessAttackCooldown => base.CanProcessAttackCooldown && !(_fsm.IsInState((byte)TriceratonState.Charge) || _fsm.IsInState((byte)TriceratonState.RunInCharge));
        /// <summary>
        /// RunInCharge and PokeAttack can be entered without holding a slot token; other attacks
        /// keep the base requirement.
        /// </summary>
        protected override bool NeedsTokenToAttack => base.NeedsTokenToAttack && !(_fsm.IsInState((byte)TriceratonState.RunInCharge) || _fsm.IsInState((byte)TriceratonState.PokeAttack));
        protected override bool BuzzOnAttackNotReady => false;
        protected override bool ShouldFaceSeekMovement => false;
        protected override bool CanWallSplat => false;
        protected override bool CanCharge => true;
        public override bool ShouldNotifyDespawn => base.ShouldNotifyDespawn || _despawnAfterStampede;
        /// <summary>
        /// While a stampede that will despawn is fully on screen, replicated positions are ignored
        /// in favour of its own movement.
        /// </summary>
        public override bool IgnoreReplicatedPosition => base.IgnoreReplicatedPosition || ( _despawnAfterStampede && IsFullyOnScreen );

        public Triceraton()
            : base()
        {
            MaxHP = 10;
            AlwaysFaceTargetDist = -1.0f;
            HasBigDust = true;
            CanGrab = false;
            CanAcquireGrabSlot = false;
            CanBeGrabbed = false;
            CanBeGrabbedWhenSpawning = false;
        }

        public override void Init()
        {
            base.Init();
            // The editor skips attack lookups and FX pooling; the Teleporter is created in both
            // modes.
            if ( !ContextManager.Singleton.EditorMode )
            {
                _meleeAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("TriceratonPunch");
                _pokeTriggerAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("TriceratonPokeTrigger");
                _pokeAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("TriceratonPoke");
                _shootAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("TriceratonShoot");
                _chargeAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("TriceratonCharge");

                if ( !string.IsNullOrEmpty(PokeFXPath) )
                {
                    GameObjectPoolManager.Singleton.AddPool(PokeFXPath, 3);
                }
            }
            _teleporter = new Teleporter(this);
            // The final true and the two animation ids are handed straight to the Teleporter;
            // their meaning lives in that class.
            _teleporter.Setup(TeleportInDelay, new AnimationID("Spawnteleport"), new AnimationID("Teleportin"), true);
        }

        public override void Reset()
        {
            base.Reset();
            // The melee attack is the default, and its reach is cached for movement decisions.
            _defaultAttack = _meleeAttack;
            _currentAttackReach = GetAttackReach(_defaultAttack);
            if ( !ContextManager.Singleton.EditorMode )
            {
                // Horn damage infos are built only outside the editor, because the attack stats
                // are null there.
                SetupHornsAlwaysHurt();
            }
            _shootMinDistSqr = ShootMinimumDistance * ShootMinimumDistance;
            _chargeMinDistSqr = ChargeMinimumDistance * ChargeMinimumDistance;
            _wasStampedeCharge = false;
            _isStampedeCharge = false;
            _despawnAfterStampede = false;

            _teleporter.Reset();
            // The first teleport uses the initial cooldown range; later ones use TeleportCooldown.
            _teleporter.SetTimer(TeleportCooldownInitial.GetRandomFloat());
        }

        /// <summary>
        /// Registered in the same order as the TriceratonState values that follow
        /// EnemySpawnCombatState.Custom.
        /// </summary>
        protected override void AddStates()
        {
            base.AddStates();
            _fsm.AddState(StatePokeAttack);
            _fsm.AddState(StateCharge);
            _fsm.AddState(StateRunInCharge);
            _fsm.AddState(StateChargeRecovery);
            _fsm.AddState(StateShoot);
            _fsm.AddState(StateTeleportOut);
            _fsm.AddState(StateTeleportWait);
            _fsm.AddState(StateTeleportIn);
        }

        protected override void OnHurtEnd()
        {
            base.OnHurtEnd();
            // After a hurt that did not end in KO, the authority passes 0.5 to the Teleporter's
            // SetMinimumTimer.
            if ( !IsKO && HasAuthority )
            {
                _teleporter.SetMinimumTimer(0.5f);
            }
        }

        private void CheckSurvivalBehaviors(float deltaTime)
        {
            // Skipped if another check already changed state this tick, so a ranged attack chosen
            // the same frame takes priority over teleporting.
            if ( HasAuthority && !_fsm.HasChanged && Rank >= 2 )
            {
                if ( _teleporter.ShouldTeleport )
                {
                    _fsm.ChangeState((byte)TriceratonState.TeleportOut); return;
                }
            }
        }

        /// <summary>
        /// Handles both horn outcomes: a PokeTriggered hit can start a poke, and a PokeHurt hit
        /// spawns impact FX.
        /// </summary>
        public override void OnAttackOutcome(AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex)
        {
            base.OnAttackOutcome(attackResult, attackBoxIndex, vulnerabilityBoxIndex);
            if ( attackResult is not null && attackResult.Victim is not null )
            {
                if ( attackResult.Result == (int)AttackResultTypeEx.PokeTriggered )
                {
                    // A poke can only start from a passive state. A trigger during an attack,
                    // charge or teleport is ignored.
                    if ( _fsm.IsInState((byte)EnemySpawnCombatState.Seeking) || _fsm.IsInState((byte)EnemySpawnCombatState.Roaming) || _fsm.IsInState((byte)EnemyState.Idle) )
                    {
                        // Only a jumping Character victim sets off the poke. If that victim is a
                        // Player, it also becomes the target before the state change so the poke
                        // faces it.
                        if ( attackResult.Victim is Character victim && victim.IsJumping )
                        {
                            if ( attackResult.Victim is Player targetPlayer )
                            {
                                SetTarget(targetPlayer, true);
                                Face(Target);
                            }
                            _fsm.ChangeState((byte)TriceratonState.PokeAttack);
                        }
                    }
                }
                else if ( attackResult.Result == (int)AttackResultTypeEx.PokeHurt )
                {
                    // The FX depth is the larger of the two Y positions. The overlap rect's Y is
                    // then remapped from it. Example: z = 100, overlap Y = 20, Height = 10 gives Y
                    // = 100 - 20 - 10 = 70.
                    float z = MathF.Max(attackResult.Victim.Position.Y, Position.Y);
                    var overlap = attackResult.Overlap;
                    overlap.Y = (int)z - overlap.Y - overlap.Height;
                    Vector2 pos = ParisMath.GetRandom(overlap);
                    // A random point inside the remapped rect supplies X and height, and z
                    // supplies the depth. The 0.1 offsets nudge the FX slightly off the actor's
                    // own values.
                    Vector3 spawnPos = new(pos.X, z + 0.1f, pos.Y - 0.1f);
                    FX fx = (FX)GameObjectPoolManager.Singleton.SpawnObject(PokeFXPath, spawnPos, false, false, true);
                    // The FX is mirrored to match the Triceraton's facing.
                    fx.HorizontalFlipped = HorizontalFlipped;
                }
            }
        }

        public override void DoRunInCharge()
        {
            // The state changes before the base call runs.
            _fsm.ChangeState((byte)TriceratonState.RunInCharge);
            base.DoRunInCharge();
        }

        protected override void SelectDefaultShootState()
        {
            _fsm.ChangeState((byte)TriceratonState.Shoot);
        }

        private void SetupHornsAlwaysHurt()
        {
            if ( HasDamageAuthority )
            {
                // Built once per Reset and only where damage is decided. PokeAttack refreshes the
                // poke info on each entry instead of rebuilding it.
                _currentPokeTriggerDamageInfo = _pokeTriggerAttack!.GenerateDamageInfo(this);
                _currentPokeAttackDamageInfo = _pokeAttack!.GenerateDamageInfo(this);
            }
        }

        /// <summary>
        /// Worked example with the defaults (thresholds 4096 and 16384). A target 100 away with
        /// depth in range gives 10000 &gt; 4096, so it shoots. The same target out of depth range
        /// gives 10000 &lt; 16384, so it neither shoots nor charges and returns false. A target 200
        /// away out of depth range charges.
        /// </summary>
        protected virtual bool TryRangedAttack()
        {
            if ( IsReadyToAttack && CombatRingSlot is not null && IsVisibleOnScreen && Target is not null )
            {
                float distSqr = Vector2.DistanceSquared(Position2D, Target.Position2D);
                float depth = Target.Position.Y - Position.Y;
                // If the shoot conditions pass but the token request fails, the else branch still
                // tries a charge and makes its own token request.
                if ( _shootAttack!.Depth.IsWithin(depth) && distSqr > _shootMinDistSqr && RequestSlotToken(false) )
                {
                    _fsm.ChangeState((byte)TriceratonState.Shoot);
                    return true;
                }
                else if ( distSqr > _chargeMinDistSqr && RequestSlotToken(false) )
                {
                    _fsm.ChangeState((byte)TriceratonState.Charge);
                    return true;
                }
            }
            return false;
        }

        public void StampedeCharge(bool isActiveEncounter)
        {
            // The flags are set before ChangeState so that the Charge constructor sees
            // _isStampedeCharge and starts from off screen with armour.
            _wasStampedeCharge = true;
            _isStampedeCharge = true;
            _despawnAfterStampede = !isActiveEncounter;
            // The spawn FSM is set directly, without a transition, before the combat FSM enters
            // Charge.
            _fsmSpawn.SetState((byte)EnemySpawnState.Count);
            _fsm.ChangeState((byte)TriceratonState.Charge);
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            // Once a stampede has ended (no longer in Charge, not KO) and the creating Boss no
            // longer lists this actor among its active summons, the actor is removed. This check
            // applies only when Creator is a Boss.
            if ( _wasStampedeCharge && !_fsm.IsInState((byte)TriceratonState.Charge) && !IsKO && !IsInStateKO && Creator is Boss boss && !boss.ActiveSummons.Contains(this) )
            {
                // Off screen it disappears quietly; on screen it is killed, so the removal can be
                // seen.
                if ( !IsVisibleOnScreen )
                {
                    Despawn();
                }
                else
                {
                    Kill();
                }
            }
            // The Teleporter is ticked every frame whatever the state, so its cooldown keeps
            // running during attacks.
            _teleporter.Tick(deltaTime);
        }

        private void StartCharge(bool fromOutsideScreen)
        {
            CurrentEnemyAttack = _chargeAttack;
            // Until charge steering sets a direction, MaxSpeed only allows movement on the gravity
            // (Z) axis, which keeps the actor in place during the windup.
            BodyComponent.Displacement.MaxSpeed = Vector3.UnitZ * GravityMaxSpeed;
            StartAttack(CurrentAttack!, HomingDataType.Normal);
            _attackLoopTimer = null;
            // An entry from off screen turns off tile collision and camera collision so the actor
            // can cross the screen edge. The charge tick turns them back on once the actor is
            // fully on screen.
            if ( fromOutsideScreen )
            {
                BodyComponent.CollideWithTiles = PlayfieldFlag.NONE;
                BodyComponent.CollisionMask &= ~CollisionFlag.CAMERA;
            }
            // Starts true if the charge begins already inside the view.
            _chargeEnteredScreen = IsFullyOnScreen;
        }

        protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateIdle(stateStep, deltaTime);
            if ( stateStep == FSM.StateStep.Tick )
            {
                // The base state runs first; a ranged attack is tried only if the base left the
                // state unchanged.
                if ( !_fsm.HasChanged && TryRangedAttack() )
                {
                    return;
                }
                CheckSurvivalBehaviors(deltaTime);
            }
        }

        protected override void StateSeeking(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateSeeking(stateStep, deltaTime);
            if ( stateStep == FSM.StateStep.Tick )
            {
                if ( !_fsm.HasChanged && TryRangedAttack() )
                {
                    return;
                }
                CheckSurvivalBehaviors(deltaTime);
            }
        }

        protected override void StateRoaming(FSM.StateStep stateStep, float deltaTime)
        {
            switch ( stateStep )
            {
                case FSM.StateStep.Tick:
                    // Teleport is checked before the base Roaming logic, unlike Idle and Seeking,
                    // where it comes last.
                    CheckSurvivalBehaviors(deltaTime);
                    break;
            }
            base.StateRoaming(stateStep, deltaTime);
        }

        protected void StateCharge(FSM.StateStep stateStep, float deltaTime)
        {
            switch( stateStep )
            {
                case FSM.StateStep.Constructor:
                    CanBeMovedByClientAttack = false;
                    BodyComponent.IsAffectedByPlayfieldPassiveSpeed = false;
                    // A stampede always enters from off screen with armour and keeps its facing,
                    // while a normal charge turns toward its target.
                    StartCharge(_isStampedeCharge);
                    if ( _isStampedeCharge )
                    {
                        HasArmor = true;
                    }
                    else
                    {
                        Face(Target);
                    }
                    // Zero means the stop countdown has not started.
                    _localTimer = 0.0f;

                    break;

                case FSM.StateStep.Tick:

                    // Steering applies once the windup animation (CurrentAttack.Anim) has finished
                    // while it is still the current animation.
                    if ( Animator.Finished && Animator.CurrentAnimationName == CurrentAttack.Anim )
                    {
                        // A missing target, or one on exactly the same spot, ends a normal charge.
                        // The same spot would leave Normalize with a zero vector.
                        if ( !_isStampedeCharge && ( Target is null || Target.Position2D == Position2D ) )
                        {
                            _fsm.ChangeState((byte)TriceratonState.ChargeRecovery);
                            break;
                        }
                        Face(Target);
                        // A stampede runs straight along its facing. A normal charge replaces this
                        // with an angle-clamped aim at the target.
                        Vector2 dir = ParisMath.InvertFacing(Vector2.UnitX, IsFacingRight);
                        if ( !_isStampedeCharge )
                        {
                            dir = Vector2.Normalize(Target.Position2D - Position2D);
                            float rad = ParisMath.Angle(dir);
                            float radMax = ParisMath.DegreeToRadian(ChargeMaxAngle);
                            // Facing right, the allowed cone is 0..radMax or Tau-radMax..Tau, with
                            // angles read as 0..Tau. With 45 degrees, an aim at PI/2 clamps to
                            // PI/4 and an aim at 3PI/2 clamps to 7PI/4.
                            if ( IsFacingRight )
                            {
                                if ( rad > radMax && rad < MathF.PI )
                                {
                                    rad = radMax;
                                }
                                else if ( rad < MathF.Tau - radMax && rad > MathF.PI )
                                {
                                    rad = MathF.Tau - radMax;
                                }
                            }
                            else
                            {
                                // Facing left, the cone is centred on PI, e.g. PI*3/4 to PI*5/4
                                // for 45 degrees.
                                rad = ParisMath.Clamp(rad, MathF.PI - radMax, MathF.PI + radMax);
                            }
                            dir = ParisMath.Vector2FromAngle(rad);
                        }
                        BodyComponent.Displacement.Speed = new Vector3(RunSpeed * dir, 0.0f);
                        // MaxSpeed matches the new horizontal speed and keeps gravity on Z, which
                        // lifts the windup limit.
                        BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.Speed.WithZ(GravityMaxSpeed);
                    }

                    UpdateAttack(deltaTime);

                    if ( HasAuthority )
                    {
                        // A stampede that stays on stage gets tile collision back only once it is
                        // fully on screen and clear of the playfield, so it is never switched on
                        // while overlapping a wall.
                        if ( _isStampedeCharge && !_despawnAfterStampede && BodyComponent.CollideWithTiles == PlayfieldFlag.NONE && IsFullyOnScreen )
                        {
                            if ( !Scene2d.Active.CollisionManager.IsRectCollidingWithPlayfield(BodyComponent.GetCollisionAtWorldPos(), PlayfieldFlag.ALL, true, true) )
                            {
                                BodyComponent.CollideWithTiles = PlayfieldFlag.ALL;
                            }
                        }
                        if ( IsFullyOnScreen )
                        {
                            _chargeEnteredScreen = true;
                            // A stampede that will despawn keeps camera collision off so it can
                            // run out of the view.
                            if ( !_despawnAfterStampede && !BodyComponent.CollisionMask.HasFlag(CollisionFlag.CAMERA) )
                            {
                                BodyComponent.CollisionMask |= CollisionFlag.CAMERA;
                            }
                        }
                        // The stop delay starts only once, when a normal charge has no target or
                        // any target is no longer in front.
                        if ( _localTimer == 0.0f && ( (Target is null && !_isStampedeCharge) || (Target is not null && !IsFacing(Target))) )
                        {
                            _localTimer = ChargeStopDelay;
                        }
                        if ( BodyComponent.HasCollidedWithPlayfieldOnX || BodyComponent.HasCollidedWithPlayfieldOnY || BodyComponent.CameraCollision.X != 0.0f )
                        {
                            // A wall or camera hit sets the timer to one frame, so the subtraction
                            // below reaches zero on this same tick and recovery starts at once.
                            _localTimer = deltaTime;
                        }
                        if ( _localTimer > 0.0f )
                        {
                            _localTimer -= deltaTime;
                            // A despawning stampede ignores the timer and keeps running until it
                            // leaves the screen.
                            if ( _localTimer <= 0.0f && !_despawnAfterStampede )
                            {
                                _fsm.ChangeState((byte)TriceratonState.ChargeRecovery);
                                break;
                            }
                        }
                        if ( _despawnAfterStampede && _chargeEnteredScreen && !IsVisibleOnScreen )
                        {
                            Despawn();
                            break;
                        }
                    }

                    break;

                case FSM.StateStep.Destructor:

                    CanBeMovedByClientAttack = true;
                    BodyComponent.IsAffectedByPlayfieldPassiveSpeed = CanBeAffectedByPlayfieldPassiveSpeed;
                    HasArmor = false;
                    // Camera collision is cleared on the authority outside Survival and always set
                    // in Survival. A non-authority instance outside Survival keeps whatever it
                    // had.
                    if ( HasAuthority && GameInfo.Singleton.GameMode != GameMode.Survival )
                    {
                        BodyComponent.CollisionMask &= ~CollisionFlag.CAMERA;
                    }
                    else if ( GameInfo.Singleton.GameMode == GameMode.Survival )
                    {
                        BodyComponent.CollisionMask |= CollisionFlag.CAMERA;
                    }
                    StopAttack();

                    // _wasStampedeCharge is left set so that Tick can remove the actor once its
                    // Boss lets it go.
                    _isStampedeCharge = false;
                    _despawnAfterStampede = false;

                    break;
            }
        }

        /// <summary>
        /// A charge that always enters from off screen, skips the windup by playing the loop
        /// animation at once, and runs straight along HorizontalValue.
        /// </summary>
        protected void StateRunInCharge(FSM.StateStep stateStep, float deltaTime)
        {
            switch ( stateStep )
            {
                case FSM.StateStep.Constructor:

                    StartCharge(true);
                    BodyComponent.IsAffectedByPlayfieldPassiveSpeed = false;
                    PlayAnimation(CurrentAttack.AnimLoop, false);

                    break;

                case FSM.StateStep.Tick:

                    Vector2 dir = Vector2.UnitX * HorizontalValue;
                    BodyComponent.Displacement.Speed = new Vector3(RunSpeed * dir, 0.0f);
                    BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.Speed.WithZ(GravityMaxSpeed);

                    UpdateAttack(deltaTime);

                    if ( HasAuthority )
                    {
                        if ( BodyComponent.CollideWithTiles == PlayfieldFlag.NONE && IsFullyOnScreen )
                        {
                            if ( !Scene2d.Active.CollisionManager.IsRectCollidingWithPlayfield(BodyComponent.GetCollisionAtWorldPos(), PlayfieldFlag.ALL, true, true) )
                            {
                                BodyComponent.CollideWithTiles = PlayfieldFlag.ALL;
                            }
                        }
                        if ( IsFullyOnScreen )
                        {
                            _chargeEnteredScreen = true;

                            if ( !BodyComponent.CollisionMask.HasFlag(CollisionFlag.CAMERA) )
                            {
                                BodyComponent.CollisionMask |= CollisionFlag.CAMERA;
                            }
                        }

                        // Unlike Charge, there is no stop delay: any wall or camera hit goes
                        // straight to recovery.
                        if ( BodyComponent.HasCollidedWithPlayfieldOnX || BodyComponent.HasCollidedWithPlayfieldOnY || BodyComponent.CameraCollision.X != 0.0f )
                        {
                            _fsm.ChangeState((byte)TriceratonState.ChargeRecovery);
                        }
                    }

                    break;

                case FSM.StateStep.Destructor:

                    BodyComponent.IsAffectedByPlayfieldPassiveSpeed = CanBeAffectedByPlayfieldPassiveSpeed;
                    if ( HasAuthority && GameInfo.Singleton.GameMode != GameMode.Survival )
                    {
                        BodyComponent.CollisionMask &= ~CollisionFlag.CAMERA;
                    }
                    else if ( GameInfo.Singleton.GameMode == GameMode.Survival )
                    {
                        BodyComponent.CollisionMask |= CollisionFlag.CAMERA;
                    }
                    StopAttack();

                    break;
            }
        }

        /// <summary>
        /// Plays the stop animation and returns to Idle when it finishes. Speed is zeroed outright
        /// only after a camera hit, while MaxSpeed is zeroed in every case.
        /// </summary>
        protected void StateChargeRecovery(FSM.StateStep stateStep, float deltaTime)
        {
            switch ( stateStep )
            {
                case FSM.StateStep.Constructor:

                    PlayAnimation("Chargestop", false);
                    if ( BodyComponent.CameraCollision.X != 0.0f )
                    {
                        BodyComponent.Displacement.Speed = Vector3.Zero;
                    }
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0.0f, 0.0f, 0.0f);

                    break;

                case FSM.StateStep.Tick:

                    if ( Animator.Finished )
                    {
                        _fsm.ChangeState((byte)EnemyState.Idle);
                    }

                    break;
            }

        }

        protected void StatePokeAttack(FSM.StateStep stateStep, float deltaTime)
        {
            switch ( stateStep )
            {
                case FSM.StateStep.Constructor:

                    // The attack and refreshed damage info are set before BaseStateAttack runs its
                    // own Constructor step, so that step works with the poke.
                    CurrentEnemyAttack = _pokeAttack;
                    _currentPokeAttackDamageInfo.RefreshAttack(false);

                    break;
            }
            BaseStateAttack(stateStep, deltaTime);
        }

        protected void StateShoot(FSM.StateStep stateStep, float deltaTime)
        {
            switch ( stateStep )
            {
                case FSM.StateStep.Constructor:

                    CurrentEnemyAttack = _shootAttack;
                    // The loop length scales with difficulty. For example, a 0.4 loop animation
                    // with a repeat count of 2 gives 0.8.
                    _attackLoopTimer = Animator.GetAnimationDuration(Animator.GetAnimationByName(_shootAttack!.AnimLoop)) * ShootRepeatCount.Get(GameInfo.Singleton.DifficultySetting);

                    break;
            }
            BaseStateAttack(stateStep, deltaTime);
        }

        protected override void StateGetUp(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateGetUp(stateStep, deltaTime);
            switch ( stateStep )
            {
                case FSM.StateStep.Constructor:
                    // Armour lasts only while getting up and is cleared when the state is left.
                    HasArmor = true;
                    break;

                case FSM.StateStep.Destructor:
                    HasArmor = false;
                    break;
            }
        }

        protected void StateTeleportOut(FSM.StateStep stateStep, float deltaTime)
        {
            // The Teleporter runs each step; the move to TeleportWait happens only on the
            // authority, once the Teleporter reports the out-phase done.
            _teleporter.StateTeleportOut(stateStep, deltaTime);
            if ( stateStep == FSM.StateStep.Tick && HasAuthority && _teleporter.IsStateTeleportOutDone )
            {
                _fsm.ChangeState((byte)TriceratonState.TeleportWait);
            }
        }

        protected void StateTeleportWait(FSM.StateStep stateStep, float deltaTime)
        {
            // The Teleporter handles the wait, and the authority moves on to TeleportIn once it
            // reports done.
            _teleporter.StateTeleportWait(stateStep, deltaTime);
            if ( stateStep == FSM.StateStep.Tick && HasAuthority && _teleporter.IsStateTeleportWaitDone )
            {
                _fsm.ChangeState((byte)TriceratonState.TeleportIn);
            }
        }

        protected void StateTeleportIn(FSM.StateStep stateStep, float deltaTime)
        {
            _teleporter.StateTeleportIn(stateStep, deltaTime);
            switch ( stateStep )
            {
                case FSM.StateStep.Constructor:
                    // Only the authority turns to face the target on arrival.
                    if ( HasAuthority )
                    {
                        Face(Target);
                    }
                    break;

                case FSM.StateStep.Tick:
                    if ( Animator.Finished )
                    {
                        _fsm.ChangeState((byte)EnemyState.Idle);
                    }
                    break;

                case FSM.StateStep.Destructor:
                    // Leaving the state, whether by finishing or by interruption, restarts the
                    // attack cooldown and rearms the teleport timer from TeleportCooldown.
                    ApplyInitialAttackCooldown();
                    _teleporter.SetTimer(TeleportCooldown.GetRandomFloat());
                    break;
            }
        }
    }
}
