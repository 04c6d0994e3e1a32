/*
 * Keeps the live set of portable devices and the port handles reserved for them, and reacts to
 * application events about those devices. CreateSingleDevice reserves a handle in
 * COMPortsInProcess, builds the device through the factory with a communicator resolved from the
 * container, initializes it and appends it to DevicesInProcess; if any step throws, the handle is
 * released and the exception is rethrown. Removal arrives through DeviceRemovedEvent: RemoveDevice
 * waits for the current poll, stops timers, files the device log by upload status, then drops the
 * device from the lists and disposes it. One lock object is taken around every add to and removal
 * from these lists.
 */
using NLog;
using Prism.Events;
using EvneLia.Helpers;
using AlveRio.Devices;
using AlveRio.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using ConnectCore;
using ConnectCore.Interfaces;
using Prism.Ioc;


namespace AlveRio.WorkFlow
{
    public class DeviceManager : IDeviceManager
    {
        /// <summary>
        /// Static, so every DeviceManager instance shares one aggregator and the latest constructor
        /// call replaces it; CreateDeviceFromFactory hands it to each new device.
        /// </summary>
        private static IEventAggregator _eventAggregator;

        #region Private readonly members

        private PortableDeviceFactory _deviceFactory;
        private IAppSettings _appSettings;
        /// <summary>
        /// Lock object taken around every add to and removal from COMPortsInProcess,
        /// DevicesInProcess and the pool lists, and around the loops in UpdateAuthStatus and
        /// MuteDevices.
        /// </summary>
        private object LockDevicesAndCOMPortsLists;
        private IContainerProvider _diContainer;
        #endregion

        #region Public members

        /// <summary>
        /// Devices created here and not yet removed; code outside this class reads this same List
        /// instance.
        /// </summary>
        public List<IPortableDevice> DevicesInProcess { get; private set; }
        /// <summary>
        /// Port handles reserved for devices being created or kept; List.Add accepts duplicates and
        /// List.Remove drops only the first match, so a handle added twice needs two removals
        /// before it is gone.
        /// </summary>
        public List<string> COMPortsInProcess { get; private set; }
        /// <summary>
        /// Nothing in this class adds to it; RemoveDevice takes devices out of it when
        /// PoolFleetMode is on.
        /// </summary>
        public List<IPortableDevice> RemovedDevicesInPoolFleetMode { get; set; }
        /// <summary>
        /// Physical devices with no operator that finished all tasks; DeviceHealthChecker points
        /// this property at a new sorted list on each addition.
        /// </summary>
        public List<IPortableDevice> HealthyDevicesForPoolFleetMode { get; set; }
        public List<IPortableDevice> LostDevicesInPoolFleetMode { get; set; }


        #endregion
        private readonly NLog.Logger applicationLogger = LogManager.GetCurrentClassLogger();


        /// <summary>
        /// The subscriptions are made before the constructor returns, and with no ThreadOption
        /// given Prism runs each handler on the thread that publishes the event, so RemoveDevice
        /// and the other handlers run on the publisher's thread.
        /// </summary>
        public DeviceManager(IContainerProvider diContainer,
                             IEventAggregator eventAggregator,
                             IAppSettings appSettings,
                             PortableDeviceFactory deviceFactory)
        {
            _diContainer = diContainer;
            _eventAggregator = eventAggregator;
            _appSettings = appSettings;
            _deviceFactory = deviceFactory;
            COMPortsInProcess = new List<string>();
            DevicesInProcess = new List<IPortableDevice>();
            // Only this pool list is created here; the healthy and removed pool lists stay null
            // until AddDeviceToMasterList runs.
            LostDevicesInPoolFleetMode = new List<IPortableDevice>();
            LockDevicesAndCOMPortsLists = new object();
            eventAggregator.GetEvent<DeviceRemovedEvent>().Subscribe(RemoveDevice);
            eventAggregator.GetEvent<DeviceRefreshEvent>().Subscribe(RefreshDeviceConnection);
            eventAggregator.GetEvent<DeviceAllTasksComplete>().Subscribe(DeviceHealthChecker);
            eventAggregator.GetEvent<MuteDevicesSettingChanged>().Subscribe(MuteDevices);
            applicationLogger.Debug("Created device manager object");
        }

