/*
 * Formats each message as one line of local time to the millisecond, level, bracketed area and
 * method, and writes it with Trace.WriteLine; the three public methods differ only in the level
 * they pass.
 */
using System;
using System.Diagnostics;

namespace ValtaTo.Utilities
{
    /// <summary>
    /// Writes the data layer's trace lines (level, area and method) to System.Diagnostics.Trace.
    /// </summary>
    public static class TracerHelper
    {
        public static void Info(string message, string area = "Platform", string method = "")
        {
            Write("INFO", message, area, method);
        }

        public static void Error(string message, string area, string method)
        {
            Write("ERROR", message, area, method);
        }

        public static void DBPerf(string message, string area, string method)
        {
            Write("DBPERF", message, area, method);
        }

        private static void Write(string level, string message, string area, string method)
        {
            // Info with no area or method gives a line like "… INFO [Platform] : message", with
            // nothing between the area and the colon.
            Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} [{area}] {method}: {message}");
        }
    }
}
