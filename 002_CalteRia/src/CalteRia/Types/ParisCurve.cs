/*
 * Wraps an XNA Curve with a key collection that mirrors each key's AssociatedKey into the curve,
 * so Evaluate reads the same keys the collection holds. ParisCurveKeyCollection keeps its own list
 * sorted by Position and pushes each add, remove and clear into Parent.Curve.Keys, so its Parent
 * must be set before any key is added. Setting KeyCollection or deserializing re-links the keys to
 * the curve and copies their AssociatedKeys into it. Clone builds a new curve and clones the keys
 * into it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;

namespace CalteRia.Types
{
	[Serializable]
	[ParisSerializable]
	public class ParisCurve
	{
        /// <summary>
        /// Assigning a collection also rebuilds the inner Curve from its keys; without that,
        /// Evaluate would keep reading the old keys.
        /// </summary>
        public ParisCurveKeyCollection KeyCollection
        {
            get { return _keys; }
            set
            {
				_keys = value;
                _keys.Parent = this;
                _curve.Keys.Clear();
                foreach (var key in _keys)
                {
                    _curve.Keys.Add(key.AssociatedKey);
                }
            }
        }
        ParisCurveKeyCollection _keys;

        /// <summary>
        /// MinY and MaxY are stored and copied by Clone, but Evaluate does not use them.
        /// </summary>
        public float MinY { get; set; } = 0f;
        public float MaxY { get; set; } = 1f;

        /// <summary>
        /// PreLoop and PostLoop pass straight through to the inner Curve, which uses them for
        /// positions before the first key and after the last.
        /// </summary>
        public CurveLoopType PostLoop
        {
            get { return _curve.PostLoop; }
            set { _curve.PostLoop = value; }
        }

        public CurveLoopType PreLoop
        {
            get { return _curve.PreLoop; }
            set { _curve.PreLoop = value; }
        }

        Curve _curve = new Curve();

        internal Curve Curve
        {
            get { return _curve; }
        }

		public ParisCurve()
		{
            _keys = new ParisCurveKeyCollection();
            _keys.Parent = this;
		}

        private ParisCurve(ParisCurveKeyCollection keys)
        {
            _keys = keys;
            _keys.Parent = this;
        }

        public ParisCurve Clone()
        {
            var curve = new ParisCurve();
            // CloneFor adds each cloned key through the new curve's collection, which fills the
            // new inner Curve; the collection made by the constructor is discarded.
            curve._keys = KeyCollection.CloneFor(curve);
            curve.PreLoop = PreLoop;
            curve.PostLoop = PostLoop;
            curve.MinY = MinY;
            curve.MaxY = MaxY;
            return curve;
        }

        public float Evaluate(float position)
        {
            return _curve.Evaluate(position);
        }
	}

    public class ParisCurveKeyCollection : List<ParisCurveKey>
    {
        ParisCurve _parent;
        [XmlIgnore]
        public new ParisCurveKey this[int index]
        {
            get { return base[index]; }
            set
            {
                RemoveAt(index);
                Add(value);
            }
        }

        internal ParisCurve Parent
        {
            get { return _parent; }
            set 
            { 
                _parent = value;
                foreach (var key in this)
                {
                    key.SetParentCurve(_parent);
                }
            }
        }

        public ParisCurveKeyCollection()
        {
        }

        /// <summary>
        /// A linear scan inserts the key before the first one with a greater Position, and equal
        /// positions go after existing keys; adding position 1 to keys at 0 and 2 gives 0, 1, 2.
        /// </summary>
        public new void Add(ParisCurveKey item)     // sorted add to list
        {
            item.SetParentCurve(Parent);
            Parent.Curve.Keys.Add(item.AssociatedKey);
            if (Count == 0)
                base.Add(item);
            else
            {
                for (int i = 0; i < Count; ++i )
                {
                    if (item.Position < this[i].Position)
                    {
                        Insert(i, item);
                        return;
                    }
                }
                base.Add(item);
            }
        }

        public new void Clear()
        {
            base.Clear();
            Parent.Curve.Keys.Clear();
        }

        public ParisCurveKeyCollection CloneFor(ParisCurve parent)
        {
            var keys = new ParisCurveKeyCollection();
            keys.Parent = parent;
            foreach (var key in this)
            {
                keys.Add(key.Clone());
            }
            return keys;
        }

        public new bool Remove(ParisCurveKey item)
        {
            return base.Remove(item) && Parent.Curve.Keys.Remove(item.AssociatedKey);
        }

        /// <summary>
        /// This removes the same index from the inner curve, which relies on both lists holding the
        /// keys in the same order.
        /// </summary>
        public new void RemoveAt(int index)
        {
            base.RemoveAt(index);
            Parent.Curve.Keys.RemoveAt(index);
        }

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            foreach (var key in this)
            {
                key.SetParentCurve(_parent);
                Parent.Curve.Keys.Add(key.AssociatedKey);
            }
        }
    }
}
