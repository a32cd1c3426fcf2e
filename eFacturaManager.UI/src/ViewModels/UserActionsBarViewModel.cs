/*
 * Drives the action bar for load, export and e-Factura export. Each command sets IsBusy and
 * publishes a request event, and the matching completion event clears IsBusy again.
 * ObservesProperty raises CanExecuteChanged when IsBusy or IsRecordPage changes, which disables or
 * re-enables the buttons. Because IsBusy is shared, this bar starts only one request at a time.
 * The e-Factura export also waits for a finished load, and a switch-menu event decides whether any
 * command is allowed.
 */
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
    public class UserActionsBarViewModel : BindableBase
    {
        private bool isLoading;
        private bool isExporting;
        /// <summary>
        /// Set true only when a load completes and never reset in this class. After the first
        /// finished load, the e-Factura export no longer waits on loading.
        /// </summary>
        private bool isLoaded;
        private bool isBusy = false;
        private bool isEFacturaExporting;
        /// <summary>
        /// Starts true, so the commands are enabled before any switch-menu event arrives.
        /// </summary>
        private bool isRecordPage = true;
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

        /// <summary>
        /// False while a page without records (Setari) is shown; the three commands can't execute
        /// then.
        /// </summary>
        public bool IsRecordPage
        {
            get { return isRecordPage; }
            set { SetProperty(ref isRecordPage, value); }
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
                // Publishes true on every selection change. The payload does not say which
                // connection was chosen.
                eventAggregator.GetEvent<ConnectionChangeEvent>().Publish(true);
            });

            // IsBusy is set before publishing, so a page that completes inside the call releases
            // the bar.
            LoadCommand = new DelegateCommand(() =>
            {
                IsBusy = true;
                eventAggregator.GetEvent<LoadEvent>().Publish();

            }, CanExecuteLoad).ObservesProperty(() => IsBusy).ObservesProperty(() => IsRecordPage);

            ExportCommand = new DelegateCommand(() =>
            {
                // This command leaves IsExporting unchanged, so only IsBusy blocks the other
                // commands during an export.
                IsBusy = true;
                eventAggregator.GetEvent<ExportEvent>().Publish();
            }, CanExecuteExport).ObservesProperty(() => IsBusy).ObservesProperty(() => IsRecordPage);

            // This command re-evaluates only on IsBusy and IsRecordPage changes, not on IsLoaded or
            // isExporting changes.
            EFacturaExportCommand = new DelegateCommand(() =>
            {
                // Both flags stay set until EFacturaExportCompletedEvent is published. Without
                // that event, every command on the bar stays disabled.
                IsEFacturaExporting = true;
                IsBusy = true;
                eventAggregator.GetEvent<EFacturaExportEvent>().Publish();
            }, CanExecuteEFacturaExport).ObservesProperty(() => IsBusy).ObservesProperty(() => IsRecordPage);

            // Each completion handler clears IsBusy, which re-enables the commands. A completion
            // event that arrives without a pending request just clears the flags.
            eventAggregator.GetEvent<LoadCompletedEvent>().Subscribe(() =>
            {
                IsLoading = false;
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

            // A payload of false disables all three commands. A payload of true re-enables them
            // unless a request is still pending.
            eventAggregator.GetEvent<SwitchMenuEvent>().Subscribe(value => IsRecordPage = value);

            Data = documentService.GetDocument<SettingsDocument>().Settings;
        }

        private bool CanExecuteExport()
        {
            // Load and export use the same rule. With IsBusy false and IsRecordPage true the
            // result is true, and a pending request or a page without records gives false.
            return !IsBusy && IsRecordPage;
        }

        private bool CanExecuteLoad()
        {
            return !IsBusy && IsRecordPage;
        }


        /// <summary>
        /// It needs no request in progress, a finished load, no export flagged in isExporting and a
        /// record page on screen.
        /// </summary>
        private bool CanExecuteEFacturaExport()
        {
            return !IsBusy && IsLoaded && !isExporting && IsRecordPage;
        }



    }
}
