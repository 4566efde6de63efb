/*
 * Drives a multi-part boss whose main animator is accompanied by two arm actors and three overlay
 * animators (Krang, antenna, special FX); ApplyAnimationProperties re-applies their position,
 * facing and play speed on every Tick and PostTick. Attacks come from a shuffled, weighted batch
 * of pound wave, tiara laser and Mara palms actions, and a ballistic scream is inserted after a
 * randomly drawn number of those. Each normal action stores a target in _attackPosition and a
 * follow-up state in _moveToAttackNextState, eases there in MoveToAttackPosition, and then runs
 * the attack state. After a scream the boss moves through PreSleepMode, SleepMode and
 * PostSleepMode back to Idle, with summons allowed only while asleep. Attack and vulnerability
 * boxes from the body, arms and FX are exposed as one index range, and the slide timing fields
 * travel in network packets so other peers can reproduce the eased movement.
 */
using CalteRia.Graphics.Playfield;
using Range = CalteRia.Types.Range;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.Data;
using CalteRia.Effects;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Shaders;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.System.Helper;
using CalteRia.Types;
using Paris.Game.System;
using Paris.System.FSM;
using Paris.System.Helper;
using static Paris.System.FSM.FSM;
using static Paris.System.Helper.Easing;
using Paris.System.Input;
using GameSettings = Paris.Game.Data.GameSettings;

namespace Paris.Game.Actor;

/// <summary>
/// Boss with permanent armor that cannot be knocked down, grabbed or pulled into pits. Its movement
/// is written straight into Position by its states rather than through physics displacement.
/// </summary>
public class StatueOfTyranny : Boss {
	/// <summary>
	/// Boss-specific FSM states, cast to byte and registered in AddStates. They share _fsm with
	/// base values such as EnemyState.Idle and EnemyState.KO, so any new value must not collide
	/// with those.
	/// </summary>
	private enum StatueState : int {
		PoundWave					=  20,
		MoveToAttackPosition		=  21,
		TiaraLaser					=  22,
		ReturnFromAttackPosition	=  23,
		MaraPalms					=  24,
		PreBallisticScream			=  25,
		BallisticScream				=  26,
		PreSleepMode				=  27,
		SleepMode					=  28,
		PostSleepMode				=  29,
	}

	/// <summary>
	/// Editor grouping labels used by the Category attributes on the tuning properties below.
	/// </summary>
	private const string CATEGORY_CLASS_BOSS_POUND_WAVE		= "Class - Boss - Pound Wave";
	private const string CATEGORY_CLASS_BOSS_TIARA_LASER	= "Class - Boss - Tiara Laser";
	private const string CATEGORY_CLASS_BOSS_MARA_PALMS		= "Class - Boss - Mara Palms";
	private const string CATEGORY_CLASS_BOSS_BALLISTIC_SCREAM	= "Class - Boss - Ballistic Scream";
	private const string CATEGORY_CLASS_BOSS_SLEEP_MODE		= "Class - Boss - Sleep Mode";

	/// <summary>
	/// Message names raised by animations. TiaraLaser and BallisticScream come from the main
	/// animator; Kickback comes from the special FX animator.
	/// </summary>
	private const string ANIMATION_MESSAGE_TIARA_LASER		= "TiaraLaser";
	private const string ANIMATION_MESSAGE_BALLISTIC_SCREAM	= "BallisticScream";
	private const string ANIMATION_MESSAGE_KICKBACK			= "Kickback";

	/// <summary>
	/// Anchor names looked up in animation data. "Shoot" is also the message name the arm animators
	/// raise when a projectile should leave the hand.
	/// </summary>
	private const string ANCHOR_SHOOT		= "Shoot";
	private const string ANCHOR_KRANG		= "Krang";
	private const string ANCHOR_ANTENNA		= "Antenna";
	/// <summary>
	/// These two anchors form a pair. GetSpecialFXRenderPosition lines up the FX's TiaraPoint with
	/// the statue's TiaraLaserPoint.
	/// </summary>
	private const string ANCHOR_STATUE_TO_TIARA_LASER	= "TiaraLaserPoint";
	private const string ANCHOR_TIARA_LASER_TO_STATUE	= "TiaraPoint";

	/// <summary>
	/// Each arm offset is multiplied by (0,1,1), so it shifts Y and Z together. The background arm
	/// sits at Position + (0,-32,-32) and the foreground arm at Position + (0,32,32).
	/// </summary>
	private const int BG_ARM_OFFSET		= -32;
	private const int FG_ARM_OFFSET		= 32;
	/// <summary>
	/// Applied to Y and Z by GetRenderPosition. It is also the default extra Y offset for
	/// projectiles from the back arm during Mara palms.
	/// </summary>
	private const int RENDER_OFFSET_Y	= -20;

	/// <summary>
	/// Ballistic slides compute Position = Lerp(src, target, s) - offset * (1 - t), with src =
	/// start + offset. At t = 0 this gives the start point, and at t = 1 the body has shifted 12
	/// left and 2 down in Z before the long slide begins.
	/// </summary>
	private static readonly Vector3 BALLISTIC_SLIDE_OUT_ANTIC_OFFSET	= new Vector3(-12.0f, 0.0f, -2.0f);
	/// <summary>
	/// On slide-in the body first lands 8 units left of the destination. The brake term then
	/// subtracts this offset again, easing it 8 units right onto _attackPosition.
	/// </summary>
	private static readonly Vector3 BALLISTIC_SLIDE_IN_BRAKE_OFFSET		= new Vector3(-8.0f, 0.0f, 0.0f);
	/// <summary>
	/// Tiara-style slides move 2 units along the travel direction during the antic, overshoot the
	/// target by 2, then settle back by 2 during the bounce.
	/// </summary>
	private static readonly float TIARA_SLIDE_ANTIC_OFFSET_LENGTH		= 2.0f;
	private static readonly float TIARA_SLIDE_BOUNCE_OFFSET_LENGTH		= 2.0f;
	/// <summary>
	/// During the scream the body is pushed up to 12 units right of _attackPosition and then eased
	/// back.
	/// </summary>
	private static readonly Vector3 BALLISTIC_KICKBACK_OFFSET			= new Vector3(12.0f, 0.0f, 0.0f);

	/// <summary>
	/// Seconds taken to ease from the scream spot to the sleep spot.
	/// </summary>
	private const float SLEEP_SLIDE_DURATION	= 1.5f;

	/// <summary>
	/// Static, so every instance shares one puddle shader. It is created by the first Init that
	/// runs outside the editor.
	/// </summary>
	private static SimpleShader _puddleShader		= null;
	private static SimpleShaderData _puddleShaderData	= null;

	/// <summary>
	/// Anchor for every attack location. Pound wave, tiara, Mara palms, scream and sleep targets
	/// are all offsets from it, and return slides end here.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
	[Category("Instance - Boss")]
	[Description("Position from which all other attacks are offset (set separately in case InitialPosition ever changes)")]
	public Vector3 AttackOriginPosition { get; set; } = new Vector3(412, 232, 0.0f);

	/// <summary>
	/// When empty, LoadShadowMask loads nothing and RenderShadow draws only the arm and body
	/// shadows into the render target.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
	[Category("Instance - Boss")]
	[Description("Texture to map out puddles.")]
	[TexturePath]
	public string ShadowMaskPath { get; set; }

	/// <summary>
	/// Depth range that Get3DVulnerabilityBoxDepth shifts by each arm's Y for the arm vulnerability
	/// boxes.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category("Class - Boss")]
	[Description("Random weight of selecting Pound Wave")]
	public Range ArmsVulnerabilityBoxDepth { get; set; } = new Range(-8.0f, 8.0f);

	/// <summary>
	/// Number of pound wave entries placed in each shuffled action batch. With the defaults 5, 3
	/// and 2, a batch holds 10 actions, half of them pound waves.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_POUND_WAVE)]
	[Description("Random weight of selecting Pound Wave")]
	public int PoundWaveRandomWeight { get; set; } = 5;

