// Stand-in for Prism's view model locator (Prism is not served by NuGet): a view gets the view
// model registered for it, or by convention the one of the same name plus "Model" in the
// ViewModels namespace beside its Views namespace, resolved from the container.
using System;
using System.Collections.Generic;
using System.Windows;
using Prism.Ioc;

namespace Prism.Mvvm
{
    public static class ViewModelLocator
    {
        private static readonly Dictionary<Type, Type> _registered = new Dictionary<Type, Type>();
        private static IContainerProvider _container;

        public static void SetContainer(IContainerProvider container) => _container = container;

        public static void Register(Type viewType, Type viewModelType) => _registered[viewType] = viewModelType;

        /// <summary>Sets the view model as the view's DataContext unless the view already has one.</summary>
        public static void AutoWire(object view)
        {
            if (view is not FrameworkElement element || element.DataContext != null)
            {
                return;
            }
            Type viewModelType = FindViewModelType(view.GetType());
            if (viewModelType != null)
            {
                element.DataContext = _container.Resolve(viewModelType);
            }
        }

        private static Type FindViewModelType(Type viewType)
        {
            if (_registered.TryGetValue(viewType, out var registered))
            {
                return registered;
            }
            string name = viewType.FullName.Replace(".Views.", ".ViewModels.") + "Model";
            return viewType.Assembly.GetType(name);
        }
    }
}
