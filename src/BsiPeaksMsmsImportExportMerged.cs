#pragma warning disable 1591

namespace BsiPeaksMsmsImportExport
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using ICSharpCode.SharpZipLib.BZip2;

    /// <summary>
    /// Defines helpers for <see cref="PeptideSearchHitFromImport"/>.
    /// </summary>
    public static class PeptideSearchHitFromImport
    {
        /// <summary>Creates protein entires.</summary>
        /// <param name="accession">The accession.</param>
        /// <param name="description">The description.</param>
        /// <returns>The entries.</returns>
        public static IEnumerable<KeyValuePair<string, object>> CreateProteinEntries(string accession, string description)
        {
            yield return new KeyValuePair<string, object>("proteinAccession", accession);
            yield return new KeyValuePair<string, object>("proteinDescription", description);
        }

        /// <summary>Creates protein entires.</summary>
        /// <param name="accession">The accession.</param>
        /// <param name="description">The description.</param>
        /// <param name="proteinMass">The protein mass.</param>
        /// <returns>The entries.</returns>
        public static IEnumerable<KeyValuePair<string, object>> CreateProteinEntries(
            string accession,
            string description,
            double proteinMass)
        {
            yield return new KeyValuePair<string, object>("proteinAccession", accession);
            yield return new KeyValuePair<string, object>("proteinDescription", description);
            yield return new KeyValuePair<string, object>("proteinMass", proteinMass);
        }

        /// <summary>Creates peptide entries.</summary>
        /// <param name="sequence">The sequence.</param>
        /// <param name="molecularMass">The molecular mass.</param>
        /// <param name="modifications">The modifications.</param>
        /// <returns>The entries.</returns>
        public static IEnumerable<KeyValuePair<string, object>> CreatePeptideEntries(
            string sequence,
            double molecularMass,
            IEnumerable<IDictionary<string, object>> modifications)
        {
            yield return new KeyValuePair<string, object>("peptideSequence", sequence);
            // ToList materialises the modifications now, so the stored value does not re-run a
            // lazy sequence each time it is read; a null sequence throws here, when this entry is
            // enumerated.
            yield return new KeyValuePair<string, object>("modifications", modifications.ToList());
            yield return new KeyValuePair<string, object>("peptideMass", molecularMass);
        }

        /// <summary>Creates a modification entry.</summary>
        /// <param name="description">The description.</param>
        /// <param name="position">The 1 based amino acid position.</param>
        /// <returns>A modification entry.</returns>
        public static IDictionary<string, object> CreateModificationEntry(string description, int position)
        {
            // Case-insensitive keys match the hit dictionaries, so lookups such as
            // "ModificationPosition" also succeed.
            return
                new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                {
                    { "modificationDescription", description },
                    { "modificationPosition", position }
                };
        }

        /// <summary>
        /// Creates an 'untitled' hit with the exact run name.
        /// </summary>
        /// <param name="exactRunName">Name of the exact run.</param>
        /// <param name="protein">The protein entries.</param>
        /// <param name="peptide">The peptide entries.</param>
        /// <param name="score">The score.</param>
        /// <param name="retentionTime">The retention time.</param>
        /// <param name="mz">The Mass/Charge.</param>
        /// <param name="charge">The charge.</param>
        /// <returns>The hit.</returns>
        public static IDictionary<string, object> UntitledHitWithExactRunName(
            string exactRunName,
            IEnumerable<KeyValuePair<string, object>> protein,
            IEnumerable<KeyValuePair<string, object>> peptide,
            double score,
            TimeSpan retentionTime,
            double mz,
            int charge)
        {
            return CreateUntitledHit(exactRunName, protein, peptide, score, string.Empty, retentionTime, mz, charge);
        }

        /// <summary>
        /// Creates an 'untitled' hit with an approximate run name.
        /// </summary>
        /// <param name="protein">The protein entries.</param>
        /// <param name="peptide">The peptide entries.</param>
        /// <param name="score">The score.</param>
        /// <param name="approximateRunName">Name of the approximate run.</param>
        /// <param name="retentionTime">The retention time.</param>
        /// <param name="mz">The Mass/Charge.</param>
        /// <param name="charge">The charge.</param>
        /// <returns>The hit.</returns>
        public static IDictionary<string, object> UntitledHitWithApproxRunName(
            IEnumerable<KeyValuePair<string, object>> protein,
            IEnumerable<KeyValuePair<string, object>> peptide,
            double score,
            string approximateRunName,
            TimeSpan retentionTime,
            double mz,
            int charge)
        {
            return CreateUntitledHit(string.Empty, protein, peptide, score, approximateRunName, retentionTime, mz, charge);
        }

        private static IDictionary<string, object> CreateUntitledHit(
            string exactRunName,
            IEnumerable<KeyValuePair<string, object>> protein,
            IEnumerable<KeyValuePair<string, object>> peptide,
            double score,
            string approximateRunName,
            TimeSpan rt,
            double mz,
            int charge)
        {
            // Keys are case-insensitive, so a protein or peptide entry whose name differs only in
            // case from a fixed key such as "proteinScore" makes Add throw ArgumentException.
            var hit = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            hit.AddRange(protein);
            hit.AddRange(peptide);
            hit.Add("proteinScore", score);
            // Exactly one of the two run names is set by the public wrappers and the other is an
            // empty string, so both keys are always present.
            hit.Add("approximateRunName", approximateRunName);
            hit.Add("exactRunName", exactRunName);
            hit.Add("retentionTime", rt);
            hit.Add("mz", mz);
            hit.Add("z", charge);
            return hit;
        }

        /// <summary>
        /// Creates a hit with a title.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="protein">The protein entries.</param>
        /// <param name="peptide">The peptide entries.</param>
        /// <param name="score">The score.</param>
        /// <returns>The hit.</returns>
        public static IDictionary<string, object> TitledHit(
            string title,
            IEnumerable<KeyValuePair<string, object>> protein,
            IEnumerable<KeyValuePair<string, object>> peptide,
            double score)
        {
            var hit = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            hit.AddRange(protein);
            hit.AddRange(peptide);
            hit.Add("proteinScore", score);
            hit.Add("queryTitle", title);
            return hit;
        }

        /// <summary>Adds entries to the hit.</summary>
        /// <param name="hit">The hit.</param>
        /// <param name="items">The items.</param>
        internal static void AddRange(this IDictionary<string, object> hit, IEnumerable<KeyValuePair<string, object>> items)
        {
            foreach (var item in items)
            {
                // Add rather than the indexer, so a duplicate key in the protein and peptide
                // entries throws instead of silently overwriting.
                hit.Add(item);
            }
        }
    }
}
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
                this.zipFile = new ZipFile(stream);
            }
            catch (ZipException e)
            {
                throw new InvalidOperationException("Not a valid BSI Peaks Studio export file.", e);
            }

            // The spectra folder must be known before CreateReportStream or
            // CreateSpectraFileStreams run, because both classify entries by comparing their
            // directory with this name.
            this.spectra = this.ReadSpectraFolderName();
        }

        /// <summary>Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.</summary>
        public void Dispose()
        {
            // Closes the caller's stream as well, so ownership of that stream passes to this
            // object at construction.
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
                // The report is the first entry that is neither the index nor inside the spectra
                // folder, so any extra file in the archive that sorts before it would be taken as
                // the report. First throws InvalidOperationException when nothing matches, which
                // is rewrapped with a clearer message.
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
                // First throws InvalidOperationException when the archive has no index entry; the
                // reader below throws the same type for bad XML or a missing folder, so all of
                // these surface as "No index entry found" with the real cause as the inner
                // exception.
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
            // Path.GetDirectoryName returns an empty string for top-level entries, so the index
            // and report only count as spectra files if the index names an empty folder.
            return string.Compare(this.spectra, Path.GetDirectoryName(entry.Name), StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>Create streams of the spectra.</summary>
        /// <returns>The spectra stream.</returns>
        public IEnumerable<Stream> CreateSpectraFileStreams()
        {
            // The query is deferred and each enumeration opens new entry streams; callers own
            // every returned stream and must dispose it.
            return from e in this.zipFile.Cast<ZipEntry>()
                   where this.IsASpectraFile(e)
                   select this.zipFile.GetInputStream(e);
        }
    }
}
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
namespace ICSharpCode.SharpZipLib.BZip2
{
    using System;
    using System.IO;

