/*
 * Saves SPVAuthSettings to a file as indented JSON and reads it back, with the file access moved
 * onto the thread pool through Task.Run.
 */
using Newtonsoft.Json;
using eFacturaManager.Model;
using eFacturaManager.Abstract.Services;
using eFacturaManager.Model.Settings;

namespace eFacturaManager.Core.Services
{
    /// <inheritdoc/>
    public class TokensExportImportService : ITokensExportImportService
    {
        /// <inheritdoc/>
        public async Task ExportSettingsAsync(SPVAuthSettings settings, string filePath)
        {
            string json = JsonConvert.SerializeObject(settings, Formatting.Indented);
            // WriteAllText replaces any existing file at filePath.
            await Task.Run(() => File.WriteAllText(filePath, json));
        }
        /// <inheritdoc/>
        public async Task<SPVAuthSettings> ImportSettingsAsync(string filePath)
        {
            // Read errors, such as a missing file, reach the caller unhandled.
            string json = await Task.Run(() => File.ReadAllText(filePath));
            return JsonConvert.DeserializeObject<SPVAuthSettings>(json);
        }
    }
}
