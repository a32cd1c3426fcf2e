using eFacturaManager.Abstract.Services;
using eFacturaManager.Abstract.ViewModel;
using eFacturaManager.Core.Constants;
using eFacturaManager.Model;
using eFacturaManager.Model.Settings;
using eFacturaManager.UI.Events;
using Prism.Events;
using Prism.Services.Dialogs;

namespace eFacturaManager.UI.ViewModels
{
    /// <summary>
    /// "Transmitere facturi": invoices are picked, read and exported as on the local page, and the
    /// selected ones are sent to SPV, each with its upload index and state.
    /// </summary>
    public class SendInvoiceViewModel : LocalInvoiceViewModel, IRecordNavigationViewModel<ApiInvoiceRecord>
    {
        private readonly IPersistedDocumentService<SettingsDocument> documentService;
        private readonly IEFacturaService eFacturaService;
        private readonly IDialogService dialogService;

        public SendInvoiceViewModel(IPersistedDocumentService<SettingsDocument> documentService,
                                IEventAggregator eventAggregator,
                                Microsoft.Extensions.Logging.ILogger<InvoiceViewModel> logger,
                                IFileSystemService fileSystemService,
                                IAppDataFolderService appDataFolderService,
                                IFileExtractionService fileExtractionService,
                                IInvoiceProcessingService invoiceProcessingService, HttpClient httpClient,
                                IEFacturaService eFacturaService, IDialogService dialogService)
            : base(documentService, eventAggregator, logger, fileSystemService, appDataFolderService, fileExtractionService, invoiceProcessingService, httpClient)
        {
            this.documentService = documentService;
            this.eFacturaService = eFacturaService;
            this.dialogService = dialogService;
        }

        /// <summary>
        /// Uploads each selected invoice to the test or production address (by TestMode) for the
        /// connection's CUI, then reads its state. With SPVUpload off nothing is sent.
        /// </summary>
        protected override async void OnEFacturaExport()
        {
            // This requires a current connection; with a null one it throws here.
            var settings = documentService.GetDocument<SettingsDocument>().Settings.CurrentConnection.EFacturaSettings;
            if (!settings.SPVUpload)
            {
                dialogService.Show("MessageDialogView", new DialogParameters
                {
                    { "message", "Trimiterea în SPV este oprită pentru această conexiune.\r\nO puteți porni în secțiunea Setări > Setări SPV." }
                }, r => { });
            }
            else
            {
                var url = settings.TestMode ? EFactura.EFACTURA_TEST_URL : EFactura.EFACTURA_PROD_URL;
                // ToList copies the selection first, so changes made to Records during the awaits
                // do not break the loop. The invoices go one at a time, each upload and check
                // finishing before the next starts.
                foreach (var record in Records.Where(r => r.IsSelected).ToList())
                {
                    // The address is the base URL, then the upload path, then the CUI from the
                    // connection's supplier settings, not the CUI from the invoice.
                    var upload = await eFacturaService.UploadInvoiceAsync(record.XmlFileName, url + EFactura.UPLOAD + settings.SupplierSettings.Id, CancellationToken.None);
                    // The index is stored as returned. A negative one skips the state check below.
                    record.Id_Solicitare = upload.IndexIncarcare.ToString();
                    // An error message, when present, is shown instead of the execution status.
                    record.Detalii = "Incarcare: " + (upload.ErrorMessage ?? upload.ExecutionStatus);
                    if (upload.IndexIncarcare >= 0)
                    {
                        var status = await eFacturaService.VerifyStatus(upload.IndexIncarcare, settings.SPVAuthSettings.AccessToken, url + EFactura.STARE, CancellationToken.None);
                        record.Detalii += "; stare: " + (status.ErrorMessage ?? status.Status);
                    }
                }
            }

            // This is published on both branches, so listeners learn the run has ended even when
            // sending is off.
            eventAggregator.GetEvent<EFacturaExportCompletedEvent>().Publish();
        }
    }
}
