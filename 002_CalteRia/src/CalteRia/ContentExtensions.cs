/*
 * Reflection shortcuts that find instance members whatever their visibility.
 */
using System.Reflection;
using System;

namespace CalteRia
{
    public static class ContentExtensions
    {
        public static ConstructorInfo GetDefaultConstructor(this Type type)
        {
            BindingFlags privateFlag = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public;
            // Returns the parameterless instance constructor, public or not, or null when the type
            // has none.
            return type.GetConstructor(privateFlag, null, new Type[] { }, null);
        }

        public static PropertyInfo[] GetAllProperties(this Type type)
        {
            // DeclaredOnly leaves out inherited members, and static members are not included.
            BindingFlags privateFlag = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly;
            return type.GetProperties(privateFlag);
        }

        public static FieldInfo[] GetAllFields(this Type type)
        {
            BindingFlags privateFlag = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly;
            return type.GetFields(privateFlag);
        }
    }
}
