namespace CalteRia.System.Networking;

// Comparison operator used for Session arguments
public enum NetworkFindComparion
{
	/// <summary>
	/// Equal is zero, so a default comparison tests equality.
	/// </summary>
	Equal,
	Notequal,
	Greaterthan,
	Greaterthanorequal,
	Lessthan,
	Lessthanorequal,
	Distance,
	Anyof,
	Notanyof,
	Oneof,
	Notoneof,
	Contains
}
