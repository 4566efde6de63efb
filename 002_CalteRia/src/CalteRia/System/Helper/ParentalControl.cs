/*
 * Reports whether online interaction is allowed; as written, it answers true without any check.
 */
using Paris.System;
using Paris.System.Input;
using Microsoft.Xna.Framework;
using CalteRia;
using Paris.System.Helper;
using CalteRia.System.Networking;
using CalteRia.System.DLC;

namespace CalteRia.System.Helper
{
	public static class ParentalControl
	{		
		public static bool AllowOnlineInteraction()
		{
			return true;
		}
	}
}
