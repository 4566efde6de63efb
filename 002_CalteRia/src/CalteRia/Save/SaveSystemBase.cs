/*
 * Coordinates every registered save. Game code sets request flags on SaveBase objects, and Tick
 * starts at most one save, load or delete pass at a time. Each pass runs on a background thread or
 * inline, depending on ContextManager.ThreadedSaveSystem. The Save, Load and Delete methods here
 * only tag the worker thread and are extended by SaveSystem for the file work. Uninit and
 * BlockUntilPendingLoadComplete join the worker threads so pending work finishes synchronously.
 * Singleton creates a SaveSystem on first access if no instance exists yet.
 */
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.System;

namespace CalteRia.Save 
{
    public class SaveSystemBase
    {
		private static SaveSystemBase _singleton;
		
		private Thread _saveThread;
		private Thread _loadThread;
		private Thread _deleteThread;

		private string _gameName = "";
		private string _companyName = "";

		private object _threadLock = new object();

		protected List<SaveBase> _saves = new List<SaveBase>();
		
		public bool RequestReloadAfterLoad = false;
		
		public bool MasterSaveDisabled {
			get;
			set;
		} = false;

		public int CurrentLoadingPlayerIndex {
			get;
			protected set;
		} = -1;	// allows us to pass a PlayerIndex to the save, so that it can set itself accordingly and not get set later and ... confusing and be different from everyone elses' 

		public SaveSystemBase() {
			// Each constructed instance replaces the singleton, so the last one built is the one
			// Singleton returns.
			_singleton = this;
		}

		public static SaveSystemBase Singleton {
			get {
				if(_singleton == null)
				{
					_singleton = new SaveSystem();
				}
				return _singleton;
			}

		}
		public virtual bool Ready {
			get {
				foreach(SaveBase save in _saves) {
					// A network save waiting to load does not hold Ready back. This matches Tick,
					// which never starts a load for it.
					if(save.RequestSave || (save.RequestLoad && save.NetworkSave == false) || save.RequestDelete) {
						return false;
					}
				}
				return !Saving && !Loading && !Deleting;
			}
		}

		public object ThreadLock {
			get => _threadLock;
		}

		public bool Saving {
			get => _saveThread != null && _saveThread.IsAlive;
		}

		public bool Loading {
			get => _loadThread != null && _loadThread.IsAlive;
		}

		public bool Deleting {
			get => _deleteThread != null && _deleteThread.IsAlive;
		}

		public bool Disabled { get; set; }

		protected virtual bool CanSave {
			get => true;
		}

		protected virtual bool CanLoad {
			get => true;
		}

		protected string GameName {
			get => _gameName;
		}

		protected string CompanyName {
			get => _companyName;
		}

		public virtual bool SignedIn {
			get {
				return true;
			}
			set {
			}
		}

		public List<SaveBase> Saves {
			get {
				return _saves;
			}
		}

		public List<SaveBase> PlayerSaves {
			get {
				// FindAll builds a new list on each access.
				return _saves.FindAll (x => x is PlayerSave);
			}
		}

		public SaveBase AddSave(SaveBase save) {
			for(int i = 0; i < _saves.Count; i++) {
				// Reference comparison keeps the same object from being registered twice; the
				// existing instance is returned instead.
				if(_saves[i] == save) {
					return save;
				}
			}

			_saves.Add(save);
			return save;
		}

		public void RemoveSave(SaveBase save) {
			// Deletion is deferred until Tick picks up the flag, and the save stays in _saves
			// after the delete pass.
			save.RequestDelete = true;
		}

		public virtual bool HasStorage(PlayerIndex playerIndex) {
			return true;
		}

		public bool LoadedSave(PlayerIndex playerIndex) {
			// Looks up _saves by list position, not by each save's PlayerIndex.
			return _saves[(int)playerIndex].Loaded;
		}

		public virtual void Init(string companyName, string gameName) {
			_companyName = companyName;
			_gameName = gameName;
		}

		public virtual void Reset() {
			foreach(SaveBase save in _saves) {
				save.Reset();
			}
		}

		public virtual void Uninit() {
			if(_loadThread != null && _loadThread.IsAlive) {
				_loadThread.Join();
			}
			if(_saveThread != null && _saveThread.IsAlive) {
				_saveThread.Join();
			}
			if(_deleteThread != null && _deleteThread.IsAlive) {
				_deleteThread.Join();
			}

			if(Disabled == false) {
				// The first pending save found triggers a pass that writes every pending save, and
				// the join waits for it. Later iterations usually find nothing left to write.
				for(int i = _saves.Count - 1; i >= 0; i--) {
					SaveBase save = _saves[i];
					if(ContextManager.Singleton.Loading == false && save.RequestSave == true && save.SaveDisabled == false) {
						DoSave();
						if(_saveThread != null) {
							_saveThread.Join();
						}
					}
				}
			}
		}

		public List<T> GetSavesOfType<T>(bool usedOnly = true)
		{
			List<T> saves = new List<T>();
			for(int i = 0; i < _saves.Count; i++) {
				if((usedOnly == false || _saves[i].Used == true) && typeof(T).IsAssignableFrom(_saves[i].GetType()))
					saves.Add((T)(object)_saves[i]);
			}
			return saves;
		}

