/*
 * Specializes the portable device for a Tetra3, defining its Modbus register addresses, its
 * event-log type codes, and its ordered extraction and processing steps. Extraction reads the
 * module type first, which rebuilds the event-log processor, then time, configuration, paged event
 * logs, the cal due date and a fixed battery level. Processing decodes the configuration, parses
 * the raw 10-byte event records with that processor, counts alarms and faults, and finally takes
 * the newest calibration event from the parsed list. Data-log steps are added only when the global
 * data-log feature is on, and sounder, LED and mute operations only log.
 */
#region

using EvneLia.Helpers;
using AlveRio.DataLog;
using AlveRio.DeviceConfig;
using ConnectCore;
using ConnectCore.Interfaces;
using NLog;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace AlveRio.Devices;

public class PortableTetra3 : PortableBaseDevice
{
    #region Private Fields

    private readonly Logger applicationLogger = LogManager.GetCurrentClassLogger();
    private IAppSettings _appSettings;

    #endregion

    #region Public Properties

    /// <summary>
    /// Set by ReadDeviceBasicInfo; ReadLastCalDate uses it to decide whether a calibration event
    /// also needs a data value above 0.05.
    /// </summary>
    protected Tetra3ModuleType iModuleType { get; set; }

    protected override List<Action> DeviceDataExtractionTasks { get; set; }
    protected override List<Action> DeviceDataProcessTasks { get; set; }

  

    #endregion

    #region Constructors

    public PortableTetra3(IEventAggregator eventAggregator, IPortableCommunicator communicator, IAppSettings appSettings) : base(eventAggregator, communicator, appSettings)
    {
        EventLogSizeKnown = true;
        // Starts with NoModule; ReadDeviceBasicInfo replaces this processor once the real module
        // type has been read.
        eventLogProcessor = new EventLogProcessorTetra3(Tetra3ModuleType.NoModule);
        _appSettings = appSettings;
        MinValidTimeStamp = 1009843200; // 1st Jan, 2002
        
        // initialize the DeviceDataExtractionTasks List
        DeviceDataExtractionTasks = new List<System.Action>()
        {
            ReadDeviceBasicInfo, //read module type
            ReadDeviceTime, //Read and sync time
            SyncDeviceTime,
            ReadDeviceConfig,
            ReadEventLogs, 
            ReadCalDueDate, //read off Modbus
            ReadBatteryLevel //always returns 4 for T3
        };

        // ReadLastCalDate sits after ParseEventLogs because it searches BinaryEventLog, which
        // ParseEventLogs fills.
        DeviceDataProcessTasks = new List<System.Action>()
        {
            ProcessDeviceConfig,
            ParseEventLogs,
            CountAlarms,
            CountFaults,
            CountEventLogPeriod,
            ReadLastCalDate
        };

        // The following tasks are only executed if EnableDataLogFeature is true
        if (AppGlobals.EnableDataLogFeature)
        {
            // When the feature is off, this constructor does not assign these lists.
            DataLogExtractionTasksList = new List<System.Action>()
            {
                ReadDataLogs
            };

            DataLogProcessingTasksList = new List<System.Action>()
            {
                ProcessDataLogs
            };
        }
    }
        #endregion

        #region PopulateMaps_and_CreateObjects

        /// <summary>
        /// Maps each logged event type to its numeric event id; CalibrationSuccess uses id 2, the
        /// id ReadLastCalDate searches for. Dictionary.Add throws on a duplicate key, so a second
        /// call on the same map fails and is rethrown with the map attached to the exception data.
        /// </summary>
        protected override void PopulateAlarmsFaultsMap()
    {
        applicationLogger.Trace("Populating alarm fault event log map for " + SerialNumber);
        try
        {
            EventLogDictionary.Add(EventLogType.Alarm1, (11, new int?[] { }));
            EventLogDictionary.Add(EventLogType.Alarm2, (13, new int?[] { }));
            EventLogDictionary.Add(EventLogType.Fault, (8, new int?[] { }));
            EventLogDictionary.Add(EventLogType.CalibrationSuccess, (2, new int?[] { }));
            EventLogDictionary.Add(EventLogType.CalibrationFail, (3, new int?[] { }));
            EventLogDictionary.Add(EventLogType.Configuration, (30, new int?[] { }));
        }
        catch (Exception ex)
        {
            if (!ex.Data.Contains("EventLogDictionary"))
            {
                ex.Data.Add("EventLogDictionary", EventLogDictionary);
            }

            applicationLogger.Error(ex, "Failed to populate Event log map for " + SerialNumber);
            throw;
        }

        applicationLogger.Trace("Done Populating alarm fault event log map for " + SerialNumber);
    }

