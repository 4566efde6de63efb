using global::System.IO;
using global::System.Text;

namespace CalteRia.System.Networking
{
    /// <summary>
    /// The reader of network packets and game syncs; the packet code checks it gets this class.
    /// </summary>
    public class ParisBinaryReader : BinaryReader
    {
        public ParisBinaryReader(Stream input)
            : base(input, Encoding.UTF8)
        {
        }
    }
}
