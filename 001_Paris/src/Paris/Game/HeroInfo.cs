/*
 * Holds one hero's progress: total score, keyed arcade and survival scores, six survival crystal
 * counts, power level, lock state and whether the ending was viewed. The reset methods clear this
 * state in different scopes. The survival power level is found by summing the crystals and walking
 * the global SurvivalPowerLevelList thresholds. Write and Read store Score, PowerLevel,
 * EndingViewed, the crystals and the lock state in a fixed binary order, and Read skips or keeps
 * fields based on the save version; the two score dictionaries are not part of that stream.
 */
using System.IO;
using System.Collections.Generic;
using CalteRia;
using Paris.Game.System.Progression;

namespace Paris.Game
{
	public class HeroInfo
	{
		public int Score { get; set; }
		public Dictionary<byte, int> ArcadeScore { get; set; } = new Dictionary<byte, int>();
		public Dictionary<byte, int> SurvivalScore { get; set; } = new Dictionary<byte, int>();
		/// <summary>
		/// Exactly six slots; Reset, GetSurvivalCrystalTotal, Write and Read all loop over indexes
		/// 0 to 5.
		/// </summary>
		public byte[] SurvivalCrystals { get; set; } = new byte[6];
		public int PowerLevel { get; set; }
		public LockState Lockstate { get; set; } = LockState.Unlocked;
		public bool EndingViewed { get; set; } = false; 
		public void Reset(bool keepSurvivalProgression = false)
		{
			Score = 0;
			ArcadeScore.Clear();
			SurvivalScore.Clear();
			PowerLevel = 0;
			EndingViewed = false;
			// The flag preserves only the crystals; survival scores and the power level are
			// already cleared above either way.
			if (!keepSurvivalProgression)
			{
				for (int i = 0; i < 6; ++i)
				{
					SurvivalCrystals[i] = 0;
				}
			}
		}

		public void ResetArcade()
		{
			ArcadeScore.Clear();
		}

		public void ResetSurvival()
		{
			SurvivalScore.Clear();
		}

		public int GetSurvivalCrystalTotal()
		{
			int totalCrystals = 0;
			for (int i = 0; i < 6; ++i)
			{
				totalCrystals += SurvivalCrystals[i];
			}
			return totalCrystals;
		}

		public int GetCurrentSurvivalPowerLevel()
		{
			int totalCrystals = GetSurvivalCrystalTotal();
			return GetSurvivalPowerLevel(totalCrystals);
		}

		/// <summary>
		/// Counts the leading list entries whose CrystalRequirement is met and stops at the first
		/// unmet one. With requirements 0, 10, 25 and 12 crystals: index 0 passes (1), index 1
		/// passes (2), index 2 fails, giving 2. An empty list, or a total below the first
		/// requirement, gives 0.
		/// </summary>
		public int GetSurvivalPowerLevel(int crystalTotal)
		{
			int survivalPowerLevel = 0;
			for (int powerLevelIndex = 0; powerLevelIndex < SurvivalPowerLevelList.Singleton.Items.Count; ++powerLevelIndex)
			{
				SurvivalPowerLevelStats powerLevelStats = SurvivalPowerLevelList.Singleton.Items[powerLevelIndex];
				if (crystalTotal < powerLevelStats.CrystalRequirement)
				{
					break;
				}
				survivalPowerLevel = powerLevelIndex + 1;
			}
			return survivalPowerLevel;
		}

		//----------------------------------------------------------------------
		public void Write(BinaryWriter writer)
		{
			// Always writes the newest layout; Read's version checks must be kept in step with
			// this order.
			writer.Write(Score);
			writer.Write(PowerLevel);
			writer.Write(EndingViewed);
			for (int i = 0; i < 6; ++i)
			{
				writer.Write(SurvivalCrystals[i]);
			}
			writer.Write((byte)Lockstate);
		}

		//----------------------------------------------------------------------
		public void Read(BinaryReader reader, int version)
		{
			Score = reader.ReadInt32();
			// Saves of version 15 or earlier have an extra int after Score that is read and
			// discarded, and versions 14 and 15 have a second one.
			if (version <= 15)
				reader.ReadInt32();
			if (version >= 14 && version <= 15)
				reader.ReadInt32();

			PowerLevel = reader.ReadInt32();
			// A field missing from an older version keeps its current value, so reading into a
			// fresh instance leaves the defaults.
			if (version >= 8)
				EndingViewed = reader.ReadBoolean();
			if (version >= 15)
			{
				for (int i = 0; i < 6; ++i)
				{
					SurvivalCrystals[i] = reader.ReadByte();
				}
			}
			if (version >= 6)
				Lockstate = (LockState)reader.ReadByte();
		}
	}
}
