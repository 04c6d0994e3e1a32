/*
 * Turns raw event log records of at least 12 bytes into a parsed record and then into a readable
 * entry. GetBinaryEventLog reads fixed byte offsets into an IEventLogBinary. GetTextEventLog takes
 * that record, looks up the event name in eventsDictionary and asks GetEventDescription for the
 * detail text. Every lookup reads the nested table that the constructor builds through
 * PopulateEventDictionaries, so construction must finish before either public method is used. The
 * alarm-cleared events also index DisplayUnitsEnum by channel, so callers must assign that
 * property before those events are decoded; each method logs its failures and rethrows the
 * original exception.
 */
using ConnectCore.Interfaces;
using EvneLia.Helpers;
using NLog;
using System;
using System.Collections.Generic;
using System.Text;

namespace AlveRio.Devices
{
    /// <summary>
    /// Implements IEventLogProcessor with per-instance state. The lookup table is rebuilt for each
    /// new object and after that is only read, while the display-units array is supplied by the
    /// caller through its public property.
    /// </summary>
    public class EventLogProcessorT4 : IEventLogProcessor
    {

        #region Constructor

        /// <summary>
        /// Holds one display-units code per gas channel, indexed by the zero-based channel number
        /// carried in the event byte. Only events 16 and 18 read it, and the code found there (0
        /// ppm, 1 %vol, 2 %lel in the table) picks the unit text. It starts as null, so decoding
        /// either event before it is assigned throws NullReferenceException. A channel number at or
        /// beyond its length throws IndexOutOfRangeException. Either way the exception is logged
        /// and rethrown.
        /// </summary>
        public byte[] DisplayUnitsEnum { get; set; }
        /// <summary>
        /// Sets the culture of the calling thread and fills the lookup table. The logger field
        /// initialiser runs before this body, so the catch block can already use it. Any failure is
        /// logged and rethrown, so the caller never receives a half-built processor.
        /// </summary>
        public EventLogProcessorT4()
        {
            try
            {
                // Changes CurrentCulture only for the thread running the constructor; decode calls
                // made later from a different thread do not inherit this culture.
                System.Threading.Thread.CurrentThread.CurrentCulture = Utilities.GetRequiredCultureInfo();
                // Must run before any decode call, because both public methods index
                // eventsDictionary, which stays null until this fills it.
                PopulateEventDictionaries();
            }
            catch (Exception ex)
            {
                // The bare throw rethrows the same exception, so the caller still sees the
                // original type and stack trace after it has been logged here.
                applicationLogger.Error(ex, "Failed to create T4 Event log Processor object");
                throw;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Shared by every catch block. Because GetTextEventLog calls GetEventDescription inside
        /// its own try, one failure in the description is logged twice: once under each method's
        /// message.
        /// </summary>
        private readonly Logger applicationLogger = LogManager.GetCurrentClassLogger();
        Dictionary<int, string>? eventNames, shutdownReasons;
        /// <summary>
        /// The outer key is the event id byte (0–37, plus 254 and 255). In each inner table, key -1
        /// holds the event name and key -2 holds a string.Format template, which is empty for
        /// events with no formatted detail. Non-negative keys map a code taken from DataWord1, or a
        /// display-units value, to text.
        /// </summary>
        Dictionary<int, Dictionary<int, string>>? eventsDictionary;

        #endregion

        #region Public Methods

        /// <summary>
        /// Expects a record of at least 12 bytes; bytes 0 and 1 are not read and anything past byte
        /// 11 is ignored. A shorter array throws IndexOutOfRangeException, which is logged with the
        /// raw bytes and rethrown. Multi-byte fields are read with BitConverter, so they follow the
        /// host byte order; on a little-endian host each field is least significant byte first.
        /// </summary>
        public IEventLogBinary GetBinaryEventLog(byte[] eventLogBytes)
        {
            try
            {
                // A new Core.EventLogBinary is created on every call, so returned records share no
                // state with each other.
                IEventLogBinary eventLogBinary = new Core.EventLogBinary();

                // Bytes 2–5 form the 32-bit timestamp. Example on a little-endian host: bytes 10
                // 00 00 00 give 16.
                byte[] tStamp = { eventLogBytes[2], eventLogBytes[3], eventLogBytes[4], eventLogBytes[5] };
                eventLogBinary.timeStamp = BitConverter.ToUInt32(tStamp, 0);

                // Byte 6 is the event id, which selects both the table entry and the switch case.
                // Byte 7 is the event byte, which many events use as a zero-based channel number.
                eventLogBinary.eventId = eventLogBytes[6];
                eventLogBinary.eventByte = eventLogBytes[7];

                // Bytes 8–11 are read three ways: as one 32-bit value and as two 16-bit words that
                // overlap it, so the three fields always agree. Example on a little-endian host:
                // bytes 01 00 02 00 give DataWord1 = 1, DataWord2 = 2 and eventData = 0x00020001 =
                // 131073.
                byte[] eventData = { eventLogBytes[8], eventLogBytes[9], eventLogBytes[10], eventLogBytes[11] };
                byte[] dataWord1 = { eventLogBytes[8], eventLogBytes[9] };
                byte[] dataWord2 = { eventLogBytes[10], eventLogBytes[11] };

                eventLogBinary.DataWord1 = BitConverter.ToUInt16(dataWord1, 0);
                eventLogBinary.DataWord2 = BitConverter.ToUInt16(dataWord2, 0);

                // Read as signed, so a record whose byte 11 has its top bit set yields a negative
                // eventData. GetEventDescription splits it back into bytes, so the sign does not
                // change the decoded text.
                eventLogBinary.eventData = BitConverter.ToInt32(eventData, 0);

                return eventLogBinary;
            }
            catch (Exception ex)
            {
                // BitConverter.ToString renders the whole input as dash-separated hex pairs such
                // as 01-A0-FF, so the log shows the exact record that failed.
                applicationLogger.Error(ex, "Failed to get binary event log from raw bytes {value1}", BitConverter.ToString(eventLogBytes));
                throw;
            }
        }

        /// <summary>
        /// Builds the readable entry from an already parsed record. The name lookup runs before the
        /// description, so an event id missing from the table throws KeyNotFoundException and
        /// GetEventDescription is never reached. Ids that are in the table but have no detail
        /// handling in the switch, such as 254 and 255, still get their name and a description of
        /// one space.
        /// </summary>
        public IEventLogText GetTextEventLog(IEventLogBinary eventLogBinary)
        {
            try
            {

                IEventLogText eventLogText = new Core.EventLogText();

                eventLogText.EventID = eventLogBinary.eventId;

                eventLogText.EventByte = eventLogBinary.eventByte;

                eventLogText.EventData = eventLogBinary.eventData;

                // Every inner table defines key -1, so only an event id that is absent from the
                // outer table can make this lookup fail.
                eventLogText.EventName = eventsDictionary[eventLogBinary.eventId][-1];

                eventLogText.EventDescription = GetEventDescription(eventLogBinary);

                // The raw 32-bit count read from bytes 2–5 is passed on unchanged; how it maps to
                // a date is decided by Utilities.ConvertTimeStampToDateTimeForPortal.
                eventLogText.EventTime = Utilities.ConvertTimeStampToDateTimeForPortal(eventLogBinary.timeStamp);

                return eventLogText;

            }
            catch (Exception ex)
            {
                // The {@value1} placeholder asks NLog to capture the record's properties as a
                // structured object rather than its ToString text.
                applicationLogger.Error(ex, "Failed to get text event log from binary event log {@value1}", eventLogBinary);
                throw;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds the detail line from two parts, expandedText then logText, joined with one space.
        /// Each case fills one part, both or neither, using the event byte, DataWord1 or the raw
        /// event data bytes, often through the inner table of the current event id. When
        /// TryGetValue does not find a code it sets its out variable to null, and String.Join
        /// writes null as empty text.
        /// </summary>
        private string GetEventDescription(IEventLogBinary eventLogBinary)
        {
            try
            {
                // These start empty so that cases assigning only one part, or none, still join
                // without error.
                string eventDescription = "", peakReading = "", expandedText = "", logText = "";

                // Widening to int makes eventByte + 1 integer arithmetic, so a channel byte of 0
                // is shown as channel 1.
                int eventId = eventLogBinary.eventId, eventByte = eventLogBinary.eventByte;
                long eventData = eventLogBinary.eventData;
                // DataWord1 as an int can be used directly as a table key and compared with the
                // 0xFF00 and 0xFFFF constants in the Alarm Acknowledge case.
                int dataWord1 = eventLogBinary.DataWord1, dataWord2 = eventLogBinary.DataWord2;

                // Splits eventData into bytes, least significant first. The shifts act on a signed
                // int, but the cast to byte keeps only the low 8 bits, so on a little-endian host
                // these equal record bytes 8–11 even when eventData is negative.
                byte eventData0 = (byte)eventLogBinary.eventData;
                byte eventData1 = (byte)(eventLogBinary.eventData >> 8);
                byte eventData2 = (byte)(eventLogBinary.eventData >> 16);
                byte eventData3 = (byte)(eventLogBinary.eventData >> 24);

                // fl_data keeps the least-significant-first order, and the alarm-cleared and
                // Username cases depend on that order.
                byte[] fl_data = { eventData0, eventData1, eventData2, eventData3 };



                // Ids with a bare break (0–7, 23, 26, 28, 30–33, 35 and 36), and any id that falls
                // to default, leave both parts empty, so their description is one space.
                switch (eventId)
                {
                    case 0://"Device powered up":
                        break;

                    case 1://"Device shutdown":
                        break;

                    case 2://"Event Log Uploaded":
                        break;

                    case 3://"Gas Log Uploaded":
                        break;

                    case 4://"Event Log Cleared":
                        break;

                    case 5://"UNUSED":
                        break;

                    case 6://"Gas Log Cleared":
                        break;

                    case 7://"UNUSED":
                        break;

                    // Fault events 8, 9 and 10 share the same list of fault codes 0–84, keyed by
                    // DataWord1. Example: DataWord1 = 71 gives "Low battery", and the description
                    // is "Low battery " with a trailing space because logText stays empty. A code
                    // above 84 leaves expandedText null, so the description is one space.
                    case 8://"Fault Set":
                        eventsDictionary[eventId].TryGetValue(dataWord1, out expandedText);
                        break;

                    case 9://"Fault Acknowledged":
                        eventsDictionary[eventId].TryGetValue(dataWord1, out expandedText);
                        break;

                    case 10://"Fault Cleared":
                        eventsDictionary[eventId].TryGetValue(dataWord1, out expandedText);
                        break;

                    case 11://"Calibration Success":
                        // Channel-only events build logText from the zero-based event byte.
                        // Example: event byte 2 gives "On Channel number:3". Because expandedText
                        // stays empty, the description is " On Channel number:3", with a leading
                        // space.
                        logText = "On Channel number:" + (eventByte + 1).ToString();
                        break;

                    case 12://"Calibration Fail":
                        logText = "On Channel number:" + (eventByte + 1).ToString();
                        break;

                    case 13://"Zero Success":
                        logText = "On Channel number:" + (eventByte + 1).ToString();
                        break;

                    case 14://"Zero Fail":
                        logText = "On Channel number:" + (eventByte + 1).ToString();
                        break;

                    case 15://"Instantaneous Alarm 1 activated":
                        logText = "On Channel number:" + (eventByte + 1).ToString();
                        break;

                    case 16://"Instantaneous Alarm 1 cleared":
                        // Alarm 1 cleared puts the channel in expandedText and the peak reading
                        // with its unit in logText. The same event byte serves as the displayed
                        // channel number and as the index into DisplayUnitsEnum.
                        expandedText = "On channel: " + (eventByte + 1).ToString();
                        //Display Units of a gas channel
                        byte displayUnits = DisplayUnitsEnum[eventByte];
                        string displayText = "";
                        // Swaps the two 16-bit halves of the event data, so the bytes of DataWord2
                        // come first and then those of DataWord1. Example: record bytes 8–11 of A
                        // B C D become C D A B before conversion.
                        byte[] flArray = { fl_data[2], fl_data[3], fl_data[0], fl_data[1] };
                        // Units codes 0, 1 and 2 give ppm, %vol and %lel. Any other code leaves
                        // displayText null, which string.Format renders as empty text, so the line
                        // ends with a space after the reading.
                        eventsDictionary[eventId].TryGetValue(displayUnits, out displayText);
                        // The reordered bytes go to Utilities.ConvertEventDataToFloatStr, and the
                        // string it returns fills {0} of the template.
                        peakReading = Utilities.ConvertEventDataToFloatStr(flArray);
                        // Template -2 here is "Peak gas seen in alarm: {0} {1}". With channel byte
                        // 0 and units code 1, the full description reads "On channel: 1 Peak gas
                        // seen in alarm: <reading> %vol".
                        logText = string.Format(eventsDictionary[eventId][-2], peakReading, displayText);

                        break;

                    case 17://"Instantaneous Alarm 2 activated":
                        logText = "On Channel number:" + (eventByte + 1).ToString();
                        break;

                    case 18://"Instantaneous Alarm 2 cleared":
                        // Alarm 2 cleared repeats the Alarm 1 cleared steps with its own variables
                        // and inner table, and that table holds the same units and template. The
                        // two events stay alike only while both cases and both tables are edited
                        // together.
                        expandedText = "On channel: " + (eventByte + 1).ToString();

                        //Display Units of a gas channel
                        byte displayUnits18 = DisplayUnitsEnum[eventByte];
                        string displayText18 = "";
                        byte[] flArray1 = { fl_data[2], fl_data[3], fl_data[0], fl_data[1] };
                        eventsDictionary[eventId].TryGetValue(displayUnits18, out displayText18);
                        peakReading = Utilities.ConvertEventDataToFloatStr(flArray1);
                        logText = string.Format(eventsDictionary[eventId][-2], peakReading, displayText18);
                        break;

                    case 19://"STWA Alarm activated":
                        logText = "On Channel number:" + (eventByte + 1).ToString();
                        break;

                    case 20://"STWA Alarm cleared":
                        logText = "On Channel number:" + (eventByte + 1).ToString();
                        break;

                    case 21://"LTWA Alarm activated":
                        logText = "On Channel number:" + (eventByte + 1).ToString();
                        break;

                    case 22://"Pellistor Event":

                        // Pellistor events put the channel in expandedText and a state code from
                        // DataWord1 in logText: 0 off, 1 on, 2 saver disabled, 3 saver enabled.
                        // Example: event byte 0 with DataWord1 = 1 gives "On channel: 1 Pellistor
                        // turned on". An unknown code gives "On channel: 1 " because logText
                        // becomes null.
                        expandedText = "On channel: " + (eventByte + 1).ToString();

                        eventsDictionary[eventId].TryGetValue(dataWord1, out logText);
                        break;

                    case 23://"Instrument Time changed":
                        break;

                    case 24://"Auto Zero Action":
                        // DataWord1 values 0–2 select the auto-zero mode text. Any other value
                        // leaves expandedText null, so the description is one space.
                        eventsDictionary[eventId].TryGetValue(dataWord1, out expandedText);
                        break;

                    case 25://"Alarm Acknowledge":
                        expandedText = "On channel: " + (eventByte + 1).ToString();
                        // DataWord1 is matched as a whole bit pattern: a low byte of all ones
                        // means Alarm 1, a high byte of all ones means Alarm 2, and both bytes
                        // mean both alarms. Any other value, including one with only some bits of
                        // a byte set, leaves logText empty, so event byte 0 gives "On channel: 1
                        // ".
                        switch (dataWord1)
                        {
                            case 0xFF:
                                logText = "Alarm 1 acknowledged on Channel number:" + (eventByte + 1).ToString();
                                break;

                            // DataWord1 comes from an unsigned 16-bit word widened to int, so this
                            // pattern arrives as 65280 and is never sign-extended into a negative
                            // value.
                            case 0xFF00:
                                logText = "Alarm 2 acknowledged on Channel number:" + (eventByte + 1).ToString();
                                break;

                            case 0xFFFF:
                                logText = "Alarm 1 and Alarm 2 acknowledged on Channel number:" + (eventByte + 1).ToString();
                                break;
                        }

                        break;

                    case 26://"UNUSED":
                        break;

                    case 27://"Bump Test":
                        expandedText = "On channel: " + (eventByte + 1).ToString();
                        // Bump test codes start at 1, so DataWord1 = 0 or any value above 4 leaves
                        // logText null. Example: event byte 1 with DataWord1 = 3 gives "On
                        // channel: 2 Bump test complete and passed".
                        eventsDictionary[eventId].TryGetValue(dataWord1, out logText);
                        break;

                    case 28://"UNUSED":
                        break;

                    case 29://Configuration has been changed
                        // The split bytes are rebuilt into an unsigned 32-bit value, so the top
                        // bit is an ordinary data bit rather than a sign. string.Format prints
                        // both CRCs in decimal, so event data 0x1234ABCD reads "New CRC: 4660 Old
                        // CRC: 43981".
                        byte[] cache = { eventData0, eventData1, eventData2, eventData3 };

                        // On a little-endian host this gives back the same bit pattern as
                        // eventData, read as unsigned.
                        uint crcValue = BitConverter.ToUInt32(cache, 0);
                        ushort newCRC, oldCRC;
                        // The high 16 bits are read as the new CRC and the low 16 bits as the old
                        // one, as for Gas-Pro. For example, event data 0x1234ABCD gives new 0x1234
                        // and old 0xABCD.
                        oldCRC = (ushort)(crcValue & 0xFFFF);
                        newCRC = (ushort)((crcValue & 0xFFFF0000) >> 16);

                        // The template puts {0} under "New CRC" and {1} under "Old CRC".
                        logText = string.Format(eventsDictionary[eventId][-2], newCRC, oldCRC);
                        break;

                    case 30://"UNUSED":
                        break;

                    case 31://"UNUSED":
                        break;

                    case 32://"UNUSED":
                        break;

                    case 33://"UNUSED":
                        break;

                    case 34://"Username":
                        // The four event data bytes, least significant first, are decoded as
                        // UTF-8, so a name holds at most four bytes. Zero bytes are not trimmed: a
                        // two-letter name padded with zeros keeps two NUL characters. Bytes that
                        // are not valid UTF-8 become replacement characters.
                        string userName = System.Text.Encoding.UTF8.GetString(fl_data);
                        logText = string.Format(eventsDictionary[eventId][-2], userName);
                        break;

                    case 35://Peaks cleared
                        break;

                    case 36://TWAs cleared
                        break;

                    case 37://"Resume shift":
                        // Resume shift maps DataWord1 0 to accepted and 1 to cleared. Other values
                        // leave expandedText null and give a description of one space.
                        eventsDictionary[eventId].TryGetValue(dataWord1, out expandedText);
                        break;

                    // Reached by 254, 255 and any other id without a case. When this method is
                    // called through GetTextEventLog, an id absent from the table has already
                    // thrown there before this point.
                    default:
                        break;
                }
                // String.Join always inserts the separator between the two parts, even when one or
                // both are empty or null. Descriptions can therefore begin or end with a space, or
                // be a single space.
                eventDescription = String.Join(" ", expandedText, logText);
                return eventDescription;
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Failed to get event description from binary event log {@value1}", eventLogBinary);
                throw;
            }
        }

        /// <summary>
        /// Builds the nested lookup table once per instance, with a name under -1, a template under
        /// -2 and event-specific codes under non-negative keys. Ids 8, 9 and 10 carry identical
        /// fault lists, and ids 16 and 18 carry identical unit lists, so adding a fault or a unit
        /// means editing each copy. A new event id shows detail text only when GetEventDescription
        /// also gets a matching case.
        /// </summary>
        private void PopulateEventDictionaries()
        {
            // Replaces any earlier table with a new one. The collection initialiser adds entries
            // with Dictionary.Add, so a repeated outer or inner key would throw ArgumentException
            // during construction.
            eventsDictionary = new Dictionary<int, Dictionary<int, string>>
            {
                {
                    0,
                    new Dictionary<int, string>
                    {
                        { -1,"Device powered up"},
                        { -2, "" }
                    }
                },
                {
                    1,
                    new Dictionary<int, string>
                    {
                        { -1 ,"Device shutdown"},
                        { -2, "" }
                    }
                },
                {
                    2,
                    new Dictionary<int, string>
                    {
                        { -1,"Event Log Uploaded"},
                        { -2, "" }
                    }
                },
                {
                    3,
                    new Dictionary<int, string>
                    {
                        { -1,"Gas Log Uploaded"},
                        { -2, "" }
                    }
                },
                {
                    4,
                    new Dictionary<int, string>
                    {
                        { -1,"Event Log Cleared"},
                        { -2, "" }
                    }
                },
                {
                    5,
                    new Dictionary<int, string>
                    {
                        { -1 ,"UNUSED"},
                        { -2, "" }
                    }
                },
                {
                    6,
                    new Dictionary<int, string>
                    {
                        { -1,"Gas Log Cleared"},
                        { -2, "" }
                    }
                },
                {
                    7,
                    new Dictionary<int, string>
                    {
                        { -1 ,"UNUSED"},
                        { -2, "" }
                    }
                },
                {
                    8,
                    new Dictionary<int, string>
                    {
                        { -1 ,"Fault Set"},

                        { 0, "Auto switch off due to low battery" },
                        { 1, "Last switch off due to assert" },
                        { 2, "Unused" },
                        { 3, "Unused" },
                        { 4, "Unused" },
                        { 5, "Unused" },
                        { 6, "Unused" },
                        { 7, "Unused" },
                        { 8, "SPI or readback verification fail" },
                        { 9, "Unused" },
                        { 10, "Unused" },
                        { 11, "Unused" },
                        { 12, "Configuration read failed - defaulted" },
                        { 13, "Configuration write error" },
                        { 14, "Error in reading configuration area A - Primary" },
                        { 15, "Error in reading configuration area B - Secondary" },
                        { 16, "Write to configuration area A fail" },
                        { 17, "Write to configuration area B fail" },
                        { 18, "Configuration area A/B count mismatch" },
                        { 19, "No gas channels configured" },
                        { 20, "Unused" },
                        { 21, "Time and date lost" },
                        { 22, "Event log error" },
                        { 23, "Gas log error" },
                        { 24, "Unused" },
                        { 25, "Calibration overdue (overdue locked)" },
                        { 26, "Auto-zero/zero error on gas channel 1" },
                        { 27, "Auto-zero/zero error on gas channel 2" },
                        { 28, "Auto-zero/zero error on gas channel 3" },
                        { 29, "Auto-zero/zero error on gas channel 4" },
                        { 30, "Unused" },
                        { 31, "Unused" },
                        { 32, "Unused" },
                        { 33, "Unused" },
                        { 34, "Calibration error on gas channel 1" },
                        { 35, "Calibration error on gas channel 2" },
                        { 36, "Calibration error on gas channel 3" },
                        { 37, "Calibration error on gas channel 4" },
                        { 38, "Unused" },
                        { 39, "Unused" },
                        { 40, "Unused" },
                        { 41, "Unused" },
                        { 42, "Auto-zero aborted (not clean air) on gas channel 1" },
                        { 43, "Auto-zero aborted (not clean air) on gas channel 2" },
                        { 44, "Auto-zero aborted (not clean air) on gas channel 3" },
                        { 45, "Auto-zero aborted (not clean air) on gas channel 4" },
                        { 46, "Unused" },
                        { 47, "Unused" },
                        { 48, "Unused" },
                        { 49, "Unused" },
                        { 50, "Channel 1 Hardware - signal reached ADC limits" },
                        { 51, "Channel 2 Hardware - signal reached ADC limits" },
                        { 52, "Channel 3 Hardware - signal reached ADC limits" },
                        { 53, "Channel 4 Hardware - signal reached ADC limits" },
                        { 54, "Unused" },
                        { 55, "Unused" },
                        { 56, "Unused" },
                        { 57, "Unused" },
                        { 58, "Channel 1 under range fault" },
                        { 59, "Channel 2 under range fault" },
                        { 60, "Channel 3 under range fault" },
                        { 61, "Channel 4 under range fault" },
                        { 62, "Unused" },
                        { 63, "Unused" },
                        { 64, "Unused" },
                        { 65, "Unused" },
                        { 66, "Bump overdue" },
                        { 67, "Calibration overdue" },
                        { 68, "Unused" },
                        { 69, "Unused" },
                        { 70, "Unused" },
                        { 71, "Low battery" },
                        { 72, "Unused" },
                        { 73, "Charger in and instrument on for too long" },
                        { 74, "Bump Overdue with Lock" },
                        { 75, "Bandgap not converted within bounds (hardware failure)" },
                        { 76, "ADC reference out of bounds (hardware failure)" },
                        { 77, "Channel 1 over-range fault" },
                        { 78, "Channel 2 over-range fault" },
                        { 79, "Channel 3 over-range fault" },
                        { 80, "Channel 4 over-range fault" },
                        { 81, "Channel 1 failed bump" },
                        { 82, "Channel 2 failed bump" },
                        { 83, "Channel 3 failed bump" },
                        { 84, "Channel 4 failed bump" },

                        { -2, "" }
                    }
                },
                {
                    9,
                    new Dictionary<int, string>
                    {
                        { -1 ,"Fault Acknowledged"},
                        { 0, "Auto switch off due to low battery" },
                        { 1, "Last switch off due to assert" },
                        { 2, "Unused" },
                        { 3, "Unused" },
                        { 4, "Unused" },
                        { 5, "Unused" },
                        { 6, "Unused" },
                        { 7, "Unused" },
                        { 8, "SPI or readback verification fail" },
                        { 9, "Unused" },
                        { 10, "Unused" },
                        { 11, "Unused" },
                        { 12, "Configuration read failed - defaulted" },
                        { 13, "Configuration write error" },
                        { 14, "Error in reading configuration area A - Primary" },
                        { 15, "Error in reading configuration area B - Secondary" },
                        { 16, "Write to configuration area A fail" },
                        { 17, "Write to configuration area B fail" },
                        { 18, "Configuration area A/B count mismatch" },
                        { 19, "No gas channels configured" },
                        { 20, "Unused" },
                        { 21, "Time and date lost" },
                        { 22, "Event log error" },
                        { 23, "Gas log error" },
                        { 24, "Unused" },
                        { 25, "Calibration overdue (overdue locked)" },
                        { 26, "Auto-zero/zero error on gas channel 1" },
                        { 27, "Auto-zero/zero error on gas channel 2" },
                        { 28, "Auto-zero/zero error on gas channel 3" },
                        { 29, "Auto-zero/zero error on gas channel 4" },
                        { 30, "Unused" },
                        { 31, "Unused" },
                        { 32, "Unused" },
                        { 33, "Unused" },
                        { 34, "Calibration error on gas channel 1" },
                        { 35, "Calibration error on gas channel 2" },
                        { 36, "Calibration error on gas channel 3" },
                        { 37, "Calibration error on gas channel 4" },
                        { 38, "Unused" },
                        { 39, "Unused" },
                        { 40, "Unused" },
                        { 41, "Unused" },
                        { 42, "Auto-zero aborted (not clean air) on gas channel 1" },
                        { 43, "Auto-zero aborted (not clean air) on gas channel 2" },
                        { 44, "Auto-zero aborted (not clean air) on gas channel 3" },
                        { 45, "Auto-zero aborted (not clean air) on gas channel 4" },
                        { 46, "Unused" },
                        { 47, "Unused" },
                        { 48, "Unused" },
                        { 49, "Unused" },
                        { 50, "Channel 1 Hardware - signal reached ADC limits" },
                        { 51, "Channel 2 Hardware - signal reached ADC limits" },
                        { 52, "Channel 3 Hardware - signal reached ADC limits" },
                        { 53, "Channel 4 Hardware - signal reached ADC limits" },
                        { 54, "Unused" },
                        { 55, "Unused" },
                        { 56, "Unused" },
                        { 57, "Unused" },
                        { 58, "Channel 1 under range fault" },
                        { 59, "Channel 2 under range fault" },
                        { 60, "Channel 3 under range fault" },
                        { 61, "Channel 4 under range fault" },
                        { 62, "Unused" },
                        { 63, "Unused" },
                        { 64, "Unused" },
                        { 65, "Unused" },
                        { 66, "Bump overdue" },
                        { 67, "Calibration overdue" },
                        { 68, "Unused" },
                        { 69, "Unused" },
                        { 70, "Unused" },
                        { 71, "Low battery" },
                        { 72, "Unused" },
                        { 73, "Charger in and instrument on for too long" },
                        { 74, "Bump Overdue with Lock" },
                        { 75, "Bandgap not converted within bounds (hardware failure)" },
                        { 76, "ADC reference out of bounds (hardware failure)" },
                        { 77, "Channel 1 over-range fault" },
                        { 78, "Channel 2 over-range fault" },
                        { 79, "Channel 3 over-range fault" },
                        { 80, "Channel 4 over-range fault" },
                        { 81, "Channel 1 failed bump" },
                        { 82, "Channel 2 failed bump" },
                        { 83, "Channel 3 failed bump" },
                        { 84, "Channel 4 failed bump" },
                        { -2, "" }

                    }
                },
                {
                    10,
                    new Dictionary<int, string>
                    {
                        { -1 ,"Fault Cleared"},
                        { 0, "Auto switch off due to low battery" },
                        { 1, "Last switch off due to assert" },
                        { 2, "Unused" },
                        { 3, "Unused" },
                        { 4, "Unused" },
                        { 5, "Unused" },
                        { 6, "Unused" },
                        { 7, "Unused" },
                        { 8, "SPI or readback verification fail" },
                        { 9, "Unused" },
                        { 10, "Unused" },
                        { 11, "Unused" },
                        { 12, "Configuration read failed - defaulted" },
                        { 13, "Configuration write error" },
                        { 14, "Error in reading configuration area A - Primary" },
                        { 15, "Error in reading configuration area B - Secondary" },
                        { 16, "Write to configuration area A fail" },
                        { 17, "Write to configuration area B fail" },
                        { 18, "Configuration area A/B count mismatch" },
                        { 19, "No gas channels configured" },
                        { 20, "Unused" },
                        { 21, "Time and date lost" },
                        { 22, "Event log error" },
                        { 23, "Gas log error" },
                        { 24, "Unused" },
                        { 25, "Calibration overdue (overdue locked)" },
                        { 26, "Auto-zero/zero error on gas channel 1" },
                        { 27, "Auto-zero/zero error on gas channel 2" },
                        { 28, "Auto-zero/zero error on gas channel 3" },
                        { 29, "Auto-zero/zero error on gas channel 4" },
                        { 30, "Unused" },
                        { 31, "Unused" },
                        { 32, "Unused" },
                        { 33, "Unused" },
                        { 34, "Calibration error on gas channel 1" },
                        { 35, "Calibration error on gas channel 2" },
                        { 36, "Calibration error on gas channel 3" },
                        { 37, "Calibration error on gas channel 4" },
                        { 38, "Unused" },
                        { 39, "Unused" },
                        { 40, "Unused" },
                        { 41, "Unused" },
                        { 42, "Auto-zero aborted (not clean air) on gas channel 1" },
                        { 43, "Auto-zero aborted (not clean air) on gas channel 2" },
                        { 44, "Auto-zero aborted (not clean air) on gas channel 3" },
                        { 45, "Auto-zero aborted (not clean air) on gas channel 4" },
                        { 46, "Unused" },
                        { 47, "Unused" },
                        { 48, "Unused" },
                        { 49, "Unused" },
                        { 50, "Channel 1 Hardware - signal reached ADC limits" },
                        { 51, "Channel 2 Hardware - signal reached ADC limits" },
                        { 52, "Channel 3 Hardware - signal reached ADC limits" },
                        { 53, "Channel 4 Hardware - signal reached ADC limits" },
                        { 54, "Unused" },
                        { 55, "Unused" },
                        { 56, "Unused" },
                        { 57, "Unused" },
                        { 58, "Channel 1 under range fault" },
                        { 59, "Channel 2 under range fault" },
                        { 60, "Channel 3 under range fault" },
                        { 61, "Channel 4 under range fault" },
                        { 62, "Unused" },
                        { 63, "Unused" },
                        { 64, "Unused" },
                        { 65, "Unused" },
                        { 66, "Bump overdue" },
                        { 67, "Calibration overdue" },
                        { 68, "Unused" },
                        { 69, "Unused" },
                        { 70, "Unused" },
                        { 71, "Low battery" },
                        { 72, "Unused" },
                        { 73, "Charger in and instrument on for too long" },
                        { 74, "Bump Overdue with Lock" },
                        { 75, "Bandgap not converted within bounds (hardware failure)" },
                        { 76, "ADC reference out of bounds (hardware failure)" },
                        { 77, "Channel 1 over-range fault" },
                        { 78, "Channel 2 over-range fault" },
                        { 79, "Channel 3 over-range fault" },
                        { 80, "Channel 4 over-range fault" },
                        { 81, "Channel 1 failed bump" },
                        { 82, "Channel 2 failed bump" },
                        { 83, "Channel 3 failed bump" },
                        { 84, "Channel 4 failed bump" },
                        { -2, "" }
                    }
                },
                {
                    11,
                    new Dictionary<int, string>
                    {
                        { -1 ,"Calibration Success"},
                        { -2, "" }
                    }
                },
                {
                    12,
                    new Dictionary<int, string>
                    {
                        { -1 ,"Calibration Fail"},
                        { -2, "" }
                    }
                },
                {
                    13,
                    new Dictionary<int, string>
                    {
                        { -1 ,"Zero Success"},
                        { -2, "" }
                    }
                },
                {
                    14,
                    new Dictionary<int, string>
                    {
                        { -1 ,"Zero Fail"},
                        { -2, "" }
                    }
                },
                {
                    15,
                    new Dictionary<int, string>
                    {
                        { -1 ,"Instantaneous Alarm 1 activated"},
                        { -2, "" }
                    }
                },
                {
                    16,
                    new Dictionary<int, string>
                    {
                        { -1 ,"Instantaneous Alarm 1 cleared"},

                        { 0, "ppm" },
                        { 1, "%vol" },
                        { 2, "%lel" },



                        { -2, "Peak gas seen in alarm: {0} {1}" }
                    }
                },
                {
                    17,
                    new Dictionary<int, string>
                    {
                        { -1 ,"Instantaneous Alarm 2 activated"},
                        { -2, "" }
                    }
                },
                {
                    18,
                    new Dictionary<int, string>
                    {
                        { -1 ,"Instantaneous Alarm 2 cleared"},
                        { 0, "ppm" },
                        { 1, "%vol" },
                        { 2, "%lel" },
                        { -2, "Peak gas seen in alarm: {0} {1}" }
                    }
                },
                {
                    19,
                    new Dictionary<int, string>
                    {
                        { -1 ,"STWA Alarm activated"},
                        { -2, "" }
                    }
                },
                {
                    20,
                    new Dictionary<int, string>
                    {
                        { -1 ,"STWA Alarm cleared"},
                        { -2, "" }
                    }
                },
                {
                    21,
                    new Dictionary<int, string>
                    {
                        { -1 ,"LTWA Alarm activated"},
                        { -2, "" }
                    }
                },
                {
                    22,
                    new Dictionary<int, string>
                    {
                        { -1,"Pellistor Event"},
                        { 0, "Pellistor turned off" },
                        { 1, "Pellistor turned on" },
                        { 2, "Pellistor saver disabled" },
                        { 3, "Pellistor saver enabled" },
                        { -2, "" }
                    }
                },
                {
                    23,
                    new Dictionary<int, string>
                    {
                        { -1, "Instrument Time changed"},
                         { -2, "" }
                    }
                },
                {
                    24,
                    new Dictionary<int, string>
                    {
                        { -1 ,"Auto Zero Action"},
                        { 0, "No auto-zero performed" },
                        { 1, "Auto-zero performed by confirmation" },
                        { 2, "Auto-zero always" },
                        { -2, "" }
                    }
                },
                {
                    25,
                    new Dictionary<int, string>
                    {
                        { -1 ,"Alarm Acknowledge"},
                        { -2, "" }
                    }
                },
                {
                    26,
                    new Dictionary<int, string>
                    {
                        { -1 ,"UNUSED"},
                        { -2, "" }
                    }
                },
                {
                    27,
                    new Dictionary<int, string>
                    {
                        { -1,"Bump Test"},
                        { 1, "Start speedy bump test"},
                        { 2, "Start smart bump test"},
                        { 3, "Bump test complete and passed"},
                        { 4, "Bump test complete and failed"},
                        { -2, "" }
                    }
                },
                {
                    28,
                    new Dictionary<int, string>
                    {
                        { -1 ,"UNUSED"},
                        { -2, "" }
                    }
                },
                {
                    29,
                    new Dictionary<int, string>
                    {
                        { -1 ,"Configuration has been changed"},
                        { -2, "New CRC: {0} Old CRC: {1}" }
                    }
                },
                {
                    30,
                    new Dictionary<int, string>
                    {
                        { -1 ,"UNUSED"},
                        { -2, "" }
                    }
                },
                {
                    31,
                    new Dictionary<int, string>
                    {
                        { -1 ,"UNUSED"},
                        { -2, "" }
                    }
                },
                {
                    32,
                    new Dictionary<int, string>
                    {
                        { -1 ,"UNUSED"},
                        { -2, "" }
                    }
                },
                {
                    33,
                    new Dictionary<int, string>
                    {
                        { -1 ,"UNUSED"},
                        { -2, "" }
                    }
                },
                {
                    34,
                    new Dictionary<int, string>
                    {
                        { -1 ,"Username"},
                        { -2, "User name : {0}" }
                    }
                },
                {
                    35,
                    new Dictionary<int, string>
                    {
                        { -1 ,"Peaks cleared"},
                        { -2, "" }
                    }
                },
                {
                    36,
                    new Dictionary<int, string>
                    {
                        { -1 ,"TWAs cleared"},
                        { -2, "" }
                    }
                },
                {
                    37,
                    new Dictionary<int, string>
                    {
                        { -1 ,"Resume shift"},
                        { 0, "Resume shift accepted"},
                        { 1, "Resume shift cleared"},
                        { -2, "" }
                    }
                },
                {
                    254,
                    new Dictionary<int, string>
                    {
                        { -1 ,"Log Busy"},
                        { -2, "" }
                    }
                },
                {
                    255,
                    new Dictionary<int, string>
                    {
                        { -1 ,"End of Log"},
                        { -2, "" }
                    }
                }
            };

        }

        #endregion
    }
}
