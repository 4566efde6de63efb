/*
 * Implements a multiplayer boss as a finite-state machine on top of BossHenchman. Its specials are
 * a mutagen defect, fire-trail dashes, a radial burst, teleports, a shadow-link phase with
 * respawning clones, and a dash that ends in a face grab. The machine with authority picks and
 * advances these moves, and other machines follow through packets, network messages and animation
 * messages. WritePacketInternal and ReadPacketInternal carry one-shot replicate flags, so clients
 * replay turns, sweep targets and end animations at the right moment. Outside a stun the boss
 * holds a mutagen invincibility that blocks damage, combo gain, pushback and targeting;
 * StartStunned follows the mutagen defect and the end of the shadow link. Two extra animators play
 * foreground and background FX clips found by name beside each main animation.
 */
using CalteRia.Graphics;
using Paris.Game.Combat;
using Newtonsoft.Json;
using CalteRia;
using CalteRia.Context;
using CalteRia.Cutscenes;
using CalteRia.Damage;
using CalteRia.Effects;
using CalteRia.Game.Data;
using CalteRia.GameObject;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Playfield;
using static CalteRia.NetworkHelper;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.System.Achievements;
using CalteRia.System.Helper;
using CalteRia.System.Networking;
using CalteRia.Types;
using Paris.Game.Damage;
using Paris.Game.System;
using Paris.System.FSM;
using Paris.System.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Range = CalteRia.Types.Range;

namespace Paris.Game.Actor
{
	public class SuperShredder : BossHenchman, ISpecialGrabInstigator
	{
		/// <summary>
		/// Pool path for a pooled FX object spawned as an after-image during burst waves and
		/// teleport-out; its Animator is set to one of this boss's animation IDs, and the path is
		/// pooled in Init.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Animation")]
		[Description("After-image FX to spawn that that can play boss animations")]
		public string AfterImageFX { get; set; } = "FX\\SuperShredderFX";

		/// <summary>
		/// Unioned into the reach of _standardAttack by GetAttackReach; with the default value the
		/// extra area spans x 32..88 and y -4..4 in the boss's local space.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Boss")]
		[Description("Duration between teleporting out and back in")]
		public Rectangle ShadowCounterReach { get; set; } = new Rectangle(32, -4, 56, 8);

		/// <summary>
		/// Seconds spent in TeleportOut; the authority counts this down in _localTimer before
		/// switching to TeleportIn.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Boss")]
		[Description("Duration between teleporting out and back in")]
		public float TeleportBackInDelay { get; set; } = 0.05f;

		/// <summary>
		/// Rolled into _grabCooldownTimer when GrabStart begins; SelectSpecial only picks FaceGrab
		/// once that timer has reached zero.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Boss")]
		[Description("Cooldown before being allowed to grab again")]
		public Range GrabCooldownAfterUse { get; set; } = new Range(0.5f, 1.5f);

		/// <summary>
		/// Rolled into _grabCooldownTimer by StartTeleportToRandomPosition, replacing any cooldown
		/// still running.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Boss")]
		[Description("Cooldown before a grab after teleporting somewhere else")]
		public Range GrabCooldownAfterRandomTeleport { get; set; } = new Range(1.0f, 3.0f);

		/// <summary>
		/// Speed is the dash velocity given in GrabAntic along the direction to the target;
		/// Deceleration is used as the X and Y acceleration of the dash, and doubled on X in
		/// StateGrab.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Boss")]
		[Description("")]
		public Impulse GrabDashImpulse { get; set; } = new Impulse(300.0f, 600.0f);

		/// <summary>
		/// Copied into _stunTimer by StartStunned and counted down by the authority in
		/// StateStunned.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Boss - Mutagen Defect")]
		[Description("Mutagen Defect stun duration.")]
		public float MutagenStunDuration { get; set; } = 2.0f;

		/// <summary>
		/// Time the loop animation of the mutagen defect runs; a value of zero or less makes
		/// StateMutagenDefect use the loop animation's own duration.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Boss - Mutagen Defect")]
		[Description("Mutagen Defect loop anim duration.")]
		public float MutagenDefectLoopDuration { get; set; } = 2.0f;

		/// <summary>
		/// Radius of the sphere tested by ScanMutagenAttack, also used to size BotAvoidZone while
		/// the mutagen damage is active.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Boss - Mutagen Defect")]
		[Description("Mutagen Defect damage radius.")]
		public float MutagenDamageRadius { get; set; } = 88.0f;

		/// <summary>
		/// Depth band around the boss that a player's vulnerability box must overlap to be hit by
		/// the mutagen; it is offset by Position.Y, so the default gives Y-24..Y+24.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Boss - Mutagen Defect")]
		[Description("Mutagen Defect damage radius.")]
		public Range MutagenDamageDepthRange { get; set; } = new Range(-24.0f, 24.0f);

		/// <summary>
		/// A random integer from this range is drawn by the authority at the start of each burst as
		/// the number of waves to fire.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Boss - Burst")]
		[Description("Number of fire waves to spawn during burst attack.")]
		public Range BurstWavesToSpawn { get; set; } = new Range(2.0f, 3.0f);

		/// <summary>
		/// While this delay is positive the burst first holds the idle animation for this long (0.3
		/// s by default) before BurstStartAnim.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Boss - Burst")]
		[Description("Delay before first attack.")]
		public float BurstDelayBeforeFirstAttack { get; set; } = 300.0f / 1000.0f;

		/// <summary>
		/// Base spacing of burst waves; StateBurst divides it by EnragedMovementSpeedFactor when
		/// enraged.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Boss - Burst")]
		[Description("Delay between burst waves.")]
		public float BurstDelayBetweenWaves { get; set; } = 700.0f / 1000.0f;

		/// <summary>
		/// A random integer from this range becomes _burstInterruptDamageThreshold; received damage
		/// is only tallied for the paradox variant, so only it can be interrupted this way.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Boss - Burst")]
		[Description("Damage threshold to interrupt the burst attack.")]
		public Range BurstInterruptDamageThreshold { get; set; } = new Range(5.0f, 10.0f);

		/// <summary>
		/// Dash speed of the fire trail, multiplied by EnragedMovementSpeedFactor when enraged,
		/// both for straight charges and for the final sweep.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Boss - Fire Trail")]
		[Description("Speed of firetrail charge.")]
		public float FireTrailSpeed { get; set; } = 600.0f;

		/// <summary>
		/// Random integer count of edge bounces before the final sweep towards the arena centre.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Boss - Fire Trail")]
		[Description("Number of dashes accross the screen.")]
		public Range FireTrailChargeCount { get; set; } = new Range(1.0f, 3.0f);

		/// <summary>
		/// Interval, in seconds, at which the authority drops a fire-trail projectile while
		/// charging.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Boss - Fire Trail")]
		[Description("Delay between firetrail fire projectiles.")]
		public float FireTrailDelayBetweenFlames { get; set; } = 150.0f / 1000.0f;

		/// <summary>
		/// Value _shadowLinkParticleTimer is set to when the shadow link starts.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Boss - Shadow Link")]
		[Description("Delay between Shadow Link's particles.")]
		public float ShadowLinkParticleEffectInitialDelay { get; set; } = 700.0f / 1000.0f;

		/// <summary>
		/// Reload value of _shadowLinkParticleTimer each time it runs out during the shadow link;
		/// ShadowLinkParticleSpawnReady reports that moment.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Boss - Shadow Link")]
		[Description("Delay between Shadow Link's particles.")]
		public float ShadowLinkParticleEffectInterval { get; set; } = 500.0f / 1000.0f;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Boss - Shadow Link")]
		[Description("Delay before the first clone turret projectile.")]
		public float ShadowLinkProjectileInitialDelay { get; set; } = 1.2f;

		/// <summary>
		/// Per-clone stagger: each initial clone gets this times its shuffled order, and each
		/// respawned clone adds this to _cloneExtraShootDelay.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Boss - Shadow Link")]
		[Description("Additional delay between the clone turrets, so each one is offset in time slightly.")]
		public float ShadowLinkProjectileInitialDelayBetweenTurrets { get; } = 350.0f / 1000.0f;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Boss - Shadow Link")]
		[Description("Delay between Shadow Link's projectiles.")]
		public Range ShadowLinkProjectileRepeatDelay { get; set; } = new Range(2.5f, 4.0f);

		/// <summary>
		/// Copied into _shadowLinkActivateCooldown when the shadow link state exits; Tick counts it
		/// down before the move may be chosen again.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Boss - Shadow Link")]
		[Description("Cooldown before shadow link can reactivated")]
		public float ShadowLinkActivateCooldown { get; set; } = 30.0f;

		/// <summary>
		/// Respawn time for a clone slot when zero or one player is active and not KO, as chosen by
		/// ShadowLinkRegenCurrent.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Boss - Shadow Link")]
		[Description("Time before clowns respawn")]
		public float ShadowLinkRegenSinglePlayer { get; set; } = 8.0f;

		/// <summary>
		/// Respawn time used when two or three players are active and not KO.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Boss - Shadow Link")]
		[Description("Time before clowns respawn")]
		public float ShadowLinkRegenTwoPlayer { get; set; } = 5.0f;

		/// <summary>
		/// Respawn time used when four or more players are active and not KO.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Boss - Shadow Link")]
		[Description("Time before clowns respawn")]
		public float ShadowLinkRegenFourPlayer { get; set; } = 2.0f;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Animation")]
		[Description("")]
		public AnimationID KOLoopAnim { get; set; } = new AnimationID("DeathLoop");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Animation")]
		[Description("")]
		public AnimationID MutagenDefectStartAnim { get; set; } = new AnimationID("MutagendefectStart");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Animation")]
		[Description("")]
		public AnimationID MutagenDefectLoopAnim { get; set; } = new AnimationID("MutagendefectLoop");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Animation")]
		[Description("")]
		public AnimationID MutagenDefectEndAnim { get; set; } = new AnimationID("MutagendefectEnd");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Animation")]
		[Description("")]
		public AnimationID StunnedAnim { get; set; } = new AnimationID("Stunned");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Animation")]
		[Description("")]
		public AnimationID StunnedEndAnim { get; set; } = new AnimationID("StunnedEnd");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Animation")]
		[Description("")]
		public AnimationID FireTrailStartAnim { get; set; } = new AnimationID("FiretrailStart");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Animation")]
		[Description("")]
		public AnimationID FireTrailLoopAnim { get; set; } = new AnimationID("FiretrailLoop");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Animation")]
		[Description("")]
		public AnimationID FireTrailEndAnim { get; set; } = new AnimationID("FiretrailEnd");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Animation")]
		[Description("")]
		public AnimationID FireTrailTurnAnim { get; set; } = new AnimationID("FiretrailTurn");

		/// <summary>
		/// By default the burst start and loop reuse the same animation names as the shadow-link
		/// barrier start and loop.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Animation")]
		[Description("")]
		public AnimationID BurstStartAnim { get; set; } = new AnimationID("BarrierStart");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Animation")]
		[Description("")]
		public AnimationID BurstStartFXAnim { get; set; } = new AnimationID("BurstStartFx");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Animation")]
		[Description("")]
		public AnimationID BurstLoopAnim { get; set; } = new AnimationID("BarrierLoop");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Animation")]
		[Description("")]
		public AnimationID BurstEndAnim { get; set; } = new AnimationID("BarrierEnd");

		/// <summary>
		/// Private fields rather than properties, but Init binds them to the Animator like the
		/// others.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Animation")]
		[Description("")]
		private AnimationID TeleportOutAnim = new AnimationID("TeleportOut");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Animation")]
		[Description("")]
		private AnimationID TeleportInAnim = new AnimationID("TeleportIn");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Animation")]
		[Description("")]
		public AnimationID ShadowLinkBarrierStartAnim { get; set; } = new AnimationID("BarrierStart");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Animation")]
		[Description("")]
		public AnimationID ShadowLinkBarrierLoopAnim { get; set; } = new AnimationID("BarrierLoop");

		/// <summary>
		/// Defaults to the same animation name as MutagenDefectEndAnim; StatePostShadowLink waits
		/// for it to finish before stunning.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Animation")]
		[Description("")]
		public AnimationID ShadowLinkBarrierEndAnim { get; set; } = new AnimationID("MutagendefectEnd");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Animation")]
		[Description("")]
		public AnimationID FaceGrabChargeStartAnim { get; set; } = new AnimationID("FacegrabChargeStart");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Animation")]
		[Description("")]
		public AnimationID FaceGrabChargeLoopAnim { get; set; } = new AnimationID("FacegrabChargeLoop");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Animation")]
		[Description("")]
		public AnimationID FaceGrabChargeMissAnim { get; set; } = new AnimationID("FacegrabChargeMiss");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Animation")]
		[Description("")]
		public AnimationID FaceGrabAnim { get; set; } = new AnimationID("Facegrab");

		protected const string CATEGORY_CLASS_BOSS_MUTAGEN_DEFECT = "Class - Boss - Mutagen Defect";
		protected const string CATEGORY_CLASS_BOSS_BURST = "Class - Boss - Burst";
		protected const string CATEGORY_CLASS_BOSS_FIRE_TRAIL = "Class - Boss - Fire Trail";
		protected const string CATEGORY_CLASS_BOSS_SHADOW_LINK = "Class - Boss - Shadow Link";

		/// <summary>
		/// Bit tested in each tile's mask by CalculateArena to find the first ground row of the
		/// arena.
		/// </summary>
		private const int ARENA_GROUND_TILE_MASK = 128;
		/// <summary>
		/// Collision flags that a candidate position must not overlap in
		/// StartTeleportToRandomPosition.
		/// </summary>
		private const PlayfieldFlag TELEPORT_BLOCKING_FLAGS = PlayfieldFlag.PHYSICALS;

		/// <summary>
		/// Pool paths for the shadow-link clones and their link particles; Init sizes both pools
		/// from the number of clone spawn points.
		/// </summary>
		public static readonly string SUPERSHREDDER_CLONE = "Enemy\\Boss\\SuperShredderClone";
		public static readonly string SUPERSHREDDER_FIRE_LINK_PARTICLE = "FX\\SuperShredderFireLinkParticle";
		/// <summary>
		/// Colour of the fire-trail trail; a copy scaled by 0.6 is passed as its second colour.
		/// </summary>
		public static readonly Color SUPERSHREDDER_TRAIL_COLOR = new Color(158, 79, 255);

