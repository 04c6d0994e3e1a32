using System.Collections.Generic;
using System.Linq;
using AlveRio.Interfaces;
using ConnectCore;
using ConnectCore.Interfaces;
using EvneLia.Helpers;
using GarviLix.WorkFlow;
using NUnit.Framework;
using Prism.Events;
using Prism.Ioc;
using Prism.Unity;
using AlveRio.Devices;

namespace AlveRio.WorkFlow.Tests
{
    /// <summary>
    /// Detects the shipped demo devices and runs each through its extraction life cycle, the way
    /// ShellViewModel does. The reads are slow (half a second each), so the life cycles run once.
    /// </summary>
    [TestFixture]
    public class DeviceLifeCycleTests
    {
        private UnityContainerExtension _container;
        private IEventAggregator _events;
        private IAppSettings _settings;
        private DeviceManager _deviceManager;
        private Dictionary<string, IPortableDevice> _devices;

        [OneTimeSetUp]
        public void DetectAndReadTheDemoDevices()
        {
            AppGlobals.EnableDataLogFeature = true;
            _container = DemoApp.Build();
            _events = _container.Resolve<IEventAggregator>();
            _settings = _container.Resolve<IAppSettingsHandler>().SettingsData;
            _settings.ReadDataLog = true;
            _deviceManager = new DeviceManager(_container, _events, _settings, _container.Resolve<PortableDeviceFactory>());
            var timer = new FakeTimer();
            var scanner = new PortableDeviceScanner(_events, _container.Resolve<IPortableCommunicator>(), _settings, timer, _deviceManager.COMPortsInProcess);
            bool found = false;
            _events.GetEvent<DevicesFoundEvent>().Subscribe(() => found = true);

            timer.ElapseTime();

            Assert.That(found);
            _devices = scanner.DeviceCandidates.Select(c => _deviceManager.CreateSingleDevice(c).Result).ToDictionary(d => d.SerialNumber);
            System.Threading.Tasks.Parallel.ForEach(_devices.Values, d => d.StartExtractionLifeCycle());
        }

        [Test]
        public void TheTetra3IsReadWithItsEventsConfigurationAndDataLogs()
        {
            var tetra3 = _devices["20240002"];

            Assert.That(tetra3, Is.InstanceOf<PortableTetra3>());
            Assert.That(tetra3.OverallDeviceOperationStatus, Is.EqualTo(DeviceOperationStatus.CompletedAlarmsFaultsPresent));
            Assert.That(tetra3.TextEventLog, Has.Count.EqualTo(5));
            Assert.That((tetra3.NumberOfAlarms, tetra3.NumberOfFaults), Is.EqualTo((2, 1)));
            Assert.That(tetra3.LastCalibrated, Is.EqualTo("2026-11-20T09:00:00"));
            Assert.That(tetra3.CalibrationDue, Is.EqualTo("2027-06-01T09:00:00"));
            Assert.That(tetra3.PortableDeviceConfig.DeviceConfigRawBytes, Is.Not.Empty);
            Assert.That(tetra3.HasDataLog, Is.EqualTo(1));
            Assert.That(tetra3.NumberOfDataLogsRead, Is.EqualTo(3));
        }
    }
}