        /// <summary>
        /// Contains no await, so all the work runs synchronously on the caller's thread; because
        /// the method is async, a failure reaches the caller as a faulted task when awaited rather
        /// than as a throw at the call itself.
        /// </summary>
        public async Task<IPortableDevice> CreateSingleDevice(PortableDeviceCandidate deviceCandidate)
        {
            applicationLogger.Debug("Creating device object {@value1}", deviceCandidate);
            try
            {
                // If a later step throws, the catch below releases the port, so it is scanned again.
                UpdateCOMPortsInProcess(deviceCandidate.DeviceHandle);
                IPortableDevice device = CreateDeviceFromFactory(deviceCandidate);
                // Initialization happens before the device joins DevicesInProcess, so a device
                // that fails to initialize is never listed, and the catch still releases its port.
                device.InitDeviceObject();
                AddDeviceToMasterList(device);
                applicationLogger.Info("Created device {value1}:{value2}:{value3}", device.SerialNumber, device.DeviceType, device.DeviceHandle);
                applicationLogger.Debug("Done Creating device object {@value1}", deviceCandidate);
                return device;
            }
            catch (Exception ex)
            {
                // Exception.Data rejects a duplicate key with an ArgumentException, so the
                // candidate is attached only when an inner step has not already done so;
                // CreateDeviceFromFactory tags the same key.
                if (!ex.Data.Contains("DeviceCandidate"))
                {
                    ex.Data.Add("DeviceCandidate", deviceCandidate);
                }
                lock (LockDevicesAndCOMPortsLists)
                {
                    COMPortsInProcess.Remove(deviceCandidate.DeviceHandle);
                }
                applicationLogger.Error(ex, "Failed to create device object");
                // A bare throw keeps the original stack trace after the port has been released.
                throw;
            }
        }

        /// <summary>
        /// Unlike CreateSingleDevice this skips InitDeviceObject; the first candidate that fails
        /// releases its own port and rethrows, ending the loop, while devices already created stay
        /// listed. ConcurrentBag enumeration order is not defined, so which candidates were created
        /// before a failure can vary.
        /// </summary>
        [Obsolete]
        public void CreateDevices(ConcurrentBag<PortableDeviceCandidate> deviceCandidates)
        {
            applicationLogger.Info($"Creating {deviceCandidates.Count} devices");
            foreach (var deviceCandidate in deviceCandidates)
            {
                UpdateCOMPortsInProcess(deviceCandidate.DeviceHandle);
                try
                {
                    IPortableDevice device = CreateDeviceFromFactory(deviceCandidate);
                    AddDeviceToMasterList(device);
                }
                catch (Exception)
                {
                    lock (LockDevicesAndCOMPortsLists)
                    {
                        COMPortsInProcess.Remove(deviceCandidate.DeviceHandle);
                    }
                    throw;
                }
            }
            applicationLogger.Debug($"Created {deviceCandidates.Count} devices");
        }


        /// <summary>
        /// Only writes a log line; no status is changed.
        /// </summary>
        [Obsolete]
        public void UpdateUploadStatus(IPortableDevice device)
        {
            applicationLogger.Info("Updating upload status " + device.SerialNumber);

        }

        /// <summary>
        /// Acts only once all three upload statuses are Failed or Completed; otherwise only the
        /// debug lines are written. A device whose type is not PendingFile and that has no data
        /// file yet gets new binary and JSON files; any other device has its binary log updated and
        /// moved to done once the overall upload completed. Errors are logged and not rethrown.
        /// </summary>
        [Obsolete]
        public void CreateOrUpdateDeviceLogFileIfPossible(IPortableDevice device)
        {
            applicationLogger.Debug("Trying to create device log file for " + device.SerialNumber);
            try
            {
                if (device.LastCalibratedUploadStatus is PortalOperationStatus.Failed or PortalOperationStatus.Completed
                    && device.CalibrationDueUploadStatus is PortalOperationStatus.Failed or PortalOperationStatus.Completed
                    && device.EventLogsUploadStatus is PortalOperationStatus.Failed or PortalOperationStatus.Completed)
                {
                    if (device.DeviceType != PortableDeviceType.PendingFile && string.IsNullOrEmpty(device.DeviceDataFile))
                    {
                        applicationLogger.Info("Creating device log file for " + device.SerialNumber);
                        LogFileHandler logFileHandler = new();
                        logFileHandler.CreateBinaryLogFile(device);
                        applicationLogger.Info("Created device log file " + device.DeviceDataFile + " for " + device.SerialNumber);
                        logFileHandler.CreateJSONFile(device);
                        applicationLogger.Info("Created device JSON file for " + device.SerialNumber);
                    }
                    else
                    {
                        applicationLogger.Info("Updating device log file for " + device.SerialNumber);
                        LogFileHandler logFileHandler = new();
                        logFileHandler.UpdateBinaryLogFile(device);
                        if (device.OverallPortalUploadStatus == PortalOperationStatus.Completed &&
                            logFileHandler.IsLogFilePendingOrInProgress(device))
                        {
                            logFileHandler.MoveDeviceLogFileToDone(device);
                        }
                        applicationLogger.Info("Updated device log file " + device.DeviceDataFile + " for " + device.SerialNumber);
                    }
                }

            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Failed to create bingary log file for " + device.SerialNumber);
            }
            applicationLogger.Debug("Done Trying to create device log file for " + device.SerialNumber);
        }

