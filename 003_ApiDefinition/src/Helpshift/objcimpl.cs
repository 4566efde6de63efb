/*
 * Wraps the native HelpshiftApi class as a managed NSObject and exposes two of its methods by
 * converting managed arguments into native handles for a message send. Every constructor sets
 * IsDirectBinding, and both methods branch on it. Types declared in this assembly send to Handle,
 * while subclasses from other assemblies send to SuperHandle. __Registrar__ answers runtime
 * lookups for the single HelpshiftApi type.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Foundation;
using ObjCRuntime;
using ApiDefinition;
#nullable enable

namespace Helpshift {
	// @interface HelpshiftApi : NSObject
	[Register ("HelpshiftApi", true)]
	public unsafe class HelpshiftApi : NSObject, INSObjectFactory, INativeObject {
		/// <summary>
		/// Looked up by class name once, when the type initializes, and returned by ClassHandle for
		/// every instance.
		/// </summary>
		static readonly NativeHandle class_ptr = Class.GetHandle ("HelpshiftApi");

		public override NativeHandle ClassHandle => class_ptr;

		[Export ("init")]
		[EditorBrowsable (EditorBrowsableState.Never)]
		[CompilerGenerated]
		public HelpshiftApi () : base (NSObjectFlag.Empty)
		{
			// InitializeHandle stores the pointer that init returns, together with the selector
			// name.
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;

			if (IsDirectBinding) {
				InitializeHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("init")), "init");
			} else {
				InitializeHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("init")), "init");
			}
		}

		[CompilerGenerated]
		[EditorBrowsable (EditorBrowsableState.Never)]
		protected HelpshiftApi (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		/// <summary>
		/// Wraps an existing native pointer without sending init, and both construct helpers and
		/// the registrar call this overload.
		/// </summary>
		[CompilerGenerated]
		[EditorBrowsable (EditorBrowsableState.Never)]
		protected internal HelpshiftApi (NativeHandle handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		// -(void)installWithPlatformId:(NSString * _Nonnull)platformId domain:(NSString * _Nonnull)domain config:(NSDictionary * _Nonnull)config;
		[CompilerGenerated]
		[Export ("installWithPlatformId:domain:config:")]
		public virtual void InstallWithPlatformId (string platformId, string domain, NSDictionary config)
		{
			// The strings are checked here, while config is checked by GetNonNullHandle, which is
			// given its parameter name.
			if (platformId is null)
				throw new ArgumentNullException (nameof (platformId));
			if (domain is null)
				throw new ArgumentNullException (nameof (domain));

			var nativeconfig = config.GetNonNullHandle (nameof (config));

			// Both strings become native CFString handles, and this method releases them after the
			// send.
			var arg0 = CoreFoundation.CFString.CreateNative (platformId);
			var arg1 = CoreFoundation.CFString.CreateNative (domain);
			// Arguments go in selector order: platformId, domain, then config.
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_NativeHandle_NativeHandle_NativeHandle (this.Handle, Selector.GetHandle ("installWithPlatformId:domain:config:"), arg0, arg1, nativeconfig);
			} else {
				Messaging.void_objc_msgSendSuper_NativeHandle_NativeHandle_NativeHandle (this.SuperHandle, Selector.GetHandle ("installWithPlatformId:domain:config:"), arg0, arg1, nativeconfig);
			}
			CoreFoundation.CFString.ReleaseNative (arg0);
			CoreFoundation.CFString.ReleaseNative (arg1);
		}

		// -(void)showFAQsWithViewController:(UIViewController * _Nonnull)viewController config:(NSDictionary * _Nonnull)config;
		[CompilerGenerated]
		[Export ("showFAQsWithViewController:config:")]
		public virtual void ShowFAQsWithViewController (UIKit.UIViewController viewController, NSDictionary config)
		{
			// Only existing handles are passed, so nothing is released afterwards, unlike the
			// strings in InstallWithPlatformId.
			var nativeviewController = viewController.GetNonNullHandle (nameof (viewController));
			var nativeconfig = config.GetNonNullHandle (nameof (config));
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_NativeHandle_NativeHandle (this.Handle, Selector.GetHandle ("showFAQsWithViewController:config:"), nativeviewController, nativeconfig);
			} else {
				Messaging.void_objc_msgSendSuper_NativeHandle_NativeHandle (this.SuperHandle, Selector.GetHandle ("showFAQsWithViewController:config:"), nativeviewController, nativeconfig);
			}
		}

		public static NSObject _Xamarin_ConstructNSObject (NativeHandle nativeHandle)
		{
			return new HelpshiftApi (nativeHandle);
		}

		/// <summary>
		/// When owns is true, the new wrapper is passed to Runtime.TryReleaseINativeObject before
		/// it is returned.
		/// </summary>
		public static INativeObject _Xamarin_ConstructINativeObject (NativeHandle nativeHandle, bool owns)
		{
			var instance = new HelpshiftApi (nativeHandle);
			if (instance is not null && owns)
				Runtime.TryReleaseINativeObject (instance);
			return instance;
		}
	}
}

namespace ObjCRuntime {
	public sealed class __Registrar__ : IManagedRegistrar {
		public __Registrar__ ()
		{
		}

		/// <summary>
		/// Returns -1 for every symbol and id.
		/// </summary>
		nint IManagedRegistrar.LookupUnmanagedFunction (string symbol, int id)
		{
			return -1;
		}

		/// <summary>
		/// Any id resolves to HelpshiftApi, not just 0.
		/// </summary>
		RuntimeTypeHandle IManagedRegistrar.LookupType (uint id)
		{
			return typeof (global::Helpshift.HelpshiftApi).TypeHandle;
		}

		uint IManagedRegistrar.LookupTypeId (RuntimeTypeHandle handle)
		{
			// HelpshiftApi has id 0, and any other type gets uint.MaxValue.
			if (handle.Equals (typeof (global::Helpshift.HelpshiftApi).TypeHandle))
				return 0;

			return uint.MaxValue;
		}

		void IManagedRegistrar.RegisterWrapperTypes (System.Collections.Generic.Dictionary<RuntimeTypeHandle, RuntimeTypeHandle> type)
		{
		}

		INativeObject IManagedRegistrar.ConstructNSObject (RuntimeTypeHandle typeHandle, NativeHandle nativeHandle)
		{
			// Only HelpshiftApi is built here, and other types yield null.
			if (typeHandle.Equals (typeof (global::Helpshift.HelpshiftApi).TypeHandle))
				return new global::Helpshift.HelpshiftApi (nativeHandle);

			return null;
		}

		/// <summary>
		/// Returns null for every type, whatever owns is.
		/// </summary>
		INativeObject IManagedRegistrar.ConstructINativeObject (RuntimeTypeHandle typeHandle, NativeHandle nativeHandle, bool owns)
		{
			return null;
		}
	}
}
