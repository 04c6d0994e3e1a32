/*
 * UploadMetadata and AppVersionDetails are plain property bags with no behavior, each mixing
 * string fields with integer fields.
 */
namespace AlveRio.V2
{
    public class UploadMetadata
    {
        /// <summary>
        /// ver and uType are strings while the four Log counters are ints defaulting to 0.
        /// </summary>
        public string ver { get; set; }
        public string uType { get; set; }
        public int rELog { get; set; }
        public int dELog { get; set; }
        public int rGLog { get; set; }
        public int dGLog { get; set; }
    }


    public class AppVersionDetails
    {
        public int maj { get; set; }
        public int min { get; set; }
        public int bld { get; set; }
        public string typ { get; set; }
    }
}
