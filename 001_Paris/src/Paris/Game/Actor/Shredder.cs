/*
 * Drives a boss enemy that counters, performs a leaping kick with a rebound, strikes with
 * lightning and summons shadow copies of itself from an object pool. Behaviour runs as a
 * finite-state machine: the base class picks actions and patterns, StartAction and the grudge and
 * super-special overrides route them into the custom states, and each state's Constructor, Tick,
 * PostTick and Destructor steps set physics, animation and attack data. Most decisions are taken
 * only on the side with network authority and reach other peers through the packet overrides and
 * ActorSpawned messages. A pooled instance acts as a clone with its own HP, KO state and aura
 * rendering, while the main instance tracks its clones and removes them after taking enough
 * damage.
 */
using Range = CalteRia.Types.Range;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Cutscenes;
using CalteRia.Damage;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Messaging;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.Types;
using Paris.Game.Effects;
using Paris.Game.System;
using Paris.System.FSM;
using Paris.System.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace Paris.Game.Actor
{
    public class Shredder : BossHenchman
    {
        /// <summary>
        /// Category names group the editor-exposed properties below; the grudge-reaction and
        /// animation categories used further down are not declared here.
        /// </summary>
        protected const string CATEGORY_CLASS_BOSS_COUNTER = "Class - Boss - Counter";
        protected const string CATEGORY_CLASS_BOSS_LEGENDARY_SAVATE = "Class - Boss - Legendary Savate";
        protected const string CATEGORY_CLASS_BOSS_SHADOW_CLONES = "Class - Boss - Shadow Clones";

        protected const float CLONE_ACTIVE_VFX_DELAY = 5.0f;
        protected const float CLONE_ACTIVE_VFX_DELAY_AFTER_HIT = 0.35f;
        protected const float CLONE_ACTIVE_VFX_INTERVAL = 5.0f;
        protected const float CLONE_ACTIVE_VFX_PULSE_DURATION = 1.0f;
        protected const float CLONE_VFX_OPACITY_BASE = 0.75f;
        protected const float CLONE_VFX_OPACITY_RANGE = 0.25f;
        protected const float CLONE_RELEASE_VFX_DURATION = 1.0f;

        /// <summary>
        /// Action IDs continue the base numbering: SummonShadowClones takes the value of
        /// BossHenchmanAction.Start and each later member adds one, so ThunderAttack is Start + 3
        /// and End is Start + 4. Start and End mark the range this class adds.
        /// </summary>
        private enum ShredderAction
        {
            SummonShadowClones = BossHenchman.BossHenchmanAction.Start,

            // New actions.
            Counter,
            LegendarySavate,
            ThunderAttack,

            Start = BossHenchman.BossHenchmanAction.Start,
            End = ThunderAttack + 1,
        }

        /// <summary>
        /// State IDs begin at the base class's Custom value so they do not collide with inherited
        /// states; the trailing Custom gives the next free ID after CloneKO. AddStates registers
        /// one handler per member, in this same order, except Custom.
        /// </summary>
        private enum ShredderState
        {
            // New states.
            SummonShadowClones = BossHenchman.BossHenchmanState.Custom,
            Counter,
            LegendarySavate,
            LegendarySavateRebound,
            LegendarySavateLanding,
            ThunderAttack,
            SlashAttack2,
            SlashAttack3,
            Appear,
            CloneKO,

            Custom,
        }

        /// <summary>
        /// Attack data for the kick, its rebound, the lightning strike and the second and third
        /// slashes, looked up by name in Init outside editor mode; the first slash goes into the
        /// inherited _standardAttack.
        /// </summary>
        private EnemyAttackStats _savateAttack;
        private EnemyAttackStats _savateReboundAttack;
        private EnemyAttackStats _thunderAttack;
        private EnemyAttackStats _slashAttack2;
        private EnemyAttackStats _slashAttack3;

        /// <summary>
        /// Compared with _grudgeCount in StopAction: a roaming boss switches to the super-special
        /// pattern once this many grudge reactions have happened.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_GRUDGE_REACTION)]
        [Description("Number of grudge attacks before special")]
        public int GrudgeCountBeforeSpecial { get; set; }
            = 2;

        /// <summary>
        /// With the default of 2, grudge reactions run Counter, Counter, then Legendary Savate,
        /// after which the cycle restarts (see StartGrudgeReaction).
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_GRUDGE_REACTION)]
        [Description("Number of grudge Counter attacks before doing a Savate")]
        public int GrudgeCounterCountForSavate { get; set; }
            = 2;

        /// <summary>
        /// Seconds of roaming before StateRoaming switches to the Counter state.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_COUNTER)]
        [Description("Delay before countering in the roam state.")]
        public float CounterDelayTimer { get; set; }
            = 3f;

        /// <summary>
        /// Seconds StateCounter waits for a player hit before the authority returns to Idle.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_COUNTER)]
        [Description("Duration for the counter state")]
        public float CounterDuration { get; set; }
            = 2f;

        /// <summary>
        /// The two weights are used as shares of their sum in StartCounterAttack: with 30 and 70, a
        /// random value below 0.7 picks lightning, otherwise the slash.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_COUNTER)]
        [Description("Random weight of choosing slash attack vs other moves")]
        public int CounterSlashRandomWeight { get; set; }
            = 30;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_COUNTER)]
        [Description("Random weight of choosing lightning attack vs other moves")]
        public int CounterLightningRandomWeight { get; set; }
            = 70;

        /// <summary>
        /// Horizontal acceleration is scaled per axis by the absolute direction components, while
        /// the max speed below is scaled by the signed direction.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_LEGENDARY_SAVATE)]
        [Description("Movement  acceleration during Legendary Savate")]
        public float SavateMovementAccel { get; set; }
            = 1200f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_LEGENDARY_SAVATE)]
        [Description("Movement speed during Legendary Savate")]
        public float SavateMovementMaxSpeed { get; set; }
            = 250f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_LEGENDARY_SAVATE)]
        [Description("Deceleration when stopping Legendary Savate")]
        public float SavateStopDecel { get; set; }
            = 1500f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_LEGENDARY_SAVATE)]
        [Description("Distance before stopping Legendary Savate")]
        public float SavateStopDistance { get; set; }
            = 64f;

        /// <summary>
        /// BaseStateSavateAttack brakes only when both this elapsed time and the SavateStopDistance
        /// check hold, so a kick started close to the target still travels for at least this long.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_LEGENDARY_SAVATE)]
        [Description("Minimum travel time before stopping")]
        public float SavateStopMinTravelTime { get; set; } 
            = 0.3f;

        /// <summary>
        /// Initial upward Z speed; SavateVerticalGravityAccel and the negative
        /// SavateVerticalGravitySpeed cap then bring the boss down. The gravity pair is shared by
        /// the kick and its rebound.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_LEGENDARY_SAVATE)]
        [Description("Vertical impulse to apply for Legendary Savate")]
        public float SavateVerticalLaunchImpulse { get; set; }
            = 300f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_LEGENDARY_SAVATE)]
        [Description("Acceleration of gravity during Legendary Savate")]
        public float SavateVerticalGravityAccel { get; set; }
            = 800f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_LEGENDARY_SAVATE)]
        [Description("Speed of gravity during Legendary Savate")]
        public float SavateVerticalGravitySpeed { get; set; }
            = -150f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_LEGENDARY_SAVATE)]
        [Description("Movement acceleration during Legendary Savate Rebound")]
        public float SavateReboundMovementAccel { get; set; }
            = 800f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_LEGENDARY_SAVATE)]
        [Description("Movement speed during Legendary Savate Rebound")]
        public float SavateReboundMovementMaxSpeed { get; set; }
            = 150f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_LEGENDARY_SAVATE)]
        [Description("Vertical impulse to apply for Legendary Savate Rebound")]
        public float SavateReboundVerticalLaunchImpulse { get; set; }
            = 200f;

        /// <summary>
        /// Used as the X/Y deceleration when the rebound brakes near its target.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_LEGENDARY_SAVATE)]
        [Description("Distance before stopping Legendary Savate Rebound")]
        public float SavateReboundStopDecel { get; set; }
            = 120f;

        /// <summary>
        /// Used as the radius within which other players can be picked as the rebound target.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_LEGENDARY_SAVATE)]
        [Description("Deceleration before stopping Legendary Savate Rebound")]
        public float SavateReboundTargetDistance { get; set; }
            = 500f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_SHADOW_CLONES)]
        [Description("Appear delay after the disappear effect starting the clones.")]
        public float CloneAppearDelay { get; set; }
            = 0.15f;

        /// <summary>
        /// Clone HP grows with player count in Reset: with 3 players, 8 + (3 - 1) * 3 = 14.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_SHADOW_CLONES)]
        [Description("HP per shadow clone")]
        public int CloneHP { get; set; }
            = 8;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_SHADOW_CLONES)]
        [Description("HP per shadow clone")]
        public int CloneHPGainPerAdditionalPlayer { get; set; }
            = 3;

        /// <summary>
        /// While clones are alive, damage to the main boss adds up in _damageSinceCloned; reaching
        /// 5 + (players - 1) * 2, for example 7 with two players, kills the remaining clones.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_SHADOW_CLONES)]
        [Description("Damage to main boss to clear all shadow clones")]
        public int CloneDisappearMainBossDamageRequirement { get; set; }
            = 5;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_SHADOW_CLONES)]
        [Description("Damage to main boss to clear all shadow clones")]
        public int CloneDisappearMainBossDamageRequirementPerAdditionalPlayer { get; set; }
            = 2;

        /// <summary>
        /// Pool key for clone instances. It defaults to this same actor, so clones are Shredder
        /// instances whose PoolObject flag marks them as the clone version.
        /// </summary>
        [ActorPath(@"Enemy\Boss", typeof(Shredder))]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_SHADOW_CLONES)]
        [Description("Path to spawn for shadow clones")]
        public string CloneActorPath { get; set; }
            = @"Enemy\Boss\Shredder";

        /// <summary>
        /// Aura pulses for clones: each lasts CloneAuraFXDuration, CloneAuraFXRepeatCount of them
        /// form a burst, and a random cooldown separates bursts.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_SHADOW_CLONES)]
        [Description("Duration of the aura effect.")]
        public float CloneAuraFXDuration { get; set; }
            = 0.8f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_SHADOW_CLONES)]
        [Description("Number of times to repeat the aura effect when played")]
        public int CloneAuraFXRepeatCount { get; set; }
            = 3;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_SHADOW_CLONES)]
        [Description("Duration to wait before the first aura effect plays.")]
        public Range CloneAuraFXInitialCooldown { get; set; }
            = new Range(3.5f, 5f);

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_SHADOW_CLONES)]
        [Description("Duration to wait after the aura effect has played before playing again.")]
        public Range CloneAuraFXCooldown { get; set; }
            = new Range(5.5f, 8f);

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_SHADOW_CLONES)]
        [Description("Color of the aura FX.")]
        public Color CloneAuraFXColor { get; set; }
            = new Color(30, 10, 120);

        /// <summary>
        /// Copies drawn per pulse by Render. With 3 splits, spacings 8 and 4, angle step 8 and
        /// alpha step 0.2, copies reach 8, 12 and 16 units out at 0, 8 and 16 degrees past the
        /// pulse angle, with alpha 1, 0.8 and 0.6.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_SHADOW_CLONES)]
        [Description("Number of splits to make for the aura FX.")]
        public int CloneAuraFXSplitCount { get; set; }
            = 3;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_SHADOW_CLONES)]
        [Description("Spacing between first split and main sprite in the aura FX.")]
        public int CloneAuraFXInitialSpacing { get; set; }
            = 8;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_SHADOW_CLONES)]
        [Description("Spacing between each split in the aura FX.")]
        public int CloneAuraFXSpacing { get; set; }
            = 4;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_SHADOW_CLONES)]
        [Description("Angle step each split in the aura FX, in degrees.")]
        public float CloneAuraFXAngleStep { get; set; }
            = 8f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_BOSS_SHADOW_CLONES)]
        [Description("Alpha step each split in the aura FX.")]
        public float CloneAuraFXAlphaStep { get; set; }
            = 0.2f;

        /// <summary>
        /// Animation IDs are bound to this actor's Animator in Init before any state reads them.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_ANIMATION)]
        [Description("")]
        public AnimationID VanishAnim = new AnimationID("Vanish");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_ANIMATION)]
        [Description("")]
        public AnimationID CloneKOAnim = new AnimationID("Koclone");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_ANIMATION)]
        [Description("")]
        public AnimationID AppearAnim = new AnimationID("Appear");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_ANIMATION)]
        [Description("")]
        public AnimationID CounterAnim = new AnimationID("Counter");

        /// <summary>
        /// Played when the kick or the rebound reaches the ground.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category(CATEGORY_CLASS_ANIMATION)]
        [Description("")]
        public AnimationID SavateLandingAnim = new AnimationID("Whiff");

        /// <summary>
        /// Sets inherited tuning for this boss; the proximity reaction zone spans -80..80 on X and
        /// -48..48 on Y.
        /// </summary>
        public Shredder()
        {
            // Overridden properties.
            this.ShouldFacePlayerWhileRoaming = true;
            this.RoamMaxDurationNormal = 0f;
            this.RoamMaxDurationEnraged = 0f;
            this.RoamAttackCountBeforeSpecial = 0;
            this.SuperSpecialAttackRequirement = 0;
            this.SuperSpecialAttackNormalRequirement = 2;
            this.CanDoSuperSpecialAttackAsGrudgeReaction = false;
            this.CanKnockdown = false;
            this.JuggleHitLimit = -1;
            this.ProximityReactionZone = new Rectangle(-80, -48, 160, 96);
        }

        /// <summary>
        /// True for instances spawned from the clone pool.
        /// </summary>
        public bool IsCloneVersion
        {
            get { return PoolObject; }
        }

        /// <summary>
        /// Clones enter CloneKO, which despawns them after their animation, instead of
        /// EnemyState.KO.
        /// </summary>
        protected override byte KOState
        {
            get { return IsCloneVersion ? ((byte)ShredderState.CloneKO) : ((byte)EnemyState.KO); }
        }

        /// <summary>
        /// Also counts CloneKO, so CleanupClones skips a clone that is already going down.
        /// </summary>
        public override bool IsInStateKO
        {
            get { return base.IsInStateKO || _fsm.IsInState((byte)ShredderState.CloneKO); }
        }

        /// <summary>
        /// Clones do not count as boss deaths, change the music or show a boss bar.
        /// </summary>
        public override bool IsBossDeathCounted
        {
            get { return !IsCloneVersion; }
        }
        protected override bool ShouldChangeMusic
        {
            get { return !IsCloneVersion; }
        }

        protected override bool HasBossBar
        {
            get { return !IsCloneVersion; }
        }

        /// <summary>
        /// True while a slash that landed is playing, the same cases in which OnAttackEnd chains
        /// into the next slash instead of ending the attack.
        /// </summary>
        protected override bool IsNextStateAnAttackState
        {
            get { return (_fsm.IsInState((byte)BossHenchmanState.StandardAttack) || _fsm.IsInState((byte)ShredderState.SlashAttack2)) && _slashHitTarget; }
        }

        /// <summary>
        /// Clones mirror their creator's blink rate; SpawnClone sets Creator, which is cast to Boss
        /// here.
        /// </summary>
        public override int CurrentHealthBlinkRate
        {
            get { return IsCloneVersion && Creator != null ? ((Boss)Creator).CurrentHealthBlinkRate : base.CurrentHealthBlinkRate; }
        }

        /// <summary>
        /// Scratch list, refilled on each rebound with the players that may be picked as the new
        /// target.
        /// </summary>
        private List<Player> _tempTargetList = new List<Player>();

        /// <summary>
        /// CutsceneNodes whose names start with "Clone", found in Init. When clones are summoned,
        /// one point receives the teleported boss and each other point a clone.
        /// </summary>
        private List<GameObject2d> _cloneSpawnPoints = new List<GameObject2d>();
        /// <summary>
        /// Live clones of this instance; Tick prunes inactive or dead entries and CleanupClones
        /// empties it.
        /// </summary>
        private List<Shredder> _clones = new List<Shredder>();
        /// <summary>
        /// Damage taken by the main boss since the last summon; reset when clones are summoned.
        /// </summary>
        private int _damageSinceCloned;
        private global::Paris.Game.Effects.TintedFlashShader _shader;
        private global::Paris.Game.Effects.TintedFlashShaderData _shaderData;

        /// <summary>
        /// Clone aura state: the timer counts down the current pulse, the angle orients it, the
        /// counter tracks pulses in the burst, and the cooldown delays the next burst.
        /// </summary>
        private float _cloneAuraFXTimer;
        private float _cloneAuraFXAngle;
        private int _cloneAuraFXRepeatCounter;
        private float _cloneAuraFXCooldownTimer;

        /// <summary>
        /// Set when a counter fires its reply and cleared by StopAction and StateThunderAttack. It
        /// is the first replicated packet field, and a slash entered while it is set gets armor.
        /// </summary>
        bool _counterActivated = false;
        float _counterDelayTimer = 0f;
        /// <summary>
        /// The player the kick hit, skipped by the rebound target search.
        /// </summary>
        Player _savateReboundedFrom = null;
        /// <summary>
        /// _grudgeCount drives the super-special switch in StopAction; _grudgeCounterCount chooses
        /// between Counter and Savate.
        /// </summary>
        int _grudgeCount = 0;
        int _grudgeCounterCount = 0;
        /// <summary>
        /// Set when the current slash dealt damage; cleared on entry to each slash state and used
        /// to chain slashes.
        /// </summary>
        bool _slashHitTarget;

        /// <summary>
        /// Set after the summon teleport so the next packet carries the new position once.
        /// </summary>
        bool _replicateTeleportPosition;

        public override void Init()
        {
            base.Init();

            // The tint shader is fetched only outside editor mode.
            if (!GameContextManager.Singleton.EditorMode)
            {
                _shader = GameContextManager.Singleton.TintedFlashShader;
                _shaderData = _shader.CreateData();
            }

            VanishAnim.Source = this.Animator;
            CloneKOAnim.Source = this.Animator;
            AppearAnim.Source = this.Animator;
            CounterAnim.Source = this.Animator;
            SavateLandingAnim.Source = this.Animator;
            // Spawn points are collected from the active scene on each Init; clearing first keeps
            // a repeated Init from adding them twice.
            List<GameObject2d> spawnPointsToFind = Scene2d.Active.GetGameObjectsOfType<CutsceneNode>();
            _cloneSpawnPoints.Clear();
            foreach (GameObject2d spawnPoint in spawnPointsToFind)
            {
                if (spawnPoint.Name.StartsWith("Clone"))
                    _cloneSpawnPoints.Add(spawnPoint);
            }

            // Attack data is loaded and the clone pool created only outside editor mode.
            if (!CalteRia.Context.ContextManager.Singleton.EditorMode)
            {
                _standardAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("ShredderSlash1");
                _slashAttack2 = (EnemyAttackStats)AttackList.Singleton.GetAttack("ShredderSlash2");
                _slashAttack3 = (EnemyAttackStats)AttackList.Singleton.GetAttack("ShredderSlash3");
                _savateAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("ShredderLegendarySavate");
                _savateReboundAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("ShredderLegendarySavateRebound");
                _thunderAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("ShredderThunderAttack");
                // The pool holds spawn points minus one because the boss itself takes one point
                // when clones are summoned.
                GameObjectPoolManager.Singleton.AddPool(CloneActorPath, _cloneSpawnPoints.Count - 1, true);
            }
        }

        public override void Uninit()
        {
            _shader = null;
            _shaderData = null;

            base.Uninit();
        }

        /// <summary>
        /// Returns per-life state to its defaults and draws a fresh first aura delay from
        /// CloneAuraFXInitialCooldown.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            _tempTargetList.Clear();
            _clones.Clear();
            _damageSinceCloned = 0;
            _cloneAuraFXTimer = 0f;
            _cloneAuraFXAngle = 0f;
            _cloneAuraFXRepeatCounter = 0;
            _cloneAuraFXCooldownTimer = CloneAuraFXInitialCooldown.GetRandomFloat();
            _counterActivated = false;
            _savateReboundedFrom = null;
            _grudgeCount = 0;
            _grudgeCounterCount = 0;
            _replicateTeleportPosition = false;

            // A clone taken from the pool gets HP scaled by player count and starts in Appear.
            if (IsCloneVersion)
            {
                this.HP = this.MaxHP = CloneHP + (PlayerManager.Singleton.Players.Count - 1) * CloneHPGainPerAdditionalPlayer;
                _fsm.SetState((byte)ShredderState.Appear);
            }
        }

        protected override void AddStates()
        {
            base.AddStates();

            _fsm.AddState(new FSM.State(StateSummonShadowClones));
            _fsm.AddState(new FSM.State(StateCounter));
            _fsm.AddState(new FSM.State(StateLegendarySavate));
            _fsm.AddState(new FSM.State(StateLegendarySavateRebound));
            _fsm.AddState(new FSM.State(StateLegendarySavateLanding));
            _fsm.AddState(new FSM.State(StateThunderAttack));
            _fsm.AddState(new FSM.State(StateSlashAttack2));
            _fsm.AddState(new FSM.State(StateSlashAttack3));
            _fsm.AddState(new FSM.State(StateAppear));
            _fsm.AddState(new FSM.State(StateCloneKO));
        }

        /// <summary>
        /// Field order must match ReadPacketInternal: counter flag, teleport flag, the position
        /// only when that flag is set, then the base data.
        /// </summary>
        protected override void WritePacketInternal(BinaryWriter packetWriter, bool forGameSync)
        {
            packetWriter.Write(_counterActivated);

            packetWriter.Write(_replicateTeleportPosition);
            if (_replicateTeleportPosition)
            {
                NetworkHelper.Write(packetWriter, Position);
                // Clearing the flag after writing sends the teleport position in one packet only.
                _replicateTeleportPosition = false;
            }

            base.WritePacketInternal(packetWriter, forGameSync);
        }

        protected override void ReadPacketInternal(BinaryReader packetReader, bool forGameSync)
        {
            _counterActivated = packetReader.ReadBoolean();

            // The position is read only when the flag was written as true, keeping the stream
            // aligned with the writer.
            bool replicateTeleportPosition = packetReader.ReadBoolean();
            if (replicateTeleportPosition)
            {
                Position = NetworkHelper.ReadVector3(packetReader);
            }

            base.ReadPacketInternal(packetReader, forGameSync);
        }

        /// <summary>
        /// Clones draw tinted trail copies of the current frame under the shader; base.Render then
        /// draws the normal sprite.
        /// </summary>
        public override void Render()
        {
            Renderer renderer = Renderer.Singleton;
            if (IsCloneVersion)
            {
                _shaderData.FlashColor = CloneAuraFXColor;
                _shaderData.FlashMode = TintedFlashMode.Trail;
                // Push installs the shader for the copies below while keeping the renderer's other
                // current settings; Pop restores the previous state.
                renderer.Push(
                        false,
                        renderer.CurrentPos,
                        renderer.CurrentViewport,
                        renderer.CurrentScale,
                        renderer.CurrentDepthEnabled,
                        renderer.CurrentRenderTarget,
                        renderer.CurrentProjection,
                        _shader,
                        _shaderData);

                for (int x = 0; x < CloneAuraFXSplitCount; x++)
                {
                    float distFromCenter = CloneAuraFXInitialSpacing + x * CloneAuraFXSpacing;

                    // The offset swells and shrinks over a pulse: sin(timer / duration * pi) is 0
                    // at both ends and 1 halfway, so timer 0.4 of 0.8 gives the full distance.
                    // Math.Max keeps the divisor at least 0.01.
                    float sin = (float)Math.Sin(_cloneAuraFXTimer / Math.Max(CloneAuraFXDuration, 0.01f) * MathHelper.Pi);
                    distFromCenter *= sin;

                    // Each copy is pushed along the pulse angle plus x angle steps, so copies fan
                    // out instead of stacking.
                    Microsoft.Xna.Framework.Vector2 offsetPos = Position.To2D() + ParisMath.Vector2FromAngle(_cloneAuraFXAngle + x * ParisMath.DegreeToRadian(CloneAuraFXAngleStep)) * distFromCenter;

                    // Copies reuse the current animation frame and flip, fading by
                    // CloneAuraFXAlphaStep per copy.
                    Animator.Render(offsetPos, GetRenderPriority(), Animator.CurrentAnimationID, Animator.CurrentFrameID, Animator.CurrentAnimationTextureID, Animator.HorizontalFlipped, Animator.VerticalFlipped, Color.White.WithAlpha(1f - (CloneAuraFXAlphaStep * x)));
                }

                renderer.Pop();
            }

            base.Render();
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            // Walks backward so RemoveAt does not skip the entry after a removed clone.
            for (int i = _clones.Count - 1; i >= 0; i--)
            {
                Shredder clone = _clones[i];
                if (clone == null || !clone.Active || clone.IsDead)
                {
                    _clones.RemoveAt(i);
                }
            }

            Animator.AnimColor = Color.White;

            // While the cooldown is non-negative it counts down and the pulse timer is left
            // untouched.
            if (IsCloneVersion)
            {
                if (_cloneAuraFXCooldownTimer >= 0)
                {
                    _cloneAuraFXCooldownTimer -= deltaTime;
                    return;
                }

                // Once the cooldown has passed, a new pulse starts each time the timer runs out,
                // up to CloneAuraFXRepeatCount per burst.
                _cloneAuraFXTimer -= deltaTime;
                if (_cloneAuraFXTimer <= 0 && _cloneAuraFXRepeatCounter < CloneAuraFXRepeatCount)
                {
                    _cloneAuraFXTimer = CloneAuraFXDuration;
                    // Tries up to 30 random angles for one at least pi/8 (22.5 degrees) from the
                    // previous angle, compared as a plain difference; if none qualifies, the last
                    // draw is kept.
                    int retrialCounter = 30;
                    float oldAngle = _cloneAuraFXAngle;
                    while (retrialCounter-- > 0)
                    {
                        _cloneAuraFXAngle = ParisMath.GetRandom(0f, MathHelper.TwoPi);
                        if (Math.Abs(_cloneAuraFXAngle - oldAngle) >= MathHelper.PiOver4 / 2f)
                            break;
                    }

                    _cloneAuraFXRepeatCounter++;
                    // The pulse that completes a burst starts the cooldown on the same tick; its
                    // timer then stays at the full duration, where the sine is 0, until the
                    // cooldown runs out.
                    if (_cloneAuraFXRepeatCounter >= CloneAuraFXRepeatCount)
                    {
                        _cloneAuraFXCooldownTimer = CloneAuraFXCooldown.GetRandomFloat();
                        _cloneAuraFXRepeatCounter = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Cleanup of spawned objects also clears this boss's clones.
        /// </summary>
        protected override void CleanupSpawnedObjects(bool kill)
        {
            base.CleanupSpawnedObjects(kill);

            CleanupClones(kill);
        }

        /// <summary>
        /// Kills or despawns each clone that is still active and not dead or KO, then forgets them
        /// all; clones already going down finish on their own.
        /// </summary>
        private void CleanupClones(bool kill)
        {
            foreach(Shredder clone in _clones)
            {
                if (clone == null || !clone.Active || clone.IsDead || clone.IsInStateKO)
                    continue;

                if (kill)
                    clone.Kill();
                else
                    clone.Despawn();
            }
            _clones.Clear();
        }

        /// <summary>
        /// Only the authority starts actions; the custom actions go to their states and the rest to
        /// the base class.
        /// </summary>
        protected override void StartAction(byte action)
        {
            if (!HasAuthority)
                return;

            ReleaseCurrentSlot();

            switch ((ShredderAction)action)
            {
                case ShredderAction.LegendarySavate:
                    StartHopToSavate();
                    break;
                case ShredderAction.ThunderAttack:
                    _fsm.ChangeState((byte)ShredderState.ThunderAttack);
                    break;
                case ShredderAction.Counter:
                    _fsm.ChangeState((byte)ShredderState.Counter);
                    break;
                // Only the main boss with no clones alive summons; otherwise this re-enters
                // StartAction as a kick.
                case ShredderAction.SummonShadowClones:
                    if (IsCloneVersion || _clones.Count > 0)
                        StartAction((byte)ShredderAction.LegendarySavate);
                    else
                        _fsm.ChangeState((byte)ShredderState.SummonShadowClones);
                    break;
                default:
                    base.StartAction(action);
                    break;
            }
        }

        /// <summary>
        /// Counts every grudge reaction. With GrudgeCounterCountForSavate at 2, reactions 1 and 2
        /// counter and reaction 3 kicks, resetting the counter-count so the cycle repeats.
        /// </summary>
        protected override void StartGrudgeReaction()
        {
            Assert.Throw(HasAuthority, "Non-authoritative behavior change.");
            this.OnStartedGrudgeReaction();
            _grudgeCount++;
            _grudgeCounterCount++;

            if (_grudgeCounterCount <= GrudgeCounterCountForSavate)
            {
                StartAction((byte)ShredderAction.Counter);
                return;
            }
            _grudgeCounterCount = 0;
            StartAction((byte)ShredderAction.LegendarySavate);
        }

        /// <summary>
        /// Empty overrides: the base class versions of these steps do not run for this boss.
        /// </summary>
        protected override void StartPostGrudgeReaction()
        {
        }

        protected override void SelectSpecial()
        {
        }

        /// <summary>
        /// Kicks when this is a clone, when clones are still alive, or on a 30 percent roll;
        /// otherwise summons clones.
        /// </summary>
        protected override void StartSuperSpecial()
        {
            if (IsCloneVersion || _clones.Count > 0 || ParisMath.GetRandom() < 0.3f)
            {
                StartAction((byte)ShredderAction.LegendarySavate);
            }
            else
            {
                StartAction((byte)ShredderAction.SummonShadowClones);
            }
        }

        /// <summary>
        /// Hops to the charge attack position before kicking, unless already within 32 units; in
        /// that case it sets the pending action and runs the hop-end logic at once.
        /// </summary>
        void StartHopToSavate()
        {
            Vector2 standardAttackPosition = GetChargeAttackPosition(true);
            if (Vector2.Distance(standardAttackPosition, base.Position2D) <= 32f)
            {
                _hopNextAction = (byte)ShredderAction.LegendarySavate;
                OnHopEnd();
            }
            else
            {
                StartHop((byte)ShredderAction.LegendarySavate, standardAttackPosition);
            }
        }

        /// <summary>
        /// After a hop, a pending kick enters its state on the authority only; any other pending
        /// action falls back to Idle unless the state already changed this tick.
        /// </summary>
        protected override void OnHopEnd()
        {
            switch ((ShredderAction)_hopNextAction)
            {
                case ShredderAction.LegendarySavate:
                    if (!HasAuthority)
                        return;

                    _fsm.ChangeState((byte)ShredderState.LegendarySavate);
                    break;
                default:
                    if (!_fsm.HasChanged)
                        _fsm.ChangeState((byte)EnemyState.Idle);
                    break;
            }
        }

        /// <summary>
        /// On the authority, a damaging slash lets the combo continue; a damaging kick on a player
        /// records that player and switches to the rebound.
        /// </summary>
        public override void OnAttackOutcome(AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex)
        {
            base.OnAttackOutcome(attackResult, attackBoxIndex, vulnerabilityBoxIndex);
            if (HasAuthority && attackResult.DidDamage)
            {
                if (CurrentAttack == _standardAttack || CurrentAttack == _slashAttack2 || CurrentAttack == _slashAttack3)
                {
                    _slashHitTarget = true;
                }
                else
                {
                    if (_fsm.IsInState((byte)ShredderState.LegendarySavate))
                    {
                        Player victimPlayer = attackResult.Victim as Player;
                        if (victimPlayer != null)
                        {
                            _savateReboundedFrom = victimPlayer;
                            _fsm.ChangeState((byte)ShredderState.LegendarySavateRebound);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While clones exist, each damaging hit on this boss adds at least 1 to the total (the
        /// fraction is dropped after the max); reaching the player-scaled requirement kills the
        /// clones.
        /// </summary>
        protected override void ProcessAttackResult(AttackResult attackResult, AttackResultProcessType processType)
        {
            base.ProcessAttackResult(attackResult, processType);
            if (HasAuthority && _clones.Count > 0 && attackResult.DidDamage)
            {
                _damageSinceCloned += (int)Math.Max(attackResult.DamageInfo.Damage, 1.0f);
                if (_damageSinceCloned >= CloneDisappearMainBossDamageRequirement + (PlayerManager.Singleton.Players.Count - 1) * CloneDisappearMainBossDamageRequirementPerAdditionalPlayer)
                {
                    CleanupClones(true);
                }
            }
        }

        /// <summary>
        /// During Counter a hit owned by a player is refused: returning false skips the base
        /// damage, and a CounterReaction message to itself launches the reply.
        /// </summary>
        public override bool Hurt(DamageInfo dmg)
        {
            if (_fsm.IsInState((byte)ShredderState.Counter))
            {
                if (dmg.Owner is Player)
                {
                    SendMessage(this, (int)GameNetworkMessageType.CounterReaction);
                    return false;
                }
            }

            return base.Hurt(dmg);
        }

        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);

            switch (messageType)
            {
                // Peers receiving a clone spawn from the authority spawn it with the same GUID and
                // position; the flip passed on is derived from bit 0 of the user data.
                case (int)GameNetworkMessageType.ActorSpawned:
                    if (RemoteRole == NetworkRole.Authority)
                    {
                        ActorSpawnedExtraInfo castInfo = (ActorSpawnedExtraInfo)param;
                        int userdata = castInfo.Userdata;
                        bool flipSetting = (userdata & 1) == 0;

                        SpawnClone(castInfo.ID, castInfo.Position, flipSetting);
                    }
                    break;
                case (int)GameNetworkMessageType.CounterReaction:
                    // Only the authority, still in Counter, replies; CanChangeBetweenTicks is set
                    // before StartCounterAttack changes state from this message handler.
                    if (HasAuthority && _fsm.IsInState((byte)ShredderState.Counter))
                    {
                        _fsm.CanChangeBetweenTicks = true;
                        StartCounterAttack();
                    }
                    break;
            }
        }

        /// <summary>
        /// Takes a clone from the pool, links it to this boss as Creator, copies the attack
        /// positions and removes its score reward. forceGuid is Guid.Empty when summoning and the
        /// received ID on peers, so both sides refer to the same clone.
        /// </summary>
        Shredder SpawnClone(Guid forceGuid, Vector3 position, bool? flipSetting)
        {
            Shredder clone = (Shredder)GameObjectPoolManager.Singleton.SpawnObject(CloneActorPath, position, forceGuid);
            clone.Creator = this;

            clone.AttackPositionTopLeft = AttackPositionTopLeft;
            clone.AttackPositionTopRight = AttackPositionTopRight;
            clone.AttackPositionBottomLeft = AttackPositionBottomLeft;
            clone.AttackPositionBottomRight = AttackPositionBottomRight;

            clone.ScoreRewardType = RewardType.NoReward;

            if (flipSetting != null)
                clone.HorizontalFlipped = flipSetting.Value;

            _clones.Add(clone);

            // Only the authority aims the clone and broadcasts ActorSpawned with its ID, position
            // and flip packed into bit 0.
            if (Role == NetworkRole.Authority)
            {
                clone.UpdateTarget();
                clone.Face(clone.Target);

                int syncFloats = clone.HorizontalFlipped ? 1 : 0;
                ActorSpawnedExtraInfo extraInfo = new ActorSpawnedExtraInfo(clone.Id, clone.Position, Vector3.Zero, syncFloats);
                SendMessage(this, (int)GameNetworkMessageType.ActorSpawned, extraInfo, true, true);
            }

            return clone;
        }

        /// <summary>
        /// Picks the counter reply. The weight sum is kept at least 2 so the divisor is never zero;
        /// with 70 and 30 the lightning chance is 0.7. With more players than
        /// GrudgeReactionSuperSpecialMinPlayers, lightning is always chosen.
        /// </summary>
        void StartCounterAttack()
        {
            float rand = (float)ParisMath.GetRandom();
            float totalWeight = Math.Max(CounterLightningRandomWeight + CounterSlashRandomWeight, 2);
            // Flags the counter and forces a network sync so peers receive the flag.
            _counterActivated = true;
            this.ForceNetworkSync = true;
            if (rand < (CounterLightningRandomWeight / totalWeight) || PlayerManager.Singleton.Players.Count > GrudgeReactionSuperSpecialMinPlayers)
            {
                StartAction((byte)ShredderAction.ThunderAttack);
            }
            else
            {
                StartAction((byte)BossHenchmanAction.StandardAttack);
            }
        }

        /// <summary>
        /// A slash that dealt damage chains: standard to the second slash, second to the third. The
        /// third slash, or any miss, ends through the base class.
        /// </summary>
        protected override void OnAttackEnd()
        {
            if (HasAuthority && _slashHitTarget)
            {
                if (_fsm.IsInState((byte)BossHenchmanState.StandardAttack))
                {
                    _fsm.ChangeState((byte)ShredderState.SlashAttack2);
                    return;
                }
                if (_fsm.IsInState((byte)ShredderState.SlashAttack2))
                {
                    _fsm.ChangeState((byte)ShredderState.SlashAttack3);
                    return;
                }
            }
            base.OnAttackEnd();
        }

        /// <summary>
        /// Runs only on the authority and clears the counter flag first. In Counter the state is
        /// kept; a roaming boss with enough grudge reactions moves to the super-special pattern and
        /// its count resets.
        /// </summary>
        protected override void StopAction()
        {
            if (!HasAuthority)
                return;

            _counterActivated = false;

            if (_fsm.IsInState((byte)ShredderState.Counter)) // Do not change state when in counter state.
            {
                return;
            }
            else if ((_currentPattern == BossHenchmanPattern.Roam &&
                !_counterActivated &&
                _grudgeCount >= GrudgeCountBeforeSpecial))
            {
                ChangePattern(BossHenchmanPattern.SuperSpecialAttack);
                _grudgeCount = 0;
            }
            else
            {
                base.StopAction();
            }
        }

        /// <summary>
        /// Shared steps for the three slash states. Entry clears _slashHitTarget and adds armor
        /// when a counter triggered the slash; exit skips StopAction when moving to another slash,
        /// so the combo counts as one action. BaseStateAttack then runs the common attack step.
        /// </summary>
        void BaseStateSlashAttack(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    _roamer.AttackReady = false;
                    if (this._counterActivated)
                        this.HasArmor = true;
                    _stateTimeElapsed = 0f;
                    _slashHitTarget = false;
                    break;
                case FSM.StateStep.Tick:
                    _stateTimeElapsed += deltaTime;
                    break;
                case FSM.StateStep.Destructor:
                    if (_fsm.NextState != (byte)BossHenchmanState.StandardAttack
                        && _fsm.NextState != (byte)ShredderState.SlashAttack2 
                        && _fsm.NextState != (byte)ShredderState.SlashAttack3)
                    {
                        StopAction();
                    }

                    this.HasArmor = false;
                    break;
            }

            BaseStateAttack(stateStep, deltaTime);
        }

        /// <summary>
        /// Shared steps for the kick and the rebound: armor for the whole move, a braking check
        /// each tick, landing on ground contact, and StopAction on exit unless the rebound follows.
        /// </summary>
        void BaseStateSavateAttack(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    this.HasArmor = true;
                    _localTimer = 0f;
                    break;
                case FSM.StateStep.Tick:
                    _localTimer += deltaTime;

                    // The X/Y max speed is non-zero only until braking starts, so braking happens
                    // once per move.
                    if (HasAuthority && Target != null && base.BodyComponent.Displacement.MaxSpeed.ToVector2() != Vector2.Zero)
                    {
                        if (Vector2.Distance(base.Position2D, Target.Position2D) < SavateStopDistance && _localTimer >= SavateStopMinTravelTime)
                        {
                            // Braking swaps the X/Y acceleration for a deceleration and zeroes the
                            // X/Y max speed while keeping Z, so the fall continues.
                            float decelToUse = _fsm.IsInState((byte)ShredderState.LegendarySavate) ? SavateStopDecel : SavateReboundStopDecel;
                            base.BodyComponent.Displacement.Acceleration = new Vector3(decelToUse, decelToUse, base.BodyComponent.Displacement.Acceleration.Z);
                            base.BodyComponent.Displacement.MaxSpeed *= Vector3.UnitZ;
                        }
                    }
                    break;
                case FSM.StateStep.PostTick:
                    // Ground contact on Z ends the move in the landing state.
                    if (HasAuthority && base.BodyComponent.HasCollidedWithPlayfieldOnZ)
                    {
                        _fsm.ChangeState((byte)ShredderState.LegendarySavateLanding);
                        return;
                    }
                    break;
                case FSM.StateStep.Destructor:
                    if (_fsm.NextState != (byte)ShredderState.LegendarySavateRebound)
                    {
                        StopAction();
                    }

                    this.HasArmor = false;
                    break;
            }

            BaseStateAttack(stateStep, deltaTime);
        }

        protected override void StateRoaming(FSM.StateStep stateStep, float deltaTime)
        {
            // Base roaming runs first; then _counterDelayTimer, reset on entry, switches to
            // Counter after CounterDelayTimer seconds unless the base step already changed state.
            base.StateRoaming(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    _counterDelayTimer = 0f;
                    break;
                case FSM.StateStep.Tick:
                    _counterDelayTimer += deltaTime;
                    if (HasAuthority && _fsm.HasChanged == false && _counterDelayTimer >= CounterDelayTimer)
                    {
                        _fsm.ChangeState((byte)ShredderState.Counter);
                    }

                    break;
            }
        }

        /// <summary>
        /// Each slash state sets its attack data on entry before the shared slash handler runs, so
        /// BaseStateAttack sees the right attack.
        /// </summary>
        protected override void StateStandardAttack(FSM.StateStep stateStep, float deltaTime)
        {
            if (stateStep == FSM.StateStep.Constructor)
                this.CurrentAttack = this._standardAttack;

            BaseStateSlashAttack(stateStep, deltaTime);
        }

        protected void StateSlashAttack2(FSM.StateStep stateStep, float deltaTime)
        {
            if (stateStep == FSM.StateStep.Constructor)
                this.CurrentAttack = this._slashAttack2;

            BaseStateSlashAttack(stateStep, deltaTime);
        }

        protected void StateSlashAttack3(FSM.StateStep stateStep, float deltaTime)
        {
            if (stateStep == FSM.StateStep.Constructor)
                this.CurrentAttack = this._slashAttack3;

            BaseStateSlashAttack(stateStep, deltaTime);
        }

        /// <summary>
        /// Starts the kick: clears the previous rebound victim, then on the authority faces
        /// AttackPositionCenter and sets launch physics toward the target, or straight ahead when
        /// there is none.
        /// </summary>
        void StateLegendarySavate(FSM.StateStep stateStep, float deltaTime)
        {
            if (stateStep == FSM.StateStep.Constructor)
            {
                this.CurrentAttack = this._savateAttack;
                _savateReboundedFrom = null;
            }
            BaseStateSavateAttack(stateStep, deltaTime);
            if (stateStep == FSM.StateStep.Constructor && HasAuthority)
            {
                this.HorizontalFlipped = AttackPositionCenter.X < this.Position.X;
                this.UpdateTarget();
                Vector2 amountToApply = Target != null ? ParisMath.NormalizedOrZero(Target.Position2D - this.Position2D) : this.HorizontalValue * Vector2.UnitX;
                // Acceleration uses absolute direction components while MaxSpeed keeps their sign.
                // For direction (0.6, 0.8) with defaults: acceleration (720, 960, 800), MaxSpeed
                // (150, 200, -150), starting Z speed 300.
                this.BodyComponent.Displacement.Acceleration = (amountToApply.Abs() * SavateMovementAccel).ToVector3().WithZ(SavateVerticalGravityAccel);
                this.BodyComponent.Displacement.Speed = new Vector3(0, 0, SavateVerticalLaunchImpulse);
                this.BodyComponent.Displacement.MaxSpeed = (amountToApply * SavateMovementMaxSpeed).ToVector3().WithZ(SavateVerticalGravitySpeed);
            }
        }

        /// <summary>
        /// Second leap after a kick hits a player, aimed at a different nearby player.
        /// </summary>
        void StateLegendarySavateRebound(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    this.CurrentAttack = this._savateReboundAttack;
                    break;
            };

            BaseStateSavateAttack(stateStep, deltaTime);
            if (stateStep == FSM.StateStep.Constructor && HasAuthority)
            {
                // Candidates are active, non-KO players within SavateReboundTargetDistance, other
                // than the one just hit.
                _tempTargetList.Clear();
                foreach (CalteRia.GameObject.IPlayer player in this.Scene.Players.Values)
                {
                    Player realPlayer = (Player)player;
                    if (realPlayer == null || realPlayer == _savateReboundedFrom || !realPlayer.Active || realPlayer.IsKO)
                        continue;

                    if (Vector2.Distance(realPlayer.Position2D, base.Position2D) < SavateReboundTargetDistance)
                    {
                        _tempTargetList.Add(realPlayer);
                    }
                }

                // Picks a random index from 0 to Count - 1; with no candidates the target is
                // cleared and the leap goes in a random direction.
                SetTarget(_tempTargetList.Count > 0 ? _tempTargetList[ParisMath.GetRandom(0, _tempTargetList.Count - 1)] : null, true);
                Vector2 amountToApply = Target != null ? ParisMath.NormalizedOrZero(Target.Position2D - this.Position2D) : ParisMath.Vector2FromAngle((float)ParisMath.GetRandom() * MathHelper.Pi * 2f);
                this.HorizontalFlipped = amountToApply.X < 0f;
                // Same setup as the kick with the rebound values; the gravity settings are shared
                // with the kick.
                this.BodyComponent.Displacement.Acceleration = (amountToApply.Abs() * SavateReboundMovementAccel).ToVector3().WithZ(SavateVerticalGravityAccel);
                this.BodyComponent.Displacement.Speed = new Vector3(0, 0, SavateReboundVerticalLaunchImpulse);
                this.BodyComponent.Displacement.MaxSpeed = (amountToApply * SavateReboundMovementMaxSpeed).ToVector3().WithZ(SavateVerticalGravitySpeed);
            }
        }

        /// <summary>
        /// The authority restores normal gravity and keeps only downward Z speed; once the landing
        /// animation finishes, the boss goes to Idle.
        /// </summary>
        void StateLegendarySavateLanding(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    if (HasAuthority)
                    {
                        this.BodyComponent.Displacement.Acceleration = Vector3.UnitZ * GravityAcceleration;
                        this.BodyComponent.Displacement.Speed = new Vector3(0, 0, Math.Min(0f, this.BodyComponent.Displacement.Speed.Z));
                        this.BodyComponent.Displacement.MaxSpeed = Vector3.UnitZ * GravityMaxSpeed;
                    }

                    this.Animator.CurrentAnimationID = this.SavateLandingAnim.GetAnimID();
                    break;
                case FSM.StateStep.Tick:
                    if (this.Animator.Finished)
                    {
                        _fsm.ChangeState((byte)EnemyState.Idle);
                        return;
                    }
                    break;
            }
        }

        /// <summary>
        /// Counter stance: physics are limited to gravity and the counter animation plays. Player
        /// hits are caught by Hurt; if none lands within CounterDuration, the authority returns to
        /// Idle.
        /// </summary>
        void StateCounter(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    this.BodyComponent.Displacement.Acceleration = this.GravityAcceleration * Vector3.UnitZ;
                    this.BodyComponent.Displacement.MaxSpeed = this.GravityMaxSpeed * Vector3.UnitZ;
                    _localTimer = 0f;
                    this.Animator.CurrentAnimationID = this.CounterAnim.GetAnimID();
                    break;
                case FSM.StateStep.Tick:
                    _localTimer += deltaTime;
                    if (HasAuthority && _localTimer >= CounterDuration)
                    {
                        _fsm.ChangeState((byte)EnemyState.Idle);
                        return;
                    }
                    break;
                case FSM.StateStep.Destructor:
                    StopAction();
                    break;
            }
        }

        /// <summary>
        /// Lightning attack: the boss has armor and cannot be hurt until the state exits, and the
        /// counter flag is cleared on entry.
        /// </summary>
        void StateThunderAttack(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    this.BodyComponent.Displacement.Acceleration = this.GravityAcceleration * Vector3.UnitZ;
                    this.BodyComponent.Displacement.MaxSpeed = this.GravityMaxSpeed * Vector3.UnitZ;
                    this.HasArmor = true;
                    this.CanBeHurt = false;
                    this.CurrentAttack = this._thunderAttack;
                    _counterActivated = false;
                    break;
                case FSM.StateStep.Destructor:
                    StopAction();
                    this.CanBeHurt = true;
                    this.HasArmor = false;
                    break;
            }
            BaseStateAttack(stateStep, deltaTime);
        }

        /// <summary>
        /// The boss vanishes, and time counts only while it is not visible. After CloneAppearDelay
        /// the authority moves the boss to one random spawn point and spawns a clone at each other
        /// point, so four points give the boss one point and three clones.
        /// </summary>
        void StateSummonShadowClones(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    this.BodyComponent.Displacement.Acceleration = this.GravityAcceleration * Vector3.UnitZ;
                    this.BodyComponent.Displacement.MaxSpeed = this.GravityMaxSpeed * Vector3.UnitZ;
                    this.Animator.CurrentAnimationID = this.VanishAnim.GetAnimID();
                    _localTimer = 0f;
                    this.HasArmor = true;
                    break;
                case FSM.StateStep.Tick:
                    if (this.Animator.Finished)
                        StopAnimation();

                    if (!Visible)
                        _localTimer += deltaTime;

                    if (HasAuthority && _localTimer >= CloneAppearDelay)
                    {
                        int originalSpawnIndex = ParisMath.GetRandom(0, _cloneSpawnPoints.Count - 1);
                        for (int i = 0; i < _cloneSpawnPoints.Count; ++i)
                        {
                            GameObject2d spawnPoint = _cloneSpawnPoints[i];
                            if (i == originalSpawnIndex)
                            {
                                TeleportTo(spawnPoint.Position);
                                _replicateTeleportPosition = true;
                            }
                            else
                            {
                                SpawnClone(Guid.Empty, spawnPoint.Position, null);
                            }
                        }

                        // Forces a sync so the teleport flag and position reach peers; the damage
                        // count restarts for the new clones.
                        ForceNetworkSync = true;

                        _damageSinceCloned = 0;
                        _fsm.ChangeState((byte)ShredderState.Appear);
                        return;
                    }
                    break;
                case FSM.StateStep.Destructor:
                    StopAction();
                    HasArmor = false;
                    break;
            }
        }

        /// <summary>
        /// Faces the current target while the animation plays; the authority refreshes the target
        /// and goes Idle when it ends. Clones start here from Reset, and the boss enters it after
        /// summoning.
        /// </summary>
        void StateAppear(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    this.Animator.CurrentAnimationID = this.AppearAnim.GetAnimID();
                    this.UpdateTarget();
                    this.Face(this.Target);
                    break;
                case FSM.StateStep.Tick:
                    if (HasAuthority && this.Animator.Finished)
                    {
                        this.UpdateTarget();
                        _fsm.ChangeState((byte)EnemyState.Idle);
                        return;
                    }
                    break;
            }
        }

        /// <summary>
        /// The clone dies at once, falls with normal gravity and keeps only downward Z speed; the
        /// authority despawns it after the animation.
        /// </summary>
        protected void StateCloneKO(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    this.Die();
                    this.Animator.CurrentAnimationID = this.CloneKOAnim.GetAnimID();
                    this.BodyComponent.Displacement.Acceleration = Vector3.UnitZ * GravityAcceleration;
                    this.BodyComponent.Displacement.Speed = new Vector3(0, 0, Math.Min(this.BodyComponent.Displacement.Speed.Z, 0f));
                    this.BodyComponent.Displacement.MaxSpeed = Vector3.UnitZ * GravityMaxSpeed;
                    break;
                case FSM.StateStep.Tick:
                    if (HasAuthority && Animator.Finished)
                    {
                        this.Despawn();
                        return;
                    }
                    break;
            }
        }
    }
}
