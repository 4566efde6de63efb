/*
 * Tints each trail item with one colour from a list through a tinted flash shader in trail mode,
 * optionally re-hued. GetColor returns white, and the one shared shader data object is rewritten
 * on every UpdateShader call.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia;
using CalteRia.Graphics;
using CalteRia.Graphics.Shaders;

namespace Paris.Game.Effects
{
	public class TintedFlashMotionTrailFilter : IMotionTrailFilter
	{
		private TintedFlashShader _shader;

		private TintedFlashShaderData _shaderData;

		public TintedFlashMotionTrailFilter(TintedFlashShader shader)
		{
			_shader = shader;
			_shaderData = (TintedFlashShaderData)shader.CreateData();
			FlashMode = TintedFlashMode.Trail;
			FlashColors = new List<Color>() { Color.Red };
		}

		public List<Color> FlashColors { get; set; }

		/// <summary>
		/// Can override color with an adjusted hue. Useful when you want to simulate actual palette swapping.
		/// </summary>
		public int? HueOverride { get; set; } = null;

		/// <summary>
		/// Private and set to Trail by the constructor, so callers cannot change the flash mode.
		/// </summary>
		TintedFlashMode FlashMode { get; set; }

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
			List<Color> col = FlashColors;
			if (col == null || col.Count == 0)
			{
				// With no colours, the shader data keeps whatever the previous call wrote.
				return;
			}

			float interp = (float)index / (float)count;
			// With 3 colours and count 6, index 0 gives colour 2, and index 4 gives interp 0.67,
			// scaled to 2, so colour 0.
			int colorIndex = col.Count - 1 - (int)ParisMath.Clamp(interp * col.Count, 0f, col.Count - 1f);

			Color c = col[colorIndex];

			if (HueOverride != null)
			{
				// apply hue globally
				c = ColorHelper.WithHue(c, HueOverride.Value);
			}

			_shaderData.FlashColor = c;
			_shaderData.FlashMode = FlashMode;
		}
	}
}
