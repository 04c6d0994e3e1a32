// Stand-in for the cloud portal (V2 and V1.5 APIs), an ASP.NET Core minimal API over the in-memory
// PortalState. Start: dotnet run --project stubs/PortalServer -- --urls http://127.0.0.1:5080
// Tests start it in-process with PortalHost.StartAsync(), on a free loopback port.
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace PortalServer
{
    public class PortalHost : IAsyncDisposable
    {
        public WebApplication App { get; private set; }
        public PortalState State { get; private set; }
        /// <summary>Base address, e.g. http://127.0.0.1:5080</summary>
        public string Url { get; private set; }

        public static Task Main(string[] args) => Build(args, PortalState.Load()).RunAsync();

        /// <summary>The app with every route mapped over the given state.</summary>
        public static WebApplication Build(string[] args, PortalState state)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            var app = builder.Build();
            V2Routes.Map(app, state);
            V15Routes.Map(app, state);
            return app;
        }

        /// <summary>Starts the portal on a free loopback port, over the seed or the given state.</summary>
        public static async Task<PortalHost> StartAsync(PortalState state = null)
        {
            state ??= PortalState.Load();
            var app = Build(new[] { "--urls", "http://127.0.0.1:0" }, state);
            await app.StartAsync();
            var url = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            return new PortalHost { App = app, State = state, Url = url };
        }

        public async ValueTask DisposeAsync()
        {
            await App.StopAsync();
            await App.DisposeAsync();
        }
    }
}
