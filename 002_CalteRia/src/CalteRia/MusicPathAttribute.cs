using System;

namespace CalteRia
{
    /// <summary>
    /// Marks a string property that holds the name of a music track.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class MusicPathAttribute : Attribute
    {
        public MusicPathAttribute()
        {
        }
    }
}