        /// <summary>
        /// Handler for DeviceRemovedEvent. Errors are logged with the in-process lists attached and
        /// are not rethrown, so the final debug line still runs.
        /// </summary>
        public void RemoveDevice(IPortableDevice device)
        {
            applicationLogger.Debug($"Removing device {device.SerialNumber}:{device.DeviceHandle} from master list");
            try
            {
                device.UiStatus = UIStatus.RemovalInProgress;
                // Spins without delay on this thread, logging on each pass, until the device
                // clears its poll flag; RemovalInProgress is set before the wait starts.
                while (device.DevicePollInProgress)
                {
                    applicationLogger.Debug("Waiting for poll to stop");
                }
                applicationLogger.Debug("Poll stopped, calling stop poll timer");
                // Timers are stopped only after any running poll has finished.
                device.StopPollTimer();
                device.StopMuteDevicesTimer();
                LogFileHandler logFileHandler = new();
                applicationLogger.Debug("Overall portal upload status for {value1} is {value2}", device?.SerialNumber, device?.OverallPortalUploadStatus);
                // A fully uploaded log moves to done. A failed upload that is still in progress
                // moves back to pending so it can be retried later; any other status leaves the
                // file where it is. A file that cannot be moved stays where it is, and the unit
                // is still removed.
                try
                {
                    if (device.OverallPortalUploadStatus == PortalOperationStatus.Completed)
                    {
                        if (logFileHandler.IsLogFilePendingOrInProgress(device))
                        {
                            logFileHandler.MoveDeviceLogFileToDone(device);
                        }
                    }
                    else if (device.OverallPortalUploadStatus == PortalOperationStatus.Failed)
                    {
                        if (logFileHandler.IsLogFileInProgress(device))
                        {
                            logFileHandler.MoveDeviceLogFileToPending(device);
                        }
                    }
                }
                catch (Exception ex)
                {
                    applicationLogger.Error(ex, "Failed to move the log file of " + device.SerialNumber);
                }
                // Called after the log file step whether or not that step threw, since the inner
                // catch absorbs move failures.
                device.StopRetryingUpload();
                lock (LockDevicesAndCOMPortsLists)
                {
                    applicationLogger.Debug("Removing device {value1} from In-Process devices", device?.SerialNumber);
                    // A PermanentlyLost device keeps its handle in COMPortsInProcess, so that port
                    // stays reserved after the device object is gone; RemoveCOMPortFromProcessing
                    // releases a handle without this check.
                    if (device.DeviceConnectionStatus != DeviceConnectionStatusType.PermanentlyLost && COMPortsInProcess.Contains(device.DeviceHandle))
                    {
                        COMPortsInProcess.Remove(device.DeviceHandle);
                    }
                    if (DevicesInProcess.Contains(device))
                    {
                        DevicesInProcess.Remove(device);
                    }
                    // With PoolFleetMode on, the device also leaves both pool lists; these lists
                    // exist only after AddDeviceToMasterList has run at least once.
                    if (_appSettings.PoolFleetMode)
                    {
                        HealthyDevicesForPoolFleetMode.Remove(device);
                        RemovedDevicesInPoolFleetMode.Remove(device);
                    }
                    device.UiStatus = UIStatus.Removed;
                    // Dispose runs inside the lock after the device is out of the lists, so a
                    // disposed device is not left in them.
                    device.Dispose();
                    applicationLogger.Info("In-process devices are {value1}", DevicesInProcess.Count);
                    applicationLogger.Info("In-process COM Ports are {value1}", COMPortsInProcess.Count);
                }
            }
            catch (Exception ex)
            {
                // Same guard against duplicate Data keys as in CreateSingleDevice; the live list
                // objects are attached, not copies.
                if (!ex.Data.Contains("COMPortsInProcess"))
                {
                    ex.Data.Add("COMPortsInProcess", COMPortsInProcess);
                }
                if (!ex.Data.Contains("DevicesInProcess"))
                {
                    ex.Data.Add("DevicesInProcess", DevicesInProcess);
                }
                applicationLogger.Error(ex, "Failed to remove device object from memory");

            }
            applicationLogger.Debug("Removed device " + device.SerialNumber + " from master list");
        }

