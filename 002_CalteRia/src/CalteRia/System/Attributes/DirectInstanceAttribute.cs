/*
 * Marker attribute with no members, so only its presence on a target carries meaning.
 */
using System;

namespace CalteRia.System.Attributes
{
	public class DirectInstanceAttribute : Attribute
	{
	}
}
