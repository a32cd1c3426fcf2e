using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System.Windows.Input;

namespace eFacturaManager.UI.ViewModels
{
    /// <summary>
    /// Shows the "message" parameter; OK closes the dialog.
    /// </summary>
    public class MessageDialogViewModel : BindableBase, IDialogAware
    {
        private string message;

        public string Message
        {
            get { return message; }
            set { SetProperty(ref message, value); }
        }

        /// <summary>
        /// The dialog service uses this as the window title.
        /// </summary>
        public string Title => "eFactura Manager";

        public ICommand OkCommand { get; }

        public event Action<IDialogResult> RequestClose;

        public MessageDialogViewModel()
        {
            // Closing goes through RequestClose: the dialog service records the OK result and
            // closes the window.
            OkCommand = new DelegateCommand(() => RequestClose?.Invoke(new DialogResult(ButtonResult.OK)));
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // If the "message" parameter is missing, the text is null.
            Message = parameters.GetValue<string>("message");
        }
    }
}
