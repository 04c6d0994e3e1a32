using System;
using System.Threading.Tasks;
using ConnectCore;
using ConnectCore.Interfaces;
using EvneLia.Helpers;

namespace AlveRio.PortalCommunication
{
    /// <summary>
    /// Calls to the V1.5 portal, signed in with user name and password.
    /// </summary>
    public class PortalManager : IPortalManager
    {
        private readonly IAppSettingsHandler _appSettingsHandler;

        public PortalManager(IAppSettingsHandler appSettingsHandler)
        {
            _appSettingsHandler = appSettingsHandler;
        }

        public Task<bool> V15LogoutCurrentUser() => throw new NotImplementedException();
        public Task<(bool, string, string)> V15AuthenticateUser(string userName, string password) => throw new NotImplementedException();
        public Task<PortalOperationStatus> V15UploadLastCal(IPortableDevice device) => throw new NotImplementedException();
        public Task<PortalOperationStatus> V15UploadCalDue(IPortableDevice device) => throw new NotImplementedException();
        public Task<PortalOperationStatus> V15UploadEventLog(IPortableDevice device) => throw new NotImplementedException();
        public Task<PortalOperationStatus> V15UpdatePortalRecord(IPortableDevice deviceToCheckPortalRecord) => throw new NotImplementedException();
        public Task<CheckAppVersionApiResponse> CheckAppVersionInCloud() => throw new NotImplementedException();
        public Task<PortalOperatorRecord> V15GetOperatorsList() => throw new NotImplementedException();
        public Task<bool> V15AssignDeviceToOperator(IPortableDevice device, int operatorPrimaryID) => throw new NotImplementedException();
        public Task<bool> V15UnAssignDevice(IPortableDevice device, int? operatorPrimaryID) => throw new NotImplementedException();
        public Task<bool> V15ChangeDeviceAssignment(IPortableDevice device, int operatorPrimaryID) => throw new NotImplementedException();
        public Task<PortalOperationStatus> V15UploadDataLog(IPortableDevice device) => throw new NotImplementedException();
        public Task<PortalOperationStatus> V15UploadDeviceConfig(IPortableDevice device) => throw new NotImplementedException();
    }
}
