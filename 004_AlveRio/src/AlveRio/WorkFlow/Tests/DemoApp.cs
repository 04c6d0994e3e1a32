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

        /// <summary>
        /// Scans the demo device file named by the handle, as the scanner does, and lets the
        /// device manager create the device.
        /// </summary>
        public static IPortableDevice Connect(UnityContainerExtension container, DeviceManager deviceManager, string handle)
        {
            var communicator = container.Resolve<IPortableCommunicator>();
            communicator.DeviceHandle = handle;
            var candidate = new PortableDeviceCandidate();
            NUnit.Framework.Assert.That(candidate.ScanPortForDevice(communicator));
            return deviceManager.CreateSingleDevice(candidate).Result;
        }
    }
}
