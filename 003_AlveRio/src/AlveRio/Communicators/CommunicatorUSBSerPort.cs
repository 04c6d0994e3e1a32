/*
 * Talks Modbus over a serial port held in one SerialPort object, set up in the constructor for 8
 * data bits, no parity, two stop bits, 1500 ms timeouts and 115200 baud. A caller sets
 * DeviceHandle, calls OpenDeviceHandle, exchanges frames through ReadFromDevice, its UInt16 and
 * UInt32 wrappers or WriteBytesToDevice, and ends with CloseDeviceHandle. ReadFromDevice writes
 * the request and polls the pending byte count. It passes a reply of the expected length to
 * CheckReceivedResponseFromDevice, which re-reads while the first byte is zero or the CRC fails.
 * Three failure flags record what went wrong and raise PropertyChanged, and most failures are
 * rethrown with port, baud and command details added to the exception's Data.
 */
using EvneLia.Helpers;
using AlveRio.Devices;
using ConnectCore;
using ConnectCore.Interfaces;
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using NLog;
using System.Runtime.CompilerServices;


namespace AlveRio.Communicators
{
    public class CommunicatorUSBSerPort : IPortableCommunicator, INotifyPropertyChanged
    {

        #region regionFields
        /// <summary>
        /// Created once in the constructor and shared by every method. The DeviceHandle and
        /// BaudRate setters write straight into it, so it must exist before either is set.
        /// </summary>
        private SerialPort serialPort;

        private bool _communicationFailureFromDeviceFlag;
        /// <summary>
        /// This property is set to true if device fails to respond with full response even after maximum retries.
        /// </summary>
        public bool CommunicationFailureFromDeviceFlag
        {
            // Every set raises PropertyChanged, even when the value does not change. Inside this
            // class the flag is only ever set to true after the constructor, so it stays raised
            // for the object's life.
            get => _communicationFailureFromDeviceFlag; set
            {
                _communicationFailureFromDeviceFlag = value;
                OnPropertyChanged();
            }
        }

        private bool _crcCheckFailureFlag;
        /// <summary>
        /// This property is set to true if response from device fails CRC16 check even after maximum retries.
        /// </summary>
        public bool CrcCheckFailureFlag
        {
            get => _crcCheckFailureFlag; set
            {
                _crcCheckFailureFlag = value;
                OnPropertyChanged();
            }
        }

        private bool _modbusExceptionFlag;
        /// <summary>
        /// This property is set when response from device has Modbus exception codes.
        /// </summary>
        public bool ModbusExceptionFlag
        {
            get => _modbusExceptionFlag; set
            {
                _modbusExceptionFlag = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null until DeviceHandle is assigned; the constructor does not set it, so
        /// OpenDeviceHandle rejects the object until a caller does.
        /// </summary>
        private string _deviceHandle;

        /// <summary>
        /// This is the port meant for communication with device.
        /// e.g COM3, or /dev/ttyUSB0 on Linux
        /// </summary>
        public string DeviceHandle
        {
            get => _deviceHandle; set
            {
                // With no serial port the value is dropped and the handle keeps its old value.
                if (serialPort == null)
                {

                }
                else
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        _deviceHandle = value;
                        // System.IO.Ports refuses a PortName change on an open port, so the handle
                        // should be changed only after CloseDeviceHandle.
                        serialPort.PortName = value;
                    }
                    else
                    {
                        throw new ArgumentException($"USB Serial port COM Port name cannot be null.");
                    }
                }
            }
        }


        private int _baudRate;

        /// <summary>
        /// Get/set the port' Baud rate.
        /// </summary>
        public int BaudRate
        {
            get => _baudRate; set
            {
                if (serialPort == null)
                {
                    //pass   
                }
                else
                {
                    // Accepts 1 to 115200 inclusive: for example 9600 is stored in both places,
                    // while 0 or 230400 throws and leaves the old rate in force.
                    if (value > 0 && value <= 115200)
                    {
                        _baudRate = value;
                        serialPort.BaudRate = value;
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException(nameof(BaudRate), value, "Invalid Baud rate");
                    }
                }
            }
        }

