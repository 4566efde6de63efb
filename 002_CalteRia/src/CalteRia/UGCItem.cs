/*
 * Represents one piece of user-generated content (title, description, tags and in-memory files)
 * and moves it between a web service, the local save and disk. Submit and Download only start
 * work: they set flags and launch asynchronous requests. Tick must then be called repeatedly to
 * finish downloads, drop stale flags when the platform is unavailable, and run the local save
 * queued behind a platform submit. The create and update callbacks either record the numeric web
 * ID and web state, or mark the local save to fork into an offline copy. ExportBlob and ImportBlob
 * convert the item to and from the versioned binary blob kept in the local save.
 */
using Epic.OnlineServices;
using Epic.OnlineServices.TitleStorage;
using Epic.OnlineServices.UserGeneratedContent;

using Newtonsoft.Json;

using CalteRia.Context;
using CalteRia.Messaging;
using CalteRia.Save;
using CalteRia.System;
using CalteRia.System.Helper;
using CalteRia.System.UGC;


using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;



namespace CalteRia
{
    public class UGCItem
    {
        public enum Visibility : int
        {
            Public = 0,
            Friends = 1,
            Private = 2
        }

        /// <summary>
        /// Ready only means no download is in progress, so a failed or never-started download still
        /// reports Ready.
        /// </summary>
        public bool Ready { get { return !Downloading; } }
        /// <summary>
        /// Stays true from Submit until the web request has returned, the queued local save has
        /// started, and the save system has stopped saving.
        /// </summary>
        public bool Submitting { get { return SubmittingToPlatform || SubmitLocalWhenDonePlatform || SubmittingToLocalSave; } }

        public class UGCFileInfo
        {
            public string Filename = "";
            /// <summary>
            /// A null File means the bytes are not held in memory: ExportBlob skips such entries
            /// and LoadContent cannot find them.
            /// </summary>
            public byte[] File = null;

            public UGCFileInfo(string filename, byte[] fileData = null)
            {
                Filename = filename;
                File = fileData;
            }
        }

        /// <summary>
        /// Numeric web item ID, where 0 means none has been assigned. PlatformSpecificID reads and
        /// writes it as a string.
        /// </summary>
        private int _itemID = 0;
        public bool Owner { get; protected set; } = false;
        /// <summary>
        /// Offline items get a GUID from the manager on first access and keep it from then on;
        /// other items expose the numeric web ID. The setter is ignored while offline, so
        /// ImportBlob must restore the web state before the ID.
        /// </summary>
        public string ID
        {
            get
            {
                if (_ugcWebState == UGCWebState.Offline)
                {
                    if (_offlineGuid == global::System.Guid.Empty)
                    {
                        _offlineGuid = UGCManager.Singleton.GetUniqueID(this);
                    }
                    return _offlineGuid.ToString();
                }
                else
                {
                    return PlatformSpecificID;
                }
            }
            set
            {
                if (_ugcWebState != UGCWebState.Offline)
                    PlatformSpecificID = value;
            }
        }
        public UGCWebState WebState
        {
            get
            {
                return _ugcWebState;
            }
        }
        public bool Downloading { get; protected set; } = false;
        public bool LastDownloadFailed { get; protected set; } = false;
        /// <summary>
        /// When set, the next SubmitLocal turns the item into a new offline item (web state
        /// Offline, numeric ID cleared) before saving it.
        /// </summary>
        public bool ShouldForkLocalSubmit { get; protected set; } = false;

        public bool Valid { get; protected set; } = false;

        /// <summary>
        /// Listing data kept from construction. DownloadPlatform uses it instead of the ID when
        /// present, and it is cleared after a successful create, update or delete.
        /// </summary>
        private UGCWebAPI.FetchItemsResultItem _cachedItem = null;
        public string InstallPath { get; protected set; } = "";
        public string Title { get; set; } = "";
        public string Description { get; set; } = "";
        public bool Unlisted { get; set; } = false;
        public bool SubmittingToPlatform { get; private set; } = false;
        public bool SubmittingToLocalSave { get; private set; } = false;
        public bool SubmitLocalWhenDonePlatform { get; private set; } = false;
        public bool ShouldAddItem { get; set; } = false;
        public List<string> Tags { get; private set; } = new List<string>();
        public List<UGCFileInfo> Files { get; private set; } = new List<UGCFileInfo>();

