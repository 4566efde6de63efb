using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Save;
using CalteRia.System.Helper;
using System;
using System.Collections.Generic;
using System.Linq;


#if EPIC
using Epic.OnlineServices;
using Epic.OnlineServices.UserGeneratedContent;
using Paris;
#endif

namespace CalteRia.System.UGC
{
    public class UGCManager
    {
        public const string UGC_TRIBUTEAPPROVED_TAG = "Tribute";

        /// <summary>Raised when a downloaded item has been added.</summary>
        public event EventHandler<UGCItemAddEventArgs> ItemAdded;


        public enum FetchType
        {
            Personal,
            Subscribed,
            Random,
            ItemIDs
        }

        /// <summary>
        /// Gets the managers singleton instance.
        /// </summary>
        /// <value>
        /// The singleton.
        /// </value>
        private static UGCManager _singleton = null;
        public static UGCManager Singleton
        {
            get
            {
                if (_singleton == null)
                    _singleton = new UGCManager();
                return _singleton;
            }
        }

        public int FailedDownloadCount
        {
            get { return _failedDownloadCount; }
        }

        private object _ugcItemsLock = new object();

        private int _failedDownloadCount = 0;

        protected Dictionary<string, UGCItem> _ugcItems = new Dictionary<string, UGCItem>();
        protected List<string> _ugcKeysToRemove = new List<string>();
        protected List<UGCItem> _ugcItemsToAdd = new List<UGCItem>();
        protected List<UGCItem> _ugcItemsToSubmit = new List<UGCItem>();

        protected bool _ugcRequestedSave = false;

        public bool Enabled
        {
            get
            {
                return EngineSettings.Singleton.HasUGC;
            }
        }

        public bool Ready
        {
            get
            {
                if (!Enabled)
                    return false;

                lock (_ugcItemsLock)
                {
                    foreach (UGCItem i in _ugcItems.Values)
                    {
                        if (!i.Ready)
                            return false;
                    }
                }
                return true;
            }
        }

        public bool Fetching { get; private set; } = false;

        DateTime _lastLoginAttempt = DateTime.Now.AddDays(-1);
        bool _waitingForRegisterUser = false;

        private Queue<QueuedQuery> _queuedQueries = new Queue<QueuedQuery>();

        public void DeleteItem(UGCItem item)
        {
            if (!Enabled)
                return;
            _ugcItemsToAdd.Remove(item);
            _ugcItems.Remove(item.ID);
            item.Delete();
            RequestSave();
        }

        public void InvalidateCachedItem(UGCItem item)
        {
            lock (_ugcItemsLock)
            {
                // find the key you want to remove
                foreach (var entry in _ugcItems)
                {
                    if (entry.Value == item && entry.Key != item.ID)
                    {
                        _ugcKeysToRemove.Add(entry.Key);
                    }
                }
            }
        }

        public Guid GetUniqueID(UGCItem newItem)
        {
            Guid newID = Guid.NewGuid();
            var ugcIDS = new List<string>();
            lock (_ugcItemsLock)
            {
                foreach (KeyValuePair<string, UGCItem> item in _ugcItems)
                {
                    if (item.Value == newItem)
                    {
                        continue;
                    }

                    ugcIDS.Add(item.Value.ID);
                }
            }

            for (int i = 0; i < ugcIDS.Count; i++)
            {
                string s1 = ugcIDS[i];
                if (s1 == newID.ToString())
                {
                    newID = Guid.NewGuid();
                    i = 0;
                }
            }
            return newID;

        }

        public bool CheckAvailable(bool manualRefresh = false)
        {
            return CheckAvailableInternal(manualRefresh);
        }

        public void FetchUGC(List<string> requiredTags, FetchType fetchType = FetchType.Random, string fetchParam = "")
        {
            if (!Enabled)
                return;

            if (Fetching || !CheckAvailableInternal())
            {
                foreach (QueuedQuery q in _queuedQueries)
                {
                    if (q.FetchType == fetchType && q.FetchParam == fetchParam)
                    {
                        if (q.Tags == null && requiredTags == null)
                            return;
                        if (q.Tags != null && requiredTags != null && q.Tags.Count == requiredTags.Count)
                        {
                            bool matches = true;
                            foreach (string s in q.Tags)
                            {
                                if (!requiredTags.Contains(s))
                                {
                                    matches = false;
                                }
                            }
                            if (matches)
                                return;
                        }
                    }
                }
                _queuedQueries.Enqueue(new QueuedQuery(requiredTags, fetchType, fetchParam));
            }
            else
            {
                FetchUGCInternal(requiredTags, fetchType, fetchParam);
            }
        }

        public void CancelQuery()
        {
            Fetching = false;
            _queuedQueries.Clear();
        }

        public int GetQueryCount()
        {
            return _queuedQueries.Count;
        }

        public void ClearFailedDownloadCount()
        {
            _failedDownloadCount = 0;
        }

