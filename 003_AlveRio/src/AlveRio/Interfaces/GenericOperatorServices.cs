using ConnectCore.Interfaces;
using EvneLia.Helpers;
using AlveRio.Services;
using AlveRio.V2;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AlveRio.Interfaces
{
    /// <summary>
    /// This interface defines the generic operator services for both portal types (V1.5 and V2.0).
    /// </summary>
    public interface IGenericOperatorServices
    {
        /// <summary>
        /// V15 members take int operator ids; the unprefixed V2 members take Guid ids. Callers must
        /// use the set matching AppIsUsingV2Portal.
        /// </summary>
        Task<bool> V15GetDeviceDataFromPortal(IPortableDevice device);
        Task<PortalCommunication.PortalOperatorRecord> V15GetOperatorsList();
        Task<bool> V15ChangeAssignmentTask(IPortableDevice selectedDevice, int oprOperatorPrimaryId);
        Task<bool> V15AssignDeviceTask(IPortableDevice selectedDevice, int oprOperatorPrimaryId);
        /// <summary>
        /// The operator id is nullable here, unlike assign and change, so an unassign can be sent
        /// without naming the operator.
        /// </summary>
        Task<bool> V15UnAssignDeviceTask(IPortableDevice selectedDevice, int? oprOperatorPrimaryId);

        Task<bool> GetDeviceDataFromPortal(IPortableDevice device);
        Task<List<V2PortalOperatorRecord>> GetOperatorsList();
        Task<bool> ChangeAssignmentTask(IPortableDevice selectedDevice, Guid oprOperatorPrimaryId);
        Task<bool> AssignDeviceTask(IPortableDevice selectedDevice, Guid oprOperatorPrimaryId);
        /// <summary>
        /// V2 unassign takes no operator id, only the device.
        /// </summary>
        Task<bool> UnAssignDeviceTask(IPortableDevice selectedDevice);
    }

    /// <summary>
    /// Passes operator assignment calls to the 1.5 or 2.0 operator services as needed by the portal API configuration.
    /// </summary>
    public class GenericOperatorServices : IGenericOperatorServices, AlveRio.Services.IOperatorServices, AlveRio.V2.IV2OperatorServices
    {
        /// <summary>
        /// Portal services track V15
        /// </summary>
        private AlveRio.Services.IOperatorServices _v15OperatorServices;
    
        /// <summary>
        /// Portal services track V2
        /// </summary>
        private AlveRio.V2.IV2OperatorServices _v2OperatorServices;

        /// <summary>
        /// Portal handler V15.
        /// </summary>
        private PortalCommunication.IPortalManager _portalManager;

        /// <summary>
        /// Portal handler V2.
        /// </summary>
        private AlveRio.V2.IV2PortalManager _v2PortalManager;


        /// <summary>
        /// The application settings in uses.
        /// </summary>
        private EvneLia.Helpers.IAppSettings _appSettings;

       




        /// <summary>
        /// Creates handler for both API types
        /// Depending on appsetings chooses right one
        /// </summary>
        public GenericOperatorServices(IAppSettingsHandler appSettingsHandler, AlveRio.PortalCommunication.IPortalManager portalManager, AlveRio.V2.IV2PortalManager v2PortalManager)
        {
            _appSettings = appSettingsHandler.SettingsData;
            _portalManager = portalManager;
            _v2PortalManager = v2PortalManager;

           

            // Exactly one of the two inner services is created, chosen once from the setting read
            // here. The other field stays null, so calling a method from the wrong track throws
            // NullReferenceException instead of falling back. A change to AppIsUsingV2Portal after
            // construction is not seen by this instance.
            if (_appSettings.AppIsUsingV2Portal)
            {
                // V2 track: only the Guid-based methods below work in this mode; every V15 method
                // will hit a null _v15OperatorServices.
                _v2OperatorServices = new V2OperatorServices(_v2PortalManager);
            }
            else
            {
                // V1.5 track: only the int-based V15 methods work in this mode; the unprefixed V2
                // methods will hit a null _v2OperatorServices.
                _v15OperatorServices = new OperatorServices(_portalManager);
            }
        }

        /// <summary>
        /// Gets Device Assignment data from the Portal.
        /// Gets Last calibration date
        /// Gets calibration duedate
        /// </summary>
        /// <param name="device">The device to check.</param>
        public Task<bool> V15GetDeviceDataFromPortal(IPortableDevice device)
        {
            // Delegate to underlying v1.5 implementation.
            return _v15OperatorServices.V15GetDeviceDataFromPortal(device);
        }


        /// <summary>
        /// Gets operator list from Portal
        /// </summary>
        public Task<PortalCommunication.PortalOperatorRecord> V15GetOperatorsList()
        {
            // Delegate to underlying v1.5 implementation.
            return _v15OperatorServices.V15GetOperatorsList();
            
        }

        /// <summary>
        /// Changes a device's assignment from one operator to a new one.
        /// </summary>
        /// <param name="selectedDevice">The device to be assigned/unassigned.</param>
        /// <param name="oprOperatorPrimaryId">The new operator's ID.</param>
        /// <returns>An asynchronous task returning the success status.</returns>
        public Task<bool> V15ChangeAssignmentTask(IPortableDevice selectedDevice, int oprOperatorPrimaryId)
        {
            // Returns the inner Task unawaited, so any exception surfaces to the caller when it
            // awaits, not here.
            return _v15OperatorServices.V15ChangeAssignmentTask(selectedDevice, oprOperatorPrimaryId);
        }


        /// <summary>
        /// Assigns a device to an operator.
        /// </summary>
        /// <param name="selectedDevice">The device to assign.</param>
        /// <param name="oprOperatorPrimaryId">The operator's ID.</param>
        /// <returns>An asynchronous task returning the success status.</returns>
        public Task<bool> V15AssignDeviceTask(IPortableDevice selectedDevice, int oprOperatorPrimaryId)
        {
            return _v15OperatorServices.V15AssignDeviceTask(selectedDevice, oprOperatorPrimaryId);
        }

        /// <summary>
        /// Unassigns a device from an operator.
        /// </summary>
        /// <param name="selectedDevice">The device to unassign.</param>
        /// <param name="oprOperatorPrimaryId">The operator's ID.</param>
        /// <returns>An asynchronous task returning the success status.</returns>
        public Task<bool> V15UnAssignDeviceTask(IPortableDevice selectedDevice, int? oprOperatorPrimaryId)
        {
            // The nullable id is passed through unchanged, null included.
            return _v15OperatorServices.V15UnAssignDeviceTask(selectedDevice, oprOperatorPrimaryId);
        }

        /// <summary>
        /// Gets assignment data from the V2 Portal.
        /// </summary>
        /// <param name="device">The device to check.</param>
        /// <returns>An asynchronous task returning true on success.</returns>
        public Task<bool> GetDeviceDataFromPortal(IPortableDevice device)
        {
            // Fails with NullReferenceException when the app was started in V1.5 mode.
            return _v2OperatorServices.GetDeviceDataFromPortal(device);
        }

        /// <summary>
        /// Retrieves the list of operators from the V2 portal.
        /// </summary>
        /// <returns>An asynchronous task returning a list of V2PortalOperatorRecord.</returns>
        public Task<List<V2PortalOperatorRecord>> GetOperatorsList()
        {
            // Fails with NullReferenceException when the app was started in V1.5 mode.
            return _v2OperatorServices.GetOperatorsList();
        }

        /// <summary>
        /// Changes a device's assignment in the V2 portal.
        /// </summary>
        /// <param name="selectedDevice">The device whose assignment is to be changed.</param>
        /// <param name="oprOperatorPrimaryId">The new operator's ID.</param>
        /// <returns>An asynchronous task returning true on success.</returns>
        public Task<bool> ChangeAssignmentTask(IPortableDevice selectedDevice, Guid oprOperatorPrimaryId)
        {
            return _v2OperatorServices.ChangeAssignmentTask(selectedDevice, oprOperatorPrimaryId);
        }

        /// <summary>
        /// Assigns a device to an operator in the V2 portal.
        /// </summary>
        /// <param name="selectedDevice">The device to assign.</param>
        /// <param name="oprOperatorPrimaryId">The operator's ID.</param>
        /// <returns>An asynchronous task returning true on success.</returns>
        public Task<bool> AssignDeviceTask(IPortableDevice selectedDevice, Guid oprOperatorPrimaryId)
        {
            return _v2OperatorServices.AssignDeviceTask(selectedDevice, oprOperatorPrimaryId);
        }

        /// <summary>
        /// Unassigns a device from an operator in the V2 portal.
        /// </summary>
        /// <param name="selectedDevice">The device to unassign.</param>
        /// <returns>An asynchronous task returning true on success.</returns>
        public Task<bool> UnAssignDeviceTask(IPortableDevice selectedDevice)
        {
            return _v2OperatorServices.UnAssignDeviceTask(selectedDevice);
        }
    }
}
