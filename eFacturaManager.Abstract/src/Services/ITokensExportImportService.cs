/*
 * Writes SPVAuthSettings to a file path and reads them back from one, asynchronously.
 */
using eFacturaManager.Model.Settings;

namespace eFacturaManager.Abstract.Services
{
    public interface ITokensExportImportService
    {
        Task ExportSettingsAsync(SPVAuthSettings settings, string filePath);
        Task<SPVAuthSettings> ImportSettingsAsync(string filePath);
    }
}