        public List<UGCItem> GetUGCItems(bool onlyOwnerItems, List<string> requiredTags = null, bool tributeApproved = false, bool needReady = true)
        {
            var list = new List<UGCItem>();

            if (!Enabled)
                return list;

            lock (_ugcItemsLock)
            {
                foreach (UGCItem item in _ugcItems.Values)
                {
                    if (!item.Ready && needReady)
                        continue;

                    if (onlyOwnerItems && !item.Owner)
                        continue;


                    if (item.WebState != UGCWebState.Offline && item.WebState != CurrentServiceUsed)
                        continue;

                    if (item.Valid)
                    {
                        if (item.HasRequiredTags(requiredTags))
                        {
                            bool allow = true;
                            if (tributeApproved && !item.Owner)
                                allow = item.HasRequiredTags(new List<string>() { UGC_TRIBUTEAPPROVED_TAG });

                            if(allow)
                                list.Add(item);
                        }
                    }
                }
            }
            return list;
        }

        public UGCItem GetUGCItemByID(string id, bool needReady = true)
        {
            lock (_ugcItemsLock)
            {
                foreach (UGCItem item in _ugcItems.Values)
                {
                    if (item.ID == id)
                    {
                        if (item.Ready || !needReady)
                        {
                            return item;
                        }
                    }
                }
            }
            return null;
        }

        public void ImportUGCSave()
        {
            foreach (UGCBlob blob in UGCSave.AllUGCBlobs)
            {
                UGCItem newItem = new UGCItem("UGC", "", UGCItem.Visibility.Public, false);
                if (!newItem.ImportBlob(blob))
                    continue;

                AddUGCItem(newItem);
            }
        }

        public void ExportUGCSave()
        {
            List<UGCBlob> linkedBlobs = new List<UGCBlob>();
            List<UGCBlob> unlinkedBlobs = new List<UGCBlob>();

            // collect all blobs
            lock (_ugcItemsLock)
            {
                List<UGCItem> ugcItemsCopy = _ugcItems.Values.ToList();
                foreach (UGCItem item in ugcItemsCopy)
                {
                    foreach (string tag in EngineSettings.Singleton.UGCTagsToKeep)
                    {
                        if (item.Tags.Contains(tag))
                        {
                            if (item.Owner)
                                linkedBlobs.Add(item.ExportBlob());
                            else if (!item.Owner)
                            {
                                bool keep = false;
                                if (keep)
                                {
                                    unlinkedBlobs.Add(item.ExportBlob());
                                }
                            }
                            break;
                        }
                    }
                }
            }

            // Shuffle and purge the unlinked ones
            Helpers.Shuffle(unlinkedBlobs, ParisMath.DefaultRandomizer);
            int limit = EngineSettings.Singleton.UGCLimitToKeepIfNotOwner;
            while (unlinkedBlobs.Count > limit && limit > 0)
            {
                Helpers.PopBack(unlinkedBlobs);
            }

            // Save what we need in priority order
            List<UGCBlob> combined = new List<UGCBlob>();
            combined.AddRange(linkedBlobs);
            combined.AddRange(unlinkedBlobs);

            UGCSave.AllUGCBlobs = combined;
            SaveSystemBase.Singleton.RequestSave(typeof(UGCSave));
        }

        public void SaveLocalItem(UGCItem item)
        {
            lock (_ugcItemsLock)
            {
                _ugcItemsToAdd.Add(item);
                RequestSave();
            }

        }

        public void RequestSave()
        {
            lock (_ugcItemsLock)
            {
                _ugcRequestedSave = true;
            }
        }

        protected void AddUGCItem(UGCItem newItem)
        {
            lock (_ugcItemsLock)
            {
                UGCItem alreadyExists = null;
                _ugcItems.TryGetValue(newItem.ID, out alreadyExists);
                if (alreadyExists == null || (!alreadyExists.Valid))
                {
                    _ugcItems[newItem.ID] = newItem;
                    newItem.Download();
                }
                else
                {
                    alreadyExists.Download();
                }
            }
        }

        public void SubmitItem(UGCItem item)
        {
            lock (_ugcItemsLock)
            {
                if (item != null)
                    _ugcItemsToSubmit.Add(item);
            }
        }


