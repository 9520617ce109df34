namespace BsiPeaksMsmsImportExport
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Reads BSI Peaks search results from an export file.
    /// </summary>
    public sealed class BsiPeaksSearchResultReader : IDisposable
    {
        private readonly IBsiPeaksSearchResultFiles zipFile;

        /// <summary>
        /// Initializes a new instance of the <see cref="BsiPeaksSearchResultReader" /> class.
        /// </summary>
        /// <param name="bsiPeakFile">The BSI peak file.</param>
        public BsiPeaksSearchResultReader(Stream bsiPeakFile)
            : this(new BsiPeaksZipFile(bsiPeakFile))
        {
        }

        /// <summary>Initializes a new instance of the <see cref="BsiPeaksSearchResultReader" /> class.</summary>
        /// <param name="zipFile">The bsi peaks zip file.</param>
        public BsiPeaksSearchResultReader(IBsiPeaksSearchResultFiles zipFile)
        {
            this.zipFile = zipFile;
            this.SpectraIndex = new BsiPeaksSpectraReaderIndex();
            // The spectra index is built eagerly in the constructor because the report reader
            // needs it to resolve hits.
            this.ReadSpectraInformation();
        }

        /// <summary>Gets the spectra index.</summary>
        /// <value>The index.</value>
        public BsiPeaksSpectraReaderIndex SpectraIndex { get; private set; }

        /// <summary>
        /// Reads the protein hits.
        /// </summary>
        /// <returns>The hits.</returns>
        public IEnumerable<IDictionary<string, object>> ReadHits()
        {
            using (var stream = this.zipFile.CreateReportStream())
            {
                using (var reader = new BsiPeaksProteinReportReader(stream, this.SpectraIndex))
                {
                    // ReadHits is returned from inside the using blocks, so any hits still read
                    // lazily after this method returns would read from a disposed stream; the
                    // result must be fully produced before the blocks close.
                    return reader.ReadHits();
                }
            }
        }

        private void ReadSpectraInformation()
        {
            // Each spectra stream is disposed by the reader inside the try, and a corrupt file is
            // skipped so one bad entry does not abort the import. Only InvalidOperationException
            // is caught; other exception types still propagate.
            foreach (var stream in this.zipFile.CreateSpectraFileStreams())
            {
                try
                {
                    using (var reader = new BsiPeaksSpectraFileReader(stream))
                    {
                        var file = reader.ReadInformation();
                        this.SpectraIndex.Add(file);
                    }
                }
                catch (InvalidOperationException)
                {
                    ////ingore corrupt spectra files
                }
            }
        }

        /// <summary>Releases all resources used by the <see cref="BsiPeaksSearchResultReader"/> class.</summary>
        public void Dispose()
        {
            // Disposing the reader closes the underlying archive and its source stream, so the
            // caller must not reuse the stream passed in.
            this.zipFile.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
