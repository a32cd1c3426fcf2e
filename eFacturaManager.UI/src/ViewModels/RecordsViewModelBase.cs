using eFacturaManager.Abstract.Services;
using eFacturaManager.Abstract.ViewModel;
using eFacturaManager.Model.Settings;
using eFacturaManager.UI.Events;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System.Net.Http.Headers;
using System.Windows.Input;

namespace eFacturaManager.UI.ViewModels
{
    /// <summary>
    /// Base of the record pages. Only the page on screen answers the toolbar's load, export and
    /// send requests: it subscribes when navigated to and unsubscribes when navigated from.
    /// </summary>
    public abstract class RecordsViewModelBase : NavigationAwareViewModelBase
    {
        protected readonly IEventAggregator eventAggregator;
        private readonly HttpClient httpClient;
        private readonly IPersistedDocumentService<SettingsDocument> settingsService;
        protected CancellationTokenSource loadCancellationSource;
        protected CancellationTokenSource exportCancellationSource;
        private DateTime? startDate;
        private DateTime? endDate;

        public DateTime? StartDate
        {
            get { return startDate; }
            set { SetProperty(ref startDate, value); }
        }

        public DateTime? EndDate
        {
            get { return endDate; }
            set { SetProperty(ref endDate, value); }
        }

        public ICommand SelectAllCommand { get; }

        protected RecordsViewModelBase(IEventAggregator eventAggregator, HttpClient httpClient, IPersistedDocumentService<SettingsDocument> settingsService)
        {
            this.eventAggregator = eventAggregator;
            this.httpClient = httpClient;
            this.settingsService = settingsService;
            SelectAllCommand = new DelegateCommand<bool?>(OnSelectAll);
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            eventAggregator.GetEvent<LoadEvent>().Subscribe(OnLoadRequested);
            eventAggregator.GetEvent<ExportEvent>().Subscribe(OnExport);
            eventAggregator.GetEvent<EFacturaExportEvent>().Subscribe(OnEFacturaExportRequested);
        }

        /// <summary>
        /// Each subscription made in OnNavigatedTo needs its match here. Without it, a page that
        /// has been left would still answer the toolbar.
        /// </summary>
        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            eventAggregator.GetEvent<LoadEvent>().Unsubscribe(OnLoadRequested);
            eventAggregator.GetEvent<ExportEvent>().Unsubscribe(OnExport);
            eventAggregator.GetEvent<EFacturaExportEvent>().Unsubscribe(OnEFacturaExportRequested);
        }

        /// <summary>
        /// The header is set again before every load, so a token obtained or imported since the
        /// last request is the one sent.
        /// </summary>
        private void OnLoadRequested()
        {
            UseAccessToken();
            OnLoad();
        }

        private void OnEFacturaExportRequested()
        {
            UseAccessToken();
            OnEFacturaExport();
        }

        /// <summary>
        /// The SPV calls on the shared HttpClient carry the current connection's access token.
        /// </summary>
        private void UseAccessToken()
        {
            // With no settings or no current connection, the token is null and the header carries
            // only the scheme. When there is a connection, its EFacturaSettings and
            // SPVAuthSettings must not be null.
            var token = settingsService.GetDocument<SettingsDocument>().Settings?.CurrentConnection?.EFacturaSettings.SPVAuthSettings.AccessToken;
            // This changes every later request on the shared client, for all pages, not just this
            // one.
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        protected void ReportProgress(int current, int total)
        {
            // The value is a percentage: 3 of 12 gives 25.0. A zero total gives 0 instead of the
            // NaN or infinity that the double division would give.
            eventAggregator.GetEvent<ProgressUpdateEvent>().Publish(total == 0 ? 0 : 100.0 * current / total);
        }

        protected abstract void OnLoad();
        protected abstract void OnExport();
        protected abstract void OnSelectAll(bool? value);
        protected abstract void OnEFacturaExport();
    }
}
