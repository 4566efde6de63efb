/*
 * A larger Mouser enemy that periodically spawns smaller enemies from an object pool while
 * seeking. The authority counts down a random timer in the seeking state; when it runs out, the
 * idle animation is playing and the spawn limits allow it, the enemy enters the spawn state, which
 * plays the "Spawn" animation once per mouser in the burst. Each "Spawn" animation message places
 * a pooled enemy at the animator's anchor point, tracks it and broadcasts ActorSpawned, so that
 * non-authority copies create the same object with the same id. The tracking list and lifetime
 * counter are cleared on Reset and pruned in Tick.
 */
using System.Collections.Generic;
using global::CalteRia;
using global::CalteRia.Context;
using global::CalteRia.Game.Data;
using global::CalteRia.Graphics.Animations;
using global::CalteRia.Messaging;
using global::CalteRia.Scene;
using global::CalteRia.Types;
using global::Paris.Game.Actor.Camera;
using global::Paris.Game.System;
using global::Paris.System.FSM;
using global::Paris.System.Utilities;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Range = global::CalteRia.Types.Range;

namespace Paris.Game.Actor;

public class MotherMouser : Mouser
{
    #region Inner Types
    public enum MotherMouserState
    {
        SpawnMouser = 44,
    }

    #endregion

    #region Editable properties

    protected const string CATEGORY_CLASS_MOTHERMOUSER = "Class - Mother Mouser";

