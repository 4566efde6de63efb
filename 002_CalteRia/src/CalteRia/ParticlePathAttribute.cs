using System;

namespace CalteRia
{
    /// <summary>
    /// Marks a string property that holds the content path of a particle effect.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ParticlePathAttribute : Attribute
    {
        public ParticlePathAttribute()
        {
        }
    }
}
