/*
 * Reads, processes and controls a T4 portable device over Modbus, filling the base class's
 * register map, event-log map and the ordered task lists that drive extraction and processing.
 * Per-channel values are read by writing a channel number (1 to 8) to the SelectedChannel register
 * and then reading a register that reflects that channel. Each such write-then-read pair sits
 * inside one lock on LockDeviceComPort, so no other exchange can change the selected channel in
 * between. Event logs are pulled block by block into EventLogRawBytes, which ParseEventLogs later
 * decodes with the T4 event log processor. Muting is repeated by a timer for as long as the
 * MuteDevices setting stays on.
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
using System.Text;

namespace AlveRio.Devices
{
    /// <summary>
    /// overrides the default methods supported by the base implementation. Some operations are varying in T4 and therefore we override those.
    /// For others we use the default implementation in the base class
    /// </summary>
    public class PortableT4: PortableBaseDevice
    {
        /// <summary>
        /// Kept so the ReadEventLogs, DeleteDeviceLogs and MuteDevices flags are read each time a
        /// method runs, and so it can be handed to the data log object.
        /// </summary>
        IAppSettings _appSettings;
        private readonly Logger applicationLogger = LogManager.GetCurrentClassLogger();

        public PortableT4(IEventAggregator eventAggregator, IPortableCommunicator communicator, IAppSettings appSettings) : base (eventAggregator, communicator, appSettings)
        {
            // The T4 readout in ReadEventLogs does not use a count; it keeps reading until it
            // meets a record whose id is 10.
            EventLogSizeKnown = false;
            _appSettings = appSettings;
            // Decodes the 12-byte records that ParseEventLogs cuts out of EventLogRawBytes.
            eventLogProcessor = new EventLogProcessorT4();
            MinValidTimeStamp = 1262304000; // equivalent to DateTime of 1st Jan 2010
            

            // ParseEventLogs in the processing list depends on two tasks here: ReadDeviceBasicInfo
            // fills DisplayUnitsArrayForHarmony, and ReadEventLogs sets HasEventLog and
            // EventLogRawBytes. MuteConnectedDevices comes first in this list, and it also starts
            // the repeating mute timer.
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
                ReadBatteryLevel
            };

            DeviceDataProcessTasks = new List<Action>()
            {
                ProcessDeviceConfig,                
                ParseEventLogs,
                CountAlarms,
                CountFaults,
                CountEventLogPeriod
            };

            // The data log lists are only assigned when the global flag is on; otherwise they keep
            // whatever value the base class gives them.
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

        /// <summary>
        /// Each event type maps to a tuple of a numeric code and an empty nullable-int array. The
        /// catch attaches the partly filled map to the exception before logging and rethrowing.
        /// </summary>
        protected override void PopulateAlarmsFaultsMap()
        {
            applicationLogger.Trace("Populating alarm fault event log map for " + SerialNumber);
            try
            {

                EventLogDictionary.Add(EventLogType.Alarm1, (15, new int?[]{}));
                EventLogDictionary.Add(EventLogType.Alarm2, (17, new int?[] { }));
                EventLogDictionary.Add(EventLogType.Fault, (8, new int?[] { }));
                EventLogDictionary.Add(EventLogType.CalibrationSuccess, (11, new int?[] { }));
                EventLogDictionary.Add(EventLogType.CalibrationFail, (12, new int?[] { }));
                EventLogDictionary.Add(EventLogType.Configuration, (29, new int?[] { }));

            }
            catch (Exception ex)
            {
                // The key is checked first because this exception may already carry the entry from
                // an earlier handler, and adding an existing key to Exception.Data throws. The
                // same guard appears in every catch below.
                if (!ex.Data.Contains("EventLogDictionary"))
                    ex.Data.Add("EventLogDictionary",EventLogDictionary);
                applicationLogger.Error(ex, "Failed to populate Event log map for " + SerialNumber);
                throw;
            }
            applicationLogger.Trace("Done Populating alarm fault event log map for " + SerialNumber);
        }

        /// <summary>
        /// Fills ModbusRegisterMap with T4 addresses. Some registers share an address:
        /// SelectedChannelDisplayUnit and Unit are both 0x0161, EventLogReadFwdControl and
        /// ClearEventLogs are both 0x03b7, and DataLogReadFwdControl and ClearDataLogs are both
        /// 0x03b6. Each enum key may appear only once, while addresses may repeat.
        /// </summary>
        public override void PopulateModbusMap()
        {
            applicationLogger.Trace("Populating T4 Modbus map");
            try
            {
                ModbusRegisterMap.Add(ModbusRegisters.InstrumentTime, 0x00fc);
                ModbusRegisterMap.Add(ModbusRegisters.CalibrationDue, 0x01f4);
                ModbusRegisterMap.Add(ModbusRegisters.LastCalibrated, 0x0205);
                ModbusRegisterMap.Add(ModbusRegisters.EventLogReadFwdControl, 0x03b7);
                ModbusRegisterMap.Add(ModbusRegisters.EventLogsBufferStart, 0x03f1);
                ModbusRegisterMap.Add(ModbusRegisters.ClearEventLogs, 0x03b7);
                ModbusRegisterMap.Add(ModbusRegisters.NumberOfActiveChannels, 0x0007);
                ModbusRegisterMap.Add(ModbusRegisters.SelectedChannel, 0x015e); //with addition of trend settings in register 0x015c on 20/09/21.this register was changed to its current position. The new register is 15e  
                ModbusRegisterMap.Add(ModbusRegisters.SelectedChannelDisplayUnit, 0x0161); // with addition of trend settings in register 0x015c on 20/09/21.this register was changed to its current position. The new register is 161  
                ModbusRegisterMap.Add(ModbusRegisters.ThresholdEnable, 0x0118);
                ModbusRegisterMap.Add(ModbusRegisters.LoggingInterval, 0x03b9);
                ModbusRegisterMap.Add(ModbusRegisters.Name, 0x0160); //with addition of trend settings in register 0x015c on 20/09/21.this register was changed to its current position. The new register is 160  
                ModbusRegisterMap.Add(ModbusRegisters.UID, 0x015f); // with addition of trend settings in register 0x015c on 20/09/21.this register was changed to its current position. The new register is 15f            
                ModbusRegisterMap.Add(ModbusRegisters.Unit, 0x0161); //with addition of trend settings in register 0x015c on 20/09/21.this register was changed to its current position. The new register is 161
                ModbusRegisterMap.Add(ModbusRegisters.Alarm1Level, 0x0166); // with addition of trend settings in register 0x015c on 20/09/21.this register was changed to its current position. The new register is 166              
                ModbusRegisterMap.Add(ModbusRegisters.Alarm1Type, 0x0167);// with addition of trend settings in register 0x015c on 20/09/21.this register was changed to its current position. The new register is 167
                ModbusRegisterMap.Add(ModbusRegisters.Alarm2Level, 0x0169);//with addition of trend settings in register 0x015c on 20/09/21.this register was changed to its current position. The new register is 169    
                ModbusRegisterMap.Add(ModbusRegisters.Alarm2Type, 0x016A);// with addition of trend settings in register 0x015c on 20/09/21.this register was changed to its current position. The new register is 16A    
                ModbusRegisterMap.Add(ModbusRegisters.DataLogReadFwdControl, 0x03b6);
                ModbusRegisterMap.Add(ModbusRegisters.DataLogsBufferStart, 0x03e7);
                ModbusRegisterMap.Add(ModbusRegisters.ClearDataLogs, 0x03b6);
                ModbusRegisterMap.Add(ModbusRegisters.LoggingThresholdValue, 0x0171); // with addition of trend settings in register 0x015c on 20/09/21.this register was changed to its current position. The new register is 171      
                ModbusRegisterMap.Add(ModbusRegisters.TestTuneRegister, 0X025d); //TestTune
                ModbusRegisterMap.Add(ModbusRegisters.MuteDeviceRegister, 0X0258);
                ModbusRegisterMap.Add(ModbusRegisters.ProtectRegister, 0X00C9);

                ModbusRegisterMap.Add(ModbusRegisters.BatteryLevelRegister, 0X0092);
            }
            catch (Exception ex)
            {
                // The map is attached as it stood when the failing Add ran, so it shows how far
                // population got.
                if (!ex.Data.Contains("ModbusMap"))
                    ex.Data.Add("ModbusMap", ModbusRegisterMap);
                applicationLogger.Error(ex, "Failed to populate Modbus map for T4");
                throw;
            }
            applicationLogger.Trace("Done Populating Modbus map for T4");
        }

        /// <summary>
        /// Builds DisplayUnitsArrayForHarmony with one byte per channel. It always holds 8 entries,
        /// because the loop runs over channels 1 to 8 whatever NumberOfActiveChannels reads back.
        /// </summary>
        protected override void ReadDeviceBasicInfo()
        {
            applicationLogger.Trace("In ReadDeviceBasicInfo method in T4");
            applicationLogger.Trace("Populating T4 display units array");
            try
            {
                List<byte> displayUnitsList = new List<byte>();

                // The whole channel sweep holds the port lock, so another thread cannot move
                // SelectedChannel between a write and the read that depends on it.
                lock (LockDeviceComPort)
                {
                    var numberOpacket = ModbusProtocol.ConstructReadPacket(ModbusRegisterMap[ModbusRegisters.NumberOfActiveChannels], 1);
                    NumberOfActiveChannels = Communicator.ReadUInt16FromDevice(numberOpacket);
                    

                    for (byte k = 1; k <= 8; k++)
                    {

                        // The channel number is written as a big-endian 16-bit value, high byte 0
                        // and low byte k; for example, channel 3 becomes {0x00, 0x03}.
                        var packet = new byte[2] { 0, k };
                        
                        var opacket = ModbusProtocol.ConstructWritePacket(ModbusRegisterMap[ModbusRegisters.SelectedChannel], 1, packet);
                        var result1 = Communicator.WriteBytesToDevice(opacket);
                        var physicalUnitPacket = ModbusProtocol.ConstructReadPacket(ModbusRegisterMap[ModbusRegisters.SelectedChannelDisplayUnit], 1);
                        var unitTypeValue = Communicator.ReadUInt16FromDevice(physicalUnitPacket);
                        // On a little-endian host, index 0 of GetBytes is the low-order byte. For
                        // example, 0x0103 gives {0x03, 0x01}, so 0x03 is stored for that channel.
                        var displayUnitLowerByte = BitConverter.GetBytes((short)unitTypeValue);
                        displayUnitsList.Add(displayUnitLowerByte[0]);
                    }
                }

                this.DisplayUnitsArrayForHarmony = new byte[displayUnitsList.Count];
                this.DisplayUnitsArrayForHarmony = displayUnitsList.ToArray();
                applicationLogger.Info("Populated T4 display units array for {@value1}. The array is {@value2}", SerialNumber, DisplayUnitsArrayForHarmony);
            }
            catch (Exception ex)
            {
                if (!ex.Data.Contains("DisplayUnitsArray"))
                    ex.Data.Add("DisplayUnitsArray", DisplayUnitsArrayForHarmony);
                applicationLogger.Error(ex, "Failed to populate display units array for T4");
                throw;
            }
        }

        /// <summary>
        /// Runs only when the ReadEventLogs setting is on. HasEventLog is set before
        /// InitLogReadOut, so ParseEventLogs is gated on this flag even if a later step fails.
        /// </summary>
        protected override void ReadEventLogs()
        {
            if (_appSettings.ReadEventLogs)
            {
                HasEventLog = true;
                applicationLogger.Info("Starting to read event logs for " + SerialNumber);
                try
                {
                    InitLogReadOut();
                    applicationLogger.Info("Initialized event logs readout for " + SerialNumber);
                }
                catch (Exception ex)
                {
                    applicationLogger.Error(ex, "Failed to initialize event logs readout for " + SerialNumber);
                    throw;
                }
                SetExtractionStatus("Reading Event logs");
                this.NumberOfEventsRead = 0;
                int logId = 0;
                applicationLogger.Debug("Starting loop to read event logs for " + SerialNumber);
                this.NumberOfEventsRead = 0;
                // Collects the first 12 bytes of each id-1 record across all blocks until the
                // terminating record arrives.
                List<byte> rawEventLogList = new List<byte>();
                try
                {
                    // Each pass reads one 91-register block starting at EventLogsBufferStart. The
                    // loop ends only when a record with id 10 is met or a read throws.
                    do
                    {
                        byte[] rawEventLogBytes;
                        lock (LockDeviceComPort)
                        {
                            var logPacket = ModbusProtocol.ConstructReadPacket(ModbusRegisterMap[ModbusRegisters.EventLogsBufferStart], 91);

                            rawEventLogBytes = Communicator.ReadFromDevice(logPacket);
                        }

                        // The 2 trailing bytes and then the 5 leading bytes of the response are
                        // stripped. What remains must hold five 36-byte records (5 × 36 = 180
                        // bytes); a shorter reply makes Array.Copy below throw.
                        rawEventLogBytes = rawEventLogBytes.SkipLast(2).ToArray();
                        rawEventLogBytes = rawEventLogBytes.Skip(5).ToArray();


                        for (int k = 0; k <= 4; k++)
                        {
                            byte[] tempEventLogBytes = new byte[36];
                            Array.Copy(rawEventLogBytes, k * 36, tempEventLogBytes, 0, 36);
                            // The first byte of each 36-byte record is its id. Id 255 is passed
                            // over, id 1 is kept, id 10 ends the readout, and any other id is
                            // ignored.
                            logId = tempEventLogBytes[0];


                            if (logId != 255)
                            {
                                if (logId == 1)
                                {
                                    for (int i = 0; i < 12; i++)  //first 12 bytes are what we are interested in
                                    {
                                        rawEventLogList.Add(tempEventLogBytes[i]);
                                    }
                                    NumberOfEventsRead++;
                                }

                                // On id 10 the collected bytes are copied into EventLogRawBytes
                                // and the for loop breaks. Records after it in the same block are
                                // not examined, and the while condition then sees logId 10 and
                                // stops. For example, three id-1 records give 36 bytes; with none,
                                // EventLogRawBytes is an empty array.
                                if (logId == 10)
                                {
                                    int rawLength = NumberOfEventsRead * 12;
                                    this.EventLogRawBytes = new byte[rawLength];
                                    Array.Copy(rawEventLogList.ToArray(), EventLogRawBytes, rawLength);
                                    break;
                                }
                            }


                        }

                    }  while (logId != 10); //command completion
                }
                catch (Exception ex)
                {
                    // The number of events collected so far and the last id seen are attached, so
                    // a failure can be placed within the readout.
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
                SetExtractionStatus("Read event logs turned off. Not reading event logs");
            }
            
        }

        /// <summary>
        /// Runs only when ReadEventLogs set HasEventLog. It hands the per-channel display units to
        /// the processor, then walks EventLogRawBytes in 12-byte steps. Each record is decoded to a
        /// binary entry and then to a text entry, and both are appended to the existing lists
        /// without clearing them first.
        /// </summary>
        public override void ParseEventLogs()
        {
            if (HasEventLog)
            {
                applicationLogger.Info("Parsing event logs for " + SerialNumber);

                IEventLogBinary eventLogResults;
                IEventLogText textEventLog;

                int eventLogCounter = 0;
                // A single 12-byte buffer is reused for every record. EventLogRawBytes is always a
                // multiple of 12 long when filled by ReadEventLogs, so each copy stays in range.
                byte[] rawLogBytes = new byte[12];

                SetExtractionStatus("Parsing event logs");

                this.eventLogProcessor.DisplayUnitsEnum = this.DisplayUnitsArrayForHarmony;
                

                try
                {
                    eventLogCounter = 0;
                    // For example, 36 raw bytes give offsets 0, 12 and 24, which adds three
                    // entries to BinaryEventLog and three to TextEventLog.
                    for (; eventLogCounter < EventLogRawBytes.Length; eventLogCounter += 12)
                    {
                        //we read more than 4 channels on the device for the initial and then last 2 bytes represent calibration date
                        //To handle that appropriately, I am copying only 12 bytes at a time rather than copying all the bytes at once and process them at a time.

                        Array.Copy(EventLogRawBytes, eventLogCounter, rawLogBytes, 0, 12);
                        eventLogResults = eventLogProcessor.GetBinaryEventLog(rawLogBytes);
                        BinaryEventLog.Add(eventLogResults);
                        textEventLog = eventLogProcessor.GetTextEventLog(eventLogResults);
                        TextEventLog.Add(textEventLog);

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
                    // The buffer holds the record being decoded when the failure happened, stored
                    // as hyphen-separated hex from BitConverter.ToString.
                    if (!ex.Data.Contains("EventLogBytesBeingProcessed"))
                        ex.Data.Add("EventLogBytesBeingProcessed", BitConverter.ToString(rawLogBytes));
                    applicationLogger.Error(ex, "Failed during parsing of event logs for " + SerialNumber);
                    throw;
                }
                applicationLogger.Info("Done parsing event logs for " + SerialNumber);
            }
        }

        /// <summary>
        /// Reads a 32-bit last-calibration value for each of channels 1 to 8 and keeps the largest
        /// as LastCalTimeStamp, which is then converted to a date string. The list always holds 8
        /// values, so Max never meets an empty sequence. A channel reading 0 only decides the
        /// result if all eight read 0.
        /// </summary>
        protected override void ReadLastCalDate()
        {
            applicationLogger.Info("Reading last calibration date for " + SerialNumber);
            try
            {
                SetExtractionStatus("Reading Last Calibration Date");
                ListLastCalDatesHarmony = new List<uint>();
                lock (LockDeviceComPort)
                {
                    for (int i = 1; i <= 8; i++)
                    {
                        // GetBytes on an int gives 4 bytes, least significant first on a
                        // little-endian host. Swapping bytes 1 and 0 yields the big-endian 16-bit
                        // channel number; for example, i = 3 gives {0x03,0,0,0} and then
                        // {0x00,0x03}.
                        byte[] selectedChannel = BitConverter.GetBytes(i);
                        byte[] selectedChannelData = new byte[2] { selectedChannel[1], selectedChannel[0] };
                        var opacket =
                            ModbusProtocol.ConstructWritePacket(ModbusRegisterMap[ModbusRegisters.SelectedChannel], 1, selectedChannelData);
                        var result1 = Communicator.WriteBytesToDevice(opacket);

                        // Two registers are requested because the value is read back as a UInt32.
                        var lastCalPacket = ModbusProtocol.ConstructReadPacket(ModbusRegisterMap[ModbusRegisters.LastCalibrated], 2);
                        var timestamp = Communicator.ReadUInt32FromDevice(lastCalPacket);
                        ListLastCalDatesHarmony.Add(timestamp);
                    }
                    LastCalTimeStamp = ListLastCalDatesHarmony.Max();
                }

                applicationLogger.Info($" Last Cal for {SerialNumber} is {LastCalTimeStamp}");

                LastCalibrated = ConvertUintToDateTimeString(LastCalTimeStamp);
                applicationLogger.Debug("Converted Last Cal for " + SerialNumber + " is " + LastCalibrated);
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, $"Failed to read last calibration date for {SerialNumber}:{ProductType}");
                throw;
            }
            applicationLogger.Debug("Done Reading Last calibration date for " + SerialNumber);
        }

        /// <summary>
        /// Reads BatteryLevel under the port lock; only the exchange is locked, not the building of
        /// the packet. BatteryLevelScore is then capped at 4: a reading of 2 scores 2, and a
        /// reading of 7 scores 4.
        /// </summary>
        protected override void ReadBatteryLevel()
        {
            applicationLogger.Debug("Trying to read battery level for " + SerialNumber + ", " + DeviceCaption);
            try
            {
                SetExtractionStatus("Reading Battery Level");

                byte[] batteryPacket = ModbusProtocol.ConstructReadPacket(ModbusRegisterMap[ModbusRegisters.BatteryLevelRegister], 1);
                lock (LockDeviceComPort)
                {
                    BatteryLevel = Communicator.ReadUInt16FromDevice(batteryPacket);
                }
                applicationLogger.Debug($"The battery level of device {SerialNumber}, {DeviceCaption} is {BatteryLevel}");

                if (BatteryLevel < 4)
                    BatteryLevelScore = BatteryLevel;
                else if (BatteryLevel >= 4)
                    BatteryLevelScore = 4;
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Failed during reading battery level for " + SerialNumber + ", " + DeviceCaption);
                throw;
            }
            applicationLogger.Debug("Finished reading battery level for " + SerialNumber + ", " + DeviceCaption);
        }

        /// <summary>
        /// Unlike the extraction readers, this method opens and closes the device handle itself,
        /// inside the port lock. It writes {0, 2} to the ClearEventLogs register, which shares
        /// address 0x03b7 with the event log read control.
        /// </summary>
        public override void DeleteDeviceLogs()
        {
            try
            {

                if (_appSettings.DeleteDeviceLogs)
                {
                    lock (LockDeviceComPort)
                    {
                        // A failure to open is logged but not rethrown, so the clear write is
                        // still attempted.
                        try
                        {
                            applicationLogger.Trace("Opening comms with " + SerialNumber);
                            Communicator.OpenDeviceHandle();
                        }
                        catch (Exception)
                        {
                            applicationLogger.Error("Error in opening COM port for event log deletion for " + SerialNumber);
                        }
                        applicationLogger.Info("Deleting event logs for " + SerialNumber);
                        SetExtractionStatus("Deleting event logs");

                        byte[] packet = new byte[2] { 0, 2 };
                        var opacket = ModbusProtocol.ConstructWritePacket(ModbusRegisterMap[ModbusRegisters.ClearEventLogs], 1, packet);
                        try
                        {
                            var result = Communicator.WriteBytesToDevice(opacket);
                            applicationLogger.Info("Deleted event logs for " + SerialNumber);
                        }
                        finally
                        {
                            try
                            {
                                applicationLogger.Trace("Closing comms with " + SerialNumber);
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
        /// Builds the data log object around the shared communicator, register map, serial number,
        /// product type and settings. A constructor failure is logged and not rethrown, so
        /// PortableDeviceDataLog keeps its earlier value.
        /// </summary>
        public override void InitDataLogObjects()
        {
            applicationLogger.Info("Instantiating data log objects for " + SerialNumber);
            try
            {
                this.PortableDeviceDataLog = new PortableHarmonyDataLog(Communicator, ModbusRegisterMap, SerialNumber, ProductType, _appSettings);
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Error in creating data log objects for " + SerialNumber);
            }
        }

        /// <summary>
        /// Same pattern as InitDataLogObjects for the device config object, which is built without
        /// the settings. A failure leaves PortableDeviceConfig unchanged.
        /// </summary>
        public override void InitDeviceConfigObject()
        {
            applicationLogger.Info("Instantiating device config object for " + SerialNumber);
            try
            {
                this.PortableDeviceConfig = new PortableHarmonyConfig(Communicator, ModbusRegisterMap, SerialNumber, ProductType);
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Error in creating device config object for " + SerialNumber);
            }
        }

        /// <summary>
        /// Opens the handle, writes {0, 1} to the TestTune register seven times in a row without
        /// checking the results, and closes the handle in a finally block.
        /// </summary>
        public override void EnableSounderAndLed()
        {
            applicationLogger.Info($"In EnableSounderAndLed function for {SerialNumber}, {DeviceCaption}.");

            try
            {
                applicationLogger.Debug("Waiting for com port in method EnableSounderAndLed for " + SerialNumber + ", " + DeviceCaption);
                lock (LockDeviceComPort)
                {
                    Communicator.OpenDeviceHandle();
                    try
                    {
                        byte[] packet = new byte[2] { 0, 1 };
                        var opacket = ModbusProtocol.ConstructWritePacket(ModbusRegisterMap[ModbusRegisters.TestTuneRegister], 1, packet);
                        bool result = Communicator.WriteBytesToDevice(opacket);
                        result = Communicator.WriteBytesToDevice(opacket);
                        result = Communicator.WriteBytesToDevice(opacket);
                        result = Communicator.WriteBytesToDevice(opacket);
                        result = Communicator.WriteBytesToDevice(opacket);
                        result = Communicator.WriteBytesToDevice(opacket);
                        result = Communicator.WriteBytesToDevice(opacket);
                    }
                    finally
                    {
                        Communicator.CloseDeviceHandle();
                    }

                    // EnableSounderForPoolFleetMode is cleared only after the writes and the close
                    // succeed; any exception skips it, and the exception is then logged and not
                    // rethrown.
                    EnableSounderForPoolFleetMode = false;
                }

            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Failed to enable sounder for device " + SerialNumber + ", " + DeviceCaption);
            }

        }

        /// <summary>
        /// Writes two zero bytes to the same TestTune register that EnableSounderAndLed drives with
        /// {0, 1}, once, with the handle opened and closed around it.
        /// </summary>
        public override void DisableSounderAndLed()
        {
            applicationLogger.Info($"In DisableSounderAndLed function for {SerialNumber}, {DeviceCaption}.");
            
            try
            {
                applicationLogger.Debug("Waiting for com port in method DisableSounderAndLed for " + SerialNumber + ", " + DeviceCaption);
                lock (LockDeviceComPort)
                {
                    Communicator.OpenDeviceHandle();
                    try
                    {
                        byte[] packet = new byte[2];
                        var opacket = ModbusProtocol.ConstructWritePacket(ModbusRegisterMap[ModbusRegisters.TestTuneRegister], 1, packet);
                        bool result = Communicator.WriteBytesToDevice(opacket);
                    }
                    finally
                    {
                        Communicator.CloseDeviceHandle();
                    }
                }
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Failed to disable sounder for device " + SerialNumber + ", " + DeviceCaption);
            }
        }

        /// <summary>
        /// Runs only when the MuteDevices setting is on. It replaces any running mute timer with a
        /// new one built with 30000 and this class's handler, mutes the device once, and then
        /// starts the timer. Exceptions are logged and not rethrown; if muting throws, Start is
        /// never reached.
        /// </summary>
        public override void MuteConnectedDevices()
        {
            applicationLogger.Info($"In MuteConnectedDevices function for {SerialNumber}, {DeviceCaption}.");
            
            try
            {
                if (_appSettings.MuteDevices)
                {
                    applicationLogger.Debug("Mute setting it on, enabling mute for device " + SerialNumber + ", " + DeviceCaption);
                    applicationLogger.Debug("Waiting for com port in method MuteConnectedDevices for " + SerialNumber + ", " + DeviceCaption);

                    StopMuteDevicesTimer();
                    MuteDevicesTimer = new RenrirenTimer(30000);
                    MuteDevicesTimer.RegisterHandler(MuteDeviceTimerEventHandler);

                    lock (LockDeviceComPort)
                    {
                        // While a device or data log operation is in progress, the handle is
                        // treated as already open by that operation, so only the mute writes are
                        // sent. Otherwise the handle is opened for the writes and closed
                        // afterwards.
                        if (OverallDeviceOperationStatus == DeviceOperationStatus.InProgress || OverallDataLogOperationStatus == DataLogOperationStatus.InProgress)
                        {
                            this.MuteDevice();
                        }
                        else
                        {
                            Communicator.OpenDeviceHandle();
                            try
                            {
                                this.MuteDevice();
                            }
                            finally
                            {
                                Communicator.CloseDeviceHandle();
                            }
                        }
                    }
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
        /// Repeats the same in-progress check and mute as MuteConnectedDevices, then calls Start
        /// again. The cycle therefore continues while the setting stays on, and turning the setting
        /// off stops the timer on its next tick. Unlike the other mute methods, exceptions here are
        /// rethrown after logging.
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
                            this.MuteDevice();
                        }
                        else
                        {
                            Communicator.OpenDeviceHandle();
                            try
                            {
                                this.MuteDevice();
                            }
                            finally
                            {
                                Communicator.CloseDeviceHandle();
                            }
                        }
                    }
                    MuteDevicesTimer.Start();
                }
                else if(_appSettings.MuteDevices == false)
                {
                    MuteDevicesTimer.Stop();
                }


            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Error in mute device timer event handler");
                throw;
            }
        }

        /// <summary>
        /// Sends two writes, a zero value to ProtectRegister and then {0, 1} to MuteDeviceRegister,
        /// without checking their results. The caller must hold LockDeviceComPort and have the
        /// handle open. Exceptions are logged and rethrown so the caller's handling applies.
        /// </summary>
        private void MuteDevice()
        {
            try
            {
                byte[] protectPacket = new byte[2];
                var opackProtect = ModbusProtocol.ConstructWritePacket(ModbusRegisterMap[ModbusRegisters.ProtectRegister], 1, protectPacket);
                bool result = Communicator.WriteBytesToDevice(opackProtect);

                byte[] mutePacket = new byte[2] { 0, 1 };
                var opacket = ModbusProtocol.ConstructWritePacket(ModbusRegisterMap[ModbusRegisters.MuteDeviceRegister], 1, mutePacket);
                bool result1 = Communicator.WriteBytesToDevice(opacket);

            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Sends the same protect-then-mute register sequence as MuteDevice, but writes zero to
        /// MuteDeviceRegister. It always opens and closes the handle itself and does not check for
        /// an operation in progress. It leaves the mute timer untouched, so the timer can mute the
        /// device again while the setting is on.
        /// </summary>
        public override void UnmuteDevice()
        {
            applicationLogger.Info($"In UnmuteDevice function for {SerialNumber}, {DeviceCaption}.");
            try
            {
                applicationLogger.Debug("Waiting for com port in method UnmuteDevice for " + SerialNumber + ", " + DeviceCaption);
                lock (LockDeviceComPort)
                {
                    Communicator.OpenDeviceHandle();
                    try
                    {
                        byte[] packet = new byte[2];
                        var opacket = ModbusProtocol.ConstructWritePacket(ModbusRegisterMap[ModbusRegisters.ProtectRegister], 1, packet);
                        bool result = Communicator.WriteBytesToDevice(opacket);

                        packet = new byte[2];
                        opacket = ModbusProtocol.ConstructWritePacket(ModbusRegisterMap[ModbusRegisters.MuteDeviceRegister], 1, packet);
                        result = Communicator.WriteBytesToDevice(opacket);
                    }
                    finally
                    {
                        Communicator.CloseDeviceHandle();
                    }
                }
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Failed to unmute device " + SerialNumber + ", " + DeviceCaption);
            }
        }
    }
}
