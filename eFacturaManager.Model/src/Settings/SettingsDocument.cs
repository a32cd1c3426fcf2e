/*
 * Root object for the settings data. It creates its AppSettings at construction, so Settings is
 * non-null unless replaced.
 */
namespace eFacturaManager.Model.Settings
{
    using Prism.Mvvm;

    public class SettingsDocument : BindableBase
    {
        private AppSettings settings = new AppSettings();

        public AppSettings Settings
        {
            get { return settings; }
            set { SetProperty(ref settings, value); }
        }
    }
}
