/*
 * Settable options for port scanning: whether to scan all ports or a listed set, baud rates,
 * interval and start delay values, and a search path for virtual devices.
 */
using System.Collections.Generic;

namespace ConnectCore
{
    public class ScanningOptions
    {
        public bool ScanAllPorts { get; set; }
        public List<string> PortsToScan { get; set; }
        public List<int> BaudRates { get; set; }
        public int ScanningIntervalms { get; set; }
        public int ScanningStartDelayms { get; set; }
        public string VirtualDeviceSearchPath { get; set; }
    }
}
