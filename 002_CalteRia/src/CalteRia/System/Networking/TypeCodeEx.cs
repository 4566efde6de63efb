namespace CalteRia.System.Networking;

// Override for a couple of types. Truncates the typecode to a byte and instead of adding more enums beyond.
public enum TypeCodeEx
{
	// TypeCode.Object
	ByteArray = 255
}
