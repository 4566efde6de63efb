using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using CalteRia.System.Helper;
using Color = Microsoft.Xna.Framework.Color;

namespace CalteRia.System.UGC
{
    public class UGCWebAPI
    {
        #region Constants

        public const string API_PLATFORM_NAME = "ios";      //Do not edit. Changing this value can brick all existing game accounts
        public const string API_URL = "https://ugc.example/api/";
        public const string API_GAME_NAME = "panzerpaladin";
        public static readonly string[] API_ASSET_URL_HOST_WHITELIST = new string[] { "127.0.0.1", "ugc.example" };
        
        public const int DEFAULT_FETCH_ITEMS_BY_IDS_MAX_PER_REQUEST = 50;

        #endregion

        #region Internal Classes

        class WebRequest
        {
            public WebRequestMethod Method;
            public string URL;
            public string Path;

            public bool ExpectBinaryResponse;

            public List<KeyValuePair<string, string>> PostParameters;
            public List<KeyValuePair<string, WebServices.FileParameter>> FileParameters;

            public Action<WebRequest, object> OnResponse;
            public object OnComplete;
        }

        public class RegisterUserResult
        {
            public int UserID;
            public int EnvID;
            public string AccessToken;
        }

        public class FetchItemsResult
        {
            public string Error;
            public FetchItemsResultItem[] Items;
        }

        public class FetchItemsResultItem
        {
            public int ID;
            public string Title;
            public string Description;
            public int UserID;
            public string CreationTime;
            public string UpdateTime;
            public string[] Tags;
            public UGCItem.Visibility Visibility = UGCItem.Visibility.Public;
            public FetchItemsResultItemUpload[] Uploads;
        }

        public class FetchItemsResultItemUpload
        {
            public int ID;
            public string Filename;
            public string UploadURL;
        }
        
        public class DownloadRequest
        {
            public int ItemID;
            public bool Finished;
            public bool Failed;
            public bool NotFound;
            public bool FetchRequested;
            public FetchItemsResultItem Item;

            public bool FileDownloadStarted;
            public List<UGCItem.UGCFileInfo> Files;

            public DownloadRequest(int itemID)
            {
                ItemID = itemID;
            }
        }

        enum WebRequestMethod
        {
            Get,
            Post
        }

        #endregion

        #region Singleton
        private static UGCWebAPI _singleton = null;

        public static UGCWebAPI Singleton
        {
            get
            {
                if(_singleton == null) _singleton = new UGCWebAPI();
                return _singleton;
            }
        }
        #endregion

        #region Constructors

        public UGCWebAPI()
        {
        }

        #endregion

        #region URL Requests

        public string GetPlatformAccountKey() {
            return "";
        }

       private void GetRequestAsync(string url, string path, bool expectBinaryResponse, Action<WebRequest, object> onResponse, object onComplete)
        {
            _pendingWebRequests.Add(new WebRequest
                {
                    Method = WebRequestMethod.Get, URL = url, Path = path, ExpectBinaryResponse = expectBinaryResponse,
                    OnResponse = onResponse, OnComplete = onComplete
                });
        }

        private void PostRequestAsync(string url, string path, List<KeyValuePair<string, string>> postData, List<KeyValuePair<string, WebServices.FileParameter>> fileData, Action<WebRequest, object> onResponse, object onComplete)
        {
            _pendingWebRequests.Add(new WebRequest
                {
                    Method = WebRequestMethod.Post, URL = url, Path = path, PostParameters = postData,
                    FileParameters = fileData, OnResponse = onResponse, OnComplete = onComplete
                });
        }

        #endregion

        #region Register User

        public void RegisterUserAsync(string platformAccountKey, Action<RegisterUserResult> onComplete)
        {
            PostRequestAsync(API_URL, "register_user",
                new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("platform_name", API_PLATFORM_NAME),
                    new KeyValuePair<string, string>("platform_account_key", platformAccountKey)
                }, null, OnRegisterUserResponse, onComplete);
        }