        /// <summary>
        /// The constructor sets this to false, and nothing else in this class reads or changes it.
        /// </summary>
        public bool IsVirtual { get; set; }

        private readonly NLog.Logger applicationLogger = LogManager.GetCurrentClassLogger();

        #endregion regionFields

        #region regionConstructorsAndFinalizers

        /// <summary>
        /// USB Ser port receive end.
        /// </summary>
        public CommunicatorUSBSerPort()
        {
            applicationLogger.Trace("Instantiating a new usb ser port object");
            try
            {
                IsVirtual = false;
                serialPort = new SerialPort()
                {
                    StopBits = StopBits.Two,
                    DataBits = 8,
                    Parity = Parity.None,
                    ReadTimeout = 1500,
                    WriteTimeout = 1500
                };
                // Assigned through the property rather than the field, so _baudRate and
                // serialPort.BaudRate start equal. It has to follow the SerialPort creation, or
                // the setter would skip both.
                BaudRate = 115200;
                // These sets go through the properties, but no handler can be attached yet while
                // the constructor runs, so no PropertyChanged reaches anyone.
                CommunicationFailureFromDeviceFlag = false;
                CrcCheckFailureFlag = false;
                ModbusExceptionFlag = false;
            }
            catch(Exception e)
            {
                applicationLogger.Error(e, "Failed to create usb ser port object");
                throw;
            }
        }

        #endregion regionConstructorsAndFinalizers
        #region regionProperties

        #endregion regionProperties

        #region regionMethods
        #region regionDeviceOperation

        public Dictionary<ModbusRegisters, ushort> ModbusMap { get; set; }

        public string DeviceName { get; set; }

        /// <summary>
        /// Returns true on every path: a failed Close is caught, logged with the port name and
        /// swallowed, so callers cannot learn of a failure from the result.
        /// </summary>
        public bool CloseDeviceHandle()
        {
            try
            {
                if (serialPort.IsOpen)
                {
                    serialPort.Close();
                    Thread.Sleep(300);
                }
            }
            catch(Exception e)
            {
                // IDictionary.Add throws on a key that is already present, so each Data entry here
                // and below is added only when absent, leaving an earlier value in place.
                if(!e.Data.Contains("COMPortName"))
                {
                    e.Data.Add("COMPortName", serialPort.PortName);
                }
                applicationLogger.Error(e, "Failed to close serial port");
            }
            return true;
        }

        /// <summary>
        /// Get a list of all handles available on the device.
        /// </summary>
        /// <returns></returns>
        public List<string> GetAllHandles(IAppSettings appSettings)
        {
            applicationLogger.Trace("Listing all handles available to scan");
            try
            {
                var ScanPorts = SerialPort.GetPortNames().ToList();

                applicationLogger.Trace("All Available handles: {@value1}", ScanPorts);

                appSettings.AvailableCOMPortsToScan = ScanPorts;
                applicationLogger.Trace("Scan all ports setting is {value1}", appSettings?.ScanAllPorts);

                if (!appSettings.ScanAllPorts)
                {
                    if (appSettings.SelectedCOMPortsToScan != null)
                        ScanPorts = ScanPorts.Intersect(appSettings.SelectedCOMPortsToScan).ToList();
                }

                applicationLogger.Trace("Valid and available handles to scan are: {@value1}", ScanPorts);
                return ScanPorts;
            }
            catch(Exception e)
            {
                // The settings in force are attached to the exception, which is rethrown with its
                // original stack.
                if(!e.Data.Contains("ScanAllPorts"))
                {
                    e.Data.Add("ScanAllPorts", appSettings.ScanAllPorts);
                }
                if(!e.Data.Contains("SelectedCOMPortsToScan"))
                {
                    e.Data.Add("SelectedCOMPortsToScan", appSettings.SelectedCOMPortsToScan);
                }
                applicationLogger.Error("Failed to configure ports to scan");
                throw;
            }
        }

