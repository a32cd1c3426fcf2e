using System.Windows;
using System.Windows.Controls;

namespace eFacturaManager.UI.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
