/*
 * Fetches update details over HTTP, parses them from JSON and caches them in a field.
 * GetUpdateInfo only reads that cache, so it returns null until RefreshUpdateInfo has succeeded.
 */
using eFacturaManager.Abstract.Services;
using eFacturaManager.Model;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;

namespace eFacturaManager.Core.Services
{
    public class UpdateService : IUpdateService
    {
        private readonly HttpClient _httpClient;
        private UpdateInfo _updateInfo;

        public UpdateService(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public UpdateInfo GetUpdateInfo()
        {
            return _updateInfo;
        }

        public async Task<UpdateInfo> RefreshUpdateInfo()
        {
            try
            {
                var response = await _httpClient.GetAsync("https://updates.example/version");
                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync();
                _updateInfo = JsonConvert.DeserializeObject<UpdateInfo>(content);

                return _updateInfo;
            }
            catch
            {
                // Any failure, such as a non-success status rejected by EnsureSuccessStatusCode or
                // malformed JSON, clears the cache instead of keeping the previous result.
                _updateInfo = null;
                return null;
            }
        }
    }
}
