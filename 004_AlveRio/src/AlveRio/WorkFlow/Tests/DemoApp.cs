using AlveRio.Communicators;
using AlveRio.Devices;
using ConnectCore.Interfaces;
using EvneLia.Helpers;
using Prism.Events;
using Prism.Unity;

namespace AlveRio.WorkFlow.Tests
{
    /// <summary>
    /// The container as App.RegisterTypes fills it in demo mode, with the event aggregator the
    /// application registers.
    /// </summary>
    public static class DemoApp
    {
        public static UnityContainerExtension Build()
        {
            var container = new UnityContainerExtension();
            container.RegisterSingleton<IEventAggregator, EventAggregator>();
            container.RegisterSingleton<IAppSettings, AppSettings>();
            container.RegisterSingleton<IAppSettingsHandler, AppSettingsHandler>();
            container.Register(typeof(PortableDeviceFactory));
            container.Register<IPortableCommunicator, CommunicatorVirtual>();
            return container;
        }
    }
}
