/*
 * Runs a Gasman portable instrument on top of a shared base device, talking Modbus through a
 * communicator guarded by the base's port lock. The constructor fixes the extraction tasks, the
 * processing tasks that parse and summarise what was read, and data-log tasks when that feature is
 * on. Event logs flow from ReadEventLogs, which fills EventLogRawBytes with 10-byte records, to
 * ParseEventLogs, which turns them into binary and text entries that ReadLastCalDate then
 * searches. ReadDeviceBasicInfo has to run before parsing because it rebuilds the event log
 * processor for the module type it reads. While the mute setting is on, a 30-second timer repeats
 * the mute write.
 */
using NLog;
using AlveRio.Core;
using AlveRio.DataLog;
using AlveRio.DeviceConfig;
using ConnectCore;
using ConnectCore.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Events;
using EvneLia.Helpers;

namespace AlveRio.Devices
{
    public class PortableGasman : PortableBaseDevice
    {

        public override List<Action> DataLogExtractionTasksList { get; set; }

        public override List<Action> DataLogProcessingTasksList { get; set; }

        protected override List<Action> DeviceDataExtractionTasks { get; set; }

        protected override List<Action> DeviceDataProcessTasks { get; set; }

        /// <summary>
        /// Module type read from the device by ReadDeviceBasicInfo. It selects the event log
        /// processor and, for toxic modules, the stricter calibration filter in ReadLastCalDate.
        /// </summary>
        protected GasmanModuleType iModuleType { get; set; }
        private readonly NLog.Logger applicationLogger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Settings consulted by ReadEventLogs, the mute methods and InitDataLogObjects.
        /// </summary>
        private IAppSettings _appSettings;

        public PortableGasman(IEventAggregator eventAggregator, IPortableCommunicator communicator, IAppSettings appSettings) : base(eventAggregator, communicator, appSettings)
        {
            EventLogSizeKnown = true;
            // Starts with a no-module processor; ReadDeviceBasicInfo replaces it once the real
            // module type is known.
            eventLogProcessor = new EventLogProcessorGasman(GasmanModuleType.NoModule);

            _appSettings = appSettings;
            MinValidTimeStamp = 1072915200;

            // ReadDeviceBasicInfo comes before ReadEventLogs in this list, so the processor used
            // later in parsing already matches the module type.
            DeviceDataExtractionTasks = new List<Action>
            {
                MuteConnectedDevices,
                ReadDeviceBasicInfo,
                ReadDeviceTime,
                SyncDeviceTime,
                ReadDeviceConfig,
                ReadEventLogs,
                ReadCalDueDate,
                ReadBatteryLevel
            };

            // ParseEventLogs is placed before the counting steps and before ReadLastCalDate, which
            // searches the BinaryEventLog that parsing fills.
            DeviceDataProcessTasks = new List<Action>
            {
                ProcessDeviceConfig,
                ParseEventLogs,
                CountAlarms,
                CountFaults,
                CountEventLogPeriod,
                ReadLastCalDate
            };
            // When the data log feature is off, the data log task lists are not assigned here.
            if (AppGlobals.EnableDataLogFeature)
            {
                DataLogExtractionTasksList = new List<Action>
                {
                    ReadDataLogs,
                };

                DataLogProcessingTasksList = new List<Action>
                {
                    ProcessDataLogs
                };
            }
        }

