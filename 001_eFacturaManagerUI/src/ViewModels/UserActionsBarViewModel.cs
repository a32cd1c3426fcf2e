using eFacturaManager.Abstract.Services;
using eFacturaManager.Model.Settings;
using eFacturaManager.UI.Events;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System.Windows;
using System.Windows.Input;

namespace eFacturaManager.UI.ViewModels
{
    /// <summary>
    /// Toolbar that publishes load, export and e-invoice submission requests and disables the load
    /// and export commands while a request is in progress.
    /// </summary>
    public class UserActionsBarViewModel : BindableBase
    {
        private bool isLoading;
        private bool isExporting;
        private bool isLoaded;
        private bool isBusy = false;
        private bool isEFacturaExporting;
        private AppSettings data;

        public bool IsLoading
        {
            get { return isLoading; }
            set { SetProperty(ref isLoading, value); }
        }

        public bool IsExporting
        {
            get { return isExporting; }
            set { SetProperty(ref isExporting, value); }
        }

        public bool IsLoaded
        {
            get { return isLoaded; }
            set { SetProperty(ref isLoaded, value); }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        public bool IsEFacturaExporting
        {
            get { return isEFacturaExporting; }
            set { SetProperty(ref isEFacturaExporting, value); }
        }

        public AppSettings Data
        {
            get { return data; }
            set { SetProperty(ref data, value); }
        }


        public ICommand LoadCommand { get; }
        public ICommand ExportCommand { get; }
        public ICommand SelectionChangedCommand { get; }
        public ICommand EFacturaExportCommand { get; }

        public UserActionsBarViewModel(IEventAggregator eventAggregator, IPersistedDocumentService<SettingsDocument> documentService)
        {
            SelectionChangedCommand = new DelegateCommand(() =>
            {
                eventAggregator.GetEvent<ConnectionChangeEvent>().Publish(true);
            });

            // Publish runs the default subscribers synchronously before IsBusy is set. A
            // completion event raised inside that call would be overwritten by the next line and
            // leave the bar busy.
            LoadCommand = new DelegateCommand(() =>
            {
                eventAggregator.GetEvent<LoadEvent>().Publish();
                IsBusy = true;

            }, CanExecuteLoad).ObservesProperty(() => IsBusy);

            ExportCommand = new DelegateCommand(() =>
            {
                eventAggregator.GetEvent<ExportEvent>().Publish();
                IsBusy = true;
            }, CanExecuteExport).ObservesProperty(() => IsBusy);

            // This command re-evaluates only on IsBusy changes, not on IsLoaded or isExporting
            // changes.
            EFacturaExportCommand = new DelegateCommand(() =>
            {
                eventAggregator.GetEvent<EFacturaExportEvent>().Publish();
                IsBusy = true;
            }, CanExecuteEFacturaExport).ObservesProperty(() => IsBusy);

            eventAggregator.GetEvent<LoadCompletedEvent>().Subscribe(() =>
            {
                IsLoading = false;
                // IsLoaded is set before IsBusy, so the requery that IsBusy triggers already sees
                // IsLoaded as true and enables e-invoice submission.
                IsLoaded = true;
                IsBusy = false;
            });

            eventAggregator.GetEvent<ExportCompletedEvent>().Subscribe(() =>
            {
                IsExporting = false;
                IsBusy = false;
            });

            eventAggregator.GetEvent<EFacturaExportCompletedEvent>().Subscribe(() =>
            {
                IsEFacturaExporting = false;
                IsBusy = false;
            });

            Data = documentService.GetDocument<SettingsDocument>().Settings;
        }

        private bool CanExecuteExport()
        {
            return !IsBusy && true;
        }

        private bool CanExecuteLoad()
        {
            return !IsBusy && true;
        }


        /// <summary>
        /// Does not check IsBusy. It needs a finished load and no export flagged in isExporting.
        /// </summary>
        private bool CanExecuteEFacturaExport()
        {
            return IsLoaded && !isExporting && true;
        }



    }
}
