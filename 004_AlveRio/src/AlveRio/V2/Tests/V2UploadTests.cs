/*
 * Reads one device once for the whole fixture through the app's container, scanner and device
 * manager, with the V2 portal setting on so its data logs are read in the V2 format. Each test
 * then sends that device's data to a PortalHost it starts itself, and checks either what the host
 * stored or the status returned when the host refuses the data or is gone. StartPortal points the
 * selected URL at the new host and builds a GenericPortalManager with its own login. The device is
 * shared and read only once, so the tests upload from it but never read it again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AlveRio.Devices;
using AlveRio.Interfaces;
using AlveRio.WorkFlow;
using AlveRio.WorkFlow.Tests;
using ConnectCore;
using ConnectCore.Interfaces;
using EvneLia.Helpers;
using GarviLix.WorkFlow;
using NUnit.Framework;
using PortalServer;
using Prism.Events;
using Prism.Ioc;

namespace AlveRio.V2.Tests
{
    /// <summary>
    /// The demo Gasman, read once through its life cycle as in demo mode, sends what it holds to
    /// the V2 portal stand-in through GenericPortalManager built in V2 mode.
    /// </summary>
    [TestFixture]
    public class V2UploadTests
    {
        private IPortableDevice gasman;
        private IEventAggregator events;
        private IAppSettingsHandler settingsHandler;

        [OneTimeSetUp]
        public async Task ReadTheDemoGasman()
        {
            // A global switch; without it the data logs would not be read.
            AppGlobals.EnableDataLogFeature = true;
            var container = DemoApp.Build();
            events = container.Resolve<IEventAggregator>();
            settingsHandler = container.Resolve<IAppSettingsHandler>();
            IAppSettings demoSettings = settingsHandler.SettingsData;
            demoSettings.ReadDataLog = true;
            // V2 mode (in memory only: the shared settings file stays as it is), so the data logs
            // are read in the V2 format too.
            demoSettings.PortalURLs = new List<string> { "http://127.0.0.1:9", "http://127.0.0.1:9" };
            demoSettings.SelectedPortalURL = 1;
            demoSettings.AppIsUsingV2Portal = true;
            var deviceManager = new DeviceManager(container, events, demoSettings, container.Resolve<PortableDeviceFactory>());
            var timer = new FakeTimer();
            // The scanner is given the manager's COMPortsInProcess so that it leaves out ports the
            // manager already holds.
            var scanner = new PortableDeviceScanner(events, container.Resolve<IPortableCommunicator>(), demoSettings, timer, deviceManager.COMPortsInProcess);
            // One tick of FakeTimer makes the scanner look once, which fills DeviceCandidates.
            timer.ElapseTime();
            gasman = await deviceManager.CreateSingleDevice(scanner.DeviceCandidates.First(c => c.SerialNumber == "20240001"));
            gasman.StartExtractionLifeCycle();
        }

        private async Task<(PortalHost, GenericPortalManager)> StartPortal(PortalState state)
        {
            PortalHost portal = await PortalHost.StartAsync(state);
            // The list entry is replaced in place, so the selected index 1 now points at this
            // host.
            settingsHandler.SettingsData.PortalURLs[1] = portal.Url;
            AppGlobals.UserAccessToken = "user-token";
            // Each manager gets a new login built on the fixture's event aggregator.
            return (portal, new GenericPortalManager(settingsHandler, new AzureAdB2CLogin(events)));
        }

        [Test]
        public async Task AReadDeviceUploadsItsConfigurationEventLogsCalibrationDatesAndDataLogs()
        {
            var (portal, portalManager) = await StartPortal(PortalState.Load());
            // await using disposes the host when the test ends, whether the assertions pass or
            // fail.
            await using PortalHost _ = portal;
            IV2PortalManager v2 = portalManager;

            // The portal record is read before any upload, as every test in this fixture does.
            await v2.UpdatePortalRecord(gasman);
            var statuses = new[] { await v2.UploadDeviceConfig(gasman), await v2.UploadEventLog(gasman), await portalManager.UploadCalDates(gasman), await v2.UploadDataLog(gasman) };

            Device stored = portal.State.FindDevice("20240001");
            Assert.That(statuses, Is.All.EqualTo(PortalOperationStatus.Completed));
            // Each kind of upload is stored under its own key, and the counts must match what was
            // read from the device.
            Assert.That(stored.Uploads["config"][0].GetProperty("deviceChanelConfigDetails").GetArrayLength(), Is.EqualTo(gasman.PortableDeviceConfig.ChannelInfo.Count));
            Assert.That(stored.Uploads["eventLog"][0].GetProperty("eventLogs").GetArrayLength(), Is.EqualTo(gasman.BinaryEventLog.Count));
            Assert.That(stored.Uploads["dataLog"][0].GetProperty("dataLogFiles").GetArrayLength(), Is.EqualTo(gasman.PortableDeviceDataLog.DataLogFiles.Count));
            Assert.That((stored.LastCalibratedDate, stored.CalibrationDueDate), Is.EqualTo(((DateTime?)gasman.LastCalibratedPortalRecord, (DateTime?)gasman.CalibrationDuePortalRecord)));
            Assert.That((gasman.LastCalibratedUploadStatus, gasman.CalibrationDueUploadStatus), Is.EqualTo((PortalOperationStatus.Completed, PortalOperationStatus.Completed)));
        }

        [Test]
        public async Task ThePortalRefusingUploadsOfAnInactiveDeviceGivesErrorAndItHoldsNothing()
        {
            PortalState state = PortalState.Load();
            // The status is changed before the host starts with this state, so the host refuses
            // uploads for this device from the beginning.
            state.FindDevice("20240001").Status = "InActive";
            var (portal, portalManager) = await StartPortal(state);
            await using PortalHost _ = portal;
            IV2PortalManager v2 = portalManager;

            await v2.UpdatePortalRecord(gasman);

            Assert.That(await v2.UploadEventLog(gasman), Is.EqualTo(PortalOperationStatus.Error));
            Assert.That(await portalManager.UploadCalDates(gasman), Is.EqualTo(PortalOperationStatus.Error));
            Assert.That((gasman.LastCalibratedUploadStatus, gasman.CalibrationDueUploadStatus), Is.EqualTo((PortalOperationStatus.Error, PortalOperationStatus.Error)));
            // state is the object the host was started with, so it shows that nothing was stored.
            Assert.That(state.FindDevice("20240001").Uploads, Is.Empty);
        }

        [Test]
        public async Task AnUnreachablePortalGivesErrorWithoutThrowing()
        {
            var (portal, portalManager) = await StartPortal(PortalState.Load());
            IV2PortalManager v2 = portalManager;
            // This first call runs while the host is up. Disposing the host afterwards makes every
            // later call fail to connect.
            await v2.UpdatePortalRecord(gasman);
            await portal.DisposeAsync();

            Assert.That(await v2.UpdatePortalRecord(gasman), Is.EqualTo(PortalOperationStatus.Error));
            Assert.That(await v2.UploadEventLog(gasman), Is.EqualTo(PortalOperationStatus.Error));
            Assert.That(await v2.UploadDataLog(gasman), Is.EqualTo(PortalOperationStatus.Error));
            // Each failure comes back as Error or an empty list, and nothing throws.
            Assert.That(await v2.GetOperatorsList(), Is.Empty);
            Assert.That(await portalManager.GetUserInfo(), Is.EqualTo(PortalOperationStatus.Error));
        }
    }
}