    /// <summary>
    /// Adds Tetra3 addresses under logical names, and a repeat call throws on the first duplicate
    /// key. The map has no NumberOfActiveChannels or ThresholdEnable entry; PortableTetra3Config
    /// overrides both of those reads with fixed addresses instead.
    /// </summary>
    public override void PopulateModbusMap()
    {
        applicationLogger.Trace("Populating T3 Modbus map");
        try
        {
            // Populate Modbus map for T3
            ModbusRegisterMap.Add(ModbusRegisters.InstrumentTime, 202); // time register
            ModbusRegisterMap.Add(ModbusRegisters.CalibrationDue, 103); // cal due date
            ModbusRegisterMap.Add(ModbusRegisters.EventLogSize, 333); //event log size: 3 reg
            ModbusRegisterMap.Add(ModbusRegisters.ModuleType, 5); //one reg
            ModbusRegisterMap.Add(ModbusRegisters.EventLogReadFwdControl, 300); //one register
            
            ModbusRegisterMap.Add(ModbusRegisters.EventLogsBufferStart, 302);
            ModbusRegisterMap.Add(ModbusRegisters.ClearEventLogs, 332); //one reg
            // Used by the base ReadDataLoggingInterval, which PortableTetra3Config does not
            // override.
            ModbusRegisterMap.Add(ModbusRegisters.LoggingInterval, 259);

            // Modbus registers for datalog readout
            ModbusRegisterMap.Add(ModbusRegisters.DataLogReadFwdControl, 500); //for read forward / read back
            ModbusRegisterMap.Add(ModbusRegisters.DataLogsBufferStart, 502);
            ModbusRegisterMap.Add(ModbusRegisters.DataLogSize, 553); // reads out 3 registers
            ModbusRegisterMap.Add(ModbusRegisters.DataLogCount, 501); // one register
            ModbusRegisterMap.Add(ModbusRegisters.ClearDataLogs, 554); //see T3 spec. 0 = log clear
            ModbusRegisterMap.Add(ModbusRegisters.DataLogPeriodInMetadata, 542);
            ModbusRegisterMap.Add(ModbusRegisters.TimeOfLastLog, 543); // time of last log
            
            // Used to read device config with a 0x03 cmd
            ModbusRegisterMap.Add(ModbusRegisters.UidChannel1, 544);
            ModbusRegisterMap.Add(ModbusRegisters.UidChannel2, 545);
            ModbusRegisterMap.Add(ModbusRegisters.UidChannel3, 546);
            ModbusRegisterMap.Add(ModbusRegisters.UidChannel4, 547);
            ModbusRegisterMap.Add(ModbusRegisters.ThresholdChannel1, 548);
            ModbusRegisterMap.Add(ModbusRegisters.ThresholdChannel2, 549);
            ModbusRegisterMap.Add(ModbusRegisters.ThresholdChannel3, 550);
            ModbusRegisterMap.Add(ModbusRegisters.ThresholdChannel4, 551);


            ModbusRegisterMap.Add(ModbusRegisters.TestTuneRegister, 107); //test/tune
            
            /* mute register = 0x68 */
            ModbusRegisterMap.Add(ModbusRegisters.MuteDeviceRegister, 104); //Alarm Mute Override, 0=disabled, 1 = enabled
            ModbusRegisterMap.Add(ModbusRegisters.ProtectRegister, 5000);
            

        }
        catch (Exception ex)
        {
            if (!ex.Data.Contains("ModbusMap")) ex.Data.Add("ModbusMap", ModbusRegisterMap);
            applicationLogger.Error(ex, "Failed to populate Modbus map for T3");
            throw;
        }

        applicationLogger.Trace("Done Populating Modbus map for T3");
    }

  

    #endregion

    #region Read_EventLogs_ParseEventLogs

