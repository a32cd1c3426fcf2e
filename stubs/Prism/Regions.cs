// Stand-in for Prism.Regions from the Prism library, which is not served here. A region is a
// ContentControl named with the attached property RegionName; it keeps the views navigated to.
using Prism.Ioc;
using System.Windows;
using System.Windows.Controls;

namespace Prism.Regions
{
    public interface IRegionManager
    {
        void RequestNavigate(string regionName, string source);
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        private static readonly Dictionary<string, ContentControl> Regions = new();
        private static readonly Dictionary<string, List<FrameworkElement>> RegionViews = new();

        public static string GetRegionName(DependencyObject element) => (string)element.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject element, string value) => element.SetValue(RegionNameProperty, value);

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ContentControl control && e.NewValue is string name)
            {
                Regions[name] = control;
                RegionViews[name] = new List<FrameworkElement>();
            }
        }

        private readonly Container _container;

        public RegionManager(IContainerProvider container)
        {
            _container = (Container)container;
        }

        /// <summary>
        /// Reuses a view of that name already in the region when its view model is not
        /// INavigationAware or answers IsNavigationTarget true; else makes the registered view.
        /// </summary>
        public void RequestNavigate(string regionName, string source)
        {
            var region = Regions[regionName];
            var views = RegionViews[regionName];
            var context = new NavigationContext(new Uri(source, UriKind.Relative));

            var view = views.FirstOrDefault(v => v.GetType().Name == source
                && (v.DataContext is not INavigationAware aware || aware.IsNavigationTarget(context)));
            if (view == null)
            {
                view = (FrameworkElement)_container.Resolve(_container.Views[source]);
                views.Add(view);
            }

            if ((region.Content as FrameworkElement)?.DataContext is INavigationAware leaving)
            {
                leaving.OnNavigatedFrom(context);
            }

            region.Content = view;
            (view.DataContext as INavigationAware)?.OnNavigatedTo(context);
        }
    }
}
