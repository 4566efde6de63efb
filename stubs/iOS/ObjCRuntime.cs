// Stand-in for the ObjCRuntime namespace of the iOS host (Xamarin/.NET for iOS): native handles,
// classes, selectors and the managed registrar interface, as the Helpshift binding (003) and the
// app's registrar use them. There is no Objective-C runtime here: class and selector handles are
// interned C strings, and messages go to the objc stand-in library (stubs/iOS/objc/objcstub.c).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ObjCRuntime
{
    /// <summary>A native pointer (object, class, selector) as the binding passes it around.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public readonly struct NativeHandle : IEquatable<NativeHandle>
    {
        readonly IntPtr handle;

        public static NativeHandle Zero => default;

        public NativeHandle(IntPtr handle)
        {
            this.handle = handle;
        }

        public IntPtr Handle => handle;

        public static implicit operator IntPtr(NativeHandle value) => value.handle;
        public static implicit operator NativeHandle(IntPtr value) => new NativeHandle(value);

        public static bool operator ==(NativeHandle left, NativeHandle right) => left.handle == right.handle;
        public static bool operator !=(NativeHandle left, NativeHandle right) => left.handle != right.handle;

        public bool Equals(NativeHandle other) => handle == other.handle;
        public override bool Equals(object obj) => obj is NativeHandle other && Equals(other);
        public override int GetHashCode() => handle.GetHashCode();
        public override string ToString() => "0x" + handle.ToString("x");
    }

    public interface INativeObject
    {
        NativeHandle Handle { get; }
    }

    public static class NativeObjectExtensions
    {
        /// <summary>The handle of an argument that must be there: null throws ArgumentNullException,
        /// a released object (zero handle) ObjectDisposedException.</summary>
        public static NativeHandle GetNonNullHandle(this INativeObject self, string argumentName)
        {
            if (self == null)
                throw new ArgumentNullException(argumentName);
            if (self.Handle == NativeHandle.Zero)
                throw new ObjectDisposedException(self.GetType().ToString());
            return self.Handle;
        }
    }

    /// <summary>Interns a name once as a native C string, so that one name always gives the same
    /// handle (as objc_getClass and sel_registerName do).</summary>
    sealed class NameTable
    {
        readonly ConcurrentDictionary<string, IntPtr> names = new ConcurrentDictionary<string, IntPtr>();

        public IntPtr Get(string name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));
            // Interned names live as long as the process, like the runtime's own tables.
            return names.GetOrAdd(name, n => Marshal.StringToHGlobalAnsi(n));
        }
    }

    public class Class
    {
        static readonly NameTable classes = new NameTable();

        public static NativeHandle GetHandle(string name)
        {
            return classes.Get(name);
        }
    }

    public class Selector : INativeObject
    {
        static readonly NameTable selectors = new NameTable();

        public Selector(string name)
        {
            Name = name;
            Handle = GetHandle(name);
        }

        public string Name { get; }

        public NativeHandle Handle { get; }

        public static NativeHandle GetHandle(string name)
        {
            return selectors.Get(name);
        }
    }

    public static class Runtime
    {
        /// <summary>Gives up a native reference that the caller was handed. The stand-in runtime
        /// keeps no reference counts (native blocks are freed with their managed wrapper), so
        /// there is nothing to release.</summary>
        public static void TryReleaseINativeObject(INativeObject obj)
        {
        }
    }

    /// <summary>What the generated managed registrar (__Registrar__) answers to the runtime.</summary>
    public interface IManagedRegistrar
    {
        IntPtr LookupUnmanagedFunction(string symbol, int id);
        RuntimeTypeHandle LookupType(uint id);
        uint LookupTypeId(RuntimeTypeHandle handle);
        void RegisterWrapperTypes(Dictionary<RuntimeTypeHandle, RuntimeTypeHandle> type);
        INativeObject ConstructNSObject(RuntimeTypeHandle typeHandle, NativeHandle nativeHandle);
        INativeObject ConstructINativeObject(RuntimeTypeHandle typeHandle, NativeHandle nativeHandle, bool owns);
    }
}
