/*
 * Wraps a single ConnectPCAppVersionInfo as a response shape with one property.
 */
namespace EvneLia.Helpers
{
    public class CheckAppVersionApiResponse
    {
        public ConnectPCAppVersionInfo ConnectPCAppVersionInfo { get; set; }
    }
}
