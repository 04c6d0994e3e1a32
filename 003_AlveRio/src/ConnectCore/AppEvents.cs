/*
 * Declares the Prism event types that parts of the application publish and subscribe to through
 * IEventAggregator; each class is only a key, and its generic argument is the payload. Classes
 * deriving from plain PubSubEvent carry no payload, some events name a device by Guid, and others
 * pass the IPortableDevice itself. DeviceManager subscribes to four of these events and publishes
 * DeviceIsInactive.
 */
using Prism.Events;
using ConnectCore.Interfaces;
using System;

namespace ConnectCore
{
    public class AppInfoEvent : PubSubEvent<string> { }
    public class DeviceDisconnected : PubSubEvent<Guid> { }
    public class PendingLogsFoundEvent : PubSubEvent { }
    public class DevicesFoundEvent : PubSubEvent { }
    public class NewDeviceFoundEvent : PubSubEvent<IPortableDevice> { }
    /// <summary>
    /// Handled by DeviceManager.RemoveDevice, which stops the device and takes it out of the
    /// in-process lists.
    /// </summary>
    public class DeviceRemovedEvent : PubSubEvent<IPortableDevice> { }
    public class DeviceChangedEvent : PubSubEvent<Guid> { }
    /// <summary>
    /// Handled by DeviceManager.RefreshDeviceConnection, which restarts the device's poll timer.
    /// </summary>
    public class DeviceRefreshEvent : PubSubEvent<IPortableDevice> { }
    public class EventLogsParsingCompleted : PubSubEvent<Guid> { }
    public class ReadCalDueCompleted : PubSubEvent<Guid> { }
    public class ReadLastCalCompleted : PubSubEvent<Guid> { }
    public class AllExtractionTasksCompleted : PubSubEvent<Guid> { }
    public class AuthStatusChanged : PubSubEvent<bool> { }
    public class DataLogsParsingCompleted : PubSubEvent<Guid> { }
    public class DeviceConfigCompleted : PubSubEvent<Guid> { }
    public class GetOperatorsEvent : PubSubEvent<Object> {}
    public class OperatorIdEnteredEvent : PubSubEvent<string> { }
    public class SettingsChangedEvent : PubSubEvent { }
    public class CloseOnboardingDialog : PubSubEvent { }
    public class AssignmentFeedbackReceived : PubSubEvent<EvneLia.Helpers.AssignmentInfo> { }
    public class AssignmentConfirmed : PubSubEvent<IPortableDevice> { }
    public class AssignmentNegated : PubSubEvent<IPortableDevice> { }
    public class DeviceRemovedInPoolFleetMode : PubSubEvent<IPortableDevice> { }
    public class DeviceRemovedInPoolFleetModeTimerExpired : PubSubEvent<IPortableDevice> { }
    public class OperatorDetailsForScannedOperatorId : PubSubEvent<AlveRio.Core.GenericOperatorRecord> { }
    public class AssignmentModelForPoolFleetModeEvent : PubSubEvent<AlveRio.Core.PoolFleetModeAssignmentModel> { }
    /// <summary>
    /// Handled by DeviceManager.DeviceHealthChecker, which may add the device to the healthy pool
    /// fleet list.
    /// </summary>
    public class DeviceAllTasksComplete : PubSubEvent<IPortableDevice> { }
    public class DeviceTakenOutInPoolFleetMode : PubSubEvent<IPortableDevice> { }
    public class RemoveDeviceFromUiEvent : PubSubEvent<IPortableDevice> { }
    public class PoolFleetModeSettingChangedEvent : PubSubEvent { }
    public class DeviceLostInPoolFleetMode:PubSubEvent<IPortableDevice> { }
    public class LostDeviceInPoolFleetModeReturned:PubSubEvent<IPortableDevice> { }
    /// <summary>
    /// Carries no payload; DeviceManager.MuteDevices then calls MuteConnectedDevices on the devices
    /// in process.
    /// </summary>
    public class MuteDevicesSettingChanged : PubSubEvent { }
    /// <summary>
    /// Published by DeviceManager.UpdateDevicePortalFields when the portal reports the device
    /// status as "InActive".
    /// </summary>
    public class DeviceIsInactive:PubSubEvent<IPortableDevice> { }
    public class UserNotLoggedInEvent : PubSubEvent { }
    public class DeviceOnboardingTurnedOnEvent : PubSubEvent { }
    public class DeviceOnboardingTurnedOffEvent : PubSubEvent { }
    public class DeviceOnboardingNotAllowedEvent : PubSubEvent { }
    public class ManualDeviceOnboardingTurnedOnEvent : PubSubEvent { }
    public class AutomaticDeviceOnboardingTurnedOnEvent : PubSubEvent { }
    public class DeviceOnboardingPayloadCreatedEvent : PubSubEvent<IPortableDevice> { }
}
