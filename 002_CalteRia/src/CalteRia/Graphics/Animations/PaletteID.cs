/*
 * Names a palette as an exact entry of the animation set's texture filename list and resolves it
 * to that entry's index. The index is cached until the ID or the source changes. Unlike texture
 * IDs, no leading characters are cut, and the provider lists the raw filenames as choices.
 */
using CalteRia.System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace CalteRia.Graphics.Animations {
    public class PaletteID : BaseAnimationCollectionID {

        private int _paletteID = -1;

        public PaletteID() {
        }

        public PaletteID(string id) : base(id) {
        }

        public override string ID { get => base.ID; set {
                InvalidateCache();
                base.ID = value;
            }
        }

        [XmlIgnore, Browsable(false)]
        public bool IsValid {
            get {
                if (!IsEmpty) {
                    AnimatedObject2dData animationData = GetRootAnimationData();
                    // Valid only for an exact, case-sensitive match with one of the filenames.
                    return animationData != null && animationData.TextureFilenames.Contains(ID);
                }
                else return false;
            }
        }

        public override void InvalidateCache() {
            base.InvalidateCache();
            _paletteID = -1;
        }

        public int GetPaletteID() {
            if (!IsEmpty) {
                // Empty IDs, missing data and unknown names all return 0 and leave the cache at
                // -1, so a later call looks again; only a found index is cached.
                if (_paletteID == -1) {
                    AnimatedObject2dData animationData = GetRootAnimationData();
                    if (animationData != null && animationData.TextureFilenames.Contains(ID)) {
                        _paletteID = animationData.TextureFilenames.IndexOf(ID);
                        return _paletteID;
                    }
                }
                else {
                    return _paletteID;
                }
            }
            return 0;
        }

        public override List<string> GetValues() {
            AnimatedObject2dData animationData = GetRootAnimationData();
            if (animationData != null) {
                // Returns the data's own filename list rather than a copy, so changing the
                // returned list changes the animation data.
                return animationData.TextureFilenames;
            }
            else return new List<string>();
        }
    }
    class PaletteIDProvider : ICollectionIDProvider {

        public bool CacheList => false;

        public global::System.Type IDType => typeof(PaletteID);

        /// <summary>
        /// Copies Source then SourceData, which leaves the new ID with only the source's data
        /// object.
        /// </summary>
        public CollectionID CreateID(CollectionID source, string id) {
            PaletteID collectionID = new PaletteID(id);
            if (source is PaletteID animationIDSource) {
                collectionID.Source = animationIDSource.Source;
                collectionID.SourceData = animationIDSource.SourceData;
            }
            return collectionID;
        }

        public IEnumerable<string> GetValues(CollectionID source) {
            return source != null ? ((PaletteID)source).GetValues() : new List<string>();
        }
    }
}
