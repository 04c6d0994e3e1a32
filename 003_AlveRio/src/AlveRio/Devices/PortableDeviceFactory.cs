/*
 * Builds device objects for portable instruments, either from a live connection candidate or from
 * a pending log file waiting for upload. Both public entry points store the settings in a shared
 * field and then call one private builder. The builder picks the concrete class by exact device
 * name and sets product type, serial number and device kind on it. An unrecognised name gives null
 * rather than an exception. Construction failures are logged, annotated and rethrown.
 */
using EvneLia.Helpers;
using AlveRio.Core;
using AlveRio.WorkFlow;
using ConnectCore;
using ConnectCore.Interfaces;
using Prism.Events;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace AlveRio.Devices
{
    public class PortableDeviceFactory
    {
        /// <summary>
        /// Set by each public entry point before CreateDevice runs, which passes it to every device
        /// constructor; each call overwrites the value left by the previous one.
        /// </summary>
        private IAppSettings _appSettings;
        private readonly NLog.Logger applicationLogger = NLog.LogManager.GetCurrentClassLogger();
        public IPortableDevice CreatePortableDevice(IEventAggregator eventAggregator, IAppSettings appSettings, PortableDeviceCandidate deviceCandidate, IPortableCommunicator communicator)
        {
            _appSettings = appSettings;

            var deviceName = deviceCandidate.DeviceName;
            var serialNumber = deviceCandidate.SerialNumber;

            // The communicator gets the candidate's handle and baud rate before the device is
            // built around it, so the device receives an already configured communicator.
            communicator.DeviceHandle = deviceCandidate.DeviceHandle;
            communicator.BaudRate = deviceCandidate.BaudRate;

            IPortableDevice device = null;

            PortableDeviceType portableDeviceType;

            // The device kind follows the communicator: a virtual communicator gives a Virtual
            // device, and anything else gives Physical.
            if (communicator.IsVirtual)
            {
                portableDeviceType = PortableDeviceType.Virtual;
            }
            else
            {
                portableDeviceType = PortableDeviceType.Physical;
            }

            try
            {
                device = CreateDevice(eventAggregator, deviceName, serialNumber, portableDeviceType, communicator);
                return device;
            }
            catch (Exception ex)
            {
                // CreateDevice has already logged and annotated the exception; here it is only
                // echoed to the console and rethrown unchanged.
                Console.WriteLine(ex);
                throw;
            }
        }

        /// <summary>
        /// Builds a PendingFile device with no communicator, since CreateDevice's communicator
        /// parameter defaults to null; name and serial number come from the log file handler.
        /// </summary>
        public IPortableDevice CreatePendingUploadDevice(IEventAggregator eventAggregator, LogFileHandler pendingLogFileHandler, IAppSettings appSettings)
        {
            var deviceName = pendingLogFileHandler.DeviceName;
            var serialNumber = pendingLogFileHandler.SerialNumber;

            PortableDeviceType portableDeviceType = PortableDeviceType.PendingFile;

            _appSettings = appSettings;

            IPortableDevice device = CreateDevice(eventAggregator, deviceName, serialNumber, portableDeviceType);
            return device;
        }

        /// <summary>
        /// Matching is exact and case-sensitive. A name outside the four cases leaves the result
        /// null, which is logged as an error and returned rather than thrown.
        /// </summary>
        private IPortableDevice CreateDevice(IEventAggregator eventAggregator, string DeviceName, string SerialNumber, PortableDeviceType deviceType, IPortableCommunicator communicator = null)
        {
            IPortableDevice portableDevice = null;

            applicationLogger.Debug("Trying to create device object for " + DeviceName + " and " + SerialNumber);
            try
            {
                switch (DeviceName)
                {
                    case "Gasman":
                        portableDevice = new PortableGasman(eventAggregator, communicator, _appSettings);
                        portableDevice.ProductType = PortableProductType.Gasman;
                        portableDevice.SerialNumber = SerialNumber;
                        portableDevice.DeviceType = deviceType;
                        break;

                    case "Tetra3":
                        portableDevice = new PortableTetra3(eventAggregator, communicator, _appSettings);
                        portableDevice.ProductType = PortableProductType.Tetra3;
                        portableDevice.SerialNumber = SerialNumber;
                        portableDevice.DeviceType = deviceType;
                        break;

                    case "T4":
                        portableDevice = new PortableT4(eventAggregator, communicator, _appSettings);
                        portableDevice.ProductType = PortableProductType.T4;
                        portableDevice.SerialNumber = SerialNumber;
                        portableDevice.DeviceType = deviceType;
                        break;

                    case "Gas-Pro":
                        portableDevice = new PortableGasPro(eventAggregator, communicator, _appSettings);
                        portableDevice.ProductType = PortableProductType.Gaspro;
                        portableDevice.SerialNumber = SerialNumber;
                        portableDevice.DeviceType = deviceType;
                        break;

                }
            }
            catch (Exception ex)
            {
                // Name and kind are added to the exception's Data only when the key is absent,
                // because adding a duplicate key would throw from inside the catch.
                if (!ex.Data.Contains("RequestedDeviceName"))
                    ex.Data.Add("RequestedDeviceName", DeviceName);

                if (!ex.Data.Contains("RequestedDeviceType"))
                    ex.Data.Add("RequestedDeviceType", deviceType);

                applicationLogger.Error( ex, "Failed to create device object");
                throw;
            }
            if (portableDevice != null)
            {
                applicationLogger.Info($"Created device object for {portableDevice?.SerialNumber}:{portableDevice?.ProductType}:{portableDevice?.DeviceType} on {portableDevice?.DeviceHandle}");
            }
            else
            {
                // The communicator is null for pending-file devices, so the null-conditional keeps
                // this log line from throwing.
                applicationLogger.Error("Failed to create device object for device on " + communicator?.DeviceHandle);
            }
           

            return portableDevice;
        }
    }
}
