/*
 * Sends a message-system message to peers: a message type byte, a sender reference, an optional
 * recipient reference, and optional extra info tagged by a type byte. On read the message is
 * rebuilt and handed to MessageSystem, as a broadcast when no recipient was written or directly
 * when one was written and resolves. Write and Read keep the same field order, so changing one
 * requires changing the other.
 */
using System.IO;

using CalteRia.Context;
using CalteRia.Messaging;
using Paris.System.Utilities;

namespace CalteRia.System.Networking
{
    /// <summary>
    /// The data object passed to PacketMessage.Write must be this struct, boxed.
    /// </summary>
    public struct PacketMessageInfo
    {
        public GameObject2d Sender { get; set; }
        public GameObject2d SendTo { get; set; }
        public int MessageType { get; set; }
        public NetworkMessageExtraInfo ExtraInfo { get; set; }

        public PacketMessageInfo(GameObject2d sender, GameObject2d sendTo,
            int messageType, NetworkMessageExtraInfo extraInfo = null)
        {
            Sender = sender;
            SendTo = sendTo;
            MessageType = messageType;
            ExtraInfo = extraInfo;
        }
    }

    public class PacketMessage : PacketBase
    {
        public override bool IsChannelSensitive { get { return true; } }

        public override void Write(BinaryWriter packetWriter, object data)
        {
            base.Write(packetWriter, data);

            var packetMessageInfo = (PacketMessageInfo)data;
            // The type must fit one byte (up to 255), since only one byte is sent.
            Assert.Throw(packetMessageInfo.MessageType <= byte.MaxValue, "MessageType is too large for byte.");
            packetWriter.Write((byte)packetMessageInfo.MessageType);
            NetworkHelper.WriteGORef(packetWriter, packetMessageInfo.Sender);
            bool hasSendTo = packetMessageInfo.SendTo != null;
            // A bool flag comes before the optional recipient, so the reader knows whether a
            // reference follows.
            packetWriter.Write(hasSendTo);
            if (hasSendTo)
                NetworkHelper.WriteGORef(packetWriter, packetMessageInfo.SendTo);

            bool hasExtraInfo = packetMessageInfo.ExtraInfo != null;
            // A zero type byte means no extra info follows; Read expects CreateExtraInfo to return
            // null for it.
            packetWriter.Write(hasExtraInfo ? packetMessageInfo.ExtraInfo.ExtraInfoType : (byte)0);
            if (hasExtraInfo)
            {
                packetMessageInfo.ExtraInfo.WritePacket(packetWriter);
            }
        }

        public override bool Read(BinaryReader packetReader)
        {
            var messageType = (int)packetReader.ReadByte();
            var sender = NetworkHelper.ReadGORef(packetReader, null);
            var hasSendTo = packetReader.ReadBoolean();
            var sendToInfo = new NetworkHelper.GORefInfo();

            GameObject2d sendTo = hasSendTo
                ? NetworkHelper.ReadGORef(packetReader, sendToInfo)
                : null;

            var extraInfoType = packetReader.ReadByte();
            NetworkMessageExtraInfo extraInfo
                = NetworkMessageSystemBase.Singleton.CreateExtraInfo(extraInfoType);

            if (extraInfo == null)
            {
                // Not an error; special value to signify no message extra info.
            }
            else
            {
                // The extra info payload is read only when an object was created for its type;
                // otherwise no bytes follow.
                extraInfo.ReadPacket(packetReader);
            }

            if (hasSendTo)
            {
                // When a recipient was sent but cannot be resolved, the message is dropped; Read
                // still returns true, so the bytes count as consumed.
                if (sendTo != null)
                    MessageSystem.Singleton.SendMessageTo(
                        sender,
                        sendTo,
                        messageType, extraInfo, false, false);
            }
            else
            {
                MessageSystem.Singleton.SendMessage(
                    sender,
                    messageType, extraInfo, false, false);
            }

            return true;
        }
    }
}
