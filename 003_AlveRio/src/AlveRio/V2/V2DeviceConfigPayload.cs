/*
 * Configuration sent for one device: active channel count, logging interval, threshold logging
 * flag and per-channel settings.
 */
using ConnectCore.Interfaces;
using System;
using System.Collections.Generic;
using AlveRio.DeviceConfig;

namespace AlveRio.V2
{
    public class V2DeviceConfigPayload
    {
        public Guid deviceId { get; set; }
        public int numberOfActiveChannels { get; set; }
        /// <summary>
        /// The interval is a uint, so it cannot hold a negative value.
        /// </summary>
        public uint dataLoggingInterval { get; set; }
        public bool isThresholdLoggingEnabled { get; set; }
        public List<ChannelConfiguration> deviceChanelConfigDetails { get; set; }
    }
}
