/*
 * Implements the behaviour shared by every portable device, from the first register read until the
 * device leaves. The constructor creates empty containers and sets every upload status to Unknown.
 * InitDeviceObject then builds the register map and the config and data-log objects, and it must
 * run before StartExtractionLifeCycle. The life cycle runs the subclass task lists against an open
 * handle, counts progress, computes the rank and publishes completion events. After that,
 * StartPollTimer hands polling to a heartbeat checker whose callbacks track the connection,
 * republish failed uploads and start the pool-fleet removal countdown. Every register access locks
 * LockDeviceComPort. A device without a communicator stands for a pending-upload record and never
 * touches hardware.
 */
using AlveRio.Core;
using AlveRio.DataLog;
using AlveRio.DeviceConfig;
using AlveRio.V2;
using ConnectCore;
using ConnectCore.Interfaces;
using EvneLia.Helpers;
using NLog;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace AlveRio.Devices
{
    /// <summary>
    /// Common part of every portable device: the extraction life cycle (extraction tasks, then
    /// processing tasks, then data-log tasks), the event-log read-out control, the calibration and
    /// rank values, the heart beat poll and the events that tell the rest of the program about the
    /// device. The subclasses supply the register map, the task lists and the product reads.
    /// </summary>
    public abstract class PortableBaseDevice : BindableBase, IPortableDevice
    {
        private readonly Logger applicationLogger = LogManager.GetCurrentClassLogger();
        private readonly IEventAggregator _eventAggregator;
        private readonly IAppSettings _appSettings;
        /// <summary>
        /// Both objects are created on the first StartPollTimer call and reused afterwards; later
        /// calls only change the interval.
        /// </summary>
        private DeviceHeartBeatChecker _heartBeatChecker;
        private RenrirenTimer _pollTimer;
        /// <summary>
        /// Set by StopRetryingUpload. Once set, HeartBeatAlive no longer republishes failed
        /// uploads, and nothing here clears it again.
        /// </summary>
        private bool _stopRetryingUpload;
        /// <summary>The UploadAttempt whose retry pass was last published, so a poll does not start another while it runs.</summary>
        private int _retryPublishedForAttempt = -1;

        /// <summary>Upload passes after which a failed upload is no longer retried from the poll.</summary>
        private const int MaxUploadAttempts = 3;
        /// <summary>Seconds an assigned device may stay out in pool fleet mode before it counts as lost.</summary>
        private const int DeviceRemovedTimeoutSeconds = 30;

        /// <summary>
        /// Backing fields for the properties that raise change notifications through SetProperty.
        /// </summary>
        private string _taskInProgress;
        private int _extractionProgress;
        private bool _enableOperatorButton;
        private bool _raiseConfirmationMessage;
        private string _confirmationMessage;
        private bool _enableManualDeviceOnboarding;
        private bool _isDeviceOnboardingSuccessful;
        private bool _raiseAlertMessage;
        private string _alertMessage;
        private PortalOperationStatus _devicePortalRecordUpdateStatus;
        private int _numberOfTasksCompleted;
        private DeviceOperationStatus _overallDeviceOperationStatus;
        private DeviceConnectionStatusType _deviceConnectionStatus;
        private UIStatus _uiStatus;

        protected PortableBaseDevice(IEventAggregator eventAggregator, IPortableCommunicator communicator, IAppSettings appSettings)
        {
            _eventAggregator = eventAggregator;
            _appSettings = appSettings;
            // A null communicator marks a pending-upload device. Many methods below check for it
            // and then skip all hardware access.
            Communicator = communicator;
            ModbusRegisterMap = new Dictionary<ModbusRegisters, ushort>();
            EventLogDictionary = new Dictionary<EventLogType, (int eventId, int?[] eventBytes)>();
            // One lock object per device. It is passed to the config, data-log and heartbeat
            // objects so that their reads never interleave with the reads made here.
            LockDeviceComPort = new object();
            // A fresh id is made for each instance, and the events published below identify the
            // device by this value.
            DeviceGuid = Guid.NewGuid();
            DevicePortalData = new DevicePortalRecord();
            V2DevicePortalData = new V2DevicePortalRecord();
            OperatorPortalRecord = new GenericOperatorRecord();
            DeviceRecord = new GenericDeviceRecord();
            TextEventLog = new List<IEventLogText>();
            BinaryEventLog = new List<IEventLogBinary>();
            ListLastCalDatesHarmony = new List<uint>();
            DisplayUnitsArrayForHarmony = new byte[8];
            // A pending-upload device starts as Removed, so it never appears as connected.
            DeviceConnectionStatus = communicator == null ? DeviceConnectionStatusType.Removed : DeviceConnectionStatusType.Connected;
            // ShellViewModel uploads every part whose status is Unknown or Error.
            DevicePortalRecordUpdateStatus = PortalOperationStatus.Unknown;
            LastCalibratedUploadStatus = PortalOperationStatus.Unknown;
            CalibrationDueUploadStatus = PortalOperationStatus.Unknown;
            EventLogsUploadStatus = PortalOperationStatus.Unknown;
            DataLogUploadStatus = PortalOperationStatus.Unknown;
            DeviceConfigUploadStatus = PortalOperationStatus.Unknown;
        }

        #region Members for the subclasses

        protected IEventLogProcessor eventLogProcessor;
        protected uint MinValidTimeStamp { get; set; }
        protected Dictionary<ModbusRegisters, ushort> ModbusRegisterMap { get; set; }
        protected int NumberOfActiveChannels { get; set; }
        protected DataLogOperationStatus OverallDataLogOperationStatus { get; set; }

        /// <summary>
        /// StartExtractionLifeCycle treats any of these lists left null as an empty list.
        /// </summary>
        protected virtual List<Action> DeviceDataExtractionTasks { get; set; }
        protected virtual List<Action> DeviceDataProcessTasks { get; set; }
        public virtual List<Action> DataLogExtractionTasksList { get; set; }
        public virtual List<Action> DataLogProcessingTasksList { get; set; }

        public abstract void PopulateModbusMap();
        protected abstract void PopulateAlarmsFaultsMap();
        public abstract void ParseEventLogs();
        public abstract void InitDataLogObjects();
        public abstract void InitDeviceConfigObject();
        protected abstract void ReadDeviceBasicInfo();
        protected abstract void ReadEventLogs();
        protected abstract void ReadLastCalDate();
        protected abstract void ReadBatteryLevel();
        public abstract void EnableSounderAndLed();
        public abstract void DisableSounderAndLed();
        public abstract void MuteConnectedDevices();
        public abstract void UnmuteDevice();

        #endregion

        #region IPortableDevice properties

        public bool DevicePollInProgress { get; set; }
        public int UploadAttempt { get; set; }
        public bool EnableOperatorButton { get => _enableOperatorButton; set => SetProperty(ref _enableOperatorButton, value); }
        public bool PollTimerStarted { get; private set; }
        public bool SummaryNotificationSeen { get; set; }
        public PortableBaseDeviceConfig PortableDeviceConfig { get; set; }
        public PortableBaseDeviceDataLogHandler PortableDeviceDataLog { get; set; }
        public byte[] DisplayUnitsArrayForHarmony { get; set; }
        /// <summary>
        /// Maps each event-log type to an event id and the event bytes accepted for it. An empty
        /// byte array means any byte is accepted; see CountEvents.
        /// </summary>
        public Dictionary<EventLogType, (int eventId, int?[] eventBytes)> EventLogDictionary { get; set; }
        public DeviceConnectionStatusType DeviceConnectionStatus
        {
            get => _deviceConnectionStatus;
            private set
            {
                // SetProperty returns true only when the value actually changes. Only then is the
                // derived ProgressIndeterminate announced.
                if (SetProperty(ref _deviceConnectionStatus, value))
                {
                    RaisePropertyChanged(nameof(ProgressIndeterminate));
                }
            }
        }
        public bool AllTasksDone => AllTasksCompleteAndRankUpdated;
        public bool ShowInfoPopUp { get; set; }
        public DevicePortalRecord DevicePortalData { get; set; }
        public V2DevicePortalRecord V2DevicePortalData { get; set; }
        public GenericOperatorRecord OperatorPortalRecord { get; set; }
        public GenericDeviceRecord DeviceRecord { get; set; }
        public GenericOperatorRecord ScannedOperatorInPoolFleetMode { get; set; }
        public string DeviceHandle => Communicator?.DeviceHandle;
        public PortableProductType ProductType { get; set; }
        public PortableDeviceType DeviceType { get; set; }
        public string SerialNumber { get; set; }
        public string AssetNumber { get; set; }
        public string FirmwareVersion { get; set; }
        public string DeviceCaption { get; set; }
        public IPortableCommunicator Communicator { get; set; }
        public Guid DeviceGuid { get; set; }
        public int MigrationStatus { get; set; }
        /// <summary>
        /// Progress is shown as indeterminate only while the device is Lost.
        /// </summary>
        public bool ProgressIndeterminate => DeviceConnectionStatus == DeviceConnectionStatusType.Lost;
        public bool DevicePresentOnPortal { get; set; }
        public string OrgName { get; set; }
        public bool OperatorAssigned { get; set; }
        public string OperatorName { get; set; }
        public int OperatorDBKey { get; set; }
        public int OperatorID { get; set; }
        public string OperatorMailID { get; set; }
        public string OperatorArea { get; set; }
        public Guid OperatorGuid { get; set; }
        /// <summary>
        /// Both timestamps are Unix seconds. A zero timestamp converts to the start of the epoch.
        /// </summary>
        public DateTime LastCalibratedPortalRecord => ConvertUintToDateTime(LastCalTimeStamp);
        public DateTime CalibrationDuePortalRecord => ConvertUintToDateTime(CalDueTimeStamp);
        public DateTime LastUploaded { get; private set; }
        public bool EventLogSizeKnown { get; protected set; }
        public int TotalNumberOfEvents { get; protected set; }
        public int NumberOfEventsRead { get; protected set; }
        public int NumberOfAlarms { get; private set; }
        public int NumberOfFaults { get; private set; }
        public int NumberOfDataLogsRead { get; set; }
        public int HasDataLog { get; set; }
        public byte[] EventLogRawBytes { get; set; }
        public List<IEventLogText> TextEventLog { get; }
        public List<IEventLogBinary> BinaryEventLog { get; }
        public bool EventLogParsingCompleted { get; private set; }
        public TimeSpan ExtractedEventLogPeriod { get; private set; }
        public string LastCalibrated { get; protected set; }
        public string CalibrationDue { get; private set; }
        public string DeviceTime { get; private set; }
        public string DeviceTexts { get; set; }
        public DeviceOperationStatus OverallDeviceOperationStatus
        {
            get => _overallDeviceOperationStatus;
            private set => SetProperty(ref _overallDeviceOperationStatus, value);
        }
        /// <summary>
        /// Set once the portal managers have filled DeviceRecord in place, so the row re-reads the
        /// record's operator.
        /// </summary>
        public PortalOperationStatus DevicePortalRecordUpdateStatus
        {
            get => _devicePortalRecordUpdateStatus;
            set
            {
                // The change is announced for DeviceRecord rather than for this property. It is
                // raised even when the status value is unchanged.
                _devicePortalRecordUpdateStatus = value;
                RaisePropertyChanged(nameof(DeviceRecord));
            }
        }
        public PortalOperationStatus LastCalibratedUploadStatus { get; set; }
        public PortalOperationStatus CalibrationDueUploadStatus { get; set; }
        public PortalOperationStatus EventLogsUploadStatus { get; set; }
        public PortalOperationStatus DataLogUploadStatus { get; set; }
        public PortalOperationStatus DeviceConfigUploadStatus { get; set; }

        /// <summary>
        /// Failed as soon as one part is Error or Failed, so the log file is named for a retry;
        /// Completed once every part is done (Completed, or NoDataToUpdate when there was nothing to
        /// send); InProgress while some parts are done and others are not.
        /// </summary>
        public PortalOperationStatus OverallPortalUploadStatus
        {
            get
            {
                var parts = new[] { LastCalibratedUploadStatus, CalibrationDueUploadStatus, EventLogsUploadStatus, DataLogUploadStatus, DeviceConfigUploadStatus };
                // The Failed check comes first, so a single Error or Failed part makes the whole
                // upload Failed, even while other parts are still pending.
                if (parts.Any(p => p == PortalOperationStatus.Error || p == PortalOperationStatus.Failed))
                {
                    return PortalOperationStatus.Failed;
                }
                // For example, parts Completed, NoDataToUpdate, Unknown, Completed, Completed are
                // not all done and not all idle, so the result is InProgress.
                if (parts.All(p => p == PortalOperationStatus.Completed || p == PortalOperationStatus.NoDataToUpdate))
                {
                    return PortalOperationStatus.Completed;
                }
                // The constructor state, with every part Unknown, gives NotStarted.
                if (parts.All(p => p == PortalOperationStatus.Unknown || p == PortalOperationStatus.NotStarted))
                {
                    return PortalOperationStatus.NotStarted;
                }
                return PortalOperationStatus.InProgress;
            }
        }

        public int TotalNumberOfTasks { get; private set; }
        public int NumberOfTasksCompleted
        {
            get => _numberOfTasksCompleted;
            private set => SetProperty(ref _numberOfTasksCompleted, value);
        }
        public string TaskInProgress
        {
            get => _taskInProgress;
            set => SetProperty(ref _taskInProgress, value);
        }
        public int ExtractionProgress
        {
            get => _extractionProgress;
            protected set => SetProperty(ref _extractionProgress, value);
        }
        public string DeviceDataFile { get; set; }
        public uint LastCalTimeStamp { get; set; }
        public uint CalDueTimeStamp { get; set; }
        public List<uint> ListLastCalDatesHarmony { get; set; }
        public bool RaiseAlertMessage { get => _raiseAlertMessage; set => SetProperty(ref _raiseAlertMessage, value); }
        public string AlertMessage { get => _alertMessage; set => SetProperty(ref _alertMessage, value); }
        /// <summary>
        /// The device owns these timers and their counters, and Dispose releases every one of them.
        /// </summary>
        public Timer DeviceRemovedTimer { get; set; }
        public int DeviceRemovedTimerCount { get; set; }
        public bool RaiseConfirmationMessage { get => _raiseConfirmationMessage; set => SetProperty(ref _raiseConfirmationMessage, value); }
        public string ConfirmationMessage { get => _confirmationMessage; set => SetProperty(ref _confirmationMessage, value); }
        public string SecondConfirmationMessage { get; set; }
        public Timer DeviceAssignmentConfirmationTimer { get; set; }
        public int DeviceAssignmentTimerCount { get; set; }
        public bool RaiseAssignmentCancellationMessageByUser { get; set; }
        public string AssignmentCancellationByUserMessage { get; set; }
        public Timer AssignmentCancellationTimer { get; set; }
        public int AssignmentCancellationTimerCount { get; set; }
        public bool RaiseAssignmentCancellationByTimerMessage { get; set; }
        public string AssignmentCancellationByTimerMessage { get; set; }
        public Timer AssignmentCancellationBytimerTimer { get; set; }
        public int AssignmentCancellationByTimerCount { get; set; }
        public V2PortalOperatorRecord ScannedOperatorDetails { get; set; }
        public bool DeviceQueuedInPoolFleetMode { get; set; }
        public bool RaiseDeviceTakenOutMessage { get; set; }
        public string DeviceTakenOutMessage { get; set; }
        public Timer DeviceTakenOutTimer { get; set; }
        public int DeviceTakenOutTimerCount { get; set; }
        public bool IsLostInPoolFleetMode { get; set; }
        public string LostDeviceInfo { get; set; }
        public bool EnableSounderForPoolFleetMode { get; set; }
        public object LockDeviceComPort { get; set; }
        public bool IsOperatorIdScanned { get; set; }
        public bool IsDeviceRemovedFirst { get; set; }
        public AlveRio.Interfaces.ITimer MuteDevicesTimer { get; set; }
        /// <summary>
        /// Written only by UpdateRank.
        /// </summary>
        public int Rank { get; set; }
        public int BatteryLevel { get; set; }
        public int BatteryLevelScore { get; set; }
        public bool IsCalibrationOverdue { get; set; }
        public int CalibrationOverdueScore { get; set; }
        public int NumberOfMonthsToCalDue { get; set; }
        public bool AllTasksCompleteAndRankUpdated { get; set; }
        public UIStatus UiStatus
        {
            get => _uiStatus;
            set => SetProperty(ref _uiStatus, value);
        }
        public bool IsDeviceInactive { get; set; }
        public bool HasEventLog { get; set; }
        public bool EnableDeviceOnboarding { get; set; }
        public bool EnableManualDeviceOnboarding { get => _enableManualDeviceOnboarding; set => SetProperty(ref _enableManualDeviceOnboarding, value); }
        public bool EnableAutomaticDeviceOnboarding { get; set; }
        public DeviceOnboardingOperationStatus DeviceOnboardingOperationStatus { get; set; }
        public Guid DeviceTypeId { get; set; }
        public AddDeviceDto AddDeviceDtoForOnboarding { get; set; }
        public bool IsDeviceOnboardingSuccessful { get => _isDeviceOnboardingSuccessful; set => SetProperty(ref _isDeviceOnboardingSuccessful, value); }

        #endregion

        #region Life cycle

        /// <summary>
        /// Builds the register map (and hands it to the communicator, which the virtual one needs
        /// to answer event-log reads), the alarm and fault map, and the config and data-log objects.
        /// Objects a pending-upload file already filled are kept.
        /// </summary>
        public void InitDeviceObject()
        {
            applicationLogger.Debug("Initialising device object for " + SerialNumber);
            // The register map is filled before it is handed to the communicator. A map that is
            // already filled is kept unchanged.
            if (ModbusRegisterMap.Count == 0)
            {
                PopulateModbusMap();
            }
            if (Communicator != null)
            {
                // The communicator receives the same dictionary instance, not a copy.
                Communicator.ModbusMap = ModbusRegisterMap;
            }
            if (EventLogDictionary.Count == 0)
            {
                PopulateAlarmsFaultsMap();
            }
            if (PortableDeviceConfig == null)
            {
                InitDeviceConfigObject();
            }
            if (PortableDeviceDataLog == null)
            {
                InitDataLogObjects();
            }
            // The device's GUID is copied even into objects kept from a pending file, so that they
            // match this instance.
            if (PortableDeviceConfig != null)
            {
                PortableDeviceConfig.DeviceGuid = DeviceGuid;
            }
            if (PortableDeviceDataLog != null)
            {
                PortableDeviceDataLog.DeviceGuid = DeviceGuid;
            }
            DeviceRecord.SerialNumber = SerialNumber;
            // DeviceManager.UpdateAuthStatus sets it only when sign-in changes, so a device found
            // later takes the current state.
            EnableOperatorButton = DeviceType == PortableDeviceType.Physical && AppGlobals.IsUserLoggedIn;
            // For example, product Gaspro with serial 123 gives "Gas-Pro 123"; every other product
            // uses its enum name.
            DeviceCaption = (ProductType == PortableProductType.Gaspro ? "Gas-Pro" : ProductType.ToString()) + " " + SerialNumber;
        }

        /// <summary>
        /// Runs the extraction tasks (skipped for a pending-upload device, which has no
        /// communicator), then the processing tasks, then the data-log tasks when the feature and
        /// the ReadDataLog setting are on. A failing extraction task ends the extraction; a failing
        /// processing task is logged and the others still run. It always ends by publishing
        /// AllExtractionTasksCompleted and DeviceAllTasksComplete.
        /// </summary>
        public void StartExtractionLifeCycle()
        {
            applicationLogger.Info("Starting extraction life cycle for " + SerialNumber);
            bool live = Communicator != null;
            // The data-log tasks need the global feature, the ReadDataLog setting and a data-log
            // object, all three.
            bool dataLogsOn = AppGlobals.EnableDataLogFeature && _appSettings.ReadDataLog && PortableDeviceDataLog != null;
            var extraction = live ? DeviceDataExtractionTasks ?? new List<Action>() : new List<Action>();
            var processing = DeviceDataProcessTasks ?? new List<Action>();
            // Extracting data logs needs a live device; a pending-upload device gets an empty
            // list.
            var dataLogExtraction = live && dataLogsOn ? DataLogExtractionTasksList ?? new List<Action>() : new List<Action>();
            // Processing still runs for a pending-upload device whose file holds a data log
            // (HasDataLog == 1), even when the setting is off.
            var dataLogProcessing = (dataLogsOn || HasDataLog == 1) && PortableDeviceDataLog != null ? DataLogProcessingTasksList ?? new List<Action>() : new List<Action>();
            // For example, with 5 extraction, 3 processing and 1 each of the data-log tasks, each
            // of the 10 tasks is worth 10 percent.
            TotalNumberOfTasks = extraction.Count + processing.Count + dataLogExtraction.Count + dataLogProcessing.Count;
            NumberOfTasksCompleted = 0;
            AllTasksCompleteAndRankUpdated = false;
            OverallDeviceOperationStatus = DeviceOperationStatus.InProgress;

            if (live)
            {
                // Only a live device is announced as newly found.
                _eventAggregator.GetEvent<NewDeviceFoundEvent>().Publish(this);
            }
            else
            {
                // The pending file holds only the raw records and timestamps.
                if (EventLogSizeKnown && EventLogRawBytes != null)
                {
                    // Each raw record is taken as 10 bytes, so 250 bytes count as 25 events.
                    TotalNumberOfEvents = EventLogRawBytes.Length / 10;
                }
                if (LastCalTimeStamp != 0)
                {
                    // A zero timestamp means the file holds no value, so the text is left unset.
                    LastCalibrated = ConvertUintToDateTimeString(LastCalTimeStamp);
                }
                if (CalDueTimeStamp != 0)
                {
                    ReadCalDueValues();
                }
            }

            bool extractionFailed = false, processFailed = false;
            try
            {
                if (live)
                {
                    // A single handle stays open across all the task lists. The finally block
                    // closes it even when a task or the open call throws.
                    Communicator.OpenDeviceHandle();
                }
                extractionFailed = !RunTasks(extraction, true);
                // Processing still runs after an extraction failure, working on whatever data was
                // read.
                processFailed = !RunTasks(processing, false);
                // Data-log tasks are skipped after an extraction failure. The && operator skips
                // data-log processing when data-log extraction fails.
                if (!extractionFailed && dataLogExtraction.Count + dataLogProcessing.Count > 0)
                {
                    OverallDataLogOperationStatus = DataLogOperationStatus.InProgress;
                    bool dataLogsOk = RunTasks(dataLogExtraction, true) && RunTasks(dataLogProcessing, false);
                    OverallDataLogOperationStatus = dataLogsOk ? DataLogOperationStatus.Completed : DataLogOperationStatus.Failed;
                }
            }
            catch (Exception ex)
            {
                // RunTasks catches task exceptions itself, so this handler is reached mainly by a
                // failure in OpenDeviceHandle.
                extractionFailed = true;
                applicationLogger.Error(ex, "Failed to open communication with " + SerialNumber);
            }
            finally
            {
                if (live)
                {
                    CloseComms();
                }
            }

            // The rank is computed even after a failure, from whatever values were read.
            UpdateRank();
            // An extraction failure takes precedence over a processing failure. Only a clean run
            // reports the alarm and fault counts.
            if (extractionFailed)
            {
                OverallDeviceOperationStatus = DeviceOperationStatus.FailedExtraction;
            }
            else if (processFailed)
            {
                OverallDeviceOperationStatus = DeviceOperationStatus.FailedProcess;
            }
            else
            {
                OverallDeviceOperationStatus = NumberOfAlarms + NumberOfFaults > 0 ? DeviceOperationStatus.CompletedAlarmsFaultsPresent : DeviceOperationStatus.CompletedNoAlarmsFaults;
            }
            DeviceTexts = extractionFailed ? "Failed to read device" : processFailed ? "Failed to process device data" : $"{NumberOfAlarms} alarms, {NumberOfFaults} faults";
            SetExtractionStatus(DeviceTexts);
            // Progress is forced to 100 even when an extraction list stopped early and fewer tasks
            // were counted.
            ExtractionProgress = 100;
            AllTasksCompleteAndRankUpdated = true;
            LastUploaded = DateTime.Now;
            applicationLogger.Info("Finished extraction life cycle for {value1}: {value2}", SerialNumber, OverallDeviceOperationStatus);

            // HeartBeatAlive republishes this same event to trigger an upload retry.
            _eventAggregator.GetEvent<AllExtractionTasksCompleted>().Publish(DeviceGuid);
            _eventAggregator.GetEvent<DeviceAllTasksComplete>().Publish(this);
        }

        /// <summary>
        /// Returns false when a task threw. Extraction lists stop at the first failure.
        /// </summary>
        private bool RunTasks(List<Action> tasks, bool stopOnFailure)
        {
            bool allOk = true;
            foreach (var task in tasks)
            {
                try
                {
                    task();
                    // The name matches only when the list holds the ParseEventLogs method itself;
                    // a task wrapped in a lambda has a different method name.
                    if (task.Method.Name == nameof(ParseEventLogs))
                    {
                        EventLogParsingCompleted = HasEventLog;
                    }
                }
                catch (Exception ex)
                {
                    allOk = false;
                    applicationLogger.Error(ex, $"Task {task.Method.Name} failed for {SerialNumber}");
                    SetExtractionStatus($"Failed: {task.Method.Name}");
                    if (stopOnFailure)
                    {
                        break;
                    }
                }
                finally
                {
                    // Counting in finally means a failing task also advances progress. Tasks
                    // skipped after a break are never counted.
                    NumberOfTasksCompleted++;
                    // Integer division rounds down, so 3 of 7 tasks gives 42.
                    ExtractionProgress = TotalNumberOfTasks == 0 ? 100 : NumberOfTasksCompleted * 100 / TotalNumberOfTasks;
                }
            }
            return allOk;
        }

        /// <summary>
        /// Scores for pool-fleet ordering: not overdue before overdue, then battery, then months
        /// to calibration due.
        /// </summary>
        private void UpdateRank()
        {
            CalibrationOverdueScore = IsCalibrationOverdue ? 0 : 1;
            // For example, a device that is not overdue, with battery score 4 and 18 months to
            // due, ranks 1000 + 400 + 18 = 1418. The same device overdue ranks 418. Capping months
            // at 99 keeps them below one battery step of 100.
            Rank = CalibrationOverdueScore * 1000 + BatteryLevelScore * 100 + Math.Min(NumberOfMonthsToCalDue, 99);
        }

        public void SetExtractionStatus(string status)
        {
            applicationLogger.Debug("{value1}: {value2}", SerialNumber, status);
            TaskInProgress = status;
        }

        public bool UploadAttemptDone()
        {
            UploadAttempt++;
            // Returns true once the third pass has been counted.
            return UploadAttempt >= MaxUploadAttempts;
        }

        public bool StopRetryingUpload()
        {
            _stopRetryingUpload = true;
            return _stopRetryingUpload;
        }

        #endregion

        #region Tasks the subclasses list

        protected void ReadDeviceTime()
        {
            SetExtractionStatus("Reading device time");
            lock (LockDeviceComPort)
            {
                // Two registers are read, which together hold the 32-bit timestamp.
                var packet = ModbusProtocol.ConstructReadPacket(ModbusRegisterMap[ModbusRegisters.InstrumentTime], 2);
                DeviceTime = ConvertUintToDateTimeString(Communicator.ReadUInt32FromDevice(packet));
            }
            applicationLogger.Info($"Device time for {SerialNumber} is {DeviceTime}");
        }

        /// <summary>
        /// Writes the computer's UTC time to the device when the TimeSync setting is on.
        /// </summary>
        protected void SyncDeviceTime()
        {
            if (!_appSettings.TimeSync)
            {
                return;
            }
            SetExtractionStatus("Synchronising device time");
            // The time is written as Unix seconds in UTC. The bytes are reversed on little-endian
            // hosts because Modbus registers are big-endian.
            uint now = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            byte[] value = BitConverter.GetBytes(now);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(value);
            }
            lock (LockDeviceComPort)
            {
                Communicator.WriteBytesToDevice(ModbusProtocol.ConstructWritePacket(ModbusRegisterMap[ModbusRegisters.InstrumentTime], 2, value));
            }
            // The displayed time comes from the value that was written; it is not read back from
            // the device.
            DeviceTime = ConvertUintToDateTimeString(now);
        }

        protected void ReadDeviceConfig()
        {
            SetExtractionStatus("Reading device configuration");
            // The config object reports its steps through SetExtractionStatus and takes the same
            // port lock.
            PortableDeviceConfig.ReadDeviceConfig(SetExtractionStatus, LockDeviceComPort);
        }

        protected void ProcessDeviceConfig()
        {
            SetExtractionStatus("Processing device configuration");
            PortableDeviceConfig.ProcessDeviceConfig(SetExtractionStatus);
        }

        protected void ReadCalDueDate()
        {
            SetExtractionStatus("Reading Calibration Due Date");
            lock (LockDeviceComPort)
            {
                var packet = ModbusProtocol.ConstructReadPacket(ModbusRegisterMap[ModbusRegisters.CalibrationDue], 2);
                CalDueTimeStamp = Communicator.ReadUInt32FromDevice(packet);
            }
            ReadCalDueValues();
        }

        private void ReadCalDueValues()
        {
            CalibrationDue = ConvertUintToDateTimeString(CalDueTimeStamp);
            DateTime due = ConvertUintToDateTime(CalDueTimeStamp), now = DateTime.UtcNow;
            // Compared against UTC. ConvertUintToDateTime also returns UTC, so both sides use the
            // same clock.
            IsCalibrationOverdue = due < now;
            // The day of the month is ignored. For example, due in month 3 of next year, checked
            // in month 11, gives 12 + 3 - 11 = 4 months; an overdue device gets 0.
            NumberOfMonthsToCalDue = IsCalibrationOverdue ? 0 : (due.Year - now.Year) * 12 + due.Month - now.Month;
        }

        protected void CountAlarms()
        {
            // Both alarm levels are counted together.
            NumberOfAlarms = CountEvents(EventLogType.Alarm1) + CountEvents(EventLogType.Alarm2);
        }

        protected void CountFaults()
        {
            NumberOfFaults = CountEvents(EventLogType.Fault);
        }

        /// <summary>
        /// An entry matches on its event id, and on its event byte when the map lists any.
        /// </summary>
        private int CountEvents(EventLogType type)
        {
            if (!EventLogDictionary.TryGetValue(type, out var entry))
            {
                return 0;
            }
            // For example, with event bytes {2, 3}, only events with the mapped id and a byte of 2
            // or 3 are counted. An empty array counts every event with that id.
            return BinaryEventLog.Count(e => e.eventId == entry.eventId &&
                (entry.eventBytes.Length == 0 || entry.eventBytes.Contains(e.eventByte)));
        }

        /// <summary>
        /// The span between the oldest and newest valid timestamps of the parsed events.
        /// </summary>
        protected void CountEventLogPeriod()
        {
            // Timestamps below MinValidTimeStamp are left out. For example, valid stamps 1000 and
            // 4600 give a period of 3600 seconds, one hour; no valid stamps gives zero.
            var stamps = BinaryEventLog.Where(e => e.timeStamp >= MinValidTimeStamp).Select(e => e.timeStamp).ToList();
            ExtractedEventLogPeriod = stamps.Count == 0 ? TimeSpan.Zero : TimeSpan.FromSeconds(stamps.Max() - stamps.Min());
        }

        protected void ReadDataLogs()
        {
            // The callback keeps NumberOfDataLogsRead current while the read progresses.
            PortableDeviceDataLog.ReadDataLogs(SetExtractionStatus, count => NumberOfDataLogsRead = count, LockDeviceComPort);
            // HasDataLog is stored with a pending upload and decides whether data-log processing
            // runs for it later.
            HasDataLog = PortableDeviceDataLog.DataLogRawBytes != null ? 1 : 0;
        }

        protected void ProcessDataLogs()
        {
            PortableDeviceDataLog.ProcessDataLogs(SetExtractionStatus, PortableDeviceConfig);
        }

        #endregion

        #region Event-log read-out control

        /// <summary>Writes 1 to the read-out control register: the device starts from its first event.</summary>
        protected void InitLogReadOut()
        {
            WriteEventLogControl(0x01);
        }

        /// <summary>Writes 5 to the read-out control register: the device moves on to the next page.</summary>
        protected virtual void NextLogsReadOut()
        {
            WriteEventLogControl(0x05);
        }

        /// <summary>Writes 0 to the read-out control register: the read-out ends.</summary>
        protected void AbortEventLogRead()
        {
            WriteEventLogControl(0x00);
        }

        private void WriteEventLogControl(byte value)
        {
            lock (LockDeviceComPort)
            {
                // One register is written as two bytes, with the high byte zero and the command in
                // the low byte.
                var packet = ModbusProtocol.ConstructWritePacket(ModbusRegisterMap[ModbusRegisters.EventLogReadFwdControl], 1, new byte[] { 0x00, value });
                Communicator.WriteBytesToDevice(packet);
            }
        }

        /// <summary>
        /// Reads the event count from the EventLogSize register; 0 when the product does not
        /// report its size.
        /// </summary>
        protected int GetTotalEvents()
        {
            if (!EventLogSizeKnown)
            {
                return 0;
            }
            lock (LockDeviceComPort)
            {
                var packet = ModbusProtocol.ConstructReadPacket(ModbusRegisterMap[ModbusRegisters.EventLogSize], 1);
                // One 16-bit register holds the event count.
                return Communicator.ReadUInt16FromDevice(packet);
            }
        }

        protected string ConvertUintToDateTimeString(uint timeStamp)
        {
            return Utilities.ConvertTimeStampToDateTimeForPortal(timeStamp);
        }

        private static DateTime ConvertUintToDateTime(uint timeStamp)
        {
            // UnixEpoch is UTC, so the result is in UTC.
            return DateTime.UnixEpoch.AddSeconds(timeStamp);
        }

        #endregion

        #region Clearing logs

        public virtual void DeleteDeviceLogs()
        {
            // A pending-upload device is never cleared, whatever the setting says.
            if (!_appSettings.DeleteDeviceLogs || Communicator == null)
            {
                SetExtractionStatus("Event logs deletion off. Not Deleting event logs.");
                return;
            }
            SetExtractionStatus("Deleting event logs");
            WriteClearRegister(ModbusRegisters.ClearEventLogs);
        }

        public void DeleteDataLogs()
        {
            if (!_appSettings.DeleteDataLog || Communicator == null)
            {
                return;
            }
            SetExtractionStatus("Deleting data logs");
            WriteClearRegister(ModbusRegisters.ClearDataLogs);
        }

        private void WriteClearRegister(ModbusRegisters register)
        {
            lock (LockDeviceComPort)
            {
                // The handle is opened and closed here, so this does not depend on the handle the
                // life cycle opened and has since closed.
                Communicator.OpenDeviceHandle();
                // An all-zero two-byte value is written to the clear register.
                Communicator.WriteBytesToDevice(ModbusProtocol.ConstructWritePacket(ModbusRegisterMap[register], 1, new byte[2]));
                Communicator.CloseDeviceHandle();
            }
        }

        #endregion

        #region Watching the device

        /// <summary>
        /// Polls the device through a DeviceHeartBeatChecker. A pending-upload device has nothing
        /// to poll.
        /// </summary>
        public void StartPollTimer(int timePeriodms = 2000)
        {
            if (Communicator == null)
            {
                return;
            }
            // The checker receives the methods below as its alive, lost and changed callbacks. The
            // extra lambda marks each poll as in progress.
            if (_heartBeatChecker == null)
            {
                _pollTimer = new RenrirenTimer(timePeriodms);
                _heartBeatChecker = new DeviceHeartBeatChecker(_eventAggregator, _pollTimer, Communicator, SerialNumber, DeviceHandle,
                    HeartBeatLost, HeartBeatAlive, HeartBeatChanged, () => DevicePollInProgress = true, LockDeviceComPort);
            }
            else
            {
                _pollTimer.SetInterval(timePeriodms);
            }
            PollTimerStarted = true;
            // PollTimerStarted is set before Start, so an alive callback that arrives quickly
            // already sees it.
            _heartBeatChecker.Start();
        }

        public void StopPollTimer()
        {
            _heartBeatChecker?.Stop();
            PollTimerStarted = false;
        }

        /// <summary>
        /// The device answers: keep polling, and retry a failed upload while attempts remain, once
        /// the previous pass has ended (ShellViewModel counts UploadAttempt up at the end of a pass).
        /// </summary>
        private void HeartBeatAlive()
        {
            DevicePollInProgress = false;
            DeviceConnectionStatus = DeviceConnectionStatusType.Connected;
            // For example, a failure at attempt 0 publishes one retry and records 0. Later polls
            // do nothing until UploadAttempt reaches 1, and retries stop once it reaches 3.
            if (OverallPortalUploadStatus == PortalOperationStatus.Failed && !_stopRetryingUpload && UploadAttempt < MaxUploadAttempts && _retryPublishedForAttempt != UploadAttempt)
            {
                _retryPublishedForAttempt = UploadAttempt;
                _eventAggregator.GetEvent<AllExtractionTasksCompleted>().Publish(DeviceGuid);
            }
            // Polling resumes only if nothing stopped it while the callback ran.
            if (PollTimerStarted)
            {
                _heartBeatChecker.Start();
            }
        }

        /// <summary>
        /// The device is gone. In pool fleet mode it is reported taken out and leaves the list only
        /// when it stays out (ShellViewModel then counts one that has no operator as lost); out of
        /// pool fleet mode it leaves the list at once.
        /// </summary>
        private void HeartBeatLost()
        {
            DevicePollInProgress = false;
            // Polling is stopped first so that no further heartbeat callbacks arrive for a device
            // already marked Lost.
            StopPollTimer();
            DeviceConnectionStatus = DeviceConnectionStatusType.Lost;
            _eventAggregator.GetEvent<DeviceDisconnected>().Publish(DeviceGuid);
            // A pending confirmation is cancelled before the removal is announced.
            DeviceRemovedEventHandler();
            if (_appSettings.PoolFleetMode)
            {
                _eventAggregator.GetEvent<DeviceRemovedInPoolFleetMode>().Publish(this);
                DeviceRemovedTimerCount = 0;
                // Ticks once per second. DeviceRemovedTimerTick removes the device on its 30th
                // tick.
                DeviceRemovedTimer = new Timer(_ => DeviceRemovedTimerTick(), null, 1000, 1000);
            }
            else
            {
                _eventAggregator.GetEvent<RemoveDeviceFromUiEvent>().Publish(this);
            }
        }

        private void DeviceRemovedTimerTick()
        {
            // The pre-increment makes the 30th tick the one that passes this check.
            if (++DeviceRemovedTimerCount < DeviceRemovedTimeoutSeconds)
            {
                return;
            }
            DeviceRemovedTimer?.Dispose();
            DeviceRemovedTimer = null;
            _eventAggregator.GetEvent<DeviceRemovedInPoolFleetModeTimerExpired>().Publish(this);
            _eventAggregator.GetEvent<RemoveDeviceFromUiEvent>().Publish(this);
        }

        /// <summary>
        /// Another device answers on this handle: this one is gone and its port is scanned again.
        /// </summary>
        private void HeartBeatChanged()
        {
            DevicePollInProgress = false;
            StopPollTimer();
            DeviceConnectionStatus = DeviceConnectionStatusType.Removed;
            _eventAggregator.GetEvent<DeviceChangedEvent>().Publish(DeviceGuid);
            _eventAggregator.GetEvent<RemoveDeviceFromUiEvent>().Publish(this);
        }

        /// <summary>
        /// An assignment still waiting for confirmation is cancelled when the device goes.
        /// </summary>
        public void DeviceRemovedEventHandler()
        {
            // Does nothing unless a confirmation is currently showing.
            if (!RaiseConfirmationMessage)
            {
                return;
            }
            DeviceAssignmentConfirmationTimer?.Dispose();
            DeviceAssignmentConfirmationTimer = null;
            RaiseConfirmationMessage = false;
            RaiseAlertMessage = true;
            // The message prepared in ProcessOperatorId becomes the alert text.
            AlertMessage = SecondConfirmationMessage;
            RaiseAssignmentCancellationByTimerMessage = true;
        }

        public void StopMuteDevicesTimer()
        {
            MuteDevicesTimer?.Stop();
        }

        public void CloseComms()
        {
            try
            {
                Communicator?.CloseDeviceHandle();
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Failed to close communication with " + SerialNumber);
            }
        }

        public void Dispose()
        {
            StopPollTimer();
            StopMuteDevicesTimer();
            // Every timer the device may hold is disposed here; null entries are skipped.
            foreach (var timer in new[] { DeviceRemovedTimer, DeviceAssignmentConfirmationTimer, AssignmentCancellationTimer, AssignmentCancellationBytimerTimer, DeviceTakenOutTimer })
            {
                timer?.Dispose();
            }
            // Closing the communication is wrapped in its own try, so a failure here is only
            // logged.
            CloseComms();
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
