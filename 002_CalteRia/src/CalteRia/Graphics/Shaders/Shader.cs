/*
 * Generic base for the effect wrappers. A Shader is built with a content path, and Load must be
 * called before ApplyData to load the Effect and resolve its common parameters. ApplyData then
 * pushes a ShaderData object's values into the effect each time it is used. The explicit IShader
 * members let callers work through the untyped interfaces, creating and casting the concrete data
 * type. Subclasses override Load and ApplyData, calling the base first, to add their own
 * parameters.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Context;
using CalteRia.Graphics.Playfield;

namespace CalteRia.Graphics.Shaders
{
    public abstract class ShaderData<TShaderData> : IShaderData where TShaderData : IShaderData, new()
    {
        public Matrix WorldViewProjection { get; set; } = Matrix.Identity;
        public Color DiffuseColor { get; set; } = Color.White;
        public ShaderData()
        {

        }
        public float Timer { get; set; } = 0;
    }
    public abstract class Shader<TShader, TShaderData> : IShader
        where TShader : IShader
        where TShaderData : IShaderData, new()
    {
        protected string _path;
        protected Effect _effect;
        public Effect Effect => _effect;
        EffectParameter _worldViewProjectionParam;
        EffectParameter _diffuseColorParam;
        EffectParameter _timerParam;

        public bool SyncWorldView { get; set; } = false;

        public Shader(string path)  
        {
            _path = path;
        }

        public virtual void Load()
        {
            _effect = ContextManager.Singleton.LoadContent<Effect>(_path);

            _worldViewProjectionParam = _effect.FindParameter("WorldViewProj");
            _diffuseColorParam = _effect.FindParameter("DiffuseColor");
            _timerParam = _effect.FindParameter("Timer");

            // These calls have no null check, so any effect loaded here must declare WorldViewProj
            // and DiffuseColor.
            _worldViewProjectionParam.SetValue(Matrix.Identity);
            _diffuseColorParam.SetValue(Color.White.ToVector4());
        }

        public TShaderData CreateData() => new TShaderData();
        IShaderData IShader.CreateData() => (IShaderData)CreateData();

        public virtual void ApplyData(Renderer renderer, TShaderData data)
        {
            // The matrix is sent only when SyncWorldView is on. Otherwise the effect keeps the
            // identity set in Load or the last value sent.
            if (SyncWorldView)
            {
                _worldViewProjectionParam?.SetValue(data.WorldViewProjection);
            }
            _diffuseColorParam?.SetValue(data.DiffuseColor.ToVector4());
            _timerParam?.SetValue(data.Timer);
        }
        /// <summary>
        /// Casts the untyped data to TShaderData, so passing data made for another shader type
        /// throws an InvalidCastException.
        /// </summary>
        void IShader.ApplyData(Renderer renderer, IShaderData data) => ApplyData(renderer, (TShaderData)data);
    }
    public class SimpleShaderData : ShaderData<SimpleShaderData>
    {
        public SimpleShaderData()
        {

        }
    }
    public class SimpleShader : Shader<SimpleShader, SimpleShaderData>
    {
        public SimpleShader(string path) : base(path)
        {

        }
    }
}
