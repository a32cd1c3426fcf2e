using System.Windows.Controls;

namespace eFacturaManager.UI.Views
{
    public partial class SendInvoiceView : UserControl
    {
        public SendInvoiceView()
        {
            InitializeComponent();
        }
    }
}
