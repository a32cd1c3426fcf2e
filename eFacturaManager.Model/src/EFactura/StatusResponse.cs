/*
 * Carries one status check result as bindable properties: Status text, a long DownloadId and
 * ErrorMessage. Each raises PropertyChanged only when its value changes.
 */
using Prism.Mvvm;

namespace eFacturaManager.Model.EFactura
{
    public class StatusResponse : BindableBase
    {
        private string status;
        private long download_id;
        private string error_message;

        public string Status
        {
            get => status;
            set => SetProperty(ref status, value);
        }

        public long DownloadId
        {
            get => download_id;
            set => SetProperty(ref download_id, value);
        }

        public string ErrorMessage
        {
            get => error_message;
            set => SetProperty(ref error_message, value);
        }
    }
}
