/*
 * Reads a running process's full command line by asking WMI's Win32_Process class for the row with
 * that process id. A null process, or any failure in the query, yields an empty string and logs
 * the error. Processes uses the result to match processes by their arguments.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using Alrinor.Setup.Captivate.Preprocess.Logging;

namespace Alrinor.Setup.Captivate.Preprocess.Extensions
{
    internal static class ProcessExtensions
    {
        public static string GetCommandLine(this System.Diagnostics.Process process)
        {
            if (process == null)
            {
                return string.Empty;
            }

            try
            {
                using (var processSearcher = new ManagementObjectSearcher(FormattableString.Invariant($"SELECT CommandLine FROM Win32_Process WHERE ProcessId = {process.Id}")))
                {
                    using (ManagementObjectCollection processList = processSearcher.Get())
                    {
                        // SingleOrDefault gives null when no row matches, such as after the
                        // process has exited; the null-conditional chain then returns null rather
                        // than an empty string.
                        return processList.Cast<ManagementBaseObject>().SingleOrDefault()?["CommandLine"]?.ToString();
                    }
                }
            }
            catch (Win32Exception exception)
            {
                Log.Error($"Couldn't get command line arguments: {exception}");
            }
            catch (Exception exception)
            {
                Log.Error($"Couldn't get command line arguments: {exception}");
            }

            return string.Empty;
        }
    }
}
