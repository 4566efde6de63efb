using System;

namespace CalteRia.System
{
    /// <summary>
    /// Names, by assembly-qualified type name, an attribute that the editor puts on the decorated
    /// type, followed by the type names given to that attribute's constructor. The game itself
    /// does not read it: the editor's types are not referenced here.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public class TypeDecoratorAttribute : Attribute
    {
        public string AttributeTypeName { get; }
        public string[] Arguments { get; }

        public TypeDecoratorAttribute(string attributeTypeName, params string[] arguments)
        {
            AttributeTypeName = attributeTypeName;
            Arguments = arguments;
        }
    }
}