		/// <summary>
		/// Attack stats looked up by name in Init; in editor mode they are never loaded.
		/// </summary>
		protected ProjectileAttackStats _burstAttack;
		protected ProjectileAttackStats _fireTrailAttack;
		protected EnemyAttackStats _grabAnticAttack;
		protected EnemyAttackStats _mutagenAttack;

		/// <summary>
		/// Burst waves still to fire; the paired flag asks the next packet to carry the count to
		/// clients.
		/// </summary>
		protected int _wavesLeftToSpawn;
		protected bool _replicateWavesLeftToSpawn;
		/// <summary>
		/// Set when any outcome or projectile of this boss did damage; StateOutro grants an
		/// achievement only while it stays false.
		/// </summary>
		protected bool _didDamage;

		/// <summary>
		/// Set when SelectSpecial picks the shadow link and cleared by Tick once
		/// _shadowLinkActivateCooldown runs out, so the move can only repeat after that cooldown.
		/// </summary>
		protected bool _shadowLinkWasActivated;
		protected float _shadowLinkActivateCooldown;
		protected float _shadowLinkParticleTimer;

		/// <summary>
		/// Edge bounces left in the current fire trail; zero means the final sweep towards
		/// _fireTrailTargetPos.
		/// </summary>
		protected int _fireTrailLeft;
		/// <summary>
		/// Arena rectangle built by CalculateArena; it bounds fire-trail targets and is left as it
		/// was when no ground tile is found.
		/// </summary>
		protected Rectangle _battleZone;
		/// <summary>
		/// Extra shoot delay handed to the next respawned clone; grows per respawn and decays with
		/// time during the shadow link.
		/// </summary>
		protected float _cloneExtraShootDelay;
		protected Vector3 _fireTrailDirection = Vector3.Zero;
		/// <summary>
		/// Destination of the current teleport, written into every packet so clients place the boss
		/// in TeleportIn.
		/// </summary>
		protected Vector3 _teleportPos = Vector3.Zero;
		/// <summary>
		/// One-shot replicate flags: each is set by the authority when a fire-trail or burst event
		/// happens and cleared once WritePacketInternal has sent it.
		/// </summary>
		protected bool _replicateFireTrailDirection = false;
		protected bool _replicateFireTrailDirectionTurn = false;
		protected bool _replicateFireTrailTargetPos = false;
		protected bool _replicateFireTrailEndOnce = false;
		protected bool _replicateFireTrailEndAnim = false;
		/// <summary>
		/// True once the grab connected; OnAttackOutcome ignores further outcomes while it is set
		/// and the grab states move to StateGrab on it.
		/// </summary>
		protected bool _hasGrabbedPlayer;
		/// <summary>
		/// Damage tallied during a paradox burst, compared with the random threshold to interrupt
		/// it.
		/// </summary>
		protected int _burstReceivedDamage;
		protected int _burstInterruptDamageThreshold;
		/// <summary>
		/// While true the boss is stunned and loses mutagen invincibility; _stunTimer holds the
		/// seconds left.
		/// </summary>
		protected bool _stunActive;
		protected float _stunTimer;
		/// <summary>
		/// Seven-second timeout in StateFireTrail that ends the move even if no edge or target is
		/// reached.
		/// </summary>
		protected float _failsafeTimer;
		/// <summary>
		/// Toggled by the MutagenOn and MutagenOff animation messages; while true, Tick runs
		/// ScanMutagenAttack every frame.
		/// </summary>
		protected bool _mutagenDamageActive;
		/// <summary>
		/// Seconds left before FaceGrab may be selected again; replicated in each packet.
		/// </summary>
		protected float _grabCooldownTimer;

		/// <summary>
		/// Cutscene nodes whose name starts with "Clone"; the following three lists are indexed in
		/// parallel with them during the shadow link.
		/// </summary>
		protected List<GameObject2d> _cloneSpawnPoints = new List<GameObject2d>();
		protected List<SuperShredderClone> _clones = new List<SuperShredderClone>();
		protected List<float> _cloneRegenTimers = new List<float>();
		protected List<int> _cloneDelayOrder = new List<int>();

		protected Vector2 _fireTrailTargetPos = Vector2.Zero;
		/// <summary>
		/// Action to chain into after TeleportIn; 0xFF means none, in which case the teleport
		/// simply ends the attack.
		/// </summary>
		protected byte _teleportAction = 0xFF;

		/// <summary>
		/// Scratch list reused by FindRandomTarget to avoid allocating per call.
		/// </summary>
		protected List<Player> _tempTargetList = new List<Player>();
		/// <summary>
		/// Per-animation FX clip lookup built in Init, keyed by animation name.
		/// </summary>
		protected Dictionary<string, ShredderAnimationInfo> _animationInfos = new Dictionary<string, ShredderAnimationInfo>();
		/// <summary>
		/// Layered animators for foreground and background FX, rendered after and before the boss
		/// body.
		/// </summary>
		protected AnimatedObject2d _fgFXAnim = new AnimatedObject2d();
		protected AnimatedObject2d _bgFXAnim = new AnimatedObject2d();

		protected override byte KnockdownKOState => 15;
		protected override bool ShouldChangeMusic => false;

		/// <summary>
		/// Counts active, non-KO players to pick the clone respawn time: for example three players
		/// alive give ShadowLinkRegenTwoPlayer (5 s by default), five give
		/// ShadowLinkRegenFourPlayer.
		/// </summary>
		public float ShadowLinkRegenCurrent
		{
			get
			{
				int players = 0;
				foreach(var forThisPlayer in Scene.Players.Values)
				{
					var player = (Player)forThisPlayer;
					if(player.Active && !player.IsKO)
					{
						players++;
					}
				}
				switch(players)
				{
					case 0:
					case 1:
						return ShadowLinkRegenSinglePlayer;

					case 2:
					case 3:
						return ShadowLinkRegenTwoPlayer;

					default:
						return ShadowLinkRegenFourPlayer;
				}
			}
		}
		/// <summary>
		/// Armored while mutagen invincibility holds outside the two stun states, or whenever the
		/// base class says so.
		/// </summary>
		public override bool IsCurrentlyArmored => (HasMutagenInvincibility && !_fsm.IsInState((byte)SuperShredderState.Stunned) && !_fsm.IsInState((byte)SuperShredderState.StunnedEnd))  || base.IsCurrentlyArmored;
		public override bool IsBlockingWithMutagen => true;

		protected override bool CanGrudgeOnHurtEnd => !IsParadox;
		public override bool DelayLevelComplete => !IsParadox;
		public virtual bool CanShadowLink => true;
		public virtual bool CanShadowCounter => true;
		public virtual bool CanBeStunned => true;
		/// <summary>
		/// Invincibility is simply the absence of a stun, so every change to _stunActive flips
		/// blocking, targeting, pushback and combo gain together.
		/// </summary>
		public virtual bool HasMutagenInvincibility => !_stunActive;

		/// <summary>
		/// The boss cannot be targeted while invincible, and bots are told to avoid it during that
		/// time.
		/// </summary>
		public override bool CanBeTargeted => base.CanBeTargeted && !HasMutagenInvincibility;
		public override bool ShouldBotAvoid => HasMutagenInvincibility;
		/// <summary>
		/// While the mutagen damage is active the zone is the damage circle's width by its depth
		/// band; with defaults that is a rectangle at (-88, -24) sized 176 by 48 before
		/// InflateExt(8, 8). Otherwise it combines the current frame's horizontal extent with the
		/// collision box's vertical extent, grown by 16.
		/// </summary>
		public override Rectangle BotAvoidZone
		{
			get
			{
				if(_mutagenDamageActive)
				{
					return new Rectangle((int)(-MutagenDamageRadius), (int)MutagenDamageDepthRange.Min, (int)MutagenDamageRadius * 2, (int)MutagenDamageDepthRange.Spread)
						.InflateExt(8, 8);
				}
				else
				{
					var collisionBox = CollisionBox;
					var frameRect = Animator.GetCurrentFrameRect(true);
					return new Rectangle(frameRect.X, collisionBox.Y, frameRect.Width, collisionBox.Height)
					       .InflateExt(16, 16);
						
				}
			}
			
		}

		public bool IsInShadowLinkState => _fsm.IsInState((byte)SuperShredderState.ShadowLink);
		public bool ShadowLinkParticleSpawnReady => _shadowLinkParticleTimer <= 0.0f;
		/// <summary>
		/// Keeps network updates flowing while any one-shot replicate flag is still waiting to be
		/// written.
		/// </summary>
		public override bool ShouldUpdateNetwork => base.ShouldUpdateNetwork || _replicateFireTrailDirection || _replicateFireTrailDirectionTurn || _replicateFireTrailTargetPos || _replicateWavesLeftToSpawn || _replicateFireTrailEndAnim;
		public virtual bool IsParadox => false;
		/// <summary>
		/// Grudge reactions are refused during every grab state so they cannot cut into a grab
		/// sequence.
		/// </summary>
		protected override bool IsGrudgeReactionAvailable => base.IsGrudgeReactionAvailable && !_fsm.IsInState((byte)SuperShredderState.Grab) && !_fsm.IsInState((byte)SuperShredderState.GrabAntic) && !_fsm.IsInState((byte)SuperShredderState.GrabAnticRecovery) && !_fsm.IsInState((byte)SuperShredderState.GrabAnticRemote) && !_fsm.IsInState((byte)SuperShredderState.GrabStart);

		/// <summary>
		/// The turn animation ID is overridden here; StateFireTrail plays TurnAnim when it must
		/// face the other way first.
		/// </summary>
		public SuperShredder()
		{
			TurnAnim.ID = "Turningaround";
			
			ShouldFacePlayerWhileRoaming = true;
			ProximityReactionZone = new Rectangle(-80, -48, 160, 96);

			SpecialAttackRepeatCountEnraged = 1;
			JuggleHitLimit = -1;
		}

		/// <summary>
		/// Outside editor mode creates the trail and FX pools, loads the attack stats, binds
		/// animation IDs, builds the FX lookup and collects clone spawn points from the active
		/// scene.
		/// </summary>
		public override void Init()
		{
			if (!ContextManager.Singleton.EditorMode)
			{
				_trail = new Trail(3, 0.05f, 1);
				GameObjectPoolManager.Singleton.AddPool("FX\\SuperShredderFX", 16, true);
			}

			base.Init();

			_fgFXAnim.AnimationSetPath = AnimationSet;
			_fgFXAnim.Init();
			_bgFXAnim.AnimationSetPath = AnimationSet;
			_bgFXAnim.Init();

			if(!ContextManager.Singleton.EditorMode)
			{
				// The standard attack is replaced by the shadow counter attack; its
				// ProjectileAttack is recognised in ShootProjectileAttack and
				// OnProjectileSpawnedFromNetwork.
				_standardAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("SuperShredderShadowCounter");
				_burstAttack = (ProjectileAttackStats)AttackList.Singleton.GetAttack("SuperShredderBurstProjectile");
				_fireTrailAttack = (ProjectileAttackStats)AttackList.Singleton.GetAttack("SuperShredderFireTrailProjectile");
				_mutagenAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("SuperShredderMutagen");
				_grabAnticAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("SuperShredderGrab");

				// Each ID is bound to this boss's Animator; the state methods compare
				// Animator.CurrentAnimationID with the GetAnimID() of these.
				KOLoopAnim.Source = Animator;
				MutagenDefectStartAnim.Source = Animator;
				MutagenDefectLoopAnim.Source = Animator;
				MutagenDefectEndAnim.Source = Animator;
				StunnedAnim.Source = Animator;
				StunnedEndAnim.Source = Animator;
				FireTrailStartAnim.Source = Animator;
				FireTrailLoopAnim.Source = Animator;
				FireTrailEndAnim.Source = Animator;
				FireTrailTurnAnim.Source = Animator;
				BurstStartAnim.Source = Animator;
				BurstStartFXAnim.Source = Animator;
				BurstLoopAnim.Source = Animator;
				BurstEndAnim.Source = Animator;
				TeleportOutAnim.Source = Animator;
				TeleportInAnim.Source = Animator;
				ShadowLinkBarrierStartAnim.Source = Animator;
				ShadowLinkBarrierLoopAnim.Source = Animator;
				ShadowLinkBarrierEndAnim.Source = Animator;
				FaceGrabChargeStartAnim.Source = Animator;
				FaceGrabChargeLoopAnim.Source = Animator;
				FaceGrabChargeMissAnim.Source = Animator;
				FaceGrabAnim.Source = Animator;

				//scan animator for FX clips
				_animationInfos.Clear();
				foreach(var animation in Animator.AnimationData.Animations)
				{
					var name = animation.Name;
					// For each animation, a foreground FX clip is looked up as name + "Fx1",
					// falling back to name + "Fx", and a background clip as name + "Fx2"; for
					// "TeleportOut" that means "TeleportOutFx1", then "TeleportOutFx", and
					// "TeleportOutFx2".
					var info = new ShredderAnimationInfo();
					_animationInfos[name] = info;

					//scan for FX
					if(_fgFXAnim.TryGetAnimationByName(name + "Fx1", out var animID) || _fgFXAnim.TryGetAnimationByName(name + "Fx", out animID))
					{
						info.FgFXAnim = animID;
					}
					if(_bgFXAnim.TryGetAnimationByName(name + "Fx2", out animID))
					{
						info.BgFXAnim = animID;
					}
				}

				//get all spawn points from cutscene nodes
				var spawnObjects = Scene2d.Active.GetGameObjectsOfType<CutsceneNode>();
				// Spawn points are gathered once here; the shadow link spawns one clone per point,
				// in list order.
				_cloneSpawnPoints.Clear();
				foreach(var obj in spawnObjects)
				{
					if(obj.Name.StartsWith("Clone"))
					{
						_cloneSpawnPoints.Add(obj);
					}
				}

				GameObjectPoolManager.Singleton.AddPool(AfterImageFX, 10, true);

				//pre-allocate all clones
				if(CanShadowLink)
				{
					// Pools are sized from the spawn point count: one clone per point and ten link
					// particles per point.
					GameObjectPoolManager.Singleton.AddPool(SUPERSHREDDER_CLONE, _cloneSpawnPoints.Count, true);
					GameObjectPoolManager.Singleton.AddPool(SUPERSHREDDER_FIRE_LINK_PARTICLE, _cloneSpawnPoints.Count * 10, true);
				}
			}
		}
		/// <summary>
		/// Subscribes to GrabMiss and ProjectileHit, both handled in ProcessMessage.
		/// </summary>
		protected override void AddMessageLinks()
		{
			base.AddMessageLinks();

			LinkMessage((int)GameNetworkMessageType.GrabMiss);
			LinkMessage((int)GameMessageType.ProjectileHit);
		}
		/// <summary>
		/// Returns every move's bookkeeping to its idle value and recomputes the arena from the
		/// active scene's playfield.
		/// </summary>
		public override void Reset()
		{
			base.Reset();

			_wavesLeftToSpawn = 0;
			_replicateWavesLeftToSpawn = false;
			_didDamage = false;
			_clones.Clear();
			_cloneDelayOrder.Clear();
			_cloneRegenTimers.Clear();
			_cloneExtraShootDelay = 0.0f;

			CalculateArena();

			_replicateFireTrailDirection = false;
			_replicateFireTrailDirectionTurn = false;
			_shadowLinkWasActivated = false;
			_shadowLinkParticleTimer = 0.0f;
			_fireTrailDirection = Vector3.Zero;
			_fireTrailLeft = 0;
			_teleportPos = Vector3.Zero;
			_fireTrailTargetPos = Vector2.Zero;
			_replicateFireTrailTargetPos = false;
			_replicateFireTrailEndOnce = false;
			_replicateFireTrailEndAnim = false;
			_hasGrabbedPlayer = false;
			_stunActive = false;
			// Called after _stunActive is cleared, so pushback is switched off again to match
			// restored invincibility.
			ApplyPushbackProperties();
			_mutagenDamageActive = false;
			_stunTimer = 0.0f;
			_grabCooldownTimer = 0.0f;
			_teleportAction = 0xFF;
			_burstReceivedDamage = 0;

			// Both FX layers are reset and stopped so no clip from a previous life stays visible.
			_fgFXAnim.Reset();
			_fgFXAnim.Stop();
			_bgFXAnim.Reset();
			_bgFXAnim.Stop();

		}
		/// <summary>
		/// Registers one handler per SuperShredderState, in the same order as the enum values 28 to
		/// 41.
		/// </summary>
		protected override void AddStates()
		{
			base.AddStates();
			_fsm.AddState(new FSM.State(StateMutagenDefect));
			_fsm.AddState(new FSM.State(StateStunned));
			_fsm.AddState(new FSM.State(StateStunnedEnd));
			_fsm.AddState(new FSM.State(StateFireTrail));
			_fsm.AddState(new FSM.State(StateShadowLink));
			_fsm.AddState(new FSM.State(StatePostShadowLink));
			_fsm.AddState(new FSM.State(StateTeleportOut));
			_fsm.AddState(new FSM.State(StateTeleportIn));
			_fsm.AddState(new FSM.State(StateBurst));
			_fsm.AddState(new FSM.State(StateGrabStart));
			_fsm.AddState(new FSM.State(StateGrabAntic));
			_fsm.AddState(new FSM.State(StateGrabAnticRemote));
			_fsm.AddState(new FSM.State(StateGrabAnticRecovery));
			_fsm.AddState(new FSM.State(StateGrab));
		}
		/// <summary>
		/// Scans the middle tile column from the bottom row upwards and stops at the first tile
		/// carrying the ground bit; that row becomes the arena top. For example a 40 by 23 tile map
		/// at scale 16 with ground found at row 15 gives X 0, Width 640, Y 240 and Height 368 - 240
		/// = 128.
		/// </summary>
		private void CalculateArena()
		{
			if(Scene2d.Active == null)
				return;
			var playfield = Scene2d.Active.Playfield.CollisionLayer;
			if(playfield != null)
			{
				var hitGround = false;
				//Scan the middle column from the bottom up until a ground tile is found
				for(int y = (int)playfield.Size.Y - 1; y >= 0 && !hitGround; --y)
				{
					// Only the column at Size.X / 2 is sampled; other columns do not affect the
					// arena.
					var tileID = playfield.TileMap[y][(int)playfield.Size.X / 2].Mask;
					if(((int)tileID & ARENA_GROUND_TILE_MASK) != 0)
					{
						//extend the arena zone from here all the way to the sides of the screen
						hitGround = true;
						_battleZone.X = 0;
						_battleZone.Width = (int)(playfield.Size.X * playfield.TileScale);
						//the top of the arena is the ground tile that was found
						_battleZone.Y = y * playfield.TileScale;
						_battleZone.Height = (int)(playfield.Size.Y * playfield.TileScale) - _battleZone.Y;
					}
				}
			}
		}

