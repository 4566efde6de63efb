/*
 * Network payload carrying a past score total and an optional player unique ID. The nullable ID is
 * encoded as a presence bool, followed by the int only when the bool is true, and ReadPacket reads
 * the fields in that same order.
 */
using System.IO;

using CalteRia;
using CalteRia.Messaging;
using Paris.Game.Actor;
using Paris.Game.System;

namespace Paris.Game
{
	public class PastPlayerSyncExtraInfo : NetworkMessageExtraInfo
	{
		public int PastScoreTotal;
		public int? MostRecentPlayerUniqueID;

		public override byte ExtraInfoType { get { return (byte)GameNetworkMessageExtraInfoType.ArcadePastPlayerScoreSync; } }

		public PastPlayerSyncExtraInfo() { }
		public PastPlayerSyncExtraInfo(int pastScoreTotal, int? mostRecentPlayerUniqueID)
		{
			PastScoreTotal = pastScoreTotal;
			MostRecentPlayerUniqueID = mostRecentPlayerUniqueID;
		}

		public override void WritePacket(BinaryWriter packetWriter)
		{
			packetWriter.Write(PastScoreTotal);
			packetWriter.Write(MostRecentPlayerUniqueID.HasValue);
			if (MostRecentPlayerUniqueID.HasValue)
				packetWriter.Write(MostRecentPlayerUniqueID.Value);
		}

		public override void ReadPacket(BinaryReader packetReader)
		{
			PastScoreTotal = packetReader.ReadInt32();
			// Cleared before reading, so a reused instance ends up with null when the presence
			// flag is false.
			MostRecentPlayerUniqueID = null;
			bool hasMostRecentPlayerUniqueID = packetReader.ReadBoolean();
			if (hasMostRecentPlayerUniqueID)
				MostRecentPlayerUniqueID = packetReader.ReadInt32();
		}
	}
}
