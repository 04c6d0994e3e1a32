/*
 * Turns the raw 10-byte event records of an instrument's event log into structured entries and
 * then into readable text. GetBinaryEventLog unpacks one record into a timestamp, event id, event
 * byte and signed 32-bit data word held in an IEventLogBinary. GetTextEventLog copies those fields
 * into an IEventLogText, takes the event name from a lookup table and builds the description in
 * GetEventDescription. Every string comes from one nested table that the constructor builds, keyed
 * first by event id and then by event byte or by reserved negative keys. Each public step logs its
 * input on failure and rethrows the exception to the caller.
 */
using EvneLia.Helpers;
using AlveRio.Core;
using ConnectCore;
using ConnectCore.Interfaces;
using NLog;
using System;
using System.Collections.Generic;
using System.Threading;

namespace AlveRio.Devices
{
    /// <summary>
    /// Class to parse event logger from G-104 device
    /// </summary>
    public class EventLogProcessorGasman : IEventLogProcessor
    {
        /// <summary>
        /// NLog logger object
        /// </summary>
        readonly private Logger applicationLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Collection of event related strings
        /// </summary>
        private Dictionary<int, string> eventNames;

        /// <summary>
        /// Collection of shutdown event strings
        /// </summary>
        private Dictionary<int, string> shutdownReasons;

        /// <summary>
        /// Collection of events dictionary
        /// </summary>
        private Dictionary<int, Dictionary<int, string>> eventsDictionary;

        /// <summary>
        /// Module type of the gasman instrument like Gasman/GASALARM/ no module
        /// </summary>
        public GasmanModuleType iModule { get; set; }

        /// <summary>
        /// Constructor for this class
        /// </summary>
        /// <param name="module"> G-104 module type</param>
        public EventLogProcessorGasman(GasmanModuleType module = GasmanModuleType.NoModule)
        {
            // The whole setup is wrapped so that a failure is logged before it reaches the caller,
            // who then gets no object at all.
            try
            {
                // This sets the culture of the calling thread, not only of this object, so every
                // later culture-sensitive formatting on that thread uses it too, including the
                // string.Format calls in GetEventDescription.
                Thread.CurrentThread.CurrentCulture = Utilities.GetRequiredCultureInfo();

                // The module type is stored as given; the default is NoModule when the caller
                // passes nothing.
                iModule = module;
                // The lookup table must exist before GetTextEventLog runs, because that method
                // indexes it directly; building it here means any constructed instance can convert
                // records.
                PopulateEventDictionaries();
            }
            catch (Exception ex)
            {
                // The exception is logged here and then rethrown unchanged with a bare throw, so
                // the caller still sees the original type and stack trace.
                applicationLogger.Error(ex, "Failed to create Gasman Event log Processor object");
                throw;
            }
        }

        /// <summary>
        /// This method gets the binary event log object from gasman binary event log
        /// </summary>
        /// <param name="eventLogBytes"> Gasman Binary event log </param>
        /// <returns> Binary event log object </returns>
        public IEventLogBinary GetBinaryEventLog(byte[] eventLogBytes)
        {
            // The record needs at least 10 bytes (indices 0 to 9); a shorter array throws
            // IndexOutOfRangeException, which the catch logs together with the raw bytes and
            // rethrows.
            try
            {
                // A new object is filled on every call, so records decoded earlier are never
                // shared or overwritten.
                IEventLogBinary eventLogBinary = new EventLogBinary();

                // The first four bytes hold the timestamp with the most significant byte first.
                // Reversing them lets BitConverter, which reads in host order, build the value on
                // a little-endian host. For example, raw bytes 00 00 01 02 become the array 02 01
                // 00 00 and decode to 0x00000102 = 258.
                byte[] timeStampByte = new byte[] { eventLogBytes[3], eventLogBytes[2], eventLogBytes[1], eventLogBytes[0] };
                eventLogBinary.timeStamp = BitConverter.ToUInt32(timeStampByte, 0);
                // Byte 4 is the event id that selects the row of the lookup table, and byte 5 is
                // the event byte that selects the sub-message within that row.
                eventLogBinary.eventId = eventLogBytes[4];
                eventLogBinary.eventByte = eventLogBytes[5];
                // Bytes 6 to 9 hold the data word, also most significant byte first, and they are
                // reversed for the same reason as the timestamp.
                byte[] eventDataByte = new byte[] { eventLogBytes[9], eventLogBytes[8], eventLogBytes[7], eventLogBytes[6] };
                // The data word is read as a signed Int32. GetEventDescription later slices it
                // into bytes, 16-bit halves or unsigned values depending on the event type.
                eventLogBinary.eventData = BitConverter.ToInt32(eventDataByte, 0);

                return eventLogBinary;
            }
            catch (Exception ex)
            {
                // BitConverter.ToString renders the input as hyphen-separated hex, so the log
                // shows exactly which record failed to decode.
                applicationLogger.Error(ex, "Failed to get binary event log from raw bytes {value1}", BitConverter.ToString(eventLogBytes));
                throw;
            }
        }