        /// <summary>
        /// Get a list of all handles available on the device.
        /// </summary>
        /// <returns></returns>
        public List<string> GetAvailableHandles()
        {
            try
            {
                var ScanPorts = SerialPort.GetPortNames().ToList();          
                return ScanPorts;
            }
            catch(Exception e)
            {
                applicationLogger.Error("Failed to read all available ports to scan", e);
                throw;
            }
        }

        /// <summary>
        /// Open a port with DeviceHandle
        /// </summary>
        /// <returns>True if success</returns>


        public bool OpenDeviceHandle()
        {
            applicationLogger.Trace($"Trying to open device handle for usb ser port :{DeviceHandle}, Baud:{BaudRate}");
            // Checks the handle the DeviceHandle setter stored; a refused handle leaves none.
            // Only names beginning with COM, or /dev/ as Linux lists its ports, pass.
            if (string.IsNullOrEmpty(DeviceHandle) || !(DeviceHandle.StartsWith("COM") || DeviceHandle.StartsWith("/dev/")))
            {
                ArgumentException invalidComPortException = new ArgumentException("Invalid COMPort name.");
                if (!invalidComPortException.Data.Contains("COMPortName"))
                {
                    invalidComPortException.Data.Add("COMPortName", DeviceHandle);
                }
                throw invalidComPortException;
            }

            // The BaudRate setter keeps serialPort.BaudRate equal to the stored rate, so this
            // repeats its 1 to 115200 range check on the live port.
            if (serialPort.BaudRate <= 0 || serialPort.BaudRate > 115200)
            {
                ArgumentOutOfRangeException invalidBaudException = new ArgumentOutOfRangeException("Invalid Baud rate.");

                if (!invalidBaudException.Data.Contains("BaudRate"))
                {
                    invalidBaudException.Data.Add("BaudRate",serialPort.BaudRate);
                }
                throw invalidBaudException;
            }

            try
            {
                // Both values are applied to the port again before opening, so the port uses what
                // the properties hold at this moment.
                serialPort.PortName = DeviceHandle;
                serialPort.BaudRate = BaudRate;
                // An already open port is left as it is and the call still returns true.
                if (!serialPort.IsOpen)
                {
                    // Each real open waits 500 ms first.
                    Thread.Sleep(500);
                    serialPort.Open();
                    applicationLogger.Debug("Opened " + DeviceHandle);
                }

            }
            catch (Exception e)
            {
                // Open failures, such as a missing or busy port, get the port name and baud rate
                // attached and are rethrown after logging.
                if (!e.Data.Contains("COMPortName"))
                {
                    e.Data.Add("COMPortName", serialPort?.PortName);
                }
                if (!e.Data.Contains("BaudRate"))
                {
                    e.Data.Add("BaudRate", serialPort?.BaudRate);
                }
                applicationLogger.Error(e,"Failed to open serial port");
                throw;
            }
            applicationLogger.Trace($"Done trying to open device handle for usb ser port :{DeviceHandle}, Baud:{BaudRate}");

            return true;
        }

        #endregion regionDeviceOperation

        #region regionReadWrite
        
