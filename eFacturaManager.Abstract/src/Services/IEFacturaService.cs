/*
 * Client contract for the e-invoicing API. It covers getting an authorization code, exchanging,
 * refreshing and revoking tokens, then uploading invoices, checking their status, downloading them
 * and listing messages. Token calls return the access token, refresh token and expiry together as
 * one tuple.
 */
using eFacturaManager.Model.EFactura;

namespace eFacturaManager.Abstract.Services
{
    public interface IEFacturaService
    {
        Task<string> GetAuthorizationCode(string client_id, string callback_url, CancellationToken token);
        /// <summary>
        /// Exchanges the auth_token code at the given endpoint for a new token set.
        /// </summary>
        Task<(string access_token, string refresh_token, int expires_in)> GetAuthenticationToken(string client_id, string client_secret, string auth_token, string redirect_url, string endpoint, CancellationToken token);
        Task<(string access_token, string refresh_token, int expires_in)> RefreshAuthenticationToken(string client_id, string client_secret, string refresh_token, string redirect_url, string endpoint, CancellationToken token);
        Task<bool> RevokeAuthenticationToken(string client_id, string client_secret, string access_token, string endpoint, CancellationToken token);
        Task<string> TestAuthentication(string auth_token, CancellationToken token);

        Task<UploadResponse> UploadInvoiceAsync(string fname, string endpoint, CancellationToken token);
        Task<StatusResponse> VerifyStatus(long? upload_index, string access_token, string endpoint, CancellationToken token);
        Task<bool> DownloadEInvoice(long? download_index, string path, CancellationToken token);
        /// <summary>
        /// The start and end times are passed as long values, not as DateTime.
        /// </summary>
        Task<List<Mesaj>> GetAllMessagesAsync(string cui, long startTime, long endTime, CancellationToken token);
    }
}