    /// <summary>
    /// Interface example for library using BZip2 classes.
    /// </summary>
    /// <example>
    /// This sample shows how BZip2 streams can be used but really only serves as a
    /// wrapper to decompress a stream in one hit.
    /// <code>
    /// using System;
    /// using System.Text;
    /// using System.IO;
    /// using ICSharpCode.SharpZipLib.BZip2;
    /// 
    /// class MainClass
    /// {
    ///		public static void Main(string[] args)
    ///		{
    ///         using ( FileStream bz2Stream = File.Open(args[0], FileMode.Open, FileAccess.Read, FileShare.Read) ) {
    ///			using ( FileStream fs = File.Create(Path.GetFileNameWithoutExtension(args[0])) ) {
    ///		    
    ///				BZip2.Decompress(bz2Stream, fs);
    ///				}
    ///			}
    ///		}
    /// }
    /// </code>
    /// </example>
    internal sealed class BZip2
    {
        /// <summary>
        /// Decompress the <paramref name="inStream">input</paramref> writing
        /// uncompressed data to the <paramref name="outStream">output stream</paramref>
        /// </summary>
        /// <param name="inStream">The readable stream containing data to decompress.</param>
        /// <param name="outStream">The output stream to receive the decompressed data.</param>
        public static void Decompress(Stream inStream, Stream outStream)
        {
            if (inStream == null)
            {
                throw new ArgumentNullException("inStream");
            }

            if (outStream == null)
            {
                throw new ArgumentNullException("outStream");
            }

            // Disposing outStream here closes the caller's output stream once decompression
            // finishes.
            using (outStream)
            {
                using (BZip2InputStream bzipInput = new BZip2InputStream(inStream))
                {
                    // Copies one byte at a time until ReadByte returns -1 at end of stream; an
                    // empty compressed stream still needs a valid header or the BZip2 reader
                    // throws.
                    int bytes = bzipInput.ReadByte();
                    while (bytes != -1)
                    {
                        outStream.WriteByte((byte)bytes);
                        bytes = bzipInput.ReadByte();
                    }
                }
            }
        }

