using EvneLia.Helpers;
using AlveRio.DataLog;
using AlveRio.DeviceConfig;
using AlveRio.Interfaces;
using AlveRio.Core;
using AlveRio.V2;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Threading;
using ConnectCore;

namespace ConnectCore.Interfaces
{
    /// <summary>
    /// Implementations own a communicator and timers, so Dispose must release them. Access to the
    /// port is serialized through LockDeviceComPort.
    /// </summary>
    public interface IPortableDevice : IDisposable
    {
        #region Lifecycle
        //Tells the DoPoll() method that a poll is In progress, and should return now
        //and DoPoll will return if this is true. This is different from polltimerstarted 
        //because some actions occur in the poll loop.
        public bool DevicePollInProgress { get; set;  }
        /// <summary>
        /// Create device data structures 
        /// ready to store data from a new device
        /// </summary>
        void InitDeviceObject();
        
        /// <summary>
        /// Create device data structures 
        /// ready to store data from a new device
        /// </summary>
        void InitDataLogObjects();
        /// <summary>
        /// Create device data structures
        /// ready to store data from a new device
        /// </summary>
        void InitDeviceConfigObject();
        /// <summary>
        /// Number of times we have attempted to 
        /// establish communication with a device
        /// for uploading its logs.
        /// </summary>
        int UploadAttempt { get; set; }

        bool EnableOperatorButton { get; set; }


        /// <summary>
        /// returns true if Upload attempted equal
        /// or exceeds configured number of retries
        /// </summary>
        /// <returns></returns>
        public bool UploadAttemptDone();

        /// <summary>
        /// Whether to stop retrying connection to 
        /// the device for upload attempt
        /// </summary>
        /// <returns></returns>
        public bool StopRetryingUpload();

        /// <summary>
        /// starts a timer that periodically polls the device
        /// automatically every timePeriodms milliseconds.
        /// </summary>
        /// <param name="timePeriodms">If not supplied, it will poll after 2 seconds.</param>
        public void StartPollTimer(int timePeriodms = 2000);
        //provide access to Polltimer Started flag from underlying
        //device

        /// <summary>
        /// Gets a value indicating whether Poll (from Portal) Timer has
        /// been started to automatically poll for connnected devices.
        /// </summary>
        public bool PollTimerStarted { get;}
        /// <summary>
        /// Marked JsonIgnore, so this is not saved with the device record.
        /// </summary>
        [JsonIgnore]
        public bool SummaryNotificationSeen { get; set; }

        /// <summary>
        /// Created first, Only if a device
        /// of this type is
        /// plugged in once..
        /// </summary>
        PortableBaseDeviceConfig PortableDeviceConfig { get; set; }
        /// <summary>
        /// Created first, Only if a device
        /// of this type is
        /// plugged in once..
        /// </summary>
        public PortableBaseDeviceDataLogHandler PortableDeviceDataLog {get; set;}
        #endregion Lifecycle
        #region Configuration
        //Cannot be configured, but is read from device
        //One of the ConnectCore.DisplayUnits enum or array of enums
        public byte[] DisplayUnitsArrayForHarmony { get; set; }
        //This will also be shown in Event Log downloaded
        //We need this to scale event log gas readings.

        #endregion Configuration

        #region DeviceInterface
        [JsonIgnore]
        public Dictionary<EventLogType, (int eventId, int?[] eventBytes)> EventLogDictionary { get; set; }

        /// <summary>
        /// Gets a value indicating the connection status of the device
        /// Removed,
        //        Connected,
        //       Lost,
        //      PermanentlyLost
        /// </summary>        
        [JsonIgnore]
        public DeviceConnectionStatusType DeviceConnectionStatus { get; }

        /// <summary>
        /// Gets a value indicating whether all tasks (property IPortableDevice.TotalNumberOfTasks)
        /// completed and Device rank updated.
        /// </summary>
        public bool AllTasksDone { get; }
        /// <summary>
        /// whether to notify device info pop up
        /// </summary>
        [JsonIgnore]
        public bool ShowInfoPopUp { get; set; }

        /// <summary>
        /// property takes into account whether extraction
        /// failed or succeeded
        /// Overall record at the top e.g., device logged
        /// </summary>
        [JsonPropertyName("Device Portal Status")]
        public DevicePortalRecord DevicePortalData { get; set; }

