/*
 * Wraps the raw bytes of one serialized UGC item.
 */
namespace CalteRia
{
    public class UGCBlob
    {
        public UGCBlob(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }
    }
}
