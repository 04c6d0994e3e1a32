using ConnectCore;
using ConnectCore.Interfaces;
using EvneLia.Helpers;
using AlveRio.Devices;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace AlveRio.DataLog
{
    /// <summary>
    /// This reads this single-channel detector's log files over Modbus into one flat byte buffer,
    /// one record per file. It then parses that buffer into timestamped readings for either portal.
    /// </summary>
    public class PortableGasmanDataLog : PortableBaseDeviceDataLogHandler
    {
        /// <summary>
        /// private variables
        /// </summary>
        private readonly NLog.Logger applicationLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Store a local copy of the modbus register map for use in logic
        /// </summary>
        Dictionary<ModbusRegisters, ushort> _modbusRegisterMap;

        /// <summary>
        /// Store a local copy of the app settings for use in logic
        /// </summary>
        private IAppSettings _appSettings;

        public PortableGasmanDataLog(IPortableCommunicator communicator, Dictionary<ModbusRegisters, ushort> modbusRegisterMap, string SerialNum, PortableProductType DeviceType, IAppSettings appSettings)
            : base(communicator, modbusRegisterMap, appSettings)
        {
            this._modbusRegisterMap = modbusRegisterMap;

            // The Gasman log size comes from the device's own counts, so it is flagged as known up
            // front.
            DataLogSizeKnown = true;
            SerialNumber = SerialNum;
            ProductType = DeviceType;
            _appSettings = appSettings;
        }

        /// <summary>
        /// Reads the Datalogs from the device on connected Serial Port
        /// </summary>
        /// <param name="reportBackStatus"></param>
        /// <param name="updateDataLogCount"></param>
        public override void ReadDataLogs(Action<string> reportBackStatus, Action<int> updateDataLogCount, object lockDeviceComPort)
        {
            applicationLogger.Debug("Trying to read data logs for " + SerialNumber);

            // A fresh list for every read, so bytes from an earlier run never reach this run's
            // records, and no earlier run's logs stay published.
            DataLogRawBytesList = new List<byte>();
            DataLogRawBytes = null;

            /*
             * Do the datalog read out initialization
             */
            try
            {
                // Readout must be initialized before the total count or any file can be read.
                InitDataLogReadOut(reportBackStatus, lockDeviceComPort);
                
                applicationLogger.Info("Initialized data logs readout for " + SerialNumber);
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Failed to initialize data logs readout for " + SerialNumber);
                throw;
            }

            /*
             * Get total number of datalogs in the device
             */
            try
            {
                TotalNumberOfDataLogs = GetTotalDataLogs(reportBackStatus, lockDeviceComPort);

                applicationLogger.Info($"Total data logs for {SerialNumber} is {TotalNumberOfDataLogs}");
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, $"Failed to read total number of data logs for {SerialNumber}");
                throw;
            }

            // A zero or negative total leaves DataLogRawBytes null, so ProcessDataLogs finds no
            // logs.
            if (TotalNumberOfDataLogs <= 0)
            {
                applicationLogger.Info($"No data logs to read for {SerialNumber}.");
                reportBackStatus("No data logs to read");
            }
            else
            {
                reportBackStatus("Reading Data logs");
                NumberOfDataLogsRead = 0;
                NumberOfDataLogsReadInPrevFile = 0;

                applicationLogger.Debug("Starting loop to read data logs for " + SerialNumber);
                try
                {
                    List<byte> datalog = new List<byte>();

                    while (true)
                    {
                        // The loop exits only here or in the end-of-all-files branch. The device's
                        // per-file count decides the way forward, not this total.
                        if (NumberOfDataLogsRead > TotalNumberOfDataLogs)
                        {
                            break;
                        }

                        /*
                         * Get the total number of data logs in current file in device
                         */
                        TotalEntriesToRead = GetDataLogCountInCurrentFile(lockDeviceComPort);

                        // The per-file count acts as a state code: below 100 means a partly filled
                        // current file, 100 to 199 means one file has ended, and 200 or more means
                        // every file has been read.
                        if (TotalEntriesToRead < 100)
                        {
                            // current data log file partially filled
                            byte[] currentFile;

                            lock (lockDeviceComPort)
                            {
                                // A fixed 40-register request is used for the partial file,
                                // whatever count was reported.
                                byte[] CurrentFileDataLogRequest = ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.DataLogsBufferStart], 40);
                                currentFile = Communicator.ReadFromDevice(CurrentFileDataLogRequest);
                            }

                            // strip first 3 bytes (addr, function and dataLength)
                            // strip lastbytes (2 bytes CRC)
                            currentFile = currentFile.Skip(3).SkipLast(2).ToArray();

                            // The count goes up by the reported number, not by the number of bytes
                            // received.
                            NumberOfDataLogsRead += TotalEntriesToRead;

                            foreach (byte Byte in currentFile)
                            {
                                datalog.Add(Byte);
                            }

                            updateDataLogCount(NumberOfDataLogsRead); // no of logs where bytes = 4*DATALOGSINBUFFER

                            // go to next file
                            NextLogsReadOut(lockDeviceComPort);
                        }
                        else if (TotalEntriesToRead >= 100 && TotalEntriesToRead < 200)
                        {
                            // 100 is the max data log number in one file
                            // we have reached end of a datalog file
                            applicationLogger.Info("Reached end of current log file for " + SerialNumber);
                            // This is the number of logs read since the previous file ended, which
                            // is used as this file's record count.
                            int currentFileLogCount = NumberOfDataLogsRead - NumberOfDataLogsReadInPrevFile;

                            if (TotalEntriesToRead > 100)
                            {
                                // read remaining data logs
                                int TotalRemaining = TotalEntriesToRead - 100;
                                int BytesToRead = TotalRemaining * 2;

                                byte[] CurrentFileDataLogRemaining;

                                lock (lockDeviceComPort)
                                {
                                    byte[] CurrentFileDataLogRemainingBytes = ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.DataLogsBufferStart], (ushort)BytesToRead);
                                    CurrentFileDataLogRemaining = Communicator.ReadFromDevice(CurrentFileDataLogRemainingBytes);
                                }

                                // strip first 3 bytes (addr, function and dataLength)
                                // strip lastbytes (2 bytes CRC)
                                CurrentFileDataLogRemaining = CurrentFileDataLogRemaining.Skip(3).SkipLast(2).ToArray();

                                NumberOfDataLogsRead += TotalRemaining;

                                // This is recomputed so the leftover entries also count toward
                                // this file's record.
                                currentFileLogCount = NumberOfDataLogsRead - NumberOfDataLogsReadInPrevFile;

                                foreach (byte Byte in CurrentFileDataLogRemaining)
                                {
                                    datalog.Add(Byte);
                                }
                            }

                            // For FW versions upto 1.4, the order of data logs storage is as follows:
                            // 1. Collect logs from all the sensors and store them in data log files in device memory
                            // 2. Store data log metadata for each data log file in IR buffer ( metadata includes: total logs in file, UID,type, threshold, logging interval of each sensor)

                            // For FW verisons > 1.4, the order of data logs storage is as follows:
                            // 1. Store data log metadata for each data log file in device memory
                            // 2. Collect logs from all the sensors and store them in data log files in IR buffer

                            // Hence only send back the datalogs read in read current log file call and not in the store metadata call
                            updateDataLogCount(NumberOfDataLogsRead); // no of logs beased on bytes = 400*DATALOGSINBUFFER

                            // Store Datalog metadata for current log file
                            StoreDataLogMetadata(datalog, currentFileLogCount, lockDeviceComPort);

                            // This marks where the next file's count starts from.
                            NumberOfDataLogsReadInPrevFile = NumberOfDataLogsRead;

                            // Reset Datalog list to have only datalog of next file
                            datalog = new List<byte>();
                            NextLogsReadOut(lockDeviceComPort);
                        }
                        else if (TotalEntriesToRead >= 200)
                        {
                            // 200 is the total number of datalog entries in one buffer
                            // update log uploading spinner
                            // read remaining datalogs and mark end of datalog read
                            int currentFileLogCount = NumberOfDataLogsRead - NumberOfDataLogsReadInPrevFile;

                            applicationLogger.Info("Reached end of all log files for " + SerialNumber);
                            if (TotalEntriesToRead > 200)
                            {
                                // Counts above 200 carry the leftover entries, two registers
                                // (4 bytes) each. For example, 230 gives 30 remaining, requested
                                // as 60.
                                int TotalRemaining = TotalEntriesToRead - 200;
                                int BytesToRead = TotalRemaining * 2;

                                byte[] CurrentFileDataLogRemaining;

                                lock (lockDeviceComPort)
                                {
                                    byte[] CurrentFileDataLogRemainingBytes = ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.DataLogsBufferStart], (ushort)BytesToRead);
                                    CurrentFileDataLogRemaining = Communicator.ReadFromDevice(CurrentFileDataLogRemainingBytes);
                                }

                                // strip first 3 bytes (addr, function and dataLength)
                                // strip lastbytes (2 bytes CRC)
                                CurrentFileDataLogRemaining = CurrentFileDataLogRemaining.Skip(3).SkipLast(2).ToArray();
                                foreach (byte Byte in CurrentFileDataLogRemaining)
                                {
                                    datalog.Add(Byte);
                                }

                                NumberOfDataLogsRead += TotalRemaining;

                                currentFileLogCount = NumberOfDataLogsRead - NumberOfDataLogsReadInPrevFile;
                            }

                            // For FW versions upto 1.4, the order of data logs storage is as follows:
                            // 1. Collect logs from all the sensors and store them in data log files in device memory
                            // 2. Store data log metadata for each data log file in IR buffer ( metadata includes: total logs in file, UID,type, threshold, logging interval of each sensor)

                            // For FW verisons > 1.4, the order of data logs storage is as follows:
                            // 1. Store data log metadata for each data log file in device memory
                            // 2. Collect logs from all the sensors and store them in data log files in IR buffer

                            // Hence only send back the datalogs read in read current log file call and not in the store metadata call
                            StoreDataLogMetadata(datalog, currentFileLogCount, lockDeviceComPort);
                            updateDataLogCount(NumberOfDataLogsRead); // no of logs beased on bytes = 800 * DATALOGSINBUFFER

                            // Copy all the datalog into RawDataLog byte array
                            DataLogRawBytes = new byte[DataLogRawBytesList.Count];
                            // This array is all that ProcessDataLogs parses. It holds only the
                            // bytes added through AddBytesToDataLogList.
                            DataLogRawBytes = DataLogRawBytesList.ToArray();

                            // Finished reading all datalogs for all the files, mark read datalog request as aborted
                            AbortDataLogRead(lockDeviceComPort);

                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Values are added only when the keys are absent, so figures recorded earlier
                    // by a lower layer are kept on rethrow.
                    if (!ex.Data.Contains("NumberOfDataLogsRead")) ex.Data.Add("NumberOfDataLogsRead", NumberOfDataLogsRead);

                    if (!ex.Data.Contains("TotalNumberOfDataLogs")) ex.Data.Add("TotalNumberOfDataLogs", TotalNumberOfDataLogs);

                    applicationLogger.Error(ex, "Failed during data logs reading process for " + SerialNumber);
                    throw;
                }
            }
        }

        /// <summary>
        /// This appends one complete file record to DataLogRawBytesList: the count, the readings,
        /// then UID, threshold, interval and last-log time.
        /// </summary>
        private void StoreDataLogMetadata(List<byte> rawDataBytes, int numberOfLogsToProcess, object lockDeviceComPort)
        {
            try
            {
                // store datalog count for each file in bytes
                if (rawDataBytes.Count > 0 && numberOfLogsToProcess > 0)
                {
                    // BitConverter uses the machine's byte order. ProcessDataLogs reads it back
                    // with BitConverter too, so both ends agree as long as they run on the same
                    // platform.
                    byte[] datalogCountInBytes = BitConverter.GetBytes(numberOfLogsToProcess); // 4 bytes
                    AddBytesToDataLogList(datalogCountInBytes);

                    AddBytesToDataLogList(rawDataBytes.ToArray());

                    // All four metadata reads share one lock, so another user of the port cannot
                    // interleave requests between them.
                    lock (lockDeviceComPort)
                    {
                        byte[] channel1UidRead = ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.UidInMetadata], 2);
                        byte[] channel1Uid = Communicator.ReadFromDevice(channel1UidRead);
                        // The reply has 3 header bytes and then two big-endian registers at bytes
                        // 3..6. Reversing them gives the little-endian order that
                        // BitConverter.ToUInt32/ToSingle expect when parsing.
                        byte[] channelOneUid = new byte[] { channel1Uid[6], channel1Uid[5], channel1Uid[4], channel1Uid[3] };
                        AddBytesToDataLogList(channelOneUid);

                        byte[] thresholdLevelRead = ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.ThresholdInMetadata], 2);
                        byte[] thresholdLevel = Communicator.ReadFromDevice(thresholdLevelRead);
                        byte[] channelOneThreshold = new byte[] { thresholdLevel[6], thresholdLevel[5], thresholdLevel[4], thresholdLevel[3] };
                        AddBytesToDataLogList(channelOneThreshold);

                        byte[] datalogIntervalRead = ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.DataLogPeriodInMetadata], 2);
                        byte[] datalogInterval = Communicator.ReadFromDevice(datalogIntervalRead);
                        byte[] channelOneDatalogInterval = new byte[] { datalogInterval[6], datalogInterval[5], datalogInterval[4], datalogInterval[3] };
                        AddBytesToDataLogList(channelOneDatalogInterval);

                        // The time of the last log becomes the file's Timestamp. Readings are
                        // later back-dated from it using the logging interval.
                        byte[] timeOfLastLogRead = ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.TimeOfLastLog], 2);
                        byte[] timeOfLastLog = Communicator.ReadFromDevice(timeOfLastLogRead);
                        byte[] TimeOfLastLog = new byte[] { timeOfLastLog[6], timeOfLastLog[5], timeOfLastLog[4], timeOfLastLog[3] };
                        AddBytesToDataLogList(TimeOfLastLog);
                    }
                }

            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, MethodBase.GetCurrentMethod().Name, new object[] { "Failed to store data log metadata for " + SerialNumber + "." });
                throw;
            }
        }

        /// <summary>
        /// Process datalogs from raw bytes into interpreted sensor values and timestamps
        /// </summary>
        /// <param name="reportBackStatus"></param>
        /// <param name="deviceConfig"></param>
        public override void ProcessDataLogs(Action<string> reportBackStatus, AlveRio.DeviceConfig.PortableBaseDeviceConfig deviceConfig)
        {
            applicationLogger.Info("Processing data logs for " + SerialNumber);
            reportBackStatus("Processing Data logs");

            // Clear old datalogs if any
            RawDataLogFiles = new List<RawDataLog>();
            DataLogFiles = new List<PortableBaseDeviceDataLogFile>();

            V15DataLogFiles = new List<V15PortableBaseDeviceDataLogFile>();

            int index = 0;

            try
            {
                // DataLogRawBytes is only set once ReadDataLogs reaches the end-of-all-files
                // branch.
                if (DataLogRawBytes != null && DataLogRawBytes.Length > 0)
                {
                    /*
                     * FIRST BREAK DOWN RAW DATALOGS INTO INDIVIDUAL LOG FILES
                     */
                    // BREAKDOWN RAW BYTES INTO RAWLOGS
                    do
                    {
                        // Create new Raw Log entry
                        RawDataLog singleRawDatalogFile = new RawDataLog();

                        // Get First 4 bytes to figure out numbber of logs
                        // Get number of logs
                        UInt16 numberOfLogs = BitConverter.ToUInt16(DataLogRawBytes, index);
                        singleRawDatalogFile.NumberOfLogs = numberOfLogs;

                        int bytesToSkip = numberOfLogs * 4;
                        byte[] arrayLogData = new byte[bytesToSkip];

                        index = index + 4;

                        // Copy data logs into separate byte[] array
                        Array.ConstrainedCopy(DataLogRawBytes, index, arrayLogData, 0, bytesToSkip);

                        singleRawDatalogFile.DataLogBytes = arrayLogData;


                        // move to metadata
                        index = index + bytesToSkip;

                        // Get channel one UID
                        singleRawDatalogFile.UidChannel1 = BitConverter.ToUInt32(DataLogRawBytes, index);
                        index = index + 4;

                        // Get channel one threshold
                        singleRawDatalogFile.ThresholdChannel1 = BitConverter.ToSingle(DataLogRawBytes, index);
                        index = index + 4;


                        // Get logging interval
                        singleRawDatalogFile.LoggingInterval = BitConverter.ToUInt32(DataLogRawBytes, index);
                        index = index + 4;

                        // Get Time stamp of the Data Log File ( = time that data log metadata (UID, threshold) was written into the device)
                        singleRawDatalogFile.Timestamp = BitConverter.ToUInt32(DataLogRawBytes, index);
                        index = index + 4;

                        // Finalize the file and add to List/Array
                        RawDataLogFiles.Add(singleRawDatalogFile);
                    } while (index < DataLogRawBytes.Length);

                    /*
                     * SECOND Interpret Data logs into actual sensor values and timestamps
                     */
                    if (_appSettings.AppIsUsingV2Portal) 
                    {
                        InterpretDataLogs(deviceConfig);
                    } 
                    else 
                    {
                        InterpretDataLogs();
                    }
                }
                else
                {
                    applicationLogger.Error("The DataLogRawBytes is null or empty, no data logs to process");
                }
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, MethodBase.GetCurrentMethod().Name, new object[] { "Failed to process data logs for " + SerialNumber + ". Aborting.." });
                throw;

            }
        }

        private void InterpretDataLogs()
        {
            applicationLogger.Debug("Interpreting data logs for " + SerialNumber);

            try
            {

                for (int pCount = 0; pCount < RawDataLogFiles.Count; pCount++)
                {
                    V15PortableBaseDeviceDataLogFile Pdatalog = new V15PortableBaseDeviceDataLogFile();

                    Pdatalog.ChannelInfo = V15GetChannelInfoForCurrentFile(RawDataLogFiles[pCount]); // Retrieve and store Channel Configuration
                    Pdatalog.CountOfLogsInCurrentFile = (uint)RawDataLogFiles[pCount].NumberOfLogs;  // Store no of logs in current datalog file
                    Pdatalog.DataLoggingInterval = RawDataLogFiles[pCount].LoggingInterval;
                    Pdatalog.GasLog = V15ComputeGasLogsFromRawData(RawDataLogFiles[pCount]);

                     V15DataLogFiles.Add(Pdatalog);
                }
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, MethodBase.GetCurrentMethod().Name, new object[] { "Failed to interpret data logs for " + SerialNumber + "." });
                throw;
            }
        }

        /// <summary>
        /// This builds the single-channel UID and threshold taken from the file's own metadata for
        /// the older portal.
        /// </summary>
        private List<V15GasLogChannelConfig> V15GetChannelInfoForCurrentFile(RawDataLog rawDataLogFile)
        {
            List<V15GasLogChannelConfig> currentGasLogConfig = new List<V15GasLogChannelConfig>();

            try
            {
                V15GasLogChannelConfig gasLogConfigChannel1 = new V15GasLogChannelConfig();
                gasLogConfigChannel1.UID = rawDataLogFile.UidChannel1;
                gasLogConfigChannel1.Threshold = rawDataLogFile.ThresholdChannel1;

                currentGasLogConfig.Add(gasLogConfigChannel1);
         
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, MethodBase.GetCurrentMethod().Name, new object[] { "Failed to get channel info for " + SerialNumber + "." });
                throw;
            }

            return currentGasLogConfig;
        }

        /// <summary>
        /// This turns a file's 4-byte readings into timestamped records rounded to two decimals,
        /// leaving out NaN readings.
        /// </summary>
        private List<DataLogRecord> V15ComputeGasLogsFromRawData(RawDataLog rawDataLog)
        {
            List<DataLogRecord> ComputedlogValues = new List<DataLogRecord>();

            applicationLogger.Debug("Interpreting data logs for " + SerialNumber);

            try
            {
                int index = 0;
                LastLogTimestampOfCurrentFile = rawDataLog.Timestamp;
                uint loggingInterval = rawDataLog.LoggingInterval;
                int noOfLogs = rawDataLog.NumberOfLogs;
                byte[] floatConvert = new byte[4];

                // Back-dates the first reading from the file's last-log time. With last = 10000,
                // interval = 60 and 100 logs, this gives first = 4000, and readings are stamped
                // 4000, 4060, ... 9940.
                FirstLogTimestampOfCurrentFile = (uint)(LastLogTimestampOfCurrentFile - (loggingInterval * noOfLogs));
                int logCount = 0;

                for (index = 0; index < (noOfLogs * 4); index += 4)
                {
                    DataLogRecord gasLog = new DataLogRecord();

                    Array.Copy(rawDataLog.DataLogBytes, index, floatConvert, 0, 4);

                    // Reverse array to get in corredt format
                    Array.Reverse(floatConvert, 0, 4);

                    // Round sensor reply to two decimal places
                    gasLog.Channel1Value = (float)Math.Round(BitConverter.ToSingle(floatConvert, 0), 2);

                    gasLog.Timestamp = (uint)(FirstLogTimestampOfCurrentFile + (loggingInterval * logCount));

                    // NaN readings are dropped, but logCount still advances below, so later
                    // readings keep their own time slot.
                    if (Double.IsNaN(gasLog.Channel1Value))
                    {
                        applicationLogger.Debug("Found nan value");
                    }
                    else
                    {
                        ComputedlogValues.Add(gasLog);
                    }

                    logCount++;
                }
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, MethodBase.GetCurrentMethod().Name, new object[] { "Failed to compute gas logs from raw data for " + SerialNumber + "." });
                throw;
            }

            return ComputedlogValues;
        }

        private void InterpretDataLogs(AlveRio.DeviceConfig.PortableBaseDeviceConfig deviceConfig)
        {
            applicationLogger.Debug("Interpreting data logs for " + SerialNumber);

            try
            {
                for (int pCount = 0; pCount < RawDataLogFiles.Count; pCount++)
                {
                    PortableBaseDeviceDataLogFile Pdatalog = new PortableBaseDeviceDataLogFile();

                    Pdatalog.channelConfigs = GetChannelInfoForCurrentFile(RawDataLogFiles[pCount], deviceConfig);
                    Pdatalog.gasLogs = ComputeGasLogsFromRawData(RawDataLogFiles[pCount]);

                    // Object is added to the List but new is created for evry mentioned iteration
                    // this isnt clearn up until the List is Cleared
                    DataLogFiles.Add(Pdatalog);
                }
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, MethodBase.GetCurrentMethod().Name, new object[] { "Failed to interpret data logs for " + SerialNumber + "." });
                throw;
            }
        }

        private List<GasLogChannelConfig> GetChannelInfoForCurrentFile(RawDataLog rawDataLogFile, AlveRio.DeviceConfig.PortableBaseDeviceConfig deviceConfig)
        {

            List<GasLogChannelConfig> currentGasLogConfig = new List<GasLogChannelConfig>();

            try
            {
                // Only channel 1 exists on this detector. The name and unit come from
                // deviceConfig, and the UID comes from the file's metadata.
                GasLogChannelConfig gasLogConfigChannel1 = new GasLogChannelConfig();
                gasLogConfigChannel1.sensorUid = rawDataLogFile.UidChannel1;
                gasLogConfigChannel1.sensorDisplayName = deviceConfig.Channel1Name;
                gasLogConfigChannel1.sensorUoM = deviceConfig.UnitChannel1;
                gasLogConfigChannel1.channelNumber = 1;

                // Object is added to the List but new is created for evry mentioned iteration
                // this isnt clearn up until the List is Cleared
                currentGasLogConfig.Add(gasLogConfigChannel1);
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, MethodBase.GetCurrentMethod().Name, new object[] { "Failed to get channel info for " + SerialNumber + "." });
                throw;
            }
           
                return currentGasLogConfig;
        }

        /// <summary>
        /// This does the same conversion as the V15 version, but returns each reading as a
        /// timestamp and value string pair.
        /// </summary>
        private List<List<string>> ComputeGasLogsFromRawData(RawDataLog rawDataLog)
        {
            List<List<string>> ComputedlogValues = new List<List<string>>();

            applicationLogger.Debug("Interpreting data logs for " + SerialNumber);
            
            try
            {
                int index = 0;
                LastLogTimestampOfCurrentFile = rawDataLog.Timestamp;
                uint loggingInterval = rawDataLog.LoggingInterval;
                int noOfLogs = rawDataLog.NumberOfLogs;
                byte[] floatConvert = new byte[4];

                // Same back-dating as the V15 path: last = 10000, interval = 60 and 100 logs give
                // a first time of 4000.
                FirstLogTimestampOfCurrentFile = (uint)(LastLogTimestampOfCurrentFile - (loggingInterval * noOfLogs));
                int logCount = 0;

                for (index = 0; index < (noOfLogs * 4); index += 4)
                {
                    // Channel data:   timestamp, value
                    // Channel 1
                    List<string> channel1Info = new List<string>();

                    Array.Copy(rawDataLog.DataLogBytes, index, floatConvert, 0, 4);

                    // Reverse array to get in corredt format
                    Array.Reverse(floatConvert, 0, 4);

                    // Round sensor reply to two decimal places
                    float ch1Value = (float)Math.Round(BitConverter.ToSingle(floatConvert, 0), 2);

                    uint offset = (uint)(FirstLogTimestampOfCurrentFile + (loggingInterval * logCount));

                    // NaN readings are skipped here too, and logCount still moves on so timestamps
                    // stay aligned with their slots.
                    if (Double.IsNaN(ch1Value))
                    {
                        applicationLogger.Debug("Found nan value");
                    }
                    else
                    {
                        // Store Observations into Channel data lists
                        channel1Info.Add(offset.ToString());
                        // Each entry is a pair of strings, the timestamp first and the rounded
                        // value second. ToString uses the current culture, so the decimal
                        // separator follows that culture.
                        channel1Info.Add(ch1Value.ToString());
                        ComputedlogValues.Add(channel1Info);
                    }

                    logCount++;
                }
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, MethodBase.GetCurrentMethod().Name, new object[] { "Failed to compute gas logs from raw data for " + SerialNumber + "." });
                throw;
            }

            return ComputedlogValues;
        }

        /// <summary>
        /// Any failure here is only logged, not rethrown, so a partly appended record would go on
        /// to the parser.
        /// </summary>
        protected virtual void AddBytesToDataLogList(byte[] rawBytes)
        {
            try
            {
                foreach (var rawByte in rawBytes)
                {
                    DataLogRawBytesList.Add(rawByte);
                }
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Error in adding raw bytes to DeviceConfigRawBytesList for " + SerialNumber);
            }

        }
    }
}
