/*
 * Converts AnglePair values to and from a "Direction,Tilt" string, formatting and parsing each
 * number with the given culture, and builds instances from a dictionary of property values. Any
 * other conversion is passed to MathTypeConverter.
 */
using Microsoft.Xna.Framework.Design;
using CalteRia.Types;
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;


namespace CalteRia.System.TypeConverters
{
    public class AnglePairConverter : MathTypeConverter
    {
        public AnglePairConverter() { }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
			string str = value as string;

            if (str != null)
            {
                // For example, "45,10" becomes AnglePair(45, 10). A string without a comma throws
                // when words[1] is read, and any fields after the second are ignored.
                var words = str.Split(',');
                return new AnglePair(float.Parse(words[0], culture), float.Parse(words[1], culture));
			}

            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                AnglePair pair = (AnglePair)value;
                // Writes Direction first, in the same order that ConvertFrom reads it.
                return string.Join(",", new[] { pair.Direction.ToString(culture), pair.Tilt.ToString(culture) });
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
        {
            // Expects "Direction" and "Tilt" entries holding boxed floats. A missing key or
            // another numeric type makes this throw.
            return new AnglePair((float)propertyValues["Direction"], (float)propertyValues["Tilt"]);
        }
    }
}
