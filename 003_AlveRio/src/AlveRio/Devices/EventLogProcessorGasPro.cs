/*
 * Decodes fixed-layout gas-detector event log records, first into binary fields and then into a
 * readable name, description and time. A caller passes a raw record to GetBinaryEventLog, which
 * slices the timestamp, event id, event byte and a four-byte data field out of fixed offsets. The
 * caller then hands that result to GetTextEventLog, which looks up the event name and builds the
 * description through GetEventDescription. All text comes from one nested lookup table, built once
 * in the constructor and only read afterwards. Alarm-cleared records also need DisplayUnitsEnum
 * set by the caller beforehand, indexed by channel, and every step logs a failure and rethrows it
 * unchanged.
 */
using ConnectCore.Interfaces;
using AlveRio.Core;
using EvneLia.Helpers;
using System;
using System.Collections.Generic;
using System.Text;
using static System.BitConverter;
using NLog;

namespace AlveRio.Devices
{
    /// <summary>
    /// Implements IEventLogProcessor. An instance holds the read-only lookup table plus the
    /// caller-supplied unit codes, so one instance can decode many records one after another.
    /// </summary>
    public class EventLogProcessorGasPro : IEventLogProcessor
    {
        // GasPro Events

        private Dictionary<int, string> eventNames = null;

        private Dictionary<int, string> shutdownReasons = null;

        /// <summary>
        /// The outer key is the event id byte taken from offset 6 of a record. In each inner table,
        /// key -1 holds the event name and key -2 holds a description format string, which is empty
        /// when the event has none. Non-negative keys map a sub-code (usually DataWord1) or a
        /// display unit code to text. Only PopulateEventDictionaries assigns this field, so it
        /// stays null until the constructor has run it.
        /// </summary>
        private Dictionary<int, Dictionary<int, string>> eventsDictionary = null; // Stored as <eventId, events{ <event number>, <event message>}>
        
        /// <summary>
        /// Holds one unit code per channel, indexed by the event byte (offset 7) of alarm-cleared
        /// events 16 and 18. That code is then looked up in the event's own table, where 0, 1 and 2
        /// give ppm, %vol and %lel. It must be set before those events are decoded and must have an
        /// entry for every channel index that appears.
        /// </summary>
        public byte[] DisplayUnitsEnum { get; set; }
        
        /// <summary>
        /// A single NLog logger is shared by all instances of this class. Every catch block writes
        /// to it before rethrowing.
        /// </summary>
        private readonly NLog.Logger applicationLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Prepares the instance so the decode methods can run: the lookup table must exist before
        /// GetTextEventLog or GetEventDescription reads it.
        /// </summary>
        public EventLogProcessorGasPro()
        {
            try
            {
                // This changes the culture of the constructing thread, not just of this object.
                // Culture-sensitive formatting and parsing done later on that same thread,
                // including the String.Format calls in GetEventDescription, follows whatever
                // culture Utilities returns.
                System.Threading.Thread.CurrentThread.CurrentCulture = Utilities.GetRequiredCultureInfo();
                
                // Must run here because no other member fills eventsDictionary. A duplicate key in
                // its collection initializer would throw ArgumentException and land in the catch
                // below.
                PopulateEventDictionaries();
            }
            catch (Exception ex)
            {
                // Any failure is logged and then rethrown with its original stack through a bare
                // throw, so the caller never receives a half-built processor.
                applicationLogger.Error(ex, "Failed to create Gas-Pro Event log Processor object");
                throw;
            }
            
        }

        /// <summary>
        /// Reads one record from fixed offsets. Bytes 0 and 1 are skipped, 2–5 are the timestamp, 6
        /// is the event id, 7 is the event byte (a zero-based channel for channel events) and 8–11
        /// are the data. The array must hold at least 12 bytes; a shorter one raises
        /// IndexOutOfRangeException, which is logged with the record's hex dump and rethrown. Bytes
        /// past index 11 are ignored.
        /// </summary>
        public IEventLogBinary GetBinaryEventLog(byte[] eventLogBytes)
        {
            try
            {
                // A fresh object is filled and returned for each call, so no decoded state is kept
                // on this processor between records.
                IEventLogBinary eventLogBinary = new EventLogBinary();

                // BitConverter reads in host byte order, so on a little-endian host byte 2 is the
                // least significant byte of the timestamp. For example, bytes 2–5 of 10 00 00 00
                // give a timestamp of 16.
                byte[] b = { eventLogBytes[2], eventLogBytes[3], eventLogBytes[4], eventLogBytes[5] };
                eventLogBinary.timeStamp = ToUInt32(b, 0);

                // Stored unchanged. GetTextEventLog later uses this value as the outer key of
                // eventsDictionary, and GetEventDescription switches on it.
                eventLogBinary.eventId = eventLogBytes[6];
                // For channel events this byte is a zero-based channel index, which
                // GetEventDescription shows one-based and also uses to index DisplayUnitsEnum.
                eventLogBinary.eventByte = eventLogBytes[7];

                // The same four data bytes are decoded three ways: as two 16-bit words and as one
                // 32-bit signed integer. On a little-endian host, bytes 8–11 of 01 00 02 00 give
                // DataWord1 = 1, DataWord2 = 2 and eventData = 0x00020001 = 131073.
                byte[] d = { eventLogBytes[8], eventLogBytes[9], eventLogBytes[10], eventLogBytes[11] };
                byte[] d1 = { eventLogBytes[8], eventLogBytes[9] };
                byte[] d2 = { eventLogBytes[10], eventLogBytes[11] };
                // DataWord1 is the sub-code most descriptions look up, such as a fault number,
                // pellistor state or bump test step. DataWord2 is not read by GetEventDescription.
                eventLogBinary.DataWord1 = ToUInt16(d1, 0);
                eventLogBinary.DataWord2 = ToUInt16(d2, 0);
                // The value is signed, so a data field with its top bit set (bytes 8–11 of 00 00
                // 00 80) gives a negative number. GetEventDescription only pulls bytes back out of
                // it by shifting and casting, so the sign does not change the bytes it recovers.
                eventLogBinary.eventData = ToInt32(d, 0);
                
                return eventLogBinary;
            }
            catch (Exception ex)
            {
                // BitConverter.ToString renders the whole input as dash-separated hex pairs, so
                // the log shows the exact record that failed to decode.
                applicationLogger.Error(ex, "Failed to get binary event log from raw bytes {value1}",BitConverter.ToString(eventLogBytes));
                throw;
            }
        }

