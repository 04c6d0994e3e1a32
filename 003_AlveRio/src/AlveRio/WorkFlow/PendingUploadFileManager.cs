/*
 * Turns pending-upload log files into portable device objects and starts their extraction
 * lifecycles. CreateSingleDevice first records the file path in the in-process file bag and then
 * parses the file with LogFileHandler. It builds a device through the factory, copies the parsed
 * calibration, event-log, display-unit, config, data-log and upload-status fields onto it, and
 * adds it to the device bag. StartProcessingDevices later walks that device bag and runs each
 * device's StartExtractionLifeCycle on its own thread-pool task. Entries are only ever added to
 * the two bags here, never removed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AlveRio.Devices;
using ConnectCore;
using ConnectCore.Interfaces;
using System.IO;
using EvneLia.Helpers;
using Prism.Events;
using System.Collections.Concurrent;

namespace AlveRio.WorkFlow;

public class PendingUploadFileManager : Interfaces.IPendingUploadFileManager
{
    private readonly NLog.Logger applicationLogger = NLog.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Static, so every constructor call overwrites it, and all instances pass the most recently
    /// supplied aggregator to the factory.
    /// </summary>
    private static IEventAggregator _eventAggregator;
    private PortableDeviceFactory _deviceFactory;
    private IAppSettings _appSettings;

    /// <summary>
    /// Devices built so far, read by StartProcessingDevices; ConcurrentBag lets several
    /// CreateSingleDevice calls add at once.
    /// </summary>
    private ConcurrentBag<IPortableDevice> _pendingDevicesInProcess;
    /// <summary>
    /// Paths are added before parsing, so a file whose parse or device build fails still stays
    /// listed here.
    /// </summary>
    private ConcurrentBag<string> _pendingFilesInProcess;

    public ConcurrentBag<IPortableDevice> PendingDevicesInProcess
    {
        get => _pendingDevicesInProcess;
        private set => _pendingDevicesInProcess = value;
    }

    public ConcurrentBag<string> PendingFilesInProcess
    {
        get => _pendingFilesInProcess;
        private set => _pendingFilesInProcess = value;
    }

    public PendingUploadFileManager(IEventAggregator eventAggregator, IAppSettings appSettings, PortableDeviceFactory deviceFactory)
    {
        _eventAggregator = eventAggregator;
        _appSettings = appSettings;
        _deviceFactory = deviceFactory;

        _pendingFilesInProcess = new();
        _pendingDevicesInProcess = new();

        applicationLogger.Debug("Created Pending Upload File Manager object");

    }

    /// <summary>
    /// Declared async but has no await, so it runs to completion on the caller's thread; a rethrown
    /// exception ends up in the returned Task rather than being thrown at the call site.
    /// </summary>
    public async Task<IPortableDevice> CreateSingleDevice(string pendingLogFile)
    {
        applicationLogger.Debug("Trying to create single pending device object");
        try
        {
            // Claiming the file comes first; if any later step throws, the path remains in the
            // bag.
            UpdatePendingLogFilesInProcess(pendingLogFile);

            LogFileHandler parsedPendingLogFile = ParsePendingLogFile(pendingLogFile);
            applicationLogger.Info("Parsed pending log file {value1}", pendingLogFile);

            IPortableDevice portableDevice = CreateDeviceFromFactory(parsedPendingLogFile);
            applicationLogger.Info("Created pending device from Parsed pending log file {value1}", pendingLogFile);


            portableDevice.InitDeviceObject();

            // Only the file name part is kept, e.g. "pending/ABC123.log" becomes "ABC123.log".
            portableDevice.DeviceDataFile = Path.GetFileName(pendingLogFile);

            AddDeviceToMasterList(portableDevice);

            applicationLogger.Debug("Done Trying to create single pending device object");

            return portableDevice;
        }
        catch (Exception e)
        {
            applicationLogger.Error(e, "Failed to create pending device for pending file {0}", pendingLogFile);
            throw;
        }
    }


    [Obsolete]
    public void CreateDevices(ConcurrentBag<string> pendingLogFiles)
    {
        applicationLogger.Info($"Creating {pendingLogFiles.Count} pending devices");

        foreach (var pendingLogFile in pendingLogFiles)
        {
            UpdatePendingLogFilesInProcess(pendingLogFile);

            LogFileHandler parsedPendingLogFile = ParsePendingLogFile(pendingLogFile);

            IPortableDevice portableDevice = CreateDeviceFromFactory(parsedPendingLogFile);

            portableDevice.DeviceDataFile = Path.GetFileName(pendingLogFile);



            AddDeviceToMasterList(portableDevice);
        }

        applicationLogger.Info($"Created {pendingLogFiles.Count} pending devices");
    }

    /// <summary>
    /// Parse failures are tagged with the path under "PendingFile" and rethrown; the Contains check
    /// avoids the ArgumentException that Data.Add raises for an existing key.
    /// </summary>
    private LogFileHandler ParsePendingLogFile(string pendingLogFile)
    {
        applicationLogger.Debug("Parsing pending file " + pendingLogFile);

        try
        {
            var parsedPendingLogFile = new LogFileHandler();
            parsedPendingLogFile.ParsePendingLog(pendingLogFile);

            return parsedPendingLogFile;
        }
        catch (Exception e)
        {
            if (!e.Data.Contains("PendingFile")) e.Data.Add("PendingFile", pendingLogFile);
            throw;
        }

    }

    /// <summary>
    /// ConcurrentBag allows duplicates, so claiming the same path twice lists it twice.
    /// </summary>
    private void UpdatePendingLogFilesInProcess(string pendingFileName)
    {
        applicationLogger.Debug("Adding pending file " + pendingFileName + " to in process pending files");

        try
        {
            _pendingFilesInProcess.Add(pendingFileName);
        }
        catch (Exception e)
        {
            if (!e.Data.Contains("PendingFileName")) e.Data.Add("PendingFileName", pendingFileName);
            applicationLogger.Error(e, "Failed to update in process pending log files");
            throw;
        }
    }


    /// Method will start the lifecycle of the devices that are ready for upload to the portal. 
    /// The device lifecycle is a long running processes where the device will do end to end workflow. 
    /// Essentially call .StartExtractionLifeCycle() on each device.  
    public void StartProcessingDevices()
    {

        // Enumerating a ConcurrentBag works on a snapshot, so devices added during the loop are
        // not started this round; nothing is removed, so a later call starts every device in the
        // bag again.
        foreach (var device in _pendingDevicesInProcess)
        {

            // The task is not kept or awaited; an exception rethrown by StartDevicesLifeCycle is
            // logged there and then only stored in this discarded task.
            Task.Run(() =>
            {
                StartDevicesLifeCycle(device);
            });

        }


    }


    /// <summary>
    /// A null device is still added; the ?. in logging only keeps the log line from throwing.
    /// </summary>
    private  void AddDeviceToMasterList(IPortableDevice device)
    {

        applicationLogger.Debug("Adding pending device " + device?.SerialNumber + " to master list");
        try
        {

            _pendingDevicesInProcess.Add(device);
        }
        catch (Exception e)
        {
            if (!e.Data.Contains("DeviceSerial")) e.Data.Add("DeviceSerial", device?.SerialNumber);
            applicationLogger.Error(e, "Failed to add pending device to master list");
            throw;
        }
    }


    private  void StartDevicesLifeCycle(IPortableDevice device)
    {
        try
        {
            // Unlike the catch block, this line reads SerialNumber without a null check.
            applicationLogger.Info("Starting extraction cylce for pending device " + device.SerialNumber);
            device.StartExtractionLifeCycle();
        }
        catch (Exception e)
        {
            if (!e.Data.Contains("DeviceSerial")) e.Data.Add("DeviceSerial", device?.SerialNumber);
            applicationLogger.Error(e, "Failed start pending device extraction life cycle {value1}", device?.SerialNumber);
            throw;
        }
    }



    /// <summary>
    /// When either the factory result or the parsed file is null, the device is returned as the
    /// factory made it, with none of the fields below copied.
    /// </summary>
    private IPortableDevice CreateDeviceFromFactory(LogFileHandler pendingLogFile)
    {
        applicationLogger.Debug("Creating pending device from factory " + pendingLogFile?.SerialNumber);
        try
        {
            IPortableDevice portableDevice = _deviceFactory.CreatePendingUploadDevice(_eventAggregator, pendingLogFile, _appSettings);

            applicationLogger.Debug("Created pending device from factory {value1}", portableDevice?.SerialNumber);

            if (portableDevice != null)
            {

                if (pendingLogFile != null)
                {


                    #region Set Cal Info
                    portableDevice.CalDueTimeStamp = pendingLogFile.CalDue;
                    portableDevice.LastCalTimeStamp = pendingLogFile.LastCal;

                    #endregion
                    #region EventLog Info
                    if (pendingLogFile.IsEventLogStoredIndicator)
                    {
                        // Sized by EventLogSize but filled to the raw array's length, e.g. size
                        // 512 with 300 raw bytes leaves the last 212 bytes zero; raw data longer
                        // than the size makes Array.Copy throw.
                        portableDevice.EventLogRawBytes = new byte[pendingLogFile.EventLogSize];
                        Array.Copy(pendingLogFile.EventLogRawBytes, portableDevice.EventLogRawBytes,
                            pendingLogFile.EventLogRawBytes.Length);
                    }

                    // Copied into a new array so the device does not share the parsed handler's
                    // display-unit array.
                    portableDevice.DisplayUnitsArrayForHarmony = new byte[pendingLogFile.DisplayUnitsEnumForHarmony.Length];
                    Array.Copy(pendingLogFile.DisplayUnitsEnumForHarmony, portableDevice.DisplayUnitsArrayForHarmony,
                        pendingLogFile.DisplayUnitsEnumForHarmony.Length);
                    #endregion

                    #region Data Log Info

                    portableDevice.HasDataLog = pendingLogFile.IsDataLogStoredIndicator;
                    portableDevice.HasEventLog = pendingLogFile.IsEventLogStoredIndicator;
                    // Called before PortableDeviceConfig is dereferenced on the next line.
                    portableDevice.InitDeviceConfigObject();
                    // Assigned by reference, unlike the event-log and display-unit arrays, so the
                    // device and the parsed file share this one array.
                    portableDevice.PortableDeviceConfig.DeviceConfigRawBytes = pendingLogFile.DeviceConfigRawBytes;

                    // Only an indicator of exactly 1 sets up the data log; any other value leaves
                    // the data-log objects and NumberOfDataLogsRead untouched.
                    if (pendingLogFile.IsDataLogStoredIndicator == 1)
                    {
                        applicationLogger.Debug("Data log is present in pending file for device " + portableDevice.SerialNumber);
                        portableDevice.InitDataLogObjects();
                        portableDevice.PortableDeviceDataLog.DataLogRawBytes = pendingLogFile.DataLogRawBytes;
                        portableDevice.NumberOfDataLogsRead = pendingLogFile.NumberOfDataLogsRead;
                    }

                    #endregion


                    // The stored number is cast as it is, so the numbering in the file has
                    // to match PortalOperationStatus. Values with no matching member are kept as
                    // they are, without an error.
                    portableDevice.DeviceConfigUploadStatus = (PortalOperationStatus)pendingLogFile.DeviceConfigUploadStatus;
                    portableDevice.EventLogsUploadStatus = (PortalOperationStatus)pendingLogFile.EventLogUploadStatus;
                    portableDevice.CalibrationDueUploadStatus = (PortalOperationStatus)pendingLogFile.CalDueUploadStatus;
                    portableDevice.LastCalibratedUploadStatus = (PortalOperationStatus)pendingLogFile.LastCalUploadStatus;
                    portableDevice.DataLogUploadStatus = (PortalOperationStatus)pendingLogFile.DataLogUploadStatus;

                    applicationLogger.Debug("Updated data for pending device {value1}", pendingLogFile?.SerialNumber);
                }

            }



            return portableDevice;
        }
        catch (Exception e)
        {
            applicationLogger.Error(e, "Failed to create pending device from factory for {value1}", pendingLogFile?.SerialNumber);
            throw;
        }
    }


}
