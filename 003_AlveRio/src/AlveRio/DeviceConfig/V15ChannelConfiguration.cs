/*
 * Plain settings holder for one channel: its number, name, unit, UID, two alarm levels with their
 * type text, and a threshold, with no logic of its own.
 */
namespace AlveRio.DeviceConfig
{
    public class V15ChannelConfiguration
    {
        public int ChannelNumber { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
        public uint UID { get; set; }
        public float Alarm1Level { get; set; }
        public string Alarm1Type { get; set; }
        public float Alarm2Level { get; set; }
        public string Alarm2Type { get; set; }
        public float Threshold { get; set; }
    }
}
