namespace BsiPeaksMsmsImportExport
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// The files of a BSI Peaks search result: one report and the spectra files.
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    public interface IBsiPeaksSearchResultFiles : IDisposable
    {
        /// <summary>Creates a stream of the report.</summary>
        /// <returns>The report stream.</returns>
        Stream CreateReportStream();

        /// <summary>Create streams of the spectra.</summary>
        /// <returns>The spectra stream.</returns>
        IEnumerable<Stream> CreateSpectraFileStreams();
    }
}
