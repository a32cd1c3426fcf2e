/*
 * Carries the text and sizes for an update notice: latest version, message, button text and width,
 * a link and a banner height. Each property raises PropertyChanged when it changes.
 */
using Prism.Mvvm;

namespace eFacturaManager.Model
{
    public class UpdateInfo : BindableBase
    {
        private string latestVersion;
        public string LatestVersion
        {
            set { SetProperty(ref latestVersion, value); }
            get { return latestVersion; }
        }

        private string message;
        public string Message
        {
            set { SetProperty(ref message, value); }
            get { return message; }
        }

        private string buttonText;
        public string ButtonText
        {
            set { SetProperty(ref buttonText, value); }
            get { return buttonText; }
        }

        /// <summary>
        /// The integer sizes default to 0 and the strings to null until the notice is filled.
        /// </summary>
        private int buttonWidth;
        public int ButtonWidth
        {
            set { SetProperty(ref buttonWidth, value); }
            get { return buttonWidth; }
        }

        /// <summary>
        /// Link is stored as plain text; nothing here checks that it is well formed.
        /// </summary>
        private string link;
        public string Link
        {
            set { SetProperty(ref link, value); }
            get { return link; }
        }

        private int bannerHeight;
        public int BannerHeight
        {
            set { SetProperty(ref bannerHeight, value); }
            get { return bannerHeight; }
        }
    }
}
