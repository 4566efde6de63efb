/*
 * Converts one game settings object to and from a flat binary stream. Read fills a settings
 * object, creating one when the caller passes null, by pulling values from a BinaryReader in one
 * fixed sequence. Write pushes the same properties to a BinaryWriter in that same sequence, so the
 * two methods must always change together. Read, Write and GetDependencies each call their
 * base-class counterpart first, so the inherited part of the record comes before every field
 * handled here. Nested values such as impulses and string pairs go through
 * BinaryContentManager.Singleton instead of being written field by field.
 */
using CalteRia;
using CalteRia.Data;
using CalteRia.Game.Data;
using CalteRia.System.Networking;
using CalteRia.Types;
using Paris.Game.Actor;
using Paris.System.Helper;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.IO;

namespace ParisSerializer
{
	/// <summary>
	/// Extends GlobalSettingsReadWriter rather than replacing it. Read, Write and GetDependencies
	/// each begin with the base call and then add this type's own fields or entries after the base
	/// ones.
	/// </summary>
	public class GameSettingsReadWriter : GlobalSettingsReadWriter
	{
		/// <summary>
		/// Returns the full name of the settings type as a plain string. It names the same type
		/// that Read instantiates and that Write and GetDependencies cast to, so renaming that type
		/// means updating this string as well as the casts.
		/// </summary>
		public override string LinkedClass()
		{
			return "Paris.Game.Data.GameSettings";
		}
		
		/// <summary>
		/// A fixed number for this record layout, returned unchanged on every access. This class
		/// never reads the value back or compares it with anything.
		/// </summary>
		public override int VERSION
		{
			get
			{
				return -1890751672;
			}
		}
		
