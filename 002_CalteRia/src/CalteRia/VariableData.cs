/*
 * Holds one value of four kinds at a time, an Int64, Double, Bool or String, and reports which in
 * Type. Each As setter nulls the other three fields before storing, so only the field named by
 * Type can be non-null. SetData maps a runtime value onto one setter, widening float to double and
 * int or byte to long. Equals compares against a raw value, not against another VariableData.
 */
using CalteRia;
using Paris.System.Utilities;
using System;

namespace CalteRia
{
    public class VariableData
    {
        public VariableData(object data)
        {
            SetData(data);
        }

        /// <summary>
        /// SetData(3) takes the int branch and stores 3L as AsInt64 with Type Int64, while
        /// SetData(1.5f) stores 1.5 as AsDouble with Type Double.
        /// </summary>
        public void SetData( object data )
        {
            if (data is string)
            {
                this.AsString = (string)data;
            }
            else if (data is bool)
            {
                this.AsBool = (bool?)data;
            }
            else if (data is double)
            {
                this.AsDouble = (double?)data;
            }
            else if (data is float)
            {
                this.AsDouble = (double?)Convert.ToDouble(data);
            }
            else if (data is long)
            {
                this.AsInt64 = (long?)data;
            }
            else if (data is int)
            {
                this.AsInt64 = Convert.ToInt64(data);
            }
            else if (data is byte)
            {
                this.AsInt64 = Convert.ToInt64(data);
            }
            else
            {
                // Null and any other type, such as short or decimal, reach this call; no setter
                // runs in this branch, so Type is not changed by it.
                Assert.Throw(false, "Unsupported data type.");
            }
        }

        public enum VariableType
        {
            Int64,
            Double,
            Bool,
            String,
            None
        }

        /// <summary>
        /// Type is None only until a setter first runs.
        /// </summary>
        public VariableType Type { get; private set; } = VariableType.None;

        private long? _int64 = null;
        private double? _double = null;
        private bool? _bool = null;
        private string _string = null;

        public long? AsInt64
        {
            get
            {
                return _int64;
            }
            set
            {
                _double = null;
                _bool = null;
                _string = null;
                _int64 = value;
                Type = VariableType.Int64;
            }
        }

        public double? AsDouble
        {
            get
            {
                return _double;
            }
            set
            {
                _bool = null;
                _string = null;
                _int64 = null;
                _double = value;
                Type = VariableType.Double;
            }
        }

        public bool? AsBool
        {
            get
            {
                return _bool;
            }
            set
            {
                _string = null;
                _int64 = null;
                _double = null;
                _bool = value;
                Type = VariableType.Bool;
            }
        }

        public string AsString
        {
            get
            {
                return _string;
            }
            set
            {
                _bool = null;
                _int64 = null;
                _double = null;
                _string = value;
                Type = VariableType.String;
            }
        }

        /// <summary>
        /// This uses a lifted nullable comparison: with AsInt64 = 5, Equals(5) is true but
        /// Equals(5.0) is false because AsDouble is null. A byte, any other type or a VariableData
        /// instance returns false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is string ) { return AsString == (string)obj; }
            if (obj is bool ) { return AsBool == (bool)obj; }
            if (obj is double) { return AsDouble == (double)obj; }
            if (obj is float) { return AsDouble == Convert.ToDouble(obj); }
            if (obj is long) { return AsInt64 == (long)obj; }
            if (obj is int) { return AsInt64 == Convert.ToInt64(obj); }
            
            return false;
        }
    }
}
