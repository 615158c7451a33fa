/*
 * Each test runs one job of the preprocess through PreprocessRun and then checks its exit code and
 * the files it left behind. temp.Path is passed as the folder under which the program's fixed
 * paths, such as C:/util/alrinor/StartMenu, are found. configHome is a private config folder whose
 * taskbar folder is created up front, because the shortcut tests place pinned links there. Jobs
 * are chosen by slash arguments, and a token without a slash fails the run.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Alrinor.Setup.Tests.Preprocess
{
    /// <summary>
    /// One test a job of the preprocess, each a run of the program itself.
    /// </summary>
    public class PreprocessJobTests : IDisposable
    {
        /// <summary>
        /// Disposed with the test class, so each test's files are removed after it.
        /// </summary>
        private readonly TempFolder temp = new TempFolder();
        private readonly string configHome;
        private readonly string taskBar;

        public PreprocessJobTests()
        {
            configHome = Path.Combine(temp.Path, "config");
            taskBar = Path.Combine(configHome, PreprocessRun.TaskBarFolder);
            Directory.CreateDirectory(taskBar);
        }

        public void Dispose()
        {
            temp.Dispose();
        }

        [Fact]
        public void KillEndsOnlyTheProcessWhoseCommandLineHoldsTheArgument()
        {
            // Two sleeps are started, and /kill is given "sleep:" with only the target's argument.
            // The job must end the process whose command line holds that argument and leave the
            // other running.
            using (Process target = PreprocessRun.StartSleep(out string targetSeconds))
            using (Process other = PreprocessRun.StartSleep(out _))
            {
                try
                {
                    Assert.Equal(0, PreprocessRun.Run(temp.Path, configHome, out _, "/kill", "sleep:" + targetSeconds));

                    Assert.True(target.WaitForExit(5000));
                    Assert.False(other.HasExited);
                }
                finally
                {
                    // The other sleep is killed even when an assertion fails, so it does not
                    // outlive the test.
                    other.Kill();
                }
            }
        }

        [Fact]
        public void DataPathsCopyTheTreeWithoutIgnoredFoldersThenTheRecentDxxAndSystemFiles()
        {
            string source = Path.Combine(temp.Path, "old", "CS");
            string destination = Path.Combine(temp.Path, "new", "CS");
            // Projects is an ordinary folder and Temp an ignored one. Under System, only the .dxx
            // file and the Site folder are expected to arrive; Skip.txt is not.
            temp.Write("old/CS/Projects/job.txt", "job");
            temp.Write("old/CS/Temp/scratch.txt", "scratch");
            temp.Write("old/CS/Alrinor Geosystems/Alrinor Captivate/System/Skip.txt", "skip");
            temp.Write("old/CS/Alrinor Geosystems/Alrinor Captivate/System/Fresh.dxx", "dxx");
            temp.Write("old/CS/Alrinor Geosystems/Alrinor Captivate/System/Site/sites.json", "sites");

            Assert.Equal(0, PreprocessRun.Run(temp.Path, configHome, out _, "/srcDataPath", source, "/destDataPath", destination));

            string system = Path.Combine(destination, "Alrinor Geosystems/Alrinor Captivate/System");
            Assert.Equal("job", File.ReadAllText(Path.Combine(destination, "Projects/job.txt")));
            Assert.False(Directory.Exists(Path.Combine(destination, "Temp")));
            Assert.False(File.Exists(Path.Combine(system, "Skip.txt")));
            Assert.Equal("dxx", File.ReadAllText(Path.Combine(system, "Fresh.dxx")));
            Assert.Equal("sites", File.ReadAllText(Path.Combine(system, "Site/sites.json")));
        }

        [Fact]
        public void VersionRewritesBothLayoutsAndRenewsTheTaskbarShortcut()
        {
            string startLayout = temp.Write("C:/util/alrinor/StartMenu/StartLayout.xml", "old 3.0");
            string layout = temp.Write("C:/util/alrinor/StartMenu/layout.xml", "old 3.5");
            // A pinned 7.0 link and its .bak backup both exist before the run.
            File.WriteAllText(Path.Combine(taskBar, "Alrinor Captivate 7.0.lnk"), "pinned 7.0");
            File.WriteAllText(Path.Combine(taskBar, "Alrinor Captivate 7.0.lnk.bak"), "pinned 7.0");
            // Mono has no common start menu, so the program looks for the shortcut from the root.
            string startMenu = "/Programs/Alrinor Geosystems/Alrinor Captivate";
            // /Programs is removed after the run only if this test created it.
            bool startMenuExisted = Directory.Exists("/Programs");
            Directory.CreateDirectory(startMenu);
            File.WriteAllText(Path.Combine(startMenu, "Alrinor Captivate 7.1.lnk"), "shortcut 7.1");
            try
            {
                // Both layouts are expected to name the 7.1 shortcut with no version placeholder
                // left. The old layout.xml is kept beside it as layout.win32.xml.
                Assert.Equal(0, PreprocessRun.Run(temp.Path, configHome, out _, "/versionNoBuild", "7.1"));
            }
            finally
            {
                if (!startMenuExisted) Directory.Delete("/Programs", true);
            }

            Assert.Contains("Alrinor Captivate 7.1.lnk", File.ReadAllText(startLayout));
            Assert.Contains("Alrinor Captivate 7.1.lnk", File.ReadAllText(layout));
            Assert.DoesNotContain("%VERSIONNOBUILD%", File.ReadAllText(layout));
            Assert.Equal("old 3.5", File.ReadAllText(Path.ChangeExtension(layout, ".win32.xml")));
            // With the layouts in place the shortcut keeps the name it was pinned under.
            Assert.Equal("shortcut 7.1", File.ReadAllText(Path.Combine(taskBar, "Alrinor Captivate 7.0.lnk")));
        }

        [Fact]
        public void NoVersionLeavesTheLayoutsAndBacksTheTaskbarShortcutUp()
        {
            // Without /versionNoBuild the layout is left as it was, and the pinned link is only
            // copied to a .bak file.
            string layout = temp.Write("C:/util/alrinor/StartMenu/layout.xml", "old 3.5");
            File.WriteAllText(Path.Combine(taskBar, "Alrinor Captivate 7.0.lnk"), "pinned 7.0");

            Assert.Equal(0, PreprocessRun.Run(temp.Path, configHome, out _));

            Assert.Equal("old 3.5", File.ReadAllText(layout));
            Assert.Equal("pinned 7.0", File.ReadAllText(Path.Combine(taskBar, "Alrinor Captivate 7.0.lnk.bak")));
        }

        [Fact]
        public void LogGoesToTheFileAndATokenWithoutSlashFails()
        {
            string logFile = Path.Combine(temp.Path, "pre.log");

            // The first run writes its start line to the file named after /log.
            Assert.Equal(0, PreprocessRun.Run(temp.Path, configHome, out _, "/log", logFile));
            Assert.Contains("Starting Alrinor Captivate setup preprocess", File.ReadAllText(logFile));

            // The same arguments plus "stray", which has no leading slash, give exit code 1 and a
            // message in the captured output.
            Assert.Equal(1, PreprocessRun.Run(temp.Path, configHome, out string output, "/log", logFile, "stray"));
            Assert.Contains("Argument not recognized", output);
        }
    }
}