        private void OnRegisterUserResponse(WebRequest request, object response)
        {
            var onComplete = (Action<RegisterUserResult>)request.OnComplete;
            RegisterUserResult result = null;

            try
            {
                result = ParseRegisterUserResult((string)response);
            }
            catch (Exception e)
            {
            }

            onComplete(result);
        }

        #endregion

        #region Fetch Items

        public void FetchItemsByUserAsync(int envID, int userID, List<string> requiredTags, Action<FetchItemsResult> onComplete)
        {
        }

        public void FetchItemsRandomAsync(int envID, List<string> requiredTags, Action<FetchItemsResult> onComplete)
        {
        }

        void OnFetchItemsResponse(WebRequest request, object response)
        {
            var onComplete = (Action<FetchItemsResult>)request.OnComplete;
            FetchItemsResult result = null;
            
            try
            {
                result = ParseFetchItemsResult((string)response);
            }
            catch (Exception e)
            {
            }

            onComplete(result);
        }

        #endregion

        #region Create Item

        public void CreateItemAsync(string accessToken, string title, string description, List<UGCItem.UGCFileInfo> files, List<string> tags, Action<int?> onComplete)
        {
            var fileData = new List<KeyValuePair<string, WebServices.FileParameter>>();
            foreach (var fileInfo in files)
            {
                fileData.Add(new KeyValuePair<string, WebServices.FileParameter>("uploads[]", new WebServices.FileParameter(fileInfo.File, fileInfo.Filename, "application/octet-stream")));
            }
            
            PostRequestAsync(API_URL, "create_item",
                new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("game_name", API_GAME_NAME),
                    new KeyValuePair<string, string>("access_token", accessToken), new KeyValuePair<string, string>("title", title),
                    new KeyValuePair<string, string>("description", description),
                    new KeyValuePair<string, string>("tags", string.Join(",", tags))
                }, fileData, OnCreateItemResponse, onComplete);
        }

        void OnCreateItemResponse(WebRequest request, object response) {
            var onComplete = (Action<int?>)request.OnComplete;
            int? result = null;
            
            try
            {
                result = ParseCreateItemResult((string)response);
            }
            catch (Exception e)
            {
            }

            onComplete(result);
        }

        #endregion

        #region Update Item

        public void UpdateItemAsync(string accessToken, int itemID, string title, string description, List<UGCItem.UGCFileInfo> files, List<string> tags, Action<bool> onComplete)
        {
            var fileData = new List<KeyValuePair<string, WebServices.FileParameter>>();
            foreach (var fileInfo in files)
            {
                fileData.Add(new KeyValuePair<string, WebServices.FileParameter>("uploads[]", new WebServices.FileParameter(fileInfo.File, fileInfo.Filename, "application/octet-stream")));
            }
            
            PostRequestAsync(API_URL, "update_item",
                new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("item_id", itemID.ToString()),
                    new KeyValuePair<string, string>("access_token", accessToken),
                    new KeyValuePair<string, string>("title", title),
                    new KeyValuePair<string, string>("description", description),
                    new KeyValuePair<string, string>("tags", string.Join(",", tags))
                }, fileData, OnUpdateItemResponse, onComplete);
        }

        void OnUpdateItemResponse(WebRequest request, object response) {
            var onComplete = (Action<bool>)request.OnComplete;
            var result = false;
            
            try
            {
                result = ParseUpdateItemResult((string)response);
            }
            catch (Exception e)
            {
            }

            onComplete(result);
        }

        #endregion

        #region Delete Item

        public void DeleteItemAsync(string accessToken, int itemID, Action<bool> onComplete)
        {
            PostRequestAsync(API_URL, "delete_item",
                new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("item_id", itemID.ToString()),
                    new KeyValuePair<string, string>("access_token", accessToken),
                }, null, OnDeleteItemResponse, onComplete);
        }

        void OnDeleteItemResponse(WebRequest request, object response) {
            var onComplete = (Action<bool>)request.OnComplete;
            var result = false;
            
            try
            {
                result = ParseDeleteItemResult((string)response);
            }
            catch (Exception e)
            {
            }

            onComplete(result);
        }

        #endregion

        #region Download Item

        private int _maxIDsPerFetch = DEFAULT_FETCH_ITEMS_BY_IDS_MAX_PER_REQUEST;

        List<WebRequest> _pendingWebRequests = new List<WebRequest>();
        List<DownloadRequest> _pendingDownloadRequests = new List<DownloadRequest>();
        List<int> _pendingItemFetches = new List<int>();
        List<int> _currentItemFetches = new List<int>();
        bool _finishedCurrentItemFetch = false;
        bool _shouldRetryCurrentItemFetch = false;
        bool _failedCurrentItemFetch = false;

        //Worker stuff
        Thread _workerThread = null;
        WebRequest _workerWebRequest = null;
        object _workerResponse = null;

        public DownloadRequest DownloadItem(int itemID)
        {
            foreach (var downloadRequest in _pendingDownloadRequests)
            {
                if (downloadRequest.ItemID == itemID) return downloadRequest;
            }

            var request = new DownloadRequest(itemID);
            _pendingDownloadRequests.Add(request);
            return request;
        }

        public DownloadRequest DownloadItem(FetchItemsResultItem item)
        {
            var request = DownloadItem(item.ID);
            if (request.Item == null)
            {
                request.Item = item;
            }

            return request;
        }

        public void FetchItemsByIDs(List<int> itemIDs, Action<FetchItemsResult> onComplete)
        {
        }

        void OnFinishFetchItemsForDownloads(FetchItemsResult result)
        {
            if (result == null)
            {
                _finishedCurrentItemFetch = true;
                _failedCurrentItemFetch = true;
                return;
            }

            if (result.Error != null)
            {
                if (result.Error.StartsWith("too_many_ids"))
                {
                    var errorComponents = result.Error.Split(':');
                    if (errorComponents.Length == 3)
                    {
                        int.TryParse(errorComponents[2], out var maxItemsPerRequest);
                        _maxIDsPerFetch = Math.Max(maxItemsPerRequest, 1);
                        _shouldRetryCurrentItemFetch = true;
                    }
                }

                if (!_shouldRetryCurrentItemFetch)
                {
                    _finishedCurrentItemFetch = true;
                    _failedCurrentItemFetch = true;
                }
            }
            else
            {
                foreach (var itemID in _currentItemFetches)
                {
                    DownloadRequest downloadRequest = null;
                    foreach (var pendingRequest in _pendingDownloadRequests)
                    {
                        if (pendingRequest.ItemID == itemID)
                            downloadRequest = pendingRequest;
                    }

                    if (downloadRequest != null)
                    {
                        var foundItem = false;
                        foreach (var item in result.Items)
                        {
                            if (downloadRequest.ItemID == item.ID)
                            {
                                downloadRequest.Item = item;
                                foundItem = true;
                            }
                        }

                        if (!foundItem)
                        {
                            downloadRequest.Finished = true;
                            downloadRequest.Failed = true;
                            downloadRequest.NotFound = true;
                        }
                    }
                }

                _finishedCurrentItemFetch = true;
            }
        }
        
        public void DownloadUploadedFileAsync(string uploadURL, Action<byte[]> onComplete)
        {
            try
            {
                var uri = new Uri(uploadURL);
                if (!API_ASSET_URL_HOST_WHITELIST.Contains(uri.Host))
                {
                    onComplete(null);
                    return;
                }

                if (uri.Scheme != Uri.UriSchemeHttps && !uri.IsLoopback)
                {
                    onComplete(null);
                    return;
                }
            }
            catch (Exception e)
            {
                onComplete(null);
                return;
            }
            
            GetRequestAsync(uploadURL, "", true, OnDownloadUploadedFileResponse, onComplete);
        }

        void OnDownloadUploadedFileResponse(WebRequest request, object result) {
            var onComplete = (Action<byte[]>)request.OnComplete;
            onComplete((byte[])result);
        }

        #endregion

        #region Tick

        public void Tick()
        {
            if (_currentItemFetches.Count == 0)
            {
                //Process pending downloads
                for (var i = _pendingDownloadRequests.Count - 1; i >= 0; i--)
                {
                    var downloadRequest = _pendingDownloadRequests[i];
                    if (downloadRequest.Finished)
                    {
                        _pendingDownloadRequests.RemoveAt(i);
                        continue;
                    }

                    if (downloadRequest.Item != null)
                    {
                        if (downloadRequest.FileDownloadStarted)
                        {
                            if (downloadRequest.Files.Count == downloadRequest.Item.Uploads.Length)
                            {
                                downloadRequest.Finished = true;
                            }
                        }
                        else
                        {
                            downloadRequest.FileDownloadStarted = true;
                            downloadRequest.Files = new List<UGCItem.UGCFileInfo>();

                            foreach (var itemUpload in downloadRequest.Item.Uploads)
                            {
                                DownloadUploadedFileAsync(itemUpload.UploadURL, result =>
                                {
                                    if (downloadRequest.Finished)
                                        return;

                                    if (result == null)
                                    {
                                        downloadRequest.Finished = true;
                                        downloadRequest.Failed = true;
                                        return;
                                    }

                                    downloadRequest.Files.Add(new UGCItem.UGCFileInfo(itemUpload.Filename,
                                        result));
                                });
                            }
                        }
                    }
                    else
                    {
                        if (!downloadRequest.FetchRequested)
                        {
                            if (!_pendingItemFetches.Contains(downloadRequest.ItemID))
                            {
                                _pendingItemFetches.Add(downloadRequest.ItemID);
                            }

                            downloadRequest.FetchRequested = true;
                        }
                    }
                }

                //Process pending fetches
                if (_pendingItemFetches.Count > 0)
                {
                    var fetchCount = Math.Min(_pendingItemFetches.Count, _maxIDsPerFetch);
                    for (var i = 0; i < fetchCount; i++)
                    {
                        var itemID = Helpers.PopFront(_pendingItemFetches);
                        _currentItemFetches.Add(itemID);
                    }

                    _finishedCurrentItemFetch = false;
                    _failedCurrentItemFetch = false;
                    _shouldRetryCurrentItemFetch = false;
                    FetchItemsByIDs(_currentItemFetches, OnFinishFetchItemsForDownloads);
                }
            }
            else
            {
                if (_finishedCurrentItemFetch)
                {
                    if (_failedCurrentItemFetch)
                    {
                        _failedCurrentItemFetch = false;
                        foreach (var downloadRequest in _pendingDownloadRequests)
                        {
                            if (downloadRequest.Finished) continue;

                            downloadRequest.Finished = true;
                            downloadRequest.Failed = true;
                        }
                    }

                    _currentItemFetches.Clear();
                }
                else if (_shouldRetryCurrentItemFetch)
                {
                    _shouldRetryCurrentItemFetch = false;
                    if (_currentItemFetches.Count > _maxIDsPerFetch)
                    {
                        var undoCount = _currentItemFetches.Count - _maxIDsPerFetch;
                        for (var i = 0; i < undoCount; i++)
                        {
                            var itemID = Helpers.PopBack(_currentItemFetches);
                            _pendingItemFetches.Add(itemID);
                        }
                    }

                    _finishedCurrentItemFetch = false;
                    _failedCurrentItemFetch = false;
                    FetchItemsByIDs(_currentItemFetches, OnFinishFetchItemsForDownloads);
                }
            }

            if (_workerThread == null || !_workerThread.IsAlive)
            {
                //Process response from worker
                if (_workerWebRequest != null)
                {
                    _workerWebRequest.OnResponse(_workerWebRequest, _workerResponse);
                    _workerWebRequest = null;
                }

                //Spin up a worker to process the next request
                if (_pendingWebRequests.Count > 0)
                {
                    _workerWebRequest = Helpers.PopFront(_pendingWebRequests);
                    _workerThread = new Thread(ProcessRequest);
                    _workerThread.Start();
                }
            }
        }

        private void ProcessRequest()
        {
            var wr = _workerWebRequest;
            object result = null;

            switch (wr.Method)
            {
                case WebRequestMethod.Get:
                    if (wr.ExpectBinaryResponse)
                    {
                        result = WebServices.GetBinaryRequest(wr.URL, wr.Path);
                    }
                    else
                    {
                        result = WebServices.GetRequest(wr.URL, wr.Path);
                    }

                    break;

                case WebRequestMethod.Post:
                    if (wr.FileParameters != null)
                    {
                        result = WebServices.PostFileRequest(wr.URL, wr.Path, wr.PostParameters, wr.FileParameters,
                            "");
                    }
                    else
                    {
                        result = WebServices.PostRequest(wr.URL, wr.Path, wr.PostParameters, "");
                    }

                    break;
            }

            _workerResponse = result;
        }

        #endregion

        #region Parse Response

        private RegisterUserResult ParseRegisterUserResult(string response)
        {
            JObject root = JObject.Parse(response);

            JToken errorToken = null;
            if (root.TryGetValue("error", out errorToken))
            {
                throw new Exception(string.Format("RegisterUser returned an error: \"{0}\"", errorToken));
            }

            RegisterUserResult result = new RegisterUserResult();
            result.UserID = (int)root.GetValue("user_id");
            result.EnvID = (int)root.GetValue("env_id");
            result.AccessToken = (string)root.GetValue("access_token");
            return result;
        }

        private FetchItemsResult ParseFetchItemsResult(string response)
        {
            JObject root = JObject.Parse(response);

            JToken error = null;
            if (root.TryGetValue("error", out error))
            {
                return new FetchItemsResult { Error = (string)error };
            }

            var itemsJson = ((JArray)root.GetValue("items"));
            var result = new FetchItemsResult { Items = new FetchItemsResultItem[itemsJson.Count] };
            for (var i = 0; i < itemsJson.Count; i++)
            {
                var itemJson = (JObject)itemsJson[i];
                var tagsJson = (JArray)itemJson.GetValue("tags");
                var uploadsJson = (JArray)itemJson.GetValue("uploads");
                var item = new FetchItemsResultItem
                {
                    ID = (int)itemJson.GetValue("id"),
                    Title = (string)itemJson.GetValue("title"),
                    Description = (string)itemJson.GetValue("description"),
                    UserID = (int)itemJson.GetValue("user_id"),
                    CreationTime = (string)itemJson.GetValue("creation_time"),
                    UpdateTime = (string)itemJson.GetValue("update_time"),
                    Tags = new string[tagsJson.Count],
                    Uploads = new FetchItemsResultItemUpload[uploadsJson.Count],
                };

                for (var j = 0; j < tagsJson.Count; j++)
                {
                    item.Tags[j] = (string)tagsJson[j];
                }

                for (var j = 0; j < uploadsJson.Count; j++)
                {
                    var uploadJson = (JObject)uploadsJson[j];
                    item.Uploads[j] = new FetchItemsResultItemUpload
                    {
                        ID = (int)uploadJson.GetValue("id"),
                        Filename = (string)uploadJson.GetValue("filename"),
                        UploadURL = (string)uploadJson.GetValue("upload_url"),
                    };
                }

                result.Items[i] = item;
            }

            return result;
        }

        private int? ParseCreateItemResult(string response)
        {
            JObject root = JObject.Parse(response);

            JToken errorToken = null;
            if (root.TryGetValue("error", out errorToken))
            {
                throw new Exception(string.Format("CreateItem returned an error: \"{0}\"", errorToken));
            }

            return (int)root.GetValue("item_id");
        }
        
        private bool ParseUpdateItemResult(string response)
        {
            JObject root = JObject.Parse(response);

            JToken errorToken = null;
            if (root.TryGetValue("error", out errorToken))
            {
                throw new Exception(string.Format("UpdateItem returned an error: \"{0}\"", errorToken));
            }

            return (string)root.GetValue("result") == "success";
        }

        private bool ParseDeleteItemResult(string response)
        {
            JObject root = JObject.Parse(response);

            JToken errorToken = null;
            if (root.TryGetValue("error", out errorToken))
            {
                throw new Exception(string.Format("DeleteItem returned an error: \"{0}\"", errorToken));
            }

            return (string)root.GetValue("result") == "success";
        }

        #endregion
    }
}
