namespace CalteRia.Scene;

/// <summary>
/// Base class for scene-specific userdata.
/// </summary>
public class SceneUserdata
{
	public virtual void Init() { }

	public virtual void Uninit() { }

	public virtual void Reset() { }
}
