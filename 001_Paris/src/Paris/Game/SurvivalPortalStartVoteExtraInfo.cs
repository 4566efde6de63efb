/*
 * Network payload that starts a survival portal vote for one category, sent as a single byte. The
 * parameterless constructor leaves Category at SurvivalPortalCategory.Count until ReadPacket sets
 * it.
 */
using System.IO;

using CalteRia;
using CalteRia.Messaging;
using Paris.Game.Actor;
using Paris.Game.System;

namespace Paris.Game
{
	public class SurvivalPortalStartVoteExtraInfo : NetworkMessageExtraInfo
	{
		public SurvivalPortalCategory Category = SurvivalPortalCategory.Count;

		public SurvivalPortalStartVoteExtraInfo() { }

		public SurvivalPortalStartVoteExtraInfo(SurvivalPortalCategory category)
		{
			Category = category;
		}

		public override byte ExtraInfoType { get { return (byte)GameNetworkMessageExtraInfoType.SurvivalPortalStartVote; } }

		public override void WritePacket(BinaryWriter packetWriter)
		{
			// The byte cast means category values must stay within 0 to 255 to round-trip.
			packetWriter.Write((byte)Category);
		}
		//----------------------------------------------------------------------
		public override void ReadPacket(BinaryReader packetReader)
		{
			Category = (SurvivalPortalCategory)packetReader.ReadByte();
		}
	}
}
