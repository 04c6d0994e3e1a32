/*
 * Carries a device serial number together with its list of V15 data log files as one payload.
 */
using System.Collections.Generic;
using AlveRio.DataLog;

namespace AlveRio.Core
{
    public class DataLogPayload
    {
        public string SerialNumber { get; set; }
        public List<V15PortableBaseDeviceDataLogFile> DeviceDataLogFiles { get; set; }

        public DataLogPayload()
        {

        }
    }
}
