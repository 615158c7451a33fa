using System;
using System.IO;

namespace Alrinor.Setup.Tests
{
    /// <summary>
    /// A new folder under the temp path, deleted with everything in it on Dispose.
    /// </summary>
    internal sealed class TempFolder : IDisposable
    {
        public TempFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "alrinor-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; }

        /// <summary>
        /// Writes a file below the folder, creating its folders, and returns its full path.
        /// </summary>
        public string Write(string relativePath, string content)
        {
            string file = System.IO.Path.Combine(Path, relativePath);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
            return file;
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }
}
