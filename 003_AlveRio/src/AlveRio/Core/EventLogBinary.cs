using ConnectCore.Interfaces;

namespace AlveRio.Core
{
    /// <summary>
    /// One binary event entry with raw id, byte and data fields.
    /// A plain data holder. The virtual communicator fills only timeStamp, eventId, eventByte and
    /// eventData.
    /// </summary>
    public class EventLogBinary : IEventLogBinary
    {
        public uint timeStamp { get; set; }
        public byte eventId { get; set; }
        public byte eventByte { get; set; }
        public long eventData { get; set; }
        public int DataWord1 {get; set; }
        public int DataWord2 {get ; set; }

        public EventLogBinary()
        {

        }
    }
}
