using eFacturaManager.Model;
using eFacturaManager.UI.Events;
using Prism.Regions;
using System.IO.Compression;
using System.Net;
using Xunit;

namespace eFacturaManager.Tests
{
    public class ScreenTests
    {
        private static readonly NavigationContext ToPage = new(new Uri("Page", UriKind.Relative));

        [Fact]
        public async Task Menu_moves_between_pages_but_not_while_a_load_runs_the_toolbar_rests_on_settings_and_a_connection_change_empties_the_pages()
        {
            var screens = new Screens();
            var menu = screens.MainMenu();
            var bar = screens.UserActionsBar();
            var page = screens.LocalInvoice();

            // ExtraItems[0] opens the settings page. Choosing it deselects every main item and
            // disables all three toolbar commands.
            menu.MenuChangedCommand.Execute(menu.ExtraItems[0]);
            Assert.Equal(new[] { "ContentRegion/SettingsView" }, screens.Regions.Requests);
            Assert.True(menu.ExtraItems[0].IsSelected);
            Assert.DoesNotContain(menu.Items, i => i.IsSelected);
            Assert.False(bar.LoadCommand.CanExecute(null) || bar.ExportCommand.CanExecute(null) || bar.EFacturaExportCommand.CanExecute(null));

            menu.MenuChangedCommand.Execute(menu.Items[0]);
            Assert.True(bar.LoadCommand.CanExecute(null));
            // Until LoadCompletedEvent is published the menu stays busy. The change to Items[1] is
            // dropped: there is no third navigation request and no selection.
            screens.Click(bar.LoadCommand);
            menu.MenuChangedCommand.Execute(menu.Items[1]);
            Assert.Equal(2, screens.Regions.Requests.Count);
            Assert.False(menu.Items[1].IsSelected);

            screens.Events.GetEvent<LoadCompletedEvent>().Publish();
            Assert.False(menu.IsBusy);
            page.Records.Add(new ApiInvoiceRecord());
            // A connection change with true empties the page's records and navigates back to
            // LocalInvoiceView.
            screens.Events.GetEvent<ConnectionChangeEvent>().Publish(true);
            Assert.Empty(page.Records);
            Assert.Equal("ContentRegion/LocalInvoiceView", screens.Regions.Requests.Last());
        }
    

        [Fact]
        public async Task Dropped_xml_and_zip_become_records_with_pdfs_and_a_file_that_is_no_invoice_says_why()
        {
            var screens = new Screens();
            var page = screens.LocalInvoice();
            var folder = TestFiles.NewFolder();
            var note = Path.Combine(folder, "note.xml");
            File.WriteAllText(note, "<note>nu e factura</note>");
            var signatureOnly = Path.Combine(folder, "semnatura.zip");
            using (var archive = ZipFile.Open(signatureOnly, ZipArchiveMode.Create)) archive.CreateEntry("semnatura_1.xml");
            // Keep Next ahead of the action that raises the event. Asked for afterwards, a
            // completion raised during the action would be missed.
            var loaded = screens.Next<LoadCompletedEvent>();

            // readme.txt makes no record, so four records come out in drop order: the xml, the
            // zip, the note and the signature-only zip.
            page.FileDropCommand.Execute(new[] { TestFiles.InvoiceXml, TestFiles.InvoiceZip(folder), note, signatureOnly, Path.Combine(folder, "readme.txt") });
            await loaded;

            Assert.Equal(4, page.Records.Count);
            foreach (var record in page.Records.Take(2))
            {
                Assert.Equal(("FCT-2026-0042", "Furnizorul Test SRL", "RO12345674"), (record.InvoiceNumber, record.Emitent, record.CifEmitent));
                Assert.Equal(("Clientul Test SA", "98765438", 357m), (record.Beneficiar, record.CifBeneficiar, record.InvoiceTotal));
                Assert.True(File.Exists(record.PdfFileName));
                // PDFs are written under the program's PDF folder, not next to the dropped files.
                Assert.StartsWith(screens.Folders.GetPdfFilesFolderPath(), record.PdfFileName);
            }
            Assert.Null(page.Records[2].PdfFileName);
            Assert.Contains("does not contain a valid invoice", page.Records[2].Detalii);
            Assert.Null(page.Records[3].PdfFileName);
            Assert.Contains("No suitable XML file found in the ZIP archive", page.Records[3].Detalii);
        }