        /// <summary>
        /// Maps each logical register to this model's Modbus address. Every read and write in the
        /// class looks its address up through ModbusRegisterMap, so each register used below needs
        /// an entry here.
        /// </summary>
        public override void PopulateModbusMap()
        {
            applicationLogger.Trace("Populating Gasman Modbus map");

            try
            {
                ModbusRegisterMap.Add(ModbusRegisters.InstrumentTime, 201);
                ModbusRegisterMap.Add(ModbusRegisters.CalibrationDue, 503);
                ModbusRegisterMap.Add(ModbusRegisters.EventLogSize, 632);
                ModbusRegisterMap.Add(ModbusRegisters.ModuleType, 5);


                ModbusRegisterMap.Add(ModbusRegisters.EventLogReadFwdControl, 600);
                ModbusRegisterMap.Add(ModbusRegisters.EventLogsBufferStart, 601);

                ModbusRegisterMap.Add(ModbusRegisters.ClearEventLogs, 631);

                ModbusRegisterMap.Add(ModbusRegisters.LoggingInterval, 323);

                ModbusRegisterMap.Add(ModbusRegisters.Alarm1Level, 400);
                ModbusRegisterMap.Add(ModbusRegisters.Alarm1Type, 401);
                ModbusRegisterMap.Add(ModbusRegisters.Alarm2Level, 405);
                ModbusRegisterMap.Add(ModbusRegisters.Alarm2Type, 406);
                ModbusRegisterMap.Add(ModbusRegisters.LoggingThresholdValue, 324);

                ModbusRegisterMap.Add(ModbusRegisters.UID, 7);
                ModbusRegisterMap.Add(ModbusRegisters.Name, 8);
                ModbusRegisterMap.Add(ModbusRegisters.Unit, 319);

                //Data log register for Gasman
                ModbusRegisterMap.Add(ModbusRegisters.DataLogReadFwdControl, 700);
                ModbusRegisterMap.Add(ModbusRegisters.DataLogsBufferStart, 702);
                ModbusRegisterMap.Add(ModbusRegisters.DataLogCount, 701);
                ModbusRegisterMap.Add(ModbusRegisters.DataLogSize, 729);
                ModbusRegisterMap.Add(ModbusRegisters.ClearDataLogs, 727);
                ModbusRegisterMap.Add(ModbusRegisters.DataLogPeriodInMetadata, 723);
                ModbusRegisterMap.Add(ModbusRegisters.ThresholdInMetadata, 725);
                ModbusRegisterMap.Add(ModbusRegisters.UidInMetadata, 722);
                ModbusRegisterMap.Add(ModbusRegisters.TimeOfLastLog, 724);

                // Test Mode register for Gasman
                ModbusRegisterMap.Add(ModbusRegisters.TestTuneRegister, 204);
                ModbusRegisterMap.Add(ModbusRegisters.TestLedRegister, 211);

                //Mute Device register
                ModbusRegisterMap.Add(ModbusRegisters.MuteDeviceRegister, 202);

                //Battery Register
                ModbusRegisterMap.Add(ModbusRegisters.BatteryLevelRegister, 208);

            }
            catch (Exception ex)
            {

                // On failure, the map as filled so far is attached to the exception's Data before
                // rethrowing.
                if (!ex.Data.Contains("ModbusMap"))
                    ex.Data.Add("ModbusMap", ModbusRegisterMap);

                applicationLogger.Error(ex, "Failed to populate Modbus map for Gasman");
                throw;
            }
            

            applicationLogger.Trace("Done Populating Modbus map for Gasman");
        }

        /// <summary>
        /// Each entry pairs a number with the sub-values accepted for that event type.
        /// CalibrationSuccess, 15 with 0, matches the eventId 15 and eventByte 0 filter in
        /// ReadLastCalDate, while CalibrationFail shares id 15 with sub-values 1 to 5.
        /// </summary>
        protected override void PopulateAlarmsFaultsMap()
        {
            applicationLogger.Trace($"Populating alarm fault event log map for {SerialNumber}");

            try
            {
                EventLogDictionary.Add(EventLogType.Alarm1, (7, new int?[] { 3 }));
                EventLogDictionary.Add(EventLogType.Alarm2, (8, new int?[] { 3 }));
                EventLogDictionary.Add(EventLogType.Fault, (13, new int?[0]));
                EventLogDictionary.Add(EventLogType.CalibrationSuccess, (15, new int?[] { 0 }));
                EventLogDictionary.Add(EventLogType.CalibrationFail, (15, new int?[] { 1, 2, 3, 4, 5 }));
                EventLogDictionary.Add(EventLogType.Configuration, (28, new int?[0]));
            }
            catch (Exception ex)
            {

                if (!ex.Data.Contains("EventLogDictionary"))
                {
                    ex.Data.Add("EventLogDictionary", EventLogDictionary);
                }
                
                applicationLogger.Error(ex, "Failed to populate Event log map for "+SerialNumber);

                throw;
            }
            

            applicationLogger.Trace("Done Populating alarm fault event log map for "+SerialNumber);
        }

