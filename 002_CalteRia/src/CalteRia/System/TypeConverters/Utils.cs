/*
 * Reports whether a value already has the given type or is accepted as valid by that type's
 * TypeConverter from TypeDescriptor.
 */
using System;
using System.ComponentModel;

namespace CalteRia.System.TypeConverters
{
    public static class Utils
    {
        public static bool CanConvert(object value, Type type)
        {
            if (value.GetType() == type)
                return true;

            var converter = TypeDescriptor.GetConverter(type);

            return converter.IsValid(value);
        }
    }
}
