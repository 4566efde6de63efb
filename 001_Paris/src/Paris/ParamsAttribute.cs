using System;

namespace Paris
{
    /// <summary>
    /// Provides a list of valid options for a string parameter
    /// </summary>
    public class ParamOptionsAttribute : Attribute
    {
        /// <summary>
        /// An enum type listing all of the valid options for this param
        /// </summary>
        public Type OptionType { get; set; }

        /// <summary>
        /// Constructs a new param options attribute
        /// </summary>
        /// <param name="enumType">An enum type that lists all of the valid options
        /// for this param</param>
        public ParamOptionsAttribute(Type enumType)
        {
            // The type should be an enum listing the valid options; this constructor does not
            // check it.
            OptionType = enumType;
        }
    }

    class Params
    {
    }
}
