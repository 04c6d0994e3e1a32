/*
 * Bundles a device's serial number with its active channel count, logging interval,
 * threshold-logging flag and per-channel V15 configurations as one payload.
 */
using System.Collections.Generic;
using AlveRio.DeviceConfig;

namespace AlveRio.Core
{
    public class DeviceConfigPayload
    {
        public string SerialNumber { get; set; }
        public int NumberofActiveChannels { get; set; }
        public uint DataLoggingInterval{ get; set; }
        public bool IsThresholdLoggingEnabled { get; set; }
        public List<V15ChannelConfiguration> ChannelInfo { get; set; }

        public DeviceConfigPayload()
        {

        }
    }
}
