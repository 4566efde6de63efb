using Microsoft.Xna.Framework;

namespace CalteRia.Graphics.Shaders;

// Base shader data - shader data is an object that represents the numerical parameters the shader needs
// Most shaders only need a world view projection and diffuse color, but some shaders need more, so
// the derived interfaces add extra parameters as needed
public interface IShaderData
{
	Matrix WorldViewProjection { get; set; }

	Color DiffuseColor { get; set; }

	/// <summary>
	/// Timer sits in the base contract, so every shader data object must provide it.
	/// </summary>
	float Timer { get; set; }
}
