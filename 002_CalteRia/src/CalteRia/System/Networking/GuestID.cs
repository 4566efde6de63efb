/*
 * Guest slots as single bits. All combines Main and the five guests as 0b0011_1111.
 */
using System;

namespace CalteRia.System.Networking;

// For split screen
[Flags]
public enum GuestID
{
	Main   = 0b0000_0001,
	One    = 0b0000_0010,
	Two    = 0b0000_0100,
	Three  = 0b0000_1000,
	Four   = 0b0001_0000,
	Five   = 0b0010_0000,
	All    = 0b0011_1111,
	None   = 0b0000_0000,
}
