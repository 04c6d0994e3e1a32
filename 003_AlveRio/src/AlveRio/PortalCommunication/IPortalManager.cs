/*
 * Declares the portal operations the app needs: signing in and out, uploading calibration dates,
 * logs and configuration for a portable device, reading its portal record, the operator list and
 * the app version, and assigning the device to operators.
 */
using System.Threading.Tasks;
using ConnectCore;
using ConnectCore.Interfaces;
using EvneLia.Helpers;

namespace AlveRio.PortalCommunication
{
    /// <summary>
    /// Calls to the V1.5 portal, signed in with user name and password.
    /// </summary>
    public interface IPortalManager
    {
        Task<bool> V15LogoutCurrentUser();
        /// <summary>
        /// In PortalManager the tuple is (signed in, the user's full name, the portal's refusal
        /// message).
        /// </summary>
        Task<(bool, string, string)> V15AuthenticateUser(string userName, string password);
        Task<PortalOperationStatus> V15UploadLastCal(IPortableDevice device);
        Task<PortalOperationStatus> V15UploadCalDue(IPortableDevice device);
        Task<PortalOperationStatus> V15UploadEventLog(IPortableDevice device);
        Task<PortalOperationStatus> V15UpdatePortalRecord(IPortableDevice deviceToCheckPortalRecord);
        Task<CheckAppVersionApiResponse> CheckAppVersionInCloud();
        Task<PortalOperatorRecord> V15GetOperatorsList();
        Task<bool> V15AssignDeviceToOperator(IPortableDevice device, int operatorPrimaryID);
        /// <summary>
        /// The operator ID is nullable here only, unlike assign and change.
        /// </summary>
        Task<bool> V15UnAssignDevice(IPortableDevice device, int? operatorPrimaryID);
        Task<bool> V15ChangeDeviceAssignment(IPortableDevice device, int operatorPrimaryID);
        Task<PortalOperationStatus> V15UploadDataLog(IPortableDevice device);
        Task<PortalOperationStatus> V15UploadDeviceConfig(IPortableDevice device);
    }
}
