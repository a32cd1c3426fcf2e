// Stand-in for Prism.Ioc from the Prism library, which is not served here. The container is
// Microsoft.Extensions.DependencyInjection.
using Microsoft.Extensions.DependencyInjection;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);
        T Resolve<T>();
    }

    public interface IContainerRegistry
    {
        IContainerRegistry Register<TFrom, TTo>() where TFrom : class where TTo : class, TFrom;
        IContainerRegistry Register(Type from, Type to);
        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TFrom : class where TTo : class, TFrom;
        IContainerRegistry RegisterSingleton<T>() where T : class;
        IContainerRegistry RegisterInstance<T>(T instance) where T : class;
        IContainerRegistry RegisterForNavigation<TView>();
        IContainerRegistry RegisterDialog<TView, TViewModel>();
    }

    /// <summary>
    /// Holds the registrations, the views registered for navigation and dialogs (by their type
    /// name), and resolves from the built provider. A type that is not registered is made with
    /// its constructor's parameters resolved from the container.
    /// </summary>
    public class Container : IContainerRegistry, IContainerProvider
    {
        private readonly ServiceCollection _services = new();
        private IServiceProvider _provider;

        public Dictionary<string, Type> Views { get; } = new();
        public Dictionary<string, Type> DialogViewModels { get; } = new();

        public IContainerRegistry Register<TFrom, TTo>() where TFrom : class where TTo : class, TFrom => Register(typeof(TFrom), typeof(TTo));

        public IContainerRegistry Register(Type from, Type to)
        {
            _services.AddTransient(from, to);
            return this;
        }

        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TFrom : class where TTo : class, TFrom
        {
            _services.AddSingleton<TFrom, TTo>();
            return this;
        }

        public IContainerRegistry RegisterSingleton<T>() where T : class
        {
            _services.AddSingleton<T>();
            return this;
        }

        public IContainerRegistry RegisterInstance<T>(T instance) where T : class
        {
            _services.AddSingleton(instance);
            return this;
        }

        /// <summary>
        /// Prism also registers the view in the container under this name; here it only goes into
        /// Views, so resolving it falls to ActivatorUtilities.
        /// </summary>
        public IContainerRegistry RegisterForNavigation<TView>()
        {
            Views[typeof(TView).Name] = typeof(TView);
            return this;
        }

        public IContainerRegistry RegisterDialog<TView, TViewModel>()
        {
            Views[typeof(TView).Name] = typeof(TView);
            DialogViewModels[typeof(TView).Name] = typeof(TViewModel);
            return this;
        }

        public void Build()
        {
            _services.AddSingleton<IContainerProvider>(this);
            _provider = _services.BuildServiceProvider();
        }

        public object Resolve(Type type)
        {
            return _provider.GetService(type) ?? ActivatorUtilities.CreateInstance(_provider, type);
        }

        public T Resolve<T>() => (T)Resolve(typeof(T));
    }

    public static class ContainerLocator
    {
        public static Container Container { get; set; }
    }
}
