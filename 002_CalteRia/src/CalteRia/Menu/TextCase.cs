/*
 * Case to apply to menu text: unchanged, lower or upper.
 */
namespace CalteRia.Menu;

public enum TextCase
{
	Normal,
	Lowercase,
	Uppercase
}
