/*
 * Batches outgoing packets into memory streams capped at 1100 bytes, and parses received buffers
 * back into per-type handlers. On the outgoing side, Write picks a PacketData (the shared regular
 * or reliable one, or a per-user one). The PacketBase handler then frames a type byte, size,
 * payload and end marker into that PacketData's scratch writer, and SubmitPacket appends the
 * result to the current batch stream or starts a new one. On the incoming side, Read walks the
 * buffer packet by packet, checks bounds and the end marker, and dispatches by type byte. Init
 * must run first, because a type byte is an index into the handler list in registration order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalteRia.System.Helper;
using Paris.System.Utilities;

namespace CalteRia.System.Networking
{
    public class PacketData
    {
        /// <summary>
        /// A batch stream is closed once adding a packet would bring it to 1100 bytes or more: for
        /// example, 1000 bytes already written plus a 100-byte packet gives 1100, which starts a
        /// new stream.
        /// </summary>
        public const int PACKET_SPLIT_MAX_SIZE = 1100;

        public bool Reliable { get; }

        public BinaryWriter Writer { get; }

        public NetworkUserInfo User { get; }

        /// <summary>
        /// Streams handed back by Reset for reuse, so new batches avoid fresh allocations.
        /// </summary>
        public List<MemoryStream> FreePacketStreams { get; }

        /// <summary>
        /// Filled batch streams in creation order; the last one is the stream that SubmitPacket is
        /// still appending to.
        /// </summary>
        public List<MemoryStream> UsedPacketStreams { get; }

        private MemoryStream CurrentPacketStream => UsedPacketStreams.LastOrDefault();

        public bool Used => UsedPacketStreams.Count > 0;
        /// <summary>
        /// Locked by PacketManager.Write around framing and submission, and by Reset and the stream
        /// list update, so a reset cannot interleave with a half-written packet.
        /// </summary>
        public object InUseMutex = new object();

        public PacketData(bool reliable, NetworkUserInfo user)
        {
            Reliable = reliable;
            Writer = new ParisBinaryWriter(new MemoryStream());
            User = user;
            FreePacketStreams = new List<MemoryStream>();
            UsedPacketStreams = new List<MemoryStream>();
        }

        /// <summary>
        /// The test uses &gt;=, so reaching the cap exactly also counts as needing a new stream.
        /// </summary>
        public static bool ShouldSplitPacket(MemoryStream stream, long lengthToAdd)
        {
            return stream.Position + lengthToAdd >= PACKET_SPLIT_MAX_SIZE;
        }

        public void SubmitPacket()
        {
            Assert.Throw(Writer is ParisBinaryWriter, "Writer is not ParisBinaryWriter");

            if (ParisBinaryReadWrite.LogMode)
            {

                var sb = new global::System.Text.StringBuilder();
                Writer.Seek(0, SeekOrigin.Begin);
                for(int i = 0; i < Writer.BaseStream.Length; i++)
                    sb.Append(Writer.BaseStream.ReadByte().ToString("X2") + " ");
            }

            // Position is the packet's length, because the scratch stream is rewound and truncated
            // after each submission and on Reset.
            var submittedStream = (MemoryStream)Writer.BaseStream;
            if (submittedStream.Position == 0)
            {
                return;
            }

            var targetStream = CurrentPacketStream;
            // A new stream is started when none exists yet or when the packet would push the
            // current one to the cap.
            if (targetStream == null || ShouldSplitPacket(targetStream, submittedStream.Position))
            {
                targetStream = FreePacketStreams.Count > 0 ? FreePacketStreams.PopBack<MemoryStream>() : new MemoryStream(PACKET_SPLIT_MAX_SIZE);
                // A reused stream still holds its old bytes, so it is rewound and truncated before
                // use.
                targetStream.Position = 0;
                targetStream.SetLength(0);

                lock (InUseMutex)
                {
                    UsedPacketStreams.Add(targetStream);
                }

                // A single packet of 1100 bytes or more cannot stay under the cap even in an empty
                // stream, so it raises an assertion.
                if (submittedStream.Position >= PACKET_SPLIT_MAX_SIZE)
                    Assert.Throw(false, "Huge packet submitted (should fit in {0} bytes, but got {1})", PACKET_SPLIT_MAX_SIZE, submittedStream.Position);

    
            }

            // The scratch stream is rewound and emptied so the next packet frames from position 0
            // again.
            submittedStream.WriteTo(targetStream);
            Writer.Seek(0, SeekOrigin.Begin);
            submittedStream.SetLength(0);
        }

        /// <summary>
        /// Used streams are moved to the free list without clearing them; SubmitPacket clears each
        /// one when it reuses it.
        /// </summary>
        public void Reset()
        {
            lock(InUseMutex)
            { 
                foreach (MemoryStream packetStream in UsedPacketStreams)
                {
                    FreePacketStreams.Add(packetStream);
                }

                UsedPacketStreams.Clear();
                Writer.Seek(0, SeekOrigin.Begin);
                var t = (MemoryStream)Writer.BaseStream;
                t.SetLength(0);
            }
        }
    }

    public class PacketManager
    {
        #region Variables

        /// <summary>
        /// Must match the value PacketBase.WritePacketSize appends after every packet.
        /// </summary>
        public const uint DEADBEEF = 0xDEADBEEF;

        private const int MAX_RELIABLE_QUEUE = 200;

        /// <summary>
        /// A packet's type byte is its index in this list.
        /// </summary>
        private List<PacketBase> _packetReadWriters = new List<PacketBase>();
        public List<PacketBase> PacketReadWriters
        {
            get => _packetReadWriters;
        }
        /// <summary>
        /// Holds the shared regular and reliable PacketData plus every per-user PacketData created
        /// on demand.
        /// </summary>
        private List<PacketData> _packets = new List<PacketData>();
        public List<PacketData> Packets
        {
            get => _packets;
        }

        /// <summary>
        /// Per-user batches keyed by recipient; GetUserSpecificPacket fills them and
        /// ResetAllPackets empties them.
        /// </summary>
        private Dictionary<NetworkUserInfo, PacketData> _userSpecificReliablePacket
                = new Dictionary<NetworkUserInfo, PacketData>();
        private Dictionary<NetworkUserInfo, PacketData> _userSpecificRegularPacket
                = new Dictionary<NetworkUserInfo, PacketData>();

        private PacketData _reliablePacket = null;
        private PacketData _regularPacket = null;
        
        #endregion Variables

        #region Methods

        /// <summary>
        /// Calling Init twice would register every handler again, making the count 34 and failing
        /// the check below.
        /// </summary>
        public void Init()
        {
            _regularPacket = new PacketData(false, null);
            _reliablePacket = new PacketData(true, null);
            _packets.Add(_regularPacket);
            _packets.Add(_reliablePacket);

            // WARNING - Do not re-order these packets, the packet type is their index.
            _packetReadWriters.Add(new PacketKeepAlive());// Keep Alive must be first so it's index remains unchanged as it's used pre-game sync sent/received. 
            _packetReadWriters.Add(new PacketPing());
            _packetReadWriters.Add(new PacketPlayerReady());
            _packetReadWriters.Add(new PacketPrepareJoinGame());
            _packetReadWriters.Add(new PacketRequestSyncGame());
            _packetReadWriters.Add(new PacketSyncGame());
            _packetReadWriters.Add(new PacketGameObject());
            _packetReadWriters.Add(new PacketObjectSpawned());
            _packetReadWriters.Add(new PacketMessage());
            _packetReadWriters.Add(new PacketSavegame());
            _packetReadWriters.Add(new PacketPlayerInfo());
            _packetReadWriters.Add(new PacketSyncNetworkIDs());
            _packetReadWriters.Add(new PacketKickPlayer());
            _packetReadWriters.Add(new PacketVoiceChat());
            _packetReadWriters.Add(new PacketContextMessage());
            _packetReadWriters.Add(new PacketRequestGuestJoin());
            _packetReadWriters.Add(new PacketRefreshGameInfo());


            // The count is checked before game packets are added, so AddGamePackets must come
            // after Init; its first packet then gets type byte 17.
            Assert.Throw(_packetReadWriters.Count == 17, "Not all packet read writers are initialized.");
        }

        /// <summary>
        /// Reset all packets, clear queues, discard any partial data not yet serviced, etc. 
        /// </summary>
        public void ResetAllPackets()
        {
            foreach (var pkt in _packets)
                pkt.Reset();

            foreach (var user in _userSpecificRegularPacket.Values)
                _packets.Remove(user);
            _userSpecificRegularPacket.Clear();

            foreach (var user in _userSpecificReliablePacket.Values)
                _packets.Remove(user);
            _userSpecificReliablePacket.Clear();
        }

        /// <summary>
        /// Drives each handler's send delay; a type with a delay cannot send again until enough
        /// Tick time has passed.
        /// </summary>
        public void Tick(float deltaTime)
        {
            foreach (var p in _packetReadWriters)
                p.Tick(deltaTime);

            UpdateDebugPackets(deltaTime);
        }

        private void UpdateDebugPackets(float deltaTime)
        {
        }

        /// <summary>
        /// Handlers are appended in array order, so their type bytes are 17, 18 and so on,
        /// following the built-in ones.
        /// </summary>
        public void AddGamePackets(PacketBase[] i_packets)
        {
            foreach (PacketBase packetBase in i_packets)
                _packetReadWriters.Add(packetBase);
        }

        /// <summary>
        /// i_end is the end of the valid received bytes; in log mode the stream is seeked back to 0
        /// after the dump, so parsing then starts at 0.
        /// </summary>
        public void Receive(BinaryReader binaryReader, int i_end)
        {
            Assert.Throw(binaryReader is ParisBinaryReader, "Reader is not ParisBinaryWriter");

            if (ParisBinaryReadWrite.LogMode)
            {
                var sb = new global::System.Text.StringBuilder();
                for (int i = 0; i < binaryReader.BaseStream.Length; i++)
                    sb.Append(binaryReader.BaseStream.ReadByte().ToString("X2") + " ");

                binaryReader.BaseStream.Seek(0, SeekOrigin.Begin);
            }

            Read(binaryReader, i_end);
        }

        /// <summary>
        /// Nothing is written when the type's send delay is still running or when the network is
        /// not connected. When user is set, the packet goes into that user's own batch.
        /// </summary>
        public void Write(byte packetType, object data, bool reliable, NetworkUserInfo user = null)
        {
            Assert.Throw(packetType >= 0 && packetType < _packetReadWriters.Count, "Invalid packet type");

            PacketBase writer = _packetReadWriters[packetType];

            if (writer.CanSend && NetworkManagerBase.Singleton.IsConnected)
            {
                PacketData packet = null;
                if (user != null)
                    packet = GetUserSpecificPacket(reliable, user);
                else
                    packet = reliable ? _reliablePacket : _regularPacket;

                BinaryWriter packetWriter = packet.Writer;
                Assert.Throw(packetWriter is ParisBinaryWriter, "Writer is not ParisBinaryWriter");


                lock (packet.InUseMutex)
                {
                    int oldPos = (int)packetWriter.BaseStream.Position;

                    // A busy handler makes the packet drop without any error.
                    if (writer.BeginWrite())
                    {
                        // In an empty scratch stream the layout is: type byte at 0, size at 1–2,
                        // payload from 3, then the 4-byte marker.
                        packetWriter.Write(packetType);
                        writer.Write(packetWriter, data);

                        // Fill in the packet size and write the end marker.
                        writer.WritePacketSize(packetWriter);
                        

                        writer.EndWrite();
                        // Move the finished packet into the outgoing streams.
                        packet.SubmitPacket();
                    }
                }
            }
        }

        /// <summary>
        /// Creates the user's PacketData on first use and also adds it to _packets, so it is reset
        /// along with the others.
        /// </summary>
        private PacketData GetUserSpecificPacket(bool reliable, NetworkUserInfo user)
        {
            Dictionary<NetworkUserInfo, PacketData> dictionary =
                reliable ? _userSpecificReliablePacket : _userSpecificRegularPacket;

            PacketData packet;
            if (dictionary.ContainsKey(user))
            {
                packet = dictionary[user];
            }
            else
            {
                packet = new PacketData(reliable, user);
                dictionary.Add(user, packet);
                _packets.Add(packet);
            }
            return packet;
        }

        /// <summary>
        /// Each packet is laid out as a type byte, an Int16 size that counts itself, the payload,
        /// and a uint marker; the loop runs until the reader reaches endPos. Any failed check
        /// returns and abandons the rest of the buffer.
        /// </summary>
        private void Read(BinaryReader binaryReader, int endPos)
        {
            Assert.Throw(binaryReader is ParisBinaryReader, "Reader is not ParisBinaryReader");


            // If there is anything in the binaryReader, let's start by processing. 
            if (binaryReader.BaseStream.Length > 0)
            {
                // The received data must hold at least the end marker and lie within the stream.
                if (endPos < sizeof(uint) || endPos > binaryReader.BaseStream.Length)
                {
                    // An endPos below 4 cannot hold even one end marker.
                    return;
                }

                while (binaryReader.BaseStream.Position < endPos)
                {
                    // The packet type byte.
                    byte packetType = binaryReader.ReadByte();

                    // Marks the start of the size prefix, just after the type byte.
                    long marker = binaryReader.BaseStream.Position; 

                    // The received data must end with the end marker.
                    int dang = 4;
                    // Reads the last four bytes before endPos, which are the final marker of the
                    // whole buffer; each loop pass checks this same position.
                    binaryReader.BaseStream.Seek(endPos - dang, SeekOrigin.Begin);
                    uint deadbeefOrNah = binaryReader.ReadUInt32();
                    binaryReader.BaseStream.Seek(endPos - dang, SeekOrigin.Begin);

                    if(deadbeefOrNah != DEADBEEF)
                    {
                        return;
                    }

                    // and then you can move back into the reader position.
                    binaryReader.BaseStream.Seek(marker, SeekOrigin.Begin);


                    // An unregistered type byte stops parsing, because its size cannot be trusted.
                    if (packetType >= _packetReadWriters.Count)
                        return;

                    // The size prefix, the packet data and its end marker must lie within the received data.
                    if (marker + sizeof(Int16) > endPos)
                        return;
                    Int16 dataSize = binaryReader.ReadInt16();
                    binaryReader.BaseStream.Seek(marker, SeekOrigin.Begin);
                    // The size includes its own 2 bytes, so it can never be below 2. Worked
                    // example: size prefix at 1 and size 7 require 1 + 7 + 4 = 12 <= endPos,
                    // leaving room for the marker.
                    if (dataSize < sizeof(Int16) || marker + dataSize + sizeof(uint) > endPos)
                        return;

                    PacketBase packet = _packetReadWriters[packetType];

                    // A packet that can't be handled (busy, other channel, etc.) is skipped.
                    if (!packet.BeginRead(binaryReader))
                    {
                        packet.Skip(binaryReader);
                    }
                    else
                    {
                        bool packetRead;
                        // A handler that reads past the stream is treated like one that reported
                        // failure.
                        try
                        {
                            packetRead = packet.Read(binaryReader);
                        }
                        catch (EndOfStreamException)
                        {
                            packetRead = false;
                        }

                        if (!packetRead)
                        {
                            packet.Skip(binaryReader);
                        }
                        else if (!packet.IsAtEndOfPacket(binaryReader))
                        {
                            packet.Skip(binaryReader);
                        }
                    }

                    // Called even when BeginRead returned false, which releases the flag BeginRead
                    // set.
                    packet.EndRead();
                    // Skip the end marker.
                    binaryReader.ReadUInt32();
                }
            }
        }

        /// <summary>
        /// Handlers are drawn at x = 10 and y = 10, 34, 58 and so on, 24 pixels apart.
        /// </summary>
        public void RenderDebug()
        {
            var pos = new Microsoft.Xna.Framework.Vector2(10, 10);
            foreach (var p in _packetReadWriters)
            {
                p.RenderDebug(pos);
                pos.Y += 24;
            }
        }

        public void KickPlayer(byte playerID)
        {
        }

        #endregion Methods
    }
}
