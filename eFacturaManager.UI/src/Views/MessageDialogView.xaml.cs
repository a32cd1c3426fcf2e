using System.Windows.Controls;

namespace eFacturaManager.UI.Views
{
    public partial class MessageDialogView : UserControl
    {
        public MessageDialogView()
        {
            InitializeComponent();
        }
    }
}
