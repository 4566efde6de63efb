/*
 * Lets the iOS runtime look up managed types by numeric id and back. Type id 0 is
 * iOSPurchaseManager and id 1 is iOSServices.DismissGameCenterWhenFinished. Requests for unmanaged
 * functions are sent to a helper chosen by the id's block of ten, and both object-construction
 * calls return null.
 */
#pragma warning disable 219, 162

using System;

namespace ObjCRuntime {
	public sealed partial class __Registrar__ : IManagedRegistrar
	{
		static nint LookupUnmanagedFunctionImpl (string symbol, int id)
		{
			// For example, id 13 gives 1 and goes to the 10–19 helper, while id 5 gives 0 and
			// falls to the default.
			switch (id / 10) {       // each block of 10 has its own logic (if there's more than 10) so even thousands can probably resolve in 10 steps
				
				case 1:
					return LookupUnmanagedFunction_2_2__10_10__ (symbol, id);
				
				default:
					return LookupUnmanagedFunction_2_2__0_9__ (symbol, id);
			}
		}
		
		nint IManagedRegistrar.LookupUnmanagedFunction (string symbol, int id)
		{
			return LookupUnmanagedFunctionImpl (symbol, id);
		}

		RuntimeTypeHandle IManagedRegistrar.LookupType (uint id)
		{
			switch (id) {
				
				case 1:
					return typeof (global::iOSServices.DismissGameCenterWhenFinished).TypeHandle;
				
				// Any id other than 1, 0 included, gives iOSPurchaseManager.
				default:
					return typeof (global::iOSPurchaseManager).TypeHandle;
			}
		}

		uint IManagedRegistrar.LookupTypeId (RuntimeTypeHandle handle)
		{
			if (handle.Equals (typeof (global::iOSPurchaseManager).TypeHandle))
				return 0U;
			if (handle.Equals (typeof (global::iOSServices.DismissGameCenterWhenFinished).TypeHandle))
				return 1U;
			// A type not in the table gives uint.MaxValue.
			return uint.MaxValue;
		}

		void IManagedRegistrar.RegisterWrapperTypes (global::System.Collections.Generic.Dictionary<global::System.RuntimeTypeHandle, global::System.RuntimeTypeHandle> type)
		{
		}

		/// <summary>
		/// Returns null for every type and handle.
		/// </summary>
		INativeObject IManagedRegistrar.ConstructNSObject (RuntimeTypeHandle typeHandle, NativeHandle nativeHandle)
		{
			return null;
		}

		INativeObject IManagedRegistrar.ConstructINativeObject (RuntimeTypeHandle typeHandle, NativeHandle nativeHandle, bool owns)
		{
			return null;
		}

	}

}
