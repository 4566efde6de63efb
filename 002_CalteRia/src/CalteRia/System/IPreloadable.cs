namespace CalteRia.System;

// Options for preloading mainly loaded, but can also be for spanning
// Acts like a simple progress bar as well
// Using a float since doesn't matter what preload function you're calling. 
public interface IPreloadable
{
	float Progress { get; }
	/// <summary>
	/// A boolean alongside Progress, so completion need not be inferred from the float.
	/// </summary>
	bool Preloaded { get; }
	void Preload();
}