        /// <summary>
        /// Turns a decoded record into text. The name comes from key -1 of the event's inner table,
        /// the description from GetEventDescription, and the time from the raw timestamp via
        /// Utilities. An event id with no entry in eventsDictionary, for example 39 to 253, makes
        /// the name lookup throw KeyNotFoundException, which is logged with the whole record and
        /// rethrown; the description is never built for such an id.
        /// </summary>
        public IEventLogText GetTextEventLog(IEventLogBinary eventLogBinary)
        {
            try
            {
                IEventLogText eventLogText = new EventLogText();

                eventLogText.EventID = eventLogBinary.eventId;
                eventLogText.EventByte = eventLogBinary.eventByte;
                eventLogText.EventData = eventLogBinary.eventData;
                // This uses the indexer rather than TryGetValue, so an unknown id fails here
                // instead of yielding empty text. Every id present in the table has a -1 entry, so
                // a known id always resolves.
                eventLogText.EventName = eventsDictionary[eventLogBinary.eventId][-1];
                eventLogText.EventDescription = GetEventDescription(eventLogBinary);

                // The raw timestamp is passed as it is; turning it into a date and time is left
                // entirely to Utilities.
                eventLogText.EventTime = Utilities.ConvertTimeStampToDateTimeForPortal(eventLogBinary.timeStamp);

                return eventLogText;
            }
            catch (Exception ex)
            {
                // The {@value1} placeholder asks NLog to capture the record's properties as
                // structured data, so the log shows every decoded field of the record that failed.
                applicationLogger.Error(ex, "Failed to get text event log from binary event log {@value1}", eventLogBinary);
                throw;
            }
        }

