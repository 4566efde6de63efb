/*
 * Mirrors the game's options as properties of a save object. Most properties read and write live
 * engine singletons (audio mixer, localisation, renderer, input), so saving the instance captures
 * the current state and loading it pushes values straight back into the engine. The other
 * properties use static fields, which game code can read without an instance. The object is stored
 * as JSON in "Settings.cfg" and marked for cloud save. After the JSON is applied, DoneLoading
 * applies the display filter, settles the language and its asset packs, and then logs the user in.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;

using Paris;
using CalteRia.Context;
using CalteRia.System.AssetPacks;
using CalteRia.System.Localisation;
using CalteRia.Audio;
using CalteRia.Graphics;
using CalteRia.Save;
using CalteRia.System.Networking;
using Paris.System.Input;

namespace Paris.Game
{
	public class SettingsSaveGame : SaveBase
	{
		/// <summary>
		/// Used both as the starting Version and as the first Int32 written into the
		/// ControllerCustomization blob.
		/// </summary>
		private const int CURRENTVERSION = 16;
		public static readonly bool DefaultSprintOnAnalogFlick = false;
		public static readonly bool DefaultAutoBackAttack = false;

		public static WindowDisplayMode? ForceStartDisplayMode = null;
		/// <summary>
		/// These start values stand in for DisplayMode and ResolutionScale while Renderer.Singleton
		/// is null; their setters always write these fields first, so a value loaded before the
		/// renderer exists is not lost.
		/// </summary>
		public static WindowDisplayMode StartDisplayMode = Constants.FULLSCREEN ? WindowDisplayMode.BorderlessFullscreen : WindowDisplayMode.Windowed;
		public static float StartRendererScale = Renderer.DefaultScale;

		public static bool StaticVSync { get; set; } = true;

		/// <summary>
		/// Shared backing fields for the instance/Static* property pairs below, so a value set
		/// through either one is seen through both and outlives any single SettingsSaveGame
		/// instance.
		/// </summary>
		private static bool staticVibration = true;
		private static bool staticGrabEscapeType = true;
		private static bool staticShakingEnabled = true;
		private static bool staticForceClassicPalette = false;
		private static bool staticSprintOnAnalogFlick = false;
		private static bool staticAutoBackAttack = false;
		private static int staticTrackSelection = 0;

		private int currentVersion = CURRENTVERSION;
		public int Version
		{
			get { return currentVersion; }
			set { currentVersion = value; }
		}

		// Global
		public float MasterVolume
		{
			// The getters return the AudioManager's live levels; the setters pass the value
			// through ParisMath.Clamp with bounds 0 and 1 before storing it.
			get { return AudioManager.Singleton.MasterVolume; }
			set { AudioManager.Singleton.MasterVolume = ParisMath.Clamp(value, 0.0f, 1.0f); }
		}

		public float MusicVolume
		{
			get { return AudioManager.Singleton.MusicVolume; }
			set { AudioManager.Singleton.MusicVolume = ParisMath.Clamp(value, 0.0f, 1.0f); }
		}

		public float SoundVolume
		{
			get { return AudioManager.Singleton.SoundVolume; }
			set { AudioManager.Singleton.SoundVolume = ParisMath.Clamp(value, 0.0f, 1.0f); }
		}

		public float VoiceOverVolume
		{
			get { return AudioManager.Singleton.VoiceOverVolume; }
			set { AudioManager.Singleton.VoiceOverVolume = ParisMath.Clamp(value, 0.0f, 1.0f); }
		}

		public int Language
		{
			get { return LocManager.Singleton.CurrentLanguage; }
			set { LocManager.Singleton.CurrentLanguage = value; }
		}

		/// <summary>
		/// The setter only stores into this field while the getter reports LocManager's active
		/// language, so a loaded value takes effect only when DoneLoading calls SetLanguage with
		/// it.
		/// </summary>
		private string languageCodeName = "";
		public string LanguageCodeName
		{
			get { return LocManager.Singleton.LanguageCodeName; }
			set { this.languageCodeName = value; }
		}
		public string VoiceOverLanguageName
		{
			get { return LocManager.Singleton.VoiceOverLanguageName; }
			set { LocManager.Singleton.VoiceOverLanguageName = value; }
		}

		public WindowDisplayMode DisplayMode
		{
			get
			{
				// With no renderer yet, the last value given to the setter, or the start default,
				// is reported.
				if (Renderer.Singleton == null)
					return SettingsSaveGame.StartDisplayMode;
				else
					return Renderer.Singleton.DisplayMode;
			}
			set
			{
				SettingsSaveGame.StartDisplayMode = value;
				if (Renderer.Singleton != null)
				{
					var oldDisplayMode = Renderer.Singleton.DisplayMode;
				}
			}
		}

		public float ResolutionScale
		{
			get
			{
				if (Renderer.Singleton == null)
					return SettingsSaveGame.StartRendererScale;
				else
					return Renderer.Singleton.GameScale;
			}
			// The setter writes WindowedGameScale, while the getter reads GameScale from the
			// renderer.
			set
			{
				SettingsSaveGame.StartRendererScale = value;
				if (Renderer.Singleton != null)
					Renderer.Singleton.WindowedGameScale = value;
			}
		}

		public bool Vibration
		{
			get { return false; }
			set { SettingsSaveGame.StaticVibration = value; }
		}

		public int TrackSelection
		{
			get { return SettingsSaveGame.StaticTrackSelection; }
			set { SettingsSaveGame.StaticTrackSelection = value; }
		}

		public static bool StaticVibration
		{
			get { return false; }
			set
			{
				staticVibration = value;

				if (InputManagerBase.Singleton != null)
					for (int i = 0; i <= 5; i++) // See InputManager.DevicePlayerMap
						InputManagerBase.Singleton.AllowRumble[i] = false;
			}
		}

		public bool GrabEscapeType
		{
			get { return staticGrabEscapeType; }
			set { staticGrabEscapeType = value; }
		}

		public static bool StaticGrabEscapeType
		{
			get { return staticGrabEscapeType; }
			set { staticGrabEscapeType = value; }
		}

		public bool ShakingEnabled
		{
			get { return staticShakingEnabled; }
			set { staticShakingEnabled = value; }
		}

		public static bool StaticShakingEnabled
		{
			get { return staticShakingEnabled; }
			set { staticShakingEnabled = value; }
		}

		public bool ForceClassicPalette
		{
			get { return staticForceClassicPalette; }
			set { staticForceClassicPalette = value; }
		}

		public static bool StaticForceClassicPalette
		{
			get { return staticForceClassicPalette; }
			set { staticForceClassicPalette = value; }
		}
		
		public static string ForceLanguage { get; set; } = "";
		
		public bool SprintOnAnalogFlick
		{
			get { return staticSprintOnAnalogFlick; }
			set { staticSprintOnAnalogFlick = value; }
		}

		public static bool StaticSprintOnAnalogFlick
		{
			get { return SettingsSaveGame.staticSprintOnAnalogFlick; }
			set { SettingsSaveGame.staticSprintOnAnalogFlick = value; }
		}
		
		public bool AutoBackAttack
		{
			get { return staticAutoBackAttack; }
			set { staticAutoBackAttack = value; }
		}

		public static bool StaticAutoBackAttack
		{
			get { return SettingsSaveGame.staticAutoBackAttack; }
			set { SettingsSaveGame.staticAutoBackAttack = value; }
		}

		public static int StaticTrackSelection
		{
			get { return SettingsSaveGame.staticTrackSelection; }
			set
			{
				SettingsSaveGame.staticTrackSelection = value;
				
				// 0 clears the music search path and 1 points it at "Remix"; any other value is
				// stored but leaves the search path unchanged.
				switch(value)
				{
					case 0:
						AudioManager.Singleton.SetMusicSearchPath("");
						break;
					case 1:
						AudioManager.Singleton.SetMusicSearchPath("Remix");
						break;
				}
			}
		}
		
		public int DisplayFilterType
		{
			get { return StaticDisplayFilterType; }
			set { StaticDisplayFilterType = value; }
		}
		
		public static int StaticDisplayFilterType { get; set; }
		
		public int ButtonDisplayType
		{
			get
			{
				return StaticButtonDisplayType;
			}
			
			set
			{
				// Also pushed to InputManagerBase.DisplayButtonsType, so a loaded value changes
				// the button display right away.
				StaticButtonDisplayType = value;
				InputManagerBase.DisplayButtonsType = value;
			}
		}
		
		public static int StaticButtonDisplayType { get; set; }

		public bool DualStickMode
		{
			get
			{
				return InputManagerBase.DualStickMode;
			}

			set
			{
				InputManagerBase.DualStickMode = value;
			}
		}
		
		public bool IsUsingAlternateTitleScreenMusic
		{
			get
			{
				return SettingsSaveGame.StaticIsUsingAlternateTitleScreenMusic;
			}
			
			set
			{
				SettingsSaveGame.StaticIsUsingAlternateTitleScreenMusic = value;
			}
		}
		
		public static bool StaticIsUsingAlternateTitleScreenMusic { get; set; }

		/// <summary>
		/// The blob is one Int32 version followed by InputActionManager's own data. The getter
		/// always writes CURRENTVERSION, not the Version property. The setter reads that Int32
		/// first and hands it to ReadSave with the reader positioned just after it.
		/// </summary>
		public byte[] ControllerCustomization
		{
			get
			{
				MemoryStream memoryStream = new MemoryStream();
				BinaryWriter writer = new BinaryWriter(memoryStream);

				writer.Write(CURRENTVERSION);

				InputActionManager.Singleton.WriteSave(writer);

				return memoryStream.ToArray();
			}
			set
			{
				MemoryStream memoryStream = new MemoryStream(value);
				BinaryReader reader = new BinaryReader(memoryStream);
				int version = reader.ReadInt32();

				InputActionManager.Singleton.ReadSave(reader, version);
			}
		}

		public int PadXAxis
		{
			get { return InputData.PadXAxis; }
			set { InputData.PadXAxis = value; }
		}

		public int PadYAxis
		{
			get { return InputData.PadYAxis; }
			set { InputData.PadYAxis = value; }
		}

		public int PadScale
		{
			get { return InputData.PadScale; }
			set { InputData.PadScale = value; }
		}

		public int ButtonsXAxis
		{
			get { return InputData.ButtonsXAxis; }
			set { InputData.ButtonsXAxis = value; }
		}

		public int ButtonsYAxis
		{
			get { return InputData.ButtonsYAxis; }
			set { InputData.ButtonsYAxis = value; }
		}

		public int ButtonsScale
		{
			get { return InputData.ButtonsScale; }
			set { InputData.ButtonsScale = value; }
		}

		public int ButtonsSpacing
		{
			get { return InputData.ButtonsSpacing; }
			set { InputData.ButtonsSpacing = value; }
		}

		/// <summary>
		/// Timestamp since the last time the user was asked to provide a store review.
		/// </summary>
		public long LastStoreReviewRequest
		{
			get { return StoreReview.LastStoreReviewRequestTimestamp; }
			set { StoreReview.LastStoreReviewRequestTimestamp = value; }
		}

		/// <summary>
		/// Settings are flagged for cloud storage and are always written as JSON, per WriteType
		/// below.
		/// </summary>
		public override bool CloudSave 
		{
			get { return true; }
		}

		public override SaveWriteType WriteType
		{
			get { return SaveWriteType.Json; }
		}

		public override string Filename 
		{
			get { return "Settings.cfg"; }
		}

		/// <summary>
		/// Reset also sets track selection back to 0 through the static setter, which clears the
		/// music search path.
		/// </summary>
		public override void Reset ()
		{
			base.Reset ();
			RequestLoad = true; // To save right away
			
			SettingsSaveGame.StaticTrackSelection = 0;
		}
		
		/// <summary>
		/// WriteType is Json, so the binary Read and Write paths are never meant to run; calling
		/// either one throws NotImplementedException.
		/// </summary>
		public override bool Read(BinaryReader reader, int version)
		{
			throw new NotImplementedException("Don't bother with binary settings on mobile (L). Use JSON instead!");
		}
		
		public override void Write(BinaryWriter writer)
		{
			throw new NotImplementedException("Don't bother with binary settings on mobile (W). Use JSON instead!");
		}

		/// <summary>
		/// Runs after the properties have been filled from the save, so the language field and
		/// DisplayFilterType already hold the loaded values here.
		/// </summary>
		public override void DoneLoading()
		{
			base.DoneLoading();

			ContextManager.Singleton.ApplyDisplayFilter(DisplayFilterType);

			LocManager.Singleton.SetLanguage(this.languageCodeName);
			
			// ForceLanguage overrides the saved language for this load only and is then cleared.
			// With ForceLanguage "fr", for example, the language is set from the save, then to
			// "fr", and ForceLanguage is emptied, so the next load uses the saved language again.
			if(!string.IsNullOrEmpty(ForceLanguage))
			{
				LocManager.Singleton.SetLanguage(ForceLanguage);
				ForceLanguage = "";
			}

			// The start enabled the packs of the language in force before the settings were read:
			// they follow the loaded languages, as leaving Options makes them.
			if (AssetPackManager.Enabled)
			{
				// The text and sound pack is looked up by LanguageCodeName and the voice pack by
				// VoiceOverLanguageName, so the two can differ. This must follow the SetLanguage
				// calls above so that it uses the final language names.
				AssetPackManager.Singleton.DisableActiveLanguagePacks();
				AssetPackManager.Singleton.EnablePack(AssetPackManager.Singleton.FindPackByLanguage(LocManager.Singleton.LanguageCodeName), AssetPackEnableFlags.Content | AssetPackEnableFlags.Sound);
				AssetPackManager.Singleton.EnablePack(AssetPackManager.Singleton.FindPackByLanguage(LocManager.Singleton.VoiceOverLanguageName), AssetPackEnableFlags.Voice);
			}

			// IMPORTANT: After we're done loading settings, LogIn user!
			NetworkManagerBase.Singleton.LogIn();
		}
	}
}
