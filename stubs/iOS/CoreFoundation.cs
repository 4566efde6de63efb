// Stand-in for the CoreFoundation namespace of the iOS host: CFString's native string helpers (as
// the Helpshift binding passes strings to objc_msgSend), CFRunLoop and DispatchQueue.
using System;
using System.Runtime.InteropServices;
using Foundation;
using ObjCRuntime;

namespace CoreFoundation
{
    public class CFString
    {
        /// <summary>A native copy of the string (here a UTF-8 C string) that the caller owns and
        /// gives back with ReleaseNative. Null gives a zero handle.</summary>
        public static NativeHandle CreateNative(string value)
        {
            return value == null ? NativeHandle.Zero : Marshal.StringToCoTaskMemUTF8(value);
        }

        public static void ReleaseNative(NativeHandle handle)
        {
            if (handle != NativeHandle.Zero)
                Marshal.FreeCoTaskMem(handle);
        }
    }

    public class CFRunLoop
    {
        [ThreadStatic]
        static CFRunLoop current;

        /// <summary>The run loop of the calling thread.</summary>
        public static CFRunLoop Current => current ??= new CFRunLoop();

        public static NSString ModeCommon { get; } = new NSString("kCFRunLoopCommonModes");
    }

    public class DispatchQueue
    {
        DispatchQueue(string label)
        {
            Label = label;
        }

        public string Label { get; }

        public static DispatchQueue MainQueue { get; } = new DispatchQueue("com.apple.main-thread");
    }
}
