/*
 * Lets the component model convert Range to and from text of the form "Min,Max" in the given
 * culture, and rebuild one from a dictionary of its Min and Max values.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Design;
using Microsoft.Xna.Framework.Input;
using CalteRia.Types;
using System;
using System.ComponentModel;
using System.Globalization;
using Range = CalteRia.Types.Range;

namespace CalteRia.System.TypeConverters
{
    public class RangeConverter : MathTypeConverter
    {
        public RangeConverter()
        {
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                string s = (string)value;

                // handles "x,y", "x, y", "x to y" formats
                s = s.Replace("to", ",");
                // After the replacement, "1 to 5" becomes "1 , 5"; float.Parse ignores the
                // surrounding spaces, giving Range(1, 5), and any parts after the second are
                // ignored.
                string[] components = s.Split(new char[] { ',' });

                return new Range(float.Parse(components[0], culture), float.Parse(components[1], culture));
            }

            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                Range range = (Range)value;
                // With the invariant culture, Range(0, 10) becomes "0,10", which ConvertFrom reads
                // back.
                return string.Join(",", new string[] { range.Min.ToString(culture), range.Max.ToString(culture) });
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object CreateInstance(ITypeDescriptorContext context, global::System.Collections.IDictionary propertyValues)
        {
            // The dictionary values are unboxed as float, so Min and Max must be stored as float
            // rather than double or int.
            return new Range((float)propertyValues["Min"], (float)propertyValues["Max"]);
        }
    }
}
