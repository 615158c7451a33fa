// Stand-in for the WMI part of the framework's System.Management, which Mono does not implement.
// It holds only what the preprocess calls, and answers the one query it makes,
// "SELECT CommandLine FROM Win32_Process WHERE ProcessId = N", from /proc/N/cmdline.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// Runs a WMI query against the local process table.
    /// </summary>
    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly Regex CommandLineQuery = new Regex(
            @"^\s*SELECT\s+CommandLine\s+FROM\s+Win32_Process\s+WHERE\s+ProcessId\s*=\s*(\d+)\s*$",
            RegexOptions.IgnoreCase);

        private readonly string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        /// <summary>
        /// Yields one object for a running process, none for a process that does not exist.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            Match match = CommandLineQuery.Match(queryString ?? string.Empty);
            if (!match.Success)
            {
                throw new NotSupportedException("Query not supported: " + queryString);
            }

            var objects = new List<ManagementBaseObject>();
            try
            {
                // The arguments are separated, and ended, by NUL characters.
                string commandLine = File.ReadAllText("/proc/" + match.Groups[1].Value + "/cmdline").TrimEnd('\0').Replace('\0', ' ');
                var properties = new Dictionary<string, object> { ["CommandLine"] = commandLine };
                objects.Add(new ManagementBaseObject(properties));
            }
            catch (Exception exception) when (exception is FileNotFoundException || exception is DirectoryNotFoundException)
            {
            }

            return new ManagementObjectCollection(objects);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The objects that a query found.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementBaseObject> objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// One found object, its properties read by name.
    /// </summary>
    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementBaseObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName] => properties[propertyName];
    }
}
