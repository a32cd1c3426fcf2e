using eFacturaManager.UI.ViewModels;
using System.Windows.Controls;

namespace eFacturaManager.UI.Views
{
    public partial class UserActionsBarView : UserControl
    {
        public UserActionsBarView()
        {
            InitializeComponent();
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first selection comes from the binding at start, not from the user.
            if (e.RemovedItems.Count > 0)
            {
                ((UserActionsBarViewModel)DataContext).SelectionChangedCommand.Execute(null);
            }
        }
    }
}