        protected override void ReadDeviceBasicInfo()
        {
            applicationLogger.Debug($"Reading device basic info for {SerialNumber}");

            try
            {
                // Resets the display units buffer to eight zero bytes on every basic info read.
                DisplayUnitsArrayForHarmony = new byte[8];
                lock (LockDeviceComPort)
                {
                    // One-register read of the module type. The raw 16-bit value is cast straight
                    // to the enum, so an unlisted value becomes an unnamed enum value rather than
                    // an error.
                    byte[] commandToReadModuleType = ModbusProtocol.ConstructReadPacket(ModbusRegisterMap[ModbusRegisters.ModuleType], 1);
                    iModuleType = (GasmanModuleType)Communicator.ReadUInt16FromDevice(commandToReadModuleType);

                }
                // Rebuilt outside the lock because it needs no port access; ParseEventLogs later
                // uses this processor.
                eventLogProcessor = new EventLogProcessorGasman(iModuleType);
                applicationLogger.Info($"iModule type for {SerialNumber} is {iModuleType}");
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, $"Failed to read iModule info for {SerialNumber}");
                throw;
            }
            

            applicationLogger.Debug($"Done Reading device basic info for {SerialNumber}");
        }

        protected override void ReadEventLogs()
        {
            // With the setting off, HasEventLog is not set here and only a status message is
            // written.
            if (_appSettings.ReadEventLogs)
            {
                HasEventLog = true;
                applicationLogger.Info($"Starting to read event logs for {SerialNumber}");

                try
                {
                    InitLogReadOut();
                    applicationLogger.Info($"Initialized event logs readout for {SerialNumber}");
                }
                catch (Exception ex)
                {

                    applicationLogger.Error(ex, $"Failed to initialize event logs readout for {SerialNumber}");
                    throw;
                }
                

                try
                {
                    TotalNumberOfEvents = GetTotalEvents();

                    applicationLogger.Info($"Total event logs for {SerialNumber} is {TotalNumberOfEvents}");
                }
                catch (Exception ex)
                {

                    applicationLogger.Error(ex, $"Failed to read total number of event logs for {SerialNumber}");
                    throw;
                }
                

                // A zero or negative total gives an empty raw buffer, so parsing later finds
                // nothing to walk.
                if (TotalNumberOfEvents <= 0)
                {
                    applicationLogger.Debug($"No event logs to read for {SerialNumber}.");
                    EventLogRawBytes = new byte[0];
                    SetExtractionStatus("No events to read");
                }
                else
                {
                    SetExtractionStatus("Reading Event logs");
                    // Each event is 10 bytes, which is five 16-bit registers. At most ten events
                    // are requested at a time.
                    ushort eventRecordSizeInBytes = 10;
                    ushort registerLengthForOneEvent = 5;
                    NumberOfEventsRead = 0;

                    // Sized for exactly TotalNumberOfEvents records; 23 events give 230 bytes.
                    EventLogRawBytes = new byte[TotalNumberOfEvents * eventRecordSizeInBytes];
                    NumberOfEventsRead = 0;

                    applicationLogger.Debug($"Starting loop to read event logs for {SerialNumber}");

                    try
                    {
                        // Worked example with 23 events. Pass 1 reads 50 registers, counts 10,
                        // reaches progress 43, copies 100 bytes to offset 0 and calls
                        // NextLogsReadOut. Pass 2 (eventCounter 10) does the same into offset 100
                        // and reaches 86. Pass 3 (eventCounter 20) sees 3 left, reads 15
                        // registers, counts 23 and reaches 100. It copies 30 bytes to offset 200,
                        // skips NextLogsReadOut and ends through AbortEventLogRead and break.
                        for (int eventCounter = 0; eventCounter <= TotalNumberOfEvents; eventCounter += 10)
                        {
                            ushort noOfRegistersToReadThisTime;

                            // More than ten remaining reads a full batch of 50 registers. Ten or
                            // fewer reads only what is left, so 3 events give 15 registers.
                            if ((TotalNumberOfEvents - NumberOfEventsRead) > 10)
                            {
                                noOfRegistersToReadThisTime = (ushort)(10 * registerLengthForOneEvent);
                            }
                            else
                            {
                                noOfRegistersToReadThisTime = (ushort)((TotalNumberOfEvents - NumberOfEventsRead) * registerLengthForOneEvent);
                            }

                            byte[] eventRawBytes;

                            lock (LockDeviceComPort)
                            {
                                // Every batch reads from the same buffer start register;
                                // NextLogsReadOut is called between batches only while events
                                // remain.
                                byte[] commandToReadEvents = ModbusProtocol.ConstructReadPacket(ModbusRegisterMap[ModbusRegisters.EventLogsBufferStart], noOfRegistersToReadThisTime);
                                eventRawBytes = Communicator.ReadFromDevice(commandToReadEvents);
                            }

                            if ((TotalNumberOfEvents - NumberOfEventsRead) > 10)
                            {
                                NumberOfEventsRead += 10;
                            }
                            else
                            {
                                NumberOfEventsRead += (TotalNumberOfEvents - NumberOfEventsRead);
                            }


                            // Integer percentage: 10 of 23 read gives 1000 / 23 = 43.
                            ExtractionProgress = ((NumberOfEventsRead * 100) / TotalNumberOfEvents);

                            // Skips the three leading bytes of the Modbus read reply (address,
                            // function code, byte count). The payload goes to eventCounter × 10
                            // bytes, the offset of that batch's first event.
                            Array.Copy(eventRawBytes, 3, EventLogRawBytes, (eventCounter * registerLengthForOneEvent) * 2, (noOfRegistersToReadThisTime * 2));

                            if ((TotalNumberOfEvents - NumberOfEventsRead) > 0)
                            {
                                NextLogsReadOut();
                            }
                            
                            // Once every event is counted, AbortEventLogRead is called and the
                            // loop leaves through break.
                            if (TotalNumberOfEvents == NumberOfEventsRead)
                            {
                                AbortEventLogRead();
                                break;
                            }
                            
                        }
                    }
                    catch (Exception ex)
                    {

                        // Progress counters are attached to the exception so a failed read shows
                        // how far it got.
                        if (!ex.Data.Contains("NumberOfEventsRead"))
                            ex.Data.Add("NumberOfEventsRead", NumberOfEventsRead);

                        if (!ex.Data.Contains("TotalEvents"))
                            ex.Data.Add("TotalEvents", TotalNumberOfEvents);

                        applicationLogger.Error(ex, $"Failed during event logs reading process for {SerialNumber}");
                        throw;
                    }
                    

                    applicationLogger.Info($"Finished reading event logs for {SerialNumber}");
                }

            }
            else
            {
                SetExtractionStatus("Read event logs turned off. Not reading event logs");
            }
        }


