/*
 * Command-line tool that either extracts an archive into a directory, optionally keeping only
 * named files, or packs a directory into a 7z or zip archive through the SevenZip wrapper. Main
 * picks the native 7-Zip library that matches the process bitness and registers it before any
 * extractor or compressor is created. It then dispatches on the first argument. Any exception is
 * printed and sets exit code -1, while success sets 0.
 */
using SevenZip;
using System;
using System.Collections.Generic;
using System.IO;

namespace LuminousPlanner.Archiver
{
    internal class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // Every mode needs a switch, an input and an output; only /e reads the arguments
                // after the third.
                if (args.Length < 3)
                {
                    throw new ArgumentException();
                }

                // Lib
                string libFilePath = "7z.dll";

                // The native library has to match the process bitness, since a 32-bit DLL cannot
                // load into a 64-bit process.
                if (Environment.Is64BitProcess)
                {
                    libFilePath = "7z64.dll";
                }

                // The library is looked up beside the executable, not in the working directory,
                // and must be set before the switch below creates any extractor or compressor.
                SevenZip.SevenZipBase.SetLibraryPath(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), libFilePath));

                List<string> targetFileList;

                // The switch ignores case, so "/E" behaves like "/e".
                switch (args[0].ToLower())
                {
                    case "/e":

                        // Extract single SSSX package | /e inputPath\hoge.sssx outputPath\hoge bar.jpg
                        targetFileList = new List<string>();

                        // For example, "/e a.sssx out bar.jpg baz.png" gives [bar.jpg, baz.png],
                        // while an empty list keeps every extracted file.
                        for (var i = 3; i < args.Length; i++)
                        {
                            targetFileList.Add(args[i]);
                        }

                        ExtractSSSX(args[1], args[2], targetFileList);

                        break;

                    case "/c7":

                        // Compress 7z file | /c7 inputPath\hoge outputPath\hoge.sssx
                        CompressSSSX(args[1], args[2], OutArchiveFormat.SevenZip);

                        break;

                    case "/cz":

                        // Compress zip file | /cz inputPath\hoge outputPath\hoge.sssx
                        CompressSSSX(args[1], args[2], OutArchiveFormat.Zip);

                        break;

                    default:

                        // Arguments error
                        throw new ArgumentOutOfRangeException();
                }

                Environment.ExitCode = 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                // A nonzero code lets a calling process detect failure, because the message goes
                // to standard output.
                Environment.ExitCode = -1;
            }
        }

        /// <summary>
        /// Extract a single SSSX package
        /// </summary>
        /// <param name="inputFile">SSSX file</param>
        /// <param name="outputDirectory">Directory path for extraction</param>
        /// <param name="targetFile">File names to keep</param>
        private static void ExtractSSSX(string inputFile, string outputDirectory, List<string> targetFile)
        {
            // Checks
            if (!File.Exists(inputFile))
            {
                throw new FileNotFoundException();
            }

            if (!Directory.Exists(outputDirectory))
            {
                Directory.CreateDirectory(outputDirectory);
            }

            // Extract process
            using (var extractor = new SevenZipExtractor(inputFile))
            {
                extractor.ExtractArchive(outputDirectory);
            }

            // If there are files to be kept, delete everything that do NOT need
            if (targetFile.Count > 0)
            {
                // Matching uses the bare file name with exact, case-sensitive comparison across
                // all subfolders. A kept name therefore keeps every copy in any folder. Files
                // already in the output directory are also deleted when unnamed, and empty folders
                // remain.
                foreach (var file in Directory.GetFiles(outputDirectory, "*", SearchOption.AllDirectories))
                {
                    var fileName = Path.GetFileName(file);

                    if (!targetFile.Contains(fileName))
                    {
                        File.Delete(file);
                    }
                }
            }
        }

        /// <summary>
        /// Compress a directory into an SSSX package
        /// </summary>
        private static void CompressSSSX(string inputDirectory, string outputFile, OutArchiveFormat format)
        {
            // Checks
            if (!Directory.Exists(inputDirectory))
            {
                throw new DirectoryNotFoundException();
            }

            // Create directory
            var outputPath = Path.GetDirectoryName(outputFile);

            // A bare name such as "hoge.sssx" yields an empty directory, meaning the current
            // directory, so nothing is created.
            if (!string.IsNullOrEmpty(outputPath) && !Directory.Exists(outputPath))
            {
                Directory.CreateDirectory(outputPath);
            }

            // Compress process
            var sevenZipCompressor = new SevenZipCompressor()
            {
                ArchiveFormat = format,
                CompressionLevel = CompressionLevel.Normal
            };

            // All sub directories and files
            sevenZipCompressor.CompressDirectory(inputDirectory, outputFile, "", "*", true);
        }
    }
}
