/*
 * Krang drives the torso through its states by calling StartSplitUp, GoToFusionPosition and
 * DoFusion, while the torso moves itself on from SplitUp to Roam once it reaches FlyHeight, and
 * from GoToFusion to WaitFusion once it reaches its seek destination. Reset finds Krang by name,
 * sets up the LargeRoamer inside Krang's pacing area, and always leaves the torso Hidden. Hidden
 * is the one state that makes the torso invisible and unhurtable, and leaving it undoes both.
 * IsReadyToFuseBackTogether and IsReadyForFusion expose the Roam and WaitFusion states to outside
 * callers.
 */
using System;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Context;
using Paris.Game.Actor.Movement;
using Paris.Game.Combat;
using Paris.System.FSM;
using Range = CalteRia.Types.Range;

namespace Paris.Game.Actor
{
    /// <summary>
    /// Krang's upper half. It stays hidden until its Krang (OwnerObjectName) splits up: it then
    /// rises from the legs by SplitUpInitialOffsetZ up to FlyHeight and roams at that height while
    /// the legs fight. When Krang wants to fuse back it flies to the fusion spot (Krang's
    /// AttackPositionCenter), reports IsReadyForFusion there, and is hidden again by DoFusion.
    /// </summary>
    public class KrangTorso : EnemySpawn
    {
        /// <summary>
        /// Hidden takes the value of EnemySpawnCombatState.Custom and each later state is one
        /// higher, so these ids never collide with the inherited combat states; Custom gives
        /// subclasses the next free id.
        /// </summary>
        protected enum KrangTorsoState
        {
            Hidden = EnemySpawnCombatState.Custom,
            SplitUp,
            Roam,
            GoToFusion,
            WaitFusion,
            Custom
        }

        protected const string CATEGORY_CLASS_KRANG_TORSO = "Class - Krang Torso";
        protected const string CATEGORY_INSTANCE_KRANG_TORSO = "Instance - Krang Torso";