        /// <summary>
        /// A Modbus request needs at least 8 bytes: address, function, two start bytes, two count
        /// bytes and a two-byte CRC. ExpectedNumberOfBytes set to 0 means the reply length is
        /// worked out from the register count. The method returns the reply buffer once it passes
        /// the zero and CRC checks. Two silent passes end in a NullReferenceException, and every
        /// failure inside the try is logged and rethrown with details attached.
        /// </summary>
        public byte[] ReadFromDevice(byte[] command, int ExpectedNumberOfBytes = 0)
        {
            // Gives at most two send-and-poll passes; each pass sleeps about 1.25 s or more before
            // it gives up.
            int retry = 2;
            int interReadDelayTime = 250;//ms
            int interCommandDelayTime = 250;//ms

            applicationLogger.Trace("Reading from COM Port");
            // This check runs before the try, so the exception it throws is not logged by this
            // method.
            if (command.Length < 8)
            {
                ArgumentException e = new ArgumentException("Invalid Modbus command. Must at least 8 bytes.");

                if (!e.Data.Contains("CommandBytes"))
                {
                    e.Data.Add("CommandBytes", BitConverter.ToString(command));
                }
                throw e;
            }

            try
            {
                // Same bit wise mechanism for ModbusProtocol.ReadRegister
                byte[] readSizeArray = command.Skip(4).Take(2).Reverse().ToArray();
                applicationLogger.Trace("Read size from command is: {@value1}, {value2}", BitConverter.ToString(readSizeArray),DeviceHandle);

                // Bytes 4 and 5 hold the register count high byte first, and they are reversed for
                // BitConverter on a little-endian machine. For example, 00 0A gives 10 registers.
                int ReadSize = BitConverter.ToUInt16(readSizeArray);
                applicationLogger.Trace("{value1} Number of Registers to read is {value2}", DeviceHandle, ReadSize);

                // The value comes from a ushort, so only zero can reach this branch.
                if (ReadSize <= 0)
                {
                    ArgumentException e = new ArgumentException("Invalid Modbus command. Registers to read must be non-zero positive value");
                    if (!e.Data.Contains("CommandBytes"))
                    {
                        e.Data.Add("CommandBytes", BitConverter.ToString(command));
                    }
                    if (!e.Data.Contains("RegistersToRead"))
                    {
                        e.Data.Add("RegistersToRead", ReadSize);
                    }
                    applicationLogger.Error("Invalid number of registers to read");
                    throw e;
                }
                else
                {
                    int expectedNumberOfBytes;
                    if (ExpectedNumberOfBytes == 0)
                    {
                        // Each register takes two data bytes, plus address, function, byte count
                        // and two CRC bytes. For example, 10 registers gives 10*2+5 = 25 bytes.
                        expectedNumberOfBytes = (ReadSize * 2) + 5;
                    }
                    else
                    {

                        // A caller-supplied length replaces the computed one, for replies whose
                        // size does not follow from the register count.
                        expectedNumberOfBytes = ExpectedNumberOfBytes;
                    }
                    applicationLogger.Trace("{value1} Number of Bytes to read is {value2}", DeviceHandle, expectedNumberOfBytes);
                    applicationLogger.Trace($"Trying to read {expectedNumberOfBytes} bytes from {serialPort.PortName} at {serialPort.BaudRate}");

                    // One buffer is reused by every pass and by the short read below, so bytes
                    // from an earlier pass can remain in it.
                    var responseBytes = new byte[expectedNumberOfBytes];
                    

                    while (retry > 0)
                    {
                        // Clearing both buffers drops stale bytes from an earlier exchange, so the
                        // counts below refer only to this command.
                        serialPort.DiscardOutBuffer();
                        serialPort.DiscardInBuffer();
                        Thread.Sleep(interCommandDelayTime);
                        serialPort.Write(command, 0, command.Length);
                        applicationLogger.Trace("Sent command to Port " + serialPort.PortName + ": " + BitConverter.ToString(command));

                        // The pending count is checked 250, 500 and 750 ms after the write, and
                        // the first check that finds enough bytes decides the pass.
                        Thread.Sleep(interReadDelayTime);

                        //Condition to retry 0.5 more second in case there are less number of response bytes received
                        if (!(serialPort.BytesToRead < expectedNumberOfBytes))
                        {
                            // With more bytes than expected, all pending bytes are drained into a
                            // separate buffer and only logged. The pass does not succeed and moves
                            // on to the next timed check.
                            applicationLogger.Trace($"Received {serialPort.BytesToRead} bytes from {serialPort.PortName} in 1st attempt");
                            if (serialPort.BytesToRead > expectedNumberOfBytes)
                            {
                                var extraBytesBuffer = new byte[serialPort.BytesToRead];
                                serialPort.Read(extraBytesBuffer, 0, serialPort.BytesToRead);

                                applicationLogger.Warn("Extra bytes recd");
                                applicationLogger.Warn("Total bytes are " + BitConverter.ToString(extraBytesBuffer));

                            }
                            else
                            {
                                // At this point the pending count equals the expected length, so
                                // exactly one full reply is read into the buffer.
                                serialPort.Read(responseBytes, 0, serialPort.BytesToRead);
                                applicationLogger.Trace("Response bytes from {value1} are {value2}", serialPort.PortName, responseBytes);
                                // A reply that stays zero or fails the CRC sets its flag and
                                // throws; otherwise the loop ends and the buffer is returned.
                                CheckReceivedResponseFromDevice(responseBytes);
                                // Leaving the loop with break keeps retry above zero, which is
                                // what selects the return branch after the loop.
                                break;
                            }
                        }

                        // Second timed check, 500 ms after the write, handled exactly like the
                        // first.
                        Thread.Sleep(interReadDelayTime);
                        //Condition to retry 0.5 more second in case there are less number of response bytes received
                        if (!(serialPort.BytesToRead < expectedNumberOfBytes))
                        {

                            applicationLogger.Trace("Received response from " + serialPort.PortName + " in 2nd attempt");
                            if (serialPort.BytesToRead > expectedNumberOfBytes)
                            {
                                var extraBytesBuffer = new byte[serialPort.BytesToRead];
                                serialPort.Read(extraBytesBuffer, 0, serialPort.BytesToRead);
                                
                                applicationLogger.Warn("Extra bytes recd");
                                applicationLogger.Warn("Total bytes are " + BitConverter.ToString(extraBytesBuffer));

                            }
                            else
                            {
                                serialPort.Read(responseBytes, 0, serialPort.BytesToRead);
                                applicationLogger.Trace("Response bytes from {value1} are {value2}", serialPort.PortName, responseBytes);
                                CheckReceivedResponseFromDevice(responseBytes);
                                break;
                            }
                        }

                        // Third and last timed check, 750 ms after the write.
                        Thread.Sleep(interReadDelayTime);
                        //Condition to retry 0.5 more second in case there are less number of response bytes received
                        if (!(serialPort.BytesToRead < expectedNumberOfBytes))
                        {

                            applicationLogger.Trace("Received response from " + serialPort.PortName + " in 3rd attempt");
                            if (serialPort.BytesToRead > expectedNumberOfBytes)
                            {
                                var extraBytesBuffer = new byte[serialPort.BytesToRead];
                                serialPort.Read(extraBytesBuffer, 0, serialPort.BytesToRead);
                                               
                                applicationLogger.Warn("Extra bytes recd");
                                applicationLogger.Warn("Total bytes are " + BitConverter.ToString(extraBytesBuffer));
                                
                            }
                            else
                            {
                                serialPort.Read(responseBytes, 0, serialPort.BytesToRead);
                                applicationLogger.Trace("Response bytes from {value1} are {value2}", serialPort.PortName, responseBytes);
                                CheckReceivedResponseFromDevice(responseBytes);
                                break;
                            }
                        }

                        // A short reply, such as the five-byte Modbus exception (function byte
                        // with the high bit set, then the code), is read here so it can be checked.
                        serialPort.Read(responseBytes, 0, Math.Min(serialPort.BytesToRead, responseBytes.Length));
                        // A set high bit on the function byte marks an exception reply. For
                        // example, 01 83 02 carries code 2, which is logged as an illegal data
                        // address. The byte may still hold data from an earlier pass when nothing
                        // new arrived.
                        if ((responseBytes[1] & 0x80) != 0)
                        {
                            applicationLogger.Error("Modbus exception received");
                            ModbusExceptionFlag = true;
                            // Byte 2 becomes the low byte with a zero high byte, so on a
                            // little-endian machine the value equals that byte, for example 0x04
                            // giving 4.
                            byte[] errorBytes = new byte[2] { responseBytes[2], 0 };
                            short errorShort = BitConverter.ToInt16(errorBytes);
                            applicationLogger.Error($"The error code is {errorShort}");

                            // The switch only chooses the log text. The method does not throw
                            // here; it sets ModbusExceptionFlag and goes on to the next pass.
                            switch (errorShort)
                            {
                                case 1:
                                    applicationLogger.Error($"Illegal function, the error code is {errorShort}");
                                    break;
                                case 2:
                                    applicationLogger.Error($"Illegal data address, the error code is {errorShort}");
                                    break;
                                case 3:
                                    applicationLogger.Error($"Illegal data value, the error code is {errorShort}");
                                    break;
                                case 4:
                                    applicationLogger.Error($"Slave device failure, the error code is {errorShort}");
                                    break;
                                case 5:
                                    applicationLogger.Error($"Acknowledge, the error code is {errorShort}");                                   
                                    break;
                                case 6:
                                    applicationLogger.Error($"Slave device busy, the error code is {errorShort}");
                                    break;
                                case 7:
                                    applicationLogger.Error($"Negative acknowledge, the error code is {errorShort}");
                                    break;
                                case 8:
                                    applicationLogger.Error($"Memory parity error, the error code is {errorShort}");
                                    break;
                                case 10:
                                    applicationLogger.Error($"Gateway path unavailable, the error code is {errorShort}");
                                    break;
                                case 11:
                                    applicationLogger.Error($"Gateway target device failed" +
                                            $" to respond, the error code is {errorShort}");                                    
                                    break;
                                default:
                                    applicationLogger.Error($"In default case, the error code is {errorShort}");
                                    break;
                            }
                        }

                        applicationLogger.Debug($"Expected Response not received from {serialPort.PortName} Retry count is {retry} ");
                        Thread.Sleep(interCommandDelayTime);
                        // Reaching zero ends the loop with no valid reply.
                        retry -= 1;
                    }

                    // Retry drops to zero only when both passes end without a break, so reaching
                    // this branch means no usable reply arrived.
                    if (retry <= 0)
                    {
                        NullReferenceException e = new NullReferenceException("No response from device");
                        if (!e.Data.Contains("PortName"))
                        {
                            e.Data.Add("PortName", serialPort.PortName);
                        }
                        if (!e.Data.Contains("command"))
                        {
                            // The raw command array goes under this key, while the catch below
                            // adds a hex string under CommandBytes, so both keys appear.
                            e.Data.Add("command", command);
                        }
                        if(!e.Data.Contains("BaudRate"))
                        {
                            e.Data.Add("BaudRate", serialPort.BaudRate);
                        }
                        if(!e.Data.Contains("CommunicationFailureFromDeviceFlag"))
                        {
                            // The three flags record what, if anything, went wrong during the
                            // passes, for example ModbusExceptionFlag after an exception reply.
                            e.Data.Add("CommunicationFailureFromDeviceFlag", CommunicationFailureFromDeviceFlag);
                        }
                        if(!e.Data.Contains("CrcCheckFailureFlag"))
                        {
                            e.Data.Add("CrcCheckFailureFlag", CrcCheckFailureFlag);
                        }
                        if(!e.Data.Contains("ModbusExceptionFlag"))
                        {
                            e.Data.Add("ModbusExceptionFlag", ModbusExceptionFlag);
                        }
                        applicationLogger.Error(e, "Failed to read from serial port");
                        throw e;
                    }

                    else
                    {                        
                        // Holds a reply that passed the zero and CRC checks.
                        return responseBytes;
                    }
                }
            }
            catch(Exception e)
            {
                // Catches everything raised inside the try, including the no-response and
                // InvalidDataException failures, and adds the port details without overwriting
                // existing keys.
                if (!e.Data.Contains("COMPortName"))
                {
                    e.Data.Add("COMPortName", serialPort?.PortName);
                }
                if (!e.Data.Contains("BaudRate"))
                {
                    e.Data.Add("BaudRate", serialPort?.BaudRate);
                }
                if (!e.Data.Contains("CommandBytes"))
                {
                    e.Data.Add("CommandBytes", BitConverter.ToString(command));
                }
                applicationLogger.Error(e, "Failed to read from serial port");
                // A bare throw keeps the original stack trace.
                throw;
            }

        }

