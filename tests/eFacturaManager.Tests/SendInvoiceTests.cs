using eFacturaManager.Abstract.Services;
using eFacturaManager.Core.Constants;
using eFacturaManager.Model.EFactura;
using eFacturaManager.UI.Events;
using eFacturaManager.UI.ViewModels;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Regions;
using Xunit;

namespace eFacturaManager.Tests
{
    public class SendInvoiceTests
    {
        /// <summary>
        /// Records the upload and status calls and answers them; VerifyStatus goes to a fixed
        /// address through its own client, so the real service can't be pointed here.
        /// </summary>
        private class RecordingEFacturaService : IEFacturaService
        {
            public List<string> Calls { get; } = new();

            public Task Uploading { get; set; } = Task.CompletedTask;

            public async Task<UploadResponse> UploadInvoiceAsync(string fname, string endpoint, CancellationToken token)
            {
                Calls.Add("upload " + Path.GetFileName(fname) + " " + endpoint);
                // Tests can set this to a pending task to hold an upload open while they check the
                // page.
                await Uploading;
                // Calls.Count already includes this upload. The first upload is call 1 (5001), its
                // status call is 2, and the second upload is call 3 (5003).
                return new UploadResponse { IndexIncarcare = 5000 + Calls.Count, ExecutionStatus = "0" };
            }

            public Task<StatusResponse> VerifyStatus(long? upload_index, string access_token, string endpoint, CancellationToken token)
            {
                // The endpoint and the index are joined with no separator, so the line reads as
                // the full status address.
                Calls.Add("status " + endpoint + upload_index + " " + access_token);
                return Task.FromResult(new StatusResponse { Status = "in prelucrare" });
            }

            public Task<string> GetAuthorizationCode(string client_id, string callback_url, CancellationToken token) => throw new NotSupportedException();
            public Task<(string access_token, string refresh_token, int expires_in)> GetAuthenticationToken(string client_id, string client_secret, string auth_token, string redirect_url, string endpoint, CancellationToken token) => throw new NotSupportedException();
            public Task<(string access_token, string refresh_token, int expires_in)> RefreshAuthenticationToken(string client_id, string client_secret, string refresh_token, string redirect_url, string endpoint, CancellationToken token) => throw new NotSupportedException();
            public Task<bool> RevokeAuthenticationToken(string client_id, string client_secret, string access_token, string endpoint, CancellationToken token) => throw new NotSupportedException();
            public Task<string> TestAuthentication(string auth_token, CancellationToken token) => throw new NotSupportedException();
            public Task<bool> DownloadEInvoice(long? download_index, string path, CancellationToken token) => throw new NotSupportedException();
            public Task<List<Mesaj>> GetAllMessagesAsync(string cui, long startTime, long endTime, CancellationToken token) => throw new NotSupportedException();
        }

        [Fact]
        public async Task Selected_invoices_are_sent_for_the_connections_mode_and_cui_and_their_state_is_read()
        {
            var screens = new Screens();
            var spv = new RecordingEFacturaService();
            var page = new SendInvoiceViewModel(screens.Settings, screens.Events, NullLogger<InvoiceViewModel>.Instance, screens.FileSystem,
                screens.Folders, screens.Extraction, screens.Processing, screens.HttpClient, spv, screens.Dialogs);
            var connection = screens.Connection.EFacturaSettings;
            // Off, so the production address is used; the expected calls are built from
            // EFACTURA_PROD_URL.
            connection.TestMode = false;
            connection.SupplierSettings.Id = "12345674";
            connection.SPVAuthSettings.AccessToken = "tok-send";
            // A copy of the same invoice under another name, so the two uploads can be told apart
            // in Calls.
            var second = Path.Combine(TestFiles.NewFolder(), "second.xml");
            File.Copy(TestFiles.InvoiceXml, second);
            screens.FileSystem.Files = new[] { TestFiles.InvoiceXml, second };
            page.OnNavigatedTo(new NavigationContext(new Uri("SendInvoiceView", UriKind.Relative)));
            var bar = screens.UserActionsBar();

            // Subscribed before the click so the event can't be published before the test listens.
            var loaded = screens.Next<LoadCompletedEvent>();
            screens.Click(bar.LoadCommand);
            await loaded;
            page.SelectAllCommand.Execute(true);
            var sent = screens.Next<EFacturaExportCompletedEvent>();
            var uploading = new TaskCompletionSource();
            spv.Uploading = uploading.Task;
            screens.Click(bar.EFacturaExportCommand);
            // While the first upload is held open, export can't be started again.
            Assert.False(bar.EFacturaExportCommand.CanExecute(null));
            uploading.SetResult();
            await sent;

            var address = EFactura.EFACTURA_PROD_URL;
            Assert.Equal(new[]
            {
                "upload invoice.xml " + address + "upload?standard=UBL&cif=12345674",
                "status " + address + "stareMesaj?id_incarcare=5001 tok-send",
                "upload second.xml " + address + "upload?standard=UBL&cif=12345674",
                "status " + address + "stareMesaj?id_incarcare=5003 tok-send",
            }, spv.Calls);
            // Each record's request id is the upload index handed back, not the status call's
            // number.
            Assert.Equal(new[] { "5001", "5003" }, page.Records.Select(r => r.Id_Solicitare));
            Assert.All(page.Records, r => Assert.Equal("Incarcare: 0; stare: in prelucrare", r.Detalii));

            // With SPV upload off, export makes no further SPV calls (still 4) and shows one
            // dialog message.
            connection.SPVUpload = false;
            sent = screens.Next<EFacturaExportCompletedEvent>();
            screens.Click(bar.EFacturaExportCommand);
            await sent;
            Assert.Equal(4, spv.Calls.Count);
            Assert.Single(screens.Dialogs.Messages);
        }
    }
}
