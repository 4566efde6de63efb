/*
 * Provides one shared zero-length array for each element type, so callers can return an empty
 * array without allocating one.
 */
namespace CalteRia.System.Utilities
{
    public class EmptyArray<T>
    {
        /// <summary>
        /// A static field of a generic class exists once for each element type, so each T gets its
        /// own single instance.
        /// </summary>
        private static T[] _value = new T[0];
		
        public static T[] Value
        {
            get => _value;
        }
    }
}
