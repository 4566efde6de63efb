/*
 * Drives the Karai player character on top of the shared Player behaviour. Combo points feed a
 * "lightning mode" that raises animation and movement speed, shows a looping overlay and decays
 * once the combo drops to zero. Karai also gets a custom fling slam that lifts a grabbed enemy and
 * slams it down, a super flying kick that drops a row of projectiles ahead of her, and a special
 * attack that releases a fixed number of projectiles in alternating directions. Attack flow runs
 * through the FSM state handlers and animation messages, and only the locally authoritative copy
 * spawns projectiles. Combo point changes are sent as a network message so that other copies can
 * rebuild the lightning mode.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Messaging;
using CalteRia.System;
using Paris.Game.Actor.Components;
using Paris.Game.Data;
using Paris.Game.Effects;
using Paris.Game.System;
using Paris.System.FSM;
using Paris.System.Utilities;
using System.ComponentModel;
using static Paris.System.FSM.FSM;

namespace Paris.Game.Actor
{
    public class Karai : Player
    {
        protected const string CATEGORY_CLASS_KARAI = "Class - Karai";
        /// <summary>
        /// Gap, in world units, kept between a flying kick projectile and the left or right edge of
        /// the camera's collision bounds when GetProjectileSpawnPosition clamps its X.
        /// </summary>
        protected const float SUPER_FLYING_KICK_PROJECTILE_BOUNDS_DISTANCE = 8.0f;

        /// <summary>
        /// Returned through IsCustomSlamThrowingEnemy, so the base Player reads this editor value
        /// when it handles the custom slam.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_KARAI), Description("")]
        public bool IsSlamVictimHittingOthers { get; set; }


        /// <summary>
        /// Number of projectiles one super flying kick drops during its Delivery phase. It is
        /// compared against _superFlyingKickProjectileCurrentCount in StateSuperFlyingKick.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_KARAI), Description("")]
        public int SuperFlyingKickProjectileCount { get; set; } = 4;

        /// <summary>
        /// Seconds between flying kick projectiles. The first one spawns as soon as the "Landed"
        /// message sets the timer to zero; later ones come at this interval.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_KARAI), Description("")]
        public float SuperFlyingKickProjectileDelay { get; set; } = 0.12f;

        /// <summary>
        /// X offset of the first flying kick projectile from Karai. Later projectiles add
        /// SuperFlyingKickProjectileSpacing per index, so the defaults give 94, 146, 198 and 250
        /// units ahead of her.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_KARAI), Description("")]
        public float SuperFlyingKickProjectileSpacingInitial { get; set; } = 94;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_KARAI), Description("")]
        public float SuperFlyingKickProjectileSpacing { get; set; } = 52;

        /// <summary>
        /// X is the horizontal launch speed, signed by facing, and Y becomes the vertical (Z)
        /// launch speed in StartSpecialFlyingKickJump.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_KARAI), Description("")]
        public Vector2 SuperFlyingKickJumpSpeed { get; set; } = new Vector2(300, 170);

        /// <summary>
        /// Run animation used while lightning mode is active. If it is left empty, GetRunAnim falls
        /// back to the normal RunAnim.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_KARAI), Description("")]
        public AnimationID RunLightningModeAnim { get; set; } = new AnimationID();

        /// <summary>
        /// Run animation used once the lightning combo peak reaches the configured maximum. If it
        /// is empty, RunLightningModeAnim is tried next.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_KARAI), Description("")]
        public AnimationID RunLightningModeMaxAnim { get; set; } = new AnimationID();

        /// <summary>
        /// Cap on Karai's upward Z speed while the fling slam lifts her and the victim.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_KARAI), Description("")]
        public float SlamUpwardMaxSpeed { get; set; } = 1000;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_KARAI), Description("")]
        public float SlamUpwardAcceleration { get; set; } = 1000;

        /// <summary>
        /// Seconds the fling slam rises before StateSlam switches to the recovery animation and
        /// snaps Karai back to her starting Z.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_KARAI), Description("")]
        public float SlamUpwardDuration { get; set; } = 1;

        /// <summary>
        /// Ellipse radii of the slam's ground impact, passed to DoGroundImpact. It is also drawn in
        /// the editor when Karai is selected.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_KARAI), Description("")]
        public Vector2 SlamGroundImpactReach { get; set; } = new Vector2(90, 24);

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_KARAI), Description("")]
        public float SlamGroundImpactFreeze { get; set; } = 0.2f;

        /// <summary>
        /// Vertical speed at the start of the super dive kick. StateSuperDiveKick also copies it
        /// into MaxSpeed, so the dive keeps this speed throughout.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_KARAI), Description("")]
        public float SuperDiveKickInitialVerticalSpeed { get; set; } = -450;

        /// <summary>
        /// Number of projectiles the special attack releases before the loop animation gives way to
        /// recovery.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_KARAI), Description("")]
        public int SpecialAttackProjectileSpawnCount { get; set; } = 9;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_KARAI), Description("")]
        public float SpecialAttackProjectileSpawnDelay { get; set; } = 0.25f;

        /// <summary>
        /// Tells the base Player that Karai handles the slam herself, which routes it through the
        /// StateSlam override below.
        /// </summary>
        protected override bool HasCustomSlam => true;
        protected override bool IsCustomSlamThrowingEnemy => IsSlamVictimHittingOthers;

        /// <summary>
        /// Every combo point change is routed through the lightning mode logic and, on replicating
        /// copies, sent over the network.
        /// </summary>
        public override int ComboPoints
        {
            get => base.ComboPoints;
            set
            {
                // The previous value is taken before assignment so the difference can be measured.
                // The new value is read back from the property instead of using the incoming
                // value, so the lightning logic sees exactly what the base stored.
                int prev = ComboPoints;
                base.ComboPoints = value;
                OnComboPointsChanged(prev, ComboPoints);

                // The message packs previous and new points as X and Y. ProcessMessage on copies
                // where CanReplicate is false unpacks them into OnComboPointsChanged.
                if (CanReplicate) // Necessary if the player character finds/loses local authority while replicated
                    SendMessage(this, (int)GameNetworkMessageType.KaraiLightningModeUpdated, new Vector2NetworkMessageExtraInfo(new Vector2(prev, ComboPoints)));
            }
        }

        /// <summary>
        /// Flying kick projectiles that share a group freeze on hit. Cleared only in Uninit and
        /// Reset.
        /// </summary>
        private readonly List<KaraiSuperFlyingKick> _superFlyingKickProjectiles = new List<KaraiSuperFlyingKick>();
        /// <summary>
        /// Index of the next flying kick projectile, which also sets its spacing.
        /// StateSuperFlyingKick parks it at Int32.MaxValue so nothing spawns until the "Landed"
        /// message resets it to 0.
        /// </summary>
        private int _superFlyingKickProjectileCurrentCount = 0;

        /// <summary>
        /// Pool of special projectile animation numbers. Each number is drawn and removed, so a
        /// number repeats only after the pool has been refilled.
        /// </summary>
        private readonly List<int> _specialAttackProjectileAvailableAnimations = new List<int>();
        /// <summary>
        /// Special attack projectiles of the current special attack. Its count drives both the
        /// spawn direction parity and when the loop ends.
        /// </summary>
        private readonly List<KaraiSpecialAttackProjectile> _specialAttackProjectiles = new List<KaraiSpecialAttackProjectile>();

        /// <summary>
        /// Null means lightning mode is off. Otherwise it holds the extra speed fraction, added to
        /// 1 for both animation speed and the movement multiplier.
        /// </summary>
        private float? _lightningModeValue = null;
        /// <summary>
        /// Peak combo points backing lightning mode. It rises with combo gains, is capped at the
        /// configured maximum and decays once the combo is zero.
        /// </summary>
        private float _lightningModeComboPointsHigh = 0;
        private OverlayComponent _overlay = null;

        /// <summary>
        /// Set by the slam animation message. StateSlam waits for it before thawing the victim and
        /// leaving the state.
        /// </summary>
        private bool _hasSlammedOnGround = false;
        private bool _isSlammedVictimThawed = false;
        private PlayerAttackStats _slamGroundImpactAttack = null;
        /// <summary>
        /// Z at the start of the fling slam, restored when the rise ends so the slam lands where it
        /// started.
        /// </summary>
        private float _slamInitialZ = 0;

        private static readonly SoundID LightningDecaySound = new SoundID("Karai_ElectricDecay");
        private static readonly SoundID IzunaDropStartSound = new SoundID("Karai_Rising");
        private static readonly SoundID IzunaDropVOSound = new SoundID("VO\\Karai\\IzunaDrop");
        public Karai() : base()
        {
            // Karai's special attack only moves her while there is movement input.
            SpecialAttackMoveSpeedOnlyOnInput = true;
        }

        public override void Init()
        {
            // The lightning overlay is created and added before base.Init runs. Tick and
            // OnActivateMutationComplete then use _overlay without a null check.
            _overlay = new OverlayComponent("LightningMode overlay", Animator.AnimationSetPath, false);
            AddComponent(_overlay);
            base.Init();

            // In editor mode these attack lookups and the flash effect are skipped, so
            // _flingSlamAttack and _slamGroundImpactAttack stay unset there.
            if (!ContextManager.Singleton.EditorMode)
            {
                _flingSlamAttack = (PlayerAttackStats)AttackList.Singleton.GetAttack("KaraiFlingSlam");
                _slamGroundImpactAttack = (PlayerAttackStats)AttackList.Singleton.GetAttack("KaraiFlingSlamGroundImpact");

                _equipmentTintedFlashFX = new IndexedTintedFlashFX();
                _equipmentTintedFlashFX.Init();
            }
        }

        public override void Uninit()
        {
            base.Uninit();

            // Both projectile lists are emptied so no freeze is later forwarded to projectiles
            // from a previous session.
            _overlay = null;

            _superFlyingKickProjectiles.Clear();
            _specialAttackProjectiles.Clear();
        }

        public override void Reset()
        {
            base.Reset();

            _superFlyingKickProjectiles.Clear();
            _specialAttackProjectiles.Clear();

            // Clears lightning mode back to off with no stored peak.
            _lightningModeValue = null;
            _lightningModeComboPointsHigh = 0;
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            // Lightning mode is frozen in place while a mutation is applied.
            // OnActivateMutationComplete clears it when the mutation starts.
            if (_lightningModeValue.HasValue && !IsMutationApplied)
            {
                if (HasControl)
                {
                    // The overlay first plays its activation animation, then switches to the
                    // looping one once activation has finished.
                    if (!_overlay.Visible)
                    {
                        _overlay.Play("LightningmodeActivate");
                    }
                    else if (_overlay.Animator.Finished && _overlay.Animator.CurrentAnimationName == "LightningmodeActivate")
                    {
                        _overlay.Play("Lightningmode");
                    }

                    // With the combo at zero the peak decays at KaraiLightningModeDecay per
                    // second. For example, a peak of 50 with a decay of 20 loses 1 point over a
                    // 0.05 s frame.
                    if (ComboPoints == 0)
                    {
                        _lightningModeComboPointsHigh -= GameSettings.Singleton.KaraiLightningModeDecay * deltaTime;

                        // The decay animation and sound start only when decay begins, not on every
                        // frame.
                        if (_overlay.Animator.CurrentAnimationName != "LightningmodeDecay")
                        {
                            _overlay.Play("LightningmodeDecay");
                            AudioManager.Singleton.PlaySound(LightningDecaySound);
                        }

                        // The speed bonus is peak × 0.01 × factor. With a peak of 40 and a factor
                        // of 1 this gives 0.4, so animations run at 1.4×. Once the peak falls to
                        // the minimum or below, lightning mode switches off entirely.
                        if (_lightningModeComboPointsHigh > GameSettings.Singleton.KaraiLightningModeComboPointsMin)
                            _lightningModeValue = _lightningModeComboPointsHigh * 0.01f * GameSettings.Singleton.KaraiLightningModeComboPointsFactor;
                        else
                        {
                            _lightningModeValue = null;
                            _lightningModeComboPointsHigh = 0;
                            _overlay.Stop();
                        }

                        // Movement speed is recomputed every decaying frame so the bonus shrinks
                        // along with the peak.
                        ComputeMovementSpeedMultiplier();
                    }
                    else if (_overlay.Animator.CurrentAnimationName != "Lightningmode" && _overlay.Animator.CurrentAnimationName != "LightningmodeActivate")
                    {
                        // Combo points came back during decay, so the overlay returns to the
                        // normal loop.
                        _overlay.Play("Lightningmode");
                    }

                    // The null fallback matters on the frame the mode has just ended: animation
                    // speed goes back to exactly 1.
                    float animSpeed = 1.0f + (_lightningModeValue ?? 0);
                    SetAnimationSpeed(animSpeed);
                }
                else
                {
                    // Without control the overlay is hidden, but the lightning value and peak are
                    // kept, so the overlay restarts when control returns.
                    if (_overlay.Visible)
                        _overlay.Stop();
                }
            }
        }

        /// <summary>
        /// Recomputes the lightning peak from a combo change, used both locally and on copies that
        /// receive the network message.
        /// </summary>
        protected void OnComboPointsChanged(int prevComboPoints, int newComboPoints)
        {
            if (!IsMutationApplied)
            {
                int diff = newComboPoints - prevComboPoints;
                bool anyChange = false;

                // While active, a gain that still leaves the combo below the peak adds the gain to
                // the peak. For example, peak 40 and combo 10→15 gives peak 45, capped at the
                // maximum.
                if (_lightningModeValue.HasValue && diff > 0 && newComboPoints < _lightningModeComboPointsHigh)
                {
                    _lightningModeComboPointsHigh = Math.Min(_lightningModeComboPointsHigh + diff, GameSettings.Singleton.KaraiLightningModeComboPointsMax);
                    anyChange = true;
                }
                else if (newComboPoints >= GameSettings.Singleton.KaraiLightningModeComboPointsMin)
                {
                    _lightningModeComboPointsHigh = Math.Min(Math.Max(newComboPoints, _lightningModeComboPointsHigh), GameSettings.Singleton.KaraiLightningModeComboPointsMax);
                    anyChange = true;
                }

                if (anyChange)
                {
                    // Same formula as in Tick: the bonus is peak × 0.01 ×
                    // KaraiLightningModeComboPointsFactor.
                    _lightningModeValue = _lightningModeComboPointsHigh * 0.01f * GameSettings.Singleton.KaraiLightningModeComboPointsFactor;

                    float animSpeed = 1.0f + _lightningModeValue.Value;
                    SetAnimationSpeed(animSpeed);
                    ComputeMovementSpeedMultiplier();
                }
            }
        }

        /// <summary>
        /// Starting a mutation turns lightning mode fully off: peak, overlay, movement multiplier
        /// and animation speed all go back to normal.
        /// </summary>
        protected override void OnActivateMutationComplete(bool keepOldMutationHP = false)
        {
            base.OnActivateMutationComplete(keepOldMutationHP);

            _lightningModeValue = null;
            _lightningModeComboPointsHigh = 0;
            _overlay.Stop();
            ComputeMovementSpeedMultiplier();
            SetAnimationSpeed(1);
        }

        /// <summary>
        /// Appends the numbers 1 to 9 to the pool. ShootProjectileAttack calls it when the pool is
        /// empty, and the special attack constructor calls it at the start.
        /// </summary>
        private void ResetSpecialAttackProjectileAvailableAnims()
        {
            _specialAttackProjectileAvailableAnimations.AddRange(new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 });
        }

        #region Attack messages

        public override void AnimationMessageReceived(AnimatedObject2d animator, string messageName)
        {
            switch (messageName)
            {
                // Arrives when the slam animation hits the ground. The victim is pinned next to
                // Karai in a paused bounce pose and told it was slammed.
                case ANIMATION_MESSAGE_SLAM:
                    {
                        _hasSlammedOnGround = true;

                        // The cast below is an "as" cast, so a target that is not an Enemy would
                        // leave enemyTarget null.
                        Assert.Throw(SyncedReactionTarget != null, $"No SyncedReactionTarget");

                        Enemy enemyTarget = SyncedReactionTarget as Enemy;

                        enemyTarget.BodyComponent.Displacement.ResetSpeed();

                        enemyTarget.PlayAnimation(enemyTarget.KnockdownBounceAnim.ID, false);
                        enemyTarget.Paused = true;

                        enemyTarget.Animator.Rotation = 0;

                        enemyTarget.HorizontalFlipped = HorizontalFlipped;
                        enemyTarget.Position = Position + new Vector3(-4, -0.1f, 0);

                        SyncedReactionTarget.AnimationMessageReceived(SyncedReactionTarget.Animator, ANIMATION_MESSAGE_SLAMMED);

                        // Cleared so StateSlam's Tick restarts the victim's bounce animation once
                        // Karai is no longer frozen.
                        _isSlammedVictimThawed = false;


                        
                        // Only the authoritative copy applies the ground impact, under the
                        // dedicated ground impact attack so damage uses its stats.
                        if (HasAuthority)
                        {
                        
                            CurrentAttack = _slamGroundImpactAttack;
                            DoGroundImpact(SlamGroundImpactReach, SlamGroundImpactFreeze);
                        }
                        
                    }
                    break;


                // These animation-driven cues come from Karai's special animations. The base
                // handler still runs afterwards for every message.
                case "Activation":
                    StartSpecialActivation();
                    break;

                case "Jump":
                    StartSpecialFlyingKickJump();
                    break;

                // Arms the flying kick projectile spawner: count 0 and timer 0 make the first
                // projectile spawn on the next Delivery tick.
                case "Landed":
                    _superFlyingKickProjectileCurrentCount = 0;
                    _localTimer = 0;
                    break;
            };

            base.AnimationMessageReceived(animator, messageName);
        }

        /// <summary>
        /// Launch for the flying kick. Horizontal speed and its cap are equal, so X speed stays
        /// constant, while Z starts at SuperFlyingKickJumpSpeed.Y and then follows gravity.
        /// </summary>
        private void StartSpecialFlyingKickJump()
        {
            BodyComponent.Displacement.Speed = new Vector3(SuperFlyingKickJumpSpeed.X * HorizontalValue, 0, SuperFlyingKickJumpSpeed.Y);
            BodyComponent.Displacement.MaxSpeed = new Vector3(SuperFlyingKickJumpSpeed.X * HorizontalValue, 0, GameSettings.Singleton.GravityMaxSpeed);
            BodyComponent.Displacement.Acceleration = new Vector3(0, 0, GameSettings.Singleton.GravityAcceleration);
        }

        #endregion

        /// <summary>
        /// Lightning mode can only raise the multiplier. With a base of 1.2 and a lightning value
        /// of 0.3 the result is 1.3; with a base of 1.5 it stays 1.5.
        /// </summary>
        protected override void ComputeMovementSpeedMultiplier()
        {
            base.ComputeMovementSpeedMultiplier();

            if (_lightningModeValue.HasValue)
            {
                float total = 1.0f + _lightningModeValue.Value;

                if (MovementSpeedMultiplier < total)
                {
                    MovementSpeedMultiplier = total;
                }
            }
        }

        #region Rendering

        public override void Render()
        {
            base.Render();
        }

        public override void RenderEditor()
        {
            base.RenderEditor();

            // Shows the slam ground impact reach in the editor while Karai is selected.
            if (Selected)
            {
                Renderer.Singleton.DrawEllipse(Position2D, SlamGroundImpactReach, 2, Color.Orange);
            }
        }

        #endregion

        /// <summary>
        /// On foot in lightning mode, the max run animation wins at the peak cap, then the
        /// lightning run animation, then the normal RunAnim. Any vehicle defers to the base.
        /// </summary>
        protected override string GetRunAnim()
        {
            if (_vehicleType == VehicleType.None)
            {
                if (_lightningModeValue.HasValue)
                {
                    if (_lightningModeComboPointsHigh >= GameSettings.Singleton.KaraiLightningModeComboPointsMax && !RunLightningModeMaxAnim.IsEmpty)
                    {
                        return RunLightningModeMaxAnim.ID;
                    }
                    else if (!RunLightningModeAnim.IsEmpty)
                    {
                        return RunLightningModeAnim.ID;
                    }
                }

                return RunAnim.ID;
            }

            return base.GetRunAnim();
        }

        /// <summary>
        /// Keeps the fling slam victim attached to Karai frame by frame. The Z offset of 44 holds
        /// it above her, and frames past 2 reuse the last offset and facing.
        /// </summary>
        private void RepositionFlingSlamSyncTarget()
        {
            Assert.Throw(SyncedReactionTarget != null, $"No SyncedReactionTarget");

            if (SyncedReactionTarget != null)
            {
                Enemy enemyTarget = SyncedReactionTarget as Enemy;

                switch (Animator.CurrentFrameID)
                {
                    case 0:
                        enemyTarget.Position = Position + new Vector3(-10f, -0.1f, 44.0f);
                        enemyTarget.HorizontalFlipped = false;
                        break;

                    case 1:
                        enemyTarget.Position = Position + new Vector3(-34f, 0.1f, 44.0f);
                        enemyTarget.HorizontalFlipped = false;
                        break;

                    case 2:
                        enemyTarget.Position = Position + new Vector3(+0.0f, -0.1f, 44.0f);
                        enemyTarget.HorizontalFlipped = true;
                        break;

                    default:
                        enemyTarget.Position = Position + new Vector3(+26f, -0.1f, 44.0f);
                        enemyTarget.HorizontalFlipped = true;
                        break;
                }
            }
        }


        /// <summary>
        /// Spawns a projectile for whichever Karai attack is running. With a mutation applied the
        /// base handles it with animation 0.
        /// </summary>
        protected override Projectile ShootProjectileAttack(ProjectileAttackStats attack, int animNumber = 0)
        {
            if (IsMutationApplied)
            {
                return base.ShootProjectileAttack(attack, 0);
            }
            else if (CurrentAttack == _specialAttack)
            {
                // Refilling only when empty means all nine numbers are used before any of them
                // repeats.
                if (_specialAttackProjectileAvailableAnimations.Count == 0)
                    ResetSpecialAttackProjectileAvailableAnims();

                animNumber = _specialAttackProjectileAvailableAnimations[ParisMath.GetRandom(0, _specialAttackProjectileAvailableAnimations.Count - 1)];
                // Remove deletes the first matching entry, so the drawn number leaves the pool.
                _specialAttackProjectileAvailableAnimations.Remove(animNumber);

                // The direct cast throws if the base returns a projectile of another type. A null
                // return is only asserted, then skipped.
                KaraiSpecialAttackProjectile projectile = (KaraiSpecialAttackProjectile)base.ShootProjectileAttack(attack, animNumber);
                Assert.Throw(projectile != null, "Invalid Karai projectile.");
                if (projectile != null)
                {
                    ShootSpecialAttackProjectile(projectile);

                    _specialAttackProjectiles.Add(projectile);
                }

                return projectile;
            }
            else
            {
                // Any attack other than the special attack is treated as the super flying kick,
                // and its projectile is recorded for the group freeze.
                KaraiSuperFlyingKick projectile = (KaraiSuperFlyingKick)base.ShootProjectileAttack(attack, 0);
                Assert.Throw(projectile != null, "Invalid Karai projectile.");
                if (projectile != null)
                {
                    _superFlyingKickProjectiles.Add(projectile);
                }

                return projectile;
            }
        }

        protected void ShootSpecialAttackProjectile(Projectile projectile)
        {
            // The projectile's Userdata is appended to "AttackSpecial1Projectile" to choose its
            // animation.
            projectile.PlayAnimation("AttackSpecial1Projectile" + projectile.Userdata.ToString());
        }
        /// <summary>
        /// On copies that receive special attack projectiles over the network, the same animation
        /// selection is applied. All other projectiles go to the base handler.
        /// </summary>
        protected override void OnProjectileSpawnedFromNetwork(Projectile projectile)
        {
            if (CurrentAttack == _specialAttack)
            {
                var attack = CurrentAttack;
                // The projectile must carry the special attack's own projectile attack. Otherwise
                // it falls through to the base.
                if (attack?.ProjectileAttack != null && projectile.CurrentAttack == attack.ProjectileAttack)
                {
                    ShootSpecialAttackProjectile(projectile);
                    return;
                }
            }
            base.OnProjectileSpawnedFromNetwork(projectile);
        }

        public override Vector3 GetProjectileSpawnPosition(ProjectileAttackStats attack, int anchorIndex = 0)
        {
            if (IsMutationApplied)
            {
                return base.GetProjectileSpawnPosition(attack, anchorIndex);
            }
            else if (CurrentAttack == _specialAttack)
            {
                // Special attack projectiles start at Karai's own position.
                return Position;
            }
            else
            {
                // Offset = initial + spacing × index, signed by HorizontalValue. For example, at X
                // 100 with HorizontalValue −1 and index 2, X = 100 − (94 + 104) = −98.
                float projectileX = Position.X + (SuperFlyingKickProjectileSpacingInitial + SuperFlyingKickProjectileSpacing * _superFlyingKickProjectileCurrentCount) * HorizontalValue;

                // X is clamped to stay inside the camera collision bounds by the margin. In the
                // example above, with a left edge of 0 the projectile lands at 8.
                Rectangle rect = Scene.CurrentCamera.GetCollisionBounds();

                if (projectileX > rect.Right - SUPER_FLYING_KICK_PROJECTILE_BOUNDS_DISTANCE)
                {
                    projectileX = rect.Right - SUPER_FLYING_KICK_PROJECTILE_BOUNDS_DISTANCE;
                }
                else if (projectileX < rect.Left + SUPER_FLYING_KICK_PROJECTILE_BOUNDS_DISTANCE)
                {
                    projectileX = rect.Left + SUPER_FLYING_KICK_PROJECTILE_BOUNDS_DISTANCE;
                }

                return Position.WithX(projectileX);
            }
        }

        public override Vector3 GetProjectileSpawnDirection(ProjectileAttackStats attack)
        {
            if (IsMutationApplied)
            {
                return base.GetProjectileSpawnDirection(attack);
            }
            else if (CurrentAttack == _specialAttack)
            {
                // The parity of the projectiles already recorded picks the direction: an even
                // count gives +X and an odd count gives −X, so successive projectiles alternate
                // sides.
                return Vector3.UnitX * ((_specialAttackProjectiles.Count % 2 == 0) ? 1.0f : -1.0f);
            }
            else
            {
                return ParisMath.InvertFacing(Vector3.UnitX, IsFacingRight);
            }
        }

        /// <summary>
        /// Subscribes to projectile hits, for group freezes, and to the lightning mode network
        /// update.
        /// </summary>
        protected override void AddMessageLinks()
        {
            base.AddMessageLinks();
            LinkMessage((int)GameMessageType.ProjectileHit);
            LinkMessage((int)GameNetworkMessageType.KaraiLightningModeUpdated);
        }

        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);

            switch (messageType)
            {
                case (int)GameMessageType.ProjectileHit:
                    {
                        if (!IsMutationApplied)
                        {
                            if (CurrentAttack == _specialAttack)
                            {
                                // The direct cast throws on a different info type. A null param
                                // passes the cast and is skipped by the null check.
                                ProjectileHitMessageInfo info = (ProjectileHitMessageInfo)param;
                                if (info != null)
                                {
                                    AttackResult result = info.Result;
                                    Projectile projectile = info.Projectile;
                                    // Only hits that did damage freeze the group, using the
                                    // hitting projectile's attack FreezeDuration for every
                                    // projectile and for Karai.
                                    if (result != null && projectile != null && result.DidDamage)
                                    {
                                        // All Special Attack projectiles freeze as a group
                                        foreach (KaraiSpecialAttackProjectile p in _specialAttackProjectiles)
                                        {
                                            p.StartFreeze(projectile.CurrentAttack.FreezeDuration);
                                        }

                                        // Karai at the dealer site freezes, too
                                        StartFreeze(projectile.CurrentAttack.FreezeDuration);
                                    }
                                }
                            }
                            else if (CurrentAttack == _superFlyingKickAttack)
                            {
                                ProjectileHitMessageInfo info = (ProjectileHitMessageInfo)param;
                                if (info != null)
                                {
                                    AttackResult result = info.Result;
                                    Projectile projectile = info.Projectile;
                                    if (result != null && projectile != null && result.DidDamage)
                                    {
                                        // All Super Flying Kick projectiles freeze as a group
                                        foreach (KaraiSuperFlyingKick p in _superFlyingKickProjectiles)
                                        {
                                            p.StartFreeze(projectile.CurrentAttack.FreezeDuration);
                                        }

                                        // Karai at the dealer site freezes, too
                                        StartFreeze(projectile.CurrentAttack.FreezeDuration);
                                    }
                                }
                            }
                        }
                    }
                    break;

                case (int)GameNetworkMessageType.KaraiLightningModeUpdated:
                    // Applied only where the object does not replicate itself, so the sending copy
                    // never processes its own update twice.
                    if (!CanReplicate)
                    {
                        Vector2NetworkMessageExtraInfo vectorInfo = param as Vector2NetworkMessageExtraInfo;
                        // X is the previous combo and Y the new combo, as packed by the
                        // ComboPoints setter.
                        OnComboPointsChanged((int)vectorInfo!.Value.X, (int)vectorInfo.Value.Y);
                    }
                    break;
            }
        }

        /// <summary>
        /// Only the authoritative copy spawns the flying kick projectile, and only when the current
        /// attack defines a projectile attack.
        /// </summary>
        private void SpawnSuperFlyingKickProjectile()
        {
            if (HasAuthority)
            {
                if (CurrentAttack?.ProjectileAttack != null)
                {
                    ShootProjectileAttack(CurrentAttack.ProjectileAttack, 0);
                }
            }
        }

        /// <summary>
        /// Same authority and projectile-attack guard as the flying kick spawner. The projectile
        /// count that ends the loop is read from _specialAttackProjectiles.
        /// </summary>
        private void SpawnSpecialAttackProjectile()
        {
            if (HasAuthority)
            {
                if (CurrentAttack?.ProjectileAttack != null)
                {
                    var projectile = ShootProjectileAttack(CurrentAttack.ProjectileAttack, 0);
                }
            }
        }

        #region FSM profiles

        /// <summary>
        /// In the Recovery phase of a heavy swing, the first-half weapon overlay plays: "2a" for
        /// the charged swing and "1a" for the normal one.
        /// </summary>
        protected override void PlayAttackAnimation(AttackStats attack, string animationName)
        {
            base.PlayAttackAnimation(attack, animationName);
            if (!IsMutationApplied)
            {
                if (CurrentAttackState == AttackStates.Recovery)
                {
                    if (attack == HeavySwingAttackCharged)
                        PlayEquipmentAnimation("HeavyswingAttackWeapon2a");
                    else if (attack == HeavySwingAttack)
                        PlayEquipmentAnimation("HeavyswingAttackWeapon1a");

                    if (_equipmentAnimator != null)
                    {
                        // The equipment animator is given the body's current texture ID so the
                        // weapon overlay matches the body's texture.
                        _equipmentAnimator.CurrentAnimationTextureID = Animator.CurrentAnimationTextureID;
                    }
                }
            }
        }

		protected override void StateHeavySwingAttack(StateStep stateStep, float deltaTime)
		{
			base.StateHeavySwingAttack(stateStep, deltaTime);

			switch (stateStep)
			{
				// Leaving the first heavy swing stops the weapon overlay unless a mutation is
				// active.
				case FSM.StateStep.Destructor:
                    if (!IsMutationApplied)
                        StopEquipmentAnimation();
                    break;
			}
		}

		public override void StateHeavySwingSecondAttack(StateStep stateStep, float deltaTime)
        {
            base.StateHeavySwingSecondAttack(stateStep, deltaTime);

            switch (stateStep)
            {
                // The second half plays the matching "b" weapon overlay, choosing charged or
                // normal from the current attack.
                case FSM.StateStep.Constructor:
					if (!IsMutationApplied)
					{
						if (CurrentPlayerAttack == HeavySwingAttackCharged)
							PlayEquipmentAnimation("HeavyswingAttackWeapon2b");
						else
							PlayEquipmentAnimation("HeavyswingAttackWeapon1b");

						if (_equipmentAnimator != null)
						{
							_equipmentAnimator.CurrentAnimationTextureID = Animator.CurrentAnimationTextureID;
						}
					}
					break;

                case FSM.StateStep.Destructor:
					if (!IsMutationApplied)
						StopEquipmentAnimation();
					break;
			}
        }

        /// <summary>
        /// The fling slam in three phases. First Karai rises with the victim for
        /// SlamUpwardDuration. Then recovery plays until the slam message sets _hasSlammedOnGround.
        /// Finally the victim is thawed and Karai leaves the state once the animation ends.
        /// </summary>
        public override void StateSlam(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        HorizontalFlipped = false;
                        // The victim list holds only the grabbed enemy for this slam and is
                        // cleared again in the Destructor.
                        _groundImpactVictims.Clear();

                        Assert.Throw(SyncedReactionTarget != null, $"No SyncedReactionTarget");

                        if (SyncedReactionTarget != null)
                        {
                            Enemy enemyTarget = SyncedReactionTarget as Enemy;

                            BodyComponent.Displacement.ResetSpeed();
                            enemyTarget.BodyComponent.Displacement.ResetSpeed();

                            enemyTarget.PlayAnimation(enemyTarget.KnockdownDescendingAnim.ID, false);
                            enemyTarget.StopEquipmentAnimation();

                            // The victim is turned 90 degrees into its descending knockdown pose.
                            // The slam message later resets the rotation to 0.
                            enemyTarget.Animator.Rotation = ParisMath.DegreeToRadian(90);
                            enemyTarget.HorizontalFlipped = HorizontalFlipped;

                            _groundImpactVictims.Add(enemyTarget);
                        }

                        // Karai accelerates straight up. The camera top boundary is disabled so it
                        // does not stop the rise.
                        BodyComponent.Displacement.MaxSpeed = Vector3.UnitZ * SlamUpwardMaxSpeed;
                        BodyComponent.Displacement.Acceleration = Vector3.UnitZ * SlamUpwardAcceleration;
                        BodyComponent.CollideWithCameraBoundaryTop = false;

                        _slamInitialZ = Position.Z;

                        _hasSlammedOnGround = false;
                        // _localTimer counts down the rise here. The flying kick and special
                        // attack states reuse the same timer for their own purposes.
                        _localTimer = SlamUpwardDuration;

                        CurrentPlayerAttack = _flingSlamAttack;

                        PlayAnimation(_flingSlamAttack.Anim, false);

                        AudioManager.Singleton.PlaySound(IzunaDropStartSound);
                        AudioManager.Singleton.PlaySound(IzunaDropVOSound);

                        // Attaches the victim immediately so it does not lag a frame behind Karai
                        // before PostTick repositions it.
                        RepositionFlingSlamSyncTarget();

                        MessageSystem.Singleton.SendMessage(null, (int)GameMessageType.PlayerAction, new PlayerActionMessageExtraInfo("FlingSlam"));

                    }
                    break;

                case FSM.StateStep.Tick:
                    {
                        if (Animator.CurrentAnimationName == _flingSlamAttack.Anim)
                        {
                            // When the rise time runs out, Karai snaps back to her starting Z,
                            // stops moving and plays recovery. The victim's animator is stopped
                            // until the slam message.
                            _localTimer -= deltaTime;
                            if (_localTimer <= 0)
                            {
                                PlayAnimation(_flingSlamAttack.AnimRecovery, false);

                                Position = Position.WithZ(_slamInitialZ);
                                BodyComponent.Displacement.ResetSpeed();

                                SyncedReactionTarget?.Animator.Stop();
                            }
                        }
                        else if (_hasSlammedOnGround && !IsFrozen)
                        {
                            // Runs once after impact: the victim's bounce animation restarts from
                            // frame 1 and loops, while the slam message had left it on a paused
                            // non-looping bounce.
                            if (!_isSlammedVictimThawed && !IsFrozen)
                            {
                                if (SyncedReactionTarget != null)
                                {
                                    Enemy enemyTarget = SyncedReactionTarget as Enemy;
                                    enemyTarget.PlayAnimation(enemyTarget.KnockdownBounceAnim.ID, false);
                                    enemyTarget.Animator.CurrentFrameID = 1;
                                    enemyTarget.PlayAnimation(enemyTarget.KnockdownBounceAnim.ID, true);
                                }
                                _isSlammedVictimThawed = true;
                            }

                            StartSprintCheck();
                            bool canSprint = GetDirection() != Vector2.Zero;
                            UpdateSprintCheck(deltaTime, canSprint);

                            // The victim is released as soon as the recovery ends. Only the
                            // authoritative copy then picks a heavy attack, a sprint or a movement
                            // state.
                            if (Animator.Finished)
                            {
                                if (SyncedReactionTarget != null)
                                {
                                    Enemy enemyTarget = SyncedReactionTarget as Enemy;
                                    enemyTarget.IsCustomSlammedDone = true;
                                }

                                if (HasAuthority)
                                {
                                    if (!CheckHeavyAttack(deltaTime) && !DoSprintCheck(canSprint))
                                        SelectMovementState();
                                }
                            }
                        }
                    }
                    break;

                case FSM.StateStep.PostTick:
                    // While rising, the victim follows Karai every frame after movement has been
                    // applied.
                    if (Animator.CurrentAnimationName == _flingSlamAttack.Anim)
                    {
                        RepositionFlingSlamSyncTarget();
                    }
                    break;

                case FSM.StateStep.Destructor:
                    {
                        // Restores normal gravity and the camera top boundary. The victim is
                        // released even if the slam was interrupted before landing.
                        BodyComponent.CollideWithCameraBoundaryTop = true;
                        BodyComponent.Displacement.Acceleration = new Vector3(0, 0, GravityAcceleration);
                        BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
                        _groundImpactVictims.Clear();
                        CurrentPlayerAttack = null;

                        if (SyncedReactionTarget != null)
                        {
                            Enemy enemyTarget = SyncedReactionTarget as Enemy;
                            enemyTarget.IsCustomSlammedDone = true;
                        }
                        SyncedReactionTarget = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Super flying kick: jump and kick, then drop a row of projectiles after landing, with
        /// optional cancels into heavy, special or follow-up attacks.
        /// </summary>
        protected override void StateSuperFlyingKick(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        // After a sliding kick the facing is reversed, but any horizontal input
                        // overrides it.
                        if (_fsm.PreviousState == (byte)PlayerStates.SlidingKick)
                        {
                            HorizontalFlipped = !HorizontalFlipped;
                        }

                        Vector2 dir = GetDirection();
                        if (dir.X != 0)
                            HorizontalFlipped = dir.X < 0;

                        SetupCheckHeavyAttack();

                        CurrentPlayerAttack = _superFlyingKickAttack;

                        BodyComponent.Displacement.ResetSpeed();

                        _specialActivationCanHoldFrame = true;
                        PlayAnimation(CurrentPlayerAttack.Anim, false);

                        // Blocks projectile spawning until the "Landed" animation message resets
                        // the count to 0.
                        _superFlyingKickProjectileCurrentCount = Int32.MaxValue;

                        StartAttack(CurrentAttack, HomingDataType.Super);

                        if (!_radicalModeTrailActive)
                        {
                            CharacterInfo characterInfo = CharacterInfo;
                            if (characterInfo != null)
                            {
                                _trail.Start(new Color[] { characterInfo.SpecialTrailColor, characterInfo.SpecialTrailColor * 0.6f }, true);
                            }
                        }
                    }
                    break;

                case FSM.StateStep.Tick:
                    {
                        if (!IsOnGround)
                            TimeInAir += deltaTime;

                        StartSprintCheck();
                        bool canSprint = GetDirection() != Vector2.Zero;
                        UpdateSprintCheck(deltaTime, canSprint);

                        bool isAnimationFinished = false;

                        if (_currentAttackState != AttackStates.Antic)
                        {
                            UpdateAttack(deltaTime);
                            isAnimationFinished = (Animator.Finished && Animator.CurrentAnimationName == "SpecialFlyingKickEnd");

                            // Cancels are checked only after Antic. A follow-up attack needs a
                            // landed hit, no freeze, ground contact, Delivery or Recovery, and an
                            // attack input.
                            if (HasAuthority) // Both of these check inputs, so don't execute if they aren't locally authoritative
                            {
                                bool isHit = _currentAttackDamageInfo?.HasHit ?? false;
                                if (CheckHeavyAttack(deltaTime))
                                {
                                    _forceHeavyAttackFullyCharged = isHit;
                                    return;
                                }
                                if (CheckSpecialAttack()) return;

                                bool cancelable = CurrentPlayerAttack.IsCancelable;
                                bool hitSuccess = (HasAuthority && isHit && !IsFrozen && IsOnGround);
                                bool inputCondition = ((_currentAttackState == AttackStates.Delivery || _currentAttackState == AttackStates.Recovery) && hitSuccess && ShouldAttack());

                                if (cancelable && inputCondition)
                                {
                                    Vector2 dir = GetDirection();
                                    bool moving = (dir.X != 0);

                                    if (TryStartAttack(moving ? _movingAttack : _stationaryAttack))
                                    {
                                        CheckChangeDirection();
                                        _fsm.ChangeState((byte)(moving ? PlayerStates.MovingAttack : PlayerStates.StationaryAttack));
                                    }
                                    return;
                                }
                            }
                        }

                        // Once the animation ends, normal gravity and fall speed replace the
                        // jump's motion settings.
                        if (Animator.Finished)
                        {
                            isAnimationFinished = true;
                            BodyComponent.Displacement.Acceleration = new Vector3(0, 0, GravityAcceleration);
                            BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
                        }

                        // Spawning pauses during freezes and stops at the configured count. For
                        // example, with 4 projectiles and 0.12 s spacing, the last spawns about
                        // 0.36 s after the first.
                        if (_currentAttackState == AttackStates.Delivery && !IsFrozen && _superFlyingKickProjectileCurrentCount < SuperFlyingKickProjectileCount)
                        {
                            _localTimer -= deltaTime;
                            if (_localTimer <= 0.0f)
                            {
                                SpawnSuperFlyingKickProjectile();
                                _localTimer = SuperFlyingKickProjectileDelay;
                                ++_superFlyingKickProjectileCurrentCount;
                            }
                        }

                        // The state ends only on the ground. In the air Karai stays here until she
                        // lands.
                        if (isAnimationFinished)
                        {
                            if (IsOnGround)
                            {
                                if (!DoSprintCheck(canSprint))
                                    SelectMovementState();
                                else
                                    _fsm.ChangeState((byte)PlayerStates.Fall);
                            }
                        }
                    }
                    break;

                case FSM.StateStep.Destructor:
                    StopAttack(IsNextStateAnAttackState);
                    _vfxLayerAnimator.Stop();
                    _trail.Stop();
                    break;
            }
        }

        /// <summary>
        /// Super dive kick: a fixed-speed dive with a 5 second cap on the air phase, then a forced
        /// recovery and idle input handling.
        /// </summary>
        public override void StateSuperDiveKick(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        CurrentPlayerAttack = _superDiveKickAttack;

                        BodyComponent.Displacement.Speed = new Vector3(CurrentPlayerAttack.Displacement.Speed * HorizontalValue, 0, SuperDiveKickInitialVerticalSpeed);
                        // Setting MaxSpeed to the initial speed keeps both dive components from
                        // growing.
                        BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.Speed;

                        if (!_radicalModeTrailActive)
                        {
                            CharacterInfo characterInfo = CharacterInfo;
                            if (characterInfo != null)
                            {
                                _trail.Start(new Color[] { characterInfo.SpecialTrailColor, characterInfo.SpecialTrailColor * 0.6f }, true);
                            }
                        }

                        SetupCheckHeavyAttack();

                        _specialActivationCanHoldFrame = true;

                        StartAttack(CurrentPlayerAttack, HomingDataType.Normal, (true));
                        
                        StartSpecialActivation();

                        // Safety limit: if Karai has not touched the ground after 5 seconds, the
                        // dive ends anyway.
                        _localTimer = 5.0f;
                    }
                    break;

                case FSM.StateStep.Tick:
                    {
                        TimeInAir += deltaTime;

                        if (Animator.Finished && Animator.CurrentAnimationName == "SpecialdivekickStartup")
                        {
                            // While the finished startup animation is current, Karai is nudged 20
                            // units forward, truncated to an integer and signed by facing, and 31
                            // units up in Z.
                            Position = Position + new Vector3((int)(20 * HorizontalValue), 0, 31);
                        }

                        UpdateAttack(deltaTime);

                        StartSprintCheck();
                        bool canSprint = GetDirection() != Vector2.Zero;
                        UpdateSprintCheck(deltaTime, canSprint);

                        _localTimer -= deltaTime;

                        // Nothing happens while she is airborne within the time limit. On landing
                        // or timeout the authoritative copy forces recovery once, then accepts
                        // idle inputs unless a heavy attack, freeze or sprint takes over.
                        if (!IsOnGround && _localTimer > 0)
                        {
                        }
                        else if (HasAuthority)
                        {
                            if (_currentAttackState != AttackStates.Recovery)
                            {
                                _currentAttackState = AttackStates.Recovery;
                                PlayAnimation(CurrentAttack.AnimRecovery, false);
                            }
                            
                            if (!CheckHeavyAttack(deltaTime) && !IsFrozen && !DoSprintCheck(canSprint))
                            {
                                CheckIdleInputs(deltaTime, Animator.Finished);
                            }
                        }
                    }
                    break;

                case FSM.StateStep.Destructor:
                    StopAttack(IsNextStateAnAttackState);
                    // The dunk handling runs whenever the state is left, after the attack has been
                    // stopped.
                    HandleSuperDiveKickDunk();
                    _trail.Stop();
                    break;
            }
        }

        /// <summary>
        /// Runs the base special attack first, then adds Karai's timed projectile loop.
        /// </summary>
        protected override void StateSpecialAttack(StateStep stateStep, float deltaTime)
        {
            base.StateSpecialAttack(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    ResetSpecialAttackProjectileAvailableAnims();
                    // Clears the base loop timer so the length of the loop depends on the
                    // projectile count and Karai's own timer.
                    _attackLoopTimer = null;
                    _localTimer = SpecialAttackProjectileSpawnDelay;
                    _specialAttackProjectiles.Clear();
                    break;

                case FSM.StateStep.Tick:
                    {
                        // If the base handler already switched state this frame, nothing more is
                        // spawned.
                        if (_fsm.HasChanged)
                            return;

                        if (HasAuthority && Animator.CurrentAnimationName == CurrentAttack.AnimLoop)
                        {
                            _localTimer -= deltaTime;
                            if (_localTimer <= 0.0f)
                            {
                                SpawnSpecialAttackProjectile();
                                // After the configured count, recovery plays. Its name differs
                                // from AnimLoop, so spawning stops.
                                if (_specialAttackProjectiles.Count >= SpecialAttackProjectileSpawnCount)
                                {
                                    PlayAnimation(CurrentAttack.AnimRecovery, false);
                                }
                                // Adding the delay instead of assigning it keeps the cadence even.
                                // With 0.25 s and an overshoot to −0.02, the next spawn comes
                                // after 0.23 s.
                                _localTimer += SpecialAttackProjectileSpawnDelay;
                            }
                        }
                    }
                    break;
            }
        }

        #endregion
    }
}
