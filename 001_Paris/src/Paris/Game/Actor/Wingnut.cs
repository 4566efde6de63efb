/*
 * Runs a flying boss that roams on a figure-eight path above the arena and picks between a
 * standard attack (fetched as WingnutTornadoAttack), a multi-pass dive attack and a missile volley
 * attack. AddStates adds its own states to the base boss state machines. On the authoritative
 * peer, StartAction leads either through DiveStart, DiveWait, DiveAttack (repeated per pass),
 * DiveReturn and back to Roaming, or through MissileAttack and back to Roaming. Random choices
 * (dive direction, dive target, missile waves) are made only under HasAuthority. They travel once
 * through one-shot flags in WritePacketInternal, and peers replay them by reading the packet and
 * changing state. One shared AnimatedObject2d plays the dive trails, the missile volley effects
 * and the KO smoke, and it is ticked, rendered and added to the visibility zone only while
 * visible.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.Types;
using Paris.Game.System;
using Paris.System;
using Paris.System.FSM;
using Paris.System.Input;
using Paris.System.Utilities;
using Range = CalteRia.Types.Range;

namespace Paris.Game.Actor;

/// <summary>
/// Reset turns off tile, boundary, enemy and playfield collisions on the body, so the orbit, the
/// rise out of view and the dives can pass anywhere, including far outside the camera.
/// </summary>
public class Wingnut : BossHenchman
{
    // Spawn distance in front of camera.
    private const          float DIVE_ATTACK_SPAWN_DISTANCE    = 480.0f;
    private const          float DIVE_END_STOPTHRESHOLD        = 5.0f;
    /// <summary>
    /// Compared squared in StateRoaming: while the boss is more than 5 units from its orbit point
    /// it steps toward that point, and inside this radius it locks onto the orbit through
    /// UpdateOrbit.
    /// </summary>
    private const          float ROAM_STOPTHRESHOLD            = 5.0f;
    // Offscreen position when not diving.
    private const          float DIVE_ATTACK_OFFSCREEN_POSITION = 300;
    // Property categories.
    protected const string       CATEGORY_CLASS_BOSS_DIVE_ATTACK    = "Class - Boss - Dive Attack";
    protected const string       CATEGORY_CLASS_BOSS_MISSILE_ATTACK = "Class - Boss - Missile Attack";
    protected const string       CATEGORY_INSTANCE_BOSS_MISSILE_ATTACK = "Instance - Boss - Missile Attack";
    // Missile constants.
    private const          int           MISSILE_SPACING            = 24;
    /// <summary>
    /// Sliding windows for GenerateMissileWave: a count seen in the last 3 waves and a pattern seen
    /// in the last 8 are redrawn. The oldest entry is dropped once a list exceeds its size, and the
    /// histories carry across attacks until Reset clears them.
    /// </summary>
    private const          int           MISSILE_COUNT_HISTORY_SIZE = 3;
    private const          int           MISSILE_PATTERN_HISTORY_SIZE = 8;
    // Missile patterns, organized by missile count.
    private static readonly uint[][] PATTERNS_BY_MISSILE_COUNTS = new uint[][]
        {
            new uint[] { 0b1 },
            new uint[] { 0b0011, 0b0101 },
            new uint[] { 0b0111, 0b10101, 0b01011, 0b01101 },
            new uint[] { 0b01111, 0b101101, 0b011011, 0b0110011, 0b1010101, 0b011101, 0b010111 },
            new uint[] { 0b011111, 0b1101011, 0b1011101, 0b100111001, 0b101010101, 0b10100100101 },
            new uint[] { 0b0111111, 0b011011011, 0b01110111, 0b110110111, 0b11001100111, 0b10101010101, 0b1001010101001 },
            new uint[] { 0b1111111, 0b0110111011, 0b0111010111, 0b0011011111, 0b0011111011 },
            new uint[] { 0b110011111, 0b111100111, 0b111001111, 0b111110011, 0b11111100, 0b1111111 },
            new uint[] { 0b1111100111, 0b1110011111, 0b1111111100, 0b1111110011, 0b1100111111, 0b1111001111 },
            new uint[] { 0b11111001111, 0b10011111111, 0b11111111001, 0b11100111111 },
        };

    /// <summary>
    /// Rate at which _orbitTimer advances per second. GetOrbitPositionAtTime completes one
    /// figure-eight every 2π of timer, so 1.5 gives about 4.2 seconds per loop.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_ROAM)]
    [Description("")]
    public float OrbitSpeed { get; set; } = 1.5f;

    /// <summary>
    /// Added to the pacing-area center before the figure-eight is traced, which shifts the whole
    /// orbit without changing its size.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_ROAM)]
    [Description("")]
    public Vector2 OrbitOffset { get; set; } = Vector2.Zero;

    /// <summary>
    /// Angular rate of the vertical bob in UpdateHoverHeight; at 3.0 one full bob takes about 2.1
    /// seconds (2π / 3).
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_ROAM)]
    [Description("")]
    public float HoverSpeed { get; set; } = 3.0f;

    /// <summary>
    /// Scales the bob: the sine is mapped through (2·sin − 1), so the target Z swings from three
    /// times this value below _roamBaseHeight to once this value above it.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_ROAM)]
    [Description("")]
    public float HoverIntensity { get; set; } = 5.0f;

    /// <summary>
    /// DiveStartSpeed and DiveStartAccel are the +Z speed cap and acceleration used to rise out of
    /// view in DiveStart, and they are set again in DiveWait.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_DIVE_ATTACK)]
    [Description("")]
    public float DiveStartSpeed { get; set; } = 250.0f;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_DIVE_ATTACK)]
    [Description("")]
    public float DiveStartAccel { get; set; } = 1200.0f;

    /// <summary>
    /// Constant dive velocity magnitude. Acceleration is zeroed during a pass and diagonal
    /// directions are normalized first, so every direction travels at this speed.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_DIVE_ATTACK)]
    [Description("")]
    public float DiveAttackSpeed { get; set; } = 400.0f;

    /// <summary>
    /// Negated as the Z speed cap in DiveReturn and paired with DiveReturnAccel while the boss
    /// comes back from the offscreen height of 300.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_DIVE_ATTACK)]
    [Description("")]
    public float DiveReturnSpeed { get; set; } = 250.0f;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_DIVE_ATTACK)]
    [Description("")]
    public float DiveReturnAccel { get; set; } = 800.0f;

    /// <summary>
    /// Passes per dive attack. DiveAttackCountCurrent picks this value or the enraged count, and
    /// StateDiveAttack compares it with _diveAttackCounter each time the boss leaves view.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_DIVE_ATTACK)]
    [Description("")]
    public int DiveAttackCountNormal { get; set; } = 3;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_DIVE_ATTACK)]
    [Description("")]
    public int DiveAttackCountEnraged { get; set; } = 5;

    /// <summary>
    /// Wait in DiveWait before the first pass; DiveRepeatDelay is the wait between later passes.
    /// Both are multiplied by DiveDelayEnragedFactor when enraged, e.g. 0.5 × 0.7 = 0.35 seconds.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_DIVE_ATTACK)]
    [Description("")]
    public float DiveInitialDelay { get; set; } = 1.0f;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_DIVE_ATTACK)]
    [Description("")]
    public float DiveRepeatDelay { get; set; } = 0.5f;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_DIVE_ATTACK)]
    [Description("")]
    public float DiveDelayEnragedFactor {  get; set; } = 0.7f;

    /// <summary>
    /// Z given to the spawn point of every pass, and to the random aim point when there is no
    /// target.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_DIVE_ATTACK)]
    [Description("")]
    public float DiveAttackHeightZ {  get; set; }

    /// <summary>
    /// Used only for Up and Down dives: Get3DAttackBoxDepth shifts this range by the boss Y, so the
    /// hit depth follows the vertical travel instead of staying fixed.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_DIVE_ATTACK)]
    [Description("")]
    public Range DiveVerticalAttackDepth { get; set; } = new Range( -32.0f, 32.0f );

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_SOUND)]
    [Description("")]
    public SoundID DiveAttackSoundLoop { get; set; } = new SoundID();

    /// <summary>
    /// X speed cap for flying to MissileAttackPositionX at the start of the missile attack;
    /// MissileAttackBossFlyAccelX is the X part of that state's acceleration.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_DIVE_ATTACK)]
    [Description("")]
    public float MissileAttackBossFlySpeedX { get; set; } = 120.0f;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_DIVE_ATTACK)]
    [Description("")]
    public float MissileAttackBossFlyAccelX { get; set; } = 2000.0f;

    /// <summary>
    /// Y speed cap of the up-and-down drift during the missile attack. Its sign is drawn at random
    /// on entry and flipped at the drift borders.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_DIVE_ATTACK)]
    [Description("")]
    public float MissileAttackBossDriftSpeedY { get; set; } = 30.0f;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_DIVE_ATTACK)]
    [Description("")]
    public float MissileAttackBossDriftAccelY { get; set; } = 1200.0f;

    /// <summary>
    /// Inset from the attack area's top and bottom Y at which the drift reverses. With top 100,
    /// bottom 300 and the default 64, the boss drifts between 164 and 236.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_DIVE_ATTACK)]
    [Description("")]
    public float MissileAttackBossDriftBorderY { get; set; } = 64.0f;

    /// <summary>
    /// Per-instance X where the boss stops to fire. RenderEditor draws it as a vertical line across
    /// the offset pacing area while the object is selected.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE_BOSS_MISSILE_ATTACK)]
    [Description("")]
    public float MissileAttackPositionX { get; set; } = 448.0f;

    /// <summary>
    /// Time spent in the loop animation within 3 units of MissileAttackPositionX before the shoot
    /// animation and the volley FX start.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_MISSILE_ATTACK)]
    [Description("")]
    public float MissileLaunchDelay { get; set; } = 0.3f;

    /// <summary>
    /// Shoot animations that must finish before the body returns to the loop clip; the volley FX
    /// also waits for this count before playing its end clip.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_MISSILE_ATTACK)]
    [Description("")]
    public int MissileLaunchLoopCount { get; set; } = 5;

    /// <summary>
    /// Starting value of _missileWaveTimer. The countdown runs only after launch, so the first wave
    /// spawns this long after launch and the rest follow every MissileAttackRepeatDelay.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_MISSILE_ATTACK)]
    [Description("")]
    public float MissileAttackInitialDelay { get; set; } = 3.0f;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_MISSILE_ATTACK)]
    [Description("")]
    public float MissileAttackRepeatDelay { get; set; } = 0.6f;

    /// <summary>
    /// Waves built up front per missile attack, chosen through MissileAttackWaveCountCurrent.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_MISSILE_ATTACK)]
    [Description("")]
    public int MissileAttackWaveCountNormal { get; set; } = 5;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_MISSILE_ATTACK)]
    [Description("")]
    public int MissileAttackWaveCountEnraged { get; set; } = 8;

    /// <summary>
    /// Vertical shift drawn per wave with GetRandomInt and added to every missile of that wave.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_MISSILE_ATTACK)]
    [Description("")]
    public Range MissileAttackOffsetYRandom { get; set; } = new Range( -32.0f, 32.0f );

    /// <summary>
    /// Minimum gap between a new wave offset and _previousMissileOffsetY. GenerateMissileWave
    /// redraws up to 30 times to keep it, then accepts the last draw.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_MISSILE_ATTACK)]
    [Description("")]
    public float MissileAttackOffsetYScatter { get; set; } = 40.0f;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_MISSILE_ATTACK)]
    [Description("")]
    public float MissileDelayEnragedFactor { get; set; } = 0.7f;

    /// <summary>
    /// Drawn per wave as an integer. The value minus one, clamped to the table bounds, selects the
    /// PATTERNS_BY_MISSILE_COUNTS row, so 4 picks row 3 and anything above 10 uses the last row.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_MISSILE_ATTACK)]
    [Description("")]
    public Range MissileAttackMissileCountPerWave { get; set; } = new Range( 4.0f, 10.0f );

    /// <summary>
    /// Z given to each spawned missile.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_MISSILE_ATTACK)]
    [Description("")]
    public float MissileAttackWaveHeight { get; set; } = 8.0f;

    /// <summary>
    /// Body animations; Init binds each of these IDs to Animator so that GetAnimID resolves against
    /// the boss's own set.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_ANIMATION)]
    [Description("")]
    public AnimationID DiveAnticStartAnim { get; set; } = new AnimationID("Diveantic");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_ANIMATION)]
    [Description("")]
    public AnimationID DiveAnticLoopAnim { get; set; } = new AnimationID("Diveantichold");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_ANIMATION)]
    [Description("")]
    public AnimationID DiveRecoveryAnim { get; set; } = new AnimationID("Diverecovery");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_ANIMATION)]
    [Description("")]
    public AnimationID DiveHorizontalAnim { get; set; } = new AnimationID("Divehorizontal");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_ANIMATION)]
    [Description("")]
    public AnimationID DiveVerticalUpAnim { get; set; } = new AnimationID("Diveverticalup");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_ANIMATION)]
    [Description("")]
    public AnimationID DiveVerticalDownAnim { get; set; } = new AnimationID("Diveverticaldown");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_ANIMATION)]
    [Description("")]
    public AnimationID DiveDiagonalUpAnim { get; set; } = new AnimationID("Divediagonalascending");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_ANIMATION)]
    [Description("")]
    public AnimationID DiveDiagonalDownAnim { get; set; } = new AnimationID("Divediagonaldescending");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_ANIMATION)]
    [Description("")]
    public AnimationID MissileAttackAnticAnim { get; set; } = new AnimationID("Missileattackantic");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_ANIMATION)]
    [Description("")]
    public AnimationID MissileAttackShootAnim { get; set; } = new AnimationID("Missileattackshoot");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_ANIMATION)]
    [Description("")]
    public AnimationID MissileAttackLoopAnim { get; set; } = new AnimationID("Missileattackloop");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_ANIMATION)]
    [Description("")]
    public AnimationID MissileAttackEndAnim { get; set; } = new AnimationID("Missileattackend");

    /// <summary>
    /// Animation set loaded into _specialFXAnim in Init. The SpecialFX IDs below are resolved
    /// against it, not against the body animator.
    /// </summary>
    [AnimationPath]
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_ANIMATION)]
    [Description("")]
    public string SpecialFXAnimationPath { get; set; } = "2d\\Animations\\Bosses\\Wingnut\\Projectiles\\Projectiles";

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_ANIMATION)]
    [Description("")]
    public AnimationID SpecialFXDiveHorizontalAnim { get; set; } = new AnimationID("Trailhorizontal");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_ANIMATION)]
    [Description("")]
    public AnimationID SpecialFXDiveVerticalAnim { get; set; } = new AnimationID("Trailvertical");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_ANIMATION)]
    [Description("")]
    public AnimationID SpecialFXDiveDiagonalAnim { get; set; } = new AnimationID("Traildiagonal");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_ANIMATION)]
    [Description("")]
    public AnimationID SpecialFXMissileVolleyStartAnim { get; set; } = new AnimationID("Misslevolleystart");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_ANIMATION)]
    [Description("")]
    public AnimationID SpecialFXMissileVolleyLoopAnim { get; set; } = new AnimationID("Misslevolleyloop");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_ANIMATION)]
    [Description("")]
    public AnimationID SpecialFXMissileVolleyEndAnim { get; set; } = new AnimationID("Misslevolleyend");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_ANIMATION)]
    [Description("")]
    public AnimationID SpecialFXKOSmokeStartAnim { get; set; } = new AnimationID("Kosmokeintro");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_ANIMATION)]
    [Description("")]
    public AnimationID SpecialFXKOSmokeLoopAnim { get; set; } = new AnimationID("Kosmokeloop");

    /// <summary>
    /// Boss-specific states of _fsm, each registered with a handler in AddStates. These byte values
    /// are what ChangeState, CanNetworkChangeToState and ReadPacketInternal compare against.
    /// </summary>
    enum WingnutState
    {
        DiveStart = 28,
        DiveWait,
        DiveAttack,
        DiveReturn,
        MissileAttack,
    }

    /// <summary>
    /// Action codes passed to StartAction; SelectSpecial stores DiveAttack or MissileAttack in
    /// _specialCurrent.
    /// </summary>
    enum WingnutAction
    {
        DiveAttack = 4,
        MissileAttack,

        /// <summary>
        /// Start and End reuse the numbers of the two actions: Start equals DiveAttack, and End is
        /// one past MissileAttack.
        /// </summary>
        Start = 4,
        End   = 6
    }

    /// <summary>
    /// Shares _bossDeathFSM with the base death states and EnemyState.KO.
    /// </summary>
    enum WingnutDeathState
    {
        /// <summary>
        /// Value passed to _bossDeathFSM.ChangeState once the staggering fall has landed at the
        /// initial Z.
        /// </summary>
        GoingDown = 4
    }

    /// <summary>
    /// Count doubles as the marker for no direction. Both dive fields start at it, and a previous
    /// direction of Count lets the first pass accept any random pick.
    /// </summary>
    enum DiveDirection
    {
        Left,
        Right,
        Up,
        Down,
        UpLeft,
        UpRight,
        DownLeft,
        DownRight,
        Count
    }

    /// <summary>
    /// One precomputed wave: a set bit n in Pattern spawns a missile on row n, and OffsetY shifts
    /// the whole wave vertically.
    /// </summary>
    struct MissileWaveEntry
    {
        public uint  Pattern;
        public float OffsetY;
    }

    /// <summary>Dive attack stats.</summary>
    private EnemyAttackStats                            _diveAttack                     = null;
    /// <summary>Reference to the projectile attack for the missile attack.</summary>
    private ProjectileAttackStats                       _missileAttackProjectileAttack  = null;
    /// <summary>
    /// Phase of the figure-eight. Only UpdateOrbit advances it, and every packet sends it, so peers
    /// place both the orbit and the dive return point at the same phase.
    /// </summary>
    private float                                       _orbitTimer                     = 0.0f;
    /// <summary>
    /// Phase of the vertical bob; advanced only while body displacement is enabled.
    /// </summary>
    private float                                       _hoverTimer                     = 0.0f;
    /// <summary>
    /// Center of the hover bob, captured in Reset from the Z at that moment.
    /// </summary>
    private float                                       _roamBaseHeight                 = 0.0f;
    /// <summary>Dive attack direction.</summary>
    private DiveDirection                               _diveDirection                  = DiveDirection.Count;
    /// <summary>
    /// Direction of the last finished pass, stored by the DiveAttack destructor. The next pass is
    /// drawn to differ from it on both axes.
    /// </summary>
    private DiveDirection                               _divePreviousDirection          = DiveDirection.Count;
    /// <summary>Number of dive attacks the boss has done since starting the attack.</summary>
    private int                                         _diveAttackCounter              = 0;
    /// <summary>
    /// Seconds left in DiveWait before the next pass starts.
    /// </summary>
    private float                                       _diveDelayTimer                 = 0.0f;
    /// <summary>
    /// Set once the boss is fully on screen during a pass, or 3 seconds into it. A pass ends only
    /// when the boss leaves view after this is set, so a pass that begins off screen does not end
    /// at once.
    /// </summary>
    private bool                                        _diveEnteredScreen              = false;
    /// <summary>
    /// One-shot flag: set when the authority picks a pass, written with the direction and target in
    /// the next packet, then cleared.
    /// </summary>
    private bool                                        _replicateDive                  = false;
    /// <summary>
    /// Time accumulated in the missile loop animation near the firing X, compared with
    /// MissileLaunchDelay.
    /// </summary>
    private float                                       _missileLaunchTimer             = 0.0f;
    /// <summary>
    /// Shoot animations finished in the current missile attack.
    /// </summary>
    private int                                         _missileLaunchLoopCounter       = 0;
    /// <summary>
    /// Set when the shoot animation starts; it gates the wave countdown and
    /// ShouldStopMissileAttack.
    /// </summary>
    private bool                                        _missileAttackLaunched          = false;
    /// <summary>
    /// Countdown to the next wave; it starts at MissileAttackInitialDelay and keeps its leftover
    /// when a wave spawns.
    /// </summary>
    private float                                       _missileWaveTimer               = 0;
    /// <summary>
    /// Index of the next entry of _missileWaveEntries to spawn; equal to the list count once all
    /// waves are out.
    /// </summary>
    private int                                         _missileWaveIndex               = 0;

    /// <summary>
    /// Scratch list reused on each pass to collect active, non-KO players for the random target.
    /// </summary>
    private List<Player>                                _tempTargetList                 = new List<Player>();
    /// <summary>References to all missile for the current missile volley.</summary>
    private List<Projectile>                            _missileActiveProjectiles       = new List<Projectile>();
    /// <summary>Bit indexes of the current missile volley.</summary>
    private List<int>                                   _missileBitIndexes              = new List<int>();
    /// <summary>Missile counts that have been used for previous waves, to avoid duplicates.</summary>
    List<int>                                           _previousMissileCounts          = new List<int>();
    /// <summary>Missile patterns that have been used for previous waves, to avoid duplicates.</summary>
    List<uint>                                          _previousMissilePatterns        = new List<uint>();
    /// <summary>Missile offsets on Y that have been used for previous waves, to avoid too much scatter.</summary>
    private float?                                      _previousMissileOffsetY         = null;
    /// <summary>
    /// Waves of the current missile attack, generated on the authority and rebuilt on peers from
    /// packets.
    /// </summary>
    private List< MissileWaveEntry >                    _missileWaveEntries             = new List< MissileWaveEntry >();
    /// <summary>
    /// One-shot flag: set by GenerateMissileWaves, it makes the next packet carry
    /// _missileWaveEntries and is then cleared.
    /// </summary>
    public bool                                         _replicateMissiles              = false;

    /// <summary>Special attack FX animations.</summary>
    private AnimatedObject2d                            _specialFXAnim                  = new AnimatedObject2d();

    /// <summary>
    /// Flying boss that cannot be knocked down; the proximity reaction zone is a 256 by 256 square
    /// centered on the boss.
    /// </summary>
    public Wingnut()
    {
        IsFlying                                            = true;
        CanKnockdown                                        = false;
        ProximityClearDelay                                 = 3.0f;
        ProximityReactionZone                               = new Rectangle(-128, -128, 256, 256);
        ReactionCooldown                                    = 1.0f;
        CanDoSuperSpecialAttackAsGrudgeReaction             = false;
        CanDoSuperSpecialAttackAsPostGrudgeReaction         = true;
    }

    protected override byte KnockdownKOState                { get { return 15; } }
    /// <summary>
    /// The enraged flag picks the pass and wave counts; they are read when a pass ends and when the
    /// waves are generated.
    /// </summary>
    public int DiveAttackCountCurrent { get { return IsEnraged ? DiveAttackCountEnraged : DiveAttackCountNormal; } }
    public int MissileAttackWaveCountCurrent { get { return IsEnraged ? MissileAttackWaveCountEnraged : MissileAttackWaveCountNormal; } }
    public override bool CanDespawnOutsideAutoScroll        { get { return false; } }
    public override bool CanDieInPits                       { get { return false; } }
    /// <summary>
    /// Returns the offscreen height constant, 300; BossDeathStateGoingDown uses it as the Z
    /// acceleration of the final fall.
    /// </summary>
    public override float GravityAcceleration               { get { return DIVE_ATTACK_OFFSCREEN_POSITION; } }
    /// <summary>
    /// Z speed cap for the KO fall in BossDeathStateStaggering and BossDeathStateGoingDown.
    /// </summary>
    public override float GravityMaxSpeed                   { get { return -500.0f; } }
    protected override bool ShouldFaceTargetOnIdle          { get { return false; } }
    public override bool CanAutoScroll                      { get { return false; } }
    public override bool FaceInstigatorOnHit                { get { return false; } }

    /// <summary>
    /// Binds every body animation ID to Animator and every FX ID to _specialFXAnim. The FX set path
    /// is assigned before _specialFXAnim.Init so that Init loads the boss's own effects.
    /// </summary>
    public override void Init()
    {
        base.Init();

        // Animations.
        _specialFXAnim.AnimationSetPath = SpecialFXAnimationPath;
        _specialFXAnim.Init();

        DiveAnticStartAnim.Source                           = Animator;
        DiveAnticLoopAnim.Source                            = Animator;
        DiveRecoveryAnim.Source                             = Animator;
        DiveHorizontalAnim.Source                           = Animator;
        DiveVerticalUpAnim.Source                           = Animator;
        DiveVerticalDownAnim.Source                         = Animator;
        DiveDiagonalUpAnim.Source                           = Animator;
        DiveDiagonalDownAnim.Source                         = Animator;

        MissileAttackAnticAnim.Source                       = Animator;
        MissileAttackShootAnim.Source                       = Animator;
        MissileAttackLoopAnim.Source                        = Animator;
        MissileAttackEndAnim.Source                         = Animator;
        SpecialFXDiveHorizontalAnim.Source                  = _specialFXAnim;
        SpecialFXDiveVerticalAnim.Source                    = _specialFXAnim;
        SpecialFXDiveDiagonalAnim.Source                    = _specialFXAnim;
        SpecialFXMissileVolleyStartAnim.Source              = _specialFXAnim;
        SpecialFXMissileVolleyLoopAnim.Source               = _specialFXAnim;
        SpecialFXMissileVolleyEndAnim.Source                = _specialFXAnim;
        SpecialFXKOSmokeStartAnim.Source                    = _specialFXAnim;
        SpecialFXKOSmokeLoopAnim.Source                     = _specialFXAnim;

        // Attack stats are fetched only outside editor mode; in the editor, _standardAttack,
        // _diveAttack and the missile projectile stats are not loaded here.
        if (!ContextManager.Singleton.EditorMode)
        {
            _standardAttack                                 = (EnemyAttackStats)AttackList.Singleton.GetAttack( "WingnutTornadoAttack" );
            _diveAttack                                     = (EnemyAttackStats)AttackList.Singleton.GetAttack( "WingnutDiveAttack" );
            _missileAttackProjectileAttack                  = (ProjectileAttackStats)AttackList.Singleton.GetAttack( "WingnutMissileAttackProjectile" );
        }
    }

    /// <summary>
    /// Adds the five boss states to _fsm and the GoingDown step to _bossDeathFSM, after the base
    /// states.
    /// </summary>
    protected override void AddStates()
    {
        base.AddStates();

        // Main state machine.
        _fsm.AddState( StateDiveStart );
        _fsm.AddState( StateDiveWait );
        _fsm.AddState( StateDiveAttack );
        _fsm.AddState( StateDiveReturn );
        _fsm.AddState( StateMissileAttack );

        // Bossdeath state machine.
        _bossDeathFSM.AddState( BossDeathStateGoingDown );
    }

    /// <summary>
    /// Returns every dive and missile field to its start value, so a reset during an attack leaves
    /// no pending replication flags, timers, projectile references or histories.
    /// </summary>
    public override void Reset()
    {
        base.Reset();

        // The body ignores tiles, boundaries, other enemies and the playfield, which lets the
        // orbit and the dives cross normal bounds; the guard skips this when there is no body yet.
        if (BodyComponent != null)
        {
            BodyComponent.Displacement.ResetSpeed();
            BodyComponent.CollideWithTiles                  = PlayfieldFlag.NONE;
            BodyComponent.CollisionMask                    &= ~(CollisionFlag.ENEMY | CollisionFlag.PLAYFIELD);
            BodyComponent.CollideWithBoundaryX              = false;
            BodyComponent.CollideWithBoundaryY              = false;
        }
        _orbitTimer                                         = 0;
        _hoverTimer                                         = 0;
        // Hover center is the current Z plus HoverIntensity·π.
        _roamBaseHeight                                     = Position.Z + HoverIntensity * MathHelper.Pi;

        _specialFXAnim.Reset();
        _specialFXAnim.Stop();

        // Dive.
        _diveDirection                                      = DiveDirection.Count;
        _divePreviousDirection                              = DiveDirection.Count;
        _diveAttackCounter                                  = 0;
        _diveDelayTimer                                     = 0;
        _diveEnteredScreen                                  = false;
        _replicateDive                                      = false;
        _tempTargetList.Clear();

        // Missiles.
        _missileLaunchTimer                                 = 0;
        _missileLaunchLoopCounter                           = 0;
        _missileAttackLaunched                              = false;
        _missileActiveProjectiles.Clear();
        _missileWaveTimer                                   = 0;
        _missileWaveIndex                                   = 0;
        _missileBitIndexes.Clear();
        _previousMissileOffsetY                             = null;
        _previousMissileCounts.Clear();
        _previousMissilePatterns.Clear();
        _missileWaveEntries.Clear();
        _replicateMissiles                                  = false;
    }

    /// <summary>
    /// Replaces the base idle start with a plain stop; all roaming motion comes from StateRoaming.
    /// </summary>
    protected override void StartIdleMovement()
    {
        // Stop movement as we are going into idle state.
        BodyComponent.Displacement.ResetSpeed();
    }

    /// <summary>
    /// Empty override, so the base reaction to leaving the scene never runs for this boss.
    /// </summary>
    public override void OnMovedOutsideScene()
    {
    }

    /// <summary>
    /// Figure-eight curve from a phase t, with m = 2/(3 − cos 2t). At t = 0, m = 1 and the point is
    /// (cx, cy + H/2). At t = π/2, m = 0.5 and the point is the center, where the loops cross. At t
    /// = π/4, m = 2/3 and the point is (cx + W/3, cy + 0.236·H).
    /// </summary>
    private Vector2 GetOrbitPositionAtTime( double orbitTimer )
    {
        Vector2 position = Vector2.Zero;
        // Using a figure eight pattern.
        Vector2 zoneCenter = ParisMath.OffsetExt( RoamPacingArea, AttackPositionCenter ).Center.ToVector2();
        zoneCenter += OrbitOffset;
        // m runs from 0.5 to 1, so the curve narrows toward the crossing point and widens at the
        // extremes of Y.
        float orbitSpeedMod = 2.0f / (3.0f - (float)Math.Cos( 2 * orbitTimer ));
        // X uses sin(2t) and Y uses cos(t), so X swings twice for each Y cycle; that ratio is what
        // draws two loops.
        position.X = orbitSpeedMod * (float)Math.Sin( 2.0f * orbitTimer ) / 2.0f * RoamPacingArea.Width + zoneCenter.X;
        position.Y = orbitSpeedMod * (float)Math.Cos( orbitTimer ) * (RoamPacingArea.Height / 2.0f) + zoneCenter.Y;
        return position;
    }

    /// <summary>
    /// Advances the phase and sets a velocity that, over one tick, moves the boss exactly onto the
    /// new orbit point. The Z target of 0 here is replaced right after by UpdateHoverHeight in
    /// StateRoaming, unless displacement is disabled.
    /// </summary>
    private void UpdateOrbit( float deltaTime )
    {
        _orbitTimer += deltaTime * OrbitSpeed;
        // Figure eight orbit position.
        Vector2 orbitPosition = GetOrbitPositionAtTime(_orbitTimer);

        // Calculate speed and acceleration.
        Vector3 targetPosition = new Vector3( orbitPosition, 0 );
        Vector3 displacement = targetPosition - Position;
        BodyComponent.Displacement.MaxSpeed = Vector3.Zero;
        // A deltaTime of 0 would divide by zero, so speed and acceleration are zeroed for that
        // tick.
        BodyComponent.Displacement.Speed = deltaTime > 0 ? displacement / deltaTime : Vector3.Zero;
        BodyComponent.Displacement.Acceleration = deltaTime > 0 ? ParisMath.Abs( displacement ) / deltaTime : Vector3.Zero;
    }

    /// <summary>
    /// Writes only the Z parts of MaxSpeed, Speed and Acceleration, keeping the X and Y set by the
    /// orbit or the missile drift. It returns without advancing the timer while displacement is
    /// disabled.
    /// </summary>
    private void UpdateHoverHeight( float deltaTime )
    {
        if (!BodyComponent.Displacement.Enabled)
        {
            return;
        }
        _hoverTimer += deltaTime;
        float currentZ = Position.Z;
        // With HoverIntensity 5: sin = 1 gives base + 5, sin = 0 gives base − 5 and sin = −1 gives
        // base − 15.
        float targetZ = _roamBaseHeight + (((float)Math.Sin( _hoverTimer * HoverSpeed ) * 2) - 1) * HoverIntensity;
        float displacement = targetZ - currentZ;
        BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.MaxSpeed.WithZ( 0 );
        BodyComponent.Displacement.Speed = BodyComponent.Displacement.Speed.WithZ( deltaTime > 0 ? displacement / deltaTime : 0 );
        BodyComponent.Displacement.Acceleration = BodyComponent.Displacement.Acceleration.WithZ( deltaTime > 0 ? Math.Abs( displacement ) / deltaTime : 0 );
    }

    /// <summary>
    /// Builds one wave in three redraw loops: a missile count, a pattern from that count's row, and
    /// a vertical offset. Each loop is capped at 30 tries, so the result can repeat history when
    /// the ranges are too narrow.
    /// </summary>
    private MissileWaveEntry GenerateMissileWave()
    {
        int tries;

        // Choose a missile pattern using the number of missiles as a basis, while avoiding too many duplicates.
        // This should avoid situations like a succession of 4 waves of single missiles, etc..
        int missileCount = 0;
        // Redraws while the count appears in the last three waves; after 30 tries the last draw
        // stands.
        tries = 30;
        do
        {
            missileCount = MissileAttackMissileCountPerWave.GetRandomInt();
            tries--;
        }
        while ( _previousMissileCounts.Contains( missileCount ) && tries > 0 );
        // Count 3 selects row 2. The clamp keeps a range outside 1..10 from indexing past either
        // end of the table.
        uint[] patterns = PATTERNS_BY_MISSILE_COUNTS[ ParisMath.Clamp( missileCount - 1, 0, PATTERNS_BY_MISSILE_COUNTS.Length - 1 ) ];
        // Find the actual pattern.
        uint pattern = 0;
        tries = 30;
        do
        {
            // Same redraw rule against the last eight patterns, again capped at 30 tries.
            pattern = patterns[ ParisMath.GetRandom( 0, patterns.Length - 1 ) ];
            tries--;
        }
        while ( _previousMissilePatterns.Contains( pattern ) && tries > 0 );

        // Choose a vertical offset, while avoiding too much lateral scatter.
        float offsetY = 0;
        tries = 30;
        do
        {
            // Redraws while the new offset is closer than MissileAttackOffsetYScatter to
            // _previousMissileOffsetY; when that field is null, the first draw stands.
            offsetY = MissileAttackOffsetYRandom.GetRandomInt();
            tries--;
        }
        while ( _previousMissileOffsetY != null && (Math.Abs( offsetY - (float)_previousMissileOffsetY ) < MissileAttackOffsetYScatter && tries > 0) );

        // Histories are updated after all draws, so a wave is compared only with earlier waves. A
        // fourth count pushes out the oldest one.
        _previousMissileCounts.Add( missileCount );
        if (_previousMissileCounts.Count > MISSILE_COUNT_HISTORY_SIZE)
        {
            _previousMissileCounts.RemoveAt( 0 );
        }

        _previousMissilePatterns.Add( pattern );
        if ( _previousMissilePatterns.Count > MISSILE_PATTERN_HISTORY_SIZE )
        {
            _previousMissilePatterns.RemoveAt( 0 );
        }

        MissileWaveEntry newEntry = new MissileWaveEntry
        {
            Pattern = pattern,
            OffsetY = offsetY
        };
        return newEntry;
    }

    /// <summary>
    /// Builds the whole attack's waves up front and flags them for replication, so every peer
    /// spawns the same waves from the same entries.
    /// </summary>
    private void GenerateMissileWaves()
    {
        _missileWaveEntries.Clear();

        for ( int i = 0; i < MissileAttackWaveCountCurrent; i++ )
        {
            _missileWaveEntries.Add( GenerateMissileWave() );
        }
        _replicateMissiles = true;
    }

    /// <summary>
    /// Fills _missileBitIndexes with the positions of set bits, lowest first: 0b1011 gives 0, 1 and
    /// 3. A zero pattern runs the loop once and leaves the list empty.
    /// </summary>
    private void ExtractMissileBitIndexes( uint pattern )
    {
        int index = 0;
        uint copyPattern = pattern;
        _missileBitIndexes.Clear();
        do
        {
            if ((copyPattern & 0b1) == 0b1)
            {
                _missileBitIndexes.Add( index );
            }
            index++;
            copyPattern >>= 1;
        }
        while ( copyPattern != 0 );
    }

    /// <summary>
    /// Spawns one missile per set bit of the pattern, lined up in rows at the right edge of the
    /// camera, and records each one for ShouldStopMissileAttack.
    /// </summary>
    private void SpawnMissileWave( MissileWaveEntry entry )
    {
        uint pattern = entry.Pattern;
        float offsetY = entry.OffsetY;

        ExtractMissileBitIndexes( pattern );

        float attackReachHeight = Math.Abs( AttackPositionBottomRight.Y - AttackPositionTopRight.Y );
        float spawnX = Scene2d.Active.CurrentCamera.GetScreenZone().Right;
        // Start row = middle of the attack area minus half the missile count times 24. Bit n then
        // lands n·24 below it; for bits 0 and 2 the missiles sit 24 above and 24 below the middle.
        float spawnCenterY = AttackPositionTopRight.Y + attackReachHeight / 2f - ( _missileBitIndexes.Count / 2f ) * MISSILE_SPACING;
        for ( int i = 0; i < _missileBitIndexes.Count; i++ )
        {
            int   bitIndex  = _missileBitIndexes[i];
            // X stagger uses integer halving: with 3 missiles, i = 0, 1, 2 get +3, 0 and +3, so
            // the middle missile leads. With 2 missiles they get +3 and 0.
            Vector3 spawnPosition = new Vector3( spawnX + Math.Abs( i - _missileBitIndexes.Count / 2 ) * 3, spawnCenterY + bitIndex * MISSILE_SPACING, MissileAttackWaveHeight );
            _missileActiveProjectiles.Add( Projectile.Spawn( this, _missileAttackProjectileAttack, spawnPosition + Vector3.UnitY * offsetY, Vector3.Left ) );
        }
    }

    /// <summary>
    /// Returns true only once the volley has launched, every wave has spawned and none of the
    /// recorded projectiles is visible on screen; null entries are skipped.
    /// </summary>
    private bool ShouldStopMissileAttack()
    {
        if ( !_missileAttackLaunched || _missileWaveIndex < _missileWaveEntries.Count )
        {
            return false;
        }

        foreach ( Projectile projectile in _missileActiveProjectiles )
        {
            if ( projectile != null && projectile.IsVisibleOnScreen )
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Position of the animator's FXAnchor point; the success result of TryGetAnchorPointByName is
    /// not checked.
    /// </summary>
    private Vector2 GetDiveFXPosition()
    {
        Vector2 socket;
        Animator.TryGetAnchorPointByName( "FXAnchor", out socket, true );
        return socket;
    }

    /// <summary>Gets the global offset for the specified direction.</summary>
    private Vector2 GetDiveAttackDirectionVector( DiveDirection direction )
    {
        switch ( direction )
        {
            case DiveDirection.Left:      return new Vector2( -1.0f, 0.0f );
            case DiveDirection.Right:     return new Vector2( 1.0f, 0.0f );
            case DiveDirection.Up:        return new Vector2( 0.0f, -1.0f );
            case DiveDirection.Down:      return new Vector2( 0.0f, 1.0f );
            case DiveDirection.UpLeft:    return new Vector2( -1.0f, -1.0f );
            case DiveDirection.UpRight:   return new Vector2( 1.0f, -1.0f );
            case DiveDirection.DownLeft:  return new Vector2( -1.0f, 1.0f );
            case DiveDirection.DownRight: return new Vector2( 1.0f, 1.0f );
        }
        // Count and any other value fall back to Left, so a vector is always returned; callers
        // that normalize it get a unit vector even for diagonals of length √2.
        return new Vector2( -1.0f, 0.0f );
    }

    /// <summary>Gets the relevant animation for the specified direction.</summary>
    private AnimationID GetDiveAttackAnimation( DiveDirection direction )
    {
        switch ( direction )
        {
            case DiveDirection.Left:      return DiveHorizontalAnim;
            case DiveDirection.Right:     return DiveHorizontalAnim;
            case DiveDirection.Up:        return DiveVerticalUpAnim;
            case DiveDirection.Down:      return DiveVerticalDownAnim;
            case DiveDirection.UpLeft:    return DiveDiagonalUpAnim;
            case DiveDirection.UpRight:   return DiveDiagonalUpAnim;
            case DiveDirection.DownLeft:  return DiveDiagonalDownAnim;
            case DiveDirection.DownRight: return DiveDiagonalDownAnim;
        }
        // Count or other values return null, and callers read .ID or GetAnimID from the result, so
        // _diveDirection must hold a real direction when they run.
        return null;
    }

    /// <summary>Gets the relevant FX animation for the specified direction.</summary>
    private AnimationID GetDiveFXAnimation( DiveDirection direction )
    {
        switch ( direction )
        {
            case DiveDirection.Left:      return SpecialFXDiveHorizontalAnim;
            case DiveDirection.Right:     return SpecialFXDiveHorizontalAnim;
            case DiveDirection.Up:        return SpecialFXDiveVerticalAnim;
            case DiveDirection.Down:      return SpecialFXDiveVerticalAnim;
            case DiveDirection.UpLeft:    return SpecialFXDiveDiagonalAnim;
            case DiveDirection.UpRight:   return SpecialFXDiveDiagonalAnim;
            case DiveDirection.DownLeft:  return SpecialFXDiveDiagonalAnim;
            case DiveDirection.DownRight: return SpecialFXDiveDiagonalAnim;
        }
        return null;
    }

    #region Overrides / Events - Updating

    /// <summary>
    /// For the dive attack the whole pass plays the direction's loop clip, with no start or
    /// recovery clip; every other attack uses the base choices.
    /// </summary>
    public override void GetAttackAnimations( AttackStats attack, out string attackAnim, out string attackAnimLoop, out string attackAnimRecovery )
    {
        if ( attack == _diveAttack )
        {
            attackAnim                                      = "";
            attackAnimLoop                                  = GetDiveAttackAnimation( _diveDirection ).ID;
            attackAnimRecovery                              = "";
            return;
        }
        base.GetAttackAnimations( attack, out attackAnim, out attackAnimLoop, out attackAnimRecovery );
    }

    /// <summary>
    ///     Gets the 3D depth limits for the current attack box at index index.
    ///     Useful if the attack box depth should not be static while the box currently is.
    /// </summary>
    /// <param name="index">Index of the attack box.</param>
    public override Range Get3DAttackBoxDepth( int index )
    {
        // Only Up and Down passes replace the depth: the boss then travels along Y, so the
        // configured range is shifted by the current Y on each query.
        if ( CurrentAttack == _diveAttack )
        {
            // Vertical movement is 3D.
            if (_diveDirection == DiveDirection.Up || _diveDirection == DiveDirection.Down)
            {
                return DiveVerticalAttackDepth.Offset( Position.Y );
            }
        }
        return base.Get3DAttackBoxDepth( index );
    }

    /// <summary>
    /// The FX object is ticked only while visible, after the base tick.
    /// </summary>
    public override void Tick( float deltaTime )
    {
        base.Tick(deltaTime);

        if (_specialFXAnim.Visible)
        {
            _specialFXAnim.Tick( deltaTime );
        }
    }

    #endregion
    #region Overrides / Events - Selection

    /// <summary>
    /// Base attack selection runs only when CanDoBehavior allows it.
    /// </summary>
    protected override void SelectAttack()
    {
        if ( !CanDoBehavior() )
        {
            return;
        }

        base.SelectAttack();
    }

    /// <summary>
    /// Picks between the two boss actions, weighted by the blast and charge weights. With blast 3
    /// and charge 1 the threshold is 0.75, so a roll below 0.75 gives DiveAttack and anything else
    /// gives MissileAttack. Max(total, 1) avoids dividing by zero when both weights are 0.
    /// </summary>
    protected override void SelectSpecial()
    {
        // Occasionally replace special attack with Dive Attack.
        double rnd = ParisMath.GetRandom();
        int totalWeight = SpecialBlastRandomWeight + SpecialChargeRandomWeight;
        float diveThreashold = (float)SpecialBlastRandomWeight / Math.Max( totalWeight, 1 );
        _specialCurrent                                     = rnd < diveThreashold ? (byte)WingnutAction.DiveAttack : (byte)WingnutAction.MissileAttack;

        // We want a different attack than the last one we used up to a limit.
        if ( _specialRandomPrevious == _specialCurrent && _specialRandomDuplicateCounter >= SpecialMaxRandomDuplicates )
        {
            _specialCurrent                                 = _specialCurrent == (byte)WingnutAction.MissileAttack ? (byte)WingnutAction.DiveAttack : (byte)WingnutAction.MissileAttack;
            _specialRandomDuplicateCounter                  = 0;
        }
    }

    /// <summary>
    /// The super special is the missile attack, started through StartAction.
    /// </summary>
    protected override void StartSuperSpecial()
    {
        StartAction( (byte)WingnutAction.MissileAttack );
    }

    /// <summary>
    /// Standard attacks that are not part of a grudge reaction go straight into a special through
    /// StartPostGrudgeReaction, on the authority only. Other attacks, and grudge reactions, take
    /// the base path.
    /// </summary>
    protected override void OnAttackEnd()
    {
        if (_grudgeReactionActive || CurrentEnemyAttack != _standardAttack)
        {
            base.OnAttackEnd();
            return;
        }

        // Do a special each time Tornado Attack ends.
        if (HasAuthority)
        {
            StartPostGrudgeReaction();
        }
    }

    /// <summary>
    /// Asserts authority, switches to the special-attack pattern, then selects and starts a special
    /// in that order, so StartSpecial sees the new _specialCurrent.
    /// </summary>
    protected override void StartPostGrudgeReaction()
    {
        Assert.Throw( HasAuthority, "Non-authoritative behavior change." );
        // Use a special rather than a tornado attack.
        ChangePattern( BossHenchmanPattern.SpecialAttack );
        SelectSpecial();
        StartSpecial();
    }

    #endregion
    #region Overrides / Events - Network

    /// <summary>
    /// Generic state sync cannot move a peer into DiveAttack or MissileAttack. Peers enter them
    /// from ReadPacketInternal, which first loads the direction, target or waves those states need.
    /// </summary>
    public override bool CanNetworkChangeToState( byte newState )
    {
        if ( newState == (byte)WingnutState.DiveAttack || newState == (byte)WingnutState.MissileAttack )
        {
            return false;
        }
        return base.CanNetworkChangeToState( newState );
    }

    /// <summary>
    /// Field order must match ReadPacketInternal exactly: orbit phase, dive flag with its payload,
    /// missile flag with its payload, then base data. Clearing each flag after writing sends its
    /// payload once.
    /// </summary>
    protected override void WritePacketInternal( BinaryWriter packetWriter, bool forGameSync )
    {
        packetWriter.Write( _orbitTimer );
        packetWriter.Write( _replicateDive );
        if ( _replicateDive )
        {
            // Direction fits in a byte; the target goes as an object reference so the peer
            // resolves the same player.
            packetWriter.Write( (byte)_diveDirection );
            NetworkHelper.WriteGORef( packetWriter, Target );
            _replicateDive                                  = false;
        }
        packetWriter.Write( _replicateMissiles );
        if ( _replicateMissiles )
        {
            // Wave count is written as Int32, then each entry as a uint pattern followed by a
            // float offset.
            packetWriter.Write( _missileWaveEntries.Count );
            for ( int i = 0; i < _missileWaveEntries.Count; i++ )
            {
                MissileWaveEntry entry = _missileWaveEntries[i];
                packetWriter.Write( entry.Pattern );
                packetWriter.Write( entry.OffsetY );
            }
            _replicateMissiles                              = false;
        }
        base.WritePacketInternal( packetWriter, forGameSync );
    }

    /// <summary>
    /// Mirrors WritePacketInternal. A set flag both loads its payload and changes state, so the
    /// peer starts the same pass or volley as the authority.
    /// </summary>
    protected override void ReadPacketInternal( BinaryReader packetReader, bool forGameSync )
    {
        _orbitTimer                                         = packetReader.ReadSingle();
        bool replicateDive                                  = packetReader.ReadBoolean();
        if ( replicateDive )
        {
            // Direction and target are set before ChangeState because the DiveAttack constructor
            // on a non-authority peer skips the random choice and places the pass from these
            // values.
            _diveDirection                                  = (DiveDirection)packetReader.ReadByte();
            Player target                                   = (Player)NetworkHelper.ReadGORef( packetReader );
            SetTarget( target, false );
            _fsm.ChangeState( (byte)WingnutState.DiveAttack );
        }
        bool replicateMissiles                              = packetReader.ReadBoolean();
        if ( replicateMissiles )
        {
            // The peer's waves are replaced before MissileAttack starts, so SpawnMissileWave works
            // from the authority's entries.
            _missileWaveEntries.Clear();
            int count                                       = packetReader.ReadInt32();
            for ( int i = 0; i < count; i++ )
            {
                uint pattern                                = packetReader.ReadUInt32();
                float offsetY                               = packetReader.ReadSingle();
                _missileWaveEntries.Add( new MissileWaveEntry()
                {
                    Pattern = pattern,
                    OffsetY = offsetY
                } );
            }
            _fsm.ChangeState( (byte)WingnutState.MissileAttack );
        }
        base.ReadPacketInternal( packetReader, forGameSync );
    }

    #endregion
    #region Overrides / Events - Internal helpers

    /// <summary>
    /// Only the authority starts actions; peers follow through packets and state sync. The current
    /// combat slot is released first.
    /// </summary>
    protected override void StartAction( byte action )
    {
        if (!HasAuthority)
        {
            return;
        }

        ReleaseCurrentSlot();

        // Only select one of the boss attacks for this character.
        switch ( action )
        {
            case (byte)WingnutAction.DiveAttack:     { _fsm.ChangeState( (byte)WingnutState.DiveStart ); break; }
            // Waves are generated before the state change, so the constructor and the next packet
            // both see the full list.
            case (byte)WingnutAction.MissileAttack:  { UpdateTarget(); GenerateMissileWaves(); _fsm.ChangeState( (byte)WingnutState.MissileAttack ); break; }
            default: { base.StartAction( action ); break; }
        }
    }

    /// <summary>
    /// The target counts as in range when the combat ring position lies inside the attack reach,
    /// moved to the boss position and grown by 32 on both axes.
    /// </summary>
    protected override bool IsTargetInAttackRange( Vector2 combatRingPosition )
    {
        // No target.
        if ( Target == null )
        {
            return false;
        }

        // Attack target is within our attack reach.
        return ParisMath.InflateExt( ParisMath.OffsetExt( _currentAttackReach, Position2D ), 32, 32 ).Contains( combatRingPosition );
    }

    #endregion
    #region Overrides / Events - Rendering

    /// <summary>
    ///     Renders the game object.
    /// </summary>
    public override void Render()
    {
        if ( _specialFXAnim.Visible )
        {
            // FX is drawn at a render priority 0.01 above the boss's own, before the base render.
            _specialFXAnim.Render( GetRenderPriority() + 0.01f );
        }

        base.Render();
    }

    /// <summary>
    ///     Renders the game object in edition mode.
    /// </summary>
    public override void RenderEditor()
    {
        base.RenderEditor();

        if ( Selected )
        {
            // Vertical guide at MissileAttackPositionX, spanning the top to the bottom of the
            // offset pacing area.
            Vector2 start = new Vector2( MissileAttackPositionX, ParisMath.OffsetExt( RoamPacingArea, AttackPositionCenter ).Top );
            Vector2 end = new Vector2( MissileAttackPositionX, ParisMath.OffsetExt( RoamPacingArea, AttackPositionCenter ).Bottom );
            Renderer.Singleton.DrawLine( start, end, Color.GreenYellow, 0.0f );
        }
    }

    /// <summary>
    /// While the FX plays, the zone is the union of the boss zone and the FX frame, so the effect
    /// is included in the visible area.
    /// </summary>
    public override Rectangle GetVisibilityZone()
    {
        if ( _specialFXAnim != null && _specialFXAnim.Visible )
        {
            return Rectangle.Union( base.GetVisibilityZone(), _specialFXAnim.GetCurrentFrameRect( true ) );
        }
        return base.GetVisibilityZone();
    }

    #endregion
    #region Callbacks - FSM

    /// <summary>
    /// Moves the boss onto the orbit and bobs it. On the authority it also picks the standard
    /// attack when the target is in reach, escalates to specials when roaming times out, and tries
    /// attack selection.
    /// </summary>
    protected override void StateRoaming( FSM.StateStep stateStep, float deltaTime )
    {
        switch ( stateStep )
        {
            case FSM.StateStep.Constructor:
            {
                BodyComponent.Displacement.ResetSpeed();
                PlayAnimation( WalkAnim.ID, false, 1.0f );
                // Faces the start direction: FaceRightOnStart true leaves HorizontalFlipped false.
                HorizontalFlipped                           = !FaceRightOnStart;
                _forcePacketReplication                     = true;
                break;
            }
            case FSM.StateStep.Tick:
            {
                Vector2 orbitPosition = GetOrbitPositionAtTime( _orbitTimer );
                // Far from the orbit point the boss approaches in steps of one unit per tick (unit
                // direction / deltaTime × deltaTime). Within 5 units it follows the curve exactly.
                if ( Vector2.DistanceSquared( orbitPosition, Position2D ) > ROAM_STOPTHRESHOLD * ROAM_STOPTHRESHOLD )
                {
                    Vector3 desiredDisplacement             = ParisMath.NormalizedOrZero( new Vector3( orbitPosition - Position2D, 0.0f ) );
                    BodyComponent.Displacement.MaxSpeed     = Vector3.Zero;
                    BodyComponent.Displacement.Speed        = deltaTime > 0.0f ? desiredDisplacement / deltaTime : Vector3.Zero;
                    BodyComponent.Displacement.Acceleration = deltaTime > 0.0f ? ParisMath.Abs( desiredDisplacement ) / deltaTime : Vector3.Zero;

                }
                else
                {
                    UpdateOrbit( deltaTime );
                }

                UpdateHoverHeight( deltaTime );

                // Peers only move; every behavior decision below is made on the authority.
                if ( !HasAuthority )
                {
                    break;
                }

                // If the attack is ready, execute it.
                if ( _roamer.AttackReady && Target != null && CombatRingSlot != null && IsTargetInAttackRange( CombatRingSlot.GetPosition( this ).ToVector2() ) )
                {
                    _fsm.ChangeState( (byte)BossHenchmanState.StandardAttack );
                    return;
                }

                // Force near timeout to avoid lingering in the roam state if still in far pattern, necessary for some bosses.
                if ( IsRoamTimedOut && _currentPattern == BossHenchmanPattern.Roam )
                {
                    ChangePattern( BossHenchmanPattern.SpecialAttack );
                }

                if ( TryStartAttack( false ) )
                {
                    SelectAttack();
                }
                break;
            }
        }
    }

    /// <summary>
    /// Base hurt handling runs first, then motion is stopped on entry so the orbit velocity does
    /// not carry through the hurt state.
    /// </summary>
    protected override void StateHurt( FSM.StateStep stateStep, float deltaTime )
    {
        base.StateHurt( stateStep, deltaTime );
        switch ( stateStep )
        {
            case FSM.StateStep.Constructor:
            {
                BodyComponent.Displacement.ResetSpeed();
                break;
            }
        }
    }

    /// <summary>
    /// Loop time of the standard attack is set to the full length of its loop animation, after the
    /// base constructor has run.
    /// </summary>
    protected override void StateStandardAttack( FSM.StateStep stateStep, float deltaTime )
    {
        base.StateStandardAttack( stateStep, deltaTime );
        switch ( stateStep )
        {
            case FSM.StateStep.Constructor:
            {
                _attackLoopTimer                            = Animator.GetAnimationDuration( Animator.GetAnimationByName( _standardAttack.AnimLoop ) );
                break;
            }
        }
    }

    /// <summary>Handle preparation for dive starts here.</summary>
    protected void StateDiveStart( FSM.StateStep stateStep, float deltaTime )
    {
        switch ( stateStep )
        {
            case FSM.StateStep.Constructor:
            {
                HasArmor                                    = true;
                Animator.CurrentAnimationID                 = DiveAnticStartAnim.GetAnimID();
                _diveAttackCounter                          = 0;
                // Rises along +Z up to DiveStartSpeed until the boss leaves view; nothing else
                // times this step.
                BodyComponent.Displacement.Acceleration     = Vector3.UnitZ * DiveStartAccel;
                BodyComponent.Displacement.MaxSpeed         = Vector3.UnitZ * DiveStartSpeed;
                _forcePacketReplication                     = true;
                break;
            }
            case FSM.StateStep.Tick:
            {
                // Play the "loop" animation immediately after "start" is finished.
                if ( Animator.CurrentAnimationID == DiveAnticStartAnim.GetAnimID() && Animator.Finished )
                {
                    Animator.CurrentAnimationID             = DiveAnticLoopAnim.GetAnimID();
                }

                // Leaving view ends the rise on the authority, which sets the first wait: 1.0 ×
                // 0.7 = 0.7 seconds when enraged, 1.0 otherwise.
                if ( !IsVisibleOnScreen && HasAuthority )
                {
                    _diveDelayTimer                         = DiveInitialDelay * ( IsEnraged ? DiveDelayEnragedFactor : 1.0f );
                    _fsm.ChangeState( (byte)WingnutState.DiveWait );
                }
                break;
            }
            case FSM.StateStep.Destructor:
            {
                HasArmor                                    = false;
                break;
            }
        }
    }

    /// <summary>Waits off screen before the next dive.</summary>
    protected void StateDiveWait( FSM.StateStep stateStep, float deltaTime )
    {
        switch ( stateStep )
        {
            case FSM.StateStep.Constructor:
            {
                // Keeps rising during the wait so the boss stays out of view.
                BodyComponent.Displacement.Acceleration     = Vector3.UnitZ * DiveStartAccel;
                BodyComponent.Displacement.MaxSpeed         = Vector3.UnitZ * DiveStartSpeed;
                HasArmor                                    = true;
                break;
            }
            case FSM.StateStep.Tick:
            {
                _diveDelayTimer                            -= deltaTime;
                // Only the authority starts the pass; peers enter DiveAttack when the packet with
                // _replicateDive arrives.
                if (_diveDelayTimer <= 0 && HasAuthority)
                {
                    _fsm.ChangeState( (byte)WingnutState.DiveAttack );
                }
                break;
            }
            case FSM.StateStep.Destructor:
            {
                HasArmor                                    = false;
                break;
            }
        }
    }

    /// <summary>
    /// One pass: pick a direction and target (authority), place the boss off screen on the far side
    /// of the aim point, fly straight through at constant speed, then, once it has entered and left
    /// view again, wait for the next pass or return.
    /// </summary>
    protected void StateDiveAttack( FSM.StateStep stateStep, float deltaTime )
    {
        switch ( stateStep )
        {
            case FSM.StateStep.Constructor:
            {
                CanBeMovedByClientAttack                   = false;
                HasArmor                                    = true;
                BodyComponent.Displacement.ResetSpeed();
                // During the pass the body collides with players only.
                BodyComponent.CollisionMask                 = CollisionFlag.PLAYER;
                _diveEnteredScreen                          = false;

                // Set before BaseStateAttack runs at the end of this step; Get3DAttackBoxDepth
                // also checks it against _diveAttack.
                CurrentAttack = _diveAttack;

                // Host chooses direction.
                if ( HasAuthority )
                {
                    // Up to 100 draws; the first pass takes any pick. Later picks must differ from
                    // the previous direction in the sign of both X and Y. After Left (−1, 0), only
                    // Up, Down, UpRight or DownRight qualify. If none is found, the last draw is
                    // kept.
                    for ( int i = 100; i > 0; i-- )
                    {
                        _diveDirection                      = (DiveDirection)ParisMath.GetRandom( (int)DiveDirection.Left, (int)DiveDirection.DownRight );
                        if ( _divePreviousDirection == DiveDirection.Count )
                        {
                            break;
                        }

                        Vector2 currentDirectionVector = GetDiveAttackDirectionVector( _diveDirection );
                        Vector2 previousDirectionVector = GetDiveAttackDirectionVector( _divePreviousDirection );
                        if (Math.Sign(previousDirectionVector.X) != Math.Sign(currentDirectionVector.X) &&
                            Math.Sign(previousDirectionVector.Y) != Math.Sign(currentDirectionVector.Y))
                        {
                            break;
                        }
                    }

                    _tempTargetList.Clear();
                    // Target is a random active, non-KO player; with none, Target is left as it
                    // was.
                    foreach (IPlayer iPlayer in Scene2d.Active.Players.Values)
                    {
                        Player player = (Player)iPlayer;
                        if (player != null && player.Active && !player.IsKO)
                        {
                            _tempTargetList.Add( player );
                        }
                    }

                    if (_tempTargetList.Count > 0)
                    {
                        SetTarget( _tempTargetList[ParisMath.GetRandom( 0, _tempTargetList.Count - 1 )], true );
                    }
                    _replicateDive                          = true;
                }

                // Pick entry point.
                Vector2 chosenDirVec      = ParisMath.NormalizedOrZero( GetDiveAttackDirectionVector( _diveDirection ) );
                Vector2 attackReach       = EngineSettings.Singleton.GameResolution;
                Vector2 cameraFocusPos    = Scene2d.Active.CurrentCamera.CenterPos;
                // With no target the pass aims near the camera center, shifted by a random offset
                // between (−64, −32) and (64, 32).
                Vector3 aimPoint          = Target != null ? Target.Position : ParisMath.ToVector3( cameraFocusPos + ParisMath.GetRandom( new Vector2( -64, -32 ), new Vector2( 64, 32 ) ) ).WithZ( DiveAttackHeightZ );
                Vector3 spawnPoint        = ( aimPoint - ParisMath.ToVector3( chosenDirVec ) * attackReach.X ).WithZ( DiveAttackHeightZ );
                Position                                    = spawnPoint;
                BodyComponent.Displacement.Acceleration     = Vector3.Zero;
                BodyComponent.Displacement.MaxSpeed         = ParisMath.ToVector3( DiveAttackSpeed * chosenDirVec );
                BodyComponent.Displacement.Speed            = BodyComponent.Displacement.MaxSpeed;
                // Horizontal passes face their travel direction; pure vertical passes toggle the
                // previous facing.
                HorizontalFlipped                           = chosenDirVec.X == 0 ? !HorizontalFlipped : chosenDirVec.X < 0;

                _specialFXAnim.CurrentAnimationID           = GetDiveFXAnimation( _diveDirection ).GetAnimID();
                // Trail art is mirrored to match: flipped horizontally for leftward passes,
                // vertically for downward ones.
                _specialFXAnim.HorizontalFlipped            = chosenDirVec.X < 0;
                _specialFXAnim.VerticalFlipped              = chosenDirVec.Y > 0;
                _specialFXAnim.Replay( false );
                // Counted on entry, so after the third pass of a three-pass attack the counter is
                // 3 and the next exit leads to DiveReturn.
                _diveAttackCounter                         += 1;

                _localTimer                                = 0;
                _forcePacketReplication                     = true;
                break;
            }
            case FSM.StateStep.Tick:
            {
                AudioManager.Singleton.PlaySound( DiveAttackSoundLoop );
                _localTimer                                += deltaTime;
                // After 3 seconds the pass is treated as having entered the screen, even if the
                // boss never became fully visible.
                if ( _localTimer >= 3.0f )
                {
                    _diveEnteredScreen                      = true;
                }

                _specialFXAnim.SetPosition( GetDiveFXPosition() );

                // Being fully on screen arms the exit; once armed, dropping out of view ends the
                // pass on the authority.
                if ( IsFullyOnScreen )
                {
                    _diveEnteredScreen                      = true;
                }
                else if ( !IsVisibleOnScreen && _diveEnteredScreen && HasAuthority )
                {
                    // More passes remain while the counter is below the current count; repeat
                    // waits use DiveRepeatDelay, scaled by the enraged factor.
                    if ( _diveAttackCounter < DiveAttackCountCurrent )
                    {
                        // Not yet at the final dive.
                        _diveDelayTimer                     = DiveRepeatDelay * (IsEnraged ? DiveDelayEnragedFactor : 1.0f);
                        _fsm.ChangeState( (byte)WingnutState.DiveWait );
                    }
                    else
                    {
                        _fsm.ChangeState( (byte)WingnutState.DiveReturn );
                    }
                 }
                break;
            }
            case FSM.StateStep.Destructor:
            {
                // The direction is stored for the next pass, and armor and client pushback are
                // restored whichever state follows.
                _divePreviousDirection                      = _diveDirection;
                _specialFXAnim.Stop();
                _specialFXAnim.VerticalFlipped              = false;
                HasArmor                                    = false;
                CanBeMovedByClientAttack                    = true;
                break;
            }
        }

        // Base attack handling runs for every step after the boss code, so during the constructor
        // it sees the new position, velocity and CurrentAttack.
        BaseStateAttack( stateStep, deltaTime );

        // Do this after the base attack state has run.
        if ( stateStep == FSM.StateStep.Constructor )
        {
            _specialFXAnim.SetPosition( GetDiveFXPosition() );
        }
    }

    /// <summary>
    /// Brings the boss back from above: it reappears over the current orbit point at Z 300 and
    /// descends until it passes the initial height, then snaps to that height and roams.
    /// </summary>
    protected void StateDiveReturn( FSM.StateStep stateStep, float deltaTime )
    {
        switch ( stateStep )
        {
            case FSM.StateStep.Constructor:
            {
                HasArmor                                    = true;
                Animator.CurrentAnimationID                 = DiveRecoveryAnim.GetAnimID();
                // Placed at the orbit point for the current phase rather than where the pass
                // ended, so it rejoins the curve without a catch-up approach.
                Position                                    = new Vector3( GetOrbitPositionAtTime( _orbitTimer ), DIVE_ATTACK_OFFSCREEN_POSITION);
                BodyComponent.Displacement.Speed            = Vector3.Zero;
                // Move back towards the ground.
                BodyComponent.Displacement.Acceleration     = Vector3.UnitZ * DiveReturnAccel;
                BodyComponent.Displacement.MaxSpeed         = Vector3.UnitZ * -DiveReturnSpeed;
                HorizontalFlipped                           = !FaceRightOnStart;
                break;
            }
            case FSM.StateStep.Tick:
            {
                // Reset the Z position on the roaming height once we return to closest point to roaming height.
                if ( Position.Z < InitialPosition.Z )
                {
                    _fsm.ChangeState( (byte)BossHenchmanState.Roaming );
                    Position                                = Position.WithZ( InitialPosition.Z );
                }
                break;
            }
            case FSM.StateStep.Destructor:
            {
                // StopAction runs here, after the last pass; the intermediate waits and passes do
                // not call it.
                BodyComponent.Displacement.ResetSpeed();
                HasArmor                                    = false;
                StopAction();
                break;
            }
        }
    }

    /// <summary>Missile attack.</summary>
    protected void StateMissileAttack( FSM.StateStep stateStep, float deltaTime )
    {
        switch ( stateStep )
        {
            case FSM.StateStep.Constructor:
            {
                HasArmor                                    = true;
                _missileLaunchTimer                         = 0.0f;
                _missileLaunchLoopCounter                   = 0;
                _missileAttackLaunched                      = false;
                // Wave countdown starts at the initial delay, but it runs only after launch.
                _missileWaveTimer                           = MissileAttackInitialDelay;
                _missileWaveIndex                           = 0;
                if ( HasAuthority )
                {
                    BodyComponent.Displacement.Acceleration    = new Vector3( MissileAttackBossFlyAccelX, MissileAttackBossDriftAccelY, 0.0f );
                    // On the authority, the drift direction is a coin flip. The X cap points
                    // toward the firing X only when the boss is not already there, so a boss
                    // already at that X drifts only.
                    BodyComponent.Displacement.MaxSpeed        = Vector3.UnitY * ( ParisMath.GetRandom() < 0.5 ? -MissileAttackBossDriftSpeedY : MissileAttackBossDriftSpeedY );
                    if ( Position.X != MissileAttackPositionX )
                    {
                        BodyComponent.Displacement.MaxSpeed    = BodyComponent.Displacement.MaxSpeed.WithX( MissileAttackPositionX < Position.X ? -MissileAttackBossFlySpeedX : MissileAttackBossFlySpeedX );
                    }
                    BodyComponent.Displacement.Speed           = Vector3.Zero;
                }
                Animator.CurrentAnimationID                 = MissileAttackAnticAnim.GetAnimID();
                break;
            }
            case FSM.StateStep.Tick:
            {
                if ( HasAuthority )
                {
                    // Passing or reaching the firing X in the travel direction snaps X there and
                    // zeroes X motion; ForceNetworkSync pushes the corrected position.
                    if ( ( BodyComponent.Displacement.MaxSpeed.X < 0.0f && Position.X <= MissileAttackPositionX )
                         || ( BodyComponent.Displacement.MaxSpeed.X > 0.0f && Position.X >= MissileAttackPositionX ) )
                    {
                        Position                            = Position.WithX( MissileAttackPositionX );
                        BodyComponent.Displacement.Speed    = BodyComponent.Displacement.Speed.WithX( 0.0f );
                        BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.MaxSpeed.WithX( 0.0f );
                        ForceNetworkSync                    = true;
                    }

                    // Reverses the Y drift at the inset borders by negating only the Y cap.
                    if ( ( BodyComponent.Displacement.MaxSpeed.Y < 0.0f && Position.Y <= AttackPositionTopRight.Y + MissileAttackBossDriftBorderY )
                        || ( BodyComponent.Displacement.MaxSpeed.Y > 0.0f && Position.Y >= AttackPositionBottomRight.Y - MissileAttackBossDriftBorderY ) )
                    {
                        BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.MaxSpeed * new Vector3( 1.0f, -1.0f, 1.0f );
                        ForceNetworkSync                    = true;
                    }
                }
                // Bob is applied on top of the drift; only the Z parts of the motion are changed.
                UpdateHoverHeight( deltaTime );

                #region special FX state machine.

                // FX follows the boss position and facing every tick.
                _specialFXAnim.HorizontalFlipped            = HorizontalFlipped;
                _specialFXAnim.SetPosition( Position );
                // FX chain: start clip, then loop clip. The loop moves to the end clip only after
                // the shoot count is reached, and the end clip stops the FX.
                if ( _specialFXAnim.Visible && _specialFXAnim.Finished )
                {
                    if ( _specialFXAnim.CurrentAnimationID == SpecialFXMissileVolleyStartAnim.GetAnimID() )
                    {
                        _specialFXAnim.CurrentAnimationID   = SpecialFXMissileVolleyLoopAnim.GetAnimID();
                    }
                    else if ( _specialFXAnim.CurrentAnimationID == SpecialFXMissileVolleyLoopAnim.GetAnimID() && _missileLaunchLoopCounter >= MissileLaunchLoopCount )
                    {
                        _specialFXAnim.CurrentAnimationID   = SpecialFXMissileVolleyEndAnim.GetAnimID();
                    }
                    else if ( _specialFXAnim.CurrentAnimationID == SpecialFXMissileVolleyEndAnim.GetAnimID() )
                    {
                        _specialFXAnim.Stop();
                    }
                }

                #endregion

                #region Missile Attack Boss state machine.
                // Reached the initial launch point.
                if ( Animator.CurrentAnimationID == MissileAttackLoopAnim.GetAnimID() && Math.Abs( Position.X - MissileAttackPositionX ) < 3.0f )
                {
                    _missileLaunchTimer                    += deltaTime;
                    if ( !_missileAttackLaunched && _missileLaunchTimer > MissileLaunchDelay )
                    {
                        _specialFXAnim.CurrentAnimationID   = SpecialFXMissileVolleyStartAnim.GetAnimID();
                        Animator.CurrentAnimationID         = MissileAttackShootAnim.GetAnimID();
                        _missileAttackLaunched              = true;
                    }
                }
                else if ( Animator.Finished )
                {
                    if ( Animator.CurrentAnimationID == MissileAttackAnticAnim.GetAnimID() )
                    {
                        Animator.CurrentAnimationID         = MissileAttackLoopAnim.GetAnimID();
                    }
                    else if ( Animator.CurrentAnimationID == MissileAttackShootAnim.GetAnimID() )
                    {
                        // Each finished shoot clip counts once; at the limit the body returns to
                        // the loop clip.
                        _missileLaunchLoopCounter++;
                        if ( _missileLaunchLoopCounter >= MissileLaunchLoopCount )
                        {
                            Animator.CurrentAnimationID     = MissileAttackLoopAnim.GetAnimID();
                        }
                    }
                    else if ( Animator.CurrentAnimationID == MissileAttackEndAnim.GetAnimID() )
                    {
                        _fsm.ChangeState( (byte)BossHenchmanState.Roaming );
                        return;
                    }
                }

                if ( _missileAttackLaunched )
                {
                    _missileWaveTimer                      -= deltaTime;
                    // Negative timer spawns the next wave and adds the repeat delay, keeping the
                    // leftover. With defaults: first wave 3.0 s after launch, then every 0.6 s, so
                    // 5 waves end near 5.4 s.
                    if ( _missileWaveTimer < 0.0f && _missileWaveIndex < _missileWaveEntries.Count )
                    {
                        SpawnMissileWave( _missileWaveEntries[_missileWaveIndex] );
                        _missileWaveIndex++;
                        _missileWaveTimer                  += MissileAttackRepeatDelay;
                    }
                }

                // End clip is set once waves are done and the missiles are gone; when it finishes,
                // the branch above returns to Roaming.
                if ( ShouldStopMissileAttack() )
                {
                    Animator.CurrentAnimationID             = MissileAttackEndAnim.GetAnimID();
                }

                #endregion

                break;
            }
            case FSM.StateStep.Destructor:
            {
                HasArmor                                    = false;
                StopAction();
                _specialFXAnim.Stop();
                // Only the references are dropped here; the projectiles themselves are left alone.
                _missileActiveProjectiles.Clear();
                break;
            }
        }
    }

    #endregion
    #region Callbacks - FSM - Boss Death

    protected override void BossDeathStateStaggering( FSM.StateStep stateStep, float deltaTime )
    {
        switch ( stateStep )
        {
            case FSM.StateStep.Constructor:
            {
                BodyComponent.Displacement.ResetSpeed();
                // Enemy collision is removed for the death sequence.
                BodyComponent.CollisionMask                &= ~CollisionFlag.ENEMY;
                PlayAnimation( HitstunAnim.ID, false, 1.0f );
                AudioManager.Singleton.PlaySound( BossDeathStaggerStartSound );
                StartShake( BossDeathShakeDuration, BossDeathShakeFrequency, BossDeathShakeAmplitude );
                _bossDeathShakeTimer                        = BossDeathShakeDuration;
                StopBodyAttack();
                break;
            }
            case FSM.StateStep.Tick:
            {
                // Midair hitstun, stop at normal Z position.
                if ( BodyComponent.Displacement.Speed.Z < 0.0f && Position.Z < InitialPosition.Z )
                {
                    Position                                = Position.WithZ( InitialPosition.Z );
                    BodyComponent.Displacement.ResetSpeed();
                }

                _bossDeathShakeTimer                       -= deltaTime;
                // After the shake, the boss is thrown up at Z speed 120 under jump gravity and
                // plays the KO clip; that clip name also keeps this branch from running again.
                if ( _bossDeathShakeTimer <= 0 && Animator.CurrentAnimationName != KOAnim.ID )
                {
                    // Force falling after the shake.
                    BodyComponent.Displacement.Speed        = Vector3.UnitZ * 120;
                    BodyComponent.Displacement.Acceleration = Vector3.UnitZ * JumpGravityAcceleration;
                    BodyComponent.Displacement.MaxSpeed     = Vector3.UnitZ * GravityMaxSpeed;
                    PlayAnimation( KOAnim.ID, false, 1.0f );
                }
                else if (Animator.CurrentAnimationName == KOAnim.ID && Position.Z == InitialPosition.Z)
                {
                    _bossDeathFSM.ChangeState( (byte)WingnutDeathState.GoingDown );
                }

                break;
            }
            case FSM.StateStep.Destructor:
            {
                StopShake();
                break;
            }
        }
    }

    #endregion
    #region Callbacks

    protected void BossDeathStateGoingDown( FSM.StateStep stateStep, float deltaTime )
    {
        switch ( stateStep )
        {
            // Enter state.
            case FSM.StateStep.Constructor:
            {
                _specialFXAnim.CurrentAnimationID       = SpecialFXKOSmokeStartAnim.GetAnimID();
                _specialFXAnim.HorizontalFlipped        = HorizontalFlipped;
                _specialFXAnim.SetPosition( Position );
                _specialFXAnim.Replay( false );

                // Drifts sideways at 50 in the facing direction with an upward Z kick of 100. Z
                // acceleration and cap come from GravityAcceleration and GravityMaxSpeed.
                BodyComponent.Displacement.Speed        = new Vector3( 50.0f, 0.0f, 100.0f ).InvertFacing( !IsFacingRight );
                BodyComponent.Displacement.Acceleration = new Vector3( 60.0f, 0.0f, GravityAcceleration );
                BodyComponent.Displacement.MaxSpeed     = new Vector3( 10.0f, 0.0f, GravityMaxSpeed ).InvertFacing( !IsFacingRight );
                break;
            }

            // Tick state.
            case FSM.StateStep.Tick:
            {
                _specialFXAnim.HorizontalFlipped        = HorizontalFlipped;
                _specialFXAnim.SetPosition( Position );
                // Smoke plays its intro clip once, then switches to the loop clip.
                if ( _specialFXAnim.CurrentAnimationID == SpecialFXKOSmokeStartAnim.GetAnimID() && _specialFXAnim.Finished )
                {
                    _specialFXAnim.CurrentAnimationID   = SpecialFXKOSmokeLoopAnim.GetAnimID();
                }

                // Leaving view ends the death fall with a light camera shake, and the death
                // machine moves to EnemyState.KO.
                if ( !IsVisibleOnScreen )
                {
                    Scene2d.Active.ApplyGeneralCameraShake( new Vector2( 5, 5 ), 1.0f, RumbleLevel.Light, ParisInputType.All );
                    _bossDeathFSM.ChangeState( (byte)EnemyState.KO );
                }

                break;
            }

            // Exit state.
            case FSM.StateStep.Destructor:
            {
                _specialFXAnim.Stop();
                HasArmor                                = false;
                break;
            }
        }
    }
    #endregion
}
