// Stand-in for the Prism.Forms package and its container (not served here): registrations and
// constructor injection. A type is made with its constructor of the most parameters that can all
// be resolved; a concrete class need not be registered, unless it is a Xamarin.Forms element.
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Common;
using Xamarin.Forms;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance<TInterface>(TInterface instance);

        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;

        IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom;
    }

    public static class ContainerRegistryExtensions
    {
        /// <summary>
        /// Registers the page under its class name or the given name, with its view model by name
        /// convention (ZenroTix.Views.XPage: ZenroTix.ViewModels.XPageViewModel).
        /// </summary>
        public static void RegisterForNavigation<TView>(this IContainerRegistry containerRegistry, string name = null) where TView : Page
        {
            ((Container)containerRegistry).Pages[name ?? typeof(TView).Name] = typeof(TView);
        }

        public static void RegisterForNavigation<TView, TViewModel>(this IContainerRegistry containerRegistry, string name = null) where TView : Page
        {
            var container = (Container)containerRegistry;
            container.Pages[name ?? typeof(TView).Name] = typeof(TView);
            container.ViewModels[typeof(TView)] = typeof(TViewModel);
        }
    }

    public class Container : IContainerProvider, IContainerRegistry
    {
        readonly Dictionary<Type, Func<Container, object>> _factories = new Dictionary<Type, Func<Container, object>>();

        internal Dictionary<string, Type> Pages { get; } = new Dictionary<string, Type>();

        internal Dictionary<Type, Type> ViewModels { get; } = new Dictionary<Type, Type>();

        public IContainerRegistry RegisterInstance<TInterface>(TInterface instance)
        {
            _factories[typeof(TInterface)] = _ => instance;
            return this;
        }

        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        {
            object instance = null;
            _factories[typeof(TFrom)] = c => instance ?? (instance = c.Create(typeof(TTo), null));
            return this;
        }

        public IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom
        {
            _factories[typeof(TFrom)] = c => c.Create(typeof(TTo), null);
            return this;
        }

        public object Resolve(Type type) => Resolve(type, null);

        /// <summary>
        /// An override stands for its type, e.g. the navigation service of the page a view model is
        /// made for.
        /// </summary>
        internal object Resolve(Type type, object @override)
        {
            if (@override != null && type.IsInstanceOfType(@override))
                return @override;
            if (_factories.TryGetValue(type, out var factory))
                return factory(this);
            return Create(type, @override);
        }

        internal Type FindViewModel(Type viewType)
        {
            if (ViewModels.TryGetValue(viewType, out var viewModelType))
                return viewModelType;

            var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            name += name.EndsWith("View") ? "Model" : "ViewModel";
            return viewType.Assembly.GetType(name);
        }

        bool CanResolve(Type type, object @override)
        {
            return (@override != null && type.IsInstanceOfType(@override))
                || _factories.ContainsKey(type)
                || (type.IsClass && !type.IsAbstract && type != typeof(string) && !typeof(BindableObject).IsAssignableFrom(type)
                    && Constructor(type, @override) != null);
        }

        System.Reflection.ConstructorInfo Constructor(Type type, object @override)
        {
            return type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p.ParameterType, @override)));
        }

        object Create(Type type, object @override)
        {
            var constructor = Constructor(type, @override)
                ?? throw new InvalidOperationException($"Cannot resolve {type.FullName}.");
            var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType, @override)).ToArray();
            return constructor.Invoke(arguments);
        }
    }
}
