/*
 * Engine-wide settings as public properties, grouped by Category attributes for a property-grid
 * editor, with Description text on a few. The initializers give a freshly built instance its
 * defaults. Some defaults are linked only by their literal values: AutoScrollEdgeSpawnOffset is
 * 480 * 2 = 960, twice the default GameResolution width, and it is not recomputed if
 * GameResolution changes. MaxPlayers defaults to 6, the same count that MultiplayerInt and
 * MultiplayerFloat fix as a constant, so changing it does not resize those arrays. The static
 * Singleton is a settable slot that this class never assigns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CalteRia.Data
{
    /// <summary>
    /// Inherits Filename and the GameLoaded and EditorLoaded hooks from GlobalSettings without
    /// overriding them, so loading only fills these properties.
    /// </summary>
    public class EngineSettings : GlobalSettings
    {
        //
        // Debug
        //

        [Category("Debug")]
        public Boolean AssertOnPlayfieldCollisionStepTooSmall { get; set; } = true;

        //
        // Renderer
        //

        [Category("Renderer")]
        public Microsoft.Xna.Framework.Vector2 GameResolution { get; set; } = new Microsoft.Xna.Framework.Vector2(480.0f, 270.0f);

        /// <summary>
        /// An integer number of degrees; the default 10 divides 360 into 36 equal steps.
        /// </summary>
        [Category("Renderer")]
        public Int32 CircleDegreeIncrement { get; set; } = 10;

        [Category("Renderer")]
        public Single ShadowOpacity { get; set; } = 0.75f;

        /// <summary>
        /// A plain string; a RenderPriorityID built from it resolves through
        /// RenderPriorityManager.GetPriorityInfo, which yields null for a name missing from the
        /// loaded list.
        /// </summary>
        [Category("Renderer")]
        public String ShadowPriority { get; set; } = "BG/Overlay02";

        /// <summary>
        /// The three-argument XNA Color constructor sets alpha to 255, so this default is fully
        /// opaque.
        /// </summary>
        [Category("Renderer")]
        public Microsoft.Xna.Framework.Color DefaultFontGradientColor { get; set; } = new Microsoft.Xna.Framework.Color(255, 251, 63);

        /// <summary>
        /// Color.White is also fully opaque, so the default gradient runs between two opaque
        /// colours.
        /// </summary>
        [Category("Renderer")]
        public Microsoft.Xna.Framework.Color DefaultFontGradientColor2 { get; set; } = Microsoft.Xna.Framework.Color.White;

        [Category("Renderer")]
        public Boolean DefaultFontGradientSmooth { get; set; } = true;

        //
        // Camera
        //

        [Category("Camera")]
        public Microsoft.Xna.Framework.Vector2 CameraDeadzoneHorizontal { get; set; } = new Microsoft.Xna.Framework.Vector2(8.0f, 28.0f);

        /// <summary>
        /// Unlike the horizontal deadzone, both components here default to 8.
        /// </summary>
        [Category("Camera")]
        public Microsoft.Xna.Framework.Vector2 CameraDeadzoneVertical { get; set; } = new Microsoft.Xna.Framework.Vector2(8.0f, 8.0f);

        /// <summary>
        /// A verbatim string, so the backslash is a literal path separator and not an escape.
        /// </summary>
        [Category("Camera")]
        [ActorPath]
        public String DefaultCameraTemplate { get; set; } = @"GameCamera\GameCamera";

        //
        // Networking
        //
        [Category("Networking")]
        public Boolean HasOnlineMultiplayer { get; set; } = false;

        [Category("Networking")]
        [Description("Do all local players have authority on themselves? " +
            "This means this is not strictly a server-client setup; it means players " +
            "have authority on their machine and replicate to all others including the " +
            "host.")]
        public Boolean LocalPlayersAuthoritative { get; set; } = true;

        /// <summary>
        /// The integer literal converts implicitly to the Single value 5.0.
        /// </summary>
        [Category("Networking")]
        public Single NetworkActorPositionCorrectionThreshold { get; set; } = 5;

        //
        // Rumble
        //
        [Category("Rumble")]
        public Single LightRumble { get; set; } = 0.25f;

        /// <summary>
        /// The three rumble defaults rise evenly, 0.25, 0.5 and 0.75, leaving headroom below 1.
        /// </summary>
        [Category("Rumble")]
        public Single MidRumble { get; set; } = 0.5f;

        [Category("Rumble")]
        public Single BigRumble { get; set; } = 0.75f;

        //
        // UGC
        //

        [Category("UGC")]
        public List<String> UGCTagsToKeep { get; set; } = new List<String>();

        /// <summary>
        /// An integer count with default 30.
        /// </summary>
        [Category("UGC")]
        public Int32 UGCLimitToKeepIfNotOwner { get; set; } = 30;

        [Category("UGC")]
        public Boolean HasUGC { get; set; } = false;

        //
        // GameAnalytics
        //

        [Category("GameAnalytics")]
        public String GAGameKey { get; set; } = "";

        [Category("GameAnalytics")]
        public String GASecretKey { get; set; } = "";

        [Category("GameAnalytics")]
        public String GAApiKey { get; set; } = "";

        //
        // AutoScroll 
        //

        [Category("AutoScroll")]
        public Single AutoScrollEdgeSpawnOffset { get; set; } = (float)480 * 2;

        /// <summary>
        /// The comment sits between the attribute and the property, so the attribute still applies
        /// to this property.
        /// </summary>
        [Category("AutoScroll")]
        // Speed ratio of pickups.
        public Single AutoScrollPickupScrollSpeedFactor { get; set; } = 0.35f;

        [Category("AutoScroll")]
        // Speed ratio of particles.
        public Single AutoScrollParticleSpeedFactor { get; set; } = 0.35f;

        /// <summary>
        /// Active characters and ground hazards default to factor 1.0; dead characters, air
        /// hazards, pickups and particles all default to 0.35.
        /// </summary>
        [Category("AutoScroll")]
        public Single AutoScrollActiveCharacterSpeedFactor { get; set; } = 1.0f;

        [Category("AutoScroll")]
        public Single AutoScrollDeadCharacterSpeedFactor { get; set; } = 0.35f;

        [Category("AutoScroll")]
        public Single AutoScrollGroundHazardSpeedFactor { get; set; } = 1.0f;

        [Category("AutoScroll")]
        public Single AutoScrollAirHazardSpeedFactor { get; set; } = 0.35f;

        /// <summary>
        /// Default 128, a Single like the spawn offset.
        /// </summary>
        [Category("AutoScroll")]
        public Single AutoScrollDespawnBorder { get; set; } = 128.0f;

        [Category("AutoScroll")]
        public Single AutoScrollHazardWarningTimeThreshold { get; set; } = 2.0f;

        //
        // Gameplay
        //
        [Category("Gameplay")]
        public Int32 MaxPlayers { get; set; } = 6;

        [Category("Gameplay")]
        public Boolean Default3DScenes { get; set; } = false;

        /// <summary>
        /// Same defaults as the constants in GlobalEngineSettings; changing this property does not
        /// change those compile-time values.
        /// </summary>
        [Category("Gameplay")]
        public Single AttackFreezeDuration { get; set; } = 0.1f;

        [Category("Gameplay")]
        public Single DamageTakerInvulnerabilityDuration { get; set; } = 1.00f;

        [Category("Gameplay")]
        public Single DamageTakerInvulnerabilityBlinkFrequency { get; set; } = 0.05f;

        //
        // Asset Paths
        //

        [Category("Assets")]
        public String GameFontList { get; set; } = @"Global\Fonts";

        /// <summary>
        /// Verbatim content paths with backslash separators, like GameFontList above.
        /// </summary>
        [Category("Assets")]
        public String ActionSets { get; set; } = @"Global\InputActionSets";

        [Category("Assets")]
        public String GameCursor { get; set; } = @"2d\Animations\HUD\Cursor\Cursor";

        //
        // Scene
        //

        [Category("Scene")]
        public Microsoft.Xna.Framework.Vector2 SceneSectorSize { get; set; } = new Microsoft.Xna.Framework.Vector2(512.0f, 512.0f);

        /// <summary>
        /// Integer reach, default 1, paired with the 512 by 512 SceneSectorSize.
        /// </summary>
        [Category("Scene")]
        public Int32 SceneSectorReach { get; set; } = 1;

        /// <summary>
        /// Start and stop fades both default to 0.5.
        /// </summary>
        [Category("Scene")]
        public Single StartTriggeredFadeDuration { get; set; } = 0.5f;

        [Category("Scene")]
        public Single StopTriggeredFadeDuration { get; set; } = 0.5f;

        /// <summary>
        /// Audio settings follow the Scene group without their own header comment; the Category
        /// attribute alone groups them.
        /// </summary>
        [Category("Audio")]
        public String SoundsSettings { get; set; } = @"Audio\SoundsSettings";

        /// <summary>
        /// Music, sound and voice-over volumes all default to 0.8; the video factor defaults to
        /// 1.0.
        /// </summary>
        [Category("Audio")]
        public Single DefaultMusicVolume { get; set; } = 0.8f;

        [Category("Audio")]
        public Single DefaultSoundVolume { get; set; } = 0.8f;

        [Category("Audio")]
        public Single DefaultVoiceOverVolume { get; set; } = 0.8f;

        [Category("Audio")]
        public Single VideoVolumeFactor { get; set; } = 1.0f;

        //
        // Save System
        //
        [Category("Save System")]
        public String SaveSystemFilename { get; set; } = "gamesave.sav";

        /// <summary>
        /// Integer slot count, default 1.
        /// </summary>
        [Category("Save System")]
        public Int32 SaveSlots { get; set; } = 1;

        [Category("Save System")]
        [Description("On a single account share the save file. PC only supports " +
            "one account. Most consoles support multiple accounts.")]
        public Boolean ShareSavePerAccount { get; set; } = false;

        //
        // Menu
        //

        [Category("Menu")]
        public Boolean ButtonDisplayIgnoreButtonSize { get; set; } = false;

        /// <summary>
        /// The button, text and icon offsets are separate Vector2 values; only the button can also
        /// be vertically centred by the flag below.
        /// </summary>
        [Category("Menu")]
        public Microsoft.Xna.Framework.Vector2 ButtonDisplayButtonOffset { get; set; } = new Microsoft.Xna.Framework.Vector2(7.0f, 0.0f);

        [Category("Menu")]
        public Boolean ButtonDisplayButtonVerticalCenter { get; set; } = true;

        [Category("Menu")]
        public Microsoft.Xna.Framework.Vector2 ButtonDisplayTextOffset { get; set; } = new Microsoft.Xna.Framework.Vector2(1.0f, 1.0f);

        [Category("Menu")]
        public Microsoft.Xna.Framework.Vector2 ButtonDisplayIconOffset { get; set; } = new Microsoft.Xna.Framework.Vector2(2.0f, 0.0f);

        /// <summary>
        /// Mouse input defaults to off while touch and input hotswapping default to on.
        /// </summary>
        [Category("Menu")]
        public Boolean MenuAllowMouse { get; set; } = false;

        [Category("Menu")]
        public Boolean MenuAllowTouch { get; set; } = true;

        [Category("Menu")]
        public Boolean AllowHotswappingInputsOnPC { get; set; } = true;

        /// <summary>
        /// HUDTypeConverter supplies the editor conversion for this string; the default is empty.
        /// </summary>
        [Category("Menu")]
        [TypeConverter(typeof(HUDTypeConverter))]
        public String DefaultHUD { get; set; } = "";

        //
        // Achievements
        //
        [Category("Achievements")]
        public Direction ToastStartDirection { get; set; } = Direction.Left;

        /// <summary>
        /// Defaults to false, so the achievement name is not set unless enabled.
        /// </summary>
        [Category("Achievements")]
        public Boolean ToastSetAchievementName { get; set; } = false;

        /// <summary>
        /// Slide-in 0.3, show 3.0 and slide-out 0.1 give a default toast lifetime of 3.4.
        /// </summary>
        [Category("Achievements")]
        public Single ToastSlideInDuration { get; set; } = 0.3f;

        [Category("Achievements")]
        public Single ToastSlideOutDuration { get; set; } = 0.1f;

        [Category("Achievements")]
        public Single ToastShowDuration { get; set; } = 3.0f;

        //
        // DLC
        // 

        [Category("DLC")]
        public Single DLCMissingPopupOverlayFadeDuration { get; set; } = 0.3f;

        //
        // Epic Game Services settings
        //

        [Category("Epic")]
        public String EpicProductID { get; set; }

        /// <summary>
        /// These Epic strings, like EpicProductID above, have no initializer and so start as null.
        /// </summary>
        [Category("Epic")]
        public String EpicClientID { get; set; }

        [Category("Epic")]
        public String EpicClientSecret { get; set; }

        [Category("Epic")]
        public String EpicSandboxID { get; set; }

        [Category("Epic")]
        public String EpicDevIDDev { get; set; }

        [Category("Epic")]
        public String EpicDevIDRetail { get; set; }

        [Category("Epic")]
        public String EpicDevIDRetailChina { get; set; }

        /// <summary>
        /// A static property, so it is shared by all instances rather than being one of the stored
        /// settings.
        /// </summary>
        public static EngineSettings Singleton
        {
            get;
            set;
        }

        /// <summary>
        /// Int64 with no initializer, so it defaults to 0.
        /// </summary>
        [Category("Discord")]
        public Int64 DiscordClientID { get; set; }

        //
        // Path
        //

        public static readonly String FILENAME = "EngineSettings";

        /// <summary>
        /// This public parameterless constructor satisfies the new() constraint of
        /// GlobalSettings.CreateOrLoad.
        /// </summary>
        public EngineSettings() : base()
        {
        }
    }
}
