/*
 * Turns raw instrument event log records into structured entries and then into readable text.
 * GetBinaryEventLog splits the first ten bytes of a record into a big-endian timestamp, an event
 * id, an event byte and a big-endian signed data word. GetTextEventLog takes that result and adds
 * a name, a description and a portal time. Every name and template comes from eventsDictionary,
 * which the constructor fills by calling PopulateEventDictionaries, so both text methods rely on
 * construction having succeeded. In each inner table, key -1 holds the event name, key -2 holds a
 * string.Format template for the value, and non-negative keys hold sub-code or flag texts.
 */
using EvneLia.Helpers;
using ConnectCore;
using ConnectCore.Interfaces;
using AlveRio.Core;
using System;
using System.Collections.Generic;
using System.Threading;
using NLog;

namespace AlveRio.Devices
{
    /// <summary>
    /// Each instance builds its own lookup tables once, in the constructor. After that, the tables
    /// are only read.
    /// </summary>
    public class EventLogProcessorTetra3 : IEventLogProcessor
    {
        private Dictionary<int, string> eventNames;
        private Dictionary<int, string> shutdownReasons;
        /// <summary>
        /// The outer key is the event id from byte 4 of a record, and it covers 0 to 51 plus 254
        /// and 255. Inner key -1 is the name and -2 the value template. Other keys are texts picked
        /// by the event byte or the data word, depending on the id. Id 21 has only a -1 entry.
        /// </summary>
        private Dictionary<int, Dictionary<int, string>> eventsDictionary;
        public Tetra3ModuleType iModule { get; set; }
        public Tetra3SubModuleType iSubModule { get; set; }


        // Create a logger for use in this class
        private readonly Logger applicationLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Constructs a <see cref="EventLogProcessorTetra3"/> with default settings.
        /// </summary>
        public EventLogProcessorTetra3(Tetra3ModuleType module = Tetra3ModuleType.NoModule)
        {
            try
            {
                // This sets the culture of the calling thread, not of the object. Later formatting
                // on that thread, such as the float text in cases 28 and 29 of
                // GetEventDescription, uses this culture.
                Thread.CurrentThread.CurrentCulture = Utilities.GetRequiredCultureInfo();
                iModule = module;
                // This must finish before any conversion, because GetTextEventLog and
                // GetEventDescription index eventsDictionary directly and would throw on a null
                // table.
                PopulateEventDictionaries();
            }
            catch (Exception ex)
            {
                // The failure is logged and then rethrown with a bare throw, so the original stack
                // trace is kept and no partly built processor reaches the caller.
                applicationLogger.Error(ex, "Failed to create T3 Event log Processor object");
                throw;
            }
        }

        /// <summary>
        /// Gets the binary of the event log in an object.
        /// </summary>
        public IEventLogBinary GetBinaryEventLog(byte[] eventLogBytes)
        {
            // A record must hold at least ten bytes, because indices 0 to 9 are read. Any bytes
            // after the tenth are ignored.
            try
            {
                // A new EventLogBinary is created for every call, so results never share state
                // with earlier records.
                IEventLogBinary eventLogBinary = new EventLogBinary();

                // Bytes 0 to 3 are a big-endian timestamp. They are copied in reverse so that
                // BitConverter, which reads the low byte first on little-endian hosts, gets the
                // right value. For example, record bytes 00 00 01 02 become the array {02, 01, 00,
                // 00}, which reads as 258.
                byte[] timestamp = new byte[] { eventLogBytes[3], eventLogBytes[2], eventLogBytes[1], eventLogBytes[0] };
                // The timestamp is read unsigned, so a leading byte of 0x80 or more still gives a
                // positive value and not a negative one.
                eventLogBinary.timeStamp = BitConverter.ToUInt32(timestamp, 0);
                // The event id and event byte are single bytes, so ids range from 0 to 255. That
                // range covers outer keys 254 and 255.
                eventLogBinary.eventId = eventLogBytes[4];
                eventLogBinary.eventByte = eventLogBytes[5];
                // Bytes 6 to 9 form the data word, reversed for the same reason as the timestamp.
                // It is read as signed, so FF FF FF FE gives -2 and 00 00 00 05 gives 5.
                byte[] eventdata = new byte[] { eventLogBytes[9], eventLogBytes[8], eventLogBytes[7], eventLogBytes[6] };
                eventLogBinary.eventData = BitConverter.ToInt32(eventdata, 0);

                return eventLogBinary;
            }
            catch (Exception exception)
            {
                // A record shorter than ten bytes throws IndexOutOfRangeException above. The whole
                // input is logged as hyphen-separated hex (for example 00-00-01-02) before the
                // exception is rethrown.
                applicationLogger.Error(exception, "Failed to get binary event log from raw bytes {value1}", BitConverter.ToString(eventLogBytes));
                throw;
            }
        }


