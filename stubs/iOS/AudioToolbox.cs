// Stand-in for the AudioToolbox framework of the iOS host, as AQOfflineRenderer uses it: AudioFile
// reads a CAF file's container (format, packet table, packets) and OutputAudioQueue renders offline.
// No decoder is rebuilt here: the offline render gives silence, as many frames as the enqueued
// packets hold (so a song renders silence of its own length).
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using CoreFoundation;
using Foundation;

namespace AudioToolbox
{
    public enum AudioFileType : uint
    {
        CAF = 0x63616666, // 'caff'
    }

    public enum AudioFileError
    {
        Success = 0,
        InvalidPacketOffset = -1,
    }

    public enum AudioQueueStatus
    {
        Ok = 0,
        InvalidBuffer = -66687,
        BufferEmpty = -66686,
    }

    public enum AudioFormatType : uint
    {
        LinearPCM = 0x6c70636d, // 'lpcm'
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct AudioStreamBasicDescription
    {
        public double SampleRate;
        public AudioFormatType Format;
        public uint FormatFlags;
        public int BytesPerPacket;
        public int FramesPerPacket;
        public int BytesPerFrame;
        public int ChannelsPerFrame;
        public int BitsPerChannel;
        public int Reserved;

        /// <summary>Interleaved signed integer PCM, one frame per packet.</summary>
        public static AudioStreamBasicDescription CreateLinearPCM(double sampleRate = 44100, uint channelsPerFrame = 2, uint bitsPerChannel = 16, bool bigEndian = false)
        {
            const uint IsSignedInteger = 1 << 2, IsPacked = 1 << 3, IsBigEndian = 1 << 1;
            int bytesPerFrame = (int)(channelsPerFrame * (bitsPerChannel / 8));
            return new AudioStreamBasicDescription
            {
                SampleRate = sampleRate,
                Format = AudioFormatType.LinearPCM,
                FormatFlags = IsSignedInteger | IsPacked | (bigEndian ? IsBigEndian : 0),
                BytesPerPacket = bytesPerFrame,
                FramesPerPacket = 1,
                BytesPerFrame = bytesPerFrame,
                ChannelsPerFrame = (int)channelsPerFrame,
                BitsPerChannel = (int)bitsPerChannel,
            };
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct AudioStreamPacketDescription
    {
        public long StartOffset;
        public int VariableFramesInPacket;
        public int DataByteSize;
    }

    public struct AudioFilePacketTableInfo
    {
        public long ValidFrames;
        public int PrimingFrames;
        public int RemainderFrames;
    }

    public class AudioChannelLayout
    {
        internal AudioChannelLayout(uint tag, uint bitmap)
        {
            Tag = tag;
            Bitmap = bitmap;
        }

        internal uint Tag { get; }
        internal uint Bitmap { get; }
    }

    public struct AudioTimeStamp
    {
        [Flags]
        public enum AtsFlags : uint
        {
            SampleTimeValid = 1,
        }

        public double SampleTime;
        public AtsFlags Flags;
    }

    /// <summary>
    /// A CAF file (Core Audio Format): its desc, pakt, kuki, chan and data chunks are read; the
    /// packets are handed out as they are stored.
    /// </summary>
    public class AudioFile : IDisposable
    {
        FileStream stream;
        long dataOffset;       // where the first packet starts
        long[] packetOffsets;  // VBR: offset of each packet in the data
        int[] packetSizes;     // VBR: byte size of each packet
        int[] packetFrames;    // frames of each packet, when the format has no fixed count

        AudioFile()
        {
        }

        public AudioStreamBasicDescription? DataFormat { get; private set; }
        public long DataPacketCount { get; private set; }
        public AudioFilePacketTableInfo? PacketTableInfo { get; private set; }
        public int PacketSizeUpperBound { get; private set; }
        public byte[] MagicCookie { get; private set; }
        public AudioChannelLayout ChannelLayout { get; private set; }

        /// <summary>Opens the file of a file: URL for reading; null if it is missing or not a CAF file.</summary>
        public static AudioFile OpenRead(NSUrl url, AudioFileType fileTypeHint)
        {
            var path = url?.Path;
            if (path == null || !File.Exists(path))
                return null;
            var file = new AudioFile { stream = File.OpenRead(path) };
            try
            {
                if (file.ReadCaf())
                    return file;
            }
            catch (Exception e) when (e is EndOfStreamException || e is ArgumentOutOfRangeException)
            {
                // a truncated chunk: not a readable CAF file
            }
            file.Dispose();
            return null;
        }

        bool ReadCaf()
        {
            var reader = new BinaryReader(stream);
            if (BinaryPrimitives.ReadUInt32BigEndian(reader.ReadBytes(4)) != (uint)AudioFileType.CAF)
                return false;
            reader.ReadBytes(4); // file version, flags
            AudioStreamBasicDescription? format = null;
            long dataSize = -1;
            long validFrames = -1;
            int priming = 0, remainder = 0;
            byte[] packetTable = null;
            long tablePackets = 0;
            while (stream.Position + 12 <= stream.Length)
            {
                uint type = BinaryPrimitives.ReadUInt32BigEndian(reader.ReadBytes(4));
                long size = BinaryPrimitives.ReadInt64BigEndian(reader.ReadBytes(8));
                long start = stream.Position;
                switch (type)
                {
                    case 0x64657363: // 'desc'
                        var desc = reader.ReadBytes(32);
                        format = new AudioStreamBasicDescription
                        {
                            SampleRate = BitConverter.Int64BitsToDouble(BinaryPrimitives.ReadInt64BigEndian(desc)),
                            Format = (AudioFormatType)BinaryPrimitives.ReadUInt32BigEndian(desc.AsSpan(8)),
                            FormatFlags = BinaryPrimitives.ReadUInt32BigEndian(desc.AsSpan(12)),
                            BytesPerPacket = BinaryPrimitives.ReadInt32BigEndian(desc.AsSpan(16)),
                            FramesPerPacket = BinaryPrimitives.ReadInt32BigEndian(desc.AsSpan(20)),
                            ChannelsPerFrame = BinaryPrimitives.ReadInt32BigEndian(desc.AsSpan(24)),
                            BitsPerChannel = BinaryPrimitives.ReadInt32BigEndian(desc.AsSpan(28)),
                        };
                        break;
                    case 0x70616b74: // 'pakt'
                        var pakt = reader.ReadBytes(24);
                        tablePackets = BinaryPrimitives.ReadInt64BigEndian(pakt);
                        validFrames = BinaryPrimitives.ReadInt64BigEndian(pakt.AsSpan(8));
                        priming = BinaryPrimitives.ReadInt32BigEndian(pakt.AsSpan(16));
                        remainder = BinaryPrimitives.ReadInt32BigEndian(pakt.AsSpan(20));
                        packetTable = reader.ReadBytes((int)(size - 24));
                        break;
                    case 0x6b756b69: // 'kuki'
                        MagicCookie = reader.ReadBytes((int)size);
                        break;
                    case 0x6368616e: // 'chan'
                        var chan = reader.ReadBytes(8);
                        ChannelLayout = new AudioChannelLayout(BinaryPrimitives.ReadUInt32BigEndian(chan), BinaryPrimitives.ReadUInt32BigEndian(chan.AsSpan(4)));
                        break;
                    case 0x64617461: // 'data': an edit count, then the packets; size -1 runs to the end
                        dataOffset = start + 4;
                        dataSize = size == -1 ? stream.Length - dataOffset : size - 4;
                        break;
                }
                if (size == -1)
                    break;
                stream.Position = start + size;
            }
            if (format == null || dataSize < 0)
                return false;

            var f = format.Value;
            if (f.Format == AudioFormatType.LinearPCM)
                f.BytesPerFrame = f.BytesPerPacket / Math.Max(f.FramesPerPacket, 1);
            DataFormat = f;

            if (f.BytesPerPacket > 0)
            {
                DataPacketCount = dataSize / f.BytesPerPacket;
                PacketSizeUpperBound = f.BytesPerPacket;
            }
            else
            {
                ReadPacketTable(packetTable ?? new byte[0], tablePackets, f);
                DataPacketCount = tablePackets;
            }
            if (f.FramesPerPacket == 0 && packetFrames == null)
                return false;
            long totalFrames = f.FramesPerPacket > 0 ? DataPacketCount * f.FramesPerPacket : SumFrames();
            PacketTableInfo = new AudioFilePacketTableInfo
            {
                ValidFrames = validFrames >= 0 ? validFrames : totalFrames,
                PrimingFrames = priming,
                RemainderFrames = remainder,
            };
            return true;
        }

        /// <summary>The pakt table: for each packet its byte size (variable-size packets) and its
        /// frame count (variable-frame packets), each as a big-endian base-128 integer.</summary>
        void ReadPacketTable(byte[] table, long count, AudioStreamBasicDescription f)
        {
            packetOffsets = new long[count];
            packetSizes = new int[count];
            if (f.FramesPerPacket == 0)
                packetFrames = new int[count];
            int pos = 0;
            long offset = 0;
            for (long i = 0; i < count; i++)
            {
                packetOffsets[i] = offset;
                packetSizes[i] = (int)ReadVarInt(table, ref pos);
                if (packetFrames != null)
                    packetFrames[i] = (int)ReadVarInt(table, ref pos);
                offset += packetSizes[i];
                PacketSizeUpperBound = Math.Max(PacketSizeUpperBound, packetSizes[i]);
            }
        }

        static long ReadVarInt(byte[] table, ref int pos)
        {
            long value = 0;
            byte b;
            do
            {
                if (pos >= table.Length)
                    throw new EndOfStreamException();
                b = table[pos++];
                value = (value << 7) | (long)(b & 0x7f);
            } while ((b & 0x80) != 0);
            return value;
        }

        long SumFrames()
        {
            long sum = 0;
            foreach (var frames in packetFrames)
                sum += frames;
            return sum;
        }

        /// <summary>
        /// Reads up to nPackets packets from inStartingPacket into buffer, no more than count bytes;
        /// nPackets and count become what was read (0 past the last packet). Gives the descriptions
        /// of the packets read.
        /// </summary>
        public AudioStreamPacketDescription[] ReadPacketData(bool useCache, long inStartingPacket, ref int nPackets, IntPtr buffer, ref int count, out AudioFileError error, AudioStreamPacketDescription[] descriptions)
        {
            if (inStartingPacket < 0)
            {
                error = AudioFileError.InvalidPacketOffset;
                nPackets = 0;
                count = 0;
                return null;
            }
            var f = DataFormat.Value;
            int packets = 0, bytes = 0;
            var read = new List<AudioStreamPacketDescription>();
            for (long p = inStartingPacket; packets < nPackets && p < DataPacketCount; p++, packets++)
            {
                int size = packetSizes != null ? packetSizes[p] : f.BytesPerPacket;
                if (bytes + size > count)
                    break;
                read.Add(new AudioStreamPacketDescription
                {
                    StartOffset = bytes,
                    VariableFramesInPacket = packetFrames != null ? packetFrames[p] : 0,
                    DataByteSize = size,
                });
                bytes += size;
            }
            if (bytes > 0)
            {
                long first = packetOffsets != null ? packetOffsets[inStartingPacket] : inStartingPacket * f.BytesPerPacket;
                var data = new byte[bytes];
                stream.Position = dataOffset + first;
                stream.ReadExactly(data, 0, bytes);
                Marshal.Copy(data, 0, buffer, bytes);
            }
            if (descriptions != null)
                for (int i = 0; i < read.Count && i < descriptions.Length; i++)
                    descriptions[i] = read[i];
            nPackets = packets;
            count = bytes;
            error = AudioFileError.Success;
            return read.ToArray();
        }

        public void Dispose()
        {
            stream?.Dispose();
            stream = null;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct AudioQueueBuffer
    {
        public uint AudioDataBytesCapacity;
        public IntPtr AudioData;
        public uint AudioDataByteSize;
        public IntPtr UserData;
        public uint PacketDescriptionCapacity;
        public IntPtr IntPtrPacketDescriptions;
        public int PacketDescriptionCount;
    }

    public class BufferCompletedEventArgs : EventArgs
    {
        public BufferCompletedEventArgs(IntPtr audioQueueBuffer)
        {
            IntPtrBuffer = audioQueueBuffer;
        }

        public IntPtr IntPtrBuffer { get; }

        public unsafe AudioQueueBuffer* UnsafeBuffer => (AudioQueueBuffer*)IntPtrBuffer;
    }

    /// <summary>
    /// An output queue that renders offline. Enqueued buffers count as the frames their packets
    /// hold (less the trimmed frames); rendering consumes them in order, gives silence in the
    /// offline format, and completes each buffer once all its frames are rendered.
    /// </summary>
    public class OutputAudioQueue : IDisposable
    {
        readonly AudioStreamBasicDescription format;
        readonly Queue<(IntPtr buffer, long frames)> queued = new Queue<(IntPtr, long)>();
        long headRendered;  // frames of the head buffer already rendered
        AudioStreamBasicDescription? renderFormat;
        bool started;

        public OutputAudioQueue(AudioStreamBasicDescription desc, CFRunLoop runLoop, string runMode)
        {
            format = desc;
        }

        public event EventHandler<BufferCompletedEventArgs> BufferCompleted;

        public byte[] MagicCookie { get; set; }

        public AudioChannelLayout ChannelLayout { get; set; }

        public unsafe AudioQueueStatus AllocateBuffer(int bufferSize, out IntPtr audioQueueBuffer)
        {
            audioQueueBuffer = Marshal.AllocHGlobal(sizeof(AudioQueueBuffer));
            var buffer = (AudioQueueBuffer*)audioQueueBuffer;
            *buffer = new AudioQueueBuffer
            {
                AudioDataBytesCapacity = (uint)bufferSize,
                AudioData = Marshal.AllocHGlobal(Math.Max(bufferSize, 1)),
            };
            return AudioQueueStatus.Ok;
        }

        public unsafe void FreeBuffer(IntPtr audioQueueBuffer)
        {
            if (audioQueueBuffer == IntPtr.Zero)
                return;
            Marshal.FreeHGlobal(((AudioQueueBuffer*)audioQueueBuffer)->AudioData);
            Marshal.FreeHGlobal(audioQueueBuffer);
        }

        /// <summary>Queues a buffer of bytes of packets (desc, one per packet, for variable packets).</summary>
        public AudioQueueStatus EnqueueBuffer(IntPtr audioQueueBuffer, int bytes, AudioStreamPacketDescription[] desc, int trimFramesAtStart, int trimFramesAtEnd)
        {
            if (audioQueueBuffer == IntPtr.Zero)
                return AudioQueueStatus.InvalidBuffer;
            long frames;
            if (format.BytesPerPacket > 0)
                frames = (long)bytes / format.BytesPerPacket * Math.Max(format.FramesPerPacket, 1);
            else if (desc != null)
            {
                frames = 0;
                foreach (var d in desc)
                    frames += d.VariableFramesInPacket != 0 ? d.VariableFramesInPacket : format.FramesPerPacket;
            }
            else
                return AudioQueueStatus.BufferEmpty;
            frames = Math.Max(0, frames - trimFramesAtStart - trimFramesAtEnd);
            queued.Enqueue((audioQueueBuffer, frames));
            return AudioQueueStatus.Ok;
        }

        public AudioQueueStatus SetOfflineRenderFormat(AudioStreamBasicDescription desc, AudioChannelLayout layout)
        {
            renderFormat = desc;
            return AudioQueueStatus.Ok;
        }

        public AudioQueueStatus Start()
        {
            started = true;
            return AudioQueueStatus.Ok;
        }

        /// <summary>Everything queued will be rendered; nothing more is waited for.</summary>
        public AudioQueueStatus Flush()
        {
            return AudioQueueStatus.Ok;
        }

        /// <summary>Stops the queue: at once (queued buffers dropped), or once the queued buffers
        /// are rendered.</summary>
        public AudioQueueStatus Stop(bool immediate)
        {
            if (immediate)
            {
                queued.Clear();
                headRendered = 0;
                started = false;
            }
            return AudioQueueStatus.Ok;
        }

        /// <summary>
        /// Renders up to frameCount frames (no more than the buffer holds) into audioQueueBuffer:
        /// silence, for as many frames as the queue has. Buffers rendered to the end complete (and
        /// their handler may enqueue more).
        /// </summary>
        public unsafe AudioQueueStatus RenderOffline(double timeStamp, AudioQueueBuffer* audioQueueBuffer, int frameCount)
        {
            if (renderFormat == null || audioQueueBuffer == null)
                return AudioQueueStatus.InvalidBuffer;
            int bytesPerFrame = Math.Max(renderFormat.Value.BytesPerFrame, 1);
            long wanted = Math.Min(frameCount, audioQueueBuffer->AudioDataBytesCapacity / bytesPerFrame);
            long rendered = 0;
            while (started && rendered < wanted && queued.Count > 0)
            {
                var head = queued.Peek();
                long take = Math.Min(wanted - rendered, head.frames - headRendered);
                rendered += take;
                headRendered += take;
                if (headRendered >= head.frames)
                {
                    queued.Dequeue();
                    headRendered = 0;
                    BufferCompleted?.Invoke(this, new BufferCompletedEventArgs(head.buffer));
                }
            }
            int byteCount = (int)(rendered * bytesPerFrame);
            new Span<byte>((void*)audioQueueBuffer->AudioData, byteCount).Clear();
            audioQueueBuffer->AudioDataByteSize = (uint)byteCount;
            return AudioQueueStatus.Ok;
        }

        public void Dispose()
        {
            queued.Clear();
            started = false;
        }
    }
}
