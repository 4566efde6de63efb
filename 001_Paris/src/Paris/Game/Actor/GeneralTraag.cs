/*
 * Runs a shielded mid-boss that hops to a set point to tear off a shield, fires a bazooka as its
 * special, summons members of a scene group while unshielded, and drops the shield after a number
 * of damaging hits. On the first authoritative idle tick, StartSuperSpecial leads to StartAction,
 * a hop to GrabShieldPosition, then OnHopEnd, GrabShieldPull and GrabShieldTear, and finally a hop
 * back to AttackPositionCenter, where roaming resumes. Losing the shield is not applied where the
 * hit is counted: ProcessAttackResult sends an ObjectDropped message, and ProcessMessage clears
 * _hasShield and spawns the drop. The _hasShield flag gates facing, summoning, equipment
 * animations and hop landing, and it is carried in game-sync packets.
 */
using Engine = CalteRia;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Physic;
using CalteRia.Scene;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.System.FSM;
using Paris.Game.Actor;
using CalteRia.Context;
using CalteRia.System;
using CalteRia.System.Helper;
using CalteRia.Audio;
using CalteRia.Graphics;
using CalteRia.Damage;
using CalteRia.Messaging;

namespace Paris.Game.Actor
{
    public class GeneralTraag : BossHenchman
    {
        protected const string CATEGORY_CLASS_GENERALTRAAG = "Class - General Traag";
        protected const string CATEGORY_INSTANCE_GENERALTRAAG = "Instance - General Traag";

        // STATES
        private enum GeneralTraagState
        {
            /// <summary>
            /// State ids run in sequence from 28, so Shoot is 28 and WaitToTurn is 32. AddStates
            /// registers the handlers in the same order as these members.
            /// </summary>
            Shoot = 28,
            GrabShieldPull,     // Play grab anim
            GrabShieldTear,
            Summon,
            WaitToTurn,
            Custom              // Used in child class to set own state id
        }



        // ACTIONS
        private enum GeneralTraagAction
        {
            /// <summary>
            /// StateSummon calls StartAction(3), which matches neither id here and so is handled by
            /// base.StartAction.
            /// </summary>
            ShootBazooka = 4,
            GrabShield = 5,
        }



        // ATTACK STATS
        protected EnemyAttackStats _shootAttack;



