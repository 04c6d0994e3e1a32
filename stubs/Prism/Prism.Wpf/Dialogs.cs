// Stand-in for Prism's dialog service (Prism is not served by NuGet), written from this program's
// calls: a dialog registered by its view's name opens modally in a window around the view, with
// its view model as DataContext, and reports the result the view model closes with.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using Prism.Ioc;
using Prism.Mvvm;
using Unity;

namespace Prism.Services.Dialogs
{
    public enum ButtonResult
    {
        Cancel = 2,
        No = 7,
        None = 0,
        OK = 1
    }

    public interface IDialogParameters
    {
        void Add(string key, object value);

        T GetValue<T>(string key);
    }

    public class DialogParameters : IDialogParameters, IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>
        /// Adding a key again overwrites its value here, whereas Prism's parameters keep every
        /// entry and GetValue returns the first one added.
        /// </summary>
        public void Add(string key, object value) => _values[key] = value;

        /// <summary>A missing key or a null value gives the type's default; other values are converted to T.</summary>
        public T GetValue<T>(string key)
        {
            if (!_values.TryGetValue(key, out object value) || value == null)
            {
                return default;
            }
            if (value is T typed)
            {
                return typed;
            }
            return (T)Convert.ChangeType(value, typeof(T));
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IDialogResult
    {
        IDialogParameters Parameters { get; }

        ButtonResult Result { get; }
    }

    public class DialogResult : IDialogResult
    {
        public DialogResult(ButtonResult result) : this(result, new DialogParameters())
        {
        }

        public DialogResult(ButtonResult result, IDialogParameters parameters)
        {
            Result = result;
            Parameters = parameters ?? new DialogParameters();
        }

        public IDialogParameters Parameters { get; }

        public ButtonResult Result { get; }
    }

    public interface IDialogAware
    {
        string Title { get; }

        event Action<IDialogResult> RequestClose;

        bool CanCloseDialog();

        void OnDialogClosed();

        void OnDialogOpened(IDialogParameters parameters);
    }

    public interface IDialogService
    {
        void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
    }

    public class DialogService : IDialogService
    {
        private readonly IContainerProvider _container;

        public DialogService(IContainerProvider container)
        {
            _container = container;
        }

        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            var view = (FrameworkElement)((Prism.Unity.UnityContainerExtension)_container).Instance.Resolve<object>(name);
            ViewModelLocator.AutoWire(view);
            // A view model that is not IDialogAware throws InvalidOperationException here, where
            // Prism's dialog service throws NullReferenceException.
            var viewModel = view.DataContext as IDialogAware
                ?? throw new InvalidOperationException($"The view model of dialog {name} does not implement IDialogAware.");

            var window = new Window
            {
                Content = view,
                DataContext = viewModel,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            window.SetBinding(Window.TitleProperty, new Binding(nameof(IDialogAware.Title)));
            if (Application.Current?.MainWindow != null && Application.Current.MainWindow != window && Application.Current.MainWindow.IsLoaded)
            {
                window.Owner = Application.Current.MainWindow;
            }

            IDialogResult result = null;
            Action<IDialogResult> requestClose = r =>
            {
                result = r;
                window.Close();
            };
            viewModel.RequestClose += requestClose;
            window.Closing += (s, e) => e.Cancel = !viewModel.CanCloseDialog();
            window.Closed += (s, e) =>
            {
                viewModel.RequestClose -= requestClose;
                viewModel.OnDialogClosed();
            };

            viewModel.OnDialogOpened(parameters ?? new DialogParameters());
            window.ShowDialog();
            callback?.Invoke(result ?? new DialogResult(ButtonResult.None));
        }
    }
}

namespace Prism.Ioc
{
    public static class DialogRegistryExtensions
    {
        /// <summary>Registers the dialog under its view's type name, with its view model.</summary>
        public static void RegisterDialog<TView, TViewModel>(this IContainerRegistry containerRegistry)
            where TView : FrameworkElement
        {
            containerRegistry.GetContainer().RegisterType<object, TView>(typeof(TView).Name);
            ViewModelLocator.Register(typeof(TView), typeof(TViewModel));
        }
    }
}
