using System.Windows.Controls;

namespace eFacturaManager.UI.Views
{
    public partial class RecordsGridView : UserControl
    {
        public RecordsGridView()
        {
            InitializeComponent();
        }
    }
}
