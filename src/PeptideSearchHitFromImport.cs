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
