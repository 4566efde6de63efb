/*
 * Network payload for a player's survival portal vote. The base class writes and reads the game
 * object data first, and the player ID byte follows it in both directions.
 */
using System.IO;

using CalteRia;
using CalteRia.Messaging;
using Paris.Game.Actor;
using Paris.Game.System;

namespace Paris.Game
{
	public class SurvivalPortalVoteExtraInfo : GameObjectNetworkMessageExtraInfo
	{
		/// <summary>
		/// Stays 255 unless the constructor sets it or ReadPacket overwrites it.
		/// </summary>
		public byte PlayerID = 255;

		public SurvivalPortalVoteExtraInfo() { }

		public SurvivalPortalVoteExtraInfo(GameObject2d gameObject, byte playerID)
			: base(gameObject)
		{
			PlayerID = playerID;
		}

		public override byte ExtraInfoType { get { return (byte)GameNetworkMessageExtraInfoType.SurvivalPortalVote; } }

		public override void WritePacket(BinaryWriter packetWriter)
		{
			base.WritePacket(packetWriter);

			packetWriter.Write(PlayerID);
		}
		//----------------------------------------------------------------------
		public override void ReadPacket(BinaryReader packetReader)
		{
			base.ReadPacket(packetReader);

			PlayerID = packetReader.ReadByte();
		}
	}
}
