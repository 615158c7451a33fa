/*
 * Checks three rules of the preprocess program with xUnit: how Config reads its slash-prefixed
 * command line, how Processes.Kill matches a running process by colon-separated parts of its
 * command line, and which files DataMigration.CopyDataPath carries from an old data folder to a
 * new one. The kill test starts a real sleep process through PreprocessRun. The copy test builds
 * both folder trees in a TempFolder, which is deleted afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using Alrinor.Setup.Captivate.Preprocess;
using Alrinor.Setup.Captivate.Preprocess.Configuration;
using Alrinor.Setup.Captivate.Preprocess.Stages;
using Xunit;

namespace Alrinor.Setup.Tests.Preprocess
{
    /// <summary>
    /// The rules that the preprocess jobs rest on: the command line, the process match and the
    /// data copy.
    /// </summary>
    public class PreprocessRuleTests
    {
        [Fact]
        public void ConfigReadsEveryOptionAndIgnoresUnknownOnes()
        {
            // The unknown /x takes no value, so the /kill after it is still read. Both /kill
            // values collect into one list, and /u selects uninstall.
            var config = new Config(new[] { "/u", "/log", "l.txt", "/kill", "a:b", "/x", "/kill", "c", "/srcDataPath", "s", "/destDataPath", "d", "/versionNoBuild", "7.1" });

            Assert.Equal(ActionType.Uninstall, config.ActionType);
            Assert.Equal("l.txt", config.LogFilePath);
            Assert.Equal(new[] { "a:b", "c" }, config.ProcessesToClose);
            Assert.Equal("s", config.SrcDataPath);
            Assert.Equal("d", config.DestDataPath);
            Assert.Equal("7.1", config.VersionNoBuild);
        }

        [Theory]
        [InlineData("/log")]
        [InlineData("/kill")]
        [InlineData("/srcDataPath")]
        [InlineData("/destDataPath")]
        [InlineData("/versionNoBuild")]
        public void ConfigRejectsAnOptionWithoutItsValue(string option)
        {
            Assert.Throws<ArgumentException>(() => new Config(new[] { "/i", option }));
        }

        [Fact]
        public void ConfigRejectsATokenWithoutSlash()
        {
            // An unknown option takes no value, so "value" is read as a token of its own and fails
            // for lacking a slash.
            Assert.Throws<ArgumentException>(() => new Config(new[] { "/x", "value" }));
        }

        [Fact]
        public void KillNeedsEveryArgumentButIgnoresTheirCase()
        {
            using (Process process = PreprocessRun.StartSleep(out string seconds))
            {
                try
                {
                    // The part "absent" matches nothing in the sleep's command line, so no process
                    // is killed and the wait below times out.
                    Processes.Kill("sleep:" + seconds + "S:absent");
                    Assert.False(process.WaitForExit(500));

                    // The process was started with a lowercase "s", so this uppercase "S" shows
                    // the match ignores case.
                    Processes.Kill("sleep:" + seconds + "S");
                    Assert.True(process.WaitForExit(5000));
                }
                finally
                {
                    // Ends the long sleep if an assertion failed before the kill worked.
                    if (!process.HasExited) process.Kill();
                }
            }
        }

        [Fact]
        public void CopyKeepsExistingFilesButOverwritesRecentDxxAndSystemFiles()
        {
            using (var temp = new TempFolder())
            {
                const string system = "CS/Alrinor Geosystems/Alrinor Captivate/System/";
                temp.Write("old/CS/notes.txt", "old install");
                temp.Write("new/CS/notes.txt", "new install");
                temp.Write("old/" + system + "Recent.dxx", "old install");
                temp.Write("new/" + system + "Recent.dxx", "new install");
                string stale = temp.Write("old/" + system + "Stale.dxx", "old install");
                // Ages this file by twenty minutes so that, unlike Recent.dxx, it is not treated
                // as recent.
                File.SetLastWriteTime(stale, DateTime.Now.AddMinutes(-20));
                temp.Write("old/" + system + "DBX/TRFSET.dat", "old install");
                temp.Write("new/" + system + "DBX/TRFSET.dat", "new install");

                DataMigration.CopyDataPath(new Config(new[] { "/srcDataPath", Path.Combine(temp.Path, "old/CS"), "/destDataPath", Path.Combine(temp.Path, "new/CS") }));

                // notes.txt already exists at the destination and is kept. The recent .dxx and the
                // file under System/DBX are overwritten with the old copies, and the stale .dxx is
                // not copied.
                Assert.Equal("new install", File.ReadAllText(Path.Combine(temp.Path, "new/CS/notes.txt")));
                Assert.Equal("old install", File.ReadAllText(Path.Combine(temp.Path, "new/" + system + "Recent.dxx")));
                Assert.False(File.Exists(Path.Combine(temp.Path, "new/" + system + "Stale.dxx")));
                Assert.Equal("old install", File.ReadAllText(Path.Combine(temp.Path, "new/" + system + "DBX/TRFSET.dat")));
            }
        }
    }
}
