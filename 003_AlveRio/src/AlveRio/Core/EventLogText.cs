/*
 * A plain holder for one event log entry in readable form: its time, name and description text
 * next to its raw id, byte and data values.
 */
using ConnectCore.Interfaces;

namespace AlveRio.Core
{
    public class EventLogText : IEventLogText
    {
        public string EventTime { get; set; }
        public string EventName { get; set; }
        public string EventDescription { get; set; }
        public byte EventID { get; set; }
        public byte EventByte { get; set; }
        public long EventData { get; set; }

        public EventLogText()
        {

        }
    }
}
