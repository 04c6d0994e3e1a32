using System;
using System.Threading.Tasks;
using AlveRio.PortalCommunication;
using ConnectCore.Interfaces;

namespace AlveRio.Services
{
    /// <summary>
    /// Device assignment to operators on the V1.5 portal.
    /// </summary>
    public class OperatorServices : IOperatorServices
    {
        private readonly IPortalManager _portalManager;

        public OperatorServices(IPortalManager portalManager)
        {
            _portalManager = portalManager;
        }

        public Task<bool> V15GetDeviceDataFromPortal(IPortableDevice device) => throw new NotImplementedException();
        public Task<PortalOperatorRecord> V15GetOperatorsList() => throw new NotImplementedException();
        public Task<bool> V15ChangeAssignmentTask(IPortableDevice selectedDevice, int oprOperatorPrimaryId) => throw new NotImplementedException();
        public Task<bool> V15AssignDeviceTask(IPortableDevice selectedDevice, int oprOperatorPrimaryId) => throw new NotImplementedException();
        public Task<bool> V15UnAssignDeviceTask(IPortableDevice selectedDevice, int? oprOperatorPrimaryId) => throw new NotImplementedException();
    }
}
