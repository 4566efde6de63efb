/*
 * Shader data that adds game and display resolutions and the game scale.
 */
using Microsoft.Xna.Framework;

namespace CalteRia.Graphics.Shaders;

public interface IDisplayShaderData : IShaderData
{
	Vector2 GameResolution { get; set; }

	Vector2 DisplayResolution { get; set; }

	float GameScale { get; set; }
}