        /// <summary>
        /// Builds the description as senderInfo and eventMessage joined by one space, and each
        /// event id decides which of the two parts its lookup fills. Events that fill neither part,
        /// including 254 and 255 which have no case, return a single space. Events that fill only
        /// eventMessage return text with a leading space, such as " On Channel number:3". A
        /// TryGetValue miss sets the part to null, which string.Join writes as empty, so an unknown
        /// sub-code gives blank text instead of throwing.
        /// </summary>
        private string GetEventDescription(IEventLogBinary eventLogBinary)
        {
            try
            {
                string senderInfo = "";
                string eventDescription = "";
                string eventMessage = "";

                int evtId = eventLogBinary.eventId;
                int evtByte = eventLogBinary.eventByte;
                long evtData = eventLogBinary.eventData;
                int evtDataWord1 = eventLogBinary.DataWord1;
                int evtDataWord2 = eventLogBinary.DataWord2;
                // Rebuilds the four data bytes from eventData by shifting, least significant byte
                // first, so d is always in little-endian order whatever the host. On a
                // little-endian host, d equals record bytes 8–11 exactly as they were read.
                byte b1 = (byte)eventLogBinary.eventData;
                byte b2 = (byte)(eventLogBinary.eventData >> 8);
                byte b3 = (byte)(eventLogBinary.eventData >> 16);
                byte b4 = (byte)(eventLogBinary.eventData >> 24);
                byte[] d = { b1, b2, b3, b4 };

                // Event ids are grouped by how their data is shown, and ids listed together share
                // one decoding. Several cases index eventsDictionary[evtId] directly, so each id
                // named here relies on having an inner table, which the table from
                // PopulateEventDictionaries provides for ids 0–38.
                switch (evtId)
                {
                    //case Power Up
                    case 0:
                    // These ids carry no decoded detail, so both parts stay empty and the
                    // description is a single space.
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case 23:
                    case 26:
                    case 30:
                    case 32:
                    case 35:
                    case 36:
                        break;

                    // channel number event id
                    case 11:
                    // The event byte is a zero-based channel index shown one-based, so an evtByte
                    // of 2 gives "On Channel number:3". The text goes into eventMessage, which
                    // means the final description starts with a space.
                    case 12:
                    case 13:
                    case 14:
                    case 15:
                    case 17:
                    case 19:
                    case 20:
                    case 21:
                    case 38:
                        eventMessage = "On Channel number:" + (evtByte + 1);
                        break;

                    // Fault set, fault acknowledged and fault cleared share one fault list with
                    // codes 0–74, and DataWord1 selects the text. A code above 74 leaves
                    // senderInfo null and the description blank apart from the joining space.
                    case 8:
                    case 9:
                    case 10:
                        eventsDictionary[evtId].TryGetValue(evtDataWord1, out senderInfo);
                        break;

                    // Instantaneous alarm 1 or 2 cleared
                    case 16:
                    // Here senderInfo names the channel, so it leads the description and the peak
                    // value follows it.
                    case 18:
                        senderInfo = "On channel: " + (evtByte + 1);
                        // Throws NullReferenceException when DisplayUnitsEnum was never set, or
                        // IndexOutOfRangeException when the channel byte is past its end. Either
                        // exception is logged by the catch below and again by the one in
                        // GetTextEventLog.
                        byte displayUnits = this.DisplayUnitsEnum[evtByte];
                        
                        string byteUnit = "";
                        // The value is word-swapped before conversion: d1 takes the high word
                        // d[2], d[3] first and the low word d[0], d[1] second. For record bytes
                        // 8–11 of A B C D on a little-endian host, d1 is C D A B when it reaches
                        // Utilities.ConvertEventDataToFloatStr.
                        byte[] d1 = { d[2], d[3], d[0], d[1] };
                        // Unit code 0, 1 or 2 picks ppm, %vol or %lel. Any other code leaves
                        // byteUnit null, which String.Format writes as empty, so the value appears
                        // with no unit.
                        eventsDictionary[evtId].TryGetValue(displayUnits, out byteUnit);
                        var convertData = Utilities.ConvertEventDataToFloatStr(d1);
                        // Key -2 of events 16 and 18 is "Peak gas seen in alarm: {0} {1}". Channel
                        // byte 0 with unit code 0 therefore gives "On channel: 1 Peak gas seen in
                        // alarm: " followed by the converted value, a space and "ppm".
                        eventMessage = String.Format(eventsDictionary[evtId][-2], convertData, byteUnit);
                        
                        break;

                    //Pellistor Event
                    case 22:
                        // The pellistor state comes from DataWord1: 0 off, 1 on, 2 saver disabled,
                        // 3 saver enabled. Any other code leaves the message blank after the
                        // channel text.
                        senderInfo = "On channel: " + (evtByte + 1);
                        eventsDictionary[evtId].TryGetValue(evtDataWord1, out eventMessage);
                        break;

                    // Auto Zero Action
                    case 24:
                        // DataWord1 of 0, 1 or 2 picks the auto-zero mode. The text goes into
                        // senderInfo, so it leads the description and is followed by a trailing
                        // space.
                        eventsDictionary[evtId].TryGetValue(evtDataWord1, out senderInfo);
                        break;

                    // alarm acknowledge
                    case 25:
                        senderInfo = "On channel: " + (evtByte + 1);
                        // Only three exact DataWord1 values are recognised: 0x00ff acknowledges
                        // alarm 1, 0xff00 acknowledges alarm 2 and 0xffff acknowledges both. Any
                        // other value, such as 0x0001, leaves eventMessage empty, so the
                        // description is just the channel text followed by a space.
                        switch (evtDataWord1)
                        {
                            case 0xff:
                                eventMessage = "Alarm 1 acknowledged on Channel number:" + (evtByte + 1);
                                break;
                            case 0xff00:
                                eventMessage = "Alarm 2 acknowledged on Channel number:" + (evtByte + 1);
                                break;
                            case 0xffff:
                                eventMessage = "Alarm 1 and Alarm 2 acknowledged on Channel number:" + (evtByte + 1);
                                break;
                        }


                        break;

                    // Bump test and bump calibration
                    case 27:
                    case 28:
                        // Event 27 maps DataWord1 values 1–4 to bump test steps, and event 28 maps
                        // 1–3 to bump calibration steps. A code of 0, or any code without an
                        // entry, gives blank message text.
                        senderInfo = "On channel: " + (evtByte + 1);
                        eventsDictionary[evtId].TryGetValue(evtDataWord1, out eventMessage);
                        break;

                    // Config Changed
                    case 29:
                        // On a little-endian host the low word (oldCRC) comes from record bytes 8-9
                        // and the high word (newCRC) from bytes 10-11; the format string prints the
                        // high word as the new CRC and the low word as the old one.
                        var crcValue = ToUInt32(d, 0);
                        // For example, a crcValue of 0xBEEF1234 gives oldCRC 0x1234 and newCRC
                        // 0xBEEF. These are written in decimal, producing "New CRC: 48879 Old CRC:
                        // 4660".
                        var oldCRC = (UInt16)(crcValue & 0xffff);
                        var newCRC = (UInt16)((crcValue & 0xffff0000) >> 16);

                        eventMessage = String.Format(eventsDictionary[evtId][-2],newCRC, oldCRC);

                        break;

                    // Peak-entry-check peak
                    case 31:
                        // The channel is shown one-based in senderInfo, matching the alarm-cleared
                        // cases.
                        senderInfo = "On channel: " + (evtByte + 1);

                        // Unlike events 16 and 18, the bytes reach the converter in d's own order
                        // with no word swap. No unit is appended, because this event's template
                        // has only one placeholder.
                        convertData = Utilities.ConvertEventDataToFloatStr(d);
                        eventMessage = String.Format(eventsDictionary[evtId][-2],convertData);

                        break;

                    // Pump Test
                    case 33:
                        // DataWord1 of 0 means passed and 1 means failed. Other codes leave the
                        // message empty, so the description is a single space.
                        eventsDictionary[evtId].TryGetValue(evtDataWord1, out eventMessage);
                        break;

                    // User Name Event
                    case 34:
                        // The four data bytes are decoded as UTF-8 text, so the name shown is at
                        // most four bytes long. Zero bytes are kept as NUL characters inside the
                        // string rather than ending it.
                        string entryMessage = Encoding.UTF8.GetString(d);
                        // The decoded text fills the single placeholder of "User name : {0}", and
                        // senderInfo stays empty, so the description starts with a space.
                        eventMessage = String.Format(eventsDictionary[evtId][-2],entryMessage);
                        break;

                    // Resume shift event
                    case 37:
                        // DataWord1 of 0 or 1 chooses accepted or cleared. As in case 24, the text
                        // goes into senderInfo rather than eventMessage.
                        eventsDictionary[evtId].TryGetValue(evtDataWord1, out senderInfo);
                        break;

                }

                // string.Join always puts a space between the two parts, even when one is empty,
                // and writes null parts as empty. The result is therefore never null.
                eventDescription = string.Join(" ", senderInfo, eventMessage);
                return eventDescription;
            }
            catch (Exception ex)
            {
                // Logs the record with structured capture and rethrows it. The catch in
                // GetTextEventLog then logs the same failure a second time with its own message.
                applicationLogger.Error(ex, "Failed to get event description from binary event log {@value1}", eventLogBinary);
                throw;
            }
        }

