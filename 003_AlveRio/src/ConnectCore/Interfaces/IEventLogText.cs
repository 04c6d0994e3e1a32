namespace ConnectCore.Interfaces
{
    public interface IEventLogText
    {
        #region interface-to-UI
        /// <summary>
        /// Date and Time in dd/mm/yyyy hh:mm:ss:ms
        /// </summary>
        public string EventTime { get; set; }

        public string EventName { get; set; }
        public string EventDescription { get; set; }

        #endregion interface-to-UI
        #region UI-to-interface
        /// <summary>
        /// This explains the level or type of event
        /// For tetra3 and Gasman, this can be 0-4
        /// for T4 this can be 16-24 in T4
        /// </summary>
        public byte EventID { get; set; }

        /// <summary>
        /// Only for tetra3, stands for Source
        /// this is one byte, while other devices uses 
        /// 2 bytes...
        /// </summary>
        public byte EventByte { get; set; }

        /// <summary>
        /// any data associated with the event
        /// for T3 and GM this is 32b
        /// for T4 Eventdata is 48bit
        /// </summary>
        public long EventData { get; set; }
        #endregion UI-to-interface
    }
}
