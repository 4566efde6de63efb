using global::System.IO;
using global::System.Text;

namespace CalteRia.System.Networking
{
    /// <summary>
    /// The writer of network packets and game syncs; the packet code checks it gets this class.
    /// Strings are UTF-8, as ParisBinaryReader reads them.
    /// </summary>
    public class ParisBinaryWriter : BinaryWriter
    {
        public ParisBinaryWriter(Stream output)
            : base(output, Encoding.UTF8)
        {
        }
    }
}
