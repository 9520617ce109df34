/*
 * Opens a BSI Peaks Studio export as a zip archive and sorts its entries into one index, one
 * report and the spectra files. The constructor opens the archive and then reads the spectra
 * folder name from the index entry, so IsASpectraFile can rely on that name afterwards. The report
 * is the first entry that is neither the index nor inside the spectra folder. Spectra streams are
 * opened only as the caller enumerates them, and faults surface as InvalidOperationException.
 */
namespace BsiPeaksMsmsImportExport
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using ICSharpCode.SharpZipLib.Zip;

    /// <summary>
    /// Reads a BSI Peaks export file
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    public sealed class BsiPeaksZipFile : IBsiPeaksSearchResultFiles, IDisposable
    {
        /// <summary>
        /// Compared with whole entry names, ignoring case, so an index inside a subfolder does not
        /// match.
        /// </summary>
        private const string index = "index.ann";
        private readonly Stream stream;
        private readonly ZipFile zipFile;
        private readonly string spectra;

        /// <summary>Initializes a new instance of the <see cref="BsiPeaksZipFile"/> class.</summary>
        /// <param name="stream">The bsi zip file stream.</param>
        public BsiPeaksZipFile(Stream stream)
        {
            this.stream = stream;
            try
            {
                // A stream that is not a zip archive makes the library throw ZipException, which
                // is rewrapped so callers can catch one exception type.
                this.zipFile = new ZipFile(stream);
            }
            catch (ZipException e)
            {
                throw new InvalidOperationException("Not a valid BSI Peaks Studio export file.", e);
            }

            this.spectra = this.ReadSpectraFolderName();
        }

        /// <summary>Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.</summary>
        public void Dispose()
        {
            this.stream.Close();
            this.zipFile.Close();
            GC.SuppressFinalize(this);
        }

        /// <summary>Creates a stream of the report.</summary>
        /// <returns>The report stream.</returns>
        public Stream CreateReportStream()
        {
            try
            {
                // First throws InvalidOperationException when no entry qualifies. For example,
                // with entries index.ann, spectra/1.xml and report.xml and the folder spectra,
                // report.xml is chosen.
                var report = this.zipFile.Cast<ZipEntry>().First(e => !this.IsASpectraFile(e) && !IsIndexFile(e));
                return this.zipFile.GetInputStream(report);
            }
            catch (InvalidOperationException e)
            {
                throw new InvalidOperationException("No report entry found", e);
            }
        }

        private string ReadSpectraFolderName()
        {
            try
            {
                // An InvalidOperationException from anywhere in this block is reported as a
                // missing index. That covers First finding no index entry as well as the index
                // reader rejecting its xml or lacking the folder element.
                var indexFile = this.zipFile.Cast<ZipEntry>().First(IsIndexFile);
                using (var indexReader = new BsiPeaksIndexReader(this.zipFile.GetInputStream(indexFile)))
                {
                    return indexReader.PeptideDataFolder();
                }
            }
            catch (InvalidOperationException e)
            {
                throw new InvalidOperationException("No index entry found", e);
            }
        }

        private static bool IsIndexFile(ZipEntry entry)
        {
            return string.Compare(index, entry.Name, StringComparison.OrdinalIgnoreCase) == 0;
        }

        private bool IsASpectraFile(ZipEntry entry)
        {
            return string.Compare(this.spectra, Path.GetDirectoryName(entry.Name), StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>Create streams of the spectra.</summary>
        /// <returns>The spectra stream.</returns>
        public IEnumerable<Stream> CreateSpectraFileStreams()
        {
            // A deferred query, so each entry's stream is opened only when enumeration reaches it,
            // and the archive must still be open then.
            return from e in this.zipFile.Cast<ZipEntry>()
                   where this.IsASpectraFile(e)
                   select this.zipFile.GetInputStream(e);
        }
    }
}
