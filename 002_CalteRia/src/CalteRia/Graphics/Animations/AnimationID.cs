/*
 * Names an animation of an animation set by string and resolves it to that animation's index. The
 * result is cached until the ID or the source changes. The animation data comes from the base
 * class's GetRootAnimationData. The provider creates IDs that share an existing ID's data and
 * lists the set's animation names as choices.
 */
using CalteRia.System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CalteRia.Graphics.Animations {
    public class AnimationID : BaseAnimationCollectionID {

        private int _animIndex = -1;

        public AnimationID() {
        }

        public AnimationID(string name) : base(name) {
        }

        public override string ID { get => base.ID; set {
                InvalidateCache();
                base.ID = value;
            } }

        /// <summary>
        /// Performs the lookup, so reading this also fills the cache.
        /// </summary>
        [XmlIgnore]
        public bool IsValid {
            get {
                return TryGetAnimID(out _);
            }
        }

        public override void InvalidateCache() {
            base.InvalidateCache();
            _animIndex = -1;
        }

        /// <summary>
        /// The lookup uses AnimationIndexesByName, so it is case-insensitive and finds nothing
        /// until the data's Init has run. A failed lookup is not cached and is tried again on each
        /// call.
        /// </summary>
        public bool TryGetAnimID(out int animID) {
            animID = -1;
            if (!IsEmpty) {
                if (_animIndex == -1) {
                    AnimatedObject2dData animationData = GetRootAnimationData();
                    if (animationData != null && animationData.AnimationIndexesByName.TryGetValue(ID, out _animIndex)) {
                        animID = _animIndex;
                        return true;
                    }
                    else {
                        // TryGetValue writes 0 into the field on a miss, so -1 is restored to keep
                        // the not-cached marker.
                        _animIndex = -1;
                        return false;
                    }
                }
                else {
                    animID = _animIndex;
                    return true;
                }
            }
            else return false;
        }

        /// <summary>
        /// Returns -1 when the ID is empty or unknown.
        /// </summary>
        public int GetAnimID() {
            TryGetAnimID(out int res);
            return res;
        }

        public override List<string> GetValues() {
            List<string> res = new List<string>();
            AnimatedObject2dData animationData = GetRootAnimationData();
            if (animationData != null) {
                foreach (AnimatedObject2dData.Animation animation in animationData.Animations) {
                    res.Add(animation.Name);
                }
            }
            return res;
        }

        public override string ToString() {
            // Shows the cached index, which stays -1 until a lookup succeeds.
            return string.Format("{0} ({1})", string.IsNullOrEmpty(ID) ? "<no id>" : ID, _animIndex);
        }
    }

    class AnimationIDProvider : ICollectionIDProvider {

        public bool CacheList => false;

        public global::System.Type IDType => typeof(AnimationID);

        /// <summary>
        /// Copies Source and then SourceData; the SourceData setter clears Source, so the new ID
        /// keeps only the source's data object.
        /// </summary>
        public CollectionID CreateID(CollectionID source, string id) {
            AnimationID collectionID = new AnimationID(id);
            if (source is AnimationID animationIDSource) {
                collectionID.Source = animationIDSource.Source;
                collectionID.SourceData = animationIDSource.SourceData;
            }
            return collectionID;
        }

        public IEnumerable<string> GetValues(CollectionID source) {
            // A non-null source must be an AnimationID, or the cast throws.
            return source != null ? ((AnimationID)source).GetValues() : new List<string>();
        }
    }
}
