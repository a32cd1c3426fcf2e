using eFacturaManager.Core.Services;
using eFacturaManager.Model.Settings;
using eFacturaManager.UI.ViewModels;
using Xunit;

namespace eFacturaManager.Tests
{
    public class SettingsTests
    {
        [Fact]
        public async Task Settings_start_with_a_demo_connection_and_come_back_from_the_file_with_the_tokens_encrypted()
        {
            var folder = new TestAppDataFolder();
            var service = new EFacturaSettingsService(folder);
            Assert.True(await service.Load());
            var settings = service.GetDocument<SettingsDocument>().Settings;
            // A folder with no settings file still loads, with a single Demo connection.
            Assert.Equal("Demo", settings.CurrentConnection.Name);

            var second = new Connection { Name = "Firma" };
            second.EFacturaSettings.SPVAuthSettings.AccessToken = "secret-access-token";
            second.EFacturaSettings.SPVAuthSettings.RefreshToken = "secret-refresh-token";
            second.EFacturaSettings.SupplierSettings.Id = "12345674";
            settings.Connections.Add(second);
            settings.CurrentConnection = second;
            Assert.True(await service.Save());

            // The tokens must not be in the file as plain text.
            var json = File.ReadAllText(Path.Combine(folder.Root, "SettingsDocument.json"));
            Assert.DoesNotContain("secret-access-token", json);
            Assert.DoesNotContain("secret-refresh-token", json);

            var reloaded = new EFacturaSettingsService(folder);
            Assert.True(await reloaded.Load());
            var loaded = reloaded.GetDocument<SettingsDocument>().Settings;
            Assert.Equal(new[] { "Demo", "Firma" }, loaded.Connections.Select(c => c.Name));
            // The current connection comes back as the same instance as the one in the list, not a
            // separate copy.
            Assert.Same(loaded.Connections[1], loaded.CurrentConnection);
            Assert.Equal("secret-access-token", loaded.CurrentConnection.EFacturaSettings.SPVAuthSettings.AccessToken);
            Assert.Equal("secret-refresh-token", loaded.CurrentConnection.EFacturaSettings.SPVAuthSettings.RefreshToken);
            Assert.Equal("12345674", loaded.CurrentConnection.EFacturaSettings.SupplierSettings.Id);
        }

        [Fact]
        public void Pdf_output_folder_is_picked_and_kept_when_the_dialog_is_cancelled()
        {
            var screens = new Screens();
            var page = new MainSettingsViewModel(screens.Settings, screens.FileSystem);
            var picked = screens.FileSystem.Folder = TestFiles.NewFolder();

            screens.Click(page.AddPdfExportLocationCommand);
            Assert.Equal(picked, screens.Connection.MainSettings.PdfOutputFolder);

            // An empty folder is what a cancelled dialog returns; the earlier folder must stay.
            screens.FileSystem.Folder = "";
            screens.Click(page.AddPdfExportLocationCommand);
            Assert.Equal(picked, screens.Connection.MainSettings.PdfOutputFolder);
        }

        [Fact]
        public async Task Exported_tokens_import_unchanged()
        {
            // ExpirationTime is compared exactly, so the round trip must keep the full date and
            // time.
            var tokens = new SPVAuthSettings { AccessToken = "acc", RefreshToken = "ref", ExpirationTime = new DateTime(2027, 3, 1, 10, 0, 0) };
            var file = Path.Combine(TestFiles.NewFolder(), "tokens.json");
            var service = new TokensExportImportService();

            await service.ExportSettingsAsync(tokens, file);
            var imported = await service.ImportSettingsAsync(file);

            // The token must not be written as a plain JSON string.
            Assert.DoesNotContain("\"acc\"", File.ReadAllText(file));
            Assert.Equal(("acc", "ref", tokens.ExpirationTime), (imported.AccessToken, imported.RefreshToken, imported.ExpirationTime));
        }
    }
}
