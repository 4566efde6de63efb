/*
 * Runs a byte array through Ionic zlib compression or decompression and returns the result in a
 * new MemoryStream.
 */
using System.IO;
using Ionic.Zlib;

namespace CalteRia
{
    public static class ZlibData
    {
        public static MemoryStream GetStream(byte[] input, bool isCompress)
        {
            MemoryStream ms = new MemoryStream();
            byte[] data = null;

            if (isCompress)
            {
                data = ZlibStream.CompressBuffer(input);
            }
            else
            {
                data = ZlibStream.UncompressBuffer(input);
            }

            BinaryWriter bw = new BinaryWriter(ms);

            // The position is left at the end, so callers must rewind before reading; the writer
            // is never disposed, so the stream stays open.
            bw.Write(data);

            return ms;
        }

    }
}
