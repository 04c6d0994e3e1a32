using System.Threading.Tasks;
using AlveRio.PortalCommunication;
using ConnectCore.Interfaces;

namespace AlveRio.Services
{
    /// <summary>
    /// Copies a device's V1.5 portal record onto the device and keeps OperatorAssigned in step
    /// with assignment calls made through the portal manager.
    /// </summary>
    public class OperatorServices : IOperatorServices
    {
        private readonly IPortalManager _portalManager;

        public OperatorServices(IPortalManager portalManager)
        {
            _portalManager = portalManager;
        }

        /// <summary>
        /// Always returns true. The outcome of the refresh is in DevicePortalRecordUpdateStatus.
        /// </summary>
        public async Task<bool> V15GetDeviceDataFromPortal(IPortableDevice device)
        {
            device.DevicePortalRecordUpdateStatus = await _portalManager.V15UpdatePortalRecord(device);
            UpdateDevicePortalFields(device);
            return true;
        }

        private void UpdateDevicePortalFields(IPortableDevice device)
        {
            var details = device.DevicePortalData.deviceDetails;
            // Presence on the portal is decided only by a non-empty serial number.
            device.DevicePresentOnPortal = !string.IsNullOrEmpty(details.SerialNumber);
            device.OrgName = details.DivisionName;
            device.AssetNumber = details.AssetNumber;
            device.OperatorPortalRecord.BusinessUnit = details.DivisionName;
            // Operator fields are copied only when a name is present, so an unassigned record
            // leaves the previous name on the device.
            if (!string.IsNullOrEmpty(details.operatorDetails.OperatorName))
            {
                device.OperatorName = details.operatorDetails.OperatorName;
                device.OperatorPortalRecord.OperatorName = details.operatorDetails.OperatorName;
            }
            device.OperatorMailID = details.operatorDetails.OperatorMailID;
            device.OperatorPortalRecord.OperatorEmail = details.operatorDetails.OperatorMailID;
            device.OperatorArea = details.operatorDetails.Area;
            device.OperatorDBKey = details.operatorDetails.OperatorPrimaryId;
            device.OperatorPortalRecord.OperatorId = details.operatorDetails.OperatorPrimaryId;
            // This only ever sets true. Clearing the flag happens in V15UnAssignDeviceTask.
            if (device.DevicePresentOnPortal && !string.IsNullOrEmpty(details.operatorDetails.OperatorName))
            {
                device.OperatorAssigned = true;
            }
        }

        public Task<PortalOperatorRecord> V15GetOperatorsList()
        {
            return _portalManager.V15GetOperatorsList();
        }

        public async Task<bool> V15ChangeAssignmentTask(IPortableDevice selectedDevice, int oprOperatorPrimaryId)
        {
            bool result = await _portalManager.V15ChangeDeviceAssignment(selectedDevice, oprOperatorPrimaryId);
            // The local flag changes only when the portal call succeeds.
            if (result)
            {
                selectedDevice.OperatorAssigned = true;
            }
            return result;
        }

        public async Task<bool> V15AssignDeviceTask(IPortableDevice selectedDevice, int oprOperatorPrimaryId)
        {
            bool result = await _portalManager.V15AssignDeviceToOperator(selectedDevice, oprOperatorPrimaryId);
            if (result)
            {
                selectedDevice.OperatorAssigned = true;
            }
            return result;
        }

        public async Task<bool> V15UnAssignDeviceTask(IPortableDevice selectedDevice, int? oprOperatorPrimaryId)
        {
            bool result = await _portalManager.V15UnAssignDevice(selectedDevice, oprOperatorPrimaryId);
            if (result)
            {
                selectedDevice.OperatorAssigned = false;
            }
            return result;
        }
    }
}