        /// <summary>
        /// Builds the whole id-to-text table in one collection initializer, covering ids 0–38 plus
        /// 254 and 255, each with a -1 name and a -2 description template. Events 8, 9 and 10 carry
        /// identical fault lists with codes 0–74. Only the constructor calls it; calling it again
        /// would simply replace the table with a fresh, identical one.
        /// </summary>
        private void PopulateEventDictionaries()
        {

            // Templates with placeholders exist only for ids 16, 18, 29, 31 and 34, matching the
            // cases in GetEventDescription that call String.Format with key -2. The empty -2
            // entries of the other ids are never read by the shown code.
            eventsDictionary = new Dictionary<int, Dictionary<int, string>>
            {
                { 0, new Dictionary<int, string>
                {
                                                { -1, "Device powered up"},   // Response for event name
                                                { -2,  "" },   // Response for event description
                }
                    
                },
                { 1, new Dictionary<int, string>
                {
                                                { -1, "Device shutdown"},   // Response for event name {-1}
                                                { -2,  "" },   // Response for event description
                }
                },
                { 2, new Dictionary<int, string>
                {
                                                { -1, "Event Log Uploaded"},   // Response for event name
                                                { -2,  "" },   // Response for event description
                }
                },
                { 3, new Dictionary<int, string>
                {
                                                { -1, "Gas Log Uploaded"},   // Response for event name
                                                { -2,  "" },   // Response for event description
                }
                },
                { 4, new Dictionary<int, string>
                {
                                                { -1, "Event Log Cleared"},   // Response for event name
                                                { -2,  "" },   // Response for event description
                }
                },
                { 5, new Dictionary<int, string>
                {
                                                { -1, "Diagnostic log Uploaded"},   // Response for event name
                                                { -2,  "" },   // Response for event description
                }
                },
                { 6, new Dictionary<int, string>
                {
                                                { -1, "Gas Log Cleared"},   // Response for event name
                                                { -2,  "" },   // Response for event description
                }
                },
                { 7, new Dictionary<int, string>
                {
                                                { -1, "Diagnostic Log Cleared"},   // Response for event name
                                                { -2,  "" },   // Response for event description
                }
                },
                { 8, new Dictionary<int, string>
                {
                                                { -1, "Fault Set"},   // Response for event name
                                                { 0, "Auto switch off due to low battery" },
                                                { 1, "Last switch off due to assert" },
                                                { 2, "ROM checksum error" },
                                                { 3, "RAM write/readback failure" },
                                                { 4, "I2C fuel gauge" },
                                                { 5, "I2C display error" },
                                                { 6, "I2C temperature sensor" },
                                                { 7, "I2C IR processor" },
                                                { 8, "SPI or readback verification fail" },
                                                { 9, "Battery voltage low" },
                                                { 10, "PID sensor readings low" },
                                                { 11, "Pump not connected-Open circuited" },
                                                { 12, "Configuration read failed - defaulted" },
                                                { 13, "Configuration write error" },
                                                { 14, "Error in reading configuration area A - Primary" },
                                                { 15, "Error in reading configuration area B - Secondary" },
                                                { 16, "Write to configuration area A fail" },
                                                { 17, "Write to configuration area B fail" },
                                                { 18, "Configuration area A/B count mismatch" },
                                                { 19, "No gas channels configured" },
                                                { 20, "Gas name for PEL PID and IR incorrect" },
                                                { 21,"Time and date lost" },
                                                { 22, "Event log error" },
                                                { 23, "Gas log error" },
                                                { 24, "Diagnostic log error" },
                                                { 25, "Calibration overdue (overdue locked)" },
                                                { 26, "Auto-zero/zero error on gas channel 1"},
                                                { 27, "Auto-zero/zero error on gas channel 2"},
                                                { 28, "Auto-zero/zero error on gas channel 3"},
                                                { 29, "Auto-zero/zero error on gas channel 4"},
                                                { 30,  "Auto-zero/zero error on gas channel 5"},
                                                { 31,  "Auto-zero/zero error on gas channel 6"},
                                                { 32,  "Auto-zero/zero error on gas channel 7"},
                                                { 33, "Auto-zero/zero error on gas channel 8"},
                                                { 34, "Calibration error on gas channel 1"},
                                                { 35, "Calibration error on gas channel 2"},
                                                { 36, "Calibration error on gas channel 3"},
                                                { 37,  "Calibration error on gas channel 4"},
                                                { 38,  "Calibration error on gas channel 5"},
                                                { 39,  "Calibration error on gas channel 6"},
                                                { 40,  "Calibration error on gas channel 7"},
                                                { 41, "Calibration error on gas channel 8"},
                                                { 42, "Auto-zero aborted (not clean air) on gas channel 1"},
                                                { 43, "Auto-zero aborted (not clean air) on gas channel 2"},
                                                { 44, "Auto-zero aborted (not clean air) on gas channel 3"},
                                                { 45, "Auto-zero aborted (not clean air) on gas channel 4"},
                                                { 46,  "Auto-zero aborted (not clean air) on gas channel 5"},
                                                { 47,  "Auto-zero aborted (not clean air) on gas channel 6"},
                                                { 48,  "Auto-zero aborted (not clean air) on gas channel 7"},
                                                { 49, "Auto-zero aborted (not clean air) on gas channel 8"},
                                                { 50, "Channel 1 Hardware - signal reached ADC limits"},
                                                { 51, "Channel 2 Hardware - signal reached ADC limits"},
                                                { 52, "Channel 3 Hardware - signal reached ADC limits"},
                                                { 53, "Channel 4 Hardware - signal reached ADC limits"},
                                                { 54,  "Channel 5 Hardware - signal reached ADC limits"},
                                                { 55,  "Channel 6 Hardware - signal reached ADC limits"},
                                                { 56,  "Channel 7 Hardware - signal reached ADC limits"},
                                                { 57, "Channel 8 Hardware - signal reached ADC limits"},
                                                { 58, "Channel 1 under range fault"},
                                                { 59, "Channel 2 under range fault"},
                                                { 60, "Channel 3 under range fault"},
                                                { 61, "Channel 4 under range fault"},
                                                { 62,  "Channel 5 under range fault"},
                                                { 63,  "Channel 6 under range fault"},
                                                { 64,  "Channel 7 under range fault"},
                                                { 65, "Channel 8 under range fault"},
                                                { 66, "Bump overdue"},
                                                { 67, "Calibration overdue"},
                                                { 68, "Calibration due"},
                                                { 69, "Pump blocked"},
                                                { 70, "Sensors covered by flow plate"},
                                                { 71,  "Low battery"},
                                                { 72,  "PEC aborted by removing flow plate"},
                                                { 73,  "Charger in and instrument on for too long"},
                                                { 74, "IR sensor has not been temperature learned"},
                                                { -2,  "" },   // Response for event description
                }
                },
                { 9, new Dictionary<int, string>
                {
                                                { -1, "Fault Acknowledged"},   // Response for event name
                                                { 0, "Auto switch off due to low battery" },
                                                { 1, "Last switch off due to assert" },
                                                { 2, "ROM checksum error" },
                                                { 3, "RAM write/readback failure" },
                                                { 4, "I2C fuel gauge" },
                                                { 5, "I2C display error" },
                                                { 6, "I2C temperature sensor" },
                                                { 7, "I2C IR processor" },
                                                { 8, "SPI or readback verification fail" },
                                                { 9, "Battery voltage low" },
                                                { 10, "PID sensor readings low" },
                                                { 11, "Pump not connected-Open circuited" },
                                                { 12, "Configuration read failed - defaulted" },
                                                { 13, "Configuration write error" },
                                                { 14, "Error in reading configuration area A - Primary" },
                                                { 15, "Error in reading configuration area B - Secondary" },
                                                { 16, "Write to configuration area A fail" },
                                                { 17, "Write to configuration area B fail" },
                                                { 18, "Configuration area A/B count mismatch" },
                                                { 19, "No gas channels configured" },
                                                { 20, "Gas name for PEL PID and IR incorrect" },
                                                { 21,"Time and date lost" },
                                                { 22, "Event log error" },
                                                { 23, "Gas log error" },
                                                { 24, "Diagnostic log error" },
                                                { 25, "Calibration overdue (overdue locked)" },
                                                { 26, "Auto-zero/zero error on gas channel 1"},
                                                { 27, "Auto-zero/zero error on gas channel 2"},
                                                { 28, "Auto-zero/zero error on gas channel 3"},
                                                { 29, "Auto-zero/zero error on gas channel 4"},
                                                { 30,  "Auto-zero/zero error on gas channel 5"},
                                                { 31,  "Auto-zero/zero error on gas channel 6"},
                                                { 32,  "Auto-zero/zero error on gas channel 7"},
                                                { 33, "Auto-zero/zero error on gas channel 8"},
                                                { 34, "Calibration error on gas channel 1"},
                                                { 35, "Calibration error on gas channel 2"},
                                                { 36, "Calibration error on gas channel 3"},
                                                { 37,  "Calibration error on gas channel 4"},
                                                { 38,  "Calibration error on gas channel 5"},
                                                { 39,  "Calibration error on gas channel 6"},
                                                { 40,  "Calibration error on gas channel 7"},
                                                { 41, "Calibration error on gas channel 8"},
                                                { 42, "Auto-zero aborted (not clean air) on gas channel 1"},
                                                { 43, "Auto-zero aborted (not clean air) on gas channel 2"},
                                                { 44, "Auto-zero aborted (not clean air) on gas channel 3"},
                                                { 45, "Auto-zero aborted (not clean air) on gas channel 4"},
                                                { 46,  "Auto-zero aborted (not clean air) on gas channel 5"},
                                                { 47,  "Auto-zero aborted (not clean air) on gas channel 6"},
                                                { 48,  "Auto-zero aborted (not clean air) on gas channel 7"},
                                                { 49, "Auto-zero aborted (not clean air) on gas channel 8"},
                                                { 50, "Channel 1 Hardware - signal reached ADC limits"},
                                                { 51, "Channel 2 Hardware - signal reached ADC limits"},
                                                { 52, "Channel 3 Hardware - signal reached ADC limits"},
                                                { 53, "Channel 4 Hardware - signal reached ADC limits"},
                                                { 54,  "Channel 5 Hardware - signal reached ADC limits"},
                                                { 55,  "Channel 6 Hardware - signal reached ADC limits"},
                                                { 56,  "Channel 7 Hardware - signal reached ADC limits"},
                                                { 57, "Channel 8 Hardware - signal reached ADC limits"},
                                                { 58, "Channel 1 under range fault"},
                                                { 59, "Channel 2 under range fault"},
                                                { 60, "Channel 3 under range fault"},
                                                { 61, "Channel 4 under range fault"},
                                                { 62,  "Channel 5 under range fault"},
                                                { 63,  "Channel 6 under range fault"},
                                                { 64,  "Channel 7 under range fault"},
                                                { 65, "Channel 8 under range fault"},
                                                { 66, "Bump overdue"},
                                                { 67, "Calibration overdue"},
                                                { 68, "Calibration due"},
                                                { 69, "Pump blocked"},
                                                { 70, "Sensors covered by flow plate"},
                                                { 71,  "Low battery"},
                                                { 72,  "PEC aborted by removing flow plate"},
                                                { 73,  "Charger in and instrument on for too long"},
                                                { 74, "IR sensor has not been temperature learned"},
                                                { -2,  "" },   // Response for event description
                }
                },
                { 10, new Dictionary<int, string>
                {
                                                { -1, "Fault Cleared"},   // Response for event name
                                                { 0, "Auto switch off due to low battery" },
                                                { 1, "Last switch off due to assert" },
                                                { 2, "ROM checksum error" },
                                                { 3, "RAM write/readback failure" },
                                                { 4, "I2C fuel gauge" },
                                                { 5, "I2C display error" },
                                                { 6, "I2C temperature sensor" },
                                                { 7, "I2C IR processor" },
                                                { 8, "SPI or readback verification fail" },
                                                { 9, "Battery voltage low" },
                                                { 10, "PID sensor readings low" },
                                                { 11, "Pump not connected-Open circuited" },
                                                { 12, "Configuration read failed - defaulted" },
                                                { 13, "Configuration write error" },
                                                { 14, "Error in reading configuration area A - Primary" },
                                                { 15, "Error in reading configuration area B - Secondary" },
                                                { 16, "Write to configuration area A fail" },
                                                { 17, "Write to configuration area B fail" },
                                                { 18, "Configuration area A/B count mismatch" },
                                                { 19, "No gas channels configured" },
                                                { 20, "Gas name for PEL PID and IR incorrect" },
                                                { 21,"Time and date lost" },
                                                { 22, "Event log error" },
                                                { 23, "Gas log error" },
                                                { 24, "Diagnostic log error" },
                                                { 25, "Calibration overdue (overdue locked)" },
                                                { 26, "Auto-zero/zero error on gas channel 1"},
                                                { 27, "Auto-zero/zero error on gas channel 2"},
                                                { 28, "Auto-zero/zero error on gas channel 3"},
                                                { 29, "Auto-zero/zero error on gas channel 4"},
                                                { 30,  "Auto-zero/zero error on gas channel 5"},
                                                { 31,  "Auto-zero/zero error on gas channel 6"},
                                                { 32,  "Auto-zero/zero error on gas channel 7"},
                                                { 33, "Auto-zero/zero error on gas channel 8"},
                                                { 34, "Calibration error on gas channel 1"},
                                                { 35, "Calibration error on gas channel 2"},
                                                { 36, "Calibration error on gas channel 3"},
                                                { 37,  "Calibration error on gas channel 4"},
                                                { 38,  "Calibration error on gas channel 5"},
                                                { 39,  "Calibration error on gas channel 6"},
                                                { 40,  "Calibration error on gas channel 7"},
                                                { 41, "Calibration error on gas channel 8"},
                                                { 42, "Auto-zero aborted (not clean air) on gas channel 1"},
                                                { 43, "Auto-zero aborted (not clean air) on gas channel 2"},
                                                { 44, "Auto-zero aborted (not clean air) on gas channel 3"},
                                                { 45, "Auto-zero aborted (not clean air) on gas channel 4"},
                                                { 46,  "Auto-zero aborted (not clean air) on gas channel 5"},
                                                { 47,  "Auto-zero aborted (not clean air) on gas channel 6"},
                                                { 48,  "Auto-zero aborted (not clean air) on gas channel 7"},
                                                { 49, "Auto-zero aborted (not clean air) on gas channel 8"},
                                                { 50, "Channel 1 Hardware - signal reached ADC limits"},
                                                { 51, "Channel 2 Hardware - signal reached ADC limits"},
                                                { 52, "Channel 3 Hardware - signal reached ADC limits"},
                                                { 53, "Channel 4 Hardware - signal reached ADC limits"},
                                                { 54,  "Channel 5 Hardware - signal reached ADC limits"},
                                                { 55,  "Channel 6 Hardware - signal reached ADC limits"},
                                                { 56,  "Channel 7 Hardware - signal reached ADC limits"},
                                                { 57, "Channel 8 Hardware - signal reached ADC limits"},
                                                { 58, "Channel 1 under range fault"},
                                                { 59, "Channel 2 under range fault"},
                                                { 60, "Channel 3 under range fault"},
                                                { 61, "Channel 4 under range fault"},
                                                { 62,  "Channel 5 under range fault"},
                                                { 63,  "Channel 6 under range fault"},
                                                { 64,  "Channel 7 under range fault"},
                                                { 65, "Channel 8 under range fault"},
                                                { 66, "Bump overdue"},
                                                { 67, "Calibration overdue"},
                                                { 68, "Calibration due"},
                                                { 69, "Pump blocked"},
                                                { 70, "Sensors covered by flow plate"},
                                                { 71,  "Low battery"},
                                                { 72,  "PEC aborted by removing flow plate"},
                                                { 73,  "Charger in and instrument on for too long"},
                                                { 74, "IR sensor has not been temperature learned"},
                                                { -2,  "" },   // Response for event description
                }
                },
                { 11, new Dictionary<int, string>
                {
                                                { -1, "Calibration Success"},   // Response for event name
                                                { -2,  "" },   // Response for event description
                }
                },
                { 12, new Dictionary<int, string>
                {
                                                { -1, "Calibration Fail"},   // Response for event name
                                                { -2,  "" },   // Response for event description
                }
                },
                { 13, new Dictionary<int, string>
                {
                                                { -1, "Zero Success"},   // Response for event name
                                                { -2,  "" },   // Response for event description
                }
                },
                { 14, new Dictionary<int, string>
                {
                                                { -1, "Zero Fail"},   // Response for event name
                                                { -2,  "" },   // Response for event description
                }
                },
                { 15, new Dictionary<int, string>
                {
                                                { -1, "Instantaneous Alarm 1 activated"},   // Response for event name
                                                { -2,  "" },   // Response for event description
                }
                },
                { 16, new Dictionary<int, string>
                {
                                                { -1, "Instantaneous Alarm 1 cleared"},   // Response for event name
                                                { 0, "ppm" },
                                                { 1, "%vol" },
                                                { 2, "%lel" },
                                                { -2,  "Peak gas seen in alarm: {0} {1}" },
                }   
                },
                { 17, new Dictionary<int, string>
                {
                                                { -1, "Instantaneous Alarm 2 activated"},   // Response for event name
                                                { -2,  "" },   // Response for event description
                }
                },
                { 18, new Dictionary<int, string>
                {
                                                { -1, "Instantaneous Alarm 2 cleared"},   // Response for event name
                                                { 0, "ppm" },
                                                { 1, "%vol" },
                                                { 2, "%lel" },
                                                { -2, "Peak gas seen in alarm: {0} {1}" },   // Response for event description
                }
                },
                { 19, new Dictionary<int, string>
                {
                                                { -1, "STWA Alarm activated"},   // Response for event name
                                                { -2,  "" },   // Response for event description
                }
                },
                { 20, new Dictionary<int, string>
                {
                                                { -1, "STWA Alarm cleared"},   // Response for event name
                                                { -2,  "" },   // Response for event description
                }
                },
                { 21, new Dictionary<int, string>
                {
                                                { -1, "LTWA Alarm activated"},   // Response for event name
                                                { -2,  "" },   // Response for event description
                }
                },
                { 22, new Dictionary<int, string>
                {
                                                { -1, "Pellistor Event"},   // Response for event name
                                                { 0, "Pellistor turned off" },
                                                { 1, "Pellistor turned on" },
                                                { 2, "Pellistor saver disabled" },
                                                { 3, "Pellistor saver enabled" },
                                                { -2,  "" },   // Response for event description
                }
                },
                { 23, new Dictionary<int, string>
                {
                                                { -1, "Instrument Time changed"},   // Response for event name
                                                { -2,  "" },   // Response for event description
                }
                },
                { 24, new Dictionary<int, string>
                {
                                                { -1, "Auto Zero Action"},   // Response for event name
                                                { 0, "No auto-zero performed" },
                                                { 1, "Auto-zero performed by confirmation" },
                                                { 2, "Auto-zero always" },
                                                { -2,  "" },   // Response for event description
                }
                },
                { 25, new Dictionary<int, string>
                {
                                                { -1, "Alarm Acknowledge"},   // Response for event name
                                                { -2,  "" },   // Response for event description
                }
                },
                { 26, new Dictionary<int, string>
                {
                                                { -1, "Menu Zero performed"},   // Response for event name
                                                { -2,  "" },   // Response for event description
                }
                },
                { 27, new Dictionary<int, string>
                {
                                                { -1, "Bump Test"},   // Response for event name
                                                { 1, "Start speedy bump test" },
                                                { 2, "Start smart bump test" },
                                                { 3, "Bump test complete and passed" },
                                                { 4, "Bump test complete and failed" },
                                                { -2,  "" },   // Response for event description
                }
                },
                { 28, new Dictionary<int, string>
                {
                                                { -1, "Bump Calibration"},   // Response for event name
                                                { 1, "Bump Calibration started" },
                                                { 2, "Bump Calibration complete; successful" },
                                                { 3, "Bump Calibration complete; failed" },
                                                { -2,  "" },   // Response for event description
                }
                },
                { 29, new Dictionary<int, string>
                {
                                                { -1, "Configuration has been changed"},   // Response for event name
                                                { -2, "New CRC: {0} Old CRC: {1}"},   // Response for event description
                }
                },
                { 30, new Dictionary<int, string>
                {
                                                { -1, "Peak-entry-check start"},   // Response for event name
                                                { -2,  "" },   // Response for event description
                }
                },
                { 31, new Dictionary<int, string>
                {
                                                { -1, "Peak-entry-check peak"},   // Response for event name
                                                { -2, "Peak gas seen in PEC mode: {0}" },   // Response for event description
                }
                },
                { 32, new Dictionary<int, string>
                {
                                                { -1, "Charger- Unused"},   // Response for event name
                                                { -2,  "" },   // Response for event description
                }
                },
                { 33, new Dictionary<int, string>
                {
                                                { -1, "Pump Test"},   // Response for event name
                                                { 0, "Passed" },
                                                { 1, "Failed" },
                                                { -2,  "" },   // Response for event description
                }
                },
                { 34, new Dictionary<int, string>
                {
                                                { -1, "Username"},   // Response for event name
                                                { -2,  "User name : {0}" },   // Response for event description
                }
                },
                { 35, new Dictionary<int, string>
                {
                                                { -1, "Peaks cleared"},   // Response for event name
                                                { -2,  "" },   // Response for event description
                }
                },
                { 36, new Dictionary<int, string>
                {
                                                { -1, "TWAs cleared"},   // Response for event name
                                                { -2,  "" },   // Response for event description
                }
                },
                { 37, new Dictionary<int, string>
                {
                                                { -1, "Resume shift"},   // Response for event name
                                                { 0, "Resume shift accepted" },
                                                { 1, "Resume shift cleared" },
                                                { -2,  "" },   // Response for event description
                }
                },
                { 38, new Dictionary<int, string>
                {
                                                { -1, "Pellistor select"},   // Response for event name
                                                { -2,  "" },   // Response for event description
                }
                },
                { 254, new Dictionary<int, string>
                {
                                                { -1, "Log Busy"},   // Response for event name
                                                { -2,  "" },   // Response for event description
                }
                },
                { 255, new Dictionary<int, string>
                {
                                                { -1, "End of Log" },   // Response for event name
                                                { -2,  "" },   // Response for event description
                }
                }
            };
        }
        
    }
}