        public override void ParseEventLogs()
        {
            // HasEventLog is set only by ReadEventLogs, and only when the read setting is on.
            if (HasEventLog)
            {
                applicationLogger.Info($"Parsing event logs for {SerialNumber}");

                IEventLogBinary binaryEvent;
                IEventLogText textEvent;
                int eventLogCounter = 0;
                var eachEventLogBytes = new byte[10];

                SetExtractionStatus("Parsing event logs");

                try
                {
                    // Walks the raw buffer one 10-byte record at a time. The bound
                    // TotalNumberOfEvents × 10 equals the buffer size allocated in ReadEventLogs.
                    for (eventLogCounter = 0; eventLogCounter < (TotalNumberOfEvents * 10); eventLogCounter += 10)
                    {
                        Array.Copy(EventLogRawBytes, eventLogCounter, eachEventLogBytes, 0, 10);

                        //skip if event id is 255 and 254 or event byte is above 31
                        if (eachEventLogBytes[4] != 0xFF && eachEventLogBytes[4] != 0xFE && eachEventLogBytes[4] <= 31)
                        {
                            // Reached only for records whose byte 4, the event id, is between 0
                            // and 31. Skipped records mean BinaryEventLog and TextEventLog can end
                            // up shorter than TotalNumberOfEvents.
                            binaryEvent = eventLogProcessor.GetBinaryEventLog(eachEventLogBytes);

                            BinaryEventLog.Add(binaryEvent);

                            // The text entry is built from the binary entry just parsed, so the
                            // two lists grow in step.
                            textEvent = eventLogProcessor.GetTextEventLog(binaryEvent);

                            TextEventLog.Add(textEvent);
                        }
                    }
                }
                catch (Exception ex)
                {

                    if (!ex.Data.Contains("EventLogCounter"))
                        ex.Data.Add("EventLogCounter", eventLogCounter);

                    if (!ex.Data.Contains("BinaryEventLogCount"))
                        ex.Data.Add("BinaryEventLogCount", BinaryEventLog.Count);

                    if (!ex.Data.Contains("TextEventLogCount"))
                        ex.Data.Add("TextEventLogCount", TextEventLog.Count);

                    // The record being parsed is attached as hex text to help diagnose the
                    // failure.
                    if (!ex.Data.Contains("EventLogBytesBeingProcessed"))
                        ex.Data.Add("EventLogBytesBeingProcessed", BitConverter.ToString(eachEventLogBytes));

                    applicationLogger.Error(ex, $"Failed during parsing of event logs for {SerialNumber}");
                    throw;
                }
                

                applicationLogger.Info($"Done parsing event logs for {SerialNumber}");

            }
        }

