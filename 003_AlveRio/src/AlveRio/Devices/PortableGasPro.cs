/*
 * Drives one Gas-Pro portable over Modbus: it fills the register and event-id maps, reads channel
 * info, clock, calibration dates, event logs and battery level, and mutes or unmutes the device.
 * The constructor registers the per-device work as ordered action lists. Extraction tasks fill
 * shared state such as DisplayUnitsArrayForHarmony, EventLogRawBytes and NumberOfEventsRead, and
 * the processing tasks later consume it, so ReadDeviceBasicInfo and ReadEventLogs must run before
 * ParseEventLogs. Every exchange with the device takes LockDeviceComPort so that the extraction
 * tasks, the data-log objects and the periodic mute timer never talk to the port at the same time.
 */
using ConnectCore;
using ConnectCore.Interfaces;
using EvneLia.Helpers;
using AlveRio.Core;
using AlveRio.DataLog;
using AlveRio.DeviceConfig;
using NLog;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlveRio.Devices
{
    /// <summary>
    /// Defines the object for a portable Gas-Pro device.
    /// Inherits from the PortableBaseDevice class
    /// Purpose is to define the device specific functions
    /// </summary>
    public class PortableGasPro : PortableBaseDevice
    {
        /// <summary>
        /// Kept so that the overrides can check the ReadEventLogs, DeleteDeviceLogs and MuteDevices
        /// switches each time they run, instead of a value captured once at construction.
        /// </summary>
        IAppSettings _appSettings;

        /// Creates the instance for logging with NLog
        readonly Logger applicationLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Constructor of the Gaspro derived class
        /// </summary>
        /// <param name="eventAggregator"></param>
        /// <param name="communicator"></param>
        /// <param name="appSettings"></param>

        public PortableGasPro(IEventAggregator eventAggregator, IPortableCommunicator communicator, IAppSettings appSettings) : base(eventAggregator, communicator, appSettings)
        {
            // Marks the event log size as unknown. ReadEventLogs does not take a size up front; it
            // reads blocks until it finds a record whose id is 10.
            EventLogSizeKnown = false;
            _appSettings = appSettings;
            // Gas-Pro records go through this processor. ParseEventLogs hands it the display units
            // array before decoding.
            eventLogProcessor = new EventLogProcessorGasPro();
            MinValidTimeStamp = 1262304000;
            // Order matters. MuteConnectedDevices runs first so the device is muted before the
            // reads. ReadDeviceBasicInfo fills DisplayUnitsArrayForHarmony, which ParseEventLogs
            // needs, and ReadEventLogs fills EventLogRawBytes and NumberOfEventsRead.
            DeviceDataExtractionTasks = new List<Action>()
            {
                MuteConnectedDevices,
                ReadDeviceBasicInfo,
                ReadDeviceTime,
                SyncDeviceTime,
                ReadDeviceConfig,
                ReadEventLogs,
                ReadCalDueDate,
                ReadLastCalDate,
                ReadBatteryLevel,
            };

            // These steps work only on data the extraction list already read. ParseEventLogs
            // builds BinaryEventLog and TextEventLog, and the counting steps after it work from
            // that data.
            DeviceDataProcessTasks = new List<Action>()

            {

                ProcessDeviceConfig,
                ParseEventLogs,
                CountAlarms,
                CountFaults,
                CountEventLogPeriod,

            };
            // Data-log work is registered only when the global feature flag is on. When it is off,
            // neither list is assigned here.
            if (AppGlobals.EnableDataLogFeature)
            {
                DataLogExtractionTasksList = new List<Action>()
                {
                    ReadDataLogs
                };

                DataLogProcessingTasksList = new List<Action>()
                {
                    ProcessDataLogs
                };
            }
        }

        #region Overridden functions

        /// <summary>
        /// Creates the map of the event log type to its event id and event bytes
        /// </summary>
        protected override void PopulateAlarmsFaultsMap()

        {

            // Called on a map that should still be empty. Each Add below pairs an event type with
            // its numeric event id.
            applicationLogger.Trace("Populating alarm fault event log map for " + SerialNumber);

            try
            {
                // Each entry is a tuple of event id and an empty nullable-int array, so no extra
                // byte pattern is tied to any of these event types.
                EventLogDictionary.Add(EventLogType.Alarm1, (15, new int?[] { }));
                EventLogDictionary.Add(EventLogType.Alarm2, (17, new int?[] { }));
                EventLogDictionary.Add(EventLogType.Fault, (8, new int?[] { }));
                EventLogDictionary.Add(EventLogType.CalibrationSuccess, (11, new int?[] { }));
                EventLogDictionary.Add(EventLogType.CalibrationFail, (12, new int?[] { }));
                EventLogDictionary.Add(EventLogType.Configuration, (29, new int?[] { }));

            }

            catch (Exception ex)

            {
                // The partly filled dictionary goes into ex.Data only if no earlier handler added
                // it. The exception is then rethrown, so a failed map stops the caller.
                if (!ex.Data.Contains("EventLogDictionary")) ex.Data.Add("EventLogDictionary", EventLogDictionary);

                applicationLogger.Error(ex, "Failed to populate Event log map for " + SerialNumber);

                throw;
            }

            applicationLogger.Trace("Done Populating alarm fault event log map for " + SerialNumber);

        }

        /// <summary>
        /// Populates the modbus register map of the device with the register type and corresponding address
        /// </summary>
        public override void PopulateModbusMap()
        {

            // Register addresses used by every read and write in this class, the data-log object
            // and the config object. Later code reaches them only through ModbusRegisterMap
            // lookups.
            applicationLogger.Trace("Populating GasPro Modbus map");

            try
            {
                ModbusRegisterMap.Add(ModbusRegisters.InstrumentTime, 252);
                ModbusRegisterMap.Add(ModbusRegisters.CalibrationDue, 500);
                ModbusRegisterMap.Add(ModbusRegisters.LastCalibrated, 517);
                // EventLogReadFwdControl and ClearEventLogs both use 951. DataLogReadFwdControl
                // and ClearDataLogs share 950, and SelectedChannelDisplayUnit and Unit share 353.
                // What happens at these shared addresses depends on the value written there.
                ModbusRegisterMap.Add(ModbusRegisters.EventLogReadFwdControl, 951);
                ModbusRegisterMap.Add(ModbusRegisters.EventLogsBufferStart, 1009);
                ModbusRegisterMap.Add(ModbusRegisters.ClearEventLogs, 951);
                ModbusRegisterMap.Add(ModbusRegisters.NumberOfActiveChannels, 7);
                // Register 350 picks the channel that the per-channel reads act on.
                // ReadDeviceBasicInfo and ReadLastCalDate write it before each read of 353 or 517.
                ModbusRegisterMap.Add(ModbusRegisters.SelectedChannel, 350);
                ModbusRegisterMap.Add(ModbusRegisters.SelectedChannelDisplayUnit, 353);
                ModbusRegisterMap.Add(ModbusRegisters.ThresholdEnable, 280);
                ModbusRegisterMap.Add(ModbusRegisters.LoggingInterval, 953);
                ModbusRegisterMap.Add(ModbusRegisters.Name, 352);
                ModbusRegisterMap.Add(ModbusRegisters.UID, 351);
                ModbusRegisterMap.Add(ModbusRegisters.Unit, 353);
                ModbusRegisterMap.Add(ModbusRegisters.Alarm1Level, 358);
                ModbusRegisterMap.Add(ModbusRegisters.Alarm1Type, 359);
                ModbusRegisterMap.Add(ModbusRegisters.Alarm2Level, 361);
                ModbusRegisterMap.Add(ModbusRegisters.Alarm2Type, 362);
                ModbusRegisterMap.Add(ModbusRegisters.DataLogReadFwdControl, 950);
                ModbusRegisterMap.Add(ModbusRegisters.DataLogsBufferStart, 999);
                ModbusRegisterMap.Add(ModbusRegisters.ClearDataLogs, 950);
                ModbusRegisterMap.Add(ModbusRegisters.LoggingThresholdValue, 369);
                ModbusRegisterMap.Add(ModbusRegisters.TestTuneRegister, 605);
                ModbusRegisterMap.Add(ModbusRegisters.MuteDeviceRegister, 600);
                ModbusRegisterMap.Add(ModbusRegisters.ProtectRegister, 201);
                ModbusRegisterMap.Add(ModbusRegisters.BatteryLevelRegister, 146);
            }
            catch (Exception ex)
            {
                // Any failure while adding is logged with the map attached to ex.Data and then
                // rethrown.
                if (!ex.Data.Contains("ModbusMap"))
                    ex.Data.Add("ModbusMap", ModbusRegisterMap);

                applicationLogger.Error(ex, "Failed to populate Modbus map for GasPro");

                throw;
            }
            applicationLogger.Trace("Done Populating Modbus map for GasPro");

        }

        /// <summary>

        /// Reads the number of active channels and the display unit of each channel

        /// </summary>

        protected override void ReadDeviceBasicInfo()
        {
            applicationLogger.Trace("In ReadDeviceBasicInfo method in GasPro");
            applicationLogger.Trace("Populating GasPro display units array");

            try
            {

                List<Byte> displayUnitsArrayBytes = new List<Byte>();

                lock (LockDeviceComPort)
                {

                    // The active channel count is read in one request. The loop below still visits
                    // all eight channel slots no matter what count comes back.
                    byte[] commandBufferNumberOfChannels = ModbusProtocol.ConstructReadPacket(ModbusRegisterMap[ModbusRegisters.NumberOfActiveChannels], 1);

                    NumberOfActiveChannels = Communicator.ReadUInt16FromDevice(commandBufferNumberOfChannels);

                    // Each pass must write the channel select register and only then read the
                    // display unit. The read returns the unit of whichever channel is currently
                    // selected, so the order can't be swapped.
                    for (byte i = 1; i <= 8; i++)
                    {
                        // The channel number goes into a two-byte big-endian register value. For
                        // channel 3 that is {0, 3}.
                        var selectedChannelNumber = new byte[] { 0, i };

                        var writeNextChannelHarmony = ModbusProtocol.ConstructWritePacket(ModbusRegisterMap[ModbusRegisters.SelectedChannel], 1, selectedChannelNumber);

                        bool writeRes = Communicator.WriteBytesToDevice(writeNextChannelHarmony);


                        var commandDisplayUnit = ModbusProtocol.ConstructReadPacket(ModbusRegisterMap[ModbusRegisters.SelectedChannelDisplayUnit], 1);
                        ushort disp_Unit = Communicator.ReadUInt16FromDevice(commandDisplayUnit);

                        // Only the first byte of the value is kept. On a little-endian host that
                        // is the low byte, so a unit value of 0x0002 adds 2. The result is one
                        // byte per channel, eight in total.
                        var writeArray = BitConverter.GetBytes((Int16)disp_Unit);

                        displayUnitsArrayBytes.Add(writeArray[0]);
                    }

                }
                // The array is replaced only after all eight channels are read. If a read throws,
                // the property keeps its earlier value, and the catch attaches that value.
                DisplayUnitsArrayForHarmony = new byte[displayUnitsArrayBytes.Count];
                DisplayUnitsArrayForHarmony = displayUnitsArrayBytes.ToArray();

                applicationLogger.Debug("Populated Gaspro display units array for {@value1}. The array is {@value2}", SerialNumber, DisplayUnitsArrayForHarmony);
            }
            catch (Exception ex)
            {
                if (!ex.Data.Contains("DisplayUnitsArray"))
                    ex.Data.Add("DisplayUnitsArray", DisplayUnitsArrayForHarmony);
                applicationLogger.Error(ex, "Failed to populate display units array for GasPro");
                throw;
            }
        }

        /// <summary>
        /// This function will extract the Event Logs binary data
        /// It uses the ModbusProtocol ConstructReadPacket() function to create the packet
        /// which is then passed on to the ReadFromDevice() function
        /// to complete the transaction. At the end, it sets the instance variable containing
        /// the event logs data and the number of event logs read.
        /// </summary>
        protected override void ReadEventLogs()
        {
            // When the setting is off, HasEventLog is not touched here. Whether ParseEventLogs
            // runs then depends on the value the flag already had.
            if (_appSettings.ReadEventLogs)
            {
                //Setting this flag to allow handling portables that do not have an event log
                HasEventLog = true;

                applicationLogger.Info("Starting to read event logs for " + SerialNumber);

                int logId;
                List<byte> AllValidEventLogBytes;

                try
                {
                    // The readout must start before the block reads below. If it fails, it is
                    // logged and rethrown, and no blocks are read.
                    InitLogReadOut();
                    applicationLogger.Info("Initialized event logs readout for " + SerialNumber);
                }
                catch (Exception ex)
                {
                    applicationLogger.Error(ex, "Failed to initialize event logs readout for " + SerialNumber);
                    throw;
                }

                SetExtractionStatus("Reading Event logs");

                // The counter is reset on every run. The final byte count is taken from it, so a
                // stale value would copy the wrong number of bytes.
                NumberOfEventsRead = 0;

                logId = 0;

                applicationLogger.Debug("Starting loop to read event logs for " + SerialNumber);

                AllValidEventLogBytes = new List<byte>();

                try
                {

                    do
                    {
                        byte[] readLogBuffer;
                        lock (LockDeviceComPort)
                        {
                            // Each pass asks again for the same event-log buffer start address.
                            // The device is expected to supply the next block each time, so the
                            // loop moves forward with no address change here.
                            var cmd = ModbusProtocol.ConstructReadPacket(ModbusRegisterMap[ModbusRegisters.EventLogsBufferStart], 91);
                            // The response is expected to be 185 bytes long.
                            readLogBuffer = Communicator.ReadFromDevice(cmd, 185);
                        }

                        // Dropping 2 trailing and 3 leading bytes leaves the record payload. From
                        // 185 bytes this leaves 180, which is five 36-byte records.
                        readLogBuffer = readLogBuffer.SkipLast(2).ToArray();
                        readLogBuffer = readLogBuffer.Skip(3).ToArray();

                        // Records 0 to 4 are checked. With 180 payload bytes the last record
                        // starts at offset 4 * 36 = 144.
                        int lastRecordIndex = 4;
                        for (var j = 0; j <= lastRecordIndex; j++)
                        {
                            var oneEventLog = new byte[36];
                            Array.Copy(readLogBuffer, j * 36, oneEventLog, 0, 36);

                            // The first byte of a record is its id. Id 1 is a stored event, and id
                            // 10 ends the log.
                            logId = oneEventLog[0];

                            // Only records with id 1 are kept, and only their first 12 bytes. The
                            // other 24 bytes of each 36-byte slot are dropped, and records with
                            // any other id are skipped.
                            if ((logId != 255) && (logId == 1))
                            {
                                for (int k = 0; k < 12; k++)
                                {
                                    AllValidEventLogBytes.Add(oneEventLog[k]);
                                }
                                // The count is increased once for every 12 bytes added, so
                                // AllValidEventLogBytes always holds NumberOfEventsRead * 12
                                // bytes.
                                NumberOfEventsRead++;
                            }

                            // The end marker copies the gathered bytes into EventLogRawBytes. For
                            // example, 7 stored events give a 7 * 12 = 84 byte array. Any records
                            // after the marker in the same block are ignored.
                            if (logId == 10)
                            {
                                var count = NumberOfEventsRead * 12;
                                EventLogRawBytes = new byte[count];
                                Array.Copy(AllValidEventLogBytes.ToArray(), EventLogRawBytes, count);
                                // The break only leaves the record loop. The outer do-while then
                                // ends because logId is still 10.
                                break;
                            }
                        }
                    }
                    while (logId != 10);
                }
                catch (Exception ex)
                {
                    // The count and the last record id seen go into ex.Data, which shows where the
                    // readout stopped. The exception is then rethrown.
                    if (!ex.Data.Contains("NumberOfEventsRead"))
                        ex.Data.Add("NumberOfEventsRead", NumberOfEventsRead);

                    if (!ex.Data.Contains("logId"))
                        ex.Data.Add("logId", logId);


                    applicationLogger.Error(ex, "Failed during event logs reading process for " + SerialNumber);
                    throw;
                }

                applicationLogger.Info("Finished reading event logs for " + SerialNumber);
            }
            else
            {
                // Only the status text changes. No device traffic happens and EventLogRawBytes is
                // left as it was.
                SetExtractionStatus("Read event logs turned off. Not reading event logs");
            }
        }

        /// <summary>
        /// Calls the parse raw bytes function from the event log processor class.
        /// The raw binary data is processed and placed in a list of EventLog objects
        /// that the program uses to store the event logs
        /// </summary>
        public override void ParseEventLogs()
        {
            //Adding this check so that if the portable does not have an event log
            //then these steps can be skipped

            if (HasEventLog)
            {
                applicationLogger.Info("Parsing event logs for " + SerialNumber);

                IEventLogBinary tempLogBinary;
                IEventLogText tempText;

                int EventLogCounter = 0;

                byte[] eachEventLogBytes = new byte[12];

                SetExtractionStatus("Parsing event logs");

                // The processor gets the per-channel display units before any record is decoded,
                // because the text form of a record may depend on the unit of its channel.
                eventLogProcessor.DisplayUnitsEnum = DisplayUnitsArrayForHarmony;

                try
                {

                    // Walks the raw bytes in 12-byte steps, the record size ReadEventLogs stored.
                    // For 84 bytes the offsets are 0, 12, …, 72, which gives seven records. An
                    // empty array adds nothing.
                    for (EventLogCounter = 0; EventLogCounter < EventLogRawBytes.Length; EventLogCounter += 12)
                    {
                        //instead of making the Event logs a 3-dimensional array we are making it
                        //into a simple in Little Endian format
                        Array.Copy(EventLogRawBytes, EventLogCounter, eachEventLogBytes, 0, 12);

                        // Each binary record is built first and then turned into text, so
                        // BinaryEventLog and TextEventLog grow by one entry together on each pass.
                        tempLogBinary = eventLogProcessor.GetBinaryEventLog(eachEventLogBytes);

                        BinaryEventLog.Add(tempLogBinary);

                        tempText = eventLogProcessor.GetTextEventLog(tempLogBinary);

                        TextEventLog.Add(tempText);

                    }

                }
                catch (Exception ex)
                {
                    // The offset, the count reached in each list, and the hex form of the record
                    // that failed go into ex.Data. The exception is then rethrown.
                    if (!ex.Data.Contains("EventLogCounter"))
                        ex.Data.Add("EventLogCounter", EventLogCounter);

                    if (!ex.Data.Contains("BinaryEventLogCount"))
                        ex.Data.Add("BinaryEventLogCount", BinaryEventLog.Count);

                    if (!ex.Data.Contains("TextEventLogCount"))
                        ex.Data.Add("TextEventLogCount", TextEventLog.Count);

                    if (!ex.Data.Contains("EventLogBytesBeingProcessed"))
                        ex.Data.Add("EventLogBytesBeingProcessed", BitConverter.ToString(eachEventLogBytes));


                    applicationLogger.Error(ex, "Failed during parsing of event logs for " + SerialNumber);

                    throw;
                }
            }
        }

        /// <summary>
        /// This method reads the Last calibration timestamp
        /// </summary>
        protected override void ReadLastCalDate()
        {
            applicationLogger.Info("Reading last calibration date for " + SerialNumber);

            try
            {
                SetExtractionStatus("Reading Last Calibration Date");

                // A new list is made on every call, so values from an earlier read are never mixed
                // in. It always ends with exactly eight timestamps, one per channel slot.
                ListLastCalDatesHarmony = new List<uint>();
                lock (LockDeviceComPort)
                {
                    //We are iterating 8 times on every calibrated channel to find the last calibration date
                    for (int i = 1; i <= 8; i++)
                    {
                        // The int is turned into bytes and its first two bytes are swapped into
                        // big-endian order. On a little-endian host, i = 3 gives {3, 0, 0, 0} and
                        // then {0, 3}.
                        byte[] channelBuffer = BitConverter.GetBytes(i);

                        byte[] reverseChannelBuffer = { channelBuffer[1], channelBuffer[0] };

                        byte[] SelectCommand = ModbusProtocol.ConstructWritePacket(ModbusRegisterMap[ModbusRegisters.SelectedChannel], 1, reverseChannelBuffer);

                        // The channel must be selected before the read. The last-calibrated
                        // register reports the channel chosen by this write.
                        bool ackSelectedChannel = Communicator.WriteBytesToDevice(SelectCommand);

                        // Two registers are read and returned as one 32-bit timestamp.
                        byte[] commandBufferLastCal = ModbusProtocol.ConstructReadPacket(ModbusRegisterMap[ModbusRegisters.LastCalibrated], 2);

                        UInt32 lastCalTimeStamp = Communicator.ReadUInt32FromDevice(commandBufferLastCal);

                        ListLastCalDatesHarmony.Add(lastCalTimeStamp);
                    }

                    // The device's last calibration is taken as the latest of the eight channel
                    // timestamps. For example, {0, 1500, 1200, …} gives 1500. The list is never
                    // empty here.
                    LastCalTimeStamp = ListLastCalDatesHarmony.Max();
                }
                applicationLogger.Info($" Last Cal for {SerialNumber} is {LastCalTimeStamp}");
                // The string form comes from the base conversion helper, after the raw number is
                // logged.
                LastCalibrated = ConvertUintToDateTimeString(LastCalTimeStamp);
                applicationLogger.Info("Converted Last Cal for " + SerialNumber + " is " + LastCalibrated);
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, $"Failed to read last calibration date for {SerialNumber}:{ProductType}");
                throw;
            }
            applicationLogger.Debug("Done Reading Last calibration date for " + SerialNumber);
        }

        /// <summary>
        /// Reads the battery level and also calculates the score associated with the battery level
        /// </summary>
        protected override void ReadBatteryLevel()
        {
            applicationLogger.Debug("Trying to read battery level for " + SerialNumber + ", " + DeviceCaption);
            try
            {
                SetExtractionStatus("Reading Battery Level");

                // The request packet is built outside the lock. Only the exchange with the device
                // needs the port.
                byte[] readBatteryLevelPacket = ModbusProtocol.ConstructReadPacket(ModbusRegisterMap[ModbusRegisters.BatteryLevelRegister], 1);

                lock (LockDeviceComPort)
                {

                    BatteryLevel = Communicator.ReadUInt16FromDevice(readBatteryLevelPacket);

                }

                applicationLogger.Debug($"The battery level of device {SerialNumber}, {DeviceCaption} is {BatteryLevel}");

                // The score is the battery reading clamped to 0 through 4. A reading of 2 gives 2,
                // and 7 or any higher value gives 4.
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
                applicationLogger.Error(ex, "Failed during reading battery level for " + SerialNumber + ", " + DeviceCaption);

                throw;
            }
            applicationLogger.Debug("Finished reading battery level for " + SerialNumber + ", " + DeviceCaption);

        }

        /// <summary>
        /// Sends the device the clear event log command and clears the contents of the event log in
        /// the device
        /// </summary>
        public override void DeleteDeviceLogs()
        {
            try
            {
                // When the setting is off, only the status text changes and the port is not
                // opened.
                if (_appSettings.DeleteDeviceLogs)
                {

                    lock (LockDeviceComPort)
                    {
                        #region Wait for COM port and create packet
                        try
                        {
                            applicationLogger.Trace("Opening comms with " + SerialNumber);
                            // A failure to open is logged and not rethrown. The clear command
                            // below is still sent.
                            Communicator.OpenDeviceHandle();
                        }
                        catch (Exception)
                        {
                            applicationLogger.Error("Error in opening COM port for event log deletion for " + SerialNumber);
                        }

                        applicationLogger.Info("Deleting event logs for " + SerialNumber);

                        SetExtractionStatus("Deleting event logs");

                        // The value {0, 2} is written to the clear register. This is the same
                        // address ReadEventLogs reaches as EventLogReadFwdControl, so what the
                        // device does depends on this value.
                        byte[] deleteCommand = { 0, 2 };

                        var deleteCommandWithFormatting = ModbusProtocol.ConstructWritePacket(ModbusRegisterMap[ModbusRegisters.ClearEventLogs], 1, deleteCommand);
                        #endregion

                        try
                        {
                            // The close runs in the finally block, so the handle is released even
                            // if the write throws. That write error still reaches the outer catch,
                            // which sets an error status and rethrows.
                            bool ackDelete = Communicator.WriteBytesToDevice(deleteCommandWithFormatting);
                        }
                        finally
                        {
                            try
                            {
                                applicationLogger.Trace("Closing comms with " + SerialNumber);
                                // A close failure is only logged, so it never hides an exception
                                // from the write.
                                Communicator.CloseDeviceHandle();
                            }
                            catch (Exception)
                            {
                                applicationLogger.Error("Error in closing COM port for event log deletion for " + SerialNumber);
                            }
                        }
                    }
                }
                else
                {
                    applicationLogger.Info("Device event log deletion is turned off. Event logs for " + SerialNumber + " not deleted.");
                    SetExtractionStatus("Event logs deletion off. Not Deleting event logs.");
                }
            }
            catch (Exception ex)
            {

                applicationLogger.Error(ex, "Failed to delete event logs for device " + SerialNumber);
                SetExtractionStatus("Error in deleting event logs");

                throw;
            }
        }

        /// <summary>
        /// This function creates the object for the device data log read and parse operations
        /// </summary>
        public override void InitDataLogObjects()
        {

            applicationLogger.Info("Instantiating data log objects for " + SerialNumber);

            try
            {

                // The data-log object gets the register map, so PopulateModbusMap must run before
                // this. If construction fails, the error is logged and not rethrown, and
                // PortableDeviceDataLog keeps its earlier value.
                PortableDeviceDataLog = new PortableHarmonyDataLog(Communicator, ModbusRegisterMap, SerialNumber, ProductType, _appSettings);

            }

            catch (Exception ex)

            {
                applicationLogger.Error(ex, "Error in creating data log objects for " + SerialNumber);

            }

        }

        /// <summary>
        /// This function creates the object for the device config read and parse operations
        /// </summary>
        public override void InitDeviceConfigObject()
        {

            applicationLogger.Info("Instantiating device config object for " + SerialNumber);

            try

            {

                // This also uses the filled register map. A failure here is logged and not
                // rethrown, and PortableDeviceConfig stays as it was.
                PortableDeviceConfig = new PortableHarmonyConfig(Communicator, ModbusRegisterMap, SerialNumber, ProductType);

            }

            catch (Exception ex)

            {

                applicationLogger.Error(ex, "Error in creating device config object for " + SerialNumber);

            }

        }

        /// <summary>
        /// Empty override function. There is no sounder to enable for a Gas-Pro device
        /// </summary>
        public override void EnableSounderAndLed()
        {
            // Only writes log messages. Nothing is sent to the device, so callers may call it at
            // any time.
            applicationLogger.Info($"In EnableSounderAndLed function for {SerialNumber}, {DeviceCaption}.");

            try
            {

                applicationLogger.Debug("Not enabling sounder for a Gas-Pro device");

            }
            catch (Exception ex)
            {

                applicationLogger.Error(ex, "Failed to enable sounder for device " + SerialNumber + ", " + DeviceCaption);

            }

        }

        /// <summary>
        /// Empty override function. There is no sounder to disable for a Gas-Pro device
        /// </summary>
        public override void DisableSounderAndLed()
        {
            // Like EnableSounderAndLed, this only logs and sends nothing to the device.
            applicationLogger.Info($"In DisableSounderAndLed function for {SerialNumber}, {DeviceCaption}.");

            try
            {

                applicationLogger.Debug("Not disabling sounder for a Gas-Pro device");

            }
            catch (Exception ex)
            {

                applicationLogger.Error(ex, "Failed to disable sounder for device " + SerialNumber + ", " + DeviceCaption);

            }

        }

        /// <summary>
        /// This function is part of repeated-set device protection function. We first set the 
        /// required parameters and then set the mute device protection
        /// </summary>
        public override void MuteConnectedDevices()
        {
            // Muting is done once now and then repeated by a timer. Any exception is logged here
            // and not rethrown, so the extraction list moves on to the next task.
            applicationLogger.Info($"In MuteConnectedDevices function for {SerialNumber}, {DeviceCaption}.");

            try
            {
                if (_appSettings.MuteDevices)
                {
                    applicationLogger.Debug("Mute setting it on, enabling mute for device " + SerialNumber + ", " + DeviceCaption);

                    applicationLogger.Debug("Waiting for com port in method MuteConnectedDevices for " + SerialNumber + ", " + DeviceCaption);

                    // Any earlier timer is stopped first, so repeated calls don't leave several
                    // timers firing. A new timer constructed with 30000 then gets the re-mute
                    // handler.
                    StopMuteDevicesTimer();
                    MuteDevicesTimer = new RenrirenTimer(30000);
                    MuteDevicesTimer.RegisterHandler(MuteDeviceTimerEventHandler);

                    lock (LockDeviceComPort)
                    {
                        //Check if any function is in progress using the COM port
                        if ((OverallDeviceOperationStatus == DeviceOperationStatus.InProgress) || (OverallDataLogOperationStatus == DataLogOperationStatus.InProgress))
                        {
                            //Since device operations in progress, we do not call it COM port open/close
                            MuteDevice();
                        }

                        else
                        {
                            // With no operation in progress the port is opened just for the mute
                            // and closed in the finally block. An open handle is never left behind
                            // even if MuteDevice throws.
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

                    // The timer starts only after the first mute succeeds. If that mute throws,
                    // the catch is reached first and the timer is not started.
                    MuteDevicesTimer.Start();

                }

                else
                {
                    applicationLogger.Debug("Mute setting is off, not muting device " + SerialNumber + ", " + DeviceCaption);
                }

            }
            catch (Exception ex)
            {

                applicationLogger.Error(ex, "Failed to mute device " + SerialNumber + ", " + DeviceCaption);

            }
        }

        /// <summary>
        /// Runs on each timer tick and repeats the same in-progress check as MuteConnectedDevices.
        /// It restarts the timer only while the MuteDevices setting stays on.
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
                        //Check if any function is in progress using the COM port
                        if ((OverallDeviceOperationStatus == DeviceOperationStatus.InProgress) || (OverallDataLogOperationStatus == DataLogOperationStatus.InProgress))
                        {
                            //Since device operations in progress, we do not call it COM port open/close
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
                    //Making sure the muting happens all the time
                    //This is to address the scenario cases where a device has been disconnected and then
                    //connected again wherein the previous run of muting may not have muted the device.
                    //While closing the app, we will un-mute the devices that are currently connected and muted
                    //and not the ones that are not connected right now. Those un-muted device will be muted when connected
                    //So this will also ensure that once the tool closes, the devices unmute and in the next start
                    //gets muted again.
                    MuteDevicesTimer.Start();
                }
                else if (!_appSettings.MuteDevices)
                {
                    // Turning the setting off stops the timer on the next tick, which ends the
                    // re-mute cycle.
                    MuteDevicesTimer.Stop();
                }
            }
            catch (Exception ex)
            {

                // Unlike MuteConnectedDevices, this handler rethrows after logging. What happens
                // then depends on the timer that called it.
                applicationLogger.Error(ex, "Error in mute device timer event handler");

                throw;
            }
        }

        /// <summary>
        /// Sends two writes, and the caller must already hold LockDeviceComPort with an open
        /// handle. Both callers do this.
        /// </summary>
        private void MuteDevice()
        {
            try
            {
                //First writing the protection to 0 so that we can mute the device
                byte[] bufferProt = new byte[2];
                // The protect register is set to zero first. After that, the mute register at 600
                // is written with {0, 1}.
                byte[] unMutePacketP = ModbusProtocol.ConstructWritePacket(ModbusRegisterMap[ModbusRegisters.ProtectRegister], 1, bufferProt);
                bool ackTryUnmuteP = Communicator.WriteBytesToDevice(unMutePacketP);

                //Now muting the device
                byte[] buffer = { 0, 1 };
                byte[] mutePacket = ModbusProtocol.ConstructWritePacket(ModbusRegisterMap[ModbusRegisters.MuteDeviceRegister], 1, buffer);
                bool ackTryMute = Communicator.WriteBytesToDevice(mutePacket);
            }
            catch (Exception ex)
            {

                applicationLogger.Error(ex);

                throw;
            }
        }

        /// <summary>
        /// For un-muting the devices before closing the app
        /// </summary>
        public override void UnmuteDevice()
        {
            applicationLogger.Info($"In UnmuteDevice function for {SerialNumber}, {DeviceCaption}.");

            try
            {
                applicationLogger.Debug("Waiting for com port in method UnmuteDevice for " + SerialNumber + ", " + DeviceCaption);
                lock (LockDeviceComPort)
                {
                    // Unlike the mute path, the port is always opened here with no in-progress
                    // check. The close is in the finally block.
                    Communicator.OpenDeviceHandle();
                    try
                    {
                        // Same order as MuteDevice: the protect register is cleared, then the mute
                        // register is set to zero instead of {0, 1}.
                        byte[] bufferProt = new byte[2];
                        byte[] unMutePacketP = ModbusProtocol.ConstructWritePacket(ModbusRegisterMap[ModbusRegisters.ProtectRegister], 1, bufferProt);
                        bool ackTryUnmuteP = Communicator.WriteBytesToDevice(unMutePacketP);


                        byte[] buffer = new byte[2];
                        byte[] unMutePacket = ModbusProtocol.ConstructWritePacket(ModbusRegisterMap[ModbusRegisters.MuteDeviceRegister], 1, buffer);
                        bool ackTryUnmute = Communicator.WriteBytesToDevice(unMutePacket);
                    }
                    finally
                    {
                        Communicator.CloseDeviceHandle();
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failed unmute on one device does not
                // stop the caller from going on.
                applicationLogger.Error(ex, "Failed to unmute device " + SerialNumber + ", " + DeviceCaption);
            }
        }
        #endregion
    }
}
