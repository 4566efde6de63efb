using System;

namespace Microsoft.Xna.Framework.Utilities
{
    /// <summary>
    /// Logger class for XNA4 logging
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Gets or sets the logger intance.
        /// </summary>
        /// <value>The logger intance.</value>
        public static ILogger LoggerIntance { get; set; }

        /// <summary>
        /// Traces the specified format.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        internal static void Trace(string format, params object[] args)
        {
            if (LoggerIntance != null)
                LoggerIntance.Trace( format, args );
            else
#if ANDROID
				Console.WriteLine( "TRACE : " + format, args );
#else
                Console.WriteLine("TRACE : " + format, args);
#endif
        }

        /// <summary>
        /// Infos the specified format.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        internal static void Info(string format, params object[] args)
        {
            if (LoggerIntance != null)
                LoggerIntance.Info( format, args );
            else
#if ANDROID
				Console.WriteLine( "INFO : " + format, args  );
#else
                Console.WriteLine("INFO : " + format, args);
#endif
        }

        /// <summary>
        /// Debugs the specified format.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        internal static void Debug(string format, params object[] args)
        {
            if (LoggerIntance != null)
                LoggerIntance.Debug( format, args );
            else
#if ANDROID
				Console.WriteLine( "DEBUG : " + format, args );
#else
                Console.WriteLine("DEBUG : " + format, args);
#endif
        }

        /// <summary>
        /// Warns the specified format.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        internal static void Warn(string format, params object[] args)
        {
            if (LoggerIntance != null)
                LoggerIntance.Warn( format, args );
            else
#if ANDROID
				Console.WriteLine( "WARN : " + format, args );
#else
                Console.WriteLine("WARN : " + format, args);
#endif
        }

        /// <summary>
        /// Errors the specified format.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        internal static void Error(string format, params object[] args)
        {
            if (LoggerIntance != null)
                LoggerIntance.Error( format, args );
            else
#if ANDROID
				Console.WriteLine( "ERROR : " + format, args );
#else
                Console.WriteLine("ERROR : " + format, args);
#endif
        }
    }
}
