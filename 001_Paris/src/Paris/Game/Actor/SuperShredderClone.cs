/*
 * Runs a turret clone created by SuperShredder during its shadow link. After spawning it plays a
 * spawn animation, then idles and fires a projectile on a timer at a random living player. Both
 * states poll the creator each tick and kill the clone once the creator is gone, dead, inactive or
 * out of the shadow link state. While alive, the clone spawns fire link particles that fly toward
 * the creator whenever the creator reports a spawn is ready. It tags them with CloneIndex so that
 * Kill and Despawn can end only its own particles, and Reset returns its fields to defaults so a
 * pooled instance starts clean.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.GameObject;
using CalteRia.Graphics.Animations;
using CalteRia.Physic;
using CalteRia.Scene;
using Paris.Game.System;
using Paris.System.FSM;
using System.Collections.Generic;
using System.ComponentModel;

namespace Paris.Game.Actor
{
    public class SuperShredderClone : Breakable
    {
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("Spawn animation.")]
        public AnimationID SpawnAnim { get; set; } = new AnimationID("TurretcloneStart");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("Spawn animation.")]
        public AnimationID ShootAnim { get; set; } = new AnimationID("TurretcloneShoots");

        private ProjectileAttackStats _projectileAttack;
        private float _shootTimer = 0;

        /// <summary>
        /// Added to the creator's initial projectile delay when idle begins: an initial delay of 2
        /// with ExtraShootDelay 0.5 gives a first shot 2.5 seconds after entering idle. Reset puts
        /// it back to 0.
        /// </summary>
        public float ExtraShootDelay { get; set; } = 0;

        /// <summary>
        /// Tag copied onto each spawned link particle; -1 means untagged, and
        /// DeactivateShadowLinkParticles does nothing while it is negative.
        /// </summary>
        public int CloneIndex { get; set; } = -1;


        public override void Init()
        {
            base.Init();

            SpawnAnim.Source = Animator;
            ShootAnim.Source = Animator;
            // The projectile stats are looked up only outside editor mode, so in the editor
            // _projectileAttack stays null.
            if (!GameContextManager.Singleton.EditorMode)
            {
                _projectileAttack = (ProjectileAttackStats)AttackList.Singleton.GetAttack("SuperShredderTurretBlastProjectile");
            }
        }

        protected override void AddStates()
        {
            base.AddStates();
            // StateSpawn is registered on top of the base states so that JustSpawned can switch to
            // it.
            _fsm.AddState(new FSM.State(StateSpawn));
        }

        public override void Reset()
        {
            base.Reset();
            ExtraShootDelay = 0;
            CloneIndex = -1;
            _shootTimer = 0;
            _tempTargetList.Clear();
        }

        public override void JustSpawned()
        {
            base.JustSpawned();

            _fsm.SetState((byte)SuperShredderCloneStates.Spawn);
        }

        protected enum SuperShredderCloneStates
        {
            /// <summary>
            /// Spawn is the byte JustSpawned passes to the FSM; Count and Custom both come out as
            /// 7.
            /// </summary>
            Spawn = 6,
            Count,
            Custom = Count
        }

        private void SpawnShadowLinkParticle()
        {
            if (Creator == null)
            {
                return;
            }
            // The particle is spawned from the pool at the clone's position, then tagged and aimed
            // at the creator's current position. Throw takes the particle's position as its start,
            // so it must come after spawning.
            SuperShredderFireLinkParticle particle = (SuperShredderFireLinkParticle)GameObjectPoolManager.Singleton.SpawnObject(SuperShredder.SUPERSHREDDER_FIRE_LINK_PARTICLE, Position, false, false, true);
            particle.CloneIndex = CloneIndex;
            particle.Throw(Creator.Position);
        }

        private void DeactivateShadowLinkParticles()
        {
            if (CloneIndex >= 0)
            {
                // Every particle of this type in the active scene is scanned, and only active ones
                // carrying this clone's tag are ended, leaving other clones' particles flying.
                var particles = Scene2d.Active.GetGameObjectsOfType<SuperShredderFireLinkParticle>();
                foreach (SuperShredderFireLinkParticle particle in particles)
                {
                    if (particle.Active && particle.CloneIndex == CloneIndex)
                    {
                        particle.Deactivate();
                    }
                }
            }
        }

        public override void Kill()
        {
            base.Kill();

            // Death and despawn both end this clone's link particles so none keep flying toward
            // the creator.
            DeactivateShadowLinkParticles();
        }

        public override void Despawn()
        {
            base.Despawn();

            DeactivateShadowLinkParticles();
        }

        public override CollisionFlag GetVulnerabilityBoxDefaultType()
        {
            return CollisionFlag.BREAKABLE;
        }

        public void StateSpawn(FSM.StateStep stateStep, float deltaTime)
        {
            SuperShredder superShredder = Creator as SuperShredder;

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        PlayAnimation(SpawnAnim.ID, false, 1.0f);
                    }
                    break;
                case FSM.StateStep.Tick:
                    {
                        // If the creator is null, inactive, dead or has left the shadow link
                        // state, the clone kills itself and skips the rest of the tick.
                        if (superShredder == null || !superShredder.Active || superShredder.IsDead || !superShredder.IsInShadowLinkState)
                        {
                            Kill();
                            return;
                        }

                        if (superShredder.ShadowLinkParticleSpawnReady)
                        {
                            SpawnShadowLinkParticle();
                        }

                        // The spawn animation plays once, and idle starts only after it finishes.
                        if (Animator.Finished)
                        {
                            _fsm.ChangeState((byte)BreakableState.Idle);
                        }
                    }
                    break;
            }
        }

        protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            // The base idle behaviour runs before the clone's own timer and shooting logic.
            base.StateIdle(stateStep, deltaTime);

            SuperShredder superShredder = Creator as SuperShredder;

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        if (superShredder != null)
                        {
                            _shootTimer = superShredder.ShadowLinkProjectileInitialDelay + ExtraShootDelay;
                        }
                    }
                    break;
                case FSM.StateStep.Tick:
                    {
                        if (superShredder == null || !superShredder.Active || superShredder.IsDead || !superShredder.IsInShadowLinkState)
                        {
                            Kill();
                            return;
                        }

                        // Returns to the idle animation after a shoot animation ends, without
                        // restarting idle while it is already playing.
                        if (Animator.Finished && Animator.CurrentAnimationID != IdleAnim.GetAnimID())
                        {
                            PlayAnimation(IdleAnim.ID, false, 1.0f);
                        }

                        if (superShredder.ShadowLinkParticleSpawnReady)
                        {
                            SpawnShadowLinkParticle();
                        }

                        _shootTimer -= deltaTime;
                        if (_shootTimer <= 0)
                        {
                            // Only the instance with authority picks a target and spawns the
                            // projectile; the timer reset and shoot animation below run either
                            // way.
                            if (HasAuthority)
                            {
                                // The reused list is cleared and then refilled with every active
                                // player that is not KO.
                                _tempTargetList.Clear();
                                foreach (IPlayer player in Scene2d.Active.Players.Values)
                                {
                                    Player candidate = (Player)player;
                                    if (candidate != null && candidate.Active && !candidate.IsKO)
                                    {
                                        _tempTargetList.Add(candidate);
                                    }
                                }

                                GameObject2d target = null;
                                if (_tempTargetList.Count > 0)
                                {
                                    target = _tempTargetList[ParisMath.GetRandom(0, _tempTargetList.Count - 1)];
                                }
                                Vector3 spawnPosition = GetProjectileSpawnPosition(_projectileAttack, 0);
                                // With a target, the direction points from the spawn position to
                                // it; with none, a random angle in the plane is used and Z is set
                                // to -1.
                                Vector3 direction = target != null ? ParisMath.NormalizedOrZero(target.Position - spawnPosition) : ParisMath.WithZ(ParisMath.ToVector3(ParisMath.Vector2FromAngle(ParisMath.GetRandom(0f, MathHelper.TwoPi))), -1);
                                Projectile.Spawn(this, _projectileAttack, spawnPosition, direction, null, 0, false);
                            }

                            if (superShredder != null)
                            {
                                // Each later shot waits a random time drawn from the creator's
                                // repeat delay.
                                _shootTimer = superShredder.ShadowLinkProjectileRepeatDelay.GetRandomFloat();
                            }

                            PlayAnimation(ShootAnim.ID, false, 1.0f);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Scratch list shared by every shot; it is cleared before each fill and again in Reset.
        /// </summary>
        private List<Player> _tempTargetList = new List<Player>();
    }
}
