namespace Paris.System.Input;

// Used to record to a file or playback from a file for the content recorder and for networking.
public enum RecordType
{
	None,
	ValuesOnly,
	TriggersOnly,
	/// <summary>
	/// None is zero, so an unset record type is None.
	/// </summary>
	All
}