		/// <summary>
		/// Sets the displacement's MaxSpeed vector to direction times speed; for example direction
		/// (0.8, 0, 0.6) at 600 gives (480, 0, 360).
		/// </summary>
		private void ChargeDirection(Vector3 dir, float speed)
		{
			BodyComponent.Displacement.MaxSpeed = dir * speed;
		}
		/// <summary>
		/// Rejects network-driven changes into GrabAntic, Grab and GrabAnticRecovery; those are
		/// entered locally from GrabStart finishing, from _hasGrabbedPlayer, and from a GrabMiss
		/// message.
		/// </summary>
		public override bool CanNetworkChangeToState(byte newState)
		{
			if(newState == (byte)SuperShredderState.GrabAnticRecovery)
				return false;
			if(newState == (byte)SuperShredderState.Grab)
				return false;
			if(newState == (byte)SuperShredderState.GrabAntic)
				return false;

			return base.CanNetworkChangeToState(newState);
		}
		/// <summary>
		/// Field order must match ReadPacketInternal exactly: stun flag, charges left, three
		/// flag-plus-payload blocks, the waves block, the end-animation flag, teleport position,
		/// grab cooldown, then the base data. Each replicate flag is cleared once written, so its
		/// event is sent in one packet only.
		/// </summary>
		protected override void WritePacketInternal(BinaryWriter packetWriter, bool forGameSync)
		{
			packetWriter.Write(_stunActive);
			packetWriter.Write(_fireTrailLeft);
			packetWriter.Write(_replicateFireTrailDirection);
			if(_replicateFireTrailDirection)
			{
				NetworkHelper.Write(packetWriter, _fireTrailDirection);
				_replicateFireTrailDirection = false;
			}
			packetWriter.Write(_replicateFireTrailDirectionTurn);
			if(_replicateFireTrailDirectionTurn)
			{
				NetworkHelper.Write(packetWriter, _fireTrailDirection);
				_replicateFireTrailDirectionTurn = false;
			}
			packetWriter.Write(_replicateFireTrailTargetPos);
			if (_replicateFireTrailTargetPos)
			{
				NetworkHelper.Write(packetWriter, _fireTrailTargetPos);
				_replicateFireTrailTargetPos = false;
			}
			packetWriter.Write(_replicateWavesLeftToSpawn);
			if(_replicateWavesLeftToSpawn)
			{
				packetWriter.Write(_wavesLeftToSpawn);
				_replicateWavesLeftToSpawn = false;
			}
			packetWriter.Write(_replicateFireTrailEndAnim);
			_replicateFireTrailEndAnim = false;

			NetworkHelper.Write(packetWriter, _teleportPos);
			packetWriter.Write(_grabCooldownTimer);
			base.WritePacketInternal(packetWriter, forGameSync);
		}
		/// <summary>
		/// Mirrors WritePacketInternal's order; besides copying values, the turn and target flags
		/// replay FireTrailTurnAnim and FireTrailLoopAnim, and the end flag replays
		/// FireTrailEndAnim, so clients see the same animation changes as the authority.
		/// </summary>
		protected override void ReadPacketInternal(BinaryReader packetReader, bool forGameSync)
		{
			_stunActive = packetReader.ReadBoolean();
			_fireTrailLeft = packetReader.ReadInt32();

			if(packetReader.ReadBoolean())
			{
				_fireTrailDirection = NetworkHelper.ReadVector3(packetReader);
			}
			if(packetReader.ReadBoolean())
			{
				_fireTrailDirection = NetworkHelper.ReadVector3(packetReader);
				PlayAnimation(FireTrailTurnAnim.ID);
			}
			if (packetReader.ReadBoolean())
			{
				_fireTrailTargetPos = NetworkHelper.ReadVector2(packetReader);
				PlayAnimation(FireTrailLoopAnim.ID);
			}
			if(packetReader.ReadBoolean())
			{
				_wavesLeftToSpawn = packetReader.ReadInt32();
			}
			if(packetReader.ReadBoolean())
			{
				PlayAnimation(FireTrailEndAnim.ID);
			}

			_teleportPos = NetworkHelper.ReadVector3(packetReader);
			_grabCooldownTimer = packetReader.ReadSingle();

			//read generic data
			base.ReadPacketInternal(packetReader, forGameSync);
		}
		/// <summary>
		/// Animation-driven events: MutagenOn only arms the damage in MutagenDefect or ShadowLink,
		/// the teleport messages toggle CanBeHurt, and ThrowPlayer hands the grabbed target to
		/// ThrowTarget.
		/// </summary>
		public override void AnimationMessageReceived(AnimatedObject2d animator, string messageName)
		{
			base.AnimationMessageReceived(animator, messageName);

			switch(messageName)
			{
				case "MutagenOn":
					if(_fsm.IsInState((byte)SuperShredderState.MutagenDefect) || _fsm.IsInState((byte)SuperShredderState.ShadowLink))
					{
						_mutagenDamageActive = true;
					}
					break;
				case "MutagenOff":
					_mutagenDamageActive = false;
					break;
				case "TeleportOut":
					CanBeHurt = false;
					break;
				case "TeleportIn":
					CanBeHurt = true;
					break;
				case "ThrowPlayer":
					{
						Assert.Throw(_grabTarget != null, "No grab target for ThrowTarget.");
						// Only the machine with authority over the grabbed character throws,
						// towards the side the boss faces.
						if(_grabTarget != null && _grabTarget.HasAuthority)
						{
							var dir = HorizontalFlipped ? -Vector2.UnitX : Vector2.UnitX;
							ThrowTarget(dir);
						}
					}
					break;
			}
		}
		/// <summary>
		/// Attacks that are not DamageInfoEx fall through to false unless the base class ignores
		/// them.
		/// </summary>
		protected override bool ShouldIgnoreAttack(DamageInfo dmg)
		{
			if (base.ShouldIgnoreAttack(dmg))
				return true;

			//Attacks are ignored while dashing for the grab, unless this is the paradox variant
			if (dmg is DamageInfoEx dmgEx && _fsm.IsInState((byte)SuperShredderState.GrabAntic) && !IsParadox)
			{
				return true;
			}

			return false;
		}
		/// <summary>
		/// A counter on hurt is only considered while idle, roaming or taunting.
		/// </summary>
		protected virtual bool ShouldCounterOnHurt()
		{
			return (_fsm.IsInState((byte)EnemyState.Idle) || IsInRoamingState || _fsm.IsInState((byte)BossHenchmanState.Taunt));
		}
		/// <summary>
		/// Action 3 matches no SuperShredderAction case (they start at 4), so StartAction passes it
		/// to the base class.
		/// </summary>
		protected virtual void StartCounterOnHurt()
		{
			StartAction(3);
		}

		/// <summary>
		/// Counters only on the authority during the Roam pattern and only when the hit can
		/// actually hurt, then lets the base class process the damage normally.
		/// </summary>
		public override bool Hurt(DamageInfo dmg)
		{
			//counter when hit (prevent spamming)
			if(_currentPattern == BossHenchmanPattern.Roam && HasAuthority && CanBeHurt && !IsCurrentlyArmored && ShouldCounterOnHurt())
			{
				StartCounterOnHurt();
			}

			return base.Hurt(dmg);
		}
		/// <summary>
		/// While invincible, a DamageInfoEx attack with an attacker is blocked instead of applied:
		/// a default result is built, the hit is recorded as processed so it is not applied twice,
		/// LastAttacker is set, and the block result is returned to the attacker.
		/// </summary>
		public override AttackResult ApplyAttack(GameObject2d attacker, int attackBoxIndex, DamageInfo dmg, int vulnerabilityBoxIndex)
		{
			if (ShouldIgnoreAttack(dmg))
				return AttackResult.Unaffected;

			DamageInfoEx dmgEx = dmg as DamageInfoEx;
			if (dmgEx != null && attacker != null)
			{
				if (HasMutagenInvincibility)
				{
					var vulBox = GetVulnerabilityBox(vulnerabilityBoxIndex, true);
					var r = CreateDefaultAttackResult(attacker, attackBoxIndex, dmgEx, vulnerabilityBoxIndex);

					AddHitToProcessed(dmg);
					LastAttacker = attacker;

					BlockIncomingAttack(dmgEx, r);
					//the rest is handled by the player code	
					return r;
				}
			}

			return base.ApplyAttack(attacker, attackBoxIndex, dmg, vulnerabilityBoxIndex);
		}

		/// <summary>
		/// Positive damage is zeroed while invincible but still reported as a hit through the
		/// blocked flag. During a paradox burst the remaining damage is added to
		/// _burstReceivedDamage, which stays unchanged for blocked hits since dmg is then zero.
		/// </summary>
		public override bool Hurt(int dmg)
		{
			bool blocked = false;
			if(dmg > 0 && HasMutagenInvincibility)
			{
				dmg = 0;
				blocked = true;
			}

			bool result = base.Hurt(dmg) || blocked;

			if(IsParadox && result && _fsm.IsInState((byte)SuperShredderState.Burst))
			{
				_burstReceivedDamage += dmg;
			}

			return result;
		}
		/// <summary>
		/// Direct damage is dropped entirely while invincible; otherwise it is applied and, for the
		/// paradox variant in Burst, counted towards the interrupt threshold.
		/// </summary>
		public override void HurtDirect(int dmg)
		{
			if(dmg > 0 && HasMutagenInvincibility)
			{
				return;
			}

			base.HurtDirect(dmg);

			if(IsParadox && _fsm.IsInState((byte)SuperShredderState.Burst))
			{
				_burstReceivedDamage += dmg;
			}
		}

