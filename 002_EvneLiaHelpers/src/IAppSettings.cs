/*
 * Defines the settings contract that AppSettings implements and that AppSettingsHandler reads,
 * writes and updates. The handler serializes through this interface, so members marked JsonIgnore
 * live in memory only and are absent from the settings file. SetDefaults and GetDeepCopy are the
 * only operations besides plain properties.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using NLog;

namespace EvneLia.Helpers
{
    public interface IAppSettings
    {
        /// <summary>
        /// Not saved to the file, so a value set by SetDefaults is absent after the next load from
        /// file.
        /// </summary>
        [JsonIgnore]
        public string AppVersionType { get; set; }

        public List<string> SelectedCOMPortsToScan { get; set; }

        [JsonIgnore]
        public List<string> AvailableCOMPortsToScan { get; set; }

        public bool ScanAllPorts { get; set; }

        /// <summary>
        /// BaudRates and SelectedBaudRates are saved side by side; SetDefaults gives them equal
        /// length.
        /// </summary>
        public List<int> BaudRates { get; set; }
        public List<bool> SelectedBaudRates { get; set; }



        public int ScanningTimerms { get; set; }
        public bool DeleteDeviceLogs { get; set; }

        public bool TimeSync { get; set; }
        public bool ReadEventLogs { get; set; }
        [JsonIgnore] 
        public bool DefaultDeleteDeviceLogs { get; set; }
        public bool ReadDataLog { get; set; }
        public bool DeleteDataLog { get; set; }
        public bool MuteDevices { get; set; }
        public bool AllDeviceSettings { get; set; }
        [JsonIgnore]
        public bool EnableDemoModeSelection { get; set; }
        [JsonIgnore]
        public bool EnablePortalSelection { get; set; }

        public bool DemoMode { get; set; }

        public bool PoolFleetMode { get; set; }
        public bool ManualScanSetting { get; set; }
        public bool BarcodeScanSetting { get; set; }

        public string DemoDevicesSearchPath { get; set; }
        public List<string> PortalURLs { get; set; }
        /// <summary>
        /// An int, not a URL; AppSettings and AppSettingsHandler set AppIsUsingV2Portal true only
        /// when it equals 1.
        /// </summary>
        public int SelectedPortalURL { get; set; }
        public void SetDefaults();

        public string PortalUID { get; set; }

        public double WindowWidth { get; set; }
        public double WindowHeight { get; set; }
        public double WindowLeft { get; set; }
        public double WindowTop { get; set; }
        public bool WindowMaximized { get; set; }
        public IAppSettings GetDeepCopy();
        /// <summary>
        /// Not saved; AppSettingsHandler recomputes it before it is needed.
        /// </summary>
        [JsonIgnore]
        public string DefaultDemoDevicesSearchPath { get; set; }
        public bool AppIsUsingV2Portal { get; set; }
        public bool IsDeviceOnboardingEnabled { get; set; }

        public bool DeviceOnboarding { get; set; }
        public bool ManualDeviceOnboarding { get; set; }
        public bool AutomaticDeviceOnboarding { get; set; }

        /// <summary>
        /// A Guid paired with a string; UpdateSettings copies this tuple reference as it is.
        /// </summary>
        public Tuple<Guid, string> SelectedBusinessUnitId { get; set; }
        public List<Tuple<Guid, string>> BusinessUnits { get; set; }
        public Guid CustomerId { get; set; }


    }
}