        /// <summary>
        /// This method converts the binary event log to text event log
        /// </summary>
        /// <param name="eventLogBinary"> Object holding the binary event data </param>
        public IEventLogText GetTextEventLog(IEventLogBinary eventLogBinary)
        {
            try
            {
                // The id, byte and data word are copied straight across. Only the name,
                // description and time are derived.
                IEventLogText eventLogText = new EventLogText();
                eventLogText.EventID = eventLogBinary.eventId;
                eventLogText.EventByte = eventLogBinary.eventByte;
                eventLogText.EventData = eventLogBinary.eventData;
                // The name always comes from key -1 of the event's row, which every row defines.
                // An event id with no row, for example any id from 32 to 253, makes this indexer
                // throw KeyNotFoundException, which is logged and rethrown.
                eventLogText.EventName = eventsDictionary[eventLogBinary.eventId][-1];
                // The description is built from the same binary object, so it is based on the same
                // id, byte and data copied above.
                eventLogText.EventDescription = GetEventDescription(eventLogBinary);
                // The raw timestamp is converted by the shared Utilities helper. Its format and
                // epoch are set there, not here.
                eventLogText.EventTime = Utilities.ConvertTimeStampToDateTimeForPortal(eventLogBinary.timeStamp);
                return eventLogText;
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Failed to get text event log from binary event log {@value1}", eventLogBinary);
                throw;
            }
        }

        /// <summary>
        /// Gets/Sets the display units of the gas values
        /// </summary>
        public byte[] DisplayUnitsEnum { get; set; }

