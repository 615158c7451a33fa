using System;
using Alrinor.Setup.Captivate.Preprocess.Configuration;
using Alrinor.Setup.Captivate.Preprocess.Logging;
using Alrinor.Setup.Captivate.Preprocess.Stages;

namespace Alrinor.Setup.Captivate.Preprocess
{
    internal class Program
    {
        /// <summary>
        /// Each entry has the form "name:arg:arg", as parsed by Processes.Kill.
        /// </summary>
        private static void KillProcesses(Config config)
        {
            foreach (string item in config.ProcessesToClose)
            {
                Processes.Kill(item);
            }
        }

        private static void Main(string[] args)
        {
            try
            {
                var config = new Config(args);
                Log.LogFilePath = config.LogFilePath;
                Log.Info("Starting Alrinor Captivate setup preprocess");
                Log.Info("Command line arguments: " + string.Join(" ", args));

                // kill 27 & 30 setup as 27 & 30 should be uninstalled together

                // The following steps are only important at install time
                // So uninstall need not to call this binary. so the config need to be encapsulated in action specific methods.
                // No version diff means the CSU customization,scu installation, and policy copy may not be needed at all
                // But we need this for installation after uninstall, because the policy invoked at uninstall CSU will be removed
                // And install cs30 will not change anything about winhost and layout if we dont do it here
                // And execute a customized msiexec script
                // Note 1: Setup.exe(not rebadged) will be invoked instead of msiexec by CS30SpecialConfig.json. So preprocess will not block.
                // Note 2: If there are concurrency problem with this 2(Setup.exe & msiexec), modify the json with --ordered-mode  resolveAll resolveOne and resolveNone 
                //          For now it seems not be needed.
                KillProcesses(config);
                // Order matters: processes are killed first so that files are not locked while
                // data is copied and shortcuts are rewritten.
                DataMigration.CopyDataPath(config);
                DataMigration.HandleWindowsCustomization(config);

                Environment.Exit(0);
            }
            catch (Exception exception)
            {
                Log.Error($"Failed to execute Alrinor Captivate setup preprocess: {exception}");
                // Any uncaught failure gives exit code 1. Success gives 0.
                Environment.Exit(1);
            }
        }
    }
}
