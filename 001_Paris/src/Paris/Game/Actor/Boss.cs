/*
 * Provides the shared behaviour of boss enemies: an intro state, maximum HP scaled by player count
 * at fight start, summon groups released at HP-ratio thresholds, and a second death state machine
 * that plays the KO sequence. The main _fsm holds Intro, Outro and the inherited states.
 * _bossDeathFSM is started from StateKO and ticked from StateKO's Tick and PostTick, so the death
 * states run only while the main machine sits in KO. When every counted boss has finished its
 * death wait, the last one triggers level completion and its own Outro state. MaxHP and the death
 * state are written into the network packet ahead of the base data, and the reader reads them back
 * in the same order.
 */
using Range = CalteRia.Types.Range;
using System;
using System.Collections.Generic;
using Paris;
using CalteRia;
using CalteRia.GameObject;
using CalteRia.System;
using CalteRia.Graphics;
using System.ComponentModel;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using CalteRia.Physic;
using System.IO;
using CalteRia.Damage;
using CalteRia.Messaging;
using CalteRia.Types;
using CalteRia.Audio;
using CalteRia.Cutscenes;
using CalteRia.Graphics.Animations;
using Paris.Game.HUD;
using Paris.System;
using Paris.System.FSM;
using Paris.System.Input;
using CalteRia.Game.Data;
using CalteRia.Scene;
using Paris.Game.Data;
using CalteRia.System.Achievements;
using CalteRia.System.Helper;
using Paris.Game.Damage;
using CalteRia.System.Localisation;
using CalteRia.Context;
using Paris.Game.System;
using CalteRia.System.Networking;
using Microsoft.Xna.Framework.Input;

namespace Paris.Game.Actor
{
	/// <summary>
	/// Subclasses supply SelectAttack and TryStartAttack, which StateIdle calls, and can override
	/// the virtual death-state and flag members to change the KO sequence.
	/// </summary>
	public abstract class Boss : Enemy, IHealthBlink
	{
		/// <summary>
		/// These values are cast to byte and used as state ids in _bossDeathFSM. AddStates
		/// registers NotDead, Staggering, Falling and PostWait in that order, and registers no
		/// state for Custom.
		/// </summary>
		public enum BossDeathState
		{
			NotDead,
			Staggering,
			Falling,
			PostWait,
			Custom
		}

		/// <summary>
		/// These values are cast to byte and passed to _fsm, so Intro is 18, Outro is 19 and Custom
		/// is 20.
		/// </summary>
		protected enum BossState
		{
			Intro = 18,
			Outro,
			Custom
		}

		protected const float BOSS_DEATH_WAIT_DURATION = 2.0f;

		/// <summary>
		/// The Category attributes below use these strings to group the editable properties by
		/// section.
		/// </summary>
		protected const string CATEGORY_CLASS_BOSS = "Class - Boss";
		protected const string CATEGORY_CLASS_BOSS_ENRAGED = "Class - Boss - Enraged";
		protected const string CATEGORY_CLASS_BOSS_DEATH = "Class - Boss - Death";
		protected const string CATEGORY_INSTANCE_BOSS = "Instance - Boss";
		protected const string CATEGORY_INSTANCE_BOSS_SUMMONS = "Instance - Boss - Summons";

		// ------------------------------------------

		protected FSM _bossDeathFSM = new FSM();

		/// <summary>
		/// When true, finishing this boss's death only removes it from the wave. It never sends
		/// LevelCompleted and never enters Outro.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category(CATEGORY_INSTANCE_BOSS)]
		[Description("")]
		public bool MidBoss { get; set; }

		// Intro

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category(CATEGORY_INSTANCE_BOSS)]
		[Description("Name of the animated object to hide when the boss fight starts.")]
		public string IntroCutsceneObjectName { get; set; } = "";

