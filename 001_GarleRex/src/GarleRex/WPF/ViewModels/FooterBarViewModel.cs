/*
 * Backs the footer bar. At construction it shows the selected portal URL, a logo and a version
 * line, and stores a compact version string in AppGlobals.AppVersion. It then subscribes to
 * AppInfoEvent, so every message another view model publishes, such as the removal and refresh
 * notices, becomes ErrorMessage. Setting ErrorMessage to non-empty text shows the footer message
 * and empty or null hides it.
 */
#region USINGS

using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using ConnectCore;
using NLog;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Resources;
using EvneLia.Helpers;
using NLog.Filters;

#endregion

namespace GarleRex.WPF.ViewModels
{
    public class FooterBarViewModel : BindableBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so every instance shares it and each new FooterBarViewModel replaces the stored
        /// aggregator.
        /// </summary>
        public static IEventAggregator _eventAggregator;
        public FooterBarViewModel(IEventAggregator eventAggregator, IAppSettingsHandler appSettingsHandler)
        {
            _appSettings = appSettingsHandler.SettingsData;
            // The PortalURLs lookup uses SelectedPortalURL as key or index and runs outside the
            // try below, so a missing entry throws out of the constructor.
            PortalURL = _appSettings.PortalURLs[_appSettings.SelectedPortalURL];

            CompanyLogo = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Assets/Images/RenrirenBlueWhiteLogo.png"));

            // GetEntryAssembly can return null, for example under some hosts. Then the version
            // text stays null and AppGlobals.AppVersion is not set.
            Version appVersion = Assembly.GetEntryAssembly()?.GetName().Version;

            if (appVersion != null)
            {
                AppGlobals.AppVersion = GetAppVersion(appVersion, _appSettings.AppVersionType);
                // Version 2.5.17 with type "Beta" gives "GarleRex App [Version 2.5 Beta 17]"; the
                // revision part is not shown.
                AppVersionText = $"GarleRex App [Version {appVersion.Major}.{appVersion.Minor} {_appSettings.AppVersionType} {appVersion.Build}]";
            }

            try
            {
                IsVisible = Visibility.Hidden;
                _eventAggregator = eventAggregator;

                // Prism runs this handler on the publishing thread by default, so the footer
                // updates in whatever thread published the message.
                _eventAggregator.GetEvent<AppInfoEvent>().Subscribe(item =>
                {
                    ErrorMessage = item;
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Detailed exception");
            }
        }
        private string _appVersionText;

        private string _errorMessage;

        private Visibility _isVisible;

        private object _companyLogo;

        public object CompanyLogo
        {
            get { return _companyLogo; }

            set { SetProperty(ref _companyLogo, value); }
        }

        private string _portalUrl;

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public string PortalURL { get => _portalUrl; set { _portalUrl = value; RaisePropertyChanged(nameof(PortalURL)); } }
        private IAppSettings _appSettings;

        public string ErrorMessage
        {
            get { return _errorMessage; }

            // The visibility follows the message on each set, so publishing an empty string
            // through AppInfoEvent hides the footer message.
            set
            {
                SetProperty(ref _errorMessage, value);

                if (!string.IsNullOrEmpty(ErrorMessage))
                    IsVisible = Visibility.Visible;
                else
                    IsVisible = Visibility.Hidden;
            }
        }

        public Visibility IsVisible
        {
            get { return _isVisible; }

            set { SetProperty(ref _isVisible, value); }
        }

        public string AppVersionText
        {
            get { return _appVersionText; }

            set { SetProperty(ref _appVersionText, value); }
        }


        private string GetAppVersion(Version appVersion, string appVersionType)
        {
            // Doubled braces produce literal braces: version 2.5.17 with type "Beta" gives
            // "{maj:2,min:5,bld:17,typ:Beta}".
            return $"{{maj:{appVersion.Major},min:{appVersion.Minor},bld:{appVersion.Build},typ:{appVersionType}}}";
        }

    }
}
