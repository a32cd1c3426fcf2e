/*
 * Resolves the per-user folders the application stores files in, all rooted at an eFacturaManager
 * folder under the roaming application data directory. Each getter builds its path from the base
 * fixed in the constructor and creates the directory if it is missing before returning it, so
 * callers can write into it at once. The documents path alone is passed through without creating
 * anything.
 */
using eFacturaManager.Abstract.Services;

namespace eFacturaManager.Core.Services
{
    /// <summary>
    /// This class is responsible for obtaining the AppData for a specified application
    /// </summary>
    public class AppDataFolderService : IAppDataFolderService
    {
        private readonly string _baseAppDataFolder;
        private const string APP_NAME = "eFacturaManager";

        public AppDataFolderService()
        {
            _baseAppDataFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            APP_NAME
            );
        }

        public string GetXmlFilesFolderPath()
        {
            string xmlFolder = Path.Combine(_baseAppDataFolder, "XMLFiles");
            // Directory.CreateDirectory also creates missing parent folders, so the first call
            // here creates the base folder as well.
            EnsureDirectoryExists(xmlFolder);
            return xmlFolder;
        }

        public string GetMainAppDataFolderPath()
        {
            EnsureDirectoryExists(_baseAppDataFolder);
            return _baseAppDataFolder;
        }

        private void EnsureDirectoryExists(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public string GetPdfFilesFolderPath()
        {
            string pdfFolder = Path.Combine(_baseAppDataFolder, "PDFFiles");
            EnsureDirectoryExists(pdfFolder);
            return pdfFolder;
        }

        public string GetDocumentsFolderPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }
    }
}
