/*
 * Converts an EngineSettings object to and from a flat binary stream, one field after another in a
 * fixed order. Read creates the object when none is passed and lets the GlobalSettings base reader
 * take its part of the stream first. It then reads each setting. Write emits the base part and
 * then the same fields in the same order. BinaryReader has no field markers, so the two method
 * bodies must stay in exact step: adding, removing or reordering a field on one side only shifts
 * every later value. GetDependencies reports the type names this format relies on.
 */
using CalteRia.Data;
using Microsoft.Xna.Framework;
using CalteRia;
using System.Collections.Generic;

namespace ParisSerializer
{
	public class EngineSettingsReadWriter : GlobalSettingsReadWriter
	{
		public override string LinkedClass() { return typeof(EngineSettings).FullName; }
		public override int VERSION { get { return 1276100907; } }

		/// <summary>
		/// Fills obj from the stream. When obj is null, a new EngineSettings is made first so that
		/// base.Read and the field reads below all work on the same instance, which the caller gets
		/// back through ref. If obj is some other type, the as cast yields null and the first field
		/// assignment throws.
		/// </summary>
		public override void Read(System.IO.BinaryReader reader, ref object obj)
		{
			// This must happen before base.Read, because GlobalSettingsReadWriter.Read creates no
			// object of its own.
			if (obj == null) obj = new EngineSettings();
			// The base part comes first in the stream, matching base.Write being called first in
			// Write.
			base.Read(reader, ref obj);
			EngineSettings engine_settings = obj as EngineSettings;
			// Strings come back exactly as written. A setting that was null when saved reads back
			// as an empty string, since Write stores null as "".
			engine_settings.ActionSets = reader.ReadString();
			engine_settings.AllowHotswappingInputsOnPC = reader.ReadBoolean();
			engine_settings.AssertOnPlayfieldCollisionStepTooSmall = reader.ReadBoolean();
			engine_settings.AttackFreezeDuration = reader.ReadSingle();
			engine_settings.AutoScrollActiveCharacterSpeedFactor = reader.ReadSingle();
			engine_settings.AutoScrollAirHazardSpeedFactor = reader.ReadSingle();
			engine_settings.AutoScrollDeadCharacterSpeedFactor = reader.ReadSingle();
			engine_settings.AutoScrollDespawnBorder = reader.ReadSingle();
			engine_settings.AutoScrollEdgeSpawnOffset = reader.ReadSingle();
			engine_settings.AutoScrollGroundHazardSpeedFactor = reader.ReadSingle();
			engine_settings.AutoScrollHazardWarningTimeThreshold = reader.ReadSingle();
			engine_settings.AutoScrollParticleSpeedFactor = reader.ReadSingle();
			engine_settings.AutoScrollPickupScrollSpeedFactor = reader.ReadSingle();
			engine_settings.BigRumble = reader.ReadSingle();
			// Vector2 values are stored as two floats, X then Y, and the two temporaries keep that
			// order explicit. For example, an offset of (4, -2) is read as 4 and then -2.
			float v_4 = reader.ReadSingle();
			float v_5 = reader.ReadSingle();
			engine_settings.ButtonDisplayButtonOffset = new Vector2(v_4, v_5);
			engine_settings.ButtonDisplayButtonVerticalCenter = reader.ReadBoolean();
			float v_6 = reader.ReadSingle();
			float v_7 = reader.ReadSingle();
			engine_settings.ButtonDisplayIconOffset = new Vector2(v_6, v_7);
			engine_settings.ButtonDisplayIgnoreButtonSize = reader.ReadBoolean();
			float v_8 = reader.ReadSingle();
			float v_9 = reader.ReadSingle();
			engine_settings.ButtonDisplayTextOffset = new Vector2(v_8, v_9);
			float v_10 = reader.ReadSingle();
			float v_11 = reader.ReadSingle();
			engine_settings.CameraDeadzoneHorizontal = new Vector2(v_10, v_11);
			float v_12 = reader.ReadSingle();
			float v_13 = reader.ReadSingle();
			engine_settings.CameraDeadzoneVertical = new Vector2(v_12, v_13);
			// This is read as Int32 to match the int written in Write. A ReadSingle here would
			// take the same four bytes but misread them.
			engine_settings.CircleDegreeIncrement = reader.ReadInt32();
			engine_settings.DamageTakerInvulnerabilityBlinkFrequency = reader.ReadSingle();
			engine_settings.DamageTakerInvulnerabilityDuration = reader.ReadSingle();
			engine_settings.Default3DScenes = reader.ReadBoolean();
			engine_settings.DefaultCameraTemplate = reader.ReadString();
			// Each color takes four single bytes in R, G, B, A order, matching the component order
			// Write uses and the Color(r, g, b, a) constructor.
			byte v_14 = reader.ReadByte();
			byte v_15 = reader.ReadByte();
			byte v_16 = reader.ReadByte();
			byte v_17 = reader.ReadByte();
			engine_settings.DefaultFontGradientColor = new Color(v_14, v_15, v_16, v_17);
			byte v_18 = reader.ReadByte();
			byte v_19 = reader.ReadByte();
			byte v_20 = reader.ReadByte();
			byte v_21 = reader.ReadByte();
			engine_settings.DefaultFontGradientColor2 = new Color(v_18, v_19, v_20, v_21);
			engine_settings.DefaultFontGradientSmooth = reader.ReadBoolean();
			engine_settings.DefaultHUD = reader.ReadString();
			engine_settings.DefaultMusicVolume = reader.ReadSingle();
			engine_settings.DefaultSoundVolume = reader.ReadSingle();
			engine_settings.DefaultVoiceOverVolume = reader.ReadSingle();
			// ReadInt64 consumes eight bytes here. The identifier and key fields after it are
			// length-prefixed strings.
			engine_settings.DiscordClientID = reader.ReadInt64();
			engine_settings.DLCMissingPopupOverlayFadeDuration = reader.ReadSingle();
			engine_settings.EpicClientID = reader.ReadString();
			engine_settings.EpicClientSecret = reader.ReadString();
			engine_settings.EpicDevIDDev = reader.ReadString();
			engine_settings.EpicDevIDRetail = reader.ReadString();
			engine_settings.EpicDevIDRetailChina = reader.ReadString();
			engine_settings.EpicProductID = reader.ReadString();
			engine_settings.EpicSandboxID = reader.ReadString();
			engine_settings.GAApiKey = reader.ReadString();
			engine_settings.GAGameKey = reader.ReadString();
			engine_settings.GameCursor = reader.ReadString();
			engine_settings.GameFontList = reader.ReadString();
			// The resolution is stored as two floats even though it counts whole pixels, so 1920
			// by 1080 travels as 1920.0f and then 1080.0f.
			float v_64 = reader.ReadSingle();
			float v_65 = reader.ReadSingle();
			engine_settings.GameResolution = new Vector2(v_64, v_65);
			engine_settings.GASecretKey = reader.ReadString();
			engine_settings.HasOnlineMultiplayer = reader.ReadBoolean();
			engine_settings.HasUGC = reader.ReadBoolean();
			engine_settings.LightRumble = reader.ReadSingle();
			engine_settings.LocalPlayersAuthoritative = reader.ReadBoolean();
			engine_settings.MaxPlayers = reader.ReadInt32();
			engine_settings.MenuAllowMouse = reader.ReadBoolean();
			engine_settings.MenuAllowTouch = reader.ReadBoolean();
			engine_settings.MidRumble = reader.ReadSingle();
			engine_settings.NetworkActorPositionCorrectionThreshold = reader.ReadSingle();
			engine_settings.SaveSlots = reader.ReadInt32();
			engine_settings.SaveSystemFilename = reader.ReadString();
			engine_settings.SceneSectorReach = reader.ReadInt32();
			float v_78 = reader.ReadSingle();
			float v_79 = reader.ReadSingle();
			engine_settings.SceneSectorSize = new Vector2(v_78, v_79);
			engine_settings.ShadowOpacity = reader.ReadSingle();
			engine_settings.ShadowPriority = reader.ReadString();
			engine_settings.ShareSavePerAccount = reader.ReadBoolean();
			engine_settings.SoundsSettings = reader.ReadString();
			engine_settings.StartTriggeredFadeDuration = reader.ReadSingle();
			engine_settings.StopTriggeredFadeDuration = reader.ReadSingle();
			engine_settings.ToastSetAchievementName = reader.ReadBoolean();
			engine_settings.ToastShowDuration = reader.ReadSingle();
			engine_settings.ToastSlideInDuration = reader.ReadSingle();
			engine_settings.ToastSlideOutDuration = reader.ReadSingle();
			// The enum travels as its underlying Int32 value and is cast back without a range
			// check. A number with no matching Direction member still loads as that raw value.
			engine_settings.ToastStartDirection = (Direction)reader.ReadInt32();
			engine_settings.UGCLimitToKeepIfNotOwner = reader.ReadInt32();
			// The list is stored as an Int32 count followed by that many strings. With a count of
			// 0 the loop is skipped and the list is left as it was.
			int count1 = reader.ReadInt32();
			for (int i = 0; i < count1; i++)
			{
				string v_80 = reader.ReadString();
				// Entries are appended to whatever UGCTagsToKeep already holds rather than
				// replacing it.
				engine_settings.UGCTagsToKeep.Add(v_80);
			}
			// This is read last, mirroring its position as the final write in Write.
			engine_settings.VideoVolumeFactor = reader.ReadSingle();
		}