        [JsonPropertyName("V2 Device Portal Status")]
        public V2DevicePortalRecord V2DevicePortalData { get; set; }
        /// <summary>
        /// Portal Status of last operator assigned
        /// </summary>
        public GenericOperatorRecord OperatorPortalRecord { get; set; }
        public GenericDeviceRecord DeviceRecord { get; set; }
        /// <summary>
        /// if an operator is scanned, but not yet assigned for charging,
        /// in FLEET MODE when pool fleet circuit is selected, 
        /// store the operator details  in this property
        /// </summary>
        public GenericOperatorRecord ScannedOperatorInPoolFleetMode { get; set; }


        /// <summary>
        /// Gas product unique handle.
        /// </summary>
        /// <value>The device handle (COM port name or virtual device name).</value>
        public string DeviceHandle { get; }

        /// <summary>
        /// Gets or sets the gas product type.
        /// </summary>
        /// <value>The gas product type</value>
        public PortableProductType ProductType { get; set; }

        /// <summary>
        /// Gets or sets whether device comes from com-port or local file.
        /// </summary>
        /// <value>The type of the device.</value>
        public PortableDeviceType DeviceType { get; set; }

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        /// <value>The serial number.</value>
        public string SerialNumber { get; set; }
        /// <value>The asset ID.</value>
        public string AssetNumber { get; set; }

        /// <summary>
        /// Gets or sets the firmware version.
        /// </summary>
        /// <value>The firmware version.</value>
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Gets or sets the device caption.To be used in in the UI Next to assigned pill.
        /// </summary>
        /// <value>The device caption.</value>
        /// 
        [JsonIgnore]
        public string DeviceCaption { get; set; }

        /// <summary>
        /// Gets the communicator.
        /// </summary>
        /// <value>The communicator for CONNECT(device).</value>
        /// 
        [JsonIgnore]
        public IPortableCommunicator Communicator { get; set; }

       

        /// <summary>
        /// Gets or sets the device GUID.
        /// </summary>
        /// <value>The device GUID.</value>
        [JsonIgnore]
        public Guid DeviceGuid { get; set; }

        /// <summary>
        /// Starts the extraction life cycle of the device.
        /// </summary>
        public void StartExtractionLifeCycle();
        public int MigrationStatus { get; set; }

        /// <summary>
        /// Gets a value indicating whether periodic polling is happening
        /// at an indeterminate rate, for showing on the Primary window progress bar
        /// This is because polling is happening due to connection retries.
        /// These polls are +ev waiting for the device to connect, so pll should happen
        /// every few seconds (2 in this case)
        /// If no polling in progress, the Primary window is deterministic.
        /// It should be shown by default
        /// </summary>
        [JsonIgnore]
        public bool ProgressIndeterminate { get; }

        /// <summary>
        /// Whether device and assigned operator present in portal database. PresentOnPortal will be true for - Devices with Status “present”, Operators with Status “active” or “assigned”.
        /// Once first poll is complete we can determine these
        /// </summary>
        public bool DevicePresentOnPortal { get; set; }

        //####################################    NEW Operator Properties###################################################
        /// <summary>
        /// "Name of the Organisation"
        /// </summary>
        /// <value></value>
        public string OrgName
        { get; set; }

        /// <summary>
        /// Is Operator Assigned for current device
        /// </summary>
        public bool OperatorAssigned
        { get; set; }


        /// <summary>
        /// Operator Name
        /// </summary>
        /// <value></value>
        public string OperatorName
        { get; set; }

        /// <summary>
        /// Gets or sets the operator portions database key/Id.
        /// </summary>
        /// <value></value>
        public int OperatorDBKey { get; set; }

        /// <summary>
        /// Gets or sets the operator portions ID which is visible on the Operator Badge
        /// </summary>
        /// <value></value>
        public int OperatorID
        { get; set; }


        /// <summary>
        /// Operator Email address.
        /// </summary>
        /// <value></value>
        public string OperatorMailID
        { get; set; }

        /// <summary>
        /// Operator's area.
        /// </summary>
        /// <value></value>
        public string OperatorArea
        { get; set; }

        /// <summary>
        /// Operator's Guid.Matches guid property in the OperatorPortalRecord
        /// </summary>
        public Guid OperatorGuid
        { get; set; }
        //#################################### NEW END #################################################################

        /// <summary>
        /// To update bottom bar in the device detail view (as this is auto). Get the metadata from device and fill in TheOperatorPortalRecord
        /// -Last Calibrated - last_cal_metadata
        /// -Calibration Due - cal_due_metadata
        /// -Operator - operator_name_metadata
        /// </summary>
        public DateTime LastCalibratedPortalRecord { get; }

