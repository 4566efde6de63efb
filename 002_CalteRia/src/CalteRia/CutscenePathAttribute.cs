using System;

namespace CalteRia
{
    /// <summary>
    /// Marks a string property that holds the content path of a cutscene.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class CutscenePathAttribute : Attribute
    {
        public CutscenePathAttribute()
        {
        }
    }
}
