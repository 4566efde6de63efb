/*
 * Declares the nested types the Player class uses, and the FSM state handlers for mutation
 * attacks, wall hits, poses and morphing, random teleporting and being pulled into a survival
 * portal. Those types cover status effects, score popups, sandwich-attack candidates, health,
 * buffered actions and player states. The FSM calls each handler with a Constructor, Tick or
 * Destructor step, and most handlers leave by calling _fsm.ChangeState with a PlayerStates value
 * cast to byte. The mutation handlers do their own per-step work first and then pass the same step
 * on to _mutation, but only while IsMutationApplied is true. PlayerHealthStat sends every HP read
 * and write to either the normal or the mutation fields of GamePlayerInfo, chosen by its
 * MutationActive flag.
 */
using Syriren.Combat;
using CalteRia.Scene;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Paris.Combat;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Data;
using CalteRia.Effects;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Graphics.Font;
using CalteRia.Physic;
using CalteRia.System.Localisation;
using Paris.Game.Data;
using Paris.Game.Effects;
using Paris.Game.System;
using Paris.System;
using Paris.System.FSM;
using Paris.System.Utilities;
using System;
using CalteRia.Gameplay;


namespace Paris.Game.Actor
{
    public partial class Player : Character, IPlayer, ITrigger3DActivator, IHealthBlink
    {
        /// <summary>
        /// Kinds of timed or permanent effect a player can carry; Count is last, so its value
        /// equals the number of real entries (11).
        /// </summary>
        public enum StatusEffectTypes
        {
            Whirlwind,
            InfiniteNinjaPower,
            Mutation,
            Vampire,
            Brute,
            AllIn,
            Trickster,
            UltraRad,
            Chef,
            Rush,
            Healthier,
            Count
        }

        /// <summary>
        /// Display settings for one ScorePopupType: the colours to use and an optional blink
        /// interval, which is nullable so a type can leave it unset.
        /// </summary>
        private class ScorePopupTypeInfo
        {
            public Color[] Colors;
            public float? BlinkInterval;
        }

        /// <summary>
        /// Count is the last entry, so it equals the number of popup kinds declared before it.
        /// </summary>
        private enum ScorePopupType
        {
            Score,
            InfiniteNinjaPower,
            Count
        }

        /// <summary>
        /// One popup on screen: its kind, the lines of text it shows and its own timer.
        /// </summary>
        private class ScorePopup
        {
            public ScorePopupType Type;
            public List<string> TextLines;
            public float Timer;
        }


        /// <summary>
        /// An active effect on the player; TimeRemaining is nullable and the constructor stores the
        /// given duration unchanged, so a null duration stays null.
        /// </summary>
        public class StatusEffect
        {
            public StatusEffectTypes Type;
            public float? TimeRemaining;

            public StatusEffect(StatusEffectTypes type, float? duration)
            {
                Type = type;
                TimeRemaining = duration;
            }
        }

        /// <summary>
        /// Per-enemy data for a sandwich attack: the target, a zone on each side, the partner
        /// player with a flag for which side to check, whether the attack may start, a request
        /// timer and a squared distance kept for comparison.
        /// </summary>
        private class SandwichAttackVictimInfo
        {
            public Enemy Victim;
            public Rectangle ZoneLeft;
            public Rectangle ZoneRight;
            public bool OtherPlayerCheckLeft;
            public Player OtherPlayer;
            public bool CanStartAttack;
            public float RequestTimer;
            public float DistSqr;
        }

        #region HealthStat
        /// <summary>
        /// Health view over a GamePlayerInfo that switches between the normal HP/MaxHP pair and the
        /// MutationHP/MutationMaxHP pair. The switch follows MutationActive, while the _minHP floor
        /// is shared by both pairs.
        /// </summary>
        public class PlayerHealthStat : IHealthStat
        {
            private GamePlayerInfo _info;
            /// <summary>
            /// Starts at the int default of 0 until MinHP is set, so HP can be clamped down to 0.
            /// </summary>
            private int _minHP;