    /// <summary>
    /// Reads the module type from register 5 under the port lock, then rebuilds eventLogProcessor
    /// with it so that later parsing uses the matching decoder.
    /// </summary>
    protected override void ReadDeviceBasicInfo()
    {
        applicationLogger.Debug("Reading device basic info for T3:" + SerialNumber);
        try
        {
            //readout bytes for displayed units which will be used later for some channel configuration
            DisplayUnitsArrayForHarmony = new byte[8];
            lock (LockDeviceComPort)
            {
                var readPacket =
                    ModbusProtocol.ConstructReadPacket(ModbusRegisterMap[ModbusRegisters.ModuleType], 1);
                // The raw register value is cast straight to the enum, so a value outside the
                // enum's names is kept as a bare number.
                iModuleType = (Tetra3ModuleType)Communicator.ReadUInt16FromDevice(readPacket);
            }
            eventLogProcessor = new EventLogProcessorTetra3(iModuleType);
            applicationLogger.Info($"iModule type for T3:{SerialNumber} is {iModuleType}");

        }
        catch (Exception ex)
        {
            applicationLogger.Error(ex, "Failed to read iModule info for T3:" + SerialNumber);
            throw;
        }
        
        applicationLogger.Debug("Done Reading device basic info for T3:" + SerialNumber);
    }

