/*
 * Builds a fresh demo app and device manager before each test, and checks two failure paths. In
 * the first, a scanner whose search folder does not exist yet reports that it could not list the
 * ports, then keeps scanning and finds a device once a file appears. In the second, a candidate
 * that cannot be made into a device releases its port handle from the manager.
 */
using System;
using System.IO;
using System.Threading;
using AlveRio.Core;
using AlveRio.Devices;
using ConnectCore;
using ConnectCore.Interfaces;
using EvneLia.Helpers;
using NUnit.Framework;
using Prism.Events;
using Prism.Unity;

namespace AlveRio.WorkFlow.Tests
{
    /// <summary>
    /// Finding demo devices with the scanner and the device manager as ShellViewModel wires them:
    /// the scanner leaves out the ports that the manager holds.
    /// </summary>
    [TestFixture]
    public class DeviceManagerTests
    {
        private UnityContainerExtension _container;
        private IEventAggregator _events;
        private IAppSettings _settings;
        private DeviceManager _deviceManager;

        [SetUp]
        public void BuildTheApp()
        {
            // Built fresh for each test, so the search path changed below does not carry over into
            // the next test.
            _container = DemoApp.Build();
            _events = _container.Resolve<IEventAggregator>();
            _settings = _container.Resolve<IAppSettingsHandler>().SettingsData;
            _deviceManager = new DeviceManager(_container, _events, _settings, _container.Resolve<PortableDeviceFactory>());
        }

        [Test]
        public void ScanningGoesOnAfterThePortsCouldNotBeListed()
        {
            string shipped = Path.Combine(_settings.DemoDevicesSearchPath, "GASMAN.json");
            // A folder that does not exist yet, so listing the ports fails on the first ticks.
            _settings.DemoDevicesSearchPath = Path.Combine(TestDataHome.Folder, "scan-" + Guid.NewGuid().ToString("N"));
            using var listingFailed = new ManualResetEventSlim();
            using var found = new ManualResetEventSlim();
            _events.GetEvent<AppInfoEvent>().Subscribe(message =>
            {
                if (message == "Failed to get COM Ports")
                {
                    listingFailed.Set();
                }
            });
            _events.GetEvent<DevicesFoundEvent>().Subscribe(() => found.Set());
            // A real timer, unlike FakeTimer, so the scanner keeps ticking on its own after the
            // failure.
            var scanner = new PortableDeviceScanner(_events, _container.Resolve<IPortableCommunicator>(), _settings, new RenrirenTimer(300), _deviceManager.COMPortsInProcess);
            scanner.Start();

            Assert.That(listingFailed.Wait(TimeSpan.FromSeconds(10)));
            // The folder is created only after the failure has been seen, which shows that the
            // scanner recovers by itself.
            Directory.CreateDirectory(_settings.DemoDevicesSearchPath);
            File.Copy(shipped, Path.Combine(_settings.DemoDevicesSearchPath, "GASMAN.json"));

            Assert.That(found.Wait(TimeSpan.FromSeconds(10)));
            // NUnit polls every 10 ms for up to 5000 ms until Scanning equals 1.
            Assert.That(() => scanner.Scanning, Is.EqualTo(1).After(5000, 10));
            // Stops the repeating timer so it does not outlive the test.
            scanner.Stop();
        }

        [Test]
        public void ACandidateThatCannotBeMadeADeviceFreesItsPort()
        {
            var candidate = new PortableDeviceCandidate { DeviceName = "Gas-Pro TK", SerialNumber = "20249905", DeviceHandle = "GAS-PRO" };

            // CreateSingleDevice throws for this candidate; .Result wraps the error in an
            // AggregateException, which Throws.Exception accepts.
            Assert.That(() => _deviceManager.CreateSingleDevice(candidate).Result, Throws.Exception);
            // The port the candidate claimed is no longer held after the failure.
            Assert.That(_deviceManager.COMPortsInProcess, Is.Empty);
        }
    }
}
