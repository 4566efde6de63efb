using System;

namespace CalteRia
{
    /// <summary>
    /// Marks a string property that holds the content path of a playfield.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class PlayfieldPathAttribute : Attribute
    {
        public PlayfieldPathAttribute()
        {
        }
    }
}
