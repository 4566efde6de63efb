/*
 * Base for IDs that name an entry inside animation data. It holds either a live AnimatedObject2d
 * or a bare data object in which to look names up. Changing the ID calls the virtual
 * InvalidateCache so that subclasses drop their cached indexes.
 */
using CalteRia.System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace CalteRia.Graphics.Animations {
    public class BaseAnimationCollectionID : CollectionID {

        protected AnimatedObject2d _source = null;
        protected AnimatedObject2dData _sourceData = null;

        public BaseAnimationCollectionID() {
            Clear();
        }

        public BaseAnimationCollectionID(string id) {
            ID = id;
        }

        [XmlIgnore, Browsable(false)]
        public AnimatedObject2d Source {
            get {
                return _source;
            }
            // Also stores the object's current AnimationData, which SourceData then returns.
            set {
                _source = value;
                _sourceData = value?.AnimationData;
            }
        }

        [XmlIgnore, Browsable(false)]
        public AnimatedObject2dData SourceData {
            get {
                return _sourceData;
            }
            // Setting data directly drops Source, so only one of the two drives lookups.
            set {
                _sourceData = value;
                _source = null;
            }
        }

        public override string ID { get => base.ID; set {
                InvalidateCache();
                base.ID = value;
            }
        }

        public virtual void InvalidateCache() {
        }

        /// <summary>
        /// Prefers the live object's AnimationData, which follows any later change of its set, over
        /// the stored data.
        /// </summary>
        public AnimatedObject2dData GetRootAnimationData() {
            if (Source != null) {
                return Source.AnimationData;
            }
            else if (SourceData != null) {
                return SourceData;
            }
            else return null;
        }

        public virtual List<string> GetValues() {
            return null;
        }
    }
}
