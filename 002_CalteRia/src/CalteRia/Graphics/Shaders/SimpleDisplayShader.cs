/*
 * Concrete display shader with no extra parameters: it uses only the resolution, scale, colour,
 * timer and matrix parameters inherited from DisplayShader and Shader.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Context;
using CalteRia.Graphics.Playfield;

namespace CalteRia.Graphics.Shaders
{
    public class SimpleDisplayShaderData : DisplayShaderData<SimpleDisplayShaderData>
    {
        public SimpleDisplayShaderData()
        {

        }
    }
    public class SimpleDisplayShader : DisplayShader<SimpleDisplayShader, SimpleDisplayShaderData>
    {
        public SimpleDisplayShader(string path) : base(path)
        {

        }
    }
}
