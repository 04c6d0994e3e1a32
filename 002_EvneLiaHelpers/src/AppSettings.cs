/*
 * Defines the settings object that holds scanning, device-log, demo, portal, window and onboarding
 * choices. The constructor only makes the core lists non-null. SetDefaults fills in first-run
 * values from the private default constants and lists. GetDeepCopy produces an editable copy whose
 * main lists are separate from this object's. DefaultDemoDevicesSearchPath must be assigned before
 * SetDefaults, since SetDefaults copies it into DemoDevicesSearchPath.
 */
using System;
using System.Collections.Generic;
using NLog;

namespace EvneLia.Helpers
{
    public class AppSettings : IAppSettings
    {
        private const bool DefaultScanAllPorts = true;
        /// <summary>
        /// Default scan period in milliseconds: 5000 means 5 seconds.
        /// </summary>
        private const int DefaultScanningTimerms = 5000;
        private const bool DefaultDemoMode = false;
        private const int DefaultSelectedPortalURL = 0;
        private const bool DefaultTimeSync = true;
        private const string DefaultPortalUID = "";

        private string _portalUID;
        private string _getLatestAppVersionEndPoint;
        private string _azureStorageAccountKey;
        private string _appVersionType;
        private string _defaultDemoDevicesSearchPath;

        public string AppVersionType {
            get { return _appVersionType; }
            set { _appVersionType = value; }
        }
        public List<string> SelectedCOMPortsToScan { get; set; }

        public List<string> AvailableCOMPortsToScan { get; set; }

        public bool ScanAllPorts { get; set; }

        /// <summary>
        /// SetDefaults fills SelectedBaudRates with one entry per BaudRates entry, in the same
        /// order, so the two lists line up by index.
        /// </summary>
        public List<int> BaudRates { get; set; }
        public List<bool> SelectedBaudRates { get; set; }

        private readonly List<int> DefaultBaudRates = new List<int> { 9600, 38400 };
        private readonly List<string> DefaultDevBetaPortalURLs = new List<string> { "https://devportal.vendor.example", "https://testportal.vendor.example", "https://demoportal.vendor.example", "https://containerportal.vendor.example" };
        private readonly List<string> DefaultMktgPortalURLs = new List<string> { "https://demoportal.vendor.example" };
        private readonly List<string> DefaultLivePortalURLs = new List<string> { "https://live.vendor.example" };
        private readonly List<string> DefaultPreviewReleaseURLs = new List<string> { "https://demoportal.vendor.example", "https://live.vendor.example" };
        /// <summary>
        /// The only portal list that SetDefaults copies into PortalURLs.
        /// </summary>
        private readonly List<string> DefaultV25LiveReleaseURLs = new List<string> { "https://live.vendor.example", "https://portal.vendor.example" };
        private readonly List<string> DefaultLogLevels = new List<string> { "Trace", "Debug", "Info", "Warn", "Error", "Fatal" };

        //NLog - Application logger
        private readonly ILogger applicationLogger = LogManager.GetCurrentClassLogger();

        public int ScanningTimerms { get; set; }
        public bool DeleteDeviceLogs { get; set; }
        public bool TimeSync { get; set; }
        public bool ReadDataLog { get; set; }
        public bool DeleteDataLog { get; set; }
        public bool MuteDevices { get; set; }
        public bool ReadEventLogs { get; set; }
        public bool AllDeviceSettings { get; set; }
        public bool EnableDemoModeSelection { get; set; }
        public bool EnablePortalSelection { get; set; }
        public bool DefaultDeleteDeviceLogs { get; set; }

        public bool DemoMode { get; set; }
        public string DemoDevicesSearchPath { get; set; }
        public List<string> PortalURLs { get; set; }
        public int SelectedPortalURL { get; set; }

        public bool PoolFleetMode { get; set; }
        public bool ManualScanSetting { get; set; }
        public bool BarcodeScanSetting { get; set; }
        public bool AppIsUsingV2Portal { get; set; }

        public string PortalUID
        {
            get { return _portalUID; }
            set { _portalUID = value; }
        }
        public double WindowWidth { get; set; }
        public double WindowHeight { get; set; }
        public double WindowLeft { get; set; }
        public double WindowTop { get; set; }
        public bool WindowMaximized { get; set; }

        public bool DeviceOnboarding { get; set; }
        public bool ManualDeviceOnboarding { get; set; }
        public bool AutomaticDeviceOnboarding { get; set; }

        public Tuple<Guid, string> SelectedBusinessUnitId { get; set; }
        public List<Tuple<Guid, string>> BusinessUnits { get; set; }
        public Guid CustomerId { get; set; }

        public bool IsDeviceOnboardingEnabled { get; set; }

