/*
 * Declares P/Invoke entry points into the Objective-C runtime library so managed code can send
 * messages to native objects. Each method binds to objc_msgSend or objc_msgSendSuper. Its name
 * gives the return type and then the argument types that follow the receiver and selector.
 * HelpshiftApi chooses the plain or Super variant through IsDirectBinding, which it derives from
 * this_assembly.
 */
using Foundation;
using System;
using ObjCRuntime;
using System.Runtime.InteropServices;
using System.Reflection;
using UIKit;
using CoreGraphics;
namespace ApiDefinition
{
    static class Messaging
    {
        internal const string LIBOBJC_DYLIB = "/usr/lib/libobjc.dylib";

        /// <summary>
        /// The plain variants are called with an instance's Handle, while the Super variants below
        /// are called with its SuperHandle.
        /// </summary>
        [DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public extern static IntPtr IntPtr_objc_msgSend (IntPtr receiever, IntPtr selector);

		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public extern static IntPtr IntPtr_objc_msgSendSuper (IntPtr receiever, IntPtr selector);

		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public extern static IntPtr IntPtr_objc_msgSend_IntPtr (IntPtr receiever, IntPtr selector, IntPtr arg1);

		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public extern static IntPtr IntPtr_objc_msgSendSuper_IntPtr (IntPtr receiever, IntPtr selector, IntPtr arg1);

		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public extern static void void_objc_msgSend_NativeHandle_NativeHandle_NativeHandle (IntPtr receiver, IntPtr selector, NativeHandle arg1, NativeHandle arg2, NativeHandle arg3);

		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public extern static void void_objc_msgSendSuper_NativeHandle_NativeHandle_NativeHandle (IntPtr receiver, IntPtr selector, NativeHandle arg1, NativeHandle arg2, NativeHandle arg3);

		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public extern static void void_objc_msgSend_NativeHandle_NativeHandle (IntPtr receiver, IntPtr selector, NativeHandle arg1, NativeHandle arg2);

		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public extern static void void_objc_msgSendSuper_NativeHandle_NativeHandle (IntPtr receiver, IntPtr selector, NativeHandle arg1, NativeHandle arg2);

        /// <summary>
        /// HelpshiftApi constructors compare this with GetType().Assembly, and a match sets
        /// IsDirectBinding so calls go to Handle directly.
        /// </summary>
        internal static Assembly this_assembly = typeof (Messaging).Assembly;
    }
}
