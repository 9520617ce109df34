/*
 * Lets the user pick one or more report files in a file dialog and gathers the hits read from all
 * of them into a single list. The attributes export ImportHits through MEF under a contract name
 * with identifying metadata, so a host can find and call it without referencing this class.
 */
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.ComponentModel.Composition;

namespace BsiPeaksMsmsImportExport
{
    public static class BsiPeaksMsmsImportControl
    {
        [Export("Nonlinear.Rothbury.Lcms.ProteinIdImportMethod")]
        [ExportMetadata("Identifier", "Peaks_v4.5")]
        [ExportMetadata("Title", "BSI Peaks Studio v4.5")]
        [ExportMetadata("MsmsExportMethod", "MgfFileBuiltIn")]
        public static IEnumerable<IDictionary<string, object>> ImportHits()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Peaks report (*.anz) | *.anz" + "|All files (*.*)|*.*";
                dialog.Multiselect = true;
                dialog.SupportMultiDottedExtensions = true;
                dialog.Title = "Import search results";
                // Cancelling the dialog returns null rather than an empty list, so callers have to
                // check for null.
                if (dialog.ShowDialog() != DialogResult.OK)
                    return null;
                List<IDictionary<string, object>> results = new List<IDictionary<string, object>>();
                foreach (string filename in dialog.FileNames)
                {
                    FileInfo file = new FileInfo(filename);
                    // Each file is opened read-only with FileShare.Read and is disposed together
                    // with its reader before the next file is opened.
                    using (FileStream reportStream = file.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (BsiPeaksSearchResultReader reader = new BsiPeaksSearchResultReader(reportStream))
                        results.AddRange(reader.ReadHits());
                }
                return results;
            }
        }
    }
}