        /// <summary>
        /// Gets the calibration due read from the device
        /// </summary>
        public DateTime CalibrationDuePortalRecord { get; }

        /// <summary>
        /// The last uploaded from the device at the bottom bar of the device detail Gets from GenericDeviceRecord.LastPolled
        /// </summary>
        public DateTime LastUploaded { get; }

        /// <summary>
        /// False initially, and set true only after we have 
        /// gotten the total number of events from device, even if that 
        /// number is zero. Until then no need to perform any other
        /// operation.
        /// </summary>
        public bool EventLogSizeKnown { get; }
        /// <summary>
        /// The total number of events stored in a device, even before the event logs are read.
        /// </summary>
        public int TotalNumberOfEvents { get; }
        /// <summary>
        /// The number of events read so far.
        /// </summary>
        public int NumberOfEventsRead { get; }

        /// <summary>
        /// Gets the number of alarms present in the device log
        /// </summary>
        public int NumberOfAlarms { get; }
        /// <summary>
        /// Gets the number of faults present in the device log
        /// </summary>
        public int NumberOfFaults { get; }

        
        /// <summary>
        /// Number of datalogs read from device.
        /// </summary>
        public int NumberOfDataLogsRead { get; set; }
        /// <summary>
        /// Has CONNECT(device) Virtual Device 
        /// has Data log operation been  successfully concluded.
        /// </summary>
        public int HasDataLog { get; set; }
        /// <summary>
        /// If all event logs are read from the device, the contents are stored in this array
        /// </summary>
        [JsonIgnore]
        public byte[] EventLogRawBytes { get; set; }

        /// <summary>
        /// Gets or sets the text event log dictionary.
        /// </summary>
        /// <value>The event log.</value>
        public List<IEventLogText> TextEventLog { get; }

        /// <summary>
        /// Event log of the device
        /// </summary>
        public List<IEventLogBinary> BinaryEventLog { get; }

        /// <summary>
        /// True if Event log parsing is complete, and
        /// device is ready to upload log.
        /// </summary>
        [JsonIgnore]
        public bool EventLogParsingCompleted { get; }

        /// <summary>
        /// Gets the extracted event log period.
        /// </summary>
        /// <value>The extracted event log period.</value>
        public TimeSpan ExtractedEventLogPeriod { get; }

        /// <summary>
        /// Last calibration time from device.
        /// </summary>
        public string LastCalibrated { get;}

        /// <summary>
        /// Calibration due time from device
        /// </summary>
        public string CalibrationDue { get; }

        /// <summary>
        /// Current device time.
        /// </summary>
        public string DeviceTime { get; }

        /// <summary>
        /// Gets Device operation status
        /// </summary>
        /// <value>The device operation status.</value>
        [JsonIgnore]
        public string DeviceTexts { get; set; }

        /// <summary>
        /// Gets or sets the device operation status.
        /// </summary>
        /// <value>The device operation status.</value>
        public DeviceOperationStatus OverallDeviceOperationStatus { get; }

        /// <summary>
        /// Gets or sets the status of the device portal record update.
        /// </summary>
        /// <value>The device portal record update status.</value>
        public PortalOperationStatus DevicePortalRecordUpdateStatus { get; set; }

        /// <summary>
        /// Gets or sets the status of the last calibration date upload from log to the portal.
        /// </summary>
        /// <value>The last calibrated upload status.</value>
        public PortalOperationStatus LastCalibratedUploadStatus { get; set; }

        /// <summary>
        /// Gets or sets the status of the calibration due upload from log to portal
        /// </summary>
        /// <value>The calibration due upload status.</value>
        public PortalOperationStatus CalibrationDueUploadStatus { get; set; }

        /// <summary>
        /// Gets or sets the status of the event logs upload from log to portal
        /// </summary>
        /// <value>The event logs upload status.</value>
        public PortalOperationStatus EventLogsUploadStatus { get; set; }

        /// <summary>
        /// Gets or sets the datalog upload from log to portal
        /// </summary>
        /// <value>The event logs upload status.</value>
        public PortalOperationStatus DataLogUploadStatus { get; set; }
        /// <summary>
        /// Gets or sets the device config upload from log to portal
        /// </summary>
        /// <value>The event logs upload status.</value>
        public PortalOperationStatus DeviceConfigUploadStatus { get; set; }

        /// <summary>
        /// Gets or sets the overall portal records upload status.
        /// </summary>
        /// <value>The overall portal upload status.</value>
        /// <remarks> Complete </remarks>
        public PortalOperationStatus OverallPortalUploadStatus { get;}