        /// <summary>
        /// Checks if the response bytes received from device are all zeros or facing crc errors
        /// </summary>
        /// <param name="responseBytes"></param>
        private void CheckReceivedResponseFromDevice(byte[] responseBytes)
        {
            // Runs on a buffer already filled with the expected number of bytes. It either
            // returns, with the buffer possibly replaced by a later full read, or throws
            // InvalidDataException after setting a flag.
            applicationLogger.Trace("Checking response bytes for 0s and CRC");

            bool isCrcSuccess;
            int interReadDelayTime = 250;//ms
            // Only the first byte is tested, so a reply whose first byte is nonzero goes straight
            // on to the CRC check.
            if (responseBytes[0] == 0)
            {
                // The loop runs for 5 down to 0, giving six re-reads a poll interval apart.
                int retryCount = 5;

                applicationLogger.Trace("Received all zeros, retrying now.");
                while (retryCount >= 0)
                {
                    // Only a whole reply replaces the buffer, so frames are not mixed. With less
                    // pending, the buffer stays unchanged.
                    Thread.Sleep(interReadDelayTime);
                    if (serialPort.BytesToRead >= responseBytes.Length)
                    {
                        serialPort.Read(responseBytes, 0, responseBytes.Length);
                    }
                    if (responseBytes[0] == 0)
                    {
                        retryCount--;
                    }
                    else
                    {
                        applicationLogger.Trace("Response bytes received.");
                        break;
                    }

                }
                // Both conditions hold only when all six re-reads, about 1.5 s in total, left the
                // first byte at zero.
                if (retryCount < 0 && responseBytes[0] == 0)
                {
                    applicationLogger.Debug("Received 0s in response bytes after retrying 5 times.");
                    // Recorded in the flag, and the read fails rather than return the zeros.
                    this.CommunicationFailureFromDeviceFlag = true;
                    throw new InvalidDataException("Received 0s in response bytes from device");
                }
            }

            // A buffer that was replaced during the zero retries is checked here in its new form.
            isCrcSuccess = ModbusProtocol.CheckResponse(responseBytes);

            //Compare calculated CRC with CRC from the device 

            if (isCrcSuccess)
            {
                //Do nothing. We got the proper response from the device. Control will return to calling method i.e ReadFromDevice.
                applicationLogger.Trace($"CRC check is {isCrcSuccess} for response bytes from device");
            }
            else
            {
                // Same six re-reads as above, testing the CRC after each one.
                int retryCount = 5;

                applicationLogger.Trace("CRC error, retrying now.");
                // With retryCount counting down from 5 to 0, this makes at most six re-reads,
                // about 1.5 s in total.
                while (retryCount >= 0)
                {                    
                    Thread.Sleep(interReadDelayTime);
                    if (serialPort.BytesToRead >= responseBytes.Length)
                    {
                        serialPort.Read(responseBytes, 0, responseBytes.Length);
                    }
                    // The CRC is tested again even when no new frame was read, in which case the
                    // result stays false.
                    isCrcSuccess = ModbusProtocol.CheckResponse(responseBytes);
                    if (!isCrcSuccess)
                    {
                        retryCount--;
                    }
                    else
                    {
                        applicationLogger.Trace("Response bytes received.");
                        break;
                    }

                }
                // Reached with both conditions true only after all six re-reads failed the CRC.
                if (retryCount < 0 && isCrcSuccess == false)
                {
                    applicationLogger.Debug("Failed crc check after retrying 5 times.");
                    // Again recorded in the flag, and the corrupt reply is not returned.
                    this.CrcCheckFailureFlag = true;
                    throw new InvalidDataException("Failed crc check on response bytes from device");
                }
            }
        }
        #endregion