        // ATTRIBUTES
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_GENERALTRAAG)]
        [Description("Time to wait when the Triceraton Enforcer wants to turn around and face its target.")]
        public Single WaitToTurnDuration { get; set; } = 1f;

        /// <summary>
        /// Compared against _shieldHitCount, which counts only damaging hits taken while shielded.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_GENERALTRAAG)]
        [Description("Number of hits to sustain before dropping the shield.")]
        public Int32 ShieldLossHitCountNormal { get; set; } = 4;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_GENERALTRAAG)]
        [Description("Number of hits to sustain when enraged before dropping the shield.")]
        public Int32 ShieldLossHitCountEnraged { get; set; } = 2;

        /// <summary>
        /// Through MaxStoneWarriors, this caps _activeSummons in the summon checks of StateIdle,
        /// StateRoaming and StateSummon.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_GENERALTRAAG)]
        [Description("")]
        public Int32 MaxStoneWarriorsNormal { get; set; } = 2;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_GENERALTRAAG)]
        [Description("")]
        public Int32 MaxStoneWarriorsEnraged { get; set; } = 3;

        /// <summary>
        /// Hop target used when the boss has no shield. RenderEditor draws this point together with
        /// its projection onto the heightmap.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category(CATEGORY_INSTANCE_GENERALTRAAG)]
        [Description("")]
        public Vector3 GrabShieldPosition { get; set; } = Vector3.Zero;

        /// <summary>
        /// Its members are pooled in Init, deactivated in Reset and spawned by StateSummon.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category(CATEGORY_INSTANCE_GENERALTRAAG)]
        [Description("")]
        public GroupID SpawnGroup { get; set; } = new GroupID();

        /// <summary>
        /// Launch velocity of the dropped shield. DropShield mirrors it through
        /// ParisMath.InvertFacing according to IsFacingRight.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_GENERALTRAAG)]
        [Description("")]
        public Vector3 ShieldDropInitialSpeed { get; set; } = new Vector3(100, 0, 200);



        // ASSETS
        protected const string ShieldDropPath = "Enemy\\Boss\\GeneralTraagShield";

        // PROPERTIES
        protected Int32 MaxStoneWarriors
        {
            // Picks the enraged cap whenever IsEnraged is true. With the defaults that is 3
            // summons instead of 2.
            get
            {
                if (IsEnraged)
                {
                    return MaxStoneWarriorsEnraged;
                }

                return MaxStoneWarriorsNormal;
            }
        }
        /// <summary>
        /// With the defaults the shield breaks on the 2nd damaging hit when enraged and on the 4th
        /// otherwise.
        /// </summary>
        protected Int32 ShieldLossHitCount
        {
            get
            {
                if (IsEnraged)
                {
                    return ShieldLossHitCountEnraged;
                }

                return ShieldLossHitCountNormal;
            }
        }

        // UTILITY
        protected const Single MIN_DISTANCE_BEFORE_FACE_CHANGE = 8;


        // MISC
        protected Boolean _hasShield;
        /// <summary>
        /// Set back to 0 on Reset and whenever a new shield is acquired in StateGrabShieldTear.
        /// ProcessAttackResult does not reset it when the shield is lost.
        /// </summary>
        protected Int32 _shieldHitCount;
        /// <summary>
        /// Makes the first authoritative idle tick after Reset start the shield grab, and only
        /// once.
        /// </summary>
        protected Boolean _hasGrabbedInitialShield;
        /// <summary>
        /// Set when a grab hop starts without a shield. If the boss is already shielded when that
        /// hop lands, OnHopEnd hops back to AttackPositionCenter instead of resuming Roam.
        /// </summary>
        protected Boolean _jumpBackIfAlreadyShielded;
        /// <summary>
        /// While shielded, hits do not turn the boss toward whoever struck it.
        /// </summary>
        public override Boolean FaceInstigatorOnHit { get { return !_hasShield; } }
        /// <summary>
        /// Never true without a target. Without a shield any target counts; with a shield only a
        /// target that is on the ground does.
        /// </summary>
        private Boolean CanFaceTarget
        {
            get
            {
                return Target != null && (!_hasShield || Target.IsOnGround);
            }
        }


        /// <summary>
        /// These values override base defaults before any Init or Reset runs.
        /// </summary>
        public GeneralTraag() : base()
        {
            MidBoss = true;
            RoamMaxDurationNormal = 2.0f;
            RoamMaxDurationEnraged = 2.0f;
            RoamAttackCountBeforeSpecial = 0;
            AlwaysFaceTargetDist = -1; // These bosses will turn to face the target after hopping around, rather than always try to be facing their target
            SuperSpecialAttackRequirement = 0;
            SpecialAttackRepeatCountEnraged = 2;
            CanDoSuperSpecialAttackAsGrudgeReaction = false;
            // Zero at all three difficulty values, so special actions can repeat with no cooldown.
            SpecialActionRepeatCooldown = new Engine.Game.Data.DifficultyFloat(0.0f, 0.0f, 0.0f);
        }

        /// <summary>
        /// In editor mode the attack lookups and the pool setup are skipped entirely. Two pooled
        /// instances are reserved for the spawn group and two for shield drops, and the group pool
        /// is added only if the group resolves.
        /// </summary>
        public override void Init()
        {
            base.Init();

            if (!ContextManager.Singleton.EditorMode)
            {
                _standardAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("GeneralTraagSwing");
                _shootAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("GeneralTraagShoot");

                GameObjectGroup group = SpawnGroup.GetGroup();
                if (group != null)
                {
                    GameObjectPoolManager.Singleton.AddInstancedGroupPool(SpawnGroup, 2);
                }

                GameObjectPoolManager.Singleton.AddPool(ShieldDropPath, 2);
            }
        }


        /// <summary>
        /// The base states are registered first, and this class's handlers are appended after them.
        /// </summary>
        protected override void AddStates()
        {
            base.AddStates();

            //State
            _fsm.AddState(new FSM.State(StateShoot));
            _fsm.AddState(new FSM.State(StateGrabShieldPull));
            _fsm.AddState(new FSM.State(StateGrabShieldTear));
            _fsm.AddState(new FSM.State(StateSummon));
            _fsm.AddState(new FSM.State(StateWaitToTurn));
        }

        /// <summary>
        /// Clears the shield and its hit counter and re-arms the initial shield grab. Outside the
        /// editor, every resolvable member of the spawn group is made inactive and set not to start
        /// active, so the summons appear only through StateSummon.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _hasShield = false;

            _equipmentAnimator?.Stop();

            _shieldHitCount = 0;
            _hasGrabbedInitialShield = false;

            if (!GameContextManager.Singleton.EditorMode)
            {
                GameObjectGroup group = SpawnGroup.GetGroup();
                if (group != null)
                {
                    foreach (KeyValuePair<Guid, GameObjectGroup.GroupMembership> item in group.Members)
                    {
                        GameObject2d member = Scene2d.Active.Registry.Resolve(item.Key);

                        if (member != null)
                        {
                            member.StartActive = false;
                            member.Active = false;
                        }
                    }
                }
            }
        }

        protected override void AddMessageLinks()
        {
            base.AddMessageLinks();
            // Subscribes to ObjectDropped so that ProcessMessage receives the shield-loss message
            // this object sends itself.
            LinkMessage((int)GameNetworkMessageType.ObjectDropped);
        }

        public override void ProcessMessage(ParisObject sender, Int32 messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);

            if (messageType == (int)GameNetworkMessageType.ObjectDropped)
            {
                // The cast expects the IntNetworkMessageExtraInfo built where ObjectDropped is sent.
                IntNetworkMessageExtraInfo data = (IntNetworkMessageExtraInfo)param;
                // The message value is the sender's HorizontalValue; a negative value means
                // flipped. Facing is aligned with the sender before DropShield reads
                // IsFacingRight, so the drop is thrown the same way on every receiver.
                HorizontalFlipped = data.Value < 0;

                _hasShield = false;
                _equipmentAnimator.Visible = false;
                DropShield();
            }
        }

        /// <summary>
        /// Takes a projectile from the ShieldDropPath pool at an offset of (33, 0, 31) from the
        /// boss. If the pool returns null, no drop appears, but the shield is still gone.
        /// </summary>
        private void DropShield()
        {
            Projectile shield = (Projectile)GameObjectPoolManager.Singleton.SpawnObject(ShieldDropPath, Position + new Vector3(33, 0, 31), false, false);

            if (shield != null)
            {
                // Gravity acts along Z, the initial velocity is ShieldDropInitialSpeed mirrored
                // for the current facing, and fall speed is capped by GravityMaxSpeed on Z.
                shield.Throw(this, null, Vector3.UnitZ * GameSettings.Singleton.GravityAcceleration, ParisMath.InvertFacing(ShieldDropInitialSpeed, IsFacingRight), Vector3.UnitZ * GameSettings.Singleton.GravityMaxSpeed);
                shield.LocallyControlled = true;
            }
        }



        /// <summary>
        /// The special is always the bazooka shot; no other special is chosen.
        /// </summary>
        protected override void SelectSpecial()
        {
            _specialCurrent = (Byte)GeneralTraagAction.ShootBazooka;
        }

        /// <summary>
        /// The super special is always the shield grab. StartAction decides between the grab hop
        /// and a shoot hop depending on _hasShield.
        /// </summary>
        protected override void StartSuperSpecial()
        {
            StartAction((Byte)GeneralTraagAction.GrabShield);
        }

        /// <summary>
        /// Only the authoritative instance starts actions. Other instances follow through synced
        /// state. The current slot is released before any new action begins.
        /// </summary>
        protected override void StartAction(Byte action)
        {
            if (HasAuthority == false)
            {
                return;
            }
            
            ReleaseCurrentSlot();

            switch ((GeneralTraagAction)action)
            {
                case GeneralTraagAction.ShootBazooka:
                    _fsm.ChangeState((Byte)GeneralTraagState.Shoot);
                    break;

                case GeneralTraagAction.GrabShield:
                    // Already shielded: hops to the charge attack position, and OnHopEnd then
                    // fires the bazooka there.
                    if (_hasShield)
                    {
                        StartHop((Byte)GeneralTraagAction.ShootBazooka, GetChargeAttackPosition(true));
                    }
                    else
                    {
                        // Without a shield, the flag is armed and the boss hops to the configured
                        // grab point. OnHopEnd then starts GrabShieldPull.
                        _jumpBackIfAlreadyShielded = true;
                        StartHop((Byte)GeneralTraagAction.GrabShield, GrabShieldPosition);
                    }
                    break;

                default:
                    base.StartAction(action);
                    break;
            }
        }

        protected override void StopAction()
        {
            // Captured before base.StopAction, because the condition below compares the pattern
            // from before that call with the pattern after it.
            Boolean wasSummonAction = _currentPattern == BossHenchmanPattern.SpecialAttack;

            // We want to attempt a Super Special Attack all by itself if this is the case (Quick Attack) even if we're not summoning this time (Pattern Change)
            base.StopAction();
            if (HasAuthority && _currentPattern == BossHenchmanPattern.Roam && wasSummonAction && !_hasShield && _activeSummons.Count > 0)
            {
                ChangePattern(BossHenchmanPattern.SuperSpecialAttack);
            }
        }

        /// <summary>
        /// No equipment animation plays while the shield is missing, so the equipment layer stays
        /// idle.
        /// </summary>
        public override void PlayEquipmentAnimation(String name, Boolean keepFrame = false, Single speed = 1)
        {
            if (!_hasShield)
            {
                return;
            }

            base.PlayEquipmentAnimation(name, keepFrame, speed);
        }


        /// <summary>
        /// Only the authoritative instance counts hits, and only hits that did damage while a
        /// shield is held. Trace with the normal default of 4: hits 1 to 3 only raise the count,
        /// and the 4th reaches the threshold and sends the drop.
        /// </summary>
        protected override void ProcessAttackResult(AttackResult attackResult, AttackResultProcessType processType)
        {
            base.ProcessAttackResult(attackResult, processType);

            if (HasAuthority && attackResult.DidDamage)
            {
                if (_hasShield)
                {
                    _shieldHitCount++;

                    if (_shieldHitCount >= ShieldLossHitCount)
                    {
                        // The Shielddrop2 animation plays only when the result is a plain Hit; for
                        // other result types the shield still breaks, but without this animation.
                        if (attackResult.Result == (int)AttackResultType.Hit)
                        {
                            PlayAnimation("Shielddrop2");
                            // shield shards go back only
                        }

                        // Shield loss is sent as ObjectDropped carrying the current facing, and
                        // ProcessMessage handles that id by hiding the shield and spawning the
                        // drop, so the drop follows this message rather than being applied
                        // directly here.
                        SendMessage(this, (int)GameNetworkMessageType.ObjectDropped, new IntNetworkMessageExtraInfo(HorizontalValue));
                        // Marks the hurt-reaction hit count as reached and sets the grudge timer,
                        // following the comment on the next line.
                        _grudgeHitReceivedCount = RoamHurtReactionHitCountCurrent;
                        _grudgeTimer = 1; // don't trigger grudge right now
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the jump animation by shield state: without the shield the boss jumps away
        /// toward the grab point, and with it he jumps back.
        /// </summary>
        protected override String GetJumpUpAnim()
        {
            if (!_hasShield)
            {
                return "Grabshieldjumpaway";
            }
            else
            {
                return "Grabshieldjumpreturn";
            }
        }


        /// <summary>
        /// Shielded hops use the base landing. Unshielded hops only play the land sound, once per
        /// hop as guarded by _hopFinished, and skip the rest of the base landing.
        /// </summary>
        protected override void StopHop()
        {
            if (_hasShield)
            {
                base.StopHop();
            }
            else
            {
                if (!_hopFinished)
                {
                    AudioManager.Singleton.PlaySound(LandSound);
                    _hopFinished = true;
                }
            }
        }


        /// <summary>
        /// _hopNextAction is the action passed to StartHop. Both branches here reach GrabShield: an
        /// unshielded landing starts GrabShieldPull; a landing after the tear finds the boss
        /// shielded with the flag already cleared, so the boss returns to Roam.
        /// </summary>
        protected override void OnHopEnd()
        {
            switch ((GeneralTraagAction)_hopNextAction)
            {
                case GeneralTraagAction.ShootBazooka:
                    _fsm.ChangeState((Byte)GeneralTraagState.Shoot);
                    break;

                case GeneralTraagAction.GrabShield:
                    if (HasAuthority)
                    {
                        if (_hasShield)
                        {
                            // Handles a grab hop started while already shielded. The boss goes
                            // back to the center once and clears the flag so that the next landing
                            // resumes Roam.
                            if (_jumpBackIfAlreadyShielded)
                            {
                                _jumpBackIfAlreadyShielded = false;
                                StartHop((Byte)GeneralTraagAction.GrabShield, AttackPositionCenter);
                            }
                            else
                            {
                                // Attempt to summon at a new position during Roam
                                ChangePattern(BossHenchmanPattern.Roam);
                                _fsm.ChangeState((Byte)BossHenchmanState.Roaming);
                            }
                        }
                        else
                        {
                            // The flag is cleared here so that the hop back after the tear lands
                            // in Roam and not in a second return hop.
                            _jumpBackIfAlreadyShielded = false;
                            _fsm.ChangeState((Byte)GeneralTraagState.GrabShieldPull);
                        }
                    }
                    break;

                default:
                    // Hops with any other next action land through the base class behaviour.
                    base.OnHopEnd();
                    break;
            }
        }


        /// <summary>
        /// When selected in the editor, GrabShieldPosition's XY is converted to a collision tile.
        /// The point is lifted to that tile's heightmap height only if the tile lies inside the
        /// heightmap: rows are checked for Y and the first row's length for X.
        /// </summary>
        public override void RenderEditor()
        {
            base.RenderEditor();

            if (Selected)
            {
                Vector3 shiftedPoint = GrabShieldPosition;
                HeightmapInfo[][] heightmap = Scene2d.Active.Playfield.Heightmap;
                Vector2 grabShieldPosCoord = Scene2d.Active.Playfield.CollisionLayer.ConvertCoordToTile(GrabShieldPosition.ToVector2(), Vector2.Zero, false);
                if(heightmap != null && grabShieldPosCoord.X >= 0 && grabShieldPosCoord.Y >= 0 && grabShieldPosCoord.Y < heightmap.Length && grabShieldPosCoord.X < heightmap[0].Length)
                {
                    HeightmapInfo heightmapInfo = heightmap[(Int32)grabShieldPosCoord.Y][(Int32)grabShieldPosCoord.X];
                    shiftedPoint = new Vector3(GrabShieldPosition.X, GrabShieldPosition.Y, heightmapInfo.Height);
                }
                // A black line runs from the set point down to its ground projection, with a black
                // dot at the ground and a cyan dot at the set point. Out of bounds, both ends
                // coincide.
                Renderer.Singleton.DrawLine(GrabShieldPosition.To2D(), shiftedPoint.To2D(), 1, Color.Black, 0);
                Renderer.Singleton.DrawDot(shiftedPoint.To2D(), 2, Color.Black, 0);

                Renderer.Singleton.DrawDot(GrabShieldPosition.To2D(), 2, Color.Cyan, 0);
            }
        }

        /// <summary>
        /// For game sync the shield flag is written before the base data. ReadPacket reads it back
        /// at the same position, so the two must stay in step.
        /// </summary>
        protected override void WritePacketInternal(global::System.IO.BinaryWriter packetWriter, Boolean forGameSync)
        {
            if (forGameSync)
            {
                packetWriter.Write(_hasShield);
            }

            base.WritePacketInternal(packetWriter, forGameSync);
        }

        public override Boolean ReadPacket(global::System.IO.BinaryReader packetReader, Boolean forGameSync)
        {
            if (forGameSync)
            {
                // Only a true value changes local state. A false value leaves the current shield
                // and visibility untouched.
                if (packetReader.ReadBoolean())
                {
                    _equipmentAnimator.Visible = true;
                    _hasShield = true;
                }
            }

            return base.ReadPacket(packetReader, forGameSync);
        }


        /// <summary>
        /// The base idle logic runs first. The overrides below act on Tick and give up as soon as a
        /// state change is requested.
        /// </summary>
        protected override void StateIdle(FSM.StateStep stateStep, Single deltaTime)
        {
            base.StateIdle(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Tick:
                    if (HasAuthority)
                    {
                        // Grab shield
                        if (!_hasGrabbedInitialShield)
                        {
                            _hasGrabbedInitialShield = true;
                            StartSuperSpecial();
                            break;
                        }

                        // Summon
                        if (_currentPattern == BossHenchmanPattern.Roam)
                        {
                            if (!_hasShield && _activeSummons.Count < MaxStoneWarriors)
                            {
                                _fsm.ChangeState((Byte)GeneralTraagState.Summon);
                                break;
                            }
                        }
                    }

                    // Face instigator
                    if (!_fsm.HasChanged && CanFaceTarget && Math.Abs(Target.Position.X - Position.X) >= MIN_DISTANCE_BEFORE_FACE_CHANGE)
                    {
                        Boolean isTargetToTheLeft = ParisMath.GetFlipToTarget(Position, Target.Position);
                        if (isTargetToTheLeft != HorizontalFlipped)
                        {
                            _fsm.ChangeState((Byte)GeneralTraagState.WaitToTurn);
                            break;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// The summon and facing checks run before the base Tick and can replace it. The base
        /// roaming Tick runs only when neither check changes state.
        /// </summary>
        protected override void StateRoaming(FSM.StateStep stateStep, Single deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Tick:
                    // Summon
                    if (HasAuthority && _currentPattern == BossHenchmanPattern.Roam)
                    {
                        if (!_hasShield && _activeSummons.Count < MaxStoneWarriors)
                        {
                            _fsm.ChangeState((Byte)GeneralTraagState.Summon);
                            break;
                        }
                    }

                    // Face instigator
                    if (CanFaceTarget && Math.Abs(Target.Position.X - Position.X) >= MIN_DISTANCE_BEFORE_FACE_CHANGE)
                    {
                        Boolean isTargetToTheLeft = ParisMath.GetFlipToTarget(Position, Target.Position);
                        if (isTargetToTheLeft != HorizontalFlipped)
                        {
                            _fsm.ChangeState((Byte)GeneralTraagState.WaitToTurn);
                            break;
                        }
                    }

                    base.StateRoaming(stateStep, deltaTime);
                    break;

                default:
                    base.StateRoaming(stateStep, deltaTime);
                    break;
            }
        }


        /// <summary>
        /// Playfield collision is off for the whole hop, so the jump between points is not blocked
        /// by playfield geometry. The destructor turns it back on.
        /// </summary>
        protected override void StateHop(FSM.StateStep stateStep, Single deltaTime)
        {
            base.StateHop(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    BodyComponent.Displacement.ResetSpeed();
                    BodyComponent.CollisionMask &= ~CollisionFlag.PLAYFIELD;
                    break;

                case FSM.StateStep.Destructor:
                    {
                        BodyComponent.CollisionMask |= CollisionFlag.PLAYFIELD;
                        break;
                    }
            }
        }

        /// <summary>
        /// CurrentEnemyAttack is set before BaseStateAttack runs the Constructor, so the shared
        /// attack state uses the shoot stats. Leaving the state ends the action.
        /// </summary>
        protected void StateShoot(FSM.StateStep stateStep, Single deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CurrentEnemyAttack = _shootAttack;
                    break;

                case FSM.StateStep.Destructor:
                    StopAction();
                    break;
            }

            BaseStateAttack(stateStep, deltaTime);
        }

        /// <summary>
        /// Holds the grab pose with playfield collision off and the boss invulnerable. After 1
        /// second, counted only on the authoritative instance, the state moves to GrabShieldTear.
        /// </summary>
        protected void StateGrabShieldPull(FSM.StateStep stateStep, Single deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    BodyComponent.Displacement.ResetSpeed();
                    BodyComponent.CollisionMask &= ~CollisionFlag.PLAYFIELD;

                    PlayAnimation("Grabshieldloop");

                    CanBeHurt = false;
                    _localTimer = 1.0f; // Delay before ripping shield
                    break;

                case FSM.StateStep.Tick:
                    if (HasAuthority)
                    {
                        _localTimer -= deltaTime;
                        if (_localTimer <= 0)
                        {
                            _fsm.ChangeState((Byte)GeneralTraagState.GrabShieldTear);
                        }
                    }
                    break;

                // CanBeHurt is not restored here; it stays false until GrabShieldTear's destructor
                // sets it back.
                case FSM.StateStep.Destructor:
                    BodyComponent.CollisionMask |= CollisionFlag.PLAYFIELD;
                    break;
            }
        }

        /// <summary>
        /// Plays the pull animation. When it finishes, the authoritative instance starts the hop
        /// back to AttackPositionCenter.
        /// </summary>
        protected void StateGrabShieldTear(FSM.StateStep stateStep, Single deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    BodyComponent.Displacement.ResetSpeed();
                    BodyComponent.CollisionMask &= ~CollisionFlag.PLAYFIELD;

                    PlayAnimation("Grabshieldpull");

                    break;

                case FSM.StateStep.Tick:
                    if (Animator.Finished && HasAuthority)
                    {
                        StartHop((Byte)GeneralTraagAction.GrabShield, AttackPositionCenter);
                    }
                    break;

                // Runs when this state is left, whether by the hop or otherwise. It grants the
                // shield with a fresh hit count, makes the boss hurtable again and restores
                // playfield collision.
                case FSM.StateStep.Destructor:
                    _equipmentAnimator.Visible = true;
                    _hasShield = true;
                    _shieldHitCount = 0;
                    CanBeHurt = true;
                    StopAction(); // Make sure we always stop summoning after acquiring new shield
                    BodyComponent.CollisionMask |= CollisionFlag.PLAYFIELD;
                    break;
            }
        }


        /// <summary>
        /// HasArmor is on for the whole summon and cleared in the destructor. After the animation
        /// finishes, the authoritative instance spawns only when the group resolves and the cap is
        /// not yet reached; non-authoritative instances return to Idle.
        /// </summary>
        protected void StateSummon(FSM.StateStep stateStep, Single deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        PlayAnimation("Summon");
                        HasArmor = true;
                        break;
                    }

                case FSM.StateStep.Tick:
                    {
                        if (Animator.Finished)
                        {
                            if (HasAuthority)
                            {
                                GameObjectGroup group = SpawnGroup.GetGroup();
                                if (group != null)
                                {
                                    if (_activeSummons.Count < MaxStoneWarriors)
                                    {
                                        // Example: with a cap of 3, one active summon and 3 valid
                                        // members, 1 + 3 exceeds 3, so the random branch spawns 2.
                                        // With 0 active summons and 2 members, the whole group
                                        // fits and spawns together.
                                        if (_activeSummons.Count + group.GetValidMemberCount() <= MaxStoneWarriors)
                                        {
                                            // Can spawn the entire group
                                            {
                                                // Every instance spawned from the group is tagged
                                                // with this boss as Creator and tracked in
                                                // _activeSummons, which is counted against the cap.
                                                _tempGameObjectList.Clear();
                                                GameObjectPoolManager.Singleton.SpawnInstancedGroup(SpawnGroup, _tempGameObjectList, true);

                                                foreach (GameObject2d summon in _tempGameObjectList)
                                                {
                                                    summon.Creator = this;
                                                    _activeSummons.Add(summon);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Randomize and pick the first 
                                            {
                                                _tempGameObjectList.Clear();
                                                foreach (KeyValuePair<Guid, GameObjectGroup.GroupMembership> item in group.Members)
                                                {
                                                    GameObject2d member = Scene2d.Active.Registry.Resolve(item.Key);
                                                    if (member != null)
                                                    {
                                                        _tempGameObjectList.Add(member);
                                                    }
                                                }
                                                _tempGameObjectList.Shuffle(ParisMath.DefaultRandomizer);

                                                // Spawns exactly enough of the shuffled members to
                                                // fill the cap. Each spawned member is tagged and
                                                // tracked in the same way as in the whole-group
                                                // case.
                                                Int32 spawnNumber = MaxStoneWarriors - _activeSummons.Count;
                                                for (Int32 i = 0; i < spawnNumber; i++)
                                                {
                                                    GameObject2d summon = (GameObject2d)GameObjectPoolManager.Singleton.SpawnSceneInstance(_tempGameObjectList[i], true, true);
                                                    summon.Creator = this;
                                                    _activeSummons.Add(summon);
                                                }
                                            }
                                        }
                                    }
                                }

                                // So he doesn't immediately respond to damage with special attack after summoning
                                _grudgeReactionActive = false;
                                StartAction(3);
                            }
                            else
                            {
                                _fsm.ChangeState((Byte)EnemyState.Idle);
                            }
                        }
                        break;
                    }

                case FSM.StateStep.Destructor:
                    HasArmor = false;
                    break;
            }
        }


        /// <summary>
        /// The boss holds the idle animation for WaitToTurnDuration before turning. A missing
        /// target sends it straight back to Idle.
        /// </summary>
        protected void StateWaitToTurn(FSM.StateStep stateStep, Single deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    PlayAnimation(GetIdleAnim());
                    _localTimer = WaitToTurnDuration;
                    break;

                case FSM.StateStep.Tick:
                    if (Target == null)
                    {
                        _fsm.ChangeState((Byte)EnemyState.Idle);
                        break;
                    }

                    Boolean wantsToTurn = false;
                    Boolean isTargetToTheLeft = ParisMath.GetFlipToTarget(Position, Target.Position);

                    // Delay turn animation
                    _localTimer -= deltaTime;
                    if (_localTimer <= 0)
                    {
                        wantsToTurn = true;
                    }

                    // Turn to face target
                    if (wantsToTurn && isTargetToTheLeft != HorizontalFlipped)
                    {
                        TurnToFacePosition(Target.Position);
                    }
                    // End turn, go back to idle while facing target
                    else if (!this.IsTurningAround && isTargetToTheLeft == HorizontalFlipped)
                    {
                        _fsm.ChangeState((Byte)EnemyState.Idle);
                    }
                    break;
            }
        }
    }
}
