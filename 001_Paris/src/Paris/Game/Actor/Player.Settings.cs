/*
 * Classifies byte player states as attack or aerial-attack states, declares the per-class tuning
 * properties (HUD and VFX offsets, reach ellipses, sounds, attack names, impulses) and holds the
 * per-instance state this part of Player keeps. The two static helpers compare a raw byte state
 * against PlayerStates values, so their answers depend on the numeric order of that enum. Each
 * tuning property is tagged with GameObjectAttributes at Class scope plus System.ComponentModel
 * Category and Description, which group and describe it for tools that read those attributes. The
 * constructor then applies player-specific defaults on top of the base Character setup and builds
 * the trail and health-blink helpers.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Data;
using CalteRia.Effects;
using CalteRia.Game.Data;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Shaders;
using CalteRia.Physic;
using Paris.Game.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Cryptography;

namespace Paris.Game.Actor
{
    public partial class Player : Character, IPlayer, IHealthBlink
    {
        #region Protected members

        /// <summary>
        /// Compares the raw byte value against PlayerStates members cast to byte, so every range
        /// below follows the enum's declaration order; reordering or inserting PlayerStates members
        /// silently changes which states count as attacks, and every PlayerStates value used here
        /// must fit in a byte.
        /// </summary>
        protected static bool IsAttackState( byte state )
        {
            switch( state )
            {
                // Both ends of each relational pattern are inclusive, so this case covers the 14
                // states StationaryAttack through AerialAttackFinisher, including the four aerial
                // attack states.
                case >= (byte)PlayerStates.StationaryAttack and <= (byte)PlayerStates.AerialAttackFinisher:
                // SpecialAttack is matched on its own value, so states declared next to it are not
                // pulled in.
                case (byte)PlayerStates.SpecialAttack:
                // The range HeavySwingCharging to WhirlwindAttack is inclusive, and
                // ShoulderBashAttack sits between this case and SpecialAttack without being an
                // attack state.
                case >= (byte)PlayerStates.HeavySwingCharging and <= (byte)PlayerStates.WhirlwindAttack:
                // Slam is a single-value case, so neighbouring states in the enum are unaffected
                // by it.
                case (byte)PlayerStates.Slam:
                // Inclusive range: any state declared between FlyingKick and SomersaultAttack,
                // including one added later, returns true here.
                case >= (byte)PlayerStates.FlyingKick and <= (byte)PlayerStates.SomersaultAttack:
                // MutationAttack is the highest single state listed; anything declared after it
                // reaches the final return false.
                case (byte)PlayerStates.MutationAttack:
                    return true;
            }
            // Any state not listed falls through to false, including Idle, BackKickAttack,
            // HomerunAttack, ShoulderBashAttack and every state after MutationAttack. A new attack
            // state must be added to a case above or it is never treated as an attack.
            return false;
        }

        /// <summary>
        /// The AerialAttack to AerialAttackFinisher range lies inside the first case of
        /// IsAttackState, so every aerial attack state also counts as an attack state. Moving one
        /// range without the other breaks that overlap.
        /// </summary>
        protected static bool IsAerialAttackState( byte state )
        {
            // Both bounds are inclusive and compared as bytes, so a state equal to AerialAttack or
            // AerialAttackFinisher returns true and one just past AerialAttackFinisher returns
            // false.
            return state >= (byte)PlayerStates.AerialAttack && state <= (byte)PlayerStates.AerialAttackFinisher;
        }

        /// <summary>
        /// Built in the constructor with this player as its owner, so it is set for every Player
        /// once construction finishes.
        /// </summary>
        protected HealthBlinkPlayer _healthBlink;
        #endregion
        #region Public members
        /// <summary>
        /// Class-scoped tuning value shown under Class - Player; ReviveInstigatorHUDOffset and
        /// GrabReactionHUDOffset below share the default (-16, -82), but they are separate
        /// properties, so tuning one leaves the other alone.
        /// </summary>
        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public Vector2 PlayerSpawnIDOffset { get; set; } = new Vector2( 0, -62 );

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public Vector2 ReviveInstigatorHUDOffset { get; set; } = new Vector2( -16, -82 );

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public Vector2 GrabReactionHUDOffset { get; set; } = new Vector2( -16, -82 );

        /// <summary>
        /// Default (-1, -64), a separate Vector2 from the spawn ID offset's (0, -62).
        /// </summary>
        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public Vector2 ButtonMashHUDOffset { get; set; } = new Vector2( -1, -64 );

        /// <summary>
        /// DiveKickMinHeight and SuperDiveKickMinHeight both default to 50 but are independent, so
        /// raising one leaves the other at its own value.
        /// </summary>
        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Attacks" ), Description( "" )]
        public float DiveKickMinHeight { get; set; } = 50;
        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Attacks" ), Description( "" )]
        public float SuperDiveKickMinHeight { get; set; } = 50;

        /// <summary>
        /// Defaults to 35, lower than the two dive kick minimums of 50; per its Description one
        /// value serves both the Flying Guillotine and the Somersault.
        /// </summary>
        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Attacks" ), Description( "For Flying Guillotine or Somersault" )]
        public float FlyingGuillotineMinHeight { get; set; } = 35;

        /// <summary>
        /// Per its Description, enemy attacks read this to aim at the head, so changing the default
        /// of 60 moves where those attacks aim.
        /// </summary>
        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Attacks" ), Description( "Height of the Player. Used in some enemy attack to aim at the head." )]
        public float Height { get; set; } = 60;

        /// <summary>
        /// SpecialFlashOffset and ReviveAnimOffset are Vector2 offsets grouped under Class - VFX.
        /// </summary>
        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - VFX" ), Description( "" )]
        public Vector2 SpecialFlashOffset { get; set; } = new Vector2( -12, -48 );

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - VFX" ), Description( "" )]
        public Vector2 ReviveAnimOffset { get; set; } = new Vector2( 0, -32 );
        
        /// <summary>
        /// Grouped under Class - Attacks, with a default of 0.45.
        /// </summary>
        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Attacks" ), Description( "" )]
        public float SlidingKickLoopDuration { get; set; } = 0.45f;

        /// <summary>
        /// Unlike the neighbouring Vector2 offsets this one is a Vector3, so it carries a third
        /// component (16 by default).
        /// </summary>
        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - VFX" ), Description( "" )]
        public Vector3 ReviveFXOffset { get; set; } = new Vector3( -14, 0, 16 );

        /// <summary>
        /// Per its Description this delays the revive animation after the revive effect starts; it
        /// defaults to 0.35.
        /// </summary>
        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - VFX" ), Description( "Delay between starting the Revive (VFX) and playing the actual Revive anim." )]
        public float ReviveAnimDelay { get; set; } = 0.35f;

        /// <summary>
        /// Horizontal-only offsets: the cheer-up default of 56 is larger than the revive default of
        /// 32.
        /// </summary>
        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - VFX" ), Description( "" )]
        public float CheerUpPositionOffsetX { get; set; } = 56;

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - VFX" ), Description( "" )]
        public float RevivePositionOffsetX { get; set; } = 32;

        /// <summary>
        /// Per its Description, an ellipse that must touch another player's ReviveReach ellipse for
        /// a revive; with defaults, two players both use (36, 12).
        /// </summary>
        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Combat" ), Description( "The two axis of the ellipse that must touch another Player's ReviveReach ellipse to perform a Revive." )]
        public Vector2 ReviveReach { get; set; } = new Vector2( 36, 12 );

        /// <summary>
        /// Shares the second axis of 12 with ReviveReach, so by default the cheer-up ellipse is
        /// wider than the revive one only along the first axis (48 against 36).
        /// </summary>
        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Combat" ), Description( "The two axis of the ellipse that must touch another Player's CheerUpReach ellipse to perform a CheerUp." )]
        public Vector2 CheerUpReach { get; set; } = new Vector2( 48f, 12f );

        /// <summary>
        /// Grouped under Class - Combat, with a default of 0.5.
        /// </summary>
        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Combat" ), Description( "" )]
        public float GrabRecovery { get; set; } = 0.5f;

        /// <summary>
        /// Per its Description these scale the two axes of the throw impulse; the default
        /// Vector2.One keeps both axes as they are, while (2, 1) would double only the first.
        /// </summary>
        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Combat" ), Description( "Factors for the two axis of the throw attack impulse applied to the thrown enemy." )]
        public Vector2 ImpulseFactors { get; set; } = Vector2.One;

        /// <summary>
        /// Only StartLassoGrabSound and ChargeAttackSoundLoop in this group get a named default;
        /// every other sound property starts from the parameterless SoundID constructor.
        /// </summary>
        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Sound" ), Description( "" )]
        public SoundID StartLassoGrabSound { get; set; } = new SoundID( "Leo_HeldLasso" );

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Sound" ), Description( "" )]
        public SoundID StartFrozenReactionSound { get; set; } = new SoundID();

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Sound" ), Description( "" )]
        public SoundID StartBurntReactionSound { get; set; } = new SoundID();

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Sound" ), Description( "" )]
        public SoundID StartElectrifiedReactionSound { get; set; } = new SoundID();

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Sound" ), Description( "" )]
        public SoundID StartSquishedSound { get; set; } = new SoundID();

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Sound" ), Description( "" )]
        public SoundID ChargeAttackSoundLoop { get; set; } = new SoundID( "Mike_HeavyAttack_Charging_Loop" );

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Sound" ), Description( "" )]
        public SoundID NinjaPowerBar1FilledSound { get; set; } = new SoundID();

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Sound" ), Description( "" )]
        public SoundID NinjaPowerBar2FilledSound { get; set; } = new SoundID();

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Sound" ), Description( "" )]
        public SoundID NinjaPowerBar3FilledSound { get; set; } = new SoundID();

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Sound" ), Description( "" )]
        public SoundID SlidingKickSound { get; set; } = new SoundID();

        /// <summary>
        /// Per its Description, played when the player lies fully knocked out in the KnockdownKo
        /// animation.
        /// </summary>
        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Sound" ), Description( "The sound to play when the player is completely KO and laying on the ground (KnockdownKo anim)." )]
        public SoundID KOSound { get; set; } = new SoundID();

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Sound" ), Description( "Sound to play when succesfuly deflecting a projectile." )]
        public SoundID DeflectSound { get; set; } = new SoundID();

        /// <summary>
        /// Attacks are identified by plain strings, so a misspelled name is not caught at compile
        /// time; most defaults use a Player prefix, while several (AerialAttack1Name,
        /// SuperFlyingKickName and others) default to an empty string.
        /// </summary>
        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String SpecialAttackName { get; set; } = "PlayerSpecialAttack";

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String RisingKickName { get; set; } = "PlayerRisingKick";

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String FlyingKickName { get; set; } = "PlayerFlyingKick";

        /// <summary>
        /// FlyingKickImpulse and SuperFlyingKickImpulse share the default (480, 720), but each
        /// property initializer builds its own Impulse, so editing one does not change the other.
        /// </summary>
        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public Impulse FlyingKickImpulse { get; set; } = new Impulse( 480, 720 );

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String SuperFlyingKickName { get; set; } = "";

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public Impulse SuperFlyingKickImpulse { get; set; } = new Impulse( 480, 720 );

        /// <summary>
        /// Somersault shares FlyingGuillotineMinHeight, per that property's Description.
        /// </summary>
        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String SomersaultAttackName { get; set; } = "PlayerSomersaultAttack";

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String ShoulderThrowAttackName { get; set; } = "PlayerShoulderThrow";

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String StationaryAttack1Name { get; set; } = "PlayerStationaryAttack1";

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String MovingAttack1Name { get; set; } = "PlayerMovingAttack1";

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String AerialAttack1Name { get; set; } = "";

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String StationaryAttack2Name { get; set; } = "PlayerStationaryAttack2";

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String MovingAttack2Name { get; set; } = "PlayerMovingAttack2";

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String AerialAttack2Name { get; set; } = "";

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String StationaryAttack3Name { get; set; } = "PlayerStationaryAttack3";

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String MovingAttack3Name { get; set; } = "PlayerMovingAttack3";

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String AerialAttack3Name { get; set; } = "";

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String StationaryAttack4Name { get; set; } = "";

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String MovingAttack4Name { get; set; } = "";

        /// <summary>
        /// Finisher names are kept apart from the numbered combo names for the stationary, moving
        /// and aerial variants.
        /// </summary>
        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String StationaryAttackFinisherName { get; set; } = "PlayerStationaryAttackFinisher";

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String MovingAttackFinisherName { get; set; } = "PlayerMovingAttackFinisher";

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String AerialAttackFinisherName { get; set; } = "";

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String ShoulderBashAttackName { get; set; } = "PlayerShoulderBash";

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String HomerunAttackName { get; set; } = "PlayerHomerunAttack";

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String SlidingKickName { get; set; } = "PlayerSlidingKick";

        /// <summary>
        /// The heavy swing has separate names for normal, second, charged and charged-second
        /// attacks; only the normal and charged ones have non-empty defaults.
        /// </summary>
        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String HeavySwingAttackName { get; set; } = "PlayerHeavySwingAttack";

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String HeavySwingSecondAttackName { get; set; } = "";

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String HeavySwingChargedAttackName { get; set; } = "PlayerHeavySwingAttackCharged";

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String DiveKickAttackName { get; set; } = "PlayerDiveKick";

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String SuperDiveKickAttackName { get; set; } = "PlayerSuperDiveKick";

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String HeavySwingChargedSecondAttackName { get; set; } = "";

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Class ), Category( "Class - Player" ), Description( "" )]
        public String TubularSpinName { get; set; } = "PlayerTubularSpin";

        /// <summary>
        /// Every field in this block is an instance field with its own initializer, so each Player
        /// gets its own animators, lists and tweens and nothing here is shared between players.
        /// </summary>
        protected AnimatedObject2d _vfxLayerAnimator = new AnimatedObject2d();
        private float _vfxLayerAnimatorPriorityOverride = -1;
        /// <summary>
        /// Fixed length of six entries, allocated once per player.
        /// </summary>
        private float[] _actionBackBuffers = new float[6];
        private Vector2 _initialInputDir = Vector2.Zero;
        private bool _cutsceneCollisionsEnabled = true;
        private float _lastShowPlayerIDTime = float.MaxValue;
        /// <summary>
        /// Starts at 3 for every new player.
        /// </summary>
        private int _ratKingSwingCount = 3;
        private Vector2 _roomExitTarget = Vector2.Zero;
        private AnimatedObject2d _playerSpawnIDAnim = new AnimatedObject2d();
        private AnimatedObject2d _oneUpAnim = new AnimatedObject2d();
        private AnimatedObject2d _buttonMashAnim = new AnimatedObject2d();
        private AnimatedObject2d _reviveAnim = new AnimatedObject2d();
        /// <summary>
        /// Score popups and status effects are kept in per-player lists that start empty.
        /// </summary>
        private List<ScorePopup> _scorePopups = new List<ScorePopup>();
        private List<StatusEffect> _currentStatusEffects = new List<StatusEffect>();
        private SplinePositionTween _howToPlayHopTween = new SplinePositionTween();
        /// <summary>
        /// Stored as a byte like the states passed to IsAttackState; it starts at 255, the largest
        /// byte value.
        /// </summary>
        private byte _howToPlayDramaticPauseNextState = 255;
        private int _coopAttackReplySnd = -1;
        /// <summary>
        /// Protected, unlike most fields in this block, so derived classes can read and change this
        /// list.
        /// </summary>
        protected List<GameObject2d> _groundImpactVictims = new List<GameObject2d>();
        /// <summary>
        /// A second SplinePositionTween, separate from the how-to-play hop tween, so the two can
        /// run without sharing state.
        /// </summary>
        private SplinePositionTween _portalSuckTween = new SplinePositionTween();
        private Vector3 _climbOutPos = Vector3.Zero;

        #endregion

        #region Public methods
        public Player()
        {
            // The constructor body runs after the base constructor and after all field
            // initializers, so these assignments override any value the base set; StartingMaxHP is
            // read once here, so changing it later does not affect players already built.
            MaxHP = global::Paris.Game.Data.GameSettings.Singleton.StartingMaxHP;
            ShakeOnHurt               = false;
            // Set to 3 for every player.
            KnockdownThreshold        = 3;
            CollisionCameraBoundsOffsetHorizontal = 20;


            // Each player gets its own Trail built with fixed arguments.
            _trail                  = new Trail( 3, 0.05f, 1 );
            // Created last and given this player as owner; it is stored in the protected field so
            // derived classes can reach it.
            _healthBlink = new HealthBlinkPlayer( this );
        }
        #endregion
        #region Protected methods

        /// <summary>
        /// Protected auto-property starting at 1.0.
        /// </summary>
        protected float MovementSpeedMultiplier { get; set; } = 1.0f;
        /// <summary>
        /// Both render priorities are looked up by name with a new RenderPriorityID per player;
        /// renaming those priorities elsewhere requires changing these strings.
        /// </summary>
        protected RenderPriorityID _hudRenderPriority = new RenderPriorityID( "HUD" );
        protected RenderPriorityID _squishedRenderPriority = new RenderPriorityID( "BG/Main Ground" );

        #endregion
    }
}
