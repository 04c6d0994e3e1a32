using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using ConnectCore.Interfaces;
using NLog;

namespace AlveRio.WorkFlow
{
    public class LogFileHandler
    {
        public string DeviceName { get; set; }
        public string SerialNumber { get; set; }
        public uint CalDue { get; set; }
        public uint LastCal { get; set; }
        uint CalDueReadDate { get; set; }
        uint CalDueUploadCounter { get; set; }
        public uint CalDueUploadStatus { get; set; }
        uint CalDueSuccessfulUploadDate { get; set; }
        uint LastCalReadDate { get; set; }
        uint LastCalUploadCounter { get; set; }
        public uint LastCalUploadStatus { get; set; }
        uint LastCalSuccessfulUploadDate { get; set; }
        public int EventLogSize { get; set; }
        uint EventLogUploadCounter { get; set; }
        public uint EventLogUploadStatus { get; set; }
        public uint EventLogSuccessfulUploadDate { get; set; }
        public uint DeviceConfigUploadStatus { get; set; }
        public uint DataLogUploadStatus { get; set; }
        public byte[] EventLogRawBytes { get; set; }
        byte[] UploadCounter { get; set; }
        byte[] UploadDate { get; set; }
        public byte[] OverallUploadStatus { get; set; }
        byte[] LastCalUploadStatusBytes { get; set; }
        byte[] CalDueUploadStatusBytes { get; set; }
        byte[] EventLogUploadStatusBytes { get; set; }
        byte[] DeviceConfigUploadStatusBytes { get; set; }
        byte[] DataLogUploadStatusBytes { get; set; }
        public int IsDataLogStoredIndicator { get; set; }
        public bool IsEventLogStoredIndicator { get; set; }
        public byte[] DisplayUnitsEnumForHarmony { get; set; }
        int DisplayUnitsEnumForHarmonyIdx { get; set; }
        public byte[] DeviceConfigRawBytes { get; set; }
        public byte[] DataLogRawBytes { get; set; }
        public byte[] DeviceConfigSize { get; set; }
        public byte[] DataLogSize { get; set; }
        public byte[] NumberOfDataLogsReadBytes { get; set; }
        int DeviceConfigBytesIdx  { get; set; }
        int DeviceConfigLengthBytesIdx  { get; set; }
        int DataLogLengthBytesIdx  { get; set; }
        int DataLogBytesIdx  { get; set; }
        int NumberOfDataLogsReadBytesIdx  { get; set; }
        public int NumberOfDataLogsRead { get; set; }

        private readonly Logger applicationLogger = LogManager.GetCurrentClassLogger();
        private string LogFileVersion = "v3";
        /// <summary>
        /// The name of the log file
        /// </summary>
        private string LogFileName;
        /// <summary>
        /// The full path of the log file
        /// </summary>
        private string LogFileNameFull;
        /// <summary>
        /// The path to the file
        /// </summary>
        private string LogFilesPathFull;
        /// <summary>
        /// The folder where all device log files are stored
        /// </summary>
        private const string LogsFolder = "DeviceLogs";
        /// <summary>
        /// Extension for device log files
        /// </summary>
        private const string LogFileExt = "cdd";
        /// <summary>
        /// Prefix given to log files that are yet to be uploaded
        /// </summary>
        private const string PendingLogFilePrefix = "up";
        /// <summary>
        /// Prefix to log for complette files
        /// </summary>
        private const string CompletedLogFilePrefix = "ud";
        /// <summary>
        /// Prefix for logs that are being retried for upload
        /// </summary>
        private const string UploadRetryingFilePrefix = "ut";
        /// <summary>
        /// The number of bytes to use to represent the log file version
        /// </summary>
        private const int LogFileVersionLength = 2;
        /// <summary>
        /// The number of bytes to use to represent overall upload status
        /// </summary>
        private const int OverallStatusBytesLength = 1;
        /// <summary>
        /// The number of bytes to use to represent serial number (device name)
        /// </summary>
        private const int SerialNumberBytesLength = 16;
        /// <summary>
        /// The number of bytes to use to represent the device type
        /// </summary>
        private const int DeviceTypeBytesLength = 16;
        /// <summary>
        /// The number of bytes to use to an attempt
        /// </summary>
        private const int AttemptCounterBytesLength = 1;
        /// <summary>
        /// The number of bytes to use to represent a date
        /// </summary>
        private const int DateBytesLength = 4;
        /// <summary>
        /// The number of bytes to use to represent upload status
        /// </summary>
        private const int UploadStatusBytesLength = 2;
        /// <summary>
        /// Number of bytes to represent counts return from harmony
        /// </summary>
        private const int CountBytesLength = 4;
        /// <summary>
        /// Number of bytes to represent flag if datalog is empty
        /// </summary>
        private const int IsDataLogToBeStoredLength = 1;
        /// <summary>
        /// Number of bytes to represent flag if eventlog is empty
        /// </summary>
        private const int IsEventLogToBeStoredLength = 1;
        /// <summary>
        /// Number of bytes to represent the display units enum for harmony devices
        /// </summary>
        private const int DisplayUnitsEnumForHarmonyLength = 8;
        /// <summary>
        /// Not really used at the moment but a byte offset to differentiate v2 and v3 file
        /// </summary>
        private int LogFileVersionIdx { get; set; }
        /// <summary>
        /// The index to start reading overall upload status from
        /// </summary>
        private int OverallStatusIdx { get; set; }
        /// <summary>
        /// The index to store or read flag to chwek if data log is stored
        /// </summary>
        private int IsEventLogToBeStoredIdx { get; set; }
        /// <summary>
        /// The index to store or read flag to chwek if data log is stored
        /// </summary>
        private int IsDataLogToBeStoredIdx { get; set; }
        /// <summary>
        /// The index to start reading device name or serial number from
        /// </summary>
        private int SerialNumberIdx { get; set; }
        /// <summary>
        /// The index to start reading product type from
        /// </summary>
        private int DeviceTypeIdx { get; set; }
        /// <summary>
        /// The index to start reading device config upload status from
        /// </summary>
        private int DeviceConfigUploadStatusIdx { get; set; }
        /// <summary>
        /// The index to start reading Datalog upload status from
        /// </summary>
        private int DataLogUploadStatusIdx { get; set; }
        /// <summary>
        /// The index to start reading last cali upload status from
        /// </summary>
        private int LastCalUploadStatusIdx { get; set; }
        /// <summary>
        /// The index to start reading date of last calibration
        /// </summary>
        private int LastCalDateIdx { get; set; }
        /// <summary>
        /// The index to start reading number of upload attempts for last calibration upload
        /// </summary>
        private int LastCalUploadAttemptsIdx { get; set; }
        /// <summary>
        /// The index to start reading date of last succeessful upload for last calibration
        /// </summary>
        private int LastCalUploadDateIdx { get; set; }
        /// <summary>
        /// The index to start reading upload status of calibration due
        /// </summary>
        private int CalDueUploadStatusIdx { get; set; }
        /// <summary>
        /// The index to start reading date of calibration due
        /// </summary>
        private int CalDueDateIdx { get; set; }
        /// <summary>
        /// The index to start reading attempts for uploading calibration due
        /// </summary>
        private int CalDueUploadAttemptsIdx { get; set; }
        /// <summary>
        /// The index to start reading date of last successfull upload for calibratin due upload
        /// </summary>
        private int CalDueUploadDateIdx { get; set; }
        /// <summary>
        /// The index to start reading upload status of event log
        /// </summary>
        private int EventLogUploadStatusIdx { get; set; }
        /// <summary>
        /// The index to start reading number of attempts for uploading eventlog
        /// </summary>
        private int EventLogUploadAttemptsIdx { get; set; }
        /// <summary>
        /// The index to start reading date of last successfull upload for eventlog upload
        /// </summary>
        private int EventLogUploadDateIdx { get; set; }
        /// <summary>
        /// The index to start reading length of event log bytes
        /// </summary>
        private int EventLogLengthIdx { get; set; }
        /// <summary>
        /// The index to start reading eventlog bytes from
        /// </summary>
        private int EventLogIdx { get; set; }

