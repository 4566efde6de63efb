/*
 * Adds screen-size parameters for full-screen display shaders on top of the base Shader.
 * DisplayShaderData holds the game resolution, display resolution and game scale. DisplayShader
 * resolves the matching effect parameters after the base Load, and pushes their values after the
 * base ApplyData. EffectExtensions.FindParameter turns a missing parameter into null, which is why
 * each SetValue here goes through ?. and absent parameters are simply skipped.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Context;
using CalteRia.Graphics.Playfield;

namespace CalteRia.Graphics.Shaders
{
    public abstract class DisplayShaderData<TDisplayShaderData> : ShaderData<TDisplayShaderData>, IDisplayShaderData
        where TDisplayShaderData : IDisplayShaderData, new()
    {
        /// <summary>
        /// Both resolutions default to zero, so they must be set on the data before ApplyData for
        /// the effect to receive real sizes.
        /// </summary>
        public Vector2 GameResolution { get; set; } = Vector2.Zero;
        public Vector2 DisplayResolution { get; set; } = Vector2.Zero;
        public float GameScale { get; set; } = 1f;
    }

    public abstract class DisplayShader<TDisplayShader, TDisplayShaderData> : Shader<TDisplayShader, TDisplayShaderData>, IDisplayShader
        where TDisplayShader : IDisplayShader
        where TDisplayShaderData : IDisplayShaderData, new()
    {
        EffectParameter _gameResolutionParam;
        EffectParameter _displayResolutionParam;
        EffectParameter _gameScaleParam;
        public DisplayShader(string path) : base(path)
        {

        }
        public override void Load()
        {
            // The base Load must run first, because it loads the _effect that the lookups below
            // read.
            base.Load();

            _gameResolutionParam = _effect.FindParameter("GameResolution");
            _displayResolutionParam = _effect.FindParameter("DisplayResolution");
            _gameScaleParam = _effect.FindParameter("GameScale");
        }
        public override void ApplyData(Renderer renderer, TDisplayShaderData data)
        {
            base.ApplyData(renderer, data);

            _gameResolutionParam?.SetValue(data.GameResolution);
            _displayResolutionParam?.SetValue(data.DisplayResolution);
            _gameScaleParam?.SetValue(data.GameScale);
        }
    }

    public static class EffectExtensions
    {
        public static EffectParameter FindParameter(this Effect effect, string name)
        {
            return effect.Parameters.FindParameter(name);
        }

        /// <summary>
        /// The indexer lookup is wrapped in a catch-all, so any exception from the collection
        /// yields null instead of propagating.
        /// </summary>
        public static EffectParameter FindParameter(this EffectParameterCollection effectParameters, string name)
        {
            try
            {
                return effectParameters[name];
            }
            catch
            {
                return null;
            }
        }
    }
}
