using System.Windows.Controls;

namespace eFacturaManager.UI.Views
{
    public partial class UpdateAvailableView : UserControl
    {
        public UpdateAvailableView()
        {
            InitializeComponent();
        }
    }
}
