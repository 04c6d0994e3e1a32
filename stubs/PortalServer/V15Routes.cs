// Stand-in for the cloud portal: the V1.5 API routes, over the shared PortalState.
using Microsoft.AspNetCore.Builder;

namespace PortalServer
{
    public static class V15Routes
    {
        public static void Map(WebApplication app, PortalState state)
        {
        }
    }
}