		/// <summary>
		/// Copies flip, position, pause and play speed from the boss to both FX layers so they stay
		/// drawn on top of the body.
		/// </summary>
		private void ApplyAnimationProperties()
		{
			//transfer the boss's display properties to the layered FX animators
			var shadowPos = Position;
			_bgFXAnim.HorizontalFlipped = base.HorizontalFlipped;
			_bgFXAnim.SetPosition(shadowPos);
			_bgFXAnim.Paused = Paused;
			_bgFXAnim.PlaySpeed = Animator.PlaySpeed;

			_fgFXAnim.HorizontalFlipped = HorizontalFlipped;
			_fgFXAnim.SetPosition(shadowPos);
			_fgFXAnim.Paused = Paused;
			_fgFXAnim.PlaySpeed = Animator.PlaySpeed;
		}
		/// <summary>
		/// The boss can only be pushed back, or have pushback mirrored, while stunned.
		/// </summary>
		private void ApplyPushbackProperties()
		{
			var shouldApply = !HasMutagenInvincibility;
			_pushback.CanBePushedBack = shouldApply;
			_pushback.CanPushbackBeMirrored = shouldApply;
		}

		/// <summary>
		/// Runs the grab cooldown, the shadow-link cooldown, the per-frame mutagen damage scan,
		/// pushback rules and the FX layers, in that order after the base tick.
		/// </summary>
		public override void Tick(float deltaTime)
		{
			base.Tick(deltaTime);

			if (_grabCooldownTimer > 0.0f)
			{
				_grabCooldownTimer -= deltaTime;
			}

			// The shadow-link cooldown only runs on the authority outside the shadow link, stun
			// and teleport states; reaching zero clears _shadowLinkWasActivated so SelectSpecial
			// may pick the move again.
			if(HasAuthority && 
				!_fsm.IsInState((byte)SuperShredderState.ShadowLink) &&
				!_fsm.IsInState((byte)SuperShredderState.PostShadowLink) &&
				!_fsm.IsInState((byte)SuperShredderState.Stunned) &&
				!_fsm.IsInState((byte)SuperShredderState.StunnedEnd) &&
				!_fsm.IsInState((byte)SuperShredderState.TeleportOut) &&
				!_fsm.IsInState((byte)SuperShredderState.TeleportIn) &&
				!_stunActive && _shadowLinkWasActivated && _shadowLinkActivateCooldown > 0.0f)
			{
				_shadowLinkActivateCooldown -= deltaTime;
				if(_shadowLinkActivateCooldown <= 0.0f)
				{
					_shadowLinkWasActivated = false;
				}
			}

			if(_mutagenDamageActive)
			{
				ScanMutagenAttack(_mutagenAttack, Position, MutagenDamageRadius);
			}

			ApplyPushbackProperties();

			if(_bgFXAnim.Visible)
				_bgFXAnim.Tick(deltaTime);
			if(_fgFXAnim.Visible)
				_fgFXAnim.Tick(deltaTime);

			ApplyAnimationProperties();
		}

		/// <summary>
		/// Re-syncs the FX layers after the base PostTick, since movement there may have changed
		/// the position.
		/// </summary>
		public override void PostTick(float deltaTime)
		{
			base.PostTick(deltaTime);
			ApplyAnimationProperties();
		}
		/// <summary>
		/// Background FX is drawn before the body and foreground FX after it, both with the boss's
		/// render priority.
		/// </summary>
		public override void Render()
		{
			if(_bgFXAnim.Visible)
				_bgFXAnim.Render(this.GetRenderPriority());
			base.Render();
			if(_fgFXAnim.Visible)
				_fgFXAnim.Render(this.GetRenderPriority());
		}
		/// <summary>
		/// Grows the visibility zone to cover any visible FX frame so culling does not clip the
		/// layers.
		/// </summary>
		public override Rectangle GetVisibilityZone()
		{
			var u = base.GetVisibilityZone();
			if(_bgFXAnim.Visible)
				u = Rectangle.Union(u, _bgFXAnim.GetCurrentFrameRect(true));
			if(_fgFXAnim.Visible)
				u = Rectangle.Union(u, _fgFXAnim.GetCurrentFrameRect(true));
			return u;
		}

		/// <summary>
		/// Returns null for names not found in _animationInfos, including every name in editor mode
		/// where Init skips the scan.
		/// </summary>
		private ShredderAnimationInfo GetShredderAnimationInfo(string animation)
		{
			ShredderAnimationInfo info = null;
			_animationInfos.TryGetValue(animation, out info);
			return info;
		}
		/// <summary>
		/// A null clip hides the layer. With keepFrame the frame and delay survive the clip change;
		/// otherwise the clip restarts and copies the main Animator's delay so both start in step.
		/// </summary>
		private void PlayLayeredAnimation(AnimatedObject2d layerAnimator, int? layerAnimID, bool keepFrame, float speed)
		{
			if(layerAnimID != null)
			{
				var currentFrame = layerAnimator.CurrentFrameID;
				var currentDelay = layerAnimator.Delay;
				layerAnimator.CurrentAnimationID = layerAnimID.Value;
				if(keepFrame)
				{
					layerAnimator.CurrentFrameID = currentFrame;
					layerAnimator.Delay = currentDelay;
				}
				else
				{
					layerAnimator.Replay(false);
					layerAnimator.Delay = Animator.Delay;
				}
				layerAnimator.PlaySpeed = speed;
				layerAnimator.Visible = true;
			}
			else
			{
				//stop
				layerAnimator.Visible = false;
			}
		}
		/// <summary>
		/// Plays on the main Animator and then updates both FX layers, hiding any layer the
		/// animation has no FX clip for.
		/// </summary>
		public override void PlayAnimation(string animation, bool keepFrame = false, float speed = 1.0f)
		{
			base.PlayAnimation(animation, keepFrame, speed);
			var info = GetShredderAnimationInfo(animation);
			PlayLayeredAnimation(_bgFXAnim, info?.BgFXAnim, keepFrame, speed);
			PlayLayeredAnimation(_fgFXAnim, info?.FgFXAnim, keepFrame, speed);
		}

		/// <summary>
		/// FX clip IDs found in Init for one main animation; null means no clip on that layer.
		/// </summary>
		protected class ShredderAnimationInfo
		{
			public int? FgFXAnim;
			public int? BgFXAnim;
		}

		/// <summary>
		/// Special actions handled in StartAction; values from MutagenDefect to
		/// TeleportAwayThenTrail run 4 to 10, Start aliases the first and End is one past the last.
		/// </summary>
		protected enum SuperShredderAction
		{
			MutagenDefect = 4,
			FireTrail = 5,
			ShadowLink = 6,
			FaceGrab = 7,
			Burst = 8,
			TeleportAway = 9,
			TeleportAwayThenTrail = 10,
			Start = 4,
			End = 11,
		}

		/// <summary>
		/// States added by AddStates, numbered 28 to 41, with Custom following at 42.
		/// </summary>
		protected enum SuperShredderState
		{
			MutagenDefect = 28,
			Stunned = 29,
			StunnedEnd = 30,
			FireTrail = 31,
			ShadowLink = 32,
			PostShadowLink = 33,
			TeleportOut = 34,
			TeleportIn = 35,
			Burst = 36,
			GrabStart = 37,
			GrabAntic = 38,
			GrabAnticRemote = 39,
			GrabAnticRecovery = 40,
			Grab = 41,
			Custom = 42,
		}
		
		/// <summary>
		/// Starts the stun: removes invincibility through _stunActive, loads the timer and forces a
		/// packet before entering Stunned.
		/// </summary>
		private void StartStunned()
		{
			_stunActive = true;
			_stunTimer = MutagenStunDuration;

			_forcePacketReplication = true;
			_fsm.ChangeState((byte)SuperShredderState.Stunned);
		}
		/// <summary>
		/// A hit of the grab attack on the current target, with local authority and a target that
		/// accepts a big grab, starts the grab on the player; any damaging outcome also marks
		/// _didDamage.
		/// </summary>
		public override void OnAttackOutcome(AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex)
		{
			//ignore further outcomes once a player is grabbed, the grab is synchronized separately
			if(_hasGrabbedPlayer)
				return;

			base.OnAttackOutcome(attackResult, attackBoxIndex, vulnerabilityBoxIndex);

			//look for the first valid target with an active attack, since we're trying to grab
			if (attackResult != null && attackResult.Victim != null && attackResult.Result == (int)CalteRia.Damage.AttackResultType.Hit && CurrentAttack == _grabAnticAttack)
			{
				//it's a player and it hasn't been grabbed yet
				var player = attackResult.Victim as Player;
				if (player != null)
				{
					//it's the desired target
					if(player == Target && player.HasAuthority && player.CanCurrentlyBeGrabbedForBigGrab)
					{
						_hasGrabbedPlayer = true;
						_grabTarget = player;
						player.StartSuperShredderGrab(this, _grabAnticAttack);
					}
				}
			}

			if (attackResult != null && attackResult.DidDamage)
			{
				_didDamage = true;
			}
		}

		/// <summary>
		/// Throws the grabbed character from the animation's "ThrowPoint" anchor, or from the
		/// victim's own position if the anchor is missing. The offset converts the 2D screen Y
		/// difference into a negated Z so the thrown body starts at the anchor height. Shown
		/// callers pass plus or minus UnitX, so direction.Y is zero, the double impulse stays zero
		/// and the horizontal impulse is kept at full strength.
		/// </summary>
		private void ThrowTarget(Vector2 direction)
		{
			_hasGrabbedPlayer = false;
			Assert.Throw(_grabTarget != null, "No grab target for ThrowTarget.");
			if(_grabTarget == null)
				return;

			var spawnPos = _grabTarget.Position2D;
			Animator.TryGetAnchorPointByName("ThrowPoint", out spawnPos, true);

			var throwOffset = new Vector3(spawnPos.X - Position.X, 0.0f, -(spawnPos.Y - Position.Y));
			var throwAttack = AttackList.Singleton.GetAttack("SuperShredderThrow");

			//create attack affinity info
			var dmgInfo = new DamageInfoEx(this);
			dmgInfo.Setup(throwAttack);

			var horizontalImpulse = new Impulse(throwAttack.KnockdownHorizontalImpulse.Speed, throwAttack.KnockdownHorizontalImpulse.Deceleration);
			var verticalImpulse = new Impulse(throwAttack.KnockdownVerticalImpulse.Speed, throwAttack.KnockdownVerticalImpulse.Deceleration);
			var doubleImpulse = new Impulse(0, 0);
			doubleImpulse.Speed = horizontalImpulse.Speed * direction.Y;
			doubleImpulse.Deceleration = horizontalImpulse.Deceleration * direction.Y;
			horizontalImpulse.Speed *= Math.Abs(direction.X);
			horizontalImpulse.Deceleration *= Math.Abs(direction.X);
			//start the throw state on the thrown victim
			_grabTarget.StartThrown(this, Position + throwOffset, HorizontalFlipped ? -1 : 1,
				horizontalImpulse, verticalImpulse, //Horizontal Impulse, Vertical Impulse
				Vector2.One, doubleImpulse,
				dmgInfo);

			var victimAsPlayer = _grabTarget as Player;
			if(victimAsPlayer != null)
			{
				victimAsPlayer.EndSuperShredderGrab(dmgInfo);
			}

			//forward the thrown event to clients
			if(NetworkManagerBase.Singleton.IsConnected && _grabTarget.HasAuthority)
			{
				SendMessage(this, (int)GameNetworkMessageType.CharacterThrown, 
					new CharacterThrownExtraInfo(_grabTarget, direction, Position + throwOffset, throwAttack),
					true);
			}
		}
		
