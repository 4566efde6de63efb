using CalteRia.Context;
using CalteRia.System.Helper;
using Paris.System.Helper;
using Paris.System.Utilities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Linq;
using System.IO;
using Paris;



namespace CalteRia
{
    /// <summary>
    /// Each value is a committed part plus a pending increment. Only the pair matching _type is
    /// read or written.
    /// </summary>
    public class Stat
    {
        private string _id = "";
        private StatType _type = StatType.Int;
        private float _floatValue = 0.0f;
        private float _floatValueIncrement = 0.0f;
        private int _intValue = 0;
        private int _intValueIncrement = 0;

        public Stat(string id, StatType type)
        {
            _id = id;
            _type = type;
        }

        ///<summary>
        /// The stat's identifier
        ///</summary>
        public string ID
        {
            get { return _id; }
        }

        public StatType StatType
        {
            get { return _type; }
        }

        public void Store(bool mainPlayer)
        {
            if (mainPlayer)
            {


            }
            // Folds the pending increment into the committed value. Example: value 5 with
            // increment 3 becomes value 8 with increment 0.
            _floatValue += _floatValueIncrement;
            _floatValueIncrement = 0;
            _intValue += _intValueIncrement;
            _intValueIncrement = 0;
        }

        public void RefreshStat()
        {
        }

        ///<summary>
        /// Retrieves the value of the stat taking into account any increments or decrements since it was retrieved
        ///</summary>
        public float GetValue()
        {
            // Includes pending changes not yet committed by Store.
            switch (_type)
            {
                case StatType.Float: return _floatValue + _floatValueIncrement;
                case StatType.Int: return (float)(_intValue + _intValueIncrement);
            }
            //should never get here
            Assert.Throw(false, "Invalid stat return");
            return 0.0f;
        }


        ///<summary>
        /// Increment stats.
        ///</summary>
        public void Increment(float increment)
        {
            if (_type == StatType.Float)
            {
                _floatValueIncrement += increment;
            }
            else if (_type == StatType.Int)
            {
                // Int stats truncate the increment: 2.7 adds 2.
                _intValueIncrement += (int)increment;
            }

            // An analytics event is posted only when the increment is exactly 1.
            if (increment == 1)
                GameAnalytics.Singleton.PostInfo("Stat:" + ID, GameAnalytics.AREA_NA);
        }

        ///<summary>
        /// Decrement stats.
        ///</summary>
        public void Decrement(float decrement)
        {
            // Clamped to the pending increment, so a decrement can only undo uncommitted gains.
            // Example: increment 3, decrement 5 leaves increment 0.
            if (_type == StatType.Float)
            {
                _floatValueIncrement -= ParisMath.Clamp(decrement, 0, _floatValueIncrement);
            }
            else if (_type == StatType.Int)
            {
                _intValueIncrement -= (int)ParisMath.Clamp(decrement, 0, _intValueIncrement);
            }
        }

        ///<summary>
        /// Reset a stat back to zero.
        ///</summary>
        public void Reset()
        {
            _floatValue = 0.0f;
            _floatValueIncrement = 0.0f;
            _intValue = 0;
            _intValueIncrement = 0;
            // The refresh runs only once the stats manager is ready.
            if (StatsManagerBase.Singleton.Ready)
                RefreshStat();
        }

        ///<summary>
        /// Format stat values into displayable strings 
        ///</summary>
        public override string ToString()
        {
            string val = "";
            if (_type == StatType.Float)
                val = GetValue().ToString();
            else
                val = ((int)GetValue()).ToString();

            return ID + ": " + val;
        }

        ///<summary>
        /// Save this stat to the provided cache file.  Used for caching stats when we have no steam connection.
        ///</summary>
        public virtual void Save(BinaryWriter writer)
        {
            // Layout is a type byte followed by value then increment, as two Singles or two
            // Int32s. Load must read the same order.
            writer.Write((byte)_type);
            if (_type == StatType.Float)
            {
                writer.Write(_floatValue);
                writer.Write(_floatValueIncrement);
            }
            else if (_type == StatType.Int)
            {
                writer.Write(_intValue);
                writer.Write(_intValueIncrement);
            }
        }

        ///<summary>
        /// Load the stat from the provided cache file.  Using during startup.
        ///</summary>
        public virtual void Load(BinaryReader reader, int version)
        {
            // Version 1 data has no type byte, so this stat's declared type decides the layout.
            StatType statType = version == 1 ? _type : (StatType)reader.ReadByte();
            if (statType == StatType.Float)
            {
                _floatValue = reader.ReadSingle();
                _floatValueIncrement = reader.ReadSingle();
            }
            else if (statType == StatType.Int)
            {
                _intValue = reader.ReadInt32();
                _intValueIncrement = reader.ReadInt32();
            }
        }

        ///<summary>
        /// Replace this stat with the information from the 'data' stat.  Used during stat caching when we are merging our cached
        /// stats with the stats from the user's cloud file.
        ///</summary>
        public virtual void Merge(Stat fromCloud)
        {
            // Overwrites both the value and the pending increment with the cloud copy, using this
            // stat's type rather than the other stat's.
            if (_type == StatType.Float)
            {
                _floatValue = fromCloud._floatValue;
                _floatValueIncrement = fromCloud._floatValueIncrement;
            }
            else if (_type == StatType.Int)
            {
                _intValue = fromCloud._intValue;
                _intValueIncrement = fromCloud._intValueIncrement;
            }
        }
    }
}
