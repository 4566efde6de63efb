/*
 * Holds the per-save state that the save system polls. This covers request flags for save, load,
 * merge and delete, result flags such as Loaded and Corrupt, and the owning player index.
 * Subclasses override Read, Write and the packet methods to add their own data, calling the base
 * versions first. The backing fields are volatile because worker threads in the save system read
 * and clear them while the game thread sets them.
 */
using System;
using System.IO;
using System.Xml.Serialization;

using CalteRia.System;
using CalteRia.Messaging;


namespace CalteRia.Save {
	[Serializable]
	public class SaveBase {
		[XmlIgnore]
		public bool Ready {
			// True only when no save, load, merge or delete request is pending.
			get => !RequestLoad && !RequestSave && !RequestMerge && !RequestDelete;
        }

		[XmlIgnore]
		public bool Corrupt {
			get {
				return _corrupt;
			}
			set {
				_corrupt = value;
			}
		}

		// Whether or not some player owns this save ( aka is in control of it )
		[XmlIgnore]
		public bool HasOwner {
			get {
				// int.MaxValue marks a save with no owning player, and PlayerIndex starts at that
				// value.
				return PlayerIndex != int.MaxValue;
			}
		}

		[XmlIgnore]
		public virtual bool Used {
			get {
				return _used;
			}
			set {
				_used = value;
			}
		}

		[XmlIgnore]
		public bool RequestDelete {
			get {
				return _requestDelete;
			}
			set {
				_requestDelete = value;
			}
		}

		[XmlIgnore]
		public bool RequestSave {
			get {
				return _requestSave;
			}
			set {
				// While saving is disabled, a request to save is dropped and the flag keeps its
				// old value.
				if(!SaveDisabled) {
					_requestSave = value;
				}
			}
		}

		[XmlIgnore]
		public virtual bool RequestLoad {
			get {
				return _requestLoad;
			}
			set {
				_requestLoad = value;
			}
		}
		[XmlIgnore]
		public virtual bool RequestMerge {
			get {
				return _requestMerge;
			}
			set {
				_requestMerge = value;
			}
		}

		[XmlIgnore]
		public bool Loaded {
			get {
				return _loaded;
			}
			set {
				_loaded = value;
			}
		}

		[XmlIgnore]
		public bool Merged {
			get {
				return _isMerged;
			}
			set {
				_isMerged = value;
			}
		}

		[XmlIgnore]
		public virtual string Filename {
			get => _filename;
		}

		[XmlIgnore]
		public string FilenameNoExtension {
			get {
				return Path.GetFileNameWithoutExtension(Filename);
			}
		}			

		[XmlIgnore]
		public virtual bool CloudSave {
			get => true;
		}

		[XmlIgnore]
		public virtual bool SaveDisabled {
			get {
				// A network save always reports disabled, whatever its own flag or the master
				// switch say.
				if(_networkSave)
					return true;
				return _saveDisabled || SaveSystemBase.Singleton.MasterSaveDisabled;
			}
			set {
				_saveDisabled = value;
			}
		}

		[XmlIgnore]
		public bool NetworkSave {
			get {
				return _networkSave;
			}
			set {
				_networkSave = value;
			}
		}

		[XmlIgnore]
		public bool SaveUpdated {
			get {
				return _saveUpdated;
			}
			set {
				_saveUpdated = value;
			}
		}

		[XmlIgnore]
		public int PlayerIndex {
			get;
			protected set;
		} = int.MaxValue;
		
		[XmlIgnore]
		public bool IsLocal 
		{
			get;
			set;
		} = true;

		[XmlIgnore]
		public virtual SaveWriteType WriteType {
			get => SaveWriteType.Binary;
		}

		protected volatile bool _loaded = false;

		private volatile bool _saveDisabled = false;
		private volatile bool _requestSave = false;
		private volatile bool _requestLoad = false;
		private volatile bool _requestMerge = false;
		private volatile bool _saveUpdated = false;
		private volatile bool _networkSave = false;
		private volatile bool _corrupt = false;
		private volatile bool _requestDelete = false;
		private volatile bool _used = false;
		protected volatile bool _isMerged = false;

		private string _filename = "";

		public virtual void Reset() {
			_saveUpdated = false;
		}

		public virtual void Write(BinaryWriter writer) {
		}

		public virtual bool Read(BinaryReader reader, int version) {
			// Read clears Loaded, and SaveSystem sets Loaded from the return value once reading
			// ends.
			_loaded = false;
			return true;
		}

		public virtual void Merge(BinaryReader reader) {
		}


		public virtual void DoneLoading() {
			MessageSystem.Singleton.SendMessage(null, (int)MessageType.SaveLoaded, null, false, false);
		}

		public virtual void WritePacket(BinaryWriter writer, PlayerInfo playerInfo) {
		}

		public virtual void ReadPacket(BinaryReader reader) {
			// Receiving a packet counts as a finished load: the pending load request is cancelled
			// and the data is marked loaded and updated.
			_requestLoad = false;
			_loaded = true;
			_saveUpdated = true;
		}
	}
}