        /// <summary>
        /// Invoke only after lastcalibrated, calibrationdue, eventlogmemoryspaceused
        /// its better to make this method private and then just call it upon completion
        /// of all the tasks above. for now, public
        /// </summary>
        public void ParseEventLogs();

        /// <summary>
        /// [Count of tasks, including appropriate number of post polling tasks]
        /// </summary>
        /// <value>The total number of tasks.</value>
        [JsonIgnore]
        public int TotalNumberOfTasks { get; }

        /// <summary>
        /// Gets the number of tasks completed.
        /// Eliminate the need for DeviceHealthStatus
        /// </summary>
        /// <value>The number of tasks completed.</value>
        [JsonIgnore]
        public int NumberOfTasksCompleted { get; }

        /// <summary>
        /// Contains the status text of task list item
        /// this is different from TaskStatus class,
        /// which invokes a thread until the task
        /// status is evaluated.
        /// </summary>
        /// <value>The status of the task.</value>
        [JsonIgnore]
        public string TaskInProgress { get; set; }
        /// <summary>
        /// Extraction progress, useful in updating
        /// progress bar status
        /// seems like we need both this property and 
        /// NumberOfTasksCompleted to update progress bar
        /// not sure why so
        /// </summary>
        /// <value>The extraction progress.</value>
        [JsonIgnore]
        public int ExtractionProgress { get; }
        /// <summary>
        /// Populates the device ModbusMap dictionary using
        /// the json file passed.
        /// </summary>
        public void PopulateModbusMap();


       
        
        

        /// <summary>
        /// Path of the file that holds the device's data.
        /// </summary>
        [JsonIgnore]
        public string DeviceDataFile { get; set; }

       

        //for device extractions (formerly done in Connect).
        /// <summary>
        /// Sets the extraction status to the value passed
        /// </summary>
        /// <param name="status">The new status</param>
        public void SetExtractionStatus(string status);

        /// <summary>
        /// Raw device timestamp of the last calibration.
        /// </summary>
        public uint LastCalTimeStamp { get; set; }

        /// <summary>
        /// Raw device timestamp of the calibration due date.
        /// </summary>
        public uint CalDueTimeStamp { get; set; }

        /// <summary>
        /// Last calibration timestamps read from the device.
        /// </summary>
        List<uint> ListLastCalDatesHarmony { get; set; }

        /// <summary>
        /// Stops the timer started by StartPollTimer.
        /// </summary>
        public void StopPollTimer();

        /// <summary>
        /// clear the event logs and zero the eventlog count
        /// on the device
        /// </summary>
        public void DeleteDeviceLogs();

        /// <summary>
        /// Clears the data logs stored on the device.
        /// </summary>
        public void DeleteDataLogs();

        /// <summary>
        /// Flag to raise an alert message.
        /// </summary>
        public bool RaiseAlertMessage { get; set; }


        /// <summary>
        /// Message for AlertDialog.
        /// </summary>
        /// <value>The alert message.</value>
        public string AlertMessage { get; set; }

        /// <summary>
        /// Device assignment (charging) confirmation timer, after operator scan.
        /// </summary>
        /// <value></value>
        public System.Threading.Timer DeviceRemovedTimer { get; set; }


       
        /// <summary>
        /// Counter to wait for assigned device to be removed.
        /// </summary>
        public int DeviceRemovedTimerCount { get; set; }
       /// <summary>
       /// Flag to raise one time confirmation message, before device becomes
       /// in-use.
       /// </summary>
        /// <value></value>
        public bool RaiseConfirmationMessage { get; set; }

        /// <summary>
        /// The message to indicate that use of the device must be confirmed.
        /// </summary>
        /// <value>The confirmation message.</value>
        public string ConfirmationMessage { get; set; }


        /// <summary>
        /// The message to warn the operator to remove cofirm only
        /// when the device is removed, or is protected.
        /// </summary>
        /// <value></value>
        public string SecondConfirmationMessage { get; set; }

        /// <summary>
        /// Device assignment (charging) confirmation timer, after operator scan.
        /// </summary>
        /// <value></value>
        public System.Threading.Timer DeviceAssignmentConfirmationTimer { get; set; }

        /// <summary>
        /// Counter to wait for device removal before starting assignment cancellation process.
        /// </summary>
        public int DeviceAssignmentTimerCount { get; set; }

        /// <summary>
        /// Same as RaiseAssignmentCancellationMessage, except cancellation is by user
        /// </summary>
        /// <value></value>
        public bool RaiseAssignmentCancellationMessageByUser { get; set; }