        /// <summary>
        /// Uses the register count from the command to set the reply length. It takes the four data
        /// bytes after address, function and byte count and reverses them to read big-endian. For
        /// example, 00 01 00 02 gives 65538, with the first register as the high word.
        /// </summary>
        public uint ReadUInt32FromDevice(byte[] command)
        {
            try
            {
                byte[] responseBytes = ReadFromDevice(command);
                responseBytes = responseBytes.Skip(3).Take(4).Reverse().ToArray();

                uint response = BitConverter.ToUInt32(responseBytes);
                return response;
            }
            catch(Exception e)
            {
                // Failures from ReadFromDevice, already enriched with port details, are logged
                // again and rethrown unchanged.
                applicationLogger.Error("Failed to read uint32 from device", e);
                throw;
            }
        }

        /// <summary>
        /// Takes the two data bytes after the three header bytes, big-endian. For example, 01 F4
        /// gives 500.
        /// </summary>
        public ushort ReadUInt16FromDevice(byte[] command)
        {
            try
            {
                byte[] responseBytes = ReadFromDevice(command);
                responseBytes = responseBytes.Skip(3).Take(2).Reverse().ToArray();

                ushort response = BitConverter.ToUInt16(responseBytes);
                return response;
            }
            catch (Exception e)
            {
                applicationLogger.Error("Failed to read uint16 from device", e);
                throw;
            }
        }