            public PlayerHealthStat(GamePlayerInfo info)
            {
                _info = info;
            }

            /// <summary>
            /// Changing this flag only changes which pair is read and written; neither pair is
            /// re-clamped at that moment, and the inactive pair keeps its stored value.
            /// </summary>
            public bool MutationActive { get; set; }

            public int HP
            {
                get
                {
                    return MutationActive ? _info.MutationHP : _info.HP;
                }

                set
                {
                    if (MutationActive)
                    {
                        _info.MutationHP = ParisMath.Clamp(value, _minHP, _info.MutationMaxHP);
                    }
                    else
                    {
                        _info.HP = ParisMath.Clamp(value, _minHP, _info.MaxHP);
                    }
                }
            }

            public int MinHP
            {
                get
                {
                    return _minHP;
                }

                set
                {
                    // Negative floors are raised to 0. The active pair's current HP is then
                    // re-clamped so it can't sit below the new floor; e.g. HP 0 becomes 1 when
                    // MinHP is set to 1.
                    _minHP = Math.Max(0, value);

                    if (MutationActive)
                    {
                        _info.MutationHP = ParisMath.Clamp(_info.MutationHP, _minHP, _info.MutationMaxHP);
                    }
                    else
                    {
                        _info.HP = ParisMath.Clamp(_info.HP, _minHP, _info.MaxHP);
                    }
                }
            }

            public int MaxHP
            {
                get
                {
                    return MutationActive ? _info.MutationMaxHP : _info.MaxHP;
                }

                set
                {
                    // Lowering the max re-clamps the active HP to fit; e.g. HP 95 with MaxHP set
                    // from 100 to 80 becomes 80.
                    if (MutationActive)
                    {
                        _info.MutationMaxHP = value;
                        _info.MutationHP = ParisMath.Clamp(_info.MutationHP, _minHP, _info.MutationMaxHP);
                    }
                    else
                    {
                        _info.MaxHP = value;
                        _info.HP = ParisMath.Clamp(_info.HP, _minHP, _info.MaxHP);
                    }
                }
            }

            public void FullHealNoMutation()
            {
                // Always writes the normal HP field directly, whatever MutationActive is, skips
                // the clamp and leaves the mutation HP untouched.
                _info.HP = _info.MaxHP;
            }
        }
        #endregion HealthStat

        /// <summary>
        /// Actions that can be held in a buffer; Count is last and equals the number of actions
        /// listed.
        /// </summary>
        protected enum ActionBackBuffers
        {
            Attack,
            SpecialAttack,
            Jump,
            Backflip,
            Taunt,
            MenuPause,
            Count
        }

        // This state enum is used with FSM.
        // ONLY ADD NEW VALUES AT BOTTOM OF LIST (NEVER IN MIDDLE NOR AT TOP)
        protected enum PlayerStates
        {
            /// <summary>
            /// Each value is passed to the FSM as a byte via _fsm.ChangeState, so the numeric
            /// position of every entry is what the FSM sees.
            /// </summary>
            Idle,
            Walk,
            Sprint,
            Jump,
            Fall,
            Land,
            StationaryAttack,
            StationaryAttack2,
            StationaryAttack3,
            StationaryAttack4,
            StationaryAttackFinisher,
            MovingAttack,
            MovingAttack2,
            MovingAttack3,
            MovingAttack4,
            MovingAttackFinisher,
            AerialAttack,
            AerialAttack2,
            AerialAttack3,
            AerialAttackFinisher,
            BackKickAttack,
            HomerunAttack,
            SpecialAttack,
            ShoulderBashAttack,
            HeavySwingCharging,
            HeavySwingAttack,
            HeavySwingSecondAttack,
            DiveKick,
            SuperDiveKick,
            RisingKick,
            WhirlwindAttack,
            Grab,
            GrabAbort,
            Throw,
            Slam,
            Toss,
            Suplex,
            Hurt,
            KnockdownFall,
            Dizzy,
            GrabReaction,
            LassoGrabReaction,
            WhipGrabReaction,
            SmallBiteGrabReaction,
            BigBiteGrabReaction,
            PizzaMonsterBiteGrabReaction,
            RatKingGrabReaction,
            RatKingGrabReactionEnd,
            SuperShredderGrabReaction,
            MouserModel3GrabReaction,
            MouserModel3GrabReactionEnd,
            Thrown,
            GetUp,
            Backflip,
            FlyingKick,
            SuperFlyingKick,
            FlyingGuillotine,
            SomersaultAttack,
            RoundOff,
            Roll,
            SlidingKick,
            Taunt,
            KO,
            KO_BNO,
            Cutscene,
            FallInHole,
            CheerUp,
            CheeredUp,
            CheeredUpNoEffect,
            Revive,
            ReviveRecovery,
            ReviveReaction,
            HowToPlayHop,
            LevelCelebration,
            RadicalModeStart,
            FrozenReaction,
            BurntReaction,
            ElectrocutedReaction,
            SandwichAttack,
            TubularSpinThrower,
            TubularSpinThrown,
            Squished,
            HowToPlayDramaticPause,
            MutationAttack,
            MutationHitWall,
            MutationPose,
            MutationMorph,
            TeleportRandom,
            SuckedInSurvivalPortal,
            WaitForGameToLoad,
            Count
        }

