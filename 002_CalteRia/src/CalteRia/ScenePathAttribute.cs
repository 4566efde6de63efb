using System;

namespace CalteRia
{
    /// <summary>
    /// Marks a string property that holds the content path of a scene.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ScenePathAttribute : Attribute
    {
        public ScenePathAttribute()
        {
        }
    }
}
