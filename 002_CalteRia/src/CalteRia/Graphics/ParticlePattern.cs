using CalteRia.Context;
using CalteRia.Graphics.Animations;
using CalteRia.Types;
using Microsoft.Xna.Framework;
using System;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace CalteRia.Graphics
{
    /// <summary>
    /// Represents a particle pattern used to generate particles
    /// </summary>
    [ParisSerializable]
    public class ParticlePattern
    {
        /// <summary>
        /// The number prefix keeps the grid's categories in this order when it sorts them by name.
        /// These numbers are independent of ParticleInstance's.
        /// </summary>
        private const string CATEGORY_GENERAL = "1. General";
        private const string CATEGORY_LIFETIME = "2. Lifetime";

        private const string CATEGORY_MOTION_START = "3. Motion (Start)";
        private const string CATEGORY_MOTION_MIDDLE = "4. Motion (Middle)";
        private const string CATEGORY_MOTION_END = "5. Motion (End)";
        private const string CATEGORY_MOTION_GRAVITY = "6. Motion (Gravity)";
        private const string CATEGORY_RENDER = "7. Render";
        private const string CATEGORY_CLUSTER = "8. Cluster";

        /// <summary>
        /// Pattern's name
        /// </summary>
        [Category(CATEGORY_GENERAL), DisplayName("▲Name"), Description("Name of this particle pattern.")]
        public string Name { get; set; } = "";

        /// <summary>
        /// If true, disable this pattern, stopping all instances of it.
        /// </summary>
        [Category(CATEGORY_GENERAL), Description("Disable this pattern? (stops all instances of this pattern entirely)")]
        public bool Disabled { get; set; }

        /// <summary>
        /// If true, hide this pattern, overriding instance, whether or not instance is used.
        /// </summary>
        [Category(CATEGORY_GENERAL), Description("Hide this pattern? (hides all instances of this pattern, still plays but not drawn)")]
        public bool Hidden { get; set; }

       

        /// <summary>
        /// Whether or not to enable animation sound effects
        /// </summary>
        [Category(CATEGORY_GENERAL), Description("Enable audio messages from the animator")]
        public bool AudioMesssageEnabled { get; set; } = true;

        #region Render

        /// <summary>
        /// Data loaded from AnimationPath. It is null while the path is empty or after a load that
        /// threw.
        /// </summary>
        private Animations.AnimatedObject2dData _animatedObjectData = null;
        /// <summary>
        /// Starts as "", not null, so the first non-empty assignment always differs and triggers a
        /// load.
        /// </summary>
        private string _animatedObjectPath = "";

        /// <summary>
        /// Path to animation data for use, overriding animation ID(s)
        /// </summary>
        [Category(CATEGORY_RENDER), Description("Animation path"), AnimationPath]
        public string AnimationPath 
        {
            get => _animatedObjectPath;
            // Assigning a path loads the animation data, names the pattern if it has no name, and
            // binds the data to the three animation IDs. Each later step runs only when the one
            // before it succeeded.
            set
            {
                // Setting the current value again does nothing: there is no reload and no
                // PropertyChanged.
                if (_animatedObjectPath == value)
                    return;

                _animatedObjectPath = value;
                // Cleared before loading, so an empty or failed path never leaves the previous
                // path's data behind.
                _animatedObjectData = null;

                // A null or empty path only clears the data. The change event still fires below.
                if (!string.IsNullOrEmpty(_animatedObjectPath))
                {
                    // Only an unnamed pattern takes the file name. This happens before the load,
                    // so the name sticks even if the load then fails.
                    if (string.IsNullOrEmpty(Name))
                    {
                        Name = Path.GetFileName(_animatedObjectPath);
                    }

                    // Load animated object and store into animation ID
                    try
                    {
                        _animatedObjectData = ContextManager.Singleton.LoadContent<Animations.AnimatedObject2dData>(_animatedObjectPath);
                    }
                    catch (Exception)
                    {
                        // A failed load clears the stored path, so the getter returns "".
                        // Assigning the same path again therefore counts as a change and retries
                        // the load.
                        _animatedObjectPath = "";
                    }

                    // Also guards a load that returned null without throwing.
                    if (_animatedObjectData != null)
                    {
                        // While the context is serializing, only the data is cached. Init and
                        // texture loading are skipped, and the animation IDs keep their previous
                        // SourceData.
                        if (!ContextManager.Singleton.Serializing)
                        {
                            bool texturesLoaded = false;

                            // Init runs outside the try block. If it throws, the exception reaches
                            // the caller after the path and data are already stored and before
                            // PropertyChanged fires.
                            _animatedObjectData.Init();
                            try
                            {
                                // Textures load from the path's folder, up to and including the
                                // last backslash. For example, "Effects\\Fire\\spark" gives
                                // "Effects\\Fire\\". A path without a backslash gives "", since
                                // LastIndexOf returns -1 and -1 + 1 is 0.
                                _animatedObjectData.LoadTextures(_animatedObjectPath.Substring(0, _animatedObjectPath.LastIndexOf('\\') + 1));
                                // Set only once LoadTextures has returned without throwing.
                                texturesLoaded = true;
                            }
                            catch (Exception)
                            {
                            }

                            // If textures fail, the loaded data stays cached but is not handed to
                            // the animation IDs.
                            if (texturesLoaded)
                            {
                                // All three IDs point at the same data object. An AnimationID
                                // assigned later through its own setter gets no SourceData until
                                // AnimationPath changes again.
                                StartAnimation.SourceData = _animatedObjectData;
                                IdleAnimation.SourceData = _animatedObjectData;
                                EndAnimation.SourceData = _animatedObjectData;
                            }

                        }
                    }
                }

                // Fires for every real change, including a cleared or failed path, in which case
                // the path reads "". Renaming the pattern above raises no event of its own.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AnimationPath)));
            }
        }

        /// <summary>
        /// Animation to use when starting (if start animation is enabled)
        /// </summary>
        [Category(CATEGORY_RENDER), Description("Starting animation")]
        public AnimationID StartAnimation { get; set; } = new AnimationID();

        /// <summary>
        /// Whether or not to use start animation
        /// </summary>
        [Category(CATEGORY_RENDER), Description("Whether or not starting animation is used")]
        public bool StartAnimationEnabled { get; set; } = false;

        /// <summary>
        /// Animation to use while idle
        /// </summary>
        [Category(CATEGORY_RENDER), Description("Idle animation")]
        public AnimationID IdleAnimation { get; set; } = new AnimationID();

        /// <summary>
        /// Number of times to loop idle animation before spawning end animation.
        /// 0 = infinite loop while subject is alive
        /// </summary>
        [Category(CATEGORY_RENDER), Description("Number of times to loop the idle animation before death (0 = infinitely loop while particle is alive)")]
        public int IdleAnimationLoopCount { get; set; } = 0;

        /// <summary>
        /// Animation to use when reaching the end of the start speed (if low/high speed is enabled)
        /// </summary>
        [Category(CATEGORY_RENDER), Description("End animation")]
        public AnimationID EndAnimation { get; set; } = new AnimationID();

        /// <summary>
        /// Whether or not to use end animation
        /// </summary>
        [Category(CATEGORY_RENDER), Description("Whether or not end animation is used")]
        public bool EndAnimationEnabled { get; set; } = false;


        /// <summary>
        /// Rotation speed
        /// </summary>
        [Category(CATEGORY_RENDER), Description("Rotation speed (set to non-zero to enable animating rotation)")]
        public float RotationSpeed { get; set; } = 0.0f;

        /// <summary>
        /// Whether or not spawn loop should snap to 90 degree angles before rotating particle.
        /// </summary>
        [Category(CATEGORY_RENDER), Description("Whether or not to snap rotation snap to 90 degree increments.")]
        public bool RotationSnap90 { get; set; } = true;

        /// <summary>
        /// Whether or not subject should blink (disable drawing for X cycles, enable for X cycles) when death is near
        /// </summary>
        [Category(CATEGORY_RENDER), Description("Whether or not to blink during death")]
        public bool BlinkNearDeath { get; set; } = false;

        #endregion

        #region Motion (Start)

        /// <summary>
        /// Speed to begin moving with
        /// </summary>
        [Category(CATEGORY_MOTION_START), Description("Start speed to move the particle")]
        public Vector3 StartSpeed { get; set; } = new Vector3(100.0f, 100.0f, 100.0f);

        /// <summary>
        /// Angular speed (or speed to turn), to begin turning with, in degrees (affects render facing angle)
        /// </summary>
        [Category(CATEGORY_MOTION_START), Description("Start angular speed to move the particle (affects how fast things turn)")]
        public AnglePair StartAngularSpeed { get; set; } = AnglePair.Zero;

        /// <summary>
        /// Start speed accel to move with after reaching StartSpeed
        /// </summary>
        [Category(CATEGORY_MOTION_START), Description("Acceleration to apply when going from Start -> Mid speed (Start -> End if mid is disabled)")]
        public Vector3 StartAccel { get; set; } = new Vector3(500.0f, 500.0f, 500.0f);

        /// <summary>
        /// Angular start speed accel to move with after reaching end needed for angular speed
        /// </summary>
        [Category(CATEGORY_MOTION_START), Description("Angular acceleration to apply when going from Start -> Mid speed")]
        public AnglePair StartAngularAccel { get; set; } = AnglePair.Zero;

        /// <summary>
        /// Wait X seconds before applying StartAccel
        /// </summary>
        [Category(CATEGORY_MOTION_START), Description("Delay before StartAccel is applied.")]
        public float StartAccelDelay { get; set; } = 0.0f;

        #endregion

        #region Motion (Middle)

        /// <summary>
        /// Whether or not middle speed is used
        /// </summary>
        [Category(CATEGORY_MOTION_MIDDLE), Description("Whether or not to use mid speed")]
        public bool EnableMidSpeedAdjust { get; set; } = false;

        /// <summary>
        /// Speed to begin moving with
        /// </summary>
        [Category(CATEGORY_MOTION_MIDDLE), Description("Mid speed to move the particle")]
        public Vector3 MidSpeed { get; set; } = new Vector3(150.0f, 150.0f, 150.0f);

        /// <summary>
        /// Start speed accel to move with after reaching StartSpeed
        /// </summary>
        [Category(CATEGORY_MOTION_MIDDLE), Description("Acceleration to apply when going from Mid -> End speed (only used if Mid speed enabled)")]
        public Vector3 MidAccel { get; set; } = new Vector3(500.0f, 500.0f, 500.0f);

        /// <summary>
        /// Angular mid speed accel to move with after reaching end needed for angular speed
        /// </summary>
        [Category(CATEGORY_MOTION_MIDDLE), Description("Angular acceleration to apply when going from Mid -> End speed")]
        public AnglePair MidAngularAccel { get; set; } = AnglePair.Zero;

        /// <summary>
        /// Wait X seconds before applying EndAccel
        /// </summary>
        [Category(CATEGORY_MOTION_MIDDLE), Description("Delay before EndAccel is applied.")]
        public float MidAccelDelay { get; set; } = 0.0f;

        /// <summary>
        /// Angular speed (or speed to turn), to begin turning with, in degrees (affects render facing angle)
        /// </summary>
        [Category(CATEGORY_MOTION_MIDDLE), Description("Mid angular speed to move the particle (affects how fast things turn)")]
        public AnglePair MidAngularSpeed { get; set; } = AnglePair.Zero;


        #endregion

        #region Motion (End)

        /// <summary>
        /// Speed after reaching the end interval
        /// </summary>
        [Category(CATEGORY_MOTION_END), Description("End speed to move the particle")]
        public Vector3 EndSpeed { get; set; } = Vector3.Zero;

        /// <summary>
        /// Angular speed (or speed to turn), to end with, in degrees (affects render facing angle)
        /// </summary>
        [Category(CATEGORY_MOTION_END), Description("End angular speed to move the particle (affects how fast things turn)")]
        public AnglePair EndAngularSpeed { get; set; } = AnglePair.Zero;

        /// <summary>
        /// Whether or not to kill particle when near/at end speed
        /// </summary>
        [Category(CATEGORY_LIFETIME), Description("Disappear when end speed is reached.")]
        public bool DisappearAtEndSpeed { get; set; } = false;        

        #endregion

        #region Motion (Gravity)

        /// <summary>
        /// Accel to apply to gravity motion
        /// </summary>
        [Category(CATEGORY_MOTION_GRAVITY), Description("Gravity accel")]
        public Vector3 GravityAccel { get; set; }

        /// <summary>
        /// Min randomized start gravity speed (downwards)
        /// </summary>
        [Category(CATEGORY_MOTION_GRAVITY), Description("Gravity start speed min")]
        public Vector3 GravityStartSpeedMin { get; set; }

        /// <summary>
        /// Max randomized start gravity speed (downwards)
        /// </summary>
        [Category(CATEGORY_MOTION_GRAVITY), Description("Gravity start speed max")]
        public Vector3 GravityStartSpeedMax { get; set; }

        /// <summary>
        /// Maximum gravity speed allowed
        /// </summary>
        [Category(CATEGORY_MOTION_GRAVITY), Description("Gravity max speed")]
        public Vector3 GravityEndSpeed { get; set; }

        #endregion

        #region Lifetime

        /// <summary>
        /// Minimum time an instance of this may exist for
        /// </summary>
        [Category(CATEGORY_LIFETIME), Description("Time limit minimum")]
        public float TimeLimitMin { get; set; } = 0.5f;

        /// <summary>
        /// Maximum time an instance of this may exist for
        /// </summary>
        [Category(CATEGORY_LIFETIME), Description("Time limit maximum")]
        public float TimeLimitMax { get; set; } = 0.5f;

        #endregion

        #region Cluster

        /// <summary>
        /// If not 0, an emitter will spawn of the matterhead when this particle dies.
        /// </summary>
        [Category(CATEGORY_CLUSTER), Description("If non-zero, specifies the cluster ID that should this spawn on death.")]
        public int SpawnEmitterOnDeathClusterID { get; set; }

        #endregion

        // Animated object data to use, if it is set
        [XmlIgnore, Browsable(false)]
        public AnimatedObject2dData Animation { get; set; } = null;

        /// <summary>
        /// A public parameterless constructor is required by XmlSerializer to create the pattern
        /// when loading.
        /// </summary>
        public ParticlePattern()
        {

        }

        #region Events

        /// <summary>
        /// Only AnimationPath raises this. The other properties are automatic and raise nothing.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Creates a Paris-friendly default editor template
        /// </summary>
        /// <returns></returns>
        public static ParticlePattern CreateEditorDefault(string name)
        {
            // Only the name is set here. Every other setting keeps its property initializer
            // default.
            ParticlePattern entry = new ParticlePattern()
            {
                Name = name
            };

            

            return entry;
        }

        public ParticlePattern Clone()
        {
            // Shallow copy. The animation IDs, the cached animation data and the stored path are
            // shared or carried over. The event's subscriber list is copied too, so handlers
            // attached to the original also receive the clone's AnimationPath changes. Setting the
            // clone's path to the same value does nothing.
            return (ParticlePattern)MemberwiseClone();                                
        }
    }
}
