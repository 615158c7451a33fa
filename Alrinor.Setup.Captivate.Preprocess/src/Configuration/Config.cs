/*
 * Turns the installer's command-line tokens into settings that the rest of the preprocessing step
 * reads: the action, the log file, the data paths, the version and the processes to close. The
 * constructor sets the default log path and then walks the tokens once. Each option's handler
 * returns how many following tokens it used as its value, so the loop can skip past them.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Alrinor.Setup.Captivate.Preprocess.Configuration
{
    internal class Config
    {
        /// <summary>
        /// The default log goes to the temp folder and is stamped to the second. /log replaces it.
        /// </summary>
        public Config(string[] args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            LogFilePath = Path.Combine(Path.GetTempPath(),
                $@"Alrinor.Setup.Captivate.Preprocess_{DateTime.Now:yyyyMMdd_HHmmss}.log");
            ParseArgs(args);
        }

        /// <summary>
        /// Keeps its default enum value when neither /i nor /u is given. If both are given, the
        /// last one wins.
        /// </summary>
        public ActionType ActionType { get; private set; }

        /// <summary>
        /// Every /kill adds one entry in order. Duplicates are kept.
        /// </summary>
        public List<string> ProcessesToClose { get; } = new List<string>();

        public string LogFilePath { get; private set; }

        public string SrcDataPath { get; private set; }

        public string DestDataPath { get; private set; }

        public string VersionNoBuild { get; private set; }

        private void ParseArgs(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                // Each token must start with '/'. A value is consumed only by options that take
                // one.
                if (!args[i].StartsWith("/"))
                {
                    throw new ArgumentException("Argument not recognized");
                }

                // For "/log", "x.log", "/i", the /log handler returns 1, so i moves from 0 to 1
                // and the loop's increment lands on "/i" at 2.
                int argumentValueCount = ReadArgument(i, args);
                i += argumentValueCount;
            }
        }

        private int ReadArgument(int index, string[] args)
        {
            // Matching is exact and case-sensitive, so "/I" falls through to default and is
            // ignored.
            switch (args[index])
            {
                case @"/i":
                    ActionType = ActionType.Install;
                    return 0;
                case @"/u":
                    ActionType = ActionType.Uninstall;
                    return 0;

                case @"/log":
                    // An option given as the last token throws here. The next token is taken as
                    // the value even if it starts with '/', so "/log /i" sets the log path to
                    // "/i".
                    if (index + 1 >= args.Length)
                    {
                        throw new ArgumentException("Missing logfile path");
                    }
                    LogFilePath = args[index + 1];
                    return 1;

                case @"/kill":
                    if (index + 1 >= args.Length)
                    {
                        throw new ArgumentException("Missing application string");
                    }
                    ProcessesToClose.Add(args[index + 1]);
                    return 1;

                case @"/srcDataPath":
                    if (index + 1 >= args.Length)
                    {
                        throw new ArgumentException("Missing source data path");
                    }
                    // A repeated single-value option overwrites the earlier value, so the last one
                    // wins.
                    SrcDataPath = args[index + 1];
                    return 1;

                case @"/destDataPath":
                    if (index + 1 >= args.Length)
                    {
                        throw new ArgumentException("Missing destination data path");
                    }
                    DestDataPath = args[index + 1];
                    return 1;

                case @"/versionNoBuild":
                    if (index + 1 >= args.Length)
                    {
                        throw new ArgumentException("Missing Version");
                    }
                    VersionNoBuild = args[index + 1];
                    return 1;

                // Unknown options are ignored and take no value, so any value given after them
                // would fail the '/' check.
                default:
                    return 0;
            }
        }
    }
}
