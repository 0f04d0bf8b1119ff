/*
 * Builds a throwaway folder per test, shaped like an installed product, and points the process at
 * it through environment variables and the current directory. Dispose restores the directory and
 * deletes the folder. Tests read output tables and logs from it. Test parallelization is turned
 * off because both settings are process-wide.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SPMP.Tests
{
    /// <summary>A working folder laid out as the product lays it out (bin/sub/SPMP.dll, logs/, temp/mgmt/), run in bin,
    /// over a fresh copy of the test world.</summary>
    public class Work : IDisposable
    {
        public static readonly string Root = FindRoot();
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "spmp-test-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the directory as it
        /// was before the switch into bin.
        /// </summary>
        private readonly string previousDirectory = Directory.GetCurrentDirectory();

        public Work()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "bin", "sub"));
            Directory.CreateDirectory(Path.Combine(Folder, "logs"));
            Directory.CreateDirectory(Path.Combine(Folder, "temp", "mgmt"));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "SPMP.dll"), Path.Combine(Folder, "bin", "sub", "SPMP.dll"));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "world.json"), Path.Combine(Folder, "world.json"));
            Environment.SetEnvironmentVariable("SPMP_STANDIN_DATA", Path.Combine(Folder, "world.json"));
            Environment.SetEnvironmentVariable("PSModulePath", Path.Combine(Root, "stubs", "SharePoint", "Modules"));
            Directory.SetCurrentDirectory(Path.Combine(Folder, "bin"));
        }

        public SharePointWorld.World World
        {
            get { return SharePointWorld.World.Current; }
        }

        /// <summary>The rows of ../temp/[mgmt/]table.txt, each split by the column separator.</summary>
        public string[][] Rows(string table, string separator = "|")
        {
            string path = Path.Combine(Folder, "temp", table + ".txt");
            // A table that was never written reads as zero rows rather than throwing.
            if (!File.Exists(path)) return new string[0][];
            // For example, the line "a|b" becomes ["a", "b"].
            return File.ReadAllLines(path).Select(l => l.Split(separator)).ToArray();
        }

        public string Log()
        {
            // Joins every log file in the order the file system lists them, with no separator.
            return string.Concat(Directory.GetFiles(Path.Combine(Folder, "logs")).Select(File.ReadAllText));
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(previousDirectory);
            Directory.Delete(Folder, true);
        }

        private static string FindRoot()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "SPMP.sln"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }
}
