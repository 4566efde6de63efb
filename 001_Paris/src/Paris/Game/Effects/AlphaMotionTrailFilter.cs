/*
 * Gives each trail item a colour by fading only the alpha of a fixed fill colour. No shader is
 * used, so Shader, ShaderData and UpdateShader do nothing.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Graphics;
using CalteRia.Graphics.Shaders;

namespace Paris.Game.Effects
{
	/// <summary>
	/// Trail filter whereby we only fade the alpha, for otherwise non-textured trails like primitives.
	/// </summary>
	public class AlphaMotionTrailFilter : IMotionTrailFilter
	{
		public Color FillColor { get; set; } = Color.Blue;
		
		public AlphaMotionTrailFilter()
		{
		}

		public IShader Shader
		{
			get { return null; }
		}

		public IShaderData ShaderData
		{
			get { return null; }
		}

		public Color GetColor(MotionTrail trail, int index, int count)
		{
			if (count == 0)
			{
				return Color.Transparent; 
			}
			
			// Alpha grows linearly with index: with count 4 and alpha 255, index 0 gets 63 and
			// index 3 gets the full 255.
			return Color.FromNonPremultiplied((int)FillColor.R, (int)FillColor.G, (int)FillColor.B, (int)(((float)(index + 1) / (float)count) * FillColor.A));
		}

		public void UpdateShader(Renderer renderer, MotionTrail trail, MotionTrailItem item, int index, int count)
		{
		}
	}
}