        protected override void ReadLastCalDate()
        {
            applicationLogger.Info($"Reading last cal date for {SerialNumber}");

            applicationLogger.Info($"Module type for {SerialNumber} is {iModuleType}");

            IEventLogBinary lastCalibratedRecord;

            try
            {
                // For toxic modules, a success record also needs its data, read as a float, to be
                // above 0.05. Other modules accept any record with event id 15 and event byte 0.
                // The newest timestamp wins, and FirstOrDefault gives null when nothing matches.
                if (iModuleType == GasmanModuleType.Toxic)
                {
                    lastCalibratedRecord = BinaryEventLog.Where(log => log.eventId == 15 && log.eventByte == 0 && CalculateValueFromData(log.eventData) > 0.05)
                                                       .OrderByDescending(log => log.timeStamp).FirstOrDefault();
                }
                else
                {
                    lastCalibratedRecord = BinaryEventLog.Where(log => log.eventId == 15 && log.eventByte == 0)
                                                        .OrderByDescending(log => log.timeStamp).FirstOrDefault();
                }

                applicationLogger.Info($"Last calibration record for {SerialNumber} is {lastCalibratedRecord}");
            }
            catch (Exception ex)
            {

                applicationLogger.Error(ex, $"Failed to parse last calibration date for {SerialNumber}:{ProductType}");
                throw;
            }

            try
            {
                // With no matching record, LastCalTimeStamp and LastCalibrated keep whatever
                // values they held before.
                if (lastCalibratedRecord != null)
                {
                    LastCalTimeStamp = lastCalibratedRecord.timeStamp;

                    applicationLogger.Info($"Last calibrated record for {SerialNumber} is {lastCalibratedRecord.timeStamp}");

                    LastCalibrated = ConvertUintToDateTimeString(LastCalTimeStamp);

                    applicationLogger.Info($"Last calibrated record is {lastCalibratedRecord.timeStamp}");
                }
                else
                {
                    applicationLogger.Info("No Last calibrated record found for " + SerialNumber + " ");
                }
            }
            catch (Exception ex)
            {

                applicationLogger.Error(ex, $"Failed to process last calibration record for {SerialNumber}");
                throw;
            }
            

            applicationLogger.Info("Done Reading last cal date for " + SerialNumber);
        }

