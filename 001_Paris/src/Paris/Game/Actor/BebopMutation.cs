/*
 * Adds Bebop's gun effect and eight-way shot aiming to a player mutation. A second animated
 * object, the charge/projectile effect, is initialized, ticked, reset and rendered alongside the
 * base object, drawn at the main animator's anchor point. Directional "Shoot" animation messages
 * store an angle before passing a plain "Shoot" to the base class. GetProjectileSpawnDirection
 * then reads that angle for the special attack's projectile. The heavy swing charging state starts
 * the effect through "ShowChargeFX", moves it to "Active" once the charge animation finishes, and
 * stops it on exit.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Graphics.Animations;
using Paris.System.FSM;
using Paris.Game.System;
using Paris.System.Utilities;
using Paris.Game.Data;

namespace Paris.Game.Actor
{
    public class BebopMutation : PlayerMutation
    {
        /// <summary>
        /// Separate from the main animator. It is drawn only while visible, and Reset leaves it
        /// stopped.
        /// </summary>
        private AnimatedObject2d _blastFXAnim = new AnimatedObject2d();

        // Bebop requires special handling for these values since the shot direction is delayed in his implementation.
        private float _lazerFrenzyShotDirection;

        public override void Init()
        {
            base.Init();

            // Setup animated object for the projectile effect
            _blastFXAnim.AnimationSetPath = "2d\\Animations\\Bosses\\Bebop\\GunProjectile\\GunProjectile";

            _blastFXAnim.Init();
        }

        public override void Uninit()
        {
            base.Uninit();

            _blastFXAnim.Uninit();
        }

        public override void Reset()
        {
            base.Reset();

            _blastFXAnim.Reset();
            _blastFXAnim.Stop();
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            _blastFXAnim.Tick(deltaTime);
        }

        public override void Render()
        {
            base.Render();

            if (_blastFXAnim.Visible)
            {
                // The position is updated each frame just before drawing, so the effect follows
                // the character's anchor.
                _blastFXAnim.SetPosition(Animator.GetAnchorPoint());
                _blastFXAnim.Render();
            }
        }

        public override void AnimationMessageReceived(AnimatedObject2d animator, string messageName)
        {
            base.AnimationMessageReceived(animator, messageName);

            // Each directional message stores its angle before forwarding "Shoot". The angles step
            // by a quarter pi, from 0 for "ShootR" to 1.75 pi for "ShootUR". Setting the angle
            // first means it is already in place if the base "Shoot" handling asks for the spawn
            // direction.
            switch (messageName)
            {
                case "ShootR":
                    _lazerFrenzyShotDirection = 0f;
                    base.AnimationMessageReceived(animator, "Shoot");
                    break;
                case "ShootDR":
                    _lazerFrenzyShotDirection = MathHelper.Pi * 0.25f;
                    base.AnimationMessageReceived(animator, "Shoot");
                    break;
                case "ShootD":
                    _lazerFrenzyShotDirection = MathHelper.Pi * 0.5f;
                    base.AnimationMessageReceived(animator, "Shoot");
                    break;
                case "ShootDL":
                    _lazerFrenzyShotDirection = MathHelper.Pi * 0.75f;
                    base.AnimationMessageReceived(animator, "Shoot");
                    break;
                case "ShootL":
                    _lazerFrenzyShotDirection = MathHelper.Pi;
                    base.AnimationMessageReceived(animator, "Shoot");
                    break;
                case "ShootUL":
                    _lazerFrenzyShotDirection = MathHelper.Pi * 1.25f;
                    base.AnimationMessageReceived(animator, "Shoot");
                    break;
                case "ShootU":
                    _lazerFrenzyShotDirection = MathHelper.Pi * 1.5f;
                    base.AnimationMessageReceived(animator, "Shoot");
                    break;
                case "ShootUR":
                    _lazerFrenzyShotDirection = MathHelper.Pi * 1.75f;
                    base.AnimationMessageReceived(animator, "Shoot");
                    break;
                case "ShowChargeFX":
                    // Replays the effect from the "Charging" animation. The heavy swing charging
                    // Tick later switches it to "Active".
                    _blastFXAnim.CurrentAnimationName = "Charging";
                    _blastFXAnim.Replay(false);
                    break;
            }
        }

        public override Vector3? GetProjectileSpawnDirection(ProjectileAttackStats attack)
        {
            // Only the special attack's projectile uses the stored angle, turned into a vector and
            // passed through InvertFacing with the owner's facing. Every other projectile uses the
            // base direction.
            if (attack == _specialAttack.ProjectileAttack)
            {
                return ParisMath.InvertFacing(ParisMath.Vector3FromAngle(_lazerFrenzyShotDirection), Owner.IsFacingRight);
            }
            else
            {
                return base.GetProjectileSpawnDirection(attack);
            }
        }

        public override void OnStateHeavySwingCharging(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        // The effect is cleared on entry only for the heavy swing attack.
                        if (CurrentAttack == HeavySwingAttack)
                        {
                            _blastFXAnim.Stop();
                        }
                    }
                    break;
                case FSM.StateStep.Tick:
                    {
                        // Switch to charging state
                        if (_blastFXAnim.Finished && _blastFXAnim.CurrentAnimationName != "Active")
                        {
                            _blastFXAnim.CurrentAnimationName = "Active";
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    {
                        _blastFXAnim.Stop();
                    }
                    break;
            }


            // The base handler runs after the effect handling for every step.
            base.OnStateHeavySwingCharging(stateStep, deltaTime);
        }
    }
}
