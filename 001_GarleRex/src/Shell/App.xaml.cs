/*
 * Starts the WPF application on Prism with a Unity container. OnStartup first closes a second
 * running instance, then Prism calls RegisterTypes, which resolves the settings handler in the
 * middle of registration so that the live-release environment values can be put on the shared
 * settings singleton before the demo-mode flag picks the communicator. Environment setup also
 * fills process-wide AppGlobals values and sets en-GB number formatting on the current thread.
 * CreateShell then resolves ShellView, which receives the same settings handler singleton, and
 * ConnectMainModule is loaded from the module catalog.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using EvneLia.Helpers;
using AlveRio.Devices;
using AlveRio.PortalCommunication;
using AlveRio.Services;
using AlveRio.V2;
using AlveRio.V2.Helpers;
using GarleRex.WPF;
using GarleRex.WPF.Modules;
using AlveRio.Communicators;
using AlveRio.Interfaces;
using ConnectCore.Interfaces;
using GarleRex.WPF.Services;
using Microsoft.Extensions.Configuration;
using NLog;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using Unity;
using Unity.Resolution;
using Microsoft.Extensions.Configuration.Json;
using System.IO;
using Microsoft.Extensions.Configuration.EnvironmentVariables;
using Microsoft.Identity.Client.Cache;

namespace Shell
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Prism.Unity.PrismApplication
    {
        private readonly Logger applicationLogger = NLog.LogManager.GetCurrentClassLogger();
        public App()
        {
            applicationLogger.Info("App starting");
        }
        /// <summary>
        /// The instance check runs before base.OnStartup, so a duplicate process exits before Prism
        /// builds the container or shows the shell.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            CheckForMultipleProcesses();
            base.OnStartup(e);
        }

        private void App_Exit(object sender, ExitEventArgs e)
        {
            applicationLogger.Info("App exiting. Exit code {value1}", e.ApplicationExitCode);
        }
      
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            applicationLogger.Info("App exiting. Exit code {value1}", e.ApplicationExitCode);
        }

        protected override Window CreateShell()
        {
            // Prism calls this after RegisterTypes, so ShellView's IAppSettingsHandler dependency
            // is the singleton that environment setup has already changed.
            return Container.Resolve<Views.ShellView>();
        }

        private void CheckForMultipleProcesses()
        {
            Process proc = Process.GetCurrentProcess();
            // Processes are matched by name only, and the count includes this process, so a second
            // launch sees 2 and stops while a lone instance sees 1 and goes on.
            int count = Process.GetProcesses().Where(p => p.ProcessName == proc.ProcessName).Count();
            if (count > 1)
            {
                MessageBox.Show($". {count} processes found. Only one application instance can run at a time. " +
                             $"Make sure to close any instance of this application running already. {Environment.NewLine}Use Task Manager to see running processes", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // The process ends with exit code 0 right after the user dismisses the message.
                Environment.Exit(0);
            }
        }

        private IConfigurationRoot GetEnvironmentConfig()
        {
            // appsettings.json is looked up in the current working directory and may be missing;
            // environment variables are added after it, so they override keys with the same name.
            var builder = new ConfigurationBuilder()
     .SetBasePath(Directory.GetCurrentDirectory()) // Set the base path to the current directory
     .AddJsonFile($"appsettings.json", optional: true, reloadOnChange: true) // Choose the appropriate settings file
    .AddEnvironmentVariables(); // Add environment variables as well
            return builder.Build();
        }

        private void ConfigureAppSettingsForEnvironment(IConfigurationRoot config, IAppSettings appSettings)
        {
            // The live-release setup is applied unconditionally, whatever the configuration holds.
            applicationLogger.Info("App build is V2 Live Portal Release");
            SetupV25LiveReleaseEnvironment(config, appSettings);
            // Culture is set on the current thread only, with two decimal digits and a "."
            // separator, so 1234.5.ToString("N") gives "1,234.50".
            var cultureInfo = new CultureInfo("en-GB", false);
            cultureInfo.NumberFormat.NumberDecimalDigits = 2;
            cultureInfo.NumberFormat.NumberDecimalSeparator = ".";
            Thread.CurrentThread.CurrentCulture = cultureInfo;
        }

        private void SetupPreviewReleaseEnvironment(IConfigurationRoot config, IAppSettings appSettings)
        {
        }

        private void SetupLiveReleaseEnvironment(IConfigurationRoot config, IAppSettings appSettings)
        {
        }

        private void SetupMktgReleaseEnvironment(IConfigurationRoot config, IAppSettings appSettings)
        {
        }

        private void SetupV2Environment(IConfigurationRoot config, IAppSettings appSettings)
        {
        }

        private void SetupV25BetaEnvironment(IConfigurationRoot config, IAppSettings appSettings)
        {
        }
        private void SetupDevEnvironment(IConfigurationRoot config, IAppSettings appSettings)
        {
        }

        /// <summary>
        /// Fills AppGlobals static values and copies the portal URL list and version type onto the
        /// settings object that RegisterTypes passes in.
        /// </summary>
        private void SetupV25LiveReleaseEnvironment(IConfigurationRoot config, IAppSettings appSettings)
        {
            applicationLogger.Debug("Setting up V2 Portal Live release environment");
            var live = new EnvironmentConfig();

            live.DemoModeEnabled = false;
            live.PortalSelectionEnabled = true;
            live.DefaultDeleteDeviceLogs = true;
            live.PortalURLs = new List<string>();
            live.PortalURLs.Add("https://live.portal.example");
            live.PortalURLs.Add("https://portal.example");
            live.AppVersionType = "Build";
            AppGlobals.AzureStorageAccountName = "<storage-account-name>";
            AppGlobals.AzureStorageAccountKey = "<storage-account-key>";
            AppGlobals.AzureStorageShareName = "connectpcappliveupdates";
            AppGlobals.AzureStorageAccountConnString = "DefaultEndpointsProtocol=https;AccountName=<storage-account-name>;AccountKey=<storage-account-key>;EndpointSuffix=core.windows.net";
            AppGlobals.EnableDataLogFeature = true;
            appSettings.AppVersionType = "Build";

            AppGlobals.EnableDeviceOnboardingFeature = true;

            if (live.PortalURLs.Count > 0)
            {
                // appSettings gets a new list filled in the same order, so the first URL stays
                // first and the two lists are not shared.
                appSettings.PortalURLs = new List<string>();
                applicationLogger.Debug("Env config portal URLS are {@value1}", live.PortalURLs);
                foreach (string url in live.PortalURLs)
                {
                    appSettings.PortalURLs.Add(url);
                }
            }
        }
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            //Force our AzureAD services to be registered as singletons
            containerRegistry.RegisterSingleton<AzureAdB2CLogin>();
            containerRegistry.RegisterSingleton<BusinessUnitHelper>();

            //Force app setting readers to be registered as singletons
            containerRegistry.RegisterSingleton<IAppSettings, AppSettings>();
            containerRegistry.RegisterSingleton<IAppSettingsHandler, AppSettingsHandler>();
            containerRegistry.Register(typeof(PortableDeviceFactory));            
            // The handler is resolved from the same container it was registered in as a singleton,
            // so changes made to SettingsData here persist in the instance injected later.
            IAppSettingsHandler ash = containerRegistry.GetContainer().Resolve<IAppSettingsHandler>();
            IAppSettings appSettings = ash.SettingsData;


            IConfigurationRoot config = GetEnvironmentConfig();
            ConfigureAppSettingsForEnvironment(config, appSettings);

            // Register without Singleton gives a new communicator on each resolve; demo mode
            // chooses the virtual communicator, otherwise the USB serial one.
            if (appSettings.DemoMode)
            {
                containerRegistry.Register<IPortableCommunicator, CommunicatorVirtual>();
            }
            else
            {
                containerRegistry.Register<IPortableCommunicator, CommunicatorUSBSerPort>();
            }

            // Each portal manager and its operator services are singletons, so every consumer
            // shares one instance per type.
            containerRegistry.RegisterSingleton<IV2PortalManager, V2PortalManager>();
            containerRegistry.RegisterSingleton<V2OperatorServices>();

            containerRegistry.RegisterSingleton<IPortalManager, PortalManager>();
            containerRegistry.RegisterSingleton<OperatorServices>();

            containerRegistry.RegisterSingleton<IGenericPortalManager, GenericPortalManager>();
            containerRegistry.RegisterSingleton<IGenericOperatorServices, GenericOperatorServices>();

        }

        protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
            base.ConfigureModuleCatalog(moduleCatalog);

            // The base catalog setup runs first, then ConnectMainModule is added.
            moduleCatalog.AddModule<ConnectMainModule>();
        }

        private void ConfigureAppSettings(
            IAppSettingsHandler appSettingsHandler,
            EnvironmentConfig env
            )
        {
            IAppSettings appSettings = appSettingsHandler.SettingsData;
            appSettings.EnableDemoModeSelection = env.DemoModeEnabled;
            appSettings.EnablePortalSelection = env.PortalSelectionEnabled;
            appSettings.PortalURLs = env.PortalURLs;
            appSettings.DefaultDeleteDeviceLogs = env.DefaultDeleteDeviceLogs;
            appSettings.AppVersionType = env.AppVersionType;
            appSettings.DemoDevicesSearchPath = env.DemoDevicesSearchPath;
            appSettingsHandler.WriteSettingsToFile();
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs args)
        {
            // The exception is logged before the message box so the log holds the details the
            // message refers to.
            applicationLogger.Error(args.Exception, "Unhandled exception");
            MessageBox.Show("An unexpected exception has occurred. Shutting down the application. Please check the log file for more details.");
            // Marking it handled stops WPF's default crash handling, and the process then exits
            // with code 0.
            args.Handled = true;
            Environment.Exit(0);
        }
    }
}
