/*
 * Polls a portable device on a timer and reports whether the expected device is still there, gone,
 * or replaced by another one. The constructor registers PollDevice as the timer's handler, and
 * Start and Stop only run or halt that timer. Each poll stops the timer, sets
 * HeartBeatCheckStatus, calls the poll-started callback, and scans the port under the shared lock
 * for up to two attempts. It then clears the flag and invokes one of the lost, alive or changed
 * handlers. Nothing in this class restarts the timer after a poll, so polling continues only if
 * some caller calls Start again.
 */
using ConnectCore.Interfaces;
using AlveRio.WorkFlow;
using NLog;
using Prism.Events;
using System;
using System.Linq;

namespace AlveRio.Devices
{
    public class DeviceHeartBeatChecker
    {
        /// <summary>
        /// Creates logger
        /// </summary>
        private readonly Logger applicationLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The event aggregator.
        /// </summary>
        private IEventAggregator _eventAggregator;

        /// <summary>
        /// The heart beat communicator
        /// </summary>
        private IPortableCommunicator _heartBeatCommunicator;

        private AlveRio.Interfaces.ITimer _heartBeatTimer;

        /// <summary>
        /// Device serialnumber
        /// </summary>
        private string _deviceSerialNumber;

        /// <summary>
        /// The device handle.
        /// </summary>
        private string _deviceHandle;

        /// <summary>
        /// Handler for lost signal from device
        /// </summary>
        private Action _deviceHeartBeatLostHandler;

        /// <summary>
        /// Handler for alive signal from device
        /// </summary>
        private Action _deviceHeartBeatAliveHandler;

        /// <summary>
        /// Handler for connecting a different device on the same port (RJ9.)
        /// </summary>
        private Action _deviceHeartBeatChangedHandler;

        /// <summary>
        /// The poll started notifier.
        /// </summary>
        private Action _pollStartedNotifier;

        /// <summary>
        /// The lock device com port.
        /// </summary>
        private Object _lockDeviceComPort;

        /// <summary>
        /// Gets the status of the heartbeat checker.
        /// </summary>
        public bool HeartBeatCheckStatus { get; private set; }

        /// <summary>
        /// Stores the dependencies and hooks PollDevice to the timer without starting it. The lock
        /// object comes from the caller so that other code using the same port can share it.
        /// </summary>
        public DeviceHeartBeatChecker(IEventAggregator eventAggregator, AlveRio.Interfaces.ITimer heartBeatTimer, IPortableCommunicator heartBeatCommunicator, string deviceSerialNumber, string deviceHandle, Action deviceHeartBeatLostHandler, Action deviceHeartBeatAliveHandler, Action deviceHeartBeatChangedHandler, Action PollStartedHandler, Object LockDeviceComPort)
        {
            _eventAggregator = eventAggregator;

            _heartBeatTimer = heartBeatTimer;

            _deviceHeartBeatLostHandler = deviceHeartBeatLostHandler;
            _deviceHeartBeatAliveHandler = deviceHeartBeatAliveHandler;
            _deviceHeartBeatChangedHandler = deviceHeartBeatChangedHandler;
            _heartBeatCommunicator = heartBeatCommunicator;

            _pollStartedNotifier = PollStartedHandler;
            _deviceSerialNumber = deviceSerialNumber;
            _deviceHandle = deviceHandle;

            _lockDeviceComPort = LockDeviceComPort;

            // From here on, each timer tick runs PollDevice, but only after Start has been called.
            _heartBeatTimer.RegisterHandler(PollDevice);
        }

        public void Start()
        {
            _heartBeatTimer.Start();
        }

        public void Stop()
        {
            _heartBeatTimer.Stop();
        }

        private void PollDevice()
        {
            // Halts the timer at the start of every poll; this method never restarts it.
            Stop();

            // Stays true for the whole scan, including retries. It is cleared after the loop
            // whatever the outcome, but before the result handler runs.
            HeartBeatCheckStatus = true;

            // Tells Handler which called me HeartBeatChecker.
            _pollStartedNotifier.Invoke();

            applicationLogger.Debug("Checking heartbeat for device on " + _heartBeatCommunicator.DeviceHandle);

            // Scan for a device
            PortableDeviceCandidate candidate = new PortableDeviceCandidate();


            const int DISCONNECTED = 0;
            const int ALIVE = 1;
            const int CHANGED = 2;

            // Stays DISCONNECTED unless a scan finds a device with a non-empty serial number, so
            // empty scans and exceptions both end in the lost handler.
            int state = DISCONNECTED;

            int retries = 2;

            // With retries at 2 this loop makes at most two attempts: 2>0 leaves 1, 1>0 leaves 0,
            // and 0>0 ends it. The failure log therefore shows attempt 1 and then 0.
            while (retries-- > 0)
            {
                try
                {
                    applicationLogger.Trace("Acquiring lock in poll");
                    bool deviceOnComPort;
                    // The lock covers only the port scan, not the logging or the handler calls.
                    lock (_lockDeviceComPort)
                    {
                        applicationLogger.Trace("Acquired lock in poll");


                        deviceOnComPort= candidate.ScanPortForDevice(_heartBeatCommunicator);
                    }

                    if ((deviceOnComPort) && (!string.IsNullOrEmpty(candidate.SerialNumber)))
                    {
                        // Both the serial number and the device handle must match. For example,
                        // the same serial on a different handle counts as CHANGED. Either result
                        // ends the retries at once.
                        if ((candidate.SerialNumber == _deviceSerialNumber) && (candidate.DeviceHandle == _deviceHandle))
                        {
                            state = ALIVE;
                            break;
                        }
                        else
                        {
                            state = CHANGED;
                            break;
                        }
                    }

                   
                }
                catch (Exception)
                {


                    // The exception is logged and swallowed, so a failing scan only uses up one
                    // attempt.
                    applicationLogger.Error($"Failed to check heartbeat for device {candidate?.SerialNumber}:{_heartBeatCommunicator.DeviceHandle} - Attempt {retries}");
                  
                }
            }
            HeartBeatCheckStatus = false;

            applicationLogger.Debug("Done checking heartbeat for device " + candidate?.SerialNumber + ":" + _heartBeatCommunicator.DeviceHandle);

            // Exactly one of the three handlers runs per poll, chosen by the final state.
            if (state == DISCONNECTED)
            {
                applicationLogger.Debug("Device lost. Calling lost handler");
                _deviceHeartBeatLostHandler.Invoke();
            }
            else if (state == ALIVE)
            {
                applicationLogger.Debug("Device is connected. Calling alive handler");
                _deviceHeartBeatAliveHandler.Invoke();
            }
            else if (state == CHANGED)
            {

                applicationLogger.Debug("Device is changed. Calling changed handler");
                _deviceHeartBeatChangedHandler.Invoke();
            }

            
        }
    }
}
