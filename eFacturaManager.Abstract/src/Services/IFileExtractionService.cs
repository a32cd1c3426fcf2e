/*
 * Extracts an XML file from a zip to a temporary location or a chosen folder, with optional name
 * exclusion.
 */
namespace eFacturaManager.Abstract.Services
{
    public interface IFileExtractionService
    {
        Task<string> ExtractXmlFileToTempAsync(string zipFilePath, string excludeFileNameContains = "");
        Task<string> ExtractXmlFileToFolderAsync(string zipFilePath, string destinationFolder, string excludeFileNameContains = "");
    }
}
