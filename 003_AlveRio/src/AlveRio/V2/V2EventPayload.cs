/*
 * Upload bodies for a device's event logs and its calibration record; each constructor creates the
 * shared UploadHistory so it starts non-null.
 */
using ConnectCore.Interfaces;
using System;
using System.Collections.Generic;

namespace AlveRio.V2
{
    public class V2EventLogPayload
    {
        public V2EventLogPayload()
        {
            uploadHistory = new UploadHistory();
        }

        public Guid deviceId { get; set; }
        public List<IEventLogBinary> eventLogs { get; set; }
        public UploadHistory uploadHistory { get; set; }

    }

    public class V2CalRecordPayload
    {
        public V2CalRecordPayload()
        {
            uploadHistory = new UploadHistory();
        }

        public Guid deviceId { get; set; }
        /// <summary>
        /// LastCalibrated may be null, while CalibrationDueDate always holds a value,
        /// DateTime.MinValue if never set.
        /// </summary>
        public DateTime? LastCalibrated { get; set; }

        public DateTime CalibrationDueDate { get; set; }
        public UploadHistory uploadHistory { get; set; }
    }
}