		/// <summary>
		/// Writes obj as this type's stream image: the base part first, then each field in the
		/// order Read expects. writeType is only passed through to the base writer; this method
		/// does not look at it itself.
		/// </summary>
		public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType = true)
		{
			base.Write(writer, obj, writeType);
			EngineSettings engine_settings = obj as EngineSettings;
			// BinaryWriter.Write(string) throws ArgumentNullException on null, so a null string is
			// written as "". As a result, null is not preserved across a save and load.
			writer.Write(engine_settings.ActionSets == null ? "" : engine_settings.ActionSets);
			writer.Write(engine_settings.AllowHotswappingInputsOnPC);
			writer.Write(engine_settings.AssertOnPlayfieldCollisionStepTooSmall);
			writer.Write(engine_settings.AttackFreezeDuration);
			writer.Write(engine_settings.AutoScrollActiveCharacterSpeedFactor);
			writer.Write(engine_settings.AutoScrollAirHazardSpeedFactor);
			writer.Write(engine_settings.AutoScrollDeadCharacterSpeedFactor);
			writer.Write(engine_settings.AutoScrollDespawnBorder);
			writer.Write(engine_settings.AutoScrollEdgeSpawnOffset);
			writer.Write(engine_settings.AutoScrollGroundHazardSpeedFactor);
			writer.Write(engine_settings.AutoScrollHazardWarningTimeThreshold);
			writer.Write(engine_settings.AutoScrollParticleSpeedFactor);
			writer.Write(engine_settings.AutoScrollPickupScrollSpeedFactor);
			writer.Write(engine_settings.BigRumble);
			// Vector2 is split into X then Y, the order Read rebuilds it in.
			writer.Write(engine_settings.ButtonDisplayButtonOffset.X);
			writer.Write(engine_settings.ButtonDisplayButtonOffset.Y);
			writer.Write(engine_settings.ButtonDisplayButtonVerticalCenter);
			writer.Write(engine_settings.ButtonDisplayIconOffset.X);
			writer.Write(engine_settings.ButtonDisplayIconOffset.Y);
			writer.Write(engine_settings.ButtonDisplayIgnoreButtonSize);
			writer.Write(engine_settings.ButtonDisplayTextOffset.X);
			writer.Write(engine_settings.ButtonDisplayTextOffset.Y);
			writer.Write(engine_settings.CameraDeadzoneHorizontal.X);
			writer.Write(engine_settings.CameraDeadzoneHorizontal.Y);
			writer.Write(engine_settings.CameraDeadzoneVertical.X);
			writer.Write(engine_settings.CameraDeadzoneVertical.Y);
			writer.Write(engine_settings.CircleDegreeIncrement);
			writer.Write(engine_settings.DamageTakerInvulnerabilityBlinkFrequency);
			writer.Write(engine_settings.DamageTakerInvulnerabilityDuration);
			writer.Write(engine_settings.Default3DScenes);
			writer.Write(engine_settings.DefaultCameraTemplate == null ? "" : engine_settings.DefaultCameraTemplate);
			// Color components go out as one byte each in R, G, B, A order, four bytes per color.
			writer.Write(engine_settings.DefaultFontGradientColor.R);
			writer.Write(engine_settings.DefaultFontGradientColor.G);
			writer.Write(engine_settings.DefaultFontGradientColor.B);
			writer.Write(engine_settings.DefaultFontGradientColor.A);
			writer.Write(engine_settings.DefaultFontGradientColor2.R);
			writer.Write(engine_settings.DefaultFontGradientColor2.G);
			writer.Write(engine_settings.DefaultFontGradientColor2.B);
			writer.Write(engine_settings.DefaultFontGradientColor2.A);
			writer.Write(engine_settings.DefaultFontGradientSmooth);
			writer.Write(engine_settings.DefaultHUD == null ? "" : engine_settings.DefaultHUD);
			writer.Write(engine_settings.DefaultMusicVolume);
			writer.Write(engine_settings.DefaultSoundVolume);
			writer.Write(engine_settings.DefaultVoiceOverVolume);
			writer.Write(engine_settings.DiscordClientID);
			writer.Write(engine_settings.DLCMissingPopupOverlayFadeDuration);
			writer.Write(engine_settings.EpicClientID == null ? "" : engine_settings.EpicClientID);
			writer.Write(engine_settings.EpicClientSecret == null ? "" : engine_settings.EpicClientSecret);
			writer.Write(engine_settings.EpicDevIDDev == null ? "" : engine_settings.EpicDevIDDev);
			writer.Write(engine_settings.EpicDevIDRetail == null ? "" : engine_settings.EpicDevIDRetail);
			writer.Write(engine_settings.EpicDevIDRetailChina == null ? "" : engine_settings.EpicDevIDRetailChina);
			writer.Write(engine_settings.EpicProductID == null ? "" : engine_settings.EpicProductID);
			writer.Write(engine_settings.EpicSandboxID == null ? "" : engine_settings.EpicSandboxID);
			writer.Write(engine_settings.GAApiKey == null ? "" : engine_settings.GAApiKey);
			writer.Write(engine_settings.GAGameKey == null ? "" : engine_settings.GAGameKey);
			writer.Write(engine_settings.GameCursor == null ? "" : engine_settings.GameCursor);
			writer.Write(engine_settings.GameFontList == null ? "" : engine_settings.GameFontList);
			writer.Write(engine_settings.GameResolution.X);
			writer.Write(engine_settings.GameResolution.Y);
			writer.Write(engine_settings.GASecretKey == null ? "" : engine_settings.GASecretKey);
			writer.Write(engine_settings.HasOnlineMultiplayer);
			writer.Write(engine_settings.HasUGC);
			writer.Write(engine_settings.LightRumble);
			writer.Write(engine_settings.LocalPlayersAuthoritative);
			writer.Write(engine_settings.MaxPlayers);
			writer.Write(engine_settings.MenuAllowMouse);
			writer.Write(engine_settings.MenuAllowTouch);
			writer.Write(engine_settings.MidRumble);
			writer.Write(engine_settings.NetworkActorPositionCorrectionThreshold);
			writer.Write(engine_settings.SaveSlots);
			writer.Write(engine_settings.SaveSystemFilename == null ? "" : engine_settings.SaveSystemFilename);
			writer.Write(engine_settings.SceneSectorReach);
			writer.Write(engine_settings.SceneSectorSize.X);
			writer.Write(engine_settings.SceneSectorSize.Y);
			writer.Write(engine_settings.ShadowOpacity);
			writer.Write(engine_settings.ShadowPriority == null ? "" : engine_settings.ShadowPriority);
			writer.Write(engine_settings.ShareSavePerAccount);
			writer.Write(engine_settings.SoundsSettings == null ? "" : engine_settings.SoundsSettings);
			writer.Write(engine_settings.StartTriggeredFadeDuration);
			writer.Write(engine_settings.StopTriggeredFadeDuration);
			writer.Write(engine_settings.ToastSetAchievementName);
			writer.Write(engine_settings.ToastShowDuration);
			writer.Write(engine_settings.ToastSlideInDuration);
			writer.Write(engine_settings.ToastSlideOutDuration);
			// The enum is cast to int so exactly four bytes are written, matching ReadInt32 in
			// Read.
			writer.Write((int)engine_settings.ToastStartDirection);
			writer.Write(engine_settings.UGCLimitToKeepIfNotOwner);
			// The count goes first so Read knows how many strings follow. For example, the tags
			// ["a", null] write 2, "a", "".
			writer.Write(engine_settings.UGCTagsToKeep.Count);
			for(int i = 0; i < engine_settings.UGCTagsToKeep.Count; i++)
			{
				// Null entries become "", which keeps the count equal to the number of strings
				// written.
				writer.Write(engine_settings.UGCTagsToKeep[i] == null ? "" : engine_settings.UGCTagsToKeep[i]);
			}
			writer.Write(engine_settings.VideoVolumeFactor);
		}

		/// <summary>
		/// Returns the base list extended with this reader-writer's assembly-qualified name and
		/// that of Direction, the one enum this format stores by cast.
		/// </summary>
		public override System.Collections.Generic.List<string> GetDependencies(object obj)
		{
			EngineSettings engine_settings = obj as EngineSettings;
			System.Collections.Generic.List<string> dependencyList = base.GetDependencies(obj);
			dependencyList.Add(typeof(EngineSettingsReadWriter).AssemblyQualifiedName);
			dependencyList.Add(typeof(Direction).AssemblyQualifiedName);
			return dependencyList;
		}
	}
}