        /// <summary>
        /// Gets or sets the alert message for _assignment cancellation_ dialog.
        /// </summary>
        /// <value>The assignment cancellation message.</value>
        public string AssignmentCancellationByUserMessage { get; set; }

        //NEW properties to raise _assignment cancel by timer_ dialog to send out to the devices once the time is up
        /// <summary>
        /// Cancel _assignment_ timer.
        /// </summary>
        public System.Threading.Timer AssignmentCancellationTimer { get; set; }
        /// <summary>
        /// Assignment cancel counter for timer.
        /// </summary>
        public int AssignmentCancellationTimerCount { get; set; }
        /// <summary>
        /// Property to invoke _assignment cancel by timer_ dialog.
        /// </summary>
        /// <value></value>
        public bool RaiseAssignmentCancellationByTimerMessage { get; set; }
        /// <summary>
        /// Gets or sets the alert message _assignment cancellation by timer_ dialog.
        /// </summary>
        /// <value>The assignment cancellation message.</value>
        public string AssignmentCancellationByTimerMessage { get; set; }

        /// <summary>
        /// Cancel message timer when message is raised to send to the devices after timer is up or device is removed .
        /// </summary>
        /// <value></value>
        public System.Threading.Timer AssignmentCancellationBytimerTimer { get; set; }
        /// <summary>
        /// Assignment timer counter when message is raised to send to the devices after timer is up or device is removed .
        /// </summary>
        /// <value></value>
        public int AssignmentCancellationByTimerCount { get; set; }

        /// <summary>
        /// Contains the Operator scanned details in fleet.
        /// </summary>
        /// <value></value>
        public V2PortalOperatorRecord ScannedOperatorDetails { get; set; }

        /// <summary>
        /// Performs operations on device removal
        /// Sets the need for raising a warning and assignment cancellation 
        /// if the operator has not confirmed the assignment.
        /// </summary>
        public void DeviceRemovedEventHandler();

        //Fleet Mode related
        /// <summary>
        /// Gets or sets a value indicating whether
        /// the device is present,
        /// and the communcation between portal and device is
        /// established, but yet to be assigned to an operator.
        /// </summary>
        /// <value><c>true</c> if [device queued in pool fleet mode]; otherwise, <c>false</c>.</value>
        public bool DeviceQueuedInPoolFleetMode { get; set; }

        /// <summary>
        /// Property to raise a message to end user when pool fleet mode is set, and
        /// he takes out a device which has an operator assigned but is not transferred.
        /// </summary>
        /// <value></value>
        public bool RaiseDeviceTakenOutMessage { get; set; }


        /// <summary>
        /// The message to raise when pool fleet mode is set, and
        /// he takes out a device which has an operator assigned but is not transferred.
        /// </summary>
        /// <value></value>
        public string DeviceTakenOutMessage { get; set; }

        /// <summary>
        /// Timer started when the device is taken out.
        /// </summary>
        public System.Threading.Timer DeviceTakenOutTimer { get; set; }

        /// <summary>
        /// Number of polls (unsuccessful) after which the device is considered to be lost.
        /// </summary>
        public int DeviceTakenOutTimerCount { get; set; }

        /// <summary>
        /// True if the device is/was taken out in pool fleet mode.
        /// If true, assigned operator details must be uploaded
        /// on removal, even if the operator does not 
        /// scan the device.
        /// </summary>
        public bool IsLostInPoolFleetMode { get; set; }

        /// <summary>
        /// Useful for keeping track of which record, operator
        /// or device is lost beyond may be recovery.
        /// </summary>
        public string LostDeviceInfo { get; set; }

        /// <summary>
        /// Indicates that the device sounder must be emitted or stopped
        /// It is reflected as Fleet mode must be on (in fleet mode
        /// and the inactive period has elapsed.)
        /// </summary>
        public bool EnableSounderForPoolFleetMode { get; set; }

        /// <summary>
        /// Flashes LED and sounds sounder in fleet mode.
        /// </summary>
        public void EnableSounderAndLed();

        /// <summary>
        /// Disable sounder and LED.
        /// </summary>
        public void DisableSounderAndLed();

        /// <summary>
        /// Lock object for access to the device COM port.
        /// </summary>
        public object LockDeviceComPort { get; set; }

        /// <summary>
        /// To keep track of whether its the operator ID that's scanned or any other ID 
        /// during the intransfer state
        /// flag is set to true on the operator ID scan and reset to false when forced cancel timer elapses
        /// </summary>
        public bool IsOperatorIdScanned { get; set; }

