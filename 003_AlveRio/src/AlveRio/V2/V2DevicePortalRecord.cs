/*
 * Describes one device as the portal holds it: identity, type name, asset number, calibration
 * dates, business unit, assigned user, channels and status. BusinessUnit, ChannelInfo and
 * AssignedOperatorInfo are the nested shapes it uses.
 */
using System;
using System.Collections.Generic;
using ConnectCore.Interfaces;

namespace AlveRio.V2
{
    public class V2DevicePortalRecord
    {
        public Guid id { get; set; }
        public string serialNumber { get; set; }
        public string deviceType { get; set; }
        public string customerAssetNumber { get; set; }
        /// <summary>
        /// Both calibration dates are nullable, so a device never calibrated can carry null for
        /// either.
        /// </summary>
        public DateTime? lastCalibratedDate { get; set; }
        public DateTime? calibrationDueDate { get; set; }
        public BusinessUnit businessUnit { get; set; }
        public AssignedOperatorInfo deviceUser { get; set; }
        public List<ChannelInfo> channels { get; set; }
        public string status { get; set; }


        /// <summary>
        /// Creates the business unit, channel list and user up front so their fields can be read on
        /// a fresh record without null checks.
        /// </summary>
        public V2DevicePortalRecord()
        {
            businessUnit = new BusinessUnit();
            channels = new List<ChannelInfo>();
            deviceUser = new AssignedOperatorInfo();
        }
    }

    public class BusinessUnit
    {
        public Guid id { get; set; }
        public string name { get; set; }
    }

    public class ChannelInfo
    {
        public int channelNumber { get; set; }
        public string channelName { get; set; }
    }
    public class AssignedOperatorInfo
    {
        public Guid id { get; set; }
        public string fullName { get; set; }
        public string uniqueId { get; set; }
        /// <summary>
        /// assignedOn is not nullable and reads DateTime.MinValue when unset.
        /// </summary>
        public DateTime assignedOn { get; set; }
    }
}
