/*
 * Display shader with a warp toggle: CRTShaderData carries WarpEnabled, and CRTShader looks up the
 * effect's WarpEnabled parameter on load and sends the flag after the shared display parameters.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Context;
using CalteRia.Graphics.Playfield;
using CalteRia.Graphics.Shaders;

namespace CalteRia.Graphics.Shaders
{
    public class CRTShaderData : DisplayShaderData<CRTShaderData>
    {
        public bool WarpEnabled { get; set; } = false;
    }
    public class CRTShader : DisplayShader<CRTShader, CRTShaderData>
    {
        EffectParameter _warpEnabledParam;
        public CRTShader(string path) : base(path)
        {

        }

        public override void Load()
        {
            base.Load();

            _warpEnabledParam = _effect.FindParameter("WarpEnabled");
        }

        public override void ApplyData(Renderer renderer, CRTShaderData data)
        {
            base.ApplyData(renderer, data);

            // The flag goes to the effect as a float, 1f or 0f. It is skipped when the effect has
            // no WarpEnabled parameter.
            _warpEnabledParam?.SetValue(data.WarpEnabled ? 1f : 0f);
        }
        
    }
}
