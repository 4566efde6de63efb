using System;

namespace Paris.System.Utilities
{
    /// <summary>
    /// Sanity checks. A failed check throws in debug builds; other builds only report it and go
    /// on, which is why callers check the same condition again after the assert.
    /// </summary>
    public static class Assert
    {
        public static void Throw(bool condition, string message)
        {
            if (!condition)
            {
                Fail.Throw(message);
            }
        }

        /// <summary>
        /// The message is a composite format filled with args, built only when the check fails.
        /// </summary>
        public static void Throw(bool condition, string format, params object[] args)
        {
            if (!condition)
            {
                Fail.Throw(format, args);
            }
        }
    }
}
