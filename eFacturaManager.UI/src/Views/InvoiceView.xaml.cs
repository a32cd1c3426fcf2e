using System.Windows.Controls;

namespace eFacturaManager.UI.Views
{
    public partial class InvoiceView : UserControl
    {
        public InvoiceView()
        {
            InitializeComponent();
        }
    }
}
