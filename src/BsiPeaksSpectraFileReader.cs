/*
 * Reads one spectra XML file in two steps. The constructor checks that the first element is
 * PeptideItem. ReadInformation then finds the first mass_spectrum element and takes the
 * query_index attribute of its src_file child and the text of its Mascot_title child. The result
 * is the type BsiPeaksSpectraReaderIndex.Add accepts. Since reading only moves forward, a second
 * ReadInformation call looks for a later mass_spectrum element.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml;
using System.Globalization;
using BsiPeaksMsmsImportExport.Properties;

namespace BsiPeaksMsmsImportExport
{
    public sealed class BsiPeaksSpectraFileReader : IDisposable
    {
        readonly XmlReaderHelper reader;
        object rootNode;
        object srcFileNode;
        object mascotTitleNode;
        string queryIndexAttribute;
        string massSpectrumNode;

        [SuppressMessage("Microsoft.Maintainability", "CA1500: VariableNamesShouldNotMatchFieldNames",
            Justification = "Best variable name, and will not cause confusion")]
        XmlReaderHelper CreateXmlReader(Stream stream)
        {
            XmlNameTable nt = new NameTable();
            this.rootNode = nt.Add("PeptideItem");
            this.srcFileNode = nt.Add("src_file");
            this.mascotTitleNode = nt.Add("Mascot_title");
            this.queryIndexAttribute = nt.Add("query_index");
            this.massSpectrumNode = nt.Add("mass_spectrum");
            return new XmlReaderHelper(stream, nt, false);
        }

        /// <summary>
        /// Any XmlException raised while creating the reader or reading the first element is
        /// rethrown as InvalidOperationException after the reader is disposed. The stream itself is
        /// not closed, because the reader does not own it.
        /// </summary>
        public BsiPeaksSpectraFileReader(Stream stream)
        {
            try
            {
                this.reader = CreateXmlReader(stream);
                this.reader.ReadToNextStartElement();
                // Names are compared by reference, which holds because rootNode came from the
                // reader's own NameTable. An empty document leaves LocalNameObject empty and fails
                // this check.
                if (this.rootNode != this.reader.LocalNameObject)
                {
                    string message = String.Format(CultureInfo.CurrentCulture,
                        "Expected root element {0} not found", this.rootNode);
                    this.reader.Dispose();
                    throw new InvalidOperationException(message);
                }
            }
            catch (XmlException e)
            {
                if (this.reader != null)
                    this.reader.Dispose();
                throw new InvalidOperationException(e.Message, e);
            }
        }

        public BsiPeaksSpectraFileIdentifier ReadInformation()
        {
            if (this.reader.Reader.ReadToFollowing(this.massSpectrumNode))
                using (XmlReaderHelper massSpectrumTree = this.reader.ReadSubtree())
                    return ReadMassSpectrumNode(massSpectrumTree);
            else
                throw new InvalidOperationException("mass_spectrum node not found");
        }

        /// <summary>
        /// When src_file or Mascot_title appears more than once, the last one wins. An empty title
        /// counts as missing.
        /// </summary>
        BsiPeaksSpectraFileIdentifier ReadMassSpectrumNode(XmlReaderHelper massSpectrumTree)
        {
            int? queryIndex = null;
            string title = null;
            while (massSpectrumTree.ReadToNextStartElement())
            {
                object node = massSpectrumTree.LocalNameObject;
                if (node == this.srcFileNode)
                    queryIndex = ReadQueryIndex();
                else if (node == this.mascotTitleNode)
                    title = massSpectrumTree.Reader.ReadString();
            }
            // if either is missing, throw an exception
            if (queryIndex == null)
                throw new InvalidOperationException("query_index attribute not found");
            if (String.IsNullOrEmpty(title))
                throw new InvalidOperationException("Mascot_title not found");
            return new BsiPeaksSpectraFileIdentifier { QueryIndex = queryIndex.Value, Title = title };
        }

        /// <summary>
        /// Parses the attribute with the invariant culture, so "12" gives 12. A missing or
        /// non-numeric value becomes InvalidOperationException.
        /// </summary>
        int ReadQueryIndex()
        {
            string queryIndexString = this.reader.Reader.GetAttribute(this.queryIndexAttribute);
            if (queryIndexString == null)
                throw new InvalidOperationException("query_index attribute not found");
            try
            {
                return Int32.Parse(queryIndexString, CultureInfo.InvariantCulture);
            }
            catch (FormatException e)
            {
                throw new InvalidOperationException("could not read query_index", e);
            }
        }

        public void Close()
        {
            // Only the XmlReader is closed. The stream stays with the caller because it was opened
            // with closeInput false.
            this.reader.Reader.Close();
        }

        public void Dispose()
        {
            this.Close();
            GC.SuppressFinalize(this);
        }
    }
}
