/*
 * Network payload announcing opened survival portals: a category, parallel arrays of portal GUIDs,
 * portal types and reward types, and a cutscene flag. The packet holds the category byte, an int
 * count, all the GUIDs, then all the type bytes, then all the reward bytes, then the bool; the
 * three arrays are grouped, not interleaved. ReadPacket rebuilds the arrays from the single count.
 */
using System;
using System.Collections.Generic;
using System.IO;

using CalteRia;
using CalteRia.Messaging;
using Paris.Game.Actor;
using Paris.Game.System;

namespace Paris.Game
{
	public class SurvivalPortalOpenExtraInfo : NetworkMessageExtraInfo
	{
		public SurvivalPortalCategory Category = SurvivalPortalCategory.Count;
		public Guid[] PortalIDs;
		public SurvivalPortalType[] PortalTypes;
		public SurvivalRewardType[] RewardTypes;
		public bool FromCutscene;

		public SurvivalPortalOpenExtraInfo() { }

		public SurvivalPortalOpenExtraInfo(SurvivalPortalCategory category, Guid[] portalIDs, SurvivalPortalType[] portalTypes, SurvivalRewardType[] rewardTypes, bool fromCutscene)
		{
			Category = category;
			PortalIDs = portalIDs;
			PortalTypes = portalTypes;
			RewardTypes = rewardTypes;
			FromCutscene = fromCutscene;
		}

		public override byte ExtraInfoType { get { return (byte)GameNetworkMessageExtraInfoType.SurvivalPortalOpen; } }

		public override void WritePacket(BinaryWriter packetWriter)
		{
			packetWriter.Write((byte)Category);
			// Only the length of PortalIDs is written, so PortalTypes and RewardTypes must be the
			// same length for the reader's three loops to line up.
			packetWriter.Write(PortalIDs.Length);
			foreach (Guid guid in PortalIDs)
				NetworkHelper.Write(packetWriter, guid);
			foreach (SurvivalPortalType portalType in PortalTypes)
				packetWriter.Write((byte)portalType);
			foreach (SurvivalRewardType rewardType in RewardTypes)
				packetWriter.Write((byte)rewardType);
			packetWriter.Write(FromCutscene);
		}
		//----------------------------------------------------------------------
		public override void ReadPacket(BinaryReader packetReader)
		{
			// Reset first, so that a count of zero or less leaves all three arrays null instead of
			// stale values from a reused instance.
			PortalIDs = null;
			PortalTypes = null;
			RewardTypes = null;
			Category = (SurvivalPortalCategory)packetReader.ReadByte();
			int count = packetReader.ReadInt32();
			if (count > 0)
			{
				Stream stream = packetReader.BaseStream;
				// On a seekable stream, a count larger than the bytes left is rejected before any
				// list is built. For example, a count of 1000 with 50 bytes left throws
				// EndOfStreamException. Non-seekable streams skip this check.
				if (stream.CanSeek && count > stream.Length - stream.Position)
					throw new EndOfStreamException();

				List<Guid> portalIDs = new List<Guid>();
				for (int iPortal = 0; iPortal < count; iPortal++)
					portalIDs.Add(NetworkHelper.ReadGuid(packetReader));
				PortalIDs = portalIDs.ToArray();
				List<SurvivalPortalType> portalTypes = new List<SurvivalPortalType>();
				for (int iPortal = 0; iPortal < count; iPortal++)
					portalTypes.Add((SurvivalPortalType)packetReader.ReadByte());
				PortalTypes = portalTypes.ToArray();
				List<SurvivalRewardType> rewardTypes = new List<SurvivalRewardType>();
				for (int iPortal = 0; iPortal < count; iPortal++)
					rewardTypes.Add((SurvivalRewardType)packetReader.ReadByte());
				RewardTypes = rewardTypes.ToArray();
			}
			FromCutscene = packetReader.ReadBoolean();
		}
	}
}
