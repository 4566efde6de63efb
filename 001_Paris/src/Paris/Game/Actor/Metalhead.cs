/*
 * Implements a boss henchman with three attacks on top of the BossHenchman state machine: a
 * two-phase Savate Kick driven through StateStandardAttack, an Extended Punch and a Missile Rain.
 * For the last two, StartAction hops to a spot and OnHopEnd switches the FSM into the matching
 * state. With authority, each state's constructor picks its random values and sends them in a
 * network message; ProcessMessage applies them on the other side and enters the same state, while
 * CanNetworkChangeToState refuses plain state syncs into these two states. The diagonal punch
 * deals damage by raycasting between two animation anchors while animation messages keep
 * _extendedPunchActive on. Missile Rain fires timed projectiles, turns one into a dud, blocks
 * incoming hits and damages players inside a shield radius, and Tick, Reset and
 * CleanupSpawnedObjects tidy up what the attacks leave behind.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.Effects;
using CalteRia.Game.Data;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Messaging;
using CalteRia.Scene;
using CalteRia.Types;
using Paris.Game.Actor;
using Paris.Game.Combat;
using Paris.Game.Data;
using Paris.Game.Damage;
using Paris.Game.System;
using Paris.System.FSM;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Paris.Game.Actor
{
    public class Metalhead : BossHenchman
    {
        #region Properties
        /// <summary>
        /// Class-scoped tuning for the antic hop of the Savate Kick: Speed is scaled by
        /// HorizontalValue along X in StateStandardAttack's constructor step, and Deceleration
        /// becomes the X and Y acceleration; a zero Deceleration instead pins MaxSpeed to the
        /// starting horizontal speed.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Metalhead - Savate Kick"),
        Description("The horizontal speed + deceleration used during the Savate Kick antic phase.")]
        public Impulse SavateKickAnticHorizontalImpulse { get; set; } = new(10, 0);

        /// <summary>
        /// Initial Z speed of the antic hop; GravityAcceleration then slows it.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Metalhead - Savate Kick"),
        Description("The vertical speed used during the Savate Kick antic phase. Gravity is used for deceleration.")]
        public float SavateKickAnticVerticalSpeed { get; set; } = 200;
        /// <summary>
        /// Applied once, on the tick the attack moves from Antic to Delivery, in the same way as
        /// the antic impulse.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Metalhead - Savate Kick"),
        Description("The horizontal speed + deceleration used when doing a Savate Kick.")]
        public Impulse SavateKickHorizontalImpulse { get; set; } = new(400, 0);

        /// <summary>
        /// Z speed at the start of Delivery; landing is detected once it has dropped to zero or
        /// below while on the ground.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Metalhead - Savate Kick"),
        Description("The vertical speed used when doing a Savate Kick. Gravity is used for deceleration.")]
        public float SavateKickVerticalSpeed { get; set; } = 150;



        /// <summary>
        /// Per-instance landing spot for a diagonal punch; StartHopToExtendedPunch picks this one
        /// or ExtendedPunchTopRight at even odds, and RenderEditor marks both when the object is
        /// selected.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Metalhead - Extended Punch"),
        Description("The top left position on the ground where metalhead would jump to perform the downward punch")]
        public Vector2 ExtendedPunchTopLeft { get; set; } = Vector2.Zero;
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Metalhead - Extended Punch"),
        Description("The top right position on the ground where metalhead would jump to perform the downward punch")]
        public Vector2 ExtendedPunchTopRight { get; set; } = Vector2.Zero;
        /// <summary>
        /// Padding added on both sides of a player's box in X and Z before the punch ray is tested
        /// against it, so a value of 10 widens a 20-wide box to 40.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Metalhead - Extended Punch"),
        Description("The width of the raycast for the downward extended punch")]
        public float ExtendedPunchRadius { get; set; } = 10;

        /// <summary>
        /// Base landing spot for Missile Rain; StartAction adds up to 16 units of random jitter on
        /// each axis.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Metalhead - Missile Rain"),
        Description("Position to jump to to start Missile Rain attack")]
        public Vector2 MissileRainPosition { get; set; } = Vector2.Zero;
        /// <summary>
        /// Bounds passed to ParisMath.GetRandom for the number of missiles in a volley; the max
        /// also sizes the target and shoot-dust FX pools in Init.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Metalhead - Missile Rain"),
        Description("")]
        public int MissileRainCountMin { get; set; } = 5;
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Metalhead - Missile Rain"),
        Description("")]
        public int MissileRainCountMax { get; set; } = 10;
        /// <summary>
        /// Interval between shots, in the units of deltaTime: StateMissileRain resets its countdown
        /// to this after each shot, so 1.0 with deltaTime in seconds fires one missile per second.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Metalhead - Missile Rain"),
        Description("")]
        public float MissileRainFrequency { get; set; } = 1.0f;
        /// <summary>
        /// Reach of the shield damage around Metalhead during Missile Rain; the Y offset is
        /// multiplied by 5 before the comparison, so the reach along Y is a fifth of this.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Metalhead - Missile Rain"),
        Description("")]
        public float MissileShieldRadius { get; set; } = 65;
        /// <summary>
        /// Pooled FX spawned at Metalhead's position when Missile Rain begins; Init pools two
        /// instances of it.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [ActorPath("FX", typeof(FX))]
        [Category("Metalhead - Missile Rain"),
         Description("")]
        public string MissileShieldFXPath { get; set; } = "";
        /// <summary>
        /// Pooled in Init with one slot per possible missile.
        /// </summary>
        public static readonly string MissileTargetFXPath = @"FX\MetalheadMissileTarget";
        /// <summary>
        /// Dust FX spawned at each rain missile's position as it is fired.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [ActorPath("FX", typeof(FX))]
        [Category("Metalhead - Missile Rain"),
        Description("")]
        public string MissileRainShootDustFXPath { get; set; } = "";

        #endregion

        /// <summary>
        /// Attack stats are looked up by name in Init and stay null in editor mode; the diagonal
        /// stats also supply the damage of every raycast punch hit.
        /// </summary>
        private EnemyAttackStats _extendedPunchAttackDiagonal;
        private EnemyAttackStats _extendedPunchAttackHorizontal;
        /// <summary>
        /// Its ProjectileAttack is what ShootProjectileAttack compares against to recognise rain
        /// missiles.
        /// </summary>
        private EnemyAttackStats _missileRainAttack;
        /// <summary>
        /// Swapped in for one rain missile per volley, chosen by _missileRainDudIndex.
        /// </summary>
        private ProjectileAttackStats _missileRainDudProjectileAttack;
        /// <summary>
        /// Damage applied directly to players inside MissileShieldRadius on each Missile Rain tick.
        /// </summary>
        private EnemyAttackStats _missileRainShieldAttack;
        /// <summary>
        /// Action ids passed to StartAction and stored as the hop's next action; Start and End
        /// bound Metalhead's own actions, with End one past MissileRain, i.e. 6.
        /// </summary>
        private enum MetalheadAction
        {
            ExtendedPunch = 4,
            MissileRain = 5,
            Start = ExtendedPunch,
            End = MissileRain + 1
        }
        /// <summary>
        /// State ids, cast to byte for _fsm.ChangeState, IsInState and the network state check.
        /// </summary>
        private enum MetalheadState
        {
            ExtendedPunch = 28,
            MissileRain = 29,
            Custom = 30
        }

        /// <summary>
        /// Grudge reactions may not trigger the super special, but post-grudge reactions may.
        /// </summary>
        public Metalhead()
        {
            CanDoSuperSpecialAttackAsGrudgeReaction = false;
            CanDoSuperSpecialAttackAsPostGrudgeReaction = true;
        }

        /// <summary>
        /// Resolves attack stats and FX pools only outside editor mode; the casts assume AttackList
        /// holds each named entry with these types.
        /// </summary>
        public override void Init()
        {
            base.Init();
            if (!ContextManager.Singleton.EditorMode)
            {
                _standardAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack(@"MetalheadSavateKick");
                _extendedPunchAttackDiagonal = (EnemyAttackStats)AttackList.Singleton.GetAttack(@"MetalheadExtendedPunchDiagonal");
                _extendedPunchAttackHorizontal = (EnemyAttackStats)AttackList.Singleton.GetAttack(@"MetalheadExtendedPunchHorizontal");
                _missileRainAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack(@"MetalheadMissileRain");
                _missileRainDudProjectileAttack = (ProjectileAttackStats)AttackList.Singleton.GetAttack(@"MetalheadMissileRainDudProjectile");
                _missileRainShieldAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack(@"MetalheadShield");

                // Pool sizes follow the most missiles one volley can fire, with one target and one
                // dust FX each.
                GameObjectPoolManager.Singleton.AddPool(MissileTargetFXPath, MissileRainCountMax, true);
                GameObjectPoolManager.Singleton.AddPool(MissileShieldFXPath, 2, true);
                GameObjectPoolManager.Singleton.AddPool(MissileRainShootDustFXPath, MissileRainCountMax, true);
                
            }
        }
        /// <summary>
        /// Registers the two extra attack states after those the base class adds.
        /// </summary>
        protected override void AddStates()
        {
            base.AddStates();
            _fsm.AddState(new FSM.State(StateExtendedPunch));
            _fsm.AddState(new FSM.State(StateMissileRain));
        }

        #region Local
        /// <summary>
        /// Whether the current or next Extended Punch goes diagonally from a corner spot (true) or
        /// horizontally at the target (false); sent over the network as 0 or 1.
        /// </summary>
        private bool _extendedPunchDiagonal = false;
        /// <summary>
        /// True between the PunchBegin and PunchStop animation messages; the diagonal punch
        /// raycasts for hits only while it is set.
        /// </summary>
        private bool _extendedPunchActive = false;

        /// <summary>
        /// Shots left in the current volley; on peers without authority it comes from the
        /// MetalheadMissileRain message.
        /// </summary>
        private int _missileRainCount = 0;
        /// <summary>
        /// Countdown to the dud shot: each rain missile decrements it, and the one that brings it
        /// to exactly 0 becomes the dud.
        /// </summary>
        private int _missileRainDudIndex = 0;
        /// <summary>
        /// Time until the next shot; starts at the length of the current animation when the state
        /// begins.
        /// </summary>
        private float _missileRainTimer = 0;
        //reset missile shower if amount of time takes too long (timer is arbitrary)
        private float _missileRainFailsafeTimer = 0;
        /// <summary>
        /// Shield FX of the current or last volley, kept until its Shielddisappear animation
        /// finishes.
        /// </summary>
        private FX _missileRainShieldFX = null;
        /// <summary>
        /// Rain missiles fired in the current volley, used to wait for them to explode and to
        /// despawn them when the failsafe runs out.
        /// </summary>
        private List<MetalheadMissile> _missiles = new List<MetalheadMissile>();
        #endregion

        /// <summary>
        /// Clears punch, volley, shield and hit-tracking state so Metalhead starts again with no
        /// pending punch, volley or shield reference.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _extendedPunchDiagonal = false;
            _extendedPunchActive = false;
            _missileRainCount = 0;
            _missileRainDudIndex = 0;
            _missileRainTimer = 0;
            _missileRainShieldFX = null;
            _missiles.Clear();
            _punchDamagedCharacters.Clear();
        }

        /// <summary>
        /// After the base tick, releases the shield FX once the disappear animation started by
        /// StateMissileRain's destructor has finished; any other animation on it leaves it in
        /// place.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            if (_missileRainShieldFX != null && _missileRainShieldFX.Animator.Finished && _missileRainShieldFX.Animator.CurrentAnimationName == @"Shielddisappear")
            {
                _missileRainShieldFX.Stop();
                _missileRainShieldFX = null;
            }

        }
        /// <summary>
        /// Subscribes to the two messages sent on entering Extended Punch and Missile Rain.
        /// </summary>
        protected override void AddMessageLinks()
        {
            base.AddMessageLinks();
            LinkMessage((int)GameNetworkMessageType.MetalheadMissileRain);
            LinkMessage((int)GameNetworkMessageType.MetalheadExtendedPunch);
        }
        /// <summary>
        /// Replays the sender's choices on this peer: the volley size for Missile Rain, or the
        /// direction flag for Extended Punch, then enters the matching state.
        /// </summary>
        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);
            switch (messageType)
            {
                case (int)GameNetworkMessageType.MetalheadMissileRain:
                    if (RemoteRole == NetworkRole.Authority)
                    {
                        IntNetworkMessageExtraInfo info = (IntNetworkMessageExtraInfo)param;
                        // Set before ChangeState so the state's constructor, which only rolls a
                        // count when it has authority, keeps this value.
                        _missileRainCount = info.Value;
                        _fsm.ChangeState((byte)MetalheadState.MissileRain);
                    }
                    break;
                case (int)GameNetworkMessageType.MetalheadExtendedPunch:
                    if (RemoteRole == NetworkRole.Authority)
                    {
                        IntNetworkMessageExtraInfo punchInfo = (IntNetworkMessageExtraInfo)param;
                        // 0 decodes as diagonal, matching the encoding in StateExtendedPunch.
                        _extendedPunchDiagonal = punchInfo.Value == 0;
                        _fsm.ChangeState((byte)MetalheadState.ExtendedPunch);
                    }
                    break;
            }
        }
        /// <summary>
        /// These states carry data that only the messages above deliver, so a bare state change is
        /// refused and the message path is the only way in from the network.
        /// </summary>
        public override bool CanNetworkChangeToState(byte newState)
        {
            //cannot network change into messages
            if (newState == (byte)MetalheadState.MissileRain)
            {
                return false;
            }
            if (newState == (byte)MetalheadState.ExtendedPunch)
            {
                return false;
            }
            return base.CanNetworkChangeToState(newState);
        }
        #region Attack Moves
        /// <summary>
        /// Always picks Extended Punch as the special.
        /// </summary>
        protected override void SelectSpecial()
        {
            _specialCurrent = (int)MetalheadAction.ExtendedPunch;
        }
        /// <summary>
        /// The super special is always Missile Rain, started through the hop in StartAction.
        /// </summary>
        protected override void StartSuperSpecial()
        {
            StartAction((byte)MetalheadAction.MissileRain);
        }

        /// <summary>
        /// Only the authority starts actions; other peers follow through messages and state sync.
        /// The current slot is released before any action, including those handed to the base
        /// class.
        /// </summary>
        protected override void StartAction(byte action)
        {
            if (!HasAuthority)
            {
                return;
            }

            ReleaseCurrentSlot();

            switch ((MetalheadAction)action)
            {
                case MetalheadAction.ExtendedPunch:
                    StartHopToExtendedPunch();
                    break;
                case MetalheadAction.MissileRain:
                    // The random vector between -One and One is scaled by 16 to jitter the landing
                    // spot; an offset of (0.5, -0.25) lands 8 units along X and -4 along Y from
                    // MissileRainPosition.
                    StartHop((byte)MetalheadAction.MissileRain, MissileRainPosition + (ParisMath.GetRandom(-Vector2.One, Vector2.One) * 16));
                    break;
                default:
                    base.StartAction(action);
                    break;
            }
        }

        /// <summary>
        /// Chooses the punch direction and hops to its start spot: a diagonal punch lands on one of
        /// the two corner spots at random, a horizontal one on the charge position lined up with
        /// the current target.
        /// </summary>
        protected void StartHopToExtendedPunch()
        {
            // When enraged and repeating the special, the direction alternates instead of being
            // rerolled, so repeats go diagonal, horizontal, diagonal and so on, or the reverse.
            if (!IsEnraged || _specialAttackRepeatCounter == 0)
            {
                _extendedPunchDiagonal = ParisMath.GetRandom() > 0.5;
            }
            else
            {
                _extendedPunchDiagonal = !_extendedPunchDiagonal;
            }
            if (_extendedPunchDiagonal)
            {
                StartHop((byte)MetalheadAction.ExtendedPunch, ParisMath.GetRandom() > 0.5 ? ExtendedPunchTopLeft : ExtendedPunchTopRight);
            }
            else
            {
                // Refreshes the target first so GetChargeAttackPosition lines up with where it is
                // now.
                UpdateTarget();
                StartHop((byte)MetalheadAction.ExtendedPunch, GetChargeAttackPosition(false));
            }
        }
        /// <summary>
        /// Plays the landing impact animation when the hop is stopped before it finished.
        /// </summary>
        protected override void StopHop()
        {
            base.StopHop();
            if (!_hopFinished)
            {
                PlayAnimation(@"Jumpimpact", false, 1);
            }
        }
        /// <summary>
        /// Routes a finished hop into this class's two states; ChangeState happens only with
        /// authority, and other peers enter through the messages the state constructors send. Other
        /// next actions go to the base class.
        /// </summary>
        protected override void OnHopEnd()
        {
            switch (_hopNextAction)
            {
                case (byte)MetalheadAction.ExtendedPunch:
                    if (HasAuthority)
                    {
                        _fsm.ChangeState((byte)MetalheadState.ExtendedPunch);
                    }
                    break;
                case (byte)MetalheadAction.MissileRain:
                    if (HasAuthority)
                    {
                        _fsm.ChangeState((byte)MetalheadState.MissileRain);
                    }
                    break;
                default:
                    base.OnHopEnd();
                    break;
            }
        }
        #endregion
        #region Combat
        //REDUCE INCOMING DAMAGE FROM PLAYERS IN MISSILERAIN STATE
        public override AttackResult ApplyAttack(GameObject2d attacker, int attackBoxIndex, DamageInfo dmg, int vulnerabilityBoxIndex)
        {
            // Only DamageInfoEx hits with a known attacker are considered here; anything else goes
            // to the base.
            if (dmg is DamageInfoEx damageInfo && attacker != null)
            {
                // During Missile Rain, any hit the base would not ignore is handled here instead
                // of by the base path, except the deflected dud projectile.
                if (!ShouldIgnoreAttack(dmg) && _fsm.IsInState((byte)MetalheadState.MissileRain))
                {
                    //IGNORE DUD PROJECTILE DAMAGE
                    if (damageInfo.Attack.Name != @"MetalheadDeflectedDudProjectile")
                    {
                        Rectangle attackBoxHit = GetVulnerabilityBox(vulnerabilityBoxIndex, true);
                        // The result is built, recorded as processed and credited to the attacker,
                        // then passed to BlockIncomingAttack and returned without calling the
                        // base.
                        AttackResultEx attackResult = CreateDefaultAttackResult(attacker, attackBoxIndex, damageInfo, vulnerabilityBoxIndex);
                        AddHitToProcessed(dmg);
                        LastAttacker = attacker;
                        BlockIncomingAttack(damageInfo, attackResult);
                        return attackResult;
                    }
                }
            }
            return base.ApplyAttack(attacker, attackBoxIndex, dmg, vulnerabilityBoxIndex);
        }
        /// <summary>
        /// A deflected dud reports Unaffected in any state before the base processes it; the cast
        /// assumes every result carries a DamageInfoEx.
        /// </summary>
        protected override void ProcessAttackResult(AttackResult attackResult, AttackResultProcessType processType)
        {
            DamageInfoEx damageInfo = (DamageInfoEx)attackResult.DamageInfo;
            if (damageInfo.Attack.Name == @"MetalheadDeflectedDudProjectile")
            {
                attackResult.Result = (int)CalteRia.Damage.AttackResultType.Unaffected;
            }
            base.ProcessAttackResult(attackResult, processType);
        }
        /// <summary>
        /// Players already hit by the current diagonal punch, so a player is hit once per stay on
        /// the ray rather than every tick; cleared in the state's destructor and in Reset.
        /// </summary>
        protected List<Character> _punchDamagedCharacters = new List<Character>();
        #endregion
        #region Misc
        /// <summary>
        /// Draws the punch segment from the PunchStart and PunchEnd anchors in 3D, raised by the
        /// absolute value of start.Y as in RaycastExtendedPunch, then projected to 2D.
        /// </summary>
        public override void RenderDebug()
        {
            base.RenderDebug();
            Animator.TryGetAnchorPointByName(@"PunchStart", out Vector2 start);
            Animator.TryGetAnchorPointByName(@"PunchEnd", out Vector2 end);
            float offsetY = Math.Abs(start.Y);
            Vector3 begin = new Vector3(Position.X + start.X, Position.Y, Position.Z + offsetY);
            Vector3 end2 = new Vector3(Position.X + end.X, Position.Y + end.Y + offsetY, Position.Z + offsetY);
            Renderer.Singleton.DrawLine(ParisMath.To2D(begin), ParisMath.To2D(end2), Color.Aquamarine);
        }
        /// <summary>
        /// In the editor, marks the three per-instance jump spots while the object is selected.
        /// </summary>
        public override void RenderEditor()
        {
            base.RenderEditor();
            if (Selected)
            {
                Renderer.Singleton.DrawDot(ExtendedPunchTopLeft, Color.AntiqueWhite);
                Renderer.Singleton.DrawDot(ExtendedPunchTopRight, Color.AntiqueWhite);
                Renderer.Singleton.DrawDot(MissileRainPosition, Color.NavajoWhite);
            }
        }
        #endregion
        #region Attacking
        /// <summary>
        /// Rain missiles get extra bookkeeping; any other projectile attack goes straight to the
        /// base with its default animation number.
        /// </summary>
        protected override Projectile ShootProjectileAttack(ProjectileAttackStats attack, int animNumber = 0)
        {
            if (attack == _missileRainAttack.ProjectileAttack)
            {
                // With _missileRainDudIndex starting at 2, the first missile takes it to 1 and the
                // second to 0 and becomes the dud; later shots go negative and never match again.
                // A start of 1 makes the first shot the dud.
                _missileRainDudIndex--;
                if (_missileRainDudIndex == 0)
                {
                    attack = _missileRainDudProjectileAttack;
                }
                // The as cast yields null if the spawned projectile is not a MetalheadMissile, in
                // which case no dust is spawned and nothing is tracked.
                MetalheadMissile projectile = base.ShootProjectileAttack(attack, 0) as MetalheadMissile;
                if (projectile != null)
                {
                    GameObjectPoolManager.Singleton.SpawnObject(MissileRainShootDustFXPath, projectile.Position, false, false, true);
                    // Tracked so StateMissileRain can wait for the volley to explode and despawn
                    // it when the failsafe runs out.
                    _missiles.Add(projectile);
                }
                return projectile;
            }
            else
            {
                return base.ShootProjectileAttack(attack);
            }
        }

        /// <summary>
        /// The punch animation marks its active frames with PunchBegin and PunchStop; all other
        /// messages go to the base.
        /// </summary>
        public override void AnimationMessageReceived(AnimatedObject2d animator, string messageName)
        {
            switch (messageName)
            {
                case @"PunchBegin":
                    _extendedPunchActive = true;
                    break;
                case @"PunchStop":
                    _extendedPunchActive = false;
                    break;
                default:
                    base.AnimationMessageReceived(animator, messageName);
                    break;
            }
        }

        /// <summary>
        /// Only the authority handles ground duds: with kill, each active dud not yet dead is
        /// detonated, otherwise each active one is despawned. The base cleanup runs either way.
        /// </summary>
        protected override void CleanupSpawnedObjects(bool kill)
        {
            if (HasAuthority)
            {
                IEnumerable<GameObject2d> groundDuds = Scene2d.Active.GetGameObjectsOfType<MetalheadGroundDud>();
                foreach (GameObject2d groundDud in groundDuds)
                {
                    MetalheadGroundDud dud = (MetalheadGroundDud)groundDud;
                    if (dud != null && dud.Active)
                    {
                        if (kill)
                        {
                            if (!dud.IsDead)
                            {
                                dud.Detonate(false);
                            }
                        }
                        else
                        {
                            dud.Despawn();
                        }
                    }
                }
            }
            base.CleanupSpawnedObjects(kill);
        }

        #endregion
        #region States
        /// <summary>
        /// Deals the diagonal punch's damage by casting a ray along the punch and testing it
        /// against each eligible player. The segment runs from the PunchStart to the PunchEnd
        /// anchor, X mirrored when flipped; both ends rise in Z by the absolute value of start.Y,
        /// and the end also moves in Y by end.Y plus that lift. Example: unflipped at (100, 50, 0)
        /// with start (20, -30) and end (60, 10), the ray runs from (120, 50, 30) to (160, 90, 30).
        /// </summary>
        private void RaycastExtendedPunch()
        {
            Animator.TryGetAnchorPointByName(@"PunchStart", out Vector2 start);
            Animator.TryGetAnchorPointByName(@"PunchEnd", out Vector2 end);
            float offsetY = Math.Abs(start.Y);
            Vector3 begin = new Vector3(Position.X + (HorizontalFlipped ? -start.X : start.X), Position.Y, Position.Z + offsetY);
            Vector3 end2 = new Vector3(Position.X + (HorizontalFlipped ? -end.X : end.X), Position.Y + end.Y + offsetY, Position.Z + offsetY);
            // NormalizedOrZero keeps the direction a unit vector, so the distance from Intersects
            // is in world units and can be compared with the segment length below.
            Ray ray = new Ray(begin, ParisMath.NormalizedOrZero(end2 - begin));
            // Held false while damage is applied and set back to true after the loop.
            _canCurrentlyBeFrozen = false;
            foreach (IPlayer iplayer in Scene2d.Active.Players.Values)
            {
                Player player = (Player)iplayer;
                // Players who are inactive, knocked down or lack reaction authority are skipped
                // and keep any entry in _punchDamagedCharacters.
                if (player.Active && !player.IsInStateKnockdown && player.HasReactionAuthority)
                {
                    
                    Rectangle vulnerabilityBox = player.GetVulnerabilityBox().OffsetExt(player.Position2D);
                    CalteRia.Types.Range verticalRange = player.Get3DVulnerabilityBoxDepth(0);
                    // Builds a 3D box from the player's 2D vulnerability box: X spans its left to
                    // right edge, Y takes the 3D vulnerability depth range, Z runs from the
                    // player's Z up by the box height; X and Z are each padded by
                    // ExtendedPunchRadius.
                    BoundingBox playerVulnerability = new BoundingBox(new Vector3(vulnerabilityBox.Left - ExtendedPunchRadius, verticalRange.Min, player.Position.Z - ExtendedPunchRadius), new Vector3(vulnerabilityBox.Right + ExtendedPunchRadius, verticalRange.Max, vulnerabilityBox.Height + player.Position.Z + ExtendedPunchRadius));
                    float? intersects = ray.Intersects(playerVulnerability);
                    if (intersects != null)
                    {
                        float intersectLength = intersects.Value;
                        // Intersects gives the distance to the box along the unbounded ray, so
                        // only boxes nearer than the end anchor count as hit.
                        if (intersectLength < (end2 - begin).Length())
                        {
                            // Every raycast hit uses the diagonal stats, since only the diagonal
                            // punch reaches this method.
                            DamageInfoEx damageInfo = new DamageInfoEx(this);
                            damageInfo.Setup(_extendedPunchAttackDiagonal);
                            // A player hit earlier stays protected while hurt or armored; once
                            // neither holds, one tick removes the entry and a later tick may hit
                            // again.
                            if (_punchDamagedCharacters.Contains(player))
                            {
                                if (player.IsInStateHurt || player.IsCurrentlyArmored)
                                {
                                    continue;
                                }
                                _punchDamagedCharacters.Remove(player);
                                continue;
                            }
                            // On an accepted hit, a 1x1 overlap at the hit point, with Z
                            // subtracted from Y, places the hit FX, and the player is recorded so
                            // later ticks skip them.
                            if (player.ApplyAttackDirect(Position, damageInfo))
                            {
                                AttackResultEx attackResult = new AttackResultEx(player, damageInfo)
                                {
                                    Result = (int)CalteRia.Damage.AttackResultType.Hit,
                                    Overlap = new Rectangle(
                                        (int)(begin.X + intersectLength * ray.Direction.X),
                                        (int)(begin.Y + intersectLength * ray.Direction.Y - begin.Z),
                                        1,
                                        1)
                                };
                                attackResult.SpawnHitFX();
                                _punchDamagedCharacters.Add(player);
                                continue;
                            }
                            continue;
                        }
                    }
                    // A player no longer on the segment loses their entry, so coming back onto the
                    // ray can be hit again.
                    _punchDamagedCharacters.Remove(player);
                }
            }
            _canCurrentlyBeFrozen = true;
        }
        /// <summary>
        /// Extends the base standard attack into the Savate Kick: a small hop in the antic, a
        /// longer leap when delivery starts, and impact dust on landing.
        /// </summary>
        protected override void StateStandardAttack(FSM.StateStep stateStep, float deltaTime)
        {
            // The attack phase and roamer timer are read before the base step so the Antic to
            // Delivery change made inside it can be spotted, and a timer the base zeroed is put
            // back.
            AttackStates antic = _currentAttackState;
            var timer = _roamer.Timer;
            base.StateStandardAttack(stateStep, deltaTime);
            if (_roamer.Timer == 0)
            {
                _roamer.Timer = timer;
            }
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // The speed vector has only an X part, scaled by HorizontalValue and then by
                    // the impulse speed.
                    Vector2 speed = Vector2.UnitX * HorizontalValue;
                    BodyComponent.Displacement.Speed = new Vector3(speed * SavateKickAnticHorizontalImpulse.Speed, SavateKickAnticVerticalSpeed);
                    // With no deceleration, MaxSpeed is pinned to the starting horizontal speed;
                    // otherwise only Z is capped, at GravityMaxSpeed. X and Y acceleration take
                    // the deceleration and Z takes gravity.
                    if (SavateKickAnticHorizontalImpulse.Deceleration == 0)
                    {
                        BodyComponent.Displacement.MaxSpeed = new Vector3(BodyComponent.Displacement.Speed.ToVector2(), GravityMaxSpeed);
                    }
                    else
                    {
                        BodyComponent.Displacement.MaxSpeed = Vector3.UnitZ * GravityMaxSpeed;
                    }
                    BodyComponent.Displacement.Acceleration = new Vector3(SavateKickAnticHorizontalImpulse.Deceleration, SavateKickAnticHorizontalImpulse.Deceleration, GravityAcceleration);
                    // Jump dust from the shared environmental FX pool, 0.1 lower on Y than
                    // Metalhead and facing the same way.
                    FX dust = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(Position.X, Position.Y - 0.1f, Position.Z), false, false, true);
                    dust.PlayAnimation(@"DustJump", false, 1);
                    dust.HorizontalFlipped = HorizontalFlipped;
                    // Null means the landing has not happened yet; the Tick step sets it once.
                    _attackLoopTimer = null;
                    break;
                case FSM.StateStep.Tick:
                    // True only on the tick where the base step moved the attack from Antic to
                    // Delivery, so the kick impulse is applied once.
                    if (antic == AttackStates.Antic && _currentAttackState == AttackStates.Delivery)
                    {
                        Vector2 kickSpeed = Vector2.UnitX * HorizontalValue;
                        BodyComponent.Displacement.Speed = new Vector3(kickSpeed * SavateKickHorizontalImpulse.Speed, SavateKickVerticalSpeed);
                        if (SavateKickHorizontalImpulse.Deceleration == 0)
                        {
                            BodyComponent.Displacement.MaxSpeed = new Vector3(BodyComponent.Displacement.Speed.ToVector2(), GravityMaxSpeed);
                        }
                        else
                        {
                            BodyComponent.Displacement.MaxSpeed = Vector3.UnitZ * GravityMaxSpeed;
                        }
                        BodyComponent.Displacement.Acceleration = new Vector3(SavateKickHorizontalImpulse.Deceleration, SavateKickHorizontalImpulse.Deceleration, GravityAcceleration);
                    }
                    // Landing is being on the ground in Delivery with Z speed no longer rising;
                    // the null check makes the impact dust and loop timer start happen once per
                    // attack.
                    if (IsOnGround && _currentAttackState == AttackStates.Delivery && (BodyComponent.Displacement.Speed.Z <= 0) && _attackLoopTimer == null)
                    {
                        _attackLoopTimer = 0;
                        BodyComponent.Displacement.MaxSpeed = Vector3.UnitZ * GravityMaxSpeed;
                        FX groundImpact = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(Position.X, Position.Y - 0.1f, Position.Z), false, false, true);
                        groundImpact.PlayAnimation(@"DustImpactGround", false, 1);
                        groundImpact.HorizontalFlipped = HorizontalFlipped;
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Swaps Jumpup for Jumpdown once Z speed turns negative, at the top of the hop.
        /// </summary>
        protected override void StateHop(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateHop(stateStep, deltaTime);
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    break;
                case FSM.StateStep.Tick:
                    if (Animator.CurrentAnimationName == @"Jumpup")
                    {
                        if (BodyComponent.Displacement.Speed.Z < 0)
                        {
                            PlayAnimation(@"Jumpdown", false, 1);
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs the Extended Punch: the constructor picks stats for the chosen direction and, with
        /// authority, broadcasts it; the tick raycasts only for a diagonal punch with damage
        /// authority while the punch frames are active; the destructor stops the action and forgets
        /// who was hit. BaseStateAttack runs after each step.
        /// </summary>
        protected void StateExtendedPunch(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    UpdateTarget();
                    if (_extendedPunchDiagonal)
                    {
                        CurrentEnemyAttack = _extendedPunchAttackDiagonal;
                    }
                    else
                    {
                        CurrentEnemyAttack = _extendedPunchAttackHorizontal;
                    }
                    if (HasAuthority)
                    {
                        // Sent as 0 for diagonal and 1 for horizontal, as decoded in
                        // ProcessMessage.
                        SendMessage(this, (int)GameNetworkMessageType.MetalheadExtendedPunch, new IntNetworkMessageExtraInfo(_extendedPunchDiagonal ? 0 : 1));
                    }
                    // Cleared on entry so a flag left set cannot start the raycast before
                    // PunchBegin.
                    _extendedPunchActive = false;
                    break;
                case FSM.StateStep.Tick:
                    if (HasDamageAuthority && _extendedPunchDiagonal && _extendedPunchActive)
                    {
                        RaycastExtendedPunch();
                    }
                    break;
                case FSM.StateStep.Destructor:
                    _extendedPunchActive = false;
                    StopAction();
                    _punchDamagedCharacters.Clear();
                    break;
            }
            BaseStateAttack(stateStep, deltaTime);
        }
        /// <summary>
        /// Runs a Missile Rain volley: a timer plays the shoot animation once per missile, a
        /// failsafe ends a volley that lasts too long, and the state returns to roaming once no
        /// non-dud missile is still active. Throughout, players inside the shield radius take
        /// damage, and Metalhead cannot be pushed back or moved by client attacks.
        /// </summary>
        protected void StateMissileRain(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    if (HasAuthority)
                    {
                        // Only the authority rolls the volley size and dud slot; other peers get
                        // the size from the message.
                        _missileRainCount = ParisMath.GetRandom(MissileRainCountMin, MissileRainCountMax);
                        //SHOOT DUD EARLY ON
                        _missileRainDudIndex = ParisMath.GetRandom(1, 2);
                        SendMessage(this, (int)GameNetworkMessageType.MetalheadMissileRain, new IntNetworkMessageExtraInfo(_missileRainCount));
                    }
                    CurrentEnemyAttack = _missileRainAttack;
                    // The first shot waits for the current animation to finish; later shots wait
                    // MissileRainFrequency each.
                    _missileRainTimer = Animator.CurrentAnimationDuration;
                    // Reset on every entry and counted down by deltaTime in the Tick step.
                    _missileRainFailsafeTimer = 18;
                    // A shield left from an earlier volley, for example still playing its
                    // disappear animation, is stopped before the reference is replaced.
                    if (_missileRainShieldFX != null)
                    {
                        _missileRainShieldFX.Stop();
                        _missileRainShieldFX = null;
                    }
                    // Spawned 0.01 above Metalhead's Y.
                    _missileRainShieldFX = (FX)GameObjectPoolManager.Singleton.SpawnObject(MissileShieldFXPath, this.Position.WithY(Position.Y + 0.01f), false, false, true);
                    // Pushback and client-attack movement are switched off for the volley and back
                    // on in the destructor.
                    _pushback.CanBePushedBack = false;
                    _pushback.CanPushbackBeMirrored = false;
                    CanBeMovedByClientAttack = false;
                    break;
                case FSM.StateStep.Tick:
                    // After each shoot animation, the attack's loop animation plays until the next
                    // shot.
                    if (Animator.Finished && Animator.CurrentAnimationName == @"Missilerainshoot")
                    {
                        PlayAnimation(CurrentEnemyAttack.AnimLoop);
                    }
                    _missileRainFailsafeTimer -= deltaTime;
                    // When the failsafe runs out with authority, tracked missiles are despawned
                    // and both counters zeroed, so the branch below finds no shots left and an
                    // empty list, and returns to roaming.
                    if (_missileRainFailsafeTimer <= 0 && HasAuthority)
                    {
                        foreach (MetalheadMissile missile in _missiles)
                        {
                            missile.Despawn();
                        }
                        _missiles.Clear();
                        _missileRainCount = 0;
                        _missileRainTimer = 0;
                    }

                    _missileRainTimer -= deltaTime;
                    // Example: with 5 shots and a frequency of 1, the first fires when the opening
                    // animation ends and each of the rest one time unit later, until the count
                    // reaches 0.
                    if (_missileRainTimer <= 0 && _missileRainCount > 0)
                    {
                        PlayAnimation(@"Missilerainshoot");
                        _missileRainCount--;
                        _missileRainTimer = MissileRainFrequency;
                    }
                    else if (HasAuthority && _missileRainCount <= 0)
                    {
                        // Only active non-dud missiles keep the state running; a dud still active
                        // does not block the return to roaming.
                        bool allExploded = true;
                        foreach (MetalheadMissile missile in _missiles)
                        {
                            if(missile != null && missile.Active && !missile.IsDud)
                            {
                                allExploded = false;
                            }
                        }
                        if (allExploded)
                        {
                            // Leaving the state runs the destructor below, which restores pushback
                            // and starts the shield's disappear animation.
                            ChangePattern(BossHenchmanPattern.Roam);
                            _fsm.ChangeState((byte)BossHenchmanState.Roaming);
                        }
                    }
                    if(HasDamageAuthority)
                    {
                        _canCurrentlyBeFrozen = false;
                        foreach (IPlayer iplayer in Scene2d.Active.Players.Values)
                        {
                            Player player = (Player)iplayer;
                            // Players who are knocked out, knocked down or not under this peer's
                            // authority are skipped.
                            if (!player.IsKO && !player.IsInStateKnockdown && player.HasAuthority)
                            {
                                //RANGE CHECK
                                Vector3 dist = player.Position - Position;
                                //FLATTEN Y
                                dist.Y *= 5;
                                // Example with the default radius 65: a player 10 away along Y
                                // alone counts as 50 and is hit, while one 14 away counts as 70
                                // and is not.
                                if (dist.LengthSquared() < MissileShieldRadius * MissileShieldRadius)
                                {
                                    // Applied on every tick the player stays inside; no record of
                                    // earlier hits is kept here.
                                    DamageInfoEx damageInfo = new DamageInfoEx(this);
                                    damageInfo.Setup(_missileRainShieldAttack);
                                    player.ApplyAttackDirect(Position, damageInfo);
                                }
                            }
                        }
                        _canCurrentlyBeFrozen = true;
                    }
                    break;
                case FSM.StateStep.Destructor:
                    // Restores what the constructor switched off, forgets the volley's missiles
                    // and starts the shield's disappear animation, which Tick waits on before
                    // stopping the FX.
                    _pushback.CanBePushedBack = true;
                    _pushback.CanPushbackBeMirrored = true;
                    CanBeMovedByClientAttack = true;
                    _missiles.Clear();
                    _missileRainShieldFX.PlayAnimation(@"Shielddisappear");
                    StopAction();
                    break;
            }
            BaseStateAttack(stateStep, deltaTime);
        }

        #endregion
    }
}
