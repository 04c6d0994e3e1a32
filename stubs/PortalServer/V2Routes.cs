// Stand-in for the cloud portal: the V2 API routes, over the shared PortalState.
using Microsoft.AspNetCore.Builder;

namespace PortalServer
{
    public static class V2Routes
    {
        public static void Map(WebApplication app, PortalState state)
        {
        }
    }
}
