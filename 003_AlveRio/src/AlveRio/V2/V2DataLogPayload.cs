/*
 * Upload body for one device's data log files, plus an UploadHistory of client type, service
 * center details and coordinates that the event and calibration payloads reuse.
 */
using AlveRio.DataLog;
using System;
using System.Collections.Generic;

namespace AlveRio.V2
{
    public class V2DataLogPayload
    {
        public V2DataLogPayload()
        {
            // Only uploadHistory is pre-created; dataLogFiles stays null until set.
            uploadHistory = new UploadHistory();
        }
        public Guid deviceId { get; set; }
        public List<PortableBaseDeviceDataLogFile> dataLogFiles { get; set; }
        public UploadHistory uploadHistory { get; set; }
    }

    public class UploadHistory
    {
        public string clientType { get; set; }
        public string serviceCenterName { get; set; }
        public string serviceCenterIpAddress { get; set; }
        public string serviceCenterOperatorName { get; set; }
        /// <summary>
        /// Latitude and longitude are ints, so they hold whole numbers only.
        /// </summary>
        public int latitude { get; set; }
        public int longitude { get; set; }

    }
}
