/*
 * Reads a portable device's data logs over Modbus through an IPortableCommunicator, with
 * subclasses supplying the actual read loop and processing. The protected helpers drive the
 * readout by writing a control value to the forward-read control register: 0x0001 starts the
 * readout, 0x0005 asks for the next set of logs and 0x0000 aborts it. Two further helpers each
 * read a single register: the total log size and the log count of the current file. Each helper
 * holds the caller's lock object only while it builds and sends its packet, so callers sharing
 * that object take turns on the port. Register addresses come from the map given to the
 * constructor, and any failure, including a missing map key, is logged and rethrown.
 */
using ConnectCore;
using ConnectCore.Interfaces;
using EvneLia.Helpers;
using AlveRio.DataLog;
using AlveRio.Devices;
using AlveRio.DeviceConfig;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using static ConnectCore.Constants;

namespace AlveRio.DataLog
{
    /// <summary>
    /// Abstract base for device-specific data log handlers, which implement ReadDataLogs and
    /// ProcessDataLogs on top of the protected readout helpers below.
    /// </summary>
    public abstract class PortableBaseDeviceDataLogHandler
    {
        readonly Logger applicationLogger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Maps each logical register to its device address, and every helper looks up its register
        /// here.
        /// </summary>
        private Dictionary<ModbusRegisters, ushort> _modbusRegisterMap;
        private int _totalNumberOfDataLogs;
        private uint _lastLogTimestampOfCurrentFile;
        private uint _firstLogTimestampOfCurrentFile;
        private uint _firstLogTimestampOfCurrentFileFromHeaderLog;
        private uint _firstLogTimestampOfCurrentFileFromFooterLog;
        private List<PortableBaseDeviceDataLogFile> DeviceDataLogFiles { get; set; }
        private int _numberOfDataLogsRead;
        private int _numberOfDataLogsReadInPrevFile;
        private int _totalEntriesToRead;
        private IAppSettings _appSettings;
        private int _dataLoggingIntervalOfCurrentFile;
        private int _countOfLogsInCurrentFile;

        /// <summary>
        /// If communicator is null, Communicator is left unassigned and must be set before any
        /// readout helper runs.
        /// </summary>
        public PortableBaseDeviceDataLogHandler(IPortableCommunicator communicator, Dictionary<ModbusRegisters, ushort> modbusRegisterMap, IAppSettings appSettings)
        {
            _modbusRegisterMap = modbusRegisterMap;
            _appSettings = appSettings;
            if (communicator != null)
            {
                Communicator = communicator;
            }

        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling setter's property name, so the setters below pass
        /// no argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new(propertyName));
        }

        /// <summary>
        /// JsonIgnore keeps the raw byte buffers out of System.Text.Json output, so only parsed log
        /// data is serialized.
        /// </summary>
        [JsonIgnore]
        public byte[] DataLogRawBytes { get; set; }
        [JsonIgnore]
        public List<byte> DataLogRawBytesList { get; set; }


        public string SerialNumber { get; set; }
        public List<PortableBaseDeviceDataLogFile> DataLogFiles { get; set; }

        public List<V15PortableBaseDeviceDataLogFile> V15DataLogFiles { get; set; }

        public List<RawDataLog> RawDataLogFiles { get; set; }
        /// <summary>
        /// Excluded from JSON because it is a live connection, not log data.
        /// </summary>
        [JsonIgnore]
        public virtual IPortableCommunicator Communicator { get; set; }

        public Guid DeviceGuid { get; set; }

        public PortableProductType ProductType { get; set; }

        /// <summary>
        /// Only this class or subclasses can set it, and GetTotalDataLogs reads the device only
        /// when it is true.
        /// </summary>
        public bool DataLogSizeKnown { get; protected set; }

        /// <summary>
        /// Each progress property below raises PropertyChanged on every assignment, even if the
        /// value is unchanged.
        /// </summary>
        public virtual int TotalEntriesToRead
        {
            get { return _totalEntriesToRead; }
            protected set { _totalEntriesToRead = value; OnPropertyChanged(); }
        }

        public virtual int TotalNumberOfDataLogs
        {
            get { return _totalNumberOfDataLogs; }
            protected set { _totalNumberOfDataLogs = value; OnPropertyChanged(); }
        }

