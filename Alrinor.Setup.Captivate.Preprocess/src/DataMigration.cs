using Alrinor.Setup.Captivate.Preprocess.Configuration;
using Alrinor.Setup.Captivate.Preprocess.Logging;
using System;
using System.IO;
using System.Linq;

namespace Alrinor.Setup.Captivate.Preprocess
{
    internal class DataMigration
    {
        /// <summary>
        /// Entries are matched as path suffixes, so each one skips that folder under any source
        /// root. Matching is ordinal and case-sensitive, and a folder ending in one of these
        /// suffixes is skipped along with its whole subtree.
        /// </summary>
        private static string[] IgnoredFolders = new string[]{
            @"CS\Alrinor Geosystems\Alrinor Captivate\System",
            @"CS\Alrinor Geosystems\Alrinor Captivate\LegalInfo",
            @"CS\Alrinor Geosystems\Alrinor Captivate\license",
            @"CS\Temp",
            @"CS\SD Card\System",
            @"CS\USB Memory Device\System"
        };

        /// <summary>
        /// True when the path ends with any ignored entry, its backslashes read as the platform's
        /// directory separator.
        /// </summary>
        static bool IsIgnoredFolder(string folderPath)
        {
            foreach (var f in IgnoredFolders)
            {
                if (folderPath.EndsWith(f.Replace('\\', Path.DirectorySeparatorChar)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Token in the layout resources that is swapped for the version without build number
        /// before the policy file is written.
        /// </summary>
        static string VersionPlaceholder = "%VERSIONNOBUILD%";
        /// <summary>
        /// The existence of either policy file is read as a sign that the user has already logged
        /// in. The taskbar rename below is skipped in that case.
        /// </summary>
        static string CS30PolicyConfigFilePath = "C:/util/alrinor/StartMenu/StartLayout.xml";
        static string CS35PolicyConfigFilePath = "C:/util/alrinor/StartMenu/layout.xml";

        static string CaptivateSystemRelativeFolder = "Alrinor Geosystems/Alrinor Captivate/System";
        /// <summary>
        /// Per-user folder of pinned taskbar shortcuts. Every shortcut and backup operation in this
        /// class runs against it.
        /// </summary>
        static string TaskBarPath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"/Microsoft/Internet Explorer/Quick Launch/User Pinned/TaskBar";
            }
        }
        static string CaptivateStartMenuPath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu) + @"/Programs/Alrinor Geosystems/Alrinor Captivate";
            }
        }

        /// <summary>
        /// Force to recreate the Captivate icon in taskbar with new ver name, so that the WinHost can be changed with the latest version.
        /// The issue is that even we change the CS30 winhost on the filesystem, it still uses the winhost from the taskbar icon.
        /// This is a known bug of seeder API unfortunately, happens when we try to pin an app(even its name is differnet only in version). 
        /// </summary>
        private static void HandleCaptivateIconInTaskbar(string version)
        {
            // Every pinned Captivate shortcut is removed first, so only the copy made from the
            // start menu remains. A delete that fails is logged and the loop goes on.
            Log.Info("Attempt to remove old Captivate icon from taskbar");
            //https://stackoverflow.com/questions/1815187/enumerating-files-spanning-directory-tree-with-wildcards
            foreach (var file in Directory.EnumerateFiles(TaskBarPath, @"Alrinor Captivate*.lnk"))
            {
                try
                {
                    File.Delete(file);
                    Log.Info("File deleted:" + file);
                }
                catch (Exception e)
                {
                    Log.Info("Failed to delete file:" + file + " with error:" + e.Message);
                }
            }

            // CS35 SCU policy CDT asks the latest captivate list in the taskbar.
            // But after the uninstalling its shortcut is removed, caused CDT relaunch captivate after uninstalling.
            // Below is a method to avoid this:
            // - after uninstall, keep a backup of the Captivate shortcut in taskbar(which the name will be breaking the cs35 CDT check)
            // - in install preprocess script stage, we recover it and launch a new one which user can presse to activate captivate instead of using seeder policy.
            var captivateShortcutFile = CopyCaptivateShortcutToTaskbar(version);
            // Null means there was no backup to restore or the copy failed. With no shortcut
            // present, there is nothing to rename.
            if (captivateShortcutFile == null)
            {
                return;
            }

            // The taskbar icon from policy will take effect 2 seconds after derplauncher's startup,
            // which is before alrinor.msi.custom's scupdate(username session startup). Its output will overwrite the taskbar listing again.
            // So we should not add any more element to avoid this race condcition
            // Until the user login, we will copy this shortcut into policy folder.
            // The implementation to achieve this is by checking the CDT policy file existance which implies the user has logined for now.
            // The further sequence:
            // 1. User starts to login, alrinor.msi.custom launches derplauncher to get CDT. The version can be determined by SCU_TRUE script.
            //    At this time, start menu is listed and then the SCU_TRUE script resolve the version correctly from derplauncher.
            // 2. Erase the backup file, after this, stage "Copy Captivate Shortcut to TaskBar" got skipped even install bootstrapper.
            // 3. Install the wix and the bootstrapper, the previous winhost removed by premsi script due to cs30 uninstall.
            //    Postprocess will replace winhost to latest.
            // 4. Then we found new captivate display in the taskbar. The winhost is the latest.
            // 
            if (File.Exists(CS30PolicyConfigFilePath) || File.Exists(CS35PolicyConfigFilePath))
            {
                // policy already exists, no need to copy since msiexec scu will be executed by policy
                return;
            }
            
            // From here on, the shortcut is renamed to carry the new version, e.g. "Alrinor
            // Captivate 7.0.lnk" for version "7.0".
            Log.Info(captivateShortcutFile);

            // Assume the captivate shortcut is in the format of "Alrinor Captivate x.xx.lnk"
            int index = captivateShortcutFile.LastIndexOf("Alrinor Captivate");
            if (index == -1)
            {
                Log.Info("Not a valid Captivate shortcut:" + captivateShortcutFile);
                return;
            }

            string filenameWithoutPath = captivateShortcutFile.Substring(index);
            string filenameToRename = "Alrinor Captivate " + version + ".lnk";

            if (filenameWithoutPath == filenameToRename)
            {
                // Captivate has already the right version
                return;
            }

            // Replace acts on every occurrence of the old file name, so the path is expected to
            // contain the name only once.
            string pathToRename = captivateShortcutFile.Replace(filenameWithoutPath, filenameToRename);
            Log.Info("Rename " + captivateShortcutFile + " to " + pathToRename);
            try
            {
                FileInfo shortcutInTaskBar = new FileInfo(captivateShortcutFile);
                shortcutInTaskBar.MoveTo(pathToRename);
            }
            catch (Exception e)
            {
                Log.Info("Failed to rename file:" + e.Message);
            }
        }