		public override void RenderEditor()
		{
			base.RenderEditor();
		}
		/// <summary>
		/// No combo or NP gain is granted for hitting the boss while it is invincible.
		/// </summary>
		public override void IncreasePlayerCombo(Player instigator, bool increaseNP, bool sendToInstigator)
		{
			//block NP gain
			if(HasMutagenInvincibility)
			{
				return;
			}

			base.IncreasePlayerCombo(instigator, increaseNP, sendToInstigator);
		}
		/// <summary>
		/// Spawns a pooled clone, optionally with a forced id, and on the authority announces it
		/// with the index and shoot delay packed into one integer.
		/// </summary>
		private SuperShredderClone SpawnShadowLinkClone(Guid forceGuid, Vector3 position, int cloneIndex, float shootDelay)
		{
			var clone = (SuperShredderClone)GameObjectPoolManager.Singleton.SpawnObject(SUPERSHREDDER_CLONE, position, forceGuid);
			clone.CloneIndex = cloneIndex;
			clone.ExtraShootDelay = shootDelay;
			clone.Creator = this;

			//send a message with the guid
			if(Role == NetworkRole.Authority)
			{
				// Packing: bits 24 to 27 hold the index, bits 16 to 23 whole seconds, low 16 bits
				// ten-thousandths of a second. A delay of 0.7 s for clone 2 gives seconds 0 and ms
				// 7000, so extraInfo = 2 << 24 | 7000; only indices 0 to 15 and 0 to 255 seconds
				// survive the masks.
				var seconds = (int)shootDelay;
				var ms = (int)ParisMath.Clamp((shootDelay - seconds) * 10000.0f, 0.0f, 9999.0f);
				var extraInfo = (cloneIndex & 0x0F) << 24 |
				        (seconds & 0x0FF) << 16 | (ms & 0x0FFFF);
				var spawnParams = new ActorSpawnedExtraInfo(clone.Id, clone.Position, Vector3.Zero, extraInfo);
				SendMessage(this, (int)GameNetworkMessageType.ActorSpawned, spawnParams, true);
			}

			return clone;
		}
		/// <summary>
		/// Handles grab misses, clone spawns and thrown characters from other machines, plus landed
		/// projectile hits.
		/// </summary>
		public override void ProcessMessage(ParisObject sender, int messageType, CalteRia.Messaging.MessageExtraInfo param)
		{
			base.ProcessMessage(sender, messageType, param);
			switch(messageType)
			{
				// A miss returns the authority to roaming, and every machine plays the miss
				// recovery.
				case (int)GameNetworkMessageType.GrabMiss:
					if(HasAuthority)
					{
						ChangePattern(BossHenchmanPattern.Roam);
					}
					_fsm.ChangeState((byte)SuperShredderState.GrabAnticRecovery);
					break;

				// Only machines whose remote role is authority recreate the clone, unpacking the
				// fields written in SpawnShadowLinkClone; 7000 in the low bits decodes back to 0.7
				// s.
				case (int)GameNetworkMessageType.ActorSpawned:
					if(RemoteRole == NetworkRole.Authority)
					{
						var spawnParams = (ActorSpawnedExtraInfo)param;
						var cloneIndex = (spawnParams.Userdata >> 24) & 0x0F;
						var seconds = (spawnParams.Userdata >> 16) & 0x0FF;
						var ms = ParisMath.Clamp((spawnParams.Userdata) & 0x0FFFF, 0, 9999);
						float shootDelay = seconds + (ms / 10000.0f);
						var clone = SpawnShadowLinkClone(spawnParams.ID, spawnParams.Position, cloneIndex, shootDelay);
					}
					break;
				
				case (int)GameMessageType.ProjectileHit:
					// A projectile of this boss that damaged someone counts as landed damage too
					// (the no-damage achievement in StateOutro), as Karai and Rocksteady read it.
					if (param is ProjectileHitMessageInfo projHit && projHit.Result != null && projHit.Result.DidDamage)
					{
						_didDamage = true;
					}
					break;

				// Replays a thrown character on machines where that character's remote role is
				// authority, rebuilding damage info from the same named attack and facing along
				// the throw direction.
				case (int)GameNetworkMessageType.CharacterThrown:
					{
						var throwInfo = (CharacterThrownExtraInfo)param;
						var t = (Character)throwInfo.GameObject;
						Assert.Throw(t != null, "No character to throw.");
						if (t != null && t.RemoteRole == NetworkRole.Authority)
						{
							HorizontalFlipped = throwInfo.ThrowDir.X < 0;
							if (throwInfo.Attack != null)
							{
								var dmgInfo = AttackList.Singleton.GetAttack("SuperShredderThrow")
										.GenerateDamageInfo(t);
								dmgInfo.Depth = t.Get3DVulnerabilityBoxDepth(0);

								t.StartThrown(this, throwInfo.ThrowStart, throwInfo.ThrowDir.X,
										throwInfo.Attack.KnockdownHorizontalImpulse,
										throwInfo.Attack.KnockdownVerticalImpulse,
										Vector2.One,
										new Impulse(), dmgInfo);
							}
						}
						break;
					}
			}
		}
		/// <summary>
		/// Gives projectiles received over the network the same setup the authority applied
		/// locally; shadow counter projectiles are skipped when the move is disabled.
		/// </summary>
		protected override void OnProjectileSpawnedFromNetwork(Projectile projectile)
		{

			// Outside FireTrail, fire trail projectiles get no extra setup.
			if(projectile.CurrentAttack == _fireTrailAttack)
			{
				if(_fsm.IsInState((byte)SuperShredderState.FireTrail))
				{
					SetupFireTrailProjectile(projectile);
				}
				return;
			}

			if(projectile.CurrentAttack == _burstAttack)
			{
				SetupBurstProjectile(projectile);
				return;
			}

			if(projectile.CurrentAttack == _standardAttack.ProjectileAttack)
			{
				if(!CanShadowCounter)
				{
					return;
				}
				SetupShadowCounterProjectile(projectile);
				return;
			}

			base.OnProjectileSpawnedFromNetwork(projectile);
		}
		/// <summary>
		/// Limits the projectile's life to the length of its pre-active animation, or its active
		/// animation if no pre-active ID resolves.
		/// </summary>
		protected virtual void SetupFireTrailProjectile(Projectile projectile)
		{
			int animID = -1;
			if(projectile.PreActiveAnimation.TryGetAnimID(out animID) || projectile.ActiveAnimation.TryGetAnimID(out animID))
			{
				projectile.OverrideTimeLimit = projectile.Animator.GetAnimationDuration(animID);
			}
		}
		/// <summary>
		/// Fires 16 burst projectiles evenly around the boss, 22.5 degrees apart and offset by half
		/// a step, so the first flies at 11.25 degrees and the last at 348.75.
		/// </summary>
		protected virtual void SpawnBurstAttack()
		{
			var pos = Position;
			const int WAVE_COUNT = 16;
			var minDeg = 0.0f;
			var maxDeg = 360.0f;
			var spacing = (maxDeg - minDeg) / WAVE_COUNT;
			//Half spacing to offset the base angle
			var angle = minDeg + spacing * 0.5f;
			for(int a = 0; a < WAVE_COUNT; a++, angle += spacing)
			{
				var dir = ParisMath.Vector3FromAngle(ParisMath.DegreeToRadian(angle));
				var proj = Projectile.Spawn(this, _burstAttack, pos, dir, null, ParisMath.GetRandomInt(), false);
				//Direct call to setup extra predicate parameters
				SetupBurstProjectile(proj);
			}
		}
		/// <summary>
		/// Empty hook, called for each burst projectile locally and from the network.
		/// </summary>
		protected virtual void SetupBurstProjectile(Projectile projectile)
		{
		}
		/// <summary>
		/// Picks one of the numbered "ShadowcounterClone" animations at random, faces it like the
		/// boss and lives exactly one playthrough of that animation.
		/// </summary>
		private void SetupShadowCounterProjectile(Projectile projectile)
		{
			projectile.Animator.CurrentAnimationName = "ShadowcounterClone" + ParisMath.GetRandom(1, 3);
			projectile.HorizontalFlipped = HorizontalFlipped;
			projectile.OverrideTimeLimit = projectile.Animator.GetAnimationDuration(projectile.Animator.CurrentAnimationID);
		}
		/// <summary>
		/// No new attack can start while stunned.
		/// </summary>
		protected override bool TryStartAttack(bool isPriorityRequest)
		{
			//avoid attacking while stunned, allow when transitioning to and from
			if(_stunActive)
				return false;

			return base.TryStartAttack(isPriorityRequest);
		}
		/// <summary>
		/// Once enraged, the shadow link wins the first time and again after its cooldown.
		/// Otherwise the blast weight share picks FaceGrab: weights 1 and 3 give 0.25, so a roll
		/// below 0.25 with the grab cooldown expired grabs, anything else starts a fire trail. A
		/// total of zero is clamped to 1 to avoid dividing by zero.
		/// </summary>
		protected override void SelectSpecial()
		{
			//Prioritize one-time Shadow Link once enraged
			if(CanShadowLink && !_shadowLinkWasActivated && IsEnraged)
			{
				_shadowLinkWasActivated = true;
				_specialCurrent = (byte)SuperShredderAction.ShadowLink;
				return;
			}
			var rng = ParisMath.GetRandom();
			var total = SpecialBlastRandomWeight + SpecialChargeRandomWeight;
			var blastWeight = (float)SpecialBlastRandomWeight / Math.Max(total, 1);

			//don't do a grab again until at least the cooldown expires
			_specialCurrent = rng < blastWeight && _grabCooldownTimer <= 0.0f ? (byte)SuperShredderAction.FaceGrab :(byte)SuperShredderAction.FireTrail;
		}
		/// <summary>
		/// The super special is always the mutagen defect, which ends in a stun.
		/// </summary>
		protected override void StartSuperSpecial()
		{
			StartAction((byte)SuperShredderAction.MutagenDefect);
		}

		/// <summary>
		/// Aims at the far side of the arena from the boss at a random height in the arena: a boss
		/// left of centre heads for x = Width, otherwise for x = 0. A zero-length offset falls back
		/// to UnitX so the direction is never degenerate.
		/// </summary>
		private Vector3 NextFireTrailDirection()
		{
			//Randomize endpoint, keep target as either left or right
			int randY = ParisMath.GetRandom(_battleZone.Y, _battleZone.Y + _battleZone.Height);
			int leftRight = (_battleZone.Center.X > Position.X) ? _battleZone.Width : 0;
			var direction = new Vector2(leftRight, randY) - Position2D;
			if(ParisMath.WithinEpsilon(direction, Vector2.Zero))
			{
				direction = Vector2.UnitX;
			}
			else
			{
				direction.Normalize();
			}
			return ParisMath.ToVector3(direction);
		}

		/// <summary>
		/// Draws the computed arena for debugging.
		/// </summary>
		public override void RenderDebug()
		{
			base.RenderDebug();
			Renderer.Singleton.DrawRectangle(_battleZone, Color.Green);
		}

		/// <summary>
		/// Picks a random active, non-KO player; with forGrab set, players that cannot be grabbed
		/// are skipped. Returns null when none qualify.
		/// </summary>
		protected Player FindRandomTarget(bool forGrab)
		{
			_tempTargetList.Clear();

			//Don't check for reach, otherwise the boss could get stuck if all players are in his box already
			foreach(var player in Scene.Players.Values)
			{
				var asPlayer = player as Player;
				if(asPlayer != null && asPlayer.Active && !asPlayer.IsKO)
				{
					//excluded from the target list when grabbing
					if(forGrab && !asPlayer.CanCurrentlyBeGrabbed)
					{
						continue;
					}
					_tempTargetList.Add(asPlayer);
				}
			}
			if(_tempTargetList.Count > 0)
			{
				return _tempTargetList[ParisMath.GetRandom(0, _tempTargetList.Count - 1)];
			}
			return null;
		}

		/// <summary>
		/// Authority only: stores where to appear, the facing and the action to chain, then enters
		/// TeleportOut.
		/// </summary>
		protected void StartTeleport(Vector3 position, bool horizontalFipped, byte action = 0xFF)
		{
			if(!HasAuthority)
				return;

			_teleportPos = position;
			HorizontalFlipped = horizontalFipped;
			_teleportAction = action;

			_fsm.ChangeState((byte)SuperShredderState.TeleportOut);
		}
		/// <summary>
		/// Tries random points on the camera's screen zone until one leaves room for the inflated
		/// collision box and is at least 80 units away horizontally and 32 vertically.
		/// </summary>
		protected void StartTeleportToRandomPosition(byte action = 0xFF)
		{
			if (!HasAuthority)
				return;

			var areaMinSize = new Vector2(80, 32);
			
			// With --attempts > 0 starting at 30, the loop runs at most 29 times, and not at all
			// when there is no camera.
			int attempts = 30;
			bool valid = false;
			Vector3 pos = Vector3.Zero;
			//randomize a new position within the camera bounds
			while((--attempts > 0) && Scene2d.Active.CurrentCamera != null)
			{
				pos = ParisMath.ToVector3(ParisMath.GetRandom(Scene2d.Active.CurrentCamera.GetScreenZone()));

				//check if we fit
				var collisionBox = CollisionBox.InflateExt(16, 16).OffsetExt(pos);
				var wallCollision = Scene2d.Active.CollisionManager.IsRectCollidingWithPlayfield(collisionBox, TELEPORT_BLOCKING_FLAGS);
				//the new position must be far enough from the current one
				if(!wallCollision && Math.Abs(pos.X - Position.X) >= areaMinSize.X && Math.Abs(pos.Y - Position.Y) >= areaMinSize.Y)
				{
					valid = true;
					break;
				}
			}

		

			// If no point qualifies the boss teleports back to its initial position.
			if(!valid)
			{
				pos = InitialPosition;
			}
			

			// Any random teleport also resets the grab cooldown, so the boss cannot grab right
			// after reappearing.
			_grabCooldownTimer = GrabCooldownAfterRandomTeleport.GetRandomFloat();
			StartTeleport(pos, HorizontalFlipped, action);
		}
		/// <summary>
		/// Authority only: maps each special action to its state, teleporting first for grabs and
		/// the shadow link; unknown values go to the base class.
		/// </summary>
		protected override void StartAction(byte action)
		{
			if(!HasAuthority)
				return;

			ReleaseCurrentSlot();

			var spec = (SuperShredderAction)action;
			switch(spec)
			{
				case SuperShredderAction.MutagenDefect:
					{
						_fsm.ChangeState((byte)SuperShredderState.MutagenDefect);
					}
					break;
				case SuperShredderAction.Burst:
					{
						_fsm.ChangeState((byte)SuperShredderState.Burst);
					}
					break;
				case SuperShredderAction.FireTrail:
					{
						_fsm.ChangeState((byte)SuperShredderState.FireTrail);
					}
					break;
				case SuperShredderAction.FaceGrab:
					{
						//pick a random target; if the grab is saying it can't be grabbed, then exclude that target from the possibilities
						var target = FindRandomTarget(IsParadox);
						// Only the paradox variant filters out players who cannot be grabbed when
						// choosing the target.
						_currentAttackReach = GetAttackReach(_grabAnticAttack);
						//override this, we'll do it after we position ourselves on start teleport
						if (target != null)
						{
							SetTarget(target, true);
							//Position pattern
							var pos = target.Position.X > _battleZone.Center.X ? target.CombatRing.AttackSlotLeft.GetPosition(this) : target.CombatRing.AttackSlotRight.GetPosition(this);
							// The boss appears on the side of the target away from the arena
							// centre, and is flipped when it lands to the right of the target so
							// it faces the player.
							StartTeleport(pos, pos.X > target.Position.X, action);
						}
						else
						{
							ChangePattern(BossHenchmanPattern.Roam);
							_fsm.ChangeState((byte)EnemyState.Idle);
						}
					}
					break;
				case SuperShredderAction.ShadowLink:
					{
						//avoid starting the action if the move is disallowed
						if(!CanShadowLink)
						{
							_fsm.ChangeState((byte)EnemyState.Idle);
							return;
						}

						//calculate center of clone positions
						Vector3 centerPos = Vector3.Zero;
						// The shadow link is staged at the centroid of the clone spawn points, or
						// at the arena centre when there are none; points at (100, 200), (300,
						// 200) and (200, 300) give (200, 233.3).
						if(_cloneSpawnPoints.Count == 0)
						{
							centerPos = ParisMath.ToVector3(_battleZone.Center);
						}
						else
						{
							Vector2 center = Vector2.Zero;
							foreach(var spawnPos in _cloneSpawnPoints)
							{
								center += spawnPos.Position2D;
							}
							centerPos = ParisMath.ToVector3(center / _cloneSpawnPoints.Count);
						}
						StartTeleport(centerPos, HorizontalFlipped, action);
					}
					break;

				// A plain teleport chains nothing, so TeleportIn ends the attack when it finishes.
				case SuperShredderAction.TeleportAway:
					StartTeleportToRandomPosition();
					break;
				// Chains FireTrail, so TeleportIn enters StateFireTrail when it finishes.
				case SuperShredderAction.TeleportAwayThenTrail:
					StartTeleportToRandomPosition((byte)SuperShredderAction.FireTrail);
					break;
				default:
					base.StartAction(action);
					break;
			}
		}
		/// <summary>
		/// On the authority, stopping while the FSM reports TeleportIn only restarts the attack
		/// cooldown for the difficulty setting instead of the base stop.
		/// </summary>
		protected override void StopAction()
		{
			if(HasAuthority && _fsm.IsInState((byte)SuperShredderState.TeleportIn))
			{
				_attackCooldownTimer = AttackCooldown.Get(GameInfo.Singleton.DifficultySetting);
			}
			else
			{
				base.StopAction();
			}
		}
		/// <summary>
		/// Widens only the standard attack's reach by ShadowCounterReach; every other attack keeps
		/// the base reach.
		/// </summary>
		public override Rectangle GetAttackReach(AttackStats attack)
		{
			var result = base.GetAttackReach(attack);
				
			if(attack == _standardAttack)
			{
				result = Rectangle.Union(result, ShadowCounterReach);
			}
			return result;
		}
		/// <summary>
		/// The shadow counter projectile spawns at the boss, nudged 0.01 in depth, and returns null
		/// when the move is disabled so nothing is fired.
		/// </summary>
		protected override Projectile ShootProjectileAttack(ProjectileAttackStats attack, int animNumber = 0)
		{
			//The standard attack spawns the shadow counter projectile
			if(attack == _standardAttack.ProjectileAttack)
			{
				//By pass if Shadow Counter is disabled
				if(!CanShadowCounter)
				{
					return null;
				}
				var pos = Position;
				var dir = GetProjectileSpawnDirection(attack);
				//Offset slightly in depth so the projectile doesn't overlap the boss
				var p = Projectile.Spawn(this, attack, pos + Vector3.UnitY * 0.01f, dir, null);
				SetupShadowCounterProjectile(p);
				return p;
			}

			return base.ShootProjectileAttack(attack);
		}
		/// <summary>
		/// Starts a grudge reaction instead of the normal attack end when one is available, marking
		/// the roamer not ready and applying the interrupted-attack cooldown.
		/// </summary>
		private bool TryHandleGrudgeReaction()
		{
			if (HasAuthority && IsGrudgeReactionAvailable)
			{
				_roamer.AttackReady = false;
				StartGrudgeReaction();
				ApplyInterruptedAttackCooldown();
				return true;
			}

			return false;
		}
		/// <summary>
		/// The grudge reaction takes precedence over the base end-of-attack handling.
		/// </summary>
		protected override void OnAttackEnd()
		{
			if (HasAuthority && TryHandleGrudgeReaction())
				return;

			base.OnAttackEnd();
		}
		/// <summary>
		/// After a hit reaction a stunned, living boss goes back to Stunned on every machine;
		/// otherwise only the authority runs the base handling.
		/// </summary>
		protected override void OnHurtEnd()
		{
			if (_stunActive && !IsKO)
			{
				_fsm.ChangeState((int)SuperShredderState.Stunned);
				return;
			}

			if (HasAuthority)
				base.OnHurtEnd();
		}
		public override void LogDump()
		{
			base.LogDump();
		}

