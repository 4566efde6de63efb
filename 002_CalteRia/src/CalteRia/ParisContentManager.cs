using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.System.DLC;
using CalteRia.System.Serializer;
using Paris.System.Helper;
using CalteRia.System.AssetPacks;
using System;
using System.Collections.Concurrent;
#if UNITY
#else
using System.Reflection;
#endif
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading;

namespace CalteRia
{
    public class ParisContentManager : ContentManager
    {
        static object mLock = new object();

        ConcurrentDictionary<string, byte[]> mCompressedJsonCache;

        Dictionary<string, object> hackLoadedAssets;
        List<IDisposable> hackDisposableAssets;

        public static bool UseCompression
        {
            get
            {
                return false;
            }
        }
        
        public string[] COMPRESSED_EXTENSIONS = new string[] { ".zxnb", ".zpbn", ".zjson" };
        public string[] NOT_COMPRESSED_EXTENSIONS = new string[] { ".xnb", ".pbn", ".json" };

        public ParisContentManager(IServiceProvider i_service, string i_sRoot)
            : base(i_service, i_sRoot)
        {
        
        }

        public static bool RawDataMode
        {
            get
            {
                return false;
            }
        }

        public static string RawDataPath { get; set; }
               

        class ObjectCacheItem
        {
            public string Name;
            public object Obj;
            public List<WeakReference> Children = new List<WeakReference>();
            public WeakReference Parent;
            public double Time;

            public override string ToString()
            {
                return Name;
            }
        }

        ConcurrentDictionary<string, ObjectCacheItem> mloadedAssets = new ConcurrentDictionary<string, ObjectCacheItem>();
        List<ObjectCacheItem> mLoadingStack = new List<ObjectCacheItem>();

        #region DLC
        private static List<DLCPack> m_dlc = new List<DLCPack>();
        public static void AddDLCPack(DLCPack dlc)
        {
            if (!m_dlc.Contains(dlc))
                m_dlc.Add(dlc);
        }
        public static void RemoveDLCPack(DLCPack dlc)
        {
            if (m_dlc.Contains(dlc))
                m_dlc.Remove(dlc);
        }
        #endregion


        public void CacheJsonFiles()
        {
            if (ContextManager.Singleton.EditorMode || RawDataMode)
                return;

            //cache all json content
            if (mCompressedJsonCache == null)
            {
                if (ContextManager.Singleton.GlobalContentManager != this)
                    mCompressedJsonCache = ContextManager.Singleton.GlobalContentManager.mCompressedJsonCache;
                else
                {
                    mCompressedJsonCache = new ConcurrentDictionary<string, byte[]>();

               
                    List<string> files = new List<string>();

                    foreach (string file in files.Where(x => x.EndsWith(".zjson")).Select(s => s.Replace(".zjson", "")))
                    {
                        try
                        {
                            Stream stream = OpenStream(file + ".zjson");
                            using (MemoryStream memStream = new MemoryStream())
                            {
                                CopyStream(stream, memStream);

                                byte[] buffer = memStream.ToArray();
                                mCompressedJsonCache.TryAdd(file, buffer);
                            }
                        }
                        catch (Exception e)
                        {
                        }
                    }

                }
            }
        }
        #region AssetsStuff
#if UNITY

#else
        public static bool ShouldLoadFile(string file, string builtExtension, string rawExtension, bool skipWhenSerializing = true)
        {
        
            return true;
        }
#endif
        #endregion
        public bool IsAssetLoaded(string asset)
        {
            return mloadedAssets.ContainsKey(asset.ToLower());
        }

        void EnsureLock()
        {
            if (ContextManager.Singleton.IsInMainThread)
            {
                while (!Monitor.TryEnter(mLock, 5))
                {
                    CalteRia.Instance.ProcessThreadingBlockedActions();

                    Thread.Sleep(5);
                }
            }
            else
            {
                Monitor.Enter(mLock);
            }
        }

