using eFacturaManager.Abstract.Services;
using eFacturaManager.Abstract.ViewModel;
using eFacturaManager.Model;
using eFacturaManager.Model.Settings;
using eFacturaManager.UI.Events;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Events;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;

namespace eFacturaManager.UI.ViewModels
{
	public class LocalInvoiceViewModel : RecordsViewModelBase, IRecordNavigationViewModel<ApiInvoiceRecord>
    {
        private ApiInvoiceRecord selectedFactura;
        private readonly IPersistedDocumentService<SettingsDocument> documentService;
        private readonly Microsoft.Extensions.Logging.ILogger logger;
        private readonly IFileSystemService fileSystemService;
        private readonly IAppDataFolderService appDataFolderService;
        private readonly IFileExtractionService fileExtractionService;
        private readonly IInvoiceProcessingService invoiceProcessingService;

        public ObservableCollection<ApiInvoiceRecord> Records { get; }
        public ApiInvoiceRecord SelectedFactura
        {
            get { return selectedFactura; }
            set
            {
                if (SetProperty(ref selectedFactura, value) && selectedFactura != null)
                {
                    eventAggregator.GetEvent<OpenDetailViewEvent>().Publish(selectedFactura.ApiInvoiceRecordId.ToString());
                }
            }
        }

        public ICommand ViewInvoiceCommand { get; }
        public ICommand OpenFolderCommand { get; }
        public ICommand FileDropCommand { get; }

        public LocalInvoiceViewModel(IPersistedDocumentService<SettingsDocument> documentService,
                                IEventAggregator eventAggregator,
                                Microsoft.Extensions.Logging.ILogger<InvoiceViewModel> logger,
                                IFileSystemService fileSystemService,
                                IAppDataFolderService appDataFolderService,
                                IFileExtractionService fileExtractionService,
                                IInvoiceProcessingService invoiceProcessingService, HttpClient httpClient) : base(eventAggregator, httpClient, documentService)
        {
            this.documentService = documentService;
            this.logger = logger;
            this.fileSystemService = fileSystemService;
            this.appDataFolderService = appDataFolderService;
            this.fileExtractionService = fileExtractionService;
            this.invoiceProcessingService = invoiceProcessingService;

            eventAggregator.GetEvent<ConnectionChangeEvent>().Subscribe(OnReloadSettings);
            eventAggregator.GetEvent<SwitchMenuEvent>().Subscribe(OnReloadSettings);

            ViewInvoiceCommand = new DelegateCommand<string>(OnViewInvoice, CanExecuteViewInvoice);
            OpenFolderCommand = new DelegateCommand<string>(OnOpenFolder, CanOpenFolderInvoice);
            FileDropCommand = new DelegateCommand<string[]>(OnFilesDropped);

            Records = new ObservableCollection<ApiInvoiceRecord>();
        }