        /// <summary>
        /// Takes the later of the creation and write times. A copied file keeps its old write time
        /// but gets a fresh creation time, so its copy time still counts.
        /// </summary>
        private static DateTime GetNewerTimeOfFile(string file)
        {
            DateTime creationTime = new FileInfo(file).CreationTime;
            DateTime lastWriteTime = new FileInfo(file).LastWriteTime;

            return lastWriteTime > creationTime ? lastWriteTime : creationTime;
        }

        /// <summary>
        /// Copy the Captivate Shortcut in TaskBar element to a list of backup files, remove the old ones.
        /// </summary>
        private static void BackupCaptivateShortcut()
        {
            Log.Info("BackupCaptivateShortcut");
            // Newest shortcut first. The query is lazy and enumerates the folder again each time
            // Count, First or foreach runs.
            var captivateLink = from f in Directory.EnumerateFiles(TaskBarPath, @"Alrinor Captivate *.lnk") orderby GetNewerTimeOfFile(f) descending select f;
            if (captivateLink.Count() > 0)
            {
                // https://stackoverflow.com/questions/538339/get-the-file-that-has-the-max-last-write-time?rq=1
                // Try to keep all the backup files in case one day the shortcut renamed
                var newestTime = GetNewerTimeOfFile(captivateLink.First());
                // https://stackoverflow.com/questions/11283287/how-do-you-delete-all-files-in-directory-older-than-n-days-with-wildcard
                Log.Info("clear existing bak files " + newestTime.ToString());
                // Backups are walked newest first. Older ones are deleted until one as new as the
                // newest shortcut turns up, which ends the method without making a new copy.
                var bakFiles = from f in Directory.EnumerateFiles(TaskBarPath, @"Alrinor Captivate*.lnk.bak") orderby GetNewerTimeOfFile(f) descending select f;
                foreach(var f in bakFiles)
                {
                    Log.Info("list bak file:" + f);
                    var bakFileTime = GetNewerTimeOfFile(f);
                    Log.Info("backup last writetime:" + bakFileTime.ToString());
                    if (bakFileTime < newestTime)
                    {
                        File.Delete(f);
                    }
                    else
                    {
                        return; //As the file is from new to old, the backup is already up to date
                    }
                }
            }

            // Only the newest shortcut is copied; break stops after the first. File.Copy does not
            // overwrite and throws if the .bak already exists.
            foreach (var f in captivateLink)
            {
                Log.Info("backup link file:" + f);
                File.Copy(f, f + ".bak");
                break;
            }            
        }

