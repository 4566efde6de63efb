using CalteRia;

namespace CalteRia.Types
{
    /// <summary>
    /// Wrapper class for an object that contains a float value,
    /// and a string representation of it that is up to data with
    /// the value. The string is formated according to the Format
    /// property.
    /// </summary>
    public class FloatString
    {
        private float floatValue = 0;
        private string stringValue = "0";
        private string format = "{0}";
        private bool forcedStringValue = false;

        public FloatString() { }
        public FloatString(float i_value) { Value = i_value; }
        public FloatString(string i_stringValue) { StringValue = i_stringValue; }
        /// <summary>
        /// Format is set first so the initial text uses it.
        /// </summary>
        public FloatString(float i_value, string i_format) { Format = i_format; Value = i_value; }
        /// <summary>
        /// Format is set first because setting it reformats the text. Otherwise it would overwrite
        /// the given string.
        /// </summary>
        public FloatString(string i_stringValue, string i_format) { Format = i_format; StringValue = i_stringValue; }

        public float Value
        {
            get { return floatValue; }
            set
            {
                // Reformats only when the number changes or an override is in place. The first
                // Value set after StringValue replaces the override text. For example, format
                // "{0:0.00}" with 1.5 gives "1.50".
                if (floatValue != value || forcedStringValue)
                {
                    floatValue = value;
                    stringValue = string.Format(format, floatValue);          
                    forcedStringValue = false;
                }
            }
        }

        /// <summary>
        /// Override text that need not match Value. Value keeps returning the old number.
        /// </summary>
        public string StringValue
        {
            get { return stringValue; }
            set 
            { 
                stringValue = value;
                forcedStringValue = true;
            }
        }

        public string Format
        {
            get { return format; }
            set
            {
                format = value;
                // Discards any override text at once, but forcedStringValue stays set until the
                // next Value assignment.
                stringValue = string.Format(format, floatValue); 
            }
        }

        public override string ToString()
        {
            return stringValue;
        }
    }
}