		/// <summary>
		/// Deserializes into obj. The parameter is passed by ref so that a null input can be
		/// replaced with a new instance the caller sees. Values are taken strictly in sequence,
		/// with no per-field tags and no overall length. One extra or missing read therefore shifts
		/// every later value, which usually shows up as nonsense numbers or an EndOfStreamException
		/// near the end.
		/// </summary>
		public override void Read(BinaryReader reader, ref object obj)
		{
			// A caller that already holds an instance has it filled in place. The lists on that
			// instance are appended to further down, not cleared first.
			if (obj == null)
			{
				obj = new Paris.Game.Data.GameSettings();
			}
			
			// The base fields sit at the front of the stream, so this call must come before any
			// read of this class's own fields. It receives the same ref, so it works on the
			// instance created just above.
			base.Read(reader, ref obj);
			
			// If a non-null obj of some other type was passed in, this cast throws
			// InvalidCastException after the base fields have already been consumed.
			Paris.Game.Data.GameSettings data = (Paris.Game.Data.GameSettings)obj;
			// A difficulty-scaled integer is stored as three consecutive Int32 values, Easy then
			// Normal then Hard, 12 bytes in all. For example, stored values 100, 200 and 300
			// become a DifficultyInt with Easy 100, Normal 200 and Hard 300. The zero initialisers
			// are always overwritten before use.
			int arcadeLevelCompleteScoreRewardEasy = 0;
			int arcadeLevelCompleteScoreRewardNormal = 0;
			int arcadeLevelCompleteScoreRewardHard = 0;
			arcadeLevelCompleteScoreRewardEasy = reader.ReadInt32();
			arcadeLevelCompleteScoreRewardNormal = reader.ReadInt32();
			arcadeLevelCompleteScoreRewardHard = reader.ReadInt32();
			data.ArcadeLevelCompleteScoreReward = new DifficultyInt(arcadeLevelCompleteScoreRewardEasy, arcadeLevelCompleteScoreRewardNormal, arcadeLevelCompleteScoreRewardHard);
			// A plain Int32, four little-endian bytes, sitting between two difficulty triples.
			// Reading it as a triple would swallow eight bytes of the next setting.
			data.ArcadeScoreForLife = reader.ReadInt32();
			int arcadeStartingContinueCountEasy = 0;
			int arcadeStartingContinueCountNormal = 0;
			int arcadeStartingContinueCountHard = 0;
			arcadeStartingContinueCountEasy = reader.ReadInt32();
			arcadeStartingContinueCountNormal = reader.ReadInt32();
			arcadeStartingContinueCountHard = reader.ReadInt32();
			data.ArcadeStartingContinueCount = new DifficultyInt(arcadeStartingContinueCountEasy, arcadeStartingContinueCountNormal, arcadeStartingContinueCountHard);
			int arcadeStartingLifeCountEasy = 0;
			int arcadeStartingLifeCountNormal = 0;
			int arcadeStartingLifeCountHard = 0;
			arcadeStartingLifeCountEasy = reader.ReadInt32();
			arcadeStartingLifeCountNormal = reader.ReadInt32();
			arcadeStartingLifeCountHard = reader.ReadInt32();
			data.ArcadeStartingLifeCount = new DifficultyInt(arcadeStartingLifeCountEasy, arcadeStartingLifeCountNormal, arcadeStartingLifeCountHard);
			// Floats are read with ReadSingle: four bytes each, in IEEE 754 single precision. The
			// three backflip values come in the order acceleration, deceleration, speed.
			data.BackflipAcceleration = reader.ReadSingle();
			data.BackflipDeceleration = reader.ReadSingle();
			data.BackflipSpeed = reader.ReadSingle();
			// A Range is stored as two floats, Min first and then Max, 8 bytes. Nothing here
			// checks that Min does not exceed Max, so a stored pair such as 3.0 then 1.0 is kept
			// exactly as read.
			float backKickBackDetectionDepthMin = 0f;
			float backKickBackDetectionDepthMax = 0f;
			backKickBackDetectionDepthMin = reader.ReadSingle();
			backKickBackDetectionDepthMax = reader.ReadSingle();
			data.BackKickBackDetectionDepth = new Range(backKickBackDetectionDepthMin, backKickBackDetectionDepthMax);
			// The back-kick detection data alternates Range and float: back depth range, back
			// length, front depth range, front length. Write uses the same alternation.
			data.BackKickBackDetectionLength = reader.ReadSingle();
			float backKickFrontDetectionDepthMin = 0f;
			float backKickFrontDetectionDepthMax = 0f;
			backKickFrontDetectionDepthMin = reader.ReadSingle();
			backKickFrontDetectionDepthMax = reader.ReadSingle();
			data.BackKickFrontDetectionDepth = new Range(backKickFrontDetectionDepthMin, backKickFrontDetectionDepthMax);
			data.BackKickFrontDetectionLength = reader.ReadSingle();
			data.BlockShakeAmplitude = reader.ReadSingle();
			data.BlockShakeDuration = reader.ReadSingle();
			data.BlockShakeFrequency = reader.ReadSingle();
			// A color takes four single bytes in R, G, B, A order, so each channel runs from 0 to
			// 255 and a whole color is 4 bytes. For example, stored bytes 255, 0, 0, 128 give a
			// red with alpha 128.
			byte bossHealthBlinkColorR = 0;
			byte bossHealthBlinkColorG = 0;
			byte bossHealthBlinkColorB = 0;
			byte bossHealthBlinkColorA = 0;
			bossHealthBlinkColorR = reader.ReadByte();
			bossHealthBlinkColorG = reader.ReadByte();
			bossHealthBlinkColorB = reader.ReadByte();
			bossHealthBlinkColorA = reader.ReadByte();
			data.BossHealthBlinkColor = new Microsoft.Xna.Framework.Color(bossHealthBlinkColorR, bossHealthBlinkColorG, bossHealthBlinkColorB, bossHealthBlinkColorA);
			// The boss health blink values come in three tiers (faster, fastest, standard), each
			// as fade-in duration, fade-out duration and HP ratio, with the opacity step count
			// placed between the fastest and standard tiers.
			data.BossHealthBlinkFasterFadeInDuration = reader.ReadSingle();
			data.BossHealthBlinkFasterFadeOutDuration = reader.ReadSingle();
			data.BossHealthBlinkFasterHPRatio = reader.ReadSingle();
			data.BossHealthBlinkFastestFadeInDuration = reader.ReadSingle();
			data.BossHealthBlinkFastestFadeOutDuration = reader.ReadSingle();
			data.BossHealthBlinkFastestHPRatio = reader.ReadSingle();
			// The step count is an Int32, while the durations and ratios around it are floats. If
			// the property's type changed, Write would pick a different overload and this read
			// would have to change with it.
			data.BossHealthBlinkOpacityStepCount = reader.ReadInt32();
			data.BossHealthBlinkStandardFadeInDuration = reader.ReadSingle();
			data.BossHealthBlinkStandardFadeOutDuration = reader.ReadSingle();
			data.BossHealthBlinkStandardHPRatio = reader.ReadSingle();
			// ReadBoolean consumes one byte and treats any non-zero value as true.
			data.BossHUDEnabled = reader.ReadBoolean();
			data.BossPostDeathWaitDuration = reader.ReadSingle();
			// Two Int32 score rewards back to back: first the cameo one, then the challenge one.
			data.CameoFoundScoreReward = reader.ReadInt32();
			data.ChallengeCompleteScoreReward = reader.ReadInt32();
			// The six challenge description colors run back to back, 24 bytes in total: fill
			// colors for completed, failed and update, then outline colors in that same order.
			// Write emits them in the same sequence.
			byte challengeDescriptionColorCompletedR = 0;
			byte challengeDescriptionColorCompletedG = 0;
			byte challengeDescriptionColorCompletedB = 0;
			byte challengeDescriptionColorCompletedA = 0;
			challengeDescriptionColorCompletedR = reader.ReadByte();
			challengeDescriptionColorCompletedG = reader.ReadByte();
			challengeDescriptionColorCompletedB = reader.ReadByte();
			challengeDescriptionColorCompletedA = reader.ReadByte();
			data.ChallengeDescriptionColorCompleted = new Microsoft.Xna.Framework.Color(challengeDescriptionColorCompletedR, challengeDescriptionColorCompletedG, challengeDescriptionColorCompletedB, challengeDescriptionColorCompletedA);
			byte challengeDescriptionColorFailedR = 0;
			byte challengeDescriptionColorFailedG = 0;
			byte challengeDescriptionColorFailedB = 0;
			byte challengeDescriptionColorFailedA = 0;
			challengeDescriptionColorFailedR = reader.ReadByte();
			challengeDescriptionColorFailedG = reader.ReadByte();
			challengeDescriptionColorFailedB = reader.ReadByte();
			challengeDescriptionColorFailedA = reader.ReadByte();
			data.ChallengeDescriptionColorFailed = new Microsoft.Xna.Framework.Color(challengeDescriptionColorFailedR, challengeDescriptionColorFailedG, challengeDescriptionColorFailedB, challengeDescriptionColorFailedA);
			byte challengeDescriptionColorUpdateR = 0;
			byte challengeDescriptionColorUpdateG = 0;
			byte challengeDescriptionColorUpdateB = 0;
			byte challengeDescriptionColorUpdateA = 0;
			challengeDescriptionColorUpdateR = reader.ReadByte();
			challengeDescriptionColorUpdateG = reader.ReadByte();
			challengeDescriptionColorUpdateB = reader.ReadByte();
			challengeDescriptionColorUpdateA = reader.ReadByte();
			data.ChallengeDescriptionColorUpdate = new Microsoft.Xna.Framework.Color(challengeDescriptionColorUpdateR, challengeDescriptionColorUpdateG, challengeDescriptionColorUpdateB, challengeDescriptionColorUpdateA);
			byte challengeDescriptionOutlineColorCompletedR = 0;
			byte challengeDescriptionOutlineColorCompletedG = 0;
			byte challengeDescriptionOutlineColorCompletedB = 0;
			byte challengeDescriptionOutlineColorCompletedA = 0;
			challengeDescriptionOutlineColorCompletedR = reader.ReadByte();
			challengeDescriptionOutlineColorCompletedG = reader.ReadByte();
			challengeDescriptionOutlineColorCompletedB = reader.ReadByte();
			challengeDescriptionOutlineColorCompletedA = reader.ReadByte();
			data.ChallengeDescriptionOutlineColorCompleted = new Microsoft.Xna.Framework.Color(challengeDescriptionOutlineColorCompletedR, challengeDescriptionOutlineColorCompletedG, challengeDescriptionOutlineColorCompletedB, challengeDescriptionOutlineColorCompletedA);
			byte challengeDescriptionOutlineColorFailedR = 0;
			byte challengeDescriptionOutlineColorFailedG = 0;
			byte challengeDescriptionOutlineColorFailedB = 0;
			byte challengeDescriptionOutlineColorFailedA = 0;
			challengeDescriptionOutlineColorFailedR = reader.ReadByte();
			challengeDescriptionOutlineColorFailedG = reader.ReadByte();
			challengeDescriptionOutlineColorFailedB = reader.ReadByte();
			challengeDescriptionOutlineColorFailedA = reader.ReadByte();
			data.ChallengeDescriptionOutlineColorFailed = new Microsoft.Xna.Framework.Color(challengeDescriptionOutlineColorFailedR, challengeDescriptionOutlineColorFailedG, challengeDescriptionOutlineColorFailedB, challengeDescriptionOutlineColorFailedA);
			byte challengeDescriptionOutlineColorUpdateR = 0;
			byte challengeDescriptionOutlineColorUpdateG = 0;
			byte challengeDescriptionOutlineColorUpdateB = 0;
			byte challengeDescriptionOutlineColorUpdateA = 0;
			challengeDescriptionOutlineColorUpdateR = reader.ReadByte();
			challengeDescriptionOutlineColorUpdateG = reader.ReadByte();
			challengeDescriptionOutlineColorUpdateB = reader.ReadByte();
			challengeDescriptionOutlineColorUpdateA = reader.ReadByte();
			data.ChallengeDescriptionOutlineColorUpdate = new Microsoft.Xna.Framework.Color(challengeDescriptionOutlineColorUpdateR, challengeDescriptionOutlineColorUpdateG, challengeDescriptionOutlineColorUpdateB, challengeDescriptionOutlineColorUpdateA);
			// A list is stored as an Int32 count followed by that many entries. A count of zero or
			// a negative count skips the loop and leaves the list as it was. Entries are added
			// with Add, so the list must already exist on the settings object before this runs.
			int challengeHurtFromTypeCount = 0;
			challengeHurtFromTypeCount = reader.ReadInt32();
			for (var i = 0; i < challengeHurtFromTypeCount; i += 1)
			{
				string item = default;
				// ReadString expects a 7-bit encoded length prefix followed by the characters,
				// encoded as UTF-8 by default. An empty string therefore costs one byte, and any
				// string shorter than 128 encoded bytes needs only a one-byte prefix.
				item = reader.ReadString();
				data.ChallengeHurtFromType.Add(item);
			}
			// Six more colors, for the challenge title, laid out like the description colors:
			// completed, failed and update fills, then the same three outlines. That makes another
			// 24 bytes.
			byte challengeTitleColorCompletedR = 0;
			byte challengeTitleColorCompletedG = 0;
			byte challengeTitleColorCompletedB = 0;
			byte challengeTitleColorCompletedA = 0;
			challengeTitleColorCompletedR = reader.ReadByte();
			challengeTitleColorCompletedG = reader.ReadByte();
			challengeTitleColorCompletedB = reader.ReadByte();
			challengeTitleColorCompletedA = reader.ReadByte();
			data.ChallengeTitleColorCompleted = new Microsoft.Xna.Framework.Color(challengeTitleColorCompletedR, challengeTitleColorCompletedG, challengeTitleColorCompletedB, challengeTitleColorCompletedA);
			byte challengeTitleColorFailedR = 0;
			byte challengeTitleColorFailedG = 0;
			byte challengeTitleColorFailedB = 0;
			byte challengeTitleColorFailedA = 0;
			challengeTitleColorFailedR = reader.ReadByte();
			challengeTitleColorFailedG = reader.ReadByte();
			challengeTitleColorFailedB = reader.ReadByte();
			challengeTitleColorFailedA = reader.ReadByte();
			data.ChallengeTitleColorFailed = new Microsoft.Xna.Framework.Color(challengeTitleColorFailedR, challengeTitleColorFailedG, challengeTitleColorFailedB, challengeTitleColorFailedA);
			byte challengeTitleColorUpdateR = 0;
			byte challengeTitleColorUpdateG = 0;
			byte challengeTitleColorUpdateB = 0;
			byte challengeTitleColorUpdateA = 0;
			challengeTitleColorUpdateR = reader.ReadByte();
			challengeTitleColorUpdateG = reader.ReadByte();
			challengeTitleColorUpdateB = reader.ReadByte();
			challengeTitleColorUpdateA = reader.ReadByte();
			data.ChallengeTitleColorUpdate = new Microsoft.Xna.Framework.Color(challengeTitleColorUpdateR, challengeTitleColorUpdateG, challengeTitleColorUpdateB, challengeTitleColorUpdateA);
			byte challengeTitleOutlineColorCompletedR = 0;
			byte challengeTitleOutlineColorCompletedG = 0;
			byte challengeTitleOutlineColorCompletedB = 0;
			byte challengeTitleOutlineColorCompletedA = 0;
			challengeTitleOutlineColorCompletedR = reader.ReadByte();
			challengeTitleOutlineColorCompletedG = reader.ReadByte();
			challengeTitleOutlineColorCompletedB = reader.ReadByte();
			challengeTitleOutlineColorCompletedA = reader.ReadByte();
			data.ChallengeTitleOutlineColorCompleted = new Microsoft.Xna.Framework.Color(challengeTitleOutlineColorCompletedR, challengeTitleOutlineColorCompletedG, challengeTitleOutlineColorCompletedB, challengeTitleOutlineColorCompletedA);
			byte challengeTitleOutlineColorFailedR = 0;
			byte challengeTitleOutlineColorFailedG = 0;
			byte challengeTitleOutlineColorFailedB = 0;
			byte challengeTitleOutlineColorFailedA = 0;
			challengeTitleOutlineColorFailedR = reader.ReadByte();
			challengeTitleOutlineColorFailedG = reader.ReadByte();
			challengeTitleOutlineColorFailedB = reader.ReadByte();
			challengeTitleOutlineColorFailedA = reader.ReadByte();
			data.ChallengeTitleOutlineColorFailed = new Microsoft.Xna.Framework.Color(challengeTitleOutlineColorFailedR, challengeTitleOutlineColorFailedG, challengeTitleOutlineColorFailedB, challengeTitleOutlineColorFailedA);
			byte challengeTitleOutlineColorUpdateR = 0;
			byte challengeTitleOutlineColorUpdateG = 0;
			byte challengeTitleOutlineColorUpdateB = 0;
			byte challengeTitleOutlineColorUpdateA = 0;
			challengeTitleOutlineColorUpdateR = reader.ReadByte();
			challengeTitleOutlineColorUpdateG = reader.ReadByte();
			challengeTitleOutlineColorUpdateB = reader.ReadByte();
			challengeTitleOutlineColorUpdateA = reader.ReadByte();
			data.ChallengeTitleOutlineColorUpdate = new Microsoft.Xna.Framework.Color(challengeTitleOutlineColorUpdateR, challengeTitleOutlineColorUpdateG, challengeTitleOutlineColorUpdateB, challengeTitleOutlineColorUpdateA);
			// Write stores a null path as an empty string, so after a round trip these properties
			// come back as empty strings, never as null.
			data.CheapskateFlyingFXPath = reader.ReadString();
			data.CheapskateFXPath = reader.ReadString();
			data.CheerUpFXPath = reader.ReadString();
			// The HP transferred on cheer-up is an Int32 placed between the FX path strings and
			// the combat ring rectangle.
			data.CheerUpHPTransfered = reader.ReadInt32();
			// A Rectangle is stored as four Int32 values, X, Y, Width and Height, 16 bytes. For
			// example, -10, 0, 20 and 5 give a 20 by 5 rectangle whose left edge is at x = -10. No
			// check is made that Width or Height is positive.
			int combatRingBuzzAreaX = 0;
			int combatRingBuzzAreaY = 0;
			int combatRingBuzzAreaWidth = 0;
			int combatRingBuzzAreaHeight = 0;
			combatRingBuzzAreaX = reader.ReadInt32();
			combatRingBuzzAreaY = reader.ReadInt32();
			combatRingBuzzAreaWidth = reader.ReadInt32();
			combatRingBuzzAreaHeight = reader.ReadInt32();
			data.CombatRingBuzzArea = new Microsoft.Xna.Framework.Rectangle(combatRingBuzzAreaX, combatRingBuzzAreaY, combatRingBuzzAreaWidth, combatRingBuzzAreaHeight);
			// Two float distances for the buzz area: first from other slots, then from the owner.
			data.CombatRingBuzzMinDistFromOtherSlots = reader.ReadSingle();
			data.CombatRingBuzzMinDistFromOwner = reader.ReadSingle();
			// A DifficultyFloat uses the same Easy, Normal, Hard triple as DifficultyInt, but with
			// three floats, still 12 bytes.
			float combatRingTokenBaseCooldownEasy = 0f;
			float combatRingTokenBaseCooldownNormal = 0f;
			float combatRingTokenBaseCooldownHard = 0f;
			combatRingTokenBaseCooldownEasy = reader.ReadSingle();
			combatRingTokenBaseCooldownNormal = reader.ReadSingle();
			combatRingTokenBaseCooldownHard = reader.ReadSingle();
			data.CombatRingTokenBaseCooldown = new DifficultyFloat(combatRingTokenBaseCooldownEasy, combatRingTokenBaseCooldownNormal, combatRingTokenBaseCooldownHard);
			// Four float cooldowns read in the order High, Low, Max, Med, which is also Write's
			// order. The sequence does not follow health level, so a new tier must go into the
			// same slot in both methods.
			data.CombatRingTokenPlayerHighHPCooldown = reader.ReadSingle();
			data.CombatRingTokenPlayerLowHPCooldown = reader.ReadSingle();
			data.CombatRingTokenPlayerMaxHPCooldown = reader.ReadSingle();
			data.CombatRingTokenPlayerMedHPCooldown = reader.ReadSingle();
			int combatRingTokensEasy = 0;
			int combatRingTokensNormal = 0;
			int combatRingTokensHard = 0;
			combatRingTokensEasy = reader.ReadInt32();
			combatRingTokensNormal = reader.ReadInt32();
			combatRingTokensHard = reader.ReadInt32();
			// The token counts are a DifficultyInt, while the base cooldown read just before is a
			// DifficultyFloat. Both triples are 12 bytes, so mixing them up would not shift later
			// fields, but it would reinterpret the bits.
			data.CombatRingTokens = new DifficultyInt(combatRingTokensEasy, combatRingTokensNormal, combatRingTokensHard);
			// A Vector2 is two floats, X then Y, 8 bytes.
			float combatRingWaitSlotOffsetX = 0f;
			float combatRingWaitSlotOffsetY = 0f;
			combatRingWaitSlotOffsetX = reader.ReadSingle();
			combatRingWaitSlotOffsetY = reader.ReadSingle();
			data.CombatRingWaitSlotOffset = new Microsoft.Xna.Framework.Vector2(combatRingWaitSlotOffsetX, combatRingWaitSlotOffsetY);
			byte comboColorBaseR = 0;
			byte comboColorBaseG = 0;
			byte comboColorBaseB = 0;
			byte comboColorBaseA = 0;
			comboColorBaseR = reader.ReadByte();
			comboColorBaseG = reader.ReadByte();
			comboColorBaseB = reader.ReadByte();
			comboColorBaseA = reader.ReadByte();
			data.ComboColorBase = new Microsoft.Xna.Framework.Color(comboColorBaseR, comboColorBaseG, comboColorBaseB, comboColorBaseA);
			// The hue step is an Int32, while the expiration time, blink frequency and warning
			// time that follow are floats.
			data.ComboColorHueStep = reader.ReadInt32();
			data.ComboExpirationTime = reader.ReadSingle();
			data.ComboExpirationWarningBlinkFrequency = reader.ReadSingle();
			data.ComboExpirationWarningTime = reader.ReadSingle();
			// Two combo flash colors, outline first and then text, 8 bytes in all.
			byte comboFlashColorOutlineR = 0;
			byte comboFlashColorOutlineG = 0;
			byte comboFlashColorOutlineB = 0;
			byte comboFlashColorOutlineA = 0;
			comboFlashColorOutlineR = reader.ReadByte();
			comboFlashColorOutlineG = reader.ReadByte();
			comboFlashColorOutlineB = reader.ReadByte();
			comboFlashColorOutlineA = reader.ReadByte();
			data.ComboFlashColorOutline = new Microsoft.Xna.Framework.Color(comboFlashColorOutlineR, comboFlashColorOutlineG, comboFlashColorOutlineB, comboFlashColorOutlineA);
			byte comboFlashColorTextR = 0;
			byte comboFlashColorTextG = 0;
			byte comboFlashColorTextB = 0;
			byte comboFlashColorTextA = 0;
			comboFlashColorTextR = reader.ReadByte();
			comboFlashColorTextG = reader.ReadByte();
			comboFlashColorTextB = reader.ReadByte();
			comboFlashColorTextA = reader.ReadByte();
			data.ComboFlashColorText = new Microsoft.Xna.Framework.Color(comboFlashColorTextR, comboFlashColorTextG, comboFlashColorTextB, comboFlashColorTextA);
			// The combo loss fade time sits before the loss flash color. It is followed by the
			// saturation scale end, then start, then the three shake floats.
			data.ComboLossFadeTime = reader.ReadSingle();
			byte comboLossFlashColorR = 0;
			byte comboLossFlashColorG = 0;
			byte comboLossFlashColorB = 0;
			byte comboLossFlashColorA = 0;
			comboLossFlashColorR = reader.ReadByte();
			comboLossFlashColorG = reader.ReadByte();
			comboLossFlashColorB = reader.ReadByte();
			comboLossFlashColorA = reader.ReadByte();
			data.ComboLossFlashColor = new Microsoft.Xna.Framework.Color(comboLossFlashColorR, comboLossFlashColorG, comboLossFlashColorB, comboLossFlashColorA);
			// End is read before Start. Both are floats, so swapping the order in only one of the
			// methods would exchange the values without any error.
			data.ComboLossSaturationScaleEnd = reader.ReadSingle();
			data.ComboLossSaturationScaleStart = reader.ReadSingle();
			data.ComboLossShakeAmplitude = reader.ReadSingle();
			data.ComboLossShakeDuration = reader.ReadSingle();
			data.ComboLossShakeFrequency = reader.ReadSingle();
			// A single string holding the completion music, followed by the float delay before the
			// completion animation.
			data.CompletionMusic = reader.ReadString();
			data.CompletionPreAnimDelay = reader.ReadSingle();
			// The custom game settings start here: an attack cooldown factor, then a difficulty
			// triple of extra tokens, a move speed factor, a maximum NP, an enabled flag, an HP
			// cost and an HP scale percent.
			data.CustomGameAggressiveEnemiesDefaultAttackCooldownFactor = reader.ReadSingle();
			// The locals drop the CustomGameAggressiveEnemies prefix, but the triple is stored on
			// CustomGameAggressiveEnemiesExtraCombatRingTokens. Write emits it from that property
			// right after the attack cooldown factor.
			int extraCombatRingTokensEasy = 0;
			int extraCombatRingTokensNormal = 0;
			int extraCombatRingTokensHard = 0;
			extraCombatRingTokensEasy = reader.ReadInt32();
			extraCombatRingTokensNormal = reader.ReadInt32();
			extraCombatRingTokensHard = reader.ReadInt32();
			data.CustomGameAggressiveEnemiesExtraCombatRingTokens = new DifficultyInt(extraCombatRingTokensEasy, extraCombatRingTokensNormal, extraCombatRingTokensHard);
			data.CustomGameFasterEnemiesDefaultMoveSpeedFactor = reader.ReadSingle();
			data.CustomGameLongerNinjaPowerFillMaxNP = reader.ReadInt32();
			// A one-byte flag placed between two Int32 values. Reading it as an Int32 would
			// consume three bytes of the following HP cost.
			data.CustomGameModeEnabled = reader.ReadBoolean();
			data.CustomGameOldSchoolSuperHPCost = reader.ReadInt32();
			data.CustomGameTougherEnemiesHPScalePercent = reader.ReadInt32();
			// Four death blink floats: duration and interval for characters, then duration and
			// interval for vehicles.
			data.DeathBlinkDuration = reader.ReadSingle();
			data.DeathBlinkInterval = reader.ReadSingle();
			data.DeathBlinkVehicleDuration = reader.ReadSingle();
			data.DeathBlinkVehicleInterval = reader.ReadSingle();
			float defaultAttackDepthMin = 0f;
			float defaultAttackDepthMax = 0f;
			defaultAttackDepthMin = reader.ReadSingle();
			defaultAttackDepthMax = reader.ReadSingle();
			data.DefaultAttackDepth = new Range(defaultAttackDepthMin, defaultAttackDepthMax);
			data.DefaultDizzyDuration = reader.ReadSingle();
			data.DefaultHurtDuration = reader.ReadSingle();
			// An impulse is not decoded field by field here. BinaryContentManager.Singleton.Read
			// consumes however many bytes the nested object occupies and returns it as an object,
			// which is then cast. Write hands the same property to that manager's Save, so the
			// manager alone decides the impulse's byte layout.
			object defaultPushbackImpulse = default;
			defaultPushbackImpulse = CalteRia.BinaryContentManager.Singleton.Read(reader);
			// The cast throws InvalidCastException if the manager returns an object of some other
			// type.
			data.DefaultPushbackImpulse = (Impulse)defaultPushbackImpulse;
			float defaultVulnerabilityDepthMin = 0f;
			float defaultVulnerabilityDepthMax = 0f;
			defaultVulnerabilityDepthMin = reader.ReadSingle();
			defaultVulnerabilityDepthMax = reader.ReadSingle();
			data.DefaultVulnerabilityDepth = new Range(defaultVulnerabilityDepthMin, defaultVulnerabilityDepthMax);
			// Each group is a nested object read by the manager, cast to StringPair and appended.
			// The prefix is a plain Int32, which Write takes from the list's Count.
			int defeatChallengeAttacksGroupsCount = 0;
			defeatChallengeAttacksGroupsCount = reader.ReadInt32();
			for (var i = 0; i < defeatChallengeAttacksGroupsCount; i += 1)
			{
				object item = default;
				item = CalteRia.BinaryContentManager.Singleton.Read(reader);
				data.DefeatChallengeAttacksGroups.Add((StringPair)item);
			}
			// The enemy groups use the same layout as the attack groups and come second. Swapping
			// the two lists here would require the same swap in Write.
			int defeatChallengeEnemiesGroupsCount = 0;
			defeatChallengeEnemiesGroupsCount = reader.ReadInt32();
			for (var i = 0; i < defeatChallengeEnemiesGroupsCount; i += 1)
			{
				object item = default;
				item = CalteRia.BinaryContentManager.Singleton.Read(reader);
				data.DefeatChallengeEnemiesGroups.Add((StringPair)item);
			}
			data.DiscoverCameoScoreReward = reader.ReadInt32();
			// An enum is stored as its value in an Int32 and cast back. The cast accepts numbers
			// that match no named member, so an unknown value is kept rather than rejected.
			data.DiscoverCameoScoreRewardType = (RewardType)reader.ReadInt32();
			data.DiveKickGravity = reader.ReadSingle();
			data.DiveKickInitialVerticalSpeed = reader.ReadSingle();
			data.EnemyDeathBlinkDelay = reader.ReadSingle();
			data.EnemyDeathBlinkDuration = reader.ReadSingle();
			// The enemy death dim block reads the end color first, then the fade-in and fade-out
			// floats, then the start color. The two colors are separated by 8 bytes of floats.
			byte enemyDeathDimEndColorR = 0;
			byte enemyDeathDimEndColorG = 0;
			byte enemyDeathDimEndColorB = 0;
			byte enemyDeathDimEndColorA = 0;
			enemyDeathDimEndColorR = reader.ReadByte();
			enemyDeathDimEndColorG = reader.ReadByte();
			enemyDeathDimEndColorB = reader.ReadByte();
			enemyDeathDimEndColorA = reader.ReadByte();
			data.EnemyDeathDimEndColor = new Microsoft.Xna.Framework.Color(enemyDeathDimEndColorR, enemyDeathDimEndColorG, enemyDeathDimEndColorB, enemyDeathDimEndColorA);
			data.EnemyDeathDimFadeInDuration = reader.ReadSingle();
			data.EnemyDeathDimFadeOutDuration = reader.ReadSingle();
			byte enemyDeathDimStartColorR = 0;
			byte enemyDeathDimStartColorG = 0;
			byte enemyDeathDimStartColorB = 0;
			byte enemyDeathDimStartColorA = 0;
			enemyDeathDimStartColorR = reader.ReadByte();
			enemyDeathDimStartColorG = reader.ReadByte();
			enemyDeathDimStartColorB = reader.ReadByte();
			enemyDeathDimStartColorA = reader.ReadByte();
			data.EnemyDeathDimStartColor = new Microsoft.Xna.Framework.Color(enemyDeathDimStartColorR, enemyDeathDimStartColorG, enemyDeathDimStartColorB, enemyDeathDimStartColorA);
			data.EnemyDeathFlashBlendDuration = reader.ReadSingle();
			// Step counts in the enemy death flash block are Int32 values interleaved with float
			// durations: blend duration, blend steps, end duration, end steps. Both types are four
			// bytes wide, so a wrong type here would misread the value without shifting later
			// fields.
			data.EnemyDeathFlashBlendStepCount = reader.ReadInt32();
			data.EnemyDeathFlashEndDuration = reader.ReadSingle();
			data.EnemyDeathFlashEndStepCount = reader.ReadInt32();
			// Three flash colors follow: end, start and then, after the hold duration float, the
			// pre-flash color.
			byte enemyDeathFlashFlashEndColorR = 0;
			byte enemyDeathFlashFlashEndColorG = 0;
			byte enemyDeathFlashFlashEndColorB = 0;
			byte enemyDeathFlashFlashEndColorA = 0;
			enemyDeathFlashFlashEndColorR = reader.ReadByte();
			enemyDeathFlashFlashEndColorG = reader.ReadByte();
			enemyDeathFlashFlashEndColorB = reader.ReadByte();
			enemyDeathFlashFlashEndColorA = reader.ReadByte();
			data.EnemyDeathFlashFlashEndColor = new Microsoft.Xna.Framework.Color(enemyDeathFlashFlashEndColorR, enemyDeathFlashFlashEndColorG, enemyDeathFlashFlashEndColorB, enemyDeathFlashFlashEndColorA);
			byte enemyDeathFlashFlashStartColorR = 0;
			byte enemyDeathFlashFlashStartColorG = 0;
			byte enemyDeathFlashFlashStartColorB = 0;
			byte enemyDeathFlashFlashStartColorA = 0;
			enemyDeathFlashFlashStartColorR = reader.ReadByte();
			enemyDeathFlashFlashStartColorG = reader.ReadByte();
			enemyDeathFlashFlashStartColorB = reader.ReadByte();
			enemyDeathFlashFlashStartColorA = reader.ReadByte();
			data.EnemyDeathFlashFlashStartColor = new Microsoft.Xna.Framework.Color(enemyDeathFlashFlashStartColorR, enemyDeathFlashFlashStartColorG, enemyDeathFlashFlashStartColorB, enemyDeathFlashFlashStartColorA);
			data.EnemyDeathFlashHoldDuration = reader.ReadSingle();
			byte enemyDeathFlashPreFlashColorR = 0;
			byte enemyDeathFlashPreFlashColorG = 0;
			byte enemyDeathFlashPreFlashColorB = 0;
			byte enemyDeathFlashPreFlashColorA = 0;
			enemyDeathFlashPreFlashColorR = reader.ReadByte();
			enemyDeathFlashPreFlashColorG = reader.ReadByte();
			enemyDeathFlashPreFlashColorB = reader.ReadByte();
			enemyDeathFlashPreFlashColorA = reader.ReadByte();
			data.EnemyDeathFlashPreFlashColor = new Microsoft.Xna.Framework.Color(enemyDeathFlashPreFlashColorR, enemyDeathFlashPreFlashColorG, enemyDeathFlashPreFlashColorB, enemyDeathFlashPreFlashColorA);
			data.EnemyDeathFlashStartDuration = reader.ReadSingle();
			data.EnemyDeathFlashStartStepCount = reader.ReadInt32();
			// Three floats: the reachable height, then the strong and weak grab reaction
			// durations.
			data.EnemyReachableHeight = reader.ReadSingle();
			data.EnemyStrongGrabReactionDuration = reader.ReadSingle();
			data.EnemyWeakGrabReactionDuration = reader.ReadSingle();
			// The locals drop the Enforcer prefix. The two colors go to
			// EnforcerShieldDamageTextureModulateColor and then
			// EnforcerShieldDamageTintShaderColor, matching the order in Write.
			byte shieldTextureModulateColorR = 0;
			byte shieldTextureModulateColorG = 0;
			byte shieldTextureModulateColorB = 0;
			byte shieldTextureModulateColorA = 0;
			shieldTextureModulateColorR = reader.ReadByte();
			shieldTextureModulateColorG = reader.ReadByte();
			shieldTextureModulateColorB = reader.ReadByte();
			shieldTextureModulateColorA = reader.ReadByte();
			data.EnforcerShieldDamageTextureModulateColor = new Microsoft.Xna.Framework.Color(shieldTextureModulateColorR, shieldTextureModulateColorG, shieldTextureModulateColorB, shieldTextureModulateColorA);
			byte shieldTintShaderColorR = 0;
			byte shieldTintShaderColorG = 0;
			byte shieldTintShaderColorB = 0;
			byte shieldTintShaderColorA = 0;
			shieldTintShaderColorR = reader.ReadByte();
			shieldTintShaderColorG = reader.ReadByte();
			shieldTintShaderColorB = reader.ReadByte();
			shieldTintShaderColorA = reader.ReadByte();
			data.EnforcerShieldDamageTintShaderColor = new Microsoft.Xna.Framework.Color(shieldTintShaderColorR, shieldTintShaderColorG, shieldTintShaderColorB, shieldTintShaderColorA);
			data.EnvironmentalVFXPath = reader.ReadString();
			// Fall-in-hole damage is an Int32, while its duration and message delay are floats.
			data.FallInHoleDamage = reader.ReadInt32();
			data.FallInHoleDuration = reader.ReadSingle();
			data.FallInHoleMessageDelay = reader.ReadSingle();
			// The first stage's name is a single string. Write stores an empty string in its place
			// when the property is null.
			data.FirstStageName = reader.ReadString();
			data.FlyingGuillotineGravityAcceleration = reader.ReadSingle();
			data.FootboardFlyingFXPath = reader.ReadString();
			data.FootboardFXPath = reader.ReadString();
			data.FootWhipGroupAttackDelay = reader.ReadSingle();
			// The frozen damage settings are a float delay followed by two Int32 repetition
			// counts: first the special-case repetitions, then the general ones.
			data.FrozenDamageDelay = reader.ReadSingle();
			data.FrozenDamageParadoxShredderRepetitions = reader.ReadInt32();
			data.FrozenDamageRepetitions = reader.ReadInt32();
			// Ten game context strings in a row, each written as an empty string when null. These
			// properties can therefore come back as empty but not as null.
			data.GameContextArcadeLeaderboard = reader.ReadString();
			data.GameContextCharacterSelect = reader.ReadString();
			data.GameContextCustomGameResults = reader.ReadString();
			data.GameContextEntryPoint = reader.ReadString();
			data.GameContextHowToPlay = reader.ReadString();
			data.GameContextLogo = reader.ReadString();
			data.GameContextMainMenu = reader.ReadString();
			data.GameContextSurvivalLeaderboard = reader.ReadString();
			data.GameContextThanksForPlaying = reader.ReadString();
			data.GameContextWorldMap = reader.ReadString();
			// Grab reaction tuning: a facing threshold, then the length reduction per input, the
			// minimum length factor, and two sets of shake amplitude, duration and frequency
			// (push-away first, then plain).
			data.GrabFacingDistanceThreshold = reader.ReadSingle();
			data.GrabReactionLengthReductionPerInput = reader.ReadSingle();
			data.GrabReactionMinimumLengthFactor = reader.ReadSingle();
			data.GrabReactionPushAwayShakeAmplitude = reader.ReadSingle();
			data.GrabReactionPushAwayShakeDuration = reader.ReadSingle();
			data.GrabReactionPushAwayShakeFrequency = reader.ReadSingle();
			data.GrabReactionShakeAmplitude = reader.ReadSingle();
			data.GrabReactionShakeDuration = reader.ReadSingle();
			data.GrabReactionShakeFrequency = reader.ReadSingle();
			// The property name is used as spelled. Read and Write both bind to this same
			// identifier, so renaming it means renaming it in both.
			data.GrabTiggerDelay = reader.ReadSingle();
			data.GravityAcceleration = reader.ReadSingle();
			data.GravityMaxSpeed = reader.ReadSingle();
			data.HealFXPath = reader.ReadString();
			data.HeavyAttackChargeFX = reader.ReadString();
			data.HeavyAttackChargeSparkFX = reader.ReadString();
			// Heavy attack values: hold duration, trigger delay and swing charge duration, all
			// floats, read after two FX path strings.
			data.HeavyAttackHoldButtonDuration = reader.ReadSingle();
			data.HeavyAttackTiggerDelay = reader.ReadSingle();
			data.HeavySwingChargeDuration = reader.ReadSingle();
			// The hit shake uses the same amplitude, duration, frequency triple as the block and
			// grab shakes.
			data.HitShakeAmplitude = reader.ReadSingle();
			data.HitShakeDuration = reader.ReadSingle();
			data.HitShakeFrequency = reader.ReadSingle();
			data.HitstunFrozenVFXPath = reader.ReadString();
			data.HitVFXPath = reader.ReadString();
			// A float increment comes first, then two Ranges, delay and initial delay, 16 bytes
			// together.
			data.IdleWaitConsecutiveDelayAdd = reader.ReadSingle();
			float idleWaitDelayMin = 0f;
			float idleWaitDelayMax = 0f;
			idleWaitDelayMin = reader.ReadSingle();
			idleWaitDelayMax = reader.ReadSingle();
			data.IdleWaitDelay = new Range(idleWaitDelayMin, idleWaitDelayMax);
			float idleWaitInitialDelayMin = 0f;
			float idleWaitInitialDelayMax = 0f;
			idleWaitInitialDelayMin = reader.ReadSingle();
			idleWaitInitialDelayMax = reader.ReadSingle();
			data.IdleWaitInitialDelay = new Range(idleWaitInitialDelayMin, idleWaitInitialDelayMax);
			// The infinite ninja power flash settings mix one color with Int32 hue base,
			// saturation and value, and float cycle durations and alpha bounds. Max alpha is read
			// before min alpha.
			data.InfiniteNinjaPowerFlashAlphaCycleDuration = reader.ReadSingle();
			byte infiniteNinjaPowerFlashColorAdjustR = 0;
			byte infiniteNinjaPowerFlashColorAdjustG = 0;
			byte infiniteNinjaPowerFlashColorAdjustB = 0;
			byte infiniteNinjaPowerFlashColorAdjustA = 0;
			infiniteNinjaPowerFlashColorAdjustR = reader.ReadByte();
			infiniteNinjaPowerFlashColorAdjustG = reader.ReadByte();
			infiniteNinjaPowerFlashColorAdjustB = reader.ReadByte();
			infiniteNinjaPowerFlashColorAdjustA = reader.ReadByte();
			data.InfiniteNinjaPowerFlashColorAdjust = new Microsoft.Xna.Framework.Color(infiniteNinjaPowerFlashColorAdjustR, infiniteNinjaPowerFlashColorAdjustG, infiniteNinjaPowerFlashColorAdjustB, infiniteNinjaPowerFlashColorAdjustA);
			data.InfiniteNinjaPowerFlashHueBase = reader.ReadInt32();
			data.InfiniteNinjaPowerFlashHueCycleDuration = reader.ReadSingle();
			data.InfiniteNinjaPowerFlashMaxAlpha = reader.ReadSingle();
			data.InfiniteNinjaPowerFlashMinAlpha = reader.ReadSingle();
			data.InfiniteNinjaPowerFlashOverallCycleDuration = reader.ReadSingle();
			data.InfiniteNinjaPowerFlashSaturation = reader.ReadInt32();
			data.InfiniteNinjaPowerFlashValue = reader.ReadInt32();
			// Two input back-buffer durations: the general one, then the one for the menu or pause
			// case.
			data.InputBackBufferDuration = reader.ReadSingle();
			data.InputMenuPauseBackBufferDuration = reader.ReadSingle();
			// Jump physics: gravity acceleration, impulse, move acceleration and the speed
			// required at the peak, four floats.
			data.JumpGravityAcceleration = reader.ReadSingle();
			data.JumpImpulse = reader.ReadSingle();
			data.JumpMoveAcceleration = reader.ReadSingle();
			data.JumpPeakRequiredSpeed = reader.ReadSingle();
			// A float factor, then two Int32 bounds (max before min), then a float decay.
			data.KaraiLightningModeComboPointsFactor = reader.ReadSingle();
			data.KaraiLightningModeComboPointsMax = reader.ReadInt32();
			data.KaraiLightningModeComboPointsMin = reader.ReadInt32();
			data.KaraiLightningModeDecay = reader.ReadSingle();
			// The identifiers with underscores are used as they stand. The duration is a float and
			// the NP requirement an Int32.
			data.KO_BNO_Duration = reader.ReadSingle();
			data.KO_BNO_NPRequirement = reader.ReadInt32();
			// Three KO floats: multiplayer duration, single duration, and the survival game-over
			// value.
			data.KODurationMulti = reader.ReadSingle();
			data.KODurationSingle = reader.ReadSingle();
			data.KOSurvivalGameOver = reader.ReadSingle();
			// Score and rule values, all Int32: per-life reward, level reward, intro
			// change-to-play, allowed decrement, maximum hits for NP, then after the float hop
			// step size, stack count and max NP.
			data.LevelCompleteScorePerLifeReward = reader.ReadInt32();
			data.LevelCompleteScoreReward = reader.ReadInt32();
			data.LevelIntroChangeToPlay = reader.ReadInt32();
			data.MaxCharacterAllowedDecrement = reader.ReadInt32();
			data.MaxHitsToGainNinjaPoints = reader.ReadInt32();
			data.MaxHopStepSize = reader.ReadSingle();
			data.MaxNinjaPowerStacks = reader.ReadInt32();
			data.MaxNP = reader.ReadInt32();
			// A one-byte flag just before the network channel list's count.
			data.MutationOutlineTrailEnabled = reader.ReadBoolean();
			// Network channels are stored as an Int32 count followed by pairs of one channel byte
			// and one name string. A new NetworkChannelInfo is built for each entry, so entries
			// never share an instance.
			int networkChannelsCount = 0;
			networkChannelsCount = reader.ReadInt32();
			for (var i = 0; i < networkChannelsCount; i += 1)
			{
				NetworkChannelInfo channel = default;
				channel = new NetworkChannelInfo();
				// The channel takes a single byte, which limits channel numbers to 0 to 255 in
				// this format.
				channel.Channel = reader.ReadByte();
				channel.Name = reader.ReadString();
				data.NetworkChannels.Add(channel);
			}
			// Four stack colors, index 0 to 3, each four bytes, 16 bytes in all, stored in index
			// order.
			byte ninjaPowerColorStack0R = 0;
			byte ninjaPowerColorStack0G = 0;
			byte ninjaPowerColorStack0B = 0;
			byte ninjaPowerColorStack0A = 0;
			ninjaPowerColorStack0R = reader.ReadByte();
			ninjaPowerColorStack0G = reader.ReadByte();
			ninjaPowerColorStack0B = reader.ReadByte();
			ninjaPowerColorStack0A = reader.ReadByte();
			data.NinjaPowerColorStack0 = new Microsoft.Xna.Framework.Color(ninjaPowerColorStack0R, ninjaPowerColorStack0G, ninjaPowerColorStack0B, ninjaPowerColorStack0A);
			byte ninjaPowerColorStack1R = 0;
			byte ninjaPowerColorStack1G = 0;
			byte ninjaPowerColorStack1B = 0;
			byte ninjaPowerColorStack1A = 0;
			ninjaPowerColorStack1R = reader.ReadByte();
			ninjaPowerColorStack1G = reader.ReadByte();
			ninjaPowerColorStack1B = reader.ReadByte();
			ninjaPowerColorStack1A = reader.ReadByte();
			data.NinjaPowerColorStack1 = new Microsoft.Xna.Framework.Color(ninjaPowerColorStack1R, ninjaPowerColorStack1G, ninjaPowerColorStack1B, ninjaPowerColorStack1A);
			byte ninjaPowerColorStack2R = 0;
			byte ninjaPowerColorStack2G = 0;
			byte ninjaPowerColorStack2B = 0;
			byte ninjaPowerColorStack2A = 0;
			ninjaPowerColorStack2R = reader.ReadByte();
			ninjaPowerColorStack2G = reader.ReadByte();
			ninjaPowerColorStack2B = reader.ReadByte();
			ninjaPowerColorStack2A = reader.ReadByte();
			data.NinjaPowerColorStack2 = new Microsoft.Xna.Framework.Color(ninjaPowerColorStack2R, ninjaPowerColorStack2G, ninjaPowerColorStack2B, ninjaPowerColorStack2A);
			byte ninjaPowerColorStack3R = 0;
			byte ninjaPowerColorStack3G = 0;
			byte ninjaPowerColorStack3B = 0;
			byte ninjaPowerColorStack3A = 0;
			ninjaPowerColorStack3R = reader.ReadByte();
			ninjaPowerColorStack3G = reader.ReadByte();
			ninjaPowerColorStack3B = reader.ReadByte();
			ninjaPowerColorStack3A = reader.ReadByte();
			data.NinjaPowerColorStack3 = new Microsoft.Xna.Framework.Color(ninjaPowerColorStack3R, ninjaPowerColorStack3G, ninjaPowerColorStack3B, ninjaPowerColorStack3A);
			// One FX path string, then three flash floats in the order darken, fade, light-up.
			data.NinjaPowerFlashFXPath = reader.ReadString();
			data.NinjaPowerGainFlashDarkenDuration = reader.ReadSingle();
			data.NinjaPowerGainFlashFadeDuration = reader.ReadSingle();
			data.NinjaPowerGainFlashLightupDuration = reader.ReadSingle();
			// Unlike the lists, this array is replaced: a new string array of exactly the stored
			// length is allocated and any earlier contents are discarded. A count of zero gives an
			// empty array. A negative count makes the allocation throw OverflowException before
			// any string is read.
			int openingVideoPathesCount = 0;
			openingVideoPathesCount = reader.ReadInt32();
			data.OpeningVideoPathes = new string[openingVideoPathesCount];
			for (var i = 0; i < openingVideoPathesCount; i += 1)
			{
				string item = default;
				item = reader.ReadString();
				// The array length equals the count, so filling it by index in stream order can
				// never run past the end.
				data.OpeningVideoPathes[i] = item;
			}
			// Four particle path lists follow, each with its own count: ground KO, heavy hit,
			// light hit, KO. Write emits them in the same order.
			int particleGroundKOVFXPathCount = 0;
			particleGroundKOVFXPathCount = reader.ReadInt32();
			for (var i = 0; i < particleGroundKOVFXPathCount; i += 1)
			{
				string item = default;
				item = reader.ReadString();
				data.ParticleGroundKOVFXPath.Add(item);
			}
			int particleHitHeavyVFXPathCount = 0;
			particleHitHeavyVFXPathCount = reader.ReadInt32();
			for (var i = 0; i < particleHitHeavyVFXPathCount; i += 1)
			{
				string item = default;
				item = reader.ReadString();
				data.ParticleHitHeavyVFXPath.Add(item);
			}
			int particleHitLightVFXPathCount = 0;
			particleHitLightVFXPathCount = reader.ReadInt32();
			for (var i = 0; i < particleHitLightVFXPathCount; i += 1)
			{
				string item = default;
				item = reader.ReadString();
				data.ParticleHitLightVFXPath.Add(item);
			}
			int particleKOVFXPathCount = 0;
			particleKOVFXPathCount = reader.ReadInt32();
			for (var i = 0; i < particleKOVFXPathCount; i += 1)
			{
				string item = default;
				item = reader.ReadString();
				data.ParticleKOVFXPath.Add(item);
			}
			// Two invulnerability durations: after being burnt, then after getting up.
			data.PlayerBurntInvulnerabilityDuration = reader.ReadSingle();
			data.PlayerGetUpInvulnerabilityDuration = reader.ReadSingle();
			// The player health blink color is followed by four fade timings (fade in, fade in
			// hold, fade out, fade out hold), an HP ratio float and an Int32 opacity step count.
			byte playerHealthBlinkColorR = 0;
			byte playerHealthBlinkColorG = 0;
			byte playerHealthBlinkColorB = 0;
			byte playerHealthBlinkColorA = 0;
			playerHealthBlinkColorR = reader.ReadByte();
			playerHealthBlinkColorG = reader.ReadByte();
			playerHealthBlinkColorB = reader.ReadByte();
			playerHealthBlinkColorA = reader.ReadByte();
			data.PlayerHealthBlinkColor = new Microsoft.Xna.Framework.Color(playerHealthBlinkColorR, playerHealthBlinkColorG, playerHealthBlinkColorB, playerHealthBlinkColorA);
			data.PlayerHealthBlinkFadeInDuration = reader.ReadSingle();
			data.PlayerHealthBlinkFadeInHoldDuration = reader.ReadSingle();
			data.PlayerHealthBlinkFadeOutDuration = reader.ReadSingle();
			data.PlayerHealthBlinkFadeOutHoldDuration = reader.ReadSingle();
			data.PlayerHealthBlinkHPRatio = reader.ReadSingle();
			data.PlayerHealthBlinkOpacityStepCount = reader.ReadInt32();
			// Two low-HP pulse alpha floats, intensity first and then base.
			data.PlayerHUDLowHPPulseFrameAlphaIntensity = reader.ReadSingle();
			data.PlayerHUDLowHPPulseFrameBaseAlpha = reader.ReadSingle();
			// The end color is read before the start color, and Write keeps that order. Both are 4
			// bytes, so swapping them in only one method would quietly exchange the colors rather
			// than fail.
			byte lowHPPulseFrameColorEndR = 0;
			byte lowHPPulseFrameColorEndG = 0;
			byte lowHPPulseFrameColorEndB = 0;
			byte lowHPPulseFrameColorEndA = 0;
			lowHPPulseFrameColorEndR = reader.ReadByte();
			lowHPPulseFrameColorEndG = reader.ReadByte();
			lowHPPulseFrameColorEndB = reader.ReadByte();
			lowHPPulseFrameColorEndA = reader.ReadByte();
			data.PlayerHUDLowHPPulseFrameColorEnd = new Microsoft.Xna.Framework.Color(lowHPPulseFrameColorEndR, lowHPPulseFrameColorEndG, lowHPPulseFrameColorEndB, lowHPPulseFrameColorEndA);
			byte lowHPPulseFrameColorStartR = 0;
			byte lowHPPulseFrameColorStartG = 0;
			byte lowHPPulseFrameColorStartB = 0;
			byte lowHPPulseFrameColorStartA = 0;
			lowHPPulseFrameColorStartR = reader.ReadByte();
			lowHPPulseFrameColorStartG = reader.ReadByte();
			lowHPPulseFrameColorStartB = reader.ReadByte();
			lowHPPulseFrameColorStartA = reader.ReadByte();
			data.PlayerHUDLowHPPulseFrameColorStart = new Microsoft.Xna.Framework.Color(lowHPPulseFrameColorStartR, lowHPPulseFrameColorStartG, lowHPPulseFrameColorStartB, lowHPPulseFrameColorStartA);
			// The opacity step count and pulse speed are both Int32.
			data.PlayerHUDLowHPPulseOpacityStepCount = reader.ReadInt32();
			data.PlayerHUDLowHPPulseSpeed = reader.ReadInt32();
			// Life-lost timing: fade-in delay, fade-in time, fade-out time, then the flash color
			// and flash time.
			data.PlayerLifeLostFadeInDelay = reader.ReadSingle();
			data.PlayerLifeLostFadeInTime = reader.ReadSingle();
			data.PlayerLifeLostFadeOutTime = reader.ReadSingle();
			byte playerLifeLostFlashColorR = 0;
			byte playerLifeLostFlashColorG = 0;
			byte playerLifeLostFlashColorB = 0;
			byte playerLifeLostFlashColorA = 0;
			playerLifeLostFlashColorR = reader.ReadByte();
			playerLifeLostFlashColorG = reader.ReadByte();
			playerLifeLostFlashColorB = reader.ReadByte();
			playerLifeLostFlashColorA = reader.ReadByte();
			data.PlayerLifeLostFlashColor = new Microsoft.Xna.Framework.Color(playerLifeLostFlashColorR, playerLifeLostFlashColorG, playerLifeLostFlashColorB, playerLifeLostFlashColorA);
			data.PlayerLifeLostFlashTime = reader.ReadSingle();
			// The life-lost motion and shake come as six floats: gravity, initial speed, then
			// amplitude, duration and frequency of the shake.
			data.PlayerLifeLostGravity = reader.ReadSingle();
			data.PlayerLifeLostInitialSpeed = reader.ReadSingle();
			data.PlayerLifeLostShakeAmplitude = reader.ReadSingle();
			data.PlayerLifeLostShakeDuration = reader.ReadSingle();
			data.PlayerLifeLostShakeFrequency = reader.ReadSingle();
			data.PlayerMutationMorphFXPath = reader.ReadString();
			// The pickup collection depth is a Range, placed between the morph FX path string and
			// a float cooldown.
			float playerPickupCollectionDepthMin = 0f;
			float playerPickupCollectionDepthMax = 0f;
			playerPickupCollectionDepthMin = reader.ReadSingle();
			playerPickupCollectionDepthMax = reader.ReadSingle();
			data.PlayerPickupCollectionDepth = new Range(playerPickupCollectionDepthMin, playerPickupCollectionDepthMax);
			data.PlayerSmallBiteGrabCooldown = reader.ReadSingle();
			// A single sound path string, just before the deflect VFX list.
			data.PowerLevelUpSound = reader.ReadString();
			// The projectile deflect VFX list uses the same count-then-strings layout as the
			// particle lists.
			int projectileDeflectVFXPathCount = 0;
			projectileDeflectVFXPathCount = reader.ReadInt32();
			for (var i = 0; i < projectileDeflectVFXPathCount; i += 1)
			{
				string item = default;
				item = reader.ReadString();
				data.ProjectileDeflectVFXPath.Add(item);
			}
			// Three floats: the quick-stand animation speed multiplier, the damage multiplier and
			// the time for the radical mode.
			data.QuickStandAnimationSpeedMultiplier = reader.ReadSingle();
			data.RadicalModeDmgMultiplier = reader.ReadSingle();
			data.RadicalModeTime = reader.ReadSingle();
			// The revived HP is an Int32 and is followed by three revive flash floats: darken,
			// fade, light-up.
			data.RevivedHP = reader.ReadInt32();
			data.ReviveFlashDarkenDuration = reader.ReadSingle();
			data.ReviveFlashFadeDuration = reader.ReadSingle();
			data.ReviveFlashLightupDuration = reader.ReadSingle();
			data.ReviveFXPath = reader.ReadString();
			data.ReviveInstigatorHoldDuration = reader.ReadSingle();
			// The locals are named reviveHUDOffset, but the value is stored on
			// ReviveMutatedInstigatorHUDOffset.
			float reviveHUDOffsetX = 0f;
			float reviveHUDOffsetY = 0f;
			reviveHUDOffsetX = reader.ReadSingle();
			reviveHUDOffsetY = reader.ReadSingle();
			data.ReviveMutatedInstigatorHUDOffset = new Microsoft.Xna.Framework.Vector2(reviveHUDOffsetX, reviveHUDOffsetY);
			data.RisingKickHeight = reader.ReadSingle();
			// The second impulse read through the manager, placed between the rising kick height
			// and vertical acceleration floats.
			object risingKickHorizontalImpulse = default;
			risingKickHorizontalImpulse = CalteRia.BinaryContentManager.Singleton.Read(reader);
			data.RisingKickHorizontalImpulse = (Impulse)risingKickHorizontalImpulse;
			data.RisingKickVerticalAcceleration = reader.ReadSingle();
			// Three Int32 values for the mutation blast: spread angle, spread count and grenade
			// count.
			data.RocksteadyMutationBlastSpreadAngle = reader.ReadInt32();
			data.RocksteadyMutationBlastSpreadCount = reader.ReadInt32();
			data.RocksteadyMutationSpecialGrenadeCount = reader.ReadInt32();
			// Roll is a float read just before RollAcceleration. It is not a flag.
			data.Roll = reader.ReadSingle();
			data.RollAcceleration = reader.ReadSingle();
			data.RollDeceleration = reader.ReadSingle();
			data.RollFromKnockdownDuration = reader.ReadSingle();
			data.RollSpeed = reader.ReadSingle();
			// The round-off movement values mirror the roll ones: acceleration, deceleration,
			// speed.
			data.RoundOffAcceleration = reader.ReadSingle();
			data.RoundOffDeceleration = reader.ReadSingle();
			data.RoundOffSpeed = reader.ReadSingle();
			// The sandwich attack values surround a rectangle: the horizontal impulse through the
			// manager, the float input window, the 16-byte trigger zone, then the vertical impulse
			// through the manager again.
			object sandwichAttackHorizontalImpulse = default;
			sandwichAttackHorizontalImpulse = CalteRia.BinaryContentManager.Singleton.Read(reader);
			data.SandwichAttackHorizontalImpulse = (Impulse)sandwichAttackHorizontalImpulse;
			data.SandwichAttackInputWindow = reader.ReadSingle();
			int sandwichAttackTriggerZoneX = 0;
			int sandwichAttackTriggerZoneY = 0;
			int sandwichAttackTriggerZoneWidth = 0;
			int sandwichAttackTriggerZoneHeight = 0;
			sandwichAttackTriggerZoneX = reader.ReadInt32();
			sandwichAttackTriggerZoneY = reader.ReadInt32();
			sandwichAttackTriggerZoneWidth = reader.ReadInt32();
			sandwichAttackTriggerZoneHeight = reader.ReadInt32();
			data.SandwichAttackTriggerZone = new Microsoft.Xna.Framework.Rectangle(sandwichAttackTriggerZoneX, sandwichAttackTriggerZoneY, sandwichAttackTriggerZoneWidth, sandwichAttackTriggerZoneHeight);
			object sandwichAttackVerticalImpulse = default;
			sandwichAttackVerticalImpulse = CalteRia.BinaryContentManager.Singleton.Read(reader);
			data.SandwichAttackVerticalImpulse = (Impulse)sandwichAttackVerticalImpulse;
			// A one-byte flag, then the float double-tap timer.
			data.ShowChallengesOnTitleCard = reader.ReadBoolean();
			data.ShowPlayerIdDoubleTapTimer = reader.ReadSingle();
			// Each identifier is stored as text and parsed with the Guid string constructor, which
			// throws FormatException on malformed text. Write produces the text with ToString(),
			// whose 36-character hyphenated form this constructor accepts.
			data.SideMissionNPCBurneID = new System.Guid(reader.ReadString());
			data.SideMissionNPCIrmaID = new System.Guid(reader.ReadString());
			data.SideMissionNPCNeutrinoKidsID = new System.Guid(reader.ReadString());
			data.SideMissionNPCPunkFrogsID = new System.Guid(reader.ReadString());
			data.SideMissionNPCVernonID = new System.Guid(reader.ReadString());
			// Slam values: the freeze duration, the shake duration, then the shake intensity as a
			// Vector2.
			data.SlamFreezeDuration = reader.ReadSingle();
			data.SlamShakeDuration = reader.ReadSingle();
			float slamShakeIntensityX = 0f;
			float slamShakeIntensityY = 0f;
			slamShakeIntensityX = reader.ReadSingle();
			slamShakeIntensityY = reader.ReadSingle();
			data.SlamShakeIntensity = new Microsoft.Xna.Framework.Vector2(slamShakeIntensityX, slamShakeIntensityY);
			data.SlidingKickDeceleration = reader.ReadSingle();
			// The sliding kick impulse comes through the manager right after its float
			// deceleration.
			object slidingKickImpulse = default;
			slidingKickImpulse = CalteRia.BinaryContentManager.Singleton.Read(reader);
			data.SlidingKickImpulse = (Impulse)slidingKickImpulse;
			// The somersault attack maximum is an Int32, followed by two gravity floats
			// (acceleration, max speed).
			data.SomersaultAttackMax = reader.ReadInt32();
			data.SomersaultGravityAcceleration = reader.ReadSingle();
			data.SomersaultGravityMaxSpeed = reader.ReadSingle();
			// The spawn FX object path list, an Int32 count then strings, placed between the
			// somersault and special activation values.
			int spawnFXObjectPathsCount = 0;
			spawnFXObjectPathsCount = reader.ReadInt32();
			for (var i = 0; i < spawnFXObjectPathsCount; i += 1)
			{
				string item = default;
				item = reader.ReadString();
				data.SpawnFXObjectPaths.Add(item);
			}
			// Seven special activation floats: freeze frame, dim in/out duration, dim opacity,
			// then shake delay, duration, intensity and speed.
			data.SpecialActivationFreezeFrameDuration = reader.ReadSingle();
			data.SpecialActivationScreenDimInOutDuration = reader.ReadSingle();
			data.SpecialActivationScreenDimOpacity = reader.ReadSingle();
			data.SpecialActivationShakeDelay = reader.ReadSingle();
			data.SpecialActivationShakeDuration = reader.ReadSingle();
			data.SpecialActivationShakeIntensity = reader.ReadSingle();
			data.SpecialActivationShakeSpeed = reader.ReadSingle();
			// The special attack reminder values are four floats, a Vector2 HUD offset, then the
			// initial and repeat delay floats.
			data.SpecialAttackReminderBlinkInDuration = reader.ReadSingle();
			data.SpecialAttackReminderBlinkInterval = reader.ReadSingle();
			data.SpecialAttackReminderBlinkOutDuration = reader.ReadSingle();
			data.SpecialAttackReminderDuration = reader.ReadSingle();
			float specialAttackReminderHUDOffsetX = 0f;
			float specialAttackReminderHUDOffsetY = 0f;
			specialAttackReminderHUDOffsetX = reader.ReadSingle();
			specialAttackReminderHUDOffsetY = reader.ReadSingle();
			data.SpecialAttackReminderHUDOffset = new Microsoft.Xna.Framework.Vector2(specialAttackReminderHUDOffsetX, specialAttackReminderHUDOffsetY);
			data.SpecialAttackReminderInitialDelay = reader.ReadSingle();
			data.SpecialAttackReminderRepeatDelay = reader.ReadSingle();
			// The VO chance is an Int32 among floats. The two special flash floats and the Int32
			// score bonus follow.
			data.SpecialAttackVOChanceToPlay = reader.ReadInt32();
			data.SpecialFlashInterval = reader.ReadSingle();
			data.SpecialFlashIntervalTimeVisible = reader.ReadSingle();
			data.SpecialRewardScoreBonus = reader.ReadInt32();
			data.SpecialSparkFX = reader.ReadString();
			data.SpeechBubbleFX = reader.ReadString();
			// Six sprint floats: analog double-tap time, analog flick time, deceleration, digital
			// double-tap time, max vertical speed, minimum duration.
			data.SprintAnalogDoubleTapTime = reader.ReadSingle();
			data.SprintAnalogFlickTime = reader.ReadSingle();
			data.SprintDeceleration = reader.ReadSingle();
			data.SprintDigitalDoubleTapTime = reader.ReadSingle();
			data.SprintMaxVerticalSpeed = reader.ReadSingle();
			data.SprintMinimumDuration = reader.ReadSingle();
			// The starting life count and starting max HP, both Int32.
			data.StartingLifeCount = reader.ReadInt32();
			data.StartingMaxHP = reader.ReadInt32();
			data.SuperDiveKickFX = reader.ReadString();
			data.SuperDiveKickGravity = reader.ReadSingle();
			data.SuperDiveKickGroundImpactFreeze = reader.ReadSingle();
			data.SuperDiveKickGroundImpactHeight = reader.ReadSingle();
			// The locals drop the SuperDiveKick prefix. The reach and the shake intensity are each
			// two floats, X then Y, separated by the shake duration float.
			float groundImpactReachX = 0f;
			float groundImpactReachY = 0f;
			groundImpactReachX = reader.ReadSingle();
			groundImpactReachY = reader.ReadSingle();
			data.SuperDiveKickGroundImpactReach = new Microsoft.Xna.Framework.Vector2(groundImpactReachX, groundImpactReachY);
			data.SuperDiveKickGroundImpactShakeDuration = reader.ReadSingle();
			float groundImpactShakeIntensityX = 0f;
			float groundImpactShakeIntensityY = 0f;
			groundImpactShakeIntensityX = reader.ReadSingle();
			groundImpactShakeIntensityY = reader.ReadSingle();
			data.SuperDiveKickGroundImpactShakeIntensity = new Microsoft.Xna.Framework.Vector2(groundImpactShakeIntensityX, groundImpactShakeIntensityY);
			data.SuperDiveKickImpact2SpawnDelay = reader.ReadSingle();
			// Two FX path strings follow the second impact spawn delay, then the fade-out delay
			// and duration floats.
			data.SuperDiveKickImpactAprilDunkFXPath = reader.ReadString();
			data.SuperDiveKickImpactCaseyDunkFXPath = reader.ReadString();
			data.SuperDiveKickImpactFadeOutDelay = reader.ReadSingle();
			data.SuperDiveKickImpactFadeOutDuration = reader.ReadSingle();
			data.SuperDiveKickInitialVerticalSpeed = reader.ReadSingle();
			data.SuperDiveKickSpeedLineFadeInDuration = reader.ReadSingle();
			// Read with ReadSingle, so this value is stored as a 4-byte float. Write picks its
			// overload from the property's type, so the two sides stay aligned only while that
			// type is float.
			data.SuperDiveKickSpeedLineFadeOpacityStepCount = reader.ReadSingle();
			data.SuperDiveKickSpeedLineFadeOutDelay = reader.ReadSingle();
			data.SuperDiveKickSpeedLineFadeOutDuration = reader.ReadSingle();
			data.SuperJumpDoubleTapTime = reader.ReadSingle();
			data.SuperJumpFlashDarkenDuration = reader.ReadSingle();
			data.SuperJumpFlashFadeDuration = reader.ReadSingle();
			// The only Int32 in the super jump flash group. The darken, fade and light-up
			// durations around it are floats.
			data.SuperJumpFlashFadeRepeats = reader.ReadInt32();
			data.SuperJumpFlashLightUpDuration = reader.ReadSingle();
			data.SuperJumpFX = reader.ReadString();
			// The double-tap impulse is a Range. The sprint impulse that follows is a single
			// float.
			float superJumpImpulseDoubleTapMin = 0f;
			float superJumpImpulseDoubleTapMax = 0f;
			superJumpImpulseDoubleTapMin = reader.ReadSingle();
			superJumpImpulseDoubleTapMax = reader.ReadSingle();
			data.SuperJumpImpulseDoubleTap = new Range(superJumpImpulseDoubleTapMin, superJumpImpulseDoubleTapMax);
			data.SuperJumpImpulseSprint = reader.ReadSingle();
			// Suplex values use the same freeze duration, shake duration and Vector2 intensity
			// layout as the slam values.
			data.SuplexFreezeDuration = reader.ReadSingle();
			data.SuplexShakeDuration = reader.ReadSingle();
			float suplexShakeIntensityX = 0f;
			float suplexShakeIntensityY = 0f;
			suplexShakeIntensityX = reader.ReadSingle();
			suplexShakeIntensityY = reader.ReadSingle();
			data.SuplexShakeIntensity = new Microsoft.Xna.Framework.Vector2(suplexShakeIntensityX, suplexShakeIntensityY);
			// The survival settings begin here: a long run of floats, Int32 values, strings and
			// lists. Every value from SurvivalAllInEnemyDamageMulti onward must line up with the
			// write sequence, one for one.
			data.SurvivalAllInEnemyDamageMulti = reader.ReadSingle();
			data.SurvivalArenaPendingDuration = reader.ReadSingle();
			data.SurvivalBackgroundFadeInDuration = reader.ReadSingle();
			data.SurvivalBossBattleCumulativeChance = reader.ReadSingle();
			data.SurvivalBossBattleStartingChance = reader.ReadSingle();
			data.SurvivalBossDeathShakeDuration = reader.ReadSingle();
			data.SurvivalBossPostDeathWaitDuration = reader.ReadSingle();
			// The shard limit is an Int32, between the boss wait float and the pushback factor
			// float.
			data.SurvivalBouncingBlastShardLimit = reader.ReadInt32();
			data.SurvivalBouncingEnemiesPushbackFactor = reader.ReadSingle();
			data.SurvivalBruteEnemyDamageMulti = reader.ReadSingle();
			data.SurvivalBrutePlayerDamageMulti = reader.ReadSingle();
			// The chef combo points step is an Int32. The pickup is a string and the spawn
			// distance a float.
			data.SurvivalChefComboPointsStep = reader.ReadInt32();
			data.SurvivalChefPickup = reader.ReadString();
			data.SurvivalChefPickupSpawnDistance = reader.ReadSingle();
			data.SurvivalCruiserCrusherTime = reader.ReadSingle();
			// Drop amounts are Int32 entries and drop chances are float entries, kept as two lists
			// with separate counts. The code does not require the two counts to match.
			int crystalShardDropAmountCount = 0;
			crystalShardDropAmountCount = reader.ReadInt32();
			for (var i = 0; i < crystalShardDropAmountCount; i += 1)
			{
				int item = default;
				item = reader.ReadInt32();
				data.SurvivalCrystalShardDropAmount.Add(item);
			}
			int crystalShardDropChanceCount = 0;
			crystalShardDropChanceCount = reader.ReadInt32();
			for (var i = 0; i < crystalShardDropChanceCount; i += 1)
			{
				float item = default;
				item = reader.ReadSingle();
				data.SurvivalCrystalShardDropChance.Add(item);
			}
			data.SurvivalCrystalShardPickup = reader.ReadString();
			// Five Int32 values: shard counts for kids mode, large, medium and small, then the
			// maximum level skip.
			data.SurvivalCrystalShardsKidsMode = reader.ReadInt32();
			data.SurvivalCrystalShardsLarge = reader.ReadInt32();
			data.SurvivalCrystalShardsMedium = reader.ReadInt32();
			data.SurvivalCrystalShardsSmall = reader.ReadInt32();
			data.SurvivalDimensionSkipLevelMax = reader.ReadInt32();
			data.SurvivalForegroundFadeDelayAfterMutationIntro = reader.ReadSingle();
			data.SurvivalForegroundFadeDelayAfterNormalIntro = reader.ReadSingle();
			// The enemy rank weights come in three sets (four-plus, solo, two-three), each made of
			// three lists for ranks 1 to 3, and each list is a count followed by float weights.
			// The sets are not adjacent in the stream; other survival fields sit between them.
			int fourPlusRank1Count = 0;
			fourPlusRank1Count = reader.ReadInt32();
			for (var i = 0; i < fourPlusRank1Count; i += 1)
			{
				float item = default;
				item = reader.ReadSingle();
				data.SurvivalFourPlusEnemyRank1WeightsPerLevel.Add(item);
			}
			int fourPlusRank2Count = 0;
			fourPlusRank2Count = reader.ReadInt32();
			for (var i = 0; i < fourPlusRank2Count; i += 1)
			{
				float item = default;
				item = reader.ReadSingle();
				data.SurvivalFourPlusEnemyRank2WeightsPerLevel.Add(item);
			}
			int fourPlusRank3Count = 0;
			fourPlusRank3Count = reader.ReadInt32();
			for (var i = 0; i < fourPlusRank3Count; i += 1)
			{
				float item = default;
				item = reader.ReadSingle();
				data.SurvivalFourPlusEnemyRank3WeightsPerLevel.Add(item);
			}
			// The collapse shake is a Vector2. The HP gain that follows is an Int32.
			float gameOverCollapseShakeX = 0f;
			float gameOverCollapseShakeY = 0f;
			gameOverCollapseShakeX = reader.ReadSingle();
			gameOverCollapseShakeY = reader.ReadSingle();
			data.SurvivalGameOverCollapseShake = new Microsoft.Xna.Framework.Vector2(gameOverCollapseShakeX, gameOverCollapseShakeY);
			data.SurvivalHealthierHPGain = reader.ReadInt32();
			// Eight HUD crystal floats: four for spinning, then four for spawning shards (delay,
			// initial speed, orientation factor, speed increase).
			data.SurvivalHUDCrystalSpinCenterShiftFactor = reader.ReadSingle();
			data.SurvivalHUDCrystalSpinCircleShrinkSpeed = reader.ReadSingle();
			data.SurvivalHUDCrystalSpinSpeed = reader.ReadSingle();
			data.SurvivalHUDCrystalSpinSpeedIncrease = reader.ReadSingle();
			data.SurvivalHUDSpawnCrystalShardDelay = reader.ReadSingle();
			data.SurvivalHUDSpawnCrystalShardInitialSpeed = reader.ReadSingle();
			data.SurvivalHUDSpawnCrystalShardOrientationFactor = reader.ReadSingle();
			data.SurvivalHUDSpawnCrystalShardSpeedIncrease = reader.ReadSingle();
			// The crystal increment is an Int32, followed by the float infinite ninja power
			// duration.
			data.SurvivalIncrementCrystalsRequired = reader.ReadInt32();
			data.SurvivalInfiniteNinjaPowerDuration = reader.ReadSingle();
			// Seven low-gravity floats: acceleration, dive kick, flying guillotine, jump
			// acceleration, max speed, rising kick, super dive kick.
			data.SurvivalLowGravityAcceleration = reader.ReadSingle();
			data.SurvivalLowGravityDiveKick = reader.ReadSingle();
			data.SurvivalLowGravityFlyingGuillotine = reader.ReadSingle();
			data.SurvivalLowGravityJumpAcceleration = reader.ReadSingle();
			data.SurvivalLowGravityMaxSpeed = reader.ReadSingle();
			data.SurvivalLowGravityRisingKick = reader.ReadSingle();
			data.SurvivalLowGravitySuperDiveKick = reader.ReadSingle();
			data.SurvivalMissileAttackCooldown = reader.ReadSingle();
			// The missile attack count is a Range of two floats, for example 2.0 and 4.0. No
			// rounding to whole numbers happens here.
			float missileAttackCountMin = 0f;
			float missileAttackCountMax = 0f;
			missileAttackCountMin = reader.ReadSingle();
			missileAttackCountMax = reader.ReadSingle();
			data.SurvivalMissileAttackCount = new Range(missileAttackCountMin, missileAttackCountMax);
			data.SurvivalMissileAttackInitialCooldown = reader.ReadSingle();
			data.SurvivalMissileAttackSpawnDelay = reader.ReadSingle();
			// A list of modifier chances, followed by two floats for the amount added beyond the
			// list and the maximum.
			int modifierChanceCount = 0;
			modifierChanceCount = reader.ReadInt32();
			for (var i = 0; i < modifierChanceCount; i += 1)
			{
				float item = default;
				item = reader.ReadSingle();
				data.SurvivalModifierChance.Add(item);
			}
			data.SurvivalModifierChanceAddBeyond = reader.ReadSingle();
			data.SurvivalModifierChanceMax = reader.ReadSingle();
			data.SurvivalNewDimensionDisplayDuration = reader.ReadSingle();
			data.SurvivalNewDimensionWaitDuration = reader.ReadSingle();
			// The party pizza arena cooldown and force-drop threshold are both Int32.
			data.SurvivalPartyPizzaArenaCooldown = reader.ReadInt32();
			data.SurvivalPartyPizzaArenaForceDropThreshold = reader.ReadInt32();
			data.SurvivalPendingCelebrationDuration = reader.ReadSingle();
			// Like OpeningVideoPathes, this array is reallocated to the stored count, so earlier
			// values are dropped. A negative count throws OverflowException.
			int perkDurationsCount = 0;
			perkDurationsCount = reader.ReadInt32();
			data.SurvivalPerkDurations = new int[perkDurationsCount];
			for (var i = 0; i < perkDurationsCount; i += 1)
			{
				int item = default;
				item = reader.ReadInt32();
				data.SurvivalPerkDurations[i] = item;
			}
			data.SurvivalPerksArenaCooldown = reader.ReadInt32();
			data.SurvivalPerkSound = reader.ReadString();
			data.SurvivalPortalMaxDuration = reader.ReadSingle();
			data.SurvivalPreArenaDuration = reader.ReadSingle();
			data.SurvivalResultsMenuCrystalCountSpeed = reader.ReadSingle();
			data.SurvivalReversePoppinReward = reader.ReadInt32();
			data.SurvivalReversePoppinTime = reader.ReadSingle();
			// The transformation portal tier is an Int32, followed by the float portal move
			// duration.
			data.SurvivalRewardBossTransformationPortalTier = reader.ReadInt32();
			data.SurvivalRewardPortalMoveDuration = reader.ReadSingle();
			// The easing direction and easing type are each stored as an Int32. Both enum types
			// are also named in GetDependencies.
			data.SurvivalRewardPortalMoveEaseDirection = (EasingDirection)reader.ReadInt32();
			data.SurvivalRewardPortalMoveEaseType = (EasingType)reader.ReadInt32();
			data.SurvivalRewardPortalSuckInDuration = reader.ReadSingle();
			data.SurvivalRewardPortalSuckInIntensity = reader.ReadSingle();
			// Two reward weight lists, the standard one and then the kids one, each with its own
			// count.
			int rewardWeightsCount = 0;
			rewardWeightsCount = reader.ReadInt32();
			for (var i = 0; i < rewardWeightsCount; i += 1)
			{
				float item = default;
				item = reader.ReadSingle();
				data.SurvivalRewardWeights.Add(item);
			}
			int rewardWeightsKidsCount = 0;
			rewardWeightsKidsCount = reader.ReadInt32();
			for (var i = 0; i < rewardWeightsKidsCount; i += 1)
			{
				float item = default;
				item = reader.ReadSingle();
				data.SurvivalRewardWeightsKids.Add(item);
			}
			// The rush combo factor and speed multiplier maximum are floats, placed before the
			// solo rank weight lists.
			data.SurvivalRushComboPointsFactor = reader.ReadSingle();
			data.SurvivalRushSpeedMultiplierMax = reader.ReadSingle();
			int soloRank1Count = 0;
			soloRank1Count = reader.ReadInt32();
			for (var i = 0; i < soloRank1Count; i += 1)
			{
				float item = default;
				item = reader.ReadSingle();
				data.SurvivalSoloEnemyRank1WeightsPerLevel.Add(item);
			}
			int soloRank2Count = 0;
			soloRank2Count = reader.ReadInt32();
			for (var i = 0; i < soloRank2Count; i += 1)
			{
				float item = default;
				item = reader.ReadSingle();
				data.SurvivalSoloEnemyRank2WeightsPerLevel.Add(item);
			}
			int soloRank3Count = 0;
			soloRank3Count = reader.ReadInt32();
			for (var i = 0; i < soloRank3Count; i += 1)
			{
				float item = default;
				item = reader.ReadSingle();
				data.SurvivalSoloEnemyRank3WeightsPerLevel.Add(item);
			}
			// The spawn portal open duration is a float. The starting crystals required and the
			// starting life count are Int32.
			data.SurvivalSpawnPortalOpenDuration = reader.ReadSingle();
			data.SurvivalStartingCrystalsRequired = reader.ReadInt32();
			data.SurvivalStartingLifeCount = reader.ReadInt32();
			// The strong wind settings: five floats, two FX path strings (main, then intro), and a
			// final float speed.
			data.SurvivalStrongWindAcceleration = reader.ReadSingle();
			data.SurvivalStrongWindCooldown = reader.ReadSingle();
			data.SurvivalStrongWindDuration = reader.ReadSingle();
			data.SurvivalStrongWindInitialCooldown = reader.ReadSingle();
			data.SurvivalStrongWindIntroDuration = reader.ReadSingle();
			data.SurvivalStrongWindsFX = reader.ReadString();
			data.SurvivalStrongWindsIntroFX = reader.ReadString();
			data.SurvivalStrongWindSpeed = reader.ReadSingle();
			// The travel-deeper score is an Int32, placed just before the two-three rank weight
			// lists.
			data.SurvivalTravelDeeperScore = reader.ReadInt32();
			int twoThreeRank1Count = 0;
			twoThreeRank1Count = reader.ReadInt32();
			for (var i = 0; i < twoThreeRank1Count; i += 1)
			{
				float item = default;
				item = reader.ReadSingle();
				data.SurvivalTwoThreeEnemyRank1WeightsPerLevel.Add(item);
			}
			int twoThreeRank2Count = 0;
			twoThreeRank2Count = reader.ReadInt32();
			for (var i = 0; i < twoThreeRank2Count; i += 1)
			{
				float item = default;
				item = reader.ReadSingle();
				data.SurvivalTwoThreeEnemyRank2WeightsPerLevel.Add(item);
			}
			int twoThreeRank3Count = 0;
			twoThreeRank3Count = reader.ReadInt32();
			for (var i = 0; i < twoThreeRank3Count; i += 1)
			{
				float item = default;
				item = reader.ReadSingle();
				data.SurvivalTwoThreeEnemyRank3WeightsPerLevel.Add(item);
			}
			// Vampire values: the HP gain per kill is an Int32, while the HP loss per second is a
			// float.
			data.SurvivalUnlockBannerShowDuration = reader.ReadSingle();
			data.SurvivalVampireHPGainPerKill = reader.ReadInt32();
			data.SurvivalVampireHPLossPerSec = reader.ReadSingle();
			// Two Ranges separated by a float reduction: the delay range, the delay reduction,
			// then the initial delay range.
			float volcanicControlDelayMin = 0f;
			float volcanicControlDelayMax = 0f;
			volcanicControlDelayMin = reader.ReadSingle();
			volcanicControlDelayMax = reader.ReadSingle();
			data.SurvivalVolcanicControlDelay = new Range(volcanicControlDelayMin, volcanicControlDelayMax);
			data.SurvivalVolcanicControlDelayReduction = reader.ReadSingle();
			float volcanicControlInitialDelayMin = 0f;
			float volcanicControlInitialDelayMax = 0f;
			volcanicControlInitialDelayMin = reader.ReadSingle();
			volcanicControlInitialDelayMax = reader.ReadSingle();
			data.SurvivalVolcanicControlInitialDelay = new Range(volcanicControlInitialDelayMin, volcanicControlInitialDelayMax);
			data.SurvivalVolcanicControlPreShakeDuration = reader.ReadSingle();
			// The reward is an Int32 among volcanic floats. It is followed by the shake duration,
			// shake reduction and time floats.
			data.SurvivalVolcanicControlReward = reader.ReadInt32();
			data.SurvivalVolcanicControlShakeDuration = reader.ReadSingle();
			data.SurvivalVolcanicControlShakeReduction = reader.ReadSingle();
			data.SurvivalVolcanicControlTime = reader.ReadSingle();
			// The wave count lock is an Int32. The whirlwind duration and taunt hold duration that
			// follow are floats.
			data.SurvivalWaveCountLock = reader.ReadInt32();
			data.SurvivalWhirlwindDuration = reader.ReadSingle();
			data.TauntHoldButtonDuration = reader.ReadSingle();
			data.ThrownBounceShakeDuration = reader.ReadSingle();
			// The thrown bounce shake intensity is a Vector2, after its float duration.
			float thrownBounceShakeIntensityX = 0f;
			float thrownBounceShakeIntensityY = 0f;
			thrownBounceShakeIntensityX = reader.ReadSingle();
			thrownBounceShakeIntensityY = reader.ReadSingle();
			data.ThrownBounceShakeIntensity = new Microsoft.Xna.Framework.Vector2(thrownBounceShakeIntensityX, thrownBounceShakeIntensityY);
			// This value goes through the manager like the impulses, but is cast to
			// RenderPriorityID. Its stored size is whatever the manager writes for that object,
			// not a fixed width.
			object tossedOverridePriority = default;
			tossedOverridePriority = CalteRia.BinaryContentManager.Singleton.Read(reader);
			data.TossedOverridePriority = (RenderPriorityID)tossedOverridePriority;
			// The toss scale values: an easing type stored as an Int32, an Int32 step count, a
			// float step duration, then a Range of scale values.
			data.TossScaleEasingType = (EasingType)reader.ReadInt32();
			data.TossScaleStepCount = reader.ReadInt32();
			data.TossScaleStepDuration = reader.ReadSingle();
			float tossScaleValuesMin = 0f;
			float tossScaleValuesMax = 0f;
			tossScaleValuesMin = reader.ReadSingle();
			tossScaleValuesMax = reader.ReadSingle();
			data.TossScaleValues = new Range(tossScaleValuesMin, tossScaleValuesMax);
			// Two tubular spin impulses, horizontal then vertical, read back to back through the
			// manager.
			object tubularSpinBounceHorizontalImpulse = default;
			tubularSpinBounceHorizontalImpulse = CalteRia.BinaryContentManager.Singleton.Read(reader);
			data.TubularSpinBounceHorizontalImpulse = (Impulse)tubularSpinBounceHorizontalImpulse;
			object tubularSpinBounceVerticalImpulse = default;
			tubularSpinBounceVerticalImpulse = CalteRia.BinaryContentManager.Singleton.Read(reader);
			data.TubularSpinBounceVerticalImpulse = (Impulse)tubularSpinBounceVerticalImpulse;
			// A float projectile offset and a float trigger window come before the trigger zone.
			data.TubularSpinProjectileOffsetX = reader.ReadSingle();
			data.TubularSpinTriggerWindow = reader.ReadSingle();
			// The trigger zone has two parts: a 16-byte Rectangle for its area, then a separate
			// Range for its depth read right after.
			int tubularSpinTriggerZoneX = 0;
			int tubularSpinTriggerZoneY = 0;
			int tubularSpinTriggerZoneWidth = 0;
			int tubularSpinTriggerZoneHeight = 0;
			tubularSpinTriggerZoneX = reader.ReadInt32();
			tubularSpinTriggerZoneY = reader.ReadInt32();
			tubularSpinTriggerZoneWidth = reader.ReadInt32();
			tubularSpinTriggerZoneHeight = reader.ReadInt32();
			data.TubularSpinTriggerZone = new Microsoft.Xna.Framework.Rectangle(tubularSpinTriggerZoneX, tubularSpinTriggerZoneY, tubularSpinTriggerZoneWidth, tubularSpinTriggerZoneHeight);
			float tubularSpinTriggerZoneDepthMin = 0f;
			float tubularSpinTriggerZoneDepthMax = 0f;
			tubularSpinTriggerZoneDepthMin = reader.ReadSingle();
			tubularSpinTriggerZoneDepthMax = reader.ReadSingle();
			data.TubularSpinTriggerZoneDepth = new Range(tubularSpinTriggerZoneDepthMin, tubularSpinTriggerZoneDepthMax);
			// A one-byte flag, then the float wall splat duration.
			data.UseEnemyDeathAnim = reader.ReadBoolean();
			data.WallSplatDuration = reader.ReadSingle();
			// The last impulse read through the manager, placed before the two whirlwind FX
			// strings.
			object weakGrabAbortPushbackImpulse = default;
			weakGrabAbortPushbackImpulse = CalteRia.BinaryContentManager.Singleton.Read(reader);
			data.WeakGrabAbortPushbackImpulse = (Impulse)weakGrabAbortPushbackImpulse;
			data.WhirlwindAttackBurstStartFX = reader.ReadString();
			data.WhirlwindAttackFX = reader.ReadString();
			data.WhirlwindAttackFXDelay = reader.ReadSingle();
			// The whirlwind flash color is followed by four fade timings and an Int32 pulse step
			// count.
			byte whirlwindFlashColorAdjustR = 0;
			byte whirlwindFlashColorAdjustG = 0;
			byte whirlwindFlashColorAdjustB = 0;
			byte whirlwindFlashColorAdjustA = 0;
			whirlwindFlashColorAdjustR = reader.ReadByte();
			whirlwindFlashColorAdjustG = reader.ReadByte();
			whirlwindFlashColorAdjustB = reader.ReadByte();
			whirlwindFlashColorAdjustA = reader.ReadByte();
			data.WhirlwindFlashColorAdjust = new Microsoft.Xna.Framework.Color(whirlwindFlashColorAdjustR, whirlwindFlashColorAdjustG, whirlwindFlashColorAdjustB, whirlwindFlashColorAdjustA);
			// Fade in, fade in hold, fade out, fade out hold: four floats in that order, the same
			// pattern as the player health blink.
			data.WhirlwindFlashFadeInDuration = reader.ReadSingle();
			data.WhirlwindFlashFadeInHoldDuration = reader.ReadSingle();
			data.WhirlwindFlashFadeOutDuration = reader.ReadSingle();
			data.WhirlwindFlashFadeOutHoldDuration = reader.ReadSingle();
			data.WhirlwindPulseOpacityStepCount = reader.ReadInt32();
			// Two Vector2 values, camera offset then pan clamp, 16 bytes together, followed by the
			// float pan speed.
			float worldMapCameraOffsetX = 0f;
			float worldMapCameraOffsetY = 0f;
			worldMapCameraOffsetX = reader.ReadSingle();
			worldMapCameraOffsetY = reader.ReadSingle();
			data.WorldMapCameraOffset = new Microsoft.Xna.Framework.Vector2(worldMapCameraOffsetX, worldMapCameraOffsetY);
			float worldMapPanPositionClampX = 0f;
			float worldMapPanPositionClampY = 0f;
			worldMapPanPositionClampX = reader.ReadSingle();
			worldMapPanPositionClampY = reader.ReadSingle();
			data.WorldMapPanPositionClamp = new Microsoft.Xna.Framework.Vector2(worldMapPanPositionClampX, worldMapPanPositionClampY);
			// The last field of the record. The reader is left just past it, which is where any
			// following data in the stream starts.
			data.WorldMapPanSpeed = reader.ReadSingle();
		}