		// Outro

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category(CATEGORY_INSTANCE_BOSS)]
		[Description("Name of the CutscenePlayer to launch after KO.")]
		public string OutroCutsceneObjectName { get; set; } = "";

		/// <summary>
		/// ShowLevelCompletion hands this name to the MainHUD before it shows the completion
		/// screen.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category(CATEGORY_INSTANCE_BOSS)]
		[Description("Name of the CutscenePlayer to launch after the level completion HUD is accepted.")]
		public string PostCreditCutsceneObjectName { get; set; } = "";

		// Game Settings

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category(CATEGORY_INSTANCE_BOSS)]
		[Description("Number of HP added for each additional player present when the fight starts.")]
		public int MaxHPGainPerAdditionalPlayer { get; set; } = 24;

		/// <summary>
		/// ComputeBossMaxHP uses this value in place of MaxHPGainPerAdditionalPlayer when Rank is
		/// 2. Zero or a negative value keeps the default.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category(CATEGORY_INSTANCE_BOSS)]
		[Description("")]
		public int MaxHPGainRank2PerAdditionalPlayer { get; set; }

		/// <summary>
		/// ComputeBossMaxHP uses this value in place of MaxHPGainPerAdditionalPlayer when Rank is
		/// 3. Zero or a negative value keeps the default.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category(CATEGORY_INSTANCE_BOSS)]
		[Description("")]
		public int MaxHPGainRank3PerAdditionalPlayer { get; set; }

		// Music

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category(CATEGORY_INSTANCE_BOSS)]
		[Description("Music to play during the boss fight")]
		public string Music { get; set; } = "BOSS_Main_Loop_A";

		/// <summary>
		/// Init preloads this intro together with Music.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category(CATEGORY_INSTANCE_BOSS)]
		[Description("Music to play during the boss fight")]
		public string MusicIntro { get; set; } = "BOSS_Main_Intro";

		/// <summary>
		/// Tick switches to this track once the average HP ratio of the live bosses drops to the
		/// standard blink ratio. The switch happens only while Music is the current track and only
		/// if the two names differ.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category(CATEGORY_INSTANCE_BOSS)]
		[Description("Music to play when the boss is low on health.")]
		public string MusicLow { get; set; } = "BOSS_Main_Loop_B";

		/// <summary>
		/// This intro is passed along with MusicLow to PlayMusic when the low-health switch
		/// happens.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category(CATEGORY_INSTANCE_BOSS)]
		[Description("Music to play when the boss is low on health.")]
		public string MusicLowIntro { get; set; } = "BOSS_Main_Transition_to_Loop_B";

		// Enraged Mode

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BOSS_ENRAGED)]
		[Description("HP Ratio before the boss enters Enraged Mode.")]
		public float EnragedHPRatio {
			// IsEnraged tests HPRatio against this value inclusively. With 0.5, the boss is
			// enraged at half health or less.
			get;
			set;
		} = 0.5f;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BOSS_ENRAGED)]
		[Description("Movement speed multiplier in Enraged Mode.")]
		public float EnragedMovementSpeedFactor {
			get;
			set;
		} = 1.35f;

		// Summons

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category(CATEGORY_INSTANCE_BOSS_SUMMONS)]
		[Description("The possible summons the boss has available.")]
		public List<BossSummonInfo> Summons {
			// Each entry's HPRatio works as a threshold. The active set is every entry sharing the
			// smallest threshold that is still at or above the boss's current HP ratio.
			get;
			set;
		} = new List<BossSummonInfo>();

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category(CATEGORY_INSTANCE_BOSS_SUMMONS)]
		[Description("Maximum number of summons the boss can spawn at once.")]
		public int SummonMaxCount {
			// This caps the size of _activeSummons, and Init also passes it as the pool size for
			// each summon group.
			get;
			set;
		} = 8;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category(CATEGORY_INSTANCE_BOSS_SUMMONS)]
		[Description("Initial cooldown before the boss starts summoning enemies, when possible")]
		public Range InitialSummonCooldown {
			// A new value is drawn from this range on Reset and after a SummonOnce entry has
			// spawned.
			get;
			set;
		} = new Range(2.0f, 3.0f);

		/// <summary>
		/// Starting at -1 means the first UpdateSummons call after Reset sees a changed threshold
		/// and builds _summonOptions.
		/// </summary>
		protected float _summonHPRatio = -1;

		/// <summary>
		/// Summons this boss spawned. UpdateSummons drops entries that became inactive or whose
		/// Creator is no longer this boss.
		/// </summary>
		protected List<GameObject2d> _activeSummons = new List<GameObject2d>();
		/// <summary>
		/// Reusable scratch list for TrySpawnSummon, cleared before each use.
		/// </summary>
		protected List<GameObject2d> _tempGameObjectList = new List<GameObject2d>();

		// Boss Death

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BOSS_DEATH)]
		[Description("Duration in seconds to shake during death")]
		public float BossDeathShakeDuration {
			// Used as the stagger shake length outside Survival. Survival takes its duration from
			// GameSettings instead.
			get;
			set;
		} = 0.7f;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BOSS_DEATH)]
		[Description("Amplitude in pixels to shake during death")]
		public float BossDeathShakeAmplitude {
			get;
			set;
		} = 1.5f;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BOSS_DEATH)]
		[Description("How fast to cycle the shake effect.")]
		public float BossDeathShakeFrequency {
			get;
			set;
		} = 12.0f;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BOSS_DEATH)]
		[Description("Number of times the boss death can bounce")]
		public int BossDeathBounceCount {
			// The number of ground contacts in the Falling state before PostWait begins. Only the
			// first contact plays the KO sound, animation and dust.
			get;
			set;
		} = 3;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BOSS_DEATH)]
		[Description("Minimum X speed to give if a vertical bounce occurs")]
		public float BossDeathBounceVerticalReboundMinSpeedX {
			// After a rebound, any X speed below this magnitude is raised to it. A zero X speed
			// gets a random direction.
			get;
			set;
		} = 30;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BOSS_DEATH)]
		[Description("Initial X impulse of the bounce")]
		public float BossDeathFallImpulseX {
			// The Falling state starts with an X speed of -HorizontalValue times this value. Three
			// times this value also caps the rebound X speed, so the default of 100 gives a cap of
			// 300.
			get;
			set;
		} = 100;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BOSS_DEATH)]
		[Description("Initial Y impulse of the bounce when a normal attack initiates the bounce")]
		public float BossDeathFallImpulseZ {
			// The upward Z speed given when the Falling state begins.
			get;
			set;
		} = 300;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BOSS_DEATH)]
		[Description("Deceleration of the bounce in X")]
		public float BossDeathBounceDecelX {
			// Used as the X acceleration while falling.
			get;
			set;
		} = 60.0f;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BOSS_DEATH)]
		[Description("Rebound scale vector when bouncing horizontally")]
		public Vector3 BossDeathBounceHorizontalReboundMultiplier {
			get;
			set;
		}
		 = new Vector3(1.2f, 0, 1.1f);

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BOSS_DEATH)]
		[Description("Rebound scale in X when bouncing vertically")]
		public float BossDeathBounceVerticalReboundMultiplierX {
			// Each rebound multiplies the absolute X speed by this value before the cap applies.
			// With the default 1.2, an X speed of 100 becomes 120.
			get;
			set;
		} = 1.2f;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BOSS_DEATH)]
		[Description("Rebound speed in Z when bouncing vertically")]
		public float BossDeathBounceVerticalReboundZ {
			// The rebound Z speed is this value divided by max(bounce count × extra factor, 1).
			// With the defaults, bounce 1 gives 220/1 = 220 and bounce 2 gives 220/1.8 ≈ 122.
			get;
			set;
		} = 220;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BOSS_DEATH)]
		[Description("Rebound speed in Z when bouncing vertically")]
		public float BossDeathBounceVerticalReboundExtraFactor {
			// Scales how quickly later rebounds lose height. Products below 1 are clamped to 1, so
			// they do not enlarge the rebound.
			get;
			set;
		} = 0.9f;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BOSS_DEATH)]
		[Description("")]
		public int BossDeathCameraBoundsOffsetHorizontal {
			// Applied to CollisionCameraBoundsOffsetHorizontal once all counted bosses are KO, and
			// reset to 0 when the KO state exits.
			get;
			set;
		} = 64;

		// Animation

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Animation")]
		[Description("The animation to play when this boss is KO and is falling down.")]
		public AnimationID KOFallAnim {
			// Init binds this to the boss's Animator. The Staggering state plays it while the boss
			// is still airborne, and the Falling state plays it when it is valid.
			get;
			set;
		} = new AnimationID("Fall");

		// Sound

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Sound")]
		[Description("")]
		public SoundID BossDeathStaggerStartSound {
			// Played when the staggering boss first touches the ground, except in Survival. The KO
			// voice-over waits for this sound to finish.
			get;
			set;
		} = new SoundID("Boss_Down");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Sound")]
		[Description("The sound to play after this boss is KO and bounces for the last time on the ground.")]
		public SoundID KOSound {
			// Played on the first ground contact of the Falling state.
			get;
			set;
		} = new SoundID();

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Sound")]
		[Description("The voice over to play after this boss is KO and bounces for the last time on the ground.")]
		public SoundID KOVOSound {
			// Tick plays this after the first fall contact, once BossDeathStaggerStartSound is no
			// longer playing.
			get;
			set;
		} = new SoundID();

		// HUD

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - HUD")]
		[Description("")]
		public LocID HUDName {
			// Sent as the boss name in every BossHUD message.
			get;
			set;
		} = new LocID();

		// ------------------------------------------

		protected int _summonIndex = 0;
		/// <summary>
		/// Counts down in UpdateSummons. A summon is attempted once it reaches zero or less.
		/// </summary>
		protected float _summonCooldownTimer = 0;
		/// <summary>
		/// Once a SummonOnce entry has spawned, this blocks any further spawning until the HP
		/// threshold changes.
		/// </summary>
		protected bool _summonOnceCompleted = false;

		/// <summary>
		/// Set on the first ground contact or on a pit fall during Staggering. It starts the shake
		/// countdown that leads to Falling.
		/// </summary>
		private bool _bossDeathLanded;
		protected float _bossDeathShakeTimer;
		/// <summary>
		/// Grows only while the death machine is in PostWait. IsBossDeathCompleted compares it to
		/// PostDeathWaitDuration.
		/// </summary>
		protected float _bossDeathWaitTimer = 0;
		/// <summary>
		/// Ensures the all-bosses-KO cleanup runs once per KO entry for this boss.
		/// </summary>
		protected bool _bossCleanupApplied = false;
		/// <summary>
		/// Ensures the post-death checks (leaving the wave, level completion, Outro) run once per
		/// KO entry.
		/// </summary>
		private bool _bossPostDeathApplied = false;
		/// <summary>
		/// Counts ground contacts during Falling. It is reset in Falling's constructor.
		/// </summary>
		private int _bossDeathBounceCounter = 0;

		/// <summary>
		/// Ensures StateOutro shows the completion HUD, or leaves the wave, only once per Reset.
		/// </summary>
		private bool _sentCompletionScreenRequest = false;

		/// <summary>
		/// The entries for the current HP threshold, in shuffled order. _summonIndex walks through
		/// them.
		/// </summary>
		private List<BossSummonInfo> _summonOptions = new List<BossSummonInfo>();

		/// <summary>
		/// Set whenever damage lands or KO begins. Tick sends the BossHUD update when this boss has
		/// authority, then clears it.
		/// </summary>
		public bool SendUpdateBossHPMessage {
			get;
			set;
		} = false;

		/// <summary>
		/// Set after ComputeBossMaxHP so that ShouldUpdateNetwork forces a packet.
		/// WritePacketInternal clears it.
		/// </summary>
		protected bool _replicateMaxHP = false;
		/// <summary>
		/// Raised on the first fall contact so that Tick can play the KO voice-over after the
		/// stagger sound ends.
		/// </summary>
		private bool _shouldPlayKOVO = false;

		// ------------------------------------------
		public Boss()
		{
			HasBigDust = true;

			// The score reward goes to every player, not only to the one who landed the hit.
			ScoreReward = 5;
			ScoreRewardType = RewardType.AllPlayers;

			// Created in the constructor because it needs this instance. Its Init is called later,
			// from Init.
			_healthBlink = new HealthBlinkBoss(this);
		}

		protected HealthBlinkBoss _healthBlink;
		public virtual int CurrentHealthBlinkRate => _healthBlink.CurrentRate;

		public override void Init()
		{
			base.Init();

			// Binds the fall animation to this boss's Animator before the death states use it.
			KOFallAnim.Source = Animator;

			_healthBlink.Init();

			var cutscene = Scene2d.Active.GetGameObject2dByName(OutroCutsceneObjectName);
			if (cutscene != null) {
				// Cache cutscene to re-activate, but disable it so it initializes completely
				cutscene.StartActive = false;
				cutscene.Active = false;
			}

			// Generate any relevant pools back up
			// Because we removed the global group pool from enemies, the creator of the group must handle it, or it will
			// not get the pool generated.
			// If you get Error in Engine.Scene.GameObjectPoolManager.GetGroupGOPoolGroupFromRegistry once on spawn from a boss, it means
			// the creator did not generate a pool for this purpose! You need to add it accordingly!
			if (GameContextManager.Singleton.EditorMode == false) {
				// Skipped in editor mode. Summon entries whose group does not resolve get no pool.
				foreach (var summonInfo in Summons) {
					GameObjectGroup group = summonInfo.SpawnGroup.GetGroup();
					if (group != null) {
						GameObjectPoolManager.Singleton.AddInstancedGroupPool(summonInfo.SpawnGroup, SummonMaxCount);
					}
				}
			}

			// Both tracks are preloaded, so the later switch in Tick does not have to load
			// MusicLow.
			AudioManager.Singleton.PreloadMusic(Music, MusicIntro, 0.0f);
			AudioManager.Singleton.PreloadMusic(MusicLow, MusicLowIntro, 0.0f);
		}

		public override void Uninit()
		{
			base.Uninit();

			// Only the lists are cleared here. Despawning the summons is left to Reset and to
			// StateKO's cleanup.
			_summonOptions.Clear();
			_activeSummons.Clear();
			_tempGameObjectList.Clear();
		}

		protected override void AddStates()
		{
			base.AddStates();

			// Main FSM
			_fsm.AddState(new FSM.State(StateIntro));
			_fsm.AddState(new FSM.State(StateOutro));

			// Boss Death FSM
			_bossDeathFSM.Init();
			_bossDeathFSM.AddState(new FSM.State(BossDeathStateNotDead));
			_bossDeathFSM.AddState(new FSM.State(BossDeathStateStaggering));
			_bossDeathFSM.AddState(new FSM.State(BossDeathStateFalling));
			_bossDeathFSM.AddState(new FSM.State(BossDeathStatePostWait));
		}

		public override void Reset()
		{
			base.Reset();

			if (BodyComponent != null) {
				// Remove collision with other enemies
				BodyComponent.CollisionMask |= CollisionFlag.ENEMY;
			}

			// The death machine goes back to NotDead before anything else, so WritePacketInternal
			// stops sending a death state.
			_bossDeathFSM.SetState((byte)BossDeathState.NotDead);

			// Despawn all spawns immediately.
			CleanupSpawnedObjects(false);

			_summonOptions.Clear();
			_summonIndex = 0;
			_summonHPRatio = -1;
			// The first summon waits a random delay from InitialSummonCooldown after a reset.
			_summonCooldownTimer = InitialSummonCooldown.GetRandomFloat();
			_summonOnceCompleted = false;
			_activeSummons.Clear();
			_tempGameObjectList.Clear();

			SendUpdateBossHPMessage = false;
			_replicateMaxHP = false;
			_shouldPlayKOVO = false;

			// Start intro
			if (GameContextManager.Singleton.EditorMode == false) {
				// Summon-group members already placed in the scene are switched off and marked not
				// to start active, leaving them inactive until TrySpawnSummon spawns them through
				// the pool.
				foreach (var summonInfo in Summons) {
					GameObjectGroup group = summonInfo.SpawnGroup.GetGroup();
					if (group != null) {
						foreach (var item in group.Members) {
							var go = Scene2d.Active.Registry.Resolve(item.Key);
							if (go != null) {
								go.StartActive = false;
								go.Active = false;
							}
						}
					}
				}

				// Outside the editor, every reset sends the boss back into Intro. StopIntro then
				// runs when Intro exits.
				_fsm.SetState((byte)BossState.Intro);
			}

			_sentCompletionScreenRequest = false;
		}

		public override bool Hurt(DamageInfo dmg)
		{
			bool didDamage = base.Hurt(dmg);

			// If the killing blow is the player's special attack, achievement 20 is unlocked on
			// that player's save.
			if (didDamage && _damageTaker.IsDead) {
				// On first boss down, check for relevant achievements
				if (dmg is DamageInfoEx dmgInfo && dmg.Owner is Player p) {
					if (dmgInfo.Attack.Name == p.SpecialAttackName) {
						AchievementManagerBase.Singleton.UnlockAchievement(20, p.CurrentSave);
					}
				}
			}

			// Any damage that lands marks the boss bar for an update on the next Tick.
			if (didDamage) {
				SendUpdateBossHPMessage = true;
			}

			return didDamage;
		}

		public override void HurtDirect(int damage)
		{
			base.HurtDirect(damage);
			SendUpdateBossHPMessage = true;
		}

		// Compute Boss Max HP
		protected void ComputeBossMaxHP()
		{
			// Only the authority computes HP. Others receive MaxHP through ReadPacketInternal.
			if (HasAuthority) {
				int extra = 0;

				// If tougher enemies custom setting
				if (GameInfo.Singleton.DifficultySetting == Difficulty.Hard || CustomGameConfig.Singleton.IsActive(CustomGameSetting.TougherEnemies)) {
					extra = 1;
				}

				int prhp = MaxHPGainPerAdditionalPlayer;
				// Rank 1, or a rank without its own value, keeps MaxHPGainPerAdditionalPlayer.
				switch (Rank) {
					case 2:
						if (MaxHPGainRank2PerAdditionalPlayer > 0) {
							prhp = MaxHPGainRank2PerAdditionalPlayer;
						}
						break;
					case 3:
						if (MaxHPGainRank3PerAdditionalPlayer > 0) {
							prhp = MaxHPGainRank3PerAdditionalPlayer;
						}
						break;
				}

				// The bonus is added to the current MaxHP. Example: 3 players on Hard at rank 1
				// with the default 24 gives (3 - 1 + 1) × 24 = 72 extra HP. One player on another
				// difficulty with no tougher-enemies setting gives 0.
				MaxHP += (PlayerManager.Singleton.Players.Count - 1 + extra) * prhp;
				// HP is restored to the new maximum, so the fight starts at full health.
				HP = MaxHP;

				// Quickly replicate MaxHP
				_replicateMaxHP = CanReplicate;
			}
		}

		public override void Render()
		{
			base.Render();

			// Ranks above 1 draw a "Rank N" label at the boss's screen position.
			if (Rank > 1) {
				Renderer.Singleton.DrawTextAligned(0, Position2D, "Rank " + Rank, Color.Orange, Color.Black, Renderer.Alignment.Centered);
			}
		}

		protected override void ProcessAttackResult(AttackResult attackResult, AttackResultProcessType processType)
		{
			base.ProcessAttackResult(attackResult, processType);

			// Damage dealt through an attack result also refreshes the boss bar, but only on the
			// authority.
			if (HasAuthority && attackResult.DidDamage) {
				SendUpdateBossHPMessage = true;
			}
		}

		protected virtual void OnIntroDone()
		{
			// Leaving Intro runs StateIntro's destructor, which calls StopIntro.
			_fsm.ChangeState((byte)EnemyState.Idle);
		}

		protected virtual void StopIntro()
		{
			// Hides the intro animated object, resumes the Animator that StateIntro may have
			// stopped, then scales HP. This order means the Started message carries the scaled
			// HPRatio.
			var intro = Scene2d.Active.GetGameObject2dByName(IntroCutsceneObjectName) as BasicAnimatedGameObject;
			if (intro != null) {
				intro.Active = false;
			}

			Animator.Resume();

			ComputeBossMaxHP();

			if (HasAuthority) {
				// Show Boss HUD
				if (HasBossBar) {
					// The Started message carries the rank as well as the name and HP ratio. Later
					// Update messages from Tick omit it.
					MessageSystem.Singleton.SendMessage(null, (int)GameNetworkMessageType.BossHUD, new BossHUDMessageExtraInfo(BossMessageType.Started, HUDName, HPRatio, (byte)Rank));
				}
				MessageSystem.Singleton.SendMessage(null, (int)GameNetworkMessageType.PlayerStartBoss, new GameObjectNetworkMessageExtraInfo(this));
			}
		}

		// ------------------
		// Summons

		protected abstract void SelectAttack();
		/// <summary>
		/// StateIdle calls this with false every idle tick on the authority, and calls SelectAttack
		/// only when it returns true.
		/// </summary>
		protected abstract bool TryStartAttack(bool isPriorityRequest);

		/// <summary>
		/// Returns the smallest summon threshold at or above the current HP ratio, or 1 if none
		/// qualifies. Example: thresholds 0.75, 0.5 and 0.25 give 0.75 at HP ratio 0.6 and 0.5 at
		/// HP ratio 0.4. At 0.2 no threshold qualifies, so the result is 1.
		/// </summary>
		protected float FindClosestSummonHPRatio()
		{
			var curRatio = HPRatio;
			var closestRatio = 1f;
			foreach (var summonInfo in Summons) {
				if (curRatio <= summonInfo.HPRatio && summonInfo.HPRatio <= closestRatio) {
					closestRatio = summonInfo.HPRatio;
				}
			}

			return closestRatio;
		}

		/// <summary>
		/// The exact float comparison matches because summonHPRatio is read from these same
		/// entries, or is the 1 default.
		/// </summary>
		protected void FindSummonsByHPRatio(List<BossSummonInfo> results, float summonHPRatio)
		{
			results.Clear();

			foreach (var summonInfo in Summons) {
				if (summonInfo.HPRatio == summonHPRatio) {
					results.Add(summonInfo);
				}
			}
		}

		// Should be called OnBossKO
		protected virtual void CleanupSpawnedObjects(bool kill)
		{
			if (HasAuthority) {
				// Kill summons
				for (int i = _activeSummons.Count - 1; i >= 0; i--) {
					GameObject2d go = _activeSummons[i];
					if (go != null && go.Active && go.Creator == this) {
						Character ch = go as Character;

						if (!go.IsDespawning) {
							if (kill && ch != null && ch.IsVisibleOnScreen) {
								Enemy en = ch as Enemy;
								if (en != null) {
									en.CanBeExplodingEnemy = false;
								}
								if (!ch.IsKO) {
									ch.Kill();
								}
							} else {
								go.Despawn();
							}
						}

						// Creator is cleared even for a summon that is already despawning, so it
						// no longer counts as this boss's summon.
						go.Creator = null;
					}
				}

				// Kill Summon Projectiles
				foreach (GameObject2d go in Scene2d.Active.GetGameObjectsOfType<Projectile>()) {
					Projectile pr = go as Projectile;
					if (pr != null && pr.Active) {
						if (pr.Owner == this) {
							if (kill && pr.IsVisibleOnScreen) {
								pr.Kill();
							} else {
								pr.Despawn();
							}
						}
					}
				}
			}

			// Clear pool group
			_activeSummons.Clear();
		}

		/// <summary>
		/// Expects _summonOptions to hold at least one entry with _summonIndex in range, as
		/// UpdateSummons ensures. Example: with a cap of 8, 6 active summons and a group of 4 valid
		/// members, 10 would exceed the cap, so the members are shuffled and 2 of them are spawned.
		/// Returns false when the group does not resolve or the cap is already reached.
		/// </summary>
		protected bool TrySpawnSummon()
		{
			BossSummonInfo spawnSummon = _summonOptions[_summonIndex];
			GameObjectGroup group = spawnSummon.SpawnGroup.GetGroup();

			// Check the count before trying to spawn
			// Otherwise, the first pool that is deactivated could be itself
			if (group != null && _activeSummons.Count < SummonMaxCount) {
				// Spawn group and add summons to summon list
				if (_activeSummons.Count + group.GetValidMemberCount() <= SummonMaxCount) {
					// Spawn a whole group
					_tempGameObjectList.Clear();
					GameObjectPoolManager.Singleton.SpawnInstancedGroup(
						spawnSummon.SpawnGroup,
						_tempGameObjectList
					);

					// Each spawned member is tagged with this boss as Creator, which the pruning
					// in UpdateSummons and the cleanup rely on.
					foreach (GameObject2d go in _tempGameObjectList) {
						go.Creator = this;
						_activeSummons.Add(go);
					}
				} else {
					// Spawn a partial group

					_tempGameObjectList.Clear();

					foreach (var item in group.Members) {
						var go = Scene2d.Active.Registry.Resolve(item.Key);
						if (go != null) {
							_tempGameObjectList.Add(go);
						}
					}

					Helpers.Shuffle(_tempGameObjectList, ParisMath.DefaultRandomizer);

					var spawnCount = SummonMaxCount - _activeSummons.Count;
					for (int i = 0; i < spawnCount; i++) {
						var go = GameObjectPoolManager.Singleton.SpawnSceneInstance(_tempGameObjectList[i]);
						go.Creator = this;
						_activeSummons.Add(go);
					}
				}

				return true;
			}

			return false;
		}

		protected void UpdateSummons(float deltaTime)
		{
			// Control summon spawning
			if (HasAuthority == false) {
				return;
			}

			// Validate active summons
			// Some of them can be out of sync here
			for (int i = _activeSummons.Count - 1; i >= 0; i--) {
				GameObject2d go = _activeSummons[i];
				if (go.Active == false || go.Creator != this) {
					_activeSummons.RemoveAt(i);
				}
			}

			float prevSummonHPRatio = _summonHPRatio;

			_summonHPRatio = FindClosestSummonHPRatio();

			// New circumstances for summons?
			if (_summonHPRatio != prevSummonHPRatio) {
				FindSummonsByHPRatio(_summonOptions, _summonHPRatio);
				_summonOnceCompleted = false;

				if (_summonOptions.Count > 0) {
					// Shuffle the order once we find new valid summon options
					Helpers.Shuffle(_summonOptions, ParisMath.DefaultRandomizer);
					_summonIndex = 0;
				}
			}

			if (_summonOptions.Count > 0) {
				_summonCooldownTimer -= deltaTime;

				// If TrySpawnSummon fails, the timer stays at zero or below and the spawn is
				// retried on the next tick.
				if (_summonCooldownTimer <= 0 && _summonOnceCompleted == false) {
					BossSummonInfo curInfo = _summonOptions[_summonIndex];

					if (TrySpawnSummon()) {
						// A SummonOnce entry blocks further spawning at this threshold. Other
						// entries advance the index, and the list is reshuffled after a full pass.
						if (curInfo.SummonOnce) {
							_summonOnceCompleted = true;
							_summonCooldownTimer = InitialSummonCooldown.GetRandomFloat();
						} else {
							_summonCooldownTimer = curInfo.SpawnCooldown.GetRandomFloat();
							_summonIndex++;

							if (_summonIndex >= _summonOptions.Count) {
								Helpers.Shuffle(_summonOptions, ParisMath.DefaultRandomizer);
								_summonIndex = 0;
							}
						}
					}
				}
			}
		}

		private void ShowLevelCompletion()
		{
			// Assumes the active scene's HUD is a MainHUD.
			MainHUD hud = Scene2d.Active.HUD as MainHUD;
			hud.PostCreditCutscene = PostCreditCutsceneObjectName;
			hud.ShowCompletionHUD();
		}

		/// <summary>
		/// Scans every Boss in the active scene. Inactive bosses and bosses that are not
		/// death-counted are ignored, and an empty scene returns true.
		/// </summary>
		public static bool AllBossesKO()
		{
			foreach (GameObject2d go in Scene2d.Active.GetGameObjectsOfType<Boss>()) {
				Boss b = go as Boss;
				if (b != null && b.Active && b.IsBossDeathCounted && !b.IsKO) {
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Uses the same filter as AllBossesKO, but checks that every counted boss has finished its
		/// death wait.
		/// </summary>
		public static bool AllBossesDeathCompleted()
		{
			foreach (GameObject2d go in Scene2d.Active.GetGameObjectsOfType<Boss>()) {
				Boss b = go as Boss;
				if (b != null && b.Active && b.IsBossDeathCounted && !b.IsBossDeathCompleted) {
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Averages only live, counted, non-KO bosses and returns 0 when there are none. Tick
		/// compares this value with the low-health music threshold.
		/// </summary>
		public static float GetAverageBossHPRatio()
		{
			float sum = 0;
			int count = 0;
			foreach (GameObject2d go in Scene2d.Active.GetGameObjectsOfType<Boss>()) {
				Boss b = go as Boss;
				if (b != null && b.Active && b.IsBossDeathCounted && !b.IsKO) {
					sum += b.HPRatio;
					count++;
				}
			}

			if (count == 0) {
				return 0;
			}

			return sum / count;
		}

		// ------------------
		// Replication

		protected override bool ShouldReplicateAnimator(bool forGameSync)
		{
			// Force Animator replication on game sync ! We need to set the correct animation at all times.
			return base.ShouldReplicateAnimator(forGameSync) || forGameSync;
		}

		protected override void WritePacketInternal(BinaryWriter packetWriter, bool forGameSync)
		{
			// MaxHP is written on every packet, so clearing the flag here ends the forced update.
			packetWriter.Write(MaxHP);
			_replicateMaxHP = false;

			if (ReplicateFSM) {
				// The death state is written only when it changed, or during a game sync, and
				// never while it is NotDead. A bool prefix tells the reader whether a byte
				// follows.
				bool serializeState = (forGameSync || _bossDeathFSM.HasChanged) && !_bossDeathFSM.IsInState((byte)BossDeathState.NotDead);

				packetWriter.Write(serializeState);
				if (serializeState) {
					packetWriter.Write((byte)_bossDeathFSM.CurrentState);
				}
			}

			base.WritePacketInternal(packetWriter, forGameSync);
		}

		public virtual bool CanNetworkChangeToBossDeathState(byte deathState)
		{
			return true;
		}

		/// <summary>
		/// Reads the fields in the same order that WritePacketInternal wrote them. Outside a game
		/// sync, each received death state must pass CanNetworkChangeToBossDeathState, which
		/// accepts everything here.
		/// </summary>
		protected override void ReadPacketInternal(BinaryReader packetReader, bool forGameSync)
		{
			MaxHP = packetReader.ReadInt32();

			if (ReplicateFSM) {
				bool stateChange = packetReader.ReadBoolean();
				if (stateChange) {
					byte deathState = (byte)packetReader.ReadByte();
					if (forGameSync || CanNetworkChangeToBossDeathState(deathState)) {
						_bossDeathFSM.ChangeState(deathState);
					}
				}
			}

			base.ReadPacketInternal(packetReader, forGameSync);
		}

		public override void Tick(float deltaTime)
		{
			base.Tick(deltaTime);
			_healthBlink.Tick();

			// Because this only runs while Music is the current track, the switch to MusicLow
			// happens once.
			if (MusicLow != Music && AudioManager.Singleton.CurrentMusicName == Music && 
				GetAverageBossHPRatio() <= GameSettings.Singleton.BossHealthBlinkStandardHPRatio && ShouldChangeMusic &&
				IsDead == false) {
				AudioManager.Singleton.StopMusic(0);
				AudioManager.Singleton.PlayMusic(MusicLow, MusicLowIntro);
			}

			// Waits for the stagger sound to stop, so the voice-over does not overlap it.
			if (_shouldPlayKOVO) {
				if (!AudioManager.Singleton.IsSoundPlaying(BossDeathStaggerStartSound)) {
					AudioManager.Singleton.PlaySound(KOVOSound);
					_shouldPlayKOVO = false;
				}
			}

			if (CanUpdateSummons) {
				UpdateSummons(deltaTime);
			}

			// Non-authority instances clear the flag without sending anything.
			if (SendUpdateBossHPMessage) {
				if (HasAuthority) {
					if (HasBossBar) {
						MessageSystem.Singleton.SendMessage(null, (int)GameNetworkMessageType.BossHUD, new BossHUDMessageExtraInfo(BossMessageType.Update, HUDName, HPRatio));
					}
				}

				SendUpdateBossHPMessage = false;
			}
		}

		public override void LogDump()
		{
		}

		// ------------------
		// FSM

		protected virtual void StateIntro(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep) {
				case FSM.StateStep.Constructor:
					// In Survival, the boss idles and cannot be hurt until the host sees the
					// survival arena active. In other modes, Intro ends on its first tick.
					if (GameInfo.Singleton.GameMode == GameMode.Survival) {
						PlayAnimation(IdleAnim.ID);
						CanBeHurt = false;
					} else {
						StopAnimation();
					}
					break;
				case FSM.StateStep.Tick:
					if (GameInfo.Singleton.GameMode == GameMode.Survival) {
						if (NetworkManagerBase.Singleton.IsHost) {
							var ctx = ContextManager.Singleton.CurrentContext as SurvivalContext;
							if (ctx != null) {
								if (ctx.Manager.IsInArena) {
									OnIntroDone();
								}
							}
						}
					} else {
						OnIntroDone();
					}
					break;
				// StopIntro runs however Intro exits, and the boss becomes hurtable again.
				case FSM.StateStep.Destructor:
					StopIntro();
					CanBeHurt = true;
					break;
			}
		}

		protected virtual void StateOutro(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep) {
				case FSM.StateStep.Constructor:
					CanBeHurt = false;
					CanDoDamage = false;

					// Marks the player who landed the KO as having dealt the final hit on the
					// boss.
					if (_koInstigator != null) {
						_koInstigator.FinalHitOnBoss = true;
					}

					var cutscene = Scene2d.Active.GetGameObject2dByName(OutroCutsceneObjectName);
					if (cutscene != null) {
						// Ready to animate, cutscene!
						cutscene.Active = true;
					}
					break;
				case FSM.StateStep.Tick:
					// Wait for cutscene to end
					if (!_sentCompletionScreenRequest) {
						CutscenePlayer player = Scene2d.Active.GetGameObject2dByName(OutroCutsceneObjectName) as CutscenePlayer;
						// Proceeds once the cutscene is missing, finished or inactive. Survival
						// leaves the wave instead of showing the completion HUD.
						if (player == null || player.IsDone || !player.Active) {
							if (GameInfo.Singleton.GameMode == GameMode.Survival) {
								// For Survival Mode: Just deactivate and wait to go to the next Tide instead of showing the complete HUD
								IsActiveInWave = false;
							} else {
								ShowLevelCompletion();
							}
							
							_sentCompletionScreenRequest = true;
						}
					}
					break;
			}
		}

		protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
		{
			base.StateIdle(stateStep, deltaTime);

			switch (stateStep) {
				case FSM.StateStep.Tick:
					// The target is not updated while the boss is turning, and attacks are tried
					// only on the authority.
					if (IsTurningAround == false) {
						// Update target every frame. Can be expensive.
						UpdateTarget();
					}

					if (ShouldFaceTargetOnIdle) {
						TurnToFace(Target);
					}

					if (HasAuthority && TryStartAttack(false)) {
						SelectAttack();
					}
					break;
			}
		}

		protected override void StateGetUp(FSM.StateStep stateStep, float deltaTime)
		{
			base.StateGetUp(stateStep, deltaTime);

			switch (stateStep) {
				case FSM.StateStep.Constructor:
					// The boss has armor for the whole get-up state.
					HasArmor = true;
					break;
				case FSM.StateStep.Destructor:
					HasArmor = false;
					break;
			}
		}

		protected override void StateKO(FSM.StateStep stateStep, float deltaTime)
		{
			// The base logic runs first on Constructor and last on every other step, as the
			// comment at the end of the method explains.
			if (stateStep == FSM.StateStep.Constructor) {
				base.StateKO(stateStep, deltaTime);
			}

			switch (stateStep) {
				case FSM.StateStep.Constructor:
					_bossDeathWaitTimer = 0;
					_bossCleanupApplied = false;
					_bossPostDeathApplied = false;

					SendUpdateBossHPMessage = true;

					// Entering KO starts the death sequence from Staggering.
					_bossDeathFSM.ChangeState((byte)BossDeathState.Staggering);
					break;
				case FSM.StateStep.Tick:
					// The death machine is driven only from here and from PostTick, so it advances
					// only while this boss is in KO.
					_bossDeathFSM.Tick(deltaTime);

					// Cleanup spawned objects and update music once all death anims are complete
					if (HasAuthority) {
						// This runs once all counted bosses are KO, so in multi-boss fights the
						// shared cleanup waits for the last one. Each KO boss applies it once,
						// guarded by its own flag.
						if (_bossCleanupApplied == false && AllBossesKO()) {
							CollisionCameraBoundsOffsetHorizontal = BossDeathCameraBoundsOffsetHorizontal;
							CleanupSpawnedObjects(true);

							MessageSystem.Singleton.SendMessage(null, (int)GameNetworkMessageType.PlayerEndBoss, new GameObjectNetworkMessageExtraInfo(this));

							// Fade out and stop music
							AudioManager.Singleton.StopMusic(1.5f);
							_bossCleanupApplied = true;
						}

						if (_bossDeathFSM.IsInState((byte)BossDeathState.PostWait)) {
							_bossDeathWaitTimer += deltaTime;
						}

						// A mid boss, or a Survival boss without an outro, only leaves the wave.
						// The last counted non-mid boss to finish its wait sends LevelCompleted
						// (unless Survival or delayed) and enters Outro.
						if (IsBossDeathCompleted && _bossPostDeathApplied == false) {
							_bossPostDeathApplied = true;

							if (MidBoss || (GameInfo.Singleton.GameMode == GameMode.Survival && AllowOutroInSurvival == false)) {
								// Mid boss, don't force game over or level complete
								IsActiveInWave = false;
							}

							// Once all of the bosses have completed their post wait... 
							if (AllBossesDeathCompleted() && MidBoss == false) {
								if (GameInfo.Singleton.GameMode != GameMode.Survival || AllowOutroInSurvival) {
									// Level is complete
									if (GameInfo.Singleton.GameMode != GameMode.Survival && !DelayLevelComplete && HasAuthority) {
										SendMessageAll((int)GameNetworkMessageType.LevelCompleted, (GameInfo.Singleton.CreateLevelCompleteInfo()));
									}

									// Start outro on this boss to complete the level
									// (Only start once)
									_fsm.ChangeState((byte)BossState.Outro);
								}
							}
						}
					}
					break;
				case FSM.StateStep.PostTick:
					// The Falling state does its bounce work in PostTick, which reaches it only
					// through this call.
					_bossDeathFSM.PostTick(deltaTime);
					break;
				case FSM.StateStep.Destructor:
					// The camera bounds offset applied at the all-KO cleanup is removed when KO
					// exits.
					CollisionCameraBoundsOffsetHorizontal = 0;
					break;
			}

			if (stateStep != FSM.StateStep.Constructor) {
				// KO State only runs custom code on enter, run default logic
				// on the other states. Otherwise the KO state would never exit
				// since we skip running default logic in StateBase::StateKO
				base.StateKO(stateStep, deltaTime);
			}
		}

		public virtual bool IsBossDeathCounted {
			get => true;
		}

		public virtual bool IsBossDeathCompleted {
			// True after PostWait has lasted PostDeathWaitDuration, or immediately on entering
			// PostWait in Survival when the outro is allowed.
			get => _bossDeathFSM.IsInState((byte)BossDeathState.PostWait) && (_bossDeathWaitTimer >= PostDeathWaitDuration || (GameInfo.Singleton.GameMode == GameMode.Survival && AllowOutroInSurvival));
		}

		public byte CurrentBossDeathState {
			get => _bossDeathFSM.CurrentState;
		}

		public virtual bool DelayLevelComplete {
			get => false;
		}

		public override bool DeactivateInWaveWhenDead {
			get => false;
		}

		public override bool ShouldGameSync {
			// No game sync is sent while the boss is in Intro.
			get => base.ShouldGameSync && !_fsm.IsInState((byte)BossState.Intro);
		}

		public override bool SendReliable {
			// Packets sent during KO are reliable, so death-state changes reach clients.
			get => base.SendReliable || _fsm.IsInState(KOState);
		}

		// Doing these seems unnecessary, but edit-time strings (the ones in Editor mode and such) are not seemingly
		// recognized as inheriting attributes? Otherwise they'd be null because we're looking at base.Name
		public override string Name {
			get => base.Name;
			set => base.Name = value;
		}

		// Can control summon spawning
		public virtual bool CanUpdateSummons {
			// Summoning stops during Intro and Outro, after death, and on instances without
			// authority.
			get => HasAuthority && _fsm.IsInState((byte)BossState.Intro) == false && _fsm.IsInState((byte)BossState.Outro) == false && IsDead == false;
		}

		// Send high priority messages for MaxHP, and Game_BossPostKO
		public override bool ShouldUpdateNetwork {
			// A pending MaxHP update forces a network send even when the base would skip it.
			get => _replicateMaxHP || base.ShouldUpdateNetwork;
		}

		public override bool CanRevive {
			get => false;
		}

		public override bool CanApplyTougherEnemiesMaxHPScale {
			get => false;
		}

		protected override bool CanReenterKOState {
			get => false;
		}

		protected override bool ShouldCheckSurvivalPickupDrop {
			get => false;
		}

		protected virtual bool AllowOutroInSurvival {
			get => false;
		}

		public override bool IsInStateKO {
			// Outro also counts as KO for callers of IsInStateKO.
			get => base.IsInStateKO || _fsm.IsInState((byte)BossState.Outro);
		}

		protected virtual bool ShouldChangeMusic {
			get => true;
		}

		protected virtual bool ShouldFaceTargetOnIdle {
			get => true;
		}

		protected virtual bool HasBossBar {
			get => true;
		}

		public float PostDeathWaitDuration {
			// Survival and other modes read different wait lengths from GameSettings.
			get => GameInfo.Singleton.GameMode == GameMode.Survival ? GameSettings.Singleton.SurvivalBossPostDeathWaitDuration : GameSettings.Singleton.BossPostDeathWaitDuration;
		}

		public bool IsEnraged {
			get => HPRatio <= EnragedHPRatio;
		}

		public List<GameObject2d> ActiveSummons => _activeSummons;

		/// <summary>
		/// Intentionally empty hooks that subclasses can override.
		/// </summary>
		protected virtual void BossDeathStateNotDead(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep) {
				case FSM.StateStep.Constructor:
					break;
				case FSM.StateStep.Tick:
					break;
                case FSM.StateStep.PostTick:
                    break;
                case FSM.StateStep.Destructor:
					break;
			}
		}

		protected virtual void BossDeathStateStaggering(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep) {
				case FSM.StateStep.Constructor:
					// Only vertical motion remains. Z speed is clamped to between 0 and
					// GravityMaxSpeed, and the enemy flag is added to the collision mask.
					BodyComponent.Displacement.Acceleration = new(0, 0, JumpGravityAcceleration);
					BodyComponent.Displacement.Speed = new(0, 0, ParisMath.Clamp(BodyComponent.Displacement.Speed.Z, 0, GravityMaxSpeed));
					BodyComponent.Displacement.MaxSpeed = new(0, 0, GravityMaxSpeed);

					// Remove collision with other enemies
					BodyComponent.CollisionMask |= CollisionFlag.ENEMY;

					_bossDeathLanded = false;

					// An airborne boss with a valid fall animation plays it. Otherwise the hitstun
					// animation plays.
					if (!IsOnGround && KOFallAnim.IsValid) {
						PlayAnimation(KOFallAnim.ID);
					} else {
						// Stronger hitbox or looping anims, play HitstunAnim on drop
						PlayAnimation(HitstunAnim.ID);
					}
					_bossDeathShakeTimer = 0;
					break;
				case FSM.StateStep.Tick:
					// On the first ground contact, the stagger sound plays (except in Survival),
					// hitstun is forced and the shake starts. The timer then counts the same
					// duration down to Falling.
					if (IsOnGround && !_bossDeathLanded) {
						if (GameInfo.Singleton.GameMode != GameMode.Survival) {
							AudioManager.Singleton.PlaySound(BossDeathStaggerStartSound);
						}
						if (!HitstunAnim.IsEmpty && Animator.CurrentAnimationName != HitstunAnim.ID) {
							PlayAnimation(HitstunAnim.ID);
						}

						var totalShakeDuration = GameInfo.Singleton.GameMode == GameMode.Survival ? GameSettings.Singleton.SurvivalBossDeathShakeDuration : BossDeathShakeDuration;

						StartShake(totalShakeDuration, BossDeathShakeFrequency, BossDeathShakeAmplitude);
						_bossDeathShakeTimer = totalShakeDuration;
						_bossDeathLanded = true;

					}

					// A fall into a pit (Z at or below -128) skips the shake, so the boss moves to
					// Falling on this same tick.
					if (HasAuthority && Position.Z <= -128 && CanDieInPits && !_bossDeathLanded) {
						_bossDeathShakeTimer = 0;
						_bossDeathLanded = true;
					}

					if (_bossDeathLanded) {
						_bossDeathShakeTimer -= deltaTime;
						if (_bossDeathShakeTimer <= 0) {
							_bossDeathFSM.ChangeState((byte)BossDeathState.Falling);
						}
					}
					break;
				case FSM.StateStep.Destructor:
					StopShake();
					break;
			}
		}

		protected virtual void BossDeathStateFalling(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep) {
				case FSM.StateStep.Constructor:
					// The X impulse takes the opposite sign of HorizontalValue, and Z starts
					// upward against gravity.
					BodyComponent.Displacement.Acceleration = new(BossDeathBounceDecelX, 0, GravityAcceleration);
					BodyComponent.Displacement.Speed = new(-HorizontalValue * BossDeathFallImpulseX, 0, BossDeathFallImpulseZ);
					BodyComponent.Displacement.MaxSpeed = new(0, 0, GravityMaxSpeed * 1.2f);
					if (KOFallAnim.IsValid) {
						PlayAnimation(KOFallAnim.ID);
					}
					_bossDeathBounceCounter = 0;
					break;
				case FSM.StateStep.PostTick:
					// Each Z collision with the playfield counts one bounce. Only the first
					// contact freezes the frame for 0.1 seconds, spawns landing dust, plays
					// KOSound and KOAnim, and queues the voice-over.
					if (BodyComponent.HasCollidedWithPlayfieldOnZ) {
						if (_bossDeathBounceCounter == 0) {
							Scene2d.Active.FreezeFrameDuration = 0.1f;

							// Do first-land VFX
							SpawnDustFX("Dustjumplanding", "DustjumpfallingBigcharacters", -0.1f, true);
							AudioManager.Singleton.PlaySound(KOSound);
							PlayAnimation(KOAnim.ID);
							_shouldPlayKOVO = true;
						}

						// Shake screen
						Scene2d.Active.ApplyGeneralCameraShake(new(3, 3), 0.5f, RumbleLevel.Light, ParisInputType.All);

						_bossDeathBounceCounter++;
						// Example with the defaults: bounce 1 at X speed 100 rebounds at X 120
						// (min(100 × 1.2, 300)) and Z 220. Bounce 2 rebounds at Z ≈ 122. Bounce 3
						// reaches the count and enters PostWait.
						if (_bossDeathBounceCounter >= BossDeathBounceCount) {
							_bossDeathFSM.ChangeState((byte)BossDeathState.PostWait);
						} else {
							// Keep the speed in X and apply it as the minimal speed
							BodyComponent.Displacement.Speed = new(
								Math.Sign(BodyComponent.Displacement.Speed.X) * Math.Min(Math.Abs(BodyComponent.Displacement.Speed.X) * Math.Abs(BossDeathBounceVerticalReboundMultiplierX), BossDeathFallImpulseX * 3),
								0,
								BossDeathBounceVerticalReboundZ / Math.Max(_bossDeathBounceCounter * BossDeathBounceVerticalReboundExtraFactor, 1)
								);

							// A rebound X speed slower than the minimum is raised to it, keeping
							// its sign, or taking a random sign when the speed is zero.
							if (Math.Abs(BodyComponent.Displacement.Speed.X) < BossDeathBounceVerticalReboundMinSpeedX) {
								var sgnX = Math.Sign(BodyComponent.Displacement.Speed.X);
								if (sgnX == 0) {
									sgnX = ParisMath.GetRandom() < 0.5 ? -1 : 1;
								}

								BodyComponent.Displacement.Speed = BodyComponent.Displacement.Speed.WithX(sgnX * BossDeathBounceVerticalReboundMinSpeedX);
							}
						}
					}

					// Reached bottom pits, override transition!
					if (HasAuthority && Position.Z <= -128 && CanDieInPits) {
						_bossDeathFSM.ChangeState((byte)BossDeathState.PostWait);
					}
					break;
			}
		}

		/// <summary>
		/// Has no behaviour of its own. StateKO grows _bossDeathWaitTimer while this state is
		/// active, and IsBossDeathCompleted decides when the wait is over.
		/// </summary>
		protected virtual void BossDeathStatePostWait(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep) {
				case FSM.StateStep.Constructor:
					break;
				case FSM.StateStep.Tick:
					break;
				case FSM.StateStep.PostTick:
					break;
				case FSM.StateStep.Destructor:
					break;
			}
		}
	}
}
