/*
 * Declares the V2 portal's operator work for a device: reading its portal data, listing operators,
 * and assigning, reassigning or unassigning the device by operator Guid, with each change
 * reporting success as a bool.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ConnectCore.Interfaces;

namespace AlveRio.V2
{
    /// <summary>
    /// Device assignment to operators on the V2 portal.
    /// </summary>
    public interface IV2OperatorServices
    {
        Task<bool> GetDeviceDataFromPortal(IPortableDevice device);
        Task<List<V2PortalOperatorRecord>> GetOperatorsList();
        Task<bool> ChangeAssignmentTask(IPortableDevice selectedDevice, Guid oprOperatorId);
        Task<bool> AssignDeviceTask(IPortableDevice selectedDevice, Guid oprOperatorId);
        Task<bool> UnAssignDeviceTask(IPortableDevice selectedDevice);
    }
}