		/// <summary>
		/// Client side of a started grab: records the victim and unpauses the boss that GrabAntic
		/// paused while waiting for this.
		/// </summary>
		public void ReplicateStartSpecialGrab(Character.GrabType type, Character victim)
		{
			Assert.Throw(type == Character.GrabType.SuperShredderGrab, "Unsupported grab type.");
			if(type == Character.GrabType.SuperShredderGrab)
			{
				_grabTarget = victim;
				_hasGrabbedPlayer = true;
				Paused = false;
			}
		}
		/// <summary>
		/// When the grabbed victim breaks free, the boss stops its action and idles, but only if
		/// the victim is locally owned, not a player, or leaving the game, and only from Grab or
		/// GrabAnticRemote.
		/// </summary>
		public void OnSpecialGrabVictimInterrupt(Character victim)
		{
			var victimAsPlayer = victim as Player;
			if (victim != null)
			{
				if (victim.HasAuthority || (victimAsPlayer == null || victimAsPlayer.IsLeavingGame))
				{
					if (_fsm.IsInState((byte)SuperShredderState.Grab) || _fsm.IsInState((byte)SuperShredderState.GrabAnticRemote))
					{
						if (!IsKO)
						{
							StopAction();
							_fsm.ChangeState((byte)EnemyState.Idle);
						}
					}
				}
			}
		}

		/// <summary>
		/// Walks every clone in the scene, not only _clones, so network-spawned clones are removed
		/// too; kill chooses Kill over Despawn.
		/// </summary>
		public void DeactivateShadowLinkClones(bool kill)
		{
			foreach(var obj in Scene2d.Active.GetGameObjectsOfType<SuperShredderClone>())
			{
				var clone = (SuperShredderClone)obj;
				if(clone.Active && !clone.IsDead)
				{
					if(kill)
					{
						clone.Kill();
					}
					else
					{
						clone.Despawn();
					}
				}
			}
		}
		/// <summary>
		/// Clones count as spawned objects, so cleanup also removes them.
		/// </summary>
		protected override void CleanupSpawnedObjects(bool kill)
		{
			base.CleanupSpawnedObjects(kill);
			DeactivateShadowLinkClones(kill);
		}

		//Used by multiple boss henchman to block other player attacks with the mutagen
		public void ScanMutagenAttack(AttackStats attack, Vector3 origin, float radius)
		{
			var rSq = radius * radius;
			//reset bool so the player can be redirected by other henchmans doing mutagen defects
			_canCurrentlyBeFrozen = false;

			// Hits every active, non-KO player with an enabled body and local reaction authority
			// whose vulnerability box lies within both the depth band and the damage sphere.
			// _canCurrentlyBeFrozen is false for the whole scan and true again afterwards.
			foreach(var forThisPlayer in Scene.Players)
			{
				var player = forThisPlayer.Value as Player;
				if(player != null && player.Active && !player.IsKO && player.BodyComponent.Enabled)
				{
					if(!player.HasReactionAuthority)
					{
						continue;
					}

					//circle intersection with vulnerability box
					for(int v = 0, count = player.GetVulnerabilityBoxCount(); v < count; v++)
					{
						var vulnerabilityBox = player.GetVulnerabilityBox(v, false);
						var valueType = player.GetVulnerabilityBoxType(v);
						if(valueType == CollisionFlag.NONE || vulnerabilityBox.IsEmpty)
						{
							continue;
						}

						//Do depth intersection since damage boxes don't have specific depth set

						var depthRange = MutagenDamageDepthRange.Offset(Position.Y);
						// The depth band follows the boss's Position.Y, not origin: with the
						// default range and Y at 100 a player box must overlap 76..124 in depth.
						var playerDepthRange = player.Get3DVulnerabilityBoxDepth(v);
						if(!depthRange.Intersects(playerDepthRange))
						{
							continue;
						}

						// Each overlapping box gets its own direct hit, so a player with several
						// boxes inside can take more than one.
						if(ParisMath.IntersectSphereHitbox(origin, radius, player.Position, vulnerabilityBox, player.VulnerabilityBoxDepth))
						{
							var dmgInfo = attack.GenerateDamageInfo(this);
							//hit directly
							player.ApplyAttackDirect(origin, dmgInfo, v);
						}
					}
				}
			}

			//reset bool
			_canCurrentlyBeFrozen = true;
		}
		/// <summary>
		/// Authority-only hook that ends the mutagen defect with a stun.
		/// </summary>
		protected virtual void OnMutagenDefectEnd()
		{
			if(!HasAuthority)
				return;

			StartStunned();
		}
		/// <summary>
		/// Authority-only hook that chains the fire trail into the burst.
		/// </summary>
		protected virtual void OnFireTrailEnd()
		{
			if(!HasAuthority)
				return;

			StartAction((byte)SuperShredderAction.Burst);
			
		}
		/// <summary>
		/// Authority-only hook that cancels a burst by teleporting to a random position.
		/// </summary>
		protected virtual void OnBurstInterrupt()
		{
			if(!HasAuthority)
				return;

			StartTeleportToRandomPosition();
		}
		/// <summary>
		/// The authority sends a stunned boss back into Stunned instead of running the idle logic.
		/// </summary>
		protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
		{
			switch(stateStep)
			{
				case FSM.StateStep.Tick:
					if(_stunActive && HasAuthority)
					{
						_fsm.ChangeState((int)SuperShredderState.Stunned);
					}
					else
					{
						base.StateIdle(stateStep, deltaTime);
					}
					break;
				default:
					base.StateIdle(stateStep, deltaTime);
					break;
			}
		}

		/// <summary>
		/// Plays start, loop and end animations in turn while armored against KO; after the loop
		/// timer and end animation, the authority calls OnMutagenDefectEnd.
		/// </summary>
		public virtual void StateMutagenDefect(FSM.StateStep stateStep, float deltaTime)
		{
			switch(stateStep)
			{
				case FSM.StateStep.Constructor:
					BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
					if(!MutagenDefectStartAnim.IsEmpty)
						PlayAnimation(MutagenDefectStartAnim.ID);
					else
						PlayAnimation(MutagenDefectLoopAnim.ID);
					// A MutagenDefectLoopDuration of 2 s gives a 2 s loop; zero or less uses the
					// loop animation's length instead.
					_localTimer = MutagenDefectLoopDuration > 0 ? MutagenDefectLoopDuration : Animator.GetAnimationDuration(MutagenDefectLoopAnim.GetAnimID());
					HasArmorNoKO = true;
					_forcePacketReplication = true;
					break;
				case FSM.StateStep.Tick:
					if(Animator.CurrentAnimationID == MutagenDefectStartAnim.GetAnimID())
					{
						if(Animator.Finished)
						{
							PlayAnimation(MutagenDefectLoopAnim.ID);
						}
					}
					else if(Animator.CurrentAnimationID == MutagenDefectLoopAnim.GetAnimID())
					{
						// The loop timer does not advance while paused.
						if(!Paused)
							_localTimer -= deltaTime;
						if(_localTimer <= 0.0f)
						{
							if(!MutagenDefectEndAnim.IsEmpty)
							{
								PlayAnimation(MutagenDefectEndAnim.ID);
							}
							else if(HasAuthority)
							{
								OnMutagenDefectEnd();
							}
						}
					}
					else if(Animator.CurrentAnimationID == MutagenDefectEndAnim.GetAnimID())
					{
						if(Animator.Finished && HasAuthority)
						{
							OnMutagenDefectEnd();
						}
					}
					break;
				// Leaving the state by any route removes the KO armor and stops the mutagen damage
				// scan.
				case FSM.StateStep.Destructor:
					HasArmorNoKO = false;
					_mutagenDamageActive = false;
					StopAction();
					break;
			}

		}
		/// <summary>
		/// Only the authority counts the stun down; other machines leave through the replicated
		/// state change.
		/// </summary>
		public virtual void StateStunned(FSM.StateStep stateStep, float deltaTime)
		{
			switch(stateStep)
			{
				case FSM.StateStep.Constructor:
					if(Animator.CurrentAnimationName != StunnedAnim.ID)
					{
						PlayAnimation(StunnedAnim.ID);
					}
					break;

				case FSM.StateStep.Tick:
					{
						if(HasAuthority)
						{
							_stunTimer -= deltaTime;
							if(_stunTimer <= 0.0f)
							{
								_fsm.ChangeState((int)SuperShredderState.StunnedEnd);
							}
						}
					}
					break;
			}
		}
		/// <summary>
		/// Clearing _stunActive here restores invincibility as soon as the recovery animation
		/// starts.
		/// </summary>
		public virtual void StateStunnedEnd(FSM.StateStep stateStep, float deltaTime)
		{
			switch(stateStep)
			{
				case FSM.StateStep.Constructor:
					_stunActive = false;
					_forcePacketReplication = true;
					PlayAnimation(StunnedEndAnim.ID);
					break;

				case FSM.StateStep.Tick:
					if(Animator.Finished)
					{
						_fsm.ChangeState((byte)EnemyState.Idle);
					}
					break;
			}
		}
		/// <summary>
		/// While roaming without a destination the boss is held in place with only gravity acting.
		/// </summary>
		protected override void StateRoaming(FSM.StateStep stateStep, float deltaTime)
		{
			base.StateRoaming(stateStep, deltaTime);
			switch(stateStep)
			{
				case FSM.StateStep.Constructor:
					break;

				case FSM.StateStep.Tick:
					//once we fall and hit the ground, completely freeze
					if(!_seekDestination.HasValue)
					{
						BodyComponent.Displacement.Speed = Vector3.Zero;
						BodyComponent.Displacement.Acceleration = new Vector3(0, 0, GravityAcceleration);
						BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
					}
					break;

				case FSM.StateStep.Destructor:
					break;
			}
		}

