/*
 * Holds environment options as plain settable properties with no defaults or checks; PortalURLs
 * stays null until something assigns a list, so readers must handle that.
 */
using System.Collections.Generic;

namespace GarleRex.WPF.Services
{
    public class EnvironmentConfig
    {
        public bool DemoModeEnabled { get; set; }
        public bool PortalSelectionEnabled { get; set; }

        public List<string> PortalURLs { get; set; }
        public bool DefaultDeleteDeviceLogs { get; set; }

		public string GetLatestAppVersionURLBaseAddress { get; set;}
        public string AzureStorageAccountKey { get; set; }
		public string AppVersionType { get; set; }

		public string DemoDevicesSearchPath { get; set; }
    }
}
