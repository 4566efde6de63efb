// Stand-in for Foundation's NSUserDefaults and NSUbiquitousKeyValueStore (iCloud key-value store)
// of the iOS host: both keep their values in a JSON file on this machine, under the local
// application-data folder of the running program, so values last from run to run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace Foundation
{
    /// <summary>A key-value file: string, bool, long and byte[] values, written on every change.</summary>
    sealed class KeyValueFile
    {
        readonly string path;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public KeyValueFile(string fileName)
        {
            var app = Assembly.GetEntryAssembly()?.GetName().Name ?? "App";
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), app);
            path = Path.Combine(dir, fileName);
            Load();
        }

        void Load()
        {
            if (!File.Exists(path))
                return;
            using var doc = JsonDocument.Parse(File.ReadAllBytes(path));
            foreach (var entry in doc.RootElement.EnumerateObject())
            {
                var value = entry.Value.GetProperty("value");
                switch (entry.Value.GetProperty("type").GetString())
                {
                    case "string": values[entry.Name] = value.GetString(); break;
                    case "bool": values[entry.Name] = value.GetBoolean(); break;
                    case "long": values[entry.Name] = value.GetInt64(); break;
                    case "data": values[entry.Name] = value.GetBytesFromBase64(); break;
                }
            }
        }

        void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var tmp = path + ".tmp";
            using (var stream = File.Create(tmp))
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
            {
                writer.WriteStartObject();
                foreach (var pair in values)
                {
                    writer.WriteStartObject(pair.Key);
                    switch (pair.Value)
                    {
                        case string s: writer.WriteString("type", "string"); writer.WriteString("value", s); break;
                        case bool b: writer.WriteString("type", "bool"); writer.WriteBoolean("value", b); break;
                        case long l: writer.WriteString("type", "long"); writer.WriteNumber("value", l); break;
                        case byte[] d: writer.WriteString("type", "data"); writer.WriteBase64String("value", d); break;
                    }
                    writer.WriteEndObject();
                }
                writer.WriteEndObject();
            }
            File.Move(tmp, path, true);
        }

        public object Get(string key)
        {
            lock (values)
            {
                values.TryGetValue(key, out var value);
                return value;
            }
        }

        public void Set(string key, object value)
        {
            lock (values)
            {
                values[key] = value;
                Save();
            }
        }

        public void Remove(string key)
        {
            lock (values)
            {
                if (values.Remove(key))
                    Save();
            }
        }
    }

    public class NSUserDefaults : NSObject
    {
        static readonly NSUserDefaults standard = new NSUserDefaults();

        readonly KeyValueFile store = new KeyValueFile("NSUserDefaults.json");

        public static NSUserDefaults StandardUserDefaults => standard;

        /// <summary>A string, or a number as text; null if absent or data.</summary>
        public string StringForKey(string defaultName)
        {
            switch (store.Get(defaultName))
            {
                case string s: return s;
                case bool b: return b ? "1" : "0";
                case long l: return l.ToString(System.Globalization.CultureInfo.InvariantCulture);
                default: return null;
            }
        }

        /// <summary>True for a true bool, a non-zero number, or the text YES/true/a non-zero number.</summary>
        public bool BoolForKey(string defaultName)
        {
            switch (store.Get(defaultName))
            {
                case bool b: return b;
                case long l: return l != 0;
                case string s: return s.Equals("YES", StringComparison.OrdinalIgnoreCase) || s.Equals("true", StringComparison.OrdinalIgnoreCase) || (long.TryParse(s, out var n) && n != 0);
                default: return false;
            }
        }

        public void SetString(string value, string defaultName)
        {
            if (value == null)
                store.Remove(defaultName);
            else
                store.Set(defaultName, value);
        }

        public void SetBool(bool value, string defaultName)
        {
            store.Set(defaultName, value);
        }

        public void RemoveObject(string defaultName)
        {
            store.Remove(defaultName);
        }

        /// <summary>Every change is already written to the file.</summary>
        public bool Synchronize()
        {
            return true;
        }
    }

    /// <summary>The iCloud key-value store: here one file on this machine, nothing to sync with.</summary>
    public class NSUbiquitousKeyValueStore : NSObject
    {
        static readonly NSUbiquitousKeyValueStore defaultStore = new NSUbiquitousKeyValueStore();

        readonly KeyValueFile store = new KeyValueFile("NSUbiquitousKeyValueStore.json");

        public static NSUbiquitousKeyValueStore DefaultStore => defaultStore;

        /// <summary>The request to sync is accepted; the values are already on disk.</summary>
        public bool Synchronize()
        {
            return true;
        }

        public void Remove(string aKey)
        {
            store.Remove(aKey);
        }

        public void SetData(string aKey, NSData value)
        {
            if (value == null)
                store.Remove(aKey);
            else
                store.Set(aKey, value.ToArray());
        }

        public void SetLong(string aKey, long value)
        {
            store.Set(aKey, value);
        }

        /// <summary>The data stored under the key, or null.</summary>
        public NSData GetData(string aKey)
        {
            return store.Get(aKey) is byte[] data ? NSData.FromArray(data) : null;
        }

        /// <summary>The number stored under the key, or 0.</summary>
        public long GetLong(string aKey)
        {
            switch (store.Get(aKey))
            {
                case long l: return l;
                case bool b: return b ? 1 : 0;
                default: return 0;
            }
        }
    }
}
