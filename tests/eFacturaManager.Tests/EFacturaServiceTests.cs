using eFacturaManager.Abstract.Services;
using eFacturaManager.Core.Constants;
using eFacturaManager.Core.Services;
using eFacturaManager.Model.Settings;
using Microsoft.Extensions.Logging.Abstractions;
using System.Net;
using Xunit;

namespace eFacturaManager.Tests
{
    public class EFacturaServiceTests
    {
        /// <summary>
        /// Message2 is issued by another tax id (18547290), so the test can check that CifEmitent
        /// is read from the detalii text and not copied from cif.
        /// </summary>
        private const string Message1 = "{\"data_creare\":\"202611201030\",\"cif\":\"12345674\",\"id_solicitare\":\"5001\",\"detalii\":\"Factura cu id_incarcare=5001 emisa de cif_emitent=12345674 pentru cif_beneficiar=98765438\",\"tip\":\"FACTURA PRIMITA\",\"id\":\"4200001\"}";
        private const string Message2 = "{\"data_creare\":\"202611211100\",\"cif\":\"12345674\",\"id_solicitare\":\"5002\",\"detalii\":\"Factura cu id_incarcare=5002 emisa de cif_emitent=18547290 pentru cif_beneficiar=12345674\",\"tip\":\"FACTURA PRIMITA\",\"id\":\"4200002\"}";

        /// <summary>
        /// Builds one page of the message list, with pages as numar_total_pagini. It is public
        /// because ScreenTests builds its list replies with it.
        /// </summary>
        public static string Page(int pages, params string[] messages) =>
            "{\"mesaje\":[" + string.Join(",", messages) + "],\"numar_total_pagini\":" + pages + ",\"cui\":\"12345674\"}";

        /// <summary>
        /// The handler is returned so a test can count and read the requests. The settings are
        /// returned so a test can change them between calls on the same service.
        /// </summary>
        private static (IEFacturaService Service, StubHttpHandler Handler, EFacturaSettingsService Settings) NewService(Func<HttpRequestMessage, HttpResponseMessage> answer)
        {
            var handler = new StubHttpHandler(answer);
            var settings = TestAppDataFolder.LoadedSettings();
            return (new EFacturaService(NullLogger<IEFacturaService>.Instance, new HttpClient(handler), settings), handler, settings);
        }

        [Fact]
        public async Task Message_list_follows_the_pages_until_a_reply_that_is_not_json()
        {
            // Both pages report 2 pages in total, so the service has to stop after the second
            // request. The test expects exactly two requests and the messages in page order.
            var (service, handler, _) = NewService(r => r.RequestUri.Query.Contains("pagina=1")
                ? StubHttpHandler.Reply(HttpStatusCode.OK, Page(2, Message1))
                : StubHttpHandler.Reply(HttpStatusCode.OK, Page(2, Message2)));

            var messages = await service.GetAllMessagesAsync("12345674", 1, 2, CancellationToken.None);

            Assert.Equal(new[] { "4200001", "4200002" }, messages.Select(m => m.Id));
            Assert.Equal("18547290", messages[1].CifEmitent);
            Assert.Equal(2, handler.Requests.Count);

            // A first reply that is not JSON gives an empty list and no second request.
            var (failing, failingHandler, _) = NewService(r => StubHttpHandler.Reply(HttpStatusCode.OK, "<eroare/>", "text/xml"));
            Assert.Empty(await failing.GetAllMessagesAsync("12345674", 1, 2, CancellationToken.None));
            Assert.Single(failingHandler.Requests);
        }

        [Fact]
        public async Task Test_mode_picks_the_test_address_and_its_absence_production()
        {
            // An empty single page makes each call exactly one request, so Requests[0] and
            // Requests[1] belong to the first and second call.
            var (service, handler, settings) = NewService(r => StubHttpHandler.Reply(HttpStatusCode.OK, Page(1)));

            await service.GetAllMessagesAsync("12345674", 1, 2, CancellationToken.None);
            // The loaded settings start in test mode, as the first request shows. Changing the
            // flag without building a new service has to affect the next call, so the address is
            // picked on each call.
            settings.GetDocument<SettingsDocument>().Settings.CurrentConnection.EFacturaSettings.TestMode = false;
            await service.GetAllMessagesAsync("12345674", 1, 2, CancellationToken.None);

            Assert.StartsWith(EFactura.EFACTURA_TEST_URL + "listaMesajePaginatieFactura?cif=12345674", handler.Requests[0].Request.RequestUri.ToString());
            Assert.StartsWith(EFactura.EFACTURA_PROD_URL, handler.Requests[1].Request.RequestUri.ToString());
        }