        private string _changeLogs = "";
        private Visibility _visibility = Visibility.Public;

        protected UGCWebState _ugcWebState = UGCWebState.Offline;
        private global::System.Guid _offlineGuid = global::System.Guid.Empty;

        /// <summary>
        /// Download in progress; TickPlatform polls it and drops it once it reports Finished.
        /// </summary>
        private UGCWebAPI.DownloadRequest _downloadRequest = null;

        /// <summary>
        /// Version written by ExportBlob. ImportBlob rejects blobs below version 3 and reads the
        /// web state only from version 4 on.
        /// </summary>
        private const int UGC_BLOB_CURRENT_VERSION = 4;
        private const string UGCFOLDER = "Content/Mods/{0}";
        /// <summary>
        /// An InstallPath starting with this marker means the item's files live in Files in memory,
        /// not on disk.
        /// </summary>
        private const string UGCLOCALROOT = "tribute-ugc://";

        public UGCItem(string title = "UGC", string description = "", Visibility visibility = Visibility.Public, bool unlisted = false)
        {
            Title = title;
            Description = description;
            _visibility = visibility;
            Unlisted = unlisted;

            if (IsPlatformAvailable)
            {
                InitPlatform();
            }
        }


        /// <summary>
        /// True when every requested tag is present, and also for a null or empty request. Example:
        /// with item tags {a, b}, a request of {a} gives true and a request of {a, c} gives false.
        /// </summary>
        public bool HasRequiredTags(List<string> tags)
        {
            if (tags != null){
                foreach (String tag in tags)
                    if (!Tags.Contains(tag))
                        return false;
            }
            return true;
        }

        /// <summary>
        /// Writes each in-memory file into the item's folder, creating the folder first, and skips
        /// names that resolve outside it. When InstallPath is empty, the bytes are released after
        /// writing, so a later ExportBlob leaves those files out.
        /// </summary>
        public void SaveFilesToUGCFolder()
        {
            string folder = GetUGCFolderPlatform();
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            foreach (UGCFileInfo file in Files)
            {
                if (file.File != null)
                {
                    string target = folder + Path.DirectorySeparatorChar + file.Filename;
                    if (!IsInsideFolder(folder, target))
                        continue;
                    File.WriteAllBytes(target, file.File);
                    if (string.IsNullOrEmpty(InstallPath))
                        file.File = null;
                }
            }
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            // Adding one separator to the trimmed root keeps sibling folders that share a prefix
            // from passing. Example: root Mods/1 becomes Mods/1/, so Mods/12/x fails while
            // Mods/1/x passes. GetFullPath also resolves "..", so Mods/1/../2/x becomes Mods/2/x
            // and is rejected.
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.Ordinal);
        }

        /// <summary>
        /// Valid is cleared at once. The web deletion runs asynchronously, and only when the ID is
        /// positive and a user is registered.
        /// </summary>
        public void Delete()
        {
            DeletePlatform();
            Valid = false;
        }

        public void Tick(float deltaTime)
        {
            if (IsPlatformAvailable)
            {
                TickPlatform(deltaTime);
                // The local save queued by Submit waits until the web callback has cleared
                // SubmittingToPlatform, so a fork decided by a failed create or update is applied
                // to it.
                if (!SubmittingToPlatform && SubmitLocalWhenDonePlatform)
                {
                    SubmitLocalWhenDonePlatform = false;
                    SubmitLocal();
                }
            }
            else
            {
                // Without the platform, in-flight downloads and submits are abandoned, and any
                // queued local save is forced to fork into an offline copy.
                if (Downloading)
                {
                    Downloading = false;
                }
                if (SubmittingToPlatform)
                {
                    SubmittingToPlatform = false;
                }
                if (SubmitLocalWhenDonePlatform)
                {
                    ShouldForkLocalSubmit = true;
                    SubmitLocalWhenDonePlatform = false;
                    SubmitLocal();
                }
            }

            // The local half of a submit counts as finished once the save system is no longer
            // saving.
            if (SubmittingToLocalSave)
            {
                if (!SaveSystemBase.Singleton.Saving)
                {
                    SubmittingToLocalSave = false;
                }
            }
        }

