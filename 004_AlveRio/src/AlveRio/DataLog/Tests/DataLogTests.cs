/*
 * Drives demo devices through DemoApp from JSON device files. Each test copies a shipped file
 * under a new name and serial, changing chosen entries. A test connects the variant and reads its
 * data logs; it may then rewrite the file while the device stays connected, read again, and check
 * the raw bytes or the processed files. The last test writes a binary log file and parses it back
 * with a new handler. Every variant path is recorded as it is written, and the files are deleted
 * once all tests end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using AlveRio.Devices;
using AlveRio.WorkFlow;
using AlveRio.WorkFlow.Tests;
using ConnectCore.Interfaces;
using EvneLia.Helpers;
using NUnit.Framework;
using Prism.Events;
using Prism.Unity;

namespace AlveRio.DataLog.Tests
{
    /// <summary>
    /// Reads the data logs of demo devices whose files are changed between or before reads, and
    /// keeps a read device's logs in a log file and parses them back, as the pending manager does.
    /// </summary>
    [TestFixture]
    public class DataLogTests
    {
        private UnityContainerExtension _container;
        private IAppSettings _settings;
        private DeviceManager _deviceManager;
        private readonly List<string> _variants = new List<string>();

        [OneTimeSetUp]
        public void BuildTheDemoApp()
        {
            // The global data-log switch and the settings are set once for the fixture, and every
            // test reads through the one device manager built here.
            AppGlobals.EnableDataLogFeature = true;
            _container = DemoApp.Build();
            _settings = _container.Resolve<IAppSettingsHandler>().SettingsData;
            _settings.ReadDataLog = true;
            _settings.TimeSync = false;
            _deviceManager = new DeviceManager(_container, _container.Resolve<IEventAggregator>(), _settings, _container.Resolve<PortableDeviceFactory>());
        }

        /// <summary>The variants go, so the other tests find only the shipped devices.</summary>
        [OneTimeTearDown]
        public void RemoveTheVariants()
        {
            foreach (string file in _variants)
            {
                // A path recorded twice does no harm, because File.Delete does nothing for a file
                // that is already gone.
                File.Delete(file);
            }
        }

        /// <summary>
        /// Takes the shipped file named source, sets entry "2" to serial, applies change, and
        /// writes the result as name.json in the same folder. Writing the same name again replaces
        /// the earlier variant.
        /// </summary>
        private void WriteVariant(string source, string name, string serial, Action<JsonNode> change)
        {
            var file = JsonNode.Parse(File.ReadAllText(Path.Combine(_settings.DemoDevicesSearchPath, source + ".json")));
            file["2"] = serial;
            change(file);
            string path = Path.Combine(_settings.DemoDevicesSearchPath, name + ".json");
            File.WriteAllText(path, file.ToJsonString());
            _variants.Add(path);
        }

        private IPortableDevice Connect(string handle)
        {
            return DemoApp.Connect(_container, _deviceManager, handle);
        }

        private static void ReadDataLogs(IPortableDevice device)
        {
            // The status and count callbacks are ignored, and the device's own port lock is passed
            // in.
            device.PortableDeviceDataLog.ReadDataLogs(status => { }, count => { }, device.LockDeviceComPort);
        }

        [TestCase("GASMAN", "729", "20249811")]
        [TestCase("TETRA3", "553", "20249812")]
        public void ASecondReadOfADeviceWhoseLogsWereClearedFindsNone(string source, string sizeRegister, string serial)
        {
            // The first variant is an unchanged copy, so the first read must find log bytes.
            WriteVariant(source, "CLEARED" + source, serial, file => { });
            var device = Connect("CLEARED" + source);
            ReadDataLogs(device);
            Assert.That(device.PortableDeviceDataLog.DataLogRawBytes, Is.Not.Empty);

            // Only sizeRegister is zeroed. The same connected device then reads again, and its raw
            // bytes must become null rather than an empty array.
            WriteVariant(source, "CLEARED" + source, serial, file => file[sizeRegister] = 0);
            ReadDataLogs(device);

            Assert.That(device.PortableDeviceDataLog.DataLogRawBytes, Is.Null);
        }

        [Test]
        public void ASecondReadCountsItsFirstFileFromItsOwnStart()
        {
            // The first file sets 701 to 101 and 729 to 1; the rewrite that follows restores the
            // shipped values before the second read.
            WriteVariant("GASMAN", "REREAD", "20249816", file => { file["701"] = 101; file["729"] = 1; });
            var device = Connect("REREAD");
            ReadDataLogs(device);

            WriteVariant("GASMAN", "REREAD", "20249816", file => { });
            ReadDataLogs(device);
            device.PortableDeviceDataLog.ProcessDataLogs(status => { }, device.PortableDeviceConfig);

            // After processing the second read, exactly one raw file must hold 2 logs.
            Assert.That(device.PortableDeviceDataLog.RawDataLogFiles.Single().NumberOfLogs, Is.EqualTo(2));
        }

        [TestCase("GASMAN", "701", "20249813")]
        [TestCase("TETRA3", "501", "20249814")]
        public void AReadEndingBeforeAnyFileIsStoredProcessesToNoFiles(string source, string countRegister, string serial)
        {
            // With countRegister at 200 the read still runs, but processing must leave
            // RawDataLogFiles empty.
            WriteVariant(source, "ENDONLY" + source, serial, file => file[countRegister] = 200);
            var device = Connect("ENDONLY" + source);
            ReadDataLogs(device);

            device.PortableDeviceDataLog.ProcessDataLogs(status => { }, device.PortableDeviceConfig);

            Assert.That(device.PortableDeviceDataLog.RawDataLogFiles, Is.Empty);
        }

        [Test]
        public void AnEventLogOf64KiBOrMoreKeepsTheConfigurationAndDataLogsOfTheLogFile()
        {
            WriteVariant("GASMAN", "LONGLOG", "20249815", file => { });
            var device = Connect("LONGLOG");
            device.StartExtractionLifeCycle();
            // The assertion below expects 65,550 bytes, so each copy is 50 bytes, and 1311 copies
            // pass the 65,536 bytes of 64 KiB.
            device.EventLogRawBytes = Enumerable.Repeat(device.EventLogRawBytes, 1311).SelectMany(events => events).ToArray();
            // Written from a device after a full extraction, then read back by a fresh handler
            // from the device's data file under local application data.
            new LogFileHandler().CreateBinaryLogFile(device);
            var parsed = new LogFileHandler();

            parsed.ParsePendingLog(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Renriren", "Connect", "DeviceLogs", device.DeviceDataFile));

            // The configuration and data-log bytes must survive alongside the long event log, and
            // the data log must not be empty.
            Assert.That(parsed.EventLogRawBytes, Has.Length.EqualTo(65550));
            Assert.That(parsed.DeviceConfigRawBytes, Is.EqualTo(device.PortableDeviceConfig.DeviceConfigRawBytes));
            Assert.That(parsed.DataLogRawBytes, Is.EqualTo(device.PortableDeviceDataLog.DataLogRawBytes).And.Not.Empty);
        }
    }
}
