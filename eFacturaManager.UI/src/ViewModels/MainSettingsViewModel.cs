/*
 * Backs a settings view that edits the current connection's output folders. At construction it
 * takes the app settings from the persisted settings document once. Two commands then open folder
 * dialogs and write the chosen paths straight into that settings object. Nothing in this class
 * saves the document.
 */
using eFacturaManager.Abstract.Services;
using eFacturaManager.Model.Settings;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;
using System.Windows.Input;

namespace eFacturaManager.UI.ViewModels
{
    public class MainSettingsViewModel : BindableBase
    {
        private readonly IFileSystemService _fileSystemService;
        private AppSettings data;

        public ICommand AddExportLocationCommand { get; }
        public ICommand AddPdfExportLocationCommand { get; }

        public AppSettings Data
        {
            get { return data; }
            set { SetProperty(ref data, value); }
        }

        public MainSettingsViewModel(IPersistedDocumentService<SettingsDocument> documentService, IFileSystemService fileSystemService)
        {
            _fileSystemService = fileSystemService;
            AddExportLocationCommand = new DelegateCommand(OnAddExportLocation);
            AddPdfExportLocationCommand = new DelegateCommand(OnAddPdfExportLocation);
            // Read only once, so a Settings object the document gets later is not seen by this
            // view model.
            Data = documentService.GetDocument<SettingsDocument>().Settings;
        }

        private void OnAddPdfExportLocation()
        {
            // This dialog comes from the injected file-system service, while the plain output
            // folder uses the local OpenDialog below. A null or empty result leaves the PDF folder
            // unchanged.
            var folder = _fileSystemService.OpenFolderBrowserDialog();
            // Data.CurrentConnection and its MainSettings must be non-null here, or the assignment
            // throws.
            if (!string.IsNullOrEmpty(folder)) Data.CurrentConnection.MainSettings.PdfOutputFolder = folder;
        }

        private void OnAddExportLocation()
        {
            // A cancelled dialog returns an empty string, which leaves the folder already set.
            var folder = OpenDialog();
            if (!string.IsNullOrEmpty(folder)) Data.CurrentConnection.MainSettings.OutputFolder = folder;
        }

        private string OpenDialog()
        {
            OpenFolderDialog dialog = new OpenFolderDialog();
            dialog.Title = "Select Folder";

            // ShowDialog returns bool?, so comparing with true makes a null result behave like a
            // cancel.
            if (dialog.ShowDialog() == true)
            {
                return dialog.FolderName;
            }

            return string.Empty;
        }
    }
}
