/*
 * Display shader that also binds a noise texture. Load resolves the NoiseTexture parameter and
 * loads the global noise texture from content. Each ApplyData then binds that same texture after
 * the inherited display parameters.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Context;
using CalteRia.Graphics.Playfield;

namespace CalteRia.Graphics.Shaders
{
    public class VCRShaderData : DisplayShaderData<VCRShaderData>
    {
        public VCRShaderData()
        {

        }
    }
    public class VCRShader : DisplayShader<VCRShader, VCRShaderData>
    {
        public const float LOOP_DURATION = 60 * 8; // 8 seconds.

        Texture2D _noiseTexture;
        EffectParameter _noiseTextureParam;

        public VCRShader(string path) : base(path)
        {

        }

        public override void Load()
        {
            base.Load();

            _noiseTextureParam = _effect.FindParameter("NoiseTexture");

            _noiseTexture = ContextManager.Singleton.LoadContent<Texture2D>(@"Global\NoiseTexture");
        }

        public override void ApplyData(Renderer renderer, VCRShaderData data)
        {
            base.ApplyData(renderer, data);

            // The texture is bound again on every apply, not only once in Load.
            _noiseTextureParam?.SetValue(_noiseTexture);
        }
    }
}