        /// <summary>
        /// To keep track sequence of operator scan and device removal in fleet mode
        /// flag is set to false on the operator ID scan and reset to true when force device status
        /// is already removed
        /// </summary>
        public bool IsDeviceRemovedFirst { get; set; }

        /// <summary>
        /// Gets or sets Mute Devices Timer
        /// </summary>
        /// <value></value>
        public AlveRio.Interfaces.ITimer MuteDevicesTimer { get; set; }

        /// <summary>
        /// Mute all the connected gas devices
        /// </summary>
        public void MuteConnectedDevices();

        /// <summary>
        /// Unmute the device in Connected mode for a New Manual scan
        /// </summary>
        public void UnmuteDevice();

        /// <summary>
        /// Gas product rank.
        /// </summary>
        public int Rank { get; set; }

        /// <summary>
        /// Gets or sets the battery level. 
        /// </summary>
        /// <value></value>
        public int BatteryLevel { get; set; }

        /// <summary>
        /// Gets or sets the battery level score. 
        /// </summary>
        /// <value>Non zero BatteryLevel gives BatteryLevelScore = 0 and vice versa.</value> 
        public int BatteryLevelScore { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this 
        /// <see cref="T:ConnectCore.Interfaces.IPortableDevice"/> is calibration overdue.
        /// </summary>
        /// <value><c>true</c> if is calibration overdue; otherwise, <c>false</c>.</value>
        /// <remarks>Note: this same portion of software is used by Connect+(Device).</remarks>
        public bool IsCalibrationOverdue { get; set; }

        /// <summary>
        /// Gets or sets the calibration overdue score.
        /// </summary>
        /// <value>0 if <see cref="IPortableDevice.IsCalibrationOverdue"/> is true, else 1.</value>
        /// <remarks>Calibration overdue score as defined in Connect+(Device).</remarks>
        public int CalibrationOverdueScore { get; set; }

        /// <summary>
        /// Gets or sets the number of months to cal due rank.
        /// </summary>
        /// <value>The number of months to cal due.</value>
        /// <remarks>This is as defined in Connect+(Device).</remarks>
        public int NumberOfMonthsToCalDue { get; set; }

        /// <summary>
        /// Gets a value indicating whether all tasks, their status update and device rank updated.
        /// </summary>
        /// <value><c>true</c> if all tasks complete; otherwise, <c>false</c>.</value>
        /// <remarks>To raise warnings on device, these must be true.</remarks>
        public bool AllTasksCompleteAndRankUpdated { get; set; }

        /// <summary>
        /// Closes the communications.
        /// </summary>
        public void CloseComms();

        /// <summary>
        /// Stops the mute devices timer.
        /// </summary>
        public void StopMuteDevicesTimer();

        /// <summary>
        /// Gets or sets the status of the User Interface.
        /// </summary>
        /// <value>The current status of the device.</value>
        public UIStatus UiStatus { get; set; }

        /// <summary>
        ///  //Gets or sets the value indicating whether
        /// on Circuit is turned off as per protect screen
        /// </summary>
        public bool IsDeviceInactive { get; set; }
        #endregion DeviceInterface


        /// <summary>
        /// True if started, even if event log size is zero.
        /// </summary>
        public bool HasEventLog { get; set; }

        /// <summary>
        /// Indicate the device onboarding for successfull add
        /// </summary>
        public bool EnableDeviceOnboarding { get; set; }

        /// <summary>
        /// Indicate the device is manual device onboarding
        /// </summary>
        public bool EnableManualDeviceOnboarding { get; set; }

        /// <summary>
        /// Indicates the device is Auto device onboarding
        /// </summary>
        public bool EnableAutomaticDeviceOnboarding { get; set; }

        /// <summary>
        /// Store the device onboarding status
        /// </summary>
        public DeviceOnboardingOperationStatus DeviceOnboardingOperationStatus { get; set; }
        /// <summary>
        /// Stores the resource id of the type of device added post onboarding
        /// </summary>
        public Guid DeviceTypeId { get; set; }


        /// <summary>
        /// Stores the AddDevice dto fetched from resource service which can help add device post onboarding
        /// </summary>
        public AddDeviceDto AddDeviceDtoForOnboarding { get; set; }

        /// <summary>
        /// Indicates successfull onboarding for a newly plugged device
        /// </summary>
        public bool IsDeviceOnboardingSuccessful { get; set; }
    }
}
