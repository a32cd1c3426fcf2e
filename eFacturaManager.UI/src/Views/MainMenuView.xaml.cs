using System.Windows.Controls;

namespace eFacturaManager.UI.Views
{
    public partial class MainMenuView : UserControl
    {
        public MainMenuView()
        {
            InitializeComponent();
        }
    }
}