        /// <summary>
        /// Deserialization also runs this constructor, so these lists exist even when the JSON
        /// omits them. BusinessUnits is left null until SetDefaults runs.
        /// </summary>
        public AppSettings()
        {
            SelectedCOMPortsToScan = new List<string>();
            AvailableCOMPortsToScan = new List<string>();
            PortalURLs = new List<string>();
            BaudRates = new List<int>();
            SelectedBaudRates = new List<bool>();
        }

        /// <summary>
        /// Resets settings to first-run values. The lists are replaced with new instances rather
        /// than cleared, so code holding the old lists no longer sees this object's values.
        /// DemoMode, SelectedBusinessUnitId and AvailableCOMPortsToScan keep whatever they held.
        /// </summary>
        public void SetDefaults()
        {
            try
            {
                SelectedCOMPortsToScan = new List<string>();
                BaudRates = new List<int>();
                SelectedBaudRates = new List<bool>();
                // With the two default rates this yields BaudRates [9600, 38400] and
                // SelectedBaudRates [true, true].
                foreach (var b in DefaultBaudRates)
                {
                    BaudRates.Add(b);
                }
                foreach (var d in BaudRates)
                {
                    SelectedBaudRates.Add(true);
                }
                PoolFleetMode = true;
                ManualScanSetting = true;
                BarcodeScanSetting = false;
                ScanAllPorts = DefaultScanAllPorts;
                ScanningTimerms = DefaultScanningTimerms;
                SelectedCOMPortsToScan.Clear();
                TimeSync = DefaultTimeSync;
                ReadDataLog = false;
                DeleteDataLog = false;
                MuteDevices = false;
                ReadEventLogs = true;
                AllDeviceSettings = false;
                // Copies whatever DefaultDemoDevicesSearchPath holds at this moment; if it was
                // never set, the demo path becomes null.
                DemoDevicesSearchPath = DefaultDemoDevicesSearchPath;
                PortalUID = DefaultPortalUID;

                WindowWidth = 1200;
                WindowHeight = 600;
                WindowLeft = 0;
                WindowTop = 0;
                WindowMaximized = false;

                IsDeviceOnboardingEnabled = false;
                DeviceOnboarding = false;
                ManualDeviceOnboarding = false;
                AutomaticDeviceOnboarding = false;
                BusinessUnits = new List<Tuple<Guid, string>>();
                CustomerId = Guid.Empty;

                PortalURLs = new List<string>();
                SelectedPortalURL = DefaultSelectedPortalURL;
                // SelectedPortalURL is 0 here, so AppIsUsingV2Portal comes out false;
                // AppSettingsHandler.UpdateSettings applies the same rule.
                AppIsUsingV2Portal = SelectedPortalURL == 1 ? true : false;
                // PortalURLs ends up holding exactly the two DefaultV25LiveReleaseURLs entries, in
                // order.
                foreach (var p in DefaultV25LiveReleaseURLs)
                {
                    PortalURLs.Add(p);
                }
                DeleteDeviceLogs = true;
                AppVersionType = "Build";
            }
            catch (Exception exception)
            {
                applicationLogger.Error(exception, "Failed to set default settings");
                // Logs and then rethrows with the original stack, so callers such as the settings
                // handler still see the failure.
                throw;
            }
        }

        /// <summary>
        /// Returns a copy for editing. Only the four lists BaudRates, SelectedCOMPortsToScan,
        /// PortalURLs and SelectedBaudRates are duplicated; BusinessUnits and
        /// AvailableCOMPortsToScan still point at this object's lists.
        /// </summary>
        public IAppSettings GetDeepCopy()
        {
            try
            {
                //A shadow copy of user settings is used in the AppSettings dialog window
                IAppSettings returnValue = (IAppSettings)MemberwiseClone();
                // Fresh lists replace the ones MemberwiseClone shared and then take the same
                // elements, so adding or removing items in the copy leaves this object's lists
                // unchanged.
                returnValue.BaudRates = new List<int>();
                returnValue.SelectedCOMPortsToScan = new List<string>();
                returnValue.PortalURLs = new List<string>();
                returnValue.SelectedBaudRates = new List<bool>();
                returnValue.BaudRates.AddRange(BaudRates);
                returnValue.SelectedCOMPortsToScan.AddRange(SelectedCOMPortsToScan);
                returnValue.PortalURLs.AddRange(PortalURLs);
                returnValue.SelectedBaudRates.AddRange(SelectedBaudRates);
                return returnValue;
            }
            catch (Exception exception)
            {
                // {@value1} asks NLog to destructure the whole settings object into the log entry.
                applicationLogger.Error(exception, "Failed to copy settings object {@value1}", this);
                throw;
            }
        }

        /// <summary>
        /// SetDefaults does not set this. AppSettingsHandler assigns it under LocalApplicationData
        /// before defaults are applied and again before virtual device files are copied.
        /// </summary>
        public string DefaultDemoDevicesSearchPath
        {
            get { return _defaultDemoDevicesSearchPath; }
            set { _defaultDemoDevicesSearchPath = value; }
        }
    }
}
