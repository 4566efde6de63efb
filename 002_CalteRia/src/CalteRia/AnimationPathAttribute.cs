using System;

namespace CalteRia
{
    /// <summary>
    /// Marks a string property that holds the content path of an animation, so the editor offers
    /// animation files for it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class AnimationPathAttribute : Attribute
    {
        public AnimationPathAttribute()
        {
        }
    }
}
