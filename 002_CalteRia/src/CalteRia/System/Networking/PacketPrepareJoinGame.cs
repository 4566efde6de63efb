using CalteRia.Data;
using System.IO;

namespace CalteRia.System.Networking
{
    /// <summary>
    /// Join data from the host is buffered in Read and applied later by ApplyJoinData.
    /// </summary>
    public class PacketPrepareJoinGame : PacketBase
    {
        public static bool JoinDisabled { get; set; } = false;
        public static bool JoinReady { get; set; } = false;

        private static MemoryStream _joinData;
        private static BinaryReader _joinReader;
        private static BinaryWriter _joinWriter;

        static PacketPrepareJoinGame()
        {
            _joinData = new MemoryStream();
            _joinReader = new BinaryReader(_joinData);
            _joinWriter = new BinaryWriter(_joinData);
        }

        public static void DiscardJoinData()
        {
            // All access to the shared join buffer goes through this lock.
            lock (_joinData)
            {
                _joinData.Position = 0;
                _joinData.SetLength(0);
                JoinReady = false;
            }
        }

        public static void ApplyJoinData()
        {
            lock (_joinData)
            {
                // Rewind so ReadJoinGame starts at the first byte. The buffer is cleared
                // afterwards whether or not it was read.
                _joinData.Position = 0;

                if (NetworkManagerBase.Singleton.IsConnected && !NetworkManagerBase.Singleton.IsHost)
                {
                    // Read the serialized data from the host.
                    bool result = GameInfoBase.Singleton.ReadJoinGame(_joinReader);
                }

                _joinData.SetLength(0);
                JoinReady = false;
            }
        }

        public override void Write(BinaryWriter packetWriter, object data)
        {
            base.Write(packetWriter, data);

            // Write the recipient NetInfo ID.
            NetworkUserInfo recipient = (NetworkUserInfo)data;
            int id = recipient.GetUniqueID();
            packetWriter.Write(id);

            // Remember the position of the data length.
            long dataLengthPos = packetWriter.BaseStream.Position;
            // Placeholder length, patched once the serialized size is known.
            int dataLength = 0;
            packetWriter.Write(dataLength);

            // Serialize the game info.
            GameInfoBase.Singleton.WriteJoinGame(packetWriter);

            long endPos = packetWriter.BaseStream.Position;

            // Measured from the placeholder, so it counts the 4-byte length field too. For
            // example, 100 bytes of game info gives 104.
            dataLength = (int)(endPos - dataLengthPos);

            // Write the correct data length.
            packetWriter.BaseStream.Position = dataLengthPos;
            packetWriter.Write(dataLength);

            packetWriter.BaseStream.Position = endPos;
        }

        public override bool Read(BinaryReader packetReader)
        {
            // Only guests accept join data.
            if (NetworkManagerBase.Singleton.IsHost)
                return false;

            // Detemine the ID of the recipient.
            int id = packetReader.ReadInt32();

            // Find the recipient.
            PlayerInfo recipient = PlayerManager.Singleton.GetPlayerByNetInfo(id);
            if (recipient == null)
                return false;

            // Make sure this is the recipient's packet.
            PlayerInfo local = PlayerManager.Singleton.GetLocalHost();
            if (local != recipient)
                return false;

            long newDataStart = packetReader.BaseStream.Position;

            // Determine the length of the serialized match data.
            int dataLength = packetReader.ReadInt32();
            // Rejects negative lengths and any length running past the end of this packet.
            if (dataLength < 0 || dataLength > _dataEndPos - newDataStart)
                return false;

            // A bunch of model spawns happen between reading the init and instantiate return types.
            // We want to start data reading now, and finish it at a later date as to not delay EndReadState.
            lock (_joinData)
            {
                _joinData.Position = 0;
                // SetLength grows the stream so GetBuffer holds at least dataLength bytes.
                _joinData.SetLength(dataLength);
                _joinData.Position = 0;
                int readBytes = packetReader.Read(_joinData.GetBuffer(), 0, dataLength);
            }

            // Skips to the end using the writer's count, which starts at the length field.
            packetReader.BaseStream.Position = newDataStart + dataLength;

            // Marks the buffer as ready for ApplyJoinData.
            JoinReady = true;
            return true;
        }
    }
}
