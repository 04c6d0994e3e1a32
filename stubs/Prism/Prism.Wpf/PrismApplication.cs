// Stand-in for Prism's WPF application over Unity (Prism is not served by NuGet), written from this
// program's calls: it builds the served Unity container, registers the types, loads the module
// catalog, creates the shell, fills its regions and shows it.
using System.Windows;
using System.Windows.Markup;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Unity")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]

namespace Prism.Unity
{
    public abstract class PrismApplication : Application
    {
        public IContainerProvider Container { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The container is always a new Unity container here; Prism lets a subclass supply its
            // own by overriding CreateContainerExtension.
            var containerExtension = new UnityContainerExtension();
            Container = containerExtension;
            ViewModelLocator.SetContainer(containerExtension);

            var regionManager = new RegionManager(containerExtension);
            var moduleCatalog = new ModuleCatalog();
            // Only these services are registered before RegisterTypes; Prism also registers its
            // module manager and region navigation types, which are absent here.
            containerExtension.RegisterSingleton(typeof(IEventAggregator), typeof(EventAggregator));
            containerExtension.RegisterInstance(typeof(RegionManager), regionManager);
            containerExtension.RegisterInstance(typeof(IRegionManager), regionManager);
            containerExtension.RegisterSingleton(typeof(IDialogService), typeof(DialogService));
            containerExtension.RegisterInstance(typeof(IModuleCatalog), moduleCatalog);

            RegisterTypes(containerExtension);
            ConfigureModuleCatalog(moduleCatalog);

            Window shell = CreateShell();
            if (shell != null)
            {
                ViewModelLocator.AutoWire(shell);
                MainWindow = shell;
                regionManager.AttachRegions(shell);
            }

            foreach (var moduleType in moduleCatalog.ModuleTypes)
            {
                var module = (IModule)containerExtension.Resolve(moduleType);
                module.RegisterTypes(containerExtension);
                module.OnInitialized(containerExtension);
            }

            shell?.Show();
        }

        protected abstract Window CreateShell();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
        }
    }
}
