using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Globalization;

namespace BsiPeaksMsmsImportExport
{
    /// <summary>
    /// Nominal masses are found by summing monoisotopic residue masses plus one water.
    /// </summary>
    public static class AminoAcidMass
    {
        public static double MonoisotopicProteinMass(string sequence)
        {
            // The water is added once per sequence. For example, "GA" gives 18.010565 + 57.021464
            // + 71.037114 = 146.069143, which rounds to 146.
            double mass = 18.010565; // terminal groups
            // Spaces, line breaks and other characters up to ' ' are skipped, so wrapped sequence
            // text is accepted.
            foreach (char c in sequence.ToCharArray().Where(c => c > ' '))
                mass += ResidueMass(c);
            return mass;
        }

        public static int MonoisotopicNominalProteinMass(string sequence)
        {
            return (int)Math.Round(MonoisotopicProteinMass(sequence));
        }

        // -1 will be used to indicate missing values
        static readonly double[] monoisotopicMass = new double[] {
            71.037114,     // A 
            114.53493499999999,    // B 
            103.00919,     // C 
            115.02694,     // D 
            129.04259,     // E 
            147.06841,     // F 
            57.021464,     // G 
            137.05891,     // H 
            113.08406,     // I 
            113.08406,     // J 
            128.09496,     // K 
            113.08406,     // L 
            131.040485,    // M 
            114.04293,     // N 
            -1,    // O 
            97.052764,     // P 
            128.05858,     // Q 
            156.10111,     // R 
            87.032028,     // S 
            101.04768,     // T 
            -1,    // U 
            99.068414,     // V 
            186.07931,     // W
            -1,    // X
            163.06332,     // Y
            128.550585     // Z  
        };

        /// <summary>
        /// Residue masses without water, used to create peptide from two
        /// neighbouring residues by adding weights, or by removing weights
        /// to find the principial sequence.
        /// </summary>
        /// <param name="residue"></param>
        /// <returns></returns>
        public static double ResidueMass(char residue)
        {
            // Should start from A (decimal 65).
            if ((residue < 'A') || (residue > 'Z'))
                throw new ArgumentException(String.Format(CultureInfo.CurrentCulture,
                    "{0} is not a valid residue symbol", residue));
            // The table is indexed from 'A' (65). Lowercase letters fail the range check above.
            double mass = monoisotopicMass[residue - 65];
            // Entries of -1 mark residues without a mass, and they are rejected the same way as
            // symbols out of range.
            if (mass < 0)
                throw new ArgumentException(String.Format(CultureInfo.CurrentCulture,
                    "{0} is not a valid residue symbol", residue));
            return mass;
        }
    }
}
