/*
 * Wraps the portal's V1.5 REST endpoints. Every public call builds its request through SendAsync,
 * which joins the selected base URL with a fixed path and attaches the bearer session held in
 * AppGlobals. Sign-in fills that session and sign-out clears it, so the other calls send a session
 * only after V15AuthenticateUser has succeeded. Uploads first check that the device has data and
 * return NoDataToUpdate without any request; then they share UploadAsync. Reads share GetAsync,
 * assignment changes share AssignmentAsync, and each helper logs failures through NLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using AlveRio.Core;
using AlveRio.DeviceConfig;
using ConnectCore;
using ConnectCore.Interfaces;
using EvneLia.Helpers;
using NLog;

namespace AlveRio.PortalCommunication
{
    /// <summary>
    /// Calls to the V1.5 portal, signed in with user name and password. Every call goes to
    /// PortalURLs[SelectedPortalURL] of the live settings and carries the session that sign-in
    /// stored in AppGlobals, so every instance of this class shares one session. No call throws:
    /// a portal that refuses or cannot be reached gives Error, false or an empty result.
    /// </summary>
    public class PortalManager : IPortalManager
    {
        /// <summary>
        /// One static client serves every request of every instance and is never disposed, so
        /// connections are reused across calls.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();

        /// <summary>
        /// Property names go as the payload classes spell them; answers are read case-blind.
        /// </summary>
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        private readonly Logger applicationLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Settings are read again on each request, so a change to SelectedPortalURL takes effect
        /// on the next call without a new instance.
        /// </summary>
        private readonly IAppSettingsHandler _appSettingsHandler;

        public PortalManager(IAppSettingsHandler appSettingsHandler)
        {
            _appSettingsHandler = appSettingsHandler;
        }

        /// <summary>
        /// Sends one request to the selected portal with the shared session, if there is one.
        /// </summary>
        private Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, object body = null)
        {
            IAppSettings settings = _appSettingsHandler.SettingsData;
            var request = new HttpRequestMessage(method, settings.PortalURLs[settings.SelectedPortalURL].TrimEnd('/') + path);
            // With no session, for example before sign-in or after sign-out, the request goes
            // without an Authorization header.
            if (!string.IsNullOrEmpty(AppGlobals.V15SessionToken))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", AppGlobals.V15SessionToken);
            }
            if (body != null)
            {
                // Passing the runtime type makes anonymous objects and payload classes serialize
                // all of their own properties, not those of the declared type object.
                request.Content = JsonContent.Create(body, body.GetType(), options: jsonOptions);
            }
            return httpClient.SendAsync(request);
        }

        /// <summary>
        /// Posts an upload and maps the answer: Completed when the portal takes it, else Error.
        /// </summary>
        private async Task<PortalOperationStatus> UploadAsync(string what, IPortableDevice device, string path, object payload)
        {
            // Logged before the try block, so every attempt is recorded, even one that fails.
            applicationLogger.Info("Uploading {0} for {1}", what, device.SerialNumber);
            try
            {
                using HttpResponseMessage response = await SendAsync(HttpMethod.Post, path, payload);
                // Any 2xx status counts as taken; the response body is not read.
                if (response.IsSuccessStatusCode)
                {
                    return PortalOperationStatus.Completed;
                }
                applicationLogger.Warn("Portal refused {0} for {1}: {2}", what, device.SerialNumber, response.StatusCode);
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Failed to upload {0} for {1}", what, device.SerialNumber);
            }
            // Reached both after a refused status and after an exception, so callers cannot tell
            // the two apart from the result.
            return PortalOperationStatus.Error;
        }

        /// <summary>
        /// Posts an assignment change; true when the portal takes it.
        /// </summary>
        private async Task<bool> AssignmentAsync(string path, IPortableDevice device, int? operatorPrimaryID)
        {
            try
            {
                // OperatorPrimaryID stays null when an unassign call passes none; assign and
                // change always pass a value.
                var assignment = new DeviceOperatorAssignmentModel { SerialNumber = device.SerialNumber, OperatorPrimaryID = operatorPrimaryID };
                using HttpResponseMessage response = await SendAsync(HttpMethod.Post, path, assignment);
                // The status is logged for both success and refusal; only exceptions go to the
                // error log.
                applicationLogger.Info("Assignment {0} of {1} to operator {2}: {3}", path, device.SerialNumber, operatorPrimaryID, response.StatusCode);
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Failed assignment {0} of {1}", path, device.SerialNumber);
                return false;
            }
        }

        /// <summary>
        /// Gets a readable refusal text. A JSON body with a Message property gives that text, so
        /// {"Message":"Locked"} yields Locked. A body that is not JSON, such as plain text, fails
        /// to parse and is returned as it is. So is JSON that has no Message property.
        /// </summary>
        private string ReadMessage(string body)
        {
            try
            {
                using JsonDocument document = JsonDocument.Parse(body);
                if (document.RootElement.TryGetProperty("Message", out JsonElement message))
                {
                    return message.GetString();
                }
            }
            catch (JsonException ex)
            {
                applicationLogger.Debug(ex, "The portal's answer is not a message");
            }
            return body;
        }

        /// <summary>
        /// Signs in; on success the session is kept in AppGlobals for every instance.
        /// </summary>
        /// <returns>(signed in, the user's full name, the portal's message when refused)</returns>
        public async Task<(bool, string, string)> V15AuthenticateUser(string userName, string password)
        {
            // Only the user name is logged; the password goes solely into the request body.
            applicationLogger.Info("Signing in {0} to the portal", userName);
            try
            {
                using HttpResponseMessage response = await SendAsync(HttpMethod.Post, "/api/v15/account/login", new { UserName = userName, Password = password });
                // The body is read before the status check because both the refusal path and the
                // success path need it.
                string body = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    return (false, "", ReadMessage(body));
                }
                using JsonDocument document = JsonDocument.Parse(body);
                // GetProperty matches names case-sensitively, unlike jsonOptions. If SessionToken
                // or FullName is missing, it throws and the catch below answers. The token is
                // stored before FullName is read, so a reply without FullName leaves a session
                // stored even though the result is false.
                AppGlobals.V15SessionToken = document.RootElement.GetProperty("SessionToken").GetString();
                return (true, document.RootElement.GetProperty("FullName").GetString(), "");
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Failed to sign in to the portal");
                // The exception text is added to the message, so the caller can show why the
                // portal could not be reached.
                return (false, "", "Unable to reach the portal: " + ex.Message);
            }
        }

        /// <summary>
        /// Ends the shared session on the portal and forgets it locally whatever the portal says.
        /// </summary>
        public async Task<bool> V15LogoutCurrentUser()
        {
            try
            {
                using HttpResponseMessage response = await SendAsync(HttpMethod.Post, "/api/v15/account/logout");
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Failed to sign out of the portal");
                return false;
            }
            finally
            {
                // The finally block runs after either return, so the local session is always
                // cleared, even when the portal is unreachable or refuses. Later requests then go
                // without a bearer header until the next sign-in.
                AppGlobals.V15SessionToken = null;
            }
        }

        /// <summary>
        /// Looks the device up by serial and copies the record onto DevicePortalData and
        /// DeviceRecord. A serial the portal does not know leaves an empty record (not present).
        /// </summary>
        public async Task<PortalOperationStatus> V15UpdatePortalRecord(IPortableDevice deviceToCheckPortalRecord)
        {
            IPortableDevice device = deviceToCheckPortalRecord;
            applicationLogger.Info("Getting the portal record of {0}", device.SerialNumber);
            try
            {
                using HttpResponseMessage response = await SendAsync(HttpMethod.Get, "/api/v15/devices/" + Uri.EscapeDataString(device.SerialNumber));
                DevicePortalRecord record;
                if (response.IsSuccessStatusCode)
                {
                    record = await response.Content.ReadFromJsonAsync<DevicePortalRecord>(jsonOptions);
                    // Presence is marked only for a successful lookup; the 404 branch keeps the
                    // new record's own value.
                    record.DevicePresentOnPortal = true;
                }
                else if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    record = new DevicePortalRecord();
                }
                else
                {
                    applicationLogger.Warn("Portal refused the record of {0}: {1}", device.SerialNumber, response.StatusCode);
                    // Any other refusal returns before the device is touched, so its previous
                    // portal data stays in place.
                    return PortalOperationStatus.Error;
                }

                // The device is updated only after a 2xx or 404 answer. MigrationStatus and the
                // DeviceRecord fields are copied from deviceDetails, so they match the record just
                // stored.
                device.DevicePortalData = record;
                device.MigrationStatus = record.deviceDetails.MigrationStatus;
                device.DeviceRecord.IsDeviceInfoFetchedFromPortal = true;
                device.DeviceRecord.IsDeviceOnPortal = record.DevicePresentOnPortal;
                device.DeviceRecord.SerialNumber = record.deviceDetails.SerialNumber;
                device.DeviceRecord.BusinessUnit = record.deviceDetails.DivisionName;
                // The null-conditional gives a null operator name when the record has no operator
                // details.
                device.DeviceRecord.AssignedOperatorName = record.deviceDetails.operatorDetails?.OperatorName;
                return PortalOperationStatus.Completed;
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Failed to get the portal record of {0}", device.SerialNumber);
                return PortalOperationStatus.Error;
            }
        }

        /// <summary>
        /// Not async: an empty configuration returns a finished task without any request, and
        /// otherwise the task from UploadAsync is returned directly.
        /// </summary>
        public Task<PortalOperationStatus> V15UploadDeviceConfig(IPortableDevice device)
        {
            PortableBaseDeviceConfig config = device.PortableDeviceConfig;
            // The null-conditional covers a device with no configuration; a null or empty channel
            // list is treated the same way.
            if (config?.ChannelInfo == null || config.ChannelInfo.Count == 0)
            {
                return Task.FromResult(PortalOperationStatus.NoDataToUpdate);
            }
            // Each channel's fields are renamed into the portal's V15ChannelConfiguration shape;
            // ToList builds the list before the upload starts.
            var payload = new DeviceConfigPayload
            {
                SerialNumber = device.SerialNumber,
                NumberofActiveChannels = config.NumberofActiveChannels,
                DataLoggingInterval = config.DataLoggingInterval,
                IsThresholdLoggingEnabled = config.IsThresholdLoggingEnabled,
                ChannelInfo = config.ChannelInfo.Select(c => new V15ChannelConfiguration
                {
                    ChannelNumber = c.channelNumber,
                    Name = c.sensorDisplayName,
                    Unit = c.sensorUoM,
                    UID = c.sensorUid,
                    Alarm1Level = c.alarm1Level,
                    Alarm1Type = c.alarm1EdgeType,
                    Alarm2Level = c.alarm2Level,
                    Alarm2Type = c.alarm2EdgeType,
                    Threshold = c.gasLogThresholdValue,
                }).ToList(),
            };
            return UploadAsync("device configuration", device, "/api/v15/deviceconfig", payload);
        }

        public Task<PortalOperationStatus> V15UploadEventLog(IPortableDevice device)
        {
            // A null or empty event log sends nothing and reports NoDataToUpdate.
            if (device.TextEventLog == null || device.TextEventLog.Count == 0)
            {
                return Task.FromResult(PortalOperationStatus.NoDataToUpdate);
            }
            var payload = new EventLogPayload { SerialNumber = device.SerialNumber, DeviceLogs = device.TextEventLog };
            return UploadAsync("event logs", device, "/api/v15/eventlogs", payload);
        }

        public Task<PortalOperationStatus> V15UploadCalDue(IPortableDevice device)
        {
            // A null or empty date string sends nothing; its format is not checked here.
            if (string.IsNullOrEmpty(device.CalibrationDue))
            {
                return Task.FromResult(PortalOperationStatus.NoDataToUpdate);
            }
            // Property names of the anonymous object come from the member names, giving
            // SerialNumber and CalibrationDue in the JSON.
            return UploadAsync("calibration due", device, "/api/v15/caldue", new { device.SerialNumber, device.CalibrationDue });
        }

        public Task<PortalOperationStatus> V15UploadLastCal(IPortableDevice device)
        {
            if (string.IsNullOrEmpty(device.LastCalibrated))
            {
                return Task.FromResult(PortalOperationStatus.NoDataToUpdate);
            }
            // Same shape as the calibration-due upload, with LastCalibrated as the second
            // property.
            return UploadAsync("last calibration", device, "/api/v15/lastcal", new { device.SerialNumber, device.LastCalibrated });
        }

        public Task<PortalOperationStatus> V15UploadDataLog(IPortableDevice device)
        {
            // The null-conditional covers a device with no data log; an empty file list is also
            // skipped.
            List<DataLog.V15PortableBaseDeviceDataLogFile> files = device.PortableDeviceDataLog?.V15DataLogFiles;
            if (files == null || files.Count == 0)
            {
                return Task.FromResult(PortalOperationStatus.NoDataToUpdate);
            }
            var payload = new DataLogPayload { SerialNumber = device.SerialNumber, DeviceDataLogFiles = files };
            return UploadAsync("data logs", device, "/api/v15/datalogs", payload);
        }

        /// <summary>
        /// The operators of the signed-in user's customer; empty when the portal cannot be asked.
        /// </summary>
        public async Task<PortalOperatorRecord> V15GetOperatorsList()
        {
            // The null from GetAsync is replaced by an empty record, so callers always get an
            // object back.
            return await GetAsync<PortalOperatorRecord>("/api/v15/operators", "the operators list") ?? new PortalOperatorRecord();
        }

        /// <summary>
        /// Assign, change and unassign send the same payload and differ only in endpoint path.
        /// </summary>
        public Task<bool> V15AssignDeviceToOperator(IPortableDevice device, int operatorPrimaryID)
        {
            return AssignmentAsync("/api/v15/assignments/assign", device, operatorPrimaryID);
        }

        public Task<bool> V15ChangeDeviceAssignment(IPortableDevice device, int operatorPrimaryID)
        {
            return AssignmentAsync("/api/v15/assignments/change", device, operatorPrimaryID);
        }

        public Task<bool> V15UnAssignDevice(IPortableDevice device, int? operatorPrimaryID)
        {
            return AssignmentAsync("/api/v15/assignments/unassign", device, operatorPrimaryID);
        }

        /// <summary>
        /// The latest app version the portal offers; null when the portal cannot be asked.
        /// </summary>
        public Task<CheckAppVersionApiResponse> CheckAppVersionInCloud()
        {
            // Unlike the operators list, a null result is passed through unchanged.
            return GetAsync<CheckAppVersionApiResponse>("/api/v15/appversion", "the app version check");
        }

        /// <summary>
        /// Reads a JSON reply; null when the portal refuses or cannot be asked.
        /// </summary>
        private async Task<T> GetAsync<T>(string path, string what) where T : class
        {
            try
            {
                using HttpResponseMessage response = await SendAsync(HttpMethod.Get, path);
                if (response.IsSuccessStatusCode)
                {
                    // A body that does not match T throws while reading and ends in the catch
                    // below, also giving null.
                    return await response.Content.ReadFromJsonAsync<T>(jsonOptions);
                }
                applicationLogger.Warn("Portal refused {0}: {1}", what, response.StatusCode);
            }
            catch (Exception ex)
            {
                // The description is joined into the message text, not passed as a template
                // argument.
                applicationLogger.Error(ex, "Failed to get " + what);
            }
            return null;
        }
    }
}
