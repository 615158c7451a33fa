using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Alrinor.Setup.Tests.Preprocess
{
    /// <summary>
    /// Starts the preprocess program under Mono, as the setup starts it, with its working folder
    /// and its user's configuration folder (where the taskbar folder lies) set.
    /// </summary>
    internal static class PreprocessRun
    {
        public const string TaskBarFolder = "Microsoft/Internet Explorer/Quick Launch/User Pinned/TaskBar";

        public static int Run(string workingDirectory, string configHome, out string output, params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Alrinor.Setup.Captivate.Preprocess.exe");
            var startInfo = new ProcessStartInfo("mono", string.Join(" ", new[] { exe }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = workingDirectory,
            };
            startInfo.EnvironmentVariables["XDG_CONFIG_HOME"] = configHome;
            using (Process process = Process.Start(startInfo))
            {
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Starts "sleep" with a number of seconds that no other process uses, so that it can be
        /// told apart by its command line.
        /// </summary>
        public static Process StartSleep(out string seconds)
        {
            seconds = (300000 + new Random().Next(600000)).ToString();
            return Process.Start(new ProcessStartInfo("sleep", seconds + "s") { UseShellExecute = false });
        }
    }
}