        public void ForceReload(string assetName)
        {
            string assetNameToLower = assetName.ToLower();
            if (mloadedAssets.ContainsKey(assetNameToLower))
            {
                ObjectCacheItem objectCacheItem = null;
                mloadedAssets.TryRemove(assetNameToLower, out objectCacheItem);
            }
        }

        #region Load Overrides - ContentManager
        public override T Load<T>(string i_assetName)
        {
            try
            {
                EnsureLock();

                string atname = i_assetName.ToLower();

                if (typeof(T) == typeof(ReloadableTexture))
                {
                    atname = atname + "Reloadable";
                }

                ObjectCacheItem objectCacheItem = null;
                if (!ContextManager.Singleton.Serializing)
                {
                    if (mloadedAssets.TryGetValue(atname, out objectCacheItem))
                    {
                        T ret = (T)objectCacheItem.Obj;
                        if (ret == null)
                        {
                            mloadedAssets.TryRemove(atname, out objectCacheItem);
                        }
                        else
                        {
                            return ret;
                        }
                    }
                }
                else
                {



                }

                if (ContextManager.Singleton.EditorMode == false)
                {
                    if (AssetPackManager.Singleton != null && AssetPackManager.Enabled)
                    {
                        string contentpath;
                        if (AssetPackManager.Singleton.TryGetReplacedContentPath(i_assetName, out contentpath))
                        {
                            i_assetName = contentpath;
                        }
                    }
                }

                Stopwatch watch = Stopwatch.StartNew();

                i_assetName = PathManager.GetPlatformFilename(i_assetName);
                string assetName = i_assetName.Substring(i_assetName.LastIndexOf('\\') + 1);

                T loadedAsset = default(T);
                do
                {
                    if (!ContextManager.Singleton.Serializing)
                    {
                        objectCacheItem = new ObjectCacheItem();
                        objectCacheItem.Name = assetName;

                        ObjectCacheItem parent = mLoadingStack.LastOrDefault();
                        if (parent != null)
                            parent.Children.Add(new WeakReference(objectCacheItem));

                        mLoadingStack.Add(objectCacheItem);
                        objectCacheItem.Parent = new WeakReference(parent);
                    }
                    if (loadedAsset == null)
                        loadedAsset = LoadFromDLC<T>(i_assetName);

                    if (typeof(T) == typeof(Effect))
                    {
                        Stream stream = OpenStream((i_assetName));
                        using (BinaryReader binReader = new BinaryReader(stream)) 
                        {
                            loadedAsset = (T)(object)new Effect(Renderer.Singleton.GraphicsDevice, binReader.ReadBytes((int)stream.Length));
                        }
                    }

                    if (loadedAsset == null && typeof(T) == typeof(ReloadableTexture))
                    {
                        loadedAsset = (T)(object)new ReloadableTexture(i_assetName);
                    }

                    if (loadedAsset == null)
                        loadedAsset = (T)LoadParisBinary(i_assetName);

                    if (loadedAsset == null)
                        loadedAsset = LoadRawData<T>(i_assetName);

                    if (loadedAsset == null)
                    {
                        if (UseCompression)
                            loadedAsset = (T)LoadCompressedJson(i_assetName);
                        else
                            loadedAsset = (T)LoadJson(i_assetName);
                    }

                    if (loadedAsset == null)
                        loadedAsset = base.Load<T>(i_assetName);



                    break;
                }
                while (false);

                if (objectCacheItem != null)
                    mLoadingStack.Remove(objectCacheItem);

                if (objectCacheItem != null && loadedAsset != null && typeof(T) != typeof(GameMenu))
                {
                    objectCacheItem.Obj = loadedAsset;
                    objectCacheItem.Children = objectCacheItem.Children.Where(x => x.IsAlive).ToList();

                    mloadedAssets.TryAdd(atname, objectCacheItem);
                    objectCacheItem.Time = watch.ElapsedMilliseconds;
                }

                if (ContextManager.Singleton != null)
                {
                
                }

                return loadedAsset;
            }
            finally
            {
                Monitor.Exit(mLock);
            }
        }

        public T LoadInternalBase<T>(string assetName)
        {
            try
            {
                EnsureLock();
                return base.Load<T>(assetName);
            }
            finally
            {
                Monitor.Exit(mLock);
            }
        }