        protected override void ReadBatteryLevel()
        {
            applicationLogger.Debug($"Trying to read battery level for {SerialNumber}, {DeviceCaption}");
            try
            {
                SetExtractionStatus("Reading Battery Level");

                byte[] getBatteryLevel = ModbusProtocol.ConstructReadPacket(ModbusRegisterMap[ModbusRegisters.BatteryLevelRegister], 1);
                // Virtual devices report a fixed level of 4 without touching the port.
                // Pending-file devices keep whatever BatteryLevel already holds.
                if (DeviceType == PortableDeviceType.Virtual)
                {
                    BatteryLevel = 4;
                }
                else if (DeviceType == PortableDeviceType.Physical)
                {
                    lock (LockDeviceComPort)
                    {
                        BatteryLevel = Communicator.ReadUInt16FromDevice(getBatteryLevel);
                    }
                }

                applicationLogger.Debug($"The battery level of device {SerialNumber}, {DeviceCaption} is {BatteryLevel}");

                // The score is the level capped at 4: a reading of 6 scores 4 and a reading of 2
                // scores 2.
                if (BatteryLevel < 4)
                {
                    BatteryLevelScore = BatteryLevel;
                }
                else if (BatteryLevel >= 4)
                {
                    BatteryLevelScore = 4;
                }
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, $"Failed during reading battery level for {SerialNumber}, {DeviceCaption}");
                throw;
            }
            

