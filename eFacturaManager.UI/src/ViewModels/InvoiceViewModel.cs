/*
 * A view model that lists e-invoice messages for the supplier of the current connection over a
 * date range, and keeps a downloaded archive, an extracted XML file and a generated PDF for each
 * message. OnLoad clamps the range, checks that an SPV access token and a supplier id are set and
 * that the trial block is off, and then calls LoadAsync. LoadAsync fills Records one message at a
 * time and reports progress as it goes. Connection and menu events clear the list, and license
 * events switch the upgrade overlay and the SPV block together. Each load, export or blocked load
 * ends by publishing its completion event.
 */
using AutoMapper;
using eFacturaManager.Abstract.Repositories;
using eFacturaManager.Abstract.Services;
using eFacturaManager.Abstract.ViewModel;
using eFacturaManager.Common.Utilities;
using eFacturaManager.Core.Utilities;
using eFacturaManager.Model;
using eFacturaManager.Model.DTOs;
using eFacturaManager.Model.Reporting;
using eFacturaManager.Model.Settings;
using eFacturaManager.UI.Events;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using MigraDocCore.DocumentObjectModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace eFacturaManager.UI.ViewModels
{
    public class InvoiceViewModel : RecordsViewModelBase, IRecordNavigationViewModel<ApiInvoiceRecord>
    {
        private ApiInvoiceRecord selectedFactura;
        private string emailAddress;
        private string errorMessage;
        private bool showDraleRelProUpgradeOverlay;
        /// <summary>
        /// Set together with showDraleRelProUpgradeOverlay from the trial flag, but posting an
        /// email address hides only the overlay; this block stays on and keeps OnLoad from
        /// requesting anything.
        /// </summary>
        private bool blockSPV;
        private readonly IPersistedDocumentService<SettingsDocument> documentService;
        private readonly IEFacturaService eFacturaService;
        private readonly IApiInvoiceRecordRepository apiInvoiceRecordRepository;
        private readonly IMapper mapper;
        private readonly ILogger logger;
        private readonly ITaxPayerRepository taxPayerRepository;
        private readonly IAppDataFolderService appDataFolderService;
        private readonly IFileExtractionService fileExtractionService;
        private readonly IInvoiceProcessingService invoiceProcessingService;
        private readonly IFileSystemService fileSystemService;
        private readonly IEmailPostService emailPostService;
        private readonly IDialogService dialogService;
        private readonly ILicensingService licensingService;

        /// <summary>
        /// Filled by LoadAsync and emptied by OnReloadSettings; OnSelectAll, OnExport and
        /// UpdateNames all walk this same collection.
        /// </summary>
        public ObservableCollection<ApiInvoiceRecord> Records { get; }

        public ApiInvoiceRecord SelectedFactura
        {
            get { return selectedFactura; }
            // The detail view is opened only when the value really changes and is not null, so
            // OnReloadSettings can clear the selection without publishing anything.
            set { if (SetProperty(ref selectedFactura, value))
                    if (selectedFactura != null)
                    { 
                        // The detail view receives the record's ApiInvoiceRecordId as a string,
                        // not the record object.
                        eventAggregator.GetEvent<OpenDetailViewEvent>().Publish(selectedFactura.ApiInvoiceRecordId.ToString());
                    }
            }
        }

        public string EmailAddress
        {
            get { return emailAddress; }
            set { SetProperty(ref emailAddress, value); }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set { SetProperty(ref errorMessage, value); }
        }

        public bool ShowDraleRelProUpgradeOverlay
        {
            get { return showDraleRelProUpgradeOverlay; }
            set { SetProperty(ref showDraleRelProUpgradeOverlay, value); }
        }

        public bool BlockSPV
        {
            get { return blockSPV; }
            set { SetProperty(ref blockSPV, value); }
        }

        public ICommand ViewInvoiceCommand { get; }
        public ICommand OpenFolderCommand { get; }
        public ICommand SendEmailAddressCommand { get; }

        public InvoiceViewModel(IPersistedDocumentService<SettingsDocument> documentService, IEFacturaService eFacturaService, IEventAggregator eventAggregator, IApiInvoiceRecordRepository apiInvoiceRecordRepository, IMapper mapper, ILogger<InvoiceViewModel> logger, ITaxPayerRepository taxPayerRepository, IAppDataFolderService appDataFolderService, IFileExtractionService fileExtractionService, IInvoiceProcessingService invoiceProcessingService, IFileSystemService fileSystemService, IEmailPostService emailPostService, IDialogService dialogService, ILicensingService licensingService, HttpClient httpClient) : base(eventAggregator, httpClient, documentService)
        {
            this.documentService = documentService;
            this.eFacturaService = eFacturaService;
            this.apiInvoiceRecordRepository = apiInvoiceRecordRepository;
            this.mapper = mapper;
            this.logger = logger;
            this.taxPayerRepository = taxPayerRepository;
            this.appDataFolderService = appDataFolderService;
            this.fileExtractionService = fileExtractionService;
            this.invoiceProcessingService = invoiceProcessingService;
            this.fileSystemService = fileSystemService;
            this.emailPostService = emailPostService;
            this.dialogService = dialogService;
            this.licensingService = licensingService;

            // Both events are routed to OnReloadSettings, which takes a bool payload, so any
            // connection change or menu switch empties the list and the selection.
            this.eventAggregator.GetEvent<ConnectionChangeEvent>().Subscribe(OnReloadSettings);

            this.eventAggregator.GetEvent<SwitchMenuEvent>().Subscribe(OnReloadSettings);

            this.eventAggregator.GetEvent<LicenseRefreshEvent>().Subscribe(OnLicenseRefresh);

            ViewInvoiceCommand = new DelegateCommand<string>(OnViewInvoice, CanExecuteViewInvoice);
            OpenFolderCommand = new DelegateCommand<string>(OnOpenFolder, CanOpenFolderInvoice);
            // ObservesProperty makes Prism query CanSendEmailAddress again each time EmailAddress
            // changes.
            SendEmailAddressCommand = new DelegateCommand(OnSendEmailAddress, CanSendEmailAddress).ObservesProperty(() => this.EmailAddress);

            Records = new ObservableCollection<ApiInvoiceRecord>();
            // The current trial state is applied at construction, so the overlay and the block are
            // right before any LicenseRefreshEvent arrives.
            OnLicenseRefresh(licensingService.IsTrial());
            
        }

        private void OnLicenseRefresh(bool isTrial)
        {
            this.ShowDraleRelProUpgradeOverlay = isTrial;
            this.BlockSPV = isTrial;
        }

        private async void OnSendEmailAddress()
        {
            // A null or invalid address sets only the error text; nothing is posted and the
            // overlay stays.
            if (EmailAddress is not null && EmailValidator.IsValidEmail(EmailAddress))
            {
                this.ErrorMessage = "";
                // The overlay is hidden and the thank-you dialog is shown only after the post has
                // completed.
                await emailPostService.PostEmailAsync(this.EmailAddress!);
                this.ShowDraleRelProUpgradeOverlay = false;
                var parameters = new DialogParameters
                {
                    { "message", "Vei fi contactat în cel mai scurt timp! Mulțumim pentru interesul acordat!" }
                };

                dialogService.Show("MessageDialogView", parameters, (r) =>
                {
                    Debug.WriteLine("--> DONE");

                });
            }
            else
            {
                this.ErrorMessage = "Tastează o adresă validă!";
            }
           
        }

        private bool CanSendEmailAddress()
        {
            return true;
        }

        private void OnOpenFolder(string obj)
        {
            // The folder that holds the file is opened through the shell, so "C:\out\4012.zip"
            // opens "C:\out"; a root path has no directory name, and the pattern match then fails.
            if (obj is not null &&
                Path.GetDirectoryName(obj) is string directoryPath &&
                Path.Exists(Path.GetDirectoryName(obj)))
            {
                try
                {
                    var psi = new ProcessStartInfo(Path.GetDirectoryName(obj)!) { UseShellExecute = true };
                    Process.Start(psi);
                }
                catch
                {
                }
            }
        }

        private bool CanOpenFolderInvoice(string arg)
        {
            // This is the same test as in OnOpenFolder, so the button is disabled whenever the
            // containing folder does not exist.
            if (arg is not null &&
                Path.GetDirectoryName(arg) is string directoryPath &&
                Path.Exists(Path.GetDirectoryName(arg)))
            {
                return true;
            }

            return false;
        }

        private bool CanExecuteViewInvoice(string arg)
        {
            // Only emptiness is checked here, so a path to a missing file keeps the command
            // enabled; OnViewInvoice then does nothing.
            return !string.IsNullOrEmpty(arg);
        }

        private void OnViewInvoice(string obj)
        {
            if (obj != null && obj != "")
            {
                try
                {
                    // The file is opened with its associated application through the shell, and
                    // only if it exists at the moment of the click.
                    if (File.Exists(obj))
                    {
                        var psi = new ProcessStartInfo(obj) { UseShellExecute = true };
                        Process.Start(psi);
                    }
                }
                catch
                {
                }
            }
        }

        private void OnReloadSettings(bool isConnected)
        {
            // The bool payload is not used; every event that reaches this handler clears the list
            // the same way.
            Records.Clear();
            SelectedFactura = null;
        }

        private async Task DownloadAndUpdateInvoiceRecord(ApiInvoiceRecord record, string path)
        {
            // The download's result is not checked here: the zip path is built, hashed with
            // SHA-256 and marked downloaded as if the archive exists. FilePath and FileName end up
            // holding the same full path.
            await eFacturaService.DownloadEInvoice(long.Parse(record.Id), path, loadCancellationSource.Token);
            record.FilePath = Path.Combine(path, record.Id + ".zip");
            record.FileName = record.FilePath;
            var fileInfo = new FileInfo(record.FilePath);
            record.FileHash = fileInfo.ComputeSha256Hash();
            record.IsDownloaded = true;
        }

        public async Task LoadAsync(DateTime startDate, DateTime endDate)
        {
            // A source that is already cancelled means a stop is pending, so no new load starts. A
            // source that exists but is not cancelled is reused, so an overlapping call shares its
            // token.
            if (loadCancellationSource?.IsCancellationRequested ?? false)
            {
                return;
            }

            if (loadCancellationSource is null) loadCancellationSource = new CancellationTokenSource();

            // A failed fetch, download or extraction ends the load; the completion event and the
            // cleared source below still follow.
            try
            {
                var cui = documentService.GetDocument<SettingsDocument>().Settings.CurrentConnection.EFacturaSettings.SupplierSettings.Id;

                // The range is sent as Unix milliseconds for the supplier id read from the current
                // connection's settings.
                var items = await eFacturaService.GetAllMessagesAsync(
                    cui,
                    startDate.ConvertToUnixTimeMilliseconds(),
                    endDate.ConvertToUnixTimeMilliseconds(),
                    loadCancellationSource.Token);

                // currentEntity is post-incremented, so three messages report progress as (0,3),
                // (1,3) and (2,3).
                int currentEntity = 0;

                int entitiesCount = items.Count();

                // The list is cleared only after the fetch has succeeded, so a failed fetch leaves
                // the previous records on screen.
                Records.Clear();
                string path = documentService.GetDocument<SettingsDocument>().Settings.CurrentConnection.MainSettings.OutputFolder;
                string pdfPath = documentService.GetDocument<SettingsDocument>().Settings.CurrentConnection.MainSettings.PdfOutputFolder;

                foreach (var item in items)
                {
                    // Cancellation is checked only between messages. Records already added stay in
                    // the list, and the finally block still runs.
                    if (loadCancellationSource.IsCancellationRequested)
                    {
                        break;
                    }

                    // record.Id must parse as a long. A non-numeric id throws, and the outer catch
                    // then ends the whole load.
                    var record = mapper.Map<ApiInvoiceRecord>(item);
                    bool downloaded = await eFacturaService.DownloadEInvoice(long.Parse(record.Id), path, loadCancellationSource.Token);
                    // The archive name is derived from the id, so id "4012" gives
                    // "<OutputFolder>\4012.zip", whether or not the download succeeded.
                    record.FileName = Path.Combine(path, record.Id + ".zip");
                    logger.LogInformation("Path: " + record.FileName);
                    // A failed download leaves no archive: the record then has no XML.
                    record.XmlFileName = downloaded ? await fileExtractionService.ExtractXmlFileToFolderAsync(record.FileName, appDataFolderService.GetXmlFilesFolderPath(), "semnatura") : null;
                    logger.LogInformation("XML Path: " + record.XmlFileName);
                    if (!string.IsNullOrEmpty(record.XmlFileName))
                    {
                        try
                        {
                            // Errors in processing or PDF creation are handled per record below:
                            // they go into Detalii, and the loop moves on to the next message.
                            ReportData reportData = await invoiceProcessingService.ProcessInvoiceAsync(record.XmlFileName);

                            // The PDF takes the XML file's name with its extension changed, so
                            // "abc.xml" becomes "<PdfOutputFolder>\abc.pdf".
                            string output = Path.Combine(pdfPath, Path.ChangeExtension(Path.GetFileName(record.XmlFileName), ".pdf"));

                            // PdfFileName is set only when creation reports success; otherwise it
                            // keeps whatever the mapper gave it.
                            if (await invoiceProcessingService.CreatePdfFromXmlAsync(record.XmlFileName, output))
                            {
                                record.PdfFileName = output;
                            }

                            // The parties, date, number and total read from the XML replace the
                            // mapped values. The PDF step runs first, so an error here leaves
                            // PdfFileName already set.
                            record.Beneficiar = reportData.Customer.Name;
                            record.CifBeneficiar = reportData.Customer.CUI;
                            record.Emitent = reportData.Supplier.Name;
                            record.CifEmitent = reportData.Supplier.CUI;
                            record.DataCreareDateTime = reportData.InvoiceDate;
                            record.InvoiceNumber = reportData.InvoiceNumber;
                            record.InvoiceTotal = reportData.TaxInclusiveAmount;
                        
                        }
                        catch (FileNotFoundException ex)
                        {
                            logger.LogInformation("File not found: " + ex.Message);
                            record.Detalii = "File not found: " + ex.Message;
                        }
                        catch (InvalidOperationException ex)
                        {
                            logger.LogInformation("Invalid operation: " + ex.Message);
                            record.Detalii = "Invalid operation: " + ex.Message;
                        }
                        catch (Exception ex)
                        {
                            logger.LogInformation("An unexpected error occurred: " + ex.Message);
                            record.Detalii = "An unexpected error occurred: " + ex.Message;
                        }
                  
                    }

                    // Every message that is reached gets a record, including one whose download or
                    // extraction failed, which then carries only its mapped fields.
                    Records.Add(record);
                    ReportProgress(currentEntity++, entitiesCount);
                }
            }
            catch (Exception ex)
            {
                // Errors raised by a cancelled token land here too, so the load ends and is
                // logged.
                logger.LogError("Error loading invoices: " + ex.Message);
            }
            finally
            {
                eventAggregator.GetEvent<LoadCompletedEvent>().Publish();
                // The source is disposed and set to null so that the guard at the start lets the
                // next load create a fresh one.
                loadCancellationSource.Dispose();
                loadCancellationSource = null;
            }
        }

        private async Task UpdateNames()
        {
            // The whole lookup runs on a thread-pool thread, and the Records items are updated
            // from there.
            await Task.Run(async () =>
            {
                List<TaxPayerDTO> taxPayerIds = new List<TaxPayerDTO>();
                HashSet<string> uniqueCuis = new HashSet<string>();

                foreach (var item in Records)
                {
                    // The HashSet removes repeated CUIs across both parties. Two records with the
                    // same issuer CUI "123" produce a single DTO, and a null CUI is added at most
                    // once.
                    if (uniqueCuis.Add(item.CifBeneficiar))
                    {
                        taxPayerIds.Add(new TaxPayerDTO()
                        {
                            cui = item.CifBeneficiar,
                            data = DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                        });
                    }

                    if (uniqueCuis.Add(item.CifEmitent))
                    {
                        taxPayerIds.Add(new TaxPayerDTO()
                        {
                            cui = item.CifEmitent,
                            data = DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                        });
                    }
                }

                // All unique CUIs go out in one request, not one request per record.
                var response = await taxPayerRepository.GetTaxPayersAsync(taxPayerIds, CancellationToken.None);

                foreach (var item in Records)
                {
                    // Matching compares the response's cui as a string with the record's CIF text.
                    // A record with no match keeps the name it already had.
                    var beneficiar = response.FirstOrDefault(tp => tp.date_generale.cui.ToString() == item.CifBeneficiar);
                    if (beneficiar != null)
                    {
                        item.Beneficiar = beneficiar.date_generale.denumire.ToString();
                    }

                    var emitent = response.FirstOrDefault(tp => tp.date_generale.cui.ToString() == item.CifEmitent);
                    if (emitent != null)
                    {
                        item.Emitent = emitent.date_generale.denumire.ToString();
                    }
                }
            });
        }

        protected override async void OnLoad()
        {
            // A null end date becomes now. A null start date fails both comparisons below
            // unchanged and falls back to 30 days back in LoadAsync.
            EndDate = EndDate ?? DateTime.Now;

            if (StartDate > EndDate)
            {
                // An inverted range is reset to a single day ending at EndDate.
                StartDate = EndDate?.AddDays(-1);
            }

            if (EndDate < DateTime.Now.AddDays(-60))
            {
                // An end older than 60 days is moved to 59 days ago plus one hour, before the
                // end-of-day step below.
                EndDate = DateTime.Now.AddDays(-59).AddHours(1);
            }

            // The end is extended to the last second of its day. With a clock at 10:00 and today's
            // date as the end, this gives 23:59:59, which the next check pulls back to now minus
            // five seconds.
            EndDate = EndDate?.Date.AddDays(1).AddSeconds(-1);

            if (EndDate > DateTime.Now)
            {
                EndDate = DateTime.Now.AddSeconds(-5);
            }

            if (StartDate < DateTime.Now.AddDays(-60))
            {
                // The start is kept just inside a 60-day window, at 60 days ago plus one hour.
                StartDate = DateTime.Now.AddDays(-60).AddHours(1);
            }

            // Settings and CurrentConnection may be null here; EFacturaSettings and the parts
            // after it are read without a null check.
            string spv = documentService.GetDocument<SettingsDocument>().Settings?.CurrentConnection?.EFacturaSettings.SPVAuthSettings.AccessToken;
            string cui = documentService.GetDocument<SettingsDocument>().Settings?.CurrentConnection?.EFacturaSettings.SupplierSettings.Id;

            if (string.IsNullOrEmpty(spv))
            {
                var parameters = new DialogParameters
                {
                    { "message", "Nu sunteți conectat la SPV!\r\nVă rugăm să vă conectați în secțiunea Setări > Setări SPV și să încercați din nou." }
                };

                // The dialog is not modal. LoadCompletedEvent is published only when it closes, so
                // the toolbar stays busy until the user closes the message.
                dialogService.Show("MessageDialogView", parameters, (r) =>
                {
                    eventAggregator.GetEvent<LoadCompletedEvent>().Publish();
                });
                return;
            }

            if (string.IsNullOrEmpty(cui))
            {
                var parameters = new DialogParameters
                {
                    { "message", "Nu ați setat codul unic de înregistrare fiscală!\r\nVă rugăm să setați codul unic de înregistrare în secțiunea Setări > Setări SPV și să încercați din nou." }
                };

                dialogService.Show("MessageDialogView", parameters, (r) =>
                {
                    eventAggregator.GetEvent<LoadCompletedEvent>().Publish();
                });
                return;
            }

            // In trial the page is blocked, also for the toolbar outside it: nothing is requested.
            if (BlockSPV)
            {
                eventAggregator.GetEvent<LoadCompletedEvent>().Publish();
                return;
            }

            // The defaults apply only if a date is still null after the clamping above.
            await LoadAsync(StartDate ?? DateTime.Now.AddDays(-30), EndDate ?? DateTime.Now);
        }

        protected override void OnSelectAll(bool? value)
        {
            foreach(var record in Records)
            {
                // A null value leaves every record's selection as it was.
                if (value.HasValue)
                record.IsSelected = value.Value;
            }
        }

        /// <summary>
        /// Copies the PDFs of selected records into a folder chosen by the user, over a file of the
        /// same name there; a copy that fails is logged.
        /// </summary>
        protected override async void OnExport()
        {
            // A pending cancellation blocks a new export. A source that exists but is not
            // cancelled is reused.
            if (exportCancellationSource?.IsCancellationRequested ?? false)
                return;

            if (exportCancellationSource is null) exportCancellationSource = new CancellationTokenSource(); 

            // The folder dialog opens on the calling (UI) thread, before Task.Run.
            string path = Records.Any(r => r.IsSelected) ? fileSystemService.OpenFolderBrowserDialog() : null;
            // The token is checked only when the task starts; the copy loop itself does not look
            // at it.
            await Task.Run(async () =>
            {
                if (Records.Any(r => r.IsSelected))
                {
                    // A cancelled dialog gives a null or empty path, and then nothing is copied;
                    // the completion event below is still published.
                    if (!string.IsNullOrEmpty(path) && Path.Exists(path))
                    {
                        Debug.WriteLine("Path: " + path);
                        foreach (var record in Records)
                        {
                            // Selected records without a PDF are skipped without any log entry.
                            if (record.IsSelected && !string.IsNullOrEmpty(record.PdfFileName))
                            {
                                try
                                {
                                    File.Copy(record.PdfFileName, Path.Combine(path, Path.GetFileName(record.PdfFileName)), true);
                                }
                                catch (Exception ex)
                                {
                                    logger.LogInformation("Error exporting PDF invoice: " + ex.Message);
                                }
                            }
                        }
                    }

                }
            }, exportCancellationSource.Token);

            // The event is published on the calling context after the copies finish, and the
            // source is reset so that the guard allows the next export.
            eventAggregator.GetEvent<ExportCompletedEvent>().Publish();
            exportCancellationSource.Dispose();
            exportCancellationSource = null;
        }

        /// <summary>
        /// This page sends nothing; the completion releases the toolbar and the menu.
        /// </summary>
        protected override void OnEFacturaExport()
        {
            eventAggregator.GetEvent<EFacturaExportCompletedEvent>().Publish();
        }
    }
}