        /// <summary>
        /// Handler for DeviceRefreshEvent; it only restarts polling by passing 100 to
        /// StartPollTimer.
        /// </summary>
        public void RefreshDeviceConnection(IPortableDevice device)
        {
            device.StartPollTimer(100);
        }


        /// <summary>
        /// Starts one fire-and-forget task per listed device; the tasks are discarded, so their
        /// exceptions are not observed here, and the list is read without the lock.
        /// </summary>
        [Obsolete]
        public void StartProcessingDevices()
        {
            foreach (var device in DevicesInProcess)
            {
                _ = Task.Run(() => {
                    this.StartDevicesLifeCycle(device);
                });
            }
        }


        /// <summary>
        /// Appends under the lock; any failure is tagged with the in-process list, logged and
        /// rethrown to CreateSingleDevice or CreateDevices.
        /// </summary>
        private void AddDeviceToMasterList(IPortableDevice device)
        {
            applicationLogger.Info("Adding device " + device.SerialNumber + " to master list");
            try
            {
                // Both pool lists are created on the first add and kept after that, so earlier
                // healthy or removed entries stay.
                RemovedDevicesInPoolFleetMode ??= new List<IPortableDevice>();
                HealthyDevicesForPoolFleetMode ??= new List<IPortableDevice>();
                lock (LockDevicesAndCOMPortsLists)
                {
                    DevicesInProcess.Add(device);
                    applicationLogger.Info("In-process devices are {value1}", DevicesInProcess.Count);
                }
            }
            catch (Exception ex)
            {
                if (!ex.Data.Contains("DevicesInProcess"))
                {
                    ex.Data.Add("DevicesInProcess", DevicesInProcess);
                }
                applicationLogger.Error(ex, "Failed to add device object to master list");
                throw;
            }
        }

        private void StartDevicesLifeCycle(IPortableDevice device)
        {
            applicationLogger.Info("Starting to process " + device.SerialNumber);
            device.StartExtractionLifeCycle();
        }

        /// <summary>
        /// An IPortableCommunicator is resolved from the container for every device built, and the
        /// factory receives the shared aggregator, the settings, the candidate and that
        /// communicator. Failures from resolution or from the factory are tagged with the
        /// candidate, logged and rethrown.
        /// </summary>
        private IPortableDevice CreateDeviceFromFactory(PortableDeviceCandidate deviceCandidate)
        {
            IPortableDevice device = null;
            applicationLogger.Debug("Creating device object from factory " + deviceCandidate.SerialNumber);
            try
            {
                IPortableCommunicator pc = _diContainer.Resolve<IPortableCommunicator>();
                device = _deviceFactory.CreatePortableDevice(_eventAggregator, _appSettings, deviceCandidate, pc);
                applicationLogger.Debug("Created device object from factory " + device.SerialNumber);
            }
            catch (Exception ex)
            {
                if (!ex.Data.Contains("DeviceCandidate"))
                {
                    ex.Data.Add("DeviceCandidate", deviceCandidate);
                }
                applicationLogger.Error(ex, "Failed to create device from factory for {@value1}",
                    new object[] {
                        deviceCandidate
                     });
                throw;
            }
            return device;
        }

        /// <summary>
        /// Adds without checking for an existing entry, so reserving a handle already in the list
        /// stores it twice.
        /// </summary>
        private void UpdateCOMPortsInProcess(string deviceCandidateDeviceHandle)
        {
            applicationLogger.Debug("Adding COM port " + deviceCandidateDeviceHandle + " to InProcess ");
            try
            {
                lock (LockDevicesAndCOMPortsLists)
                {
                    COMPortsInProcess.Add(deviceCandidateDeviceHandle);
                }
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Failed to update COM Ports in process for " + deviceCandidateDeviceHandle);
                throw;
            }
        }

