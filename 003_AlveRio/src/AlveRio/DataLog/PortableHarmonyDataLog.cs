/*
 * Reads a portable device's gas data log through a shared communicator and turns it into per-file
 * channel settings and timestamped channel readings. ReadDataLogs goes first: it sets up the
 * readout, then reads blocks of five 36-byte records under the caller's port lock until it meets a
 * record whose first byte is 10, and stores the kept records in DataLogRawBytes. ProcessDataLogs
 * then walks that buffer one record at a time. It hands each record to InterpretDataLogs or
 * V15InterpretDataLogs, depending on AppIsUsingV2Portal, and starts a new file after every type 3
 * footer. The interpreters pass the header timestamp, the interval and the channel units to the
 * footer step through handler properties and the shared deviceConfig.
 */
using EvneLia;
using EvneLia.Helpers;
using AlveRio.DeviceConfig;
using AlveRio.Devices;
using ConnectCore;
using ConnectCore.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace AlveRio.DataLog
{
    /// <summary>
    /// Builds on PortableBaseDeviceDataLogHandler. SerialNumber, DataLogRawBytes, DataLogFiles and
    /// the timestamp properties set here come from the base class and carry state from the read
    /// step to the process step.
    /// </summary>
    public class PortableHarmonyDataLog : PortableBaseDeviceDataLogHandler
    {
        public uint Uid { get; set; }
        /// <summary>
        /// Used here only to look up the DataLogsBufferStart address. If the map lacks that key,
        /// every read throws KeyNotFoundException.
        /// </summary>
        private Dictionary<ModbusRegisters, ushort> _modbusRegisterMap;
        /// <summary>
        /// AppIsUsingV2Portal is read for each record in ProcessDataLogs to choose between the two
        /// output formats.
        /// </summary>
        private IAppSettings _appSettings;
        private readonly NLog.Logger applicationLogger = NLog.LogManager.GetCurrentClassLogger();

        public PortableHarmonyDataLog(IPortableCommunicator communicator, Dictionary<ModbusRegisters, ushort> modbusRegisterMap, string SerialNum, PortableProductType DeviceType, IAppSettings appSettings) : base(communicator, modbusRegisterMap, appSettings)
        {
            _modbusRegisterMap = modbusRegisterMap;
            // ReadDataLogs finds the end of the log only by reading until a record whose first
            // byte is 10.
            DataLogSizeKnown = false;
            SerialNumber = SerialNum;
            ProductType = DeviceType;
            _appSettings = appSettings;
        }
        #region IDataLogHandler implementation
        /// <summary>
        /// Reports phase text through reportBackStatus and the running count of type 1 records
        /// through updateDataLogCount. The lock is taken again for each block transfer, so other
        /// users of the port can get in between blocks.
        /// </summary>
        public override void ReadDataLogs(Action<string> reportBackStatus, Action<int> updateDataLogCount, object lockDeviceComPort)
        {
            applicationLogger.Debug("Trying to read data logs for " + SerialNumber);
            try
            {
                // A setup failure is logged and rethrown unchanged, so no block is read.
                InitDataLogReadOut(reportBackStatus, lockDeviceComPort);
                applicationLogger.Info("Initialized data logs readout for " + SerialNumber);
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Failed to initialize data logs readout for " + SerialNumber);
                throw;
            }

            reportBackStatus.Invoke("Reading Data logs");
            // Declared outside the loop because the do-while condition tests the id of the last
            // record examined, and the catch block records it.
            int logId = 0;
            NumberOfDataLogsRead = 0;
            applicationLogger.Info("Starting loop to read data logs for " + SerialNumber);
            // Gathers every kept record across blocks. It is copied into DataLogRawBytes only when
            // the end marker arrives, so a failure partway through leaves DataLogRawBytes as it
            // was.
            List<byte> dataLogBytesAll = new List<byte>();
            try
            {
                do
                {
                    byte[] dataLogBytes = new byte[0] { };

                    lock (lockDeviceComPort)
                    {
                       
                        // The same start register and a count of 91 are requested on every pass.
                        byte[] readDeviceDataLogsCommand = ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.DataLogsBufferStart], 91);                       
                       if (ProductType == PortableProductType.T4)
                       {
                        // Dropping the last 2 and the first 5 of the 187 bytes leaves 180 bytes,
                        // which is exactly five 36-byte records.
                        dataLogBytes = Communicator.ReadFromDevice(readDeviceDataLogsCommand, 187);
                        dataLogBytes = (dataLogBytes).SkipLast(2).ToArray();
                        dataLogBytes = (dataLogBytes).Skip(5).ToArray();
                       }
                       else if(ProductType == PortableProductType.Gaspro)
                       {
                        // Dropping the last 2 and the first 3 of the 185 bytes also leaves 180
                        // bytes, so both product types feed the same slicing loop.
                        dataLogBytes = Communicator.ReadFromDevice(readDeviceDataLogsCommand, 185);
                        dataLogBytes = (dataLogBytes).SkipLast(2).ToArray();
                        dataLogBytes = (dataLogBytes).Skip(3).ToArray();
                       }                        
                    }
                    // i from 0 to 4 gives offsets 0, 36, 72, 108 and 144, which covers all 180
                    // bytes.
                    for (int i = 0; i <= 4; i++)
                    {
                        var dataLog = new byte[36];
                        Array.Copy(dataLogBytes, (i * 36), dataLog, 0, 36);
                        logId = dataLog[0];
                        // A record whose first byte is 255 is neither stored nor counted.
                        if (logId != 255)
                        {
                            for (int j = 0; j < 36; j++)
                            {
                                dataLogBytesAll.Add(dataLog[j]);
                            }
                            // Only type 1 records are counted. Records with NaN values are counted
                            // here but dropped later during interpretation, so this count can be
                            // higher than the number of records kept.
                            if (logId == 1)
                            {
                                NumberOfDataLogsRead++;
                            }
                        }
                        // The id 10 record has already been appended above, because 10 is not 255.
                        // The break skips any records after it in the same block. For example, 12
                        // kept records give a 432-byte DataLogRawBytes.
                        if  (logId == 10)
                        {
                            updateDataLogCount(NumberOfDataLogsRead);
                            int dataLogsBytesLength = dataLogBytesAll.Count;
                            DataLogRawBytes = new byte[dataLogsBytesLength];
                            Array.Copy(dataLogBytesAll.ToArray(), DataLogRawBytes, dataLogsBytesLength);
                            break;
                        }
                    }
                    // Reported after every block. On the final block it is reported twice, once in
                    // the branch above and once here.
                    updateDataLogCount(NumberOfDataLogsRead);
                } while (logId != 10);
            }
            catch (Exception ex)
            {
                // Exception.Data.Add throws on a duplicate key, so Contains is checked first, and
                // a value already set deeper in the stack is kept.
                if (!ex.Data.Contains("NumberOfDataLogsRead"))
                    ex.Data.Add("NumberOfDataLogsRead", NumberOfDataLogsRead);
                if (!ex.Data.Contains("logId"))
                    ex.Data.Add("logId", logId);
                applicationLogger.Error(ex, "Failed during data logs reading process for " + SerialNumber);
                throw;
            }
        }
        /// <summary>
        /// DataLogRawBytes must already be filled by ReadDataLogs. The Length check in the loop
        /// dereferences it.
        /// </summary>
        public override void ProcessDataLogs(Action<string> reportBackStatus, PortableBaseDeviceConfig deviceConfig)
        {
            reportBackStatus.Invoke("Processing Data logs");          
            applicationLogger.Info("Starting to process data logs for " + SerialNumber);
            // Both output lists are replaced, so calling this again rebuilds them instead of
            // appending.
            DataLogFiles = new List<PortableBaseDeviceDataLogFile>();
            V15DataLogFiles = new List<V15PortableBaseDeviceDataLogFile>();
            int recordOffset = 0;
            // One buffer is reused for every record. The interpreters read it at once and keep no
            // reference to the array.
            var dataLog = new byte[36];
            try
            {
                // Both file objects are created whatever the setting. Only the one matching
                // AppIsUsingV2Portal is filled.
                PortableBaseDeviceDataLogFile dataLogFile = new PortableBaseDeviceDataLogFile();
                V15PortableBaseDeviceDataLogFile V15DataLogFile = new V15PortableBaseDeviceDataLogFile();
                List<DataLogRecord> dataLogRecords = new List<DataLogRecord>();
                // recordOffset steps through the buffer by 36 bytes, one record at a time.
                // DataLogRawBytes is always a whole multiple of 36, because ReadDataLogs only
                // appends complete records.
                for (recordOffset = 0; recordOffset < DataLogRawBytes.Length; recordOffset += 36)
                {
                    Array.Copy(DataLogRawBytes, recordOffset, dataLog, 0, 36);
                    int type = dataLog[0];
                    // Non-footer records (headers, readings and other types) are added to the
                    // current file and record list.
                    if (type != 3)
                    {
                        if (_appSettings.AppIsUsingV2Portal)
                        {
                            InterpretDataLogs(dataLog, dataLogFile, dataLogRecords,deviceConfig);
                        }
                        else
                        {
                            V15InterpretDataLogs(dataLog, V15DataLogFile, dataLogRecords,deviceConfig);
                        }
                    }
                    else
                    {
                        // The footer itself is interpreted first, which closes the current file
                        // and may add it to the output list.
                        if (_appSettings.AppIsUsingV2Portal)
                        {
                            InterpretDataLogs(dataLog, dataLogFile, dataLogRecords,deviceConfig);
                        }
                        else
                        {
                            V15InterpretDataLogs(dataLog, V15DataLogFile, dataLogRecords,deviceConfig);
                        }
                       
                        // New objects start the next file. Records after the last footer,
                        // including the type 10 end marker, which no case handles, go into a list
                        // that no output file picks up.
                        dataLogFile = new PortableBaseDeviceDataLogFile();
                        V15DataLogFile = new V15PortableBaseDeviceDataLogFile();
                        dataLogRecords = new List<DataLogRecord>();
                    }
                }


            }
            catch (Exception ex)
            {
                // Files completed before the failure stay in the output lists. The interpreters
                // also log before rethrowing, so one failure is logged twice.
                applicationLogger.Error(ex, "Failed to process data logs for " + SerialNumber + ". Aborting..");
                throw;
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Interprets one record according to its first byte and updates the given file and record
        /// list in place. Output reaches V15DataLogFiles only when a footer arrives.
        /// </summary>
        private void V15InterpretDataLogs(byte[] dataLogBytes, V15PortableBaseDeviceDataLogFile dataLogFile, List<DataLogRecord> dataLogRecords, PortableBaseDeviceConfig deviceConfig)
        {
            applicationLogger.Debug("Interpreting data logs for " + SerialNumber);
            try
            {
                int type = dataLogBytes[0];

                switch (type)
                {
                    case 0: // Channel info
                        var gasLogChannelConfig = new List<V15GasLogChannelConfig>();
                        // Bytes 2-5 hold the header's first timestamp and bytes 6-7 the interval.
                        // BitConverter reads them in the host's byte order. The timestamp is kept
                        // on the handler so the footer can check it.
                        FirstLogTimestampOfCurrentFileFromHeaderLog = BitConverter.ToUInt32(dataLogBytes, 2);
                        dataLogFile.DataLoggingInterval = BitConverter.ToUInt16(dataLogBytes, 6);
                        // Both offsets go up by 5 before use. Channel 1 reads its unit from byte 8
                        // and its name from bytes 9-12, and channel 5 reads byte 28 and bytes
                        // 29-32.
                        int unitOffset = 3;
                        int nameOffset = 4;
                        for (int i = 0; i < 5; i++)
                        {
                            var channelInfo = new V15GasLogChannelConfig();
                            unitOffset += 5;
                            nameOffset += 5;
                            short unit = dataLogBytes[unitOffset];
                            // The name is 4 bytes of UTF-8 with NUL padding removed. An all-NUL
                            // name becomes an empty string.
                            channelInfo.Name = System.Text.Encoding.UTF8.GetString(dataLogBytes, nameOffset, 4).Replace("\0", string.Empty);
                            // An empty name gives a null unit, which later zeroes that channel. An
                            // unknown unit code gives an empty string instead of null, so that
                            // channel's values are kept.
                            channelInfo.Unit = string.IsNullOrEmpty(channelInfo.Name) ? null : FindUnitOfMeasurement(unit);
                            gasLogChannelConfig.Add(channelInfo);
                            // The unit is also written into deviceConfig, which outlives this
                            // record. The footer reads it there, so a file without its own header
                            // uses the units from the last header seen.
                            if (i == 0)
                            {
                                channelInfo.UID = deviceConfig.UidChannel1;
                                deviceConfig.UnitChannel1 = channelInfo.Unit;
                            }
                            else if (i == 1)
                            {
                                channelInfo.UID = deviceConfig.UidChannel2;
                                deviceConfig.UnitChannel2 = channelInfo.Unit;
                            }
                            else if (i == 2)
                            {
                                channelInfo.UID = deviceConfig.UidChannel3;
                                deviceConfig.UnitChannel3 = channelInfo.Unit;
                            }
                            else if (i == 3)
                            {
                                channelInfo.UID = deviceConfig.UidChannel4;
                                deviceConfig.UnitChannel4 = channelInfo.Unit;
                            }
                            else if (i == 4)
                            {
                                channelInfo.UID = deviceConfig.UidChannel5;
                                deviceConfig.UnitChannel5 = channelInfo.Unit;
                            }

                        }
                        dataLogFile.ChannelInfo = gasLogChannelConfig;

                        break;
                    case 1: // Gaslog Record
                        DataLogRecord newLog = new DataLogRecord();
                        // Five floats at bytes 4, 8, 12, 16 and 20 are rounded through the double
                        // overload to two decimals and cast back. For example, 12.3456 becomes
                        // about 12.35.
                        newLog.Channel1Value = (float)Math.Round(BitConverter.ToSingle(dataLogBytes, 4), 2);
                        newLog.Channel2Value = (float)Math.Round(BitConverter.ToSingle(dataLogBytes, 8), 2);
                        newLog.Channel3Value = (float)Math.Round(BitConverter.ToSingle(dataLogBytes, 12), 2);
                        newLog.Channel4Value = (float)Math.Round(BitConverter.ToSingle(dataLogBytes, 16), 2);
                        newLog.Channel5Value = (float)Math.Round(BitConverter.ToSingle(dataLogBytes, 20), 2);
                        
                        // A NaN in any channel drops the whole record. Timestamps are later
                        // assigned by position among the kept records only.
                        if (double.IsNaN(newLog.Channel1Value) || (double.IsNaN(newLog.Channel2Value)) || (double.IsNaN(newLog.Channel3Value)) || (double.IsNaN(newLog.Channel4Value))|| (double.IsNaN(newLog.Channel5Value)))
                        {
                        applicationLogger.Debug("Found nan value");
                        }
                        else
                        {
                            dataLogRecords.Add(newLog);
                        }
                        break;
                    case 2: // Harmony specific log
                        break;
                    case 3: // Data log footer
                        // Counts only the non-NaN readings added since the last footer.
                        dataLogFile.CountOfLogsInCurrentFile = (uint)dataLogRecords.Count;
                        LastLogTimestampOfCurrentFile = BitConverter.ToUInt32(dataLogBytes, 6);
                        // The first timestamp is worked back from the footer. With a last
                        // timestamp of 10000, an interval of 60 and 10 records, it is 10000 - 600
                        // = 9400.
                        FirstLogTimestampOfCurrentFileFromFooterLog = LastLogTimestampOfCurrentFile - ((dataLogFile.DataLoggingInterval) * (dataLogFile.CountOfLogsInCurrentFile));
                        // The header timestamp is kept if it lies within one interval of the
                        // footer estimate. With 9400 and 60, a header value of 9380 is kept, while
                        // 9000 is replaced by 9400.
                        if (FirstLogTimestampOfCurrentFileFromHeaderLog < (FirstLogTimestampOfCurrentFileFromFooterLog - dataLogFile.DataLoggingInterval) || FirstLogTimestampOfCurrentFileFromHeaderLog > (FirstLogTimestampOfCurrentFileFromFooterLog + dataLogFile.DataLoggingInterval))
                        {
                            FirstLogTimestampOfCurrentFile = FirstLogTimestampOfCurrentFileFromFooterLog;
                        }
                        else
                        {
                            FirstLogTimestampOfCurrentFile = FirstLogTimestampOfCurrentFileFromHeaderLog;
                        }

                        for (int i = 0; i < (dataLogRecords.Count); i++)
                        {
                            // Record i gets first + i*interval. Continuing the example, the
                            // records get 9400, 9460 and so on up to 9940.
                            dataLogRecords[i].Timestamp = (uint)(FirstLogTimestampOfCurrentFile + (i) * (dataLogFile.DataLoggingInterval));

                        }
                        dataLogFile.GasLog = dataLogRecords;
                        // In this format a file with no kept readings is never added to the
                        // output.
                        if(dataLogFile.GasLog.Count != 0 )
                        {
                        
                          // A channel whose unit is null, meaning the header had no name for it,
                          // has all its values set to 0.
                          if( deviceConfig.UnitChannel1== null)
                          {
                           foreach(var item in dataLogFile.GasLog)
                           {
                            item.Channel1Value = 0;
                           }
                          }
                          if( deviceConfig.UnitChannel2== null)
                          {
                            foreach(var item in dataLogFile.GasLog)
                           {
                            item.Channel2Value = 0;
                           }
                          }
                          if( deviceConfig.UnitChannel3== null)
                          {
                           foreach(var item in dataLogFile.GasLog)
                           {
                              item.Channel3Value = 0;
                           } 
                          }
                          if( deviceConfig.UnitChannel4== null)
                          {
                          foreach(var item in dataLogFile.GasLog)
                           {
                            item.Channel4Value = 0;
                           }
                          }
                          if( deviceConfig.UnitChannel5== null)
                          {
                          foreach(var item in dataLogFile.GasLog)
                           {
                            item.Channel5Value = 0;
                           }
                          }
                      V15DataLogFiles.Add(dataLogFile);
                      }
                        
                        break;
                    case 4: // Footer Tail
                        break;
                    case 5: // Vent line test core temp reading
                        byte channelNumber = (dataLogBytes)[1];
                        int vltCoreTemperatureReading = BitConverter.ToInt32(dataLogBytes, 2);
                        break;


                }

            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Failed to interpret data logs for " + SerialNumber + ".");
                throw;
            }
        }

        /// <summary>
        /// Reads the same record layout as V15InterpretDataLogs. Here the interval is kept on the
        /// handler, channels get numbers, readings become string rows, and every footer adds a
        /// file.
        /// </summary>
        private void InterpretDataLogs(byte[] dataLogBytes, PortableBaseDeviceDataLogFile dataLogFile, List<DataLogRecord> dataLogRecords, PortableBaseDeviceConfig deviceConfig)
        {
            applicationLogger.Debug("Interpreting data logs for " + SerialNumber);
            try
            {
                int type = dataLogBytes[0];

                switch (type)
                {
                    case 0: // Channel info

                        var gasLogChannelConfig = new List<GasLogChannelConfig>();
                        FirstLogTimestampOfCurrentFileFromHeaderLog = BitConverter.ToUInt32(dataLogBytes, 2);
                        // The interval is stored on the handler, not on the file. A footer with no
                        // header in its file uses the previous file's interval.
                        DataLoggingIntervalOfCurrentFile = BitConverter.ToUInt16(dataLogBytes, 6);
                        int unitOffset = 3;
                        int nameOffset = 4;
                        for (int i = 0; i < 5; i++)
                        {
                            var channelInfo = new GasLogChannelConfig();
                            unitOffset += 5;
                            nameOffset += 5;
                            short unit = dataLogBytes[unitOffset];
                            channelInfo.sensorDisplayName = System.Text.Encoding.UTF8.GetString(dataLogBytes, nameOffset, 4).Replace("\0", string.Empty);
                            channelInfo.sensorUoM = string.IsNullOrEmpty(channelInfo.sensorDisplayName) ? null : FindUnitOfMeasurement(unit);
                            gasLogChannelConfig.Add(channelInfo);                            
                            if (i == 0)
                            {
                                channelInfo.sensorUid = deviceConfig.UidChannel1;
                                deviceConfig.UnitChannel1 = channelInfo.sensorUoM;
                                // Channel numbers run from 1 to 5, one more than the loop index.
                                channelInfo.channelNumber = (uint)(i+1);
                            }
                            else if (i == 1)
                            {
                                channelInfo.sensorUid = deviceConfig.UidChannel2;
                                deviceConfig.UnitChannel2 = channelInfo.sensorUoM;
                                channelInfo.channelNumber = (uint)(i+1);
                            }
                            else if (i == 2)
                            {
                                channelInfo.sensorUid = deviceConfig.UidChannel3;
                                deviceConfig.UnitChannel3 = channelInfo.sensorUoM;
                                channelInfo.channelNumber = (uint)(i+1);
                            }
                            else if (i == 3)
                            {
                                channelInfo.sensorUid = deviceConfig.UidChannel4;
                                deviceConfig.UnitChannel4 = channelInfo.sensorUoM;
                                channelInfo.channelNumber = (uint)(i+1);
                            }
                            else if (i == 4)
                            {
                                channelInfo.sensorUid = deviceConfig.UidChannel5;
                                deviceConfig.UnitChannel5 = channelInfo.sensorUoM;
                                channelInfo.channelNumber = (uint)(i+1);
                            }

                        }
                        dataLogFile.channelConfigs = gasLogChannelConfig;

                        break;
                    case 1: // Gaslog Record
                        DataLogRecord newLog = new DataLogRecord();
                        newLog.Channel1Value = (float)Math.Round(BitConverter.ToSingle(dataLogBytes, 4), 2);
                        newLog.Channel2Value = (float)Math.Round(BitConverter.ToSingle(dataLogBytes, 8), 2);
                        newLog.Channel3Value = (float)Math.Round(BitConverter.ToSingle(dataLogBytes, 12), 2);
                        newLog.Channel4Value = (float)Math.Round(BitConverter.ToSingle(dataLogBytes, 16), 2);
                        newLog.Channel5Value = (float)Math.Round(BitConverter.ToSingle(dataLogBytes, 20), 2);
                        
                        if (double.IsNaN(newLog.Channel1Value) || (double.IsNaN(newLog.Channel2Value)) || (double.IsNaN(newLog.Channel3Value)) || (double.IsNaN(newLog.Channel4Value))|| (double.IsNaN(newLog.Channel5Value)))
                        {
                        applicationLogger.Debug("Found nan value");
                        }
                        else
                        {
                            dataLogRecords.Add(newLog);
                        }
                        break;
                    case 2: // Harmony specific log
                        break;
                    case 3: // Data log footer

                        // Each row holds six strings: the timestamp, then channels 1 to 5.
                        var gasLogs = new List<List<string>>();
                        CountOfLogsInCurrentFile = dataLogRecords.Count;
                        LastLogTimestampOfCurrentFile = BitConverter.ToUInt32(dataLogBytes, 6);
                        // Uses the same footer-based estimate as the other format, cast to uint.
                        FirstLogTimestampOfCurrentFileFromFooterLog = (uint)(LastLogTimestampOfCurrentFile - ((DataLoggingIntervalOfCurrentFile) * (CountOfLogsInCurrentFile)));
                        if (FirstLogTimestampOfCurrentFileFromHeaderLog < (FirstLogTimestampOfCurrentFileFromFooterLog - DataLoggingIntervalOfCurrentFile) || FirstLogTimestampOfCurrentFileFromHeaderLog > (FirstLogTimestampOfCurrentFileFromFooterLog + DataLoggingIntervalOfCurrentFile))
                        {
                            FirstLogTimestampOfCurrentFile = FirstLogTimestampOfCurrentFileFromFooterLog;
                        }
                        else
                        {
                            FirstLogTimestampOfCurrentFile = FirstLogTimestampOfCurrentFileFromHeaderLog;
                        }
                        // Channels are zeroed before the rows are built, so a channel with no unit
                        // shows as 0 in every row.
                        foreach (DataLogRecord record in dataLogRecords)
                        {
                            if( deviceConfig.UnitChannel1== null)
                            {
                            record.Channel1Value = 0;
                            }
                            if( deviceConfig.UnitChannel2== null)
                            {
                            record.Channel2Value = 0;
                            }
                            if( deviceConfig.UnitChannel3== null)
                            {
                            record.Channel3Value = 0;
                            }
                            if( deviceConfig.UnitChannel4== null)
                            {
                            record.Channel4Value = 0;
                            }
                            if( deviceConfig.UnitChannel5== null)
                            {
                            record.Channel5Value = 0;
                            }
                        }


                        for (int i = 0; i < (dataLogRecords.Count); i++)
                        {
                            var logs = new List<string>();
                            // Timestamps are assigned by position among the kept records, as first
                            // + i*interval.
                            dataLogRecords[i].Timestamp = (uint)(FirstLogTimestampOfCurrentFile + i * DataLoggingIntervalOfCurrentFile);
                            logs.Add(dataLogRecords[i].Timestamp.ToString());
                            // float.ToString uses the current culture, so the decimal separator
                            // follows the machine's settings.
                            logs.Add(dataLogRecords[i].Channel1Value.ToString());
                            logs.Add(dataLogRecords[i].Channel2Value.ToString());
                            logs.Add(dataLogRecords[i].Channel3Value.ToString());
                            logs.Add(dataLogRecords[i].Channel4Value.ToString());
                            logs.Add(dataLogRecords[i].Channel5Value.ToString());

                            gasLogs.Add(logs);
                        }

                        dataLogFile.gasLogs = gasLogs;
                        // Added even when the file has no records, unlike the V15 path.
                        DataLogFiles.Add(dataLogFile);
                        break;
                    case 4: // Footer Tail
                        break;
                    case 5: // Vent line test core temp reading
                        byte channelNumber = (dataLogBytes)[1];
                        int vltCoreTemperatureReading = BitConverter.ToInt32(dataLogBytes, 2);
                        break;


                }

            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Failed to interpret data logs for " + SerialNumber + ".");
                throw;
            }
        }

        /// <summary>
        /// Maps the unit byte: 0 gives PPM, 1 gives % VOL and 2 gives % LEL. Any other value
        /// returns an empty string, never null.
        /// </summary>
        private static string FindUnitOfMeasurement(short unit)
        {
            string unitOfMeasurement = "";
            if (unit == 0)
            {
                unitOfMeasurement = $"PPM";
            }
            else if (unit == 1)
            {
                unitOfMeasurement = $"% VOL";
            }
            else if (unit == 2)
            {
                unitOfMeasurement = $"% LEL";
            }
            return unitOfMeasurement;
        }

        #endregion
    }
}
