/*
 * Checks how a connected demo device's poll reacts when the JSON file behind it disappears or
 * changes, how a failed upload is retried, and how the mute setting reaches devices.
 * ConnectAGasman gives every test a fresh copy of the shipped demo file in its own folder and a
 * DeviceManager. It also forwards RemoveDeviceFromUiEvent to DeviceRemovedEvent, so a removal
 * request reaches the manager. Each test subscribes to the events it awaits before it starts the
 * poll, then changes the file and waits with a time limit, because the poll reacts on its own
 * timer. TearDown disposes the connected device after each test.
 */
using System;
using System.IO;
using System.Threading;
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
    /// A connected demo Gasman, in its own search folder, watched by its poll timer. The device
    /// list's part (RemoveDeviceFromUiEvent leads to DeviceRemovedEvent) is played here as
    /// ConnectMainViewModel plays it.
    /// </summary>
    [TestFixture]
    public class DeviceWatchTests
    {
        private IEventAggregator _events;
        private IAppSettings _settings;
        private DeviceManager _deviceManager;
        private IPortableDevice _device;
        private string _file;

        [SetUp]
        public void ConnectAGasman()
        {
            UnityContainerExtension container = DemoApp.Build();
            _events = container.Resolve<IEventAggregator>();
            _settings = container.Resolve<IAppSettingsHandler>().SettingsData;
            // The shipped file's path has to be taken before the next line moves the search path,
            // or the copy would look for it in the new, empty folder.
            string shipped = Path.Combine(_settings.DemoDevicesSearchPath, "GASMAN.json");
            // A new folder per test, named by a fresh GUID, keeps deleting or rewriting the
            // watched file away from the shipped demo data and from other tests.
            _settings.DemoDevicesSearchPath = Path.Combine(TestDataHome.Folder, "watch-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_settings.DemoDevicesSearchPath);
            _file = Path.Combine(_settings.DemoDevicesSearchPath, "WATCHED.json");
            File.Copy(shipped, _file);
            _deviceManager = new DeviceManager(container, _events, _settings, container.Resolve<PortableDeviceFactory>());
            // Plays the device list's role; without this forwarding no DeviceRemovedEvent would
            // follow a removal request, and the waits on it would time out.
            _events.GetEvent<RemoveDeviceFromUiEvent>().Subscribe(d => _events.GetEvent<DeviceRemovedEvent>().Publish(d));
            // The name matches the copied file's name without its extension.
            _device = DemoApp.Connect(container, _deviceManager, "WATCHED");
        }

        [TearDown]
        public void StopWatching() => _device.Dispose();

        [Test]
        public void ADeviceWhoseFileDisappearsIsReportedLostAndRemoved()
        {
            // Pool-fleet mode is turned off here because the third test shows that in that mode a
            // lost device stays listed instead of being removed.
            _settings.PoolFleetMode = false;
            bool lost = false;
            using var removed = new ManualResetEventSlim();
            // The flag is set only when the disconnect names this device's GUID.
            _events.GetEvent<DeviceDisconnected>().Subscribe(guid => lost = guid == _device.DeviceGuid);
            _events.GetEvent<DeviceRemovedEvent>().Subscribe(d => removed.Set());
            // A refresh request is what starts the poll timer in this test, as the next assertion
            // checks.
            _events.GetEvent<DeviceRefreshEvent>().Publish(_device);
            Assert.That(_device.PollTimerStarted);
            // Gives the poll about a second and a half with the file still present, so the
            // Connected check is made after polling rather than right after connecting.
            Thread.Sleep(1500);
            Assert.That(_device.DeviceConnectionStatus, Is.EqualTo(DeviceConnectionStatusType.Connected));

            File.Delete(_file);

            // Allows up to 15 seconds for the poll to notice the missing file and for the removal
            // chain to finish.
            Assert.That(removed.Wait(TimeSpan.FromSeconds(15)));
            Assert.That(lost);
            Assert.That(_device.DeviceConnectionStatus, Is.EqualTo(DeviceConnectionStatusType.Lost));
            // Removal must empty both the device list and the list of ports in use.
            Assert.That(_deviceManager.DevicesInProcess, Is.Empty);
            Assert.That(_deviceManager.COMPortsInProcess, Is.Empty);
        }

        [Test]
        public void AFailedUploadIsRetriedFromThePollOncePerFinishedPass()
        {
            int passes = 0;
            _events.GetEvent<AllExtractionTasksCompleted>().Subscribe(guid => Interlocked.Increment(ref passes));
            // A failed upload status is what makes a poll tick start a new extraction pass.
            _device.EventLogsUploadStatus = PortalOperationStatus.Error;
            // With a 100 ms period the two-second wait spans about twenty ticks, yet only one pass
            // may start while no upload attempt has been reported done.
            _device.StartPollTimer(100);

            Thread.Sleep(2000);
            Assert.That(passes, Is.EqualTo(1), "no second pass while the first still runs");
            // Reporting the attempt done lets a later tick begin the second pass; the count is
            // polled every 50 ms for up to 3 seconds.
            _device.UploadAttemptDone();
            Assert.That(() => passes, Is.EqualTo(2).After(3000, 50));
        }

        [Test]
        public void InPoolFleetModeADeviceWithoutAnOperatorTakenOutStaysListedWhileItsRemovalTimerRuns()
        {
            // In pool-fleet mode a lost device is expected to be announced and kept, not removed.
            _settings.PoolFleetMode = true;
            using var takenOut = new ManualResetEventSlim();
            _events.GetEvent<DeviceRemovedInPoolFleetMode>().Subscribe(d => takenOut.Set());
            _device.StartPollTimer(100);

            File.Delete(_file);

            Assert.That(takenOut.Wait(TimeSpan.FromSeconds(15)));
            // The removal timer is set shortly after the event, so the check is repeated every 10
            // ms for up to 2 seconds.
            Assert.That(() => _device.DeviceRemovedTimer, Is.Not.Null.After(2000, 10));
            Assert.That(_deviceManager.DevicesInProcess, Does.Contain(_device));
        }

        [Test]
        public void AnotherDeviceOnTheSameHandleIsReportedChanged()
        {
            bool changed = false;
            using var removed = new ManualResetEventSlim();
            _events.GetEvent<DeviceChangedEvent>().Subscribe(guid => changed = guid == _device.DeviceGuid);
            _events.GetEvent<DeviceRemovedEvent>().Subscribe(d => removed.Set());
            _device.StartPollTimer(100);

            // Rewrites one value in the watched file, so the next poll reads a different device
            // from the same file; the device must then be reported changed and removed.
            File.WriteAllText(_file, File.ReadAllText(_file).Replace("20240001", "20249904"));

            Assert.That(removed.Wait(TimeSpan.FromSeconds(15)));
            Assert.That(changed);
            Assert.That(_deviceManager.DevicesInProcess, Is.Empty);
        }

        [Test]
        public void TurningMuteOnMutesConnectedDevicesUntilTheyAreRemoved()
        {
            // The change event carries no payload, so the new value has to be in the settings
            // before it is published.
            _settings.MuteDevices = true;

            _events.GetEvent<MuteDevicesSettingChanged>().Publish();

            Assert.That(_device.MuteDevicesTimer, Is.Not.Null);
            // Published directly, as the device list would after a removal request.
            _events.GetEvent<DeviceRemovedEvent>().Publish(_device);
            Assert.That(_deviceManager.DevicesInProcess, Is.Empty);
        }
    }
}
