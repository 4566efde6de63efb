/*
 * Stationary Breakable that attacks on a repeating cycle driven by its state machine. Idle counts
 * down, PreAttack plays an optional wind-up animation, Attack starts a melee attack or fires a
 * projectile and can spawn a pooled particle effect, and PostAttack plays an optional recovery
 * animation before returning to Idle. The attack named by Attack is resolved once in Init into
 * either the melee field or the projectile stats field. In survival mode, Reset parks turrets that
 * are not active wave members in a hidden state whose handler does nothing and which Render skips.
 */
using Microsoft.Xna.Framework.Graphics;
using Paris;
using CalteRia;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Scene;
using CalteRia.System;
using Paris.Game.System;
using Paris.System;
using Paris.System.FSM;
using System.ComponentModel;

namespace Paris.Game.Actor
{
    public class Turret : Breakable
    {
        protected const string CATEGORY_CLASS_TURRET = "Class - Turret";
        protected const string CATEGORY_INSTANCE_TURRET = "Instance - Turret";

        /// <summary>
        /// Values continue from BreakableState.Custom so they do not collide with the base states,
        /// and Custom at the end marks where a further subclass can add its own.
        /// </summary>
        protected enum TurretState : int
        {
            PreAttack = BreakableState.Custom,
            Attack,
            PostAttack,

            // Survival states
            SurvivalHidden,

            Custom,
        }

        public Turret()
        {
            FaceHitOnDeath = false;
        }

