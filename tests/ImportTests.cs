/*
 * Builds small BSI Peaks export archives as temporary zip files from inline xml strings and reads
 * them back through BsiPeaksSearchResultReader to check the hit dictionaries. Other tests check
 * the plug-in's MEF export metadata, the exception messages for broken input, the amino acid mass
 * helpers and the hit-building helpers. Each archive carries an index naming the spectra folder,
 * spectra files that give query titles, and a report whose peptides point at those spectra by
 * specID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace BsiPeaksMsmsImportExport.Tests
{
    public class ImportTests
    {
        /// <summary>
        /// Names the folder spectra, so the entries written under spectra/ are treated as spectra
        /// files and everything else except index.ann as a report candidate.
        /// </summary>
        const string Index = "<PeptideSET_INDEX><PeptideData_DIR>spectra</PeptideData_DIR></PeptideSET_INDEX>";

        /// <summary>
        /// Peptide 1 lists two source proteins and peptide 2 lists one, so three hits result.
        /// Peptide 2 has no mass attribute, and its modification has only a mass, not a name.
        /// Protein P2's sequence contains O, which has no residue mass.
        /// </summary>
        const string Report =
            "<report><peptide_match>" +
            "<peptide specID='1' score='45.5' sequence='PEPMK' mass='601.3'>" +
            "<modification modify_name='Oxidation' position='4' basic_residue='M'/>" +
            "<source><pro header='&gt;P1 First protein'/><pro header='&gt;P2 Second protein'/></source></peptide>" +
            "<peptide specID='2' score='30' sequence='GAK'>" +
            "<modification modify_mass='15.99' position='1' basic_residue='G'/>" +
            "<source><pro header='&gt;P1 First protein'/></source></peptide>" +
            "</peptide_match><protein_match>" +
            "<protein header='&gt;P1 First protein'><sequence>GA</sequence></protein>" +
            "<protein header='&gt;P2 Second protein'><sequence>GAO</sequence></protein>" +
            "</protein_match></report>";

        /// <summary>
        /// The query_index is what a report peptide's specID must match, and the Mascot_title
        /// becomes the hit's queryTitle.
        /// </summary>
        static string Spectrum(int queryIndex, string title)
        {
            return "<PeptideItem><mass_spectrum><src_file query_index='" + queryIndex + "'/><Mascot_title>" +
                title + "</Mascot_title></mass_spectrum></PeptideItem>";
        }

        /// <summary>
        /// Takes alternating entry names and contents and writes the entries in that order. The
        /// report is placed last, so the index and spectra entries come before it.
        /// </summary>
        static string WriteArchive(params string[] namesAndContents)
        {
            string path = Path.GetTempFileName();
            using (var zip = new ZipOutputStream(File.Create(path)))
                for (int i = 0; i < namesAndContents.Length; i += 2)
                {
                    zip.PutNextEntry(new ZipEntry(namesAndContents[i]));
                    byte[] data = Encoding.UTF8.GetBytes(namesAndContents[i + 1]);
                    zip.Write(data, 0, data.Length);
                }
            return path;
        }

        /// <summary>
        /// ToList runs inside the using block, so every hit is produced while the archive is still
        /// open.
        /// </summary>
        static List<IDictionary<string, object>> ReadHits(string path)
        {
            using (var reader = new BsiPeaksSearchResultReader(File.OpenRead(path)))
                return reader.ReadHits().ToList();
        }

        static string ArchiveWithReport(string report)
        {
            // Holds only spectrum 1, so the shared Report, whose second peptide uses specID 2,
            // fails on that lookup.
            return WriteArchive("index.ann", Index, "spectra/1.xml", Spectrum(1, "Scan 1"), "report.xml", report);
        }

        [Fact]
        public void HostFindsTheImportMethodThroughMef()
        {
            // Loads the plug-in from the test assembly's folder, as the host does. Single also
            // asserts that exactly one export has the contract name.
            string folder = Path.GetDirectoryName(typeof(BsiPeaksMsmsImportControl).Assembly.Location);
            using (var container = new CompositionContainer(new DirectoryCatalog(folder, "BsiPeaksMsmsImportExport.dll")))
            {
                var export = container.GetExports<Func<IEnumerable<IDictionary<string, object>>>, IDictionary<string, object>>(
                    "Nonlinear.Rothbury.Lcms.ProteinIdImportMethod").Single();
                Assert.Equal("Peaks_v4.5", export.Metadata["Identifier"]);
                Assert.Equal("BSI Peaks Studio v4.5", export.Metadata["Title"]);
                Assert.Equal("MgfFileBuiltIn", export.Metadata["MsmsExportMethod"]);
            }
        }

        [Fact]
        public void ReadHitsGivesOneTitledHitPerSourceProtein()
        {
            // spectra/3.xml is not valid xml. The reader skips it without failing, and the other
            // two spectra still load.
            string path = WriteArchive(
                "index.ann", Index,
                "spectra/1.xml", Spectrum(1, "Scan 1"),
                "spectra/2.xml", Spectrum(2, "Scan 2"),
                "spectra/3.xml", "corrupt",
                "report.xml", Report);

            var hits = ReadHits(path);

            // Two hits from peptide 1, one per source protein, plus one from peptide 2.
            Assert.Equal(3, hits.Count);
            Assert.Equal(new[] { "Scan 1", "Scan 1", "Scan 2" }, hits.Select(h => h["queryTitle"]));
            // The header text after the leading > splits into accession P1 and description First
            // protein.
            Assert.Equal(new[] { "P1", "P2", "P1" }, hits.Select(h => h["proteinAccession"]));
            Assert.Equal("Second protein", hits[1]["proteinDescription"]);
            Assert.Equal(45.5, hits[0]["proteinScore"]);
            Assert.Equal("PEPMK", hits[0]["peptideSequence"]);
            Assert.Equal(601.3, hits[0]["peptideMass"]);
            // A peptide without a mass attribute gets -1.
            Assert.Equal(-1.0, hits[2]["peptideMass"]);
            var modification = ((IEnumerable<IDictionary<string, object>>)hits[0]["modifications"]).Single();
            Assert.Equal("Oxidation (M)", modification["modificationDescription"]);
            // The report's position 4 comes out as 3.
            Assert.Equal(3, modification["modificationPosition"]);
            // Without modify_name, the modification mass stands in the description, with the
            // residue in brackets.
            Assert.Equal("15.99 (G)", ((IEnumerable<IDictionary<string, object>>)hits[2]["modifications"]).Single()["modificationDescription"]);
            // P1's sequence GA gives nominal mass 146. P2's GAO contains O, which ResidueMass
            // rejects, so P2 hits carry no proteinMass key.
            Assert.Equal(146.0, hits[0]["proteinMass"]);
            Assert.False(hits[1].ContainsKey("proteinMass"));
        }

        [Fact]
        public void FaultsEndTheReadWithInvalidOperationException()
        {
            string notZip = Path.GetTempFileName();
            File.WriteAllText(notZip, "not a zip archive");
            Assert.Equal("Not a valid BSI Peaks Studio export file.",
                Assert.Throws<InvalidOperationException>(() => ReadHits(notZip)).Message);
            // The archive has no index.ann, so First fails in ReadSpectraFolderName.
            Assert.Equal("No index entry found",
                Assert.Throws<InvalidOperationException>(() => ReadHits(WriteArchive("report.xml", Report))).Message);
            Assert.Equal("Missing spectra index 2",
                Assert.Throws<InvalidOperationException>(() => ReadHits(ArchiveWithReport(Report))).Message);
            // The peptide lacks specID, so reading stops with a named attribute error before any
            // spectrum lookup.
            string noSpecId = "<r><peptide_match><peptide score='1' sequence='A'/></peptide_match></r>";
            Assert.Equal("Required attribute 'specID' is missing",
                Assert.Throws<InvalidOperationException>(() => ReadHits(ArchiveWithReport(noSpecId))).Message);
        }

        [Fact]
        public void ProteinMassSkipsWhiteSpaceAndRejectsUnknownResidues()
        {
            // The space and newline are skipped. G plus A gives 146.069143 monoisotopic, checked
            // to six decimals, and 146 nominal.
            Assert.Equal(146.069143, AminoAcidMass.MonoisotopicProteinMass("G A\n"), 6);
            Assert.Equal(146, AminoAcidMass.MonoisotopicNominalProteinMass("G A\n"));
            Assert.Throws<ArgumentException>(() => AminoAcidMass.ResidueMass('O'));
            // Lower-case letters are rejected as well as unknown residues.
            Assert.Throws<ArgumentException>(() => AminoAcidMass.ResidueMass('a'));
        }

        [Fact]
        public void HitDictionariesHoldTheirEntries()
        {
            var protein = PeptideSearchHitFromImport.CreateProteinEntries("P1", "First protein", 146.0);
            var peptide = PeptideSearchHitFromImport.CreatePeptideEntries("GA", 146.1,
                new[] { PeptideSearchHitFromImport.CreateModificationEntry("Oxidation (M)", 1) });

            // Supplying the exact run name leaves approximateRunName as the empty string, and the
            // reverse holds for the approximate variant below.
            var exact = PeptideSearchHitFromImport.UntitledHitWithExactRunName(
                "run1", protein, peptide, 12.5, TimeSpan.FromMinutes(3), 500.25, 2);
            Assert.Equal("run1", exact["exactRunName"]);
            Assert.Equal(string.Empty, exact["approximateRunName"]);
            Assert.Equal(146.0, exact["proteinMass"]);
            Assert.Equal(TimeSpan.FromMinutes(3), exact["retentionTime"]);
            Assert.Equal(500.25, exact["mz"]);
            Assert.Equal(2, exact["z"]);
            var approximate = PeptideSearchHitFromImport.UntitledHitWithApproxRunName(
                protein, peptide, 12.5, "run", TimeSpan.Zero, 500.25, 2);
            Assert.Equal(string.Empty, approximate["exactRunName"]);
            Assert.Equal("run", approximate["approximateRunName"]);

            var titled = PeptideSearchHitFromImport.TitledHit("Scan 1", protein, peptide, 12.5);
            Assert.Equal("Scan 1", titled["queryTitle"]);
            Assert.Equal(12.5, titled["proteinScore"]);
            Assert.Equal("GA", titled["peptideSequence"]);
            // Passing the protein entries twice adds the same keys twice, so Dictionary.Add throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => PeptideSearchHitFromImport.TitledHit("Scan 1", protein, protein, 12.5));
        }
    }
}
