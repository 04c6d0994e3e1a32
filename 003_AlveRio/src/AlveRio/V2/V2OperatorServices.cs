/*
 * Links device objects to the portal manager: it fetches a device's portal record, then copies
 * portal fields such as business unit, asset number and assigned user onto the device. Assign,
 * reassign and unassign calls are passed to the manager, and the device's OperatorAssigned flag is
 * changed only when the manager reports success. All portal traffic goes through the injected
 * IV2PortalManager, and the class keeps no state besides that reference.
 */
using ConnectCore.Interfaces;
using AlveRio.DataLog;
using AlveRio.V2;
using NLog;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace AlveRio.V2
{
    public class V2OperatorServices: IV2OperatorServices
    {
        IV2PortalManager _portalManager;

        public V2OperatorServices(IV2PortalManager portalManager)
        {
            _portalManager = portalManager;
        }

        /// <summary>
        /// Awaits the portal update before copying, so the fields are read from V2DevicePortalData
        /// only after that call finishes. The method returns true in every case; the update outcome
        /// is kept in DevicePortalRecordUpdateStatus.
        /// </summary>
        public async Task<bool> GetDeviceDataFromPortal(IPortableDevice device)
        {
            device.DevicePortalRecordUpdateStatus = await _portalManager.UpdatePortalRecord(device);
            UpdateDevicePortalFields(device);
            return true;
        }

        /// <summary>
        /// A non-empty serialNumber marks the device as present on the portal. The status checks
        /// are exact and case-sensitive, so any text other than "Active" or "InActive" leaves
        /// IsDeviceInactive as it was.
        /// </summary>
        private void UpdateDevicePortalFields(IPortableDevice device)
        {
            if (!String.IsNullOrEmpty(device.V2DevicePortalData.serialNumber))
            {
                device.DevicePresentOnPortal = true;
            }
            else
            {
                device.DevicePresentOnPortal = false;
            }
            if (device.DeviceRecord.DeviceStatusOnPortal == "Active")
            {
                device.IsDeviceInactive = false;
            }
            else if (device.DeviceRecord.DeviceStatusOnPortal == "InActive")
            {
                device.IsDeviceInactive = true;
            }

            // businessUnit is dereferenced without a null check, so it must be set here; the same
            // name also fills OperatorPortalRecord.BusinessUnit and OperatorArea.
            device.OrgName = device.V2DevicePortalData.businessUnit.name;
            device.OperatorPortalRecord.BusinessUnit = device.V2DevicePortalData.businessUnit.name;
            device.AssetNumber = device.V2DevicePortalData.customerAssetNumber;

            // Operator fields are copied only for a user with a non-empty fullName; uniqueId fills
            // both OperatorEmail and OperatorUniqueId.
            if (device.V2DevicePortalData.deviceUser != null && (!String.IsNullOrEmpty(device.V2DevicePortalData.deviceUser.fullName)))
            {
                device.OperatorName = device.V2DevicePortalData.deviceUser.fullName;
                device.OperatorPortalRecord.OperatorEmail = device.V2DevicePortalData.deviceUser.uniqueId;
                device.OperatorPortalRecord.OperatorName = device.V2DevicePortalData.deviceUser.fullName;
                device.OperatorPortalRecord.OperatorGuid = device.V2DevicePortalData.deviceUser.id;
                device.OperatorPortalRecord.OperatorUniqueId = device.V2DevicePortalData.deviceUser.uniqueId;
            }
            device.OperatorArea = device.V2DevicePortalData.businessUnit.name;
            // OperatorGuid is copied whenever deviceUser exists, even with an empty name.
            // OperatorAssigned is only set to true here, never to false, so an earlier true
            // remains if no user is found.
            if (device.V2DevicePortalData.deviceUser != null)
            {
                device.OperatorGuid = device.V2DevicePortalData.deviceUser.id;

                if (device.DevicePresentOnPortal && !String.IsNullOrEmpty(device.V2DevicePortalData.deviceUser.fullName))
                    device.OperatorAssigned = true;
            }
        }

        public async Task<List<V2PortalOperatorRecord>> GetOperatorsList()
        {
            return await _portalManager.GetOperatorsList();
        }

        /// <summary>
        /// On success the device is marked assigned; on failure its flag keeps the previous value.
        /// </summary>
        public async Task<bool> ChangeAssignmentTask (IPortableDevice selectedDevice, Guid oprOperatorId)
        {
            bool result = await _portalManager.ChangeDeviceAssignment(selectedDevice, oprOperatorId);
            if (result) selectedDevice.OperatorAssigned = true;
            return result;
        }

        public async Task<bool> AssignDeviceTask(IPortableDevice selectedDevice, Guid oprOperatorId)
        {
            bool assignResult = await _portalManager.AssignDeviceToOperator(selectedDevice, oprOperatorId);
            if (assignResult) selectedDevice.OperatorAssigned = true;
            return assignResult;
        }

        /// <summary>
        /// Clears OperatorAssigned only when the manager reports success; a failed call leaves the
        /// flag unchanged.
        /// </summary>
        public async Task<bool> UnAssignDeviceTask(IPortableDevice selectedDevice)
        {
            bool assignResult = await _portalManager.UnAssignDevice(selectedDevice);
            if (assignResult) selectedDevice.OperatorAssigned = false;
            return assignResult;
        }

    }
}
