/*
 * Writes timestamped log lines to the console and, once a log file name is set, appends them to
 * that file. Lines logged before ActivateLogFile runs or LogFile is set wait in LogContent and are
 * written together at the first flush that has a file. After that, each line is appended as soon
 * as it is logged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace PanConnectionCS
{
    public class Logger
    {
        static Stopwatch UpTime = null;
        public static String LogFile { get; set; }

        /// <summary>
        /// Lines not yet written to a file; cleared after each successful append.
        /// </summary>
        static List<String> LogContent = new List<string>();

        public static int indentation = 0;
        /// <summary>
        /// Must run before the first Log call, because Log reads UpTime, which starts null.
        /// </summary>
        public static void Init()
        {
            UpTime = new Stopwatch();
            UpTime.Start();
        }

        public static void ActivateLogFile()
        {
            // A file name already set, by an earlier call or through the property, is kept.
            if (!String.IsNullOrEmpty(LogFile))
            {
                return;
            }
            // The "HH" format gives a 24-hour clock, so a morning run and an evening run get
            // their own files, and the names sort by time.
            String dateTime = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            
            String tempPath = Path.GetTempPath();
            String folder = Path.Combine(tempPath, "ui_automation");
            Directory.CreateDirectory(folder);
            LogFile = Path.Combine(folder, "ui_automation_" + dateTime + ".txt");
            Logger.Log("logfile: " + LogFile);
            Logger.FlushToFile();
        }

        public static void Log(String message)
        {
            // Each line holds the date, the time, the seconds since Init, the thread id, then the
            // indentation spaces. For example, an indentation of 2 puts two spaces before the
            // message.
            string line = DateTime.Now.ToShortDateString() + " "
                + DateTime.Now.ToLongTimeString() + " "
                + String.Format("({0:0.0}s) ", UpTime.Elapsed.TotalSeconds)
                + String.Format("({0})  ", AppDomain.GetCurrentThreadId()) 
                + new String(' ', indentation)
                + message;
            Console.Write(line + Environment.NewLine);
            Logger.LogContent.Add(line);
            Logger.FlushToFile();
        }

        static void FlushToFile()
        {
            if (String.IsNullOrEmpty(LogFile))
            {
                return;
            }
            File.AppendAllLines(LogFile, LogContent);
            LogContent.Clear();
        }
    }
}