        /// <summary>
        /// Ignored while an earlier submit is still in progress. When online and allowed by
        /// parental control, it starts the web request and leaves the local save for Tick.
        /// Otherwise it saves locally at once as an offline fork.
        /// </summary>
        public void Submit(string changeLogs = "")
        {
            if (!Submitting)
            {
                _changeLogs = changeLogs;
                Owner = true;

                UGCManager.Singleton.SubmitItem(this);
                // Cleared before choosing a path, so on the online path only a failure in this
                // submit's callback can make the later local save fork.
                ShouldForkLocalSubmit = false;

                if (IsPlatformAvailable && ParentalControl.AllowOnlineInteraction())
                {
                    SubmitPlatform();
                    SubmitLocalWhenDonePlatform = true;

                }
                else
                {
                    ShouldForkLocalSubmit = true;

                    SubmitLocal();
                }
            }
        }

        private void SubmitLocal()
        {
            // Forking drops the web identity, so the ID getter generates a new offline GUID. The
            // manager's cached entry for this item is also invalidated.
            if (ShouldForkLocalSubmit)
            {
                _ugcWebState = UGCWebState.Offline;
                PlatformSpecificID = "";
                ShouldForkLocalSubmit = false;
                UGCManager.Singleton.InvalidateCachedItem(this);
            }
            Owner = true;
            SubmittingToLocalSave = true;
            Valid = true;
            UGCManager.Singleton.SaveLocalItem(this);
        }

        /// <summary>
        /// Without the platform nothing is fetched; the item is only flagged to be added.
        /// </summary>
        public void Download()
        {
            if (IsPlatformAvailable)
            {
                LastDownloadFailed = false;
                DownloadPlatform();
            }
            else
            {
                ShouldAddItem = true;
            }
        }

        /// <summary>
        /// Returns false and leaves the item unchanged for blobs below version 3. Fields are read
        /// in the order ExportBlob writes them. Version 3 blobs carry no web state, so the item
        /// keeps its current one, and their extra GUID is read and discarded.
        /// </summary>
        public bool ImportBlob(UGCBlob blob)
        {
            using (MemoryStream ms = new MemoryStream(blob.Data))
            {
                using (BinaryReader br = new BinaryReader(ms))
                {
                    int version = br.ReadInt32();
                    if (version < 3)
                        return false;

                    // Must come before the ID assignment, because the ID setter does nothing while
                    // the state is Offline.
                    if (version >= 4)
                        _ugcWebState = (UGCWebState)br.ReadInt32();

                    ID = br.ReadString();

                    if (version < 4)
                        NetworkHelper.ReadGuid(br);

                    InstallPath = br.ReadString();
                    Title = br.ReadString();
                    Description = br.ReadString();

                    if (version >= 2)
                    {
                        Owner = br.ReadBoolean();
                    }
                    else
                    {
                        Owner = true;
                    }

                    Tags.Clear();
                    int tagCount = br.ReadInt32();
                    for (int i = 0; i < tagCount; i++)
                    {
                        string tag = br.ReadString();
                        Tags.Add(tag);
                    }

                    Files.Clear();
                    int fileCount = br.ReadInt32();
                    string filename;
                    int fileLength;
                    byte[] file;
                    for (int i = 0; i < fileCount; i++)
                    {
                        filename = br.ReadString();
                        fileLength = br.ReadInt32();
                        file = br.ReadBytes(fileLength);
                        Files.Add(new UGCFileInfo(filename, file));
                    }

                    // Only a fully read blob marks the item valid. A truncated stream throws
                    // before reaching this line.
                    Valid = true;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes fields in the order ImportBlob reads them. An empty InstallPath is first set to
        /// the in-memory marker, so after exporting, LoadContent reads from Files. Only files whose
        /// bytes are in memory are written.
        /// </summary>
        public UGCBlob ExportBlob()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    if (string.IsNullOrEmpty(InstallPath))
                    {
                        InstallPath = UGCLOCALROOT;
                    }

                    bw.Write(UGC_BLOB_CURRENT_VERSION);
                    bw.Write((int)_ugcWebState);
                    bw.Write(ID);
                    bw.Write(InstallPath);
                    bw.Write(Title);
                    bw.Write(Description);
                    bw.Write(Owner);

                    bw.Write(Tags.Count);
                    for (int i = 0; i < Tags.Count; i++)
                    {
                        bw.Write(Tags[i]);
                    }

                    // The count is written before the records, so the entries that will be written
                    // are counted first.
                    int fileCount = 0;
                    foreach (UGCFileInfo file in Files)
                    {
                        if (file.File != null)
                        {
                            fileCount++;
                        }
                    }

                    bw.Write(fileCount);
                    foreach (UGCFileInfo file in Files)
                    {
                        if (file.File != null)
                        {
                            bw.Write(file.Filename);
                            bw.Write(file.File.Length);
                            bw.Write(file.File);
                        }
                    }
                }
                ms.Flush();
                // ToArray still returns the written bytes after the writer has closed the memory
                // stream.
                return new UGCBlob(ms.ToArray());
            }
        }

