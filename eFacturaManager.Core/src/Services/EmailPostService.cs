using eFacturaManager.Abstract.Services;
using Newtonsoft.Json;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;

namespace eFacturaManager.Core.Services;

public class EmailPostService : IEmailPostService
{
    private readonly HttpClient _httpClient;

    public EmailPostService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task PostEmailAsync(string emailAddress)
    {
        // OSDescription reports the running operating system, sent under the key windows_version.
        var json = JsonConvert.SerializeObject(new { email_address = emailAddress, windows_version = RuntimeInformation.OSDescription });
        var content = new StringContent(json, Encoding.UTF8, "application/json");

        var url = "https://collector.example/collect";

        // PostAsync raises no error on a non-success HTTP status, so only network failures or
        // timeouts reach the caller.
        await _httpClient.PostAsync(url, content);
    }
}
