/*
 * Draws its menu content in a separate render pass by pushing a renderer state, calling the base
 * Render inside it and popping it again. When a Target is set, the content goes into that render
 * target with its own scale, viewport and clear setting. The target texture is then drawn back at
 * Position2D, optionally through PostShader. Without a Target, the pass reuses the current scale,
 * viewport and position and only adds RenderOffset and the render shader. Reset returns every
 * runtime setting except RenderOffset to its default.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Shaders;
using CalteRia.Menu;
using Paris.System.Input;
using System.ComponentModel;

namespace CalteRia.Menu.Control
{
    public class RenderPassControl : MenuObject
    {
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Offset to apply to the render pass.")]
        public Vector2 RenderOffset { get; set; } = Vector2.Zero;
        public bool DepthEnabled { get; set; } = false;
        public bool ClearTarget { get; set; } = true;
        public RenderTarget2D? Target { get; set; } = null;
        public Matrix? TargetProjection { get; set; } = null;
        /// <summary>
        /// TargetViewport and RenderScale are only read when Target is set; TargetProjection and
        /// the render shader are passed to Push in both cases.
        /// </summary>
        public Viewport TargetViewport { get; set; } = Renderer.INVALID_VIEWPORT;
        public float RenderScale { get; set; } = 1.0f;
        public IShader? RenderShader { get; set; } = null;
        public IShaderData? RenderShaderData { get; set; } = null;
        public IShader? PostShader { get; set; } = null;
        public IShaderData? PostShaderData { get; set; } = null;

        public override void Init()
        {
            base.Init();
        }

        public override void Uninit()
        {
            base.Uninit();
        }

        public override void Reset()
        {
            base.Reset();
            DepthEnabled = false;
            ClearTarget = true;
            Target = null;
            TargetProjection = null;
            TargetViewport = Renderer.INVALID_VIEWPORT;
            RenderScale = 1.0f;
            RenderShader = null;
            RenderShaderData = null;
            PostShader = null;
            PostShaderData = null;
        }

        public override void Render()
        {
            Renderer renderer = Renderer.Singleton;
            // Defaults to the renderer's current scale and viewport, so a pass without a target
            // draws at the same scale and viewport as its surroundings.
            float scale = renderer.CurrentScale;
            Viewport viewport = renderer.CurrentViewport;
            if (Target != null)
            {
                scale = RenderScale;
                viewport = TargetViewport;
            }
            // Clears only its own target, never the current one. With a target, the -Position2D shift
            // puts the control's origin at the pass origin, and DrawTexture later places it back at
            // Position2D. Without one, the current position is kept.
            renderer.Push(Target != null ? ClearTarget : false, (Target != null ? -Position2D : renderer.CurrentPos) + RenderOffset, viewport, scale, DepthEnabled, Target, TargetProjection, RenderShader, RenderShaderData);
            {
                base.Render();
            }
            // Pop must match the Push above so that later drawing returns to the previous target
            // and state.
            renderer.Pop();

            if (Target != null)
            {
                if (PostShader != null)
                {
                    // apply a post process on the render target
                    renderer.Push(false, renderer.CurrentPos, renderer.CurrentViewport, renderer.CurrentScale, renderer.CurrentDepthEnabled, renderer.CurrentRenderTarget, renderer.CurrentProjection, PostShader, PostShaderData);
                    {
                        renderer.DrawTexture(Target, Vector2.Zero, Vector2.Zero, Position2D, Vector2.Zero, Color.White);
                    }
                    renderer.Pop();
                }
                else
                {
                    // render to main target
                    renderer.DrawTexture(Target, Vector2.Zero, Vector2.Zero, Position2D, Vector2.Zero, Color.White);
                }
            }
        }
    }
}
