/*
 * Stores every UGC blob in one local binary save file that is never cloud-saved. The blob list is
 * static, so all instances share it, and reading replaces it for all of them. Once loading
 * finishes, the UGC manager is told to import the save.
 */
using Epic.OnlineServices.UserGeneratedContent;

using CalteRia.Context;
using CalteRia.Save;
using CalteRia.System.UGC;


using System.Collections.Generic;


namespace CalteRia
{
    public class UGCSave : SaveBase
    {
        /// <summary>
        /// Static, so each UGCSave instance reads and writes this same list through UGCBlobs.
        /// </summary>
        public static List<UGCBlob> AllUGCBlobs { get; set; } = new List<UGCBlob>();

        public int Version { get; set; } = CURRENT_VERSION;
        public List<UGCBlob> UGCBlobs { get { return AllUGCBlobs; } set { AllUGCBlobs = value; } }

        private const int CURRENT_VERSION = 1;

        public UGCSave()
        {
        }

        public override bool CloudSave
        {
            get
            {
                return false;
            }
        }

        public override SaveWriteType WriteType
        {
            get
            {
                return SaveWriteType.Binary;
            }
        }

        public override string Filename
        {
            get
            {
                return "UGCSave.dat";
            }
        }

        public override void Reset()
        {
            base.Reset();
            RequestLoad = true;
        }

        /// <summary>
        /// After the base data, the layout is an Int32 version, an Int32 blob count, and then each
        /// blob as an Int32 length followed by its bytes. The version stored in the file replaces
        /// the version passed in.
        /// </summary>
        public override bool Read(global::System.IO.BinaryReader reader, int version)
        {
            bool success = base.Read(reader, version);
            if (!success)
            {
                return false;
            }

            int count;
            byte[] data;

            version = reader.ReadInt32();

            // Clears the shared list before reading, so blobs added through any instance are
            // replaced by the file's contents.
            UGCBlobs.Clear();
            count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                int len = reader.ReadInt32();
                data = reader.ReadBytes(len);
                UGCBlobs.Add(new UGCBlob(data));
            }

            return true;
        }

        /// <summary>
        /// Writes the layout that Read expects, always stamping the current version.
        /// </summary>
        public override void Write(global::System.IO.BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(CURRENT_VERSION);
            
            writer.Write(UGCBlobs.Count);
            foreach (UGCBlob blob in UGCBlobs)
            {
                writer.Write(blob.Data.Length);
                writer.Write(blob.Data);
            }
        }

        public override void DoneLoading()
        {
            base.DoneLoading();
            
            // The import runs only after the base class has finished loading, and Version is then
            // set to the current format.
            UGCManager.Singleton.ImportUGCSave();
            Version = CURRENT_VERSION;
        }
    }
}
