/*
 * Base class for every network packet type: it frames each packet's payload with a 2-byte size
 * prefix and a trailing 4-byte end marker, tracks whether the instance is busy reading or writing,
 * and rate-limits sends per type. The write order is BeginWrite, Write (records the start and
 * reserves the size), the subclass payload, WritePacketSize (patches the size and appends the
 * marker), then EndWrite. The read order is BeginRead (reads the size, finds the end, checks the
 * channel), Read, Skip when needed, then EndRead. One flag covers both reading and writing, so an
 * instance cannot do both at once.
 */
using System;
using System.IO;

using CalteRia.Context;
using Paris.System.Utilities;
using Paris;


namespace CalteRia.System.Networking
{
    public abstract class PacketBase
    {
        /// <summary>
        /// Stream position of the size prefix; it lies one byte past the packet type byte that
        /// PacketManager writes first.
        /// </summary>
        private int _dataStartPos = 0;
        /// <summary>
        /// Position just past the payload, where the end marker starts; Skip and IsAtEndOfPacket
        /// both rely on it.
        /// </summary>
        protected int _dataEndPos = 0;
        /// <summary>
        /// Set to DelayNextRequestTime on each Write and counted down by Tick.
        /// </summary>
        private float _delayNextRequest = 0.0f;

        private bool _isInUse = false;
        public bool InUse => _isInUse;

        public virtual bool IsChannelSensitive { get { return false; } }

        protected virtual float DelayNextRequestTime => 0.0f;

        /// <summary>
        /// With the default delay of 0, a type can send again right away; subclasses that override
        /// DelayNextRequestTime must wait for Tick to count it down.
        /// </summary>
        public bool CanSend => _delayNextRequest <= 0.0f;

        /// <summary>
        /// For example, PacketPing shows as "Ping".
        /// </summary>
        public virtual string DebugDisplayName => GetType().Name.Replace("Packet", "");

        public virtual void Tick(float deltaTime)
        {
            if (_delayNextRequest > 0.0f)
            {
                _delayNextRequest -= deltaTime;
            }
        }

        /// <summary>
        /// True only when the reader sits exactly at the payload end; a handler that read too few
        /// or too many bytes gets false.
        /// </summary>
        public bool IsAtEndOfPacket(BinaryReader packetReader)
        {
            if (packetReader.BaseStream.Position > _dataEndPos)
            {
                return false;
            }
            return packetReader.BaseStream.Position == _dataEndPos;
        }

        /// <summary>
        /// Returns false while a read or write on this instance is still in progress, because both
        /// share _isInUse.
        /// </summary>
        public bool BeginWrite()
        {
            if (_isInUse)
            {
                return false;
            }

            _isInUse = true;

            return true;
        }

        public void EndWrite()
        {
            _isInUse = false;
        }

        public abstract bool Read(BinaryReader packetReader);

        public virtual void Write(BinaryWriter packetWriter, object data)
        {
            Assert.Throw(packetWriter is ParisBinaryWriter, "packetWriter is not ParisBinaryWriter");

            Assert.Throw(_isInUse, "Not in use; BeginWrite must be checked first.");

            _delayNextRequest = DelayNextRequestTime;

            // The size written later counts from here, so it includes the 2 bytes of the size
            // prefix itself.
            _dataStartPos = (int)packetWriter.BaseStream.Position;

            // Placeholder for the packet size (2 bytes).
            // WritePacketSize fills it in once the packet has been written.
            packetWriter.Write((Int16)0);
        }


        /// <summary>
        /// Worked example: the size placeholder is at 1 and the payload ends at 8, so size = 8 - 1
        /// = 7. The 7 is written at 1–2, and the marker is then written at 8–11.
        /// </summary>
        public void WritePacketSize(BinaryWriter packetWriter)
        {
            Assert.Throw(_isInUse, "Not in use; BeginWrite must be checked first.");

            _dataEndPos = (int)packetWriter.BaseStream.Position;
            Assert.Throw(_dataEndPos >= 0, "Invalid value for dataEndPos: " + _dataEndPos);

            Int16 dataSize = (Int16)(_dataEndPos - _dataStartPos);

            // Go back to the size placeholder and write the real size.
            packetWriter.BaseStream.Seek(_dataStartPos, SeekOrigin.Begin);
            packetWriter.Write(dataSize);
            // Return to the end of the packet and write the end marker.
            packetWriter.BaseStream.Seek(_dataEndPos, SeekOrigin.Begin);
            // The literal is a uint, so four bytes are written; PacketManager.Read compares them
            // against its DEADBEEF constant.
            packetWriter.Write(0xDEADBEEF);
        }

        /// <summary>
        /// The flag is set before the channel check, so a false return for a channel mismatch still
        /// leaves the instance busy until EndRead, which PacketManager calls in every case.
        /// </summary>
        public bool BeginRead(BinaryReader packetReader)
        {
            if(_isInUse)
                return false;

            _isInUse = true;

            Assert.Throw(packetReader is ParisBinaryReader, "packetReader is not ParisBinaryReader");

            Assert.Throw(_isInUse, "Not in use; BeginRead must be checked first.");

            _dataStartPos = (int)packetReader.BaseStream.Position;

            Int16 dataSize = packetReader.ReadInt16();
            Assert.Throw(dataSize >= 0, "Invalid value for dataSize: " + dataSize);
            // end of this packet's data
            _dataEndPos = _dataStartPos + dataSize;
            Assert.Throw(_dataEndPos >= 0, "Invalid value for dataEndPos: " + _dataEndPos);

			// Channel-sensitive packets from a sender on a different channel are rejected, unless
			// the DisableNetworkChannels cheat is active.
			if (IsChannelSensitive && !CheatManager.Singleton.IsActive(Syriren.Cheats.DisableNetworkChannels))
			{
                if (NetworkManagerBase.Singleton.CurrentSender.Channel != NetworkManagerBase.Singleton.Channel)
                {
                    return false;
                }
			}

            return true;
        }

        public void EndRead()
        {
            _isInUse = false;
        }

        /// <summary>
        /// Moves the reader to the payload end, that is to the start of the end marker, so the
        /// caller can go on to the next packet; seek errors are only printed.
        /// </summary>
        public void Skip(BinaryReader packetReader)
        {
            try
            {
                packetReader.BaseStream.Seek(_dataEndPos, SeekOrigin.Begin);
            }
            catch (Exception err)
            {
                Console.WriteLine("Stacktrace:" + err.StackTrace);
            }
            

        }
        
        /// <summary>
        /// Draws nothing by default; PacketManager.RenderDebug calls it for each handler at a
        /// growing vertical offset.
        /// </summary>
        public virtual void RenderDebug(Microsoft.Xna.Framework.Vector2 pos)
        {

        }

    }
}