        /// <summary>
        /// Returns the shortcut name (without ".bak") of the newest backup, or null when there is
        /// none.
        /// </summary>
        private static string GetBackupShortcutFilename()
        {
            var backupfiles = from f in Directory.EnumerateFiles(TaskBarPath, @"Alrinor Captivate*.lnk.bak") orderby GetNewerTimeOfFile(f) descending select f;
            foreach (var f in backupfiles)
            {
                Log.Info(f);
                int index = f.LastIndexOf("Alrinor Captivate");
                if (index != -1)
                {
                    // Replace strips every ".bak" in the name, not only the suffix.
                    return f.Substring(index).Replace(".bak", "");
                }
            }
            return null;
        }

        /// <summary>
        /// Copy a regenerated Captivate exe shortcut to taskbar so that winhost can be updated
        /// </summary>
        private static string CopyCaptivateShortcutToTaskbar(string version)
        {
            // The backup's name is reused, so the restored shortcut keeps the name it was pinned
            // under and only its target changes.
            var filenameInTaskbarBackup = GetBackupShortcutFilename();
            if (String.IsNullOrEmpty(filenameInTaskbarBackup))
            {
                return null;
            }

            Log.Info("Copy shortcut from start menu to taskbar folder with name: " + filenameInTaskbarBackup);
            
            try
            {
                // File.Delete does not throw when the file is missing. Clearing the name first
                // lets the copy below succeed.
                File.Delete(TaskBarPath + "/" + filenameInTaskbarBackup);

                string filename = @"Alrinor Captivate " + version + @".lnk";
                string dest = TaskBarPath + "/" + filenameInTaskbarBackup;
                // The source is the start menu shortcut for the new version. If it is missing, the
                // IOException is caught and null is returned.
                File.Copy(CaptivateStartMenuPath + "/" + filename, dest);
                return dest;
            }
            catch (IOException iox)
            {
                Log.Error(iox.Message);
                return null;
            }
        }

        /// <summary>
        /// https://stackoverflow.com/questions/58744/copy-the-entire-contents-of-a-directory-in-c-sharp
        /// </summary>
        private static void CopyDirectory(string sourceDir, string destinationDir, bool recursive)
        {
            Log.Info($"Copy from {sourceDir} to {destinationDir}");

            // Checked before the existence test, so ignored folders are never read or created at
            // the destination.
            if (IsIgnoredFolder(sourceDir))
            {
                Log.Info("Ignored dir:" + sourceDir);
                return;
            }

            var dir = new DirectoryInfo(sourceDir);

            if (!dir.Exists)
            {
                Log.Info("Source directory not found: " + dir.FullName);
                return;
            }

            // Subdirectories are listed before the destination is created, so the listing cannot
            // pick up a destination nested inside the source.
            DirectoryInfo[] dirs = dir.GetDirectories();

            Directory.CreateDirectory(destinationDir);

            // Get the files in the directory and copy them to the new location.
            foreach (FileInfo file in dir.GetFiles())
            {
                string targetFilePath = Path.Combine(destinationDir, file.Name);
                try
                {
                    // Never overwrites. Files that already exist at the destination are logged as
                    // errors and kept as they are.
                    file.CopyTo(targetFilePath, false);
                }
                catch (IOException iox)
                {
                    Log.Error(iox.Message);
                }
            }

            if (recursive)
            {
                // If recursive and copying subdirectories, recursively call this method
                foreach (DirectoryInfo subDir in dirs)
                {
                    string newDestinationDir = Path.Combine(destinationDir, subDir.Name);
                    CopyDirectory(subDir.FullName, newDestinationDir, true);
                }
            }
        }

        /// <summary>
        /// Copy dxx files only which timestamps are new.
        /// </summary>
        /// <param name="srcDataPath"></param>
        /// <param name="destDataPath"></param>
        private static void CopyDownloadedSwdcFiles(string srcDataPath, string destDataPath)
        {
            var sourcePath = Path.Combine(srcDataPath, CaptivateSystemRelativeFolder);
            var destPath = Path.Combine(destDataPath, CaptivateSystemRelativeFolder);
            string searchPattern = "*.dxx";
            // Only files written in the last 15 minutes are copied, and they overwrite the
            // destination. For example, a file written 10 minutes ago is copied and one written 20
            // minutes ago is skipped.
            var now = DateTime.Now;
            int LIMIT_MIN = 15;
            // Directory.GetFiles throws if the source System folder is missing, and that exception
            // reaches Main.
            foreach (string filePath in Directory.GetFiles(sourcePath, searchPattern))
            {
                DateTime lastWriteTime = File.GetLastWriteTime(filePath);
                if((now - lastWriteTime).TotalMinutes < LIMIT_MIN) {
                    Log.Info("File copied:" + filePath);
                    var fileName = Path.GetFileName(filePath);
                    var targetFilePath = Path.Combine(destPath, fileName);
                    // CopyDirectory skips the System folder, so on a fresh destination it is made here.
                    Directory.CreateDirectory(destPath);
                    File.Copy(filePath, targetFilePath, true);
                }
                else
                {
                    Log.Info("File is too old:" + filePath);
                }
            }
        }

