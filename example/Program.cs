// Stands in for the LC-MS host application, which cannot be had here. It does the host's part
// only: it finds the plug-in's import method through MEF, calls it and prints the hits.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.Linq;

namespace HostExample
{
    static class Program
    {
        [STAThread]
        static int Main()
        {
            // Plug-ins are loaded from the program's own folder, as the host loads them.
            var catalog = new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory, "BsiPeaksMsmsImportExport.dll");
            using (var container = new CompositionContainer(catalog))
            {
                var exports = container.GetExports<Func<IEnumerable<IDictionary<string, object>>>, IDictionary<string, object>>(
                    "Nonlinear.Rothbury.Lcms.ProteinIdImportMethod");
                foreach (var export in exports)
                {
                    Console.WriteLine("{0} ({1})", export.Metadata["Title"], export.Metadata["Identifier"]);
                    IEnumerable<IDictionary<string, object>> hits;
                    try
                    {
                        hits = export.Value();
                    }
                    catch (InvalidOperationException e)
                    {
                        Console.Error.WriteLine(e.Message);
                        return 1;
                    }
                    if (hits == null)
                    {
                        Console.WriteLine("cancelled");
                        continue;
                    }
                    foreach (var hit in hits)
                        Console.WriteLine(string.Join("; ", hit.Select(entry => entry.Key + "=" + Format(entry.Value))));
                }
            }
            return 0;
        }

        static string Format(object value)
        {
            var modifications = value as IEnumerable<IDictionary<string, object>>;
            if (modifications == null)
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            return "[" + string.Join(", ", modifications.Select(
                m => m["modificationDescription"] + "@" + m["modificationPosition"])) + "]";
        }
    }
}