        public LogFileHandler()
        {
            applicationLogger.Debug("Instantiating LogFileHandler");
            try
            {
                LogFilesPathFull = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ConnectCore.Constants.MfrFolder, ConnectCore.Constants.AppFolder, LogsFolder);
            }
            catch(Exception e)
            {
                applicationLogger.Error(e, "Failed to get path for device log files");
                throw;
            }
            applicationLogger.Debug("Log files folder " + LogFilesPathFull);
            try
            {
                // Creation failures are rethrown, so a handler never exists without its log
                // folder.
                if(!Directory.Exists(LogFilesPathFull))
                {
                    applicationLogger.Debug("Creating folder " + LogFilesPathFull);
                    Directory.CreateDirectory(LogFilesPathFull);
                }
            }
            catch(Exception e)
            {
                applicationLogger.Error(e,"Error creating directory {value1} for log files", LogFilesPathFull);
                throw;
            }
            applicationLogger.Debug("Finished Instantiating LogFileHandler");
        }

        /// <summary>
        /// Binary log files are created when attempting for first time to upload data from portable device to port
        /// This is a structured file that will save all pending data from a device along with the attempt counter and the upload date
        /// </summary>
        /// <param name="device">Device to create a binary log file for</param>
        public void CreateBinaryLogFile(IPortableDevice device)
        {
            applicationLogger.Debug($"Creating binary log file for device {device?.SerialNumber}");
            // This is called outside the try, so a failure here is logged by GetDeviceMetaData
            // rather than by this method, and the exception still propagates.
            byte[] deviceMetaData = GetDeviceMetaData(device);
            try
            {
                string status = "";
                //if upload is successful, tag the file as completed so that no attempt is made on it
                if (device.OverallPortalUploadStatus == ConnectCore.PortalOperationStatus.Failed)
                {
                    applicationLogger.Info($"Creating pending upload file for {device?.SerialNumber}");
                    status = UploadRetryingFilePrefix;
                }
                else
                {
                    applicationLogger.Info($"Creating completed upload file for {device?.SerialNumber}");
                    status = CompletedLogFilePrefix;
                }

                string guid = device.DeviceGuid.ToString();
                // The name is "<prefix>-<lowercased serial>-<first 4 GUID chars>.cdd", and every
                // prefix is two characters, which the rename methods rely on. Two devices with the
                // same serial and the same first four GUID characters get the same name, and
                // WriteAllBytes overwrites the earlier file.
                LogFileName = string.Join(".", $"{status}-{device.SerialNumber.ToLower()}-{guid.Substring(0, 4)}", LogFileExt);
                applicationLogger.Debug($"Log File name for {device?.SerialNumber} is {LogFileName}");
                LogFileNameFull = Path.Combine(LogFilesPathFull, LogFileName);
                applicationLogger.Debug($"Writing device data to {LogFileNameFull} for {device?.SerialNumber} ");
                File.WriteAllBytes(LogFileNameFull, deviceMetaData);
                // DeviceDataFile is set only after the write succeeds, so a failed write leaves
                // the device pointing at its previous file.
                device.DeviceDataFile = LogFileName;
                applicationLogger.Debug($"Wrote device data to {LogFileNameFull} for {device?.SerialNumber} ");
            }
            catch (Exception e)
            {
                applicationLogger.Error(e, "Failed to create binary log file for {value1}", device?.SerialNumber);
                throw;
            }
            applicationLogger.Debug($"Created binary log file for {device?.SerialNumber} ");
        }
        /// <summary>
        /// Method to get device details into byte array from device object
        /// </summary>
        /// <param name="device">Device to create device metadata for</param>
        /// <returns>Device data as byte array</returns>
        private byte[] GetDeviceMetaData(IPortableDevice device)
        {
            applicationLogger.Debug($"Trying to create device data array for device {device?.SerialNumber}");
            byte[] deviceMetaData;
            try
            {
                // The indicators are instance state and are reset on every call. Otherwise a flag
                // set for a previous device would carry over to this one.
                IsDataLogStoredIndicator = 0;
                IsEventLogStoredIndicator = false;
                LogFileVersion = "v3";
                // Offsets must be reset to v3 before any index is derived. ParsePendingLog on the
                // same instance may have left v2 offsets in place, and every file written here is
                // tagged v3.
                SetV3FileStructure();
                //Overriding defaults if datalog size is 0
                if (device.HasDataLog == 1)
                {
                    if (device.PortableDeviceDataLog.DataLogRawBytes != null)
                    {
                        IsDataLogStoredIndicator = 1;
                    }
                }
                int eventLogLength;
                if (device.HasEventLog)
                {
                    // HasEventLog with null raw bytes is written the same way as no event log:
                    // flag 0, length 0 and no bytes.
                    if (device.EventLogRawBytes != null)
                    {
                        IsEventLogStoredIndicator = true;
                        eventLogLength = device.EventLogRawBytes.Length;
                    }
                    else
                    {
                        eventLogLength = 0;
                    }
                }
                else
                {
                    eventLogLength = 0;
                }
                int deviceConfigBytesLength = device.PortableDeviceConfig.DeviceConfigRawBytes.Length;
                DeviceConfigSize = BitConverter.GetBytes(deviceConfigBytesLength);
                DeviceConfigRawBytes = device.PortableDeviceConfig.DeviceConfigRawBytes;
                //Final byte array - File Version + Overall Upload Status + serial number or name + device type + datalog flag + eventlog flag + device config upload status + datalog upload status + all status and dates for all events + configoffsetinidex (up to here is common irrespective of if device log is stored
                //+ everything above plus devie config bytes length section + length section + remainder
                DisplayUnitsEnumForHarmonyIdx = EventLogIdx + eventLogLength;
                DeviceConfigLengthBytesIdx = DisplayUnitsEnumForHarmonyIdx + DisplayUnitsEnumForHarmonyLength;
                DeviceConfigBytesIdx = DeviceConfigLengthBytesIdx + CountBytesLength;
                if (IsDataLogStoredIndicator == 1)
                {
                    int dataLogBytesLength = device.PortableDeviceDataLog.DataLogRawBytes.Length;
                    DataLogSize = BitConverter.GetBytes(dataLogBytesLength);
                    NumberOfDataLogsReadBytesIdx = DeviceConfigBytesIdx + deviceConfigBytesLength;
                    DataLogLengthBytesIdx = NumberOfDataLogsReadBytesIdx + CountBytesLength;
                    DataLogBytesIdx = DataLogLengthBytesIdx + CountBytesLength;
                    //Making a byte array to include datalog section
                    deviceMetaData = new byte[94 + eventLogLength + deviceConfigBytesLength + dataLogBytesLength + IsDataLogToBeStoredLength];
                    NumberOfDataLogsReadBytes = BitConverter.GetBytes(device.NumberOfDataLogsRead);
                    DataLogRawBytes = device.PortableDeviceDataLog.DataLogRawBytes;
                    NumberOfDataLogsRead = device.NumberOfDataLogsRead;
                }
                else
                {
                    //Making a byte array without datalog section
                    deviceMetaData = new byte[86 + eventLogLength + deviceConfigBytesLength + IsDataLogToBeStoredLength];
                }

                applicationLogger.Debug($"Device data is {deviceMetaData.Length} bytes");
                applicationLogger.Debug($"Populating information for binary log file for {device?.SerialNumber}");
                byte[] fileVersionBytes = Encoding.ASCII.GetBytes(LogFileVersion);
                // The attempt counter and upload date buffers are freshly allocated zeros. Every
                // file written by this method therefore carries 0 attempts and a 0 upload date for
                // last cal, cal due and event log.
                UploadCounter = new byte[AttemptCounterBytesLength];
                // Only the low 8 bits of the overall status are kept in the single status byte.
                OverallUploadStatus = new byte[OverallStatusBytesLength] {(byte)device.OverallPortalUploadStatus};
                UploadDate = new byte[DateBytesLength];
                byte[] productIdentifierBytes = GetBytesFromString(device.SerialNumber, SerialNumberBytesLength);
                string productType = device.ProductType.ToString();
                // The header stores "Gas-Pro" rather than the enum name for this type, so
                // DeviceName read back from such a file is "Gas-Pro".
                if (device.ProductType == ConnectCore.PortableProductType.Gaspro)
                {
                    productType = "Gas-Pro";
                }
                byte[] productTypeBytes = GetBytesFromString(productType, DeviceTypeBytesLength);

                // The flags are stored as single bytes holding 0 or 1. Taking byte [0] of the
                // little-endian int keeps that value.
                int intIsEventLogStoredIndicator = IsEventLogStoredIndicator ? 1 : 0;

                byte[] isEventLogStoredIndicatorBytes = BitConverter.GetBytes(intIsEventLogStoredIndicator);
                byte[] isDataLogStoredIndicatorBytes = BitConverter.GetBytes(IsDataLogStoredIndicator);
                byte[] isEventLogStoredBytes = new byte[IsEventLogToBeStoredLength]
                {
                    isEventLogStoredIndicatorBytes[0]
                };
                byte[] isDataLogStoredBytes = new byte[IsDataLogToBeStoredLength]
                {
                    isDataLogStoredIndicatorBytes[0]
                };

                //download and upload status are uint, need to convert them to 2 bytes each to be able to store
                DeviceConfigUploadStatusBytes = BitConverter.GetBytes((short)device.DeviceConfigUploadStatus);
                DataLogUploadStatusBytes = BitConverter.GetBytes((short)device.DataLogUploadStatus);

                byte[] lastCalDateBytes = BitConverter.GetBytes(device.LastCalTimeStamp);
                byte[] calDueDateBytes = BitConverter.GetBytes(device.CalDueTimeStamp);
                LastCalUploadStatusBytes = BitConverter.GetBytes((short)device.LastCalibratedUploadStatus);
                CalDueUploadStatusBytes = BitConverter.GetBytes((short)device.CalibrationDueUploadStatus);
                EventLogUploadStatusBytes = BitConverter.GetBytes((short)device.EventLogsUploadStatus);

                int eventLogBytesLength;
                if (IsEventLogStoredIndicator)
                {
                    eventLogBytesLength = device.EventLogRawBytes.Length;
                }
                else
                {
                    eventLogBytesLength = 0;
                }

                byte[] eventLogBytesArrayLength = BitConverter.GetBytes(eventLogBytesLength);

                applicationLogger.Info($"Created information byte arrays for binary log file for {device?.SerialNumber}");
                //This bit gets messy, to avoid having to 
                //a. read in entire byte array of device metadata and
                //b. Hard coding where we should read from (makling it more prone to errors) and
                //c. To avoid making this bit more messy - not having different arrays for datalog and no datalog orded differently but rather ignoring those vars in the deep copy, pull out the data to write to binary file as a byte array, in-order
                //d. Copy them into device meta data byte array in the right order
                fileVersionBytes.CopyTo(deviceMetaData, LogFileVersionIdx);
                OverallUploadStatus.CopyTo(deviceMetaData, OverallStatusIdx);
                productIdentifierBytes.CopyTo(deviceMetaData, SerialNumberIdx);
                productTypeBytes.CopyTo(deviceMetaData, DeviceTypeIdx);
                isEventLogStoredBytes.CopyTo(deviceMetaData, IsEventLogToBeStoredIdx);
                isDataLogStoredBytes.CopyTo(deviceMetaData, IsDataLogToBeStoredIdx);
                DeviceConfigUploadStatusBytes.CopyTo(deviceMetaData, DeviceConfigUploadStatusIdx);
                DataLogUploadStatusBytes.CopyTo(deviceMetaData, DataLogUploadStatusIdx);
                LastCalUploadStatusBytes.CopyTo(deviceMetaData, LastCalUploadStatusIdx);
                lastCalDateBytes.CopyTo(deviceMetaData, LastCalDateIdx);
                UploadCounter.CopyTo(deviceMetaData, LastCalUploadAttemptsIdx);
                UploadDate.CopyTo(deviceMetaData, LastCalUploadDateIdx);
                CalDueUploadStatusBytes.CopyTo(deviceMetaData, CalDueUploadStatusIdx);
                calDueDateBytes.CopyTo(deviceMetaData, CalDueDateIdx);
                UploadCounter.CopyTo(deviceMetaData, CalDueUploadAttemptsIdx);
                UploadDate.CopyTo(deviceMetaData, CalDueUploadDateIdx);
                eventLogBytesArrayLength.CopyTo(deviceMetaData, EventLogLengthIdx);
                EventLogUploadStatusBytes.CopyTo(deviceMetaData, EventLogUploadStatusIdx);
                UploadCounter.CopyTo(deviceMetaData, EventLogUploadAttemptsIdx);
                UploadDate.CopyTo(deviceMetaData, EventLogUploadDateIdx);
                if(IsEventLogStoredIndicator)
                    device.EventLogRawBytes.CopyTo(deviceMetaData, EventLogIdx);
                // The display units are expected to fill the 8 bytes before the config length. The
                // config length written next starts right after them.
                device.DisplayUnitsArrayForHarmony.CopyTo(deviceMetaData, DisplayUnitsEnumForHarmonyIdx);
                DeviceConfigSize.CopyTo(deviceMetaData, DeviceConfigLengthBytesIdx);
                DeviceConfigRawBytes.CopyTo(deviceMetaData,DeviceConfigBytesIdx);
                // The count, length and data log bytes exist in the array only when the data log
                // flag is 1. Copying them otherwise would run past the smaller allocation.
                if (IsDataLogStoredIndicator == 1)
                {
                    NumberOfDataLogsReadBytes.CopyTo(deviceMetaData, NumberOfDataLogsReadBytesIdx);
                    DataLogSize.CopyTo(deviceMetaData,DataLogLengthBytesIdx);
                    DataLogRawBytes.CopyTo(deviceMetaData,DataLogBytesIdx);
                    applicationLogger.Info($"Added raw bytes for device config and data logs for device {device?.SerialNumber}");
                }

                applicationLogger.Info($"Copied information to devicemetadata array for binary log file for {device?.SerialNumber}");
            }
            catch (Exception e)
            {
                applicationLogger.Error(e,"Failed creating device meta data array for {value1}",device?.SerialNumber);
                throw;
            }
            applicationLogger.Debug($"Done trying to create device data array for device {device?.SerialNumber}");

            return deviceMetaData;
        }
        /// <summary>
        /// Converts string (such as device name or serial number to bytes - used when the meta data file is created
        /// </summary>
        /// <param name="stringToConvert">String to convert to bytes</param>
        /// <param name="lengthOfBytes">Length of the string - if string length is shorter then remaining is filled with zeros</param>
        /// <returns></returns>
        private byte[] GetBytesFromString(string stringToConvert, int lengthOfBytes)
        {
            try
            {
                byte[] bytesArray = new byte[lengthOfBytes];
                // ASCII encoding turns any non-ASCII character into '?'. A string longer than
                // lengthOfBytes makes Array.Copy throw, and a shorter one is padded with zero
                // bytes.
                byte[] stringInBytes = Encoding.ASCII.GetBytes(stringToConvert);
                Array.Copy(stringInBytes, bytesArray, stringInBytes.Length);
                return bytesArray;
            }
            catch (Exception e)
            {
                // The context is added only if absent, because the same exception may already
                // carry these keys from an earlier catch.
                if (!e.Data.Contains("StringToConvert"))
                {
                    e.Data.Add("StringToConvert",stringToConvert);
                }
                if (!e.Data.Contains("LengthOfBytes"))
                {
                    e.Data.Add("LengthOfBytes",lengthOfBytes);
                }
                applicationLogger.Error(e,"Failed to convert bytes from string");
                throw;
            }
        }
        /// <summary>
        /// Method to update binary log file if file already exists on upload retry
        /// </summary>
        /// <param name="device">Device object for which to update binary log file</param>
        public void UpdateBinaryLogFile(IPortableDevice device)
        {
            applicationLogger.Debug($"Trying to update binary log file for device {device?.SerialNumber}");
            try
            {
                //check if device file name is correctly set in device object
                if (string.IsNullOrEmpty(device.DeviceDataFile))
                {
                    applicationLogger.Info($"Binary file path does not exist for device {device?.SerialNumber}. Creating new.");
                    CreateBinaryLogFile(device);
                }
                else
                {
                    //get log file name from device object when already set
                    LogFileName = device.DeviceDataFile;
                    applicationLogger.Info($"Binary file for device {device?.SerialNumber} is {LogFileName}.");
                    byte[] deviceMetaData = GetDeviceMetaData(device);
                    applicationLogger.Info($"Created device metadata for {device?.SerialNumber}.");
                    LogFileNameFull = Path.Combine(LogFilesPathFull, LogFileName);
                    applicationLogger.Info($"Writing updated device data to for {LogFileNameFull} for {device?.SerialNumber} ");
                    File.WriteAllBytes(LogFileNameFull, deviceMetaData);
                    applicationLogger.Info($"Written updated device data to for {LogFileNameFull} for {device?.SerialNumber} ");
                }
            }
            catch (Exception e)
            {
                applicationLogger.Error(e, $"Failed to upddate binary log file for {device?.SerialNumber}");
                throw;
            }
            applicationLogger.Debug($"Done Trying to update binary log file for device {device?.SerialNumber}");

        }
        /// <summary>
        /// Returns list of file paths of binary log files that are pending upload
        /// </summary>
        /// <returns></returns>
        public List<string> GetPendingUploadFiles()
        {
            applicationLogger.Debug("Getting list of pending files");
            try
            {
                // The pattern "up*cdd" matches names starting with the pending prefix and ending
                // in the extension, so the JSON tracking files are not returned.
                return Directory.GetFiles(LogFilesPathFull, PendingLogFilePrefix+"*"+LogFileExt).ToList();
            }
            catch (Exception e)
            {
                if (!e.Data.Contains("PendingFilesSearchPath"))
                {
                    e.Data.Add("PendingFilesSearchPath",LogFilesPathFull);
                }

                applicationLogger.Error(e,"Failed to get list of pending files");
                throw;
            }
        }
        /// <summary>
        /// Parses pending log files to get device, uploaded status and raw device data
        /// </summary>
        /// <param name="pendingUploadFile">File path where device data is stored in binary format</param>
        public void ParsePendingLog(string pendingUploadFile)
        {
            applicationLogger.Debug("Trying to Parse pending log file {value1}", pendingUploadFile);
            try
            {
                byte[] pendingFileBytes = File.ReadAllBytes(pendingUploadFile);
                applicationLogger.Debug($"Read {pendingFileBytes.Length} bytes from {pendingUploadFile}");
                string fileVersion = GetFileVersion(pendingFileBytes);

                // Each layout's offsets must be set before its handler runs, because the handlers
                // read only through these index properties.
                if (fileVersion == "v2")
                {
                    SetV2FileStructure();
                    V2LogFileDataHandler(pendingFileBytes);
                }
                else if (fileVersion == "v3")
                {
                    SetV3FileStructure();
                    V3LogFileDataHandler(pendingFileBytes);
                }
            }
            catch (Exception e)
            {
                if (!e.Data.Contains("PendingLogFile"))
                {
                    e.Data.Add("PendingLogFile",pendingUploadFile);
                }
                applicationLogger.Error(e,"Failed to parse pending log file {value1",pendingUploadFile);
                throw;
            }

        }
        /// <summary>
        /// Sets the index for v3 view as opposed to v2 file structure which doesn't have display enum and what datalogs etc
        /// </summary>
        private void SetV3FileStructure()
        {
            //Start with version and shift right by version then overall status
            LogFileVersionIdx = 0;
            // Fixed v3 header offsets: version 0-1, overall status 2, event log flag 3, data log
            // flag 4, serial 5-20, device type 21-36, config status 37-38, data log status 39-40,
            // last cal status 41-42, last cal date 43-46, attempts 47, upload date 48-51, cal due
            // status 52-53, cal due date 54-57, attempts 58, upload date 59-62, event log status
            // 63-64, attempts 65, upload date 66-69, event log length 70-73. EventLogIdx is
            // therefore 74. Reordering or resizing any field changes every later offset and breaks
            // reading of files already on disk.
            OverallStatusIdx = LogFileVersionIdx + LogFileVersionLength;
            IsEventLogToBeStoredIdx = OverallStatusIdx + OverallStatusBytesLength;
            IsDataLogToBeStoredIdx = IsEventLogToBeStoredIdx + IsEventLogToBeStoredLength;
            SerialNumberIdx = IsDataLogToBeStoredIdx + IsDataLogToBeStoredLength;
            DeviceTypeIdx = SerialNumberIdx + SerialNumberBytesLength;
            DeviceConfigUploadStatusIdx = DeviceTypeIdx + DeviceTypeBytesLength;
            DataLogUploadStatusIdx = DeviceConfigUploadStatusIdx + UploadStatusBytesLength;
            LastCalUploadStatusIdx = DataLogUploadStatusIdx + UploadStatusBytesLength;
            LastCalDateIdx = LastCalUploadStatusIdx + UploadStatusBytesLength;
            LastCalUploadAttemptsIdx = LastCalDateIdx + DateBytesLength;
            LastCalUploadDateIdx = LastCalUploadAttemptsIdx + AttemptCounterBytesLength;
            CalDueUploadStatusIdx = LastCalUploadDateIdx + DateBytesLength;
            CalDueDateIdx = CalDueUploadStatusIdx + UploadStatusBytesLength;
            CalDueUploadAttemptsIdx = CalDueDateIdx + DateBytesLength;
            CalDueUploadDateIdx = CalDueUploadAttemptsIdx + AttemptCounterBytesLength;
            EventLogUploadStatusIdx = CalDueUploadDateIdx + DateBytesLength;
            EventLogUploadAttemptsIdx = EventLogUploadStatusIdx + UploadStatusBytesLength;
            EventLogUploadDateIdx = EventLogUploadAttemptsIdx + AttemptCounterBytesLength;
            EventLogLengthIdx = EventLogUploadDateIdx + DateBytesLength;
            EventLogIdx = EventLogLengthIdx + CountBytesLength;
        }
        /// <summary>
        /// Method to parse the pending log file and assins required fields from the file into device variables to enable transmission to the portal
        /// </summary>
        /// <param name="pendingFileBytes">Bytes read from the file - need to make sure we deserialise appropriately</param>
        private void V2LogFileDataHandler(byte[] pendingFileBytes)
        {
            applicationLogger.Debug("In v2 pending log file handler method");
            try
            {
                //note : 16 - deviceName length hardcoded for now
                DeviceName = Encoding.ASCII.GetString(pendingFileBytes, DeviceTypeIdx, DeviceTypeBytesLength);
                //Replacing nulls with spaces - this is important because we need to report back the correct device name to provide the UI with right info
                DeviceName = DeviceName.Replace((char)0, (char)32).Trim();
                applicationLogger.Debug("Device name is " + DeviceName + " for v2 pending log file");
                SerialNumber = Encoding.ASCII.GetString(pendingFileBytes, SerialNumberIdx, SerialNumberBytesLength);
                SerialNumber = SerialNumber.Replace((char) 0, (char)32).Trim();
                applicationLogger.Debug("Serial number is " + SerialNumber + " for v2 pending log file");
                CalDue = BitConverter.ToUInt32(pendingFileBytes, CalDueDateIdx);
                applicationLogger.Debug($"Cal due is {CalDue} for v2 pending log file");
                LastCal = BitConverter.ToUInt32(pendingFileBytes, LastCalDateIdx);
                applicationLogger.Debug($"Lastcal is {LastCal} for v2 pending log file");
                int eventLogLength = BitConverter.ToInt32(pendingFileBytes, EventLogLengthIdx);
                applicationLogger.Debug($"Event log length is {eventLogLength} for v2 pending log file");
                // v2 has no event log flag, so an event log section is always assumed, even when
                // its stored length is 0.
                IsEventLogStoredIndicator = true;
                EventLogRawBytes = new byte[eventLogLength];
                EventLogSize = eventLogLength;
                Array.ConstrainedCopy(pendingFileBytes, EventLogIdx, EventLogRawBytes, 0, eventLogLength);
                DisplayUnitsEnumForHarmonyIdx = EventLogIdx + EventLogRawBytes.Length;
                DisplayUnitsEnumForHarmony = new byte[DisplayUnitsEnumForHarmonyLength];
                Array.ConstrainedCopy(pendingFileBytes,DisplayUnitsEnumForHarmonyIdx,DisplayUnitsEnumForHarmony,0, DisplayUnitsEnumForHarmonyLength);
                DeviceConfigUploadStatus = BitConverter.ToUInt16(pendingFileBytes, DeviceConfigUploadStatusIdx);
                EventLogUploadStatus = BitConverter.ToUInt16(pendingFileBytes, EventLogUploadStatusIdx);
                CalDueUploadStatus = BitConverter.ToUInt16(pendingFileBytes, CalDueUploadStatusIdx);
                LastCalUploadStatus = BitConverter.ToUInt16(pendingFileBytes, LastCalUploadStatusIdx);
                DataLogUploadStatus = BitConverter.ToUInt16(pendingFileBytes, DataLogUploadStatusIdx);
                // The data log flag is a single byte and is only acted on when it equals exactly
                // 1.
                IsDataLogStoredIndicator = pendingFileBytes[IsDataLogToBeStoredIdx];
                DeviceConfigLengthBytesIdx = DisplayUnitsEnumForHarmonyIdx + DisplayUnitsEnumForHarmonyLength;
                uint deviceConfigLength = BitConverter.ToUInt32(pendingFileBytes, DeviceConfigLengthBytesIdx);
                DeviceConfigRawBytes = new byte[deviceConfigLength];
                DeviceConfigBytesIdx = DeviceConfigLengthBytesIdx + CountBytesLength;
                Array.ConstrainedCopy(pendingFileBytes, DeviceConfigBytesIdx, DeviceConfigRawBytes, 0, (int) deviceConfigLength);
                if (IsDataLogStoredIndicator == 1)
                {
                    applicationLogger.Info("Data log is stored in the v2 pending log file");
                    NumberOfDataLogsReadBytesIdx =(int) (DeviceConfigBytesIdx+deviceConfigLength);
                    NumberOfDataLogsRead = (int) BitConverter.ToUInt32(pendingFileBytes,NumberOfDataLogsReadBytesIdx);
                    DataLogLengthBytesIdx = NumberOfDataLogsReadBytesIdx + CountBytesLength;
                    uint dataLogLength = BitConverter.ToUInt32(pendingFileBytes, DataLogLengthBytesIdx);
                    DataLogSize = BitConverter.GetBytes(dataLogLength);
                    DataLogBytesIdx = DataLogLengthBytesIdx + CountBytesLength;
                    DataLogRawBytes = new byte[dataLogLength];
                    Array.ConstrainedCopy(pendingFileBytes, DataLogBytesIdx, DataLogRawBytes, 0, (int) dataLogLength);
                    applicationLogger.Debug("Copied data log data for v2 pending log file");
                }
                applicationLogger.Debug("Copied event log data for v2 pending log file");
                applicationLogger.Debug("Finished Parsing v2 pending log file");
            }
            catch (Exception e)
            {
                applicationLogger.Error(e, "Failed to parse v2 pending log file");
                throw;
            }
        }
        /// <summary>
        /// Method to parse the pending log file and assins required fields from the file into device variables to enable transmission to the portal
        /// </summary>
        /// <param name="pendingFileBytes">Bytes read from the file - need to make sure we deserialise appropriately</param>
        private void V3LogFileDataHandler(byte[] pendingFileBytes)
        {
            applicationLogger.Debug("In v3 pending log file handler method");
            try
            {
                //note : 16 - deviceName length hardcoded for now
                DeviceName = Encoding.ASCII.GetString(pendingFileBytes, DeviceTypeIdx, DeviceTypeBytesLength);
                //Replacing nulls with spaces - this is important because we need to report back the correct device name to provide the UI with right info
                DeviceName = DeviceName.Replace((char)0, (char)32).Trim();
                applicationLogger.Debug("Device name is " + DeviceName + " for v3 pending log file");
                SerialNumber = Encoding.ASCII.GetString(pendingFileBytes, SerialNumberIdx, SerialNumberBytesLength);
                SerialNumber = SerialNumber.Replace((char) 0, (char)32).Trim();
                applicationLogger.Debug("Serial number is " + SerialNumber + " for v3 pending log file");
                CalDue = BitConverter.ToUInt32(pendingFileBytes, CalDueDateIdx);
                applicationLogger.Debug($"Cal due is {CalDue} for v3 pending log file");
                LastCal = BitConverter.ToUInt32(pendingFileBytes, LastCalDateIdx);
                applicationLogger.Debug($"Lastcal is {LastCal} for v3 pending log file");
                byte isEventLogToBeStoredIndicator = pendingFileBytes[IsEventLogToBeStoredIdx];
                // Only a flag byte of exactly 1 counts as stored. Any other value is read as no
                // event log.
                int eventLogFlag = isEventLogToBeStoredIndicator == 1 ? 1 : 0;
                IsEventLogStoredIndicator = eventLogFlag==1? true:false;
                applicationLogger.Debug($"Event log is stored in file: {IsEventLogStoredIndicator}");
                // When the flag is not set, EventLogRawBytes and EventLogSize keep whatever this
                // instance held before.
                if (IsEventLogStoredIndicator)
                {
                    int eventLogLength = BitConverter.ToInt32(pendingFileBytes, EventLogLengthIdx);
                    applicationLogger.Debug($"Event log length is {eventLogLength} for v3 pending log file");
                    EventLogRawBytes = new byte[eventLogLength];
                    EventLogSize = eventLogLength;
                    Array.ConstrainedCopy(pendingFileBytes, EventLogIdx, EventLogRawBytes, 0, eventLogLength);
                }

                if (IsEventLogStoredIndicator)
                {
                    DisplayUnitsEnumForHarmonyIdx = EventLogIdx + EventLogRawBytes.Length;
                }
                else
                {
                    DisplayUnitsEnumForHarmonyIdx = EventLogIdx;
                }
                DisplayUnitsEnumForHarmony = new byte[DisplayUnitsEnumForHarmonyLength];
                Array.ConstrainedCopy(pendingFileBytes,DisplayUnitsEnumForHarmonyIdx,DisplayUnitsEnumForHarmony,0, DisplayUnitsEnumForHarmonyLength);
                IsDataLogStoredIndicator = pendingFileBytes[IsDataLogToBeStoredIdx];
                // The config length sits right after the 8 display unit bytes. Every later offset
                // depends on the event log length read above.
                DeviceConfigLengthBytesIdx = DisplayUnitsEnumForHarmonyIdx + DisplayUnitsEnumForHarmonyLength;
                uint deviceConfigLength = BitConverter.ToUInt32(pendingFileBytes, DeviceConfigLengthBytesIdx);
                DeviceConfigRawBytes = new byte[deviceConfigLength];
                DeviceConfigBytesIdx = DeviceConfigLengthBytesIdx + CountBytesLength;
                DeviceConfigUploadStatus = BitConverter.ToUInt16(pendingFileBytes, DeviceConfigUploadStatusIdx);
                EventLogUploadStatus = BitConverter.ToUInt16(pendingFileBytes, EventLogUploadStatusIdx);
                CalDueUploadStatus = BitConverter.ToUInt16(pendingFileBytes, CalDueUploadStatusIdx);
                LastCalUploadStatus = BitConverter.ToUInt16(pendingFileBytes, LastCalUploadStatusIdx);
                DataLogUploadStatus = BitConverter.ToUInt16(pendingFileBytes, DataLogUploadStatusIdx);
                Array.ConstrainedCopy(pendingFileBytes, DeviceConfigBytesIdx, DeviceConfigRawBytes, 0, (int) deviceConfigLength);
                if (IsDataLogStoredIndicator == 1)
                {
                    applicationLogger.Info("Data log is stored in the v3 pending log file");
                    // The data log count directly follows the config bytes, so its position
                    // depends on the stored config length.
                    NumberOfDataLogsReadBytesIdx =(int) (DeviceConfigBytesIdx+deviceConfigLength);
                    NumberOfDataLogsRead = (int) BitConverter.ToUInt32(pendingFileBytes,NumberOfDataLogsReadBytesIdx);
                    DataLogLengthBytesIdx = NumberOfDataLogsReadBytesIdx + CountBytesLength;
                    uint dataLogLength = BitConverter.ToUInt32(pendingFileBytes, DataLogLengthBytesIdx);
                    DataLogSize = BitConverter.GetBytes(dataLogLength);
                    DataLogBytesIdx = DataLogLengthBytesIdx + CountBytesLength;
                    DataLogRawBytes = new byte[dataLogLength];
                    Array.ConstrainedCopy(pendingFileBytes, DataLogBytesIdx, DataLogRawBytes, 0, (int) dataLogLength);
                }
                applicationLogger.Debug("Copied data log data for pending log file");
                applicationLogger.Debug("Copied event log data for pending log file");
                applicationLogger.Debug("Finished Parsing pending log file");
            }
            catch (Exception e)
            {
                applicationLogger.Error(e, "Failed to parse v3 pending log file");
                throw;
            }
        }
        /// <summary>
        /// Sets the index for v2 file structure
        /// </summary>
        private void SetV2FileStructure()
        {
            //Start with version and shift right by version then overall status
            LogFileVersionIdx = 0;
            // The v2 layout has no event log flag, so from the serial number onward every field
            // sits one byte earlier than in v3. For example, serial starts at 4, device type at 20
            // and EventLogIdx at 73. IsDataLogToBeStoredIdx is stepped over by
            // OverallStatusBytesLength, which is also 1.
            OverallStatusIdx = LogFileVersionIdx + LogFileVersionLength;
            IsDataLogToBeStoredIdx = OverallStatusIdx + OverallStatusBytesLength;
            SerialNumberIdx = IsDataLogToBeStoredIdx + OverallStatusBytesLength;
            DeviceTypeIdx = SerialNumberIdx + SerialNumberBytesLength;
            DeviceConfigUploadStatusIdx = DeviceTypeIdx + DeviceTypeBytesLength;
            DataLogUploadStatusIdx = DeviceConfigUploadStatusIdx + UploadStatusBytesLength;
            LastCalUploadStatusIdx = DataLogUploadStatusIdx + UploadStatusBytesLength;
            LastCalDateIdx = LastCalUploadStatusIdx + UploadStatusBytesLength;
            LastCalUploadAttemptsIdx = LastCalDateIdx + DateBytesLength;
            LastCalUploadDateIdx = LastCalUploadAttemptsIdx + AttemptCounterBytesLength;
            CalDueUploadStatusIdx = LastCalUploadDateIdx + DateBytesLength;
            CalDueDateIdx = CalDueUploadStatusIdx + UploadStatusBytesLength;
            CalDueUploadAttemptsIdx = CalDueDateIdx + DateBytesLength;
            CalDueUploadDateIdx = CalDueUploadAttemptsIdx + AttemptCounterBytesLength;
            EventLogUploadStatusIdx = CalDueUploadDateIdx + DateBytesLength;
            EventLogUploadAttemptsIdx = EventLogUploadStatusIdx + UploadStatusBytesLength;
            EventLogUploadDateIdx = EventLogUploadAttemptsIdx + AttemptCounterBytesLength;
            EventLogLengthIdx = EventLogUploadDateIdx + DateBytesLength;
            EventLogIdx = EventLogLengthIdx + CountBytesLength;
        }
        /// <summary>
        /// Method to get version of the pending file
        /// </summary>
        /// <param name="pendingFileBytes"></param>
        /// <returns>File version string</returns>
        private string GetFileVersion(byte[] pendingFileBytes)
        {
            int fileVersionIdx = 0;
            // Index 21 is where the device type starts in the v3 layout (2 version + 1 overall
            // status + 1 event log flag + 1 data log flag + 16 serial number). A true v2 file has
            // its device type at 20, because it lacks the event log flag. So a file tagged "v2" is
            // treated as v3 when the 16 bytes at the v3 position parse as Tetra3, Gasman, Gaspro
            // or T4.
            int productTypeIdx = 21;
            string fileVersion = null;
            try
            {
                fileVersion = Encoding.ASCII.GetString(pendingFileBytes, fileVersionIdx, LogFileVersionLength);
                if (fileVersion == "v2")
                {
                    string productType = Encoding.ASCII.GetString(pendingFileBytes, productTypeIdx, DeviceTypeBytesLength);
                    productType = productType.Replace((char)0, (char)32).Trim();
                    // When the text parses but is not one of the four listed types, fileVersion
                    // keeps "v2". The else branch only covers text that does not parse at all.
                    if (Enum.TryParse(productType, out ConnectCore.PortableProductType productTypeEnum))
                    { 
                        if (productTypeEnum == ConnectCore.PortableProductType.Tetra3
                            || productTypeEnum == ConnectCore.PortableProductType.Gasman 
                            || productTypeEnum == ConnectCore.PortableProductType.Gaspro
                            || productTypeEnum ==ConnectCore.PortableProductType.T4) 
                            fileVersion = "v3";
                    }
                    else
                        fileVersion = "v2";
                }
                // Any tag other than "v2" or "v3" is returned unchanged, and ParsePendingLog then
                // leaves every parsed property as it was.
                return fileVersion;
            }
            catch (Exception e)
            {
                applicationLogger.Error(e, "Error in getting pending file version");
                // If the read throws (for example on a file shorter than two bytes), this returns
                // null. ParsePendingLog then matches neither version and returns without error.
                return fileVersion;
            }
        }
        /// <summary>
        /// Quick check to see if the device datafile is pending or in-progress
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public bool IsLogFilePendingOrInProgress(IPortableDevice device)
        {
            // A null device or an empty file name counts as neither pending nor in progress.
            if (device == null || string.IsNullOrEmpty(device.DeviceDataFile))
            {
                applicationLogger.Warn("Device or device datafile is null {value1}:{value2}", device, device?.DeviceDataFile);
                return false;
            }
            else if (device.DeviceDataFile.StartsWith(PendingLogFilePrefix) || device.DeviceDataFile.StartsWith(UploadRetryingFilePrefix))
                return true;
            return false;
        }