        /// <summary>
        /// Converts the binary log data to the appropriate text format.
        /// </summary>
        /// <param name="eventLogBinary">Binary log to convert.</param>
        /// <returns>IEventLogText.</returns>
        public IEventLogText GetTextEventLog(IEventLogBinary eventLogBinary)
        {
            try
            {
                // Each call fills a new EventLogText from the fields of the binary record and does
                // not change that record.
                IEventLogText eventLogText = new EventLogText();

                eventLogText.EventID = eventLogBinary.eventId;
                eventLogText.EventByte = eventLogBinary.eventByte;
                eventLogText.EventData = eventLogBinary.eventData;
                // Key -1 of the inner table is the display name. An id with no outer entry, such
                // as 52 or 100, throws KeyNotFoundException here, and the exception is logged and
                // rethrown below.
                eventLogText.EventName = eventsDictionary[eventLogBinary.eventId][-1];
                // GetEventDescription logs its own failures before rethrowing them, so a failure
                // there shows up twice in the log: once there and once here.
                eventLogText.EventDescription = GetEventDescription(eventLogBinary);
                // Only the unsigned timestamp from bytes 0 to 3 feeds the event time. The data
                // word is never used for it, even for id 22, whose data word holds a time.
                eventLogText.EventTime = Utilities.ConvertTimeStampToDateTimeForPortal(eventLogBinary.timeStamp);
                return eventLogText;
            }
            catch (Exception exception)
            {
                // The {@value1} form asks NLog to capture the record's fields as structured data,
                // so the id, byte and data appear in the log entry.
                applicationLogger.Error(exception, "Failed to get text event log from binary event log {@value1}", eventLogBinary);
                throw;
            }
        }

        public byte[] DisplayUnitsEnum
        {

            get;
            set;

        }

