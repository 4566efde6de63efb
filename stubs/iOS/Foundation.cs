// Stand-in for the Foundation framework of the iOS host (Xamarin/.NET for iOS binding): NSObject
// and the value classes (NSString, NSDictionary, NSArray, NSSet, NSData, NSNumber, NSError, NSUrl,
// NSUuid, ...) as the game's iOS code uses them, and NSBundle for the app on this machine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using ObjCRuntime;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public RegisterAttribute(string name, bool isWrapper)
        {
            Name = name;
            IsWrapper = isWrapper;
        }

        public string Name { get; }
        public bool IsWrapper { get; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string selector)
        {
            Selector = selector;
        }

        public string Selector { get; }
    }

    /// <summary>Marks the constructor that only allocates: the subclass sends init itself.</summary>
    public sealed class NSObjectFlag
    {
        public static readonly NSObjectFlag Empty = null;
    }

    /// <summary>Implemented by bound classes that the registrar can construct around a handle.</summary>
    public interface INSObjectFactory
    {
    }

    /// <summary>
    /// Every object owns a small native block whose first word is its class handle (the "isa" of an
    /// Objective-C object), so that its handle can be messaged through the objc stand-in library.
    /// </summary>
    public class NSObject : INativeObject
    {
        static readonly NativeHandle nsobject_class = Class.GetHandle("NSObject");

        NativeHandle handle;
        IntPtr allocated;   // the block this wrapper allocated (freed with it)
        IntPtr superBlock;  // struct objc_super { receiver, super_class } for super sends

        public NSObject()
        {
            // alloc + init: the stand-in init leaves the block as it is.
            handle = Alloc();
            IsDirectBinding = true;
        }

        protected NSObject(NSObjectFlag x)
        {
            // alloc only; the subclass sends init and hands the result to InitializeHandle.
            handle = Alloc();
        }

        protected internal NSObject(NativeHandle handle)
        {
            this.handle = handle;
        }

        ~NSObject()
        {
            if (allocated != IntPtr.Zero)
                Marshal.FreeHGlobal(allocated);
            if (superBlock != IntPtr.Zero)
                Marshal.FreeHGlobal(superBlock);
        }

        IntPtr Alloc()
        {
            allocated = Marshal.AllocHGlobal(IntPtr.Size);
            Marshal.WriteIntPtr(allocated, ClassHandle);
            return allocated;
        }

        public virtual NativeHandle ClassHandle => nsobject_class;

        public NativeHandle Handle => handle;

        /// <summary>Points at an objc_super for this object: a send through it starts the method
        /// lookup at the native superclass.</summary>
        public NativeHandle SuperHandle
        {
            get
            {
                if (superBlock == IntPtr.Zero)
                {
                    superBlock = Marshal.AllocHGlobal(2 * IntPtr.Size);
                    Marshal.WriteIntPtr(superBlock, 0, handle);
                    Marshal.WriteIntPtr(superBlock, IntPtr.Size, ClassHandle);
                }
                return superBlock;
            }
        }

        protected bool IsDirectBinding { get; set; }

        /// <summary>Takes the object that init returned; init returning nil is an error.</summary>
        protected void InitializeHandle(NativeHandle handle, string initSelector)
        {
            if (handle == NativeHandle.Zero)
                throw new Exception($"Could not initialize an instance of the type '{GetType().FullName}': the native '{initSelector}' method returned nil.");
            this.handle = handle;
        }

        /// <summary>Runs the action on the main thread and waits for it. The stand-in host has no
        /// separate UI thread (its UIKit objects are not bound to one), so it runs right here.</summary>
        public void InvokeOnMainThread(Action action)
        {
            action();
        }
    }

    public struct NSRange
    {
        public nint Location;
        public nint Length;

        public NSRange(nint start, nint len)
        {
            Location = start;
            Length = len;
        }
    }

    public class NSString : NSObject
    {
        readonly string value;

        public NSString(string str)
        {
            if (str == null)
                throw new ArgumentNullException(nameof(str));
            value = str;
        }

        /// <summary>The string with the characters in range replaced by replacement
        /// (stringByReplacingCharactersInRange:withString:).</summary>
        public NSString Replace(NSRange range, NSString replacement)
        {
            return new NSString(value.Remove((int)range.Location, (int)range.Length).Insert((int)range.Location, replacement.value));
        }

        public static implicit operator string(NSString str) => str?.value;
        public static explicit operator NSString(string str) => str == null ? null : new NSString(str);

        public override bool Equals(object obj) => obj is NSString other && other.value == value;
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => value;
    }

    public class NSNumber : NSObject
    {
        readonly double value;

        internal NSNumber(double value)
        {
            this.value = value;
        }

        public int Int32Value => (int)value;

        public override string ToString() => value.ToString(CultureInfo.InvariantCulture);
    }

    public class NSDecimalNumber : NSNumber
    {
        internal NSDecimalNumber(decimal value) : base((double)value)
        {
        }
    }

    public class NSLocale : NSObject
    {
        internal NSLocale(string currencyCode)
        {
            CurrencyCode = currencyCode;
        }

        public string CurrencyCode { get; }
    }

    public class NSDictionary : NSObject
    {
        readonly Dictionary<NSObject, NSObject> entries = new Dictionary<NSObject, NSObject>();

        public NSDictionary()
        {
        }

        /// <summary>Keys and objects pair by index.</summary>
        internal NSDictionary(NSObject[] keys, NSObject[] objects)
        {
            if (keys == null)
                throw new ArgumentNullException(nameof(keys));
            if (objects == null)
                throw new ArgumentNullException(nameof(objects));
            if (keys.Length != objects.Length)
                throw new ArgumentException("The keys and objects arrays have different sizes");
            for (int i = 0; i < keys.Length; i++)
                entries[keys[i]] = objects[i];
        }

        /// <summary>The object stored under key, or null.</summary>
        public NSObject this[NSObject key]
        {
            get
            {
                entries.TryGetValue(key, out var value);
                return value;
            }
        }
    }

    public class NSDictionary<TKey, TValue> : NSDictionary
        where TKey : class, INativeObject
        where TValue : class, INativeObject
    {
        public NSDictionary(TKey[] keys, TValue[] values)
            : base(Array.ConvertAll(keys, k => (NSObject)(object)k), Array.ConvertAll(values, v => (NSObject)(object)v))
        {
        }
    }

    public class NSArray : NSObject
    {
        internal readonly NSObject[] Items;

        NSArray(NSObject[] items)
        {
            Items = items;
        }

        public static NSArray FromStrings(IReadOnlyList<string> items)
        {
            var objects = new NSObject[items.Count];
            for (int i = 0; i < objects.Length; i++)
                objects[i] = new NSString(items[i]);
            return new NSArray(objects);
        }
    }

    public class NSSet : NSObject
    {
        internal readonly HashSet<NSObject> Items;

        NSSet(HashSet<NSObject> items)
        {
            Items = items;
        }

        /// <summary>A set of the given objects (each once).</summary>
        public static NSSet MakeNSObjectSet<T>(T[] values) where T : class, INativeObject
        {
            var items = new HashSet<NSObject>();
            foreach (var v in values)
                items.Add((NSObject)(object)v);
            return new NSSet(items);
        }
    }

    public class NSData : NSObject
    {
        readonly byte[] bytes;

        NSData(byte[] bytes)
        {
            this.bytes = bytes;
        }

        /// <summary>A copy of the buffer.</summary>
        public static NSData FromArray(byte[] buffer)
        {
            return new NSData((byte[])buffer.Clone());
        }

        public byte[] ToArray()
        {
            return (byte[])bytes.Clone();
        }
    }

    public class NSError : NSObject
    {
        internal NSError(string domain, nint code, string description, string failureReason = null)
        {
            Domain = domain;
            Code = code;
            LocalizedDescription = description;
            LocalizedFailureReason = failureReason;
        }

        public string Domain { get; }
        public nint Code { get; }
        public string LocalizedDescription { get; }
        public string LocalizedFailureReason { get; }

        public override string ToString() => $"Error Domain={Domain} Code={Code} \"{LocalizedDescription}\"";
    }

    public class NSUrl : NSObject
    {
        readonly string absolute;

        public NSUrl(string urlString)
        {
            if (urlString == null)
                throw new ArgumentNullException(nameof(urlString));
            absolute = urlString;
        }

        internal static NSUrl FromPath(string path, bool isDirectory)
        {
            var url = new Uri(path).AbsoluteUri;
            if (isDirectory && !url.EndsWith("/"))
                url += "/";
            return new NSUrl(url);
        }

        /// <summary>The file system path of a file: URL, else null.</summary>
        internal string Path
        {
            get
            {
                return Uri.TryCreate(absolute, UriKind.Absolute, out var uri) && uri.IsFile ? uri.LocalPath : null;
            }
        }

        public override string ToString() => absolute;
    }

    public class NSUrlRequest : NSObject
    {
        public NSUrlRequest(NSUrl url)
        {
            Url = url;
        }

        internal NSUrl Url { get; }
    }

    public class NSUuid : NSObject
    {
        readonly Guid value = Guid.NewGuid();

        /// <summary>The UUID in the canonical upper-case form, e.g. E621E1F8-C36C-495A-93FC-0C247A3E6E5F.</summary>
        public override string ToString() => value.ToString("D").ToUpperInvariant();
    }

    /// <summary>
    /// The app bundle is the folder the program runs from. Its Info.plist values come from the
    /// program's assembly version (major.minor.build, and the revision as the build number).
    /// </summary>
    public class NSBundle : NSObject
    {
        readonly string path;

        NSBundle(string path, Assembly assembly)
        {
            this.path = path.TrimEnd('/', '\\');
            var version = assembly?.GetName().Version ?? new Version(1, 0, 0, 0);
            InfoDictionary = new NSDictionary(
                new NSObject[] { new NSString("CFBundleShortVersionString"), new NSString("CFBundleVersion") },
                new NSObject[] { new NSString($"{version.Major}.{version.Minor}.{Math.Max(version.Build, 0)}"), new NSString(Math.Max(version.Revision, 0).ToString(CultureInfo.InvariantCulture)) });
        }

        public static NSBundle MainBundle { get; } = new NSBundle(AppContext.BaseDirectory, Assembly.GetEntryAssembly());

        public NSDictionary InfoDictionary { get; }

        public string ResourcePath => path;

        public NSUrl ResourceUrl => NSUrl.FromPath(path, true);
    }

    /// <summary>
    /// A Bonjour service. Publishing needs no permission on this machine, so it is reported as
    /// published at once; nothing is announced on the network.
    /// </summary>
    public class NSNetService : NSObject
    {
        bool published;

        public NSNetService(string domain, string type, string name, int port)
        {
            Domain = domain;
            Type = type;
            Name = name;
            Port = port;
        }

        public string Domain { get; }
        public string Type { get; }
        public string Name { get; }
        public int Port { get; }

        public event EventHandler Published;

        public void Publish()
        {
            if (published)
                return;
            published = true;
            Published?.Invoke(this, EventArgs.Empty);
        }

        public void Stop()
        {
            published = false;
        }
    }
}
