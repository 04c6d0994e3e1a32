/*
 * Data shapes for a device's portal record: a DevicePortalRecord wraps DeviceDetails, which wraps
 * an AssignedOperator. Each constructor creates its child object, and AssignedOperator starts with
 * an empty device list, so a newly built record has no null nested objects. JsonPropertyName
 * attributes give some properties a different JSON name under System.Text.Json.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json.Serialization;

namespace AlveRio.Core
{
    public class DeviceDetails
    {

        public DeviceDetails()
        {
            operatorDetails =  new AssignedOperator();
        }

        public int DeviceId {get; set;}

        public string SerialNumber {get; set;}

        public string AssetNumber {get; set;}

        public int DivisionId {get; set;}

        public string DivisionName {get; set;}

        public string LastUploadDate {get; set;}

        public string LastCalibrated {get; set;}

        public string CalibrationDue {get; set;}

        /// <summary>
        /// The lower-case property appears in JSON under the name "AssignedOperator".
        /// </summary>
        [JsonPropertyName("AssignedOperator")]
        public AssignedOperator operatorDetails{ get; set;}

        public int MigrationStatus {get; set; }
    }

    public class AssignedOperator
    {
         public AssignedOperator()
        {
            AssignedDevices = new List<string>();
        }
        
        public int OperatorPrimaryId {get; set;}

        public virtual string OperatorName {get; set;}

        /// <summary>
        /// OperatorMailID is read and written in JSON as "Email".
        /// </summary>
        [JsonPropertyName("Email")]            public virtual string OperatorMailID {get; set;}

        public string Area {get; set;}

        public string OperatorId {get; set;}

        public List<string> AssignedDevices {get; set;}
    }

    public class DevicePortalRecord
    {
        public DevicePortalRecord()
        {
            deviceDetails = new DeviceDetails();
        }
    
        [JsonPropertyName("DeviceDetails")]             public DeviceDetails deviceDetails {get; set;}

        /// <summary>
        /// JsonIgnore keeps this flag out of JSON. It stays false after deserializing, so code has
        /// to set it.
        /// </summary>
        [JsonIgnore] public virtual bool DevicePresentOnPortal { get; set; }
    }
}