		/// <summary>
		/// Waits on the idle animation, plays the start, then fires waves from the loop until none
		/// are left or enough damage interrupts it, and ends the attack when the end animation
		/// finishes.
		/// </summary>
		public virtual void StateBurst(FSM.StateStep stateStep, float deltaTime)
		{
			switch(stateStep)
			{
				case FSM.StateStep.Constructor:
					{
						//reset and generate a random damage interrupt threshold
						_burstReceivedDamage = 0;
						// Damage is reset again when the loop begins, so hits taken during the
						// start animation never count.
						_burstInterruptDamageThreshold = BurstInterruptDamageThreshold.GetRandomInt();

						BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
						//start with a delay
						if(BurstDelayBeforeFirstAttack > 0)
						{
							//play idle anim instead while waiting
							Animator.CurrentAnimationID = IdleAnim.GetAnimID();
							_localTimer = BurstDelayBeforeFirstAttack;
						}
						else
						{
							Animator.CurrentAnimationID = BurstStartAnim.GetAnimID();
							_localTimer = 0.0f;
						}
						if(HasAuthority)
						{
							// Only the authority rolls the wave count; clients receive it through
							// the next packet.
							_wavesLeftToSpawn = BurstWavesToSpawn.GetRandomInt();
							_replicateWavesLeftToSpawn = true;
						}
						SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1.0f);
					}
					break;

				case FSM.StateStep.Tick:
					{
						SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1.0f);
						if(Animator.CurrentAnimationID == IdleAnim.GetAnimID())
						{
							_localTimer -= deltaTime;
							if(_localTimer <= 0.0f)
							{
								Animator.CurrentAnimationID = BurstStartAnim.GetAnimID();
							}
						}
						else if(Animator.CurrentAnimationID == BurstStartAnim.GetAnimID())
						{
							if(Animator.Finished)
							{
								Animator.CurrentAnimationID = BurstLoopAnim.GetAnimID();
								_burstReceivedDamage = 0;
							}
						}
						else if(Animator.CurrentAnimationID == BurstLoopAnim.GetAnimID())
						{
							//use the timer to spawn projectiles
							_localTimer -= deltaTime;
							if(_localTimer <= 0.0f)
							{
								// Reloads the wave timer; 0.7 s with an enraged factor of 1.5
								// gives about 0.467 s. The first wave fires on the first loop tick
								// because the timer is already at or below zero.
								_localTimer = BurstDelayBetweenWaves / (IsEnraged ? EnragedMovementSpeedFactor : 1.0f); //reset it
								_wavesLeftToSpawn--;

								//spawn a clone that has a different animation
								var burstFXAnim = (FX)GameObjectPoolManager.Singleton.SpawnObject(AfterImageFX, Position + Vector3.UnitY * 0.1f);
								burstFXAnim.HorizontalFlipped = HorizontalFlipped;
								burstFXAnim.Animator.CurrentAnimationID = BurstStartFXAnim.GetAnimID();

								// The after-image FX plays on every machine, but only the
								// authority spawns the projectiles.
								if(HasAuthority)
								{
									//spawn the wave
									SpawnBurstAttack();
								}

								if(_wavesLeftToSpawn <= 0)
								{
									Animator.CurrentAnimationID = BurstEndAnim.GetAnimID();
								}
							}

							//check for player actions to interrupt while spawning the attacks
							if(HasAuthority && _burstInterruptDamageThreshold > 0 && _burstReceivedDamage >= _burstInterruptDamageThreshold)
							{
								// Only reachable with a positive threshold, and since damage is
								// only tallied for the paradox variant, only that variant gets
								// interrupted here.
								OnBurstInterrupt();
							}
						}
						else if(Animator.Finished)
						{
							// Any other finished animation, in practice BurstEndAnim, ends the
							// attack as a normal completion.
							_wasStateInterrupted = false;
							OnAttackEnd();
						}
					}
					break;
				// Animation speed and the foreground FX are reset so the enraged speed does not
				// carry into later moves.
				case FSM.StateStep.Destructor:
					SetAnimationSpeed(1.0f);
					StopAction();
					_fgFXAnim.Stop(); //make sure it's stopped
					_burstReceivedDamage = 0;
					break;
			}
		}
		/// <summary>
		/// On death the KO loop plays, and the non-paradox boss unlocks the achievement for all
		/// players if it never landed damage.
		/// </summary>
		protected override void StateOutro(FSM.StateStep stateStep, float deltaTime)
		{
			base.StateOutro(stateStep, deltaTime);
			switch(stateStep)
			{
				case FSM.StateStep.Constructor:
					PlayAnimation(KOLoopAnim.ID);
					if(!IsParadox && !_didDamage)
					{
						// This unlocks only if the boss never landed damage, whether from a
						// damaging outcome or a damaging projectile (ProjectileHit message).
						AchievementManagerBase.Singleton.UnlockAchievementAll((int)global::Paris.Game.Data.AchievementID.Ineffective);
					}
					break;
				case FSM.StateStep.Tick:
					break;
				case FSM.StateStep.Destructor:
					break;
			}
		}

		/// <summary>
		/// Charges across the arena, bouncing off the edges a random number of times while dropping
		/// flames, then sweeps towards a point near the centre and hands over to the burst.
		/// </summary>
		public virtual void StateFireTrail(FSM.StateStep stateStep, float deltaTime)
		{
			switch(stateStep)
			{
				case FSM.StateStep.Constructor:
					// The trail is started on every machine, while the direction comes from the
					// authority or the packet.
					_trail.Start(new Color[] { SUPERSHREDDER_TRAIL_COLOR, SUPERSHREDDER_TRAIL_COLOR * 0.6f }, true);
					if(HasAuthority)
					{
						_fireTrailDirection = NextFireTrailDirection();
						_replicateFireTrailDirection = true;
					}
					//Turn first if facing the wrong way
					if((_fireTrailDirection.X > 0) != IsFacingRight)
					{
						PlayAnimation(TurnAnim.ID);
					}
					else
					{
						PlayAnimation(FireTrailStartAnim.ID);
					}
					// Speed is cleared so the charge begins only after the start animation.
					BodyComponent.Displacement.ResetSpeed();
					if(HasAuthority)
					{
						_fireTrailLeft = FireTrailChargeCount.GetRandomInt();
					}
					//Just in case we don't detect the edge of the screen, we add a timeout that will change the state properly after a set amount of time
					_failsafeTimer = 7.0f;

					// Armored against KO until the first flame is dropped.
					HasArmorNoKO = true;
					break;
				case FSM.StateStep.Tick:
					// After the turn, the boss flips and starts the charge from the new facing.
					if(Animator.CurrentAnimationID == TurnAnim.GetAnimID())
					{
						if(Animator.Finished)
						{
							HorizontalFlipped = !HorizontalFlipped;
							PlayAnimation(FireTrailStartAnim.ID);
						}
					}
					else if(Animator.CurrentAnimationID == FireTrailStartAnim.GetAnimID() || 
							Animator.CurrentAnimationID == FireTrailTurnAnim.GetAnimID())
					{
						if(Animator.Finished)
						{
							// FireTrailTurnAnim ends facing the other way, while
							// FireTrailStartAnim keeps the facing.
							if(Animator.CurrentAnimationID == FireTrailTurnAnim.GetAnimID())
							{
								HorizontalFlipped = !HorizontalFlipped;
							}
							if(HasAuthority)
							{
								// Only the authority moves the boss; ForceNetworkSync sends the
								// new motion at once.
								ChargeDirection(_fireTrailDirection, FireTrailSpeed*(IsEnraged ? EnragedMovementSpeedFactor : 1.0f));
								ForceNetworkSync = true;
							}
							PlayAnimation(FireTrailLoopAnim.ID);
							_localTimer = FireTrailDelayBetweenFlames;
						}
					}
					else if(Animator.CurrentAnimationID == FireTrailLoopAnim.GetAnimID())
					{
						//Bounce on the edge of the screen
						if(_fireTrailLeft > 0 && (BodyComponent.PlayfieldCollision.X != 0 || BodyComponent.CameraCollision.X != 0))
						{
							// Edge hits are detected by X collision with the playfield or the
							// camera; each one uses up a charge.
							if(HasAuthority)
							{
								BodyComponent.Displacement.ResetSpeed();
								_fireTrailLeft--;
								//We're done with the On-and-Off motion and want to end with a final sweep
								if(_fireTrailLeft <= 0)
								{
									HorizontalFlipped = !HorizontalFlipped;
									//Randomize endpoint
									float randY_top = _battleZone.Top - CollisionBox.Top;
									float randY_bot = _battleZone.Bottom - CollisionBox.Bottom;
									float randY = ParisMath.GetRandom((float)randY_top, (float)randY_bot);
									// The final target lies within 32 units of the arena's
									// horizontal centre.
									_fireTrailTargetPos = new Vector2(_battleZone.Center.X + ParisMath.GetRandom(-32, 32), randY);
									_replicateFireTrailTargetPos = true;
									_replicateFireTrailEndOnce = true;
									PlayAnimation(FireTrailLoopAnim.ID);
								}
								else
								{
									//New Direction
									_fireTrailDirection = NextFireTrailDirection();
									_replicateFireTrailDirectionTurn = true;
									PlayAnimation(FireTrailTurnAnim.ID);
								}
								//force an update that packet
								ForceNetworkSync = true;
							}
						}
						else if(_fireTrailLeft <= 0)
						{
							//Seek endpos
							if(HasAuthority)
							{
								// Steers straight towards the target each frame, falling back to
								// UnitX if already on it.
								var seekDirection = _fireTrailTargetPos - Position2D;
								var totalDistance = seekDirection.Length();
								var finalDirection = seekDirection;
								if(totalDistance > 0)
								{
									finalDirection.Normalize();
								}
								if(ParisMath.WithinEpsilon(finalDirection, Vector2.Zero))
								{
									finalDirection = Vector2.UnitX;
								}
								var speed = FireTrailSpeed * (IsEnraged ? EnragedMovementSpeedFactor : 1.0f);
								bool moveOutOfBounds = false;
								// If one frame would overshoot, the speed is cut to land exactly:
								// at 600 with a 1/60 s frame the step is 10, so with 4 units left
								// the speed becomes 240 and the end animation starts.
								if(deltaTime > 0.0f && (speed * deltaTime) > totalDistance)
								{
                                    moveOutOfBounds = true;
									speed = totalDistance / deltaTime;
								}
								MoveInDirection(finalDirection, speed, 0.0f);
								//Stop once the target is reached or something stopped us
								if(moveOutOfBounds || BodyComponent.PlayfieldCollision.X != 0 || BodyComponent.CameraCollision.X != 0)
								{
									PlayAnimation(FireTrailEndAnim.ID);
									_replicateFireTrailEndAnim = true;
								}

								// Forces exactly one sync when the sweep starts, then leaves
								// syncing to the normal rate.
								ForceNetworkSync = _replicateFireTrailEndOnce;
								_replicateFireTrailEndOnce = false;
							}
						}
						else
						{
							if(HasAuthority)
							{
								// Restarts the charge if something stopped the boss mid-charge.
								if(_fireTrailLeft > 0 && Animator.CurrentAnimationID == FireTrailLoopAnim.GetAnimID() && _fireTrailDirection != Vector3.Zero)
								{
									if(BodyComponent.Displacement.Speed == Vector3.Zero)
									{
										ChargeDirection(_fireTrailDirection, FireTrailSpeed * (IsEnraged ? EnragedMovementSpeedFactor : 1.0f));
									}
								}
							}
							_localTimer -= deltaTime;
							if(_localTimer <= 0.0f)
							{
                                //Reset timer
                                _localTimer = FireTrailDelayBetweenFlames;

								if(HasAuthority)
								{
                                    var proj = Projectile.Spawn(this, _fireTrailAttack, Position, Vector3.Zero, null);
                                    SetupFireTrailProjectile(proj);
                                    // Dropping the first flame ends the KO armor from the
                                    // constructor.
                                    HasArmorNoKO = false;
								}
							}
						}
					}
					else if(Animator.CurrentAnimationID == FireTrailEndAnim.GetAnimID())
					{
						// The boss stands still during the end animation; when it finishes the
						// authority goes to the burst and skips the failsafe for this tick.
						BodyComponent.Displacement.ResetSpeed();
						if(Animator.Finished && HasAuthority)
						{
							OnFireTrailEnd();
							return;
						}
					}

					// The failsafe runs whatever the animation, so the move ends after seven
					// seconds at most.
					_failsafeTimer -= deltaTime;
					if(_failsafeTimer <= 0.0f && HasAuthority)
					{
						OnFireTrailEnd();
					}
					break;
				case FSM.StateStep.Destructor:
					{
						// StopAction is skipped when the next state is Burst, so the action stays
						// running through the chained burst.
						HasArmorNoKO = false;
						_trail.Stop();
						//Only stop the action if we're not going into the burst next
						if(_fsm.NextState != (byte)SuperShredderState.Burst)
						{
							StopAction();
						}
					}
					break;
			}
		}
		/// <summary>
		/// Hides the boss, leaves after-images behind, makes it unhurtable and waits
		/// TeleportBackInDelay before appearing.
		/// </summary>
		public virtual void StateTeleportOut(FSM.StateStep stateStep, float deltaTime)
		{
			switch(stateStep)
			{
				case FSM.StateStep.Constructor:
					StopAnimation();
					_fgFXAnim.Stop();
					_bgFXAnim.Stop();

					BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
					{
						// After-images spawn only when the teleport-out animation has a foreground
						// FX clip: one copy plays the body clip and one the FX clip, staggered
						// 0.01 in depth.
						var info = GetShredderAnimationInfo(TeleportOutAnim.ID);
						if(info != null && info.FgFXAnim != null)
						{
							var fxObj = (FX)GameObjectPoolManager.Singleton.SpawnObject(AfterImageFX, Position + Vector3.UnitY * 0.01f);
							fxObj.HorizontalFlipped = HorizontalFlipped;
							fxObj.Animator.CurrentAnimationID = TeleportOutAnim.GetAnimID();

							var fxObj2 = (FX)GameObjectPoolManager.Singleton.SpawnObject(AfterImageFX, Position + Vector3.UnitY * 0.02f);
							fxObj2.HorizontalFlipped = HorizontalFlipped;
							fxObj2.Animator.CurrentAnimationID = info.FgFXAnim.Value;
						}
					}
					//cannot be hurt while teleported out
					CanBeHurt = false;
					// Forces a packet so clients enter the teleport at the same time.
					_localTimer = TeleportBackInDelay;
					_forcePacketReplication = true;
					break;

				case FSM.StateStep.Tick:
					if(HasAuthority)
					{
						_localTimer -= deltaTime;
						if(_localTimer <= 0)
						{
							_fsm.ChangeState((byte)SuperShredderState.TeleportIn);
						}
					}
					break;
				// Any exit from TeleportOut restores the ability to be hurt.
				case FSM.StateStep.Destructor:
					{
						CanBeHurt = true;
					}
					break;
			}
		}
		/// <summary>
		/// Appears at _teleportPos and, when finished, the authority either chains the pending
		/// action or ends the attack facing its target.
		/// </summary>
		public virtual void StateTeleportIn(FSM.StateStep stateStep, float deltaTime)
		{
			switch(stateStep)
			{
				case FSM.StateStep.Constructor:
					PlayAnimation(TeleportInAnim.ID);
					// Clients move the boss here too, using the replicated _teleportPos.
					Position = _teleportPos;
					CanBeHurt = false;
					//hack, so during the teleport, the boss is not hurt
					if(_teleportAction != 0xFF)
					{
						HasArmor = true;
					}
					
					break;

				case FSM.StateStep.Tick:
					if(Animator.Finished)
					{
						// Maps the stored action back to its state; 0xFF or anything else ends the
						// attack.
						if(HasAuthority)
						{
							//check the pending teleport action to chain into the next move
							if(_teleportAction == (byte)SuperShredderAction.Burst)
							{
								_fsm.ChangeState((byte)SuperShredderState.Burst);
							}
							else if(_teleportAction == (byte)SuperShredderAction.ShadowLink)
							{
                                _fsm.ChangeState((byte)SuperShredderState.ShadowLink);
							}
							else if(_teleportAction == (byte)SuperShredderAction.FaceGrab)
							{
								_fsm.ChangeState((byte)SuperShredderState.GrabStart);
							}
							else if(_teleportAction == (byte)SuperShredderAction.FireTrail)
							{
								_fsm.ChangeState((byte)SuperShredderState.FireTrail);
							}
							else
							{
								UpdateTarget();
								TurnToFace(Target);
								_wasStateInterrupted = false;
								OnAttackEnd();
							}
						}
						else if(Animator.CurrentAnimationID == TeleportInAnim.GetAnimID())
						{
							// Clients that have no authority fall back to the idle animation until
							// the next state arrives.
							PlayAnimation(GetIdleAnim());
						}
					}
					break;
				// The chained action is cleared so a later plain teleport cannot repeat it.
				case FSM.StateStep.Destructor:
					{
						HasArmor = false;
						CanBeHurt = true;
						StopAction();
						_teleportAction = 0xFF;
					}
					break;
			}
		}
		/// <summary>
		/// Spawns a clone at every spawn point, respawns dead ones after the player-count-dependent
		/// delay, and ends when no clone is left alive.
		/// </summary>
		public virtual void StateShadowLink(FSM.StateStep stateStep, float deltaTime)
		{
			switch(stateStep)
			{
				case FSM.StateStep.Constructor:
					PlayAnimation(ShadowLinkBarrierStartAnim.ID);
					//spawn in all clones
					if(HasAuthority)
					{
						// The three lists are rebuilt in parallel, one entry per spawn point.
						_clones.Clear();
						_cloneDelayOrder.Clear();
						_cloneRegenTimers.Clear();
						for(int a = 0; a < _cloneSpawnPoints.Count; a++)
						{
							_cloneDelayOrder.Add(a);
							_cloneRegenTimers.Add(0.0f);
						}
						// The shuffled order decides which clone shoots first.
						_cloneDelayOrder.Shuffle(ParisMath.DefaultRandomizer);

						_cloneExtraShootDelay = 0.0f;
						for(int i = 0; i < _cloneSpawnPoints.Count; i++)
						{
							var spawnPoint = _cloneSpawnPoints[i];
							// Each clone gets 0.35 s times its shuffled rank; with three points
							// shuffled to 2, 0, 1 the delays are 0.7, 0 and 0.35 s.
							var m = SpawnShadowLinkClone(Guid.Empty, spawnPoint.Position, i, ShadowLinkProjectileInitialDelayBetweenTurrets * _cloneDelayOrder[i % _cloneDelayOrder.Count]);
							_clones.Add(m);
						}	
					}

					_shadowLinkParticleTimer = ShadowLinkParticleEffectInitialDelay;
					break;
				case FSM.StateStep.Tick:
					// Reloads the particle timer once it runs out, so ShadowLinkParticleSpawnReady
					// is true for one tick per interval.
					if(_shadowLinkParticleTimer <= 0.0f)
					{
						_shadowLinkParticleTimer = ShadowLinkParticleEffectInterval;
					}
					_shadowLinkParticleTimer -= deltaTime;

					if(HasAuthority)
					{
						//Update the clone timers locally on the host
						_cloneExtraShootDelay = Math.Max(_cloneExtraShootDelay - deltaTime, 0.0f);

						// A slot only counts as alive with an active, non-dead clone; null slots
						// keep allCloneDead true, so with no spawn points the link ends on the
						// first tick.
						bool allCloneDead = true;
						bool replaceClone = false;

						for(int i = 0; i < _clones.Count; i++)
						{
							var clone = _clones[i];
							if(clone != null)
							{
								if(clone.Active && !clone.IsDead)
								{
									allCloneDead = false;
								}
								//Clear out inactive clones
								else if(!clone.Active)
								{
									// Slots are nulled only once the clone has gone inactive, and
									// only then does their respawn timer run.
									_clones[i] = null;
								}
							}
							else
							{
								// The regen timer grows only while the slot is empty and is
								// compared with the current respawn time.
								_cloneRegenTimers[i] += deltaTime;
								if(_cloneRegenTimers[i] >= ShadowLinkRegenCurrent)
								{
									replaceClone = true;
								}
							}
						}

						//end the link state if all clones are dead
						if(allCloneDead)
						{
							// With every clone dead the boss moves on to PostShadowLink, which
							// stuns it.
							_fsm.ChangeState((byte)SuperShredderState.PostShadowLink);
							return;
						}
						
						//respawn clones, so we can keep a chain of infinite clones
						if(replaceClone)
						{
							for(int i = 0; i < _clones.Count; i++)
							{
								var clone = _clones[i];
								if(clone == null && _cloneRegenTimers[i] >= ShadowLinkRegenCurrent)
								{
									//new one
									var spawnPoint = _cloneSpawnPoints[i];
									clone = SpawnShadowLinkClone(Guid.Empty, spawnPoint.Position, i, _cloneExtraShootDelay);
									_clones[i] = clone;
									_cloneRegenTimers[i] = 0.0f;
									// Each respawn in the same tick stacks another 0.35 s so
									// refilled clones do not shoot together.
									_cloneExtraShootDelay += ShadowLinkProjectileInitialDelayBetweenTurrets;
								}
							}
						}
					}

					if(Animator.Finished)
					{
						if(Animator.CurrentAnimationID == ShadowLinkBarrierStartAnim.GetAnimID())
						{
							PlayAnimation(ShadowLinkBarrierLoopAnim.ID);
						}
					}
					break;

				// Leaving the link kills all clones, starts the shadow-link cooldown and stops the
				// mutagen damage.
				case FSM.StateStep.Destructor:
					StopAction();
					DeactivateShadowLinkClones(true);
					_shadowLinkActivateCooldown = ShadowLinkActivateCooldown;
					_mutagenDamageActive = false;
					break;
			}
		}
		
		public virtual void StatePostShadowLink(FSM.StateStep stateStep, float deltaTime)
		{
			switch(stateStep)
			{
				case FSM.StateStep.Constructor:
					// When the end animation finishes the authority stuns the boss.
					PlayAnimation(ShadowLinkBarrierEndAnim.ID);
					break;

				case FSM.StateStep.Tick:
					if(Animator.Finished)
					{
						if(Animator.CurrentAnimationID == ShadowLinkBarrierEndAnim.GetAnimID())
						{
							if(HasAuthority)
							{
								StartStunned();
							}
						}
					}
					break;
			}
		}
		//Grab Type 0, used when the move is initialized, parent code takes care of most stuff
		public virtual void StateGrabStart(FSM.StateStep stateStep, float deltaTime)
		{
			switch(stateStep)
			{
				// Armored and stopped while facing the target, and the grab cooldown is rolled
				// here so SelectSpecial will not pick another grab too soon.
				case FSM.StateStep.Constructor:
					HasArmorNoKO = true;
					BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
					if(HasAuthority)
					{
						Face(Target);
					}
					PlayAnimation(FaceGrabChargeStartAnim.ID);
					_grabCooldownTimer = GrabCooldownAfterUse.GetRandomFloat();
					break;
				case FSM.StateStep.Tick:
					if(Animator.Finished)
					{
						// The wind-up animation leads directly into the dash.
						_fsm.ChangeState((byte)SuperShredderState.GrabAntic);
					}
					break;
				case FSM.StateStep.Destructor:
					HasArmorNoKO = false;
					break;
			}
		}

		//Grab Type 1, local to the victim, host might be doing a barrage of grabs with several stale players though
		protected virtual void StateGrabAntic(FSM.StateStep stateStep, float deltaTime)
		{
			switch(stateStep)
			{
				// Dashes at the target with the grab attack active; a missing target dashes
				// straight ahead along the facing.
				case FSM.StateStep.Constructor:
					HasArmorNoKO = true;
					CurrentEnemyAttack = _grabAnticAttack;
					if(Target == null)
					{
						//Just in case something went wrong, move forward as if we had a target
						BodyComponent.Displacement.Speed = new Vector3(GrabDashImpulse.Speed * HorizontalValue, 0, 0);
					}
					else
					{
						Face(Target);
						// The speed is split along the normalized direction, so a target up-right
						// of the boss gets a diagonal dash of GrabDashImpulse.Speed.
						var directionToTarget = Vector2.Normalize(Target.Position2D - Position2D);
						BodyComponent.Displacement.Speed = new Vector3(GrabDashImpulse.Speed * directionToTarget, 0f);
					}
					BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
					// Deceleration is applied on X and Y, so the dash slows down to the PostTick
					// threshold.
					BodyComponent.Displacement.Acceleration = new Vector3(GrabDashImpulse.Deceleration, GrabDashImpulse.Deceleration,
						GravityAcceleration);
					PlayAnimation(FaceGrabChargeLoopAnim.ID);
					_attackLoopTimer = null;
					_forcePacketReplication = true; //force a packet that sends target as well, so the other client can be notified of grab

					break;

				case FSM.StateStep.Tick:
					if(_hasGrabbedPlayer)
					{
						_fsm.ChangeState((byte)SuperShredderState.Grab);
					}
					break;

				case FSM.StateStep.PostTick:
					// Once the dash has slowed below 20 units per second horizontally, the grab is
					// resolved.
					if(Math.Abs(BodyComponent.Displacement.Speed.X) < 20)
					{
						if(Target != null)
						{
							//host checking for desync
							if(Target.HasAuthority)
							{
								//the dash stopped without grabbing, recover
								if(!_hasGrabbedPlayer)
								{
									// A local target that was not grabbed means a miss; the
									// message drives the recovery on every machine.
									SendMessage(this, (int)GameNetworkMessageType.GrabMiss);
									return;
								}
							}
							else
							{
								//the target is remote, wait for its response
								if(HasAuthority)
								{
									// With a remote target the host waits in GrabAnticRemote for
									// the victim's answer.
									_fsm.ChangeState((byte)SuperShredderState.GrabAnticRemote);
									return;
								}
								else if(!_hasGrabbedPlayer)
								{
									//pause while waiting for the grab message, so the boss doesn't keep moving
									Paused = true;
								}
							}
						}
						else
						{
							//boss doesn't have a target, so let him go back to wherever he need to be
							SendMessage(this, (int)GameNetworkMessageType.GrabMiss);
							return;
						}
					}
					break;
				case FSM.StateStep.Destructor:
					HasArmorNoKO = false;
					break;
			}

			//the default behavior might conflict with the custom grab states, protect from it
			if(stateStep != FSM.StateStep.Destructor || _fsm.NextState != (int)SuperShredderState.GrabAnticRemote)
			{
				// BaseStateAttack runs for every step except the destructor when handing over to
				// GrabAnticRemote, so the attack stays active there.
				BaseStateAttack(stateStep, deltaTime);
			}
		}
		//Optional outcome if the attack doesn't land
		public virtual void StateGrabAnticRecovery(FSM.StateStep stateStep, float deltaTime)
		{
			switch(stateStep)
            {
				// Plays the miss animation, then returns to roaming and idle.
				case FSM.StateStep.Constructor:
					PlayAnimation(FaceGrabChargeMissAnim.ID);
					break;
				case FSM.StateStep.Tick:
					if(Animator.Finished)
					{
						//now start the roaming state
						ChangePattern(BossHenchmanPattern.Roam);
						_fsm.ChangeState((byte)EnemyState.Idle);
					}
					break;
				case FSM.StateStep.Destructor:
					StopAction();
					break;
			}
		}
		//Grab Type 2, on Host until the other client accepts or gives up
		protected virtual void StateGrabAnticRemote(FSM.StateStep stateStep, float deltaTime)
		{
			switch(stateStep)
			{
				// Waits for the remote victim's answer; the host gives up after 1 s or if the
				// target is lost.
				case FSM.StateStep.Constructor:
					//stop until we know what the other client is doing
					HasArmorNoKO = true; //block damage during remote
					if(HasAuthority)
					{
						Paused = true; //this should force a packet that stops the boss for the remote client too
						_localTimer = 1.0f;  //max duration before just giving up and trying a normal start attack
					}
					//host should do fast sync here, so the client can immediately respond to the anim by starting grab or aborting
					_forcePacketReplication = true;
					break;

				case FSM.StateStep.Tick:
					//remote attack will end when it's either changed to victim side success, victim side fail or here by turning the boss into normal roam
					UpdateAttack(deltaTime, Character.HomingDataType.Normal);
					if(HasAuthority)
					{
						// A timeout or lost target returns the boss to roaming and idle without a
						// recovery animation.
						_localTimer -= deltaTime;
						if(Target == null || _localTimer <= 0.0f)
						{
							ChangePattern(BossHenchmanPattern.Roam);
							_fsm.ChangeState((byte)EnemyState.Idle);
							return;
						}
					}

					if(Animator.Finished)
					{
						if(_hasGrabbedPlayer)
						{
							_fsm.ChangeState((byte)SuperShredderState.Grab);
						}
					}
					break;
				case FSM.StateStep.PostTick:
					//the authority of the target restarts with another approach when nothing was grabbed
					if(Target == null || (Target.HasAuthority && !_hasGrabbedPlayer))
					{
						// The side that owns the target reports a miss when nothing was grabbed,
						// or when the target is gone.
						SendMessage(this, (int)GameNetworkMessageType.GrabMiss);
					}
					break;
				case FSM.StateStep.Destructor:
					HasArmorNoKO = false;
					// Stops the attack that GrabAntic left running and clears the grab flag.
					StopAttack(IsNextStateAnAttackState); //stop the attack since it was overriden
                    _hasGrabbedPlayer = false;  //ensure the grab flag is cleared out
					break;
			}

		}
		//Grab Type 3, plays the face grab animation
		protected virtual void StateGrab(FSM.StateStep stateStep, float deltaTime)
		{
			switch(stateStep)
            {
				// Plays the face grab with stronger horizontal deceleration; the throw itself is
				// triggered by the ThrowPlayer animation message.
				case FSM.StateStep.Constructor:
					HasArmorNoKO = true;
					BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
					BodyComponent.Displacement.Acceleration = new Vector3(GrabDashImpulse.Deceleration * 2f, 0f, GravityAcceleration);
					PlayAnimation(FaceGrabAnim.ID);
					_wasStateInterrupted = true; //force interrupt behavior so "Next" doesn't trigger directly
					break;
				case FSM.StateStep.Tick:
					//end the whole state once the animation and victim actions are done
					if(Animator.Finished && HasAuthority)
					{
						//end move
						ChangePattern(BossHenchmanPattern.Roam);
						// The authority ends the grab once the animation finishes, returning to
						// roaming.
						_fsm.ChangeState((byte)EnemyState.Idle);
					}
					break;
				case FSM.StateStep.Destructor:
					HasArmorNoKO = false;
					_hasGrabbedPlayer = false;
					break;
			}
		}

	}
}