		public T GetSaveOfType<T>(int index, int slot = 0)
		{
			int foundCount = 0;
			for(int i = 0; i < _saves.Count; i++) {
				// An index of int.MaxValue selects unowned saves, since owned saves are skipped.
				// Any other index matches only saves with that PlayerIndex. slot picks the nth
				// match of type T, so slot 1 returns the second match.
				if((index == int.MaxValue && _saves[i].HasOwner == true) || index != _saves[i].PlayerIndex)
					continue;
				if(typeof(T).IsAssignableFrom(_saves[i].GetType()))
				{
					if(foundCount == slot)
						return (T)(object)_saves[i];
					foundCount++;
				}
			}
			// Gives null for reference types when nothing matches.
			return default(T);
		}

		public void BlockUntilPendingLoadComplete() {
			for(int i = _saves.Count - 1; i >= 0; i--) {
				SaveBase save = _saves[i];
				if(Disabled == false && save.RequestLoad == true && save.NetworkSave == false) {
					// Any running load is joined first, then a fresh load pass runs and is joined
					// too. On return the pending loads have been read.
					if(_loadThread != null) {
						_loadThread.Join();
					}
					DoLoad();
					if(_loadThread != null) {
						_loadThread.Join();
					}
				}
			}
		}

		public virtual void Tick(float deltaTime) {
			// A finished thread is cleared first. New work starts only on a later tick with no
			// load, save or delete thread held.
			if(_loadThread != null) {
				if(!_loadThread.IsAlive) {
					_loadThread = null;
				}
			}
			else if(_saveThread != null) {
				if(!_saveThread.IsAlive) {
					_saveThread = null;
				}
			}
			else if(_deleteThread != null) {
				if(!_deleteThread.IsAlive) {
					_deleteThread = null;
				}
			}
			else {
				// Saves are checked in list order, and only the first save with a request decides
				// which pass starts. On that save a pending write beats a load or delete. While
				// the context is loading, writes wait but loads and deletes can still start.
				if(Disabled == false) {
					foreach(SaveBase save in _saves) {
						if(ContextManager.Singleton.Loading == false && save.RequestSave == true && save.SaveDisabled == false) {
							DoSave();
							return;
						}
						else if(save.RequestLoad == true && save.NetworkSave == false) {
							DoLoad();
							return;
						}
						else if(save.RequestDelete == true) {
							DoDelete();
							return;
						}
					}
				}
			}
		}


		private void DoSave() {
			if(Disabled == false) {
				if(CanSave == true) {

					if(ContextManager.ThreadedSaveSystem) {
						// A background thread does not keep the process alive, so Uninit joins it
						// explicitly.
						_saveThread = new Thread(Save){Name = "Save", IsBackground = true};	// means it's done when the others are done
						_saveThread.Start();
					}
					else {
						Save();
					}
				}
			}
		}

		public virtual void RequestSave(global::System.Type saveType)
		{
			foreach(SaveBase save in _saves) {
				if(saveType.IsAssignableFrom(save.GetType()))
					save.RequestSave = save.Used;
			}
		}

		private void DoLoad() {
			if(Disabled == false) {
				if(CanLoad == true) {
					if(ContextManager.ThreadedSaveSystem) {
						_loadThread = new Thread(Load){Name = "Load", IsBackground = true};		// means it's done when the others are done
						_loadThread.Start();
					}
					else {
						Load();
					}
				}
			}
		}

		private void DoDelete() {
			if(Disabled == false) {
				if(ContextManager.ThreadedSaveSystem) {
					_deleteThread = new Thread(Delete){Name = "DeleteThread", IsBackground = true};	// means it's done when the others are done
					_deleteThread.Start();
				}
				else {
					Delete();
				}
			}
		}

		public virtual void RequestLoad() {
			foreach(SaveBase save in _saves) {
				// Every save is flagged, including network saves, which Tick and Load then skip.
				save.RequestLoad = true;
			}
		}
		protected virtual void Save() {
			if(ContextManager.ThreadedSaveSystem) {
				Microsoft.Xna.Framework.Threading.SetThreadType(Microsoft.Xna.Framework.Threading.Type.Savegame);
			}
		}

		protected virtual void Load() {
			if(ContextManager.ThreadedSaveSystem) {
				Microsoft.Xna.Framework.Threading.SetThreadType(Microsoft.Xna.Framework.Threading.Type.Savegame);
			}
		}

		protected virtual void Delete() {
			if(ContextManager.ThreadedSaveSystem) {
				Microsoft.Xna.Framework.Threading.SetThreadType(Microsoft.Xna.Framework.Threading.Type.Savegame);
			}

			for(int i = _saves.Count - 1; i >= 0; i--) {
				// A save with a pending write is not deleted in this pass, and its delete flag
				// stays set for a later Tick.
				if(_saves[i].RequestDelete == true && _saves[i].RequestSave == false) {
					DeleteSave(_saves[i]);
				}
			}
		}

		protected virtual void DeleteSave(SaveBase save) {
			save.RequestDelete = false;
			save.Loaded = false;
			save.Reset();
		}

		public virtual bool EveryoneCanSave() {
			foreach(SaveBase save in _saves) {
				if(save.SaveDisabled) {
					return false;
				}
			}
			return true;
		}

		public virtual void DeleteCrossSave(SaveBase save) { }

		// called to reset all the saves when loading prais. clears out the old players and news saves and then readds them. clearing out the player will send a message that the save is done.
		// that message may start resyncing (ie. sync savegame in a network match) then we readd the player with updated icon and it happens again. on a controller switch
		public void ResetSavesToDefault() {
			// Clearing and re-registering happen under ThreadLock, so code that takes the same
			// lock never sees a half-built list.
			lock (_threadLock)
			{
				_saves.Clear();
				CalteRia.Instance.InitSaves();
				PlayerManager.Singleton.InitSaves();
			}
		}

		public void OnAllCloudFilesReady()
		{
		}
	}
}
