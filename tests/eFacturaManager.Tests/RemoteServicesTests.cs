using eFacturaManager.Core.Services;
using Newtonsoft.Json.Linq;
using System.Net;
using Xunit;

namespace eFacturaManager.Tests
{
    public class RemoteServicesTests
    {
        /// <summary>
        /// A 403, and a 200 whose data the service does not accept, both count as a refusal.
        /// </summary>
        [Theory]
        [InlineData(HttpStatusCode.Forbidden, "{\"error\":\"no licence\"}")]
        [InlineData(HttpStatusCode.OK, "{\"data\":\"bm90IGEgbGljZW5jZSByZXBseSBmcm9tIHRoZSBzZXJ2ZXI=\"}")]
        public async Task A_refusing_licence_server_leaves_the_program_in_trial(HttpStatusCode status, string reply)
        {
            var handler = new StubHttpHandler(r => StubHttpHandler.Reply(status, reply));
            var service = new LicensingService(TestAppDataFolder.LoadedSettings(), new HttpClient(handler));

            Assert.Null(await service.RefreshData());
            Assert.True(service.IsTrial());
            Assert.Null(service.GetLicensingInfo());
            // Even a check that is refused is sent with api_name=DEMO in the query.
            Assert.Contains("api_name=DEMO", handler.Requests[0].Request.RequestUri.Query);
        }

        [Fact]
        public async Task Update_check_reads_the_version_and_a_failed_check_clears_it()
        {
            // fail switches the same handler between calls. A failed check has to clear the cached
            // info, not just return null.
            var fail = false;
            var service = new UpdateService(new HttpClient(new StubHttpHandler(r => fail
                ? StubHttpHandler.Reply(HttpStatusCode.ServiceUnavailable, "")
                : StubHttpHandler.Reply(HttpStatusCode.OK, "{\"LatestVersion\":\"9.1.0\",\"Message\":\"Versiune noua\",\"Link\":\"https://invoicetool.example/download\"}"))));

            var info = await service.RefreshUpdateInfo();
            Assert.Equal(("9.1.0", "https://invoicetool.example/download"), (info.LatestVersion, info.Link));
            Assert.Same(info, service.GetUpdateInfo());

            fail = true;
            Assert.Null(await service.RefreshUpdateInfo());
            Assert.Null(service.GetUpdateInfo());
        }

        [Fact]
        public async Task Email_address_is_posted_as_json()
        {
            var handler = new StubHttpHandler(r => StubHttpHandler.Reply(HttpStatusCode.OK, "{}"));

            await new EmailPostService(new HttpClient(handler)).PostEmailAsync("ana@firma.ro");

            Assert.Equal(HttpMethod.Post, handler.Requests[0].Request.Method);
            // The body is JSON with the address under email_address.
            Assert.Equal("ana@firma.ro", (string)JObject.Parse(handler.Requests[0].Body)["email_address"]);
        }
    }
}
