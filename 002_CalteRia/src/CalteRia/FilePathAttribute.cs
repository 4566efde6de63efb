using System;

namespace CalteRia
{
    /// <summary>
    /// Marks a string property that holds a file path: Folder is the content folder the editor
    /// browses, Filter its file dialog filter ("JSON (.json)|*.json").
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class FilePathAttribute : Attribute
    {
        public string Folder { get; }
        public string Filter { get; }

        public FilePathAttribute(string folder, string filter)
        {
            Folder = folder;
            Filter = filter;
        }
    }
}
