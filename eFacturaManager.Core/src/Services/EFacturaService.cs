/*
 * Talks to an e-invoicing web service. It opens the browser for OAuth authorization, exchanges or
 * refreshes codes for tokens, revokes tokens, uploads invoice files, polls upload status,
 * downloads the resulting archive and lists messages page by page. The token calls post
 * form-encoded requests through RestSharp on a worker task, while upload, download and listing use
 * the injected HttpClient. Status polling takes the index that UploadInvoiceAsync returns and
 * yields the download id that DownloadEInvoice consumes, so the calls run in that order. Download
 * and listing read the persisted settings to choose the test or production base URL.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using System.Xml.Linq;
using eFacturaManager.Abstract.Services;
using eFacturaManager.Core.Constants;
using eFacturaManager.Model.EFactura;
using eFacturaManager.Model.Settings;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RestSharp;
using System.Text;
using System.Web;

namespace eFacturaManager.Core.Services;

public class EFacturaService : IEFacturaService
{
    /// <summary>
    /// Shared by upload, download and message listing; none of these methods adds an Authorization
    /// header, so any credentials must already be configured on the injected client.
    /// </summary>
    private readonly HttpClient _httpClient;
    private readonly ILogger _logger;
    /// <summary>
    /// Supplies the persisted settings; the current connection's TestMode decides whether download
    /// and listing use the test base URL.
    /// </summary>
    private readonly IPersistedDocumentService<SettingsDocument> _documentService;

    public EFacturaService(ILogger<IEFacturaService> logger, HttpClient httpClient,
        IPersistedDocumentService<SettingsDocument> documentService)
    {
        _logger = logger;
        _httpClient = httpClient;
        _documentService = documentService;
    }


    /// <summary>
    /// Fills the constant URL template, putting client_id into %CLIENT_ID% and the URL-encoded
    /// callback into %REDIRECT_URL%, then opens it through the shell so the default browser shows
    /// the login page. The code itself arrives at the callback, outside this method; the task
    /// completes with an empty string.
    /// </summary>
    public Task<string> GetAuthorizationCode(string client_id, string callback_url, CancellationToken token)
    {
        return Task.Factory.StartNew(() =>
        {
            _logger.LogInformation("Id: " + client_id + ", callback: " + callback_url);
            var encodedUrl = HttpUtility.UrlEncode(callback_url);
            var requestUrl = EFactura.EFACTURA_AUTH_URL;
            requestUrl = requestUrl.Replace("%CLIENT_ID%", client_id)
                .Replace("%REDIRECT_URL%", encodedUrl);

            // UseShellExecute lets the operating system hand the URL to the registered browser;
            // without it Process.Start would try to run the URL as an executable.
            var psi = new ProcessStartInfo
            {
                FileName = requestUrl,
                UseShellExecute = true
            };

            Process.Start(psi);
            return "";
        });
    }

    /// <summary>
    /// Exchanges the authorization code for tokens with an authorization_code grant posted to
    /// endpoint, requesting JWT tokens. On an HTTP 200 reply it returns the access token, the
    /// refresh token and the expires_in lifetime; an unsuccessful or non-200 reply gives ("", "",
    /// 0), so callers must check for an empty access token.
    /// </summary>
    public Task<(string, string, int)> GetAuthenticationToken(string client_id, string client_secret, string auth_token,
        string redirect_url, string endpoint, CancellationToken token)
    {
        return Task.Factory.StartNew(() =>
        {
            _logger.LogInformation(
                $"Getting authentication code with client id: {client_id}");

            var client = new RestClient(endpoint);
            RestRequest request = new();
            request.Method = Method.Post;
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddParameter("client_id", client_id);
            request.AddParameter("client_secret", client_secret);
            request.AddParameter("redirect_uri", redirect_url);
            request.AddParameter("code", auth_token);
            request.AddParameter("response_type", "code");
            request.AddParameter("grant_type", "authorization_code");
            request.AddParameter("token_content_type", "jwt");
            // Execute is synchronous and blocks the worker task started above, not the caller.
            RestResponse response = client.Execute(request);
            _logger.LogInformation($"Status code: {response.StatusCode}, {response.IsSuccessful}");
            if (response.IsSuccessful && response.StatusCode == HttpStatusCode.OK)
            {
                var content = response.Content;
                var access_token = JsonConvert.DeserializeObject<Dictionary<string, object>>(content!)!["access_token"]
                    .ToString();
                var refresh_token = JsonConvert.DeserializeObject<Dictionary<string, object>>(content!)!["refresh_token"]
                    .ToString();
                // expires_in is converted to text and then parsed, so a JSON number 3600 becomes
                // the int 3600.
                var expires = int.Parse(JsonConvert.DeserializeObject<Dictionary<string, object>>(content!)!["expires_in"]
                    .ToString()!);
                return (access_token!, refresh_token!, expires);
            }

            return ("", "", 0);
        });
    }

    /// <summary>
    /// Sends a GET to the OAuth test endpoint with the given bearer token, using a new HttpClient
    /// rather than the injected one, and returns the status code's name, e.g. "OK" for 200 or
    /// "Unauthorized" for 401. HTTP error statuses come back as names; network failures are logged
    /// and rethrown.
    /// </summary>
    public async Task<string> TestAuthentication(string auth_token, CancellationToken token)
    {
        _logger.LogInformation("Testing authorization");
        var endpoint = EFactura.EFACTURA_OAUTH_TEST_URL;

        using var client = new HttpClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", auth_token);
        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("*/*"));
        try
        {
            HttpResponseMessage response = await client.GetAsync(endpoint, token);
            var content = await response.Content.ReadAsStringAsync();
            _logger.LogInformation(
                $"Status code: {response.StatusCode}, Content: {content}, IsSuccessful: {response.IsSuccessStatusCode}");
            return response.StatusCode.ToString();
        }
        catch (HttpRequestException e)
        {
            _logger.LogError("Error in TestAuthentication: " + e.Message);
            throw;
        }
    }


    /// <summary>
    /// Posts the text of file fname to endpoint as a UTF-8 text/plain body. It then reads the XML
    /// reply's root attributes ExecutionStatus, dateResponse and index_incarcare, parsing the last
    /// one to a long when it can. A namespaced Errors child supplies an HTML-decoded ErrorMessage.
    /// A non-success status or any exception, such as a missing file or invalid XML, is logged and
    /// produces an empty UploadResponse.
    /// </summary>
    public async Task<UploadResponse> UploadInvoiceAsync(string fname, string endpoint, CancellationToken token)
    {
        _logger.LogInformation("Uploading " + fname);
        try
        {
            var fileContent = new StringContent(File.ReadAllText(fname), Encoding.UTF8, "text/plain");

            var response = await _httpClient.PostAsync(endpoint, fileContent, token);
            var responseContent = await response.Content.ReadAsStringAsync();
            _logger.LogInformation(
                $"Status code: {response.StatusCode}\nContent: {responseContent}\nSuccessful: {response.IsSuccessStatusCode}");
            if (response.IsSuccessStatusCode)
            {
                var doc = XDocument.Parse(responseContent);
                if (doc.Root != null)
                {
                    // The keys are XName values, and the string lookups below convert to XName
                    // without a namespace, so only unqualified attributes match.
                    var reply = doc.Root.Attributes().ToDictionary(k => k.Name, v => v.Value);
                    reply.TryGetValue("ExecutionStatus", out var executionStatus);
                    reply.TryGetValue("index_incarcare", out var indexIncarcare);
                    reply.TryGetValue("dateResponse", out var responseDate);

                    var res = new UploadResponse();

                    res.ResponseDate = responseDate!;
                    res.ExecutionStatus = executionStatus!;
                    // IndexIncarcare keeps its default when the attribute is missing or not
                    // numeric; e.g. "5001234" gives 5001234, while an empty value leaves it unset.
                    // VerifyStatus needs this value to poll.
                    if (long.TryParse(indexIncarcare, out var index))
                    {
                        res.IndexIncarcare = index;
                    }

                    _logger.LogInformation(
                        $"Execution status: {executionStatus}, Index incarcare: {indexIncarcare} --");

                    // The braced prefix is XName's expanded form, so Errors matches only inside
                    // that namespace.
                    var error_element = doc.Root.Element("{mfp:anaf:dgti:spv:respUploadFisier:v1}Errors");
                    if (error_element != null)
                    {
                        var error = error_element.Attributes().ToDictionary(k => k.Name, v => v.Value);
                        if (error.TryGetValue("errorMessage", out var errorMessage))
                        {
                            // HtmlDecode turns entities such as &amp; back into characters before
                            // the message is shown.
                            res.ErrorMessage = HttpUtility.HtmlDecode(errorMessage)!;
                        }
                    }

                    _logger.LogInformation(JsonConvert.SerializeObject(res));
                    return res;
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("Error uploading invoice: " + ex.Message);
        }

        return new UploadResponse();
    }

    /// <summary>
    /// Sends the same form post as GetAuthenticationToken but with a refresh_token grant. It
    /// returns the access token, refresh token and lifetime read from a 200 reply, or ("", "", 0)
    /// otherwise. The refresh token in the result comes from the reply, not from the input.
    /// </summary>
    public Task<(string, string, int)> RefreshAuthenticationToken(string client_id, string client_secret,
        string refresh_token, string redirect_url, string endpoint, CancellationToken token)
    {
        return Task.Factory.StartNew(() =>
        {
            _logger.LogInformation(
                $"Refreshing authentication code with client id: {client_id}");

            var client = new RestClient(endpoint);
            RestRequest request = new();
            request.Method = Method.Post;
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddParameter("client_id", client_id);
            request.AddParameter("client_secret", client_secret);
            request.AddParameter("redirect_uri", redirect_url);
            request.AddParameter("refresh_token", refresh_token);
            request.AddParameter("response_type", "code");
            request.AddParameter("grant_type", "refresh_token");
            RestResponse response = client.Execute(request);
            _logger.LogInformation($"Status code: {response.StatusCode}, {response.IsSuccessful}");
            if (response.IsSuccessful && response.StatusCode == HttpStatusCode.OK)
            {
                var content = response.Content;
                var access_token = JsonConvert.DeserializeObject<Dictionary<string, object>>(content!)!["access_token"]
                    .ToString();
                var refresh_tok = JsonConvert.DeserializeObject<Dictionary<string, object>>(content!)!["refresh_token"]
                    .ToString();
                var expires = int.Parse(JsonConvert.DeserializeObject<Dictionary<string, object>>(content!)!["expires_in"]
                    .ToString()!);
                return (access_token!, refresh_tok!, expires);
            }

            return ("", "", 0);
        });
    }

    /// <summary>
    /// Posts the access token with the client credentials to endpoint and returns true only for a
    /// successful 200 reply; the body is logged but not parsed.
    /// </summary>
    public Task<bool> RevokeAuthenticationToken(string client_id, string client_secret, string access_token,
        string endpoint, CancellationToken token)
    {
        return Task.Factory.StartNew(() =>
        {
            _logger.LogInformation(
                $"Revoking authentication code with client id: {client_id}");

            var client = new RestClient(endpoint);
            RestRequest request = new();

            request.Method = Method.Post;
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddParameter("client_id", client_id);
            request.AddParameter("client_secret", client_secret);
            request.AddParameter("access_token", access_token);
            request.AddParameter("response_type", "code");
            request.AddParameter("grant_type", "refresh_token");
            RestResponse response = client.Execute(request);

            _logger.LogInformation($"Status code: {response.StatusCode}, Content: {response.Content}, {response.IsSuccessful}");

            if (response.IsSuccessful && response.StatusCode == HttpStatusCode.OK)
            {
                return true;
            }

            return false;
        });
    }


    /// <summary>
    /// Polls status by appending upload_index directly to endpoint, so endpoint must already end
    /// where the index belongs; e.g. "…?id=" with 42 becomes "…?id=42". The root attribute stare
    /// becomes Status, id_descarcare becomes DownloadId when numeric, and a namespaced Errors
    /// element supplies ErrorMessage. A null index or an unsuccessful reply gives an empty
    /// StatusResponse.
    /// </summary>
    public async Task<StatusResponse> VerifyStatus(long? upload_index, string access_token, string endpoint,
        CancellationToken token)
    {
        // Runs on StartNew because RestSharp's Execute is synchronous; the await unwraps the inner
        // task's result.
        return await Task.Factory.StartNew(() =>
        {
            if (!upload_index.HasValue)
            {
                return new StatusResponse();
            }

            _logger.LogInformation($"Checking {upload_index}");

            var client = new RestClient(endpoint + upload_index.ToString()!);
            var request = new RestRequest();

            request.Method = Method.Get;

            request.AddHeader("Authorization", $"Bearer {access_token}");
            request.AddHeader("Content-Type", "application/xml");
            request.AddHeader("Accept", "application/xml");
            RestResponse response = client.Execute(request);
            _logger.LogInformation($"Status code: {response.StatusCode}\nContent: {response.Content}\nSuccessful: {response.IsSuccessful}");
            if (response.IsSuccessful)
            {
                var doc = XDocument.Parse(response.Content!);
                if (doc.Root != null)
                {
                    var reply = doc.Root.Attributes().ToDictionary(k => k.Name, v => v.Value);
                    reply.TryGetValue("stare", out var status);
                    reply.TryGetValue("id_descarcare", out var downloadIndex);
                    var res = new StatusResponse();
                    res.Status = status!;
                    if (long.TryParse(downloadIndex, out var downloadId))
                    {
                        res.DownloadId = downloadId;
                    }

                    _logger.LogInformation($"Status: {status}, Index descarcare: {downloadIndex}");

                    var error_element = doc.Root.Element("{mfp:anaf:dgti:efactura:stareMesajFactura:v1}Errors");
                    if (error_element != null)
                    {
                        var error = error_element.Attributes().ToDictionary(k => k.Name, v => v.Value);
                        if (error.TryGetValue("errorMessage", out var errorMessage))
                        {
                            res.ErrorMessage = HttpUtility.HtmlDecode(errorMessage)!;
                        }
                    }
                    _logger.LogInformation(JsonConvert.SerializeObject(res));

                    return res;
                }
            }
            
            
            return new StatusResponse();
        });
    }

    /// <summary>
    /// Downloads the archive for download_index into path as &lt;index&gt;.zip. Returns true only
    /// when the reply's content type is application/zip; otherwise any written file is renamed to
    /// &lt;index&gt;.err.txt so the server's body is kept for inspection. A null index returns
    /// false without touching the disk, and exceptions are logged and treated as not-zip.
    /// </summary>
    public async Task<bool> DownloadEInvoice(long? download_index, string path, CancellationToken token)
    {
        if (!download_index.HasValue)
        {
            return false;
        }

        var fname = Path.Combine(path, download_index.ToString()! + ".zip");
        var isZip = false;
        _logger.LogInformation("Destination: " + fname);


        _logger.LogInformation($"Downloading {download_index}");
        try
        {
            var endpoint = EFactura.EFACTURA_PROD_URL + EFactura.DOWNLOAD;

            // Null propagation gives null when the settings or connection are missing, which keeps
            // the production URL; only an explicit true switches to test.
            var downloadTestMode = _documentService.GetDocument<SettingsDocument>().Settings?.CurrentConnection?.EFacturaSettings.TestMode;
            if (downloadTestMode == true)
            {
                endpoint = EFactura.EFACTURA_TEST_URL + EFactura.DOWNLOAD;
            }
            var requestUri = new Uri($"{endpoint}{download_index}");
            // ResponseHeadersRead lets the body stream to disk without first buffering the whole
            // archive in memory.
            using (HttpResponseMessage response = await _httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseHeadersRead, token))
            {
                _logger.LogInformation(
                    $"Status code: {response.StatusCode}, content type: {response.Content.Headers.ContentType}, successful: {response.IsSuccessStatusCode}");
                if (response.IsSuccessStatusCode)
                {
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    {
                        // FileMode.Create overwrites an earlier download of the same index;
                        // FileShare.None blocks other access while the file is written.
                        using (var fileStream =
                               new FileStream(fname, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            await stream.CopyToAsync(fileStream, token);
                        }
                    }

                    // The content type is checked only after the body is saved, so an error body
                    // still lands on disk and is renamed below.
                    if (response.Content.Headers.ContentType!.MediaType == "application/zip")
                    {
                        _logger.LogInformation("Response is zip.");
                        isZip = true;
                    }
                    else
                    {
                        _logger.LogInformation("Response is NOT zip.");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("Error downloading invoice: " + ex.Message);
        }

        // This is also reached after an exception during the copy, so a partial file is moved
        // aside too; e.g. path/123.zip becomes path/123.err.txt, and any older file is deleted
        // first because File.Move does not overwrite.
        if (!isZip && File.Exists(fname))
        {
            var dest = Path.ChangeExtension(fname, ".err.txt");
            if (File.Exists(dest))
            {
                File.Delete(dest);
            }
            File.Move(fname, dest);
        }

        return isZip;
    }

    /// <summary>
    /// Fetches one page of messages for cif within the time window by formatting LIST_PAGINATION
    /// with cif, startTime, endTime and page, using the test base URL when TestMode is true. It
    /// returns the deserialized page only for a successful JSON reply; network errors,
    /// cancellation, non-JSON replies and error statuses return null, which GetAllMessagesAsync
    /// treats as the end.
    /// </summary>
    private async Task<ListaMesajePaginatieResponse> FetchPageAsync(string cif, long startTime, long endTime, int page,
        CancellationToken cancellationToken)
    {
        var url = EFactura.EFACTURA_PROD_URL + string.Format(EFactura.LIST_PAGINATION, cif, startTime, endTime, page);
        
       var listTestMode = _documentService.GetDocument<SettingsDocument>().Settings?.CurrentConnection?.EFacturaSettings.TestMode;
       if (listTestMode == true)
       {
           url = EFactura.EFACTURA_TEST_URL + string.Format(EFactura.LIST_PAGINATION, cif, startTime, endTime, page);
       }
        
        _logger.LogInformation($"Fetching page {page} from {url}");

        try
        {
            var response = await _httpClient.GetAsync(url, cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                if (response.Content.Headers.ContentType!.MediaType == "application/json")
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<ListaMesajePaginatieResponse>(content)!;
                }
            }
        }
        catch (HttpRequestException)
        {
        }
        catch (TaskCanceledException)
        {
        }
        
        return null!;
    }

    /// <summary>
    /// Collects messages from page 1 onward, stopping once the page number passes NumarTotalPagini
    /// from the latest reply or when cancellation is requested. Example: a first reply with
    /// NumarTotalPagini 3 leads to fetching pages 1, 2 and 3; a null first page ends the loop after
    /// one attempt and returns an empty list.
    /// </summary>
    public async Task<List<Mesaj>> GetAllMessagesAsync(string cif, long startTime, long endTime,
        CancellationToken cancellationToken)
    {
        var allMesaje = new List<Mesaj>();
        var currentPage = 1;

        ListaMesajePaginatieResponse? response;
        do
        {
            response = await FetchPageAsync(cif, startTime, endTime, currentPage, cancellationToken);
            if (response?.Mesaje != null)
            {
                allMesaje.AddRange(response.Mesaje);
            }

            // The total is read again from each reply, so a null page later on ends the loop even
            // if earlier pages reported more.
            currentPage++;
        } while (currentPage <= (response?.NumarTotalPagini ?? 0) && !cancellationToken.IsCancellationRequested);

        _logger.LogInformation($"Total messages: {allMesaje.Count}");
        return allMesaje;
    }
}
