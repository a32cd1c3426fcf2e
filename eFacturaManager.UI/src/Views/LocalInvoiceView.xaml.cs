using eFacturaManager.UI.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace eFacturaManager.UI.Views
{
    public partial class LocalInvoiceView : UserControl
    {
        public LocalInvoiceView()
        {
            InitializeComponent();
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            // Only file drops are passed on. DataContext must be a LocalInvoiceViewModel, or the
            // cast throws.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                ((LocalInvoiceViewModel)DataContext).FileDropCommand.Execute((string[])e.Data.GetData(DataFormats.FileDrop));
            }
        }
    }
}
