/*
 * Tests run the DecorationFilesUpdater program in-process through its assembly entry point and
 * check both the files on disk and the log it writes. Each test builds source and destination
 * trees under its own temporary root with Write, calls Run with command-line style arguments, then
 * reads the log text back. Run always appends the log file argument, so every run writes to the
 * same path inside that test's root.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace DecorationFilesUpdater.Tests
{
    // One class, so that the runs never share the program's static log writer at the same time.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so each test gets a fresh temporary root,
        /// and Dispose deletes it recursively.
        /// </summary>
        readonly string root = Directory.CreateTempSubdirectory().FullName;
        string Source => Path.Combine(root, "src");
        string Destination => Path.Combine(root, "dest");
        string LogFile => Path.Combine(root, "log.txt");

        public void Dispose() => Directory.Delete(root, true);

        /// <summary>
        /// Creates any missing parent folders first so nested paths like "b/c/top.png" work, and
        /// returns the full path for later asserts.
        /// </summary>
        string Write(string folder, string relativePath, string text)
        {
            string path = Path.Combine(folder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        string Run(params string[] args)
        {
            // The entry point is static, hence the null target; the log file is read only after
            // the call returns.
            Assembly.Load("DecorationFilesUpdater").EntryPoint.Invoke(null, new object[] { args.Append("-logFile=" + LogFile).ToArray() });
            return File.ReadAllText(LogFile);
        }

        [Fact]
        public void WithoutModeEveryFileOfTheSameNameIsOverwritten()
        {
            Write(Source, "top.png", "new top");
            Write(Source, "sub/inner.png", "new inner");
            // The source has top.png at its root and inner.png in "sub", yet the targets sit at
            // other depths, so these cases show matching goes by file name alone.
            string[] matches = { Write(Destination, "a/top.png", "old"), Write(Destination, "b/c/top.png", "old"), Write(Destination, "b/inner.png", "old") };
            string other = Write(Destination, "a/other.png", "other");

            string log = Run("-srcPath=" + Source, "-destPath=" + Destination);

            foreach (string match in matches)
            {
                Assert.Equal(Path.GetFileName(match) == "top.png" ? "new top" : "new inner", File.ReadAllText(match));
                Assert.Contains("Updated: " + match, log);
            }
            // Has no same-named source file, so it must stay untouched.
            Assert.Equal("other", File.ReadAllText(other));
        }

        [Fact]
        public void RemoveModeDeletesOnlyTheMatchingFiles()
        {
            Write(Source, "sub/old.png", "x");
            string[] matches = { Write(Destination, "old.png", "x"), Write(Destination, "a/old.png", "x") };
            string other = Write(Destination, "a/kept.png", "x");

            string log = Run("-srcPath=" + Source, "-destPath=" + Destination, "-mode=remove");

            foreach (string match in matches)
            {
                Assert.False(File.Exists(match));
                Assert.Contains("Deleted: " + match, log);
            }
            Assert.True(File.Exists(other));
        }

        [Fact]
        public void MissingFoldersAreLoggedAndNothingChanges()
        {
            string missing = Path.Combine(root, "missing");
            Write(Source, "same.png", "new");
            string kept = Write(Destination, "same.png", "old");

            // Each run leaves out a different folder; after both runs, the existing file must
            // still read "old".
            Assert.Contains("Source directory not found: " + missing, Run("-srcPath=" + missing, "-destPath=" + Destination));
            Assert.Contains("Destination directory not found: " + missing, Run("-srcPath=" + Source, "-destPath=" + missing));
            Assert.Equal("old", File.ReadAllText(kept));
        }

        [Fact]
        public void EachFailingFileIsLoggedAndTheRunGoesOn()
        {
            string[] files = { Write(Source, "one.png", "1"), Write(Source, "sub/two.png", "2") };

            // Using one folder for both sides makes each file target itself; the test expects an
            // IOException logged for each file, so the first failure must not end the run.
            string log = Run("-srcPath=" + Source, "-destPath=" + Source);

            foreach (string file in files)
            {
                Assert.Contains("Failed: " + file + ", System.IO.IOException", log);
            }
        }
    }
}
