using Prism.Events;
using ConnectCore.Interfaces;
using System.Collections.Generic;

namespace ConnectCore
{
    /// <summary>
    /// Body sent to the portal with a unit's event logs; location is attached only when known.
    /// </summary>
    public class EventLogPayload
    {
        /// <summary>
        /// [Mandatory]
        /// [SerialNumber] -  The serial number of the device present in the device master list.
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// [Mandatory]
        /// [DeviceLogs] - List of logs.
        /// </summary>
        public List<IEventLogText> DeviceLogs { get; set; }

        /// <summary>
        /// [Optional]
        /// [Latitude] - PC or Mobile device latitude.
        /// </summary>
        public decimal? Latitude { get; set; }

        /// <summary>
        /// [Optional]
        /// [Longitude] - PC or Mobile device longitude.
        /// </summary>
        public decimal? Longitude { get; set; }

    }
}
