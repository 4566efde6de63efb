/*
 * Holds one deserialized animation set, made of named animations built from frames. Each frame
 * carries a source rectangle, an origin, a texture index, a duration and named hit boxes and
 * anchor points. The set also lists its texture files and an optional palette texture for
 * indexed-color drawing. Load reads the data through ContextManager, then LoadTextures loads the
 * texture files found beside it, and Init builds the name lookups. Render checks the indexes and
 * wraps drawing in a palette shader push and pop. It uses GetDrawArguments to pick the texture,
 * rectangle, offset and flips.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Context;
using CalteRia.Graphics.Shaders;
using Paris.System.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Paris;

namespace CalteRia.Graphics.Animations {
    [ParisSerializable]
    public class AnimatedObject2dData {

        public class HitBox {
            public string Name { get; set; }
            public Rectangle Box { get; set; }
        }

        public class AnchorPoint {
            public string Name { get; set; }
            public Vector2 Point { get; set; }
        }

        /// <summary>
        /// The lists are the serialized form; the ByName dictionaries are ignored by XML and stay
        /// empty until Init fills them.
        /// </summary>
        public class Frame {

            private bool _initialized = false;

            public List<HitBox> AttackBoxes { get; set; } = new List<HitBox>();
            public List<HitBox> VulnerabilityBoxes { get; set; } = new List<HitBox>();
            public List<AnchorPoint> AnchorPoints { get; set; } = new List<AnchorPoint>();
            public List<AnimationMessage> Messages { get; set; } = new List<AnimationMessage>();
            public bool Freezable { get; set; }
            public Vector2 Pos { get; set; }
            public Rectangle Rect { get; set; }
            public byte TextureID { get; set; }
            public float Duration { get; set; }

            [XmlIgnore]
            public Dictionary<string, HitBox> AttackBoxesByName { get; } = new Dictionary<string, HitBox>();
            [XmlIgnore]
            public Dictionary<string, HitBox> VulnerabilityBoxesByName { get; } = new Dictionary<string, HitBox>();
            [XmlIgnore]
            public Dictionary<string, AnchorPoint> AnchorPointsByName { get; } = new Dictionary<string, AnchorPoint>();

            public void Init() {
                // Runs once per frame object; a repeated name overwrites the earlier entry, so the
                // last box or point with that name wins.
                if (!_initialized) {
                    _initialized = true;
                    foreach (HitBox box in AttackBoxes) {
                        AttackBoxesByName[box.Name] = box;
                    }
                    foreach (HitBox box in VulnerabilityBoxes) {
                        VulnerabilityBoxesByName[box.Name] = box;
                    }
                    foreach (AnchorPoint p in AnchorPoints) {
                        AnchorPointsByName[p.Name] = p;
                    }
                }
            }
        }

        public class Animation {
            private bool _initialized = false;

            public List<Frame> Frames { get; set; } = new List<Frame>();
            public bool CycleOnLastFrame { get; set; }
            public bool FreezeOnAllowedFrames { get; set; }
            public string Name { get; set; }

            public void Init() {
                // Initializes each frame once so that later lookups by hit box or anchor name find
                // their entries.
                if (!_initialized) {
                    _initialized = true;
                    foreach (Frame frame in Frames) {
                        frame.Init();
                    }
                }
            }
        }

        private bool _initialized = false;

        /// <summary>
        /// Set only when StartShaderEffect has pushed a renderer state, so StopShaderEffect pops
        /// exactly once per push.
        /// </summary>
        private bool _shaderStarted = false;
        private IndexedShaderData _indexedShaderData = null;

        public List<Animation> Animations { get; set; } = new List<Animation>();
        public List<string> TextureFilenames { get; set; } = new List<string>();
        public string ShaderPalette { get; set; } = null;
        [XmlIgnore]
        public bool IsShaderPaletteEnabled { get; set; } = true;

        [XmlIgnore]
        public List<Texture2D> Textures { get; set; } = new List<Texture2D>();
        [XmlIgnore]
        public string Path { get; set; } = "";
        [XmlIgnore]
        public Dictionary<string, int> AnimationIndexesByName { get; } = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Stride between texture groups: GetDrawArguments adds animationTexture times this count
        /// to a frame's TextureID.
        /// </summary>
        public int BaseTextureCount { get; set; }
        [XmlIgnore]
        public short[][] IndexedTexture { get; set; }
        [XmlIgnore]
        public Color[][] IndexedPalette { get; set; }
        [XmlIgnore]
        public Texture2D PaletteTexture { get; private set; }
        [XmlIgnore]
        public bool HasIndexedShader { get => _indexedShaderData != null; }

        public void Init() {
            if (!_initialized) {
                _initialized = true;

                AnimationIndexesByName.Clear();
                for (int i = 0; i < Animations.Count; ++i) {
                    Animation anim = Animations[i];
                    anim.Init();
                    AnimationIndexesByName[anim.Name] = i;
                }
            }
        }

        public void Uninit() {
        }

        public static AnimatedObject2dData Load(string path) {
            AnimatedObject2dData res = ContextManager.Singleton.LoadContent<AnimatedObject2dData>(path);
            // Textures are skipped while serializing; otherwise they load from the directory part
            // of path, cut after its last backslash, so anims\hero\hero.xml gives anims\hero\. Any
            // exception from that load is caught, and the data comes back with whatever textures
            // loaded before it.
            if (!ContextManager.Singleton.Serializing) {
                try {
                    res.LoadTextures(path.Substring(0, path.LastIndexOf('\\') + 1));
                } catch (Exception) {
                }
            }
            return res;
        }

        public void LoadTextures(string path) {
            Path = path;
            if (TextureFilenames != null) {
                // Starting at Textures.Count loads only the filenames not yet loaded, so a second
                // call appends new entries instead of repeating them. Path is joined by plain
                // concatenation, so it must end with a separator.
                for (int i = Textures.Count; i < TextureFilenames.Count; ++i) {
                    Textures.Add(ContextManager.Singleton.LoadContent<Texture2D>(Path + TextureFilenames[i]));
                }
            }

            // The palette texture and shader data are created once; HasIndexedShader is true from
            // then on.
            if (!string.IsNullOrEmpty(ShaderPalette) && PaletteTexture == null) {
                PaletteTexture = ContextManager.Singleton.LoadContent<Texture2D>(Path + ShaderPalette);
                _indexedShaderData = new IndexedShaderData();
                _indexedShaderData.PaletteTexture = PaletteTexture;
            }
        }

        public void StartShaderEffect(int paletteID) {
            // Relies on LoadTextures having created the shader data whenever ShaderPalette is set.
            // The pushed state keeps the renderer's current position, viewport, scale, target and
            // projection and changes only the shader and its palette data.
            if (!string.IsNullOrEmpty(ShaderPalette) && IsShaderPaletteEnabled) {
                _indexedShaderData.PaletteID = paletteID;
                _shaderStarted = true;
                Renderer renderer = Renderer.Singleton;
                renderer.Push(false, renderer.CurrentPos, renderer.CurrentViewport, renderer.CurrentScale, true, renderer.CurrentRenderTarget, renderer.CurrentProjection, renderer.IndexedShader, _indexedShaderData);
            }
        }

        public void StopShaderEffect() {
            if (_shaderStarted) {
                _shaderStarted = false;
                Renderer.Singleton.Pop();
            }
        }

        public bool GetDrawArguments(int animation, int frame, int animationTexture, bool horizontalFlipped, bool verticalFlipped,
            ref float rotation, out Texture2D texture, out Rectangle frameRect, out Vector2 frameOffset, out SpriteEffects spriteEffects) {

            Assert.Throw(animation >= 0 && animation < Animations.Count, $"Bad animation index: {animation} (count={Animations.Count})");
            // Frames past the end are clamped to the last one: frame 12 of a 10-frame animation
            // draws frame 9.
            Frame curFrame = Animations[animation].Frames[Math.Min(frame, Animations[animation].Frames.Count - 1)];
            // Example: animationTexture 2, BaseTextureCount 3 and TextureID 1 select texture 7; an
            // index at or past Textures.Count falls back to texture 0.
            animationTexture = (animationTexture * BaseTextureCount) + curFrame.TextureID;
            Assert.Throw(animationTexture >= 0, $"Bad texture index: {animationTexture} (count={Textures.Count})");
            texture = Textures[animationTexture >= Textures.Count ? 0 : animationTexture];
            frameRect = curFrame.Rect;
            spriteEffects = SpriteEffects.None;
            // A frame rectangle with no positive width counts as empty: the offset is zero and
            // false tells the caller to draw nothing.
            if (frameRect.Width > 0) {
                // Pos is the frame's origin, so the offset is its negation, and flipping mirrors
                // it across the rectangle: width 40 and Pos.X -10 give offset 10, then 30 when
                // flipped. Rotation is negated too, so a flipped sprite turns the mirrored way.
                frameOffset = -curFrame.Pos;
                if (horizontalFlipped) {
                    spriteEffects |= SpriteEffects.FlipHorizontally;
                    frameOffset.X = curFrame.Rect.Width - frameOffset.X;
                    rotation = -rotation;
                }
                if (verticalFlipped) {
                    spriteEffects |= SpriteEffects.FlipVertically;
                    frameOffset.Y = curFrame.Rect.Height - frameOffset.Y;
                }
                return true;
            } else {
                frameOffset = Vector2.Zero;
                return false;
            }
        }

        public void Render(Vector2 pos, int animation, int frame, int animationTexture, bool horizontalFlipped, bool verticalFlipped,
            float rotation, float priority, float scale, Color color, Vector2? size, Texture2D overrideTexture) {
            // Bad indexes are reported through Fail.Throw and, if that returns, nothing is drawn.
            if (animation < 0 || animation >= Animations.Count) {
                Fail.Throw($"Bad animation index: {animation} (count={Animations.Count}) in anim data with path {Path} (initialized={_initialized})");
                return;
            }
            // An index at or past the count maps to 0 first, so this check only rejects negative
            // indexes and an empty texture list.
            int id = animationTexture >= Textures.Count ? 0 : animationTexture;
            if (id < 0 || id >= Textures.Count) {
                Fail.Throw($"Bad texture index: {animationTexture} (original={id}, count={Textures.Count}) in anim data with path {Path} (initialized={_initialized})");
                return;
            }

            // animationTexture also serves as the palette ID given to the shader.
            StartShaderEffect(animationTexture);

            if (GetDrawArguments(animation, frame, animationTexture, horizontalFlipped, verticalFlipped, ref rotation, out Texture2D texture, out Rectangle frameRect, out Vector2 frameOffset, out SpriteEffects spriteEffects)) {
                // The override texture replaces the drawn texture only when animationTexture is 0.
                texture = (overrideTexture != null && animationTexture == 0) ? overrideTexture : texture;
                if (size != null) frameRect = ParisMath.Resize(frameRect, size.Value.ToPoint());
                Renderer.Singleton.DrawTexture(texture, frameRect, pos, frameOffset, rotation, scale, spriteEffects, color, priority);
            }

            // Runs whether or not the frame was drawn, which balances the push made by
            // StartShaderEffect.
            StopShaderEffect();
        }
    }
}
