/*
 * Pairs a query index with the spectrum title read from one spectra file.
 */
using System.Diagnostics.CodeAnalysis;

namespace BsiPeaksMsmsImportExport
{
    public class BsiPeaksSpectraFileIdentifier
    {
        public int QueryIndex { get; set; }
        public string Title { get; set; }
    }
}
