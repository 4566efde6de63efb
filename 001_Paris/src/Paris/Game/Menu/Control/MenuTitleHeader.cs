/*
 * Draws a localized, upper-cased menu title with a two-layer outline and a vertical color
 * gradient, optionally into a full-resolution off-screen target that is then drawn back with a
 * tint. Render makes three passes over a 7x7 grid of pixel offsets: the outer outline on the grid
 * border, the inner outline inside it, then the gradient text at the center. FadeIn and FadeOut
 * start a timer that Tick counts down; CurrentAlpha turns it into the alpha of the four text and
 * outline colors, and a finished fade-out hides the header. Init creates the shader data and
 * render target outside editor mode, Uninit disposes the target, and Reset clears runtime
 * overrides and fade state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Font;
using CalteRia.Graphics.Shaders;
using CalteRia.System.Localisation;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace Paris.Game.Menu.Control
{
    public class MenuTitleHeader : MenuObject
    {
        /// <summary>
        /// Font used for every outline and text pass, and exposed through TextFont for measuring.
        /// </summary>
        private FontID _titleFont = new FontID("HamatoYoshiOutline");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Title of the header to draw.")]
        public LocID Title { get; set; } = new LocID("mnuConfirm");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Title of the header to draw.")]
        public string TitleOverride { get; set; } = "";

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Title offset from origin (dependent on alignment)")]
        public Vector2 TitleOffset { get; set; } = Vector2.Zero;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Text color on top of gradient")]
        public Color TextColor { get; set; } = EngineSettings.Singleton.DefaultFontGradientColor;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Text color on bottom of gradient")]
        public Color TextColor2 { get; set; } = EngineSettings.Singleton.DefaultFontGradientColor2;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Inner color of the outline")]
        public Color InnerOutlineColor { get; set; } = Color.Black;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Outer color of the outline")]
        public Color OuterOutlineColor { get; set; } = Color.White;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Title text alignment")]
        public Renderer.Alignment Alignment { get; set; } = Renderer.Alignment.Centered;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Text scale.")]
        public float Scale { get; set; } = 1f;

        /// <summary>
        /// Created in Init only outside editor mode; Render only touches it when not in editor
        /// mode, so it may stay null in the editor.
        /// </summary>
        private GradientFontShaderData _gradientFontShaderData;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Enables the use of a render target to do additional effects")]
        public bool UseRenderTarget { get; set; } = false;

        public FontID TextFont => _titleFont;
        /// <summary>
        /// Runtime color overrides: when non-null they win over the matching editor-set color, and
        /// Reset sets them all back to null.
        /// </summary>
        public Color? TextColorOverride { get; set; }
        public Color? TextColor2Override { get; set; }
        public Color? InnerOutlineColorOverride { get; set; }
        public Color? OuterOutlineColorOverride { get; set; }


        /// <summary>
        /// Each current color picks the override if set, else the property, then applies
        /// CurrentAlpha through WithAlpha so fades affect text and both outlines.
        /// </summary>
        private Color CurrentTextColor => (TextColorOverride ?? TextColor).WithAlpha(CurrentAlpha);
        private Color CurrentTextColor2 => (TextColor2Override ?? TextColor2).WithAlpha(CurrentAlpha);
        private Color CurrentInnerOutlineColor => (InnerOutlineColorOverride ?? InnerOutlineColor).WithAlpha(CurrentAlpha);
        private Color CurrentOuterOutlineColor => (OuterOutlineColorOverride ?? OuterOutlineColor).WithAlpha(CurrentAlpha);

        /// <summary>
        /// Tint used when the render target is drawn back; it does not follow CurrentAlpha.
        /// </summary>
        public Color RenderTargetColor { get; set; } = Color.White;

        /// <summary>
        /// _fadeTimer counts down from _fadeDuration to zero; _isFadeIn is null whenever no fade is
        /// running.
        /// </summary>
        private float _fadeTimer;
        private float _fadeDuration;
        private bool? _isFadeIn;

        private RenderTarget2D _headingRenderTarget;

        /// <summary>
        /// Example: FadeIn(0.5) after 0.2 s leaves the timer at 0.3, so alpha is 1 - 0.3/0.5 = 0.4;
        /// FadeOut(0.5) at the same point gives 0.3/0.5 = 0.6.
        /// </summary>
        private float CurrentAlpha
        {
            get
            {
                float alpha = 1.0f;
                // With no fade, or a duration of zero or less, the ratio is skipped and alpha
                // stays at full 1.
                if (_isFadeIn != null && _fadeDuration > 0.0f)
                {
                    if (_isFadeIn.Value == true)
                    {
                        // Fade in
                        alpha = 1.0f - (_fadeTimer / _fadeDuration);
                    }
                    else
                    {
                        // Fade out
                        alpha = (_fadeTimer / _fadeDuration);
                    }
                }

                // Clamping keeps alpha in 0..1 even if the timer ratio leaves that range.
                return ParisMath.Clamp(alpha, 0.0f, 1.0f);
            }
        }

        public string DisplayedTitle
        {
            get
            {
                // A non-empty TitleOverride takes precedence over the localized Title; the result
                // is always upper-cased.
                string title = !string.IsNullOrEmpty(TitleOverride) ? TitleOverride : Title.GetString();
                title = title.ToUpper();
                return title;
            }
        }

        public override void Init()
        {
            // The target matches the game resolution and uses PreserveContents; without it Render
            // draws straight to the current target.
            if (UseRenderTarget && !ContextManager.Singleton.EditorMode)
            {
                _headingRenderTarget = new RenderTarget2D(Renderer.Singleton.GraphicsDevice, (int)EngineSettings.Singleton.GameResolution.X, (int)EngineSettings.Singleton.GameResolution.Y, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
            }

            if (!GameContextManager.Singleton.EditorMode)
            {
                _gradientFontShaderData = Renderer.Singleton.GradientFontShader.CreateData();
            }

            base.Init();
        }

        public override void Uninit()
        {
            base.Uninit();

            // Nulling the field after Dispose makes Render stop using the target and makes a
            // second Uninit do nothing.
            if (_headingRenderTarget != null)
            {
                _headingRenderTarget.Dispose();
                _headingRenderTarget = null;
            }
        }

        /// <summary>
        /// Only runtime state is cleared; editor-set properties such as Title, the base colors and
        /// Scale keep their values.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            TitleOverride = "";
            TextColorOverride = null;
            TextColor2Override = null;
            InnerOutlineColorOverride = null;
            OuterOutlineColorOverride = null;

            _fadeTimer = 0.0f;
            _fadeDuration = 0.0f;
            _isFadeIn = null;
        }

        /// <summary>
        /// Alpha falls from 1 to 0 over the duration and Tick hides the header at the end; calling
        /// again restarts the fade.
        /// </summary>
        public void FadeOut(float duration)
        {
            _fadeDuration = duration;
            _fadeTimer = duration;
            _isFadeIn = false;
        }

        /// <summary>
        /// Alpha rises from 0 to 1; Visible is left unchanged, so a header hidden by a fade-out
        /// stays hidden.
        /// </summary>
        public void FadeIn(float duration)
        {
            _fadeDuration = duration;
            _fadeTimer = duration;
            _isFadeIn = true;
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            // The timer only counts while positive, so a zero-duration fade never reaches the
            // end-of-fade handling.
            if (_fadeTimer > 0.0f)
            {
                _fadeTimer -= deltaTime;

                if (_fadeTimer <= 0.0f)
                {
                    // Only a finished fade-out hides the header.
                    if(_isFadeIn.HasValue && _isFadeIn.Value == false)
                    {
                        Visible = false;
                    }

                    // Clearing the direction makes CurrentAlpha return full opacity again.
                    _isFadeIn = null;
                }
            }
        }

        public Vector2 GetSize()
        {
            if (DisplayedTitle == null)
                return Vector2.Zero;

            // Example: a measured size of 100x20 at Scale 1.5 gives 150x30.
            return Renderer.Singleton.MeasureString(TextFont.GetFontIndex(), DisplayedTitle) * Scale;
        }

        public override Rectangle GetSelectionZone()
        {
            Vector2 size = GetSize();
            if (size == Vector2.Zero) return Rectangle.Empty;
            // Position is taken as the bottom edge of the text, so the zone extends upward by the
            // text height.
            Rectangle selectionZone = new Rectangle((int)Position.X, (int)(Position.Y - size.Y), (int)size.X, (int)size.Y);
            // Example: Centered at Position (200, 50) with size 100x20 gives X 150, Y 30, 100x20;
            // Right alignment would give X 100.
            if(Alignment == Renderer.Alignment.Centered)
            {
                selectionZone.X -= (int)(size.X / 2f);
            }
            else if(Alignment == Renderer.Alignment.Right)
            {
                selectionZone.X -= (int)(size.X);
            }
            return selectionZone;
        }

        private void DrawText(FontID font, Vector2 offset, string text, Color color, Color outline)
        {
            Renderer renderer = Renderer.Singleton;

            Vector2 pos = Position2D;

            // Flooring before adding the offset keeps every outline copy on whole pixels around
            // the same base point.
            pos = ParisMath.GetFloor(pos);
            pos += offset;
   
            renderer.DrawTextAligned(font.GetFontIndex(), pos, text, color, outline, Alignment, Scale, GetRenderPriority(), false);
        }

        public override void Render()
        {
            Renderer renderer = Renderer.Singleton;
            bool editorMode = GameContextManager.Singleton.EditorMode;

            string title = DisplayedTitle;
            if (!String.IsNullOrEmpty(title))
            {
                // Draw outline
                IFontShader fontShader = (IFontShader)renderer.CurrentFontShader;
                // The incoming shader and its data are saved so every draw other than the center
                // text can switch back to them.
                IFontShaderData fontShaderData = (IFontShaderData)renderer.CurrentFontShaderData;
                bool canUseRenderTarget = _headingRenderTarget != null;
                if (canUseRenderTarget)
                {
                    // Redirects all following draws into the heading target; matched by the Pop
                    // after the loop.
                    renderer.Push(true, Vector2.Zero, renderer.CurrentViewport, 1.0f, false, _headingRenderTarget, renderer.CurrentProjection);
                }
                // Pass order matters because later draws cover earlier ones: outer outline first,
                // inner outline over it, text on top.
                for (int gradientPass = 0; gradientPass < 3; ++gradientPass)
                {
                    // Offsets run from -3 to 3, giving 49 cells: the 24 on the border form the
                    // outer ring and the inner 5x5 block of 25 forms the inner outline.
                    int outlineSize = 3;
                    int drawableOutlineRegion = outlineSize;
                    for (int outlineX = -outlineSize; outlineX <= outlineSize; ++outlineX)
                    {
                        for (int outlineY = -outlineSize; outlineY <= outlineSize; ++outlineY)
                        {
                            int outlineXAbs = Math.Abs(outlineX);
                            int outlineYAbs = Math.Abs(outlineY);

                            // Transparent marks a cell as not drawn in this pass, so an outline
                            // color set to Color.Transparent also drops that layer.
                            Color outlineColor = Color.Transparent;

                            bool renderOffsetText = false;
                            if (outlineXAbs >= drawableOutlineRegion || outlineYAbs >= drawableOutlineRegion)
                            {
                                if (gradientPass == 0)
                                {
                                    outlineColor = CurrentOuterOutlineColor;
                                }
                            }
                            else
                            {
                                // In pass 1 every inner cell, including the center, draws the
                                // inner outline; in pass 2 only the center cell draws the text.
                                if (0 <= outlineXAbs && outlineXAbs < drawableOutlineRegion &&
                                    0 <= outlineYAbs && outlineYAbs < drawableOutlineRegion &&
                                    gradientPass == 1)
                                {
                                    outlineColor = CurrentInnerOutlineColor;
                                }
                                else if (outlineXAbs == 0 && outlineYAbs == 0 && gradientPass == 2)
                                {
                                    renderOffsetText = true;
                                }
                            }

                            if (renderOffsetText)
                            {
                                // The gradient shader is switched in only for the center draw,
                                // with TextColor2 as the second gradient color.
                                if (!editorMode && renderer.CurrentFontShader != Renderer.Singleton.GradientFontShader)
                                {
                                    renderer.CurrentFontShader = Renderer.Singleton.GradientFontShader;
                                    renderer.CurrentFontShaderData = (IFontShaderData)_gradientFontShaderData;
                                }
                                outlineColor = CurrentTextColor;
                                if (!editorMode)
                                {
                                    _gradientFontShaderData.TextColor2 = CurrentTextColor2;
                                    _gradientFontShaderData.Smooth = true;
                                }
                            }
                            else if (!editorMode && renderer.CurrentFontShader != fontShader)
                            {
                                renderer.CurrentFontShader = fontShader;
                                renderer.CurrentFontShaderData = fontShaderData;
                            }

                            if (outlineColor != Color.Transparent)
                            {
                                DrawText(_titleFont, new Vector2(outlineX, outlineY), title, outlineColor, Color.Transparent);
                            }
                        }
                    }
                }

                // After Pop the filled target is drawn at the origin, tinted by RenderTargetColor.
                if (canUseRenderTarget)
                {
                    renderer.Pop();
                    renderer.DrawTexture(_headingRenderTarget, Vector2.Zero, Vector2.Zero, Vector2.Zero, Vector2.Zero, RenderTargetColor);
                }
            }

            // The title is drawn before the base object renders.
            base.Render();
        }
    }
}
