namespace CalteRia.System.Networking;

// Based on PS5 errors, but should reuse that for other platforms.
public enum CantConnectError
{
	SignedOut,
	MissingPSPlus,
	AgeRestriction,
	SystemUpdateRequired,
	ApplicationUpdateRequired,
	/// <summary>
	/// Count equals the number of errors (5), usable for array sizing.
	/// </summary>
	Count
}
