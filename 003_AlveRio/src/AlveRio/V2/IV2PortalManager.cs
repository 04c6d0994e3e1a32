/*
 * Declares the portal calls made for a signed-in user. They cover sign-out, the app version check,
 * reading operators, device types, org structure and user info, adding a device, and sending a
 * device's record, dates, logs, configuration and status. Lookups and uploads report a
 * PortalOperationStatus and operator changes report a bool. In V2PortalManager, the device uploads
 * read the portal id that UpdatePortalRecord stores, so that call comes first for a device.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ConnectCore;
using ConnectCore.Interfaces;
using EvneLia.Helpers;

namespace AlveRio.V2
{
    /// <summary>
    /// Calls to the V2 portal for a signed-in user.
    /// </summary>
    public interface IV2PortalManager
    {
        Task<bool> LogoutCurrentUser();
        Task<PortalOperationStatus> UploadCalDates(IPortableDevice device);
        Task<PortalOperationStatus> UploadEventLog(IPortableDevice device);
        Task<PortalOperationStatus> UpdatePortalRecord(IPortableDevice deviceToCheckPortalRecord);
        Task<CheckAppVersionApiResponse> V2CheckAppVersionInCloud();
        Task<List<V2PortalOperatorRecord>> GetOperatorsList();
        Task<bool> AssignDeviceToOperator(IPortableDevice device, Guid operatorGuid);
        Task<bool> UnAssignDevice(IPortableDevice device);
        Task<bool> ChangeDeviceAssignment(IPortableDevice device, Guid newOperatorGuid);
        Task<PortalOperationStatus> UploadDataLog(IPortableDevice device);
        Task<PortalOperationStatus> UploadDeviceConfig(IPortableDevice device);
        Task<PortalOperationStatus> UpdateDeviceStatus(IPortableDevice device);
        Task<PortalOperationStatus> GetUserInfo();
        Task<List<GetDeviceTypeDto>> GetDeviceTypes();
        Task<GetOrgStructureDto> GetOrgStructure();
        Task<PortalOperationStatus> AddDevice(AddDeviceDto deviceDto);
    }
}
