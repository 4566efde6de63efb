namespace CalteRia.Physic;

public static class CollisionFlagExtensions
{
	/// <summary>
	/// True when value has at least one of the flags set.
	/// </summary>
	public static bool HasSome(this CollisionFlag value, CollisionFlag flags)
	{
		return (value & flags) != 0;
	}
}
