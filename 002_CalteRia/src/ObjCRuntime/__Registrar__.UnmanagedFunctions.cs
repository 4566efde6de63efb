#pragma warning disable 219, 162

using System;

namespace ObjCRuntime {
	public sealed partial class __Registrar__ : IManagedRegistrar
	{
		// The blocks of ids that LookupUnmanagedFunctionImpl dispatches to. An id would name the
		// unmanaged entry point of an exported method; no such entry point is generated in this
		// build (the objc stand-in never calls back into managed code), so every symbol and id is
		// unknown: -1, as for an id outside every block.
		static nint LookupUnmanagedFunction_2_2__0_9__ (string symbol, int id)
		{
			return -1;
		}

		static nint LookupUnmanagedFunction_2_2__10_10__ (string symbol, int id)
		{
			return -1;
		}
	}
}
