/*
 * Loads an effect, creates its data object and applies that data through a renderer.
 */
using Microsoft.Xna.Framework.Graphics;

namespace CalteRia.Graphics.Shaders;

public interface IShader
{
	Effect Effect { get; }
	void Load();
	IShaderData CreateData();
	void ApplyData(Renderer renderer, IShaderData data);
}
