/*
 * Measures round-trip time between peers. Writing with anything other than a PingRequest sends a
 * Request with a new id and records the time. A peer that reads a Request queues it with its
 * sender, and ParseQueue later writes it back as a Return to that sender. A Return whose id
 * matches the current id sets PingMS and updates SlowPingCount. The queue and the results are
 * static, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace CalteRia.System.Networking
{
    public class PacketPing : PacketBase
    {
        /// <summary>
        /// Wraps from 255 back to 0.
        /// </summary>
        private byte _pingId = 0;
        private DateTime _lastPing = DateTime.Now;

        // milliseconds
        public const int SLOW_PING = 200;

        public static float PingMS { get; set; } = 0f;

        /// <summary>
        /// Counts consecutive slow returns, capped at 10: three replies over 200 ms make it 3, and
        /// one reply at or below 200 ms resets it to 0.
        /// </summary>
        public static int SlowPingCount { get; set; } = 0;

        /// <summary>
        /// Replies are queued rather than written during Read, because this handler is busy while
        /// reading and its BeginWrite would return false.
        /// </summary>
        private static Queue<PingRequest> _queue = new Queue<PingRequest>();

        public static void Reset()
        {
            SlowPingCount = 0;
            PingMS = 0;
            _queue.Clear();
        }

        private struct PingRequest
        {
            public PingRequest(NetworkUserInfo user, byte ping)
            {
                User = user;
                PingID = ping;
            }

            public NetworkUserInfo User { get; private set; }
            public byte PingID { get; private set; }
        }

        /// <summary>
        /// Each reply is sent unreliably to the requesting user's own PacketData; it is dropped if
        /// the connection is down when this runs.
        /// </summary>
        public static void ParseQueue()
        {
            while (_queue.Count > 0)
            {
                PingRequest pr = _queue.Dequeue();
                NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.Ping, pr, false, pr.User);
            }
        }

		public override void Write(BinaryWriter packetWriter, object data)
		{
            base.Write(packetWriter, data);

			// sent from host to the client or client to the host
			// Host ping or request ping or return a request

			PingType type = PingType.Return;
			byte id = 0;
			// Sent from the Client
			if (data is PingRequest)
			{
                var request = (PingRequest)data;
                id = request.PingID;
			}
			else // Sent from Host
			{
				_lastPing = DateTime.Now;
				type = PingType.Request;
				// The id is incremented before use, so the first request after a reset carries id
				// 1.
				IncrementPingID();
				id = _pingId;
			}

			packetWriter.Write((byte)type);
			packetWriter.Write(id);
		}

		public enum PingType
		{
			Request = 0, // Request to respond
			Return //Return Request
		}

		public override bool Read(BinaryReader packetReader)
		{
			PingType type = (PingType)packetReader.ReadByte();
			byte id = packetReader.ReadByte();

			switch (type)
			{
				case PingType.Request:
					{
                        _queue.Enqueue(new PingRequest(
                            NetworkManagerBase.Singleton.CurrentSender,
                            id));
						break;
					}
				case PingType.Return:
					{
						// OK
                        if (id == _pingId)
                        {
                            IncrementPingID();
                        
                            // Stored as whole milliseconds because of the int cast.
                            PingMS = (int)(DateTime.Now - _lastPing).TotalMilliseconds;
                            if (PingMS > SLOW_PING)
                            {
                                if(SlowPingCount < 10)
                                    SlowPingCount++;
                            }
                            else
                                SlowPingCount = 0;
                        }
						// A mismatched id is possibly just a leftover from a prior game.
						break;
					}
			}
			return true;
		}

		void IncrementPingID()
		{
			if (_pingId < byte.MaxValue)
				_pingId++;
			else
				_pingId = 0;
		}
    }
}