            applicationLogger.Debug($"Finished reading battery level for {SerialNumber}, {DeviceCaption}");
        }

        /// <summary>
        /// Takes the low 32 bits of data, lowest byte first, and reinterprets them as a
        /// single-precision float in the machine's byte order. On a little-endian machine,
        /// 0x3F800000 gives 1.0.
        /// </summary>
        private float CalculateValueFromData(long data)
        {
            try
            {
                byte b1 = (byte)(data >> 0);
                byte b2 = (byte)(data >> 8);
                byte b3 = (byte)(data >> 16);
                byte b4 = (byte)(data >> 24);

                byte[] b = new byte[4] { b1, b2, b3, b4 };

                applicationLogger.Debug($"Byte array is {BitConverter.ToString(b)}");

                return BitConverter.ToSingle(b);
            }
            catch (Exception ex)
            {

                if (!ex.Data.Contains("DataToConvert"))
                {
                    ex.Data.Add("DataToConvert", data);
                }
                
                applicationLogger.Error(ex, $"Failed to calcualte floating point value from data byte array for {SerialNumber}");

                throw;
            }
        }

        /// <summary>
        /// Construction errors are logged and swallowed, leaving PortableDeviceDataLog as it was.
        /// </summary>
        public override void InitDataLogObjects()
        {
            applicationLogger.Info($"Instantiating data log objects for {SerialNumber}");
            try
            {
                PortableDeviceDataLog = new PortableGasmanDataLog(Communicator, ModbusRegisterMap, SerialNumber, ProductType, _appSettings);
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, $"Error in creating data log objects for {SerialNumber}");
            }
        }

        /// <summary>
        /// Construction errors are logged but not rethrown, leaving PortableDeviceConfig as it was.
        /// </summary>
        public override void InitDeviceConfigObject()
        {
            applicationLogger.Info($"Instantiating device config object for {SerialNumber}");
            try
            {
                PortableDeviceConfig = new PortableGasmanConfig(Communicator, ModbusRegisterMap, SerialNumber, ProductType);
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, $"Error in creating device config object for {SerialNumber}");
            }
        }

        /// <summary>
        /// Under the port lock, opens the handle, writes 1 to the test tune register and 2 to the
        /// test LED register, then reads both back and logs them as remaining seconds. The handle
        /// is closed in finally even if a write throws. Errors are logged, not rethrown.
        /// </summary>
        public override void EnableSounderAndLed()
        {
            applicationLogger.Info($"In EnableSounderAndLed function for {SerialNumber}, {DeviceCaption}.");
            try
            {
                applicationLogger.Debug($"Waiting for com port in method EnableSounderAndLed for {SerialNumber}, {DeviceCaption}");
                lock (LockDeviceComPort)
                {
                    Communicator.OpenDeviceHandle();
                    try
                    {
                        var writeBytesToEnableSounderData = new byte[] { 0x00, 0x01 };
                        var writeBytesToEnableSounderPayload = ModbusProtocol.ConstructWritePacket(ModbusRegisterMap[ModbusRegisters.TestTuneRegister], 1, writeBytesToEnableSounderData);
                        bool enableTuneSounder = Communicator.WriteBytesToDevice(writeBytesToEnableSounderPayload);

                        var writeBytesToEnableLedData = new byte[] { 0x00, 0x02 };
                        var writeBytesToEnableLedPayload = ModbusProtocol.ConstructWritePacket(ModbusRegisterMap[ModbusRegisters.TestLedRegister], 1, writeBytesToEnableLedData);
                        bool enableLed = Communicator.WriteBytesToDevice(writeBytesToEnableLedPayload);

                        var writeBytesCheckTestTuneData = ModbusProtocol.ConstructReadPacket(ModbusRegisterMap[ModbusRegisters.TestTuneRegister], 1);
                        var checkTestTune = Communicator.ReadUInt16FromDevice(writeBytesCheckTestTuneData);

                        applicationLogger.Debug($"The remaining seconds for activated sounder is {checkTestTune}");

                        var writeBytesCheckTestLedData = ModbusProtocol.ConstructReadPacket(ModbusRegisterMap[ModbusRegisters.TestLedRegister], 1);
                        var checkTestLed = Communicator.ReadUInt16FromDevice(writeBytesCheckTestLedData);

                        applicationLogger.Debug($"The remaining seconds for activated LED is {checkTestLed}");
                    }
                    finally
                    {
                        Communicator.CloseDeviceHandle();
                    }

                    // Cleared only when the writes and read-backs finish without an exception; a
                    // failure jumps to the outer catch and leaves the flag unchanged.
                    EnableSounderForPoolFleetMode = false;
                }
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, $"Failed to enable sounder for device {SerialNumber}, {DeviceCaption}");
            }
        }

        /// <summary>
        /// Writes 0 to both the test tune and test LED registers inside an open and close pair held
        /// under the port lock. Errors are logged, not rethrown.
        /// </summary>
        public override void DisableSounderAndLed()
        {
            applicationLogger.Info($"In DisableSounderAndLed function for {SerialNumber}, {DeviceCaption}.");
            try
            {
                applicationLogger.Debug($"Waiting for com port in method DisableSounderAndLed for {SerialNumber}, {DeviceCaption}");
                lock (LockDeviceComPort)
                {
                    Communicator.OpenDeviceHandle();
                    try
                    {
                        var writeBytesToDisableSounderData = new byte[] { 0x00, 0x00 };
                        var writeBytesToDisableSounderPayload = ModbusProtocol.ConstructWritePacket(ModbusRegisterMap[ModbusRegisters.TestTuneRegister], 1, writeBytesToDisableSounderData);
                        bool disableTestTone = Communicator.WriteBytesToDevice(writeBytesToDisableSounderPayload);

                        var writeBytesToDisableLedData = new byte[] { 0x00, 0x00 };
                        var writeBytesToDisableLedPayload = ModbusProtocol.ConstructWritePacket(ModbusRegisterMap[ModbusRegisters.TestLedRegister], 1, writeBytesToDisableLedData);
                        bool disableLed = Communicator.WriteBytesToDevice(writeBytesToDisableLedPayload);
                    }
                    finally
                    {
                        Communicator.CloseDeviceHandle();
                    }
                }
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, $"Failed to disable sounder for device {SerialNumber}, {DeviceCaption}");
            }
        }

        public override void MuteConnectedDevices()
        {
            applicationLogger.Info($"In MuteConnectedDevices function for {SerialNumber}, {DeviceCaption}.");

            try
            {
                if (_appSettings.MuteDevices)
                {
                    applicationLogger.Debug($"Mute setting it on, enabling mute for device {SerialNumber}, {DeviceCaption}");
                    applicationLogger.Debug($"Waiting for com port in method MuteConnectedDevices for {SerialNumber}, {DeviceCaption}");

                    // StopMuteDevicesTimer is called before a new 30 000 ms timer replaces
                    // MuteDevicesTimer, and the handler is registered before the timer is started.
                    StopMuteDevicesTimer();
                    MuteDevicesTimer = new RenrirenTimer(30 * 1000);
                    MuteDevicesTimer.RegisterHandler(MuteDeviceTimerEventHandler);

                    lock (LockDeviceComPort)
                    {
                        // While a device or data log operation is in progress, the mute is written
                        // without opening or closing the handle. Otherwise the write gets its own
                        // open and close, and the handle is closed even if the write fails.
                        if(OverallDeviceOperationStatus == DeviceOperationStatus.InProgress || OverallDataLogOperationStatus == DataLogOperationStatus.InProgress)
                        {
                            MuteDevice();
                        }
                        else
                        {
                            Communicator.OpenDeviceHandle();
                            try
                            {
                                MuteDevice();
                            }
                            finally
                            {
                                Communicator.CloseDeviceHandle();
                            }
                        }

                    }

                    // The timer starts only after the first mute write succeeds. A failure goes to
                    // the catch, which logs without rethrowing.
                    MuteDevicesTimer.Start();
                }
                else
                {
                    applicationLogger.Debug($"Mute setting is off, not muting device {SerialNumber}, {DeviceCaption}");
                }
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, $"Failed to mute device {SerialNumber}, {DeviceCaption}");
            }
        }

        /// <summary>
        /// Timer callback. It repeats the mute under the same lock and the same open and close
        /// rule, then starts the timer again while the setting stays on. With the setting off, it
        /// stops the timer. Unlike MuteConnectedDevices, it rethrows errors.
        /// </summary>
        private void MuteDeviceTimerEventHandler()
        {
            try
            {
                applicationLogger.Info($"In MuteDeviceTimerEventHandler function for {SerialNumber}, {DeviceCaption}.");
                if (_appSettings.MuteDevices)
                {
                    lock (LockDeviceComPort)
                    {
                        if (OverallDeviceOperationStatus == DeviceOperationStatus.InProgress || OverallDataLogOperationStatus == DataLogOperationStatus.InProgress)
                        {
                            MuteDevice();
                        }
                        else
                        {
                            Communicator.OpenDeviceHandle();
                            try
                            {
                                MuteDevice();
                            }
                            finally
                            {
                                Communicator.CloseDeviceHandle();
                            }
                        }
                    }

                    MuteDevicesTimer.Start();
                }
                else if(!_appSettings.MuteDevices)
                {
                    MuteDevicesTimer.Stop();
                }
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, $"Error in mute device timer event handler");
                throw;
            }
        }

        /// <summary>
        /// Writes 1 to the mute register. Callers already hold the port lock and decide whether the
        /// handle needs opening.
        /// </summary>
        private void MuteDevice()
        {
            try
            {
                var writeBytesToMuteData = new byte[] { 0x00, 0x01 };
                var writeBytesToMutePayload = ModbusProtocol.ConstructWritePacket(ModbusRegisterMap[ModbusRegisters.MuteDeviceRegister], 1, writeBytesToMuteData);
                bool tryMute = Communicator.WriteBytesToDevice(writeBytesToMutePayload);
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex);
                throw;
            }
        }
        /// <summary>
        /// Writes 0 to the mute register inside its own open and close under the port lock. It
        /// leaves MuteDevicesTimer running, so the handler can mute the device again while the
        /// setting is on.
        /// </summary>
        public override void UnmuteDevice()
        {
            applicationLogger.Info($"In UnmuteDevice function for {SerialNumber}, {DeviceCaption}.");
            try
            {
                applicationLogger.Debug($"Waiting for com port in method UnmuteDevice for {SerialNumber}, {DeviceCaption}");
                lock (LockDeviceComPort)
                {
                    Communicator.OpenDeviceHandle();
                    try
                    {
                        var writeBytesToUnmuteData = new byte[] { 0x00, 0x00 };
                        var writeBytesToUnmutePayload = ModbusProtocol.ConstructWritePacket(ModbusRegisterMap[ModbusRegisters.MuteDeviceRegister], 1, writeBytesToUnmuteData);
                        bool tryUnmute = Communicator.WriteBytesToDevice(writeBytesToUnmutePayload);
                    }
                    finally
                    {
                        Communicator.CloseDeviceHandle();
                    }
                }
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, $"Failed to unmute device {SerialNumber}, {DeviceCaption}");
            }
        }

    }
}
