/*
 * Network payload for a score increase. The integer base class carries the amount, and this class
 * adds a flag for whether to show a popup. Both directions handle the base data first and the bool
 * after it, so writer and reader stay aligned.
 */
using System.IO;

using CalteRia;
using CalteRia.Messaging;
using Paris.Game.Actor;
using Paris.Game.System;

namespace Paris.Game
{
	public class ScoreIncreaseExtraInfo : IntNetworkMessageExtraInfo
	{
		public bool ShowPopup;

		public ScoreIncreaseExtraInfo() { }

		public ScoreIncreaseExtraInfo(int scoreIncrease, bool showPopup)
			: base(scoreIncrease)
		{
			ShowPopup = showPopup;
		}

		public override byte ExtraInfoType { get { return (byte)GameNetworkMessageExtraInfoType.ScoreIncrease; } }

		public override void WritePacket(BinaryWriter packetWriter)
		{
			base.WritePacket(packetWriter);

			packetWriter.Write(ShowPopup);
		}
		//----------------------------------------------------------------------
		public override void ReadPacket(BinaryReader packetReader)
		{
			// Must run before the bool is read, because WritePacket puts the base data first.
			base.ReadPacket(packetReader);

			ShowPopup = packetReader.ReadBoolean();
		}
	}
}
