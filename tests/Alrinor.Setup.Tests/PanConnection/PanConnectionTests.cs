/*
 * Exercises PanConnectionCS's entry point and its static Logger in the test process.
 * Logger.LogFile is reset before and after each test, so one test's log file does not carry into
 * another, and the file a test activated is deleted afterwards.
 */
using System;
using System.IO;
using PanConnectionCS;
using Xunit;

namespace Alrinor.Setup.Tests.PanConnection
{
    /// <summary>
    /// The tool's start and its log; the Windows desktop that it drives is not here.
    /// </summary>
    public class PanConnectionTests : IDisposable
    {
        public PanConnectionTests()
        {
            Logger.LogFile = null;
        }

        public void Dispose()
        {
            File.Delete(Logger.LogFile);
            Logger.LogFile = null;
        }

        [Fact]
        public void StartWithoutDeviceNamePrintsUsageAndReturnsTheArgumentsError()
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            int exitCode;
            try
            {
                // With no arguments, Main returns an error code and prints usage to standard
                // output. The output is captured here, and the finally block restores the console
                // even if Main throws.
                exitCode = Program.Main(new string[0]);
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Equal((int)RC.ERROR_WRONG_ARGUMENTS, exitCode);
            Assert.True(Utilities.IsError((RC)exitCode));
            Assert.Contains("Usage: PanConnectionCS.exe <device name>", output.ToString());
        }

        [Fact]
        public void LoggerBuffersLinesUntilTheLogFileIsActivated()
        {
            string early = "early " + Guid.NewGuid();
            // Until ActivateLogFile, lines are held without a file. Activation writes the held
            // lines, then a line naming the file, and later lines follow them, which is the order
            // the last three lines are checked in.
            Logger.Init();
            Logger.Log(early);
            Assert.Null(Logger.LogFile);

            Logger.ActivateLogFile();
            Logger.Log("late");

            string[] lines = File.ReadAllLines(Logger.LogFile);
            Assert.EndsWith(early, lines[lines.Length - 3]);
            Assert.EndsWith("logfile: " + Logger.LogFile, lines[lines.Length - 2]);
            Assert.EndsWith("late", lines[lines.Length - 1]);
        }
    }
}