        public bool IsPathRooted(string path)
        {
            return path.StartsWith("ResourcesIOS/Content");
        }

        protected override Stream OpenStream(string assetName)
        {
            string assetfile = GetFilePath(assetName);
            if (Path.HasExtension(assetfile))
            {
                if (FileExists(assetfile))
                {
                    Stream stream = File.OpenRead(assetfile);
                    string extension = Path.GetExtension((assetfile));
                    if (COMPRESSED_EXTENSIONS.Contains(extension))
                        return new Ionic.Zlib.DeflateStream(stream, Ionic.Zlib.CompressionMode.Decompress);

                    return stream;
                }
            }
            else
            {

                if (!ContextManager.Singleton.EditorMode)
                {
                    var exs = UseCompression ? COMPRESSED_EXTENSIONS : NOT_COMPRESSED_EXTENSIONS;
                    foreach (string exs_ in exs)
                    {
                        if (FileExists(assetfile + exs_))
                        {
                            assetfile = assetfile + exs_;
                            Stream stream = File.OpenRead(assetfile);

                            if (UseCompression)
                                return new Ionic.Zlib.DeflateStream(stream, Ionic.Zlib.CompressionMode.Decompress);
                            return stream;
                        }

                    }
                }
            }

            return base.OpenStream(assetName);
        }


        public static bool FileExists(string path)
        {

            return File.Exists(path);
        }


        void Unload(string assetName)
        {
            if (hackLoadedAssets == null)
            {
                FieldInfo loadedAssetsInstance = typeof(ContentManager).GetField("loadedAssets", BindingFlags.NonPublic | BindingFlags.Instance);
                FieldInfo disposableAssetsInstance = typeof(ContentManager).GetField("disposableAssets", BindingFlags.NonPublic | BindingFlags.Instance);

                hackLoadedAssets = (Dictionary<string, object>)loadedAssetsInstance.GetValue(this);
                hackDisposableAssets = (List<IDisposable>)disposableAssetsInstance.GetValue(this);
            }

            object asset;
            if (hackLoadedAssets.TryGetValue(assetName, out asset))
            {
                hackLoadedAssets.Remove(assetName);

                IDisposable disposable = asset as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                    hackDisposableAssets.Remove(disposable);
                }
            }
        }
        #endregion

        #region RAWDATA
        private T LoadRawData<T>(string i_sPath)
        {
            return default(T);
        }
        #endregion

        public void LogLoadedContent()
        {
        }

        public void WriteProfilingData()
        {
            foreach (var v in mloadedAssets.OrderByDescending(item => item.Value.Time))
            {
                double time = v.Value.Time;

                ObjectCacheItem parent = (v.Value.Parent.Target as ObjectCacheItem);

                double p = parent == null ? 1.0 : time / parent.Time;

                string parentText = p != 1.0 ? string.Format("/ {0:##}% of {1}", p * 100, parent.Name) : "";
            }
        }

        public void UnloadAsset(string assetname)
        {
            try
            {
                EnsureLock();
                assetname = PathManager.NormalizePath(assetname.Replace("\\\\", "\\"));

                ObjectCacheItem objectCacheItem;
                if (mloadedAssets.TryGetValue(assetname.ToLower(), out objectCacheItem))
                {
                    ParisObject o = objectCacheItem.Obj as ParisObject;
                    if (o != null)
                        o.Uninit();



                    mloadedAssets.TryRemove(assetname.ToLower(), out objectCacheItem);
                }

                Unload(assetname);
            }
            finally
            {
                Monitor.Exit(mLock);
            }
        }

        public override void Unload()
        {
            try
            {
                EnsureLock();
                foreach (var v in mloadedAssets.Values)
                {
                    ParisObject o = v.Obj as ParisObject;
                    if (o != null)
                        if(o.Initialized)
                            o.Uninit();
                }

                mLoadingStack.Clear();

                mloadedAssets.Clear();

                base.Unload();

            }
            finally
            {
                Monitor.Exit(mLock);
            }
        }

