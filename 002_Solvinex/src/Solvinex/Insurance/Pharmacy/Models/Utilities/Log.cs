using System;
using System.IO;

namespace Solvinex.Insurance.Pharmacy.Models.Utilities
{
    /// <summary>
    /// Provides methods for logging information.
    /// </summary>
    internal static class Log
    {
        /// <summary>
        /// A lock object used for thread synchronization.
        /// </summary>
        private static readonly object _logLock = new object();

        /// <summary>
        /// Writes a log entry to the log file.
        /// </summary>
        /// <param name="log">The log message to write.</param>
        public static void Write(string log)
        {
            // Logging failures are swallowed so that writing a log can never break the calling
            // operation.
            try
            {
                // The lock only serializes writers inside this process; other processes writing to
                // the same file are not coordinated.
                lock (_logLock)
                {
                    if (!Directory.Exists(Constants.LOG_PATH))
                    {
                        Directory.CreateDirectory(Constants.LOG_PATH);
                    }

                    // One file per local calendar day, for example 2024-08-16.txt; the date and
                    // the time come from separate DateTime.Now calls, so near midnight they can
                    // disagree.
                    var logFilename = Path.Combine(Constants.LOG_PATH, $"{DateTime.Now:yyyy-MM-dd}.txt");
                    var logMessage = $"[{DateTime.Now:HH:mm:ss}] [v.{Constants.APP_VERSION}] {log}{Environment.NewLine}";
                    File.AppendAllText(logFilename, logMessage);
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Writes a log entry to the log file based on an exception.
        /// </summary>
        /// <param name="ex">The exception to log.</param>
        /// <param name="category">Optional category strings for the log entry.</param>
        public static void Write(Exception ex, params string[] category)
        {
            Write(ex.ToDetailString(), category);
        }

        /// <summary>
        /// Writes a log entry to the log file with optional category strings.
        /// </summary>
        /// <param name="log">The log message to write.</param>
        /// <param name="category">Optional category strings for the log entry.</param>
        public static void Write(string log, params string[] category)
        {
            // Each category becomes a bracketed prefix: ("x", "A", "B") is written as "[A] [B] x".
            var sb = "";
            foreach (var c in category)
            {
                sb += $"[{c}] ";
            }

            Write(sb + log);
        }
    }
}
