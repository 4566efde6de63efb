/*
 * Names a texture of an animation set and resolves it to an index into the set's texture list. An
 * ID matches either a full filename or what remains of a filename once as many characters as the
 * first filename has are cut off its start. GetValues offers those shortened names as choices.
 * GetTexture returns the loaded texture at the resolved index, and the index is cached until the
 * ID or the source changes.
 */
using Microsoft.Xna.Framework.Graphics;
using CalteRia.System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace CalteRia.Graphics.Animations {
    public class AnimationTextureID : BaseAnimationCollectionID {

        private int _textureID = -1;

        public AnimationTextureID() {
        }

        public AnimationTextureID(string id) : base(id) {
        }

        public override string ID { get => base.ID; set {
                InvalidateCache();
                base.ID = value;
            }
        }

        public override void InvalidateCache() {
            base.InvalidateCache();
            _textureID = -1;
        }

        public Texture2D GetTexture() {
            AnimatedObject2dData animationData = GetRootAnimationData();
            if (animationData != null) {
                // Returns null when no data is set or the index falls outside the loaded textures,
                // which includes -1.
                int texID = GetTextureID();
                if (texID >= 0 && texID < animationData.Textures.Count) {
                    return animationData.Textures[texID];
                }
            }
            return null;
        }

        public int GetTextureID() {
            // An empty ID resolves to texture 0.
            if (!IsEmpty) {
                // With a.png and a.pngRed, the ID Red or a.pngRed both give 1. The loop never
                // stops early, so the last match wins. With no match the result is 0 and that 0 is
                // cached. Without data, -1 is returned and nothing is cached.
                if (_textureID == -1) {
                    AnimatedObject2dData animationData = GetRootAnimationData();
                    if (animationData != null) {
                        _textureID = 0;
                        string prefix = animationData.TextureFilenames.FirstOrDefault();
                        for (int i = 0; i < animationData.TextureFilenames.Count; ++i) {
                            string filename = animationData.TextureFilenames[i];
                            if (filename == ID || (filename.Length >= prefix.Length && filename.Substring(prefix.Length) == ID)) {
                                _textureID = i;
                            }
                        }
                    }
                }
                return _textureID;
            }
            else return 0;
        }

        public override List<string> GetValues() {
            List<string> res = new List<string>();
            AnimatedObject2dData animationData = GetRootAnimationData();
            if (animationData != null) {
                string prefix = animationData.TextureFilenames.FirstOrDefault();
                foreach (string filename in animationData.TextureFilenames) {
                    // Cuts as many leading characters as the first filename has, without checking
                    // that they match it; names shorter than that are kept whole.
                    string val = filename.Length >= prefix.Length ? filename.Substring(prefix.Length) : filename;
                    res.Add(val);
                }
            }
            return res;
        }
    }

    class AnimationTextureIDProvider : ICollectionIDProvider {

        public bool CacheList => false;

        public global::System.Type IDType => typeof(AnimationTextureID);

        /// <summary>
        /// As with animation IDs, the new ID ends up holding only the source's data object, because
        /// the SourceData setter clears Source.
        /// </summary>
        public CollectionID CreateID(CollectionID source, string id) {
            AnimationTextureID collectionID = new AnimationTextureID(id);
            if (source is AnimationTextureID animationTextureIDSource) {
                collectionID.Source = animationTextureIDSource.Source;
                collectionID.SourceData = animationTextureIDSource.SourceData;
            }
            return collectionID;
        }

        public IEnumerable<string> GetValues(CollectionID source) {
            return source != null ? ((AnimationTextureID)source).GetValues() : new List<string>();
        }
    }
}
