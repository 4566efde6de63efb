using System.IO;

using CalteRia.Context;
using Paris.System.Utilities;

namespace CalteRia.System.Networking
{
	public class PacketContextMessage : PacketBase
	{
		public override bool IsChannelSensitive { get { return true; } }

        public override void Write(BinaryWriter packetWriter,
            object /* BinaryWriter */ data)
        {
            base.Write(packetWriter, data);

            // Context Send To
            packetWriter.Write(ContextManager.Singleton.CurrentContextNameStripped);

            // data must be a BinaryWriter over a MemoryStream.
            BinaryWriter bw = (BinaryWriter)data;

            MemoryStream ms = (MemoryStream)bw.BaseStream;

            // ToArray copies the whole buffer regardless of position, and writes it with no length
            // prefix. The receiver therefore relies on the packet size to find where this payload
            // ends.
            packetWriter.Write(ms.ToArray());
        }

		public override bool Read(BinaryReader packetReader)
		{
            string contextPath = packetReader.ReadString();

            ContextManager cxtMan = ContextManager.Singleton;

            // If we're still loading the context to be sent in a context message, 
            // freeze any receipts into it. 
            if (cxtMan.CurrentContext == null ||
                cxtMan.CurrentContextNameStripped != contextPath ||
                cxtMan.Loading ||
                cxtMan.FreezeContext == true ||
                NetworkManagerBase.Singleton.ReceivedGameSync == false) // wait for receipt of game sync.
            {
                // Returning false makes PacketManager skip the rest of this packet.
                return false;
            }

			return cxtMan.CurrentContext.ReadContextMessage(packetReader);
        }
    }
}