		private async void OnFilesDropped(string[]? files)
		{
            Records.Clear();
			string pdfPath = appDataFolderService.GetPdfFilesFolderPath();

			// Run heavy processing on a background thread
			List<ApiInvoiceRecord> invoices = await Task.Run(() =>
			{
				List<ApiInvoiceRecord> results = [];
				if (files != null && files.Count() > 0)
				{
					foreach (string file in files)
					{
						if (file.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
						{
							results.Add(new ApiInvoiceRecord
							{
								FileName = file
							});
						}
					}
				}
				return results;
			});

			// Continue processing invoices on the UI thread
			foreach (var invoice in invoices)
			{
#if !DEBUG
				// Add await Task.Delay(500); before each invoice to ensure the UI is updated
				await Task.Delay(500);
#endif
				if (invoice.FileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) || invoice.FileName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
				{
					await ConvertAsync(invoice, pdfPath);
					if (!Records.Any(f => f.FileName == invoice.FileName))
					{
						Records.Add(invoice);
					}
				}
			}

			eventAggregator.GetEvent<LoadCompletedEvent>().Publish();
		}

		/// <summary>
		/// Reads one .xml or .zip file into its record and makes its PDF. A ZIP is extracted inside
		/// the try, so a file's fault, an archive without an invoice XML included, goes into Detalii.
		/// </summary>
		private async Task ConvertAsync(ApiInvoiceRecord invoice, string pdfPath)
		{
			try
			{
				if (invoice.FileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
				{
					logger.LogInformation("ZIP: " + invoice.FileName);

					invoice.XmlFileName = await fileExtractionService.ExtractXmlFileToFolderAsync(
						invoice.FileName,
						appDataFolderService.GetXmlFilesFolderPath(), "semnatura");
					logger.LogInformation("XML: " + invoice.XmlFileName);
				}

				if (invoice.FileName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
				{
					invoice.XmlFileName = invoice.FileName;
					logger.LogInformation("Already XML: " + invoice.XmlFileName);
				}

				var reportData = await invoiceProcessingService.ProcessInvoiceAsync(invoice.XmlFileName);

				var sanitizedFileName = Path.ChangeExtension(Path.GetFileName(invoice.XmlFileName), ".pdf");
				// Generate PDF and save it to a file
				var pdfFilePath = Path.Combine(pdfPath, sanitizedFileName);
				var isCreated = await invoiceProcessingService.CreatePdfFromXmlAsync(invoice.XmlFileName, pdfFilePath);
				if (isCreated)
				{
					invoice.PdfFileName = pdfFilePath;
				}

				invoice.Beneficiar = reportData.Customer.Name;
				invoice.CifBeneficiar = reportData.Customer.CUI;
				invoice.Emitent = reportData.Supplier.Name;
				invoice.CifEmitent = reportData.Supplier.CUI;
				invoice.DataCreareDateTime = reportData.InvoiceDate;
				invoice.InvoiceNumber = reportData.InvoiceNumber;
				invoice.InvoiceTotal = reportData.TaxInclusiveAmount;
			}
			catch (FileNotFoundException ex)
			{
				logger.LogInformation("File not found: " + ex.Message);
				invoice.Detalii = "File not found: " + ex.Message;
			}
			catch (InvalidOperationException ex)
			{
				logger.LogInformation("Invalid operation: " + ex.Message);
				invoice.Detalii = "Invalid operation: " + ex.Message;
			}
			catch (Exception ex)
			{
				logger.LogInformation("An unexpected error occurred: " + ex.Message);
				invoice.Detalii = "An unexpected error occurred: " + ex.Message;
			}
		}

        private void OnOpenFolder(string? obj)
        {
            if (obj != null
                && Path.GetDirectoryName(obj) != null
                && Path.Exists(Path.GetDirectoryName(obj)))
            {
                try
                {
                    Process.Start(new ProcessStartInfo(Path.GetDirectoryName(obj)) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    logger.LogInformation("Error opening folder: " + ex.Message);
                }
            }
        }

        private bool CanOpenFolderInvoice(string? arg)
        {
            return (arg != null && Path.GetDirectoryName(arg) != null && Path.Exists(Path.GetDirectoryName(arg)));
        }

        private bool CanExecuteViewInvoice(string? arg)
        {
            return !string.IsNullOrEmpty(arg);
        }

        private void OnViewInvoice(string? obj)
        {
            if (obj != null && obj != "")
            {
                try
                {
                    if (File.Exists(obj))
                    {
                        Process.Start(new ProcessStartInfo(obj) { UseShellExecute = true });
                    }
                }
                catch (Exception ex)
                {
                    logger.LogInformation("Error opening PDF invoice: " + ex.Message);
                }
            }
        }

        private void OnReloadSettings(bool obj)
        {
            Records.Clear();
            SelectedFactura = null;
        }

        public async Task LoadAsync(DateTime startDate, DateTime endDate)
        {
            if (loadCancellationSource?.IsCancellationRequested == true)
            {
                return;
            }

            loadCancellationSource ??= new CancellationTokenSource();

			Records.Clear();
			string pdfPath = appDataFolderService.GetPdfFilesFolderPath();

			// The file dialog opens on the calling (UI) thread; the rest runs on a background thread
			string[]? files = fileSystemService.OpenMultiFileDialog("Fisiere .zip sau .xml|*.zip;*.xml");
			List<ApiInvoiceRecord> invoices = await Task.Run(() =>
			{
				List<ApiInvoiceRecord> results = [];
				if (files != null)
				{
					foreach (var file in files)
					{
						results.Add(new ApiInvoiceRecord
						{
							FileName = file
						});
					}
				}
				return results;
			});

			// Continue processing invoices on the UI thread
			foreach (var invoice in invoices)
			{
#if !DEBUG
				// Add await Task.Delay(500); before each invoice to ensure the UI is updated
				await Task.Delay(500);
#endif
				if (invoice.FileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) || invoice.FileName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
				{
					await ConvertAsync(invoice, pdfPath);

					Records.Add(invoice);
				}
			}

			eventAggregator.GetEvent<LoadCompletedEvent>().Publish();
            loadCancellationSource.Dispose();
            loadCancellationSource = null;
        }

		protected override async void OnExport()
        {
            if (exportCancellationSource?.IsCancellationRequested == true)
                return;

            exportCancellationSource ??= new CancellationTokenSource();
            // The folder dialog opens on the calling (UI) thread, before the copying starts.
            var selectedFolder = Records.Any(r => r.IsSelected) ? fileSystemService.OpenFolderBrowserDialog() : null;

            await Task.Run(async () =>
            {
                if (Records.Any(r => r.IsSelected))
                {
                    if (!string.IsNullOrEmpty(selectedFolder) && Path.Exists(selectedFolder))
                    {
                        Debug.WriteLine("Path: " + selectedFolder);
                        foreach (var record in Records)
                        {
                            if (record.IsSelected && !string.IsNullOrEmpty(record.PdfFileName))
                            {
                                try
                                {
                                    File.Copy(record.PdfFileName, Path.Combine(selectedFolder, Path.GetFileName(record.PdfFileName)), true);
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
            
            eventAggregator.GetEvent<ExportCompletedEvent>().Publish();
            exportCancellationSource.Dispose();
            exportCancellationSource = null;
        }

        protected override async void OnLoad()
        {
            await LoadAsync(StartDate ?? DateTime.Now.AddDays(-30), EndDate ?? DateTime.Now);
        }

        protected override void OnSelectAll(bool? value)
        {
            foreach (var item in Records)
            {
                if (value.HasValue && string.IsNullOrEmpty(item.Detalii))
                {
                    item.IsSelected = value.Value;
                }
            }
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
