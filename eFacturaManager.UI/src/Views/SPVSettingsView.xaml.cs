using System.Windows.Controls;

namespace eFacturaManager.UI.Views
{
    public partial class SPVSettingsView : UserControl
    {
        public SPVSettingsView()
        {
            InitializeComponent();
        }
    }
}
