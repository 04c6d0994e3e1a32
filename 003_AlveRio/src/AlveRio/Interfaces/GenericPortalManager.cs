using ConnectCore;
using ConnectCore.Interfaces;
using EvneLia.Helpers;
using AlveRio.V2;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AlveRio.Interfaces
{
    /// <summary>
    /// Combines both portal interfaces so one injected object can serve either track. Which members
    /// actually work depends on the mode chosen when the object was built.
    /// </summary>
    public interface IGenericPortalManager : PortalCommunication.IPortalManager, V2.IV2PortalManager
    {
        /// <summary>
        /// Plain storage with no effect on which portal is called; routing uses only the settings
        /// flag read in the constructor.
        /// </summary>
        string V2PortalURL { get; set; }
        string V15PortalURL { get; set; }
        Task<PortalOperationStatus> UploadCalDates(IPortableDevice device);

        Task<bool> AssignDeviceToOperator(IPortableDevice device, Guid operatorGuid);

        Task<bool> UnAssignDevice(IPortableDevice device);

        Task<bool> ChangeDeviceAssignment(IPortableDevice device, Guid newOperatorGuid);

        /// <summary>
        /// Stored here only; nothing in this class fills it from GetOperatorsList, so it stays null
        /// until someone assigns it.
        /// </summary>
        List<V2PortalOperatorRecord> V2PortalOperatorsList { get; set; }

        Task<PortalOperationStatus> UpdateDeviceStatus(IPortableDevice device);

        Task<PortalOperationStatus> GetUserInfo();

        Task<List<GetDeviceTypeDto>> GetDeviceTypes();
        Task<GetOrgStructureDto> GetOrgStructure();

        Task<PortalOperationStatus> AddDevice(AddDeviceDto deviceDto);
        /// <summary>
        /// The tuple has three items whose meaning is defined by the V1.5 handler; they are passed
        /// through unchanged.
        /// </summary>
        Task<(bool, string, string)> V15AuthenticateUser(string userName, string password);
        Task<PortalOperationStatus> V15UploadLastCal(IPortableDevice device);
        Task<PortalOperationStatus> V15UploadCalDue(IPortableDevice device);
        Task<bool> V15AssignDeviceToOperator(IPortableDevice device, int operatorPrimaryID);
        Task<bool> V15UnAssignDevice(IPortableDevice device, int? operatorPrimaryID);
        Task<bool> V15ChangeDeviceAssignment(IPortableDevice device, int operatorPrimaryID);
        /// <summary>
        /// Like V2PortalOperatorsList, this is plain storage and is not filled by
        /// V15GetOperatorsList.
        /// </summary>
        PortalCommunication.PortalOperatorRecord V15PortalOperatorsList { get; set; }
    }




    /// <summary>
    /// Passes portal calls to the 1.5 or 2.0 handler as needed by the portal API configuration.
    /// </summary>
    public class GenericPortalManager : IGenericPortalManager, PortalCommunication.IPortalManager, V2.IV2PortalManager
    {
        /// <summary>
        /// The v2 portal manager.
        /// </summary>
        private AlveRio.V2.IV2PortalManager v2PortalManager;

        /// <summary>
        /// The v1.5 portal manager.
        /// </summary>
        private AlveRio.PortalCommunication.IPortalManager v15PortalManager;

        /// <summary>
        /// The application settings in uses.
        /// </summary>
        private EvneLia.Helpers.IAppSettings _appSettings;

        /// <summary>
        /// The Azure AD B2C sign-in.
        /// </summary>
        private V2.AzureAdB2CLogin _adB2CLogin;




        /// <summary>
        /// Initializes a new instance of the <see cref="GenericPortalManager"/> class.
        /// Starts the appropriate Portal handler. Since they are differnt modules
        /// </summary>
        public GenericPortalManager(IAppSettingsHandler appSettingsHandler, V2.AzureAdB2CLogin adB2CLogin)
        {
            _appSettings = appSettingsHandler.SettingsData;
            _adB2CLogin = adB2CLogin;

            // Only the handler for the configured portal is built; the other field stays null.
            // Every V2 member then needs V2 mode and every V15 member needs V1.5 mode, otherwise
            // the call throws NullReferenceException. The choice is fixed for the life of this
            // instance.
            if (_appSettings.AppIsUsingV2Portal)
            {
                // The V2 handler gets the shared login object, so login state is whatever the
                // caller's AzureAdB2CLogin holds.
                v2PortalManager = new V2.V2PortalManager(appSettingsHandler, _adB2CLogin);
            }
            else
            {
                // The V1.5 handler needs no login object; its sign-in runs through
                // V15AuthenticateUser with user name and password.
                v15PortalManager = new PortalCommunication.PortalManager(appSettingsHandler);
            }
        }


        /// <summary>
        /// Gets or sets the v2 portal URL.
        /// Only to be used in Frontend
        /// </summary>
        public string V2PortalURL { get; set; }

        /// <summary>
        /// Gets or sets the v15 portal URL.
        /// Only to be used in Frontend
        /// </summary>
        public string V15PortalURL { get; set; }




        /// <summary>
        /// Logouts the current user.
        /// </summary>
        Task<bool> V2.IV2PortalManager.LogoutCurrentUser()
        {
            // Explicit interface members such as this one can be reached only through an
            // IV2PortalManager reference, not through the class or IGenericPortalManager.
            return v2PortalManager.LogoutCurrentUser();
            
        }

        /// <summary>
        /// Sends Last Calibration and Dueday to Cloud
        /// </summary>
        public Task<PortalOperationStatus> UploadCalDates(IPortableDevice device)
        {
            // Works only in V2 mode; in V1.5 mode the calibration dates go through
            // V15UploadLastCal and V15UploadCalDue instead.
            return v2PortalManager.UploadCalDates(device);
        }

        /// <summary>
        /// Sends Eventlog to Cloud since new eventlog entries was found.
        /// </summary>
        Task<PortalOperationStatus> V2.IV2PortalManager.UploadEventLog(IPortableDevice device)
        {
            // Explicit implementation, so it is reachable only through the IV2PortalManager
            // reference.
            return v2PortalManager.UploadEventLog(device);
        }

        /// <summary>
        /// Gets the device's record from the portal.
        /// </summary>
        Task<PortalOperationStatus> V2.IV2PortalManager.UpdatePortalRecord(IPortableDevice deviceToCheckPortalRecord)
        {
            return v2PortalManager.UpdatePortalRecord(deviceToCheckPortalRecord);

        }

        /// <summary>
        /// Checks if server has a new version of the app.
        /// </summary>
        Task<CheckAppVersionApiResponse> V2.IV2PortalManager.V2CheckAppVersionInCloud()
            {
            return v2PortalManager.V2CheckAppVersionInCloud();
            }

        /// <summary>
        /// Gets operator list from Portal
        /// </summary>
        Task<List<V2PortalOperatorRecord>> V2.IV2PortalManager.GetOperatorsList()
        {
            // Hidden behind the interface so it does not clash with the V15 operator list; the
            // result is not cached in V2PortalOperatorsList.
            return v2PortalManager.GetOperatorsList();
        }

        /// <summary>
        /// ASsigns a device to a responsible operator, based on ID / GUID
        /// </summary>
        public Task<bool> AssignDeviceToOperator(IPortableDevice device, Guid operatorGuid)
        {
            // All three assignment members below forward only in V2 mode and use Guid operator
            // ids.
            return v2PortalManager.AssignDeviceToOperator(device, operatorGuid);
        }

        /// <summary>
        /// Works only in V2 mode.
        /// </summary>
        public Task<bool> UnAssignDevice(IPortableDevice device)
        {
            return v2PortalManager.UnAssignDevice(device);
        }

        /// <summary>
        /// Works only in V2 mode.
        /// </summary>
        public Task<bool> ChangeDeviceAssignment(IPortableDevice device, Guid newOperatorGuid)
        {
            return v2PortalManager.ChangeDeviceAssignment(device, newOperatorGuid);
        }

        /// <summary>
        /// Uploads datalog to portal
        /// </summary>
        Task<PortalOperationStatus> V2.IV2PortalManager.UploadDataLog(IPortableDevice device)
        {
            return v2PortalManager.UploadDataLog(device);
        }

        /// <summary>
        /// Uploads device configuration to portal (Alarm levels, display time times, etc
        /// </summary>
        Task<PortalOperationStatus> V2.IV2PortalManager.UploadDeviceConfig(IPortableDevice device)
        {
            return v2PortalManager.UploadDeviceConfig(device);
        }

        /// <summary>
        /// WEB is using another than 1.5 model
        /// </summary>
        public List<V2PortalOperatorRecord> V2PortalOperatorsList { get; set; }

        /// <summary>
        /// Sends Status details to portal. 
        /// </summary>
        public Task<PortalOperationStatus> UpdateDeviceStatus(IPortableDevice device)
        {
            // Works only in V2 mode.
            return v2PortalManager.UpdateDeviceStatus(device);
        }

        /// <summary>
        /// Gets user info for this user from portal. Essential later on; who is who and which device belogns to who.
        /// </summary>
        public Task<PortalOperationStatus> GetUserInfo()
        {
            // Works only in V2 mode.
            return v2PortalManager.GetUserInfo();
        }

        /// <summary>
        /// Gets device types from the Portal.
        /// </summary>
        public Task<List<GetDeviceTypeDto>> GetDeviceTypes()
        {
            return v2PortalManager.GetDeviceTypes();
        }

        /// <summary>
        /// Gets organization data (organizational structure, customers, departments, operators, regions)
        /// </summary>
        public Task<GetOrgStructureDto> GetOrgStructure()
        {
            return v2PortalManager.GetOrgStructure();
        }

        /// <summary>
        /// Adds a device to the portal.
        /// </summary>
        public Task<PortalOperationStatus> AddDevice(AddDeviceDto deviceDto)
        {
            // Works only in V2 mode.
            return v2PortalManager.AddDevice(deviceDto);
        }





        /// <summary>
        /// Logouts the current user.
        /// </summary>
        Task<bool> PortalCommunication.IPortalManager.V15LogoutCurrentUser()
        {
            // Works only in V1.5 mode; v15PortalManager is null otherwise.
            return v15PortalManager.V15LogoutCurrentUser();
        }

        /// <summary>
        /// Authenticates the user based on userename nad password (portals 1.5 only)
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        public Task<(bool, string, string)> V15AuthenticateUser(string userName, string password)
        {
            // Works only in V1.5 mode.
            return v15PortalManager.V15AuthenticateUser(userName, password);
        }

        /// <summary>
        /// Sends last calibration date to the Cloud Portal 1.5.
        /// Existing cloud data in the device is replaced
        /// </summary>
        /// <param name="device">The device.</param>
        public Task<PortalOperationStatus> V15UploadLastCal(IPortableDevice device)
        {
            return v15PortalManager.V15UploadLastCal(device);
        }

        /// <summary>
        /// Sends calibration Duedate to the Cloud portal 1.5.
        /// Existing cloud data in the device is replaced
        /// </summary>
        /// <param name="device">The device.</param>
        public Task<PortalOperationStatus> V15UploadCalDue(IPortableDevice device)
        {
            return v15PortalManager.V15UploadCalDue(device);
        }

        /// <summary>
        /// Sends event log to Cloud
        /// Existing cloud data in the device is replaced
        /// </summary>
        Task<PortalOperationStatus> PortalCommunication.IPortalManager.V15UploadEventLog(IPortableDevice device)
        {
            return v15PortalManager.V15UploadEventLog(device);
        }

        /// <summary>
        /// Gets the device's record from the portal.
        /// Already present date in the device is replaced
        /// </summary>
        Task<PortalOperationStatus> PortalCommunication.IPortalManager.V15UpdatePortalRecord(IPortableDevice deviceToCheckPortalRecord)
        {
            return v15PortalManager.V15UpdatePortalRecord(deviceToCheckPortalRecord);
        }

        /// <summary>
        /// Checks if cloud/portal has a new version of the app.
        /// </summary>
        Task<CheckAppVersionApiResponse> PortalCommunication.IPortalManager.CheckAppVersionInCloud()
        {
            // This V1.5 version check and the V2 one have different names, so both can be public
            // on the interfaces, yet each still works only in its own mode.
            return v15PortalManager.CheckAppVersionInCloud();
        }


        /// <summary>
        /// Gets operator list from Portal
        /// </summary>
        Task<PortalCommunication.PortalOperatorRecord> PortalCommunication.IPortalManager.V15GetOperatorsList()
        {
            // Not stored into V15PortalOperatorsList.
            return v15PortalManager.V15GetOperatorsList();
        }

        /// <summary>
        /// ASsigns a device to a responsible operator, based on ID / GUID
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="operatorPrimaryID">The operator's ID.</param>
        public Task<bool> V15AssignDeviceToOperator(IPortableDevice device, int operatorPrimaryID)
        {
            return v15PortalManager.V15AssignDeviceToOperator(device, operatorPrimaryID);
        }

        /// <summary>
        /// Works only in V1.5 mode; the operator id may be null.
        /// </summary>
        public Task<bool> V15UnAssignDevice(IPortableDevice device, int? operatorPrimaryID)
        {
            return v15PortalManager.V15UnAssignDevice(device, operatorPrimaryID);
        }

        public Task<bool> V15ChangeDeviceAssignment(IPortableDevice device, int operatorPrimaryID)
        {
            return v15PortalManager.V15ChangeDeviceAssignment(device, operatorPrimaryID);
        }

        /// <summary>
        /// Uploads datalog to portal
        /// </summary>
        Task<PortalOperationStatus> PortalCommunication.IPortalManager.V15UploadDataLog(IPortableDevice device)
        {
            return v15PortalManager.V15UploadDataLog(device);
        }

        /// <summary>
        /// Uploads device configuration to portal (Alarm levels, display time times, etc
        /// </summary>
        Task<PortalOperationStatus> PortalCommunication.IPortalManager.V15UploadDeviceConfig(IPortableDevice device)
        {
            return v15PortalManager.V15UploadDeviceConfig(device);
        }

        /// <summary>
        /// Webpages is using another than 1.5 model
        /// </summary>
        public PortalCommunication.PortalOperatorRecord V15PortalOperatorsList { get; set; }
    }
}
