/*
 * Ends running processes picked by name and, optionally, by fragments of their command line. Kill
 * parses a spec string into a name and fragments. FindProcesses keeps only the processes with that
 * name whose command line, read through ProcessExtensions, contains every fragment. Each match is
 * killed on its own, so one failure does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Web;
using Alrinor.Setup.Captivate.Preprocess.Extensions;
using Alrinor.Setup.Captivate.Preprocess.Logging;

namespace Alrinor.Setup.Captivate.Preprocess.Stages
{
    internal static class Processes
    {
        public static void Kill(string processString)
        {
            if (string.IsNullOrWhiteSpace(processString))
            {
                Log.Warning("Trying to kill process, but no process name is provided");
                return;
            }

            // The spec format is name:arg1:arg2; for example, "setup:%2Fquiet" gives the name
            // "setup" and one argument "/quiet". A colon inside an argument must be URL-encoded,
            // or it would split that argument.
            string[] processParts = processString.Split(new char[] { ':' });
            string processName = processParts[0];
            List<string> commandLineArguments = new List<string>();
            for (int i = 1; i < processParts.Length; i++)
            {
                string commandLineArgument = HttpUtility.UrlDecode(processParts[i]);
                commandLineArguments.Add(commandLineArgument);
            }

            List<Process> processes = FindProcesses(processName, commandLineArguments);
            foreach (Process process in processes)
            {
                Log.Info("Killing process: " + processName + " " + string.Join(" ", commandLineArguments));
                try
                {
                    process.Kill();
                }
                catch (Exception exception)
                {
                    Log.Error($"An exception when trying to kill process: ->{processName} {string.Join(" ", commandLineArguments)}<-. Exception: {exception}");
                }
            }
        }

        private static List<Process> FindProcesses(string processName, List<string> commandLineArguments)
        {
            var processes = new List<Process>();
            foreach (Process process in Process.GetProcessesByName(processName))
            {
                string processCommandLine = ProcessExtensions.GetCommandLine(process);
                // A process whose command line cannot be read is never matched, even when no
                // argument fragments were given.
                if (!string.IsNullOrWhiteSpace(processCommandLine))
                {
                    bool allCommandLineArgumentsFound = true;
                    foreach (string commandLineArgument in commandLineArguments)
                    {
                        // This is a case-insensitive substring test, so "/QUIET" satisfies
                        // "/quiet". The first missing fragment rejects the process.
                        if (processCommandLine.IndexOf(commandLineArgument, StringComparison.InvariantCultureIgnoreCase) < 0)
                        {
                            allCommandLineArgumentsFound = false;
                            break;
                        }
                    }

                    if (allCommandLineArgumentsFound)
                    {
                        processes.Add(process);
                    }
                }
            }

            // An empty result is only logged, and Kill then does nothing.
            if (processes.Count == 0)
            {
                Log.Info("Didn't found any process: " + processName + " " + string.Join(" ", commandLineArguments));
            }

            return processes;
        }
    }
}
