/*
 * Per-stage progress record: the stage name, completion count, best time, and GUID lists of
 * completed challenges, picked-up cameos and collectibles. Write and Read have two encodings
 * chosen by forNetwork. The save form writes the name, the best time, the challenge GUIDs and the
 * cameo GUIDs. The network form writes a one-byte stage index instead of the name, omits the best
 * time and challenges, and sends each cameo as a one-byte type. Read must get the same flag as the
 * Write that produced the data, and every stage and cameo lookup goes through the StageList
 * singleton.
 */
using System;
using System.IO;
using System.Collections.Generic;
using CalteRia.Game.Data;
using Paris.Game.System;
using CalteRia;

namespace Paris.Game
{
	public class SaveGameLevelInfo
	{
		public string StageName { get; set; }
		public int CompletionCount { get; set; }
		/// <summary>
		/// Starts at SaveGame.INVALID_TIME, which ToString marks as "(Invalid)".
		/// </summary>
		public float BestTime { get; set; } = SaveGame.INVALID_TIME;
		public List<Guid> ChallengesCompleted = new List<Guid>();
		public List<Guid> CameosPickedUp = new List<Guid>();
		public List<Guid> CollectiblesPickedUp = new List<Guid>();

		//----------------------------------------------------------------------
		public int GetChallengeCompletionCountForDifficulty(Difficulty difficulty)
		{
			// Counts only the challenges defined for this stage at the given difficulty; completed
			// GUIDs that are not in that list are ignored, and an unknown stage name gives 0.
			int count = 0;
			var stageInfo = StageList.Singleton.GetStageDataByName(StageName);
			if (stageInfo != null)
			{
				List<global::Paris.Game.Actor.ChallengeInfo> challenges = stageInfo.GetChallenges(difficulty);
				foreach (var challenge in challenges)
				{
					if (ChallengesCompleted.Contains(challenge.Id))
						count++;
				}
			}

			return count;
		}

		//----------------------------------------------------------------------
		public void Write(BinaryWriter writer, bool forNetwork)
		{
			if (forNetwork)
			{
				// byte.MaxValue stands for a name that was not found, so only indexes 0 to 254
				// round-trip through the byte.
				int stageIndex = StageList.Singleton.GetStageIndexByName(StageName);
				if (stageIndex >= 0)
					writer.Write((byte)stageIndex);
				else
					writer.Write(byte.MaxValue); // not found
			}
			else
				writer.Write(StageName);

			writer.Write(CompletionCount);

			if (!forNetwork)
			{
				writer.Write(BestTime);

				writer.Write(ChallengesCompleted.Count);
				foreach (Guid challengeGuid in ChallengesCompleted)
					NetworkHelper.Write(writer, challengeGuid);
			}

			// Save the total of found cameos, so that if more cameos are added in the future, it'll be taken into account.
			// Assumes GUIDs are put down in the exact same order for every stage.
			writer.Write(CameosPickedUp.Count);
			// Over the network each cameo is reduced to its type byte, and Read maps that type
			// back to the first GUID of that type.
			foreach (Guid guid in CameosPickedUp)
			{
				if (forNetwork) // write the CameoPickup.CameoType
					writer.Write((byte)StageList.Singleton.GetTypeOfCameo(guid));
				else
					NetworkHelper.Write(writer, guid);
			}

			writer.Write(CollectiblesPickedUp.Count);
			foreach (Guid guid in CollectiblesPickedUp)
				NetworkHelper.Write(writer, guid);
		}

		//----------------------------------------------------------------------
		public void Read(BinaryReader reader, int version, bool forNetwork)
		{
			if (forNetwork)
			{
				// A value of 255, or an index with no stage data, leaves StageName unchanged.
				byte stageIndex = reader.ReadByte();
				if (stageIndex != byte.MaxValue)
				{
					var stageData = StageList.Singleton.GetStageDataByIndex(stageIndex);
					if (stageData != null)
						StageName = stageData.Name;
				}
			}
			else
				StageName = reader.ReadString();
			CompletionCount = reader.ReadInt32();

			if (!forNetwork)
			{
				BestTime = reader.ReadSingle();

				int count = reader.ReadInt32();
				// The lists are appended to and never cleared, so Read expects a fresh instance to
				// avoid duplicate entries.
				for (int i = 0; i < count; i++)
					ChallengesCompleted.Add(CalteRia.NetworkHelper.ReadGuid(reader));
			}

			int cameoCount = reader.ReadInt32();
			for (int i = 0; i < cameoCount; i++)
			{
				if (forNetwork)
				{
					// An Invalid type, or a type missing from CameoList, is dropped, so fewer
					// cameos than cameoCount may be added.
					global::Paris.Game.Actor.CameoPickup.CameoType cameoType = (global::Paris.Game.Actor.CameoPickup.CameoType)reader.ReadByte();
					if (cameoType != global::Paris.Game.Actor.CameoPickup.CameoType.Invalid)
					{
						if (StageList.Singleton.CameoList.ContainsKey(cameoType))
							CameosPickedUp.Add(StageList.Singleton.CameoList[cameoType].IDs[0]); // not all cameo levels were placed, but we write the first guid so the totals work, if we can.
					}
				}
				else
					CameosPickedUp.Add(CalteRia.NetworkHelper.ReadGuid(reader));
			}

			int collectibleCount = reader.ReadInt32();
			for (int i = 0; i < collectibleCount; i++)
				CollectiblesPickedUp.Add(CalteRia.NetworkHelper.ReadGuid(reader));
		}

		//----------------------------------------------------------------------
		public override string ToString()
		{
			global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();

			sb.Append("\n  LevelName: " + StageName);

			sb.Append("\n   CompletionCount: " + CompletionCount.ToString());
			// The format uses minutes, seconds and milliseconds, so 83.5 seconds prints as
			// "1:23.500"; whole hours are not shown.
			sb.Append("\n   BestTime: " + string.Format("{0:m\\:ss\\.fff}", global::System.TimeSpan.FromSeconds(BestTime)) + (BestTime == SaveGame.INVALID_TIME ? " (Invalid)" : ""));

			return sb.ToString();
		}
	}
}
