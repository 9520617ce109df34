/*
 * Maps query indexes to spectrum titles. Add fills the map and SpectraTitle reads from it, so
 * every index has to be added before it is looked up.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace BsiPeaksMsmsImportExport
{
    public class BsiPeaksSpectraReaderIndex
    {
        readonly Dictionary<int, string> spectraTitles;

        public BsiPeaksSpectraReaderIndex()
        {
            this.spectraTitles = new Dictionary<int, string>();
        }

        /// <summary>
        /// An index that was never added throws InvalidOperationException naming it.
        /// </summary>
        public string SpectraTitle(int index)
        {
            string title;
            if (!this.spectraTitles.TryGetValue(index, out title))
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture,
                    "Missing spectra index {0}", index));
            return title;
        }

        public void Add(BsiPeaksSpectraFileIdentifier result)
        {
            // Dictionary.Add throws ArgumentException when the same query index is added twice.
            this.spectraTitles.Add(result.QueryIndex, result.Title);
        }
    }
}