		/// <summary>
		/// Serializes obj in exactly the sequence Read consumes. writeType is passed on only to the
		/// base call and is not consulted for any field below.
		/// </summary>
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			// The base fields go first so that Read, which also starts with its base call, finds
			// them at the same position.
			base.Write(writer, obj, writeType);
			
			// obj must be a non-null settings instance. The cast lets a null through, so a null
			// would fail at the first property access, and any other type throws
			// InvalidCastException.
			Paris.Game.Data.GameSettings st = (Paris.Game.Data.GameSettings)obj;
			// Each DifficultyInt is written as Easy, Normal, Hard through the Int32 overload, 12
			// bytes, which Read reassembles with the DifficultyInt constructor.
			writer.Write(st.ArcadeLevelCompleteScoreReward.Easy);
			writer.Write(st.ArcadeLevelCompleteScoreReward.Normal);
			writer.Write(st.ArcadeLevelCompleteScoreReward.Hard);
			writer.Write(st.ArcadeScoreForLife);
			writer.Write(st.ArcadeStartingContinueCount.Easy);
			writer.Write(st.ArcadeStartingContinueCount.Normal);
			writer.Write(st.ArcadeStartingContinueCount.Hard);
			writer.Write(st.ArcadeStartingLifeCount.Easy);
			writer.Write(st.ArcadeStartingLifeCount.Normal);
			writer.Write(st.ArcadeStartingLifeCount.Hard);
			// BinaryWriter picks its overload from each value's static type: floats and ints take
			// 4 bytes, bytes and bools take 1. The matching Read call must use the reader method
			// of the same width.
			writer.Write(st.BackflipAcceleration);
			writer.Write(st.BackflipDeceleration);
			writer.Write(st.BackflipSpeed);
			// A Range goes out as Min then Max, the order Read passes to the Range constructor.
			writer.Write(st.BackKickBackDetectionDepth.Min);
			writer.Write(st.BackKickBackDetectionDepth.Max);
			writer.Write(st.BackKickBackDetectionLength);
			writer.Write(st.BackKickFrontDetectionDepth.Min);
			writer.Write(st.BackKickFrontDetectionDepth.Max);
			writer.Write(st.BackKickFrontDetectionLength);
			writer.Write(st.BlockShakeAmplitude);
			writer.Write(st.BlockShakeDuration);
			writer.Write(st.BlockShakeFrequency);
			// Color channels are bytes, so each one goes out through the byte overload as exactly
			// one byte, R, G, B, A.
			writer.Write(st.BossHealthBlinkColor.R);
			writer.Write(st.BossHealthBlinkColor.G);
			writer.Write(st.BossHealthBlinkColor.B);
			writer.Write(st.BossHealthBlinkColor.A);
			writer.Write(st.BossHealthBlinkFasterFadeInDuration);
			writer.Write(st.BossHealthBlinkFasterFadeOutDuration);
			writer.Write(st.BossHealthBlinkFasterHPRatio);
			writer.Write(st.BossHealthBlinkFastestFadeInDuration);
			writer.Write(st.BossHealthBlinkFastestFadeOutDuration);
			writer.Write(st.BossHealthBlinkFastestHPRatio);
			writer.Write(st.BossHealthBlinkOpacityStepCount);
			writer.Write(st.BossHealthBlinkStandardFadeInDuration);
			writer.Write(st.BossHealthBlinkStandardFadeOutDuration);
			writer.Write(st.BossHealthBlinkStandardHPRatio);
			// The bool overload writes a single byte, 1 for true and 0 for false.
			writer.Write(st.BossHUDEnabled);
			writer.Write(st.BossPostDeathWaitDuration);
			writer.Write(st.CameoFoundScoreReward);
			writer.Write(st.ChallengeCompleteScoreReward);
			writer.Write(st.ChallengeDescriptionColorCompleted.R);
			writer.Write(st.ChallengeDescriptionColorCompleted.G);
			writer.Write(st.ChallengeDescriptionColorCompleted.B);
			writer.Write(st.ChallengeDescriptionColorCompleted.A);
			writer.Write(st.ChallengeDescriptionColorFailed.R);
			writer.Write(st.ChallengeDescriptionColorFailed.G);
			writer.Write(st.ChallengeDescriptionColorFailed.B);
			writer.Write(st.ChallengeDescriptionColorFailed.A);
			writer.Write(st.ChallengeDescriptionColorUpdate.R);
			writer.Write(st.ChallengeDescriptionColorUpdate.G);
			writer.Write(st.ChallengeDescriptionColorUpdate.B);
			writer.Write(st.ChallengeDescriptionColorUpdate.A);
			writer.Write(st.ChallengeDescriptionOutlineColorCompleted.R);
			writer.Write(st.ChallengeDescriptionOutlineColorCompleted.G);
			writer.Write(st.ChallengeDescriptionOutlineColorCompleted.B);
			writer.Write(st.ChallengeDescriptionOutlineColorCompleted.A);
			writer.Write(st.ChallengeDescriptionOutlineColorFailed.R);
			writer.Write(st.ChallengeDescriptionOutlineColorFailed.G);
			writer.Write(st.ChallengeDescriptionOutlineColorFailed.B);
			writer.Write(st.ChallengeDescriptionOutlineColorFailed.A);
			writer.Write(st.ChallengeDescriptionOutlineColorUpdate.R);
			writer.Write(st.ChallengeDescriptionOutlineColorUpdate.G);
			writer.Write(st.ChallengeDescriptionOutlineColorUpdate.B);
			writer.Write(st.ChallengeDescriptionOutlineColorUpdate.A);
			// The count goes first so Read knows how many strings follow. The loop indexes the
			// same list, so the number of entries written equals the count written.
			writer.Write(st.ChallengeHurtFromType.Count);
			for (var i = 0; i < st.ChallengeHurtFromType.Count; i += 1)
			{
				// BinaryWriter.Write(string) throws ArgumentNullException on null, so a null entry
				// is written as an empty string instead. After a round trip that entry reads back
				// as empty.
				writer.Write(st.ChallengeHurtFromType[i] == null ? "" : st.ChallengeHurtFromType[i]);
			}
			writer.Write(st.ChallengeTitleColorCompleted.R);
			writer.Write(st.ChallengeTitleColorCompleted.G);
			writer.Write(st.ChallengeTitleColorCompleted.B);
			writer.Write(st.ChallengeTitleColorCompleted.A);
			writer.Write(st.ChallengeTitleColorFailed.R);
			writer.Write(st.ChallengeTitleColorFailed.G);
			writer.Write(st.ChallengeTitleColorFailed.B);
			writer.Write(st.ChallengeTitleColorFailed.A);
			writer.Write(st.ChallengeTitleColorUpdate.R);
			writer.Write(st.ChallengeTitleColorUpdate.G);
			writer.Write(st.ChallengeTitleColorUpdate.B);
			writer.Write(st.ChallengeTitleColorUpdate.A);
			writer.Write(st.ChallengeTitleOutlineColorCompleted.R);
			writer.Write(st.ChallengeTitleOutlineColorCompleted.G);
			writer.Write(st.ChallengeTitleOutlineColorCompleted.B);
			writer.Write(st.ChallengeTitleOutlineColorCompleted.A);
			writer.Write(st.ChallengeTitleOutlineColorFailed.R);
			writer.Write(st.ChallengeTitleOutlineColorFailed.G);
			writer.Write(st.ChallengeTitleOutlineColorFailed.B);
			writer.Write(st.ChallengeTitleOutlineColorFailed.A);
			writer.Write(st.ChallengeTitleOutlineColorUpdate.R);
			writer.Write(st.ChallengeTitleOutlineColorUpdate.G);
			writer.Write(st.ChallengeTitleOutlineColorUpdate.B);
			writer.Write(st.ChallengeTitleOutlineColorUpdate.A);
			// The string properties below use the same null-to-empty substitution as the list
			// entries.
			writer.Write(st.CheapskateFlyingFXPath == null ? "" : st.CheapskateFlyingFXPath);
			writer.Write(st.CheapskateFXPath == null ? "" : st.CheapskateFXPath);
			writer.Write(st.CheerUpFXPath == null ? "" : st.CheerUpFXPath);
			writer.Write(st.CheerUpHPTransfered);
			// The rectangle goes out as X, Y, Width, Height, the order of Read's Rectangle
			// constructor.
			writer.Write(st.CombatRingBuzzArea.X);
			writer.Write(st.CombatRingBuzzArea.Y);
			writer.Write(st.CombatRingBuzzArea.Width);
			writer.Write(st.CombatRingBuzzArea.Height);
			writer.Write(st.CombatRingBuzzMinDistFromOtherSlots);
			writer.Write(st.CombatRingBuzzMinDistFromOwner);
			// The DifficultyFloat triple uses the float overload, so it occupies 12 bytes just
			// like the integer triples.
			writer.Write(st.CombatRingTokenBaseCooldown.Easy);
			writer.Write(st.CombatRingTokenBaseCooldown.Normal);
			writer.Write(st.CombatRingTokenBaseCooldown.Hard);
			// The cooldown order High, Low, Max, Med must match the four ReadSingle calls in Read
			// one for one.
			writer.Write(st.CombatRingTokenPlayerHighHPCooldown);
			writer.Write(st.CombatRingTokenPlayerLowHPCooldown);
			writer.Write(st.CombatRingTokenPlayerMaxHPCooldown);
			writer.Write(st.CombatRingTokenPlayerMedHPCooldown);
			writer.Write(st.CombatRingTokens.Easy);
			writer.Write(st.CombatRingTokens.Normal);
			writer.Write(st.CombatRingTokens.Hard);
			// A Vector2 is written as X then Y, two floats.
			writer.Write(st.CombatRingWaitSlotOffset.X);
			writer.Write(st.CombatRingWaitSlotOffset.Y);
			writer.Write(st.ComboColorBase.R);
			writer.Write(st.ComboColorBase.G);
			writer.Write(st.ComboColorBase.B);
			writer.Write(st.ComboColorBase.A);
			writer.Write(st.ComboColorHueStep);
			writer.Write(st.ComboExpirationTime);
			writer.Write(st.ComboExpirationWarningBlinkFrequency);
			writer.Write(st.ComboExpirationWarningTime);
			writer.Write(st.ComboFlashColorOutline.R);
			writer.Write(st.ComboFlashColorOutline.G);
			writer.Write(st.ComboFlashColorOutline.B);
			writer.Write(st.ComboFlashColorOutline.A);
			writer.Write(st.ComboFlashColorText.R);
			writer.Write(st.ComboFlashColorText.G);
			writer.Write(st.ComboFlashColorText.B);
			writer.Write(st.ComboFlashColorText.A);
			writer.Write(st.ComboLossFadeTime);
			writer.Write(st.ComboLossFlashColor.R);
			writer.Write(st.ComboLossFlashColor.G);
			writer.Write(st.ComboLossFlashColor.B);
			writer.Write(st.ComboLossFlashColor.A);
			writer.Write(st.ComboLossSaturationScaleEnd);
			writer.Write(st.ComboLossSaturationScaleStart);
			writer.Write(st.ComboLossShakeAmplitude);
			writer.Write(st.ComboLossShakeDuration);
			writer.Write(st.ComboLossShakeFrequency);
			writer.Write(st.CompletionMusic == null ? "" : st.CompletionMusic);
			writer.Write(st.CompletionPreAnimDelay);
			writer.Write(st.CustomGameAggressiveEnemiesDefaultAttackCooldownFactor);
			// The extra-token triple comes from CustomGameAggressiveEnemiesExtraCombatRingTokens,
			// in the slot where Read fills that property.
			writer.Write(st.CustomGameAggressiveEnemiesExtraCombatRingTokens.Easy);
			writer.Write(st.CustomGameAggressiveEnemiesExtraCombatRingTokens.Normal);
			writer.Write(st.CustomGameAggressiveEnemiesExtraCombatRingTokens.Hard);
			writer.Write(st.CustomGameFasterEnemiesDefaultMoveSpeedFactor);
			writer.Write(st.CustomGameLongerNinjaPowerFillMaxNP);
			writer.Write(st.CustomGameModeEnabled);
			writer.Write(st.CustomGameOldSchoolSuperHPCost);
			writer.Write(st.CustomGameTougherEnemiesHPScalePercent);
			writer.Write(st.DeathBlinkDuration);
			writer.Write(st.DeathBlinkInterval);
			writer.Write(st.DeathBlinkVehicleDuration);
			writer.Write(st.DeathBlinkVehicleInterval);
			writer.Write(st.DefaultAttackDepth.Min);
			writer.Write(st.DefaultAttackDepth.Max);
			writer.Write(st.DefaultDizzyDuration);
			writer.Write(st.DefaultHurtDuration);
			// Save receives the writer, the impulse and a null third argument. The manager writes
			// the nested object, and Read's BinaryContentManager.Singleton.Read call consumes it
			// back in the same slot.
			CalteRia.BinaryContentManager.Singleton.Save(writer, st.DefaultPushbackImpulse, null);
			writer.Write(st.DefaultVulnerabilityDepth.Min);
			writer.Write(st.DefaultVulnerabilityDepth.Max);
			// Each StringPair is saved through the manager after the Int32 count, mirroring the
			// cast-and-Add loop in Read.
			writer.Write(st.DefeatChallengeAttacksGroups.Count);
			for (var i = 0; i < st.DefeatChallengeAttacksGroups.Count; i += 1)
			{
				CalteRia.BinaryContentManager.Singleton.Save(writer, st.DefeatChallengeAttacksGroups[i], null);
			}
			writer.Write(st.DefeatChallengeEnemiesGroups.Count);
			for (var i = 0; i < st.DefeatChallengeEnemiesGroups.Count; i += 1)
			{
				CalteRia.BinaryContentManager.Singleton.Save(writer, st.DefeatChallengeEnemiesGroups[i], null);
			}
			writer.Write(st.DiscoverCameoScoreReward);
			// Enums are cast to int so they take the Int32 overload, 4 bytes, matching ReadInt32
			// and the cast back in Read.
			writer.Write((int)st.DiscoverCameoScoreRewardType);
			writer.Write(st.DiveKickGravity);
			writer.Write(st.DiveKickInitialVerticalSpeed);
			writer.Write(st.EnemyDeathBlinkDelay);
			writer.Write(st.EnemyDeathBlinkDuration);
			writer.Write(st.EnemyDeathDimEndColor.R);
			writer.Write(st.EnemyDeathDimEndColor.G);
			writer.Write(st.EnemyDeathDimEndColor.B);
			writer.Write(st.EnemyDeathDimEndColor.A);
			writer.Write(st.EnemyDeathDimFadeInDuration);
			writer.Write(st.EnemyDeathDimFadeOutDuration);
			writer.Write(st.EnemyDeathDimStartColor.R);
			writer.Write(st.EnemyDeathDimStartColor.G);
			writer.Write(st.EnemyDeathDimStartColor.B);
			writer.Write(st.EnemyDeathDimStartColor.A);
			writer.Write(st.EnemyDeathFlashBlendDuration);
			// The step counts take the Int32 overload here, so Read must use ReadInt32 for them,
			// as it does.
			writer.Write(st.EnemyDeathFlashBlendStepCount);
			writer.Write(st.EnemyDeathFlashEndDuration);
			writer.Write(st.EnemyDeathFlashEndStepCount);
			writer.Write(st.EnemyDeathFlashFlashEndColor.R);
			writer.Write(st.EnemyDeathFlashFlashEndColor.G);
			writer.Write(st.EnemyDeathFlashFlashEndColor.B);
			writer.Write(st.EnemyDeathFlashFlashEndColor.A);
			writer.Write(st.EnemyDeathFlashFlashStartColor.R);
			writer.Write(st.EnemyDeathFlashFlashStartColor.G);
			writer.Write(st.EnemyDeathFlashFlashStartColor.B);
			writer.Write(st.EnemyDeathFlashFlashStartColor.A);
			writer.Write(st.EnemyDeathFlashHoldDuration);
			writer.Write(st.EnemyDeathFlashPreFlashColor.R);
			writer.Write(st.EnemyDeathFlashPreFlashColor.G);
			writer.Write(st.EnemyDeathFlashPreFlashColor.B);
			writer.Write(st.EnemyDeathFlashPreFlashColor.A);
			writer.Write(st.EnemyDeathFlashStartDuration);
			writer.Write(st.EnemyDeathFlashStartStepCount);
			writer.Write(st.EnemyReachableHeight);
			writer.Write(st.EnemyStrongGrabReactionDuration);
			writer.Write(st.EnemyWeakGrabReactionDuration);
			// The two shield colors, texture modulate then tint shader, 8 bytes, in the same slot
			// Read uses.
			writer.Write(st.EnforcerShieldDamageTextureModulateColor.R);
			writer.Write(st.EnforcerShieldDamageTextureModulateColor.G);
			writer.Write(st.EnforcerShieldDamageTextureModulateColor.B);
			writer.Write(st.EnforcerShieldDamageTextureModulateColor.A);
			writer.Write(st.EnforcerShieldDamageTintShaderColor.R);
			writer.Write(st.EnforcerShieldDamageTintShaderColor.G);
			writer.Write(st.EnforcerShieldDamageTintShaderColor.B);
			writer.Write(st.EnforcerShieldDamageTintShaderColor.A);
			writer.Write(st.EnvironmentalVFXPath == null ? "" : st.EnvironmentalVFXPath);
			writer.Write(st.FallInHoleDamage);
			writer.Write(st.FallInHoleDuration);
			writer.Write(st.FallInHoleMessageDelay);
			writer.Write(st.FirstStageName == null ? "" : st.FirstStageName);
			writer.Write(st.FlyingGuillotineGravityAcceleration);
			writer.Write(st.FootboardFlyingFXPath == null ? "" : st.FootboardFlyingFXPath);
			writer.Write(st.FootboardFXPath == null ? "" : st.FootboardFXPath);
			writer.Write(st.FootWhipGroupAttackDelay);
			writer.Write(st.FrozenDamageDelay);
			writer.Write(st.FrozenDamageParadoxShredderRepetitions);
			writer.Write(st.FrozenDamageRepetitions);
			// The ten game context strings, each null-guarded, in the same order Read assigns
			// them.
			writer.Write(st.GameContextArcadeLeaderboard == null ? "" : st.GameContextArcadeLeaderboard);
			writer.Write(st.GameContextCharacterSelect == null ? "" : st.GameContextCharacterSelect);
			writer.Write(st.GameContextCustomGameResults == null ? "" : st.GameContextCustomGameResults);
			writer.Write(st.GameContextEntryPoint == null ? "" : st.GameContextEntryPoint);
			writer.Write(st.GameContextHowToPlay == null ? "" : st.GameContextHowToPlay);
			writer.Write(st.GameContextLogo == null ? "" : st.GameContextLogo);
			writer.Write(st.GameContextMainMenu == null ? "" : st.GameContextMainMenu);
			writer.Write(st.GameContextSurvivalLeaderboard == null ? "" : st.GameContextSurvivalLeaderboard);
			writer.Write(st.GameContextThanksForPlaying == null ? "" : st.GameContextThanksForPlaying);
			writer.Write(st.GameContextWorldMap == null ? "" : st.GameContextWorldMap);
			writer.Write(st.GrabFacingDistanceThreshold);
			writer.Write(st.GrabReactionLengthReductionPerInput);
			writer.Write(st.GrabReactionMinimumLengthFactor);
			writer.Write(st.GrabReactionPushAwayShakeAmplitude);
			writer.Write(st.GrabReactionPushAwayShakeDuration);
			writer.Write(st.GrabReactionPushAwayShakeFrequency);
			writer.Write(st.GrabReactionShakeAmplitude);
			writer.Write(st.GrabReactionShakeDuration);
			writer.Write(st.GrabReactionShakeFrequency);
			// The identifier is used as spelled, the same one Read assigns.
			writer.Write(st.GrabTiggerDelay);
			writer.Write(st.GravityAcceleration);
			writer.Write(st.GravityMaxSpeed);
			writer.Write(st.HealFXPath == null ? "" : st.HealFXPath);
			writer.Write(st.HeavyAttackChargeFX == null ? "" : st.HeavyAttackChargeFX);
			writer.Write(st.HeavyAttackChargeSparkFX == null ? "" : st.HeavyAttackChargeSparkFX);
			writer.Write(st.HeavyAttackHoldButtonDuration);
			writer.Write(st.HeavyAttackTiggerDelay);
			writer.Write(st.HeavySwingChargeDuration);
			writer.Write(st.HitShakeAmplitude);
			writer.Write(st.HitShakeDuration);
			writer.Write(st.HitShakeFrequency);
			writer.Write(st.HitstunFrozenVFXPath == null ? "" : st.HitstunFrozenVFXPath);
			writer.Write(st.HitVFXPath == null ? "" : st.HitVFXPath);
			writer.Write(st.IdleWaitConsecutiveDelayAdd);
			// Two Ranges, idle wait delay then initial delay, each as Min then Max.
			writer.Write(st.IdleWaitDelay.Min);
			writer.Write(st.IdleWaitDelay.Max);
			writer.Write(st.IdleWaitInitialDelay.Min);
			writer.Write(st.IdleWaitInitialDelay.Max);
			writer.Write(st.InfiniteNinjaPowerFlashAlphaCycleDuration);
			writer.Write(st.InfiniteNinjaPowerFlashColorAdjust.R);
			writer.Write(st.InfiniteNinjaPowerFlashColorAdjust.G);
			writer.Write(st.InfiniteNinjaPowerFlashColorAdjust.B);
			writer.Write(st.InfiniteNinjaPowerFlashColorAdjust.A);
			writer.Write(st.InfiniteNinjaPowerFlashHueBase);
			writer.Write(st.InfiniteNinjaPowerFlashHueCycleDuration);
			writer.Write(st.InfiniteNinjaPowerFlashMaxAlpha);
			writer.Write(st.InfiniteNinjaPowerFlashMinAlpha);
			writer.Write(st.InfiniteNinjaPowerFlashOverallCycleDuration);
			writer.Write(st.InfiniteNinjaPowerFlashSaturation);
			writer.Write(st.InfiniteNinjaPowerFlashValue);
			writer.Write(st.InputBackBufferDuration);
			writer.Write(st.InputMenuPauseBackBufferDuration);
			writer.Write(st.JumpGravityAcceleration);
			writer.Write(st.JumpImpulse);
			writer.Write(st.JumpMoveAcceleration);
			writer.Write(st.JumpPeakRequiredSpeed);
			writer.Write(st.KaraiLightningModeComboPointsFactor);
			writer.Write(st.KaraiLightningModeComboPointsMax);
			writer.Write(st.KaraiLightningModeComboPointsMin);
			writer.Write(st.KaraiLightningModeDecay);
			// The duration goes out as a float and the NP requirement as an Int32, matching the
			// reader's widths.
			writer.Write(st.KO_BNO_Duration);
			writer.Write(st.KO_BNO_NPRequirement);
			writer.Write(st.KODurationMulti);
			writer.Write(st.KODurationSingle);
			writer.Write(st.KOSurvivalGameOver);
			writer.Write(st.LevelCompleteScorePerLifeReward);
			writer.Write(st.LevelCompleteScoreReward);
			writer.Write(st.LevelIntroChangeToPlay);
			writer.Write(st.MaxCharacterAllowedDecrement);
			writer.Write(st.MaxHitsToGainNinjaPoints);
			writer.Write(st.MaxHopStepSize);
			writer.Write(st.MaxNinjaPowerStacks);
			writer.Write(st.MaxNP);
			writer.Write(st.MutationOutlineTrailEnabled);
			// The channel count, then for each channel its byte and its null-guarded name.
			writer.Write(st.NetworkChannels.Count);
			for (var i = 0; i < st.NetworkChannels.Count; i += 1)
			{
				// The overload here follows Channel's property type, while Read uses ReadByte, so
				// the two sides line up only while Channel is a byte.
				writer.Write(st.NetworkChannels[i].Channel);
				writer.Write(st.NetworkChannels[i].Name == null ? "" : st.NetworkChannels[i].Name);
			}
			// Four stack colors, 16 bytes, in index order 0 to 3.
			writer.Write(st.NinjaPowerColorStack0.R);
			writer.Write(st.NinjaPowerColorStack0.G);
			writer.Write(st.NinjaPowerColorStack0.B);
			writer.Write(st.NinjaPowerColorStack0.A);
			writer.Write(st.NinjaPowerColorStack1.R);
			writer.Write(st.NinjaPowerColorStack1.G);
			writer.Write(st.NinjaPowerColorStack1.B);
			writer.Write(st.NinjaPowerColorStack1.A);
			writer.Write(st.NinjaPowerColorStack2.R);
			writer.Write(st.NinjaPowerColorStack2.G);
			writer.Write(st.NinjaPowerColorStack2.B);
			writer.Write(st.NinjaPowerColorStack2.A);
			writer.Write(st.NinjaPowerColorStack3.R);
			writer.Write(st.NinjaPowerColorStack3.G);
			writer.Write(st.NinjaPowerColorStack3.B);
			writer.Write(st.NinjaPowerColorStack3.A);
			writer.Write(st.NinjaPowerFlashFXPath == null ? "" : st.NinjaPowerFlashFXPath);
			writer.Write(st.NinjaPowerGainFlashDarkenDuration);
			writer.Write(st.NinjaPowerGainFlashFadeDuration);
			writer.Write(st.NinjaPowerGainFlashLightupDuration);
			// The array's Length is the prefix, which matches the array size Read allocates. The
			// array must be non-null here; Read leaves a non-null array whenever it completes.
			writer.Write(st.OpeningVideoPathes.Length);
			for (var i = 0; i < st.OpeningVideoPathes.Length; i += 1)
			{
				writer.Write(st.OpeningVideoPathes[i] == null ? "" : st.OpeningVideoPathes[i]);
			}
			// The four particle path lists, each count-prefixed, in the order Read fills them.
			writer.Write(st.ParticleGroundKOVFXPath.Count);
			for (var i = 0; i < st.ParticleGroundKOVFXPath.Count; i += 1)
			{
				writer.Write(st.ParticleGroundKOVFXPath[i] == null ? "" : st.ParticleGroundKOVFXPath[i]);
			}
			writer.Write(st.ParticleHitHeavyVFXPath.Count);
			for (var i = 0; i < st.ParticleHitHeavyVFXPath.Count; i += 1)
			{
				writer.Write(st.ParticleHitHeavyVFXPath[i] == null ? "" : st.ParticleHitHeavyVFXPath[i]);
			}
			writer.Write(st.ParticleHitLightVFXPath.Count);
			for (var i = 0; i < st.ParticleHitLightVFXPath.Count; i += 1)
			{
				writer.Write(st.ParticleHitLightVFXPath[i] == null ? "" : st.ParticleHitLightVFXPath[i]);
			}
			writer.Write(st.ParticleKOVFXPath.Count);
			for (var i = 0; i < st.ParticleKOVFXPath.Count; i += 1)
			{
				writer.Write(st.ParticleKOVFXPath[i] == null ? "" : st.ParticleKOVFXPath[i]);
			}
			writer.Write(st.PlayerBurntInvulnerabilityDuration);
			writer.Write(st.PlayerGetUpInvulnerabilityDuration);
			writer.Write(st.PlayerHealthBlinkColor.R);
			writer.Write(st.PlayerHealthBlinkColor.G);
			writer.Write(st.PlayerHealthBlinkColor.B);
			writer.Write(st.PlayerHealthBlinkColor.A);
			writer.Write(st.PlayerHealthBlinkFadeInDuration);
			writer.Write(st.PlayerHealthBlinkFadeInHoldDuration);
			writer.Write(st.PlayerHealthBlinkFadeOutDuration);
			writer.Write(st.PlayerHealthBlinkFadeOutHoldDuration);
			writer.Write(st.PlayerHealthBlinkHPRatio);
			writer.Write(st.PlayerHealthBlinkOpacityStepCount);
			writer.Write(st.PlayerHUDLowHPPulseFrameAlphaIntensity);
			writer.Write(st.PlayerHUDLowHPPulseFrameBaseAlpha);
			// End before Start, the same order Read uses for these two colors.
			writer.Write(st.PlayerHUDLowHPPulseFrameColorEnd.R);
			writer.Write(st.PlayerHUDLowHPPulseFrameColorEnd.G);
			writer.Write(st.PlayerHUDLowHPPulseFrameColorEnd.B);
			writer.Write(st.PlayerHUDLowHPPulseFrameColorEnd.A);
			writer.Write(st.PlayerHUDLowHPPulseFrameColorStart.R);
			writer.Write(st.PlayerHUDLowHPPulseFrameColorStart.G);
			writer.Write(st.PlayerHUDLowHPPulseFrameColorStart.B);
			writer.Write(st.PlayerHUDLowHPPulseFrameColorStart.A);
			writer.Write(st.PlayerHUDLowHPPulseOpacityStepCount);
			writer.Write(st.PlayerHUDLowHPPulseSpeed);
			writer.Write(st.PlayerLifeLostFadeInDelay);
			writer.Write(st.PlayerLifeLostFadeInTime);
			writer.Write(st.PlayerLifeLostFadeOutTime);
			writer.Write(st.PlayerLifeLostFlashColor.R);
			writer.Write(st.PlayerLifeLostFlashColor.G);
			writer.Write(st.PlayerLifeLostFlashColor.B);
			writer.Write(st.PlayerLifeLostFlashColor.A);
			writer.Write(st.PlayerLifeLostFlashTime);
			writer.Write(st.PlayerLifeLostGravity);
			writer.Write(st.PlayerLifeLostInitialSpeed);
			writer.Write(st.PlayerLifeLostShakeAmplitude);
			writer.Write(st.PlayerLifeLostShakeDuration);
			writer.Write(st.PlayerLifeLostShakeFrequency);
			writer.Write(st.PlayerMutationMorphFXPath == null ? "" : st.PlayerMutationMorphFXPath);
			writer.Write(st.PlayerPickupCollectionDepth.Min);
			writer.Write(st.PlayerPickupCollectionDepth.Max);
			writer.Write(st.PlayerSmallBiteGrabCooldown);
			// The null-guarded sound path sits between the pickup cooldown and the deflect list
			// count.
			writer.Write(st.PowerLevelUpSound == null ? "" : st.PowerLevelUpSound);
			writer.Write(st.ProjectileDeflectVFXPath.Count);
			for (var i = 0; i < st.ProjectileDeflectVFXPath.Count; i += 1)
			{
				writer.Write(st.ProjectileDeflectVFXPath[i] == null ? "" : st.ProjectileDeflectVFXPath[i]);
			}
			writer.Write(st.QuickStandAnimationSpeedMultiplier);
			writer.Write(st.RadicalModeDmgMultiplier);
			writer.Write(st.RadicalModeTime);
			writer.Write(st.RevivedHP);
			writer.Write(st.ReviveFlashDarkenDuration);
			writer.Write(st.ReviveFlashFadeDuration);
			writer.Write(st.ReviveFlashLightupDuration);
			writer.Write(st.ReviveFXPath == null ? "" : st.ReviveFXPath);
			writer.Write(st.ReviveInstigatorHoldDuration);
			// The mutated instigator offset goes out as X then Y.
			writer.Write(st.ReviveMutatedInstigatorHUDOffset.X);
			writer.Write(st.ReviveMutatedInstigatorHUDOffset.Y);
			writer.Write(st.RisingKickHeight);
			// The rising kick impulse is saved through the manager in the slot between the height
			// and vertical acceleration floats.
			CalteRia.BinaryContentManager.Singleton.Save(writer, st.RisingKickHorizontalImpulse, null);
			writer.Write(st.RisingKickVerticalAcceleration);
			writer.Write(st.RocksteadyMutationBlastSpreadAngle);
			writer.Write(st.RocksteadyMutationBlastSpreadCount);
			writer.Write(st.RocksteadyMutationSpecialGrenadeCount);
			writer.Write(st.Roll);
			writer.Write(st.RollAcceleration);
			writer.Write(st.RollDeceleration);
			writer.Write(st.RollFromKnockdownDuration);
			writer.Write(st.RollSpeed);
			writer.Write(st.RoundOffAcceleration);
			writer.Write(st.RoundOffDeceleration);
			writer.Write(st.RoundOffSpeed);
			// The horizontal impulse, window, zone and vertical impulse are written in the same
			// order Read takes them.
			CalteRia.BinaryContentManager.Singleton.Save(writer, st.SandwichAttackHorizontalImpulse, null);
			writer.Write(st.SandwichAttackInputWindow);
			writer.Write(st.SandwichAttackTriggerZone.X);
			writer.Write(st.SandwichAttackTriggerZone.Y);
			writer.Write(st.SandwichAttackTriggerZone.Width);
			writer.Write(st.SandwichAttackTriggerZone.Height);
			CalteRia.BinaryContentManager.Singleton.Save(writer, st.SandwichAttackVerticalImpulse, null);
			writer.Write(st.ShowChallengesOnTitleCard);
			writer.Write(st.ShowPlayerIdDoubleTapTimer);
			// Guids are written as text with ToString(): 36 characters plus a one-byte length
			// prefix, 37 bytes each and 185 bytes for all five identifiers.
			writer.Write(st.SideMissionNPCBurneID.ToString());
			writer.Write(st.SideMissionNPCIrmaID.ToString());
			writer.Write(st.SideMissionNPCNeutrinoKidsID.ToString());
			writer.Write(st.SideMissionNPCPunkFrogsID.ToString());
			writer.Write(st.SideMissionNPCVernonID.ToString());
			writer.Write(st.SlamFreezeDuration);
			writer.Write(st.SlamShakeDuration);
			writer.Write(st.SlamShakeIntensity.X);
			writer.Write(st.SlamShakeIntensity.Y);
			writer.Write(st.SlidingKickDeceleration);
			// The sliding kick impulse is saved through the manager right after the float
			// deceleration.
			CalteRia.BinaryContentManager.Singleton.Save(writer, st.SlidingKickImpulse, null);
			writer.Write(st.SomersaultAttackMax);
			writer.Write(st.SomersaultGravityAcceleration);
			writer.Write(st.SomersaultGravityMaxSpeed);
			// The spawn FX paths are written as an Int32 count followed by null-guarded strings.
			writer.Write(st.SpawnFXObjectPaths.Count);
			for (var i = 0; i < st.SpawnFXObjectPaths.Count; i += 1)
			{
				writer.Write(st.SpawnFXObjectPaths[i] == null ? "" : st.SpawnFXObjectPaths[i]);
			}
			writer.Write(st.SpecialActivationFreezeFrameDuration);
			writer.Write(st.SpecialActivationScreenDimInOutDuration);
			writer.Write(st.SpecialActivationScreenDimOpacity);
			writer.Write(st.SpecialActivationShakeDelay);
			writer.Write(st.SpecialActivationShakeDuration);
			// The intensity goes out as a float, among the seven special activation floats.
			writer.Write(st.SpecialActivationShakeIntensity);
			writer.Write(st.SpecialActivationShakeSpeed);
			writer.Write(st.SpecialAttackReminderBlinkInDuration);
			writer.Write(st.SpecialAttackReminderBlinkInterval);
			writer.Write(st.SpecialAttackReminderBlinkOutDuration);
			writer.Write(st.SpecialAttackReminderDuration);
			writer.Write(st.SpecialAttackReminderHUDOffset.X);
			writer.Write(st.SpecialAttackReminderHUDOffset.Y);
			writer.Write(st.SpecialAttackReminderInitialDelay);
			writer.Write(st.SpecialAttackReminderRepeatDelay);
			// The VO chance goes out as an Int32, matching Read's ReadInt32.
			writer.Write(st.SpecialAttackVOChanceToPlay);
			writer.Write(st.SpecialFlashInterval);
			writer.Write(st.SpecialFlashIntervalTimeVisible);
			writer.Write(st.SpecialRewardScoreBonus);
			writer.Write(st.SpecialSparkFX == null ? "" : st.SpecialSparkFX);
			writer.Write(st.SpeechBubbleFX == null ? "" : st.SpeechBubbleFX);
			writer.Write(st.SprintAnalogDoubleTapTime);
			writer.Write(st.SprintAnalogFlickTime);
			writer.Write(st.SprintDeceleration);
			writer.Write(st.SprintDigitalDoubleTapTime);
			writer.Write(st.SprintMaxVerticalSpeed);
			writer.Write(st.SprintMinimumDuration);
			writer.Write(st.StartingLifeCount);
			writer.Write(st.StartingMaxHP);
			// A null-guarded FX string, then the gravity, impact freeze and impact height floats.
			writer.Write(st.SuperDiveKickFX == null ? "" : st.SuperDiveKickFX);
			writer.Write(st.SuperDiveKickGravity);
			writer.Write(st.SuperDiveKickGroundImpactFreeze);
			writer.Write(st.SuperDiveKickGroundImpactHeight);
			writer.Write(st.SuperDiveKickGroundImpactReach.X);
			writer.Write(st.SuperDiveKickGroundImpactReach.Y);
			writer.Write(st.SuperDiveKickGroundImpactShakeDuration);
			writer.Write(st.SuperDiveKickGroundImpactShakeIntensity.X);
			writer.Write(st.SuperDiveKickGroundImpactShakeIntensity.Y);
			writer.Write(st.SuperDiveKickImpact2SpawnDelay);
			writer.Write(st.SuperDiveKickImpactAprilDunkFXPath == null ? "" : st.SuperDiveKickImpactAprilDunkFXPath);
			writer.Write(st.SuperDiveKickImpactCaseyDunkFXPath == null ? "" : st.SuperDiveKickImpactCaseyDunkFXPath);
			writer.Write(st.SuperDiveKickImpactFadeOutDelay);
			writer.Write(st.SuperDiveKickImpactFadeOutDuration);
			writer.Write(st.SuperDiveKickInitialVerticalSpeed);
			writer.Write(st.SuperDiveKickSpeedLineFadeInDuration);
			// The overload follows this property's type, while Read uses ReadSingle, so the widths
			// match only while the property is a float.
			writer.Write(st.SuperDiveKickSpeedLineFadeOpacityStepCount);
			writer.Write(st.SuperDiveKickSpeedLineFadeOutDelay);
			writer.Write(st.SuperDiveKickSpeedLineFadeOutDuration);
			writer.Write(st.SuperJumpDoubleTapTime);
			writer.Write(st.SuperJumpFlashDarkenDuration);
			writer.Write(st.SuperJumpFlashFadeDuration);
			// Repeats go out as an Int32 among the float flash durations.
			writer.Write(st.SuperJumpFlashFadeRepeats);
			writer.Write(st.SuperJumpFlashLightUpDuration);
			writer.Write(st.SuperJumpFX == null ? "" : st.SuperJumpFX);
			// The double-tap impulse Range goes out as Min then Max, followed by the sprint
			// impulse float.
			writer.Write(st.SuperJumpImpulseDoubleTap.Min);
			writer.Write(st.SuperJumpImpulseDoubleTap.Max);
			writer.Write(st.SuperJumpImpulseSprint);
			writer.Write(st.SuplexFreezeDuration);
			writer.Write(st.SuplexShakeDuration);
			writer.Write(st.SuplexShakeIntensity.X);
			writer.Write(st.SuplexShakeIntensity.Y);
			// The survival section starts here and must keep its one-for-one order with Read.
			writer.Write(st.SurvivalAllInEnemyDamageMulti);
			writer.Write(st.SurvivalArenaPendingDuration);
			writer.Write(st.SurvivalBackgroundFadeInDuration);
			writer.Write(st.SurvivalBossBattleCumulativeChance);
			writer.Write(st.SurvivalBossBattleStartingChance);
			writer.Write(st.SurvivalBossDeathShakeDuration);
			writer.Write(st.SurvivalBossPostDeathWaitDuration);
			writer.Write(st.SurvivalBouncingBlastShardLimit);
			writer.Write(st.SurvivalBouncingEnemiesPushbackFactor);
			writer.Write(st.SurvivalBruteEnemyDamageMulti);
			writer.Write(st.SurvivalBrutePlayerDamageMulti);
			writer.Write(st.SurvivalChefComboPointsStep);
			writer.Write(st.SurvivalChefPickup == null ? "" : st.SurvivalChefPickup);
			writer.Write(st.SurvivalChefPickupSpawnDistance);
			writer.Write(st.SurvivalCruiserCrusherTime);
			// The drop amounts are written as Int32 values, each through the int overload.
			writer.Write(st.SurvivalCrystalShardDropAmount.Count);
			for (var i = 0; i < st.SurvivalCrystalShardDropAmount.Count; i += 1)
			{
				writer.Write(st.SurvivalCrystalShardDropAmount[i]);
			}
			// The drop chances are written as floats, with a separate count from the amounts.
			writer.Write(st.SurvivalCrystalShardDropChance.Count);
			for (var i = 0; i < st.SurvivalCrystalShardDropChance.Count; i += 1)
			{
				writer.Write(st.SurvivalCrystalShardDropChance[i]);
			}
			writer.Write(st.SurvivalCrystalShardPickup == null ? "" : st.SurvivalCrystalShardPickup);
			writer.Write(st.SurvivalCrystalShardsKidsMode);
			writer.Write(st.SurvivalCrystalShardsLarge);
			writer.Write(st.SurvivalCrystalShardsMedium);
			writer.Write(st.SurvivalCrystalShardsSmall);
			writer.Write(st.SurvivalDimensionSkipLevelMax);
			writer.Write(st.SurvivalForegroundFadeDelayAfterMutationIntro);
			writer.Write(st.SurvivalForegroundFadeDelayAfterNormalIntro);
			// The four-plus rank weight lists, ranks 1 to 3, each count-prefixed.
			writer.Write(st.SurvivalFourPlusEnemyRank1WeightsPerLevel.Count);
			for (var i = 0; i < st.SurvivalFourPlusEnemyRank1WeightsPerLevel.Count; i += 1)
			{
				writer.Write(st.SurvivalFourPlusEnemyRank1WeightsPerLevel[i]);
			}
			writer.Write(st.SurvivalFourPlusEnemyRank2WeightsPerLevel.Count);
			for (var i = 0; i < st.SurvivalFourPlusEnemyRank2WeightsPerLevel.Count; i += 1)
			{
				writer.Write(st.SurvivalFourPlusEnemyRank2WeightsPerLevel[i]);
			}
			writer.Write(st.SurvivalFourPlusEnemyRank3WeightsPerLevel.Count);
			for (var i = 0; i < st.SurvivalFourPlusEnemyRank3WeightsPerLevel.Count; i += 1)
			{
				writer.Write(st.SurvivalFourPlusEnemyRank3WeightsPerLevel[i]);
			}
			writer.Write(st.SurvivalGameOverCollapseShake.X);
			writer.Write(st.SurvivalGameOverCollapseShake.Y);
			writer.Write(st.SurvivalHealthierHPGain);
			writer.Write(st.SurvivalHUDCrystalSpinCenterShiftFactor);
			writer.Write(st.SurvivalHUDCrystalSpinCircleShrinkSpeed);
			writer.Write(st.SurvivalHUDCrystalSpinSpeed);
			writer.Write(st.SurvivalHUDCrystalSpinSpeedIncrease);
			writer.Write(st.SurvivalHUDSpawnCrystalShardDelay);
			writer.Write(st.SurvivalHUDSpawnCrystalShardInitialSpeed);
			writer.Write(st.SurvivalHUDSpawnCrystalShardOrientationFactor);
			writer.Write(st.SurvivalHUDSpawnCrystalShardSpeedIncrease);
			writer.Write(st.SurvivalIncrementCrystalsRequired);
			writer.Write(st.SurvivalInfiniteNinjaPowerDuration);
			writer.Write(st.SurvivalLowGravityAcceleration);
			writer.Write(st.SurvivalLowGravityDiveKick);
			writer.Write(st.SurvivalLowGravityFlyingGuillotine);
			writer.Write(st.SurvivalLowGravityJumpAcceleration);
			writer.Write(st.SurvivalLowGravityMaxSpeed);
			writer.Write(st.SurvivalLowGravityRisingKick);
			writer.Write(st.SurvivalLowGravitySuperDiveKick);
			writer.Write(st.SurvivalMissileAttackCooldown);
			// The missile count Range goes out as two floats, Min then Max.
			writer.Write(st.SurvivalMissileAttackCount.Min);
			writer.Write(st.SurvivalMissileAttackCount.Max);
			writer.Write(st.SurvivalMissileAttackInitialCooldown);
			writer.Write(st.SurvivalMissileAttackSpawnDelay);
			// The modifier chance list, then the add-beyond and maximum floats.
			writer.Write(st.SurvivalModifierChance.Count);
			for (var i = 0; i < st.SurvivalModifierChance.Count; i += 1)
			{
				writer.Write(st.SurvivalModifierChance[i]);
			}
			writer.Write(st.SurvivalModifierChanceAddBeyond);
			writer.Write(st.SurvivalModifierChanceMax);
			writer.Write(st.SurvivalNewDimensionDisplayDuration);
			writer.Write(st.SurvivalNewDimensionWaitDuration);
			writer.Write(st.SurvivalPartyPizzaArenaCooldown);
			writer.Write(st.SurvivalPartyPizzaArenaForceDropThreshold);
			writer.Write(st.SurvivalPendingCelebrationDuration);
			// The perk durations array writes its Length, then each Int32, matching the array Read
			// allocates.
			writer.Write(st.SurvivalPerkDurations.Length);
			for (var i = 0; i < st.SurvivalPerkDurations.Length; i += 1)
			{
				writer.Write(st.SurvivalPerkDurations[i]);
			}
			writer.Write(st.SurvivalPerksArenaCooldown);
			writer.Write(st.SurvivalPerkSound == null ? "" : st.SurvivalPerkSound);
			writer.Write(st.SurvivalPortalMaxDuration);
			writer.Write(st.SurvivalPreArenaDuration);
			writer.Write(st.SurvivalResultsMenuCrystalCountSpeed);
			writer.Write(st.SurvivalReversePoppinReward);
			writer.Write(st.SurvivalReversePoppinTime);
			writer.Write(st.SurvivalRewardBossTransformationPortalTier);
			writer.Write(st.SurvivalRewardPortalMoveDuration);
			// The easing direction and then the easing type, each cast to int.
			writer.Write((int)st.SurvivalRewardPortalMoveEaseDirection);
			writer.Write((int)st.SurvivalRewardPortalMoveEaseType);
			writer.Write(st.SurvivalRewardPortalSuckInDuration);
			writer.Write(st.SurvivalRewardPortalSuckInIntensity);
			// The standard reward weights, then the kids weights, each with its own count.
			writer.Write(st.SurvivalRewardWeights.Count);
			for (var i = 0; i < st.SurvivalRewardWeights.Count; i += 1)
			{
				writer.Write(st.SurvivalRewardWeights[i]);
			}
			writer.Write(st.SurvivalRewardWeightsKids.Count);
			for (var i = 0; i < st.SurvivalRewardWeightsKids.Count; i += 1)
			{
				writer.Write(st.SurvivalRewardWeightsKids[i]);
			}
			writer.Write(st.SurvivalRushComboPointsFactor);
			writer.Write(st.SurvivalRushSpeedMultiplierMax);
			// The solo rank weight lists, ranks 1 to 3.
			writer.Write(st.SurvivalSoloEnemyRank1WeightsPerLevel.Count);
			for (var i = 0; i < st.SurvivalSoloEnemyRank1WeightsPerLevel.Count; i += 1)
			{
				writer.Write(st.SurvivalSoloEnemyRank1WeightsPerLevel[i]);
			}
			writer.Write(st.SurvivalSoloEnemyRank2WeightsPerLevel.Count);
			for (var i = 0; i < st.SurvivalSoloEnemyRank2WeightsPerLevel.Count; i += 1)
			{
				writer.Write(st.SurvivalSoloEnemyRank2WeightsPerLevel[i]);
			}
			writer.Write(st.SurvivalSoloEnemyRank3WeightsPerLevel.Count);
			for (var i = 0; i < st.SurvivalSoloEnemyRank3WeightsPerLevel.Count; i += 1)
			{
				writer.Write(st.SurvivalSoloEnemyRank3WeightsPerLevel[i]);
			}
			writer.Write(st.SurvivalSpawnPortalOpenDuration);
			writer.Write(st.SurvivalStartingCrystalsRequired);
			writer.Write(st.SurvivalStartingLifeCount);
			writer.Write(st.SurvivalStrongWindAcceleration);
			writer.Write(st.SurvivalStrongWindCooldown);
			writer.Write(st.SurvivalStrongWindDuration);
			writer.Write(st.SurvivalStrongWindInitialCooldown);
			writer.Write(st.SurvivalStrongWindIntroDuration);
			// The two strong wind FX paths, main then intro, both null-guarded.
			writer.Write(st.SurvivalStrongWindsFX == null ? "" : st.SurvivalStrongWindsFX);
			writer.Write(st.SurvivalStrongWindsIntroFX == null ? "" : st.SurvivalStrongWindsIntroFX);
			writer.Write(st.SurvivalStrongWindSpeed);
			writer.Write(st.SurvivalTravelDeeperScore);
			// The two-three rank weight lists, ranks 1 to 3.
			writer.Write(st.SurvivalTwoThreeEnemyRank1WeightsPerLevel.Count);
			for (var i = 0; i < st.SurvivalTwoThreeEnemyRank1WeightsPerLevel.Count; i += 1)
			{
				writer.Write(st.SurvivalTwoThreeEnemyRank1WeightsPerLevel[i]);
			}
			writer.Write(st.SurvivalTwoThreeEnemyRank2WeightsPerLevel.Count);
			for (var i = 0; i < st.SurvivalTwoThreeEnemyRank2WeightsPerLevel.Count; i += 1)
			{
				writer.Write(st.SurvivalTwoThreeEnemyRank2WeightsPerLevel[i]);
			}
			writer.Write(st.SurvivalTwoThreeEnemyRank3WeightsPerLevel.Count);
			for (var i = 0; i < st.SurvivalTwoThreeEnemyRank3WeightsPerLevel.Count; i += 1)
			{
				writer.Write(st.SurvivalTwoThreeEnemyRank3WeightsPerLevel[i]);
			}
			writer.Write(st.SurvivalUnlockBannerShowDuration);
			writer.Write(st.SurvivalVampireHPGainPerKill);
			writer.Write(st.SurvivalVampireHPLossPerSec);
			// The delay Range, the float reduction, then the initial delay Range, matching Read.
			writer.Write(st.SurvivalVolcanicControlDelay.Min);
			writer.Write(st.SurvivalVolcanicControlDelay.Max);
			writer.Write(st.SurvivalVolcanicControlDelayReduction);
			writer.Write(st.SurvivalVolcanicControlInitialDelay.Min);
			writer.Write(st.SurvivalVolcanicControlInitialDelay.Max);
			writer.Write(st.SurvivalVolcanicControlPreShakeDuration);
			writer.Write(st.SurvivalVolcanicControlReward);
			writer.Write(st.SurvivalVolcanicControlShakeDuration);
			writer.Write(st.SurvivalVolcanicControlShakeReduction);
			writer.Write(st.SurvivalVolcanicControlTime);
			writer.Write(st.SurvivalWaveCountLock);
			writer.Write(st.SurvivalWhirlwindDuration);
			writer.Write(st.TauntHoldButtonDuration);
			writer.Write(st.ThrownBounceShakeDuration);
			writer.Write(st.ThrownBounceShakeIntensity.X);
			writer.Write(st.ThrownBounceShakeIntensity.Y);
			// The priority object is saved through the manager, and Read casts it back to
			// RenderPriorityID.
			CalteRia.BinaryContentManager.Singleton.Save(writer, st.TossedOverridePriority, null);
			// The easing type as an Int32, then the step count, step duration and the scale Range.
			writer.Write((int)st.TossScaleEasingType);
			writer.Write(st.TossScaleStepCount);
			writer.Write(st.TossScaleStepDuration);
			writer.Write(st.TossScaleValues.Min);
			writer.Write(st.TossScaleValues.Max);
			// The horizontal then the vertical tubular spin impulse, saved back to back.
			CalteRia.BinaryContentManager.Singleton.Save(writer, st.TubularSpinBounceHorizontalImpulse, null);
			CalteRia.BinaryContentManager.Singleton.Save(writer, st.TubularSpinBounceVerticalImpulse, null);
			writer.Write(st.TubularSpinProjectileOffsetX);
			writer.Write(st.TubularSpinTriggerWindow);
			// The trigger zone rectangle, then its depth Range.
			writer.Write(st.TubularSpinTriggerZone.X);
			writer.Write(st.TubularSpinTriggerZone.Y);
			writer.Write(st.TubularSpinTriggerZone.Width);
			writer.Write(st.TubularSpinTriggerZone.Height);
			writer.Write(st.TubularSpinTriggerZoneDepth.Min);
			writer.Write(st.TubularSpinTriggerZoneDepth.Max);
			writer.Write(st.UseEnemyDeathAnim);
			writer.Write(st.WallSplatDuration);
			// The weak grab abort impulse is saved through the manager before the whirlwind
			// strings.
			CalteRia.BinaryContentManager.Singleton.Save(writer, st.WeakGrabAbortPushbackImpulse, null);
			// Two null-guarded whirlwind FX strings, burst start first and then the main one.
			writer.Write(st.WhirlwindAttackBurstStartFX == null ? "" : st.WhirlwindAttackBurstStartFX);
			writer.Write(st.WhirlwindAttackFX == null ? "" : st.WhirlwindAttackFX);
			writer.Write(st.WhirlwindAttackFXDelay);
			writer.Write(st.WhirlwindFlashColorAdjust.R);
			writer.Write(st.WhirlwindFlashColorAdjust.G);
			writer.Write(st.WhirlwindFlashColorAdjust.B);
			writer.Write(st.WhirlwindFlashColorAdjust.A);
			writer.Write(st.WhirlwindFlashFadeInDuration);
			writer.Write(st.WhirlwindFlashFadeInHoldDuration);
			writer.Write(st.WhirlwindFlashFadeOutDuration);
			writer.Write(st.WhirlwindFlashFadeOutHoldDuration);
			writer.Write(st.WhirlwindPulseOpacityStepCount);
			// The camera offset and the pan clamp, each as X then Y.
			writer.Write(st.WorldMapCameraOffset.X);
			writer.Write(st.WorldMapCameraOffset.Y);
			writer.Write(st.WorldMapPanPositionClamp.X);
			writer.Write(st.WorldMapPanPositionClamp.Y);
			// The last value written, paired with the final ReadSingle in Read. Anything added to
			// the layout must be added to both methods at the same position.
			writer.Write(st.WorldMapPanSpeed);
		}

		/// <summary>
		/// Extends the base dependency list with the assembly-qualified names of this reader-writer
		/// and of the three enum types it casts to and from Int32. Entries are added to the list
		/// instance the base returns.
		/// </summary>
		public override List<string> GetDependencies(object obj)
		{
			Paris.Game.Data.GameSettings st = (Paris.Game.Data.GameSettings)obj;
			List<string> deps = base.GetDependencies(obj);
			// AssemblyQualifiedName includes the namespace and the assembly, not just the short
			// type name.
			deps.Add(typeof(GameSettingsReadWriter).AssemblyQualifiedName);
			// RewardType, EasingDirection and EasingType are the enum types whose values Read and
			// Write convert to and from Int32.
			deps.Add(typeof(RewardType).AssemblyQualifiedName);
			deps.Add(typeof(EasingDirection).AssemblyQualifiedName);
			deps.Add(typeof(EasingType).AssemblyQualifiedName);
			return deps;
		}
		
	}
}
