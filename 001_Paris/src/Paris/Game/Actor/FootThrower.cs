/*
 * Runs an enemy that carries one pooled throwable object above its head and either throws it or
 * drops it, keeping every networked copy in step through messages. The authority spawns the object
 * from spawn-state and walk-in hooks, and SpawnThrowable then broadcasts ActorSpawned so other
 * copies take the same pooled object with the same id. The animation event "Throw" sends
 * ObjectThrown carrying the facing sign, which ProcessMessage turns into the actual launch. Hits,
 * grabs and KO send ObjectDropped instead. While _throwable is set, it selects the hold animations
 * and the throw attack, and it blocks grabbing and other attacks.
 */
using System;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Playfield;
using CalteRia.GameObject;
using CalteRia.Damage;
using CalteRia.Messaging;
using CalteRia.Scene;
using Paris.System.FSM;
using Paris.System;
using CalteRia.Audio;
using Paris.Game.System;

namespace Paris.Game.Actor
{
    public class FootThrower : FootBasic
    {
        protected const string CATEGORY_CLASS_THROWER = "Class - Thrower";

        protected EnemyAttackStats _throwableThrowAttack; // 该投掷武器的攻击属性
        protected float _distanceToAttackSlotSqr; // 攻击时到目标的距离平方
        protected Throwable _throwable; // 每个敌人只有一个可投武器实例
        protected bool _isPendingObjectDrop; // 生成的物体等待掉落
        /// <summary>
        /// Preview object built only in editor mode by Init; RenderEditor draws it at the carry
        /// anchor and GetSelectionZone merges it into the clickable area.
        /// </summary>
        protected Throwable _editorThrowable;

