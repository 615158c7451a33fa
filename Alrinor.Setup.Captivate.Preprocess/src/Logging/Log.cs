/*
 * Writes timestamped log entries to the console and, when LogFilePath is set, appends them to that
 * file as well. Info, Warning and Error all go through one formatter, so every entry has the same
 * layout.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Alrinor.Setup.Captivate.Preprocess.Logging
{
    internal static class Log
    {
        /// <summary>
        /// Keeps threads of this process from appending at the same time; it does not cover other
        /// processes writing to the same file.
        /// </summary>
        private static readonly object LogFilePathLock = new object();

        public static string LogFilePath { get; set; }

        public static void Error(string message)
        {
            LogMessage(LogLevel.Error, message);
        }

        public static void Info(string message)
        {
            LogMessage(LogLevel.Info, message);
        }

        public static void Warning(string message)
        {
            LogMessage(LogLevel.Warning, message);
        }

        private static void LogMessage(LogLevel logLevel, string message)
        {
            // Each entry is the timestamp, the level name and the message, separated by tabs.
            // Invariant culture keeps the timestamp format the same whatever the machine's
            // settings.
            string logEntry = ((FormattableString)$"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}\t{logLevel}\t{message}").ToString(CultureInfo.InvariantCulture);
            Console.Out.WriteLine(logEntry);

            // A null, empty or whitespace path means the entry goes to the console only.
            if (!string.IsNullOrWhiteSpace(LogFilePath))
            {
                WriteLogEntryToFile(LogFilePath, logEntry);
            }
        }

        private static void WriteLogEntryToFile(string logFilePath, string logEntry)
        {
            // For now use a lock, because StreamWriter doesn't seem to be sharing the file for writing by different processes well
            lock (LogFilePathLock)
            {
                try
                {
                    // The file is opened in append mode and closed again after each entry.
                    using (var streamWriter = new StreamWriter(logFilePath, true, Encoding.UTF8))
                    {
                        streamWriter.WriteLine(logEntry);
                    }
                }
                catch (Exception exception)
                {
                    // A failed file write is reported on the console and swallowed, so logging
                    // never throws to the caller.
                    Console.Out.WriteLine($"Couldn't write log entry to file because of exception: {exception}");
                }
            }
        }
    }
}
