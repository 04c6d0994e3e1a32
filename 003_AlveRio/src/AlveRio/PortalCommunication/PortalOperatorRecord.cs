using System.Collections.Generic;

namespace AlveRio.PortalCommunication
{
    /// <summary>
    /// Set of record for operator(s) found in Customer portal
    /// </summary>
    public class PortalOperatorRecord
    {
 
            /// <summary>
            /// Gets or sets the available portal operators.
            /// </summary>
            /// <value>
            /// The available operators.
            /// </value>
            public List<OperatorModel> AvailableOperators { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="PortalOperatorRecord"/> class.
            /// </summary>
            public PortalOperatorRecord()
            {
                // Defines available operator records.
                AvailableOperators = new List<OperatorModel>();
            }
        }

    /// <summary>
    /// Encapsulates operator data used to register an operator in the portal.
    /// </summary>
    public class OperatorModel
    {
        /// <summary>
        /// Integer key used by the V1.5 assignment calls; OperatorId is a separate string field.
        /// </summary>
        public int OperatorPrimaryId { get; set; }
        public string OperatorName { get; set; }
        public string Email { get; set; }
        public string Area { get; set; }
        public string OperatorId { get; set; }

        /// <summary>
        /// Untyped; its shape comes from whatever deserializes into it.
        /// </summary>
        public object AssignedDevices { get; set; }
        

        public OperatorModel()
        {
        }
    }


    /// <summary>
    /// Encapsulates the operator assignment of a device.
    /// </summary>
    public class DeviceOperatorAssignmentModel
    {
        public string SerialNumber { get; set; }
        /// <summary>
        /// Nullable, so a device with no operator can be represented.
        /// </summary>
        public int? OperatorPrimaryID { get; set; }
        public DeviceOperatorAssignmentModel()
        {
        }
    }


}