        [Fact]
        public async Task Download_keeps_a_zip_and_turns_anything_else_into_an_error_file()
        {
            var folder = TestFiles.NewFolder();
            var (service, handler, _) = NewService(r =>
            {
                // Only id 4200001 gets a zip. Every other id gets a JSON error with status 200, so
                // success has to be judged by the content, not the status code.
                if (r.RequestUri.ToString().EndsWith("descarcare?id=4200001"))
                {
                    return StubHttpHandler.ZipReply("4200001");
                }
                return StubHttpHandler.Reply(HttpStatusCode.OK, "{\"eroare\":\"Nu exista factura\"}");
            });

            Assert.True(await service.DownloadEInvoice(4200001, folder, CancellationToken.None));
            Assert.True(File.Exists(Path.Combine(folder, "4200001.zip")));

            // A failed download leaves no .zip behind and writes the reply text to "<id>.err.txt".
            Assert.False(await service.DownloadEInvoice(4200009, folder, CancellationToken.None));
            Assert.False(File.Exists(Path.Combine(folder, "4200009.zip")));
            Assert.Contains("Nu exista factura", File.ReadAllText(Path.Combine(folder, "4200009.err.txt")));
        }

        [Fact]
        public async Task Upload_reads_the_index_the_status_and_the_error()
        {
            // The errorMessage is escaped twice: XML parsing turns &amp;quot; into &quot;, and the
            // service has to decode that once more into a plain quote, as the assertion on the
            // error text expects.
            var (service, handler, _) = NewService(r => StubHttpHandler.Reply(HttpStatusCode.OK,
                "<header xmlns=\"mfp:anaf:dgti:spv:respUploadFisier:v1\" dateResponse=\"202611201030\" ExecutionStatus=\"1\" index_incarcare=\"5001\">" +
                "<Errors errorMessage=\"Fisierul nu este valid &amp;quot;BR-RO-010&amp;quot;\"/></header>", "application/xml"));

            var reply = await service.UploadInvoiceAsync(TestFiles.InvoiceXml, EFactura.EFACTURA_TEST_URL + EFactura.UPLOAD + "12345674", CancellationToken.None);

            Assert.Equal(5001, reply.IndexIncarcare);
            Assert.Equal("1", reply.ExecutionStatus);
            Assert.Equal("Fisierul nu este valid \"BR-RO-010\"", reply.ErrorMessage);
            // The request body has to carry the invoice file itself, since the invoice number from
            // the fixture must appear in it.
            Assert.Contains("FCT-2026-0042", handler.Requests[0].Body);
        }

        [Fact]
        public async Task Status_is_read_with_the_access_token()
        {
            // The injected client throws on any request. These assertions can pass only if the
            // call reaches this loopback server by some other client.
            using var server = new LoopbackServer((request, body) => (200,
                "<header xmlns=\"mfp:anaf:dgti:efactura:stareMesajFactura:v1\" stare=\"ok\" id_descarcare=\"4200001\"/>"));
            var (service, _, _) = NewService(r => throw new InvalidOperationException());

            var status = await service.VerifyStatus(5001, "tok-1", server.Url + EFactura.STARE, CancellationToken.None);

            Assert.Equal("ok", status.Status);
            Assert.Equal(4200001, status.DownloadId);
            Assert.Equal("Bearer tok-1", server.Requests[0].Request.Headers["Authorization"]);
            Assert.Equal("5001", server.Requests[0].Request.QueryString["id_incarcare"]);
        }

        [Fact]
        public async Task Tokens_come_from_a_200_reply_and_are_empty_otherwise()
        {
            // Any token request whose body carries code=refused gets a 401. Every other request
            // gets a 200 whose access token starts with "acc-".
            using var server = new LoopbackServer((request, body) => body.Contains("code=refused")
                ? (401, "{\"error\":\"invalid_grant\"}")
                : (200, "{\"access_token\":\"acc-" + body.Length + "\",\"refresh_token\":\"ref\",\"expires_in\":3600}"));
            var (service, _, _) = NewService(r => throw new InvalidOperationException());

            var got = await service.GetAuthenticationToken("id", "secret", "good", "https://localhost/cb", server.Url, CancellationToken.None);
            var refreshed = await service.RefreshAuthenticationToken("id", "secret", "ref", "https://localhost/cb", server.Url, CancellationToken.None);
            var refused = await service.GetAuthenticationToken("id", "secret", "refused", "https://localhost/cb", server.Url, CancellationToken.None);

            Assert.StartsWith("acc-", got.access_token);
            Assert.Equal(("ref", 3600), (got.refresh_token, got.expires_in));
            Assert.Equal(("ref", 3600), (refreshed.refresh_token, refreshed.expires_in));
            // A non-200 reply gives empty strings and zero, not an exception.
            Assert.Equal(("", "", 0), refused);
            // Requests[0] is the first GetAuthenticationToken call and Requests[1] is the refresh,
            // so each one is checked for its own grant_type.
            Assert.Contains("grant_type=authorization_code", server.Requests[0].Body);
            Assert.Contains("grant_type=refresh_token", server.Requests[1].Body);
        }
    }
}
