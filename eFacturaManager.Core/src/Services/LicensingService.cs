using eFacturaManager.Abstract.Services;
using eFacturaManager.Common.Utilities;
using eFacturaManager.Model;
using eFacturaManager.Model.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace eFacturaManager.Core.Services
{
    /// <summary>
    /// Provides licensing services, including retrieving licensing information, checking trial status, and refreshing licensing data.
    /// </summary>
    public class LicensingService : ILicensingService
    {
        /// <summary>
        /// The HttpClient instance used for making HTTP requests to retrieve licensing information.
        /// </summary>
        private readonly HttpClient _httpClient;

        /// <summary>
        /// The IPersistedDocumentService instance used for accessing persisted documents related to application settings.
        /// </summary>
        private readonly IPersistedDocumentService<SettingsDocument> _documentService;

        /// <summary>
        /// Stores the encrypted licensing data.
        /// </summary>
        private string _encryptedData;

        /// <summary>
        /// The key used for encrypting and decrypting licensing data.
        /// </summary>
        private readonly string _encryptionKey = "YOUR_ENCRYPTION_KEY";

        private const string apiUrl = "https://licensing.example/getefm";


        /// <summary>
        /// Initializes a new instance of the <see cref="LicensingService"/> class.
        /// </summary>
        /// <param name="documentService">The service responsible for accessing persisted documents related to application settings.</param>
        /// <param name="httpClient">The HttpClient instance used for making HTTP requests to retrieve licensing information.</param>
        public LicensingService(IPersistedDocumentService<SettingsDocument> documentService, HttpClient httpClient)
        {
            _httpClient = httpClient;
            _documentService = documentService;
        }


        /// <summary>
        /// Retrieves the licensing information.
        /// </summary>
        /// <returns>Returns the licensing information.</returns>
        public LicensingInfo GetLicensingInfo()
        {
            // The stored value is decrypted and deserialized on every call. Null means no refresh
            // has succeeded yet or the last refresh failed, since failure stores "".
            if (_encryptedData != null && _encryptedData != "")
            {
                string decryptedData = EncryptionHelper.DecryptString(_encryptionKey, _encryptedData);
                return JsonConvert.DeserializeObject<LicensingInfo>(decryptedData);
            }
            else
                return null;
        }


        /// <summary>
        /// Checks if the current license is a trial license.
        /// </summary>
        /// <returns>Returns true if the current license is a trial license, otherwise returns false.</returns>
        public bool IsTrial()
        {
            // The decrypted payload must deserialize to a non-null object, because Trial is read
            // from it directly.
            if (_encryptedData != null && _encryptedData != "")
            {
                var decryptedData = EncryptionHelper.DecryptString(_encryptionKey, _encryptedData);
                LicensingInfo info = JsonConvert.DeserializeObject<LicensingInfo>(decryptedData);
                return info.Trial;
            }
            //True is the default value if the license is not available, because it means the user is not logged in with a non-trial license.
            return true;
        }

        /// <summary>
        /// Refreshes the licensing information by making a GET request to the licensing API endpoint.
        /// </summary>
        /// <remarks>
        /// This method constructs the request URL using the license name and key obtained from the settings.
        /// It retrieves the licensing information from the API response and updates the encrypted data accordingly.
        /// </remarks>
        /// <returns>Returns the refreshed licensing information.</returns>
        public async Task<LicensingInfo> RefreshData()
        {
            try
            {
                // The settings document is fetched twice. Both name and key must be non-null, but
                // empty strings pass this check and are sent.
                var licenseName = _documentService.GetDocument<SettingsDocument>().Settings?.CurrentConnection?.LicenseName;
                var licenseKey = _documentService.GetDocument<SettingsDocument>().Settings?.CurrentConnection?.LicenseKey;
                if (licenseName == null || licenseKey == null)
                {
                    return null;
                }
                // Construct the URL with parameters
                string urlWithParameters = $"{apiUrl}?api_name={licenseName}&api_key={licenseKey}";
                // Name and key are interpolated into the query as is, so they must already be
                // URL-safe.
                HttpResponseMessage response = await _httpClient.GetAsync(urlWithParameters);
                // A non-success status throws and is handled by the catch below like any other
                // failure.
                response.EnsureSuccessStatusCode();

                string responseContent = await response.Content.ReadAsStringAsync();
                JObject responseData = JObject.Parse(responseContent);
                // The response must be a JSON object with a "data" field. If the field is missing,
                // the indexer returns null and ToString throws into the catch.
                _encryptedData = responseData["data"].ToString();
                string decryptedData = EncryptionHelper.DecryptString(_encryptionKey, _encryptedData);
                return JsonConvert.DeserializeObject<LicensingInfo>(decryptedData);
            }
            catch (Exception)
            {
                // Any failure clears the stored data. GetLicensingInfo then returns null and
                // IsTrial returns true until a later refresh succeeds.
                _encryptedData = "";
                return null;
            }
        }
    }
}