        [Fact]
        public async Task Export_copies_the_selected_pdfs_of_the_page_on_screen_and_send_there_releases_the_toolbar()
        {
            var screens = new Screens();
            var page = screens.LocalInvoice();
            var source = TestFiles.NewFolder();
            File.WriteAllText(Path.Combine(source, "a.pdf"), "a");
            File.WriteAllText(Path.Combine(source, "b.pdf"), "b");
            // Only a.pdf is selected, so only a.pdf may land in the target folder.
            page.Records.Add(new ApiInvoiceRecord { PdfFileName = Path.Combine(source, "a.pdf"), IsSelected = true });
            page.Records.Add(new ApiInvoiceRecord { PdfFileName = Path.Combine(source, "b.pdf") });
            screens.FileSystem.Folder = TestFiles.NewFolder();
            // OnNavigatedTo makes this the page on screen; export acts only on that page.
            page.OnNavigatedTo(ToPage);
            var exported = screens.Next<ExportCompletedEvent>();

            var bar = screens.UserActionsBar();
            screens.Click(bar.ExportCommand);
            await exported;

            Assert.Equal(new[] { "a.pdf" }, Directory.GetFiles(screens.FileSystem.Folder).Select(Path.GetFileName));
            // EFactura export on the local page must not leave the toolbar busy.
            screens.Click(bar.EFacturaExportCommand);
            Assert.False(bar.IsBusy);
            Assert.True(bar.LoadCommand.CanExecute(null));
        }

        [Fact]
        public async Task Spv_invoices_are_blocked_in_trial_and_listed_downloaded_and_converted_with_the_connections_token()
        {
            var listBroken = true;
            // The list first answers with broken JSON. Download id 4200001 gets a JSON error and
            // every other id a zip named after the id in the query.
            var screens = new Screens(r =>
            {
                var url = r.RequestUri.ToString();
                if (url.Contains("listaMesajePaginatieFactura"))
                {
                    return listBroken ? StubHttpHandler.Reply(HttpStatusCode.OK, "{") : StubHttpHandler.Reply(HttpStatusCode.OK, EFacturaServiceTests.Page(1,
                        "{\"data_creare\":\"202611201030\",\"cif\":\"12345674\",\"id_solicitare\":\"5001\",\"detalii\":\"cif_emitent=12345674 cif_beneficiar=98765438\",\"tip\":\"FACTURA PRIMITA\",\"id\":\"4200001\"}",
                        "{\"data_creare\":\"202611211100\",\"cif\":\"12345674\",\"id_solicitare\":\"5002\",\"detalii\":\"cif_emitent=12345674 cif_beneficiar=98765438\",\"tip\":\"FACTURA PRIMITA\",\"id\":\"4200002\"}"));
                }
                return url.EndsWith("4200001")
                    ? StubHttpHandler.Reply(HttpStatusCode.OK, "{\"eroare\":\"Nu exista factura\"}")
                    : StubHttpHandler.ZipReply(url.Split('=').Last());
            });
            var page = screens.Invoice();
            page.OnNavigatedTo(ToPage);
            var bar = screens.UserActionsBar();

            // These checks come in order: no access token, then no supplier id, then trial, each
            // ending with LoadCompletedEvent.
            var refused = screens.Next<LoadCompletedEvent>();
            screens.Click(bar.LoadCommand);
            await refused;
            Assert.Contains("Nu sunteți conectat la SPV", screens.Dialogs.Messages.Single());

            screens.Connection.EFacturaSettings.SPVAuthSettings.AccessToken = "tok-spv";
            var noCui = screens.Next<LoadCompletedEvent>();
            screens.Click(bar.LoadCommand);
            await noCui;
            Assert.Contains("codul unic de înregistrare", screens.Dialogs.Messages.Last());

            screens.Connection.EFacturaSettings.SupplierSettings.Id = "12345674";
            var blocked = screens.Next<LoadCompletedEvent>();
            screens.Click(bar.LoadCommand);
            await blocked;
            Assert.True(page.BlockSPV);
            // In trial the toolbar load sends no request at all.
            Assert.Empty(screens.Http.Requests);

            var failed = screens.Next<LoadCompletedEvent>();
            // LoadAsync is called directly, so the trial block on the toolbar path does not stop
            // it. The broken list leaves no records.
            await page.LoadAsync(DateTime.Now.AddDays(-10), DateTime.Now);
            await failed;
            Assert.Empty(page.Records);

            listBroken = false;
            var loaded = screens.Next<LoadCompletedEvent>();
            await page.LoadAsync(DateTime.Now.AddDays(-10), DateTime.Now);
            await loaded;

            Assert.Equal(new[] { "4200001", "4200002" }, page.Records.Select(r => r.Id));
            // 4200001's download failed, so its record keeps no invoice number and no PDF; 4200002
            // was converted.
            Assert.Equal((null, null), (page.Records[0].InvoiceNumber, page.Records[0].PdfFileName));
            Assert.Equal(("FCT-2026-0042", "Furnizorul Test SRL"), (page.Records[1].InvoiceNumber, page.Records[1].Emitent));
            Assert.True(File.Exists(page.Records[1].PdfFileName));
            Assert.All(screens.Http.Requests, r => Assert.Equal("Bearer tok-spv", r.Request.Headers.Authorization.ToString()));
            // Four requests: the broken list, the good list and two downloads.
            Assert.Equal(4, screens.Http.Requests.Count);
        }

