/*
 * Carries the fields for adding a device: type, customer and business unit ids, serial and asset
 * numbers, service and calibration-due dates.
 */
using System;

namespace AlveRio.V2
{
    public class AddDeviceDto
    {
        public Guid deviceTypeId { get; set; }

        public Guid customerId { get; set; }

        public Guid businessUnitId { get; set; }

        public string serialNumber { get; set; }

        public string customerAssetNumber { get; set; }

        /// <summary>
        /// Both dates are non-nullable, so an unset value stays DateTime.MinValue rather than null.
        /// </summary>
        public DateTime serviceDate { get; set; }

        public DateTime calibrationDueDate { get; set; }

        public string businessUnitName { get; set; }
    }
}
