/*
 * Applies one status string to a list of device identifiers.
 */
using System;
using System.Collections.Generic;

namespace AlveRio.V2
{
    public class UpdateDeviceStatusPayload
    {
        public List<Guid> DeviceId { get; set; }
        public string Status { get; set; }
    }
}