    /// <summary>
    /// When the ReadEventLogs setting is on, reads the event log page by page into
    /// EventLogRawBytes; when it is off, HasEventLog is not set here and only a status is reported.
    /// </summary>
    protected override void ReadEventLogs()
    {
        if (_appSettings.ReadEventLogs)
        {
            HasEventLog = true;
            applicationLogger.Info("Starting to read event logs for " + SerialNumber);
            #region Initialize Logs Read Out
            // Initialization and the total count sit in separate try blocks so the log says which
            // step failed; both rethrow.
            try
            {
                //Initialize logs readout
                InitLogReadOut();
                applicationLogger.Info("Initialized event logs readout for " + SerialNumber);
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Failed to initialize event logs readout for " + SerialNumber);
                throw;
            }
            #endregion

            #region Read Total Events
            try
            {
                TotalNumberOfEvents = GetTotalEvents();
                applicationLogger.Info($"Total event logs for {SerialNumber} is {TotalNumberOfEvents}");
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Failed to read total number of event logs for " + SerialNumber);
                throw;
            }
            #endregion

            // A total of zero or less leaves an empty buffer, so ParseEventLogs has nothing to
            // walk.
            if (TotalNumberOfEvents <= 0)
            {
                applicationLogger.Debug("No event logs to read for " + SerialNumber + ".");
                EventLogRawBytes = new byte[0];
                SetExtractionStatus("No events to read");
            }
            else
            {
                SetExtractionStatus("Reading Event logs");

                NumberOfEventsRead = 0;
                // create an array of sufficient size - each event is 10 bytes, so initialize array with TotalEvents * 10
                // Build the EventLogRawBytes array regardless of whether a stand alone or satellite
                EventLogRawBytes = new byte[TotalNumberOfEvents * 10]; //(C0_0205.v3 - B, C, D onwards)
                NumberOfEventsRead = 0;
                applicationLogger.Debug("Starting loop to read event logs for " + SerialNumber);
                try
                {
                    // i counts events and advances 10 per page; the copy offset i*10 is in bytes.
                    // For example, 23 events are read in pages of 50, 50 and 15 registers placed
                    // at offsets 0, 100 and 200, NumberOfEventsRead goes 10, 20, 23, and the third
                    // pass aborts and breaks with all 230 bytes filled.
                    for (int i = 0; i <= TotalNumberOfEvents; i += 10)
                    {
                        //Default to max value of 50 registers per transaction
                        ushort NumberOfRegistersToRead = 50;

                        //Adjustment if less than 50
                        if (TotalNumberOfEvents - NumberOfEventsRead <= 10)
                        {
                            // Each event is 5 registers, so 3 remaining events need 15 registers;
                            // exactly 10 remaining still asks for 50.
                            NumberOfRegistersToRead = (ushort)(5 * (TotalNumberOfEvents - NumberOfEventsRead));
                        }

                        byte[] readResponse;
                        lock (LockDeviceComPort)
                        {
                            var readPacket =
                            ModbusProtocol.ConstructReadPacket(ModbusRegisterMap[ModbusRegisters.EventLogsBufferStart],
                                NumberOfRegistersToRead);
                            readResponse = Communicator.ReadFromDevice(readPacket);
                        }

                        // Adds a full page of 10 only when at least 10 remain; otherwise it adds
                        // exactly the remainder, so the count ends equal to the total.
                        if (TotalNumberOfEvents - NumberOfEventsRead - 10 >= 0)
                        {
                            NumberOfEventsRead = NumberOfEventsRead +
                                                 10; //dodgy but seems to work. We're requesting 10 events at a time and parsing it character by character 
                        }
                        else
                        {
                            NumberOfEventsRead = NumberOfEventsRead + (TotalNumberOfEvents - NumberOfEventsRead);
                        }

                        // Progress is a whole percentage; for example, 10 of 23 gives 43.
                        ExtractionProgress = (NumberOfEventsRead * 100) / TotalNumberOfEvents;
                        // Index 3 skips the Modbus address, function and byte-count bytes, and 2
                        // bytes are copied per register.
                        Array.Copy(readResponse, 3, EventLogRawBytes, i * 10,
                            NumberOfRegistersToRead * 2);
                        // The page advances only while events remain, so no page request follows
                        // the last read.
                        if ((TotalNumberOfEvents - NumberOfEventsRead) > 0)
                        {
                            NextLogsReadOut(); //when true, next page is requested
                        }

                        //Abort event log read when event log counter catches up with highest event
                        if (TotalNumberOfEvents == NumberOfEventsRead)
                        {
                            // Called once every event is in, just before leaving the loop.
                            AbortEventLogRead();
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!ex.Data.Contains("NumberOfEventsRead")) ex.Data.Add("NumberOfEventsRead", NumberOfEventsRead);
                    if (!ex.Data.Contains("TotalEvents")) ex.Data.Add("TotalEvents", TotalNumberOfEvents);
                    applicationLogger.Error(ex, "Failed during event logs reading process for " + SerialNumber);
                    throw;
                }

                applicationLogger.Info("Finished reading event logs for " + SerialNumber);
            }
        }

        else
        {
            SetExtractionStatus("Read event logs turned off. Not reading event logs");
        }
    }

    /// <summary>
    /// Writes 0x0002 to the single read-forward control register (300 in this map); ReadEventLogs
    /// calls it between pages.
    /// </summary>
    protected override void NextLogsReadOut()
    {
        applicationLogger.Trace("Next set of event logs readout for " + SerialNumber + ".");
        try
        {
            lock (LockDeviceComPort)
            {
      
                byte[] regValue = {0x00,0x02};
                var writePacket =
                    ModbusProtocol.ConstructWritePacket(ModbusRegisterMap[ModbusRegisters.EventLogReadFwdControl],
                        0x01, regValue);
                Communicator.WriteBytesToDevice(writePacket);
            }
        }
        catch (Exception ex)
        {
            applicationLogger.Error(ex, "Failed to enable next set of event logs readout for {value1}", SerialNumber);
            throw;
        }
        applicationLogger.Trace("Done with Next set of event logs readout for " + SerialNumber + ".");
    }

    /// <summary>
    /// Walks EventLogRawBytes in 10-byte records, reusing one buffer, and turns each kept record
    /// into binary and text entries appended to the existing lists; byte 4 of a record holds its
    /// event type.
    /// </summary>
    public override void ParseEventLogs()
    {
        if (HasEventLog)
        {
            applicationLogger.Info("Parsing event logs for " + SerialNumber);

            IEventLogBinary eventLogBinary;
            IEventLogText eventLogText;
            int eventLogCounter = 0;
            // byte[] is reused because event logs are exactly same length throughout device series v13
            // v13 exact length is 10 bytes
            byte[] eventLogBytesBeingProcessed = new byte[10];
            SetExtractionStatus("Parsing event logs");

            try
            {
                for (eventLogCounter = 0;
                     eventLogCounter < TotalNumberOfEvents * 10;
                     eventLogCounter += 10)
                {
                    Array.Copy(EventLogRawBytes, eventLogCounter, eventLogBytesBeingProcessed, 0,
                        10);

                    // Records whose type byte is 0xFF, 0xFE or above 51 are skipped and produce no
                    // entry.
                    if (eventLogBytesBeingProcessed[4] != 0xff //not start of clock bytes
                        && eventLogBytesBeingProcessed[4] != 0xfe //not end of clock bytes
                        && eventLogBytesBeingProcessed[4] <= 51) //known event types only
                    {
                        // The processor chosen for the module type decodes the record, and the
                        // text form is built from the binary one.
                        eventLogBinary = eventLogProcessor.GetBinaryEventLog(eventLogBytesBeingProcessed);
                        BinaryEventLog.Add(eventLogBinary);
                        eventLogText = eventLogProcessor.GetTextEventLog(eventLogBinary);
                        TextEventLog.Add(eventLogText);
                    }
                }
                
            }
            catch (Exception ex)
            {
                // Before the rethrow, the exception gets the offset reached, both list sizes and
                // the bytes of the record being processed.
                if (!ex.Data.Contains("EventLogCounter")) ex.Data.Add("EventLogCounter", eventLogCounter);
                if (!ex.Data.Contains("BinaryEventLogCount")) ex.Data.Add("BinaryEventLogCount", BinaryEventLog.Count);
                if (!ex.Data.Contains("TextEventLogCount")) ex.Data.Add("TextEventLogCount", TextEventLog.Count);
                if (!ex.Data.Contains("EventLogBytesBeingProcessed"))
                    ex.Data.Add("EventLogBytesBeingProcessed", BitConverter.ToString(eventLogBytesBeingProcessed));

                applicationLogger.Error(ex, "Failed during parsing of event logs for " + SerialNumber);
                throw;
            }

         
        }
    }
    #endregion

    #region Read_EventLog_Based_Data

    /// <summary>
    /// Picks the newest event with id 2 by timeStamp; for Toxic modules the event data, read as a
    /// float, must also exceed 0.05. If nothing matches, LastCalTimeStamp and LastCalibrated keep
    /// their previous values.
    /// </summary>
    protected override void ReadLastCalDate()
    {
        applicationLogger.Info("Reading last cal date for " + SerialNumber);
        IEventLogBinary lastCalibrationRecord;
        try
        {
            if (iModuleType == Tetra3ModuleType.Toxic)
            {
                lastCalibrationRecord = BinaryEventLog.Where(log => log.eventId == 2 && CalculateValueFromData(log.eventData) > 0.05).OrderByDescending(log => log.timeStamp).FirstOrDefault();
            }
            else
            {
                lastCalibrationRecord = BinaryEventLog.Where(log => log.eventId == 2).OrderByDescending(log => log.timeStamp).FirstOrDefault();
            }

            applicationLogger.Info("Last calibration record for {value1} is {@value2}", SerialNumber, lastCalibrationRecord);
        }
        catch (Exception ex)
        {
            applicationLogger.Error(ex, $"Failed to parse last calibration date for {SerialNumber}:{ProductType}");
            throw;
        }

        try
        {
            if (lastCalibrationRecord != null)
            {
                LastCalTimeStamp = lastCalibrationRecord.timeStamp;
                applicationLogger.Info($"Last calibrated record for {SerialNumber} is {lastCalibrationRecord.timeStamp}");
                LastCalibrated = ConvertUintToDateTimeString(LastCalTimeStamp);
                applicationLogger.Info($"Last calibrated record is {lastCalibrationRecord.timeStamp}");
            }
        }
        catch (Exception ex)
        {
            applicationLogger.Error(ex, "Failed to process last calibration record for " + SerialNumber);
            throw;
        }

        applicationLogger.Debug("Done Reading last cal date for " + SerialNumber);
    }

    #endregion

    #region Read_BatteryLevel

    /// <summary>
    /// Makes no device read: the level and the score are both set to a fixed 4.
    /// </summary>
    protected override void ReadBatteryLevel()
    {
        applicationLogger.Debug("Trying to read battery level for " + SerialNumber + ", " + DeviceCaption);

        try
        {
            SetExtractionStatus("Reading Battery Level");
            BatteryLevel = 4;
            BatteryLevelScore = 4; //BatteryLevel of 1 or 2 = Red, 3 = Yellow, 4 or 5 = Green
            applicationLogger.Debug("Not reading battery level for a T3 device, assuming it to be a value of 4");
        }
        catch (Exception ex)
        {
            applicationLogger.Error(ex, "Failed during reading battery level for " + SerialNumber + ", " + DeviceCaption);
            throw;
        }

        applicationLogger.Debug("Finished reading battery level for " + SerialNumber + ", " + DeviceCaption);
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Reinterprets the low 32 bits of data as a float, low byte first, ignoring higher bits; for
    /// example, 0x3F800000 gives bytes 00 00 80 3F and returns 1.0 on a little-endian host.
    /// </summary>
    private float CalculateValueFromData(long data)
    {
        try
        {
            byte byte1 = (byte)data;
            byte byte2 = (byte)(data >> 8);
            byte byte3 = (byte)(data >> 16);
            byte byte4 = (byte)(data >> 24);
            byte[] result = { byte1, byte2, byte3, byte4 };
            return BitConverter.ToSingle(result);
        }
        catch (Exception ex)
        {
            if (!ex.Data.Contains("DataToConvert"))
            {
                ex.Data.Add("DataToConvert", data);
            }
            applicationLogger.Error(ex, "Failed to calcualte floating point value from data byte array for " + SerialNumber);
            throw;
        }
    }
    #endregion


    #region Operations - Data Log

    /// <summary>
    /// Creates the data-log reader with this device's communicator, map and identity; a failure is
    /// logged, not rethrown, and PortableDeviceDataLog is left as it was.
    /// </summary>
    public override void InitDataLogObjects()
    {
        applicationLogger.Info("Instantiating data log objects for " + SerialNumber);
        try
        {
            PortableDeviceDataLog = new PortableTetra3DataLog(Communicator, ModbusRegisterMap, SerialNumber, ProductType, _appSettings);
        }
        catch (Exception ex)
        {
            applicationLogger.Error(ex, "Error in creating data log objects for " + SerialNumber);
        }
    }

    #endregion

    #region Operations - Device Config

    /// <summary>
    /// Creates the PortableTetra3Config reader the same way; a failure is only logged, and
    /// PortableDeviceConfig is left as it was.
    /// </summary>
    public override void InitDeviceConfigObject()
    {
        applicationLogger.Info("Instantiating device config object for " + SerialNumber);
        try
        {
            PortableDeviceConfig = new PortableTetra3Config(Communicator, ModbusRegisterMap, SerialNumber, ProductType);
        }
        catch (Exception ex)
        {
            applicationLogger.Error(ex, "Error in creating device config object for " + SerialNumber);
        }
    }



    #endregion

    #region Muting 

    #region EnableSounderAndLED and DisableSounderAndLED
    /// <summary>
    /// Only logs; no device write is made for a Tetra3.
    /// </summary>
    public override void EnableSounderAndLed()
    {
        // Enables buzzer and LED
        applicationLogger.Info($"In EnableSounderAndLed function for {SerialNumber}, {DeviceCaption}. Not enabling for T3.");
        try { applicationLogger.Debug("Not enabling sounder for a T3 device"); } catch (Exception ex) { applicationLogger.Error(ex); }
    }

    /// <summary>
    /// Only logs, like EnableSounderAndLed.
    /// </summary>
    public override void DisableSounderAndLed()
    {
        // Disables buzzer and LED
        applicationLogger.Info($"In DisableSounderAndLed function for {SerialNumber}, {DeviceCaption}. Not disabling for T3.");
        try { applicationLogger.Debug("Not disabling sounder for a T3 device"); } catch (Exception ex) { applicationLogger.Error(ex); }
    }
    #endregion

    /// <summary>
    /// Only logs; nothing is sent to the device.
    /// </summary>
    public override void MuteConnectedDevices()
    {
        applicationLogger.Info($"In MuteConnectedDevices function for {SerialNumber}, {DeviceCaption}." +
        $"Not implementing muting for T3 device.");
        try
        {

        }
        catch (Exception ex)
        {
            applicationLogger.Error(ex, "Failed to mute device " + SerialNumber + ", " + DeviceCaption);
        }
    }

    /// <summary>
    /// Only logs, matching MuteConnectedDevices.
    /// </summary>
    public override void UnmuteDevice()
    {
        applicationLogger.Info($"In UnmuteDevice function for {SerialNumber}, {DeviceCaption}." +
    $"Not implementing unmuting for T3 device");
    }
    #endregion

}
