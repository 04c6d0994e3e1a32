/*
 * Prism module that, once loaded, registers the application's dialogs with the container and
 * places the top bar, footer and main connect views into their named regions. Prism calls
 * RegisterTypes before OnInitialized, and the settings are read once in the constructor, so the
 * portal flag is fixed for the module's lifetime.
 */
using GarleRex.WPF.Views;
using EvneLia.Helpers;
using NLog;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Unity;
using GarleRex.WPF.ViewModels;
using GarleRex.WPF.Modules;

namespace GarleRex.WPF
{
    public class ConnectMainModule : IModule
    {
        private IAppSettings _appSettings;

        public ConnectMainModule(IAppSettingsHandler appSettingsHandler)
        {
            _appSettings = appSettingsHandler.SettingsData;
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            RegionManager regionManager = containerProvider.Resolve<RegionManager>();

            regionManager.RegisterViewWithRegion("TopRegion", typeof(TopBarView));
            regionManager.RegisterViewWithRegion("BottomRegion", typeof(FooterBarView));

            regionManager.RegisterViewWithRegion("MainRegion", typeof(ConnectMainView));
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterDialog<SettingsView, SettingsViewModel>();
            containerRegistry.RegisterDialog<DeviceDataSummaryView, DeviceDataSummaryViewModel>();
            containerRegistry.RegisterDialog<OperatorListView, OperatorListViewModel>();
            containerRegistry.RegisterDialog<DeviceOnboardingView, DeviceOnboardingViewModel>();

            // The login dialog is registered only for the older portal, so it is not in the
            // container when the V2 flag is set.
            if(_appSettings.AppIsUsingV2Portal == false)
            {
                containerRegistry.RegisterDialog<LoginView, LoginViewModel>();
            }            
        }
    }
}