        /// <summary>
        /// Force copy if the source file existed. No overwrite previous files.
        /// </summary>
        /// <param name="srcDataPath"></param>
        /// <param name="destDataPath"></param>
        private static void CopyCaptivateSystemFiles(string srcDataPath, string destDataPath)
        {
            var sourcePath = Path.Combine(srcDataPath, CaptivateSystemRelativeFolder);
            var destPath = Path.Combine(destDataPath, CaptivateSystemRelativeFolder);

            // Create the destination folders
            string[] foldersToCreate = new string[] { "DBX", "DBX/PZ90", "Site", "ReferenceFrames" };
            foreach (string folder in foldersToCreate)
            {
                string targetFolderPath = Path.Combine(destPath, folder);
                try
                {
                    Log.Info("Create directory:" + targetFolderPath);
                    Directory.CreateDirectory(targetFolderPath);
                }
                catch (IOException iox)
                {
                    Log.Error(iox.Message);
                }
            }

            // Copy the files
            string[] filesToCopy = new string[] { "DBX/TRFSET.dat", "DBX/PZ90/TRFSET.dat", "Site/sites.json", "ReferenceFrames/TRFSET.dat" };
            foreach (string relFile in filesToCopy)
            {
                var sourceFile = Path.Combine(sourcePath, relFile);
                var targetFile = Path.Combine(destPath, relFile);
                try
                {
                    if (File.Exists(sourceFile))
                    {
                        Log.Info("Copy file to:" + targetFile);
                        // Overwrites here, unlike CopyDirectory, so these files always come from
                        // the source when it has them.
                        File.Copy(sourceFile, targetFile, true);
                    }
                }
                catch (IOException iox)
                {
                    Log.Error(iox.Message);
                }
            }
        }

        /// <summary>
        /// If the newVersion is empty, the "%VERSIONNOBUILD%" placeholder will not be replaced
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="newContent"></param>
        /// <param name="newVersion"></param>
        private static void ReplaceFileContent(string filePath, string newContent, string newVersion)
        {
            if (!File.Exists(filePath))
            {
                Log.Info("File is not existing:" + filePath);
                return;
            }

            // Make a soft backup to the win32 layout
            string backupPath = filePath.Replace(".xml", ".win32.xml");
            if (!File.Exists(backupPath))
            {
                Log.Info("Found old win32 layout file, backup to:" + backupPath);
                File.Copy(filePath, backupPath);
            }

            // Replace the content with the version
            // If the version is not set, we will use the content default version.
            if (!string.IsNullOrEmpty(newVersion))
            {
                newContent = newContent.Replace(VersionPlaceholder, newVersion);
            }            
            File.WriteAllText(filePath, newContent);
        }

        /// <summary>
        /// Copy the Captivate Data folder from the old version to the new version
        /// </summary>
        public static void CopyDataPath(Config config)
        {
            Log.Info("src data path:" + config.SrcDataPath);
            Log.Info("dest data path:" + config.DestDataPath);

            // With either path missing, no data is migrated.
            if (string.IsNullOrEmpty(config.SrcDataPath) || string.IsNullOrEmpty(config.DestDataPath)) return;

            // Both paths are compared in full form, so copying a folder onto itself is skipped.
            if(Path.GetFullPath(config.SrcDataPath) != Path.GetFullPath(config.DestDataPath))
            {
                // Only if target folder is different
                CopyDirectory(config.SrcDataPath, config.DestDataPath, true);

                // The latest swdcs files may be in default folder
                CopyDownloadedSwdcFiles(config.SrcDataPath, config.DestDataPath);

                // License key & System DBX earth model, local site coordinate system files
                CopyCaptivateSystemFiles(config.SrcDataPath, config.DestDataPath);
            }
        }

        /// <summary>
        /// Update CS30StartLayout.xml and CS35StartLayout.xml with version nobuild replaced
        /// </summary>
        public static void HandleWindowsCustomization(Config config)
        {
            Log.Info("version:" + config.VersionNoBuild);

            // With a version given, the install path writes layouts and restores the shortcut.
            // Without one, only the current taskbar shortcut is backed up.
            if (!string.IsNullOrEmpty(config.VersionNoBuild))
            {

                ReplaceFileContent(CS30PolicyConfigFilePath, Resource.CS30Layout, config.VersionNoBuild);
                ReplaceFileContent(CS35PolicyConfigFilePath, Resource.CS35Layout, config.VersionNoBuild);

                // Force to recreate the Captivate icon in taskbar with new version
                HandleCaptivateIconInTaskbar(config.VersionNoBuild);
            }
            else
            {
                BackupCaptivateShortcut();
            }
        }
    }
}