        [Fact]
        public async Task Trial_overlay_takes_a_valid_email_address_only()
        {
            var screens = new Screens(r => StubHttpHandler.Reply(HttpStatusCode.OK, "{}"));
            var page = screens.Invoice();
            // In trial the overlay shows and SPV is blocked from the start.
            Assert.True(page.ShowDraleRelProUpgradeOverlay && page.BlockSPV);

            // An address without a domain sets ErrorMessage and sends nothing.
            page.EmailAddress = "ana@";
            page.SendEmailAddressCommand.Execute(null);
            Assert.False(string.IsNullOrEmpty(page.ErrorMessage));
            Assert.Empty(screens.Http.Requests);

            page.EmailAddress = "ana@firma.ro";
            page.SendEmailAddressCommand.Execute(null);
            // Sending finishes in the background. The loop waits up to 100 × 50 ms = 5 s for the
            // overlay to close.
            for (var i = 0; i < 100 && page.ShowDraleRelProUpgradeOverlay; i++) await Task.Delay(50);
            Assert.Contains("ana@firma.ro", screens.Http.Requests.Single().Body);
            Assert.False(page.ShowDraleRelProUpgradeOverlay);
            // Success sets ErrorMessage to an empty string, not null.
            Assert.Equal("", page.ErrorMessage);
        }

        [Fact]
        public async Task Update_banner_shows_a_newer_version_and_nothing_after_a_failed_check()
        {
            var reply = "{\"LatestVersion\":\"99.0.0\",\"Message\":\"Versiune noua\",\"Link\":\"https://invoicetool.example/download\"}";
            // A null reply makes the handler throw HttpRequestException, as when offline. 99.0.0
            // is used as the newer version.
            var screens = new Screens(r => reply == null ? throw new HttpRequestException("offline") : StubHttpHandler.Reply(HttpStatusCode.OK, reply));
            var banner = new UI.ViewModels.UpdateAvailableViewModel(screens.Updates, screens.Events);

            // The banner reads the update service only when UpdateRefreshEvent is published, so
            // each refresh is followed by a publish.
            await screens.Updates.RefreshUpdateInfo();
            screens.Events.GetEvent<UpdateRefreshEvent>().Publish();
            Assert.True(banner.UpdateAvailable);

            reply = null;
            // A failed check clears the stored info, so the banner has to hide.
            await screens.Updates.RefreshUpdateInfo();
            screens.Events.GetEvent<UpdateRefreshEvent>().Publish();
            Assert.False(banner.UpdateAvailable);
        }

        [Fact]
        public async Task Only_the_page_on_screen_answers_load()
        {
            var screens = new Screens();
            var local = screens.LocalInvoice();
            var spv = screens.Invoice();
            // The SPV page is navigated to and away again. Only the local page, now on screen, may
            // handle load: one file dialog and no messages.
            spv.OnNavigatedTo(ToPage);
            spv.OnNavigatedFrom(ToPage);
            local.OnNavigatedTo(ToPage);
            var loaded = screens.Next<LoadCompletedEvent>();

            screens.Click(screens.UserActionsBar().LoadCommand);
            await loaded;

            Assert.Equal(1, screens.FileSystem.MultiFileDialogs);
            Assert.Empty(screens.Dialogs.Messages);
        }
    }
}