        /// <summary>
        /// Reset looks this name up among the scene's objects; the torso works without an owner,
        /// but then it has no spawn point, no pacing area and no fusion spot.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_INSTANCE_KRANG_TORSO)]
        [Description("Name of the Krang object this torso splits from and fuses back into.")]
        public string OwnerObjectName { get; set; } = "Krang";

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_KRANG_TORSO)]
        [Description("Height at which the torso flies while split up.")]
        public int FlyHeight { get; set; } = 64;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_KRANG_TORSO)]
        [Description("Height above the legs at which the torso appears when Krang splits up.")]
        public float SplitUpInitialOffsetZ { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_KRANG_TORSO)]
        public float RoamDuration { get; set; } = 10f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_KRANG_TORSO)]
        public float RoamRetargetPlayerDelay { get; set; } = 2f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_KRANG_TORSO)]
        public float RoamRetargetSlotDelay { get; set; } = 5f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_KRANG_TORSO)]
        public float RoamRetargetPositionDelay { get; set; } = 2f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_KRANG_TORSO)]
        public bool ShouldFacePlayerWhileRoaming { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_KRANG_TORSO)]
        public Range SeekMovementAngleSpread { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_KRANG_TORSO)]
        public bool ArmoredWhenGrudgeAvailable { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_KRANG_TORSO)]
        public int GrudgeHitCountNormal { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_KRANG_TORSO)]
        public int GrudgeHitCountEnraged { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_KRANG_TORSO)]
        public int BeamAttackDuration { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_KRANG_TORSO)]
        public int BeamAttackFlyHeight { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_KRANG_TORSO)]
        public float BeamAttackMovementSpeed { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_KRANG_TORSO)]
        public string BeamHazardPath { get; set; } = "";

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_KRANG_TORSO)]
        public float BeamHazardSpawnDelay { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_KRANG_TORSO)]
        public int TornadoAttackFlyHeight { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_KRANG_TORSO)]
        public Range TornadoDuration { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_KRANG_TORSO)]
        public float TornadoOrbitAngularSpeed { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_KRANG_TORSO)]
        public float TornadoOrbitMaxRadius { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_KRANG_TORSO)]
        public float TornadoOrbitRadiusGrowthSpeed { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_KRANG_TORSO)]
        public float TornadoStartDelay { get; set; }

        /// <summary>
        /// Null when the named object is missing or is not a Krang; in editor mode Reset leaves it
        /// unchanged.
        /// </summary>
        private Krang _owner;
        /// <summary>
        /// Created in Init, so Reset, which calls Setup and Reset on it, must not run before Init.
        /// </summary>
        private LargeRoamer _roamer;

        /// <summary>
        /// The torso flies: no gravity while it is split up.
        /// </summary>
        public override float GravityAcceleration => 0;
        public override float GravityMaxSpeed => 0;

        /// <summary>
        /// Krang fuses back only while the torso is roaming, not while it rises or flies back.
        /// </summary>
        public bool IsReadyToFuseBackTogether => _fsm.IsInState((byte)KrangTorsoState.Roam);

        /// <summary>
        /// True once the torso waits above the fusion spot.
        /// </summary>
        public bool IsReadyForFusion => _fsm.IsInState((byte)KrangTorsoState.WaitFusion);

        /// <summary>
        /// A flying torso is never grabbed and never grabs.
        /// </summary>
        public KrangTorso() : base()
        {
            CanBeGrabbed = false;
            CanGrab = false;
            IsFlying = true;
        }

        public override void Init()
        {
            base.Init();

            // Made after base.Init so the roamer wraps a fully initialised enemy.
            _roamer = new LargeRoamer(this);
        }

        protected override void AddStates()
        {
            base.AddStates();

            _fsm.AddState(new FSM.State(StateHidden));
            _fsm.AddState(new FSM.State(StateSplitUp));
            _fsm.AddState(new FSM.State(StateRoam));
            _fsm.AddState(new FSM.State(StateGoToFusion));
            _fsm.AddState(new FSM.State(StateWaitFusion));
        }

        public override void Reset()
        {
            base.Reset();

            if (!ContextManager.Singleton.EditorMode)
            {
                // The as cast gives null when the object is absent or of another type, so the
                // owner checks later on cover both cases.
                _owner = Scene.GetGameObject2dByName(OwnerObjectName) as Krang;
                if (_owner != null)
                {
                    // The pacing area is shifted by AttackPositionCenter, so the torso roams
                    // around the fusion spot and not around the world origin.
                    _roamer.Setup(RoamRetargetPlayerDelay, RoamRetargetSlotDelay, RoamRetargetPositionDelay,
                        ShouldFacePlayerWhileRoaming, _owner.RoamPacingArea.OffsetExt(_owner.AttackPositionCenter));
                }
            }

            _roamer.Reset();
            // Entering Hidden runs its Constructor, so after every reset the torso is hidden,
            // stopped and unhurtable until Krang splits up.
            _fsm.ChangeState((byte)KrangTorsoState.Hidden);
        }

        /// <summary>
        /// Called by Krang once its split-up animation is over: the torso appears above the legs.
        /// </summary>
        public void StartSplitUp()
        {
            // DoFusion clears Active, so it has to be set again here before each split.
            Active = true;
            if (_owner != null)
            {
                // Example: with legs at Z 0 and SplitUpInitialOffsetZ 20 the torso starts at Z 20,
                // and SplitUp then lifts it to FlyHeight (64 by default).
                Position = _owner.Position.WithZ(_owner.Position.Z + SplitUpInitialOffsetZ);
                HorizontalFlipped = _owner.HorizontalFlipped;
            }
            // Leaving Hidden runs its Destructor, which makes the torso visible and hurtable
            // again.
            _fsm.ChangeState((byte)KrangTorsoState.SplitUp);
        }

        /// <summary>
        /// Called by Krang when it heads for the fusion spot.
        /// </summary>
        public void GoToFusionPosition()
        {
            _fsm.ChangeState((byte)KrangTorsoState.GoToFusion);
        }

        /// <summary>
        /// Called by Krang when the fusion starts: the torso is part of Krang again.
        /// </summary>
        public void DoFusion()
        {
            // The state changes before Active is cleared, so that the Hidden Constructor, and the
            // WaitFusion Destructor before it, still run and drop the seek destination and
            // leftover speed.
            _fsm.ChangeState((byte)KrangTorsoState.Hidden);
            Active = false;
        }

        protected void StateHidden(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Clears any fusion destination and stops movement, so a torso hidden in
                    // mid-flight does not carry its old motion into the next split.
                    SetSeekDestination(null, false);
                    BodyComponent.Displacement.ResetSpeed();
                    Visible = false;
                    CanBeHurt = false;
                    break;
                case FSM.StateStep.Destructor:
                    Visible = true;
                    CanBeHurt = true;
                    break;
            }
        }

        protected void StateSplitUp(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    StartIdleMovement();
                    PlayAnimation(GetIdleAnim(), false);
                    break;
                case FSM.StateStep.Tick:
                    // Rises at walking speed until it reaches its flying height.
                    Position = Position.WithZ(Math.Min(FlyHeight, Position.Z + WalkSpeed * deltaTime));
                    // Math.Min clamps Z to FlyHeight exactly, so this test does hold. Example:
                    // WalkSpeed 100 at deltaTime 0.016 rises 1.6 per tick, about 28 ticks from Z
                    // 20 to 64; a start above FlyHeight is clamped down and switches on the first
                    // tick. Only the authority switches state.
                    if (HasAuthority && Position.Z >= FlyHeight)
                    {
                        _fsm.ChangeState((byte)KrangTorsoState.Roam);
                    }
                    break;
            }
        }

        protected void StateRoam(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // The target is refreshed before the roamer starts its first leg.
                    UpdateTarget();
                    _roamer.StartRoaming();
                    break;
                case FSM.StateStep.Tick:
                    // The roamer gets the current speed factor each tick, so slowdowns also apply
                    // while roaming.
                    _roamer.UpdateRoaming(deltaTime, WalkSpeed * CurrentMovementSpeedFactor, WalkAcceleration * CurrentMovementSpeedFactor);
                    // Z is pinned every tick, whatever the roamer does to the position.
                    Position = Position.WithZ(FlyHeight);
                    break;
                case FSM.StateStep.Destructor:
                    // Runs on every exit from Roam, whether to GoToFusion, through DoFusion, or on
                    // Reset.
                    _roamer.StopRoaming();
                    break;
            }
        }

        protected void StateGoToFusion(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    if (_owner != null)
                    {
                        // Without an owner no destination is set, and the first tick goes straight
                        // to WaitFusion.
                        SetSeekDestination(_owner.AttackPositionCenter, false);
                    }
                    break;
                // No gravity acts on the torso and nothing here changes Z, so it flies back at the
                // FlyHeight that Roam left it at.
                case FSM.StateStep.Tick:
                    if (SeekDestination.HasValue)
                    {
                        Vector2 direction = (SeekDestination.Value - Position2D).NormalizedOrZero();
                        WalkInDirection(direction, WalkSpeed, WalkAcceleration);
                    }

                    if (!SeekDestination.HasValue || HasReachedSeekDestination)
                    {
                        _fsm.ChangeState((byte)KrangTorsoState.WaitFusion);
                    }
                    break;
            }
        }

        protected void StateWaitFusion(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    StartIdleMovement();
                    // Snapping closes whatever gap HasReachedSeekDestination tolerated; without a
                    // destination the torso waits where it stopped.
                    if (SeekDestination.HasValue)
                    {
                        // Exactly above the fusion spot, at flying height.
                        Position = new Vector3(SeekDestination.Value, FlyHeight);
                    }
                    PlayAnimation(GetIdleAnim(), false);
                    break;
                case FSM.StateStep.Destructor:
                    // Leaves no destination behind for the next split, which StateGoToFusion would
                    // otherwise find already set.
                    SetSeekDestination(null, false);
                    break;
            }
        }
    }
}
