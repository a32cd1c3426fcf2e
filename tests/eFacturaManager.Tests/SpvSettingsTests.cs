using eFacturaManager.Abstract.Services;
using eFacturaManager.Core.Services;
using eFacturaManager.Core.Util;
using eFacturaManager.Model.Settings;
using eFacturaManager.UI.ViewModels;
using Xunit;

namespace eFacturaManager.Tests
{
    public class SpvSettingsTests
    {
        /// <summary>
        /// App.config's keys, with the token and revoke addresses on the test's listener.
        /// </summary>
        private class TestSettingsProvider : ISettingsProvider
        {
            public string Url { get; set; }

            /// <summary>
            /// Every other key returns "&lt;key&gt;-value", which is why the token request body
            /// carries "client_secret=SPVClientSecret-value".
            /// </summary>
            public string ReadString(string key) => key switch
            {
                "SPVTokenUrl" => Url + "token",
                "SPVRevokeUrl" => Url + "revoke",
                _ => key + "-value"
            };

            public int ReadInt(string key) => 0;
            public string ReadConnectionString(string key) => "";
        }

        private static (SPVSettingsViewModel ViewModel, Screens Screens, LoopbackServer Server) NewViewModel()
        {
            // A body with code=refused gets a 400 invalid_grant. Any other code gets tokens with
            // expires_in 7776000 s, which is 90 days and is checked as 89–91 days from now.
            var server = new LoopbackServer((request, body) => request.Url.AbsolutePath switch
            {
                "/token" when body.Contains("code=refused") => (400, "{\"error\":\"invalid_grant\"}"),
                "/token" => (200, "{\"access_token\":\"acc-1\",\"refresh_token\":\"ref-1\",\"expires_in\":7776000}"),
                _ => (200, "{}")
            });
            var screens = new Screens();
            var viewModel = new SPVSettingsViewModel(screens.Settings, screens.EFactura, new TokensExportImportService(), screens.FileSystem,
                new ResourceUtil(), new TestSettingsProvider { Url = server.Url }, screens.Dialogs, screens.Events);
            return (viewModel, screens, server);
        }

        private static SPVAuthSettings SavedTokens(Screens screens)
        {
            // A fresh service over the same folder reads what reached the disk, not what is held
            // in memory.
            var saved = new EFacturaSettingsService(screens.Folders);
            saved.Load().GetAwaiter().GetResult();
            return saved.GetDocument<SettingsDocument>().Settings.CurrentConnection.EFacturaSettings.SPVAuthSettings;
        }

        [Fact]
        public async Task A_good_code_stores_and_saves_the_tokens_and_a_refused_one_stores_nothing()
        {
            var (viewModel, screens, server) = NewViewModel();
            // Disposing closes the listener and ends its loop when the test finishes.
            using var _ = server;
            var auth = screens.Connection.EFacturaSettings.SPVAuthSettings;

            auth.AuthorizationCode = "refused";
            await viewModel.GetTokensAsync();
            // A refused code leaves both tokens at their empty start values and shows one message.
            Assert.Equal(("", ""), (auth.AccessToken, auth.RefreshToken));
            Assert.Single(screens.Dialogs.Messages);

            auth.AuthorizationCode = "good";
            await viewModel.GetTokensAsync();
            Assert.Equal(("acc-1", "ref-1"), (auth.AccessToken, auth.RefreshToken));
            Assert.InRange(auth.ExpirationTime, DateTime.Now.AddDays(89), DateTime.Now.AddDays(91));
            Assert.True(viewModel.HasAccessToken);
            Assert.Equal("acc-1", SavedTokens(screens).AccessToken);
            // Requests[1] is the second token request, the good code's; index 0 was the refused
            // one.
            Assert.Contains("client_secret=SPVClientSecret-value", server.Requests[1].Body);
        }

        [Fact]
        public async Task Revoke_clears_the_tokens()
        {
            var (viewModel, screens, server) = NewViewModel();
            using var _ = server;
            var auth = screens.Connection.EFacturaSettings.SPVAuthSettings;
            auth.AccessToken = "acc-0";
            auth.RefreshToken = "ref-0";

            await viewModel.RevokeTokensAsync();

            Assert.Equal(("", ""), (auth.AccessToken, auth.RefreshToken));
            Assert.Equal("", SavedTokens(screens).AccessToken);
            // Revoke makes exactly one request, and it carries the old access token.
            Assert.Contains("access_token=acc-0", server.Requests.Single().Body);
        }

        [Fact]
        public async Task Exported_tokens_come_back_on_import()
        {
            var (viewModel, screens, server) = NewViewModel();
            using var _ = server;
            screens.Connection.EFacturaSettings.SPVAuthSettings.AccessToken = "acc-x";
            screens.Connection.EFacturaSettings.SPVAuthSettings.RefreshToken = "ref-x";
            screens.FileSystem.Files = new[] { Path.Combine(TestFiles.NewFolder(), "tokens.json") };

            await viewModel.ExportTokensAsync();
            // Replaced with empty settings so only the import can bring the tokens back.
            screens.Connection.EFacturaSettings.SPVAuthSettings = new SPVAuthSettings();
            await viewModel.ImportTokensAsync();

            // The access token is checked in memory and the refresh token in the saved file.
            Assert.Equal(("acc-x", "ref-x"), (screens.Connection.EFacturaSettings.SPVAuthSettings.AccessToken, SavedTokens(screens).RefreshToken));
        }

        [Fact]
        public async Task An_invalid_cui_is_not_saved()
        {
            var (viewModel, screens, server) = NewViewModel();
            using var _ = server;

            // This id fails the CUI check: nothing is written and a message is shown.
            screens.Connection.EFacturaSettings.SupplierSettings.Id = "12345675";
            await viewModel.SaveAsync();
            Assert.False(File.Exists(Path.Combine(screens.Folders.Root, "SettingsDocument.json")));
            Assert.Single(screens.Dialogs.Messages);

            // The RO prefix is accepted with an otherwise valid id.
            screens.Connection.EFacturaSettings.SupplierSettings.Id = "RO12345674";
            await viewModel.SaveAsync();
            Assert.True(File.Exists(Path.Combine(screens.Folders.Root, "SettingsDocument.json")));
        }
    }
}
