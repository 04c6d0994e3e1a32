namespace ConnectCore.Interfaces
{
    public interface IEventLogProcessor
    {
        /// <summary>
        /// Takes the raw bytes of one event record and returns it as a binary event log.
        /// </summary>
        public IEventLogBinary GetBinaryEventLog(byte[] eventLogBytes);
        /// <summary>
        /// converts binary event log to 
        /// string log
        /// 
        /// </summary>
        /// <param name="eventLogBinary"></param>
        /// <returns></returns>
        public IEventLogText GetTextEventLog(IEventLogBinary eventLogBinary);
        /// <summary>
        /// Display unit codes used when turning event readings into text.
        /// </summary>
        public byte[] DisplayUnitsEnum { get; set; }
    }
}
