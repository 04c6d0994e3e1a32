/*
 * Pairs an operator id entered in pool-fleet mode with a free device and runs the
 * confirm-or-cancel handshake for that pairing. The constructor subscribes to four events.
 * GetOperatorsEvent must deliver an operator list before any id can be resolved. ProcessOperatorId
 * reserves a device under _lockQueue by setting DeviceQueuedInPoolFleetMode, shows a confirmation
 * and starts a one-second timer. The reservation is then released by exactly one of three paths:
 * ConfirmAssignment, which calls the portal; NegateAssignment; or the timer reaching
 * ConfirmationTimeoutSeconds. Each outcome is reported through AssignmentFeedbackReceived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AlveRio.Core;
using AlveRio.Interfaces;
using AlveRio.PortalCommunication;
using AlveRio.V2;
using ConnectCore;
using ConnectCore.Interfaces;
using EvneLia.Helpers;
using GarleRex.PoolFleetMode.Interfaces;
using NLog;
using Prism.Events;

namespace GarleRex.PoolFleetMode
{
    /// <summary>
    /// Hears the operator ids entered in pool-fleet mode and the confirmations of the UI, and
    /// assigns the best free healthy device to the scanned operator through the operator services.
    /// </summary>
    public class PoolFleetModeManager : IPoolFleetModeManager
    {
        private readonly Logger applicationLogger = LogManager.GetCurrentClassLogger();
        private readonly IEventAggregator _eventAggregator;
        private readonly IAppSettings _appSettings;
        private readonly IGenericOperatorServices _operatorServices;
        private readonly IDeviceManager _deviceManager;
        /// <summary>
        /// Guards picking a device from HealthyDevicesForPoolFleetMode and removing one from it.
        /// Without it, two ids entered at the same moment could both reserve the same device.
        /// </summary>
        private readonly object _lockQueue = new object();

        /// <summary>
        /// Only one of these two lists is read, chosen by AppIsUsingV2Portal. Both stay null until
        /// GetOperatorsEvent is published, and until then every id gets the "not found" feedback.
        /// </summary>
        private List<V2PortalOperatorRecord> _v2OperatorsList;
        private PortalOperatorRecord _v15OperatorsList;

        /// <summary>
        /// Seconds an operator has to confirm before the assignment is cancelled.
        /// </summary>
        public int ConfirmationTimeoutSeconds { get; set; } = 30;

        public PoolFleetModeManager(IEventAggregator eventAggregator, IAppSettingsHandler appSettingsHandler,
            IGenericOperatorServices operatorServices, IDeviceManager deviceManager)
        {
            _eventAggregator = eventAggregator;
            _appSettings = appSettingsHandler.SettingsData;
            _operatorServices = operatorServices;
            _deviceManager = deviceManager;

            _eventAggregator.GetEvent<GetOperatorsEvent>().Subscribe(StoreOperatorsList);
            _eventAggregator.GetEvent<OperatorIdEnteredEvent>().Subscribe(ProcessOperatorId);
            // The handler is an async lambda, so the publisher does not wait for the portal calls
            // in ConfirmAssignment to finish.
            _eventAggregator.GetEvent<AssignmentConfirmed>().Subscribe(async device => await ConfirmAssignment(device));
            _eventAggregator.GetEvent<AssignmentNegated>().Subscribe(NegateAssignment);
        }

        /// <summary>
        /// Keeps the list TopBarViewModel fetched at sign-in: a V2 list or a V1.5 record.
        /// </summary>
        private void StoreOperatorsList(object operatorsList)
        {
            // A payload of any other type is ignored, and the previously stored list is kept.
            if (operatorsList is List<V2PortalOperatorRecord> v2List)
            {
                _v2OperatorsList = v2List;
            }
            else if (operatorsList is PortalOperatorRecord v15List)
            {
                _v15OperatorsList = v15List;
            }
        }

        private void ProcessOperatorId(string operatorId)
        {
            // Ids are ignored entirely when pool fleet mode is off, and blank ids are dropped.
            if (!_appSettings.PoolFleetMode || string.IsNullOrWhiteSpace(operatorId))
            {
                return;
            }
            // Trimmed because FindOperator compares the whole string, so a trailing space or
            // newline from a scanner would prevent a match.
            operatorId = operatorId.Trim();
            applicationLogger.Info("Operator id {value1} entered in pool fleet mode", operatorId);

            GenericOperatorRecord scannedOperator = FindOperator(operatorId, out V2PortalOperatorRecord v2Operator);
            if (scannedOperator == null)
            {
                SendFeedback("Operator " + operatorId + " not found on the portal", "Error");
                return;
            }

            IPortableDevice device;
            lock (_lockQueue)
            {
                // Takes the first device in list order that is neither reserved nor already
                // assigned. A null list is treated the same as having no free device.
                device = _deviceManager.HealthyDevicesForPoolFleetMode?
                    .FirstOrDefault(d => !d.DeviceQueuedInPoolFleetMode && !d.OperatorAssigned);
                if (device != null)
                {
                    // The flag is set inside the lock, so a concurrent call that takes the lock
                    // next skips this device.
                    device.DeviceQueuedInPoolFleetMode = true;
                }
            }
            if (device == null)
            {
                SendFeedback("No device available for operator " + scannedOperator.OperatorName, "Error");
                return;
            }

            device.ScannedOperatorInPoolFleetMode = scannedOperator;
            // ScannedOperatorDetails is null on the V1.5 portal, because FindOperator sets
            // v2Operator only for V2.
            device.ScannedOperatorDetails = v2Operator;
            device.IsOperatorIdScanned = true;
            device.EnableSounderForPoolFleetMode = true;
            device.EnableSounderAndLed();
            device.ConfirmationMessage = scannedOperator.OperatorName + ", please confirm device " + device.SerialNumber + ", then take it out.";
            // Stored now but shown only by DeviceRemovedEventHandler, if the device leaves before
            // it is confirmed.
            device.SecondConfirmationMessage = "Device " + device.SerialNumber + " was taken out before the assignment was confirmed, so it is not assigned.";
            device.RaiseConfirmationMessage = true;
            // The timer starts after DeviceQueuedInPoolFleetMode is set, so the first tick already
            // sees a pending reservation.
            StartConfirmationTimer(device);
        }

        private async Task ConfirmAssignment(IPortableDevice device)
        {
            GenericOperatorRecord scannedOperator = device?.ScannedOperatorInPoolFleetMode;
            // Drops confirmations for devices with nothing pending, such as a repeated
            // confirmation or one that arrives after a timeout or cancel has cleared the flags.
            if (device == null || !device.DeviceQueuedInPoolFleetMode || scannedOperator == null)
            {
                return;
            }
            // The timer is stopped before the portal is awaited, so a timeout cannot cancel an
            // assignment while it is in flight.
            StopConfirmationTimer(device);
            device.RaiseConfirmationMessage = false;
            device.DisableSounderAndLed();

            bool isSuccessful;
            try
            {
                if (_appSettings.AppIsUsingV2Portal)
                {
                    // Reading .Value on a missing GUID throws. That exception is caught below and
                    // reported as a failed assignment.
                    isSuccessful = await _operatorServices.AssignDeviceTask(device, scannedOperator.OperatorGuid.Value);
                    if (isSuccessful)
                    {
                        await _operatorServices.GetDeviceDataFromPortal(device);
                    }
                }
                else
                {
                    // On the V1.5 portal, OperatorId holds the operator's primary id, which
                    // FindOperator copied from OperatorPrimaryId.
                    isSuccessful = await _operatorServices.V15AssignDeviceTask(device, scannedOperator.OperatorId.Value);
                    if (isSuccessful)
                    {
                        await _operatorServices.V15GetDeviceDataFromPortal(device);
                    }
                }
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Failed to assign device {value1} in pool fleet mode", device.SerialNumber);
                isSuccessful = false;
            }

            // The reservation is cleared whatever the outcome. A failed device therefore becomes
            // selectable again, while a successful one leaves the list below.
            device.DeviceQueuedInPoolFleetMode = false;
            device.IsOperatorIdScanned = false;
            device.ScannedOperatorInPoolFleetMode = null;
            if (isSuccessful)
            {
                lock (_lockQueue)
                {
                    // The removal is done under the lock so that it cannot overlap the device
                    // search in ProcessOperatorId.
                    _deviceManager.HealthyDevicesForPoolFleetMode?.Remove(device);
                }
                SendFeedback("Device " + device.SerialNumber + " assigned to " + scannedOperator.OperatorName, "Info");
            }
            else
            {
                SendFeedback("Failed to assign device " + device.SerialNumber + " to " + scannedOperator.OperatorName, "Error");
            }
        }

        private void NegateAssignment(IPortableDevice device)
        {
            // A cancel is ignored when no assignment is pending on this device.
            if (device == null || !device.DeviceQueuedInPoolFleetMode)
            {
                return;
            }
            // The message is built before CancelAssignment clears ScannedOperatorInPoolFleetMode.
            // The ?. operator means a missing operator simply leaves the name blank.
            device.AssignmentCancellationByUserMessage = "Assignment of device " + device.SerialNumber + " to " +
                device.ScannedOperatorInPoolFleetMode?.OperatorName + " cancelled.";
            device.RaiseAssignmentCancellationMessageByUser = true;
            CancelAssignment(device);
        }

        private void ConfirmationTimerElapsed(IPortableDevice device)
        {
            // Runs on a thread-pool thread once per second and counts the elapsed seconds.
            device.DeviceAssignmentTimerCount++;
            // With a 30-second timeout, ticks 1 to 29 return here and the 30th tick cancels. A
            // tick that finds the reservation already cleared also returns.
            if (device.DeviceAssignmentTimerCount < ConfirmationTimeoutSeconds || !device.DeviceQueuedInPoolFleetMode)
            {
                return;
            }
            device.AssignmentCancellationByTimerMessage = "Device " + device.SerialNumber + " was not confirmed in time. Assignment cancelled.";
            device.RaiseAssignmentCancellationByTimerMessage = true;
            CancelAssignment(device);
        }

        /// <summary>
        /// Resets every pool-fleet field that ProcessOperatorId set, so the device can be reserved
        /// again by the next id.
        /// </summary>
        private void CancelAssignment(IPortableDevice device)
        {
            StopConfirmationTimer(device);
            device.RaiseConfirmationMessage = false;
            device.DisableSounderAndLed();
            device.EnableSounderForPoolFleetMode = false;
            device.IsOperatorIdScanned = false;
            device.ScannedOperatorInPoolFleetMode = null;
            device.ScannedOperatorDetails = null;
            device.DeviceQueuedInPoolFleetMode = false;
        }

        private void StartConfirmationTimer(IPortableDevice device)
        {
            device.DeviceAssignmentTimerCount = 0;
            // The first tick comes after 1000 ms and every following tick 1000 ms later. The timer
            // is stored on the device so that other paths can dispose it.
            device.DeviceAssignmentConfirmationTimer = new Timer(_ => ConfirmationTimerElapsed(device), null, 1000, 1000);
        }

        private static void StopConfirmationTimer(IPortableDevice device)
        {
            device.DeviceAssignmentConfirmationTimer?.Dispose();
            // Setting the field to null makes a second stop call do nothing.
            device.DeviceAssignmentConfirmationTimer = null;
        }

        /// <summary>
        /// Looks the id up in the list of the portal in use: the V2 operator's unique id, or the
        /// V1.5 operator id.
        /// </summary>
        private GenericOperatorRecord FindOperator(string operatorId, out V2PortalOperatorRecord v2Operator)
        {
            v2Operator = null;
            if (_appSettings.AppIsUsingV2Portal)
            {
                // V2 operators are matched on uniqueId, ignoring case. If two operators share an
                // id, the first one in the list wins.
                v2Operator = _v2OperatorsList?.FirstOrDefault(o => string.Equals(o.uniqueId, operatorId, StringComparison.OrdinalIgnoreCase));
                if (v2Operator == null)
                {
                    return null;
                }
                return new GenericOperatorRecord
                {
                    OperatorGuid = v2Operator.id,
                    OperatorUniqueId = v2Operator.uniqueId,
                    OperatorName = string.IsNullOrEmpty(v2Operator.fullName) ? v2Operator.firstName + " " + v2Operator.lastName : v2Operator.fullName,
                    OperatorEmail = v2Operator.email
                };
            }
            // V1.5 operators are matched on their OperatorId. The record's OperatorId is then
            // filled from OperatorPrimaryId, while the scanned id goes into OperatorUniqueId.
            OperatorModel v15Operator = _v15OperatorsList?.AvailableOperators?
                .FirstOrDefault(o => string.Equals(o.OperatorId, operatorId, StringComparison.OrdinalIgnoreCase));
            if (v15Operator == null)
            {
                return null;
            }
            return new GenericOperatorRecord
            {
                OperatorId = v15Operator.OperatorPrimaryId,
                OperatorUniqueId = v15Operator.OperatorId,
                OperatorName = v15Operator.OperatorName,
                OperatorEmail = v15Operator.Email,
                BusinessUnit = v15Operator.Area
            };
        }

        private void SendFeedback(string message, string messageType)
        {
            // messageType is "Info" for success and "Error" for a failure or a rejected id.
            _eventAggregator.GetEvent<AssignmentFeedbackReceived>().Publish(new AssignmentInfo { Message = message, MessageType = messageType });
        }
    }
}