        /// <summary>
        /// Items with no install path, or with the in-memory marker, load the named file's bytes
        /// through the binary content manager. If no entry with that name holds bytes, this throws
        /// FileNotFoundException. Other items load from disk, relative to InstallPath.
        /// </summary>
        public T LoadContent<T>(string filename)
        {
            if (string.IsNullOrEmpty(InstallPath) || InstallPath.StartsWith(UGCLOCALROOT))
            {
                foreach (UGCFileInfo file in Files)
                {
                    if (file.Filename == filename && file.File != null)
                    {
                        using (MemoryStream ms = new MemoryStream(file.File))
                        {
                            return (T)BinaryContentManager.Singleton.Load(ms);
                        }
                    }
                }
                throw new FileNotFoundException("File not found in UGC Item.");
            } else
            {
                return ContextManager.Singleton.LoadContent<T>(InstallPath + Path.DirectorySeparatorChar + filename);
            }
        }

        #region Platform Specific Code

        /// <summary>
        /// The manager is asked on every access, so the answer can change between ticks.
        /// </summary>
        public bool IsPlatformAvailable
        {
            get
            {
                return UGCManager.Singleton.CheckAvailableInternal();
            }
        }

        /// <summary>
        /// Non-numeric input sets the ID to 0 because TryParse writes 0 on failure. Example: "42"
        /// gives 42, while "abc" and "" give 0.
        /// </summary>
        public string PlatformSpecificID
        {
            get
            {
                return _itemID.ToString();
            }
            protected set
            {
                int.TryParse(value, out _itemID);
            }
        }

        /// <summary>
        /// Builds an item from a web listing. It counts as owned when the uploader matches the
        /// registered user, and switches to WebAPI only for a non-zero ID.
        /// </summary>
        public UGCItem(UGCWebAPI.FetchItemsResultItem item) : this(item.Title, item.Description, item.Visibility)
        {
            _itemID = item.ID;
            UGCWebAPI.RegisterUserResult UserInfo = UGCManager.Singleton.UserInfo;
            if (UserInfo != null)
            {
                Owner = item.UserID == UserInfo.UserID;
            }
            if (_itemID != 0)
                _ugcWebState = UGCWebState.WebAPI;
            if (item.Tags != null)
            {
                Tags.AddRange(item.Tags);
            }
            _cachedItem = item;
        }

        protected void InitPlatform()
        {
        }

        private string GetUGCFolderPlatform()
        {
            // Owners with an install path write there. Everyone else writes to the numbered mods
            // folder; for example, ID 42 gives Content/Mods/42.
            if (InstallPath.Length > 0 && Owner) return InstallPath;
            return string.Format(UGCFOLDER, _itemID);
        }

