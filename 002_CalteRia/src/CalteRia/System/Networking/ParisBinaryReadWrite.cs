namespace CalteRia.System.Networking
{
    /// <summary>
    /// Settings shared by ParisBinaryReader and ParisBinaryWriter.
    /// </summary>
    public static class ParisBinaryReadWrite
    {
        /// <summary>
        /// When set, the packet manager dumps the bytes of every packet it submits or reads.
        /// </summary>
        public static bool LogMode { get; set; } = false;
    }
}
