using CalteRia;

namespace CalteRia.Types
{
    /// <summary>
    /// Wrapper class for an object that contains an int value,
    /// and a string representation of it that is up to data with
    /// the value. The string is formated according to the Format
    /// property.
    /// </summary>
    public class IntString
    {
        private int intValue = 0;
        private string stringValue = "0";
        private string format = "{0}";
        private bool forcedStringValue = false;

        public IntString() { }
        public IntString(int i_value) { Value = i_value; }
        public IntString(string i_stringValue) { StringValue = i_stringValue; }
        /// <summary>
        /// Format is set first so the initial text uses it.
        /// </summary>
        public IntString(int i_value, string i_format) { Format = i_format; Value = i_value; }
        /// <summary>
        /// Format is set first because setting it reformats the text. Otherwise it would overwrite
        /// the given string.
        /// </summary>
        public IntString(string i_stringValue, string i_format) { Format = i_format; StringValue = i_stringValue; }

        public int Value
        {
            get { return intValue; }
            set
            {
                // Reformats only when the number changes or an override is in place. For example,
                // format "{0:D3}" with 7 gives "007". The first Value set after StringValue
                // replaces the override.
                if (intValue != value || forcedStringValue)
                {
                    intValue = value;
                    stringValue = string.Format(format, intValue);          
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
                stringValue = string.Format(format, intValue); 
            }
        }

        public override string ToString()
        {
            return stringValue;
        }
    }
}
