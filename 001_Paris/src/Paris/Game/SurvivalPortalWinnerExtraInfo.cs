/*
 * Network payload naming a survival portal winner. The game object data goes through the base
 * class first, and the category follows it as one byte; ReadPacket must keep that order.
 */
using System.IO;
using CalteRia;
using CalteRia.Messaging;
using Paris.Game.Actor;
using Paris.Game.System;

namespace Paris.Game
{
	public class SurvivalPortalWinnerExtraInfo : GameObjectNetworkMessageExtraInfo
	{
		/// <summary>
		/// Stays SurvivalPortalCategory.Count until the constructor or ReadPacket sets it, the same
		/// default the other portal messages use.
		/// </summary>
		public SurvivalPortalCategory Category = SurvivalPortalCategory.Count;

		public SurvivalPortalWinnerExtraInfo() { }

		public SurvivalPortalWinnerExtraInfo(GameObject2d gameObject, SurvivalPortalCategory category)
			: base(gameObject)
		{
			Category = category;
		}

		public override byte ExtraInfoType { get { return (byte)GameNetworkMessageExtraInfoType.SurvivalPortalWinner; } }

		public override void WritePacket(BinaryWriter packetWriter)
		{
			base.WritePacket(packetWriter);

			packetWriter.Write((byte)Category);
		}
		//----------------------------------------------------------------------
		public override void ReadPacket(BinaryReader packetReader)
		{
			base.ReadPacket(packetReader);

			Category = (SurvivalPortalCategory)packetReader.ReadByte();
		}
	}
}
