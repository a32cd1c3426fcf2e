using System.IO.Compression;

namespace eFacturaManager.Tests
{
    /// <summary>
    /// Test data: the invoice in Data/ and a temporary folder per test.
    /// </summary>
    public static class TestFiles
    {
        public static string InvoiceXml => Path.Combine(AppContext.BaseDirectory, "Data", "invoice.xml");

        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "efm-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A ZIP as SPV hands it out: the signature XML first, then the invoice.
        /// </summary>
        public static string InvoiceZip(string folder, string id = "4200001")
        {
            var zipPath = Path.Combine(folder, id + ".zip");
            using var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create);
            var signature = archive.CreateEntry("semnatura_" + id + ".xml");
            using (var writer = new StreamWriter(signature.Open()))
            {
                writer.Write("<Signature xmlns=\"http://www.w3.org/2000/09/xmldsig#\"/>");
            }
            archive.CreateEntryFromFile(InvoiceXml, id + ".xml");
            return zipPath;
        }
    }
}
