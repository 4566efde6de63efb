using global::System.Reflection;

namespace CalteRia.System.Helper
{
    /// <summary>
    /// Reads the assembly-level information attributes of an assembly.
    /// </summary>
    public static class AssemblyInfo
    {
        /// <summary>
        /// The company the assembly names; "" when it names none.
        /// </summary>
        public static string Company(Assembly assembly)
        {
            AssemblyCompanyAttribute attribute = assembly.GetCustomAttribute<AssemblyCompanyAttribute>();
            return attribute?.Company ?? "";
        }
    }
}