        public void TickPlatform(float deltaTime)
        {
            if (Downloading)
            {
                // A download started with neither a cached listing nor a positive ID has no
                // request, so this clears the flag.
                if (_downloadRequest == null)
                {
                    Downloading = false;
                }
                if (_downloadRequest != null && _downloadRequest.Finished)
                {
                    // NotFound invalidates the item, and any other failure sets
                    // LastDownloadFailed. Neither applies to offline items.
                    if (_downloadRequest.Failed)
                    {
                        if (_downloadRequest.NotFound)
                        {
                            if (WebState != UGCWebState.Offline)
                                Valid = false;
                        }
                        else
                        {
                            if (WebState != UGCWebState.Offline)
                                LastDownloadFailed = true;
                        }
                    }
                    else
                    {
                        // On success, the metadata, tags and files are replaced with the
                        // downloaded ones, the files are marked as held in memory, and the item
                        // switches to WebAPI.
                        Valid = true;
                        InstallPath = UGCLOCALROOT;
                        if (UGCManager.Singleton.UserInfo != null)
                            Owner = _downloadRequest.Item.UserID == UGCManager.Singleton.UserInfo.UserID;
                        Title = _downloadRequest.Item.Title;
                        Description = _downloadRequest.Item.Description;
                        Tags.Clear();
                        if (_downloadRequest.Item.Tags != null)
                            Tags.AddRange(_downloadRequest.Item.Tags);
                        Files.Clear();
                        Files.AddRange(_downloadRequest.Files);
                        _ugcWebState = UGCWebState.WebAPI;
                    }
                    Downloading = false;
                    _downloadRequest = null;
                }
            }
        }

        private void DeletePlatform()
        {
            UGCWebAPI.RegisterUserResult UserInfo = UGCManager.Singleton.UserInfo;
            if (_itemID > 0 && UserInfo != null)
            {
                UGCWebAPI.Singleton.DeleteItemAsync(UserInfo.AccessToken, _itemID, OnDeleteCompleted);
            }
        }

        void OnDeleteCompleted(bool success)
        {
            if (success)
            {
                // Only the web identity is forgotten; the web state is left unchanged.
                _itemID = 0;
                _cachedItem = null;
            }
            else
            {
            }
        }

        /// <summary>
        /// With no registered user, no request starts and SubmittingToPlatform stays false. The
        /// next Tick then runs the queued local save without forking.
        /// </summary>
        protected void SubmitPlatform()
        {
            UGCWebAPI.RegisterUserResult UserInfo = UGCManager.Singleton.UserInfo;
            if (UserInfo != null)
            {
                SubmittingToPlatform = true;
                // A positive ID updates the existing web item; otherwise a new one is created, and
                // OnCreateCompleted records its ID.
                if (_itemID > 0)
                {
                    UGCWebAPI.Singleton.UpdateItemAsync(UserInfo.AccessToken, _itemID, Title, Description, Files, Tags, OnUpdateCompleted);
                }
                else
                {
                    UGCWebAPI.Singleton.CreateItemAsync(UserInfo.AccessToken, Title, Description, Files, Tags, OnCreateCompleted);
                }
            }
        }

        /// <summary>
        /// A null ID means creation failed, so the queued local save forks into an offline item.
        /// Either way, SubmittingToPlatform is cleared last, which lets Tick run that save.
        /// </summary>
        void OnCreateCompleted(int? ItemID)
        {
            if (ItemID != null)
            {
                _itemID = ItemID.Value;
                _cachedItem = null;
                _ugcWebState = UGCWebState.WebAPI;
                UGCManager.Singleton.InvalidateCachedItem(this);
            }
            else
                ShouldForkLocalSubmit = true;
            SubmittingToPlatform = false;
        }

        /// <summary>
        /// Same outcome rules as OnCreateCompleted, except the ID is kept because the web item
        /// already exists.
        /// </summary>
        void OnUpdateCompleted(bool success)
        {
            if (success)
            {
                _cachedItem = null;
                _ugcWebState = UGCWebState.WebAPI;
                UGCManager.Singleton.InvalidateCachedItem(this);
            }
            else
                ShouldForkLocalSubmit = true;
            SubmittingToPlatform = false;
        }

        /// <summary>
        /// Uses the cached listing when present, otherwise the numeric ID. With neither, no request
        /// is made, and TickPlatform clears Downloading on its next run.
        /// </summary>
        public void DownloadPlatform()
        {
            Downloading = true;
            if (_cachedItem != null)
            {
                _downloadRequest = UGCWebAPI.Singleton.DownloadItem(_cachedItem);
            }
            else if (_itemID > 0)
            {
                _downloadRequest = UGCWebAPI.Singleton.DownloadItem(_itemID);
            }
        }

        #endregion
    }
}
