/*
 * Drives the main navigation menu: it keeps the page entries, marks one as selected and asks
 * Prism's region manager to show that page in the content region. A busy flag follows aggregator
 * events: load, export and e-Factura export events set it, their completion events clear it, and
 * while it is set every menu change is ignored. On a connection change it reselects a page unless
 * the settings page is open, refreshes licensing data (which can shut the application down) and
 * refreshes update info.
 */
using eFacturaManager.Abstract.Services;
using eFacturaManager.Core.Constants;
using eFacturaManager.Model;
using eFacturaManager.Model.Settings;
using eFacturaManager.UI.Events;
using eFacturaManager.UI.Views;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace eFacturaManager.UI.ViewModels
{
    public class MainMenuViewModel : BindableBase
    {
        private readonly IPersistedDocumentService<SettingsDocument> documentService;
        private readonly ILicensingService licensingService;
        private readonly IUpdateService updateService;
        private readonly IRegionManager regionManager;
        private readonly IEventAggregator eventAggregator;
        /// <summary>
        /// Only the completion events reset this, so a start event with no matching completion
        /// leaves the menu locked.
        /// </summary>
        private bool isBusy;

        public ObservableCollection<MenuModel> Items { get; }
        public ObservableCollection<MenuModel> ExtraItems { get; }
        public ICommand MenuChangedCommand { get; }

        public bool IsBusy
        {
            get => isBusy;
            set => SetProperty(ref isBusy, value);
        }

        public MainMenuViewModel(IRegionManager regionManager,
                                 IEventAggregator eventAggregator,
                                 IPersistedDocumentService<SettingsDocument> documentService,
                                 ILicensingService licensingService,
                                 IUpdateService updateService)
        {
            this.regionManager = regionManager;
            this.documentService = documentService;
            this.licensingService = licensingService;
            this.updateService = updateService;
            Items =
            [
                new MenuModel("Conversie facturi", PackIconKind.FileDocumentMultiple, nameof(LocalInvoiceView)),
                new MenuModel("Facturi SPV", PackIconKind.InternetExplorer, nameof(InvoiceView)),
                new MenuModel("Transmitere facturi", PackIconKind.Printer3D, nameof(SendInvoiceView))
            ];
            // This only marks the first entry as selected; no navigation is requested here.
            Items[0].IsSelected = true;
            ExtraItems = [
                new MenuModel("Setari", PackIconKind.Settings, nameof(SettingsView))
            ];

            MenuChangedCommand = new DelegateCommand<MenuModel>(OnMenuChanged);

            this.eventAggregator = eventAggregator;
            eventAggregator.GetEvent<ToggleMenuEvent>().Subscribe(ToggleButtons);
            eventAggregator.GetEvent<ConnectionChangeEvent>().Subscribe(ShowHideMenuItems);
            // None of the three connection-change handlers reads the bool payload.
            eventAggregator.GetEvent<ConnectionChangeEvent>().Subscribe(LicenseCheck);
			eventAggregator.GetEvent<ConnectionChangeEvent>().Subscribe(UpdateCheck);

			eventAggregator.GetEvent<LoadEvent>().Subscribe(() =>
            {
                IsBusy = true;
            });
            eventAggregator.GetEvent<ExportEvent>().Subscribe(() =>
            {
                IsBusy = true;
            });
            eventAggregator.GetEvent<EFacturaExportEvent>().Subscribe(() =>
            {
                IsBusy = true;
            });
            eventAggregator.GetEvent<ExportCompletedEvent>().Subscribe(() =>
            {
                IsBusy = false;
            });
            eventAggregator.GetEvent<EFacturaExportCompletedEvent>().Subscribe(() =>
            {
                IsBusy = false;
            });
            eventAggregator.GetEvent<LoadCompletedEvent>().Subscribe(() =>
            {
                IsBusy = false;
            });
        }

		private async void UpdateCheck(bool obj)
		{
			// The returned info is used here only for debug output; subscribers get
			// UpdateRefreshEvent with no payload once the refresh completes.
			var updateInfo = await updateService.RefreshUpdateInfo();
            Debug.WriteLine(JsonConvert.SerializeObject(updateInfo));
            eventAggregator.GetEvent<UpdateRefreshEvent>().Publish();
		}

		private async void LicenseCheck(bool obj)
        {
            SettingsDocument doc = documentService.GetDocument<SettingsDocument>();
            AppSettings settings = doc.Settings;
            // Licensing is refreshed only when settings hold a current connection; otherwise
            // nothing is published.
            if (settings != null && settings.CurrentConnection != null)
            {
                LicensingInfo? info = await licensingService.RefreshData();
                if (info?.Exit == true)
                {
                    // Shutdown is requested, but the method goes on and still publishes the event
                    // below.
                    Application.Current.Shutdown();
				}
				// A null result counts as trial: null gives true, while Trial == false gives
				// false.
				eventAggregator.GetEvent<LicenseRefreshEvent>().Publish(info?.Trial ?? true);
            }
        }

        private void ToggleButtons(bool value)
        {
            foreach (var item in Items)
            {
                item.IsLabelVisible = value;
            }
            foreach (var item in ExtraItems)
            {
                item.IsLabelVisible = value;
            }
        }

        private void ShowHideMenuItems(bool value)
        {
            SettingsDocument doc = documentService.GetDocument<SettingsDocument>();
            AppSettings settings = doc.Settings;

            // If the settings page is selected the user stays there. Otherwise the first entry
            // that is both visible and enabled is chosen; for example, with the first entry
            // hidden, the second one is used. If none qualifies, nothing changes.
            if (!IsExtraItemSelected(nameof(SettingsView)))
            {
                foreach (var item in Items)
                {
                    if (item.IsVisible && item.IsEnabled)
                    {
                        // OnMenuChanged returns early while busy, so a connection change during a
                        // load or export does not switch pages.
                        OnMenuChanged(item);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when an ExtraItems entry with this page name is currently selected.
        /// </summary>
        private bool IsExtraItemSelected(string pageName)
        {
            foreach (var item in ExtraItems)
            {
                if (item.PageName == pageName && item.IsSelected)
                {
                    return true;
                }
            }
            return false;
        }

        private void OnMenuChanged(MenuModel menu)
        {
            // Ignoring changes while busy keeps the current page and its running work in place
            // until a completion event clears the flag.
            if (IsBusy)
            {
                return;
            }
            // Every flag in both lists is cleared first, so only the chosen entry stays marked.
            foreach (var item in Items)
            {
                item.IsSelected = false;
            }
            foreach (var item in ExtraItems)
            {
                item.IsSelected = false;
            }

            menu.IsSelected = true;
            // Published before navigating. Subscribers such as the local invoice list clear their
            // records and selection on this event; the payload tells the toolbar whether the page
            // holds records (one of Items), which the toolbar acts on.
            eventAggregator.GetEvent<SwitchMenuEvent>().Publish(Items.Contains(menu));
            // PageName comes from nameof of the view type, so it is the view name navigated to in
            // the Content region.
            regionManager.RequestNavigate(RegionNames.Content, menu.PageName);
        }
    }
}
