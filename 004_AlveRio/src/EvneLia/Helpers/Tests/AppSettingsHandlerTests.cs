/*
 * Checks AppSettingsHandler's file round trip: first-run defaults, reading values back with a
 * second handler, clearing a flag that depends on another, copying values from an edited object
 * and reporting a broken file. The first test uses the default settings path under the local
 * application data folder. The others pass their own temporary file name as the second constructor
 * argument and delete it afterwards.
 */
using System;
using System.IO;
using System.Text.Json;
using NUnit.Framework;

namespace EvneLia.Helpers.Tests
{
    [TestFixture]
    public class AppSettingsHandlerTests
    {
        [Test]
        public void FirstRunCreatesTheSettingsFileWithDefaultsAndASecondHandlerReadsChangesBack()
        {
            string settingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Renriren", "Connect", "Settings", "userconfigv1.json");
            // The file is deleted first so the constructor takes its first-run path and writes the
            // defaults.
            if (File.Exists(settingsFile))
            {
                File.Delete(settingsFile);
            }

            var first = new AppSettingsHandler(new AppSettings());

            Assert.That(File.Exists(settingsFile));
            Assert.That(first.SettingsData.ReadEventLogs, Is.True);
            Assert.That(first.SettingsData.SelectedPortalURL, Is.EqualTo(0));
            Assert.That(first.SettingsData.AppIsUsingV2Portal, Is.False);
            // By default every baud rate is selected.
            Assert.That(first.SettingsData.SelectedBaudRates, Has.Count.EqualTo(first.SettingsData.BaudRates.Count));

            first.SettingsData.ScanningTimerms = 12345;
            first.WriteSettingsToFile();
            // A second handler on the same file has to read back what the first wrote.
            var second = new AppSettingsHandler(new AppSettings());

            Assert.That(second.SettingsData.ScanningTimerms, Is.EqualTo(12345));
        }

        [Test]
        public void ReadingSettingsClearsDeleteFlagsWhoseLogsAreNotRead()
        {
            string settingsFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            var handler = new AppSettingsHandler(new AppSettings(), settingsFile);
            handler.SettingsData.ReadEventLogs = false;
            handler.SettingsData.DeleteDeviceLogs = true;
            // DeleteDeviceLogs is written as true while ReadEventLogs is false; reading the file
            // must turn DeleteDeviceLogs off.
            handler.WriteSettingsToFile();

            var reread = new AppSettingsHandler(new AppSettings(), settingsFile);

            Assert.That(reread.SettingsData.DeleteDeviceLogs, Is.False);
            File.Delete(settingsFile);
        }

        [Test]
        public void UpdateFromTheLiveObjectKeepsPortAndBaudSelectionsAndAnEditedCopyReplacesThem()
        {
            string settingsFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            var handler = new AppSettingsHandler(new AppSettings(), settingsFile);
            IAppSettings live = handler.SettingsData;
            live.SelectedCOMPortsToScan.Add("COM3");
            int baudCount = live.SelectedBaudRates.Count;

            // Updating from the live object itself must leave its port and baud lists as they
            // were.
            handler.UpdateSettings(live);

            Assert.That(live.SelectedCOMPortsToScan, Is.EqualTo(new[] { "COM3" }));
            Assert.That(live.SelectedBaudRates, Has.Count.EqualTo(baudCount));

            IAppSettings copy = live.GetDeepCopy();
            copy.SelectedCOMPortsToScan.Clear();
            copy.SelectedCOMPortsToScan.Add("COM7");
            // Portal index 1 turns AppIsUsingV2Portal on, whereas the default index 0 leaves it
            // off.
            copy.SelectedPortalURL = 1;
            // An edited deep copy replaces the live object's values, including its port list.
            handler.UpdateSettings(copy);

            Assert.That(live.SelectedCOMPortsToScan, Is.EqualTo(new[] { "COM7" }));
            Assert.That(live.AppIsUsingV2Portal, Is.True);
            File.Delete(settingsFile);
        }

        [Test]
        public void AnUnreadableSettingsFileIsThrownWithItsName()
        {
            string settingsFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            File.WriteAllText(settingsFile, "{ not json");

            // A file that is not JSON makes the constructor throw JsonException, with the file
            // path stored in the exception's Data under "SettingsFileName".
            var exception = Assert.Throws<JsonException>(() => new AppSettingsHandler(new AppSettings(), settingsFile));

            Assert.That(exception.Data["SettingsFileName"], Is.EqualTo(settingsFile));
            File.Delete(settingsFile);
        }
    }
}