        /// <summary>
        /// Copies portal data onto the device from the V2 record or from the older record, picked
        /// by AppIsUsingV2Portal. Errors are tagged with the serial number, logged and rethrown.
        /// </summary>
        [Obsolete]
        public void UpdateDevicePortalFields(IPortableDevice device)
        {
            applicationLogger.Info("Updating device portal record for {value1}", device?.SerialNumber);
            try
            {
                if (_appSettings.AppIsUsingV2Portal)
                {
                    // A device counts as present on the portal only when the portal serial number
                    // is non-empty.
                    if (device != null && !string.IsNullOrEmpty(device.V2DevicePortalData.serialNumber))
                    {
                        device.DevicePresentOnPortal = true;
                    }
                    else
                    {
                        device.DevicePresentOnPortal = false;
                    }

                    // Any status other than "Active" or "InActive" leaves IsDeviceInactive as it
                    // was; only "InActive" publishes DeviceIsInactive.
                    if (device.DeviceRecord.DeviceStatusOnPortal == "Active")
                    {
                        device.IsDeviceInactive = false;
                    }
                    else if (device.DeviceRecord.DeviceStatusOnPortal == "InActive")
                    {
                        device.IsDeviceInactive = true;
                        _eventAggregator.GetEvent<DeviceIsInactive>().Publish(device);
                    }

                    device.OrgName = device.V2DevicePortalData.businessUnit.name;
                    device.AssetNumber = device.V2DevicePortalData.customerAssetNumber;
                    device.OperatorPortalRecord.BusinessUnit = device.V2DevicePortalData.businessUnit.name;

                    if (device.V2DevicePortalData.deviceUser != null && !string.IsNullOrEmpty(device.V2DevicePortalData.deviceUser.fullName))
                    {
                        device.OperatorName = device.V2DevicePortalData.deviceUser.fullName;
                        device.OperatorPortalRecord.OperatorName = device.V2DevicePortalData.deviceUser.fullName;
                    }
                    // OperatorAssigned is only ever set to true in this method, never back to
                    // false; it needs the device on the portal and a non-empty operator full name.
                    if (device.V2DevicePortalData.deviceUser != null)
                    {
                        device.OperatorPortalRecord.OperatorEmail = device.V2DevicePortalData.deviceUser.uniqueId;
                        device.OperatorGuid = device.V2DevicePortalData.deviceUser.id;
                        device.OperatorPortalRecord.OperatorGuid = device.V2DevicePortalData.deviceUser.id;
                        device.OperatorPortalRecord.OperatorUniqueId = device.V2DevicePortalData.deviceUser.uniqueId;
                        if (device.DevicePresentOnPortal && !string.IsNullOrEmpty(device.V2DevicePortalData.deviceUser.fullName))
                            device.OperatorAssigned = true;
                    }
                }
                else
                {
                    if (device != null && !string.IsNullOrEmpty(device.DevicePortalData.deviceDetails.SerialNumber))
                    {
                        device.DevicePresentOnPortal = true;
                    }
                    else
                    {
                        device.DevicePresentOnPortal = false;
                    }
                    device.OrgName = device.DevicePortalData.deviceDetails.DivisionName;
                    device.AssetNumber = device.DevicePortalData.deviceDetails.AssetNumber;
                    device.OperatorPortalRecord.BusinessUnit = device.DevicePortalData.deviceDetails.DivisionName;
                    if (!string.IsNullOrEmpty(device.DevicePortalData.deviceDetails.operatorDetails.OperatorName))
                    {
                        device.OperatorName = device.DevicePortalData.deviceDetails.operatorDetails.OperatorName;
                        device.OperatorPortalRecord.OperatorName = device.DevicePortalData.deviceDetails.operatorDetails.OperatorName;
                    }
                    device.OperatorMailID = device.DevicePortalData.deviceDetails.operatorDetails.OperatorMailID;
                    device.OperatorPortalRecord.OperatorEmail = device.DevicePortalData.deviceDetails.operatorDetails.OperatorMailID;
                    device.OperatorArea = device.DevicePortalData.deviceDetails.operatorDetails.Area;
                    device.OperatorDBKey = device.DevicePortalData.deviceDetails.operatorDetails.OperatorPrimaryId;
                    device.OperatorPortalRecord.OperatorId = device.DevicePortalData.deviceDetails.operatorDetails.OperatorPrimaryId;
                    // Same rule as the V2 branch: the device must be on the portal and the
                    // operator name non-empty.
                    if (device.DevicePresentOnPortal && !string.IsNullOrEmpty(device.DevicePortalData.deviceDetails.operatorDetails.OperatorName))
                    {
                        device.OperatorAssigned = true;
                    }
                }
            }
            catch (Exception ex)
            {
                if (!ex.Data.Contains("DeviceSerial"))
                {
                    ex.Data.Add("DeviceSerial", device?.SerialNumber);
                }
                applicationLogger.Error(ex, "Failed to update device portal record");
                throw;
            }
            applicationLogger.Info("Done Updating device portal record for {value1}", device?.SerialNumber);
        }

