namespace CalteRia.System.DLC;

public enum FileType
{
	Binary,          // This is the default save type for save loading
	Json,            // UTF8 text, supports indentation
	XNB,
	/// <summary>
	/// None is last rather than zero, so an unset FileType is Binary.
	/// </summary>
	None
}
