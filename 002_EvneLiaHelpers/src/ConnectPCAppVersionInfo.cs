/*
 * Plain data object for app version details: version, checksum, description, creation date string
 * and numeric id.
 */
namespace EvneLia.Helpers
{
    public class ConnectPCAppVersionInfo
    {
        public string Version { get; set; }
        public string Checksum { get; set; }
        public string Description { get; set; }
        public string CreatedDate { get; set; }
        public int Id { get; set; }
    }
}
