namespace BsiPeaksMsmsImportExport
{
    using System;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// Reads BSI Peaks index (ann) files.
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    public sealed class BsiPeaksIndexReader : IDisposable
    {
        private readonly XmlReaderHelper reader;

        private object root;
        private object pepDataDir;
        private string peptideDataFolder;

        /// <summary>
        /// Initializes a new instance of the <see cref="BsiPeaksIndexReader"/> class.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <exception cref="InvalidOperationException">Incorrect index file type</exception>
        public BsiPeaksIndexReader(Stream stream)
        {
            try
            {
                this.reader = this.CreateXmlReader(stream);
                this.reader.ReadToNextStartElement();
                // The root name is interned in the reader's own NameTable, so LocalNameObject can
                // be compared by reference instead of by string; any element other than
                // PeptideSET_INDEX as the first start element rejects the file.
                if (!ReferenceEquals(this.reader.LocalNameObject, root))
                {
                    this.reader.Dispose();
                    throw new InvalidOperationException("Incorrect index file type");
                }
            }
            catch (XmlException e)
            {
                if (this.reader != null)
                    this.reader.Dispose();
                throw new InvalidOperationException("Invalid index file xml", e);
            }
        }

        /// <summary>
        /// Gets the peptide data folder.
        /// </summary>
        /// <returns>The folder.</returns>
        /// <exception cref="InvalidOperationException">
        /// Missing spectra data folder
        /// or
        /// Invalid index file xml
        /// </exception>
        public string PeptideDataFolder()
        {
            try
            {
                // Stops at the first PeptideData_DIR element, and a later call returns the cached
                // value without reading further, since the reader is forward-only and cannot
                // rewind.
                while (this.peptideDataFolder == null
                    && this.reader.ReadToNextStartElement())
                {
                    var name = this.reader.LocalNameObject;
                    if (ReferenceEquals(name, this.pepDataDir))
                    {
                        // ReadString reads the element's text content; an empty element yields an
                        // empty string, not null, so it still counts as found.
                        this.peptideDataFolder = this.reader.Reader.ReadString();
                    }
                }
            }
            catch (XmlException x)
            {
                throw new InvalidOperationException("Invalid index file xml", x);
            }

            // Reached when the document ends without a PeptideData_DIR element.
            if (this.peptideDataFolder == null)
            {
                throw new InvalidOperationException("Missing spectra data folder");
            }

            return this.peptideDataFolder;
        }

        private XmlReaderHelper CreateXmlReader(Stream stream)
        {
            var names = new NameTable();
            // NameTable.Add returns the interned instance, and the reader built on this same table
            // hands back that instance for matching names, which is what makes the ReferenceEquals
            // checks valid.
            this.root = names.Add("PeptideSET_INDEX");
            this.pepDataDir = names.Add("PeptideData_DIR");
            return new XmlReaderHelper(stream, names, true);
        }

        /// <summary>
        /// Releases unmanaged resources and optionally managed resources.
        /// </summary>
        public void Dispose()
        {
            this.reader.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
