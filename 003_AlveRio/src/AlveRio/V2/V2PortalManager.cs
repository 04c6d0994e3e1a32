/*
 * Wraps the V2 portal's REST API. Every public method builds a path under /api/v2 of the selected
 * portal URL and goes through SendAsync. UploadAsync turns a send into a PortalOperationStatus,
 * and GetAsync turns a read into a deserialized object or null. Device uploads take the portal id
 * that UpdatePortalRecord stores in V2DevicePortalData, so a device's record is looked up before
 * anything is sent for it. One HttpClient serves all instances, while the URL and bearer token are
 * read afresh for each request, so a sign-in, sign-out or changed portal selection applies to the
 * next call.
 */
using ConnectCore;
using ConnectCore.Interfaces;
using EvneLia.Helpers;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace AlveRio.V2
{
    /// <summary>
    /// Calls to the V2 portal (PortalURLs[SelectedPortalURL] of the live settings) with the signed-in
    /// user's token, else the application's, as a bearer token. No call throws: a portal that
    /// refuses or cannot be reached gives Error, false or null.
    /// </summary>
    public class V2PortalManager : IV2PortalManager
    {
        /// <summary>
        /// Shared across instances and calls so connections are reused; a request that runs longer
        /// than 60 seconds is cancelled and ends in the callers' catch as an error.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        /// <summary>
        /// Property names in the portal's JSON bind to the DTOs regardless of case.
        /// </summary>
        private static readonly JsonSerializerOptions readOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        private readonly Logger applicationLogger = LogManager.GetCurrentClassLogger();
        private readonly IAppSettingsHandler _appSettingsHandler;
        /// <summary>
        /// Supplies the MSAL client used at sign-out, and receives the user details read by
        /// GetUserInfo.
        /// </summary>
        private readonly AzureAdB2CLogin _adB2CLogin;

        public V2PortalManager(IAppSettingsHandler appSettingsHandler, AzureAdB2CLogin adB2CLogin)
        {
            _appSettingsHandler = appSettingsHandler;
            _adB2CLogin = adB2CLogin;
        }

        /// <summary>
        /// Fills V2DevicePortalData and DeviceRecord from the portal. An unknown serial leaves an
        /// empty record, so the device counts as absent.
        /// </summary>
        public async Task<PortalOperationStatus> UpdatePortalRecord(IPortableDevice deviceToCheckPortalRecord)
        {
            try
            {
                using HttpResponseMessage response = await SendAsync(HttpMethod.Get, "devices/" + Uri.EscapeDataString(deviceToCheckPortalRecord.SerialNumber));
                // The serial is escaped so characters such as '/' or spaces stay within one path
                // segment. A 404 counts as an answer, not a failure: the device gets an empty
                // record and the method still completes.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    deviceToCheckPortalRecord.V2DevicePortalData = new V2DevicePortalRecord();
                }
                else if (response.IsSuccessStatusCode)
                {
                    deviceToCheckPortalRecord.V2DevicePortalData = await ReadAsync<V2DevicePortalRecord>(response);
                }
                else
                {
                    // Any other status leaves V2DevicePortalData and DeviceRecord as they were.
                    await LogRefusal(response, "device record of " + deviceToCheckPortalRecord.SerialNumber);
                    return PortalOperationStatus.Error;
                }

                // Runs for both a found record and the empty one, so a device missing from the
                // portal also has its serial, business unit, status and operator name in
                // DeviceRecord overwritten with the empty record's values.
                V2DevicePortalRecord record = deviceToCheckPortalRecord.V2DevicePortalData;
                deviceToCheckPortalRecord.DeviceRecord.IsDeviceInfoFetchedFromPortal = true;
                // Presence is decided by the record's serial alone: it is empty after a 404 and
                // set in a found record.
                deviceToCheckPortalRecord.DeviceRecord.IsDeviceOnPortal = !string.IsNullOrEmpty(record.serialNumber);
                deviceToCheckPortalRecord.DeviceRecord.SerialNumber = record.serialNumber;
                deviceToCheckPortalRecord.DeviceRecord.BusinessUnit = record.businessUnit?.name;
                deviceToCheckPortalRecord.DeviceRecord.DeviceStatusOnPortal = record.status;
                deviceToCheckPortalRecord.DeviceRecord.AssignedOperatorName = record.deviceUser?.fullName;
                return PortalOperationStatus.Completed;
            }
            catch (Exception ex)
            {
                // Catches failures to connect, time-outs and a body that cannot be deserialized.
                applicationLogger.Error(ex, "Failed to get the portal record of " + deviceToCheckPortalRecord.SerialNumber);
                return PortalOperationStatus.Error;
            }
        }

        public Task<PortalOperationStatus> UploadDeviceConfig(IPortableDevice device)
        {
            var config = device.PortableDeviceConfig;
            // No channels means nothing to send, and the device's portal id is not read. Otherwise
            // the payload carries V2DevicePortalData.id, so the record must already have been
            // looked up.
            if (config?.ChannelInfo == null || config.ChannelInfo.Count == 0)
            {
                return Task.FromResult(PortalOperationStatus.NoDataToUpdate);
            }
            return UploadAsync(HttpMethod.Post, "devices/config", new V2DeviceConfigPayload
            {
                deviceId = device.V2DevicePortalData.id,
                numberOfActiveChannels = config.NumberofActiveChannels,
                dataLoggingInterval = config.DataLoggingInterval,
                isThresholdLoggingEnabled = config.IsThresholdLoggingEnabled,
                deviceChanelConfigDetails = config.ChannelInfo
            }, "configuration of " + device.SerialNumber);
        }

        public Task<PortalOperationStatus> UploadEventLog(IPortableDevice device)
        {
            // A null or empty event log sends nothing; otherwise the logs go with the portal id
            // and an upload history naming this machine.
            if (device.BinaryEventLog == null || device.BinaryEventLog.Count == 0)
            {
                return Task.FromResult(PortalOperationStatus.NoDataToUpdate);
            }
            return UploadAsync(HttpMethod.Post, "devices/eventlogs", new V2EventLogPayload
            {
                deviceId = device.V2DevicePortalData.id,
                eventLogs = device.BinaryEventLog,
                uploadHistory = GetUploadHistory()
            }, "event logs of " + device.SerialNumber);
        }

        /// <summary>
        /// Sends the last calibration and calibration due dates, and sets both calibration upload
        /// statuses to the result.
        /// </summary>
        public async Task<PortalOperationStatus> UploadCalDates(IPortableDevice device)
        {
            // Starts as NoDataToUpdate, so a device with neither date read sends nothing but still
            // has both statuses set.
            PortalOperationStatus status = PortalOperationStatus.NoDataToUpdate;
            // The device's date texts stay empty until the dates are read from it.
            if (!string.IsNullOrEmpty(device.LastCalibrated) || !string.IsNullOrEmpty(device.CalibrationDue))
            {
                // Either date alone triggers the upload. The last calibration goes as null when
                // its text is empty, while the due date always comes from
                // CalibrationDuePortalRecord. For example, a device with only a due date sends
                // LastCalibrated null together with its due date.
                status = await UploadAsync(HttpMethod.Put, "devices/calibration", new V2CalRecordPayload
                {
                    deviceId = device.V2DevicePortalData.id,
                    LastCalibrated = string.IsNullOrEmpty(device.LastCalibrated) ? null : device.LastCalibratedPortalRecord,
                    CalibrationDueDate = device.CalibrationDuePortalRecord,
                    uploadHistory = GetUploadHistory()
                }, "calibration dates of " + device.SerialNumber);
            }
            // Both statuses always get the same value, because the two dates travel in one
            // request.
            device.LastCalibratedUploadStatus = status;
            device.CalibrationDueUploadStatus = status;
            return status;
        }

        public Task<PortalOperationStatus> UploadDataLog(IPortableDevice device)
        {
            // A null data-log object or file list counts as no data, just like an empty list.
            var dataLogFiles = device.PortableDeviceDataLog?.DataLogFiles;
            if (dataLogFiles == null || dataLogFiles.Count == 0)
            {
                return Task.FromResult(PortalOperationStatus.NoDataToUpdate);
            }
            return UploadAsync(HttpMethod.Post, "devices/datalogs", new V2DataLogPayload
            {
                deviceId = device.V2DevicePortalData.id,
                dataLogFiles = dataLogFiles,
                uploadHistory = GetUploadHistory()
            }, "data logs of " + device.SerialNumber);
        }

        /// <summary>
        /// Activates the device on the portal.
        /// </summary>
        public Task<PortalOperationStatus> UpdateDeviceStatus(IPortableDevice device)
        {
            // The portal takes a list of device ids; this call sends a one-item list and always
            // the status Active.
            return UploadAsync(HttpMethod.Put, "devices/status", new UpdateDeviceStatusPayload
            {
                DeviceId = new List<Guid> { device.V2DevicePortalData.id },
                Status = "Active"
            }, "status of " + device.SerialNumber);
        }

        public Task<PortalOperationStatus> AddDevice(AddDeviceDto deviceDto)
        {
            // The DTO is sent as given; its serialNumber only names the request in the log.
            return UploadAsync(HttpMethod.Post, "devices", deviceDto, "new device " + deviceDto.serialNumber);
        }

        public async Task<List<V2PortalOperatorRecord>> GetOperatorsList()
        {
            // A failed or refused read gives an empty list, so callers cannot tell it apart from a
            // portal with no operators.
            return await GetAsync<List<V2PortalOperatorRecord>>("operators") ?? new List<V2PortalOperatorRecord>();
        }

        public async Task<bool> AssignDeviceToOperator(IPortableDevice device, Guid operatorGuid)
        {
            // Only Completed gives true. UploadAsync returns only Completed or Error, so false
            // always means an error. The anonymous body serializes as an operatorId property.
            return await UploadAsync(HttpMethod.Post, OperatorPath(device), new { operatorId = operatorGuid }, "assignment of " + device.SerialNumber) == PortalOperationStatus.Completed;
        }

        public async Task<bool> ChangeDeviceAssignment(IPortableDevice device, Guid newOperatorGuid)
        {
            // Differs from assignment only in using PUT on the same path.
            return await UploadAsync(HttpMethod.Put, OperatorPath(device), new { operatorId = newOperatorGuid }, "assignment change of " + device.SerialNumber) == PortalOperationStatus.Completed;
        }

        public async Task<bool> UnAssignDevice(IPortableDevice device)
        {
            // Sends DELETE with no content, since SendAsync adds content only for a non-null body.
            return await UploadAsync(HttpMethod.Delete, OperatorPath(device), null, "unassignment of " + device.SerialNumber) == PortalOperationStatus.Completed;
        }

        public Task<List<GetDeviceTypeDto>> GetDeviceTypes()
        {
            // Null when the read fails or is refused.
            return GetAsync<List<GetDeviceTypeDto>>("device-types");
        }

        public Task<GetOrgStructureDto> GetOrgStructure()
        {
            return GetAsync<GetOrgStructureDto>("org-structure");
        }

        public Task<CheckAppVersionApiResponse> V2CheckAppVersionInCloud()
        {
            return GetAsync<CheckAppVersionApiResponse>("app-version");
        }

        /// <summary>
        /// Fills AzureAdB2CLogin.userInfo with the signed-in user's details and authority.
        /// </summary>
        public async Task<PortalOperationStatus> GetUserInfo()
        {
            // On failure the previous userInfo is kept.
            UserInfo userInfo = await GetAsync<UserInfo>("users/me");
            if (userInfo == null)
            {
                return PortalOperationStatus.Error;
            }
            _adB2CLogin.userInfo = userInfo;
            return PortalOperationStatus.Completed;
        }

        /// <summary>
        /// Signs the user out: the MSAL accounts are removed and the user's token and details
        /// cleared.
        /// </summary>
        public async Task<bool> LogoutCurrentUser()
        {
            // Accounts are removed one at a time. If any removal throws, the access token and user
            // details stay as they were and false is returned.
            try
            {
                foreach (var account in await _adB2CLogin.PublicClientApp.GetAccountsAsync())
                {
                    await _adB2CLogin.PublicClientApp.RemoveAsync(account);
                }
                // With the user token null, later requests fall back to the application's token in
                // SendAsync.
                AppGlobals.UserAccessToken = null;
                _adB2CLogin.userInfo = new UserInfo();
                return true;
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Failed to sign out the current user");
                return false;
            }
        }

        private static string OperatorPath(IPortableDevice device)
        {
            // Uses the portal's Guid id, giving devices/{id}/operator. For a device the portal
            // does not know, this is the empty record's default Guid.
            return "devices/" + device.V2DevicePortalData.id + "/operator";
        }

        private UploadHistory GetUploadHistory()
        {
            // Built afresh for each upload, so the user signed in at the time of the upload is the
            // one named.
            return new UploadHistory
            {
                clientType = "PC",
                serviceCenterName = Environment.MachineName,
                serviceCenterOperatorName = AppGlobals.LoggedInUserName
            };
        }

        private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, object body = null)
        {
            IAppSettings settings = _appSettingsHandler.SettingsData;
            var request = new HttpRequestMessage(method, settings.PortalURLs[settings.SelectedPortalURL].TrimEnd('/') + "/api/v2/" + path);
            // The signed-in user's token wins; before sign-in or after sign-out, the application's
            // token is used.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", AppGlobals.UserAccessToken ?? AppGlobals.ClientAccessToken);
            if (body != null)
            {
                // Serialized by runtime type, so anonymous and derived objects keep all their
                // properties.
                request.Content = new StringContent(JsonSerializer.Serialize(body, body.GetType()), Encoding.UTF8, "application/json");
            }
            return await httpClient.SendAsync(request);
        }

        private async Task<PortalOperationStatus> UploadAsync(HttpMethod method, string path, object body, string what)
        {
            try
            {
                using HttpResponseMessage response = await SendAsync(method, path, body);
                // Any 2xx status counts as Completed, and the response body is not read.
                if (response.IsSuccessStatusCode)
                {
                    return PortalOperationStatus.Completed;
                }
                await LogRefusal(response, what);
            }
            catch (Exception ex)
            {
                // Connection failures and time-outs end here and give Error, the same as a
                // refusal.
                applicationLogger.Error(ex, "Failed to send the " + what + " to the portal");
            }
            return PortalOperationStatus.Error;
        }

        private async Task<T> GetAsync<T>(string path) where T : class
        {
            try
            {
                using HttpResponseMessage response = await SendAsync(HttpMethod.Get, path);
                if (response.IsSuccessStatusCode)
                {
                    // A body that is not valid JSON for T throws inside the try, and the method
                    // returns null.
                    return await ReadAsync<T>(response);
                }
                await LogRefusal(response, path);
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Failed to get " + path + " from the portal");
            }
            return null;
        }

        private static async Task<T> ReadAsync<T>(HttpResponseMessage response)
        {
            // Reads the whole body as text, then deserializes it with the case-insensitive
            // options.
            return JsonSerializer.Deserialize<T>(await response.Content.ReadAsStringAsync(), readOptions);
        }

        private async Task LogRefusal(HttpResponseMessage response, string what)
        {
            // The body is read once, then used both for the problem parse and as the fallback
            // message.
            string body = await response.Content.ReadAsStringAsync();
            ProblemDetails problem = null;
            try
            {
                // An empty or non-JSON body throws JsonException, which only drops the parse to a
                // debug entry.
                problem = JsonSerializer.Deserialize<ProblemDetails>(body, readOptions);
            }
            catch (JsonException ex)
            {
                applicationLogger.Debug(ex, "The portal's answer is not a problem description");
            }
            // For example, a 404 whose body has the detail "Device not found" logs: Portal refused
            // the device record of 123: 404 Device not found. Without a detail, the raw body is
            // logged instead.
            applicationLogger.Error("Portal refused the {0}: {1} {2}", what, (int)response.StatusCode, problem?.detail ?? body);
        }
    }
}