        /// <summary>
        /// Outcome of a recurring-damage check during a grab reaction: nothing, a KO, or ended by
        /// the player.
        /// </summary>
        private enum GrabReactionRecurringDamageResult
        {
            None,
            KO,
            EndedByPlayer
        }

        /// <summary>
        /// Movement categories for an attack, split into initial, first-time and ongoing moving and
        /// not-moving cases, plus None.
        /// </summary>
        private enum AttackMovementType
        {
            None,
            InitiallyMoving,
            FirstTimeMoving,
            Moving,
            InitiallyNotMoving,
            FirstTimeNotMoving,
            NotMoving
        }

        #region Mutation
        /// <summary>
        /// Handles the mutation attack state. The Constructor chooses the attack and its loop time,
        /// BaseStateAttack then runs for every step, a counter special may override the loop
        /// afterwards, and last the step is passed on to _mutation.OnStateAttack.
        /// </summary>
        public void StateMutationAttack(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        CheckChangeDirection();

                        if (IsMutationApplied)
                        {
                            // A queued _mutationNextAttack takes priority over the standard attack
                            // and is cleared at once, so it is used for exactly one attack.
                            CurrentPlayerAttack = _mutationNextAttack != null ? _mutationNextAttack : _mutation.StandardAttack;
                            _mutationNextAttack = null;

                            Assert.Throw(CurrentPlayerAttack != null, "No attack.");

                            if (CurrentPlayerAttack != null)
                            {
                                if (!string.IsNullOrEmpty(CurrentPlayerAttack.AnimLoop))
                                {
                                    // The loop time comes from the mutation's own animator, not
                                    // the player's, using the attack's AnimLoop animation.
                                    _attackLoopTimer = _mutation.Animator.GetAnimationDuration(_mutation.Animator.GetAnimationByName(CurrentPlayerAttack.AnimLoop));
                                }

                                // Allow developer to override the default duration with the exact value specified
                                // on the mutation
                                if (CurrentPlayerAttack == _mutation.SpecialAttack && _mutation.Info.SpecialAttackDurationOverride > 0f)
                                {
                                    _attackLoopTimer = _mutation.Info.SpecialAttackDurationOverride;
                                }
                            }
                        }

                        break;
                    }

                case FSM.StateStep.Tick:
                    {
                        // Switches the charge effect to its "Attack" animation once the player
                        // reaches the attack's recovery animation. The name check keeps the effect
                        // from being reset on every later tick, and CurrentPlayerAttack is only
                        // read once the effect exists.
                        if (_heavySwingChargeFX != null && 
                            _heavySwingChargeFX.Animator.CurrentAnimationName != "Attack" && 
                            Animator.CurrentAnimationName == CurrentPlayerAttack.AnimRecovery)
                        {
                            _heavySwingChargeFX.Animator.CurrentAnimationName = "Attack";
                        }
                        break;
                    }

