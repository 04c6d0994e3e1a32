/*
 * Builds the demo app and writes two changed copies of shipped device files. It then scans once
 * with a fake timer, turns every candidate into a device, and runs all the extraction life cycles
 * in parallel, once for the whole fixture. The tests only read the results. One copy has an empty
 * event log; the other lacks register 503, which makes its read fail part way through. Events are
 * collected into concurrent bags because the parallel life cycles publish them from several
 * threads. The settings object is shared, so a test that changes a setting leaves it changed for
 * the tests that follow.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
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
    /// Detects the shipped demo devices, plus a Tetra3 with no events and a Gasman whose
    /// calibration-due register is missing, and runs each through its extraction life cycle the
    /// way ShellViewModel does. The virtual reads take half a second each, so the life cycles run
    /// once, side by side.
    /// </summary>
    [TestFixture]
    public class DeviceLifeCycleTests
    {
        private IEventAggregator _events;
        private IAppSettings _settings;
        private DeviceManager _deviceManager;
        private Dictionary<string, IPortableDevice> _devices;
        /// <summary>
        /// Concurrent bags, because subscribers run on the Parallel.ForEach threads.
        /// </summary>
        private readonly ConcurrentBag<Guid> _extractionsCompleted = new();
        private readonly ConcurrentBag<IPortableDevice> _shownInDeviceList = new();

        [OneTimeSetUp]
        public void DetectAndReadTheDemoDevices()
        {
            AppGlobals.EnableDataLogFeature = true;
            UnityContainerExtension container = DemoApp.Build();
            _events = container.Resolve<IEventAggregator>();
            _settings = container.Resolve<IAppSettingsHandler>().SettingsData;
            _settings.ReadDataLog = true;
            _settings.TimeSync = false;
            // Written before the scan so that the scanner finds them. Each copy gets its own
            // serial, because the devices are keyed by serial below.
            WriteVariant("TETRA3", "NOEVENTS", "20249901", file => file["EventLogMemory"] = new JsonArray());
            WriteVariant("GASMAN", "NOCALDUE", "20249902", file => file["RegisterMap"].AsObject().Remove("503"));
            _deviceManager = new DeviceManager(container, _events, _settings, container.Resolve<PortableDeviceFactory>());
            var timer = new FakeTimer();
            var scanner = new PortableDeviceScanner(_events, container.Resolve<IPortableCommunicator>(), _settings, timer, _deviceManager.COMPortsInProcess);
            bool found = false;
            // All three subscriptions are made before the timer fires, so no event is missed.
            _events.GetEvent<DevicesFoundEvent>().Subscribe(() => found = true);
            _events.GetEvent<AllExtractionTasksCompleted>().Subscribe(guid => _extractionsCompleted.Add(guid));
            _events.GetEvent<NewDeviceFoundEvent>().Subscribe(device => _shownInDeviceList.Add(device));

            timer.ElapseTime();

            Assert.That(found);
            // .Result waits for each device in turn. ToDictionary would throw on a repeated
            // serial.
            _devices = scanner.DeviceCandidates.Select(c => _deviceManager.CreateSingleDevice(c).Result).ToDictionary(d => d.SerialNumber);
            // Returns only after every life cycle has returned.
            Parallel.ForEach(_devices.Values, d => d.StartExtractionLifeCycle());
        }

        /// <summary>Copies a shipped demo file into the search path under another name and serial.</summary>
        private void WriteVariant(string source, string name, string serial, Action<JsonNode> change)
        {
            var file = JsonNode.Parse(File.ReadAllText(Path.Combine(_settings.DemoDevicesSearchPath, source + ".json")));
            // The value under key "2" is replaced with the new serial, so the copy is detected as
            // a separate device.
            file["2"] = serial;
            change(file);
            // The file name, without ".json", becomes the copy's port handle, as the
            // COMPortsInProcess assertion shows.
            File.WriteAllText(Path.Combine(_settings.DemoDevicesSearchPath, name + ".json"), file.ToJsonString());
        }

        [Test]
        public void EveryDemoDeviceIsDetectedAsItsProductAndTracked()
        {
            Assert.That(_devices["20240001"], Is.InstanceOf<PortableGasman>());
            Assert.That(_devices["20240002"], Is.InstanceOf<PortableTetra3>());
            Assert.That(_devices["20240003"], Is.InstanceOf<PortableT4>());
            Assert.That(_devices["20240004"], Is.InstanceOf<PortableGasPro>());
            Assert.That(_deviceManager.DevicesInProcess, Is.EquivalentTo(_devices.Values));
            // The handles are the device file names without their extension.
            Assert.That(_deviceManager.COMPortsInProcess, Is.EquivalentTo(new[] { "GASMAN", "TETRA3", "T4", "GAS-PRO", "NOEVENTS", "NOCALDUE" }));
            Assert.That(_devices.Values.Select(d => d.DeviceType), Is.All.EqualTo(PortableDeviceType.Virtual));
        }

        [Test]
        public void EachLifeCycleEndsByStartingTheUploadAndShowingTheDevice()
        {
            Assert.That(_extractionsCompleted, Is.EquivalentTo(_devices.Values.Select(d => d.DeviceGuid)));
            Assert.That(_shownInDeviceList, Is.EquivalentTo(_devices.Values));
            // 20249902 is left out because its read fails part way and not all of its tasks run.
            var readInFull = _devices.Values.Where(d => d.SerialNumber != "20249902").ToList();
            Assert.That(readInFull.Select(d => d.NumberOfTasksCompleted), Is.EqualTo(readInFull.Select(d => d.TotalNumberOfTasks)));
            // No device gets a calibration upload result in this fixture.
            Assert.That(_devices.Values.Select(d => d.LastCalibratedUploadStatus), Is.All.EqualTo(PortalOperationStatus.Unknown));
        }

        [Test]
        public void DeviceDetailsAreRead()
        {
            var gasman = _devices["20240001"];
            var t4 = _devices["20240003"];

            Assert.That(gasman.DeviceCaption, Is.EqualTo("Gasman 20240001"));
            Assert.That(gasman.DeviceTime, Is.EqualTo("2026-12-01T09:00:00"));
            Assert.That(gasman.CalibrationDue, Is.EqualTo("2027-03-01T09:00:00"));
            Assert.That(gasman.BatteryLevel, Is.EqualTo(4));
            Assert.That(t4.DisplayUnitsArrayForHarmony, Is.EqualTo(Enumerable.Repeat((byte)1, 8)));
            Assert.That(t4.LastCalibrated, Is.EqualTo("2026-01-15T09:00:00"));
            Assert.That((t4.BatteryLevel, t4.BatteryLevelScore), Is.EqualTo((3, 3)));
            Assert.That(t4.CalibrationOverdueScore, Is.EqualTo(1));
        }

        [Test]
        public void EventLogsAreReadAndCounted()
        {
            var tetra3 = _devices["20240002"];
            var t4 = _devices["20240003"];
            var gasPro = _devices["20240004"];

            Assert.That(tetra3.TextEventLog, Has.Count.EqualTo(5));
            Assert.That(tetra3.EventLogRawBytes, Has.Length.EqualTo(50));
            // Of the five text events, two are counted as alarms and one as a fault.
            Assert.That((tetra3.NumberOfAlarms, tetra3.NumberOfFaults), Is.EqualTo((2, 1)));
            Assert.That(tetra3.ExtractedEventLogPeriod, Is.EqualTo(TimeSpan.FromDays(50)));
            Assert.That(tetra3.LastCalibrated, Is.EqualTo("2026-11-20T09:00:00"));
            Assert.That(tetra3.OverallDeviceOperationStatus, Is.EqualTo(DeviceOperationStatus.CompletedAlarmsFaultsPresent));
            // Six T4 records span two pages of five; the second ends with the id 10 record.
            Assert.That(t4.BinaryEventLog.Select(e => e.eventId), Is.EqualTo(new byte[] { 11, 15, 17, 8, 15, 11 }));
            Assert.That((t4.NumberOfAlarms, t4.NumberOfFaults), Is.EqualTo((3, 1)));
            Assert.That(gasPro.BinaryEventLog, Has.Count.EqualTo(3));
            Assert.That(gasPro.EventLogParsingCompleted);
        }

        [Test]
        public void TheGasmanCountsOnlyEventsWithTheMappedEventByte()
        {
            var gasman = _devices["20240001"];

            Assert.That((gasman.NumberOfAlarms, gasman.NumberOfFaults), Is.EqualTo((2, 1)));
            Assert.That(gasman.LastCalibrated, Is.EqualTo("2026-11-15T09:00:00"));
        }

        [Test]
        public void DeviceConfigurationIsReadAndProcessed()
        {
            Assert.That(_devices.Values.Select(d => d.PortableDeviceConfig.DeviceConfigRawBytes.Length), Is.All.GreaterThan(0));
            Assert.That(_devices["20240002"].PortableDeviceConfig.NumberofActiveChannels, Is.EqualTo(1));
            Assert.That(_devices["20240004"].PortableDeviceConfig.ChannelInfo, Is.Not.Empty);
        }

        [Test]
        public void DataLogsAreReadAndProcessed()
        {
            var tetra3 = _devices["20240002"];
            var gasman = _devices["20240001"];

            // HasDataLog holds a count (here 1), next to the three logs read.
            Assert.That((tetra3.HasDataLog, tetra3.NumberOfDataLogsRead), Is.EqualTo((1, 3)));
            Assert.That(tetra3.PortableDeviceDataLog.RawDataLogFiles, Has.Count.EqualTo(1));
            Assert.That((gasman.HasDataLog, gasman.NumberOfDataLogsRead), Is.EqualTo((1, 2)));
            Assert.That(gasman.PortableDeviceDataLog.RawDataLogFiles.Single().NumberOfLogs, Is.EqualTo(2));
        }

        [Test]
        public void TheDeviceLogFilesAreSaved()
        {
            var tetra3 = _devices["20240002"];
            var handler = new LogFileHandler();

            handler.CreateBinaryLogFile(tetra3);
            handler.CreateJSONFile(tetra3);

            // The handler writes into a fixed folder under LocalApplicationData. The .json file
            // sits next to the .cdd file with the same base name.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Renriren", "Connect", "DeviceLogs");
            Assert.That(tetra3.DeviceDataFile, Does.StartWith("ud-20240002-").And.EndWith(".cdd"));
            Assert.That(File.Exists(Path.Combine(folder, tetra3.DeviceDataFile)));
            Assert.That(File.ReadAllText(Path.Combine(folder, tetra3.DeviceDataFile.Replace("cdd", "json"))), Does.Contain("20240002"));
        }

        [Test]
        public void TheDevicesLogsAreClearedOnlyWhenTheSettingAsks()
        {
            var gasman = _devices["20240001"];

            // The setting is read at each call. It is left true for the rest of the fixture.
            _settings.DeleteDeviceLogs = false;
            gasman.DeleteDeviceLogs();
            Assert.That(gasman.TaskInProgress, Does.StartWith("Event logs deletion off"));
            _settings.DeleteDeviceLogs = true;
            gasman.DeleteDeviceLogs();
            Assert.That(gasman.TaskInProgress, Is.EqualTo("Deleting event logs"));
        }

        [Test]
        public void ADeviceWithoutEventsCompletesWithNoAlarmsOrFaults()
        {
            var device = _devices["20249901"];

            // The copy's EventLogMemory was replaced with an empty array, so no events are read.
            Assert.That(device.TotalNumberOfEvents, Is.Zero);
            Assert.That(device.TextEventLog, Is.Empty);
            Assert.That(device.OverallDeviceOperationStatus, Is.EqualTo(DeviceOperationStatus.CompletedNoAlarmsFaults));
        }

        [Test]
        public void AReadFailingMidWayEndsTheLifeCycleAndSaysSo()
        {
            var device = _devices["20249902"];

            // Register 503 was removed from this copy, so its read fails.
            Assert.That(device.OverallDeviceOperationStatus, Is.EqualTo(DeviceOperationStatus.FailedExtraction));
            Assert.That(device.TextEventLog, Has.Count.EqualTo(5), "what was read before the failure is still processed");
            Assert.That(device.HasDataLog, Is.Zero, "data logs are not read after a failed extraction");
            // The failed device still publishes AllExtractionTasksCompleted.
            Assert.That(_extractionsCompleted, Does.Contain(device.DeviceGuid));
            Assert.That(device.AllTasksDone);
        }
    }
}
