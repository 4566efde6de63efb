using System;
using CalteRia.Context;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Shaders;
using CalteRia.Graphics;
using Microsoft.Xna.Framework;

namespace Paris.Game.Effects;

/// <summary>
/// FX used to flash an object between different palettes.
/// </summary>
public class PaletteFlashFX
{
    private PaletteFlashShader _shader;
    private PaletteFlashShaderData _shaderData;

    private PaletteFlashAnimation _animation;
    private float _timer;

    /// <summary>
    /// Whether this FX is currently playing.
    /// </summary>
    public bool Active => _animation is not null;

    /// <summary>
    /// The current animation that is running.
    /// </summary>
    public PaletteFlashAnimation Animation => _animation;

    public PaletteFlashFX()
    {
    }

    /// <summary>
    /// Initializes this FX.
    /// </summary>
    public void Init()
    {
        // In editor mode the shader stays null, so BeginRender never pushes and Render returns
        // early.
        if (!ContextManager.Singleton.EditorMode)
        {
            _shader = GameContextManager.Singleton.PaletteFlashShader;
            _shaderData = _shader.CreateData();
        }
    }

    /// <summary>
    /// Uninitializes this FX.
    /// </summary>
    public void Uninit()
    {
        _shader = null;
        _shaderData = null;
    }

    /// <summary>
    /// Resets the FX.
    /// </summary>
    public void Reset()
    {
        // Same as Stop: clears the animation and timer.
        Stop();
    }

    /// <summary>
    /// Starts a flash animation.
    /// </summary>
    public void Start(PaletteFlashAnimation animation)
    {
        // Restarts from the first palette set, replacing any animation already running.
        _timer = 0f;
        _animation = animation;
    }

    /// <summary>
    /// Stops the FX.
    /// </summary>
    public void Stop()
    {
        _timer = 0f;
        _animation = null;
    }

    /// <summary>
    /// Ticks the palettes used.
    /// </summary>
    public void Tick(float deltaTime)
    {
        if (Animation is not null)
        {
            // The check runs before adding time, so the last set stays on for a tick after its
            // slot ends. HURT stops once the timer reaches 0.0167 * 9 = 0.1503.
            if (_timer >= _animation.Delay * _animation.Palettes.Length)
            {
                Stop();
            }
            else
            {
                _timer += deltaTime;
            }
        }
    }

    /// <summary>
    /// Starts rendering this FX.
    /// </summary>
    public bool BeginRender()
    {
        if (_animation is null)
        {
            return false;
        }

        // The clamp keeps overshoot on the last set. A timer of 0.05 with delay 0.0167 gives 2.99,
        // truncated to 2.
        var index = (int)ParisMath.Clamp(_timer / _animation.Delay, 0f, _animation.Palettes.Length - 1);
        var palette = _animation.Palettes[index];

        // An empty set or a missing shader pushes nothing, and Render then draws with the object's own texture.
        if (palette.Length > 0 && _shader is not null)
        {
            // Sets with fewer than four colours repeat their last colour. With 2 colours, Color2
            // and Color3 both take palette[1].
            _shaderData.Color0 = palette[Math.Min(0, palette.Length - 1)];
            _shaderData.Color1 = palette[Math.Min(1, palette.Length - 1)];
            _shaderData.Color2 = palette[Math.Min(2, palette.Length - 1)];
            _shaderData.Color3 = palette[Math.Min(3, palette.Length - 1)];
            // This tells the shader how many of the four colours are real.
            _shaderData.ColorsUsed = palette.Length;

            var r = Renderer.Singleton;
            r.Push(false, r.CurrentPos, r.CurrentViewport, r.CurrentScale, r.CurrentDepthEnabled, r.CurrentRenderTarget,
                r.CurrentProjection, _shader, _shaderData);
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Ends rendering this FX.
    /// </summary>
    public void EndRender(bool shaderUsed)
    {
        // Pops only when BeginRender pushed, keeping the renderer stack balanced.
        if (shaderUsed)
        {
            Renderer.Singleton.Pop();
        }
    }

    /// <summary>
    /// Renders this FX.
    /// </summary>
    public void Render(AnimatedObject2d anim, int textureID, float priority)
    {
        if (ContextManager.Singleton.EditorMode)
        {
            return;
        }

        var shaderUsed = BeginRender();
        if (shaderUsed || Active)
        {
            anim.Render(anim.Position2D, priority, anim.CurrentAnimationID, anim.CurrentFrameID,
                shaderUsed ? textureID : anim.CurrentAnimationTextureID, anim.HorizontalFlipped, anim.VerticalFlipped, Color.White);
        }
        EndRender(shaderUsed);
    }
}
