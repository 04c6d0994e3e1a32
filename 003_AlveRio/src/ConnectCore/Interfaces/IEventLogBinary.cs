using System.Text.Json.Serialization;

namespace ConnectCore.Interfaces
{
    /// <summary>
    /// Use this unified structure to pass the Event Log Bytes from the device 
    /// is both T3/T4/Gasman
    /// 
    /// </summary>
    /// <remarks>
    /// The binary to string conversion should be a part of 
    /// a database class
    /// this interface will be handled by EvneLia which 
    /// does not know about devices.
    /// evneLia does not convert binary to string
    /// that is done at the UI
    /// </remarks>
    public interface IEventLogBinary
    {
        /// <summary>
        /// Number of seconds since date 1st Jan 1980
        /// </summary>
        public uint timeStamp { get; set; }

        /// <summary>
        /// Type of event
        /// Alarm1 =0, Alarm2=1, Fault=2, ...
        /// Depends on device..But every device will have 
        /// enums for event type
        /// </summary>
        public byte eventId { get; set; }

        /// <summary>
        /// Only for tetra3, stands for Source
        /// </summary>
        public byte eventByte { get; set; }

        /// <summary>
        /// For Tetra3, event data.
        /// </summary>
        public long eventData { get; set; }

        /// <summary>
        /// For T4, intermediate 16 bit word after eventData
        /// </summary>
        [JsonIgnore]
        public int DataWord1 { get; set; }

        /// <summary>
        /// For T4, last 16 bit word after eventData
        /// </summary>
        [JsonIgnore]
        public int DataWord2 { get; set; }
    }
}
