/*
 * Declares how devices and their COM ports are tracked while in process, how pool-fleet devices
 * are sorted into removed, healthy and lost lists, and how a device is built from a candidate.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AlveRio.WorkFlow;
using ConnectCore.Interfaces;

namespace AlveRio.Interfaces
{
    /// <summary>
    /// The connected devices and the COM ports they hold, as the shell and pool-fleet mode use them.
    /// </summary>
    public interface IDeviceManager
    {
        List<IPortableDevice> DevicesInProcess { get; }
        List<string> COMPortsInProcess { get; }
        /// <summary>
        /// These three lists have setters, so a caller may swap in a whole new list.
        /// </summary>
        List<IPortableDevice> RemovedDevicesInPoolFleetMode { get; set; }
        List<IPortableDevice> HealthyDevicesForPoolFleetMode { get; set; }
        List<IPortableDevice> LostDevicesInPoolFleetMode { get; set; }
        /// <summary>
        /// DemoApp.Connect calls this only after the candidate's port scan succeeds.
        /// </summary>
        Task<IPortableDevice> CreateSingleDevice(PortableDeviceCandidate deviceCandidate);
        void UpdateUploadStatus(IPortableDevice device);
        void CreateOrUpdateDeviceLogFileIfPossible(IPortableDevice device);
        void UpdateDevicePortalFields(IPortableDevice device);
        void UpdateAuthStatus(bool authStatus);
        void RemoveCOMPortFromProcessing(IPortableDevice device);
    }
}
