/*
 * Reads a portable gas device's data logs over Modbus into one byte buffer, then parses that
 * buffer back into per-file records. ReadDataLogs walks the device's log files under a shared port
 * lock and gathers each file's record bytes. When a file closes, StoreDataLogMetadata appends a
 * block made of the record count, the records and forty bytes of per-channel metadata. Only when
 * the device signals the final file is the buffer published as DataLogRawBytes. ProcessDataLogs
 * must run afterwards: it splits the buffer into RawDataLog blocks and, depending on the V2 portal
 * setting, turns them into V15 record files or string-based files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ConnectCore;
using ConnectCore.Interfaces;
using AlveRio.DeviceConfig;
using NLog;
using System.Reflection;
using AlveRio.Devices;
using EvneLia.Helpers;

namespace AlveRio.DataLog
{
    /// <summary>
    /// The Tetra3 variant of the portable data log handler. The counters, buffers and current-file
    /// timestamp fields it uses are inherited, and they are reset or overwritten by the methods
    /// below.
    /// </summary>
    public class PortableTetra3DataLog : PortableBaseDeviceDataLogHandler
    {
        /// <summary>
        /// Maps register roles to addresses. The same map goes to the base constructor and is kept
        /// here for the readout and metadata requests.
        /// </summary>
        private Dictionary<ModbusRegisters, ushort> _modbusRegisterMap;
        private IAppSettings _appSettings;

        private readonly Logger applicationLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Besides the base setup, this stores the serial number used in every log message and
        /// fixes DataLogSizeKnown to true for this device type.
        /// </summary>
        public PortableTetra3DataLog(IPortableCommunicator communicator, Dictionary<ModbusRegisters, ushort> modbusRegisterMap, string SerialNum, PortableProductType DeviceType, IAppSettings appSettings) : base(communicator, modbusRegisterMap, appSettings)
        {
            _modbusRegisterMap = modbusRegisterMap;
            DataLogSizeKnown = true;
            SerialNumber = SerialNum;
            ProductType = DeviceType;
            _appSettings = appSettings;
        }

        /// <summary>
        /// reportBackStatus receives short status texts, and updateDataLogCount receives the
        /// running NumberOfDataLogsRead after each batch. lockDeviceComPort is taken here around
        /// every request and reply pair, so other users of the port cannot interleave. Failures in
        /// initialization or in reading the count are logged and rethrown unchanged.
        /// </summary>
        public override void ReadDataLogs(Action<string> reportBackStatus, Action<int> updateDataLogCount, Object lockDeviceComPort)
        {
            applicationLogger.Debug("Trying to read data logs for " + SerialNumber);
            // Raw bytes are rebuilt from scratch on each readout, so a second call never appends
            // to an earlier run's buffer nor finds its logs still published.
            DataLogRawBytesList = new List<byte>();
            DataLogRawBytes = null;

            try
            {
                InitDataLogReadOut(reportBackStatus, lockDeviceComPort);
                applicationLogger.Info("Initialized data logs readout for " +  SerialNumber);
            }
            catch(Exception ex)
            {
                applicationLogger.Error(ex, "Failed to initialize data logs readout for "+  SerialNumber);
                throw;
            }

            try {
                // #2 Get total data logs on the device
                TotalNumberOfDataLogs = GetTotalDataLogs(reportBackStatus, lockDeviceComPort);
                applicationLogger.Info($"Total data logs for {SerialNumber} is {TotalNumberOfDataLogs}");
            }
            catch(Exception ex)
            {
                applicationLogger.Error(ex, "Failed to read total number of data logs for " + SerialNumber);
                throw;
            }

             // #3 Handle case of no logs
             if (!(TotalNumberOfDataLogs > 0))
            {
                // A total of zero or less ends the readout here with DataLogRawBytes still null,
                // so ProcessDataLogs will report that there is nothing to process.
                applicationLogger.Info("No data logs to read for "+ SerialNumber + ".");
                reportBackStatus.Invoke("No data logs to read");
            }
            else
            {
                reportBackStatus.Invoke("Reading Data logs");

                // NumberOfDataLogsReadInPrevFile marks where the open file began. Its difference
                // from NumberOfDataLogsRead is the record count stored for that file.
                NumberOfDataLogsRead = 0;
                NumberOfDataLogsReadInPrevFile = 0;
                applicationLogger.Debug("Starting loop to read data logs for "+ SerialNumber);

                try
                {
                    // This is called once before the loop and again after every handled batch
                    // except the last. GetDataLogCountInCurrentFile is only queried after it.
                    NextLogsReadOut(lockDeviceComPort);

                    // Collects record bytes across batches until a file closes. It is replaced
                    // after each StoreDataLogMetadata call, so each stored block holds exactly one
                    // file.
                    List<byte> currentLogSet = new List<byte>();
                    // The loop runs while NumberOfDataLogsRead <= TotalNumberOfDataLogs. Each pass
                    // picks one of three bands from the count it reads: under 100, 100 to 199, and
                    // 200 or more.
                    while(!(NumberOfDataLogsRead>TotalNumberOfDataLogs))
                    {
                        // The branches below subtract 100 or 200 from this value to get the
                        // records left to fetch. For example, 137 means 37 records and the end of
                        // a file, and 215 means 15 records and the end of the last file.
                        TotalEntriesToRead = GetDataLogCountInCurrentFile(lockDeviceComPort);

                        // This is the last log file since the count of logs in it is less than 100. 
                        if (TotalEntriesToRead < 100) 
                        {
                            byte[] response;

                            // This is a fixed request quantity of 80. The metadata reads show that
                            // a quantity of 2 yields 4 data bytes, so 80 asks for 160 bytes, which
                            // ProcessDataLogs later slices as ten 16-byte records.
                            // NumberOfDataLogsRead still advances by TotalEntriesToRead.
                            lock (lockDeviceComPort)
                            {
                                var request = ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.DataLogsBufferStart], 80);
                                response = Communicator.ReadFromDevice(request, 0);
                            }
                            // Drops the three header bytes before the payload (the same bytes
                            // StoreDataLogMetadata skips by starting at index 3) and the two
                            // trailing bytes, leaving only record data.
                            response = response.Skip(3).SkipLast(2).ToArray();

                            NumberOfDataLogsRead += TotalEntriesToRead;
                            foreach (byte el in response){
                                currentLogSet.Add(el);
                            }

                            updateDataLogCount(NumberOfDataLogsRead);

                            // No metadata is stored in this band. The bytes stay in currentLogSet
                            // until a later 100–199 or 200+ pass closes the file.
                            NextLogsReadOut(lockDeviceComPort);
                        }
                        // While the current log file is not the last log file
                        else if(TotalEntriesToRead >= 100 && TotalEntriesToRead < 200) 
                        {
                            applicationLogger.Info("Reached end of current log file for "+ SerialNumber);

                            // This is the file's record count if nothing more is read. When
                            // TotalEntriesToRead is exactly 100, the file closes with only what
                            // earlier batches gathered.
                            int readTotalEntriesToRead = NumberOfDataLogsRead - NumberOfDataLogsReadInPrevFile;

                            if (TotalEntriesToRead > 100)       //logs of 100+<200. (i.e.) Remaining logs to read are the last log file (which have count of logs between 0-99)
                            {
                                byte[] response;

                                // Example: TotalEntriesToRead 137 gives logNum 37 and a request
                                // quantity of 296, which is 592 bytes at 16 per record.
                                int logNum = TotalEntriesToRead - 100;
                                int bytetoread = logNum * 8;

                                lock (lockDeviceComPort)
                                {
                                    // logNum is at most 99 here, so the quantity stays at or below
                                    // 792 and fits the ushort cast.
                                    var request = ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.DataLogsBufferStart], (ushort)bytetoread);
                                    response = Communicator.ReadFromDevice(request, 0);
                                }
                                response = response.Skip(3).SkipLast(2).ToArray();

                                NumberOfDataLogsRead += logNum;
                                // This is recomputed so the stored count includes the final batch.
                                // For example, with 20 records before this file, 60 from its
                                // earlier batches and 37 now, NumberOfDataLogsRead is 117 and the
                                // file's count is 117 − 20 = 97.
                                readTotalEntriesToRead = NumberOfDataLogsRead - NumberOfDataLogsReadInPrevFile;

                                foreach (byte element in response)
                                {
                                    currentLogSet.Add(element);
                                }
                            }

                            updateDataLogCount(NumberOfDataLogsRead);

                            // Appends this file's block of count, records and metadata to
                            // DataLogRawBytesList. A file with no bytes or a zero count adds
                            // nothing.
                            StoreDataLogMetadata(currentLogSet, readTotalEntriesToRead, lockDeviceComPort);

                            // Moves the file-start marker and empties the collector, so the next
                            // file's count and bytes start fresh.
                            NumberOfDataLogsReadInPrevFile = NumberOfDataLogsRead;
                            currentLogSet = new List<byte>();

                            NextLogsReadOut(lockDeviceComPort);
                        }
                        // This is the case when the TotalEntriesToRead count >= 200 (i.e.) Happens in the -1st (ith). As it indicates that this device is old and has not been reset and started over after V1.5 upgrade. In such cases we need to move onto (i-1)th. 
                        else if (TotalEntriesToRead >= 200)
                        {
                            int readTotalEntriesToRead = NumberOfDataLogsRead - NumberOfDataLogsReadInPrevFile;
                            applicationLogger.Info("Reached end of all log files for " + SerialNumber);

                            if (TotalEntriesToRead > 200)
                            {
                                byte[] response;
                                // These are the same steps as the 100–199 band but based on 200.
                                // For example, 215 fetches 15 records with quantity 120, and
                                // exactly 200 fetches nothing more.
                                int logNum = TotalEntriesToRead - 200;
                                int bytetoread = logNum * 8;

                                lock (lockDeviceComPort)
                                {
                                    var request = ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.DataLogsBufferStart], (ushort)bytetoread);
                                    response = Communicator.ReadFromDevice(request, 0);
                                }
                                response = response.Skip(3).SkipLast(2).ToArray();

                                foreach (byte element in response)
                                {
                                    currentLogSet.Add(element);
                                }

                                NumberOfDataLogsRead += logNum;
                                readTotalEntriesToRead = NumberOfDataLogsRead - NumberOfDataLogsReadInPrevFile;
                            }

                            // The last file's block must be appended before the ToArray copy
                            // below, or it would be missing from DataLogRawBytes.
                            StoreDataLogMetadata(currentLogSet, readTotalEntriesToRead, lockDeviceComPort);
                            updateDataLogCount(NumberOfDataLogsRead);

                            // The raw bytes are published only on this branch, so if the loop ends
                            // any other way DataLogRawBytes stays null.
                            DataLogRawBytes = new byte[DataLogRawBytesList.Count];
                            DataLogRawBytes = DataLogRawBytesList.ToArray();

                            // AbortDataLogRead is called before break, so no further
                            // NextLogsReadOut follows the last file.
                            AbortDataLogRead(lockDeviceComPort);

                            break;
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Data.Add throws ArgumentException on a key that already exists, and that
                    // would replace the exception being rethrown. The Contains checks avoid this,
                    // so the original exception reaches the caller with the progress counters
                    // attached.
                    if(!ex.Data.Contains("NumberOfDataLogsRead"))
                        ex.Data.Add("NumberOfDataLogsRead", NumberOfDataLogsRead); 
                    if(!ex.Data.Contains("TotalNumberOfDataLogs"))
                        ex.Data.Add("TotalNumberOfDataLogs", TotalNumberOfDataLogs); 
                    
                    applicationLogger.Error(ex, "Failed during data logs reading process for "+ SerialNumber);
                    throw;
                }
            }
        }

        /// <summary>
        /// Appends one file block to DataLogRawBytesList in a fixed order. First comes the count as
        /// 4 BitConverter bytes, then the record bytes. Then come ten 4-byte values read from the
        /// device: the UID and threshold for channels 1 to 4 in turn, then the logging period and
        /// the time of the last log. A block of n records is therefore 44 + 16n bytes.
        /// ProcessDataLogs reads the fields back in exactly this order.
        /// </summary>
        private void StoreDataLogMetadata(List<byte> rawDataBytes, in int numberOfLogsToProcess, Object lockDeviceComPort)
        {
            try {
                // With no bytes or a zero count nothing is appended, not even metadata, so that
                // file leaves no block in the buffer.
                if (rawDataBytes.Count > 0 && numberOfLogsToProcess > 0)
                {
                    // GetBytes(int) gives 4 bytes in host byte order. ProcessDataLogs reads back
                    // only the first two as a UInt16 but skips all four.
                    byte[] countOfLogs = BitConverter.GetBytes(numberOfLogsToProcess);
                    AddBytesToDataLogList(countOfLogs);

                    AddBytesToDataLogList(rawDataBytes.ToArray());

                    // All ten reads share one lock, so no other user of the port can send a
                    // request between them.
                    lock (lockDeviceComPort)
                    {
                        var request = ModbusProtocol.ConstructReadPacket(this._modbusRegisterMap[ModbusRegisters.UidChannel1], 2);
                        byte[] response = Communicator.ReadFromDevice(request, 0);
                        // Each reply carries the two requested registers at response[3..6].
                        // Reversing those four bytes turns the device's big-endian order into the
                        // little-endian order BitConverter expects on a little-endian host.
                        byte[] UidChannel1 = new byte[4] { response[6], response[5], response[4], response[3] }; // flipped the response for converting from bytes to int
                        AddBytesToDataLogList(UidChannel1);

                        request = ModbusProtocol.ConstructReadPacket(this._modbusRegisterMap[ModbusRegisters.ThresholdChannel1], 2);
                        response = Communicator.ReadFromDevice(request, 0);
                        byte[] ThresholdChannel1 = new byte[4] { response[6], response[5], response[4], response[3] }; // flipped the response for converting from bytes to int
                        AddBytesToDataLogList(ThresholdChannel1);

                        request = ModbusProtocol.ConstructReadPacket(this._modbusRegisterMap[ModbusRegisters.UidChannel2], 2);
                        response = Communicator.ReadFromDevice(request, 0);
                        byte[] UidChannel2 = new byte[4] { response[6], response[5], response[4], response[3] }; // flipped the response for converting from bytes to int
                        AddBytesToDataLogList(UidChannel2);

                        request = ModbusProtocol.ConstructReadPacket(this._modbusRegisterMap[ModbusRegisters.ThresholdChannel2], 2);
                        response = Communicator.ReadFromDevice(request, 0);
                        byte[] ThresholdChannel2 = new byte[4] { response[6], response[5], response[4], response[3] }; // flipped the response for converting from bytes to int
                        AddBytesToDataLogList(ThresholdChannel2);

                        request = ModbusProtocol.ConstructReadPacket(this._modbusRegisterMap[ModbusRegisters.UidChannel3], 2);
                        response = Communicator.ReadFromDevice(request, 0);
                        byte[] UidChannel3 = new byte[4] { response[6], response[5], response[4], response[3] }; // flipped the response for converting from bytes to int
                        AddBytesToDataLogList(UidChannel3);

                        request = ModbusProtocol.ConstructReadPacket(this._modbusRegisterMap[ModbusRegisters.ThresholdChannel3], 2);
                        response = Communicator.ReadFromDevice(request, 0);
                        byte[] ThresholdChannel3 = new byte[4] { response[6], response[5], response[4], response[3] }; // flipped the response for converting from bytes to int
                        AddBytesToDataLogList(ThresholdChannel3);

                        request = ModbusProtocol.ConstructReadPacket(this._modbusRegisterMap[ModbusRegisters.UidChannel4], 2);
                        response = Communicator.ReadFromDevice(request, 0);
                        byte[] UidChannel4 = new byte[4] { response[6], response[5], response[4], response[3] }; // flipped the response for converting from bytes to int
                        AddBytesToDataLogList(UidChannel4);

                        request = ModbusProtocol.ConstructReadPacket(this._modbusRegisterMap[ModbusRegisters.ThresholdChannel4], 2);
                        response = Communicator.ReadFromDevice(request, 0);
                        byte[] ThresholdChannel4 = new byte[4] { response[6], response[5], response[4], response[3] }; // flipped the response for converting from bytes to int
                        AddBytesToDataLogList(ThresholdChannel4);

                        // The period and last-log time are whatever the device reports when the
                        // block is stored. ProcessDataLogs uses them to rebuild every record's
                        // timestamp.
                        request = ModbusProtocol.ConstructReadPacket(this._modbusRegisterMap[ModbusRegisters.DataLogPeriodInMetadata], 2);
                        response = Communicator.ReadFromDevice(request, 0);
                        byte[] DataLogPeriod = new byte[4] { response[6], response[5], response[4], response[3] }; // flipped the response for converting from bytes to int
                        AddBytesToDataLogList(DataLogPeriod);

                        request = ModbusProtocol.ConstructReadPacket(this._modbusRegisterMap[ModbusRegisters.TimeOfLastLog], 2);
                        response = Communicator.ReadFromDevice(request, 0);
                        byte[] timestamp = new byte[4] { response[6], response[5], response[4], response[3] }; // flipped the response for converting from bytes to int

                        AddBytesToDataLogList(timestamp);

                    }
                }
            }
            catch(Exception ex)
            {
                // The error is logged with the method name and rethrown, so the catch in
                // ReadDataLogs then attaches the progress counters.
                applicationLogger.Error(ex, MethodBase.GetCurrentMethod().Name, "Failed to store data log metadata for "+ SerialNumber + ".");
                throw;
            }
        }

        /// <summary>
        /// Clears all three output lists first, so results from an earlier call never mix with this
        /// one. deviceConfig is only used when the V2 portal setting is on.
        /// </summary>
        public override void ProcessDataLogs(Action<string> reportBackStatus, AlveRio.DeviceConfig.PortableBaseDeviceConfig deviceConfig)
        {
            applicationLogger.Info("Processing data logs for "+ SerialNumber);
            DataLogFiles = new List<PortableBaseDeviceDataLogFile>();
            V15DataLogFiles = new List<V15PortableBaseDeviceDataLogFile>();
            RawDataLogFiles = new List<RawDataLog>();

            // i is the read cursor into DataLogRawBytes and moves forward by one whole block per
            // loop pass.
            int i = 0;

            try{
                // ReadDataLogs leaves DataLogRawBytes null unless it reaches its final-file
                // branch. In that case this method only reports and logs.
                if (DataLogRawBytes != null && DataLogRawBytes.Length > 0)
                {
                    reportBackStatus.Invoke("Processing Data logs");

                    do {
                        RawDataLog rawDataLogFile = new RawDataLog();

                        // # Separate rawdata into 2 dimensional array

                        // 2 bytes count of logs in current file
                        UInt16 currentLogCount = BitConverter.ToUInt16(DataLogRawBytes, i);
                        // Only the first two of the four stored count bytes are read. On a
                        // little-endian host these are the low half of the int written by
                        // StoreDataLogMetadata.
                        rawDataLogFile.NumberOfLogs = currentLogCount; 

                        // bytes for the data logs
                        var currentLogDataSetSize = currentLogCount * 16;

                        // Each record is 16 bytes, holding four 4-byte channel values; for
                        // example, 37 records take 592 bytes.
                        byte[] currentLogSet = new byte[currentLogDataSetSize];
                        
                        // Skips all four count bytes, not just the two read, to stay aligned with
                        // StoreDataLogMetadata's layout.
                        i+=4;

                        // ConstrainedCopy throws if fewer bytes remain than the count implies, and
                        // the catch below logs and rethrows that.
                        Array.ConstrainedCopy(DataLogRawBytes, i, currentLogSet, 0, currentLogDataSetSize);
                        rawDataLogFile.DataLogBytes = currentLogSet; 

                        // The cursor is now at the forty metadata bytes. For example, a 37-record
                        // block starting at 0 puts them at 596, and the next block starts at 636.
                        i+=currentLogDataSetSize;

                        // 4 bytes for UIDs for 4 channels
                        rawDataLogFile.UidChannel1 = BitConverter.ToUInt32(DataLogRawBytes, i); 
                        // UIDs are read as UInt32 and thresholds as float from the reversed 4-byte
                        // words that StoreDataLogMetadata appended, alternating per channel.
                        i+=4; 

                        // 4 bytes for threshold values for 4 channels
                        rawDataLogFile.ThresholdChannel1 = BitConverter.ToSingle(DataLogRawBytes, i);
                        i+=4;

                        // 4 bytes for UIDs for 4 channels
                        rawDataLogFile.UidChannel2 = BitConverter.ToUInt32(DataLogRawBytes, i); 
                        i+=4; 

                        // 4 bytes for threshold values for 4 channels
                        rawDataLogFile.ThresholdChannel2 = BitConverter.ToSingle(DataLogRawBytes, i);
                        i+=4;

                        // 4 bytes for UIDs for 4 channels
                        rawDataLogFile.UidChannel3 = BitConverter.ToUInt32(DataLogRawBytes, i); 
                        i+=4; 

                        // 4 bytes for threshold values for 4 channels
                        rawDataLogFile.ThresholdChannel3 = BitConverter.ToSingle(DataLogRawBytes, i);
                        i+=4;

                        // 4 bytes for UIDs for 4 channels
                        rawDataLogFile.UidChannel4 = BitConverter.ToUInt32(DataLogRawBytes, i); 
                        i+=4; 

                        // 4 bytes for threshold values for 4 channels
                        rawDataLogFile.ThresholdChannel4 = BitConverter.ToSingle(DataLogRawBytes, i);
                        i+=4;

                        // 4 bytes for the to display the data log interval who describes the logging interval
                        rawDataLogFile.LoggingInterval = BitConverter.ToUInt32(DataLogRawBytes, i);
                        i+=4;

                        // 4 bytes for the timestamp at which the last data log was recorded
                        rawDataLogFile.Timestamp = BitConverter.ToUInt32(DataLogRawBytes, i);
                        i+=4;
                        
                        // Adds one RawDataLog per stored block. Being a do-while, the loop always
                        // parses at least the first block, which the Length check above ensures
                        // exists, and it stops once the cursor reaches the buffer end.
                        RawDataLogFiles.Add(rawDataLogFile);
                        
                    }while (i < DataLogRawBytes.Length);
                    
                    // With the V2 portal setting, string-based files with names and units from
                    // deviceConfig go into DataLogFiles; otherwise V15 record files go into
                    // V15DataLogFiles. Only one of the two lists is filled per call.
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
                    reportBackStatus.Invoke("No Data logs to process");
                    applicationLogger.Error("The DataLogRawBytes is null or empty, no data logs to process");
                }
            }
            catch(Exception ex)
            {
                applicationLogger.Error(ex, MethodBase.GetCurrentMethod().Name, "Failed to process data logs for "+ SerialNumber + ". Aborting..");
                throw;
            }        
        }

        /// <summary>
        /// Builds one V15 file per raw block, in buffer order. The stored count is copied as is, so
        /// it can exceed the number of records kept after NaN filtering.
        /// </summary>
        private void InterpretDataLogs()
        {
            applicationLogger.Debug("Interpreting data logs for " +  SerialNumber);
            try {
                for (int i = 0; i < RawDataLogFiles.Count; i++)
                {
                    V15PortableBaseDeviceDataLogFile tempDataLogFile = new V15PortableBaseDeviceDataLogFile();

                    tempDataLogFile.ChannelInfo = V15GetChannelInfoForCurrentFile(RawDataLogFiles[i]);
                    tempDataLogFile.CountOfLogsInCurrentFile = (uint)RawDataLogFiles[i].NumberOfLogs;
                    // The interval comes from the block's metadata, not from the device
                    // configuration.
                    tempDataLogFile.DataLoggingInterval = RawDataLogFiles[i].LoggingInterval;
                    tempDataLogFile.GasLog = V15ComputeGasLogsFromRawData(RawDataLogFiles[i]);

                    V15DataLogFiles.Add(tempDataLogFile);
                
                }
            }
            catch(Exception ex)
            {
                applicationLogger.Error(ex, MethodBase.GetCurrentMethod().Name, "Failed to interpret data logs for "+ SerialNumber+".");
                throw;
            }
        }

        /// <summary>
        /// Index j maps to channel j+1. The list always has four entries in channel order, with no
        /// filtering on the UIDs found.
        /// </summary>
        private List<V15GasLogChannelConfig> V15GetChannelInfoForCurrentFile(RawDataLog rawDataLogFile)
        {
            List<V15GasLogChannelConfig> channelInfo = new List<V15GasLogChannelConfig>();
            try {
                for (int j = 0; j< 4; j++)
                {
                    V15GasLogChannelConfig channel = new V15GasLogChannelConfig();

                    if (j == 0)
                    {
                        channel.UID = rawDataLogFile.UidChannel1;
                        channel.Threshold = rawDataLogFile.ThresholdChannel1;
                    }
                    else if (j == 1)
                    {
                        channel.UID = rawDataLogFile.UidChannel2;
                        channel.Threshold = rawDataLogFile.ThresholdChannel2;
                    }
                    else if (j == 2)
                    {
                        channel.UID = rawDataLogFile.UidChannel3;
                        channel.Threshold = rawDataLogFile.ThresholdChannel3;
                    }
                    else 
                    {
                        channel.UID = rawDataLogFile.UidChannel4;
                        channel.Threshold = rawDataLogFile.ThresholdChannel4;
                    }
                        
                    channelInfo.Add(channel);
                }
            }
            catch(Exception ex)
            {
                applicationLogger.Error(ex, MethodBase.GetCurrentMethod().Name, "Failed to get channel info for "+ SerialNumber + ".");
                throw;
            }
            return channelInfo;
        }

        /// <summary>
        /// Rebuilds timestamps from the block's last-log time and interval. Example: Timestamp
        /// 10000, interval 60 and 5 records give a first time of 9700, and the records are stamped
        /// 9700, 9760, 9820, 9880 and 9940. The newest record thus sits one interval before
        /// Timestamp. Both current-file timestamp fields are inherited and are overwritten on each
        /// call.
        /// </summary>
        private List<DataLogRecord> V15ComputeGasLogsFromRawData(RawDataLog rawDataLog)
        {
            List <DataLogRecord> rawDataLogList = new List <DataLogRecord>();

            applicationLogger.Debug("Interpreting data logs for "+ SerialNumber);
            try 
            {
                int j = 0;

                LastLogTimestampOfCurrentFile = rawDataLog.Timestamp;
                uint period = rawDataLog.LoggingInterval;
                int countOfLogs = rawDataLog.NumberOfLogs;

                // A scratch buffer reused for every record; each pass overwrites all 16 bytes
                // before reading.
                byte[] tempDataLog = new byte[16];

                // period * countOfLogs multiplies a uint by an int, which C# evaluates as a long,
                // so the product itself cannot overflow.
                FirstLogTimestampOfCurrentFile = (uint)(LastLogTimestampOfCurrentFile - (UInt64)(period * countOfLogs));
                int offset = 0;

                // Steps 16 bytes at a time over exactly countOfLogs records, which is the size
                // ProcessDataLogs gave DataLogBytes.
                for (j = 0; j < countOfLogs * 16; j += 16)
                {
                    DataLogRecord gasLogRecord = new DataLogRecord();

                    Array.Copy(rawDataLog.DataLogBytes, j, tempDataLog, 0, 16);
                    // Reversing the whole record flips each float's bytes for BitConverter and
                    // also reverses their order. The first value on the wire therefore lands at
                    // offset 12 and becomes Channel1Value, and the last lands at offset 0 for
                    // Channel4.
                    Array.Reverse(tempDataLog, 0, 16);                      

                    // Rounding to 2 decimals works on the float widened to a double. NaN stays NaN
                    // through Math.Round, so the check below still catches it.
                    gasLogRecord.Channel1Value = (float)Math.Round(BitConverter.ToSingle(tempDataLog, 12),2);
                    gasLogRecord.Channel2Value = (float)Math.Round(BitConverter.ToSingle(tempDataLog, 8),2);
                    gasLogRecord.Channel3Value = (float)Math.Round(BitConverter.ToSingle(tempDataLog, 4),2);
                    gasLogRecord.Channel4Value = (float)Math.Round(BitConverter.ToSingle(tempDataLog, 0),2);
                        
                    // offset counts every record, dropped ones included, so a skipped NaN record
                    // leaves a gap in time instead of shifting later stamps.
                    gasLogRecord.Timestamp = (uint)(FirstLogTimestampOfCurrentFile + (period * offset));

                    // A record is dropped if any channel is NaN, including Channel5Value, which
                    // this method never sets. Dropped records are only logged at debug level.
                    if (!double.IsNaN(gasLogRecord.Channel1Value) && !double.IsNaN(gasLogRecord.Channel2Value) && !double.IsNaN(gasLogRecord.Channel3Value) && !double.IsNaN(gasLogRecord.Channel4Value) && !double.IsNaN(gasLogRecord.Channel5Value))   
                    {
                        rawDataLogList.Add(gasLogRecord);
                    }
                   else
                   {
                        applicationLogger.Debug("Found nan value");
                   }
                    offset++;
                    

                }
            }
            catch(Exception ex)
            {
                applicationLogger.Error(ex, MethodBase.GetCurrentMethod().Name, "Failed to compute gas logs from raw data for "+ SerialNumber+".");
                throw;
            }
            return rawDataLogList;
        }

        /// <summary>
        /// Makes the same per-block pass as the V15 overload, but output goes into DataLogFiles.
        /// Each block's count and interval are written to inherited fields, which hold the last
        /// block's values after the loop; the uint interval is cast to int for that field.
        /// </summary>
        private void InterpretDataLogs(AlveRio.DeviceConfig.PortableBaseDeviceConfig deviceConfig)
        {
            applicationLogger.Debug("Interpreting data logs for "+ SerialNumber);
        
            int i = 0;
            
            try{
                for (i = 0; i < RawDataLogFiles.Count; i++)
                {
                    PortableBaseDeviceDataLogFile tempDataLogFile = new PortableBaseDeviceDataLogFile();

                    tempDataLogFile.channelConfigs = GetChannelInfoForCurrentFile(RawDataLogFiles[i], deviceConfig);
                    
                    CountOfLogsInCurrentFile = RawDataLogFiles[i].NumberOfLogs;
                    DataLoggingIntervalOfCurrentFile = (int) RawDataLogFiles[i].LoggingInterval;

                    tempDataLogFile.gasLogs = ComputeGasLogsFromRawData(RawDataLogFiles[i]);

                    DataLogFiles.Add(tempDataLogFile);
                
                }
            }
            catch(Exception ex)
            {
                applicationLogger.Error(ex, MethodBase.GetCurrentMethod().Name, "Failed to interpret data logs for "+ SerialNumber+".");
                throw;
            }
        }

        /// <summary>
        /// UIDs come from the block, but display names and units come from the current
        /// deviceConfig, so every block gets the same names and units whenever it was logged.
        /// channelNumber runs from 1 to 4.
        /// </summary>
        private List<GasLogChannelConfig> GetChannelInfoForCurrentFile(RawDataLog rawDataLogFile, AlveRio.DeviceConfig.PortableBaseDeviceConfig deviceConfig)
        {
            List<GasLogChannelConfig> channelInfo = new List<GasLogChannelConfig>();
            try {
                for (int j = 0; j< 4; j++)
                {
                    GasLogChannelConfig channel = new GasLogChannelConfig();

                    if (j == 0)
                    {
                        channel.sensorUid = rawDataLogFile.UidChannel1;
                        channel.sensorDisplayName = deviceConfig.Channel1Name;
                        channel.sensorUoM = deviceConfig.UnitChannel1;
                        channel.channelNumber = (uint)(j+1);
                    }
                    else if (j == 1)
                    {
                        channel.sensorUid = rawDataLogFile.UidChannel2;
                        channel.sensorDisplayName = deviceConfig.Channel2Name;
                        channel.sensorUoM = deviceConfig.UnitChannel2;
                        channel.channelNumber = (uint)(j+1);
                    }
                    else if (j == 2)
                    {
                        channel.sensorUid = rawDataLogFile.UidChannel3;
                        channel.sensorDisplayName = deviceConfig.Channel3Name;
                        channel.sensorUoM = deviceConfig.UnitChannel3;
                        channel.channelNumber = (uint)(j+1);
                    }
                    else 
                    {
                        channel.sensorUid = rawDataLogFile.UidChannel4;
                        channel.sensorDisplayName = deviceConfig.Channel4Name;
                        channel.sensorUoM = deviceConfig.UnitChannel4;
                        channel.channelNumber = (uint)(j+1);
                    }
                        
                    channelInfo.Add(channel);
                }
            }
            catch(Exception ex)
            {
                applicationLogger.Error(ex, MethodBase.GetCurrentMethod().Name, "Failed to get channel info for "+ SerialNumber+ ".");
                throw;
            }
            return channelInfo;
        }

        /// <summary>
        /// Uses the same decoding and timestamping as V15ComputeGasLogsFromRawData, but each kept
        /// record becomes five strings: the timestamp, then channels 1 to 4. Only those four
        /// channels are checked for NaN.
        /// </summary>
        private List<List<string>> ComputeGasLogsFromRawData(RawDataLog rawDataLog)
        {
            List <List<string>> rawDataLogList = new List <List<string>>();

            applicationLogger.Debug("Interpreting data logs for "+ SerialNumber);
            try {
                int j = 0;

                LastLogTimestampOfCurrentFile = rawDataLog.Timestamp;
                uint period = rawDataLog.LoggingInterval;
                int countOfLogs = rawDataLog.NumberOfLogs;

                byte[] tempDataLog = new byte[16];

                FirstLogTimestampOfCurrentFile = (uint)(LastLogTimestampOfCurrentFile - (UInt64)(period * countOfLogs));
                int offset = 0;

                for (j = 0; j < countOfLogs * 16; j += 16)
                {
                    List<string> gasLogRecord = new List<string>();

                    Array.Copy(rawDataLog.DataLogBytes, j, tempDataLog, 0, 16);
                    Array.Reverse(tempDataLog, 0, 16);                      

                    var gasLogValue1 = (float)Math.Round(BitConverter.ToSingle(tempDataLog, 12),2);
                    var gasLogValue2 = (float)Math.Round(BitConverter.ToSingle(tempDataLog, 8),2);
                    var gasLogValue3 = (float)Math.Round(BitConverter.ToSingle(tempDataLog, 4),2);
                    var gasLogValue4 = (float)Math.Round(BitConverter.ToSingle(tempDataLog, 0),2);
                        
                    var timestamp = (uint)(FirstLogTimestampOfCurrentFile + (period * offset));
    
                    if (!double.IsNaN(gasLogValue1) && !double.IsNaN(gasLogValue2) && !double.IsNaN(gasLogValue3) && !double.IsNaN(gasLogValue4))   
                    {
                        // ToString() uses the current culture, so the decimal separator in the
                        // value strings follows the machine's locale.
                        gasLogRecord.Add(timestamp.ToString());
                        gasLogRecord.Add(gasLogValue1.ToString());
                        gasLogRecord.Add(gasLogValue2.ToString());
                        gasLogRecord.Add(gasLogValue3.ToString());
                        gasLogRecord.Add(gasLogValue4.ToString());
                        rawDataLogList.Add(gasLogRecord);
                    }
                   else
                   {
                        applicationLogger.Debug("Found nan value");
                   }
                    offset++;
                    

                }
            }
            catch(Exception ex)
            {
                applicationLogger.Error(ex, MethodBase.GetCurrentMethod().Name, "Failed to compute gas logs from raw data for "+ SerialNumber + ".");
                throw;
            }
            return rawDataLogList;
        }

        /// <summary>
        /// Appends byte by byte to the inherited DataLogRawBytesList, which ReadDataLogs recreates
        /// at the start of each readout. Being protected virtual, it can be overridden by a derived
        /// class. An exception here is logged but not rethrown, so StoreDataLogMetadata carries on
        /// and still appends the later fields.
        /// </summary>
        protected virtual void AddBytesToDataLogList(byte[] rawBytes)
        {
            try
            {
                foreach (var ele in rawBytes)
                {
                    DataLogRawBytesList.Add(ele);
                }
            }
            catch(Exception ex)
            {
                applicationLogger.Error(ex, "Error in adding raw bytes to DeviceConfigRawBytesList for "+ SerialNumber);
            }
        }
    }
}