                case FSM.StateStep.Destructor:
                    // Hides the charge effect and drops the reference, so a later state does not
                    // find a stale effect.
                    if (_heavySwingChargeFX != null)
                        _heavySwingChargeFX.Active = false;
                    _heavySwingChargeFX = null;
                    break;
            }

            BaseStateAttack(stateStep, deltaTime);

            // Runs after BaseStateAttack's constructor step, so for an activated counter special
            // its choices are the last ones made. The loop animation starts right away and the
            // zero timer leaves no loop time.
            if (stateStep == FSM.StateStep.Constructor && IsMutationApplied &&
                CurrentPlayerAttack != null && CurrentPlayerAttack == _mutation.SpecialAttack &&
                _mutation.Info.SpecialIsCounter && _mutation.IsCounterReactionActivated)
            {
                _mutation.Animator.CurrentAnimationName = CurrentPlayerAttack.AnimLoop;
                _attackLoopTimer = 0f;
            }

            if (IsMutationApplied)
            {
                _mutation.OnStateAttack(stateStep, deltaTime);
            }
        }

        /// <summary>
        /// Wall-hit state of a mutation; the authority side ends it once the mutation is gone or
        /// reports the wall hit as finished.
        /// </summary>
        public void StateMutationHitWall(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    break;

                case FSM.StateStep.Tick:
                    // Returning here also skips the _mutation.OnStateHitWall call below for this
                    // tick, so on non-authority instances the mutation gets no Tick from this
                    // handler.
                    if (!HasAuthority)
                    {
                        return;
                    }


                    if (!IsMutationApplied || _mutation.IsHitWallComplete)
                    {
                        _fsm.ChangeState((byte)PlayerStates.Idle);
                        return;
                    }



                    break;

                case FSM.StateStep.Destructor:
                    break;
            }

            if (IsMutationApplied)
            {
                _mutation.OnStateHitWall(stateStep, deltaTime);
            }
        }

        /// <summary>
        /// Pose state of a mutation; the authority side returns to Idle as soon as the mutation is
        /// gone or its pose is no longer active.
        /// </summary>
        public void StateMutationPose(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    break;

                case FSM.StateStep.Tick:
                    // As in the wall-hit state, this early return also skips forwarding the Tick
                    // to _mutation.OnStatePose.
                    if (!HasAuthority)
                    {
                        return;
                    }

                    if (!IsMutationApplied || !_mutation.IsPoseActive)
                    {
                        _fsm.ChangeState((byte)PlayerStates.Idle);
                        return;
                    }

                    break;

                case FSM.StateStep.Destructor:
                    break;
            }

            if (IsMutationApplied)
            {
                _mutation.OnStatePose(stateStep, deltaTime);
            }
        }

        /// <summary>
        /// Plays the morph into a mutation. The player can't be hurt during it, and leaving the
        /// state by any route finishes the activation in the Destructor. Unlike the other mutation
        /// states, this one does not forward steps to _mutation.
        /// </summary>
        public void StateMutationMorph(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CanBeHurt = false;

                    // The morph effect is spawned 0.03 above the player on Y and linked with the
                    // same offset, so it follows the player while the morph plays.
                    _mutationMorphFX = (FX)GameObjectPoolManager.Singleton.SpawnObject(
                        GameSettings.Singleton.PlayerMutationMorphFXPath, Position + Vector3.UnitY * 0.03f, false);

                    _mutationMorphFX.Animator.CurrentAnimationName = "Mutation";
                    _mutationMorphFX.LinkAttachmentOffset = Vector3.UnitY * 0.03f;
                    _mutationMorphFX.Link = this;

                    // The state lasts until the "MutationDone" message in the effect's animation;
                    // if that time comes back as zero or less, the whole animation length is used.
                    _localTimer = _mutationMorphFX.Animator.GetTimeUntilMessage(_mutationMorphFX.Animator.CurrentAnimationID, "MutationDone");

                    if (_localTimer <= 0.0f)
                    {
                        _localTimer = _mutationMorphFX.Animator.CurrentAnimationDuration;
                    }

                    StartTintedFlashEffect(GameSettings.Singleton.PlayerMutationMorphStartAnimation, TintedFlashFX.LoopType.PlayOnce);

                    // Acceleration and speed are set along Z only, with the speed starting at its
                    // maximum, so during the morph the body moves only under gravity.
                    BodyComponent.Displacement.Acceleration = GravityAcceleration * Vector3.UnitZ;
                    BodyComponent.Displacement.MaxSpeed = GravityMaxSpeed * Vector3.UnitZ;
                    BodyComponent.Displacement.Speed = BodyComponent.Displacement.MaxSpeed;

                    break;

                case FSM.StateStep.Tick:
                    _localTimer -= deltaTime;

                    // Ends when the timer runs out, or early if the effect has been deactivated or
                    // is null.
                    if (_localTimer <= 0f || !(_mutationMorphFX?.Active ?? false))
                    {
                        _fsm.ChangeState((byte)PlayerStates.Idle);
                        return;
                    }

                    break;

                case FSM.StateStep.Destructor:
                    
                    // Runs on every exit from the morph, including an early one caused by the
                    // effect ending.
                    OnActivateMutationComplete(false);

                    StartTintedFlashEffect(GameSettings.Singleton.PlayerMutationMorphStopAnimation, TintedFlashFX.LoopType.PlayOnce);

                    // After the morph, a 0.5 second post-morph delay is set and the player gets
                    // the same invulnerability time as after getting up.
                    _mutationPostMorphDelay = 0.5f;
                    _mutationMorphFX = null;
                    CanBeHurt = true;

                    _damageTaker.IsInvulnerable = true;
                    _invulnerabilityTimer = GameSettings.Singleton.PlayerGetUpInvulnerabilityDuration;
                    break;
            }
        }
        #endregion Mutation

        /// <summary>
        /// Plays "Teleport" forward, moves the player, then plays it in reverse. Idle follows only
        /// when the reversed playback finishes, because a finished forward "Teleport" takes the
        /// move branch instead.
        /// </summary>
        private void StateTeleportRandom(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    PlayAnimation("Teleport");
                    CanBeHurt = false;
                    break;

                case FSM.StateStep.Tick:
                    if (Animator.Finished)
                    {
                        if (!Animator.IsPlayingReversed && Animator.CurrentAnimationName == "Teleport")
                        {
                            //find random location on playfield
                            int positionTries = 0;
                            Vector3 newPosition = Position;
                            float furthestDist2 = float.MinValue;
                            // Tries 20 random points and keeps the valid one farthest from the
                            // current position. If none is valid, newPosition stays at Position
                            // and the player reappears in place.
                            while (positionTries++ < 20)
                            {
                                // The screen rectangle shrunk by one collision box on each side;
                                // e.g. a 640x360 resolution and a 20x10 box give x 20, y 10, width
                                // 600, height 340 before the camera offset is added.
                                Rectangle bounds = new Rectangle(CollisionBox.Width, CollisionBox.Height, 
                                    (int)(EngineSettings.Singleton.GameResolution.X - (CollisionBox.Width * 2)),
                                    (int)(EngineSettings.Singleton.GameResolution.Y - (CollisionBox.Height * 2)));
                                bounds.Offset(Scene.CurrentCamera.Position2D.ToPoint());
                             
                                Vector2 randPosition = ParisMath.GetRandom(bounds);
                            
                                HeightmapInfo info = RigidBody.FindFloorHeight3D(CollisionBox, randPosition);
                                // Pits count as a valid landing only when the scene allows
                                // spawning over them; otherwise only floor does.
                                PlayfieldFlag allowedSpawnFlags = Scene.AllowSpawningOverPits ? PlayfieldFlag.FLOOR | PlayfieldFlag.PIT : PlayfieldFlag.FLOOR;
                            
                                // A point is accepted only when its floor flag matches and its
                                // height is below short.MaxValue.
                                if ((info.Flag & allowedSpawnFlags) != PlayfieldFlag.NONE && info.Height < short.MaxValue)
                                {
                                    float dist2 = (randPosition - Position2D).LengthSquared();
                                    // Because furthestDist2 starts at float.MinValue, the first
                                    // valid point is always accepted.
                                    if (dist2 > furthestDist2)
                                    {
                                        newPosition = new Vector3(randPosition, info.Height);
                                        furthestDist2 = dist2;
                                    }
                                }
                            }
                       
                            Position = newPosition;
                            PlayAnimation("Teleport");
                            Animator.PlayReversed();
                        }
                        else
                        {
                            _fsm.ChangeState((byte)PlayerStates.Idle);
                        }
                    }
                    break;

                case FSM.StateStep.Destructor:
                    CanBeHurt = true;
                    break;
            }
        }

        /// <summary>
        /// Moves the player along a tween into the survival portal with physics and collision
        /// turned off. The player is hidden once the tween ends, and the body and collision are
        /// turned back on in the Destructor.
        /// </summary>
        private void StateSuckedInSurvivalPortal(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // The peak point is the end point with its Z lowered by the suck-in intensity,
                    // and the tween passes through it on the way to _portalSuckEnd.
                    Vector3 peakPosition = _portalSuckEnd.WithZ(_portalSuckEnd.Z - GameSettings.Singleton.SurvivalRewardPortalSuckInIntensity);
                    _portalSuckTween.Start(Position, _portalSuckEnd, peakPosition, GameSettings.Singleton.SurvivalRewardPortalSuckInDuration);

                    PlayAnimation("JumpRoll");

                    if (IsMutationApplied)
                    {
                        _mutation.Animator.Stop();
                    }

                    // The body is disabled and both collision entries are invalidated so that,
                    // while the body is off, Position is set only by the tween in Tick.
                    BodyComponent.Enabled = false;
                    Scene.CollisionManager.InvalidateGameObject(this);
                    Scene.CollisionManager.InvalidateRigidBody(BodyComponent);

                    BodyComponent.Displacement.Acceleration = GravityAcceleration * Vector3.UnitZ;
                    BodyComponent.Displacement.MaxSpeed = GravityMaxSpeed * Vector3.UnitZ;
                    BodyComponent.Displacement.Speed = BodyComponent.Displacement.MaxSpeed;
                    CanBeHurt = false;

                    _localTimer = GameSettings.Singleton.SurvivalRewardPortalSuckInDuration;

                    break;

                case FSM.StateStep.Tick:
                    _portalSuckTween.Tick(deltaTime);
                    Position = _portalSuckTween.Position;
                    
                    float prevTimer = _localTimer;
                    _localTimer -= deltaTime;

                    // Fires the flash once, on the tick when the timer crosses 0.1 seconds, since
                    // the previous value must have been above that mark.
                    if (prevTimer > 0.1f && _localTimer <= 0.1f)
                    {
                        StartTintedFlashEffect(TintedFlashAnimation.SUCKINSURVIVALPORTAL, TintedFlashFX.LoopType.PlayOnce);
                    }

                    // The Visible check makes this block run once; after that the player stays
                    // hidden, and the Destructor does not set Visible back.
                    if(_portalSuckTween.Finished && Visible)
                    {
                        _portalSuckTween.Stop();
                        _portalSucker?.Flash();
                        Visible = false;
                        ToggleShadow(false);
                    }

                    break;

                case FSM.StateStep.Destructor:
                    _portalSuckTween.Stop();
                    _portalSucker = null;
                    BodyComponent.Enabled = true;
                    // Collision data is invalidated again after the body is re-enabled so the
                    // collision manager picks up the restored body.
                    Scene.CollisionManager.InvalidateGameObject(this);
                    Scene.CollisionManager.InvalidateRigidBody(BodyComponent);
                    CanBeHurt = true;
                    break;
            }
        }

    }

}
