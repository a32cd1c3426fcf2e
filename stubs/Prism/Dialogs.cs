// Stand-in for Prism.Services.Dialogs from the Prism library, which is not served here. A dialog
// is a window hosting the view registered under its name, with its view model as DataContext.
using Prism.Ioc;
using System.Collections;
using System.Windows;

namespace Prism.Services.Dialogs
{
    public enum ButtonResult
    {
        None,
        OK
    }

    public interface IDialogParameters
    {
        T GetValue<T>(string key);
    }

    public class DialogParameters : IDialogParameters, IEnumerable
    {
        private readonly Dictionary<string, object> _values = new();

        public void Add(string key, object value) => _values[key] = value;

        public T GetValue<T>(string key) => _values.TryGetValue(key, out var value) ? (T)value : default;

        public IEnumerator GetEnumerator() => _values.GetEnumerator();
    }

    public interface IDialogResult
    {
        ButtonResult Result { get; }
    }

    public class DialogResult : IDialogResult
    {
        public DialogResult(ButtonResult result = ButtonResult.None)
        {
            Result = result;
        }

        public ButtonResult Result { get; }
    }

    public interface IDialogAware
    {
        string Title { get; }
        event Action<IDialogResult> RequestClose;
        void OnDialogOpened(IDialogParameters parameters);
    }

    public interface IDialogService
    {
        void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback);
    }

    public class DialogService : IDialogService
    {
        private readonly Container _container;

        public DialogService(IContainerProvider container)
        {
            _container = (Container)container;
        }

        /// <summary>
        /// Shows the dialog without blocking; the callback runs when its window closes.
        /// </summary>
        public void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            var view = (FrameworkElement)_container.Resolve(_container.Views[name]);
            var viewModel = (IDialogAware)_container.Resolve(_container.DialogViewModels[name]);
            view.DataContext = viewModel;
            var window = new Window
            {
                Content = view,
                Title = viewModel.Title,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current.MainWindow
            };
            IDialogResult result = new DialogResult();
            viewModel.RequestClose += r =>
            {
                result = r;
                window.Close();
            };
            window.Closed += (s, e) => callback?.Invoke(result);
            viewModel.OnDialogOpened(parameters);
            window.Show();
        }
    }
}
