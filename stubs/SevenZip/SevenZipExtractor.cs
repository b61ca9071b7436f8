// Replacement for SevenZipSharp's SevenZipExtractor, reading the archive with SharpCompress.
using SharpCompress.Archives;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Common;
using System;
using System.IO;
using System.Linq;

namespace SevenZip
{
    public class SevenZipExtractor : SevenZipBase, IDisposable
    {
        private readonly string _archiveFullName;
        private SevenZipArchive _archive;

        /// <summary>
        /// The archive is opened on first use, so an unreadable file fails in Check or on
        /// extraction, not here.
        /// </summary>
        public SevenZipExtractor(string archiveFullName)
        {
            _archiveFullName = archiveFullName;
        }

        /// <summary>
        /// Reads every entry through; false when the archive can't be opened or any entry fails.
        /// </summary>
        public bool Check()
        {
            try
            {
                foreach (var entry in Archive.Entries.Where(x => !x.IsDirectory))
                {
                    entry.WriteTo(Stream.Null);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Dispose()
        {
            _archive?.Dispose();
        }

        public void ExtractArchive(string directory)
        {
            Read(() => Archive.WriteToDirectory(directory, new ExtractionOptions { ExtractFullPath = true, Overwrite = true }));
        }

        /// <summary>
        /// The entry name may use '\' or '/' between folders.
        /// </summary>
        public void ExtractFile(string fileName, Stream stream)
        {
            Read(() =>
            {
                var entry = Archive.Entries.FirstOrDefault(x => !x.IsDirectory && Normalize(x.Key) == Normalize(fileName));
                if (entry == null)
                {
                    throw new SevenZipArchiveException($"The archive {_archiveFullName} has no entry {fileName}.");
                }

                entry.WriteTo(stream);
            });
        }

        private SevenZipArchive Archive => _archive ?? (_archive = SevenZipArchive.Open(_archiveFullName));

        private static string Normalize(string name) => name.Replace('\\', '/').Trim('/');

        private void Read(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex) when (!(ex is SevenZipArchiveException))
            {
                throw new SevenZipArchiveException($"The archive {_archiveFullName} can't be read: {ex.Message}", ex);
            }
        }
    }
}