        /// <summary>
        /// Only Physical devices get the button state and all others are skipped; the lock makes
        /// this wait for any add or remove in progress.
        /// </summary>
        public void UpdateAuthStatus(bool authStatus)
        {
            lock (LockDevicesAndCOMPortsLists)
            {
                foreach (var device in DevicesInProcess)
                {
                    if (device.DeviceType == PortableDeviceType.Physical)
                        device.EnableOperatorButton = authStatus;
                    else
                        continue;
                }
            }
        }

        /// <summary>
        /// Releases the handle under the lock without checking connection status, so it also frees
        /// ports that RemoveDevice leaves reserved for PermanentlyLost devices; removing a handle
        /// that is absent just returns false.
        /// </summary>
        public void RemoveCOMPortFromProcessing(IPortableDevice device)
        {
            applicationLogger.Debug("Trying to remove COM port from in-process ports");
            try
            {
                string deviceComPort = device.DeviceHandle;
                lock (LockDevicesAndCOMPortsLists)
                {
                    COMPortsInProcess.Remove(deviceComPort);
                }
            }
            catch (Exception)
            {
                applicationLogger.Error("Failed to remove com port from in-process ports {value1}", device?.DeviceHandle);
                throw;
            }
        }

        /// <summary>
        /// Handler for DeviceAllTasksComplete. Only a Physical device with no operator assigned,
        /// not already listed and not queued in pool fleet mode is added; errors are logged and not
        /// rethrown.
        /// </summary>
        private void DeviceHealthChecker(IPortableDevice portableDevice)
        {
            try
            {
                if (!portableDevice.OperatorAssigned && portableDevice.DeviceType == PortableDeviceType.Physical)
                {
                    lock (LockDevicesAndCOMPortsLists)
                    {
                        if (!HealthyDevicesForPoolFleetMode.Contains(portableDevice) && !portableDevice.DeviceQueuedInPoolFleetMode)
                        {
                            HealthyDevicesForPoolFleetMode.Add(portableDevice);

                            // The list is rebuilt in descending order of CalibrationOverdueScore,
                            // then BatteryLevelScore, then NumberOfMonthsToCalDue, and the
                            // property is pointed at the new list. For example, two devices with
                            // overdue score 2 and battery scores 1 and 3 end up with the battery
                            // score 3 device first. Code that kept the previous list object sees
                            // the new entry appended but unsorted.
                            HealthyDevicesForPoolFleetMode = HealthyDevicesForPoolFleetMode
                                .OrderByDescending(s => s.CalibrationOverdueScore)
                                .ThenByDescending(t => t.BatteryLevelScore)
                                .ThenByDescending(u => u.NumberOfMonthsToCalDue).ToList();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Error in adding device " + portableDevice.SerialNumber + " to healthy devices list.");
            }
        }

        /// <summary>
        /// mute connected devices when user toggles checkbox in settings view
        /// </summary>
        private void MuteDevices()
        {
            try
            {
                // Iterates the list under the lock, so an add or remove on another thread waits.
                lock (LockDevicesAndCOMPortsLists)
                {
                    foreach (var device in DevicesInProcess)
                    {
                        // An exception from one device leaves the loop, so later devices in the
                        // list are not muted; the outer catch logs it.
                        device.MuteConnectedDevices();
                    }
                }
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Error in muting all connected devices");
            }
        }

    }
}