        public bool IsLogFileInProgress(IPortableDevice device)
        {
            if (device == null || string.IsNullOrEmpty(device.DeviceDataFile))
            {
                applicationLogger.Warn("Device or device datafile is null {value1}:{value2}", device, device?.DeviceDataFile);
                return false;
            }
            else if (device.DeviceDataFile.StartsWith(UploadRetryingFilePrefix))
                return true;
            return false;
        }
        /// <summary>
        /// Updates the log file prefix of a log file to be completeted to indicate finishing data transfer to server
        /// </summary>
        /// <param name="device">Device associated with the log file</param>
        public void MoveDeviceLogFileToDone(IPortableDevice device)
        {
            applicationLogger.Debug("Moving Log file from pending to Done for {value1}", device.SerialNumber);
            try
            {
                string oldLogfileWithPath = Path.Combine(LogFilesPathFull, device.DeviceDataFile);
                // This strips the two-character prefix, whatever it is, and keeps
                // "-serial-guid.cdd". For example, "up-x1-ab12.cdd" becomes "ud-x1-ab12.cdd".
                string newLogFileName = device.DeviceDataFile.Substring(2, device.DeviceDataFile.Length-2);
                newLogFileName = CompletedLogFilePrefix + newLogFileName;
                string newLogFileWithPath = Path.Combine(LogFilesPathFull, newLogFileName);
                applicationLogger.Debug("Old filename {value1}, New filename {value2}", oldLogfileWithPath,newLogFileWithPath);
                // File.Move throws if the target name already exists. DeviceDataFile is updated
                // only after the move, so the device never points at a name that was not created.
                File.Move(oldLogfileWithPath, newLogFileWithPath);
                applicationLogger.Debug("Renmaed file for {value1}}",device.SerialNumber);
                device.DeviceDataFile = newLogFileName;
                applicationLogger.Info("Moved Log file from pending to Done for {value1}", device.SerialNumber);

            }
            catch (Exception e)
            {
                applicationLogger.Error(e, "Error in moving pending log file to done for {value1}", device.SerialNumber);
                throw;
            }

        }
        /// <summary>
        /// Moves device log file to pending - updates file name - In-progress -> Pending state
        /// </summary>
        /// <param name="device">Portable device for which to update log file</param>
        public void MoveDeviceLogFileToPending(IPortableDevice device)
        {
            try
            {
                applicationLogger.Info("Moving Log file from In-progress to Pending for {value1}", device.SerialNumber);
                string oldLogfileWithPath = Path.Combine(LogFilesPathFull, device.DeviceDataFile);
                // This strips the two-character prefix, whatever it is, and replaces it with the
                // pending prefix.
                string newLogFileName = device.DeviceDataFile.Substring(2, device.DeviceDataFile.Length-2);
                newLogFileName = PendingLogFilePrefix + newLogFileName;
                string newLogFileWithPath = Path.Combine(LogFilesPathFull, newLogFileName);
                applicationLogger.Debug("Old filename {value1}, New filename {value2}", oldLogfileWithPath,newLogFileWithPath);
                File.Move(oldLogfileWithPath, newLogFileWithPath);
                applicationLogger.Debug("Renmaed file for {value1}}",device.SerialNumber);
                device.DeviceDataFile = newLogFileName;
                applicationLogger.Info("Moved Log file from In-progress to Pending for {value1}", device.SerialNumber);

            }
            catch (Exception e)
            {
                applicationLogger.Error(e, "Error in moving pending log file from In-progress to Pending for {value1}", device.SerialNumber);
                throw;
            }
        }
        /// <summary>
        /// Updated in-progress device log files to pending, which will ensure all in-progress files are retried on next upload
        /// Method must be called before starting upload queue during startup the application
        /// </summary>
        public void MoveAllInProgressFilesToPending()
        {
            applicationLogger.Debug("Renaming in-progress files to pending");
            try
            {
                List<string> retryingFiles = Directory.GetFiles(LogFilesPathFull, UploadRetryingFilePrefix+"*"+LogFileExt).ToList();
                applicationLogger.Debug("Found {0} in-progress files", retryingFiles.Count);
                // A file that cannot be moved keeps "ut"; the others are still renamed.
                foreach (string file in retryingFiles)
                {
                    string fileToMove = Path.GetFileName(file);
                    string newLogFileName = fileToMove.Substring(2, fileToMove.Length - 2);
                    newLogFileName = PendingLogFilePrefix + newLogFileName;
                    string newLogFileWithPath = Path.Combine(LogFilesPathFull, newLogFileName);
                    try
                    {
                        File.Move(file,newLogFileWithPath);
                    }
                    catch (Exception e)
                    {
                        applicationLogger.Error(e, "Failed to rename in-progress file {value1} to pending", file);
                    }
                }
                applicationLogger.Debug("Moved {value1} in-progress files to Pending",retryingFiles.Count);
            }
            catch (Exception e)
            {
                // Failures are logged and not rethrown, so startup continues even if some
                // in-progress files were not renamed.
                applicationLogger.Error(e, "Failed to rename in-progress files to pending");
            }
        }
        /// <summary>
        /// Create a JSON file to track progress of device upload: If file upload fails (for whatever reason) this is a useful indication of what was transferred successfully to the backoffice.
        /// </summary>
        /// <param name="device"></param>
        public void CreateJSONFile(IPortableDevice device)
        {
            applicationLogger.Debug("Trying to create JSON file for {value1}", device?.SerialNumber);
            try
            {
                JsonSerializerOptions options = new JsonSerializerOptions();
                options.WriteIndented = true;
                string jsonString = JsonSerializer.Serialize(device, options);
                // The JSON file takes the data file's name with the extension swapped. It is not
                // renamed when the data file's prefix changes later.
                string jsonFileName = device.DeviceDataFile.Replace(LogFileExt, "json");;
                string jsonFileNameFull = Path.Combine(LogFilesPathFull, jsonFileName);
                File.WriteAllText(jsonFileNameFull, jsonString);
                applicationLogger.Debug("Created JSON file {value1} for {value2}", jsonFileName,device?.SerialNumber);
            }
            catch (Exception e)
            {
                if (!e.Data.Contains("DeviceSerial"))
                {
                    e.Data.Add("DeviceSerial",device?.SerialNumber);
                }
                // Failures are logged and swallowed, because this file is only a progress record
                // and must not stop the upload.
                applicationLogger.Error(e,"Failed to create JSON file for device {value1}",device?.SerialNumber);
            }
            applicationLogger.Debug("Done Trying to create JSON file for {value1}", device?.SerialNumber);
        }
    }
}