        /// <summary>
        /// This method generates the event description
        /// </summary>
        /// <returns> event description </returns>
        private string GetEventDescription(IEventLogBinary eventLogBinary)
        {
            try
            {
                // Both parts start empty so that events with no sub-message or value still join
                // into a string instead of failing.
                string eventDesc = "";
                string eventName = "";
                string time = "";
                string valueDescription = "";

                // These locals widen the record fields (the data word to long) so the later shifts
                // and casts work from one copy.
                int EventId = eventLogBinary.eventId;
                int EventByte = eventLogBinary.eventByte;
                long EventData = eventLogBinary.eventData;

                // The data word is split into its four bytes, least significant first.
                // pollDataByte[0] is bits 0 to 7 and pollDataByte[3] is bits 24 to 31, and the
                // float-string helper receives them in that order.
                byte pollByte0 = ((byte)eventLogBinary.eventData);
                byte pollByte1 = ((byte)(eventLogBinary.eventData >> 8));
                byte pollByte2 = ((byte)(eventLogBinary.eventData >> 16));
                byte pollByte3 = ((byte)(eventLogBinary.eventData >> 24));
                byte[] pollDataByte = new byte[] { pollByte0, pollByte1, pollByte2, pollByte3 };

                // The event id decides how the event byte and data word are read. Depending on the
                // id, the byte may be a sub-message key and the word may be a duration, a float, a
                // plain integer, a date or two 16-bit fields.
                switch (EventId)
                {
                    // These ids add nothing beyond their name, so both parts stay empty and the
                    // description comes out as a single space (the separator between two empty
                    // strings).
                    case 0:  // Startup
                    case 3:  // Event Log cleared
                    case 5:  // Data Log Cleared
                    case 6:  // Configuration Written
                    case 22: // RTC Failure
                    case 27: // Battery Re-initialised
                    case 28: // Configuration Change
                    case 30: // Unknown / Life Remaining
                    case 31: // Unknown
                        {

                            break;
                        }
                    // The event byte picks the shutdown cause (0 to 3), and the data word is shown
                    // as an elapsed duration.
                    case 1:  // Shutdown
                        {
                            // TryGetValue sets eventName to null when the byte has no entry, for
                            // example byte 7 here. string.Join treats a null element as empty, so
                            // the description then starts with the separator space.
                            eventsDictionary[EventId].TryGetValue(Convert.ToInt32(EventByte), out eventName);
                            // The cast to uint reinterprets the signed data word as unsigned
                            // before the helper formats it as a duration.
                            time = Utilities.ConvertTimeStampToTimeDuration((uint)EventData);
                            // Key -2 holds the value template with a {0} placeholder, which
                            // receives the formatted duration.
                            valueDescription = string.Format(eventsDictionary[EventId][-2], time);
                            break;
                        }
                    // These ids carry only a sub-message picked by the event byte, for example id
                    // 20 with byte 1 gives "Gas Test Passed". Their value part stays empty, so the
                    // description ends with the separator space.
                    case 2:  // Event Log Upload
                    case 11: // Pellistor
                    case 13: // Fault Set
                    case 19: // One Button Calibrate
                    case 20: // Gas Test
                    case 23: // Charger
                    case 24: // Temperature Low
                    case 25: // Temperature High
                        {
                            eventsDictionary[EventId].TryGetValue(Convert.ToInt32(EventByte), out eventName);
                            break;
                        }
                    // For these ids the data word is passed as four bytes to the float-string
                    // helper. For example, id 7 with byte 3 gives "Alarm level exceeded; In Alarm.
                    // Peak gas value: " followed by the helper's text.
                    case 4:  // TWA levels at shutdown
                    case 7:  // Alarm 1
                    case 8:  // Alarm 2
                    case 9:  // STWA Alarm
                    case 10: // LTWA Alarm
                    case 14: // Calibration Gain
                    case 15: // Calibration Result
                    case 16: // Zero Result
                    case 17: // Auto Zero
                        {
                            eventsDictionary[EventId].TryGetValue(Convert.ToInt32(EventByte), out eventName);
                            // The variable named time here holds the formatted measurement, not a
                            // time.
                            time = Utilities.ConvertEventDataToFloatStr(pollDataByte);
                            valueDescription = string.Format(eventsDictionary[EventId][-2], time);
                            break;
                        }
                    // The charge level is shown as the plain signed decimal of the data word, for
                    // example 5000 gives "Charge level: 5000 uA seconds".
                    case 26: // Battery Charge Level
                        {
                            eventsDictionary[EventId].TryGetValue(Convert.ToInt32(EventByte), out eventName);
                            time = EventData.ToString();
                            valueDescription = string.Format(eventsDictionary[EventId][-2], time);
                            break;
                        }
                    // No sub-message is looked up, so eventName stays empty and the description
                    // starts with a space, e.g. " New Time set on instrument: " followed by the
                    // converted date.
                    case 12: // Time Set
                        {
                            // The data word is treated as an unsigned timestamp and converted with
                            // the event-description date format, which is separate from the
                            // EventTime conversion.
                            time = Utilities.ConvertTimeStampToDateTimeForEventDescriptions((uint)EventData);
                            valueDescription = string.Format(eventsDictionary[EventId][-2], time);
                            break;
                        }
                    // The event byte is shown as a module number inside a header string, and the
                    // data word packs two 16-bit values.
                    case 18: // Software Assert
                        {
                            string header = "";
                            // Key -3 exists only in this row and holds the "Module {0}" header.
                            eventsDictionary[EventId].TryGetValue(-3, out header);

                            // For example, event byte 7 gives the name "Module 7".
                            eventName = string.Format(header, EventByte);
                            Int16 line = (Int16)(EventData >> 16);
                            Int16 reason = (Int16)(EventData);
                            // This row's -2 template has two placeholders, so this is the only
                            // branch that passes two arguments.
                            valueDescription = string.Format(eventsDictionary[EventId][-2], line, reason);
                            break;
                        }
                    // Event bytes 0 to 4 map to battery-level messages. The voltage is always
                    // appended from the data word through the float-string helper.
                    case 21: // Battery Log
                        {
                            // Bytes of 100 or more skip the lookup and keep the initial empty
                            // name. Bytes 5 to 99 miss in TryGetValue and give a null name, which
                            // string.Join also treats as empty.
                            if (EventByte < 100)
                            {
                                eventsDictionary[EventId].TryGetValue(Convert.ToInt32(EventByte), out eventName);
                            }
                            time = Utilities.ConvertEventDataToFloatStr(pollDataByte);
                            valueDescription = string.Format(eventsDictionary[EventId][-2], time);
                            break;
                        }
                    // Event byte 0 means calibration is overdue. Any other value is the number of
                    // days left and is written into the template stored under key 100.
                    case 29: // Calibration Due
                        {
                            if (EventByte == 0)
                            {
                                eventsDictionary[EventId].TryGetValue(Convert.ToInt32(EventByte), out eventName);
                            }
                            else
                            {
                                // Key 100 always exists in this row, so eventName is the "{0}"
                                // template before it is formatted just below.
                                eventsDictionary[EventId].TryGetValue(100, out eventName);
                                // For example, event byte 14 gives "Number of days to calibration
                                // overdue: 14". The value part is empty, so the final description
                                // ends with a trailing space.
                                eventName = string.Format(eventName, EventByte);
                            }

                            break;
                        }
                    // Ids without a case, including 254 (Log Busy) and 255 (End of Log), get a
                    // single-space description. Their name still comes from the table in
                    // GetTextEventLog.
                    default:
                        break;
                }

                // The name and value text are always joined with one space even when either is
                // empty, so callers can see a leading, trailing or lone space.
                eventDesc = string.Join(" ", eventName, valueDescription);
                return eventDesc;
            }
            catch (Exception ex)
            {
                // The binary object is logged with structure capture (the @ prefix), so its fields
                // appear in the log entry.
                applicationLogger.Error(ex, "Failed to get event description from binary event log {@value1}", eventLogBinary);
                throw;
            }
        }

