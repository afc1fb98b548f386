/*
 * Runs the archiver's entry point by reflection with command-line arguments and reads the exit
 * code it leaves in Environment.ExitCode. Each test packs a small temporary tree, extracts it
 * again and compares sorted relative paths and file contents, while the failure test counts the
 * stack traces printed for four bad calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace LuminousPlanner.Archiver.Tests
{
    // Runs the real Program.Main; its exit code is process-wide, so every test stays in this one class.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own temporary root, which
        /// Dispose deletes recursively.
        /// </summary>
        private readonly string root = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private static int Run(params string[] args)
        {
            // Main is non-public and static, so it is found by name in the loaded Archiver
            // assembly.
            var main = Assembly.Load("Archiver").GetType("LuminousPlanner.Archiver.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            main.Invoke(null, new object[] { args });

            var exitCode = Environment.ExitCode;
            // Resetting to 0 keeps one run's code from being read by the next run.
            Environment.ExitCode = 0;
            return exitCode;
        }

        private string MakeFolder()
        {
            var folder = Path.Combine(root, "in");
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(folder, "sub", "b.txt"), "beta");
            // sub/A.txt differs from a.txt only in case and folder.
            File.WriteAllText(Path.Combine(folder, "sub", "A.txt"), "upper");
            return folder;
        }

        private static string[] Files(string folder)
        {
            // Sorted relative paths let two trees with different roots compare regardless of
            // enumeration order.
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(file => Path.GetRelativePath(folder, file)).Order().ToArray();
        }

        [Theory]
        [InlineData("/c7", new byte[] { 0x37, 0x7A, 0xBC, 0xAF, 0x27, 0x1C })]
        [InlineData("/cz", new byte[] { 0x50, 0x4B, 0x03, 0x04 })]
        public void PackThenExtractGivesBackEveryFile(string mode, byte[] signature)
        {
            var folder = MakeFolder();
            // The out folder is never created here, so the pack run must create it to return 0.
            var package = Path.Combine(root, "out", "package.sssx");
            var output = Path.Combine(root, "extracted");

            Assert.Equal(0, Run(mode, folder, package));
            // The package must start with the leading bytes given for its mode.
            Assert.Equal(signature, File.ReadAllBytes(package).Take(signature.Length));
            Assert.Equal(0, Run("/e", package, output));

            Assert.Equal(Files(folder), Files(output));
            foreach (var file in Files(folder))
            {
                Assert.Equal(File.ReadAllText(Path.Combine(folder, file)), File.ReadAllText(Path.Combine(output, file)));
            }
        }

        [Fact]
        public void ExtractWithNamesKeepsOnlyThoseFilesInAnySubfolder()
        {
            var package = Path.Combine(root, "package.sssx");
            var output = Path.Combine(root, "extracted");
            Assert.Equal(0, Run("/c7", MakeFolder(), package));

            Assert.Equal(0, Run("/e", package, output, "b.txt", "a.txt"));

            // sub/A.txt must be left out, so name matching is case-exact.
            Assert.Equal(new[] { "a.txt", Path.Combine("sub", "b.txt") }, Files(output));
        }

        [Fact]
        public void EveryMistakePrintsItsStackTraceAndEndsWithMinusOne()
        {
            var console = new StringWriter();
            Console.SetOut(console);

            Assert.Equal(-1, Run("/e", Path.Combine(root, "package.sssx")));
            Assert.Equal(-1, Run("/x", root, root));
            Assert.Equal(-1, Run("/e", Path.Combine(root, "missing.sssx"), root));
            Assert.Equal(-1, Run("/c7", Path.Combine(root, "missing"), Path.Combine(root, "package.sssx")));

            // Splitting on the frame text gives one more piece than occurrences, so minus one
            // counts the traces, one per run.
            Assert.Equal(4, console.ToString().Split("at LuminousPlanner.Archiver.Program.Main").Length - 1);
        }
    }
}
