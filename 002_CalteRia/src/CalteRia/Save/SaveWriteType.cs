/*
 * Format used to write save data: binary or JSON.
 */
namespace CalteRia.Save;

public enum SaveWriteType
{
	Binary,
	Json
}