        public string GetFilePath(string assetname)
        {
            string ret = assetname;


            if (!IsPathRooted(ret))
            {
                if (!ret.StartsWith(RootDirectory))
                    ret = (RawDataMode ? RawDataPath : RootDirectory) + Path.DirectorySeparatorChar + ret;

                ret = Path.Combine("ResourcesIOS/Content", assetname);
                ret = ret.Replace("\\", "/");
            }

            return ret;
        }

        private string GetJsonPath(string assetname)
        {
            return GetFilePath(assetname) + GetJsonExtension();
        }

        private string GetJsonExtension()
        {
            bool shouldCompress = !RawDataMode && UseCompression;

            return shouldCompress ? ".zjson" : ".json";
        }

        #region Loading
        T LoadFromDLC<T>(string assetname)
        {
            foreach (DLCPack pack in m_dlc)
            {
                if (pack.Files.ContainsKey(assetname))
                {
                    T ret = default(T);
                    DLCFileInfo info = pack.Files[assetname];
                    Stream file = pack.GetFileData(assetname);
                    switch (info.Filetype)
                    {
                        case FileType.Binary:
                            ret = (T)LoadParisBinary(file);
                            break;
                        case FileType.Json:
                            ret = (T)LoadJson(file);
                            break;
                        default:
                            throw new NotImplementedException("File type not implemented for DLC");
                    }
                    file.Dispose();

                    return ret;
                }
            }
            return default(T);
        }

        private object LoadParisBinary(string assetname)
        {
            string assetfile = GetFilePath(assetname);
            bool shouldCompress = !RawDataMode;

            Console.WriteLine("a " + assetname);
            if (!Path.HasExtension(assetname))
                assetfile += (!RawDataMode && UseCompression) ? ".zpbn" : ".pbn";

            if (FileExists(assetfile))
            {
                using (Stream stream = OpenStream(assetfile))
                    return LoadParisBinary(stream);
            }
            return null;
        }

        private object LoadParisBinary(Stream stream)
        {
            return BinaryContentManager.Singleton.Load(stream);
        }

        private object LoadCompressedJson(string assetname)
        {
            object ret = null;
            string assetfile = GetJsonPath(assetname);

            Stream stream = null;
            if (mCompressedJsonCache != null && mCompressedJsonCache.ContainsKey(assetname))
            {
                MemoryStream memStream = new MemoryStream(mCompressedJsonCache[assetname]);

                stream = new Ionic.Zlib.DeflateStream(memStream, Ionic.Zlib.CompressionMode.Decompress);
            }
            else
            {
                if (FileExists(assetfile))
                {
                    if (RawDataMode)
                        stream = File.Open(assetfile, FileMode.Open, FileAccess.Read, FileShare.Read);
                    else
                        stream = new Ionic.Zlib.DeflateStream(OpenStream(assetname + ".zjson"), Ionic.Zlib.CompressionMode.Decompress);
                }
            }

            if (stream != null)
            {
                JsonSerializerHelper.Deserialize(out ret, stream, false);
                stream.Dispose();
            }

            return ret;
        }

        private object LoadJson(string assetname)
        {
            object ret = null;
            string assetfile = GetJsonPath(assetname);

            Stream stream = null;

            if (FileExists(assetfile))
            {
                stream = OpenStream(assetname + ".json");
            }

            if (stream != null)
            {
                JsonSerializerHelper.Deserialize(out ret, stream, false);
                stream.Dispose();
            }

            return ret;
        }

        private object LoadJson(Stream stream)
        {
            object ret = null;
            JsonSerializerHelper.Deserialize(out ret, stream, false);
            return ret;
        }

        private static void CopyStream(Stream src, Stream dest)
        {
            byte[] bytes = new byte[1024];
            int nRead = src.Read(bytes, 0, bytes.Length);
            while (nRead > 0)
            {
                dest.Write(bytes, 0, nRead);
                nRead = src.Read(bytes, 0, bytes.Length);
            }
            dest.Flush();
        }



        #endregion
    }
}
