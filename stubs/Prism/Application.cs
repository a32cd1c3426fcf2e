// Stand-in for Prism's WPF start (PrismApplication, ViewModelLocator) from the Prism library,
// which is not served here.
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using System.Windows;

namespace Prism
{
    public abstract class PrismApplication : Application
    {
        protected IContainerProvider Container { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var container = new Container();
            container.RegisterSingleton<IEventAggregator, EventAggregator>();
            container.RegisterSingleton<IRegionManager, RegionManager>();
            container.RegisterSingleton<IDialogService, DialogService>();
            RegisterTypes(container);
            container.Build();
            ContainerLocator.Container = container;
            Container = container;

            MainWindow = CreateShell();
            OnInitialized();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract Window CreateShell();

        protected virtual void OnInitialized()
        {
            MainWindow.Show();
        }
    }
}

namespace Prism.Mvvm
{
    /// <summary>
    /// AutoWireViewModel="True" on a view X in a ".Views" namespace sets its DataContext to XViewModel
    /// (XModel when X ends in "View") from the ".ViewModels" namespace of the same assembly, made by
    /// the container.
    /// </summary>
    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), new PropertyMetadata(false, OnAutoWireChanged));

        public static bool GetAutoWireViewModel(DependencyObject element) => (bool)element.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(DependencyObject element, bool value) => element.SetValue(AutoWireViewModelProperty, value);

        private static void OnAutoWireChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement view && (bool)e.NewValue && ContainerLocator.Container != null)
            {
                var viewType = view.GetType();
                var name = viewType.FullName.Replace(".Views.", ".ViewModels.") + (viewType.Name.EndsWith("View") ? "Model" : "ViewModel");
                view.DataContext = ContainerLocator.Container.Resolve(viewType.Assembly.GetType(name, true));
            }
        }
    }
}
