/*
 * Reads an XML protein report in one forward pass and turns each peptide inside a peptide_match
 * block into one hit dictionary per protein listed in its source element. Nominal protein masses
 * are computed from the sequences in the protein_match block and attached to the hits afterwards.
 * All element and attribute names are added to one NameTable shared with the XmlReader, so node
 * checks compare object references instead of strings. Spectrum ids are turned into titles through
 * the BsiPeaksSpectraReaderIndex given to the constructor, which must already hold every id the
 * report uses.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

namespace BsiPeaksMsmsImportExport
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506: AvoidExcessiveClassCoupling", Justification = "<Pending>")]
    public sealed class BsiPeaksProteinReportReader : IDisposable
    {
        readonly XmlReaderHelper reader;
        readonly Stream stream;
        /// <summary>
        /// Atomized names set by CreateXmlReader. The reference comparisons against LocalNameObject
        /// hold only because the reader uses the same NameTable.
        /// </summary>
        object proteinNode;
        object modificationNode;
        string modificationNameAttribute;
        string modificationPositionAttribute;
        string modificationResidueAttribute;
        string modificationMassAttribute;
        object sourceNode;
        string proteinHeaderAttribute;
        string peptideNode;
        string spectrumAttribute;
        string scoreAttribute;
        string sequenceAttribute;
        string peptideMassAttribute;
        object peptideMatchNode;
        object proteinMatchNode;
        string proteinInfoNode;
        /// <summary>
        /// Held but not owned: Close leaves it alone.
        /// </summary>
        readonly BsiPeaksSpectraReaderIndex spectraIndex;

        /// <summary>
        /// The stream is owned from here on. The helper does not close its input, so Close closes
        /// the stream explicitly.
        /// </summary>
        public BsiPeaksProteinReportReader(Stream stream, BsiPeaksSpectraReaderIndex spectraIndex)
        {
            this.stream = stream;
            this.spectraIndex = spectraIndex;
            this.reader = CreateXmlReader();
        }

        /// <summary>
        /// The names are added before the reader is built, so every later comparison finds the same
        /// string instances in the table.
        /// </summary>
        XmlReaderHelper CreateXmlReader()
        {
            XmlNameTable nt = new NameTable();
            this.proteinNode = nt.Add("pro");
            this.proteinHeaderAttribute = nt.Add("header");
            this.peptideNode = nt.Add("peptide");
            this.proteinInfoNode = nt.Add("protein");
            this.spectrumAttribute = nt.Add("specID");
            this.scoreAttribute = nt.Add("score");
            this.sequenceAttribute = nt.Add("sequence");
            this.peptideMassAttribute = nt.Add("mass");
            this.peptideMatchNode = nt.Add("peptide_match");
            this.modificationNode = nt.Add("modification");
            this.modificationNameAttribute = nt.Add("modify_name");
            this.modificationPositionAttribute = nt.Add("position");
            this.modificationResidueAttribute = nt.Add("basic_residue");
            this.modificationMassAttribute = nt.Add("modify_mass");
            this.sourceNode = nt.Add("source");
            this.proteinMatchNode = nt.Add("protein_match");
            return new XmlReaderHelper(stream, nt, false);
        }

        public void Close()
        {
            // The reader is closed first, then the stream, because the helper was created with
            // closeInput false and would leave the stream open.
            this.reader.Close();
            this.stream.Close();
        }

        public void Dispose()
        {
            this.Close();
            GC.SuppressFinalize(this);
        }

        // Selects all hits
        public IEnumerable<IDictionary<string, object>> ReadHits()
        {
            // Each protein_match block replaces this dictionary, so the masses come from the last
            // such block. With no block, no hit gets a proteinMass entry.
            Dictionary<string, int> proteinMasses = new Dictionary<string, int>();
            List<IDictionary<string, object>> hits = new List<IDictionary<string, object>>();
            while (this.reader.ReadToNextStartElement())
            {
                object node = this.reader.LocalNameObject;
                if (node == this.peptideMatchNode)
                {
                    // ReadPeptideHits is lazy, and AddRange consumes it inside the using.
                    // Disposing the subtree then leaves the outer reader on the block's end tag,
                    // so the loop carries on after it.
                    using (XmlReaderHelper peptideMatchTree = this.reader.ReadSubtree())
                        hits.AddRange(ReadPeptideHits(peptideMatchTree));
                }
                else if (node == this.proteinMatchNode)
                {
                    using (XmlReaderHelper proteinMatchTree = this.reader.ReadSubtree())
                        proteinMasses = CalculateProteinMasses(proteinMatchTree);
                }
            }
            // Masses are attached after the whole pass, so it does not matter whether
            // protein_match comes before or after the peptide blocks. The int nominal mass is
            // stored as a double.
            foreach (IDictionary<string, object> hit in hits)
            {
                string accession = (string)hit["proteinAccession"];
                int mass;
                if (proteinMasses.TryGetValue(accession, out mass))
                    hit.Add("proteinMass", (double)mass);
            }
            return hits;
        }

        /// <summary>
        /// Only the first protein element for each accession is used. Its first sequence element is
        /// read as text and converted to a rounded mass. For example, "GA" gives 18.010565 +
        /// 57.021464 + 71.037114 = 146.069143, which rounds to 146.
        /// </summary>
        Dictionary<string, int> CalculateProteinMasses(XmlReaderHelper proteinMatches)
        {
            Dictionary<string, int> proteinMasses = new Dictionary<string, int>();
            while (proteinMatches.Reader.ReadToFollowing(this.proteinInfoNode))
            {
                string accessionLine = proteinMatches.Reader.GetAttribute(this.proteinHeaderAttribute);
                if (!String.IsNullOrEmpty(accessionLine))
                {
                    Protein protein = CreateProtein(accessionLine);
                    if (!proteinMasses.ContainsKey(protein.Accession))
                    {
                        using (XmlReaderHelper proteinTree = proteinMatches.ReadSubtree())
                        {
                            if (proteinTree.Reader.ReadToFollowing(this.sequenceAttribute))
                            {
                                string sequence = proteinTree.Reader.ReadString();
                                try
                                {
                                    // Letters with no mass (O, U, X), lowercase letters and other
                                    // non-space symbols throw ArgumentException. That accession
                                    // then gets no entry, so a later protein with the same
                                    // accession is tried again.
                                    proteinMasses[protein.Accession] = AminoAcidMass.MonoisotopicNominalProteinMass(sequence);
                                }
                                catch (ArgumentException)
                                {
                                    // Problem with sequence, ignore result
                                }
                            }
                        }
                    }
                }
            }
            return proteinMasses;
        }

        /// <summary>
        /// Lazy: nothing is read until the result is enumerated. A peptide with no source proteins
        /// yields no hits, and all hits from one peptide share the same modifications list.
        /// </summary>
        IEnumerable<IDictionary<string, object>> ReadPeptideHits(XmlReaderHelper peptideMatches)
        {
            // BSI Peaks 4.5 has one off errors in sequence position, Thermo counts starting from 0

            while (peptideMatches.Reader.ReadToFollowing(this.peptideNode))
            {
                // The title, score and peptide attributes must be read while the reader is still
                // on the peptide start tag. ReadSubtree below moves it into the children.
                string title = this.FindMascotTitle(peptideMatches);
                double score = this.FindPeptideScore(peptideMatches);
                Peptide peptide = FindPeptide(peptideMatches);
                List<IDictionary<string, object>> modifications = new List<IDictionary<string, object>>();
                List<Protein> proteins = new List<Protein>();
                using (XmlReaderHelper peptideTree = peptideMatches.ReadSubtree())
                    while (peptideTree.ReadToNextStartElement())
                    {
                        object node = peptideTree.LocalNameObject;
                        if (node == this.modificationNode)
                            modifications.Add(ReadModification(peptideTree, peptide.Sequence.Length));
                        else if (node == this.sourceNode)
                            proteins.AddRange(ReadProteins(peptideTree));
                    }

                foreach (Protein protein in proteins)
                {
                    IEnumerable<KeyValuePair<string, object>> proteinEntries =
                        PeptideSearchHitFromImport.CreateProteinEntries(protein.Accession, protein.Description);
                    IEnumerable<KeyValuePair<string, object>> peptideEntries =
                        PeptideSearchHitFromImport.CreatePeptideEntries(peptide.Sequence, peptide.Mass, modifications);
                    yield return PeptideSearchHitFromImport.TitledHit(title, proteinEntries, peptideEntries, score);
                }
            }
        }

        /// <summary>
        /// Builds the description from modify_name, or from modify_mass when the name is absent,
        /// followed by the residue in brackets. For example, name "Oxidation" and residue "M" give
        /// "Oxidation (M)". With neither value present it throws.
        /// </summary>
        IDictionary<string, object> ReadModification(XmlReaderHelper modificationReader, int sequenceLength)
        {
            try
            {
                string name = modificationReader.Reader.GetAttribute(this.modificationNameAttribute);
                int position = Convert.ToInt32(modificationReader.GetRequiredAttribute(this.modificationPositionAttribute), CultureInfo.InvariantCulture);
                string basicResidue = modificationReader.GetRequiredAttribute(this.modificationResidueAttribute);
                string mass = modificationReader.Reader.GetAttribute(this.modificationMassAttribute);
                string description;
                if (!String.IsNullOrEmpty(name))
                    description = String.Format(CultureInfo.InvariantCulture, "{0} ({1})", name, basicResidue);
                else if (!String.IsNullOrEmpty(mass))
                    description = String.Format(CultureInfo.InvariantCulture, "{0} ({1})", mass, basicResidue);
                else
                    throw new InvalidOperationException("Missing modification values");
                // Positions from -1 to the sequence length are accepted and then shifted down by
                // one. With a length of 8, position 8 becomes 7, 1 becomes 0, and 9 is rejected.
                if (position > sequenceLength || position < -1)
                    throw new InvalidOperationException("Invalid modification position");
                return PeptideSearchHitFromImport.CreateModificationEntry(description, position - 1);
            }
            catch (FormatException e)
            {
                throw new InvalidOperationException("Badly formated modification values", e);
            }
        }

        /// <summary>
        /// Enumerated by AddRange inside the peptide loop. Disposing the subtree at the end leaves
        /// the peptide reader after the source element. The first element read is source itself,
        /// which the name check skips.
        /// </summary>
        IEnumerable<Protein> ReadProteins(XmlReaderHelper peptideTree)
        {
            using (XmlReaderHelper sourceTree = peptideTree.ReadSubtree())
            {
                while (sourceTree.ReadToNextStartElement())
                {
                    object node = sourceTree.LocalNameObject;
                    if (node == this.proteinNode)
                        yield return ReadProtein(sourceTree);
                }
            }
        }

        /// <summary>
        /// A pro element without a header attribute throws InvalidOperationException from
        /// GetRequiredAttribute.
        /// </summary>
        Protein ReadProtein(XmlReaderHelper proteinReader)
        {
            string accessionLine = proteinReader.GetRequiredAttribute(this.proteinHeaderAttribute);
            return CreateProtein(accessionLine);
        }

        /// <summary>
        /// Mass is -1 when the report gives no usable mass.
        /// </summary>
        class Peptide
        {
            public string Sequence { get; set; }
            public double Mass { get; set; }
        }

        class Protein
        {
            public string Accession { get; set; }
            public string Description { get; set; }
        }

        /// <summary>
        /// specID is parsed as an int and looked up in the spectra index. A non-numeric value is
        /// rewrapped, and an id not in the index throws InvalidOperationException from
        /// SpectraTitle.
        /// </summary>
        string FindMascotTitle(XmlReaderHelper peptideMatches)
        {
            string spectrumIndexAttribute = peptideMatches.GetRequiredAttribute(this.spectrumAttribute);
            try
            {
                return this.spectraIndex.SpectraTitle(Convert.ToInt32(spectrumIndexAttribute, CultureInfo.InvariantCulture));
            }
            catch (FormatException e)
            {
                throw new InvalidOperationException("Unknown spectra", e);
            }
        }

        double FindPeptideScore(XmlReaderHelper peptideMatches)
        {
            string scoreString = peptideMatches.GetRequiredAttribute(this.scoreAttribute);
            try
            {
                return Convert.ToDouble(scoreString, CultureInfo.InvariantCulture);
            }
            catch (FormatException e)
            {
                throw new InvalidOperationException("Badly formated score value", e);
            }
        }

        /// <summary>
        /// The sequence attribute is required, but mass is optional. A missing or unparsable mass
        /// leaves -1 instead of failing the hit.
        /// </summary>
        Peptide FindPeptide(XmlReaderHelper peptideMatches)
        {
            string sequence = peptideMatches.GetRequiredAttribute(this.sequenceAttribute);
            string massString = peptideMatches.Reader.GetAttribute(this.peptideMassAttribute);
            double mass = -1;
            if (!String.IsNullOrEmpty(massString))
                try
                {
                    mass = Convert.ToDouble(massString, CultureInfo.InvariantCulture);
                }
                catch (FormatException) { }
            return new Peptide { Sequence = sequence, Mass = mass };
        }

        /// <summary>
        /// Splits the trimmed header at its first space into accession and description, then strips
        /// leading non-alphanumeric characters such as '&gt;' from the accession. For example,
        /// "&gt;ABC1 Example protein" gives "ABC1" and "Example protein". The header must contain a
        /// letter or digit before its first space, or indexing the emptied accession throws.
        /// </summary>
        static Protein CreateProtein(string header)
        {
            header = header.Trim();
            // BSI Peaks uses the completeky FASTA format with > as the
            // start of each accession line. Don't include that in the
            // accession
            string accession = header;
            string description = String.Empty;
            int index = header.IndexOf(' ');
            if (index > 0)
            {
                accession = header.Substring(0, index);
                // The description keeps its leading space here, and the Trim below removes it.
                description = header.Substring(index, header.Length - index);
            }
            while (!char.IsLetterOrDigit(accession[0]))
                accession = accession.Remove(0, 1);
            description = description.Trim();
            return new Protein { Accession = accession, Description = description };
        }
    }
}
