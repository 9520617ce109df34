using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using BsiPeaksMsmsImportExport.Properties;

namespace BsiPeaksMsmsImportExport {
    /// <summary>
    /// Thin wrapper around an XmlReader instance to make it easier to use.
    /// </summary>
    public sealed class XmlReaderHelper : IDisposable {
        readonly XmlReader reader;

        public XmlReaderHelper(Stream stream, XmlNameTable nt, bool closeInput)
            : this(CreateReader(stream, nt, closeInput)) {
        }

        XmlReaderHelper(XmlReader reader) {
            this.reader = reader;
        }

        /// <summary>
        /// Closes the reader. The stream is closed by the reader only when closeInput was true.
        /// </summary>
        public void Dispose() {
            this.Close();
        }

        static XmlReader CreateReader(Stream stream, XmlNameTable nt, bool closeInput) {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.CloseInput = closeInput;
            settings.NameTable = nt;
            return XmlReader.Create(stream, settings);
        }

        /// <summary>
        /// Skips text, comments and end tags, and returns false at the end of input. For a subtree
        /// reader, that is the end of the subtree.
        /// </summary>
        public bool ReadToNextStartElement() {
            while (this.reader.Read())
                if (this.reader.NodeType == XmlNodeType.Element)
                    return true;
            return false;
        }

        /// <summary>
        /// Returns the value of the specified attribute, throwing an
        /// InvalidOperationException on failure.
        /// </summary>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        public string GetRequiredAttribute(string attributeName) {
            // Only a missing attribute throws. An empty value is returned as it is.
            string value = this.reader.GetAttribute(attributeName);
            if (value == null)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture,
                    Resources.RequiredAttributeMissing, attributeName));
            return value;
        }

        public object LocalNameObject {
            // LocalName is atomized in the reader's name table, so callers compare it by reference
            // with names added to that table.
            get { return this.reader.LocalName; }
        }

        public void Close() {
            this.reader.Close();
        }

        /// <summary>
        /// The subtree reader shares position with this reader. Closing it moves this reader to the
        /// end of the current element.
        /// </summary>
        public XmlReaderHelper ReadSubtree() {
            return new XmlReaderHelper(this.reader.ReadSubtree());
        }

        public XmlReader Reader {
            get { return this.reader; }
        }
    }
}
