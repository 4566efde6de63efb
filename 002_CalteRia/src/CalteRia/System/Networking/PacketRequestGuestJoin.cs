/*
 * Asks for a local guest player to join and carries the host's acceptance back. Each packet holds
 * a request type byte, an input type byte and a 64-bit handle. When the session isn't full, the
 * host queues a slot save for the sender, and a non-host that gets HostAccept adds the local
 * guest. A static timestamp limits join requests to one every ten seconds.
 */
using CalteRia.Context;
using CalteRia.Data;
using System.IO;
using System;

namespace CalteRia.System.Networking
{
    public class PacketRequestGuestJoin : PacketBase
    {
        public enum GuestRequestType
        {
            Join,
            HostAccept,
        }

        public class RequestJoinInfo
        {
            public Paris.System.Input.ParisInputType Input { get; set; }
            public ulong Handle { get; set; }
            public GuestRequestType Request { get; set; }

            public RequestJoinInfo() { }

            public RequestJoinInfo(Paris.System.Input.ParisInputType input, ulong handle, GuestRequestType request)
            {
                Input = input;
                Request = request;
                Handle = handle;
            }
        }

        public static DateTime LastRequest { get; set; } = DateTime.Now;

        /// <summary>
        /// Example: a Join written 4 seconds ago gives false, one written 10 seconds ago gives
        /// true. LastRequest starts at the time the class is initialized, so the first check also
        /// waits ten seconds from then.
        /// </summary>
        public static bool CanRequestJoin()
        {
            if ((DateTime.Now - LastRequest).TotalSeconds >= 10.0)
                return true;
            else
                return false;
        }

        public override void Write(BinaryWriter packetWriter, object data)
        {
            base.Write(packetWriter, data);

            RequestJoinInfo info = (RequestJoinInfo)data;

            // Only a Join starts the cooldown; writing a HostAccept reply leaves it alone.
            if (info.Request == GuestRequestType.Join)
                LastRequest = DateTime.Now;

            // Both enums are narrowed to single bytes, so their values must fit in 0 to 255 for
            // Read's casts to restore them.
            packetWriter.Write((byte)info.Request);
            packetWriter.Write((byte)info.Input);
            packetWriter.Write(info.Handle);
        }

        public override bool Read(BinaryReader packetReader)
        {
            NetworkManager net = NetworkManagerBase.Singleton;

            RequestJoinInfo info = new RequestJoinInfo();

            info.Request = (GuestRequestType)packetReader.ReadByte();
            info.Input = (Paris.System.Input.ParisInputType)packetReader.ReadByte();
            info.Handle = packetReader.ReadUInt64();

            // When the session is full, the fields are still read but ignored, and Read still
            // reports success.
            if (!net.IsFull)
            {
                // On the host the request type isn't checked, so both Join and HostAccept are
                // queued.
                if (net.IsHost)
                {
                    // This is a player request from a guest.
                    net.QueueSlotSave(net.CurrentSender, info.Input, info.Handle);
                }
                else if (info.Request == GuestRequestType.HostAccept)
                {
                    // This is the host telling the guest to join now.
                    net.AddLocalGuest(info.Input, info.Handle);
                    // Moving the timestamp back a day makes CanRequestJoin true at once.
                    LastRequest = LastRequest.AddDays(-1); // Erase cooldown.
                }
            }

            return true;
        }
    }
}