    [ActorPath("Enemy", typeof(Enemy))]
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_MOTHERMOUSER)]
    [Description("")]
    public string MouserSpawnPath { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_MOTHERMOUSER)]
    [Description("Max number of mousers active")]
    public MultiplayerInt MouserSpawnMaxInstances { get; set; } = new MultiplayerInt(4, 6, 6, 8, 8, 8);

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_MOTHERMOUSER)]
    [Description("Number of mousers to spawn at once.")]
    public MultiplayerInt MousersToSpawn { get; set; } = new MultiplayerInt(1, 2, 2, 3, 3, 3);

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_MOTHERMOUSER)]
    [Description("Number of mousers to spawn at once.")]
    public int SurvivalLifetimeSpawnMaxInstances { get; set; } = 20;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_MOTHERMOUSER)]
    [Description("Min & Max delay between Mouser spawning.")]
    public Range MouserSpawnDelay { get; set; } = new Range(2.0f, 4.0f);

    /// <summary>
    /// True only while fewer tracked spawns exist than MouserSpawnMaxInstances.Get() returns and,
    /// in Survival mode, while the lifetime count is under SurvivalLifetimeSpawnMaxInstances. For
    /// example, a cap of 4 with 3 tracked gives true, and 4 tracked gives false.
    /// </summary>
    private bool CanSpawnMouser
    {
        get
        {
            return (_spawnedMousers.Count < MouserSpawnMaxInstances.Get()) &&
                (GameInfo.Singleton.GameMode != GameMode.Survival || _lifetimeSpawnedMouserCount < SurvivalLifetimeSpawnMaxInstances);
        }
    }
    #endregion

    #region Member variables
    protected float? _playerTrappedTimer;
    /// <summary>
    /// Seconds until the next spawn attempt. It is set on entering combat and again each time the
    /// spawn state is entered.
    /// </summary>
    protected float _spawnTimer;
    /// <summary>
    /// Remaining plays of the spawn animation in the current burst.
    /// </summary>
    protected int _mousersLeftToSpawn;
    /// <summary>
    /// Spawned enemies still counted against the active cap. Only the authority adds to it.
    /// </summary>
    protected List<Enemy> _spawnedMousers = new List<Enemy>();
    /// <summary>
    /// Total spawns since Reset. Only the Survival cap reads it.
    /// </summary>
    protected int _lifetimeSpawnedMouserCount;
    #endregion

    /// <summary>
    /// A zero vertical speed gives the charge bite jump no upward motion.
    /// </summary>
    public MotherMouser() : base()
    {
        HasBigDust = true;
        MaxHP = 12;
        ChargeBiteJumpVerticalSpeed = 0;
    }

    public override void Init()
    {
        base.Init();

        if (!ContextManager.Singleton.EditorMode)
        {
            // Attack stats are looked up only outside editor mode.
            _meleeAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("MotherMouserAttack");
            _grabAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("MotherMouserGrab");
        }

        if (!string.IsNullOrEmpty(MouserSpawnPath))
        {
            // The pool is sized to the largest configured value, so it is large enough whichever
            // value Get returns.
            GameObjectPoolManager.Singleton.AddPool(MouserSpawnPath, MouserSpawnMaxInstances.Values.Max(), true);
        }
    }

    protected override void AddStates()
    {
        base.AddStates();
        _fsm.AddState(new FSM.State(StateSpawnMouser));
    }

    public override void Tick(float deltaTime)
    {
        base.Tick(deltaTime);

        if (HasAuthority)
        {
            // Removes at most one null or inactive entry per tick. The break is needed because
            // changing the list would make the next foreach step throw, so several dead entries
            // take several ticks to clear.
            foreach (var mousers in _spawnedMousers)
            {
                if (mousers == null || !mousers.Active)
                {
                    _spawnedMousers.Remove(mousers);
                    break;
                }
            }
        }
    }

    public override void Reset()
    {
        base.Reset();

        _spawnedMousers.Clear();
        _shouldTryToAttackAtSeekDestination = false;
        _spawnTimer = 0;
        _mousersLeftToSpawn = 0;
        _lifetimeSpawnedMouserCount = 0;
    }

    protected override void EnterCombat()
    {
        base.EnterCombat();

        if (HasAuthority)
        {
            // The first spawn is delayed by a random time within MouserSpawnDelay, 2 to 4 seconds
            // by default.
            _spawnTimer = MouserSpawnDelay.GetRandomFloat();
        }
    }

    public override void AnimationMessageReceived(AnimatedObject2d animator, string messageName)
    {
        base.AnimationMessageReceived(animator, messageName);

        if (messageName == "Spawn" && HasAuthority)
        {
            Vector2 flashPoint = Animator.GetAnchorPoint(0);
            // The anchor offset is mirrored to the current facing and added to Position. The Y
            // component is then replaced by the enemy's own Y plus 0.001.
            Vector3 pos = (Position + ParisMath.InvertFacing(flashPoint.To3D(), IsFacingRight)).WithY(Position.Y + 0.001f);

            SpawnMouser(pos, HorizontalFlipped);
        }
    }

    public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
    {
        base.ProcessMessage(sender, messageType, param);

        // Non-authority copies repeat the spawn using the broadcast position and id. A negative
        // Direction.X means flipped, which matches the Vector3.UnitX * HorizontalValue sent by the
        // authority.
        if (messageType == (int)GameNetworkMessageType.ActorSpawned && RemoteRole == NetworkRole.Authority)
        {
            ActorSpawnedExtraInfo spawnInfo = (ActorSpawnedExtraInfo)param;
            SpawnMouser(spawnInfo.Position, spawnInfo.Direction.X < 0, spawnInfo.ID);
        }
    }

    private void SpawnMouser(Vector3 pos, bool horizontalFlipped)
    {
        SpawnMouser(pos, horizontalFlipped, Guid.Empty);
    }

    private void SpawnMouser(Vector3 pos, bool horizontalFlipped, Guid id)
    {
        var enemySpawn = (EnemySpawn)GameObjectPoolManager.Singleton.SpawnObject(MouserSpawnPath, pos, id);
        // A wrong object type would make the cast throw, so a null here means the pool returned
        // nothing.
        Assert.Throw(enemySpawn != null, "Wrong mouser type.");

        if (enemySpawn != null)
        {
            enemySpawn.Creator = this;

            enemySpawn.RepositionOutsideWalls(null);
            enemySpawn.RecomputeVisibleAudibleOnScreen();
            // A spawn that lands off-screen is deactivated at once. It is never tracked, broadcast
            // or added to a wave, so it does not count toward either cap.
            if (!enemySpawn.IsVisibleOnScreen)
            {
                enemySpawn.Active = false;
            }
            else
            {
                enemySpawn.SetRank(Rank);
                enemySpawn.Trigger = EnemySpawn.SpawnTrigger.CameraView;
                enemySpawn.Strategy = EnemySpawn.SpawnStrategy.Wait;
                enemySpawn.HorizontalFlipped = horizontalFlipped;

                // Send message to clients
                if (HasAuthority)
                {
                    // The direction sent is taken from this enemy's facing, not from the spawned
                    // object.
                    SendMessage(this, (int)GameNetworkMessageType.ActorSpawned, new ActorSpawnedExtraInfo(enemySpawn.Id, enemySpawn.Position, Vector3.UnitX * HorizontalValue));
                    _spawnedMousers.Add(enemySpawn);
                    _lifetimeSpawnedMouserCount++;
                }

                (Scene2d.Active.CurrentCamera as BeatEmUpCamera)?.CameraBlock?.AddToWave(enemySpawn);
            }
        }
    }

    public override void ReplicateStartSpecialGrab(GrabType type, Character victim)
    {
        if (type == Character.GrabType.BigBite)
        {
            ReplicateStartBiteGrab(victim);
        }
        else
        {
            base.ReplicateStartSpecialGrab(type, victim);
        }
    }
    #region States
    protected override void StateSeeking(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Tick:
                if (HasAuthority)
                {
                    _spawnTimer -= deltaTime;
                    // A spawn starts only from the idle animation. The timer is re-rolled on the
                    // transition, so the next countdown runs during the spawn animation. If the
                    // conditions fail, the timer keeps falling below zero and a spawn starts as
                    // soon as they hold.
                    if (_spawnTimer <= 0 && Animator.CurrentAnimationName == GetIdleAnim() && CanSpawnMouser)
                    {
                        _fsm.ChangeState((byte)MotherMouserState.SpawnMouser);
                        _spawnTimer = MouserSpawnDelay.GetRandomFloat();
                        return;
                    }
                }
                base.StateSeeking(stateStep, deltaTime);
                break;

            default:
                base.StateSeeking(stateStep, deltaTime);
                break;
        }
    }

    protected override void StateAttackDefault(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // This attack state always uses _defaultAttack and counts the attack before the
                // shared BaseStateAttack handling runs.
                CurrentEnemyAttack = _defaultAttack;
                _consecutiveAttackCount++;
                break;

            case FSM.StateStep.Tick:
                break;

            case FSM.StateStep.Destructor:
                break;

            case FSM.StateStep.PostTick:
                break;

            case FSM.StateStep.Render:
                break;
        }

        BaseStateAttack(stateStep, deltaTime);
    }

    protected void StateSpawnMouser(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // The caps are checked only before this state is entered, so a whole burst goes
                // ahead. For example, with 3 tracked, a cap of 4 and a burst of 2, the tracked
                // count reaches 5.
                _mousersLeftToSpawn = MousersToSpawn.Get();
                PlayAnimation("Spawn", false, 1.0f);
                break;

            case FSM.StateStep.Tick:
                if (Animator.Finished)
                {
                    // Each finished play has already sent one "Spawn" message. For example, with a
                    // burst of 2, the first finish leaves 1 and the animation replays, and the
                    // second leaves 0 and the enemy goes Idle. A burst of 0 drops to -1 and still
                    // plays once.
                    _mousersLeftToSpawn--;

                    if (_mousersLeftToSpawn > 0)
                    {
                        Animator.Replay(false);
                    }
                    else
                    {
                        _fsm.ChangeState((byte)EnemyState.Idle);
                    }
                }
                break;

            case FSM.StateStep.Destructor:
                break;

            case FSM.StateStep.PostTick:
                break;

            case FSM.StateStep.Render:
                break;
        }
    }

    protected override void StateBiteGrab(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // Gravity and the max speed act only on Z, so the enemy holds its horizontal
                // position during the grab.
                BodyComponent.Displacement.Acceleration = BodyComponent.Displacement.Acceleration.WithZ(GravityAcceleration);
                BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
                CurrentAttack = _grabAttack;

                if (Target != null && Target.HasAuthority)
                {
                    // The grab is started on the target only where that target has authority.
                    Target.StartBigBiteGrab(this, CurrentAttack, BiteGrabDamageDelay, BiteGrabDamageRepetitions);
                }

                // The flag stays true unless it is cleared before the state ends. While it is
                // true, the destructor interrupts the target's grab.
                _wasStateInterrupted = true;
                break;

            case FSM.StateStep.Tick:
                // After the charge or antic animation finishes, ChargeBiteLoop plays until the
                // state changes.
                if (Animator.Finished && (Animator.CurrentAnimationName == "ChargeBite" || Animator.CurrentAnimationName == "BiteAntic"))
                {
                    Animator.CurrentAnimationName = "ChargeBiteLoop";
                }
                break;

            case FSM.StateStep.Destructor:
                if (_wasStateInterrupted)
                {
                    if (Target != null && Target.HasAuthority)
                    {
                        Target.InterruptBigBiteGrab();
                    }
                }
                break;

            case FSM.StateStep.PostTick:
                break;

            case FSM.StateStep.Render:
                break;
        }
    }

    protected override void StateBiteGrabRecovery(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Tick:
                if (HasAuthority)
                {
                    // The authority skips recovery and returns to Idle on the first tick.
                    _fsm.ChangeState((byte)EnemyState.Idle);
                }
                break;
        }
    }
    #endregion
}
