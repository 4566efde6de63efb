/*
 * A rat enemy built on Mouser and owned by a RatKing, adding a Spawn animation state and an
 * InStampede state to the inherited state machine. In a stampede it runs straight in its facing
 * direction with collisions off, carries the RatKingPiedPiperSpawn attack, has an empty
 * vulnerability box, and despawns once it is past the screen edge it runs toward. If a stampede
 * rat hits a player who can be hurt and grabbed, the owner is asked to spawn a rat that bite-grabs
 * that player. On KO it runs a screen width away from the camera center and despawns once off
 * screen.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Damage;
using CalteRia.Graphics;
using CalteRia.Physic;
using CalteRia.Scene;
using Paris.System.FSM;
using System.ComponentModel;

using Paris.Game.System;

namespace Paris.Game.Actor
{
    public class Rat : Mouser
    {
        public enum RatState
        {
            /// <summary>
            /// These values are cast to byte as FSM state ids, so InStampede is 45 and Custom is
            /// 46.
            /// </summary>
            Spawn = 44,
            InStampede,
            Custom,
        }

        [ActorPath("Enemy", typeof(Mouser)), GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category("Class - RatKing - Rat"), Description("")]
        public string RatTemplatePath { get; set; } = "Enemy\\Rat";

        public RatKing Owner { get; set; }

        public bool LocallyControlled { get; set; }

        /// <summary>
        /// When locally controlled, both roles report Authority; otherwise the base roles apply.
        /// </summary>
        public override NetworkRole Role => LocallyControlled ? NetworkRole.Authority : base.Role;
        public override NetworkRole RemoteRole => LocallyControlled ? NetworkRole.Authority : base.RemoteRole;

        /// <summary>
        /// Skipping camera collision while stampeding lets the rat run past the screen edge, which
        /// the stampede despawn test depends on.
        /// </summary>
        protected override bool ShouldCollideWithCamera => base.ShouldCollideWithCamera && !_fsm.IsInState((byte)RatState.InStampede) && !_fsm.IsInState((byte)RatState.Spawn);
        protected override bool CanCharge => false;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category("Class - Stampede"), Description("Speed of rat when in a stampede")]
        public float StampedeSpeed { get; set; } = 60;

        public override bool CanBeVacuumTarget => base.CanBeVacuumTarget && !_fsm.IsInState((byte)RatState.InStampede);
        public override bool CanBeGroundHitByDiveKick => base.CanBeGroundHitByDiveKick && !_fsm.IsInState((byte)RatState.InStampede);
        /// <summary>
        /// Stampede rats notify on despawn even when the base rule would not.
        /// </summary>
        public override bool ShouldNotifyDespawn => base.ShouldNotifyDespawn || _fsm.IsInState((byte)RatState.InStampede);

        protected Vector2 _ratExitPoint;

        public Rat() : base()
        {

        }

        public override void Reset()
        {
            base.Reset();

            // A reused instance goes back to the base network roles until it is marked local
            // again.
            LocallyControlled = false;
        }

        protected override void AddStates()
        {
            base.AddStates();
            _fsm.AddState(new FSM.State(StateSpawn));
            _fsm.AddState(new FSM.State(StateInStampede));
        }

        protected override bool TryStartGrabTarget()
        {
            // Rats never start a grab by themselves; a bite grab only comes through
            // BiteGrabPlayer.
            return false;
        }

        public override void OnAttackOutcome(AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex)
        {
            base.OnAttackOutcome(attackResult, attackBoxIndex, vulnerabilityBoxIndex);

            // Spawn a rat tracking toward the player
            if (attackResult != null && attackResult.Victim != null && !CheatManager.Singleton.IsActive((int)Syriren.Cheats.Invincibility) && _fsm.IsInState((byte)RatState.InStampede))
            {
                // A missing owner counts the same as an owner that cannot spawn a rat.
                if (Owner?.CanSpawnRat ?? false)
                {
                    // The victim must be a Player who can be hurt and can be grabbed at this
                    // moment.
                    if (attackResult.Victim is Player victim && victim.CanBeHurt && victim.CanCurrentlyBeGrabbed)
                    {
                        Owner.SpawnRatToGrab(victim);
                    }
                }
            }
        }

        public override Rectangle GetVulnerabilityBox(int index, bool global = true)
        {
            if (_fsm.IsInState((byte)RatState.InStampede))
            {
                // With an empty box, nothing can hit a stampeding rat.
                return Rectangle.Empty;
            }
            return base.GetVulnerabilityBox(index, global);
        }

        public void SetupRatInStampede()
        {
            // The spawn FSM is moved to Count here, the same step BiteGrabPlayer takes, and then
            // the stampede state's constructor starts the run.
            _fsmSpawn.ChangeState((byte)EnemySpawnState.Count);
            _fsm.ChangeState((byte)RatState.InStampede);
        }

        public void BiteGrabPlayer(Player player)
        {
            // The target and the immediate-from-spawn flag are set before the state change to
            // BiteGrab.
            SetTarget(player);
            _fsmSpawn.ChangeState((byte)EnemySpawnState.Count);
            _isBiteGrabImmediateFromSpawn = true;
            _fsm.ChangeState((byte)JumperGrabberState.BiteGrab);
        }

        public override void ReplicateStartSpecialGrab(GrabType type, Character victim)
        {
            // A replica receiving this grab type repeats the bite grab itself; the victim is cast
            // to Player, so any other Character throws here.
            if (type == GrabType.SmallBiteImmediateFromSpawn)
            {
                _grabTarget = victim;
                BiteGrabPlayer((Player)_grabTarget);
            }
            else
            {
                base.ReplicateStartSpecialGrab(type, victim);
            }
        }

        protected override void SpawnStateCombat(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    EnterCombat();
                    // Entering combat always goes through Spawn, which plays its animation and
                    // then moves to Seeking.
                    _fsm.ChangeState((byte)RatState.Spawn);
                    break;
            }
        }

        protected override void StateSeeking(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateSeeking(stateStep, deltaTime);
        }

        protected void StateSpawn(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    PlayAnimation("Spawn", false);
                    break;
                case FSM.StateStep.Tick:
                    // Seeking starts only after the Spawn animation has finished.
                    if (Animator.Finished)
                    {
                        _fsm.ChangeState((byte)EnemySpawnCombatState.Seeking);
                    }
                    break;
            }
        }

        protected override void StateKO(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:

                    IsActiveInWave = false;        // Allow to spawn another rat
                    BodyComponent.CollisionMask &= ~CollisionFlag.PLAYER;

                    if (HasAuthority)
                    {
                        // Only the authority marks the slot for release.
                        _wantsToReleaseCurrentSlot = true;
                    }

                    BodyComponent.Displacement.ResetSpeed();
                    BodyComponent.CollisionMask = CollisionFlag.NONE;
                    GameCamera2d camera = Scene2d.Active.CurrentCamera;
                    Rectangle screenZone = camera.GetScreenZone();
                    // The exit point is one screen width further out on the side of the camera
                    // center the rat is already on; a rat at X 500 with the center at 400 and a
                    // width of 320 heads for X 820.
                    Vector2 ratExitPoint = Position.X > camera.CenterPos.X ? Position2D + new Vector2(screenZone.Width, 0) : Position2D - new Vector2(screenZone.Width, 0);
                    Vector2 runDir = ratExitPoint - Position2D;

                    RunInDirection(runDir, RunSpeed, RunAcceleration);
                    break;
                case FSM.StateStep.Tick:
                    // Only the authority despawns, and only once the rat is no longer visible.
                    if (HasAuthority
                        && !IsVisibleOnScreen)
                    {
                        Despawn();
                    }
                    break;
            }
        }

        protected virtual void StateInStampede(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    BodyComponent.Displacement.ResetSpeed();
                    BodyComponent.CollisionMask = CollisionFlag.NONE;

                    // A flipped rat runs toward -X, and an unflipped one toward +X.
                    Vector2 runDir = HorizontalFlipped ? -Vector2.UnitX : Vector2.UnitX;

                    RunInDirection(runDir, RunSpeed, RunAcceleration);

                    CurrentAttack = (MeleeAttackStats)AttackList.Singleton.GetAttack("RatKingPiedPiperSpawn");
                    // Only the damage authority builds damage info; other peers hold just the
                    // attack stats.
                    if (HasDamageAuthority)
                    {
                        _currentAttackDamageInfo = CurrentAttack.GenerateDamageInfo(this);
                    }
                    break;
                case FSM.StateStep.Tick:
                    Rectangle screenZone = Scene2d.Active.CurrentCamera.GetScreenZone();
                    // The test depends on direction: a left-runner needs its visibility zone's
                    // right edge left of the screen's left edge, and a right-runner needs its left
                    // edge past the screen's right edge. With screen X 0 and width 320, a
                    // right-runner at zone X 330 is outside.
                    bool outsideScreen = (HorizontalFlipped && GetVisibilityZone().X + GetVisibilityZone().Width < screenZone.X) ||
                        (!HorizontalFlipped && GetVisibilityZone().X > screenZone.X + screenZone.Width);

                    // Both checks are needed because a rat that is not visible but still behind
                    // the edge it is heading toward, such as a left-runner to the right of the
                    // screen, must not despawn yet.
                    if (!IsVisibleOnScreen && outsideScreen)
                    {
                        Despawn();
                    }
                    break;
                case FSM.StateStep.Destructor:
                    // Clearing the attack and damage info on exit stops stampede damage from
                    // carrying into the next state.
                    CurrentAttack = null;
                    _currentAttackDamageInfo?.Reset();
                    _currentAttackDamageInfo = null;
                    break;
            }
        }
    }
}
