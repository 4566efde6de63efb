namespace CalteRia.System.Networking;

// Error associated with first party stuff. Third party (google, microsoft, etc) need to implement
// their own error handling where required since there isn't a unified interface for it. 
public enum ParisNetworkErrorMessage
{
	/// <summary>
	/// None is zero, so a default value reports no error. Keep it first.
	/// </summary>
	None,
	NoNetwork,
	CrossSaveFetchError,
	CrossSaveWriteError,
	CrossSaveDeleteError,
	AgeRestriction,
	SignedOut,
	SteamNotRunning,
	SteamCloudDisabled,
	XboxNoStorage
}
