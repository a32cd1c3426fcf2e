/*
 * Returns folder paths for app data, XML files, PDF files and documents.
 */
namespace eFacturaManager.Abstract.Services
{
    public interface IAppDataFolderService
    {
        string GetMainAppDataFolderPath();
        string GetXmlFilesFolderPath();
        string GetPdfFilesFolderPath();
        string GetDocumentsFolderPath();
    }
}