        /// <summary>
        /// Sends the command and then clears the reply without checking it, so the result is true
        /// whenever nothing throws. Unlike ReadFromDevice, only the output buffer is cleared before
        /// the write, and the total wait is about 0.5 s to 1.25 s.
        /// </summary>
        public bool WriteBytesToDevice(byte[] command)
        {
            int interCommandDelayTime = 250; //ms
            // Gives at most three polls, 250 ms apart, after the drain.
            int retryCount = 3;            
            
            try
            {
                serialPort.DiscardOutBuffer();
                Thread.Sleep(interCommandDelayTime);

                serialPort.Write(command, 0, command.Length);
            
               
                byte[] drainBuffer = new byte[100];

                Thread.Sleep(interCommandDelayTime);
    
                // Drains up to 100 bytes pending 250 ms after the write into a scratch buffer that
                // is not used further; the checks below discard what is left.
                serialPort.Read(drainBuffer, 0, Math.Min(drainBuffer.Length, serialPort.BytesToRead));

                while (retryCount > 0)
                {
                    Thread.Sleep(interCommandDelayTime);
                    //Condition to retry 1 more second in case there no response bytes received
                    if (!(serialPort.BytesToRead < 8))
                    {
                        // Once at least 8 bytes are pending, everything left is discarded and
                        // polling stops early. Fewer bytes after all three polls are left in the
                        // input buffer for the next command.
                        serialPort.DiscardInBuffer();
                        applicationLogger.Warn("Serial port needed to be flushed more number of times", retryCount);
                        break;
                    }
                    retryCount--;
                }
                // No reply content is checked, so true only means the write and the reads did not
                // throw.
                return true;
            }
            catch (Exception e)
            {
                if (!e.Data.Contains("CommandBytes"))
                {
                    e.Data.Add("CommandBytes", BitConverter.ToString(command));
                }
                applicationLogger.Error("Failed to write data to device", e);
                throw;
            }

        }

        #endregion regionMethods

        #region regionEvents

        /// <summary>
        /// Raised by the three flag setters, with the property name supplied by CallerMemberName.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion regionEvents
    }
}
