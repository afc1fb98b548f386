// Stand-in for the SevenZipSharp wrapper and its native Windows 7-Zip library (7z.dll / 7z64.dll),
// which NuGet does not serve here and Linux could not load: only the members that src/Program.cs
// calls, handing the real work on to SharpCompress.
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Common.Options;
using SharpCompress.Writers;
using SharpCompress.Writers.SevenZip;
using System;
using System.IO;

namespace SevenZip
{
    public enum OutArchiveFormat
    {
        SevenZip,
        Zip
    }

    public enum CompressionLevel
    {
        Normal
    }

    public static class SevenZipBase
    {
        // Kept only: SharpCompress is managed code, so no native library is loaded from this path.
        private static string libraryPath;

        public static void SetLibraryPath(string libraryPath)
        {
            SevenZipBase.libraryPath = libraryPath;
        }
    }

    public class SevenZipExtractor : IDisposable
    {
        private readonly IArchive archive;

        public SevenZipExtractor(string archiveFullName)
        {
            // The package may be 7z or zip; SharpCompress tells them apart by their signature.
            archive = ArchiveFactory.OpenArchive(archiveFullName, null);
        }

        public void ExtractArchive(string directory)
        {
            archive.WriteToDirectory(directory, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
        }

        public void Dispose()
        {
            archive.Dispose();
        }
    }

    public class SevenZipCompressor
    {
        public OutArchiveFormat ArchiveFormat { get; set; }

        public CompressionLevel CompressionLevel { get; set; }

        public void CompressDirectory(string directory, string archiveName, string password, string searchPattern, bool recursion)
        {
            var sevenZip = ArchiveFormat == OutArchiveFormat.SevenZip;
            IWriterOptions options = sevenZip ? new SevenZipWriterOptions() : new WriterOptions(CompressionType.Deflate);

            using (var writer = WriterFactory.OpenWriter(archiveName, sevenZip ? ArchiveType.SevenZip : ArchiveType.Zip, options))
            {
                writer.WriteAll(directory, searchPattern, recursion ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
            }
        }
    }
}
