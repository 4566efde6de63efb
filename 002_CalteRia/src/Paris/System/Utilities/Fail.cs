using System;

namespace Paris.System.Utilities
{
    /// <summary>
    /// Reached code that must never run. Throws in debug builds; other builds report the message
    /// and return to the caller, which then takes its fallback path.
    /// </summary>
    public static class Fail
    {
        public static void Throw(string message)
        {
#if DEBUG
            throw new InvalidOperationException(message);
#else
            Console.WriteLine("FAIL : " + message);
#endif
        }

        /// <summary>
        /// The message is a composite format filled with args.
        /// </summary>
        public static void Throw(string format, params object[] args)
        {
            Throw(string.Format(format, args));
        }
    }
}
