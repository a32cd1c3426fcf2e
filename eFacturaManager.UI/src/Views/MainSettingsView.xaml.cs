using System.Windows.Controls;

namespace eFacturaManager.UI.Views
{
    public partial class MainSettingsView : UserControl
    {
        public MainSettingsView()
        {
            InitializeComponent();
        }
    }
}
