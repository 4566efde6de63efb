/*
 * Sends one GameObject2d's state through NetworkHelper and applies incoming state from peers.
 * Incoming packets are refused, which makes PacketManager skip their bytes, until the game sync
 * has arrived or while the context is frozen; packets from another channel are already dropped by
 * BeginRead.
 */
using System.IO;

using CalteRia.Context;
using Paris.System.Utilities;


namespace CalteRia.System.Networking
{
    public class PacketGameObject : PacketBase
    {
        public override bool IsChannelSensitive { get { return true; } }

        public override void Write(BinaryWriter packetWriter, object data)
        {
            base.Write(packetWriter, data);

            GameObject2d gameObject = (GameObject2d)data;

            NetworkHelper.WriteGameObject(packetWriter, gameObject, false);
        }

        public override bool Read(BinaryReader packetReader)
        {
            if (!NetworkManagerBase.Singleton.ReceivedGameSync || ContextManager.Singleton.FreezeContext)
                return false;

            return NetworkHelper.ReadGameObject(packetReader, false);
        }
    }
}