        public void Tick(float deltaTime)
        {
            if (!Enabled)
                return;

            lock (_ugcItemsLock)
            {
                foreach (UGCItem item in _ugcItemsToAdd)
                {
                    AddUGCItem(item);
                }
                _ugcItemsToAdd.Clear();

                if (_ugcRequestedSave)
                {
                    _ugcRequestedSave = false;
                    ExportUGCSave();
                }

                // return if we've started loading now
                if (ContextManager.Singleton.Loading)
                {
                    return;
                }
                bool ready = true;
                foreach (UGCItem item in _ugcItems.Values)
                {
                    bool wasDownloading = item.Downloading;
                    item.Tick(deltaTime);
                    if ((wasDownloading && item.Ready || item.ShouldAddItem) && ItemAdded != null)
                    {
                        item.ShouldAddItem = false;

                        if (!item.Valid)
                            _ugcKeysToRemove.Add(item.ID);
                        else
                            ItemAdded(this, new UGCItemAddEventArgs(item));

                        if (item.LastDownloadFailed)
                            _failedDownloadCount++;
                    }

                    if (!item.Ready)
                        ready = false;
                }

                foreach (string s in _ugcKeysToRemove)
                {
                    _ugcItems.Remove(s);
                }
                _ugcKeysToRemove.Clear();

                for (int i = _ugcItemsToSubmit.Count - 1; i >= 0; i--)
                {
                    UGCItem item = _ugcItemsToSubmit[i];
                    item.Tick(deltaTime);
                    if (!item.Submitting)
                    {
                        _ugcItemsToSubmit.RemoveAt(i);
                    }
                }

                if (_ugcItemsToSubmit.Count > 0 || _ugcItemsToAdd.Count > 0)
                    ready = false;

                if (ready && _queuedQueries.Count > 0 && !Fetching)
                {
                    QueuedQuery q = _queuedQueries.Dequeue();
                    FetchUGC(q.Tags, q.FetchType, q.FetchParam);
                }
            }
        }

        public UGCWebAPI.RegisterUserResult UserInfo { get; private set; }

        public bool IsConnecting => IsConnectingInternal;
        public bool IsConnectingInternal => _waitingForRegisterUser;

        public bool IsAvailable => IsAvailableInternal;
        public bool IsAvailableInternal => UserInfo != null;

        public UGCWebState CurrentServiceUsed => UGCWebState.WebAPI;

        public bool CheckAvailableInternal(bool manualRefresh = false)
        {
            if (!ParentalControl.AllowOnlineInteraction())
                return false;

            TimeSpan sinceLastLoginAttempt = DateTime.Now - _lastLoginAttempt;
            if (((!manualRefresh && sinceLastLoginAttempt.TotalSeconds > 30) || (manualRefresh && sinceLastLoginAttempt.TotalSeconds > 3))
                && !_waitingForRegisterUser
                && UserInfo == null)
            {
                string key = UGCWebAPI.Singleton.GetPlatformAccountKey();
                if (key.Length > 0)
                {
                    _lastLoginAttempt = DateTime.Now;
                    _waitingForRegisterUser = true;
                    UGCWebAPI.Singleton.RegisterUserAsync(key, OnRegisterUserComplete);
                }
            }
            return IsAvailableInternal;
        }

        private void OnRegisterUserComplete(UGCWebAPI.RegisterUserResult result)
        {
            _waitingForRegisterUser = false;
            if (result == null)
                return;
            UserInfo = result;
        }

        List<string> _lastQueryTags = null;
        protected void FetchUGCInternal(List<string> requiredTags, FetchType fetchType = FetchType.Random, string fetchParam = "")
        {
            if (UserInfo != null)
            {
                _lastQueryTags = requiredTags;
                switch (fetchType)
                {
                    case FetchType.Personal:
                        {
                            int id = UserInfo.UserID;
                            if (!string.IsNullOrEmpty(fetchParam))
                            {
                                if (!int.TryParse(fetchParam, out id) || id <= 0)
                                    break;
                            }

                            Fetching = true;
                            UGCWebAPI.Singleton.FetchItemsByUserAsync(UserInfo.EnvID, id, requiredTags, OnFetchComplete);
                        }
                        break;
                    case FetchType.Random:
                        Fetching = true;
                        UGCWebAPI.Singleton.FetchItemsRandomAsync(UserInfo.EnvID, requiredTags, OnFetchComplete);
                        break;
                    case FetchType.ItemIDs:
                        {
                            string[] ids = fetchParam.Split(',');
                            List<int> idsToQuery = new List<int>();
                            foreach (string strId in ids)
                            {
                                if (int.TryParse(strId, out int id))
                                {
                                    idsToQuery.Add(id);
                                }
                                else
                                    return;
                            }

                            Fetching = true;
                            UGCWebAPI.Singleton.FetchItemsByIDs(idsToQuery, OnFetchComplete);
                        }
                        break;
                }
            }
        }

        private void OnFetchComplete(UGCWebAPI.FetchItemsResult result)
        {
            if (result != null && result.Error == null)
            {
                foreach (UGCWebAPI.FetchItemsResultItem itemResult in result.Items)
                {
                    UGCItem newItem = new UGCItem(itemResult);
                    // some UGCs got through without tags. This is definitely not intended.
                    if (newItem.HasRequiredTags(_lastQueryTags))
                    {
                        AddUGCItem(newItem);
                    }
                }
            }
            Fetching = false;
        }

        struct QueuedQuery
        {
            public List<string> Tags;
            public FetchType FetchType;
            public string FetchParam;
            public QueuedQuery(List<string> tags, FetchType fetchType, string param)
            {
                Tags = tags;
                FetchType = fetchType;
                FetchParam = param;
            }
        }
    }
}
