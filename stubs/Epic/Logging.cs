// Stand-in for the Epic Online Services C# SDK's logging (namespace Epic.OnlineServices.Logging):
// LoggingInterface.SetLogLevel / SetCallback. Messages that this stand-in writes reach the callback
// at once (logging is not queued), filtered by the level set.
namespace Epic.OnlineServices.Logging
{
    public enum LogLevel
    {
        Off = 0,
        Fatal = 100,
        Error = 200,
        Warning = 300,
        Info = 400,
        VeryVerbose = 600
    }

    public enum LogCategory
    {
        AllCategories = 0x7fffffff
    }

    public struct LogMessage
    {
        public Utf8String Category { get; set; }
        public Utf8String Message { get; set; }
        public LogLevel Level { get; set; }
    }

    public delegate void LogMessageFunc(ref LogMessage message);

    public static class LoggingInterface
    {
        private static LogLevel _level = LogLevel.Warning;
        private static LogMessageFunc _callback = null;

        public static Result SetLogLevel(LogCategory logCategory, LogLevel logLevel)
        {
            _level = logLevel;
            return Result.Success;
        }

        public static Result SetCallback(LogMessageFunc callback)
        {
            _callback = callback;
            return Result.Success;
        }

        internal static void Write(LogLevel level, string category, string text)
        {
            LogMessageFunc callback = _callback;
            if (callback == null || level == LogLevel.Off || level > _level)
                return;
            var message = new LogMessage() { Category = category, Message = text, Level = level };
            callback(ref message);
        }
    }
}
