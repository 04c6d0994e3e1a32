/*
 * Declares the steps used to assign a device to operators on the portal: reading the device's
 * portal record, listing operators, and assigning, reassigning or unassigning it.
 */
using System.Threading.Tasks;
using AlveRio.PortalCommunication;
using ConnectCore.Interfaces;

namespace AlveRio.Services
{
    /// <summary>
    /// Device assignment to operators on the V1.5 portal.
    /// </summary>
    public interface IOperatorServices
    {
        Task<bool> V15GetDeviceDataFromPortal(IPortableDevice device);
        Task<PortalOperatorRecord> V15GetOperatorsList();
        Task<bool> V15ChangeAssignmentTask(IPortableDevice selectedDevice, int oprOperatorPrimaryId);
        Task<bool> V15AssignDeviceTask(IPortableDevice selectedDevice, int oprOperatorPrimaryId);
        /// <summary>
        /// Only unassign takes a nullable operator ID.
        /// </summary>
        Task<bool> V15UnAssignDeviceTask(IPortableDevice selectedDevice, int? oprOperatorPrimaryId);
    }
}