	/// <summary>
	/// Multiplies the loop animation length to give the pound wave's _attackLoopTimer; the enraged
	/// variant is picked through PoundWaveRepeatCountCurrent.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_POUND_WAVE)]
	[Description("Repeat count for Pound Wave (normal)")]
	public int PoundWaveRepeatCountNormal { get; set; } = 1;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_POUND_WAVE)]
	[Description("Repeat count for Pound Wave (enraged)")]
	public int PoundWaveRepeatCountEnraged { get; set; } = 2;

	/// <summary>
	/// Added to the Z of pound wave spawn points, both in SpawnArmProjectile and in
	/// GetProjectileSpawnPosition.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_POUND_WAVE)]
	[Description("Height from ground to spawn projectiles for Pound Wave")]
	public int PoundWaveProjectileHeightOffset { get; set; } = 16;

	/// <summary>
	/// Pound wave target is AttackOriginPosition shifted this far along X; RenderEditor marks it
	/// with a yellow dot.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_POUND_WAVE)]
	[Description("Offset for the pound wave")]
	public int PoundWaveOffsetX { get; set; } = 64;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_TIARA_LASER)]
	[Description("Random weight of seleecting Tiara Laser")]
	public int TiaraLaserRandomWeight { get; set; } = 3;

	/// <summary>
	/// Offset by AttackOriginPosition before use. With the default origin (412,232), the area
	/// covers X 412 to 572 and Y 176 to 304, and chosen tiara positions are clamped into it.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_TIARA_LASER)]
	[Description("The movement area when starting the tiara laser attack")]
	public Rectangle TiaraAttackArea { get; set; } = new Rectangle(0, 0 - 56, 160, 128);

	/// <summary>
	/// OnAttackEnd counts finished lasers. With 3, the boss fires, repositions, fires, repositions
	/// and fires again, then returns to the origin.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_TIARA_LASER)]
	[Description("Number of times to repeat the tiara laser attack in plays")]
	public int TiaraLaserRepeatCount { get; set; } = 3;

	/// <summary>
	/// Added to the target's X to get the unclamped tiara position, which places the boss this far
	/// to the right of the chosen player.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_TIARA_LASER)]
	[Description("Approximate distance in front of the boss of the laser blast")]
	public int TiaraLaserApproximateDistanceFromBossPosition { get; set; } = 304;

	/// <summary>
	/// Two independent GetRandomInt draws from this range jitter the tiara position in X and Y
	/// before clamping.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_TIARA_LASER)]
	[Description("Random offset for the tiara attack")]
	public Range TiaraRandomOffset { get; set; } = new Range(-32.0f, 32.0f);

	/// <summary>
	/// Tiara slide timeline: antic 0.03 s, slide 1.0 s (0.7 s when returning), then bounce 0.05 s.
	/// A move to an attack position therefore completes after about 1.08 s.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_TIARA_LASER)]
	[Description("")]
	public float TiaraSlideAnticDuration { get; set; } = 0.03f;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_TIARA_LASER)]
	[Description("")]
	public float TiaraSlideBounceDuration { get; set; } = 0.05f;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_TIARA_LASER)]
	[Description("")]
	public float TiaraPreSlideDuration { get; set; } = 1.0f;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_TIARA_LASER)]
	[Description("")]
	public float TiaraPostSlideDuration { get; set; } = 0.7f;

	/// <summary>
	/// Number of Mara palms entries in each shuffled action batch.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_MARA_PALMS)]
	[Description("Random weight of selecting Mara Palms")]
	public int MaraPalmsRandomWeight { get; set; } = 2;

	/// <summary>
	/// Multiplies the loop animation length to give the Mara palms _attackLoopTimer.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_MARA_PALMS)]
	[Description("Repeat count for Mara Palms (normal)")]
	public int MaraPalmsRepeatCountNormal { get; set; } = 3;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_MARA_PALMS)]
	[Description("Repeat count for Mara Palms (enraged)")]
	public int MaraPalmsRepeatCountEnraged { get; set; } = 3;

	/// <summary>
	/// Pooled in Init with twice the larger repeat count; with the defaults that is max(3,3) * 2 =
	/// 6 flashes. A new flash is spawned for each Mara palms projectile.
	/// </summary>
	[ActorPath("FX", typeof(FX))]
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_MARA_PALMS)]
	[Description("")]
	public string MaraPalmsMuzzleFlashFXPath { get; set; } = @"FX\StatueOfTyrannyMuzzleFlash";

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_MARA_PALMS)]
	[Description("Height from ground to spawn projectiles for Mara Palms")]
	public int MaraPalmsProjectileHeightOffset { get; set; } = 32;

	/// <summary>
	/// Offset by AttackOriginPosition. SelectMaraPalmsPosition picks a random point inside it, so
	/// with the defaults X runs 412 to 572 and Y 200 to 232.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_MARA_PALMS)]
	[Description("The movement area when starting the pound wave ")]
	public Rectangle MaraPalmsAttackArea { get; set; } = new Rectangle(0, 0 - 32, 160, 32);

	/// <summary>
	/// Added to the spawn Y only when the background arm fires during Mara palms.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_MARA_PALMS)]
	[Description("Extra offset fudge to add to the projectile spawned by the Mara Palms back hand.")]
	public float MaraPalmsBackArmSpawnOffsetY { get; set; } = RENDER_OFFSET_Y;

	/// <summary>
	/// Drawn with GetRandomInt at Reset and after every scream. A draw of 4 yields four normal
	/// actions, and the fifth selection becomes the scream.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_BALLISTIC_SCREAM)]
	[Description("Number of consecutive normal attacks before the ballistic scream")]
	public Range BallisticScreamAttackRequirement { get; set; } = new Range(4.0f, 5.0f);

	/// <summary>
	/// Used directly as _attackLoopTimer when the scream starts.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_BALLISTIC_SCREAM)]
	[Description("Hold duration of the ballistic scream")]
	public float BallisticScreamHoldDuration { get; set; } = 2.3f;

	/// <summary>
	/// The scream spot is AttackOriginPosition plus this offset plus a random Y from
	/// BallisticScreamRandomOffset; RenderEditor shows the Y spread as an orange box.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_BALLISTIC_SCREAM)]
	[Description("Positional offset of the Ballistic Scream")]
	public Vector3 BallisticScreamOffset { get; set; } = new Vector3(16.0f, 0.0f, -112.0f);

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_BALLISTIC_SCREAM)]
	[Description("Approximate distance in front of the boss of the laser blast")]
	public Range BallisticScreamRandomOffset { get; set; } = new Range(-16.0f, 16.0f);

	/// <summary>
	/// Scream and post-sleep slides start _localTimer at minus this value, so the antic only begins
	/// after 0.6 s.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_BALLISTIC_SCREAM)]
	[Description("")]
	public float BallisticSlideOutDelay { get; set; } = 0.6f;

	/// <summary>
	/// Ballistic slide timeline: antic 0.12 s, slide out 1.0 s, slide in measured from
	/// BallisticSlideOutDuration and lasting 1.0 s, then brake 0.2 s. The scream slide therefore
	/// ends when _localTimer reaches 2.2, about 2.8 s after the state begins.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_BALLISTIC_SCREAM)]
	[Description("")]
	public float BallisticSlideOutAnticDuration { get; set; } = 0.12f;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_BALLISTIC_SCREAM)]
	[Description("")]
	public float BallisticSlideOutDuration { get; set; } = 1.0f;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_BALLISTIC_SCREAM)]
	[Description("")]
	public float BallisticSlideInDuration { get; set; } = 1.0f;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_BALLISTIC_SCREAM)]
	[Description("")]
	public float BallisticSlideInBrakeDuration { get; set; } = 0.2f;

	/// <summary>
	/// Replaces BallisticSlideOutDuration when a KO during the scream or sleep cycle slides the
	/// boss off screen.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_BALLISTIC_SCREAM)]
	[Description("")]
	public float BallisticDeathSlideOutDuration { get; set; } = 0.7f;

	/// <summary>
	/// After a Kickback message, the push to 12 units right takes 0.12 s. The recovery starts 1.6 s
	/// later and also lasts 1.6 s, so the body is back after 3.32 s.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_BALLISTIC_SCREAM)]
	[Description("")]
	public float BallisticKickbackDuration { get; set; } = 0.12f;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_BALLISTIC_SCREAM)]
	[Description("")]
	public float BallisticKickbackRecoveryDelay { get; set; } = 1.6f;

	/// <summary>
	/// SleepMode exits only once _localTimer, counted from entry, reaches this value and the 1.5 s
	/// slide has finished; the enraged value is used through SleepModeDurationCurrent.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_SLEEP_MODE)]
	[Description("Duration of sleep mode")]
	public float SleepModeDurationNormal { get; set; } = 8.0f;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_SLEEP_MODE)]
	[Description("Duration of sleep mode")]
	public float SleepModeDurationEnraged { get; set; } = 4.0f;

	/// <summary>
	/// Sleep spot relative to AttackOriginPosition. PostSleepMode also starts its slide-out from
	/// this spot.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_SLEEP_MODE)]
	[Description("Positional offset of the sleep mode")]
	public Vector3 SleepModeOffset { get; set; } = new Vector3(72.0f, 0.0f, -112.0f);

	/// <summary>
	/// CanUpdateSummons stays false for this many seconds after SleepMode starts.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category(CATEGORY_CLASS_BOSS_SLEEP_MODE)]
	[Description("Delay before summons activate for sleep mode")]
	public float SleepSummonDelay { get; set; } = 0.2f;

	/// <summary>
	/// Animation IDs for the main animator. Init binds their Source so GetAnimID resolves against
	/// that animator's set.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category("Class - Animation")]
	[Description("")]
	public AnimationID TiaraLaserStartAnim { get; set; } = new AnimationID(@"Tiaralaserstart");

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category("Class - Animation")]
	[Description("")]
	public AnimationID TiaraLaserEndAnim { get; set; } = new AnimationID(@"Tiaralaserend");

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category("Class - Animation")]
	[Description("")]
	public AnimationID BallisticScreamMoveOutAnim { get; set; } = new AnimationID(@"Ballisticscreamout");

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category("Class - Animation")]
	[Description("")]
	public AnimationID BallisticScreamShutDownAnim { get; set; } = new AnimationID(@"Ballisticscreamshutdown");

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category("Class - Animation")]
	[Description("")]
	public AnimationID BallisticScreamSleepAnim { get; set; } = new AnimationID(@"Ballisticscreamsleep");

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category("Class - Animation")]
	[Description("")]
	public AnimationID BallisticScreamStartOverAnim { get; set; } = new AnimationID(@"Ballisticscreamstartover");

	/// <summary>
	/// Separate animation sets loaded by the Krang, antenna and special FX overlay animators in
	/// Init.
	/// </summary>
	[AnimationPath]
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category("Class - Animation")]
	[Description("")]
	public string KrangAnimationPath { get; set; } = @"2d\Animations\Bosses\Statue\Krang\Krang";

	[AnimationPath]
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category("Class - Animation")]
	[Description("")]
	public string AntennaAnimationPath { get; set; } = @"2d\Animations\Bosses\Statue\Antenna\Antenna";

	/// <summary>
	/// Antenna cycle: ShutDown plays on entering PreSleepMode and Tick switches it to Sleep when
	/// finished; StartOver plays on entering PostSleepMode and Tick switches it to Active when
	/// finished.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category("Class - Animation")]
	[Description("")]
	public AnimationID AntennaActiveAnim { get; set; } = new AnimationID(@"Active");

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category("Class - Animation")]
	[Description("")]
	public AnimationID AntennaShutDownAnim { get; set; } = new AnimationID(@"Slowdown");

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category("Class - Animation")]
	[Description("")]
	public AnimationID AntennaSleepAnim { get; set; } = new AnimationID(@"Stop");

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category("Class - Animation")]
	[Description("")]
	public AnimationID AntennaStartOverAnim { get; set; } = new AnimationID(@"Startover");

	[AnimationPath]
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category("Class - Animation")]
	[Description("")]
	public string SpecialFXAnimationPath { get; set; } = @"2d\Animations\Bosses\Statue\FX\FX";

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category("Class - Animation")]
	[Description("")]
	public AnimationID SpecialFXGroundPoundStartAnim { get; set; } = new AnimationID(@"Groundpoundstart");

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category("Class - Animation")]
	[Description("")]
	public AnimationID SpecialFXTiaraLaserAnticAnim { get; set; } = new AnimationID(@"Tiaralaserstart");

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category("Class - Animation")]
	[Description("")]
	public AnimationID SpecialFXTiaraLaserAnim { get; set; } = new AnimationID(@"Tiaralaser");

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category("Class - Animation")]
	[Description("")]
	public AnimationID SpecialFXBallisticScreamStartAnim { get; set; } = new AnimationID(@"Laserstart");

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category("Class - Animation")]
	[Description("")]
	public AnimationID SpecialFXBallisticScreamEndAnim { get; set; } = new AnimationID(@"Laserend");

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
	[Category("Class - Animation")]
	[Description("")]
	public AnimationID SpecialFXBallisticScreamLoopAnim { get; set; } = new AnimationID(@"Laserloop");

	/// <summary>
	/// For one main animation name, holds the IDs of the matching layer animations. A null entry
	/// means PlayLayeredAnimation hides that layer.
	/// </summary>
	private class StatueAnimationInfo {
		public int? BgArmAnim;
		public int? FgArmAnim;
		public int? KrangAnim;
	}
	/// <summary>
	/// Built once, on the first Init, from every animation in the main animator's data.
	/// </summary>
	private Dictionary<string, StatueAnimationInfo> _animationLayerInfos;

	/// <summary>
	/// Arms are full shadowed game objects so they can carry their own position, shadow and hit
	/// boxes; the overlays are plain animators drawn at anchor points.
	/// </summary>
	private BasicShadowAnimatedGameObject _bgArm = new BasicShadowAnimatedGameObject();
	private BasicShadowAnimatedGameObject _fgArm = new BasicShadowAnimatedGameObject();
	private AnimatedObject2d _krangAnim = new AnimatedObject2d();
	private AnimatedObject2d _antennaAnim = new AnimatedObject2d();
	private AnimatedObject2d _specialFXAnim = new AnimatedObject2d();

	/// <summary>
	/// Count doubles as the "nothing chosen" marker for _actionNext. The shuffled batch holds only
	/// the first three actions; BallisticScream comes from the counter, and SleepMode is handled
	/// only in StartAction.
	/// </summary>
	private enum StatueAction : int {
		PoundWave,
		TiaraLaser,
		MaraPalms,
		BallisticScream,
		SleepMode,
		Count,

		Start	= 0,
		End		= Count,
	}

	/// <summary>
	/// Current shuffled batch, consumed in order through _actionSequenceIndex and rebuilt once it
	/// runs out.
	/// </summary>
	private List<StatueAction> _actionSequence = new List<StatueAction>();

	private int _actionSequenceIndex;

	/// <summary>
	/// Pending choice. While it is not Count, SelectNextAction keeps it unchanged; StartAction
	/// resets it once the action starts.
	/// </summary>
	private StatueAction _actionNext;
	private StatueAction _actionCurrent;
	/// <summary>
	/// Counts down once per normal action; at zero or below the next selection is the scream.
	/// </summary>
	private int _attacksUntilBallisticScream;
	private Texture2D _shadowMask;
	/// <summary>
	/// Factor that stretches the mask texture across the collision layer's full width.
	/// </summary>
	private float _shadowMaskScale = 1.0f;
	/// <summary>
	/// Full game-resolution target that the puddle shadows are drawn into before being composited.
	/// </summary>
	private RenderTarget2D _renderTarget;

	/// <summary>
	/// Start point of the current slide. It is written on the authority and replicated so remote
	/// peers compute the same interpolation.
	/// </summary>
	private Vector3 _moveToAttackSourcePosition = Vector3.Zero;
	/// <summary>
	/// State entered when MoveToAttackPosition finishes. RenderShadow also reads it to show the
	/// body shadow during tiara moves. It starts at 0xFF.
	/// </summary>
	private byte _moveToAttackNextState = 0xFF;

	/// <summary>
	/// Set once the start-over animation finishes in PostSleepMode; until then _localTimer does not
	/// advance and the slide does not start.
	/// </summary>
	bool _slideTransitionActive;
	/// <summary>
	/// Turned on by the FX Kickback message. The scream's _localTimer advances only while it is
	/// set.
	/// </summary>
	bool _kickbackActive;

	/// <summary>
	/// Destination of the current slide. SleepMode reuses it as the slide's starting point.
	/// </summary>
	private Vector3 _attackPosition = Vector3.Zero;
	private int _tiaraLaserCounter;
	/// <summary>
	/// Cleared and refilled every time SelectTiaraAttackPosition runs.
	/// </summary>
	private List<Player> _randomPlayerTargets = new List<Player>();
	/// <summary>
	/// Animation that was showing when KO interrupted the scream or sleep cycle; the stagger state
	/// replays it.
	/// </summary>
	private string _deathBallisticAnimName = @"";

	/// <summary>
	/// Set on the authority when a slide starts outside a state change. It forces
	/// ShouldUpdateNetwork and the slide fields into the next packet, and WritePacketInternal
	/// clears it.
	/// </summary>
	private bool _replicateSlideMovementData;
	private bool _deathWasBallistic;

	/// <summary>
	/// Fetched by name in Init outside the editor. Later code compares CurrentAttack against these
	/// by reference to tell which attack is running.
	/// </summary>
	EnemyAttackStats _poundWaveAttack;
	EnemyAttackStats _tiaraLaserAttack;
	EnemyAttackStats _maraPalmsAttack;
	EnemyAttackStats _ballisticScreamAttack;

	/// <summary>
	/// Picks the enraged or normal repeat count depending on IsEnraged.
	/// </summary>
	public int PoundWaveRepeatCountCurrent { get {
		if (IsEnraged)
			return PoundWaveRepeatCountEnraged;
		return PoundWaveRepeatCountNormal;
	} }

	public int MaraPalmsRepeatCountCurrent { get {
		if (IsEnraged)
			return MaraPalmsRepeatCountEnraged;
		return MaraPalmsRepeatCountNormal;
	} }

	public float SleepModeDurationCurrent { get {
		if (IsEnraged)
			return SleepModeDurationEnraged;
		return SleepModeDurationNormal;
	} }

	/// <summary>
	/// RunSpeed works out to 120 and RunAcceleration to 600. The body's vulnerability depth range
	/// is set here, separate from the arms' range.
	/// </summary>
	public StatueOfTyranny() {
		CanKnockdown = false;
		HasPermanentArmor = true;
		CanGrab = false;
		CanBeGrabbed = false;
		WalkSpeed = 90.0f;
		WalkAcceleration = 150.0f;
		RunSpeed = 240.0f / 2.0f;
		RunAcceleration = RunSpeed * 5.0f;

		VulnerabilityBoxDepth = new Range(-48.0f, 28.0f);
	}

	/// <summary>
	/// Summons update only during SleepMode, only after SleepSummonDelay has elapsed there, and
	/// only if the base class also allows it.
	/// </summary>
	public override bool CanUpdateSummons { get => _fsm.IsInState((byte) StatueState.SleepMode) && _localTimer >= SleepSummonDelay && base.CanUpdateSummons; }
	public override bool CanDieInPits => false;
	public override bool CanBeVacuumTarget => false;

	/// <summary>
	/// Keeps both arm objects active or inactive together with the body.
	/// </summary>
	public override bool Active {
		get => base.Active;
		set {
			base.Active = value;

			_bgArm.Active = value;
			_fgArm.Active = value;
		}
	}

	/// <summary>
	/// In the editor, moving the boss reapplies layer positions so the arms and overlays follow
	/// while it is dragged.
	/// </summary>
	public override Vector3 Position {
		get => base.Position;
		set {
			base.Position = value;

			if ( ContextManager.Singleton.EditorMode && Initialized )
				ApplyAnimationProperties();
		}
	}

	/// <summary>
	/// The getter and the setter both derive from FaceRightOnStart; the assigned value is ignored,
	/// so facing never changes at runtime.
	/// </summary>
	public override bool HorizontalFlipped {
		get => !FaceRightOnStart;
		set {
			if ( Animator != null )
				Animator.HorizontalFlipped = !FaceRightOnStart;
		}
	}

	protected override byte KnockdownKOState => (byte)EnemyState.KO;

	/// <summary>
	/// The death sequence counts as complete once the stagger state hands over to PostWait.
	/// </summary>
	public override bool IsBossDeathCompleted => _bossDeathFSM.IsInState((byte) BossDeathState.PostWait);

	/// <summary>
	/// Also replicate on frames where a slide starts without an FSM change.
	/// </summary>
	public override bool ShouldUpdateNetwork => base.ShouldUpdateNetwork || _replicateSlideMovementData;

	/// <summary>
	/// base.Init runs first because the arms copy the body's AnimationSet and render priority ID,
	/// and the layer map reads Animator.AnimationData.
	/// </summary>
	public override void Init() {
		base.Init();

		_bgArm.AnimationSet				= AnimationSet;
		_bgArm.ClassRenderPriority.ID	= ClassRenderPriority.ID;
		_bgArm.Init();

		_fgArm.AnimationSet				= AnimationSet;
		_fgArm.ClassRenderPriority.ID	= ClassRenderPriority.ID;
		_fgArm.Init();

		// Arm and FX animators raise their own messages, which are routed to dedicated handlers;
		// messages from the main animator arrive through AnimationMessageReceived.
		_bgArm.Animator.AnimMessageTriggered += (object sender, AnimMessageEventArgs e) => BgArmAnimationMessageReceived(e.Message);
		_fgArm.Animator.AnimMessageTriggered += (object sender, AnimMessageEventArgs e) => FgArmAnimationMessageReceived(e.Message);
		_specialFXAnim.AnimMessageTriggered += (object sender, AnimMessageEventArgs e) => SpecialFXAnimationMessageReceived(e.Message);

		_krangAnim.AnimationSetPath		= KrangAnimationPath;
		_krangAnim.Init();

		_antennaAnim.AnimationSetPath	= AntennaAnimationPath;
		_antennaAnim.Init();

		_specialFXAnim.AnimationSetPath	= SpecialFXAnimationPath;
		_specialFXAnim.Init();

		// Layer names follow a suffix convention: for main animation N, the background arm looks
		// for N + "Fararm", the foreground arm for N + "Arm", and Krang for N itself. Missing
		// matches stay null.
		if (_animationLayerInfos == null) {
			_animationLayerInfos = new Dictionary<string, StatueAnimationInfo>();
			foreach (AnimatedObject2dData.Animation animation in Animator.AnimationData.Animations) {
				string currentAnimationName				= animation.Name;
				StatueAnimationInfo animationInfo		= new StatueAnimationInfo();
				_animationLayerInfos[animation.Name]	= animationInfo;

				int layerAnimation;
				if (_bgArm.Animator.TryGetAnimationByName(currentAnimationName + @"Fararm", out layerAnimation)) {
					animationInfo.BgArmAnim = layerAnimation;
				}

				if (_fgArm.Animator.TryGetAnimationByName(currentAnimationName + @"Arm", out layerAnimation)) {
					animationInfo.FgArmAnim = layerAnimation;
				}

				if (_krangAnim.TryGetAnimationByName(currentAnimationName, out layerAnimation)) {
					animationInfo.KrangAnim = layerAnimation;
				}
			}
		}

		// Binding Source tells each AnimationID which animator resolves its name to an index.
		TiaraLaserStartAnim.Source		= Animator;
		TiaraLaserEndAnim.Source		= Animator;
		BallisticScreamMoveOutAnim.Source	= Animator;
		BallisticScreamShutDownAnim.Source	= Animator;
		BallisticScreamSleepAnim.Source		= Animator;
		BallisticScreamStartOverAnim.Source	= Animator;

		AntennaActiveAnim.Source					= _antennaAnim;
		AntennaShutDownAnim.Source					= _antennaAnim;
		AntennaSleepAnim.Source						= _antennaAnim;
		AntennaStartOverAnim.Source					= _antennaAnim;

		SpecialFXGroundPoundStartAnim.Source		= _specialFXAnim;
		SpecialFXTiaraLaserAnticAnim.Source			= _specialFXAnim;
		SpecialFXTiaraLaserAnim.Source				= _specialFXAnim;
		SpecialFXBallisticScreamStartAnim.Source	= _specialFXAnim;
		SpecialFXBallisticScreamEndAnim.Source		= _specialFXAnim;
		SpecialFXBallisticScreamLoopAnim.Source		= _specialFXAnim;

		// Attack stats, pools, the render target and the shader are runtime-only, so the editor
		// skips them.
		if ( ContextManager.Singleton.EditorMode == false ) {
			_poundWaveAttack		= (EnemyAttackStats) AttackList.Singleton.GetAttack( @"StatuePoundWave" );
			_tiaraLaserAttack		= (EnemyAttackStats) AttackList.Singleton.GetAttack( @"StatueTiaraLaser" );
			_maraPalmsAttack		= (EnemyAttackStats) AttackList.Singleton.GetAttack( @"StatueMaraPalms" );
			_ballisticScreamAttack	= (EnemyAttackStats) AttackList.Singleton.GetAttack(@"StatueBallisticScream");

			GameObjectPoolManager.Singleton.AddPool( MaraPalmsMuzzleFlashFXPath, Math.Max( MaraPalmsRepeatCountNormal, MaraPalmsRepeatCountEnraged ) * 2 );

			_renderTarget = new RenderTarget2D( Renderer.Singleton.GraphicsDevice, (int) EngineSettings.Singleton.GameResolution.X, (int) EngineSettings.Singleton.GameResolution.Y, false, SurfaceFormat.Color, DepthFormat.Depth24 );

			// The global content manager flag is switched on only around Load and restored to its
			// previous value afterwards.
			if ( _puddleShader == null ) {
				_puddleShader = new SimpleShader(@"Shaders\Puddle");
				bool oldContent = ContextManager.Singleton.UseGlobalContentManager;
				ContextManager.Singleton.UseGlobalContentManager = true;
				_puddleShader.Load();
				_puddleShaderData = _puddleShader.CreateData();
				ContextManager.Singleton.UseGlobalContentManager = oldContent;
			}
			LoadShadowMask();
		}
	}

	public override void Uninit() {
		base.Uninit();

		_bgArm.Uninit();
		_fgArm.Uninit();
		_krangAnim.Uninit();
		_antennaAnim.Uninit();
		_specialFXAnim.Uninit();
	}

	/// <summary>
	/// Scale = collision layer width in pixels / mask width. For example, a 100-tile layer at tile
	/// scale 16 with a 400-pixel mask gives 1600 / 400 = 4.
	/// </summary>
	private void LoadShadowMask() {
		if (!string.IsNullOrEmpty(ShadowMaskPath)) {
			_shadowMask = ContextManager.Singleton.LoadContent<Texture2D>(ShadowMaskPath);

			// calculate shadow scale
			TileLayer collisionLayer = Scene2d.Active.Playfield.CollisionLayer;
			this._shadowMaskScale = collisionLayer.Size.X * collisionLayer.TileScale / (float) _shadowMask.Width;
		}
	}

	/// <summary>
	/// Removes playfield and enemy collision and disables displacement, because the states place
	/// the body by setting Position directly.
	/// </summary>
	public override void Reset() {
		base.Reset();

		if (BodyComponent != null) {
			BodyComponent.CollisionMask &= ~(CollisionFlag.PLAYFIELD | CollisionFlag.ENEMY);
			BodyComponent.Displacement.ResetSpeed();
			BodyComponent.Displacement.Enabled = false;
		}

		_bgArm.Reset();
		_bgArm.Scene	= Scene;
		_fgArm.Reset();
		_fgArm.Scene	= Scene;
		_shadow.ForceShadowFromPit = true;
		_bgArm.Shadow.ForceShadowFromPit = true;
		_fgArm.Shadow.ForceShadowFromPit = true;

		_krangAnim.Reset();
		_antennaAnim.Reset();
		_specialFXAnim.Reset();

		// All layers start hidden; the PlayAnimation call below shows only those with a matching
		// layer animation.
		_bgArm.Animator.Visible		= false;
		_fgArm.Animator.Visible		= false;
		_krangAnim.Visible			= false;
		_antennaAnim.Visible		= false;
		_specialFXAnim.Visible		= false;

		// Fresh batch and a fresh scream countdown on every reset; Count marks that no action is
		// pending.
		RepopulateActionSequence();

		_actionNext		= StatueAction.Count;
		_actionCurrent	= StatueAction.Count;

		_attacksUntilBallisticScream = BallisticScreamAttackRequirement.GetRandomInt();

		PlayAnimation( GetIdleAnim() );
		ApplyAnimationProperties();
		_antennaAnim.CurrentAnimationID = AntennaActiveAnim.GetAnimID();

		ApplyInitialAttackCooldown();

		_replicateSlideMovementData = false;
		_deathWasBallistic = false;
	}

	/// <summary>
	/// With keepFrame, the layer switches animation but keeps its frame index and frame delay, so
	/// it stays in step with the body. Otherwise it restarts and copies the main animator's delay.
	/// </summary>
	private void PlayLayeredAnimation( AnimatedObject2d layerAnimator, int? layerAnimID, bool keepFrame, float speed ) {
		if ( layerAnimID != null ) {
			int oldFrame				= layerAnimator.CurrentFrameID;
			float oldDelay				= layerAnimator.Delay;
			layerAnimator.CurrentAnimationID	= layerAnimID.Value;
			if ( keepFrame ) {
				layerAnimator.CurrentFrameID	= oldFrame;
				layerAnimator.Delay				= oldDelay;
			}
			else {
				layerAnimator.Replay( false );
				layerAnimator.Delay = Animator.Delay;
			}

			layerAnimator.PlaySpeed	= speed;
			layerAnimator.Visible	= true;
		}
		else
			layerAnimator.Visible	= false;
	}

	/// <summary>
	/// An unknown name leaves layeredAnimationInfo null, so all three layers are hidden.
	/// </summary>
	public override void PlayAnimation(string animation, bool keepFrame = false, float speed = 1.0f) {
		base.PlayAnimation(animation, keepFrame, speed);

		StatueAnimationInfo layeredAnimationInfo = null;
		_animationLayerInfos.TryGetValue(animation, out layeredAnimationInfo);
		PlayLayeredAnimation(_bgArm.Animator, layeredAnimationInfo?.BgArmAnim, keepFrame, speed);
		PlayLayeredAnimation(_fgArm.Animator, layeredAnimationInfo?.FgArmAnim, keepFrame, speed);
		PlayLayeredAnimation(_krangAnim, layeredAnimationInfo?.KrangAnim, keepFrame, speed);
	}

	protected override void AddStates() {
		base.AddStates();
		_fsm.AddState(StatePoundWave);
		_fsm.AddState(StateMoveToAttackPosition);
		_fsm.AddState(StateTiaraLaser);
		_fsm.AddState(StateReturnFromAttackPosition);
		_fsm.AddState(StateMaraPalms);
		_fsm.AddState(StatePreBallisticScream);
		_fsm.AddState(StateBallisticScream);
		_fsm.AddState(StatePreSleepMode);
		_fsm.AddState(StateSleepMode);
		_fsm.AddState(StatePostSleepMode);
	}

	/// <summary>
	/// Builds one batch of weighted entries, shuffles it, then makes one pass that breaks up
	/// repeats. When an entry equals the previous one, it is swapped with a random other index
	/// holding a different action.
	/// </summary>
	private void RepopulateActionSequence() {
		_actionSequenceIndex = 0;
		_actionSequence.Clear();

		for (int i = 0; i < PoundWaveRandomWeight; ++i) {
			_actionSequence.Add(StatueAction.PoundWave);
		}

		for (int i = 0; i < TiaraLaserRandomWeight; ++i) {
			_actionSequence.Add(StatueAction.TiaraLaser);
		}

		for (int i = 0; i < MaraPalmsRandomWeight; ++i) {
			_actionSequence.Add(StatueAction.MaraPalms);
		}

		Helpers.Shuffle(_actionSequence, ParisMath.DefaultRandomizer);

		StatueAction lastActionType = StatueAction.Count;
		int itemsInARow = 1;
		for ( int i = 0; i < _actionSequence.Count; i++ ) {
			StatueAction actionType = _actionSequence[i];
			if ( lastActionType == actionType ) {
				itemsInARow++;
				// itemsInARow reaches 2 on the first repeat, so every back-to-back pair triggers a
				// swap. For example, P,P,T becomes P,T,P when index 1 is swapped with index 2.
				if ( itemsInARow >= 2 ) {
					int randomSwapIndex;
					StatueAction swapAction;
					do {
						randomSwapIndex = ParisMath.GetRandomExclude( 0, _actionSequence.Count - 1, i );
						swapAction = _actionSequence[ randomSwapIndex ];
					} while ( swapAction == actionType );

					// swap
					_actionSequence[ i ] = swapAction;
					_actionSequence[ randomSwapIndex ] = actionType;
				}
			}
			else {
				itemsInARow = 1;
			}
			lastActionType = actionType;
		}
	}

	/// <summary>
	/// During the tiara antic and laser, the FX's TiaraPoint anchor is subtracted from the statue's
	/// TiaraLaserPoint anchor so the beam origin sits on the tiara. InvertFacing mirrors the FX
	/// anchor to match the statue's facing.
	/// </summary>
	private Vector2 GetSpecialFXRenderPosition() {
		if ( _specialFXAnim.Visible && ( _specialFXAnim.CurrentAnimationID == SpecialFXTiaraLaserAnticAnim.GetAnimID() || _specialFXAnim.CurrentAnimationID == SpecialFXTiaraLaserAnim.GetAnimID() ) ) {
			Vector2 anchorPos;
			if ( Animator.TryGetAnchorPointByName( ANCHOR_STATUE_TO_TIARA_LASER, out anchorPos ) ) {
				Vector2 fxAttachPoint;
				_specialFXAnim.TryGetAnchorPointByName( ANCHOR_TIARA_LASER_TO_STATUE, out fxAttachPoint, false );
				anchorPos -= fxAttachPoint.InvertFacing( IsFacingRight ); // we must invert to line up
				return anchorPos;
			}
		}

		// Outside the tiara FX, or when the statue lacks the anchor, the FX is drawn at the body
		// position.
		return Position.To2D();
	}

	/// <summary>
	/// Copies facing and play speed to every layer and places each one. Krang and the antenna go to
	/// named anchors on the current frame and keep their last position when a frame lacks that
	/// anchor.
	/// </summary>
	private void ApplyAnimationProperties() {
		var thisPos								= Position;

		_bgArm.HorizontalFlipped				= HorizontalFlipped;
		_bgArm.Position							= thisPos + BG_ARM_OFFSET * new Vector3(0.0f, 1.0f, 1.0f);
		_bgArm.Animator.PlaySpeed				= Animator.PlaySpeed;

		_krangAnim.HorizontalFlipped			= HorizontalFlipped;
		if ( Animator.TryGetAnchorPointByName( ANCHOR_KRANG, out Vector2 anchorPos ) ) {
			_krangAnim.SetPosition( anchorPos );
		}
		_krangAnim.PlaySpeed					= Animator.PlaySpeed;

		_antennaAnim.HorizontalFlipped			= HorizontalFlipped;
		if ( Animator.TryGetAnchorPointByName( ANCHOR_ANTENNA, out anchorPos ) ) {
			_antennaAnim.SetPosition( anchorPos );
		}
		_antennaAnim.PlaySpeed					= Animator.PlaySpeed;

		_specialFXAnim.HorizontalFlipped		= HorizontalFlipped;
		_specialFXAnim.SetPosition(GetSpecialFXRenderPosition());
		_specialFXAnim.PlaySpeed				= Animator.PlaySpeed;

		_fgArm.HorizontalFlipped				= HorizontalFlipped;
		_fgArm.Position							= thisPos + FG_ARM_OFFSET * new Vector3(0.0f, 1.0f, 1.0f);
		_fgArm.Animator.PlaySpeed				= Animator.PlaySpeed;
	}

	/// <summary>
	/// Draw order sets the layering: background arm, body, then Krang, antenna, FX and foreground
	/// arm. The tinted flash is drawn separately on each arm, since the arms are separate
	/// animators.
	/// </summary>
	public override void Render() {
		if(ShouldRenderAnimator && Animator.VisibleAndRendered) {
			_bgArm.Render();
			if(TintedFlashEffect.Active) {
				TintedFlashEffect.Render(_bgArm.Animator, _bgArm.GetRenderPriority());
			}
		}

		base.Render();

		if(ShouldRenderAnimator && Animator.VisibleAndRendered) {
			_krangAnim.Render(GetRenderPriority());
			_antennaAnim.Render(GetRenderPriority());
			_specialFXAnim.Render(GetRenderPriority());
			_fgArm.Render();
			if(TintedFlashEffect.Active) {
				TintedFlashEffect.Render(_fgArm.Animator, _fgArm.GetRenderPriority());
			}
		}
	}

	/// <summary>
	/// While selected, the mask is reloaded every editor frame so a changed path shows at once. The
	/// coloured shapes mark the origin, scream spread, tiara area, Mara palms area and pound wave
	/// point.
	/// </summary>
	public override void RenderEditor() {
		Renderer renderer = Renderer.Singleton;

		base.RenderEditor();

		if(Selected) {
			// load shadow mask
			LoadShadowMask();

			// draw shadow mask
			if (_shadowMask != null) {
				renderer.DrawTexture(_shadowMask,
					Vector2.Zero,
					Vector2.Zero,
					Vector2.Zero,
					new Vector2(_shadowMask.Width, _shadowMask.Height) * this._shadowMaskScale,
					Color.White.WithAlpha( 0.5f ));
			}

			renderer.DrawDot(AttackOriginPosition.To2D(), Color.Red, 0.0f);
			renderer.DrawRectangle( new Rectangle().InflateExt( 8, 8 ).OffsetExt( AttackOriginPosition.To2D() ), Color.Red, 0.0f, false );

			// Ballistic scream area
			renderer.DrawRectangle( new Rectangle().InflateExt( 1, (int) BallisticScreamRandomOffset.Spread / 2 ).OffsetExt( ( AttackOriginPosition + BallisticScreamOffset ).To2D() ), Color.Orange, 0.0f, false );

			// Tiara laser area ref
			renderer.DrawRectangle( TiaraAttackArea.OffsetExt( AttackOriginPosition.To2D() ), Color.Magenta, 0.0f, false );

			// Mara palms area
			renderer.DrawRectangle( MaraPalmsAttackArea.OffsetExt( AttackOriginPosition.To2D() ), Color.LimeGreen, 0.0f, false );

			// Pound wave
			renderer.DrawDot( ( AttackOriginPosition + PoundWaveOffsetX * Vector3.UnitX ).To2D(), Color.Yellow, 0.0f);
		}
	}

	public override float GetRenderFlatPriority() {
		return base.GetRenderFlatPriority();
	}

	/// <summary>
	/// Everything between Push and Pop goes into the render target through the puddle shader, so
	/// the shadow shapes merge there before being drawn once into the scene at the flat render
	/// priority.
	/// </summary>
	public override void RenderShadow() {
		Renderer renderer = Renderer.Singleton;

		// Using render target to draw puddles so puddles don't overlap
		if(_renderTarget != null) {
			renderer.Push(false, renderer.CurrentPos, renderer.CurrentViewport, 1.0f, true, _renderTarget, renderer.CurrentProjection, _puddleShader, _puddleShaderData);
			renderer.GraphicsDevice.Clear(Color.Transparent);

			// draw shadow mask
			if (_shadowMask != null) {
				renderer.DrawTexture(_shadowMask, Vector2.Zero, Vector2.Zero, Vector2.Zero, new Vector2(_shadowMask.Width, _shadowMask.Height) * this._shadowMaskScale, Color.White, 0.0f);
			}
		}

		_bgArm.RenderShadow();

		// The body shadow is drawn only while the laser fires or during a move or return whose
		// next state is TiaraLaser; otherwise only the arm shadows and the mask appear.
		if(_fsm.IsInState((byte) StatueState.TiaraLaser) || (_fsm.IsInState((byte) StatueState.MoveToAttackPosition) || _fsm.IsInState((byte) StatueState.ReturnFromAttackPosition)) && _moveToAttackNextState == (byte) StatueState.TiaraLaser) {
			base.RenderShadow();
		}
		_fgArm.RenderShadow();

		// Using render target to draw puddles so puddles don't overlap
		if(_renderTarget != null) {
			renderer.Pop();
			renderer.DrawTexture(_renderTarget, Vector2.Zero, Vector2.Zero, Scene2d.Active.CurrentCamera.Position2D, Vector2.Zero, Color.White, GetRenderFlatPriority());
		}
	}

	/// <summary>
	/// Only visible layers advance. After ticking, Tick handles the tiara antic-to-laser handoff
	/// and the antenna follow-ups, then re-syncs layer placement.
	/// </summary>
	public override void Tick(float deltaTime) {
		base.Tick(deltaTime);

		if(_bgArm.Animator.Visible) {
			_bgArm.Tick(deltaTime);
		}
		if(_fgArm.Animator.Visible) {
			_fgArm.Tick(deltaTime);
		}

		if(_krangAnim.Visible) {
			_krangAnim.Tick(deltaTime);
		}

		if(_antennaAnim.Visible) {
			_antennaAnim.Tick(deltaTime);
		}

		if(_specialFXAnim.Visible) {
			_specialFXAnim.Tick(deltaTime);
		}


		// When the tiara antic FX ends, it switches to the laser loop and the authority spawns the
		// laser projectile once, leftward.
		if ( _specialFXAnim.Finished && _specialFXAnim.CurrentAnimationID == SpecialFXTiaraLaserAnticAnim.GetAnimID() ) {
			_specialFXAnim.CurrentAnimationID = SpecialFXTiaraLaserAnim.GetAnimID();
			// Spawn X is taken from the FX's current position while Y and Z stay on the body's
			// position.
			Vector3 projSpawnPos = Position + Vector3.UnitX * ( _specialFXAnim.Position2D.X - Position.X );
			if(HasAuthority) {
				Projectile.Spawn(this, CurrentAttack.ProjectileAttack, projSpawnPos, Vector3.Left, null);
			}
		}

		// Reapplied every tick so nothing moves the body except the direct Position writes in the
		// states.
		BodyComponent.Displacement.Enabled = false;

		if(_antennaAnim.Finished) {
			if(_antennaAnim.CurrentAnimationID == AntennaStartOverAnim.GetAnimID()) {
				_antennaAnim.CurrentAnimationID = AntennaActiveAnim.GetAnimID();
			}
			else if(_antennaAnim.CurrentAnimationID == AntennaShutDownAnim.GetAnimID()) {
				_antennaAnim.CurrentAnimationID = AntennaSleepAnim.GetAnimID();
			}
		}

		ApplyAnimationProperties();
	}

	/// <summary>
	/// Runs again after the base post-tick so layers match any position change made during the
	/// frame.
	/// </summary>
	public override void PostTick(float deltaTime) {
		base.PostTick(deltaTime);

		ApplyAnimationProperties();
	}

	/// <summary>
	/// Spawn X comes from the arm's first anchor point (lifted by the arm's Z into 2D) or, without
	/// anchors, from the top of the current frame. Y is the arm's depth plus 0.01 and Z starts at 0
	/// before the per-attack height offset.
	/// </summary>
	private void SpawnArmProjectile( IAnimatedGameObject arm ) {
		EnemyAttackStats attack = CurrentEnemyAttack;
		// Nothing happens unless there is a current enemy attack with a projectile attack.
		if ( attack is { ProjectileAttack: { } projectileAttack } ) {
			int pointCount = arm.Animator.GetAnchorPointCount();
			Vector2 anchorOrigin = pointCount > 0 ? arm.Animator.GetAnchorPoint( 0 ) + new Vector2( 0.0f, arm.Position.Z ) : Position2D - arm.Animator.GetCurrentFrameRect().Height * Vector2.UnitY;
			Vector3 spawnPosition = new Vector3( anchorOrigin.X, arm.Position.Y + 0.01f, 0.0f );
			if ( arm == _bgArm ) {
				if ( attack == _maraPalmsAttack ) {
					spawnPosition.Y += MaraPalmsBackArmSpawnOffsetY;
				}
			}

			if ( attack == _poundWaveAttack ) {
				spawnPosition.Z += PoundWaveProjectileHeightOffset;
			}
			else if ( attack == _maraPalmsAttack ) {
				spawnPosition.Z += MaraPalmsProjectileHeightOffset;
			}

			// For pound wave this spawns only the ground-impact FX, placed back at the arm's
			// depth; the camera shakes only for the foreground arm, so one pound shakes once even
			// though both arms fire.
			if ( attack == _poundWaveAttack ) {
				FX environmentalImpact = (FX) GameObjectPoolManager.Singleton.SpawnObject( GameSettings.Singleton.EnvironmentalVFXPath, spawnPosition - Vector3.UnitY * 0.01f );
				environmentalImpact.HorizontalFlipped = HorizontalFlipped;
				environmentalImpact.PlayAnimation( @"SpecialdivekickGroundimpact" );

				if ( arm == _fgArm ) {
					Scene2d.Active.ApplyGeneralCameraShake( new Vector2( 3, 2 ), 0.15f, RumbleLevel.Light, ParisInputType.All );
				}
			}

			// Mara palms fires the projectile leftward and puts a pooled muzzle flash at the same
			// point.
			if ( attack == _maraPalmsAttack ) {
				Projectile.Spawn( this, projectileAttack, spawnPosition, Vector3.Left );

				FX muzzleFlash = (FX)GameObjectPoolManager.Singleton.SpawnObject(MaraPalmsMuzzleFlashFXPath, spawnPosition - Vector3.UnitY * 0.01f);
				muzzleFlash.HorizontalFlipped = HorizontalFlipped;
			}
		}
	}

	/// <summary>
	/// Uses the "Shoot" anchor, lifted by Position.Z into screen space, or the top of the current
	/// frame when the anchor is missing. The result sits at the body's depth with Z 0, plus the
	/// pound wave height when that attack is active.
	/// </summary>
	public override Vector3 GetProjectileSpawnPosition(ProjectileAttackStats attack, int anchorIndex = 0) {
		Vector2 attackOrigin;
		if(Animator.TryGetAnchorPointByName(ANCHOR_SHOOT, out attackOrigin)) {
			attackOrigin += (Vector2.UnitY * Position.Z);
		}
		else {
			attackOrigin = Position2D - Animator.GetCurrentFrameRect().Height * Vector2.UnitY;
		}
		Vector3 spawnPosition = new Vector3(attackOrigin.X, Position.Y, 0.0f);

		if ( CurrentEnemyAttack == _poundWaveAttack ) {
			spawnPosition.Z += PoundWaveProjectileHeightOffset;
		}

		return spawnPosition;
	}

	/// <summary>
	/// Only the authority spawns arm projectiles, which keeps remote peers from producing
	/// duplicates.
	/// </summary>
	private void BgArmAnimationMessageReceived(string messageName) {
		if ( messageName == ANCHOR_SHOOT ) {
			if ( !HasAuthority )
				return;

			SpawnArmProjectile(_bgArm);
		}
	}

	private void FgArmAnimationMessageReceived(string messageName) {
		if ( messageName == ANCHOR_SHOOT ) {
			if ( !HasAuthority )
				return;

			SpawnArmProjectile(_fgArm);
		}
	}

	/// <summary>
	/// Starts the scream kickback timing. The authority also flags the slide data for replication
	/// because no state change accompanies it.
	/// </summary>
	private void SpecialFXAnimationMessageReceived(string messageName) {
		if(messageName == ANIMATION_MESSAGE_KICKBACK) {
			_kickbackActive = true;
			_replicateSlideMovementData = HasAuthority;
		}
	}

	/// <summary>
	/// Main animator cues restart the special FX: the tiara antic, which Tick turns into the laser,
	/// or the scream start, which StateBallisticScream turns into its loop.
	/// </summary>
	public override void AnimationMessageReceived(AnimatedObject2d animator, string messageName) {
		base.AnimationMessageReceived(animator, messageName);

		if(messageName == ANIMATION_MESSAGE_TIARA_LASER) {
			_specialFXAnim.CurrentAnimationID = SpecialFXTiaraLaserAnticAnim.GetAnimID();
			_specialFXAnim.Replay( false );
		}
		else if(messageName == ANIMATION_MESSAGE_BALLISTIC_SCREAM) {
			_specialFXAnim.CurrentAnimationID = SpecialFXBallisticScreamStartAnim.GetAnimID();
			_specialFXAnim.Replay( false );
		}
	}

	public override Vector3 GetRenderPosition() {
		return base.GetRenderPosition() + RENDER_OFFSET_Y * new Vector3(0.0f, 1.0f, 1.0f);
	}

	/// <summary>
	/// The combined index range lists base boxes first, then background arm, foreground arm and
	/// special FX boxes. The subgroup lookups below must use the same order and the same visibility
	/// checks.
	/// </summary>
	public override int GetAttackBoxCount() {
		return base.GetAttackBoxCount()
			+ (_bgArm.Animator.Visible ? _bgArm.Animator.GetAttackBoxCount() : 0)
			+ (_fgArm.Animator.Visible ? _fgArm.Animator.GetAttackBoxCount() : 0)
			+ ( _specialFXAnim.Visible ? _specialFXAnim.GetAttackBoxCount() : 0 );
	}

	private enum StatueBoxSubType : int {
		Base,
		BgArm,
		FgArm,
		Special,
		Unknown,
	}

	/// <summary>
	/// Subtracts each group's count in turn. For example, with 2 base, 1 background-arm, 3
	/// foreground-arm and 0 FX boxes, index 4 becomes 2 after base, 1 after the background arm, and
	/// lands as FgArm sub-index 1.
	/// </summary>
	private void GetAttackBoxSubGroup( int index, out StatueBoxSubType subType, out int subIndex ) {
		int baseBoxCount = base.GetAttackBoxCount();
		int bgArmAttackBoxCount = _bgArm.Animator.Visible ? _bgArm.Animator.GetAttackBoxCount() : 0;
		int fgArmAttackBoxCount = _fgArm.Animator.Visible ? _fgArm.Animator.GetAttackBoxCount() : 0;
		int specialAnimAttackBoxCount = _specialFXAnim.Visible ? _specialFXAnim.GetAttackBoxCount() : 0;

		int currentIndex = index;
		if ( currentIndex < baseBoxCount ) {
			subType = StatueBoxSubType.Base;
			subIndex = currentIndex;
			return;
		}
		currentIndex -= baseBoxCount;
		if ( currentIndex < bgArmAttackBoxCount ) {
			subType = StatueBoxSubType.BgArm;
			subIndex = currentIndex;
			return;
		}
		currentIndex -= bgArmAttackBoxCount;
		if ( currentIndex < fgArmAttackBoxCount ) {
			subType = StatueBoxSubType.FgArm;
			subIndex = currentIndex;
			return;
		}
		currentIndex -= fgArmAttackBoxCount;
		if ( currentIndex < specialAnimAttackBoxCount ) {
			subType = StatueBoxSubType.Special;
			subIndex = currentIndex;
			return;
		}
		// Indices past the total map to Unknown, which the callers turn into an empty box or a
		// zero range.
		subType = StatueBoxSubType.Unknown;
		subIndex = 0;
	}

	private void GetVulnerabilityBoxSubGroup( int index, out StatueBoxSubType subType, out int subIndex ) {
		int baseBoxCount = base.GetVulnerabilityBoxCount();
		int bgArmVulngBoxCount = _bgArm.Animator.Visible ? _bgArm.Animator.GetVulnerabilityBoxCount() : 0;
		int fgArmVulnBoxCount = _fgArm.Animator.Visible ? _fgArm.Animator.GetVulnerabilityBoxCount() : 0;
		int specialAnimVulnBoxCount = _specialFXAnim.Visible ? _specialFXAnim.GetVulnerabilityBoxCount() : 0;

		int currentIndex = index;
		if ( currentIndex < baseBoxCount ) {
			subType = StatueBoxSubType.Base;
			subIndex = currentIndex;
			return;
		}
		currentIndex -= baseBoxCount;
		if ( currentIndex < bgArmVulngBoxCount ) {
			subType = StatueBoxSubType.BgArm;
			subIndex = currentIndex;
			return;
		}
		currentIndex -= bgArmVulngBoxCount;
		if ( currentIndex < fgArmVulnBoxCount ) {
			subType = StatueBoxSubType.FgArm;
			subIndex = currentIndex;
			return;
		}
		currentIndex -= fgArmVulnBoxCount;
		if ( currentIndex < specialAnimVulnBoxCount ) {
			subType = StatueBoxSubType.Special;
			subIndex = currentIndex;
			return;
		}
		subType = StatueBoxSubType.Unknown;
		subIndex = 0;
	}

	public override Rectangle GetAttackBox(int index, bool global = true) {
		GetAttackBoxSubGroup( index, out StatueBoxSubType subType, out int subIndex );
		switch ( subType ) {
			case StatueBoxSubType.Base:     return base.GetAttackBox( subIndex, global );
			case StatueBoxSubType.BgArm:    return _bgArm.Animator.GetAttackBox( subIndex, global );
			case StatueBoxSubType.FgArm:    return _fgArm.Animator.GetAttackBox( subIndex, global );
			case StatueBoxSubType.Special:  return _specialFXAnim.GetAttackBox( subIndex, global );
		}
		return Rectangle.Empty;
	}

	/// <summary>
	/// Arm and FX attack boxes reuse the current attack's depth range, shifted to the depth of the
	/// object that owns the box.
	/// </summary>
	public override Range Get3DAttackBoxDepth(int index) {
		GetAttackBoxSubGroup( index, out StatueBoxSubType subType, out int subIndex );
		switch ( subType ) {
			case StatueBoxSubType.Base:     return base.Get3DAttackBoxDepth( subIndex );
			case StatueBoxSubType.BgArm:    return _currentAttackDamageInfo.Depth.Offset( _bgArm.Position.Y );
			case StatueBoxSubType.FgArm:    return _currentAttackDamageInfo.Depth.Offset( _fgArm.Position.Y );
			case StatueBoxSubType.Special:  return _currentAttackDamageInfo.Depth.Offset( Position.Y );
		}
		return Range.Zero;
	}

	/// <summary>
	/// While the laser, scream or pound wave runs, every attack box hits players and projectiles
	/// regardless of index.
	/// </summary>
	public override CollisionFlag GetAttackBoxType(int index) {
		if(_fsm.IsInState((byte) StatueState.TiaraLaser) || _fsm.IsInState((byte) StatueState.BallisticScream) || _fsm.IsInState((byte) StatueState.PoundWave)) {
			return CollisionFlag.PLAYER | CollisionFlag.PROJECTILE | CollisionFlag.PROJECTILE;
		}

		return base.GetAttackBoxType(index);
	}

	public override int GetVulnerabilityBoxCount() {
		return base.GetVulnerabilityBoxCount()
			+ (_bgArm.Animator.Visible ? _bgArm.Animator.GetVulnerabilityBoxCount() : 0)
			+ (_fgArm.Animator.Visible ? _fgArm.Animator.GetVulnerabilityBoxCount() : 0)
			+ ( _specialFXAnim.Visible ? _specialFXAnim.GetVulnerabilityBoxCount() : 0 );
	}

	public override Rectangle GetVulnerabilityBox( int index, bool global = true ) {
		GetVulnerabilityBoxSubGroup( index, out StatueBoxSubType subType, out int subIndex );
		switch ( subType ) {
			case StatueBoxSubType.Base:     return base.GetVulnerabilityBox( subIndex, global );
			case StatueBoxSubType.BgArm:    return _bgArm.Animator.GetVulnerabilityBox( subIndex, global );
			case StatueBoxSubType.FgArm:    return _fgArm.Animator.GetVulnerabilityBox( subIndex, global );
			case StatueBoxSubType.Special:  return _specialFXAnim.GetVulnerabilityBox( subIndex, global );
		}
		return Rectangle.Empty;
	}

	/// <summary>
	/// Arms use ArmsVulnerabilityBoxDepth; FX boxes use the body's range at the body's depth.
	/// </summary>
	public override Range Get3DVulnerabilityBoxDepth(int index) {
		GetVulnerabilityBoxSubGroup( index, out StatueBoxSubType subType, out int subIndex );
		switch ( subType ) {
			case StatueBoxSubType.Base:     return base.Get3DVulnerabilityBoxDepth( subIndex );
			case StatueBoxSubType.BgArm:    return ArmsVulnerabilityBoxDepth.Offset( _bgArm.Position.Y );
			case StatueBoxSubType.FgArm:    return ArmsVulnerabilityBoxDepth.Offset( _fgArm.Position.Y );
			case StatueBoxSubType.Special:  return VulnerabilityBoxDepth.Offset( Position.Y );
		}
		return Range.Zero;
	}

	/// <summary>
	/// Damage from the boss itself or from projectiles it owns is ignored, which matters while
	/// CanFriendlyFire is on during some attacks.
	/// </summary>
	protected override bool ShouldIgnoreAttack(DamageInfo dmg) {
		if ( dmg.Owner == this || dmg.Owner is Projectile projectile && projectile.Owner == this ) {
			return true;
		}

		return base.ShouldIgnoreAttack(dmg);
	}

	public override bool CanNetworkChangeToState(byte newState) {
		return base.CanNetworkChangeToState(newState);
	}

	/// <summary>
	/// The slide fields go out only when an FSM changed or a slide was flagged, and only in the
	/// states that move by interpolation. A leading bool tells the reader whether they follow, and
	/// ReadPacketInternal must read the same fields in the same order.
	/// </summary>
	protected override void WritePacketInternal(BinaryWriter packetWriter, bool forGameSync) {
		bool isInHorizontalMovePhase = (_fsm.HasChanged || _bossDeathFSM.HasChanged || _replicateSlideMovementData ) && ( _fsm.IsInState((byte) StatueState.MoveToAttackPosition)
			|| _fsm.IsInState( (byte) StatueState.ReturnFromAttackPosition)
			|| _fsm.IsInState( (byte) StatueState.PostSleepMode)
			|| _fsm.IsInState( (byte) StatueState.BallisticScream)
			|| _fsm.IsInState( (byte) StatueState.SleepMode)
			|| _fsm.IsInState( (byte) StatueState.PreBallisticScream)
			|| _bossDeathFSM.IsInState((byte)BossDeathState.Staggering));

		packetWriter.Write(isInHorizontalMovePhase);
		if(isInHorizontalMovePhase) {
			packetWriter.Write(_moveToAttackSourcePosition);
			packetWriter.Write(_moveToAttackNextState);
			packetWriter.Write(_attackPosition);
			packetWriter.Write(_localTimer);
			packetWriter.Write(_slideTransitionActive);
			packetWriter.Write(_kickbackActive);

			_replicateSlideMovementData = false;
		}

		base.WritePacketInternal(packetWriter, forGameSync);
	}

	/// <summary>
	/// Overwriting _localTimer and the slide endpoints lets a remote peer recompute the same eased
	/// position as the authority.
	/// </summary>
	protected override void ReadPacketInternal(BinaryReader packetReader, bool forGameSync) {
		bool isInHorizontalMovePhase = packetReader.ReadBoolean();
		if(isInHorizontalMovePhase) {
			_moveToAttackSourcePosition = packetReader.ReadVector3();
			_moveToAttackNextState = packetReader.ReadByte();
			_attackPosition = packetReader.ReadVector3();
			_localTimer = packetReader.ReadSingle();
			_slideTransitionActive = packetReader.ReadBoolean();
			_kickbackActive = packetReader.ReadBoolean();
		}

		base.ReadPacketInternal(packetReader, forGameSync);
	}

	/// <summary>
	/// Picks the next action without starting it; the choice stays pending in _actionNext until
	/// SelectAttack calls StartAction. Returns true only when an action is pending and a target
	/// exists.
	/// </summary>
	protected override bool TryStartAttack(bool isPriorityRequest) {
		if(!IsReadyToAttack) {
			return false;
		}

		SelectNextAction();
		return _actionNext != StatueAction.Count && Target != null;
	}

	protected override void SelectAttack() {
		if(!CanDoBehavior()) {
			return;
		}

		SelectNextAction();

		StartAction(_actionNext);
	}

	/// <summary>
	/// Only the authority acts, and only if no state change is already queued this frame. The
	/// scream leads to sleep. Each tiara laser either moves to a new spot or, after
	/// TiaraLaserRepeatCount shots, returns to the origin. Other attacks take the base path.
	/// </summary>
	protected override void OnAttackEnd() {
		if(HasAuthority && !_fsm.HasChanged) {
			MeleeAttackStats currentAttack = CurrentAttack;
			if ( currentAttack == _ballisticScreamAttack ) {
				_fsm.ChangeState( (byte) StatueState.PreSleepMode );
			}
			else if ( currentAttack == _tiaraLaserAttack ) {
				_tiaraLaserCounter++;
				if(_tiaraLaserCounter < TiaraLaserRepeatCount) {
					SelectTiaraAttackPosition();
					_moveToAttackNextState = (byte) StatueState.TiaraLaser;
					_fsm.ChangeState( (byte) StatueState.MoveToAttackPosition );
				} else {
					_fsm.ChangeState( (byte) StatueState.ReturnFromAttackPosition );
				}
			}
			else {
				base.OnAttackEnd();
			}
		}
	}

	/// <summary>
	/// A pending choice is never replaced. Otherwise the scream is chosen once the countdown is
	/// spent, which also redraws the countdown; in any other case the next batch entry is taken.
	/// </summary>
	private void SelectNextAction() {
		if (_actionNext != StatueAction.Count)
			return;

		if (_attacksUntilBallisticScream <= 0) {
			_actionNext = StatueAction.BallisticScream;
			_attacksUntilBallisticScream = BallisticScreamAttackRequirement.GetRandomInt();
		}
		else {
			_attacksUntilBallisticScream--;

			_actionNext = _actionSequence[_actionSequenceIndex++];

			// When the last entry of the batch is consumed, a freshly shuffled batch replaces it
			// and the index resets to 0.
			if (_actionSequenceIndex >= _actionSequence.Count) {
				RepopulateActionSequence();
			}
		}
	}

	/// <summary>
	/// Only the authority starts actions; remote peers follow through replicated FSM states.
	/// Clearing _actionNext lets the next SelectNextAction pick again.
	/// </summary>
	private void StartAction(StatueAction action) {
		if(!HasAuthority) {
			return;
		}

		_actionNext = StatueAction.Count;
		_actionCurrent = action;

		switch (action) {
			case StatueAction.PoundWave:
				SelectPoundWavePosition();
				_moveToAttackNextState = (byte) StatueState.PoundWave;
				_fsm.ChangeState( (byte) StatueState.MoveToAttackPosition );
				break;

			case StatueAction.TiaraLaser:
				// Resets the laser count so OnAttackEnd's repeat check starts again from the first
				// shot.
				_tiaraLaserCounter = 0;
				SelectTiaraAttackPosition();
				_moveToAttackNextState = (byte) StatueState.TiaraLaser;
				_fsm.ChangeState( (byte) StatueState.MoveToAttackPosition );
				break;

			case StatueAction.MaraPalms:
				SelectMaraPalmsPosition();
				_moveToAttackNextState = (byte) StatueState.MaraPalms;
				_fsm.ChangeState( (byte) StatueState.MoveToAttackPosition );
				break;

			case StatueAction.BallisticScream:
				_fsm.ChangeState( (byte) StatueState.PreBallisticScream );
				break;

			case StatueAction.SleepMode:
				// Jump right into sleep mode
				_fsm.ChangeState( (byte) StatueState.SleepMode );
				break;
		}
	}

	private void SelectPoundWavePosition() {
		_attackPosition = AttackOriginPosition.WithX( AttackOriginPosition.X + PoundWaveOffsetX );
	}

	private void SelectMaraPalmsPosition() {
		Rectangle area = MaraPalmsAttackArea.OffsetExt( AttackOriginPosition );
		_attackPosition = ParisMath.GetRandom( area ).ToVector3();
	}

	/// <summary>
	/// Chooses a random living, non-KO player as the target, then places the boss
	/// TiaraLaserApproximateDistanceFromBossPosition to the target's right with random jitter,
	/// clamped into the offset tiara area. If no player qualifies, the previous Target is kept.
	/// </summary>
	private void SelectTiaraAttackPosition() {
		// Get a random player target, just look for the first non-dead
		_randomPlayerTargets.Clear();
		foreach ( var player in Scene.Players.Values) {
			Player pActor = (Player) player;
			if ( pActor.IsDead == false && pActor.IsInStateKO == false ) {
				_randomPlayerTargets.Add( pActor );
			}
		}
		_randomPlayerTargets.Shuffle( ParisMath.DefaultRandomizer );

		if ( _randomPlayerTargets.Count > 0 ) {
			SetTarget( _randomPlayerTargets[ 0 ], true );
		}

		Rectangle area = TiaraAttackArea.OffsetExt( AttackOriginPosition );
		if ( Target != null ) {
			Vector2 offset = new Vector2( TiaraRandomOffset.GetRandomInt(), TiaraRandomOffset.GetRandomInt() );
			// Example with the default origin: target at (100,200), jitter (10,-5) gives
			// (414,195), which already lies inside X 412 to 572 and Y 176 to 304, so clamping
			// keeps it.
			_attackPosition = ParisMath.Clamp( Target.Position2D + Vector2.UnitX * TiaraLaserApproximateDistanceFromBossPosition + offset, area ).ToVector3();
		}
		else {
			// Without any target, the position is a random point in the area.
			_attackPosition = ParisMath.GetRandom( area ).ToVector3();
		}
	}

	/// <summary>
	/// When KO interrupts the scream or sleep cycle with a non-idle animation playing, the
	/// animation name is recorded so the death stagger can replay it while sliding off screen. A
	/// scream attack animation is first replaced by the sleep animation, so that is the name
	/// recorded.
	/// </summary>
	protected override void StateKO(StateStep stateStep, float deltaTime) {
		switch(stateStep) {
			case StateStep.Constructor:
				{
					_specialFXAnim.Visible = false;
					_deathWasBallistic = false;
					byte oldState = _fsm.PreviousState;
					if(oldState == (byte) StatueState.BallisticScream || oldState == (byte) StatueState.PreSleepMode || oldState == (byte) StatueState.SleepMode || oldState == (byte) StatueState.PostSleepMode || oldState == (byte) StatueState.PreBallisticScream) {
						if ( Animator.CurrentAnimationID == IdleAnim.GetAnimID() ) {
							// Nope
							_deathWasBallistic = false;
						}
						else {
							// Try to see if we were on a ballistic attack
							if ( _ballisticScreamAttack.Anim != null && Animator.CurrentAnimationName == _ballisticScreamAttack.Anim ||
								_ballisticScreamAttack.AnimLoop != null && Animator.CurrentAnimationName == _ballisticScreamAttack.AnimLoop ||
								_ballisticScreamAttack.AnimRecovery != null && Animator.CurrentAnimationName == _ballisticScreamAttack.AnimRecovery ) {

								// Nipe the FX
								PlayAnimation( BallisticScreamSleepAnim.ID );
							}

							_deathWasBallistic = true;
							_deathBallisticAnimName = Animator.CurrentAnimationName;
						}
					}
				}
				break;
		}

		base.StateKO( stateStep, deltaTime );
	}

	/// <summary>
	/// PlaySpeed 3 speeds up the stagger. A ballistic death replays the recorded animation and
	/// slides off screen before the KO shake; any other death plays KO and shakes at once. Both end
	/// by easing toward the centre of the tiara area.
	/// </summary>
	protected override void BossDeathStateStaggering(StateStep stateStep, float deltaTime) {
		switch ( stateStep ) {
			case StateStep.Constructor:
				Animator.PlaySpeed = 3.0f;
				BodyComponent.CollisionMask &= ~CollisionFlag.ENEMY;
				BodyComponent.Displacement.ResetSpeed();
				_bossDeathShakeTimer = 0.0f;
				if(_deathWasBallistic) {
					if ( string.IsNullOrEmpty( _deathBallisticAnimName ) == false )
						PlayAnimation( _deathBallisticAnimName );
				}
				else {
					PlayAnimation( @"KO" );
					_antennaAnim.Visible = false;
					AudioManager.Singleton.PlaySound( BossDeathStaggerStartSound );
					StartShake( BossDeathShakeDuration, BossDeathShakeFrequency, BossDeathShakeAmplitude );
					_bossDeathShakeTimer = BossDeathShakeDuration;
				}
				StopBodyAttack();
				// Sets the start and end points of the death slide: from where the boss stands
				// toward the centre of the offset tiara area.
				_moveToAttackSourcePosition = Position;
				_attackPosition = TiaraAttackArea.OffsetExt( AttackOriginPosition ).Center.ToVector3();
				_localTimer = 0.0f;
				break;

			case StateStep.Tick:

				_localTimer += deltaTime;

				if (_deathWasBallistic) {
					// Slide out screen
					Vector3 src				= _moveToAttackSourcePosition + BALLISTIC_SLIDE_OUT_ANTIC_OFFSET;
					Vector3 target			= src + EngineSettings.Singleton.GameResolution.X * Vector3.UnitX;
					float t					= Sine.EaseInOut(ParisMath.Clamp(_localTimer / BallisticSlideOutAnticDuration, 0.0f, 1.0f));
					float slideOutInterp	= Sine.EaseIn(ParisMath.Clamp((_localTimer - BallisticSlideOutAnticDuration) / BallisticDeathSlideOutDuration, 0.0f, 1.0f));

					// Once off screen, the boss switches to the KO presentation, is placed at the
					// off-screen target, and restarts the timer. Later ticks then take the
					// tiara-style slide back toward the area centre.
					if ( slideOutInterp >= 1f || IsVisibleOnScreen == false ) {
						_deathWasBallistic = false;
						PlayAnimation( @"KO" );
						_antennaAnim.Visible = false;
						AudioManager.Singleton.PlaySound( BossDeathStaggerStartSound );
						StartShake( BossDeathShakeDuration, BossDeathShakeFrequency, BossDeathShakeAmplitude );
						_bossDeathShakeTimer = BossDeathShakeDuration;

						Position = target;

						_moveToAttackSourcePosition = Position;
						_localTimer = 0.0f;
						// Leaves the Tick case for this frame, skipping the slide-out position
						// write below.
						break;
					}

					Position = ParisMath.Lerp( src, target, slideOutInterp ) - BALLISTIC_SLIDE_OUT_ANTIC_OFFSET * ( 1.0f - t );
				}
				else {
					// See below for anchor offset explanation
					Vector3 attackDir		= ( _attackPosition - _moveToAttackSourcePosition ).NormalizedOrZero();
					Vector3 attackSrc		= _moveToAttackSourcePosition + TIARA_SLIDE_ANTIC_OFFSET_LENGTH * attackDir;
					Vector3 attackTarget	= _attackPosition + TIARA_SLIDE_BOUNCE_OFFSET_LENGTH * attackDir;
					float anticT				= Sine.EaseInOut(ParisMath.Clamp(_localTimer / TiaraSlideAnticDuration, 0.0f, 1.0f));
					float slideInterp			= Sine.EaseInOut(ParisMath.Clamp((_localTimer - TiaraSlideAnticDuration) / TiaraPreSlideDuration, 0.0f, 1.0f));
					float bounceInterp			= Sine.EaseInOut(ParisMath.Clamp((_localTimer - TiaraSlideAnticDuration - TiaraPreSlideDuration) / TiaraSlideBounceDuration, 0.0f, 1.0f));
					Position = ParisMath.Lerp(attackSrc, attackTarget, slideInterp) - TIARA_SLIDE_ANTIC_OFFSET_LENGTH * attackDir * ( 1.0f - anticT ) - TIARA_SLIDE_BOUNCE_OFFSET_LENGTH * attackDir * bounceInterp;

					_bossDeathShakeTimer -= deltaTime;

					// PostWait requires both the KO shake timer to run out and the slide's bounce
					// to finish, and only the authority switches.
					if(_bossDeathShakeTimer <= 0 && bounceInterp >= 1.0f && HasAuthority) {
						_bossDeathFSM.ChangeState((byte) BossDeathState.PostWait);
					}
				}
				break;

			case StateStep.Destructor:
				StopShake();
				break;
		}
	}

	/// <summary>
	/// Clears any leftover speed on entering Idle.
	/// </summary>
	protected override void StateIdle(StateStep stateStep, float deltaTime) {
		base.StateIdle(stateStep, deltaTime);

		switch(stateStep) {
			case StateStep.Constructor:
				BodyComponent.Displacement.ResetSpeed();
				break;
		}
	}

	/// <summary>
	/// The loop runs long enough for PoundWaveRepeatCountCurrent loop cycles. BaseStateAttack runs
	/// after this switch for every step, so it sees this state's setup first.
	/// </summary>
	private void StatePoundWave(StateStep stateStep, float deltaTime) {
		switch(stateStep) {
			case StateStep.Constructor:
				CanFriendlyFire = true;
				CurrentEnemyAttack = _poundWaveAttack;
				// Custom time override end of this state
				_attackLoopTimer = Animator.GetAnimationDuration(Animator.GetAnimationByName(CurrentEnemyAttack.AnimLoop)) * PoundWaveRepeatCountCurrent;
				SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1.0f);

				_specialFXAnim.CurrentAnimationID = SpecialFXGroundPoundStartAnim.GetAnimID();
				_specialFXAnim.Replay( false );
				break;

			case StateStep.Tick:
				SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1.0f);

				if(_specialFXAnim.Finished) {
					_specialFXAnim.Visible = false;
				}
				break;

			case StateStep.PostTick:
				break;

			case StateStep.Destructor:
				CanFriendlyFire = false;
				SetAnimationSpeed(1.0f);
				_specialFXAnim.Visible = false;
				break;
		}

		BaseStateAttack(stateStep, deltaTime);
	}

	/// <summary>
	/// The authority records the start point and zeroes the timer. The slide is a pure function of
	/// _localTimer, so remote peers rebuild it from the replicated fields.
	/// </summary>
	private void StateMoveToAttackPosition(StateStep stateStep, float deltaTime) {
		switch(stateStep) {
			case StateStep.Constructor:
				if(HasAuthority) {
					_localTimer = 0.0f;
					_moveToAttackSourcePosition = Position;
				}

				// Only play animation if not already set up
				bool isTiaraAttack = _moveToAttackNextState == (byte) StatueState.TiaraLaser;
				bool isTiaraAnimation = !string.IsNullOrEmpty( _tiaraLaserAttack.Anim ) && _tiaraLaserAttack.Anim == Animator.CurrentAnimationName
					|| !string.IsNullOrEmpty( _tiaraLaserAttack.AnimLoop ) && _tiaraLaserAttack.AnimLoop == Animator.CurrentAnimationName
					|| !string.IsNullOrEmpty( _tiaraLaserAttack.AnimRecovery ) && _tiaraLaserAttack.AnimRecovery == Animator.CurrentAnimationName;
				if ( isTiaraAttack ) {
					if ( !isTiaraAnimation ) {
						PlayAnimation(TiaraLaserStartAnim.ID);
					}
				}
				else if(Animator.CurrentAnimationID != IdleAnim.GetAnimID()) {
					PlayAnimation(GetIdleAnim());
				}
				break;

			case StateStep.Tick:
				_localTimer += deltaTime;
				// The movement distance of the slide offset is from a fixed point called the "origin" that is
				// our base X Position. The offset goes a bit to the left without touching the play field and then back to its destination.
				// It's not the most elegant and arcade-y solution, but it works with how if the player decides to screw around outside
				// of camera bounds, which would throw off all the positions and offsets. If the player does move away from the "anchor", the
				// boss will just slide straight there after its done using its current behavior.
				Vector3 attackDir		= ( _attackPosition - _moveToAttackSourcePosition ).NormalizedOrZero();
				Vector3 attackSrc		= _moveToAttackSourcePosition + TIARA_SLIDE_ANTIC_OFFSET_LENGTH * attackDir;
				Vector3 attackTarget	= _attackPosition + TIARA_SLIDE_BOUNCE_OFFSET_LENGTH * attackDir;
				float anticT			= Sine.EaseInOut( ParisMath.Clamp( _localTimer / TiaraSlideAnticDuration, 0.0f, 1.0f ) );
				float slideInterp		= Sine.EaseInOut( ParisMath.Clamp( ( _localTimer - TiaraSlideAnticDuration ) / TiaraPreSlideDuration, 0.0f, 1.0f ) );
				float bounceInterp		= Sine.EaseInOut( ParisMath.Clamp( ( _localTimer - TiaraSlideAnticDuration - TiaraPreSlideDuration ) / TiaraSlideBounceDuration, 0.0f, 1.0f ) );

				Position				= ParisMath.Lerp( attackSrc, attackTarget, slideInterp ) - TIARA_SLIDE_ANTIC_OFFSET_LENGTH * attackDir * ( 1.0f - anticT ) - TIARA_SLIDE_BOUNCE_OFFSET_LENGTH * attackDir * bounceInterp;
				if(bounceInterp >= 1.0f && HasAuthority) {
					_fsm.ChangeState(_moveToAttackNextState);
				}
				break;

			// Snaps exactly to the target unless KO interrupts the move, in which case the death
			// slide takes over from the current spot.
			case StateStep.Destructor:
				if(_fsm.NextState != (byte)EnemyState.KO) {
					Position = _attackPosition;
				}
				break;
		}
	}

	/// <summary>
	/// The laser lasts one loop of its attack animation; the laser projectile itself is spawned
	/// from Tick when the antic FX finishes.
	/// </summary>
	private void StateTiaraLaser(StateStep stateStep, float deltaTime) {
		switch(stateStep) {
			case StateStep.Constructor:
				CanFriendlyFire = true;
				CurrentEnemyAttack = _tiaraLaserAttack;
				_attackLoopTimer = Animator.GetAnimationDuration(Animator.GetAnimationByName(CurrentEnemyAttack.AnimLoop));
				break;

			case StateStep.Tick:
				if(_specialFXAnim.Visible && _specialFXAnim.Finished) {
					_specialFXAnim.Visible = false;
				}

				break;

			case StateStep.PostTick:

				break;

			case StateStep.Destructor:

				CanFriendlyFire = false;
				_specialFXAnim.Visible = false;
				break;
		}

		BaseStateAttack(stateStep, deltaTime);
	}

	/// <summary>
	/// The authority snaps to the last attack spot. If a tiara animation is still up, its end
	/// animation plays, and idle follows once that finishes.
	/// </summary>
	private void StateReturnFromAttackPosition(StateStep stateStep, float deltaTime) {
		switch(stateStep) {
			case StateStep.Constructor:
				if(HasAuthority) {
					_localTimer = 0.0f;
					Position = _attackPosition;
				}

				if (!string.IsNullOrEmpty(_tiaraLaserAttack.Anim) && _tiaraLaserAttack.Anim == Animator.CurrentAnimationName
					|| !string.IsNullOrEmpty(_tiaraLaserAttack.AnimLoop) && _tiaraLaserAttack.AnimLoop == Animator.CurrentAnimationName
					|| !string.IsNullOrEmpty(_tiaraLaserAttack.AnimRecovery) && _tiaraLaserAttack.AnimRecovery == Animator.CurrentAnimationName) {
					PlayAnimation(TiaraLaserEndAnim.ID);
				}
				SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1.0f);
				break;


			case StateStep.Tick:
				if(Animator.Finished && Animator.CurrentAnimationID != IdleAnim.GetAnimID()) {
					PlayAnimation(IdleAnim.ID);
				}
				_localTimer += deltaTime;

				// Again, see StateMoveToAttackPosition for details on movement speed and the anchor stuff
				Vector3 attackDir		= ( AttackOriginPosition - _attackPosition ).NormalizedOrZero();
				Vector3 attackSrc		= _attackPosition + TIARA_SLIDE_BOUNCE_OFFSET_LENGTH * attackDir;
				Vector3 attackTarget	= AttackOriginPosition + TIARA_SLIDE_ANTIC_OFFSET_LENGTH * attackDir;
				float anticT			= Sine.EaseInOut( ParisMath.Clamp( _localTimer / TiaraSlideAnticDuration, 0.0f, 1.0f ) );
				float slideInterp		= Sine.EaseInOut( ParisMath.Clamp( ( _localTimer - TiaraSlideAnticDuration ) / TiaraPostSlideDuration, 0.0f, 1.0f ) );
				float bounceInterp		= Sine.EaseInOut( ParisMath.Clamp( ( _localTimer - TiaraSlideAnticDuration - TiaraPostSlideDuration ) / TiaraSlideBounceDuration, 0.0f, 1.0f ) );

				Position				= ParisMath.Lerp( attackSrc, attackTarget, slideInterp ) - TIARA_SLIDE_ANTIC_OFFSET_LENGTH * attackDir * ( 1.0f - anticT ) - TIARA_SLIDE_BOUNCE_OFFSET_LENGTH * attackDir * bounceInterp;
				if(bounceInterp >= 1.0f && HasAuthority) {
					_fsm.ChangeState((byte)EnemyState.Idle);
				}
				break;

			case StateStep.Destructor:
				if(_fsm.NextState != (byte)EnemyState.KO) {
					Position = AttackOriginPosition;
				}
				SetAnimationSpeed(1.0f);

				break;
		}
	}

	/// <summary>
	/// Mara palms runs MaraPalmsRepeatCountCurrent loop cycles; projectiles come from the arms'
	/// Shoot messages.
	/// </summary>
	private void StateMaraPalms(StateStep stateStep, float deltaTime) {
		switch(stateStep) {
			case StateStep.Constructor:
				CurrentEnemyAttack = _maraPalmsAttack;
				// Custom time override end of this state
				_attackLoopTimer = Animator.GetAnimationDuration(Animator.GetAnimationByName(CurrentEnemyAttack.AnimLoop)) * MaraPalmsRepeatCountCurrent;
				SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1.0f);
				break;

			case StateStep.Tick:
				SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1.0f);
				break;

			case StateStep.Destructor:
				SetAnimationSpeed(1.0f);
				break;
		}

		BaseStateAttack(stateStep, deltaTime);
	}

	/// <summary>
	/// The scream starts off screen: after the 0.6 s delay the boss shifts left, slides right by
	/// one screen width, then slides back in to the random scream spot.
	/// </summary>
	private void StatePreBallisticScream( StateStep stateStep, float deltaTime ) {
		switch ( stateStep ) {
			case StateStep.Constructor:
				PlayAnimation( BallisticScreamMoveOutAnim.ID );

				if ( HasAuthority ) {
					_moveToAttackSourcePosition = Position;
					_attackPosition = AttackOriginPosition + BallisticScreamOffset + Vector3.UnitY * BallisticScreamRandomOffset.GetRandomInt();
					_localTimer = -BallisticSlideOutDelay;
				}
				break;

			case StateStep.Tick:
				_localTimer += deltaTime;

				// Slide out screen
				Vector3 src				= _moveToAttackSourcePosition + BALLISTIC_SLIDE_OUT_ANTIC_OFFSET;
				Vector3 target			= src + EngineSettings.Singleton.GameResolution.X * Vector3.UnitX;
				float t					= Sine.EaseInOut( ParisMath.Clamp( _localTimer / BallisticSlideOutAnticDuration, 0.0f, 1.0f ) );
				float slideOutInterp	= Sine.EaseIn( ParisMath.Clamp( ( _localTimer - BallisticSlideOutAnticDuration ) / BallisticSlideOutDuration, 0.0f, 1.0f ) );

				// Once fully off screen, the scream animation is started and paused, so it holds
				// its first frame during the slide-in; StateBallisticScream unpauses it.
				if ( slideOutInterp >= 1.0f ) {
					if ( Animator.CurrentAnimationName != _ballisticScreamAttack.Anim ) {
						PlayAnimation( _ballisticScreamAttack.Anim );
						Paused = true;
					}

					// Slide back in at a slower pace, maybe try easing difference
					Vector3 inSrc			= _attackPosition + BALLISTIC_SLIDE_IN_BRAKE_OFFSET;
					Vector3 inTargetSrc		= inSrc + EngineSettings.Singleton.GameResolution.X * Vector3.UnitX;
					float slideInInterp		= Sine.EaseOut( ParisMath.Clamp( ( _localTimer - BallisticSlideOutDuration )  / BallisticSlideInDuration, 0.0f, 1.0f ) );
					float releasingLoopOffset = Sine.EaseInOut( ParisMath.Clamp( ( _localTimer - BallisticSlideOutDuration - BallisticSlideInDuration ) / BallisticSlideInBrakeDuration, 0.0f, 1.0f ) );
					Position				= ParisMath.Lerp( inTargetSrc, inSrc, slideInInterp ) - BALLISTIC_SLIDE_IN_BRAKE_OFFSET * releasingLoopOffset;

					// The scream begins when the 0.2 s brake ends, which is when _localTimer
					// reaches 2.2 with the default durations.
					if ( releasingLoopOffset >= 1.0f && HasAuthority ) {
						_fsm.ChangeState( (byte) StatueState.BallisticScream );
					}
					break;
				}

				Position = ParisMath.Lerp( src, target, slideOutInterp ) - BALLISTIC_SLIDE_OUT_ANTIC_OFFSET * ( 1.0f - t );
				break;

			case StateStep.Destructor:
				if ( _fsm.NextState != (byte)EnemyState.KO ) {
					Position = _attackPosition;
				}
				break;
		}
	}

	/// <summary>
	/// Kickback shaping: Position = _attackPosition + (12,0,0) * (kick - recovery). The kick rises
	/// over 0.12 s after the Kickback message; the recovery waits BallisticKickbackRecoveryDelay
	/// and also lasts that long.
	/// </summary>
	private void StateBallisticScream(StateStep stateStep, float deltaTime) {
		switch(stateStep) {
			case StateStep.Constructor:
				CanFriendlyFire = true;
				CurrentEnemyAttack = _ballisticScreamAttack;
				Paused = false;
				_attackLoopTimer = BallisticScreamHoldDuration;
				SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1.0f);

				if(HasAuthority) {
					// Kickback stays off until the FX raises its Kickback message, so _localTimer
					// does not advance before then.
					_kickbackActive = false;
					_localTimer = 0.0f;
				}
				break;

			case StateStep.Tick:
				if(_kickbackActive) {
					_localTimer += deltaTime;
				}
				float kickbackInterp		= Sine.EaseInOut(ParisMath.Clamp(_localTimer / BallisticKickbackDuration, 0.0f, 1.0f));
				float kickbackRecoveryInterp= Sine.EaseInOut( ParisMath.Clamp( ( _localTimer - BallisticKickbackDuration - BallisticKickbackRecoveryDelay ) / BallisticKickbackRecoveryDelay, 0.0f, 1.0f ) );
				Position					= _attackPosition + BALLISTIC_KICKBACK_OFFSET * ( kickbackInterp - kickbackRecoveryInterp );
				SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1.0f);

				// FX chain: the body's loop animation starts the scream FX, Start hands over to
				// Loop when finished, the body's recovery animation switches to End, and a
				// finished End hides the FX.
				if (Animator.CurrentAnimationName == CurrentAttack.AnimLoop) {
					if (!_specialFXAnim.Visible) {
						_specialFXAnim.CurrentAnimationID = SpecialFXBallisticScreamStartAnim.GetAnimID();
					}
				}
				else if (Animator.CurrentAnimationName == CurrentAttack.AnimRecovery) {
					_specialFXAnim.CurrentAnimationID = SpecialFXBallisticScreamEndAnim.GetAnimID();
				}

				if(_specialFXAnim.Visible) {
					if(_specialFXAnim.CurrentAnimationID == SpecialFXBallisticScreamStartAnim.GetAnimID() && _specialFXAnim.Finished) {
						_specialFXAnim.CurrentAnimationID = SpecialFXBallisticScreamLoopAnim.GetAnimID();
					}
					else if(_specialFXAnim.CurrentAnimationID == SpecialFXBallisticScreamEndAnim.GetAnimID() && _specialFXAnim.Finished) {
						_specialFXAnim.Visible = false;
					}
				}
				break;

			case StateStep.Destructor:
				CanFriendlyFire = false;
				SetAnimationSpeed(1.0f);
				_specialFXAnim.Visible = false;
				break;
		}

		BaseStateAttack(stateStep, deltaTime);
	}

	/// <summary>
	/// Holds until the shutdown animation finishes; meanwhile Tick moves the antenna from ShutDown
	/// to Sleep.
	/// </summary>
	private void StatePreSleepMode( StateStep stateStep, float deltaTime ) {
		switch ( stateStep ) {
			case StateStep.Constructor:
				PlayAnimation( BallisticScreamShutDownAnim.ID );
				_antennaAnim.CurrentAnimationID = AntennaShutDownAnim.GetAnimID();
				break;

			case StateStep.Tick:
				if ( Animator.Finished && HasAuthority ) {
					_fsm.ChangeState( (byte) StatueState.SleepMode );
				}
				break;
		}
	}

	/// <summary>
	/// Summon cooldown is zeroed on entry, and the authority stores the current spot as the slide
	/// start. Summons can act through CanUpdateSummons once SleepSummonDelay has passed.
	/// </summary>
	private void StateSleepMode( StateStep stateStep, float deltaTime ) {
		switch ( stateStep ) {
			case StateStep.Constructor:
				_summonCooldownTimer = 0.0f;
				PlayAnimation( BallisticScreamSleepAnim.ID );

				if ( HasAuthority ) {
					_localTimer = 0.0f;
					_attackPosition = Position;
				}
				break;

			case StateStep.Tick:
				_localTimer += deltaTime;

				Vector3 src				= _attackPosition;
				Vector3 target			= AttackOriginPosition  + SleepModeOffset;
				float slideInInterp		= Sine.EaseOut( ParisMath.Clamp( _localTimer / SLEEP_SLIDE_DURATION, 0.0f, 1.0f ) );
				Position				= ParisMath.Lerp( src, target, slideInInterp );

				// Both conditions use the same timer from entry. With the 1.5 s slide shorter than
				// both defaults, the exit comes at 8 s normally and at 4 s when enraged.
				if(slideInInterp >= 1.0f && _localTimer >= SleepModeDurationCurrent && HasAuthority) {
					_fsm.ChangeState( (byte) StatueState.PostSleepMode );
				}

				break;

			case StateStep.Destructor:
				if ( _fsm.NextState != (byte)EnemyState.KO ) {
					Position = AttackOriginPosition + SleepModeOffset;
				}
				break;
		}
	}

	/// <summary>
	/// Plays the start-over animation at the sleep spot. Only after it finishes does the boss
	/// repeat the ballistic slide-out and slide back in, this time ending at AttackOriginPosition
	/// before returning to Idle.
	/// </summary>
	private void StatePostSleepMode( StateStep stateStep, float deltaTime ) {
		switch ( stateStep ) {
			case StateStep.Constructor:
				PlayAnimation( BallisticScreamStartOverAnim.ID );
				_antennaAnim.CurrentAnimationID = AntennaStartOverAnim.GetAnimID();

				if ( HasAuthority ) {
					_localTimer = -BallisticSlideOutDelay;
					_slideTransitionActive = false;
					Position = AttackOriginPosition + SleepModeOffset;
				}
				break;

			case StateStep.Tick:
				// Wait for the anim
				if(Animator.Finished) {
					_slideTransitionActive = true;
					_replicateSlideMovementData = HasAuthority;
				}

				if(_slideTransitionActive) {
					_localTimer += deltaTime;

					// Slide out screen
					Vector3 src				= AttackOriginPosition + SleepModeOffset + BALLISTIC_SLIDE_OUT_ANTIC_OFFSET;
					Vector3 target			= src + EngineSettings.Singleton.GameResolution.X * Vector3.UnitX;
					float t					= Sine.EaseInOut( ParisMath.Clamp( _localTimer / BallisticSlideOutAnticDuration, 0.0f, 1.0f ) );
					float slideOutInterp	= Sine.EaseIn( ParisMath.Clamp( ( _localTimer - BallisticSlideOutAnticDuration ) / BallisticSlideOutDuration, 0.0f, 1.0f ) );

					if ( slideOutInterp >= 1.0f ) {
						if(Animator.CurrentAnimationID != IdleAnim.GetAnimID()) {
							PlayAnimation( IdleAnim.ID );
						}

						// Slide back in at a slower pace, maybe try easing difference
						Vector3 inSrc			= AttackOriginPosition + BALLISTIC_SLIDE_IN_BRAKE_OFFSET;
						Vector3 inTargetSrc		= inSrc + EngineSettings.Singleton.GameResolution.X * Vector3.UnitX;
						float slideInInterp		= Sine.EaseOut( ParisMath.Clamp( ( _localTimer - BallisticSlideOutDuration )  / BallisticSlideInDuration, 0.0f, 1.0f ) );
						float releasingLoopOffset = Sine.EaseInOut( ParisMath.Clamp( ( _localTimer - BallisticSlideOutDuration - BallisticSlideInDuration ) / BallisticSlideInBrakeDuration, 0.0f, 1.0f ) );
						Position				= ParisMath.Lerp( inTargetSrc, inSrc, slideInInterp ) - BALLISTIC_SLIDE_IN_BRAKE_OFFSET * releasingLoopOffset;

						if ( releasingLoopOffset >= 1.0f && HasAuthority ) {
							_fsm.ChangeState( (byte)EnemyState.Idle );
						}
					}
					else {
						Position = ParisMath.Lerp( src, target, slideOutInterp ) - BALLISTIC_SLIDE_OUT_ANTIC_OFFSET * ( 1.0f - t );
					}

					break;
				}

				break;

			case StateStep.Destructor:
				if ( _fsm.NextState != (byte)EnemyState.KO ) {
					Position = AttackOriginPosition;
				}
				break;
		}
	}
}