        public virtual int NumberOfDataLogsRead
        {
            get { return _numberOfDataLogsRead; }
            protected set { _numberOfDataLogsRead = value; OnPropertyChanged(); }
        }

        public virtual int NumberOfDataLogsReadInPrevFile
        {
            get { return _numberOfDataLogsReadInPrevFile; }
            protected set { _numberOfDataLogsReadInPrevFile = value; OnPropertyChanged(); }

        }

        public virtual uint LastLogTimestampOfCurrentFile
        {
            get { return _lastLogTimestampOfCurrentFile; }
            protected set { _lastLogTimestampOfCurrentFile = value; OnPropertyChanged(); }
        }


        public virtual uint FirstLogTimestampOfCurrentFile
        {
            get { return _firstLogTimestampOfCurrentFile; }
            protected set { _firstLogTimestampOfCurrentFile = value; OnPropertyChanged(); }
        }

        public virtual uint FirstLogTimestampOfCurrentFileFromHeaderLog
        {
            get { return _firstLogTimestampOfCurrentFileFromHeaderLog; }
            protected set { _firstLogTimestampOfCurrentFileFromHeaderLog = value; OnPropertyChanged(); }
        }

        public virtual uint FirstLogTimestampOfCurrentFileFromFooterLog
        {
            get { return _firstLogTimestampOfCurrentFileFromFooterLog; }
            protected set { _firstLogTimestampOfCurrentFileFromFooterLog = value; OnPropertyChanged(); }
        }


        public virtual int DataLoggingIntervalOfCurrentFile
        {
            get { return _dataLoggingIntervalOfCurrentFile; }
            protected set { _dataLoggingIntervalOfCurrentFile = value; OnPropertyChanged(); }
        }

        public virtual int CountOfLogsInCurrentFile
        {
            get { return _countOfLogsInCurrentFile; }
            protected set { _countOfLogsInCurrentFile = value; OnPropertyChanged(); }
        }


        /// <summary>
        /// The lock object is passed through to the helpers, so one object must guard all traffic
        /// on the same port.
        /// </summary>
        public abstract void ReadDataLogs(Action<string> reportBackStatus, Action<int> UpdateDataLogCount, object lockDeviceComPort);
        /// <summary>
        /// Runs after ReadDataLogs, turning the collected logs into results using the device
        /// configuration.
        /// </summary>
        public abstract void ProcessDataLogs(Action<string> reportBackStatus, PortableBaseDeviceConfig deviceConfig);

        /// <summary>
        /// Reports status to the caller and then writes the big-endian value 1 (0x00, 0x01) to the
        /// forward-read control register. A failed write is logged and rethrown, so the caller must
        /// handle the aborted start.
        /// </summary>
        protected virtual void InitDataLogReadOut(Action<string> reportBackStatus, object lockDeviceComPort)
        {
            try
            {
                lock (lockDeviceComPort)
                {
                    byte[] reportValue = { 0x00, 0x01 };
                    reportBackStatus.Invoke("Starting to read data logs");


                    // Builds a write of one register, with reportValue supplying its two data
                    // bytes.
                    byte[] portWriteBytes = ModbusProtocol.ConstructWritePacket(_modbusRegisterMap[ModbusRegisters.DataLogReadFwdControl], 1, reportValue);
                    applicationLogger.Debug("Sending init data log readout command for " + SerialNumber + ".");
                    Communicator.WriteBytesToDevice(portWriteBytes);
                }
                // This logs after the lock is released, so the port is free before logging.
                applicationLogger.Debug("Sent data log readout command for " + SerialNumber + ".");
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, MethodBase.GetCurrentMethod().Name, "Failed to initialize data log readout. Aborting..");
                throw;
            }
            applicationLogger.Debug("Initialized log readout for " + SerialNumber + ".");
        }

