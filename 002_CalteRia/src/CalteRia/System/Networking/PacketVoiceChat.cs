/*
 * Voice chat packet with no payload. Write adds nothing after the base write, Read reads nothing
 * and returns true, and HasVoiceToSend is fixed at false.
 */
using System.IO;

namespace CalteRia.System.Networking
{
    public class PacketVoiceChat : PacketBase
    {
        public override void Write(BinaryWriter i_packetWriter, object i_data)
        {
            base.Write(i_packetWriter, i_data);
        }

        public override bool Read(BinaryReader i_packetReader)
        {
            return true;
        }

        public static bool HasVoiceToSend { get { return false; } }
    }
}
