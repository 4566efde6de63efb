/*
 * Streams a serialized snapshot of the current context from the host to one user in chunks of at
 * most 1024 bytes. The host builds a SyncExport and calls Write repeatedly, and each call sends
 * the next chunk and moves Offset forward until Done is set. Each chunk carries the recipient's
 * ID, the context's network channel, the offset and the total length. A non-host recipient appends
 * the chunks to a shared static buffer and flags when it's complete. ConsumeSyncImport then hands
 * out the bytes and empties the buffer.
 */
using CalteRia.Context;
using System;
using System.IO;

namespace CalteRia.System.Networking
{
    public class PacketSyncGame : PacketBase
    {
        /// <summary>
        /// Tracks one export: the whole serialized data, the next byte to send, and whether the
        /// last chunk has been written.
        /// </summary>
        public class SyncExport
        {
            public NetworkUserInfo User = null;
            public byte[] Data = null;
            public int Offset = 0;
            public bool Done = false;
        }

        /// <summary>
        /// Channel byte taken from the most recent chunk received; it stays byte.MaxValue until one
        /// arrives.
        /// </summary>
        public static byte SyncChannel { get; set; } = byte.MaxValue;

        private static MemoryStream _syncImportData = new MemoryStream();
        private static bool _syncImportComplete = false;

        const int DATA_SPLIT_MAX_LENGTH = 1024;

        public static bool SyncImportReady
        {
            get
            {
                return _syncImportComplete;
            }
        }

        /// <summary>
        /// Returns a copy of the buffered bytes only while connected as a non-host, and null
        /// otherwise. In both cases the buffer is emptied and the ready flag cleared, so a call
        /// also throws away a partial import.
        /// </summary>
        public static byte[] ConsumeSyncImport()
        {
            lock (_syncImportData)
            {
                byte[] data = null;

                _syncImportData.Position = 0;

                if (NetworkManagerBase.Singleton.IsConnected && !NetworkManagerBase.Singleton.IsHost)
                    data = _syncImportData.ToArray();

                _syncImportData.SetLength(0);
                _syncImportComplete = false;

                return data;
            }
        }

        public static SyncExport GenerateSyncExport(NetworkUserInfo user)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (ParisBinaryWriter writer = new ParisBinaryWriter(stream))
                {
                    // Serialize the match data.
                    ContextManager.Singleton.CurrentContext.WriteNetworkGameSync(writer);

                    return new SyncExport() { User = user, Data = stream.ToArray(), Offset = 0 };
                }
            }
        }

        public override void Write(BinaryWriter packetWriter, object data)
        {
            base.Write(packetWriter, data);

            SyncExport exportData = (SyncExport)data;

            // Example: 2500 bytes go out as 1024, 1024 and 452, and the third call sees 2048 + 452
            // >= 2500 and sets Done.
            int splitLength = Math.Min(exportData.Data.Length - exportData.Offset, DATA_SPLIT_MAX_LENGTH);
            bool done = (exportData.Offset + splitLength) >= exportData.Data.Length;

            packetWriter.Write(exportData.User.GetUniqueID());
            packetWriter.Write(ContextManager.Singleton.CurrentContext.NetworkChannel);
            packetWriter.Write(exportData.Offset);
            // The total length lets the receiver tell the last chunk by comparing it with offset
            // plus chunk size.
            packetWriter.Write(exportData.Data.Length);
            packetWriter.Write(exportData.Data, exportData.Offset, splitLength);

            exportData.Offset += splitLength;
            exportData.Done = done;
        }

        public override bool Read(BinaryReader packetReader)
        {
            if (NetworkManagerBase.Singleton.IsHost)
                return false;

            // Detemine the ID of the receiving user.
            int receivingUserID = packetReader.ReadInt32();

            // Find the receiving user.
            PlayerInfo recipient = PlayerManager.Singleton.GetPlayerByNetInfo(receivingUserID);
            if (recipient == null)
                return false;

            SyncChannel = packetReader.ReadByte();

            // Make sure this is the recipient's packet.
            PlayerInfo local = PlayerManager.Singleton.GetLocalHost();
            if (local != recipient)
                return false;

            int offset = packetReader.ReadInt32();
            int size = packetReader.ReadInt32();
            // The chunk size isn't sent; it is the number of bytes left between the reader and the
            // packet's end.
            int segmentSize = _dataEndPos - (int)packetReader.BaseStream.Position;

            // The received offset is used only for this completion test. Chunks are appended in
            // arrival order, so they must arrive in order. Example: offset 2048 with 452 bytes
            // left and size 2500 gives done.
            bool done = (offset + segmentSize) >= size;

            lock (_syncImportData)
            {
                if (segmentSize > 0)
                {
                    // SetLength first grows the stream so that the array from GetBuffer has room,
                    // and Read then fills it from the old end.
                    int importSize = (int)_syncImportData.Length;
                    _syncImportData.SetLength(importSize + segmentSize);
                    packetReader.Read(_syncImportData.GetBuffer(), importSize, segmentSize);
                }

                _syncImportComplete = done;
            }

            return true;
        }
    }
}
