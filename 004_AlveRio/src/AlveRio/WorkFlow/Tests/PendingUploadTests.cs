/*
 * Checks that a device whose upload failed leaves a pending log file behind, and that this file
 * alone is enough to rebuild the device and finish its life cycle. ReadATetra3WhoseUploadFails
 * runs once. It reads the demo Tetra3 with data logs on, marks its event-log upload as failed,
 * writes its binary log file and removes the device, which turns the file's "ut-" prefix into
 * "up-". FindAndRebuild lets a pending scanner find the file on a fake timer tick, and the pending
 * manager builds a device from it. The second test writes a file in the v2 byte layout by hand and
 * sends it the same way.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using AlveRio.Devices;
using ConnectCore;
using ConnectCore.Interfaces;
using EvneLia.Helpers;
using GarviLix.WorkFlow;
using NUnit.Framework;
using Prism.Events;
using Prism.Unity;

namespace AlveRio.WorkFlow.Tests
{
    /// <summary>
    /// A demo Tetra3 whose upload failed is removed, which leaves its log file pending; the
    /// pending scanner finds it, and the pending manager rebuilds the device from the file and runs
    /// it through the life cycle, as ShellViewModel does. A hand-made file of the older v2 layout
    /// goes the same way.
    /// </summary>
    [TestFixture]
    public class PendingUploadTests
    {
        private IEventAggregator _events;
        private IAppSettings _settings;
        private PortableDeviceFactory _factory;
        private IPortableDevice _readDevice;
        private string _logsFolder;

        [OneTimeSetUp]
        public void ReadATetra3WhoseUploadFails()
        {
            // The static data-log switch and the ReadDataLog setting are set before the device is
            // read, so its log file includes a data log.
            AppGlobals.EnableDataLogFeature = true;
            UnityContainerExtension container = DemoApp.Build();
            _events = container.Resolve<IEventAggregator>();
            _settings = container.Resolve<IAppSettingsHandler>().SettingsData;
            _settings.ReadDataLog = true;
            _factory = container.Resolve<PortableDeviceFactory>();
            _logsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Renriren", "Connect", "DeviceLogs");
            // Removes files starting with "up" left by earlier runs, so the scanner sees only
            // files made by this fixture; on a first run the folder may not exist yet, hence the
            // check.
            foreach (var old in Directory.Exists(_logsFolder) ? Directory.GetFiles(_logsFolder, "up*") : new string[0]) File.Delete(old);
            var deviceManager = new DeviceManager(container, _events, _settings, _factory);
            _readDevice = DemoApp.Connect(container, deviceManager, "TETRA3");
            _readDevice.StartExtractionLifeCycle();
            // A failed event-log upload is what keeps the file pending after removal.
            _readDevice.EventLogsUploadStatus = PortalOperationStatus.Error;
            new LogFileHandler().CreateBinaryLogFile(_readDevice);
            Assert.That(_readDevice.DeviceDataFile, Does.StartWith("ut-"));

            // Removing a device with a failed upload renames its log file from the "ut-" to the
            // "up-" prefix, as the assertions on either side check.
            deviceManager.RemoveDevice(_readDevice);

            Assert.That(_readDevice.DeviceDataFile, Does.StartWith("up-"));
        }

        private IPortableDevice FindAndRebuild(string fileName)
        {
            // Each call builds a new manager and scanner; the scanner is given the manager's
            // collection of files in process.
            var manager = new PendingUploadFileManager(_events, _settings, _factory);
            // With a fake timer a scan runs only when ElapseTime is called, so the result can be
            // checked right after that call.
            var timer = new FakeTimer();
            var scanner = new PendingUploadFileScanner(_events, timer, manager.PendingFilesInProcess);
            bool found = false;
            _events.GetEvent<PendingLogsFoundEvent>().Subscribe(() => found = true);
            Guid completed = Guid.Empty;
            _events.GetEvent<AllExtractionTasksCompleted>().Subscribe(guid => completed = guid);

            timer.ElapseTime();

            Assert.That(found);
            // Single fails if no candidate, or more than one, has this exact file name.
            string file = scanner.PendingLogFileCandidates.Single(f => Path.GetFileName(f) == fileName);
            // Blocks on the task, so the device is fully built before its life cycle starts.
            var device = manager.CreateSingleDevice(file).Result;
            device.StartExtractionLifeCycle();
            // The completion event must already have been published for the rebuilt device's GUID
            // by the time StartExtractionLifeCycle returns.
            Assert.That(completed, Is.EqualTo(device.DeviceGuid));
            // A device rebuilt from a file is of type PendingFile and has no communicator.
            Assert.That((device.DeviceType, device.Communicator), Is.EqualTo((PortableDeviceType.PendingFile, (IPortableCommunicator)null)));
            return device;
        }

        [Test]
        public void APendingFileIsRebuiltAndProcessedWithoutTheDevice()
        {
            var device = FindAndRebuild(_readDevice.DeviceDataFile);

            Assert.That(device, Is.InstanceOf<PortableTetra3>());
            // These values come from the demo Tetra3 as stored in the file, not from a connected
            // device.
            Assert.That(device.SerialNumber, Is.EqualTo("20240002"));
            Assert.That(device.TextEventLog, Has.Count.EqualTo(5));
            Assert.That((device.NumberOfAlarms, device.NumberOfFaults), Is.EqualTo((2, 1)));
            Assert.That(device.LastCalibrated, Is.EqualTo("2026-11-20T09:00:00"));
            Assert.That(device.CalibrationDue, Is.EqualTo("2027-06-01T09:00:00"));
            Assert.That(device.PortableDeviceDataLog.RawDataLogFiles, Has.Count.EqualTo(1));
            // The failed event-log status is kept in the file, so the overall upload status is
            // Failed even though the device operation itself completes.
            Assert.That(device.EventLogsUploadStatus, Is.EqualTo(PortalOperationStatus.Error));
            Assert.That(device.OverallPortalUploadStatus, Is.EqualTo(PortalOperationStatus.Failed));
            Assert.That(device.OverallDeviceOperationStatus, Is.EqualTo(DeviceOperationStatus.CompletedAlarmsFaultsPresent));
        }

        [Test]
        public void AVersion2PendingFileIsRebuiltToo()
        {
            byte[] config = _readDevice.PortableDeviceConfig.DeviceConfigRawBytes;
            byte[] events = _readDevice.EventLogRawBytes;
            // The v2 layout is a 73-byte header, the event log, eight bytes left zero, a four-byte
            // config length and then the config. For example, with a 100-byte event log the config
            // length goes at 181 and the config at 185. Header fields are "v2" at 0, the serial at
            // 4, the type name at 20, the two time stamps at 42 and 53, and the event-log length
            // at 69; bytes that are not written stay zero.
            var file = new byte[73 + events.Length + 8 + 4 + config.Length];
            Encoding.ASCII.GetBytes("v2").CopyTo(file, 0);
            Encoding.ASCII.GetBytes("20249903").CopyTo(file, 4);
            Encoding.ASCII.GetBytes("Tetra3").CopyTo(file, 20);
            BitConverter.GetBytes(_readDevice.LastCalTimeStamp).CopyTo(file, 42);
            BitConverter.GetBytes(_readDevice.CalDueTimeStamp).CopyTo(file, 53);
            BitConverter.GetBytes(events.Length).CopyTo(file, 69);
            events.CopyTo(file, 73);
            BitConverter.GetBytes(config.Length).CopyTo(file, 81 + events.Length);
            config.CopyTo(file, 85 + events.Length);
            // The "up-" prefix and the logs folder are what the pending scanner looks for.
            File.WriteAllBytes(Path.Combine(_logsFolder, "up-20249903-v2.cdd"), file);

            var device = FindAndRebuild("up-20249903-v2.cdd");

            Assert.That(device.SerialNumber, Is.EqualTo("20249903"));
            Assert.That(device.TextEventLog, Has.Count.EqualTo(5));
            Assert.That(device.LastCalibrated, Is.EqualTo("2026-11-20T09:00:00"));
            // The hand-made v2 file carries no data log, so HasDataLog is zero.
            Assert.That(device.HasDataLog, Is.Zero);
            Assert.That(device.OverallDeviceOperationStatus, Is.EqualTo(DeviceOperationStatus.CompletedAlarmsFaultsPresent));
        }
    }
}