        /// <summary>
        /// Path relative to the actor folder: in the editor Init prefixes "2d\\Actor2d\\", and at
        /// runtime the same string is the pool key for spawning and id assignment.
        /// </summary>
        protected string _throwablePath = "Throwable\\PCmonitor";
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category("Instance - Spawn"), Description("")]
        [ActorPath("Throwable", typeof(Throwable))]
        public string ThrowablePath { get => _throwablePath; set => _throwablePath = value; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_THROWER), Description("")]
        public int ThrowRange { get; set; } = 120;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_THROWER), Description("")]
        public float ThrowHorizontalSpeed { get; set; } = 250;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_THROWER), Description("")]
        public float ThrowVerticalSpeed { get; set; } = 50;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category("Instance - Spawn"), Description("")]
        public Vector3 ThrowableSpawnOffset { get; set; } = Vector3.Zero;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category("Instance - Spawn"), Description("")]
        public bool ThrowableUseGravity { get; set; } = true;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category("Instance - Spawn"), Description("")]
        public string ThrowAttackName { get; set; } = "FootThrowerThrow";

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - Animation"), Description("")]
        public AnimationID IdleHoldAnim { get; set; } = new AnimationID("AboveholdIdle");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - Animation"), Description("")]
        public AnimationID WalkHoldAnim { get; set; } = new AnimationID("AboveholdWalk");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - Animation"), Description("")]
        public AnimationID RunHoldAnim { get; set; } = new AnimationID("Aboveholdrun");

        /// <summary>
        /// Grabbing is allowed only with empty hands, matching the refusal in StartGrab.
        /// </summary>
        public override bool CanCurrentlyGrab => CanGrab && _throwable == null;

        public override void Init()
        {
            base.Init();

            IdleHoldAnim.Source = Animator;
            WalkHoldAnim.Source = Animator;
            RunHoldAnim.Source = Animator;

            // The editor builds a standalone preview object and skips pooling; gameplay instead
            // loads attack stats by name and creates a pool of 5 throwables.
            if (ContextManager.Singleton.EditorMode)
            {
                _editorThrowable = null;

                GameObjectData objData = new GameObjectData("2d\\Actor2d\\" + ThrowablePath);
                if (objData.GameObject != null)
                {
                    _editorThrowable = (Throwable)objData.GameObject;
                    _editorThrowable.Init();
                    _editorThrowable.Reset();
                    _editorThrowable.Animator.CurrentAnimationID = _editorThrowable.IdleAnimation.GetAnimID();
                }

                PlayAnimation(GetIdleAnim());
            }
            else
            {
                _meleeAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootBasicAttack");
                _attack2 = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootBasicAttack2");
                _attackFinisher = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootBasicAttackFinisher");
                _throwableThrowAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack(ThrowAttackName);

                if (!string.IsNullOrEmpty(ThrowablePath))
                {
                    GameObjectPoolManager.Singleton.AddPool(ThrowablePath, 5);
                }
            }

            // With the default range of 120 this gives 14400.
            _distanceToAttackSlotSqr = ThrowRange * ThrowRange;
        }

        public override void Tick(float deltaTime)
        {
            // A drop deferred by ProcessAttackResult, set while handling a network message, is
            // sent here at the start of the next tick.
            if (_isPendingObjectDrop)
            {
                SendMessage(this, (int)GameNetworkMessageType.ObjectDropped);
                _isPendingObjectDrop = false;
            }

            if (_throwable != null)
            {
                // The held object copies the actor's visibility every tick.
                _throwable.Visible = Visible;
            }

            base.Tick(deltaTime);
        }

        public override void PostTick(float deltaTime)
        {
            base.PostTick(deltaTime);

            if (_throwable != null)
            {
                // Runs after base.PostTick so the held object follows the position the actor
                // reached this frame.
                _throwable.Position = GetProjectileSpawnPosition();
            }
        }

        public override void Reset()
        {
            base.Reset();

            // A reset actor starts empty-handed but with the throw attack as default and a reach
            // ThrowRange wide and 1 high; StateAttackDefault switches to melee when no object is
            // held.
            _throwable = null;
            _defaultAttack = _throwableThrowAttack;
            _currentAttackReach = GetThrowableAttackReach();
            _isPendingObjectDrop = false;

            if (ContextManager.Singleton.EditorMode)
            {
                if (_editorThrowable != null)
                {
                    // Attaches the editor preview to the actor's current scene.
                    _editorThrowable.Scene = Scene;
                }
            }
        }

        protected override void StartAttack(AttackStats attack, HomingDataType dataType = HomingDataType.Normal, bool checkHoming = true)
        {
            // While holding, any attack other than the throw is refused and the enemy goes idle
            // instead.
            if (_throwable != null && attack != _throwableThrowAttack)
            {
                _fsm.ChangeState((byte)EnemyState.Idle);
            }
            else
            {
                base.StartAttack(attack, dataType, checkHoming);
            }
        }

        protected override bool StartGrab()
        {
            // Holding an object: the enemy returns its combat ring token and slot, goes idle and
            // reports the grab as not started.
            if (_throwable != null)
            {
                CombatRingSlot?.Ring.ReleaseToken(this);
                ReleaseCurrentSlot();
                _fsm.ChangeState((byte)EnemyState.Idle);
                return false;
            }
            else
            {
                return base.StartGrab();
            }
        }

        protected override void AddMessageLinks()
        {
            base.AddMessageLinks();

            // Registers these message types so that ProcessMessage receives them.
            LinkMessage((int)GameNetworkMessageType.ObjectThrown);
            LinkMessage((int)GameNetworkMessageType.ObjectDropped);
            LinkMessage((int)GameNetworkMessageType.ActorSpawned);
        }

        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);

            switch (messageType)
            {
                case (int)GameNetworkMessageType.ObjectDropped:
                    DropThrowable();
                    break;

                case (int)GameNetworkMessageType.ObjectThrown:
                    {
                        IntNetworkMessageExtraInfo extra = (IntNetworkMessageExtraInfo)param;
                        // The sender's HorizontalValue sign sets facing before the throw, so the
                        // impulse points the same way on each copy; for example, -1 gives flipped.
                        HorizontalFlipped = extra.Value < 0;
                        ThrowThrowable();
                    }
                    break;

                case (int)GameNetworkMessageType.ActorSpawned:
                    {
                        // Handled only when the remote role is Authority, reusing the sender's
                        // position and id so the local copy matches the authority's pooled object.
                        if (RemoteRole == NetworkRole.Authority)
                        {
                            ActorSpawnedExtraInfo extra = (ActorSpawnedExtraInfo)param;
                            SpawnThrowable(extra.Position, extra.ID);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Takes an object from the pool, plays a fitting animation, attaches the object to this
        /// actor, and on the authority announces it. If the pool returns null, nothing changes.
        /// Visibility is read first and reapplied afterwards to both the actor and the object, so
        /// the pair shows as the actor did before the spawn.
        /// </summary>
        private void SpawnThrowable(Vector3 pos, Guid? forceGuid = null)
        {
            bool isEnemyVisible = this.Visible;

            _throwable = (Throwable)GameObjectPoolManager.Singleton.SpawnObject(ThrowablePath, pos, false);

            if (_throwable != null)
            {
                // Jump strategies show the fall animation; otherwise the hold idle plays only when
                // no run-in, jump, throw, toss or grab animation would be overridden.
                if (Strategy == EnemySpawn.SpawnStrategy.JumpToPosition || Strategy == EnemySpawn.SpawnStrategy.JumpToPositionAndAttack || Strategy == EnemySpawn.SpawnStrategy.JumpThroughToPosition)
                {
                    PlayAnimation(JumpFallAnim.ID);
                }
                else if (!_fsm.IsInState((byte)EnemySpawnCombatState.RunIn) && !_fsm.IsInState((byte)EnemyState.Jump) && !IsThrownByOpponent && !IsTossedByOpponent && _grabInstigator == null)
                {
                    PlayAnimation(GetIdleAnim());
                }

                // Only the remote copies pass an id, forcing their pooled object to use the
                // authority's id.
                if (forceGuid != null)
                {
                    GameObjectPoolManager.Singleton.SetPooledObjectUniqueId(ThrowablePath, _throwable, forceGuid.Value);
                }

                _throwable.PickUp(this);
                this.Visible = isEnemyVisible;
                _throwable.Visible = isEnemyVisible;

                // The authority broadcasts the object's id and position, which other copies
                // receive as ActorSpawned in ProcessMessage.
                if (HasAuthority)
                {
                    SendMessage(this, (int)GameNetworkMessageType.ActorSpawned, new ActorSpawnedExtraInfo(_throwable.Id, _throwable.Position, Vector3.Zero), true);
                }
            }
        }

        protected Rectangle GetThrowableAttackReach()
        {
            // One unit high, so only the horizontal extent matters.
            return new Rectangle(0, 0, ThrowRange, 1);
        }

        public override void AnimationMessageReceived(AnimatedObject2d animator, string messageName)
        {
            base.AnimationMessageReceived(animator, messageName);

            // Only the authority turns the animation event into a throw; other copies wait for the
            // ObjectThrown message.
            if (messageName == "Throw" && HasAuthority)
            {
                SendMessage(this, (int)GameNetworkMessageType.ObjectThrown, new IntNetworkMessageExtraInfo(HorizontalValue));
            }
        }

        private void ThrowThrowable()
        {
            if (_throwable != null)
            {
                // Facing left with defaults: HorizontalValue -1 gives an impulse of (-250, 0, 50);
                // the last argument is the same vector with Z replaced by GravityMaxSpeed, or by 0
                // without gravity.
                _throwable.Position = GetProjectileSpawnPosition() + ThrowableSpawnOffset;
                Vector3 throwImpulse = new Vector3(ThrowHorizontalSpeed * this.HorizontalValue, 0, ThrowVerticalSpeed);
                _throwable.Throw(this, _throwableThrowAttack.ProjectileAttack, ThrowableUseGravity ? Vector3.UnitZ * GravityAcceleration : Vector3.Zero, throwImpulse, throwImpulse.WithZ(ThrowableUseGravity ? GravityMaxSpeed : 0));
                // Cleared so that the hold animations, grab permission and melee fallback apply
                // again.
                _throwable = null;
            }
        }

        private void DropThrowable()
        {
            // Does nothing when empty-handed.
            _throwable?.Drop();
            _throwable = null;
        }

        protected override void ProcessAttackResult(AttackResult attackResult, AttackResultProcessType processType)
        {
            // On the authority, any result except Unaffected knocks the held object loose.
            if (HasAuthority && _throwable != null && attackResult.Result != (int)CalteRia.Damage.AttackResultType.Unaffected)
            {
                if (processType == AttackResultProcessType.NetworkMessage)
                {
                    _isPendingObjectDrop = true; //如果是通过网络消息处理的，那么表明，VictimActor并没有处于模拟代理状态，那么就不能SendMessage DROP_OBJECT，否则可能会因为报错导致游戏崩溃
                }
                else
                {
                    // Sent right away when the result is not being processed from a network
                    // message.
                    SendMessage(this, (int)GameNetworkMessageType.ObjectDropped);
                }
            }

            base.ProcessAttackResult(attackResult, processType);
        }

        public override void StartGrabReaction(Character attacker)
        {
            // Being grabbed drops the object before the base reaction runs, with no authority
            // check.
            SendMessage(this, (int)GameNetworkMessageType.ObjectDropped);
            base.StartGrabReaction(attacker);
        }

        public override string GetIdleAnim()
        {
            // The editor always shows the hold idle so the pose matches the preview object.
            return _throwable != null || ContextManager.Singleton.EditorMode ? IdleHoldAnim.ID : IdleAnim.ID;
        }

        protected override string GetWalkAnim()
        {
            if (_vehicleType == VehicleType.None)
            {
                // On a vehicle, walking and running both fall back to the idle animation.
                return _throwable != null ? WalkHoldAnim.ID : WalkAnim.ID;
            }
            else
            {
                return GetIdleAnim();
            }
        }

        protected override string GetRunAnim()
        {
            if (_vehicleType == VehicleType.None)
            {
                // Empty-handed, running reuses the walk animation.
                return _throwable != null ? RunHoldAnim.ID : WalkAnim.ID;
            }
            else
            {
                return GetIdleAnim();
            }
        }

        public override Vector3 GetProjectileSpawnPosition(ProjectileAttackStats attack = null, int anchorIndex = 0)
        {
            var pos = base.GetProjectileSpawnPosition(attack, anchorIndex);
            // Shifts the base anchor by 0.01 on Y; both carrying and throwing use this position.
            return pos + Vector3.UnitY * 0.01f;
        }

        public override Rectangle GetSelectionZone()
        {
            if (_editorThrowable != null && _editorThrowable.Visible)
            {
                // Widens the editor selection to cover both the actor and the preview frame.
                return Rectangle.Union(base.GetSelectionZone(), _editorThrowable.Animator.GetCurrentFrameRect(true));
            }
            else
            {
                return base.GetSelectionZone();
            }
        }

        public override void RenderEditor()
        {
            base.RenderEditor();

            if (_editorThrowable != null)
            {
                // The preview mirrors the actor's facing and carry anchor on every render.
                _editorThrowable.HorizontalFlipped = this.HorizontalFlipped;
                _editorThrowable.Position = GetProjectileSpawnPosition();
                _editorThrowable.Render();
            }
        }

        protected override void SpawnStateWaitingToSpawn(FSM.StateStep stateStep, float deltaTime)
        {
            base.SpawnStateWaitingToSpawn(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // The WaitAndAttack strategy gets its object while still waiting, and only in
                    // gameplay on the authority.
                    if (!ContextManager.Singleton.EditorMode && HasAuthority && Strategy == EnemySpawn.SpawnStrategy.WaitAndAttack)
                    {
                        SpawnThrowable(GetProjectileSpawnPosition());
                    }
                    break;
            }
        }

        protected override void SpawnStateSpawning(FSM.StateStep stateStep, float deltaTime)
        {
            base.SpawnStateSpawning(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Other strategies spawn the object here, but the walk-in-downwards strategies
                    // wait for the end of StateWalkInDownwards.
                    if (HasAuthority && _throwable == null && Strategy != EnemySpawn.SpawnStrategy.WaitAndWalkInDownwards && Strategy != EnemySpawn.SpawnStrategy.WaitAndWalkInDownwardsAndAttack)
                    {
                        SpawnThrowable(GetProjectileSpawnPosition());
                    }
                    break;
            }
        }

        protected override void StateAttackDefault(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Picks the throw when holding, facing the target first; otherwise it picks
                    // the melee attack.
                    if (this._throwable != null)
                    {
                        this._defaultAttack = this._throwableThrowAttack;
                        this.Face(this.Target);
                    }
                    else
                    {
                        this._defaultAttack = this._meleeAttack;
                    }
                    break;

                case FSM.StateStep.Destructor:
                    // On leaving the state empty-handed, the reach shrinks to the melee reach for
                    // later approaches.
                    if (_throwable == null)
                    {
                        _currentAttackReach = GetAttackReach(_meleeAttack);
                    }
                    break;
            }

            // Base runs after the default attack is chosen in the constructor step.
            base.StateAttackDefault(stateStep, deltaTime);
        }

        protected override void StateWalkInDownwards(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateWalkInDownwards(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Destructor:
                    // Skipped if the walk-in was interrupted.
                    if (HasAuthority && !_wasStateInterrupted)
                    {
                        SpawnThrowable(GetProjectileSpawnPosition());
                    }
                    break;
            }
        }

        protected override void StateKO(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateKO(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    if (HasAuthority)
                    {
                        // A knocked-out authority drops its object.
                        SendMessage(this, (int)GameNetworkMessageType.ObjectDropped);
                    }
                    break;
            }
        }
    }
}
