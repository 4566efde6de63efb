/*
 * Empty marker attribute; it carries no data and runs no code.
 */
using System;

namespace CalteRia
{
    public class ParisSerializableAttribute : Attribute
    {
        public ParisSerializableAttribute() : base()
        {
        }
    }
}
