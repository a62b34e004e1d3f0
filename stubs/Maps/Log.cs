// Stand-in for the Maps host's logging service: writes to the trace listeners.
using System;
using System.Diagnostics;

namespace Maps.LoggingService
{
    public static class Log
    {
        public static void Error(object source, string message, Exception exception = null) => Write("ERROR", source, message + (exception == null ? string.Empty : ": " + exception.Message));

        public static void Warning(object source, string message) => Write("WARN", source, message);

        public static void Info(object source, string message) => Write("INFO", source, message);

        private static void Write(string level, object source, string message) => Trace.WriteLine($"{level} {source?.GetType().Name}: {message}");
    }
}
