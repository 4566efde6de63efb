/*
 * Picks one palette per trail item and loads up to four of its colours into a palette flash
 * shader. GetColor stays white, so the shader alone sets the colours. Every call overwrites one
 * shared shader data object, so its values hold only for the item last passed in.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia;
using CalteRia.Graphics;
using CalteRia.Graphics.Shaders;

namespace Paris.Game.Effects
{
	/// <summary>
	/// Trail filter using the palette flash shader.
	/// </summary>
	public class PaletteTrailFilter : IMotionTrailFilter
	{
		public Color[][] _palettes;

		PaletteFlashShader _shader;

		PaletteFlashShaderData _shaderData;

		public PaletteTrailFilter(PaletteFlashShader shader, Color[][] palettes)
		{
			_shader = shader;
			_shaderData = (PaletteFlashShaderData)shader.CreateData();
			_palettes = palettes;
		}

		public IShader Shader
		{
			get { return _shader; }
		}

		public IShaderData ShaderData
		{
			get { return _shaderData; }
		}

		public Color GetColor(MotionTrail trail, int index, int count)
		{
			return Color.White;
		}

		public void UpdateShader(Renderer renderer, MotionTrail trail, MotionTrailItem item, int index, int count)
		{
			float interp = (float)index / (float)count;
			// Higher indices map to earlier palettes: with 4 palettes and count 8, index 0 gives
			// palette 3, and index 2 gives interp 0.25, scaled to 1, so palette 2.
			int colorIndex = _palettes.Length - 1 - (int)ParisMath.Clamp(interp * _palettes.Length, 0f, _palettes.Length - 1f);
			Color[] col = _palettes[colorIndex];

			if (col.Length > 0)
			{
				// Each index is capped at the last entry, so a two-colour palette fills Color2 and
				// Color3 with its second colour.
				_shaderData.Color0 = col[Math.Min(0, col.Length - 1)];
				_shaderData.Color1 = col[Math.Min(1, col.Length - 1)];
				_shaderData.Color2 = col[Math.Min(2, col.Length - 1)];
				_shaderData.Color3 = col[Math.Min(3, col.Length - 1)];
			}
			_shaderData.ColorsUsed = col.Length;
		}
	}
}
