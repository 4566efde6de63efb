/*
 * In-memory DLC archive: a table of entries keyed by path, each giving size, offset, a compressed
 * flag and a file type, plus one blob holding all file bytes. DLCPackReadWriter reads it as a date
 * string, an entry count, the entries, then a blob whose length is the sum of the entry sizes.
 * Write emits the same layout after the base class's output. GetFileData copies one entry's bytes
 * out of the blob and wraps them in a Deflate decompressor when the entry is compressed.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Ionic.Zlib;
using CalteRia.Controller;

namespace CalteRia.System.DLC
{
	public class DLCFileInfo
	{
		private FileType ftype;
		private int fsize = 0;
		private int foffset = 0;
		private bool comp = false;

		public DLCFileInfo(int filesize, int fileoffset, bool compressed, FileType filetype)
		{
			fsize = filesize;
			foffset = fileoffset;
			ftype = filetype;
			comp = compressed;
		}

		public int Filesize { get { return fsize; } }
		public int FileOffset { get { return foffset; } }
		public bool Compressed { get { return comp; } }
		public FileType Filetype { get { return ftype; } }
	}


	public class DLCPack
	{
		public string Date = "";
		public Dictionary<string, DLCFileInfo> Files = new Dictionary<string, DLCFileInfo>();
		public MemoryStream FileData = null;

		public bool FileExists(string path)
		{
			return Files.ContainsKey(path);
		}

		public Stream GetFileData(string path)
		{
			// The blob's position is saved and restored, so reading one file leaves the shared
			// stream where it was. Files[path] throws for an unknown path, so check FileExists
			// first.
			long position = FileData.Position;
			DLCFileInfo info = Files[path];
			byte[] buffer = new byte[info.Filesize];

			FileData.Position = info.FileOffset;
			FileData.Read(buffer, 0, info.Filesize);
			FileData.Position = position;

			// Each call returns a fresh stream over its own copy of the bytes; the caller owns it.
			Stream stream = new MemoryStream(buffer);

			if (info.Compressed)
				return new DeflateStream(stream, CompressionMode.Decompress);

			return stream;
		}
	}



	public class DLCPackReadWriter : BinaryReadWriter
	{
		public override string LinkedClass()
		{
			return typeof(DLCPack).FullName;
		}

		public override void Read(BinaryReader reader, ref object obj)
		{
			DLCPack pack = new DLCPack();
			pack.Date = reader.ReadString();

			int numFiles = reader.ReadInt32();
			int totalFileLength = 0;
			for (int i = 0; i < numFiles; i++)
			{
				String path = reader.ReadString();
				int filesize = reader.ReadInt32();
				int fileoffset = reader.ReadInt32();
				bool compress = reader.ReadBoolean();
				FileType ftype = (FileType)reader.ReadByte();
				totalFileLength += filesize;

				pack.Files.Add(path, new DLCFileInfo(filesize, fileoffset, compress, ftype));
			}

			// The blob length is the total of all entry sizes, so offsets are positions inside
			// this blob starting at zero. Example: entries of 10 and 20 bytes make the reader take
			// 30 bytes.
			byte[] filebytes = reader.ReadBytes(totalFileLength);
			pack.FileData = new MemoryStream(filebytes);

			obj = pack;
		}

		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);
			DLCPack fpack = (DLCPack)obj;

			writer.Write(fpack.Date);
			writer.Write(fpack.Files.Count);
			foreach (KeyValuePair<String, DLCFileInfo> file in fpack.Files)
			{
				writer.Write(file.Key);
				writer.Write(file.Value.Filesize);
				writer.Write(file.Value.FileOffset);
				writer.Write(file.Value.Compressed);
				writer.Write((byte)file.Value.Filetype);
			}
			writer.Write(fpack.FileData.ToArray());
		}
	}
}
