/*
 * Plain property containers for portable device data logs, with no behavior of their own.
 * V15PortableBaseDeviceDataLogFile pairs per-channel settings with typed DataLogRecord rows.
 * PortableBaseDeviceDataLogFile pairs channel settings with logs held as nested string lists.
 * RawDataLog keeps log bytes beside header fields for four channels.
 */
using System.Collections.Generic;

namespace AlveRio.DataLog
{
    public class V15PortableBaseDeviceDataLogFile
    {
        public List<V15GasLogChannelConfig> ChannelInfo { get; set; }

        public uint DataLoggingInterval { get; set; }

        public uint CountOfLogsInCurrentFile { get; set; }

        /// <summary>
        /// Each record has fixed slots for five channel values plus one timestamp, whatever the
        /// number of entries in ChannelInfo.
        /// </summary>
        public List<DataLogRecord> GasLog { get; set; }
    }

    public class V15GasLogChannelConfig
    {

        public uint UID { get; set; }

        public float Threshold { get; set; }

        public string Name { get; set; }

        public string Unit { get; set; }
    }

    public class PortableBaseDeviceDataLogFile
    {

        /// <summary>
        /// Represents the Log Information Records, one per channel.
        /// </summary>
        public List<GasLogChannelConfig> channelConfigs { get; set; }
        /// <summary>
        /// Represents the Gas Log records.
        /// </summary>
        public List<List<string>> gasLogs { get; set; }
    }

    public class GasLogChannelConfig
    {

        public uint sensorUid { get; set; }



        public string sensorDisplayName { get; set; }



        public string sensorUoM { get; set; }


        /// <summary>
        /// Unlike V15GasLogChannelConfig, this carries an explicit channel number and no threshold.
        /// </summary>
        public uint channelNumber { get; set; }
    }

    public class DataLogRecord
    {
        public float Channel1Value { get; set; }

        public float Channel2Value { get; set; }

        public float Channel3Value { get; set; }

        public float Channel4Value { get; set; }

        public float Channel5Value { get; set; }

        public uint Timestamp { get; set; }
    }

    public class RawDataLog
    {
        /// <summary>
        /// Log content kept as bytes, alongside header values for four channels, one fewer than
        /// DataLogRecord's value slots.
        /// </summary>
        public byte[] DataLogBytes { get; set; }

        public uint Timestamp { get; set; }

        public uint UidChannel1 { get; set; }

        public uint UidChannel2 { get; set; }

        public uint UidChannel3 { get; set; }

        public uint UidChannel4 { get; set; }

        public float ThresholdChannel1 { get; set; }

        public float ThresholdChannel2 { get; set; }

        public float ThresholdChannel3 { get; set; }

        public float ThresholdChannel4 { get; set; }

        public uint LoggingInterval { get; set; }

        /// <summary>
        /// Signed, unlike the uint CountOfLogsInCurrentFile.
        /// </summary>
        public int NumberOfLogs { get; set; }

    }


}