        [CategoryAttribute(CATEGORY_CLASS_TURRET),
        DescriptionAttribute(""),
        GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        public string Attack { get; set; } = "";

        [CategoryAttribute(CATEGORY_CLASS_TURRET),
        DescriptionAttribute(""),
        GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        public float AttackDelay { get; set; } = 3f;

        [CategoryAttribute(CATEGORY_CLASS_TURRET),
        DescriptionAttribute(""),
        GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        public float AttackInitialDelay { get; set; }

        [ActorPathAttribute("FX", typeof(ParticleFX)),
        CategoryAttribute(CATEGORY_CLASS_TURRET),
        DescriptionAttribute("(Optional) The particle effect to spawn when attacking."),
        GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        public string AttackFXPath { get; set; } = "";

        [CategoryAttribute(CATEGORY_CLASS_TURRET),
        DescriptionAttribute("(Optional) The time the attack particle effect is played."),
        GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        public float AttackFXDuration { get; set; }

        /// <summary>
        /// False for the pool instance, outside survival mode, or when the current context is not a
        /// SurvivalContext; otherwise true only when this turret's Id is absent from the active
        /// wave members.
        /// </summary>
        protected bool ShouldSurivivalHide
        {
            get
            {
                // Only hide if this is not the pool instance and the game mode is survival mode
                if (!PoolObject && GameInfo.Singleton.GameMode == GameMode.Survival)
                {
                    // Check if this turret is in the list of wave members. If it is not, hide it.
                    if (ContextManager.Singleton.CurrentContext is SurvivalContext context)
                        return !context.Manager.ActiveWaveMembers.Contains(Id);
                }
                return false;
            }
        }

        [CategoryAttribute(CATEGORY_CLASS_ANIMATION),
        DescriptionAttribute("(Optional) If set, will play this animation before attacking from Idle."),
        GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        public AnimationID PreAttackAnimation { get; set; } = new AnimationID();

        [CategoryAttribute(CATEGORY_CLASS_ANIMATION),
        DescriptionAttribute("(Optional) If set, will play this animation after attacking to Idle."),
        GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        public AnimationID PostAttackAnimation { get; set; } = new AnimationID();

        protected MeleeAttackStats _meleeAttack;
        protected ProjectileAttackStats _projectileAttack;

        protected float _attackTimer;

        protected ParticleFX _attackFX;

        public override void Init()
        {
            base.Init();

            PreAttackAnimation.Source = Animator;
            PostAttackAnimation.Source = Animator;

            // In the editor the attack lookup and the FX pool are skipped, so both attack fields
            // stay null there.
            if (!ContextManager.Singleton.EditorMode)
            {
                if (!string.IsNullOrEmpty(Attack))
                {
                    AttackStats attack = AttackList.Singleton.GetAttack(Attack);
                    // An attack that is neither melee nor projectile leaves both fields null, and
                    // the Attack state then starts nothing.
                    if (attack is MeleeAttackStats _melee)
                        _meleeAttack = _melee;
                    else if (attack is ProjectileAttackStats _projectile)
                        _projectileAttack = _projectile;
                }

                // Registers a pool of size 5 for the attack effect before StateAttack spawns from
                // it.
                if (!string.IsNullOrEmpty(AttackFXPath))
                    GameObjectPoolManager.Singleton.AddPool(AttackFXPath, 5);
            }
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
        }

        public override void Uninit()
        {
            base.Uninit();
        }

        public override void Reset()
        {
            base.Reset();
            if (BodyComponent != null)
                BodyComponent.IsAffectedByPlayfieldPassiveSpeed = false;
            // Chosen after base.Reset and the body setting, so this is the state the turret begins
            // in; the editor never hides a turret.
            if (!ContextManager.Singleton.EditorMode && ShouldSurivivalHide)
                _fsm.SetState((byte)TurretState.SurvivalHidden);
            else
                _fsm.SetState((byte)BreakableState.Idle);
        }

        protected override void AddStates()
        {
            base.AddStates();

            // Added in the same order as the TurretState values that follow the base states.
            _fsm.AddState(new FSM.State(StatePreAttack));
            _fsm.AddState(new FSM.State(StateAttack));
            _fsm.AddState(new FSM.State(StatePostAttack));

            _fsm.AddState(new FSM.State(StateSurvivalHidden));
        }

        public override void Render()
        {
            // A hidden survival turret draws nothing, not even the base Breakable rendering.
            if (_fsm.IsInState((byte)TurretState.SurvivalHidden))
                return;
            base.Render();
        }

        #region State functions

        protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            // The base Idle behaviour runs first, then the turret's own countdown.
            base.StateIdle(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // AttackInitialDelay applies only when there is no previous state (FSM.NO_STATE).
                    // Every other entry, including the return from PostAttack, waits AttackDelay.
                    _attackTimer = _fsm.PreviousState == FSM.NO_STATE ? AttackInitialDelay : AttackDelay;
                    break;

                case FSM.StateStep.Tick:
                    // Example: with AttackInitialDelay 0 the first Tick already takes the timer to
                    // -deltaTime and moves to PreAttack; with AttackDelay 3, each later cycle
                    // spends about three seconds of ticks in Idle.
                    if ((_attackTimer -= deltaTime) <= 0f)
                        _fsm.ChangeState((byte)TurretState.PreAttack);
                    break;
            }
        }

        protected void StatePreAttack(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    if (!PreAttackAnimation.IsEmpty)
                        PlayAnimation(PreAttackAnimation.ID, false);
                    break;

                case FSM.StateStep.Tick:
                    // With no pre-attack animation the check passes on the first Tick, so the
                    // state lasts one frame; otherwise it waits for the wind-up to finish.
                    if (Animator.Finished || PreAttackAnimation.IsEmpty)
                        _fsm.ChangeState((byte)TurretState.Attack);
                    break;
            }
        }

        protected void StateAttack(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Melee takes priority over projectile. Only melee sets CurrentAttack, and a
                    // projectile is fired only by the instance with authority.
                    if (_meleeAttack != null)
                    {
                        CurrentAttack = _meleeAttack;
                        StartAttack(CurrentAttack);
                    }
                    else if (_projectileAttack != null)
                    {
                        if (HasAuthority)
                            ShootProjectileAttack(_projectileAttack, 0);
                    }

                    if (!string.IsNullOrEmpty(AttackFXPath))
                    {
                        // The effect spawns at the animator's anchor point 0, offset from
                        // Position, lasts AttackFXDuration and mirrors the turret's facing.
                        var anchorPos2D = Animator.GetAnchorPoint(0);
                        var anchorPos3D = Position + anchorPos2D.To3D();
                        _attackFX = (ParticleFX)GameObjectPoolManager.Singleton.SpawnObject(AttackFXPath,
                            anchorPos3D);
                        _attackFX.TimeLimit = AttackFXDuration;
                        _attackFX.HorizontalFlipped = HorizontalFlipped;

                        // With an effect, the Attack state lasts AttackFXDuration; without one the
                        // timer is not read, and the state ends when the animator finishes.
                        _attackTimer = AttackFXDuration;
                    }
                    else
                    {
                        _attackTimer = 0f;
                    }
                    break;

                case FSM.StateStep.Tick:
                    // UpdateAttack runs on every instance while CurrentAttack is set, but only the
                    // authority decides when to leave the state.
                    if (CurrentAttack != null)
                        UpdateAttack(deltaTime);

                    if (HasAuthority)
                    {
                        if (string.IsNullOrEmpty(AttackFXPath))
                        {
                            if (Animator.Finished)
                                _fsm.ChangeState((byte)TurretState.PostAttack);
                        }
                        else if ((_attackTimer -= deltaTime) <= 0f)
                        {
                            _fsm.ChangeState((byte)TurretState.PostAttack);
                        }
                    }

                    break;

                case FSM.StateStep.Destructor:
                    // Leaving the state stops the effect's emitters and drops the reference, so a
                    // later attack spawns a fresh one.
                    _attackFX?.StopEmitters();
                    _attackFX = null;
                    break;
            }
        }

        protected void StatePostAttack(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    if (!PostAttackAnimation.IsEmpty)
                        PlayAnimation(PostAttackAnimation.ID, false);
                    break;

                case FSM.StateStep.Tick:
                    // With no recovery animation, Idle is reached on the first Tick.
                    if (Animator.Finished || PostAttackAnimation.IsEmpty)
                        _fsm.ChangeState((byte)BreakableState.Idle);
                    break;
            }
        }

        protected void StateSurvivalHidden(FSM.StateStep stateStep, float deltaTime)
        {
            // Every step is empty, so a hidden turret neither attacks nor changes state from here.
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    break;

                case FSM.StateStep.Tick:
                    break;

                case FSM.StateStep.Destructor:
                    break;
            }
        }

        #endregion
    }
}
