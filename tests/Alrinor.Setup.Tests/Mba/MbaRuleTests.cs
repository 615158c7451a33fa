/*
 * Checks the rules under the bundle one piece at a time, without running an install. The
 * configuration test goes through BundleHost so that its variables land in the host's dictionary.
 * The history, path and logger tests build only the object they check.
 */
using System;
using System.Collections.Generic;
using Alrinor.Setup.Captivate.Mba;
using Alrinor.Setup.Captivate.Mba.Models;
using Alrinor.Setup.Captivate.Mba.ViewModel;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

namespace Alrinor.Setup.Tests.Mba
{
    /// <summary>
    /// The rules under the wizard: its configuration, the package history, the folder check and
    /// the log.
    /// </summary>
    public class MbaRuleTests
    {
        [Fact]
        public void CommandLineSetsTheFoldersAndTheyAreTheEnginesVariables()
        {
            // A value is taken only from a recognised name followed by "=". It is everything after
            // the first "=", so "/opt/captivate=1" stays whole. An unknown name is dropped, and a
            // name with no value sets nothing.
            var host = new BundleHost(LaunchAction.Install, Display.Full, "CaptivateInstallFolder=/opt/captivate=1", "Other=x", "CaptivateLocalApplicationDataFolder");

            Assert.Equal("/opt/captivate=1", host.StringVariables["CaptivateInstallFolder"]);
            Assert.Equal(new[] { "CaptivateInstallFolder" }, host.StringVariables.Keys);

            // The configuration keeps no copy of its own: setting a property writes the engine
            // variable, and reading one reads it back, giving null when unset.
            host.Configuration.AlrinorDocumentsRootFolder = "/home/user/Documents/Alrinor";
            host.StringVariables["CaptivateCommonApplicationDataFolder"] = "/var/lib/captivate";
            Assert.Equal("/home/user/Documents/Alrinor", host.StringVariables["AlrinorDocumentsRootFolder"]);
            Assert.Equal("/var/lib/captivate", host.Configuration.CaptivateCommonApplicationDataFolder);
            Assert.Null(host.Configuration.CaptivateLocalApplicationDataFolder);
        }

        [Fact]
        public void HistoryTellsTheFailedPackagesInOrderWithTheirLogFiles()
        {
            var history = new PackageExecutionHistory();
            Assert.False(history.DidAnyFailed);
            Assert.False(history.HasAnyLogfile);
            Assert.Null(history.GetFirstFailed());

            // Success is not a failure, and an empty log name is not counted as a log file. A
            // package that fails twice is listed twice, in the order the entries were added.
            history.Add(new PackageExecutionHistoryEntry("VcRedist", SystemErrorCode.Success, DetectResult.Installed, "vc.log"));
            history.Add(new PackageExecutionHistoryEntry("ClmFullPackage", SystemErrorCode.PackagesInUse, DetectResult.Installed, "clm1.log"));
            history.Add(new PackageExecutionHistoryEntry("Drivers", SystemErrorCode.AccessDenied, DetectResult.NotInstalled, ""));
            history.Add(new PackageExecutionHistoryEntry("ClmFullPackage", SystemErrorCode.FailNoactionReboot, DetectResult.Installed, "clm2.log"));

            Assert.True(history.DidAnyFailed);
            Assert.True(history.HasAnyLogfile);
            Assert.Equal(new[] { "ClmFullPackage", "Drivers", "ClmFullPackage" }, history.GetAllFailed());
            // The first failure is the earliest one added, PackagesInUse, not a later one.
            Assert.Equal(SystemErrorCode.PackagesInUse, history.GetFirstFailed().ErrorCode);
            Assert.Equal(new[] { "clm1.log", "clm2.log" }, history.GetLogfilesForPackageId("ClmFullPackage"));
            Assert.Empty(history.GetLogfilesForPackageId("Drivers"));
        }

        /// <summary>
        /// A path passes only when it is rooted and holds no NUL. The empty and relative paths
        /// fail, while a space is allowed.
        /// </summary>
        [Theory]
        [InlineData("", false)]
        [InlineData("Alrinor/Captivate", false)]
        [InlineData("/opt/Alrinor\0Captivate", false)]
        [InlineData("/opt/Alrinor Captivate", true)]
        public void PathIsValidWhenRootedAndClean(string path, bool valid)
        {
            Assert.Equal(valid, Validation.IsPathValid(path));
        }

        [Fact]
        public void LoggerHandsEachMessageToEveryWriter()
        {
            // Both writers are added to the static Logger and stay there after the test. The
            // message therefore carries a GUID and is looked for with Contains, not as the only
            // entry.
            var first = new RecordingWriter();
            var second = new RecordingWriter();
            Logger.AddLogWriter(first);
            Logger.AddLogWriter(second);
            string message = "message " + Guid.NewGuid();

            Logger.Error(message);

            Assert.Contains((LogLevel.Error, message), first.Entries);
            Assert.Contains((LogLevel.Error, message), second.Entries);
        }

        private sealed class RecordingWriter : ILogWriter
        {
            /// <summary>
            /// Keeps each entry as a level and message pair, in arrival order.
            /// </summary>
            public List<(LogLevel, string)> Entries { get; } = new List<(LogLevel, string)>();

            public void WriteLogEntry(LogLevel logLevel, string message) => Entries.Add((logLevel, message));
        }
    }
}
