/*
 * Drives a mini-boss enemy that alternates between roaming with timed missile volleys and a
 * first-person sequence. In that sequence the stage fades to black, a helmet HUD and a fist sprite
 * are drawn over the camera, and summoned waves fight the players. The first-person part is a
 * chain of FSM states: an intro jump and fade-out, a fade-in with a first summon wave, the attack
 * loop, a hurt or timeout fade-out, an outro fall and recovery, and an optional vulnerable window.
 * Summoning, punch targeting, hurt and timeout checks and the vulnerable countdown run only where
 * HasAuthority is true, while fade and animation steps advance on every machine. Punch attack
 * boxes are appended after the base boxes, so the fist can hit players while the body's own
 * collision is turned off.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Game.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.Types;
using Paris.Game.Data;
using Paris.Game.Effects;
using Paris.Game.System;
using Paris.System.FSM;
using Paris.System.Helper;
using Paris.System.Input;
using Paris.System.Utilities;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Math = System.Math;

namespace Paris.Game.Actor
{
    /// <summary>
    /// Chrome Dome is a mini-boss which can trasform into first person point of view attacking through this view and come back to normal view.
    /// </summary>
    public class ChromeDome : BossHenchman
    {
        /// <summary>
        /// Action IDs with explicit values, cast to byte and passed through StartAction next to
        /// BossHenchmanAction values. SelectSpecial always picks MissileLaunch and
        /// StartSuperSpecial always picks FistPersonAttack.
        /// </summary>
        private enum ChromeDomeAction
        {
            HandFire = 4,
            MissileLaunch = 5,
            FistPersonAttack = 6
        }
        /// <summary>
        /// FSM state IDs for the first-person sequence, numbered on from 28 and cast to byte like
        /// the EnemyState and BossHenchmanState IDs they share the FSM with. AddStates registers a
        /// handler for each of them in this same order.
        /// </summary>
        private enum ChromeDomeState
        {
            FirstPersonAttackIntro = 28,
            FirstPersonAttackIntroFadeOut,
            FirstPersonAttackFadeIn,
            FirstPersonAttack,
            FirstPersonAttackHurt,
            FirstPersonAttackFadeOut,
            FirstPersonAttackFadeOutTimeOut,
            FirstPersonAttackOutroFadeIn,
            FirstPersonAttackOutro,
            FirstPersonAttackRecovery,
            FirstPersonAttackVulnerable
        }

        /// <summary>
        /// Number of missiles in one volley. StateRoaming fires one per MissileLaunchDelay until
        /// this count is reached, and Init sizes the missile target FX pool at twice this value,
        /// which is 4 with the default of 2.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CHROMEDOME_MISSILE)]
        [Description("")]
        public int MissileLaunchCount
        { get; set; } = 2;

        /// <summary>
        /// StartAction arms the first missile with this same delay, so with the defaults the two
        /// missiles leave 0.5 s and 1.0 s after the action starts.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CHROMEDOME_MISSILE)]
        [Description("Time between each individual Missile Launch.")]
        public float MissileLaunchDelay
        { get; set; } = 0.5f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CHROMEDOME_MISSILE)]
        [Description("Hits Chrome Dome must take before doing a Missile Launch")]
        public int MissileLaunchHitCount
        { get; set; } = 4;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Sound")]
        [Description("Sound to be played during missile launch.")]
        public SoundID MissileLaunchSound
        { get; set; } = new SoundID();

        /// <summary>
        /// Pool path of the dust effect spawned at each missile's position when it is shot; Init
        /// pools 5 of them.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [ActorPath("FX", typeof(CalteRia.Effects.FX))]
        [Category(CATEGORY_CHROMEDOME_MISSILE)]
        [Description("")]
        public string MissileLaunchShootDustFXPath { get; set; } = "FX\\MissileShootDust";

        /// <summary>
        /// Z speed given to the barrel when it is thrown in during the first-person attack, used
        /// together with the global gravity acceleration and maximum speed.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CHROMEDOME_FPA)]
        [Description("")]
        public float BarrelInitialFallSpeed
        { get; set; }

        /// <summary>
        /// Instance-scope world position where the barrel spawns, set per placed boss rather than
        /// per class.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category(CATEGORY_CHROMEDOME_FPA_INSTANCE)]
        [Description("")]
        public Vector3 BarrelSpawnPosition
        { get; set; }

        /// <summary>
        /// Seconds the first-person attack lasts before it times out into the exit that gives no
        /// vulnerable window. A value of zero or below disables the countdown entirely.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CHROMEDOME_FPA)]
        [Description("")]
        public float FirstPersonAttackMaxDuration
        { get; set; } = 10f;

        /// <summary>
        /// Seconds for the fist to slide up from below the HUD into its ready pose. Zero or below
        /// makes progress 1 at once, so the slide completes on its first tick.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CHROMEDOME_FPA)]
        [Description("")]
        public float FirstPersonPunchOffsetTranslationToVisibleDuration
        { get; set; } = 0.3f;

        /// <summary>
        /// Seconds for the fist to travel from its ready pose to the target offset; zero or below
        /// snaps it there on the first tick.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CHROMEDOME_FPA)]
        [Description("")]
        public float FirstPersonPunchOffsetTranslationToPunchDuration
        { get; set; } = 0.3f;

        /// <summary>
        /// Fade-to-black length used both when entering the first-person view and when leaving it
        /// after a hurt or a timeout.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CHROMEDOME_FPA)]
        [Description("")]
        public float FadeOutDuration
        { get; set; } = 0.25f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CHROMEDOME_FPA)]
        [Description("")]
        public float FadeInDuration
        { get; set; } = 0.25f;

        /// <summary>
        /// Named render priority shared by the fist, HUD and overlay. Reset resolves it into
        /// _firstPersonHUDRenderPriority, so a change only takes effect at the next Reset.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CHROMEDOME_FPA)]
        [Description("")]
        public RenderPriorityID FirstPersonHUDRenderPriority
        { get; set; } = new RenderPriorityID("FakeHUD");

        /// <summary>
        /// Group whose instance is spawned for each wave of summons. When the group does not
        /// resolve, Init makes no pool for it and SummonEnemies spawns nothing.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance - Boss - Summons")]
        [Description("")]
        public GroupID SpawnGroup
        { get; set; } = new GroupID();

        /// <summary>
        /// Camera shake strength on X and Y applied, along with FirstPersonHurtShakeDuration, when
        /// the first-person attack enters its hurt state.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CHROMEDOME_FPA)]
        [Description("")]
        public Vector2 FirstPersonHurtShakeIntensity
        { get; set; } = new Vector2(4f, 4f);

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CHROMEDOME_FPA)]
        [Description("")]
        public float FirstPersonHurtShakeDuration
        { get; set; } = 0.4f;

        /// <summary>
        /// Seconds the boss stays vulnerable after a recovery that did not come from a timeout. The
        /// timer counts down in both the Vulnerable and the Hurt states.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CHROMEDOME_FPA)]
        [Description("")]
        public float VulnerableDuration
        { get; set; } = 3f;

        /// <summary>
        /// Number of summon waves, counting the one from the fade-in, after which a barrel is
        /// dropped. With the default of 3, the fade-in wave plus two refills bring the barrel in.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CHROMEDOME_FPA)]
        [Description("")]
        public int SummonedWavesForBarrelToSpawn
        { get; set; } = 3;

        /// <summary>
        /// Played once on entering FirstPersonAttackHurt, together with the hurt tint flash and the
        /// camera shake.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Sound")]
        [Description("")]
        public SoundID FirstPersonHurtSound
        { get; set; } = new SoundID("ChromeDome_FPHit");

        /// <summary>
        /// Grudge reactions are reported as unavailable for this boss; StartGrudgeReaction is still
        /// overridden further down to start a charge.
        /// </summary>
        protected override bool IsGrudgeReactionAvailable => false;

        /// <summary>
        /// Draws the equipment in front of the body while the boss lies down after the first-person
        /// outro. That covers the outro, recovery and vulnerable states, and GetUp only while
        /// IsVulnerable holds, because &amp;&amp; binds tighter than || and qualifies only the last
        /// test.
        /// </summary>
        protected override bool EquipmentRenderInFront
        {
            get
            {
                return _fsm.IsInState((byte)ChromeDomeState.FirstPersonAttackOutro)
                     || _fsm.IsInState((byte)ChromeDomeState.FirstPersonAttackRecovery)
                     || _fsm.IsInState((byte)ChromeDomeState.FirstPersonAttackVulnerable)
                     || _fsm.IsInState((byte)EnemyState.GetUp) && IsVulnerable;
            }
        }

        protected override ShieldSetupType ShieldSetup => ShieldSetupType.WeakSpots;

        /// <summary>
        /// Both paths are pooled in Init: the target FX at twice MissileLaunchCount and the barrel
        /// with 2 instances.
        /// </summary>
        public static readonly string MissileTargetFXPath = "FX\\MetalheadMissileTarget";
        public static readonly string BarrelPath = "Enemy\\Boss\\ChromeDomeBarrel";

        protected const string CATEGORY_CHROMEDOME_MISSILE = "ChromeDome - Missile Launch";
        protected const string CATEGORY_CHROMEDOME_FPA = "ChromeDome - First Person Attack";
        protected const string CATEGORY_CHROMEDOME_FPA_INSTANCE = "Instance - ChromeDome - First Person Attack";

        /// <summary>
        /// Countdown to the next missile of a volley. Above zero means a missile is pending and
        /// authoritative roaming ticks decrement it; zero means no volley is running.
        /// </summary>
        private float _missileLaunchDelayTimer;
        /// <summary>
        /// Both stats are looked up by attack name in Init and stay null in editor mode.
        /// </summary>
        private EnemyAttackStats _missileLaunchAttack;
        private EnemyAttackStats _firstPersonPunch;

        /// <summary>
        /// Missiles fired so far in the current volley; StartSpecial and the last missile of a
        /// volley reset it to zero.
        /// </summary>
        private int _missileLaunchCount;

        /// <summary>
        /// Holds back normal attacks while a volley is underway. The added term fails only when all
        /// three hold at once: at least one missile has been fired, the pattern is SpecialAttack,
        /// and the boss is roaming.
        /// </summary>
        protected override bool IsReadyToAttack => base.IsReadyToAttack
            && (_missileLaunchCount <= 0
            || _currentPattern != BossHenchmanPattern.SpecialAttack
            || !IsInRoamingState);

        /// <summary>
        /// Offset that every punch starts from, relative to the camera-based HUD origin. It is also
        /// the target left in place when no player qualifies for a punch.
        /// </summary>
        private readonly Vector2 FirstPersonPunchBaseOffset = new Vector2(275f, 0f);

        /// <summary>
        /// The two phases of a punch's movement. First the fist slides into view with its animation
        /// paused, then it travels to the target while the animation plays. With both false, the
        /// fist holds still until its animation finishes.
        /// </summary>
        private bool _isInFirstPersonPunchTranslationToVisible;
        private bool _isInFirstPersonPunchTranslationToPunch;

        /// <summary>
        /// Screen-space overlays drawn only during the first-person view. Init creates them in
        /// every mode because Reset, Tick, Render and the attack box methods use them without null
        /// checks.
        /// </summary>
        private AnimatedObject2d _firstPersonPunchAnimator;
        private AnimatedObject2d _firstPersonHUDAnimator;
        private AnimatedObject2d _firstPersonHUDOverlayAnimator;

        private float _firstPersonHUDRenderPriority;

        /// <summary>
        /// HUD offset computed on each FirstPersonAttack tick from where the camera sits around the
        /// pacing area. The current value is set straight to the desired one, so the two match
        /// after every such tick.
        /// </summary>
        private Vector2 _desiredFirstPersonHUDOffset;
        private Vector2 _currentFirstPersonHUDOffset;

        /// <summary>
        /// Seconds left in the vulnerable window. On the authority, IsVulnerable is simply whether
        /// this is above zero.
        /// </summary>
        private float _vulnerableTimer;

        /// <summary>
        /// End point of the slide-in phase, which becomes the start point of the punch travel.
        /// </summary>
        private Vector2 _firstPersonPunchIntermediateOffset;
        /// <summary>
        /// Target of the punch travel, taken from the fist message; the HUD's current Y offset is
        /// added on every tick.
        /// </summary>
        private Vector2 _firstPersonPunchDesiredOffset;
        /// <summary>
        /// Offset that Render adds to the camera position when drawing the fist.
        /// </summary>
        private Vector2 _firstPersonPunchOffset;
        /// <summary>
        /// Elapsed time shared by both punch phases, zeroed when each phase starts.
        /// </summary>
        private float _firstPersonPunchOffsetTimer;

        /// <summary>
        /// Set by the timeout fade-out and cleared on entering FirstPersonAttack. Recovery reads it
        /// to choose between getting up at once and opening a vulnerable window.
        /// </summary>
        private bool _wasTimeOut;

        /// <summary>
        /// Waves summoned since the last barrel; reset in Intro, in Reset and each time a barrel
        /// spawns.
        /// </summary>
        private int _summonedWavesForBarrel;
        /// <summary>
        /// Barrel currently in play, at most one at a time. It is cleared when it goes inactive
        /// during the attack and in CleanupSpawnedObjects.
        /// </summary>
        private Breakable _summonedBarrel;

        /// <summary>
        /// Summoned enemies seen in the tossed state during the current attack, each listed once.
        /// The FirstPersonAttack destructor and Reset clear the list.
        /// </summary>
        private List<Enemy> _tossedEnemies = new List<Enemy>();

        /// <summary>
        /// Vulnerability as last read from a packet; only peers without authority use it.
        /// </summary>
        private bool _replicatedIsVulnerable;

        /// <summary>
        /// The authority derives vulnerability from its own timer, while other peers rely on the
        /// packet flag, so they only see a change after the next packet arrives.
        /// </summary>
        private bool IsVulnerable
        {
            get
            {
                if (!HasAuthority)
                { return _replicatedIsVulnerable; }
                else
                { return _vulnerableTimer > 0f; }
            }
        }

        /// <summary>
        /// Roaming lasts 2 s in both normal and enraged modes, the special attack is not repeated,
        /// and special actions get a per-difficulty cooldown of 3, 2 and 2.
        /// </summary>
        public ChromeDome()
        {
            RoamMaxDurationNormal = 2f;
            RoamMaxDurationEnraged = 2f;

            SpecialAttackRepeatCountNormal = 0;
            SpecialAttackRepeatCountEnraged = 0;

            SpecialActionRepeatCooldown = new DifficultyFloat(3f, 2f, 2f);

            CanDoSuperSpecialAttackAsGrudgeReaction = false;
        }

        public override void Init()
        {
            base.Init();

            // Attack lookups and pools are skipped in editor mode, which leaves _standardAttack
            // and the two missile and punch stats unset there.
            if (!ContextManager.Singleton.EditorMode)
            {
                _standardAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("ChromeDomeHandFire");
                _missileLaunchAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("ChromeDomeMissileLaunch");
                _firstPersonPunch = (EnemyAttackStats)AttackList.Singleton.GetAttack("ChromeDomeFirstPersonPunch");

                GameObjectPoolManager.Singleton.AddPool(MissileTargetFXPath, MissileLaunchCount * 2, true);
                GameObjectPoolManager.Singleton.AddPool(MissileLaunchShootDustFXPath, 5, true);
                GameObjectPoolManager.Singleton.AddPool(BarrelPath, 2, true);

                // The group pool holds two instances and is added only when the group resolves.
                GameObjectGroup group = SpawnGroup.GetGroup();
                if (group != null)
                { GameObjectPoolManager.Singleton.AddInstancedGroupPool(SpawnGroup, 2); }
            }

            // The HUD and the overlay load the same POV animation set; they are told apart later
            // by the "Helmet" and "Ui" animation names.
            _firstPersonPunchAnimator = new AnimatedObject2d();
            _firstPersonPunchAnimator.AnimationSetPath = "2d\\Animations\\Bosses\\ChromeDome\\ChromeDome";
            _firstPersonPunchAnimator.Init();

            _firstPersonHUDAnimator = new AnimatedObject2d();
            _firstPersonHUDAnimator.AnimationSetPath = "2d\\Animations\\Bosses\\ChromeDome\\POV\\POV";
            _firstPersonHUDAnimator.Init();

            _firstPersonHUDOverlayAnimator = new AnimatedObject2d();
            _firstPersonHUDOverlayAnimator.AnimationSetPath = "2d\\Animations\\Bosses\\ChromeDome\\POV\\POV";
            _firstPersonHUDOverlayAnimator.Init();
        }

        public override void Uninit()
        {
            // The null-conditional calls allow Uninit to run even if the overlays were never
            // created.
            _firstPersonPunchAnimator?.Uninit();
            _firstPersonHUDAnimator?.Uninit();
            _firstPersonHUDOverlayAnimator?.Uninit();

            base.Uninit();
        }

        protected override void AddStates()
        {
            base.AddStates();

            // One handler for each ChromeDomeState value, in enum order.
            _fsm.AddState(new FSM.State(StateFirstPersonAttackIntro));
            _fsm.AddState(new FSM.State(StateFirstPersonAttackIntroFadeOut));
            _fsm.AddState(new FSM.State(StateFirstPersonAttackFadeIn));
            _fsm.AddState(new FSM.State(StateFirstPersonAttack));
            _fsm.AddState(new FSM.State(StateFirstPersonAttackHurt));
            _fsm.AddState(new FSM.State(StateFirstPersonAttackFadeOut));
            _fsm.AddState(new FSM.State(StateFirstPersonAttackFadeOutTimeOut));
            _fsm.AddState(new FSM.State(StateFirstPersonAttackOutroFadeIn));
            _fsm.AddState(new FSM.State(StateFirstPersonAttackOutro));
            _fsm.AddState(new FSM.State(StateFirstPersonAttackRecovery));
            _fsm.AddState(new FSM.State(StateFirstPersonAttackVulnerable));
        }

        protected override void AddMessageLinks()
        {
            base.AddMessageLinks();

            // These are the two messages that ProcessMessage handles below. This actor sends both
            // to itself: the punch from the attack loop, and the get-up message from recovery,
            // vulnerable and hurt.
            LinkMessage((int)GameNetworkMessageType.ChromeDomeFPSPunch);
            LinkMessage((int)GameNetworkMessageType.ChromeDomeGetUp);
        }

        /// <summary>
        /// Refuses replicated jumps into the six states that each machine reaches on its own from
        /// fade state or animation progress. Intro, Hurt, both fade-outs and Vulnerable can still
        /// arrive over the network, subject to the base rule.
        /// </summary>
        public override bool CanNetworkChangeToState(byte newState)
        {
            if (newState == (byte)ChromeDomeState.FirstPersonAttackIntroFadeOut
               || newState == (byte)ChromeDomeState.FirstPersonAttackFadeIn
               || newState == (byte)ChromeDomeState.FirstPersonAttack
               || newState == (byte)ChromeDomeState.FirstPersonAttackOutroFadeIn
               || newState == (byte)ChromeDomeState.FirstPersonAttackOutro
               || newState == (byte)ChromeDomeState.FirstPersonAttackRecovery)
            { return false; }

            return base.CanNetworkChangeToState(newState);
        }

        public override void Reset()
        {
            base.Reset();

            // Clears any pending volley, vulnerability, timeout flag and barrel counter so a
            // reused boss starts from roaming values.
            _missileLaunchDelayTimer = 0f;
            IsEquipmentVulnerable = false;

            _vulnerableTimer = 0f;
            _wasTimeOut = false;
            _summonedWavesForBarrel = 0;

            _replicatedIsVulnerable = false;

            _isInFirstPersonPunchTranslationToVisible = false;
            _isInFirstPersonPunchTranslationToPunch = false;
            // Each overlay is reset and stopped, which leaves them in their initial state until
            // FadeIn selects their animations.
            _firstPersonPunchAnimator.Reset();
            _firstPersonPunchAnimator.Stop();
            _firstPersonHUDAnimator.Reset();
            _firstPersonHUDAnimator.Stop();
            _firstPersonHUDOverlayAnimator.Reset();
            _firstPersonHUDOverlayAnimator.Stop();
            // Converts the named HUD priority into the float used by every overlay Render call.
            _firstPersonHUDRenderPriority = Renderer.Singleton.PriorityManager.GetRenderPriority(FirstPersonHUDRenderPriority.ID);

            _tossedEnemies.Clear();

            if (!GameContextManager.Singleton.EditorMode)
            {
                // cache established summons on stage
                GameObjectGroup group = SpawnGroup.GetGroup();
                // Group members already placed in the scene are deactivated, marked with this boss
                // as creator and added to _activeSummons. From then on, the refill check and the
                // tossed-enemy scan in FirstPersonAttack treat them like summoned ones.
                if (group != null)
                {
                    foreach (var kvp in group.Members)
                    {
                        GameObject2d member = Scene2d.Active.Registry.Resolve(kvp.Key);
                        if (member != null)
                        {
                            member.StartActive = false;
                            member.Active = false;

                            member.Creator = this;

                            _activeSummons.Add(member);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The overlays advance on every tick after the base, in every state, including while
        /// hidden or stopped.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            _firstPersonPunchAnimator.Tick(deltaTime);
            _firstPersonHUDAnimator.Tick(deltaTime);
            _firstPersonHUDOverlayAnimator.Tick(deltaTime);
        }

        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);

            switch (messageType)
            {
                // We send our fpunch attack and information from logic thread to render thread
                case (int)GameNetworkMessageType.ChromeDomeFPSPunch:
                    // Starts a punch on this machine. It stores the target, copies the flip, parks
                    // the fist at the base offset, replays its animation paused and enters the
                    // slide-in phase with the timer at zero. The attack itself begins only when
                    // the slide-in completes in FirstPersonAttack.
                    ChromeDomeFPSPunchExtraInfo punchInfo = (ChromeDomeFPSPunchExtraInfo)param;
                    _firstPersonPunchDesiredOffset = punchInfo.Value;
                    _firstPersonPunchAnimator.HorizontalFlipped = punchInfo.HorizontalFlip;

                    _firstPersonPunchOffset = FirstPersonPunchBaseOffset;
                    _firstPersonPunchAnimator.Visible = true;
                    _firstPersonPunchAnimator.Replay();
                    _firstPersonPunchAnimator.Paused = true;
                    _isInFirstPersonPunchTranslationToVisible = true;
                    _firstPersonPunchOffsetTimer = 0f;
                    break;
                case (int)GameNetworkMessageType.ChromeDomeGetUp:
                    // Getting up from the first-person sequence goes straight to Roaming rather
                    // than through the GetUp state.
                    _fsm.ChangeState((byte)BossHenchmanState.Roaming);
                    break;
            }
        }

        /// <summary>
        /// Punch boxes are counted after the base boxes and only while the fist is visible. For
        /// example, 2 base boxes and 4 punch boxes give 6, so index 3 refers to punch box 1.
        /// </summary>
        public override int GetAttackBoxCount()
        {
            int count = base.GetAttackBoxCount();
            if (_firstPersonPunchAnimator.Visible)
            { count += _firstPersonPunchAnimator.GetAttackBoxCount(); }
            return count;
        }

        public override Rectangle GetAttackBox(int index, bool global = true)
        {
            // Indices below the base count go to the base; the rest are shifted down by that count
            // into the fist's own boxes.
            if (index < base.GetAttackBoxCount())
            { return base.GetAttackBox(index, global); }
            else
            {
                if (_firstPersonPunchAnimator.Visible)
                {
                    if (global)
                    {
                        // Converts the fist's local box into world space. It also moves this
                        // actor's Y as a side effect. For a local box with X 5, Y 10 and height
                        // 30, and a fist at (200, 100): X becomes 202, punchHeight is 141,
                        // Position Y is set to 151, and the box Y becomes 10 + 141 - 30 = 121.
                        Rectangle result = _firstPersonPunchAnimator.GetAttackBox(index - base.GetAttackBoxCount(), false);
                        result.X += (int)_firstPersonPunchAnimator.Position2D.X - 3;
                        int punchHeight = (int)_firstPersonPunchAnimator.Position2D.Y + 41;
                        Position = ParisMath.WithY(Position, result.Y + punchHeight);
                        result.Y += punchHeight - result.Height;
                        return result;
                    }
                    else
                        return _firstPersonPunchAnimator.GetAttackBox(index - base.GetAttackBoxCount(), global);
                }
                else
                { return Rectangle.Empty; }
            }
        }

        public override string GetAttackBoxName(int index)
        {
            if (index < base.GetAttackBoxCount())
            { return base.GetAttackBoxName(index); }
            else
            {
                // Returns an empty name for indices past the base boxes while the fist is hidden.
                if (_firstPersonPunchAnimator.Visible)
                { return _firstPersonPunchAnimator.GetAttackBoxName(index - base.GetAttackBoxCount()); }
                else
                { return string.Empty; }
            }
        }

        public override Range Get3DAttackBoxDepth(int index)
        {
            if (index < base.GetAttackBoxCount())
            { return base.Get3DAttackBoxDepth(index); }
            else
            {
                if (_firstPersonPunchAnimator.Visible)
                {
                    // Each of the four punch boxes gets a fixed depth range, shifted by its own
                    // base depth plus the fist's Y and the same 41 used in GetAttackBox. An index
                    // past the fourth punch box goes to Fail.Throw.
                    switch (index - base.GetAttackBoxCount())
                    {
                        case 0: return new Range(-19f, 19f).Offset(68f + _firstPersonPunchAnimator.Position2D.Y + 41f);
                        case 1: return new Range(-19f, 13f).Offset(106f + _firstPersonPunchAnimator.Position2D.Y + 41f);
                        case 2: return new Range(-13f, 20f).Offset(133f + _firstPersonPunchAnimator.Position2D.Y + 41f);
                        case 3: return new Range(-20f, 40f).Offset(173f + _firstPersonPunchAnimator.Position2D.Y + 41f);
                    }
                    Fail.Throw("ChromeDome Get3DAttackBoxDepth index out of range.");
                }

                // Range.Zero is the result when the fist is hidden.
                return Range.Zero;
            }
        }

        public override CollisionFlag GetAttackBoxDefaultType()
        {
            // While the fist is visible, every attack box, base boxes included, uses this combined
            // flag set instead of the base default.
            if (_firstPersonPunchAnimator.Visible)
            { return (CollisionFlag)(0x2 | 0x4 | 0x80); }

            return base.GetAttackBoxDefaultType();
        }

        protected override void ChangePattern(BossHenchmanPattern pattern)
        {
            // Only the authority changes patterns; other peers return without changing anything.
            if (!HasAuthority) return;

            // Roam to SpecialAttack bypasses the base, so the pattern is set without starting
            // anything. StateIdle then sees SpecialAttack and sends the boss to Charge.
            if (_currentPattern == BossHenchmanPattern.Roam && pattern == BossHenchmanPattern.SpecialAttack)
            {
                // in case of special attack, we must wait for the action to be done
                // before changing the pattern, so we set in advance
                _currentPattern = pattern;
                _specialCurrent = 0;
            }
            else
            {
                base.ChangePattern(pattern);
            }
        }

        protected override void StartGrudgeReaction()
        {
            // Grudge reactions must only start on the authority. This one starts the base charge
            // action, not a ChromeDome action.
            Assert.Throw(HasAuthority, "Non-authoritative behavior change.");

            OnStartedGrudgeReaction();
            StartAction((byte)BossHenchmanAction.Charge);
        }

        protected override void SelectSpecial()
        {
            // The only special this boss selects is the missile volley.
            _specialCurrent = (byte)ChromeDomeAction.MissileLaunch;
        }

        protected override void StartSpecial()
        {
            base.StartSpecial();

            // Zeroing the count here lets the first missile of the new volley target a player.
            _missileLaunchCount = 0;

            // we want to avoid two special attacks in a row as special attacks are already quite long
            if (_currentPattern == BossHenchmanPattern.SpecialAttack)
            { ChangePattern(BossHenchmanPattern.Roam); }
        }

        protected override void StartSuperSpecial()
        {
            // The super special always opens the first-person sequence.
            StartAction((byte)ChromeDomeAction.FistPersonAttack);
        }

        protected override void StartAction(byte action)
        {
            // Non-authoritative peers ignore action starts; otherwise the current slot is released
            // before any action begins.
            if (!HasAuthority) return;

            ReleaseCurrentSlot();

            switch (action)
            {
                case (byte)ChromeDomeAction.MissileLaunch:
                    // The missile action only arms the timer; StateRoaming fires the missiles one
                    // by one as the timer runs out.
                    _missileLaunchDelayTimer = MissileLaunchDelay;
                    break;
                case (byte)ChromeDomeAction.FistPersonAttack:
                    _fsm.ChangeState((byte)ChromeDomeState.FirstPersonAttackIntro);
                    break;
                default:
                    base.StartAction(action);
                    break;
            }
        }

        protected override void StopAction()
        {
            if (!HasAuthority) return;

            // In the Roam pattern this arms a tiny delay, so the next authoritative roaming tick
            // fires a missile. At the end of a volley, ChangePattern runs before StopAction, so if
            // the pattern had been Roam it is already SpecialAttack and the timer is not rearmed.
            switch (_currentPattern)
            {
                case BossHenchmanPattern.Roam:
                    _missileLaunchDelayTimer = 0.0001f;
                    break;
            }

            base.StopAction();
        }

        /// <summary>
        /// Runs the toss scaling in reverse for the outro fall and returns true when it is done.
        /// Scaling starts once the current animation sits on its last frame with the timer at zero.
        /// After that, each step duration raises the step count and sets a new scale and offset.
        /// The call that pushes the count past TossScaleStepCount returns true, one step duration
        /// after the last scale change.
        /// </summary>
        protected bool ReverseTossed(float deltaTime)
        {
            if (Animator.CurrentFrameID == Animator.CurrentAnimationFrameCount - 1 && _tossScaleTimer == 0)
            {
                _tossScaleTimer = GameSettings.Singleton.TossScaleStepDuration;
                _tossScaleStepCount = 0;
            }

            if (_tossScaleTimer > 0f)
            {
                _tossScaleTimer -= deltaTime;

                if (_tossScaleTimer <= 0f)
                {
                    _tossScaleStepCount++;
                    if (_tossScaleStepCount <= GameSettings.Singleton.TossScaleStepCount)
                    {
                        // Get Scale first
                        float progress = _tossScaleStepCount / GameSettings.Singleton.TossScaleStepCount;
                        // The easing uses the Max and Min of TossScaleValues as its two endpoints,
                        // driven by the step progress.
                        Scale = (float)Easing.EaseIn(
                           GameSettings.Singleton.TossScaleValues.Max,
                           GameSettings.Singleton.TossScaleValues.Min,
                           progress,
                           GameSettings.Singleton.TossScaleEasingType
                        );
                        // Get offset after applying the scale based on the opossite side of the tossScalePivotOffset
                        AnimationOffset = new Vector3(TossedScalePivotOffset.X, TossedScalePivotOffset.Y, 0f) * (Scale - 1f);
                        _tossScaleTimer = GameSettings.Singleton.TossScaleStepDuration;
                    }
                }
            }

            if (_tossScaleStepCount > GameSettings.Singleton.TossScaleStepCount)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Spawns one instance of the summon group and takes ownership of every member by setting
        /// the creator and adding it to _activeSummons. Nothing happens if the group does not
        /// resolve.
        /// </summary>
        void SummonEnemies()
        {
            GameObjectGroup group = SpawnGroup.GetGroup();
            if (group != null)
            {
                List<GameObject2d> summons = new List<GameObject2d>();
                GameObjectPoolManager.Singleton.SpawnInstancedGroup(SpawnGroup, summons, true, true);

                foreach (var minion in summons)
                {
                    minion.Creator = this;
                    _activeSummons.Add(minion);
                }
            }
        }

        protected override void OnHurtEnd()
        {
            // While the vulnerable window is still open, a hurt ends back in the Vulnerable state
            // instead of the base follow-up, so repeated hits do not end the window early.
            if (IsVulnerable)
            {
                _fsm.ChangeState((byte)ChromeDomeState.FirstPersonAttackVulnerable);
            }
            else
            {
                base.OnHurtEnd();
            }
        }

        protected override void CleanupSpawnedObjects(bool kill)
        {
            base.CleanupSpawnedObjects(kill);

            // The null-conditional call handles the case where no barrel is out; the field is
            // cleared either way.
            _summonedBarrel?.Despawn();
            _summonedBarrel = null;
        }

        public override void Render()
        {
            base.Render();

            // Draws only while the HUD animator is visible. All three overlays share one priority,
            // so their draw order alone decides how they layer.
            if (_firstPersonHUDAnimator.Visible)
            {
                // The camera render position shifted by (-64, -48) is the origin that both the
                // fist and HUD offsets are measured from.
                Vector3 camRenderPos = Scene.CurrentCamera.GetRenderPosition() + new Vector3(-64f, -48f, 0f);

                // We want to render the weapon first and before the HUD images as by default the
                // HUD should be rendered behind the weapon but in front of everything else
                _firstPersonPunchAnimator.SetPosition(camRenderPos + _firstPersonPunchOffset.ToVector3());
                _firstPersonPunchAnimator.Render(_firstPersonHUDRenderPriority);
                // The hurt tint flash is drawn over the fist and the HUD but not over the overlay.
                if (TintedFlashEffect.Active)
                { TintedFlashEffect.Render(_firstPersonPunchAnimator, _firstPersonHUDRenderPriority); }

                // The HUD first person image is the main background image so we want to render it first
                _firstPersonHUDAnimator.SetPosition(camRenderPos + _currentFirstPersonHUDOffset.ToVector3());
                _firstPersonHUDAnimator.Render(_firstPersonHUDRenderPriority);
                if (TintedFlashEffect.Active)
                { TintedFlashEffect.Render(_firstPersonHUDAnimator, _firstPersonHUDRenderPriority); }

                // As the overlay animator is the other HUD images usually the dark outside corners of the image
                // so we want that to be rendered last as HUD corners to hide the weapon when it goes towards them
                // in y to the 'ground'
                _firstPersonHUDOverlayAnimator.SetPosition(camRenderPos + _currentFirstPersonHUDOffset.ToVector3());
                _firstPersonHUDOverlayAnimator.Render(_firstPersonHUDRenderPriority);
            }
        }

        protected override void WritePacketInternal(BinaryWriter packetWriter, bool forGameSync)
        {
            // The flag is written before the base data and read back in the same position in
            // ReadPacketInternal; the two must stay in the same order.
            packetWriter.Write(IsVulnerable);

            base.WritePacketInternal(packetWriter, forGameSync);
        }

        protected override void ReadPacketInternal(BinaryReader packetReader, bool forGameSync)
        {
            // Only peers that read packets store the value; the authority keeps using its own
            // timer.
            _replicatedIsVulnerable = packetReader.ReadBoolean();

            base.ReadPacketInternal(packetReader, forGameSync);
        }

        protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Tick:
                    // Schedule special attack as close as possible as when it was scheduled
                    // We assume all other states potentially come back in this one before
                    // the special attack execution
                    if (HasAuthority && _currentPattern == BossHenchmanPattern.SpecialAttack)
                    { _fsm.ChangeState((byte)BossHenchmanState.Charge); }
                    else
                    { base.StateIdle(stateStep, deltaTime); }
                    break;
                default:
                    base.StateIdle(stateStep, deltaTime);
                    break;
            }
        }

        protected override void StateRoaming(FSM.StateStep stateStep, float deltaTime)
        {
            // The base runs first, so a state change it makes on this tick is caught by the
            // HasChanged check below.
            base.StateRoaming(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Tick:
                    // The missile countdown runs only on the authority and only while a volley is
                    // armed.
                    if (!_fsm.HasChanged
                      && HasAuthority
                      && _missileLaunchDelayTimer > 0f)
                    {
                        _missileLaunchDelayTimer -= deltaTime;
                        if (_missileLaunchDelayTimer <= 0f)
                        {
                            // Each missile takes the projectile defined by the missile launch
                            // attack stats.
                            CurrentEnemyAttack = _missileLaunchAttack;
                            ChromeDomeMissile missile = null;

                            MeleeAttackStats attack = CurrentEnemyAttack;
                            if (attack?.ProjectileAttack != null)
                            {
                                missile = ShootProjectileAttack(attack.ProjectileAttack) as ChromeDomeMissile;
                                // Only the first missile of a volley homes on a player; the rest
                                // target the pacing area.
                                missile.ShouldTargetPlayer = _missileLaunchCount == 0;

                                // make the missile target the current pacing area
                                missile.TargetArea = ParisMath.OffsetExt(RoamPacingArea, AttackPositionCenter);

                                // play shoot sound
                                AudioManager.Singleton.PlaySound(MissileLaunchSound);

                                // play shoot dust
                                GameObjectPoolManager.Singleton.SpawnObject(MissileLaunchShootDustFXPath, missile.Position, false, false, true);

                            }

                            // The count rises even when no projectile was shot. For example, with
                            // MissileLaunchCount 2, the first expiry sets the count to 1 and
                            // rearms the timer, and the second reaches 2 and ends the volley.
                            ++_missileLaunchCount;
                            if (_missileLaunchCount < MissileLaunchCount)
                            {
                                // schedule next missile
                                _missileLaunchDelayTimer = MissileLaunchDelay;
                            }
                            else
                            {
                                _missileLaunchDelayTimer = 0f;

                                // The pattern change has to run before StopAction so the Roam
                                // branch there does not arm another missile. The count is reset
                                // last.
                                ChangePattern(BossHenchmanPattern.SpecialAttack);
                                // As some attacks have a cooldown
                                // we must call it as soon as it comes back to roaming
                                StopAction();
                                StopAttack();

                                _missileLaunchCount = 0;
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// First-person intro. It turns off hurt, movement and collision, plays the jump-in
        /// animation and resets the toss scaling. It also zeroes the wave counter so the fade-in
        /// wave counts as the first.
        /// </summary>
        protected void StateFirstPersonAttackIntro(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CanBeHurt = false;
                    BodyComponent.Displacement.ResetSpeed();
                    BodyComponent.CollisionMask = CollisionFlag.NONE;
                    BodyComponent.CollisionType = CollisionFlag.NONE;
                    PlayAnimation("Fpjumpin", false, 1f);
                    HasShadow = false;

                    _tossScaleTimer = 0;
                    _tossScaleStepCount = 0;

                    _summonedWavesForBarrel = 0;
                    break;
                case FSM.StateStep.Tick:
                    // Every machine moves on by itself once the actor is visible and the base toss
                    // update reports it has finished.
                    if (Visible && UpdateTossed(deltaTime))
                    { _fsm.ChangeState((byte)ChromeDomeState.FirstPersonAttackIntroFadeOut); }
                    break;
                case FSM.StateStep.Destructor:
                    CanBeHurt = true;
                    break;
            }
        }

        /// <summary>
        /// Hides the boss and fades to black, then moves on once the context reports that the
        /// screen has faded out.
        /// </summary>
        protected void StateFirstPersonAttackIntroFadeOut(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CanBeHurt = false;
                    BodyComponent.Displacement.ResetSpeed();
                    BodyComponent.CollisionMask = CollisionFlag.NONE;
                    BodyComponent.CollisionType = CollisionFlag.NONE;
                    HasShadow = false;
                    Visible = false;

                    // Start fade out and request for fadeout state black color.
                    ContextManager.Singleton.RequestFadeOut(FadeOutDuration, Color.Black, false);
                    break;
                case FSM.StateStep.Tick:
                    if (ContextManager.Singleton.Fadestate == FadeState.FadedOut)
                    { _fsm.ChangeState((byte)ChromeDomeState.FirstPersonAttackFadeIn); }
                    break;
                case FSM.StateStep.Destructor:
                    CanBeHurt = true;
                    break;
            }
        }

        /// <summary>
        /// Selects the POV animations, starts the fade-in and, on the authority, summons and counts
        /// the first wave while the screen is still dark.
        /// </summary>
        protected void StateFirstPersonAttackFadeIn(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CanBeHurt = false;
                    BodyComponent.Displacement.ResetSpeed();
                    BodyComponent.CollisionMask = CollisionFlag.NONE;
                    BodyComponent.CollisionType = CollisionFlag.NONE;
                    HasShadow = false;
                    Visible = false;

                    _firstPersonHUDAnimator.CurrentAnimationName = "Helmet";
                    _firstPersonHUDOverlayAnimator.CurrentAnimationName = "Ui";
                    _firstPersonPunchAnimator.CurrentAnimationName = "Fppunch";
                    _firstPersonPunchAnimator.Stop();

                    ContextManager.Singleton.RequestFadeIn(FadeInDuration);

                    if (HasAuthority)
                    {
                        SummonEnemies();
                        ++_summonedWavesForBarrel;
                    }
                    break;

                case FSM.StateStep.Tick:
                    // The attack loop starts on every machine once the fade-in has completed.
                    if (ContextManager.Singleton.Fadestate == FadeState.FadedIn)
                    { _fsm.ChangeState((byte)ChromeDomeState.FirstPersonAttack); }
                    break;
                case FSM.StateStep.Destructor:
                    CanBeHurt = true;
                    break;
            }
        }

        /// <summary>
        /// Main first-person loop. It keeps the HUD following the camera, refills summons, may drop
        /// a barrel, watches for a hurt trigger or a timeout, and runs the fist punches.
        /// </summary>
        protected void StateFirstPersonAttack(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CanBeHurt = false;
                    BodyComponent.Displacement.ResetSpeed();
                    BodyComponent.CollisionMask = CollisionFlag.NONE;
                    BodyComponent.CollisionType = CollisionFlag.NONE;
                    HasShadow = false;
                    Visible = false;

                    // Selects the POV animations in case this machine did not run the FadeIn
                    // constructor; the name check avoids restarting animations that are already
                    // selected.
                    if (_firstPersonHUDAnimator.CurrentAnimationName != "Helmet")
                    {
                        _firstPersonHUDAnimator.CurrentAnimationName = "Helmet";
                        _firstPersonHUDOverlayAnimator.CurrentAnimationName = "Ui";
                        _firstPersonPunchAnimator.CurrentAnimationName = "Fppunch";
                        _firstPersonPunchAnimator.Stop();
                    }

                    // Clears the timeout flag and starts the countdown at
                    // FirstPersonAttackMaxDuration.
                    _wasTimeOut = false;
                    _localTimer = FirstPersonAttackMaxDuration;
                    break;
                case FSM.StateStep.Tick:
                    Vector2 camPos = Scene.CurrentCamera.GetGroupTargetPosition();

                    Rectangle pacingArea = ParisMath.OffsetExt(RoamPacingArea, AttackPositionCenter);
                    Vector2 pacingCenter = pacingArea.Center.ToVector2();
                    Vector2 camOffset = camPos - pacingCenter;

                    Rectangle camBounds = new Rectangle(-250, -64, 500, 128);
                    // Maps the camera's offset from the pacing area centre into a 500 by 128 box
                    // and clamps it to 0..1. That position is then mapped into a 60 by 40 HUD
                    // sway. An offset of (0, 0) gives (0.5, 0.5) and a HUD offset of (0, 0), while
                    // (250, -64) gives (1, 0) and (30, -20).
                    Vector2 camRelativePos = ParisMath.Clamp(new Vector2((camOffset.X - camBounds.X) / camBounds.Width,
                        (camOffset.Y - camBounds.Y) / camBounds.Height), Vector2.Zero, Vector2.One);
                    Rectangle hudBounds = new Rectangle(-30, -20, 60, 40);
                    _desiredFirstPersonHUDOffset = new Vector2(hudBounds.X + (camRelativePos.X * hudBounds.Width),
                        hudBounds.Y + (camRelativePos.Y * hudBounds.Height));

                    _currentFirstPersonHUDOffset = _desiredFirstPersonHUDOffset; // we instantly set the hud position

                    // Summon enemies
                    if (HasAuthority && _activeSummons.Count <= 0)
                    {
                        SummonEnemies();
                        ++_summonedWavesForBarrel;

                        // Summon barrel after a certain amount of waves
                        if (_summonedWavesForBarrel >= SummonedWavesForBarrelToSpawn
                          && _summonedBarrel == null)
                        {
                            // The barrel is thrown downward along Z with the global gravity.
                            // DestroyOnLanding is false so it remains in play until it goes
                            // inactive.
                            _summonedBarrel = (Breakable)GameObjectPoolManager.Singleton.SpawnObject(BarrelPath, BarrelSpawnPosition, true, true, true);
                            _summonedBarrel.ThrowItem(Vector3.UnitZ * GameSettings.Singleton.GravityAcceleration, Vector3.UnitZ * BarrelInitialFallSpeed, Vector3.UnitZ * GameSettings.Singleton.GravityMaxSpeed);
                            _summonedBarrel.DestroyOnLanding = false;

                            _summonedWavesForBarrel = 0;
                        }
                    }

                    // A summoned enemy that has ever been seen tossed is remembered. Once any
                    // remembered one goes inactive, the boss counts it as hurt and the sequence
                    // moves to FirstPersonAttackHurt.
                    if (HasAuthority)
                    {
                        // The following logic is only a big fail check, if one summed enemy was tossed and not
                        // destroyed by the player, we end the FSM
                        foreach (var gameObject in _activeSummons)
                        {
                            if (gameObject is Enemy)
                            {
                                Enemy summonedEnemy = gameObject as Enemy;
                                if (summonedEnemy.IsInStateTossed && !_tossedEnemies.Contains(summonedEnemy))
                                { _tossedEnemies.Add(summonedEnemy); }
                            }
                        }

                        foreach (var tossed in _tossedEnemies)
                        {
                            if (!tossed.Active)
                            {
                                _fsm.ChangeState((byte)ChromeDomeState.FirstPersonAttackHurt);
                                return;
                            }
                        }
                    }

                    // A barrel that has gone inactive also hurts the boss; the field is cleared
                    // first so a later cleanup does not touch it.
                    if (HasAuthority && _summonedBarrel != null && !_summonedBarrel.Active)
                    {
                        _summonedBarrel = null;
                        _fsm.ChangeState((byte)ChromeDomeState.FirstPersonAttackHurt);
                        return;
                    }

                    // Count down FPS timer and when finished, fsm to FirstPersonAttackFadeOutTimeOut.
                    if (HasAuthority && FirstPersonAttackMaxDuration > 0)
                    {
                        _localTimer -= deltaTime;
                        if (!_firstPersonPunchAnimator.Visible && _localTimer <= 0f)
                        {
                            _fsm.ChangeState((byte)ChromeDomeState.FirstPersonAttackFadeOutTimeOut);
                            return;
                        }
                    }

                    // Determine if punch animator is playing through visible and timer is not passed
                    if (!_firstPersonPunchAnimator.Visible && TryStartAttack(false))
                    {
                        Vector2 punchOffset = FirstPersonPunchBaseOffset;

                        // Pick random player to punch toward.
                        List<GameObject2d> players = Scene.GetGameObjectsOfType<Player>();
                        if (players != null && players.Count > 0)
                        {
                            // Tries up to 63 random picks for a player who is alive, not KO and
                            // visible on screen. If none qualifies, the fist keeps the base offset
                            // and its current flip.
                            int retry = 64;
                            while (--retry > 0)
                            {

                                Player chosenPlayer = (Player)players[ParisMath.GetRandom(0, players.Count - 1)];
                                if (chosenPlayer != null && !chosenPlayer.IsDead && !chosenPlayer.IsInStateKO
                                    && chosenPlayer.IsVisibleOnScreen)
                                {
                                    Vector3 playerPos = chosenPlayer.Position;
                                    Rectangle punchSpawnArea;

                                    Vector2 cameraPos = Scene.CurrentCamera.CenterPos;
                                    // Punches toward a player on the left of the camera centre are
                                    // flipped.
                                    _firstPersonPunchAnimator.HorizontalFlipped = chosenPlayer.Position.X < cameraPos.X;

                                    // The spawn area is half the camera width minus 8 px, placed
                                    // left of the camera centre when flipped and right of it
                                    // otherwise. Vertically it spans from the larger Y of the two
                                    // top attack corners to the larger Y of the two bottom
                                    // corners.
                                    int punchAreaWidth = (int)(Scene.CurrentCamera.Size.X / 2f) - 8;
                                    int punchAreaX;
                                    int punchAreaY = (int)Math.Max(AttackPositionTopLeft.Y, AttackPositionTopRight.Y);
                                    int punchAreaBottomY = (int)Math.Max(AttackPositionBottomLeft.Y, AttackPositionBottomRight.Y);
                                    int punchAreaHeight = punchAreaBottomY - punchAreaY;

                                    if (_firstPersonPunchAnimator.HorizontalFlipped)
                                    {
                                        punchAreaX = (int)cameraPos.X - punchAreaWidth;
                                        punchSpawnArea = new Rectangle(punchAreaX, punchAreaY, punchAreaWidth, punchAreaHeight);
                                    }
                                    else
                                    {
                                        punchAreaX = (int)cameraPos.X;
                                        punchSpawnArea = new Rectangle(punchAreaX, punchAreaY, punchAreaWidth, punchAreaHeight);
                                    }

                                    // Convert playerPos which is a world position to punch spawn area a local relative
                                    // position to the punch spawn area
                                    Vector2 punchPos = ParisMath.Clamp(new Vector2((chosenPlayer.Position.X - punchSpawnArea.X) / punchSpawnArea.Width, (chosenPlayer.Position.Y - punchSpawnArea.Y) / punchSpawnArea.Height), Vector2.Zero, Vector2.One);
                                    Rectangle fpsBounds = new Rectangle(275, 70, 175, 130);
                                    punchOffset = new Vector2(fpsBounds.X + (punchPos.X * fpsBounds.Width), fpsBounds.Y + (punchPos.Y * fpsBounds.Height));

                                    if (_firstPersonPunchAnimator.HorizontalFlipped)
                                    { punchOffset = ParisMath.WithX(punchOffset, punchOffset.X - 115f); }

                                    break;
                                }
                            }
                        }

                        // The punch is sent as a message, so ProcessMessage, not this tick, sets
                        // the fist up, with whatever offset was chosen.
                        SendMessage(this, (int)GameNetworkMessageType.ChromeDomeFPSPunch, new ChromeDomeFPSPunchExtraInfo(punchOffset, _firstPersonPunchAnimator.HorizontalFlipped));
                    }

                    if (_firstPersonPunchAnimator.Visible)
                    {
                        if (_isInFirstPersonPunchTranslationToVisible)
                        {
                            // Slide-in path. Unflipped, the fist goes from (275, 175 + hudY) to
                            // (280, 90 + hudY). Flipped, it starts 65 px further right, at 340,
                            // and ends at 325.
                            Vector2 translationOffset = new Vector2(280f, 90f);
                            if (_firstPersonPunchAnimator.HorizontalFlipped)
                            { translationOffset = new Vector2(325f, 90f); }

                            _firstPersonPunchOffsetTimer += deltaTime;
                            float progress = 1f;
                            if (FirstPersonPunchOffsetTranslationToVisibleDuration > 0f)
                            { progress = ParisMath.Clamp(_firstPersonPunchOffsetTimer / FirstPersonPunchOffsetTranslationToVisibleDuration, 0f, 1f); }

                            Vector2 origin = FirstPersonPunchBaseOffset + (Vector2.UnitY * (175f + _currentFirstPersonHUDOffset.Y));
                            if (_firstPersonPunchAnimator.HorizontalFlipped)
                            {
                                origin = ParisMath.WithX(origin, origin.X + 65f);
                            }

                            _firstPersonPunchOffset = Vector2.Lerp(origin, translationOffset + (Vector2.UnitY * _currentFirstPersonHUDOffset.Y), progress);

                            // At the end of the slide-in, the current position becomes the start
                            // of the punch travel, the animation resumes and the punch attack
                            // begins.
                            if (progress >= 1f)
                            {
                                _firstPersonPunchIntermediateOffset = _firstPersonPunchOffset;
                                _firstPersonPunchOffsetTimer = 0f;
                                _isInFirstPersonPunchTranslationToVisible = false;
                                _isInFirstPersonPunchTranslationToPunch = true;
                                _firstPersonPunchAnimator.Paused = false;
                                StartAttack(_firstPersonPunch, Character.HomingDataType.Normal, true);
                            }
                        }
                        else if (_isInFirstPersonPunchTranslationToPunch)
                        {
                            _firstPersonPunchOffsetTimer += deltaTime;
                            float progress = 1f;
                            if (FirstPersonPunchOffsetTranslationToPunchDuration > 0f)
                            { progress = ParisMath.Clamp(_firstPersonPunchOffsetTimer / FirstPersonPunchOffsetTranslationToPunchDuration, 0f, 1f); }

                            Vector2 origin = _firstPersonPunchIntermediateOffset;
                            // The target follows the HUD's current Y sway while the fist travels.
                            _firstPersonPunchOffset = Vector2.Lerp(origin, _firstPersonPunchDesiredOffset + (Vector2.UnitY * _currentFirstPersonHUDOffset.Y), progress);

                            if (progress >= 1f)
                            {
                                _isInFirstPersonPunchTranslationToPunch = false;
                            }
                        }
                        else if (_firstPersonPunchAnimator.Finished)
                        {
                            StopAttack();
                            _firstPersonPunchAnimator.Visible = false;
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    // Stops any punch still in progress and forgets the tossed enemies when the
                    // attack loop ends.
                    StopAttack();

                    _tossedEnemies.Clear();
                    CanBeHurt = true;
                    break;
            }
        }

        /// <summary>
        /// Reacts to the boss being hit in first person with the POV animations, a sound, a tint
        /// flash and a camera shake. After 1 second, the authority moves on to the normal fade-out.
        /// </summary>
        protected void StateFirstPersonAttackHurt(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CanBeHurt = false;
                    BodyComponent.Displacement.ResetSpeed();
                    BodyComponent.CollisionMask = CollisionFlag.NONE;
                    BodyComponent.CollisionType = CollisionFlag.NONE;
                    HasShadow = false;
                    Visible = false;

                    // Reset from animations and hide the punch animation still rendering if it was visible
                    if (_firstPersonHUDAnimator.CurrentAnimationName != "Helmet")
                    {
                        _firstPersonHUDAnimator.CurrentAnimationName = "Helmet";
                        _firstPersonHUDOverlayAnimator.CurrentAnimationName = "Ui";
                        _firstPersonPunchAnimator.CurrentAnimationName = "Fppunch";
                        _firstPersonPunchAnimator.Stop();
                    }

                    // These effects run wherever the state is entered, including on peers that
                    // receive it over the network.
                    AudioManager.Singleton.PlaySound(FirstPersonHurtSound);
                    StartTintedFlashEffect(TintedFlashAnimation.HURT, TintedFlashFX.LoopType.PlayOnce);
                    Scene.ApplyGeneralCameraShake(FirstPersonHurtShakeIntensity, FirstPersonHurtShakeDuration, RumbleLevel.Big, ParisInputType.All);

                    _localTimer = 1f;
                    break;
                case FSM.StateStep.Tick:
                    if (HasAuthority)
                    {
                        _localTimer -= deltaTime;

                        if (_localTimer <= 0f)
                        { _fsm.ChangeState((byte)ChromeDomeState.FirstPersonAttackFadeOut); }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    CanBeHurt = true;
                    break;
            }
        }

        /// <summary>
        /// Fade-out after a hurt; _wasTimeOut stays false here, so recovery will open a vulnerable
        /// window.
        /// </summary>
        protected void StateFirstPersonAttackFadeOut(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CanBeHurt = false;
                    BodyComponent.Displacement.ResetSpeed();
                    BodyComponent.CollisionMask = CollisionFlag.NONE;
                    BodyComponent.CollisionType = CollisionFlag.NONE;
                    HasShadow = false;
                    Visible = false;

                    if (_firstPersonHUDAnimator.CurrentAnimationName != "Helmet")
                    {
                        _firstPersonHUDAnimator.CurrentAnimationName = "Helmet";
                        _firstPersonHUDOverlayAnimator.CurrentAnimationName = "Ui";
                        _firstPersonPunchAnimator.CurrentAnimationName = "Fppunch";
                        _firstPersonPunchAnimator.Stop();
                    }

                    ContextManager.Singleton.RequestFadeOut(FadeOutDuration, Color.Black, false);
                    break;
                case FSM.StateStep.Tick:
                    if (ContextManager.Singleton.Fadestate == FadeState.FadedOut)
                    { _fsm.ChangeState((byte)ChromeDomeState.FirstPersonAttackOutroFadeIn); }
                    break;
                case FSM.StateStep.Destructor:
                    CanBeHurt = true;
                    break;
            }
        }

        /// <summary>
        /// Fade-out after the countdown ran out; it sets _wasTimeOut so recovery skips the
        /// vulnerable window.
        /// </summary>
        protected void StateFirstPersonAttackFadeOutTimeOut(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CanBeHurt = false;
                    BodyComponent.Displacement.ResetSpeed();
                    BodyComponent.CollisionMask = CollisionFlag.NONE;
                    BodyComponent.CollisionType = CollisionFlag.NONE;
                    HasShadow = false;
                    Visible = false;

                    if (_firstPersonHUDAnimator.CurrentAnimationName != "Helmet")
                    {
                        _firstPersonHUDAnimator.CurrentAnimationName = "Helmet";
                        _firstPersonHUDOverlayAnimator.CurrentAnimationName = "Ui";
                        _firstPersonPunchAnimator.CurrentAnimationName = "Fppunch";
                        _firstPersonPunchAnimator.Stop();
                    }

                    ContextManager.Singleton.RequestFadeOut(FadeOutDuration, Color.Black, false);
                    _wasTimeOut = true;
                    break;
                case FSM.StateStep.Tick:
                    if (ContextManager.Singleton.Fadestate == FadeState.FadedOut)
                    { _fsm.ChangeState((byte)ChromeDomeState.FirstPersonAttackOutroFadeIn); }
                    break;
                case FSM.StateStep.Destructor:
                    CanBeHurt = true;
                    break;
            }
        }

        /// <summary>
        /// While the screen is black, this stops the overlays, starts the fade-in and removes the
        /// remaining summons and the barrel through CleanupSpawnedObjects with kill set.
        /// </summary>
        protected void StateFirstPersonAttackOutroFadeIn(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CanBeHurt = false;
                    BodyComponent.Displacement.ResetSpeed();
                    BodyComponent.CollisionMask = CollisionFlag.NONE;
                    BodyComponent.CollisionType = CollisionFlag.NONE;
                    HasShadow = false;
                    Visible = false;

                    _firstPersonHUDAnimator.Stop();
                    _firstPersonHUDOverlayAnimator.Stop();
                    _firstPersonPunchAnimator.Stop();

                    ContextManager.Singleton.RequestFadeIn(FadeInDuration);
                    CleanupSpawnedObjects(true);
                    break;
                case FSM.StateStep.Tick:
                    if (ContextManager.Singleton.Fadestate == FadeState.FadedIn)
                    { _fsm.ChangeState((byte)ChromeDomeState.FirstPersonAttackOutro); }
                    break;
                case FSM.StateStep.Destructor:
                    CanBeHurt = true;
                    break;
            }
        }

        /// <summary>
        /// Brings the boss back at the centre of its attack positions, on the playfield height
        /// there, and plays the fall with the reverse toss scaling.
        /// </summary>
        protected void StateFirstPersonAttackOutro(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CanBeHurt = false;
                    BodyComponent.Displacement.ResetSpeed();
                    BodyComponent.CollisionMask = CollisionFlag.NONE;
                    BodyComponent.CollisionType = CollisionFlag.NONE;
                    HasShadow = false;

                    // prepare position to fall down
                    TeleportTo(new Vector3(AttackPositionCenter, (float)Scene2d.Active.Playfield.GetHeightAtPos(AttackPositionCenter, true).Height));
                    Visible = true;
                    PlayAnimation("Fpfall", false);

                    _tossScaleTimer = 0f;
                    _tossScaleStepCount = 0f;

                    // The teleport is followed by a forced network sync on boss instances that can
                    // replicate.
                    ForceNetworkSync = CanReplicate;
                    break;
                case FSM.StateStep.Tick:
                    if (ReverseTossed(deltaTime))
                    {
                        _fsm.ChangeState((byte)ChromeDomeState.FirstPersonAttackRecovery);
                    }
                    break;
                // Restores the body's player mask and enemy type collision, its scale and offset,
                // and clears the render priority override that the toss scaling may have set.
                case FSM.StateStep.Destructor:
                    BodyComponent.CollisionMask = CollisionFlag.PLAYER;
                    BodyComponent.CollisionType = CollisionFlag.ENEMY;
                    Scale = 1f;
                    AnimationOffset = Vector3.Zero;
                    OverrideRenderPriority.Clear();
                    CanBeHurt = true;
                    break;
            }
        }

        /// <summary>
        /// Landing state after the outro. The equipment is exposed only when the attack did not
        /// time out, and gravity applies.
        /// </summary>
        protected void StateFirstPersonAttackRecovery(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CanBeHurt = false;
                    IsEquipmentVulnerable = !_wasTimeOut;
                    BodyComponent.Displacement.Speed = Vector3.Zero;
                    BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, GravityAcceleration);
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);
                    PlayAnimation("Fall", false, 1f);
                    HasShadow = true;

                    ForceNetworkSync = CanReplicate;
                    break;
                case FSM.StateStep.Tick:
                    // The authority decides on its first tick. After a timeout it sends the get-up
                    // message, which moves every peer to Roaming. Otherwise it opens a vulnerable
                    // window of VulnerableDuration.
                    if (HasAuthority)
                    {
                        if (_wasTimeOut)
                        {
                            StopAction();
                            SendMessage(this, (int)GameNetworkMessageType.ChromeDomeGetUp, null);
                        }
                        else
                        {
                            // Enter weakspot state
                            _vulnerableTimer = VulnerableDuration;
                            _fsm.ChangeState((byte)ChromeDomeState.FirstPersonAttackVulnerable);
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    CanBeHurt = true;
                    // Equipment is closed again and the action stopped whichever way recovery
                    // ends.
                    IsEquipmentVulnerable = false;

                    StopAction();
                    break;
            }
        }

        /// <summary>
        /// Vulnerable window. Gravity applies, the fall animation is kept or started, and the
        /// equipment stays exposed until the authority's timer runs out and sends the get-up
        /// message.
        /// </summary>
        protected void StateFirstPersonAttackVulnerable(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    BodyComponent.Displacement.Speed = Vector3.Zero;
                    BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, GravityAcceleration);
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);
                    if (Animator.CurrentAnimationName != "Fall")
                    { PlayAnimation("Fall", false, 1f); }
                    IsEquipmentVulnerable = true;
                    break;
                case FSM.StateStep.Tick:
                    if (HasAuthority)
                    {
                        _vulnerableTimer -= deltaTime;

                        if (_vulnerableTimer <= 0f)
                        {
                            StopAction();
                            SendMessage(this, (int)GameNetworkMessageType.ChromeDomeGetUp, null);
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    IsEquipmentVulnerable = false;
                    break;
            }
        }

        /// <summary>
        /// Replaces the base get-up entirely. It applies gravity, plays the get-up animation and
        /// returns to Idle once the animation has finished.
        /// </summary>
        protected override void StateGetUp(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    BodyComponent.Displacement.Speed = Vector3.Zero;
                    BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, GravityAcceleration);
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);

                    PlayAnimation(GetUpAnim.ID, false);
                    break;
                case FSM.StateStep.Tick:
                    if (Animator.Finished)
                    {
                        _fsm.ChangeState((byte)EnemyState.Idle);
                    }
                    break;
            }
        }

        /// <summary>
        /// Equipment is exposed for the whole hurt. While the vulnerable window is open, the window
        /// keeps draining and the hit uses the fall-style hitstun.
        /// </summary>
        protected override void StateHurt(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    BodyComponent.Displacement.Speed = Vector3.Zero;
                    BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, GravityAcceleration);
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);

                    IsEquipmentVulnerable = true;

                    if (IsVulnerable)
                    { PlayAnimation("Hitstunfall", false); }
                    else
                    { PlayAnimation(HitstunAnim.ID, false); }

                    StartNormalHit();
                    _localTimer = _hurtDuration;
                    break;
                case FSM.StateStep.Tick:
                    // If the window expires during a hurt and the boss is not frozen, the
                    // authority sends the get-up message and returns before the base hurt logic
                    // runs.
                    if (HasAuthority && IsVulnerable)
                    {
                        _vulnerableTimer -= deltaTime;
                        if (_vulnerableTimer <= 0f && !IsFrozen)
                        {
                            StopAction();
                            SendMessage(this, (int)GameNetworkMessageType.ChromeDomeGetUp, null);
                            return;
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    IsEquipmentVulnerable = false;
                    break;
            }

            // The base constructor step is skipped, so only the setup above runs on entry; Tick
            // and Destructor still reach the base after this code.
            if (stateStep != FSM.StateStep.Constructor) base.StateHurt(stateStep, deltaTime);
        }
    }
}
