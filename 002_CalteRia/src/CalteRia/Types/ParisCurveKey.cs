using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using System;
using Xna = Microsoft.Xna.Framework;

namespace CalteRia.Types
{
    /// <summary>
    /// Wraps an XNA CurveKey that belongs to a ParisCurve's key list. Equality, ordering and
    /// hashing all go through the wrapped key. That key is replaced whenever the position changes,
    /// so an instance's hash can change after a move.
    /// </summary>
    [Serializable]
    public class ParisCurveKey : IEquatable<ParisCurveKey>, IComparable<ParisCurveKey>
    {
        private CurveKey _key;

        private ParisCurve _parent;

        /// <summary>
        /// Holds a position set before any parent curve exists; SetParentCurve applies it.
        /// </summary>
        private float? _cachedPosition = null;

        public CurveContinuity Continuity
        {
            get
            {
                return _key.Continuity;
            }
            set
            {
                _key.Continuity = value;
            }
        }

        public float Position
        {
            get
            {
                return _key.Position;
            }
            set
            {
                // Without a parent there is no key list to re-sort, so the value is only stored.
                // Until then the getter still returns the old position.
                if (_parent == null)
                {
                    _cachedPosition = value;
                    return;
                }

                // clear cache
                _cachedPosition = null;

                SetKeyPosition(value);
            }
        }

        public float TangentIn
        {
            get
            {
                return _key.TangentIn;
            }
            set
            {
                _key.TangentIn = value;
            }
        }

        public float TangentOut
        {
            get
            {
                return _key.TangentOut;
            }
            set
            {
                _key.TangentOut = value;
            }
        }

        public float Value
        {
            get
            {
                return _key.Value;
            }
            set
            {
                _key.Value = value;
            }
        }

        internal CurveKey AssociatedKey
        {
            get
            {
                return _key;
            }
        }

        public ParisCurveKey() 
        {
            _key = new CurveKey(0,0);
        }

        /// <summary>
        /// Newtonsoft maps JSON fields to these parameters by name, so they must keep matching the
        /// property names.
        /// </summary>
        [JsonConstructor]
        public ParisCurveKey(float position, float value, 
            float tangentIn, float tangentOut, 
            CurveContinuity continuity)
        {
            _key = new Xna.CurveKey(
                position, value, tangentIn, 
                tangentOut, continuity);
        }

        public void SetParentCurve(ParisCurve curve)
        {
            _parent = curve;

            // if the Position was set before the parent curve, rebuild the
            // key at the cached position; the caller adds it to the curve,
            // whose key list sorts it by position
            if(_cachedPosition != null)
            {
                _key = new CurveKey((float)_cachedPosition, Value, TangentIn,
                        TangentOut, Continuity);
                _cachedPosition = null;
            }
        }

        /// <summary>
        /// CurveKey's position cannot be changed in place. Moving a key means removing it, building
        /// a new one with the same value, tangents and continuity, and adding that back, so the
        /// parent's key collection and its curve's keys stay ordered by position alike. A parent
        /// curve must be set first. The same position is a no-op.
        /// </summary>
        internal void SetKeyPosition(float position)
        {

            if (_key.Position != position)
            {
                // remove from the old positions key list and curve
                _parent.KeyCollection.Remove(this);

                // create a new key w/ updated position
                _key = new CurveKey(position, Value, TangentIn,
                        TangentOut, Continuity);

                // add the key back to this 
                _parent.KeyCollection.Add(this);
            }
        }

        /// <summary>
        /// The copy has no parent curve; call SetParentCurve on it before moving it.
        /// </summary>
        public ParisCurveKey Clone()
        {
            return new ParisCurveKey(Position, Value,
                TangentIn, TangentOut, Continuity);
        }

        public int CompareTo(ParisCurveKey other)
        {
            return AssociatedKey.CompareTo(other.AssociatedKey);
        }

        public bool Equals(ParisCurveKey other)
        {
            return AssociatedKey == other.AssociatedKey;
        }

        public static bool operator !=(ParisCurveKey a, ParisCurveKey b)
        {
            return a.AssociatedKey != b.AssociatedKey;
        }

        public static bool operator ==(ParisCurveKey a, ParisCurveKey b)
        {
            return a.AssociatedKey == b.AssociatedKey;
        }

        public override bool Equals(object obj)
        {
            if (obj is ParisCurveKey)
            {
                return Equals((ParisCurveKey)obj);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return AssociatedKey.GetHashCode();
        }
    }
}
