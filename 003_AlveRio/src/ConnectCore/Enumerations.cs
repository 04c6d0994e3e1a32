/*
 * Enumerations shared by the ConnectCore and AlveRio code: product and module types, register
 * names, event types, and the status values that device, portal, data-log, UI, connection,
 * scanning and onboarding state move through. None set explicit values, so each member's value is
 * its position counting from 0. Inserting or reordering members changes the numbers of every
 * member after it.
 */
using System.IO.Ports;

namespace ConnectCore
{
    public enum EventLogType
    {
        Alarm1,
        Alarm2,
        Fault,
        CalibrationSuccess,
        CalibrationFail,
        Configuration,
    }
    /// <summary>
    /// CommunicatorVirtual compares these names, upper-cased, with the ProductType text of a
    /// virtual device file. Gasman and Tetra3 get 10-byte event records, T4 and the rest 36-byte
    /// ones, so renaming a member changes that choice.
    /// </summary>
    public enum PortableProductType
    {
        Tetra3,
        T4,
        Gasman,
        Gaspro,
        Multi,
        GasProBDM,
    }

    /// <summary>
    /// Logical register names used as keys of IPortableCommunicator.ModbusMap, which gives each one
    /// a device register number; CommunicatorVirtual looks up EventLogSize, EventLogReadFwdControl
    /// and EventLogsBufferStart.
    /// </summary>
    public enum ModbusRegisters
    {
        InstrumentTime,
        CalibrationDue,
        LastCalibrated,
        EventLogSize,
        EventLogReadFwdControl,
        EventLogsBufferStart,
        ModuleType,
        ClearEventLogs,
        NumberOfActiveChannels,
        ThresholdEnable,
        LoggingInterval,
        SelectedChannel,
        SelectedChannelDisplayUnit,
        Alarm1Level,
        Alarm1Type,
        Alarm2Level,
        Alarm2Type,
        LoggingThresholdValue,
        UID,
        Name,
        Unit,
        DataLogReadFwdControl,
        DataLogsBufferStart,
        DataLogSize,
        DataLogCount,
        ClearDataLogs,
        DataLogPeriodInMetadata,
        UidInMetadata,
        ThresholdInMetadata,
        TimeOfLastLog,
        UidChannel1,
        UidChannel2,
        UidChannel3,
        UidChannel4,
        ThresholdChannel1,
        ThresholdChannel2,
        ThresholdChannel3,
        ThresholdChannel4,
        TestTuneRegister,
        TestLedRegister,
        MuteDeviceRegister,
        ProtectRegister,
        BatteryLevelRegister
    }
    /// <summary>
    /// Same members in the same order as Tetra3ModuleType, so equal names have equal numeric
    /// values.
    /// </summary>
    public enum GasmanModuleType
    {
        NoModule,
        FlammableLEL,
        Toxic,
        Oxygen,
        FlammableVol,
    }
    public enum Tetra3ModuleType
    {
        NoModule,
        FlammableLEL,
        Toxic,
        Oxygen,
        FlammableVol,
    }
    public enum Tetra3SubModuleType
    {
        StandardNonIR,
        IR
    }
    public enum DeviceTaskType
    {
        DeviceBasicInfo,
        SyncDeviceTime,
        EventLogParsing,
        EventLogUpload,
        CalDueRead,
        CalDueUpload,
        LastCalRead,
        LastCalUpload,
        DataLogRead,
        DataLogUpload

    }
    public enum DeviceOperationStatus
    {
        NotStarted,
        InProgress,
        FailedProcess,
        FailedExtraction,
        CompletedAlarmsFaultsPresent,
        CompletedNoAlarmsFaults
    }
    /// <summary>
    /// Members are separate values even where names are close, such as Completed and Success or
    /// InProgress and InProcess, so code comparing statuses must name the exact member.
    /// </summary>
    public enum PortalOperationStatus
    {
        NotStarted,
        InProgress,
        Completed,
        Failed,
        NotAttempted,
        Error,
        Unknown,
        InProcess,
        NoDataToUpdate,
        UnknownError,
        NoDataAvailable,
        Success,
    }
    public enum DataLogOperationStatus
    {
        NotStarted,
        InProgress,
        Failed,
        Completed,
    }
    /// <summary>
    /// whether the device came from connips.virtual or comport
    /// </summary>
    public enum PortableDeviceType
    {
        Physical,
        Virtual,
        PendingFile,
        MultiColl_V1
    }
    public enum UIStatus
    {
        Added,
        RemovalInProgress,
        Removed,
        Normal
    }
    public enum DeviceConnectionStatusType
    {
        Removed,
        Connected,
        Lost,
        PermanentlyLost
    }
    public enum ScanningMode
    {
        Auto,
        
        Manual,
    }
    public enum ScanningStates
    {
        Scanning,

        NotScanning
    }
    public enum DeviceOnboardingOperationStatus
    {
        NotStarted,
        OnboardingInProgress,
        CompletedOnboarding,
        CompletedOnboardingSuccess,
        CompletedOnboardingFailed,
        Active,
        AwaitingConfirmation,
        InProcess,
        Completed,
        WindowClosing,
        Failed
    }
}
