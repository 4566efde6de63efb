/*
 * Pooled object with active and pending-release flags and a Release method.
 */
namespace CalteRia.System.Utilities;

public interface IPoolable
{
	bool Active { get; set; }

	bool ShouldRelease { get; set; }

	void Release();
}
