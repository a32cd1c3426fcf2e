/*
 * Tells the view whether a newer release exists and opens its download link. On each
 * update-refresh event it fetches update info from the update service and compares the latest
 * version with this assembly's version. The check runs only when that event is published, so
 * UpdateAvailable stays false until the first refresh. The download command hands an https link to
 * the system's default handler.
 */
using eFacturaManager.Abstract.Services;
using eFacturaManager.Model;
using eFacturaManager.UI.Events;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Input;

namespace eFacturaManager.UI.ViewModels
{
    public class UpdateAvailableViewModel : BindableBase
    {
        private readonly IUpdateService _updateService;
        private readonly IEventAggregator _eventAggregator;
        private UpdateInfo update;
        private bool updateAvailable = false;


        public ICommand DownloadCommand { get; }

        public UpdateInfo UpdateInfo
        {
            get => update;
            set => SetProperty(ref update, value);
        }

        public bool UpdateAvailable
        {
            get { return updateAvailable; }
            set { SetProperty(ref updateAvailable, value); }
        }

        public UpdateAvailableViewModel(IUpdateService updateService, IEventAggregator eventAggregator)
        {
            _updateService = updateService;
            _eventAggregator = eventAggregator;

            _eventAggregator.GetEvent<UpdateRefreshEvent>().Subscribe(() =>
            {
                UpdateInfo = _updateService.GetUpdateInfo();
                // A failed check leaves no update info, and then there is no update to show.
                if (UpdateInfo == null)
                {
                    UpdateAvailable = false;
                    return;
                }

                Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
                // The Version constructor throws on text it cannot parse, such as "v1.2", and that
                // exception leaves the event handler before UpdateAvailable is set.
                Version latestVersion = new Version(UpdateInfo.LatestVersion);

                int compareResult = currentVersion.CompareTo(latestVersion);
                if (compareResult < 0)
                { 
                    UpdateAvailable = true;
                }
                else
                {
                    UpdateAvailable = false;
                }
            });

            DownloadCommand = new DelegateCommand(OnDownload, CanDownload);
        }

        private bool CanDownload()
        {
            // Always true, so the button stays enabled without update info. OnDownload then does
            // nothing.
            return true;
        }

        private void OnDownload()
        {
            if (UpdateInfo?.Link != null)
            {
                // The prefix check is case-sensitive. UseShellExecute opens the URL with the
                // default handler instead of running it as an executable.
                if (UpdateInfo.Link.StartsWith("https://"))
                {
                    Process.Start(new ProcessStartInfo(UpdateInfo.Link) { UseShellExecute = true });
                }

            }
        }
    }
}
