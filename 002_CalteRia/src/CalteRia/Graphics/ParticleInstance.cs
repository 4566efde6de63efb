using CalteRia.Data;
using CalteRia.Types;
using Microsoft.Xna.Framework;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace CalteRia.Graphics
{
    /// <summary>
    /// Represents a particle instance (runtime)
    /// </summary>
    [ParisSerializable]
    public class ParticleInstance
    {
        #region Members

        #region Instance

        /// <summary>
        /// The number prefix keeps the grid's categories in this order when it sorts them by name.
        /// ParticlePattern has its own private constants with different numbers.
        /// </summary>
        private const string CATEGORY_INSTANCE = "1. Instance";

        /// <summary>
        /// Pattern ID
        /// </summary>
        [Category(CATEGORY_INSTANCE), DisplayName("▲Pattern"), Description("Pattern associated with this particle instance")]
        public int PatternID { get; set; }

        /// <summary>
        /// If true, disable this instance, overriding instance, whether or not instance is used.
        /// </summary>
        [Category(CATEGORY_INSTANCE), Description("Disable this instance? (stops instance entirely)")]
        public bool Disabled { get; set; }

        /// <summary>
        /// If true, hide this instance, overriding instance, whether or not instance is used.
        /// </summary>
        [Category(CATEGORY_INSTANCE), Description("Hide this instance? (still plays but not drawn)")]
        public bool Hidden { get; set; }

        #endregion

        #region Spawn    

        private const string CATEGORY_SPAWN = "2. Spawn";

        /// <summary>
        /// Spawn loop delay
        /// </summary>
        [Category(CATEGORY_SPAWN), Description("Delay to apply to this instance")]
        public float ParticleInstanceDelay { get; set; } = 0.0f;

        /// <summary>
        /// Offset to spawn this particle at relative to the emitted point
        /// </summary>
        [Category(CATEGORY_SPAWN), Description("Spawn offset from the emitter")]
        public Vector3 Offset { get; set; }

        /// <summary>
        /// Offset to add to the spawn offset after spawning particle
        /// </summary>
        [Category(CATEGORY_SPAWN), Description("Amount of pixels to move the instance after it spawns each particle.")]
        public Vector3 OffsetStep { get; set; }

        /// <summary>
        /// Whether or not to stay attached to the particle system. (only applicable if in a particle system)
        /// </summary>
        [Category(CATEGORY_SPAWN), DisplayName("AttachParticleToSystem"), Description("Keep attached to particle system?")]
        public bool AttachToSystem { get; set; }

        /// <summary>
        /// Whether or not to stay attached to the particle system's spawn origin. (only applicable if in a particle system)
        /// </summary>
        [Category(CATEGORY_SPAWN), Description("Keep spawn point attached to particle system?")]
        public bool AttachSpawnPointToSystem { get; set; }

        /// <summary>
        /// Minimum interval between spawn
        /// </summary>
        [Category(CATEGORY_SPAWN), Description("Minimum interval to spawn the next particle")]
        public float SpawnIntervalMin { get; set; } = 0.5f;

        /// <summary>
        /// Maximum interval between spawn
        /// </summary>
        [Category(CATEGORY_SPAWN), Description("Maximum interval to spawn the next particle")]
        public float SpawnIntervalMax { get; set; } = 0.5f;

        /// <summary>
        /// Chance to spawn the particle this instance entry
        /// </summary>
        [Category(CATEGORY_SPAWN), Description("Change to spawn this particle")]
        public float SpawnChance { get; set; } = 1.0f;

        /// <summary>
        /// How many times are we allowed to emit particles from this instance before we end?
        /// </summary>
        [Category(CATEGORY_SPAWN), Description("Maximum number of times to spawn particles from this instance. (0 = infinite)")]
        public int SpawnMaxLoops { get; set; } = 0;

        /// <summary>
        /// Extra particles to pour on a single emit?
        /// </summary>
        [Category(CATEGORY_SPAWN), Description("Number of extra particles to spawn per emit.")]
        public int SpawnExtraParticlesPerEmit { get; set; } = 0;

        /// <summary>
        /// Sphere is given 0 explicitly, so a newly created instance starts with a sphere spawn
        /// shape.
        /// </summary>
        public enum SpawnShapes
        {
            Sphere = 0,
            /// <summary>
            /// Rectangle takes the value 1 implicitly. Inserting a member above it would change
            /// that number.
            /// </summary>
            Rectangle
        }

        /// <summary>
        /// Spawn shape to use
        /// </summary>
        [Category(CATEGORY_SPAWN), Description("Shape of the spawn interval")]
        public SpawnShapes SpawnShape { get; set; }

        /// <summary>
        /// Spawn range to offset newly-spawned particles by.
        /// </summary>
        [Category(CATEGORY_SPAWN), Description("Range of the spawn from the center")]
        public Vector3 SpawnRangeMax { get; set; }

        /// <summary>
        /// Minimum spawn range from spawn origin to spawn particle at. Only used for spheres.
        /// </summary>
        [Category(CATEGORY_SPAWN), Description("Minimum range to spawn from the center")]
        public Vector3 SpawnRangeMin { get; set; }

        /// <summary>
        /// Non-overlapping, global scatter between each spawn.
        /// </summary>
        [Category(CATEGORY_SPAWN), Description("Minimum scatter amount between each spawn (if possible).")]
        public Vector3 SpawnScatter { get; set; }

        #endregion

        #region Lifetime

        private const string CATEGORY_LIFETIME = "3. Lifetime";

        /// <summary>
        /// Whether or not the override is enabled
        /// </summary>
        [Category(CATEGORY_LIFETIME), Description("Override the timelimit used by particle pattern?")]
        public bool TimeLimitOverrideEnabled { get; set; }

        /// <summary>
        /// Time limit minimum to use, if override is enabled
        /// </summary>
        [Category(CATEGORY_LIFETIME), Description("Time limit minimum, to use if the time limit override is enabled")]
        public float TimeLimitOverrideMin { get; set; } = 0.0f;

        /// <summary>
        /// Time limit maxiumum to use, if override is enabled
        /// </summary>
        [Category(CATEGORY_LIFETIME), Description("Time limit maximum, to use if the time limit override is enabled")]
        public float TimeLimitOverrideMax { get; set; } = 0.0f;

        #endregion

        #region Motion

        private const string CATEGORY_MOTION = "4. Motion";

        /// <summary>
        /// Base angle (in degrees) to emit particles. e.g. 0 would go to the right.
        /// </summary>
        [Category(CATEGORY_MOTION), Description("Base angle (in degrees) to spawn this particle")]
        public AnglePair Angle { get; set; } = AnglePair.Zero;

        /// <summary>
        /// Minimum extra angle (in degrees) to add to the base angle when spawning. Can be negative.
        /// </summary>
        [Category(CATEGORY_MOTION), Description("Minimum angle +/- offset (in degrees) to spawn this particle")]
        public AnglePair AngleSpreadMin { get; set; } = AnglePair.Zero;

        /// <summary>
        /// Maximum extra angle (in degrees) to add to the base angle when spawning. Can be negative.
        /// </summary>
        [Category(CATEGORY_MOTION), Description("Maximum angle +/- offset (in degrees) to spawn this particle")]
        public AnglePair AngleSpreadMax { get; set; } = new AnglePair(360.0f, 0.0f);

        /// <summary>
        /// Required scatter between each individual angle (if possible).
        /// This can be used to avoid newly-spawned angles from being too close to (thus overlapping)
        /// other already-spawned angles.
        /// </summary>
        [Category(CATEGORY_MOTION), Description("Required scattering (in degrees) between next selected angle and previous one")]
        public AnglePair AngleScatter { get; set; } = AnglePair.Zero;

        /// <summary>
        /// If SpawnExtraParticleCount is > 0, this specifies how much each particle should be
        /// spread out relative to the previous one.
        /// </summary>
        [Category(CATEGORY_MOTION), Description("Angle +/- offset (in degrees) for extra emits")]
        public AnglePair AngleSpreadPerExtraParticle { get; set; } = new AnglePair(10.0f,0.0f);

        /// <summary>
        /// Generated speeds are scaled by this ratio based on Start/End speed.
        /// </summary>
        [Category(CATEGORY_MOTION), Description("Minimum speed ratio")]
        public float SpeedRatioMin { get; set; } = 1.0f;

        /// <summary>
        /// Generated speeds are scaled by this ratio based on Start/End speed.
        /// </summary>
        [Category(CATEGORY_MOTION), Description("Minimum speed ratio")]
        public float SpeedRatioMax { get; set; } = 1.0f;

        /// <summary>
        /// If set, the generated angle will face this point (with offset).
        /// </summary>
        [Category(CATEGORY_MOTION), Description("Target offset to angle toward")]
        public Vector3 TargetOffset { get; set; } = Vector3.Zero;

        /// <summary>
        /// Defaults to off, paired with TargetOffset above, which defaults to zero.
        /// </summary>
        [Category(CATEGORY_MOTION), Description("Whether to respect the target point or not")]
        public bool TargetEnabled { get; set; } = false;

        #endregion

        #region Render

        private const string CATEGORY_RENDER = "5. Render";       

        /// <summary>
        /// Priority
        /// </summary>
        [Category(CATEGORY_RENDER), Description("Priority of the particle")]
        public RenderPriorityID Priority { get; set; } = new RenderPriorityID();

        /// <summary>
        /// Rotation angle
        /// </summary>
        [Category(CATEGORY_RENDER), Description("Rotation angle (in degrees)")]
        public float RotationAngle { get; set; } = 0.0f;

        /// <summary>
        /// Rotation delay minimum
        /// </summary>
        [Category(CATEGORY_RENDER), Description("Minimum rotation delay")]
        public float RotationDelayMin { get; set; } = 0.0f;

        /// <summary>
        /// Rotation delay maximum
        /// </summary>
        [Category(CATEGORY_RENDER), Description("Maximum rotation delay")]
        public float RotationDelayMax { get; set; } = 0.5f;

        /// <summary>
        /// Rotation clockwise?
        /// </summary>
        [Category(CATEGORY_RENDER), Description("Rotation clockwise? (false = counter-clockwise)")]
        public bool RotationClockwise { get; set; } = true;

        /// <summary>
        /// Flip horizontally?
        /// </summary>
        [Category(CATEGORY_RENDER), Description("Flip horizontally?")]
        public bool HorizontalFlipped { get; set; } = false;

        /// <summary>
        /// Flip vertically?
        /// </summary>
        [Category(CATEGORY_RENDER), Description("Flip vertically?")]
        public bool VerticalFlipped { get; set; } = false;

        #endregion

        #region Bounce

        /// <summary>
        /// Whether or not to allow bouncing
        /// </summary>
        [Category(CATEGORY_MOTION), Description("Can this bounce on the ground?")]
        public bool BounceEnabled { get; set; } = false;

        /// <summary>
        /// Minimum number of bounces allowed
        /// </summary>
        [Category(CATEGORY_MOTION), Description("Minimum bounce limit")]
        public int BounceLimitMin { get; set; } = 1;

        /// <summary>
        /// Maximum number of bounces allowed
        /// </summary>
        [Category(CATEGORY_MOTION), Description("Maximum bounce limit")]
        public int BounceLimitMax { get; set; } = 3;

        /// <summary>
        /// Minimum ratio to use when bouncing
        /// </summary>
        [Category(CATEGORY_MOTION), Description("Minimum speed ratio to scale surface speed by when bouncing.")]
        public float BounceSurfaceSpeedRatioMin { get; set; } = 1.15f;

        /// <summary>
        /// Maxium ratio to use when bouncing
        /// </summary>
        [Category(CATEGORY_MOTION), Description("Maximum speed ratio to scale surface speed by when bouncing.")]
        public float BounceSurfaceSpeedRatioMax { get; set; } = 1.35f;

        /// <summary>
        /// Minimum ratio to use when bouncing
        /// </summary>
        [Category(CATEGORY_MOTION), Description("Minimum speed ratio to scale surface speed by when bouncing.")]
        public float BouncePerpendicularSpeedRatioMin { get; set; } = 0.7f;

        /// <summary>
        /// Maxium ratio to use when bouncing
        /// </summary>
        [Category(CATEGORY_MOTION), Description("Maximum speed ratio to scale surface speed by when bouncing.")]
        public float BouncePerpendicularSpeedRatioMax { get; set; } = 0.8f;

        #endregion

        #endregion

        /// <summary>
        /// Back reference to the owning project. It is kept out of the XML and the grid, so it has
        /// to be assigned after loading before ItemLabel can show pattern names.
        /// </summary>
        [Browsable(false), XmlIgnore]
        public ParticleSystemProject Project { get; set; }

        /// <summary>
        /// Derived display text. It is neither saved nor shown as a property.
        /// </summary>
        [Browsable(false), XmlIgnore]
        public string ItemLabel
        {
            get
            {
                // Pattern 2 named "Spark", with Offset (4, 0, 0) and Angle (90, 0), gives
                // "Particle Spark (4, 0, 0) at (90, 0) degrees". Without a Project, or with a
                // negative or out-of-range ID, the raw ID number is shown instead.
                return string.Format("Particle {0} ({1}, {2}, {3}) at ({4}, {5}) degrees",
                    Project != null ? (PatternID >= 0 && PatternID < Project.ParticlePatterns.Count ? Project.ParticlePatterns[PatternID].Name : PatternID.ToString()) : PatternID.ToString(),
                    Offset.X, Offset.Y, Offset.Z, Angle.Direction, Angle.Tilt);
            }
        }

        /// <summary>
        /// Clones this instance and returns a shallow copy.
        /// </summary>
        /// <returns></returns>
        public ParticleInstance Clone()
        {
            // Shallow copy. Value-typed properties such as the Vector3 offsets are copied, while
            // reference-typed ones, such as Project, stay shared with the original.
            return (ParticleInstance)MemberwiseClone();                
        }

    }

    /// <summary>
    /// Represents an instance of a ParticlePattern (emission)
    /// </summary>
    public class ParticleInstanceEntry
    {

        /// <summary>
        /// Generator has ended.
        /// </summary>
        public bool HasEnded;

        /// <summary>
        /// Timer (used primarily as a delay before first spawn loop)
        /// </summary>
        public float Timer;

        /// <summary>
        /// Counts this entry's spawn loops. Reset sets it back to 0.
        /// </summary>
        public int SpawnLoopCount;

        /// <summary>
        /// Running spawn position. Each Reset starts it again from the instance's Offset,
        /// discarding any movement made since.
        /// </summary>
        public Vector3 CurrentOffset;

        /// <summary>
        /// Last spawn offset (if SpawnScatter is enabled)
        /// </summary>
        public Vector3? LastSpawnOffset;

        /// <summary>
        /// Last angle (if AngleScatter/AngleScatterMag is enabled)
        /// </summary>
        public AnglePair? LastAngle;

        /// <summary>
        /// Until Reset is called, every field keeps its default. The timer is 0, so there is no
        /// start delay, the offset is zero, and no previous spawn or angle is recorded.
        /// </summary>
        public ParticleInstanceEntry()
        {

        }

        /// <summary>
        /// Prepares this entry to emit again from the given settings. The instance must not be
        /// null, since it is dereferenced directly.
        /// </summary>
        public void Reset(ParticleInstance instance)
        {
            HasEnded = false;
            // The instance delay becomes the wait before the first spawn loop.
            Timer = instance.ParticleInstanceDelay;
            CurrentOffset = instance.Offset;
            SpawnLoopCount = 0;
            // Null means there is no previous spawn position to keep a scatter distance from.
            LastSpawnOffset = null;
        }


    }
}
