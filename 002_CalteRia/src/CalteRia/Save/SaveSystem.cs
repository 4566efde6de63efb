/*
 * Writes and reads save files in the user's personal folder, and mirrors saves flagged for the
 * cloud through the cloud service calls. Save walks the registered saves and serializes each one
 * with a pending request as binary or JSON. It then replaces the file on disk and uploads the same
 * bytes. Load chooses between the local file and the cloud copy for each save awaiting a load,
 * feeds the bytes to the save's Read or to the JSON deserializer, and reports completion through
 * DoneLoading.
 */
using System;
using System.IO;
using CalteRia.System;
using CalteRia.System.Serializer;
using CalteRia.Data;


namespace CalteRia.Save {

	public class SaveSystem : SaveSystemBase {
		private const string SAVESYSTEM_PATH = "/{0}";
		public static bool ForceNextCloudSave = false;
		
		private bool ZalrilixSave {
			get {
				return false;
			}
		}

		public static string SavedGamePath( SaveBase save) {
			string filename = save.Filename;
			// With the format "/{0}", a save named "P1.sav" resolves to the personal folder
			// followed by "/P1.sav", so every save sits directly in that folder.
			string fullPathWithFilename = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + string.Format(SAVESYSTEM_PATH, filename);
			Console.WriteLine("SavedGamePath " + fullPathWithFilename);
			return fullPathWithFilename;

		}

		protected override void Save() {
			Console.WriteLine("Save");
			base.Save();
			foreach(SaveBase save in _saves) {
				// Saves that have no request, or are disabled, are skipped and their flags are
				// left as they are.
				if(save.RequestSave == false || save.SaveDisabled == true) {
					continue;
				}
				byte[] bytes = null;
				if( save.WriteType == SaveWriteType.Binary) {
					using(MemoryStream memoryStream = new MemoryStream()) {
						using(BinaryWriter writer = new BinaryWriter(memoryStream)) {
							save.Write(writer);
							bytes = memoryStream.ToArray();
						}
					}
				}
				else if( save.WriteType == SaveWriteType.Json) {
					using(MemoryStream memoryStream = new MemoryStream()) {
						JsonSerializerHelper.Serialize( save, memoryStream);
						bytes = memoryStream.ToArray();
					}
				}

                string path = SavedGamePath(save);
                Console.WriteLine("Savepath: {0}", path);

				//Creates folder/file if they don't already exist.
				if(File.Exists(path)) {
					File.Delete(path);
				}
				else {
					string folder = Path.GetDirectoryName(path);
					if(folder.Length > 0) {
						Directory.CreateDirectory(folder);
					}
				}

				File.WriteAllBytes(path, bytes);


				if(save.CloudSave) {
					PlayerSave playerSave = save as PlayerSave;
					// Saves that are not PlayerSave instances are uploaded under player index 0.
					int playerIndex = 0;
					if(playerSave != null)
						playerIndex = (int)playerSave.PlayerIndex;

					iOSServices.SaveCloudFile(bytes, Path.GetFileNameWithoutExtension(path), playerIndex, ForceNextCloudSave);
					// The force flag applies to a single upload and is cleared after it.
					if(ForceNextCloudSave)
						ForceNextCloudSave = false;
				}
				save.RequestSave = false;
			}
		}

		protected override void Load() {
			base.Load();
			Console.WriteLine("Load");

			for(int i = 0; i < _saves.Count; i++) {
				Console.WriteLine("Load save {0} {1}", i, _saves[i].Filename);
				SaveBase save = _saves[i];
				if(save.RequestLoad == false || save.NetworkSave == true) {
					continue;
				}
				//--- Check if this is a player save.
				PlayerSave ps = save as PlayerSave;
				if(ps != null) {
					CurrentLoadingPlayerIndex = (int)ps.PlayerIndex;
				}
				bool wasLoaded = false;
				bool fileExists;
				string path = SavedGamePath(save);
				long date = -1;
				byte[] cloudSaveData = null;
				if(save.CloudSave) {
					// This first cloud query only decides whether any copy exists; the data is
					// fetched again below.
					iOSServices.GetCloudFileData(out cloudSaveData, out date, Path.GetFileNameWithoutExtension(path));
					fileExists = cloudSaveData != null || File.Exists(path);
				}
				else {
					path = SavedGamePath(save);
					fileExists = File.Exists(path);
				}

				Console.WriteLine("FileExists: " + fileExists);
				if(fileExists) {
					byte[] bytes = null;
					if(save.CloudSave) {
						long playerDate = -1;
						fileExists = File.Exists(path);
						if(fileExists) {
							try {
								bytes = File.ReadAllBytes(path);
								if(bytes != null && ps != null)
									playerDate = iOSServices.GetProgressLevelForCloudResolution(bytes, ps.PlayerIndex);
							}
							catch(Exception e) {
								Console.WriteLine("Error loading saved game " + e.Message + " " + e.StackTrace);
							}
						}
						iOSServices.GetCloudFileData(out cloudSaveData, out date, Path.GetFileNameWithoutExtension(path));
						// The cloud copy wins when its date is at least the progress value read
						// from the local file. For example, local 5 and cloud 7 loads the cloud
						// copy, while cloud 4 keeps the local bytes. playerDate stays -1 without a
						// local file or a PlayerSave, so any cloud data then wins.
						if(cloudSaveData != null && date >= playerDate) {
							bytes = cloudSaveData;
							Console.WriteLine("Found the cloudsave, time to load it");
						}
					}
					else {
						try {
								path = SavedGamePath(save);
								bytes = File.ReadAllBytes(path);
						}
						catch(Exception e) {
							Console.WriteLine("Error loading saved game " + e.Message + " " + e.StackTrace);
						}
					}
					if(bytes != null) {
						if( save.WriteType == SaveWriteType.Binary) {
							using(MemoryStream memoryStream = new MemoryStream(bytes)) {
								using(BinaryReader reader = new BinaryReader(memoryStream)) {
									wasLoaded = save.Read(reader, 0);
								}
							}
						}
						else if( save.WriteType == SaveWriteType.Json) {
							object loadedSave = null;
							using(MemoryStream memoryStream = new MemoryStream(bytes)) {
								JsonSerializerHelper.Deserialize( out loadedSave, memoryStream, false);
							}

							if(loadedSave != null) {
								// A JSON save becomes a new object that replaces the registered
								// instance in _saves. Code still holding the old instance will not
								// see the loaded data.
								save = (SaveBase)loadedSave;
								save.Used = true;
								wasLoaded = true;
								_saves[i] = save;
							}
						}
					}
				}
				// Loaded is false when the file is missing, unreadable or rejected by Read.
				// DoneLoading and the clearing of the request still run, so a failed load still
				// finishes.
				save.Loaded = wasLoaded;
				save.DoneLoading();
				save.RequestLoad = false;

				if(ps != null) {
					// Reset so saves loaded afterwards are not tied to this player.
					CurrentLoadingPlayerIndex = -1;
				}
			}
		}


		protected override void DeleteSave(SaveBase save) {
			base.DeleteSave(save);
			save.Reset();
			save.Loaded = false;
			// The cloud copy is removed by its extension-free name, and the local file by its full
			// path.
			if(save.CloudSave) {
				iOSServices.DeleteCloudFile(save.FilenameNoExtension);
			}
			string path = SavedGamePath(save);
			if(File.Exists(path)) {
				File.Delete(path);
			}
		}
	}
}