        /// <summary>
        /// Gets Event Description.
        /// </summary>
        /// <param name="eventLogBinary">Binary log to describe.</param>
        /// <returns>Event description.</returns>
        private string GetEventDescription(IEventLogBinary eventLogBinary)
        {
            // Picks how to render eventByte and eventData by event id, then joins a detail prefix
            // and a value text with one space. Ids that have no case below, such as 26, 33 or 254,
            // leave both parts empty and return a single space. Any id whose case reads key -2
            // must have that key in its inner table, or the lookup throws.
            try
            {
                // detailText is a prefix (channel text or sub-code text) and valueDescription is
                // the filled-in template from key -2. valueText is only the value inserted into that
                // template. Only detailText and valueDescription reach the result.
                string description = "";
                string detailText = "";
                string valueText = "";
                string valueDescription = "";
                int eventId = eventLogBinary.eventId;
                int eventByte = eventLogBinary.eventByte;
                // eventData is widened to long. The inner fault switch below compares against this
                // signed value, and case 38 shifts it.
                long eventData = eventLogBinary.eventData;
                // b1 to b4 take the data word low byte first, so eventBytes is in little-endian
                // order. For example, data 0x3F800000 gives {00, 00, 80, 3F}. This is the order
                // that the Utilities float helper and BitConverter.ToInt32 below receive.
                byte b1 = (byte)eventLogBinary.eventData;
                byte b2 = (byte)(eventLogBinary.eventData >> 8);
                byte b3 = (byte)(eventLogBinary.eventData >> 16);
                byte b4 = (byte)(eventLogBinary.eventData >> 24);
                byte[] eventBytes = new byte[] { b1, b2, b3, b4 };
                switch (eventId)
                {
                    case 0:
                    case 23:
                        // The event byte picks the sub-reason text. When TryGetValue misses,
                        // detailText becomes null, and string.Join below renders that as empty.
                        eventsDictionary[eventId].TryGetValue(eventByte, out detailText);
                        break;
                    case 1:
                        // The data word is cast to uint before the duration conversion, so a
                        // negative data value such as -1 is passed as 4294967295.
                        valueText = Utilities.ConvertTimeStampToTimeDuration((uint)eventData);
                        // The duration text fills {0} in the id 1 template. The result reads
                        // "Total time instrument in operation: " followed by the duration.
                        valueDescription = string.Format(eventsDictionary[eventId][-2], valueText);
                        break;
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case 12:
                    case 14:
                    case 16:
                    case 34:
                    case 35:
                    case 39:
                    case 40:
                    case 41:
                    case 42:
                    case 43:
                    case 44:
                    case 45:
                    case 46:
                        // Channels are stored zero-based in the event byte and shown one-based.
                        // Event byte 0 shows as "On channel: 1" and event byte 3 as "On channel:
                        // 4".
                        detailText = "On channel: " + (eventByte + 1).ToString();
                        // The four data bytes go to the Utilities float helper in low-byte-first
                        // order. The resulting text fills the id's -2 template, for example "Zero
                        // level: {0}" for id 6 or "Peak gas level: {0}" for id 12.
                        valueText = Utilities.ConvertEventDataToFloatStr(eventBytes);
                        valueDescription = string.Format(eventsDictionary[eventId][-2], valueText);
                        break;
                    case 8:
                    case 9:
                    case 10:
                        // Ids 8, 9 and 10 share the same sub-code texts, so the event byte selects
                        // one of keys 0 to 45. For example, event byte 22 gives "Pump blocked".
                        eventsDictionary[eventId].TryGetValue(eventByte, out detailText);
                        // Values outside 0 to 3 match no case and leave valueDescription empty.
                        switch (eventData)
                        {
                            case 0:
                                valueDescription = "Fault clear";
                                break;
                            case 1:
                                valueDescription = "Fault pending";
                                break;
                            case 2:
                                valueDescription = "Fault set";
                                break;
                            case 3:
                                valueDescription = "Fault latched";
                                break;
                        }
                        break;
                    case 11:
                    case 13:
                    case 15:
                    case 17:
                    case 18:
                    case 19:
                    case 20:
                    case 37:
                    case 51:
                        // These ids report only the channel. Their -2 templates, which are "" or "
                        // ", are never read, so changing those templates has no effect on the
                        // output.
                        detailText = "On channel: " + (eventByte + 1).ToString();
                        break;
                    case 22:
                        // As in case 1, the data word is cast to uint. The date and time text
                        // fills "Time set on the instrument: {0}".
                        valueText = Utilities.ConvertTimeStampToDateTimeForEventDescriptions((uint)eventData);
                        valueDescription = string.Format(eventsDictionary[eventId][-2], valueText);
                        break;
                    case 24:
                    case 49:
                        // Here the whole data word selects the text, not the event byte. For id
                        // 24, data 1 gives "Started" and data 0 gives "Ended". For id 49, data 0
                        // to 2 pick the MenuZero texts. Any other data value leaves detailText
                        // null.
                        eventsDictionary[eventId].TryGetValue((int)eventData, out detailText);
                        break;
                    case 25:
                        // The bits are tested in the order 4, 2, 1, so only the first set flag in
                        // that order is reported. A non-zero byte with none of these three bits
                        // set, such as 8, leaves detailText empty.
                        if (eventByte == 0)
                        {
                            detailText = "Successful";
                        }
                        else if ((eventByte & 4) == 4)
                        {
                            detailText = "Pump not running or not present";
                        }
                        else if ((eventByte & 2) == 2)
                        {
                            detailText = "Pump open circuit";
                        }
                        else if ((eventByte & 1) == 1)
                        {
                            detailText = "Pump current exceeds upper limit";
                        }
                        // The value part is filled whichever flag branch ran, so a failed pump
                        // calibration still reports its value after the failure text.
                        valueText = Utilities.ConvertEventDataToFloatStr(eventBytes);
                        valueDescription = string.Format(eventsDictionary[eventId][-2], valueText);
                        break;
                    case 28:
                        // The event byte picks the sub-code text. Id 28 has only keys -1 and -2,
                        // so detailText ends up null and only the value text remains.
                        eventsDictionary[eventId].TryGetValue(eventByte, out detailText);
                        // BitConverter.ToInt32 rebuilds the signed data word from eventBytes,
                        // which matches the original value on a little-endian host. The int is
                        // then converted to float before the division. For example, raw 1000 /
                        // 1365 = 0.7326, which rounds to 0.73, and raw 2730 gives 2.
                        float f1 = BitConverter.ToInt32(eventBytes, 0);
                        float num1 = f1 / 1365f;
                        float f2 = (float)Math.Round(num1, 2);
                        // The text uses the calling thread's culture, so the decimal separator may
                        // be a point or a comma. The constructor set that culture only if it ran
                        // on the same thread.
                        valueText = f2.ToString(Thread.CurrentThread.CurrentCulture);
                        valueDescription = string.Format(eventsDictionary[eventId][-2], valueText);
                        break;
                    case 29:
                        eventsDictionary[eventId].TryGetValue(eventByte, out detailText);
                        // Only sub-code 0 carries a scaled value. Any other sub-code, such as 1,
                        // gets just its label, and valueDescription stays empty.
                        if (eventByte == 0)
                        {
                            // This uses the same scaling as case 28. For example, raw 2048 / 1365
                            // = 1.5004, which rounds to 1.5 and fills "value: {0}" after the label
                            // "Battery voltage".
                            float f3 = BitConverter.ToInt32(eventBytes, 0);
                            float num2 = f3 / 1365f;
                            float f4 = (float)Math.Round(num2, 2);
                            valueText = f4.ToString(Thread.CurrentThread.CurrentCulture);
                            valueDescription = string.Format(eventsDictionary[eventId][-2], valueText);
                            break;
                        }
                        break;
                    case 38:
                        string data = "";
                        // Id 38 has no key 0, so data becomes null. string.Join treats a null
                        // separator as empty, so nothing throws.
                        eventsDictionary[eventId].TryGetValue(0, out data);
                        // With a single element the separator is never used, so detailText is just
                        // the event byte as decimal text whatever data holds.
                        detailText = string.Join(data, new object[]
                        {
                            eventByte
                        });
                        short lineNumber = (short)(eventData >> 16);
                        short errorCode = (short)eventData;
                        valueDescription = string.Format(eventsDictionary[eventId][-2], errorCode, lineNumber);
                        break;
                }
                // The two parts are always separated by exactly one space, even when one of them
                // is empty or null. For example, id 11 on channel 0 gives "On channel: 1 " with a
                // trailing space, and id 1 gives a leading space before the template text.
                description = string.Join(" ", new string[]
                {
                    detailText,
                    valueDescription
                });
                return description;
            }
            catch (Exception exception)
            {
                // The record is captured as structured data and the exception is rethrown, so
                // GetTextEventLog logs it again and passes it on.
                applicationLogger.Error(exception, "Failed to get event description from binary event log {@value1}", eventLogBinary);
                throw;
            }
        }

