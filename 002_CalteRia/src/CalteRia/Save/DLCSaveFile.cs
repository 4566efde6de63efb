/*
 * Keeps one downloadable content pack as a local save whose data, after the base header, is the
 * serialized pack itself. Read removes the previously loaded pack from the content manager and
 * loads the new one from every byte left in the stream. Write emits the base data followed by the
 * pack.
 */
using System.IO;
using Microsoft.Xna.Framework;

using CalteRia.Data;
using CalteRia.System.Serializer;
using CalteRia.Context;
using CalteRia.System.DLC;

using Paris.System.Input;


namespace CalteRia.Save {
	//------------------------------------
	public class DLCSaveFile : SaveBase {
		string dlcName = "";
		string dlcWebPath = "";
		private const string UPDATE_NAME = "Update.nfo";
		private const string DLC_FILENAME = "iOS.zpbn";
		DLCPack dlc = null;
		//------------------------------------
		public DLCSaveFile(string packName, string webPath) {
			dlcName = packName;
			dlcWebPath = webPath;
		}
		//------------------------------------
		public override string Filename {
			get {
				// For a pack named "Extra" the file is "Extra.dlc", which SaveSystem places in the
				// personal folder.
				return dlcName + ".dlc";
			}
		}
		//------------------------------------
		public override bool CloudSave {
			get {
				// SaveSystem skips the cloud upload and the cloud lookup for this save.
				return false;
			}
		}
		//------------------------------------
		public override bool Read(BinaryReader reader, int version) {
			var check = base.Read(reader, version);
			if(dlc != null)
				ParisContentManager.RemoveDLCPack(dlc);
			// Length minus Position is the count of unread bytes, so the whole remainder becomes
			// the pack.
			MemoryStream memory = new MemoryStream(reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position)));
			dlc = (DLCPack)BinaryContentManager.Singleton.Load(memory);
			return true;
		}
		//------------------------------------
		public override void Write(BinaryWriter i_writer) {

			base.Write(i_writer);
			BinaryContentManager.Singleton.Save(i_writer, dlc, typeof(DLCPackReadWriter));
		}
		//------------------------------------
		public override void DoneLoading() {
			base.DoneLoading();
		}
	}
}