        /// <summary>
        /// This method populates all the event strings
        /// </summary>
        private void PopulateEventDictionaries()
        {
            // Each outer key is an event id. In each inner table, -1 is the event name, -2 is the
            // value template, -3 is the header used only by id 18, 100 is the days template used
            // only by id 29, and the other non-negative keys are sub-messages picked by the event
            // byte. Which keys a row needs is set by the matching case in GetEventDescription. For
            // example, id 3 defines only -1 because its case reads nothing else.
            eventsDictionary = new Dictionary<int, Dictionary<int, string>>
            {
                {
                    0,
                    new Dictionary<int, string>
                    {
                        {-1,"Startup" },
                        {-2,"" }
                    }
                },
                {
                    1,
                    new Dictionary<int, string>
                    {
                        {-1,"Shutdown" },
                        {0,"Due to Button." },
                        {1,"Auto-shutdown initiated." },
                        {2,"Auto-shutdown switch off." },
                        {3,"Auto-shutdown initiated." },
                        {-2,"Total time instrument in operation: {0}" }
                    }
                },
                {
                    2,
                    new Dictionary<int, string>
                    {
                        {-1,"Event Log Upload" },
                        {0,"Event Log Upload Completed" },
                        {1,"Event Log Upload Aborted" },
                        {-2,"" }
                    }
                },
                {
                    3,
                    new Dictionary<int, string>
                    {
                        {-1,"Event Log cleared" }
                    }
                },
                {
                    4,
                    new Dictionary<int, string>
                    {
                        {-1,"TWA levels at shutdown" },
                        {0,"STWA level" },
                        {1,"LTWA level" },
                        {-2,"value: {0}" }
                    }
                },
                {
                    5,
                    new Dictionary<int, string>
                    {
                        {-1,"Data Log Cleared" },
                        {-2,"" }
                    }
                },
                {
                    6,
                    new Dictionary<int, string>
                    {
                        {-1,"Configuration Written" },
                        {-2,"" }
                    }
                },
                {
                    7,
                    new Dictionary<int, string>
                    {
                        {-1,"Alarm 1" },
                        {0,"Alarm Acknowledged / Cleared." },
                        {1,"Gas no longer above alarm level; Alarm latched on." },
                        {2,"Alarm muted; gas no longer above alarm level; Alarm latched on." },
                        {3,"Alarm level exceeded; In Alarm." },
                        {4,"In Alarm; Alarm muted." },
                        {255,"Shutdown in alarm." },
                        {-2,"Peak gas value: {0}" }
                    }
                },
                {
                    8,
                    new Dictionary<int, string>
                    {
                        {-1,"Alarm 2" },
                        {0,"Alarm Acknowledged / Cleared." },
                        {1,"Gas no longer above alarm level; Alarm latched on." },
                        {2,"Alarm muted; gas no longer above alarm level; Alarm latched on." },
                        {3,"Alarm level exceeded; In Alarm." },
                        {4,"In Alarm; Alarm muted." },
                        {255,"Shutdown in alarm." },
                        {-2,"Peak gas value: {0}" }
                    }
                },
                {
                    9,
                    new Dictionary<int, string>
                    {
                        {-1,"STWA Alarm" },
                        {0,"Alarm Acknowledged / Cleared." },
                        {1,"Gas no longer above alarm level; Alarm latched on." },
                        {2,"Alarm muted; gas no longer above alarm level; Alarm latched on." },
                        {3,"Alarm level exceeded; In Alarm." },
                        {4,"In Alarm; Alarm muted." },
                        {255,"Shutdown in alarm." },
                        {-2,"Peak gas value: {0}" }
                    }
                },
                {
                    10,
                    new Dictionary<int, string>
                    {
                        {-1,"LTWA Alarm" },
                        {0,"Alarm Acknowledged / Cleared." },
                        {1,"Gas no longer above alarm level; Alarm latched on." },
                        {2,"Alarm muted; gas no longer above alarm level; Alarm latched on." },
                        {3,"Alarm level exceeded; In Alarm." },
                        {4,"In Alarm; Alarm muted." },
                        {255,"Shutdown in alarm." },
                        {-2,"Peak gas value: {0}" }
                    }
                },
                {
                    11,
                    new Dictionary<int, string>
                    {
                        {-1,"Pellistor" },
                        {0,"Pellistor Off" },
                        {1,"Pellistor On" },
                        {2,"Pellistor Saver Disabled" },
                        {-2,"" }
                    }
                },
                {
                    12,
                    new Dictionary<int, string>
                    {
                        {-1,"Time Set" },
                        {-2,"New Time set on instrument: {0}" }
                    }
                },
                {
                    13,
                    new Dictionary<int, string>
                    {
                        {-1,"Fault Set" },
                        {0,"No imodule detected at instrument startup" },
                        {1,"iModule communications failure during operation" },
                        {2,"Sensor under/overrange. Sensor failure" },
                        {3,"Some other imodule error" },
                        {4,"Different imodule type detected from last switch on" },
                        {5,"Configuration CRC error" },
                        {6,"Dataflash control information error" },
                        {7,"Missing or unrecognised data flash" },
                        {8,"Instrument restarted by watchdog" },
                        {9,"iModule has unsupported (old) software version" },
                        {10,"Configuration readback verification error" },
                        {11,"Dataflash readback verification error during data logging" },
                        {12,"Dataflash readback verification error during event logging" },
                        {13,"Dataflash readback verification error during control information update" },
                        {14,"Main operation state data corrupt" },
                        {15,"Memory (ROM or RAM) fault" },
                        {16,"Instrument reset by microprocessors" },
                        {17,"Data flash write error during system enable" },
                        {18,"System fault" },
                        {19,"RAM copy of configuration data does not match NVM data" },
                        {20,"Error performing front panel or auto zero" },
                        {21,"Optics Obscured- Sensor fault (Gasman CO2 IR only)" },
                        {22,"Unknown fault code" },
                        {-2,"" }
                    }
                },
                {
                    14,
                    new Dictionary<int, string>
                    {
                        {-1,"Calibration Gain" },
                        {0,"Calibration gain before Calibration" },
                        {1,"Calibration gain after Calibration" },
                        {-2,"Value: {0}" }
                    }
                },
                {
                    15,
                    new Dictionary<int, string>
                    {
                        {-1,"Calibration Result" },
                        {0,"Ok" },
                        {1,"Fail" },
                        {2,"Gain warning" },
                        {3,"Gain error" },
                        {4,"Sensor warming" },
                        {5,"Gain too low" },
                        {6,"Gain too high" },
                        {-2,"Calibration level: {0}" }
                    }
                },
                {
                    16,
                    new Dictionary<int, string>
                    {
                        {-1,"Zero Result" },
                        {0,"Ok" },
                        {1,"Fail" },
                        {2,"Gain warning" },
                        {3,"Gain error" },
                        {4,"Sensor warming" },
                        {5,"Gain too low" },
                        {6,"Gain too high" },
                        {-2,"Ambient gas level: {0}" }
                    }
                },
                {
                    17,
                    new Dictionary<int, string>
                    {
                        {-1,"Auto Zero" },
                        {0,"Always" },
                        {1,"Confirmed AutoZero" },
                        {2,"AutoZero not confirmed" },
                        {3,"AutoZero from menu" },
                        {4,"AutoZero aborted" },
                        {5,"AutoZero failed" },
                        {-2,"" }
                    }
                },
                {
                    18,
                    new Dictionary<int, string>
                    {
                        {-1,"Software Assert" },
                        {-3,"Module {0}" },
                        {-2,"Line {0} Reason: {1}" }
                    }
                },
                {
                    19,
                    new Dictionary<int, string>
                    {
                        {-1,"One Button Calibrate" },
                        {0,"Initiated" },
                        {1,"Passed" },
                        {2,"Failed" },
                        {3,"Failed; already busy with zero or calibration" },
                        {-2,"" }
                    }
                },
                {
                    20,
                    new Dictionary<int, string>
                    {
                        {-1,"Gas Test" },
                        {0,"Gas Test Initiated" },
                        {1,"Gas Test Passed" },
                        {2,"Gas Test Failed" },
                        {-2,"" }
                    }
                },
                {
                    21,
                    new Dictionary<int, string>
                    {
                        {-1,"Battery Log" },
                        {0,"Battery Level Low; Instrument entering auto-shutdown." },
                        {1,"Battery Level Low; Displayed Level: 1." },
                        {2,"Battery Level OK; Displayed Level: 2." },
                        {3,"Battery Level OK; Displayed Level: 3." },
                        {4,"Battery Level Good; Displayed Level: 4." },
                        {-2,"Battery voltage: {0} " }
                    }
                },
                {
                    22,
                    new Dictionary<int, string>
                    {
                        {-1,"RTC Failure" },
                        {-2,"" }
                    }
                },
                {
                    23,
                    new Dictionary<int, string>
                    {
                        {-1,"Charger" },
                        {0,"Off Charge" },
                        {1,"On Charge" },
                        {-2,"" }
                    }
                },
                {
                    24,
                    new Dictionary<int, string>
                    {
                        {-1,"Temperature Low" },
                        {0,"Exit error condition" },
                        {1,"Enter error condition" },
                        {-2,"" }
                    }
                },
                {
                    25,
                    new Dictionary<int, string>
                    {
                        {-1,"Temperature High" },
                        {0,"Exit error condition" },
                        {1,"Enter error condition" },
                        {-2,"" }
                    }
                },
                {
                    26,
                    new Dictionary<int, string>
                    {
                        {-1,"Battery Charge Level (Non-Rechargeable only)" },
                        {0,"Startup charge" },
                        {1,"Shutdown charge" },
                        {-2,"Charge level: {0} uA seconds" }
                    }
                },
                {
                    27,
                    new Dictionary<int, string>
                    {
                        {-1,"Battery Re-initialised (Non-Rechargeable only)" },
                        {-2,"Charge level: {0} uA seconds" }
                    }
                },
                {
                    28,
                    new Dictionary<int, string>
                    {
                        {-1,"Configuration Change" },
                        {-2,"Configuration Changed" }
                    }
                },
                {
                    29,
                    new Dictionary<int, string>
                    {
                        {-1,"Calibration Due" },
                        {0,"Calibration Overdue" },
                        {100,"Number of days to calibration overdue: {0}" },
                        {-2,"" }
                    }
                },
                {
                    30,
                    new Dictionary<int, string>
                    {
                        {-1,"Unknown(Gasman) Life Remaining(GASALARM)" },
                        {-2,"" }
                    }
                },
                {
                    31,
                    new Dictionary<int, string>
                    {
                        {-1,"Unknown(GASALARM)" },
                        {-2,"" }
                    }
                },
                {
                    254,
                    new Dictionary<int, string>
                    {
                        {-1,"Log Busy" },
                        {-2,"" }
                    }
                },
                {
                    255,
                    new Dictionary<int, string>
                    {
                        {-1,"End of Log" },
                        {-2,"" }
                    }
                }

            };
        }
    }
}