        /// <summary>
        /// Compress the <paramref name="inStream">input stream</paramref> sending
        /// result data to <paramref name="outStream">output stream</paramref>
        /// </summary>
        /// <param name="inStream">The readable stream to compress.</param>
        /// <param name="outStream">The output stream to receive the compressed data.</param>
        /// <param name="blockSize">The block size to use.</param>
        /// <remarks>Valid block sizes are 1 to 9 with 1 giving the lowest compression and 9 the highest.</remarks>
        public static void Compress(Stream inStream, Stream outStream, int blockSize)
        {
            if (inStream == null)
            {
                throw new ArgumentNullException("inStream");
            }

            if (outStream == null)
            {
                throw new ArgumentNullException("outStream");
            }

            // Compress closes the input stream, while BZip2OutputStream by default also closes
            // outStream when disposed.
            using (inStream)
            {
                using (BZip2OutputStream bzipOutput = new BZip2OutputStream(outStream, blockSize))
                {
                    int bytes = inStream.ReadByte();
                    while (bytes != -1)
                    {
                        bzipOutput.WriteByte((byte)bytes);
                        bytes = inStream.ReadByte();
                    }
                }
            }
        }

        #region Constructors
        /// <summary>
        /// Private to prevent construction.
        /// </summary>
        private BZip2()
        {
        }
        #endregion
    }
}