        /// <summary>
        /// Writes 5 (0x00, 0x05) to the same control register used by InitDataLogReadOut, which
        /// asks the device for the next set of logs.
        /// </summary>
        protected virtual void NextLogsReadOut(object lockDeviceComPort)
        {
            applicationLogger.Trace("Next set of data logs readout for " + SerialNumber + ".");
            try
            {
                lock (lockDeviceComPort)
                {
                    byte[] reportValue = { 0x00, 0x05 };
                    byte[] portWriteBytes = ModbusProtocol.ConstructWritePacket(_modbusRegisterMap[ModbusRegisters.DataLogReadFwdControl], 1, reportValue);
                    Communicator.WriteBytesToDevice(portWriteBytes);
                }
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, MethodBase.GetCurrentMethod().Name, "Failed to enable next set of event logs readout. Aborting..");
                throw;
            }
            applicationLogger.Trace("Done with Next set of data logs readout for " + SerialNumber + ".");
        }


        /// <summary>
        /// Writes 0 to the forward-read control register to end the readout. Exceptions are
        /// rethrown, so an abort that fails reaches the caller.
        /// </summary>
        protected virtual void AbortDataLogRead(object lockDeviceComPort)
        {
            applicationLogger.Trace("Aborting data logs readout for " + SerialNumber + ".");
            try
            {
                lock (lockDeviceComPort)
                {
                    byte[] reportValue = { 0x0, 0x0 };

                    byte[] portWriteBytes = ModbusProtocol.ConstructWritePacket(_modbusRegisterMap[ModbusRegisters.DataLogReadFwdControl], 1, reportValue);
                    Communicator.WriteBytesToDevice(portWriteBytes);
                }
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, MethodBase.GetCurrentMethod().Name, "Failed to abort data logs readout. Aborting..");
                throw;
            }
            applicationLogger.Trace("Done with aborting data logs readout for " + SerialNumber + ".");
        }

        /// <summary>
        /// Returns the device's total log size, or 0 without contacting the device when
        /// DataLogSizeKnown is false. A 0 result therefore means either an unknown size or five
        /// zero reads in a row.
        /// </summary>
        protected virtual int GetTotalDataLogs(Action<string> reportBackStatus, object lockDeviceComPort)
        {
            applicationLogger.Debug("Trying to read data log size for " + SerialNumber);
            ushort dataLogSize = 0;
            try
            {

                if (DataLogSizeKnown)
                {
                    lock (lockDeviceComPort)
                    {

                        applicationLogger.Trace("Sending data log size read command for " +  SerialNumber);
                        var portWriteBytesDataLogSize = ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.DataLogSize], 1);
                        // A zero reading counts as not ready yet. The loop makes up to five reads
                        // with a 500 ms pause after each miss, including the last one, so five
                        // misses hold the port lock for about 2.5 seconds.
                        for (int attempt = 0; attempt < 5; attempt++)
                        {
                            dataLogSize = Communicator.ReadUInt16FromDevice(portWriteBytesDataLogSize);
                            // The attempt number is logged zero-based, so success on the first
                            // read logs attempt 0.
                            if (dataLogSize > 0) { applicationLogger.Trace($"Succeeded in reading data log size for {SerialNumber} in attempt {attempt}"); break; }
                            Thread.Sleep(500);
                        }
                    }
                    // The logged size is whatever the loop ended with, which is 0 when every
                    // attempt failed.
                    applicationLogger.Debug($"Data log size for {SerialNumber} is {dataLogSize}");
                }
                else
                {
                    applicationLogger.Debug("Data log size is unknown for " + SerialNumber);
                }


            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, MethodBase.GetCurrentMethod().Name, "Failed to read data log size.");
                throw;
            }
            applicationLogger.Debug("Finished reading data log size for " + SerialNumber);
            return dataLogSize;

        }

        /// <summary>
        /// Reads the log count of the file currently being read, with a single read, no retry and
        /// no DataLogSizeKnown check. The unsigned 16-bit value is returned widened to int, so it
        /// ranges from 0 to 65535.
        /// </summary>
        protected int GetDataLogCountInCurrentFile(object lockDeviceComPort)
        {
            applicationLogger.Trace("Getting data log count in current file for " + SerialNumber + ".");
            ushort dataLogCount = 0;
            try
            {

                lock (lockDeviceComPort)
                {
                    var portWriteBytesDataLogCount = ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.DataLogCount], 1);
                    dataLogCount = Communicator.ReadUInt16FromDevice(portWriteBytesDataLogCount);
                }

            }
            catch (Exception ex)
            {

                applicationLogger.Error(ex, MethodBase.GetCurrentMethod().Name, "Failed to get data log count of current file for " + SerialNumber);
                throw;
            }
            applicationLogger.Trace($"Done with getting data log count: {dataLogCount} in current file for {SerialNumber}.");

            return dataLogCount;
        }


    }
}