        /// <summary>
        /// Populates the Event Dictionaries for swift description
        /// </summary>
        private void PopulateEventDictionaries()
        {
            // Replaces eventsDictionary with a newly built table. The collection initializers call
            // Add, so a repeated key in any table throws ArgumentException; the constructor then
            // logs and rethrows it, and no processor is created. Ids 8, 9 and 10 hold identical
            // sub-code texts and differ only in their -1 names, so a change to one fault text must
            // be copied to the other two. Keys that GetEventDescription reads as -2 must stay
            // present for every id whose case formats a value.
            eventsDictionary = new Dictionary<int, Dictionary<int, string>>
            {
                {
                    0,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Event log startup"
                },
                {
                    1,
                    ""
                },
                {
                    2,
                    "Due to watchdog"
                },
                {
                    3,
                    "Due to assert"
                },
                {
                    -2,
                    ""
                }}
                },
                {
                    1,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Switch off initiated"
                },
                {
                    -2,
                    "Total time instrument in operation: {0}"
                }}
                },
                {
                    2,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Calibration successful"
                },
                {
                    -2,
                    "Calibration gas level: {0}"
                }}
                },
                {
                    3,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Calibration failure"
                },
                {
                    -2,
                    "Calibration gas level: {0}"
                }}
                },
                {
                    4,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Gas test successful"
                },
                {
                    -2,
                    "Test gas level: {0}"
                }}
                },
                {
                    5,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Gas test failure"
                },
                {
                    -2,
                    "Test gas level: {0}"
                }}
                },
                {
                    6,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Zero successful"
                },
                {
                    -2,
                    "Zero level: {0}"
                }}
                },
                {
                    7,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Zero failure"
                },
                {
                    -2,
                    "Zero level: {0}"
                }}
                },
                {
                    8,
                    new Dictionary<int, string> {
                        {-1,"Fault set"},
                        {0,"Invalid RTC id"},{1,"Lithium battery too low to operate"},{2,"Acknowledge battery too low to operate"},{3,"NVM write/erase fault"},{4,"Module 1 not responding"},
                        {5,"Module 2 not responding"},{6,"Module 3 not responding"},{7,"Module 4 not responding"},{8,"Configuration corrupt"},
                        {9,"Module(s) changed"},{10,"Event Log error"},{11,"RTC hardware or access failure"},{12,"No sensor modules"},{13,"Pump open circuit"},{14,"Module failed autozero"},
                        {15,"Module 1 reported error"},{16,"Module 2 reported error"},{17,"Module 3 reported error"},{18,"Module 4 reported error"},{19,"Invalid time and date"},
                        {20,"Calibration overdue"},{21,"Calibration test failed"},{22,"Pump blocked"},{23,"Module 1 over/under range"},{24,"Module 2 over/under range"},
                        {25,"Module 3 over/under range"},{26,"Module 4 over/under range"},{27,"Lithium battery low warning"},{28,"Acknowledge battery low warning"},{29,"Autozero aborted due to fault"},
                        {30,"Menuzero aborted due to fault"},{31,"Autozero abort due to channel outside 'window'"},{32,"Module 1 temp range exceeded"},{33,"Module 2 temp range exceeded"},
                        {34,"Module 3 temp range exceeded"},{35,"Module 4 temp range exceeded"},{36,"Module 1 needs configuring for one-button calibrate"},{37,"Module 2 needs configuring for one-button calibrate"},
                        {38,"Module 3 needs configuring for one-button calibrate"},{39,"Module 4 needs configuring for one-button calibrate"},{40,"Module 1 is not included in bump test"},{41,"Module 2 is not included in bump test"},
                        {42,"Module 3 is not included in bump test"},{43,"Module 4 is not included in bump test"},{44,"Life expired"},{45,"Data Log error"},{-2, ""}}
                },
                {
                    9,new Dictionary<int, string> {
                        {-1,"Fault acknowledge"},
                        {0,"Invalid RTC id"},{1,"Lithium battery too low to operate"},{2,"Acknowledge battery too low to operate"},{3,"NVM write/erase fault"},{4,"Module 1 not responding"},
                        {5,"Module 2 not responding"},{6,"Module 3 not responding"},{7,"Module 4 not responding"},{8,"Configuration corrupt"},
                        {9,"Module(s) changed"},{10,"Event Log error"},{11,"RTC hardware or access failure"},{12,"No sensor modules"},{13,"Pump open circuit"},{14,"Module failed autozero"},
                        {15,"Module 1 reported error"},{16,"Module 2 reported error"},{17,"Module 3 reported error"},{18,"Module 4 reported error"},{19,"Invalid time and date"},
                        {20,"Calibration overdue"},{21,"Calibration test failed"},{22,"Pump blocked"},{23,"Module 1 over/under range"},{24,"Module 2 over/under range"},
                        {25,"Module 3 over/under range"},{26,"Module 4 over/under range"},{27,"Lithium battery low warning"},{28,"Acknowledge battery low warning"},{29,"Autozero aborted due to fault"},
                        {30,"Menuzero aborted due to fault"},{31,"Autozero abort due to channel outside 'window'"},{32,"Module 1 temp range exceeded"},{33,"Module 2 temp range exceeded"},
                        {34,"Module 3 temp range exceeded"},{35,"Module 4 temp range exceeded"},{36,"Module 1 needs configuring for one-button calibrate"},{37,"Module 2 needs configuring for one-button calibrate"},
                        {38,"Module 3 needs configuring for one-button calibrate"},{39,"Module 4 needs configuring for one-button calibrate"},{40,"Module 1 is not included in bump test"},{41,"Module 2 is not included in bump test"},
                        {42,"Module 3 is not included in bump test"},{43,"Module 4 is not included in bump test"},{44,"Life expired"},{45,"Data Log error"},{-2, ""} }
                },
                {
                    10,new Dictionary<int, string> {
                        {-1,"Fault clear"},
                        {0,"Invalid RTC id"},{1,"Lithium battery too low to operate"},{2,"Acknowledge battery too low to operate"},{3,"NVM write/erase fault"},{4,"Module 1 not responding"},
                        {5,"Module 2 not responding"},{6,"Module 3 not responding"},{7,"Module 4 not responding"},{8,"Configuration corrupt"},
                        {9,"Module(s) changed"},{10,"Event Log error"},{11,"RTC hardware or access failure"},{12,"No sensor modules"},{13,"Pump open circuit"},{14,"Module failed autozero"},
                        {15,"Module 1 reported error"},{16,"Module 2 reported error"},{17,"Module 3 reported error"},{18,"Module 4 reported error"},{19,"Invalid time and date"},
                        {20,"Calibration overdue"},{21,"Calibration test failed"},{22,"Pump blocked"},{23,"Module 1 over/under range"},{24,"Module 2 over/under range"},
                        {25,"Module 3 over/under range"},{26,"Module 4 over/under range"},{27,"Lithium battery low warning"},{28,"Acknowledge battery low warning"},{29,"Autozero aborted due to fault"},
                        {30,"Menuzero aborted due to fault"},{31,"Autozero abort due to channel outside 'window'"},{32,"Module 1 temp range exceeded"},{33,"Module 2 temp range exceeded"},
                        {34,"Module 3 temp range exceeded"},{35,"Module 4 temp range exceeded"},{36,"Module 1 needs configuring for one-button calibrate"},{37,"Module 2 needs configuring for one-button calibrate"},
                        {38,"Module 3 needs configuring for one-button calibrate"},{39,"Module 4 needs configuring for one-button calibrate"},{40,"Module 1 is not included in bump test"},{41,"Module 2 is not included in bump test"},
                        {42,"Module 3 is not included in bump test"},{43,"Module 4 is not included in bump test"},{44,"Life expired"},{45,"Data Log error"},{-2, ""} }
                },
                {
                    11,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Instantaneous alarm 1"
                },
                {
                    -2,
                    ""
                }}
                },
                {
                    12,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Instantaneous alarm 1 condition clear"
                },
                {
                    -2,
                    "Peak gas level: {0}"
                }}
                },
                {
                    13,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Instantaneous alarm 2"
                },
                {
                    -2,
                    " "
                }}
                },
                {
                    14,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Instantaneous alarm 2 condition clear"
                },
                {
                    -2,
                    "Peak gas level: {0}"
                }}
                },
                {
                    15,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Short term TWA alarm"
                },
                {
                    -2,
                    " "
                }}
                },
                {
                    16,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Short term TWA alarm condition clear"
                },
                {
                    -2,
                    "Peak STWA level: {0}"
                }}
                },
                {
                    17,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Long term TWA alarm"
                },
                {
                    -2,
                    " "
                }}
                },
                {
                    18,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Pellistor off"
                },
                {
                    -2,
                    " "
                }}
                },
                {
                    19,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Pellistor on"
                },
                {
                    -2,
                    " "
                }}
                },
                {
                    20,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Pellistor saver disabled"
                },
                {
                    -2,
                    " "
                }}
                },
                {
                    21,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Configuration error flags"
                }}
                },
                {
                    22,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Instrument time set"
                },
                {
                    -2,
                    "Time set on the instrument: {0}"
                }}
                },
                {
                    23,
                    new Dictionary<int, string> {
                        {-1, "Auto zero"},
                        {0,"Configured to always auto-zero; auto-zero performed."},
                        {1,"Configured to auto-zero with confirm prompt; auto-zero not confirmed and not performed."},
                        {2,"Configured to auto-zero with confirm prompt; auto-zero confirmed and performed."},
                        { 3,"Either configured to always auto-zero or confirm; zero aborted as either in fault or reed switch closed (in bump tester?)"},
                        { -2, ""} }
                },
                {
                    24,
                    new Dictionary<int, string> {
                        {-1, "Calibration test or one-button calibration"},
                        {0, "Ended"},
                        {1, "Started"},
                        { -2, ""} }
                },
                {
                    25,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Pump calibrated"
                },
                {
                    -2,
                    "Pump run current value: {0}"
                }}
                },
                {
                    26,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Alarm unlatch"
                },
                {
                    -2,
                    ""
                }}
                },
                {
                    27,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Instrument put on charge"
                },
                {
                    -2,
                    ""
                }}
                },
                {
                    28,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Instrument off charge"
                },
                {
                    -2,
                    ""
                }}
                },
                {
                    29,
                    new Dictionary<int, string> {
                        {-1,"Data monitor log"},{0,"Battery voltage"},{1,"Temperature"},{-2,"value: {0}"}}
                },
                {
                    30,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Configuration written"
                },
                {
                    -2,
                    ""
                }}
                },
                {
                    31,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Charger in whilst instrument on"
                },
                {
                    -2,
                    ""
                }}
                },
                {
                    32,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Charger out whilst instrument on"
                },
                {
                    -2,
                    ""
                }}
                },
                {
                    33,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Log cleared"
                },
                {
                    -2,
                    ""
                }}
                },
                {
                    34,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Zero gain warning"
                },
                {
                    -2,
                    "Zero level: {0}"
                }}
                },
                {
                    35,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Calibrate gain error"
                },
                {
                    -2,
                    "Calibration gas level: {0}"
                }}
                },
                {
                    36,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Log uploaded"
                },
                {
                    -2,
                    ""
                }}
                },
                {
                    37,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Autozero aborted"
                },
                {
                    -2,
                    " "
                }}
                },
                {
                    38,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Software failure assertion"
                },
                {
                    -2,
                    "Reason code: {0} Line {1}"
                }}
                },
                {
                    39,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Calibration failure Software gain too low"
                },
                {
                    -2,
                    "Calibration gas level: {0}"
                }}
                },
                {
                    40,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Calibration failure Software gain too high"
                },
                {
                    -2,
                    "Calibration gas level: {0}"
                }}
                },
                {
                    41,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Zero failure Software gain too low (O2 or set ambient gas level)"
                },
                {
                    -2,
                    "Zero level: {0}"
                }}
                },
                {
                    42,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Zero failure Software gain too high(O2 or set ambient gas level)"
                },
                {
                    -2,
                    "Zero level: {0}"
                }}
                },
                {
                    43,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Zero gain error(O2 or set ambient gas level)"
                },
                {
                    -2,
                    "Zero level: {0}"
                }}
                },
                {
                    44,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Calibration gain"
                },
                {
                    -2,
                    "Calibration gain (pre calibration): {0}"
                }}
                },
                {
                    45,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Calibration gain"
                },
                {
                    -2,
                    "Calibration gain (post calibration): {0}"
                }}
                },
                {
                    46,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Gas reading"
                },
                {
                    -2,
                    "Gas reading immediately prior to calibrate: {0}"
                }}
                },
                {
                    47,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Data log cleared"
                },
                {
                    -2,
                    ""
                }}
                },
                {
                    48,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Data log uploaded"
                },
                {
                    -2,
                    ""
                }}
                },
                {
                    49,
                    new Dictionary<int, string> {
                        {-1,"Menu Zero"},{0,"Confirmed MenuZero"},{1,"MenuZero not confirmed"},{2,"MenuZero aborted"},{-2,""}}
                },
                {
                    50,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Peaks Clear"
                },
                {
                    -2,
                    ""
                }}
                },
                {
                    51,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Optics obscured"
                },
                {
                    -2,
                    " "
                }}
                },
                {
                    254,
                    new Dictionary<int, string> {
                {
                    -1,
                    "Log Busy"
                },
                {
                    -2,
                    ""
                }}
                },
                {
                    255,
                    new Dictionary<int, string> {
                {
                    -1,
                    "End of Log"
                },
                {
                    -2,
                    ""
                }}
                }
            };
        }
    }
}
