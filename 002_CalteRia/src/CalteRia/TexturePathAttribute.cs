using System;

namespace CalteRia
{
    /// <summary>
    /// Marks a string property that holds the content path of a texture. Folder, when given, is
    /// the content folder the editor browses first.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class TexturePathAttribute : Attribute
    {
        public string Folder { get; }

        public TexturePathAttribute()
            : this("")
        {
        }

        public TexturePathAttribute(string folder)
        {
            Folder = folder;
        }
    }
}
