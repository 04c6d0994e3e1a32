/*
 * Runs the V1.5 portal calls against a PortalHost started anew for each test, so every test begins
 * from the portal's initial state. A TETRA3 demo device, read once in the fixture setup, supplies
 * real data for the uploads. Sign-in goes through PortalManager and stores the session in
 * AppGlobals.V15SessionToken, which GenericPortalManager and GenericOperatorServices then use; the
 * setup clears it before each test. The other devices are bare PortableGasman objects with only a
 * serial. Assertions check both the returned results and what PortalHost.State recorded.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using AlveRio.Communicators;
using AlveRio.Devices;
using AlveRio.Interfaces;
using AlveRio.V2;
using AlveRio.WorkFlow;
using AlveRio.WorkFlow.Tests;
using ConnectCore;
using ConnectCore.Interfaces;
using EvneLia.Helpers;
using NUnit.Framework;
using PortalServer;
using Prism.Events;
using Prism.Unity;

namespace AlveRio.PortalCommunication.Tests
{
    /// <summary>
    /// The V1.5 portal jobs in V1.5 mode (SelectedPortalURL 0), built as App builds them: the
    /// PortalManager App registers (LoginViewModel signs in through it, GenericOperatorServices
    /// gets it) and the GenericPortalManager that builds its own. A fresh stand-in for each test.
    /// </summary>
    [TestFixture]
    public class V15PortalTests
    {
        /// <summary>
        /// Static, so every test and every manager shares one login object.
        /// </summary>
        private static readonly AzureAdB2CLogin adB2CLogin = new AzureAdB2CLogin(new EventAggregator());
        private UnityContainerExtension container;
        private AppSettingsHandler settingsHandler;
        private IPortableDevice tetra3;
        private PortalHost portal;
        private IPortalManager appPortalManager;
        private IGenericPortalManager portalManager;
        private IGenericOperatorServices operatorServices;

        [OneTimeSetUp]
        public void ReadTheTetra3DemoDevice()
        {
            // A settings file named by a new Guid keeps each run's settings apart.
            settingsHandler = new AppSettingsHandler(new AppSettings(), Path.Combine(TestDataHome.Folder, Guid.NewGuid() + ".json"));
            settingsHandler.SettingsData.ReadDataLog = true;
            settingsHandler.SettingsData.TimeSync = false;
            AppGlobals.EnableDataLogFeature = true;
            container = new UnityContainerExtension();
            container.RegisterSingleton<IEventAggregator, EventAggregator>();
            container.RegisterInstance(typeof(IAppSettingsHandler), settingsHandler);
            container.Register<IPortableCommunicator, CommunicatorVirtual>();
            var candidate = new PortableDeviceCandidate();
            // The candidate must find the virtual TETRA3 before a device is built from it. The
            // device is then read once, blocking, for all tests.
            Assert.That(candidate.ScanPortForDevice(new CommunicatorVirtual(settingsHandler, "TETRA3")));
            tetra3 = NewDeviceManager().CreateSingleDevice(candidate).Result;
            tetra3.StartExtractionLifeCycle();
        }

        private DeviceManager NewDeviceManager() =>
            new DeviceManager(container, container.Resolve<IEventAggregator>(), settingsHandler.SettingsData, new PortableDeviceFactory());

        /// <summary>
        /// Only the serial is set and nothing is read, so such a device has no logs, dates or
        /// configuration. The second constructor argument is null.
        /// </summary>
        private IPortableDevice NewDevice(string serial) =>
            new PortableGasman(container.Resolve<IEventAggregator>(), null, settingsHandler.SettingsData) { SerialNumber = serial };

        [SetUp]
        public async Task StartPortalInV15Mode()
        {
            portal = await PortalHost.StartAsync();
            // Index 0 selects V1.5 mode. The URL is set on every run because each test starts a
            // new host.
            settingsHandler.SettingsData.SelectedPortalURL = 0;
            settingsHandler.SettingsData.PortalURLs[0] = portal.Url;
            // Cleared so that a session left by an earlier test cannot authorize this one.
            AppGlobals.V15SessionToken = null;
            appPortalManager = new PortalManager(settingsHandler);
            portalManager = new GenericPortalManager(settingsHandler, adB2CLogin);
            // The operator services get the app's manager, whose sign-in they rely on, and a V2
            // manager on the same settings.
            operatorServices = new GenericOperatorServices(settingsHandler, appPortalManager, new V2PortalManager(settingsHandler, adB2CLogin));
        }

        [TearDown]
        public async Task StopPortal()
        {
            await portal.DisposeAsync();
        }

        /// <summary>Signs in the way LoginViewModel does.</summary>
        private async Task SignIn()
        {
            var (signedIn, _, _) = await appPortalManager.V15AuthenticateUser("supervisor", "Harbour#2024");
            // A failed sign-in stops the test here, not in a later upload.
            Assert.That(signedIn);
        }

        /// <summary>
        /// A kind that was never uploaded gives an empty array rather than an exception.
        /// </summary>
        private JsonElement[] Uploaded(string serial, string kind) =>
            portal.State.FindDevice(serial).Uploads.TryGetValue(kind, out var list) ? list.ToArray() : new JsonElement[0];

        [Test]
        public async Task SignInRefusesAWrongPasswordWithThePortalsMessageThenSignsInAndOut()
        {
            // Both sign-ins use the same user. Only the accepted one opens a session, so the count
            // is 1, and the refusal carries the portal's message with an empty name.
            var refused = await appPortalManager.V15AuthenticateUser("supervisor", "wrong");
            var accepted = await appPortalManager.V15AuthenticateUser("supervisor", "Harbour#2024");

            Assert.That(refused, Is.EqualTo((false, "", "Invalid user name or password.")));
            Assert.That(accepted, Is.EqualTo((true, "Sam Patel", "")));
            Assert.That(portal.State.Sessions, Has.Count.EqualTo(1));
            // Signing out through GenericPortalManager ends the session opened through
            // PortalManager and clears the shared token.
            Assert.That(await portalManager.V15LogoutCurrentUser(), Is.True);
            Assert.That(portal.State.Sessions, Is.Empty);
            Assert.That(AppGlobals.V15SessionToken, Is.Null);
        }

        [Test]
        public async Task ALookUpCopiesTheRecordOntoTheDevicePresentWithAndWithoutOperatorOrAbsent()
        {
            await SignIn();
            DeviceManager deviceManager = NewDeviceManager();
            // Going by the assertions, 20240001 has an operator, 20240002 has none, and 20240004
            // is not on the portal.
            IPortableDevice assigned = NewDevice("20240001"), unassigned = NewDevice("20240002"), absent = NewDevice("20240004");

            foreach (IPortableDevice device in new[] { assigned, unassigned, absent })
            {
                // As ShellViewModel.GetDeviceDataFromPortal does in V1.5 mode.
                device.DevicePortalRecordUpdateStatus = await portalManager.V15UpdatePortalRecord(device);
                deviceManager.UpdateDevicePortalFields(device);
                // Even the absent device's lookup is Completed; its absence shows in its fields,
                // not in its status.
                Assert.That(device.DevicePortalRecordUpdateStatus, Is.EqualTo(PortalOperationStatus.Completed));
            }

            Assert.That((assigned.DevicePresentOnPortal, assigned.OperatorAssigned, assigned.OperatorName, assigned.OperatorDBKey), Is.EqualTo((true, true, "Ada Okafor", 101)));
            Assert.That((assigned.OrgName, assigned.AssetNumber, assigned.DeviceRecord.IsDeviceOnPortal), Is.EqualTo(("North Region", "NF-GM-01", true)));
            Assert.That((unassigned.DevicePresentOnPortal, unassigned.OperatorAssigned, unassigned.OrgName), Is.EqualTo((true, false, "Harbour Depot")));
            Assert.That((absent.DevicePresentOnPortal, absent.OperatorAssigned, absent.DeviceRecord.IsDeviceOnPortal), Is.EqualTo((false, false, false)));
        }

        [Test]
        public async Task ConfigurationEventLogsCalibrationDatesAndDataLogsAreUploadedAndHeld()
        {
            await SignIn();

            // As ShellViewModel's upload steps call them in V1.5 mode.
            Assert.That(await portalManager.V15UploadDeviceConfig(tetra3), Is.EqualTo(PortalOperationStatus.Completed));
            Assert.That(await portalManager.V15UploadEventLog(tetra3), Is.EqualTo(PortalOperationStatus.Completed));
            Assert.That(await portalManager.V15UploadCalDue(tetra3), Is.EqualTo(PortalOperationStatus.Completed));
            Assert.That(await portalManager.V15UploadLastCal(tetra3), Is.EqualTo(PortalOperationStatus.Completed));
            Assert.That(await portalManager.V15UploadDataLog(tetra3), Is.EqualTo(PortalOperationStatus.Completed));

            // The TETRA3 demo device's uploads are found under 20240002, and each kind must have
            // been sent exactly once.
            JsonElement config = Uploaded("20240002", "config").Single();
            // The channel count and the first channel's name must match the device's
            // configuration, which must have at least one channel.
            Assert.That(config.GetProperty("ChannelInfo").GetArrayLength(), Is.EqualTo(tetra3.PortableDeviceConfig.ChannelInfo.Count).And.GreaterThan(0));
            Assert.That(config.GetProperty("ChannelInfo")[0].GetProperty("Name").GetString(), Is.EqualTo(tetra3.PortableDeviceConfig.ChannelInfo[0].sensorDisplayName));
            Assert.That(Uploaded("20240002", "eventLog").Single().GetProperty("DeviceLogs").GetArrayLength(), Is.EqualTo(5));
            // Dates reach the portal as ISO text without an offset.
            Assert.That(Uploaded("20240002", "calDue").Single().GetProperty("CalibrationDue").GetString(), Is.EqualTo("2027-06-01T09:00:00"));
            Assert.That(Uploaded("20240002", "lastCal").Single().GetProperty("LastCalibrated").GetString(), Is.EqualTo("2026-11-20T09:00:00"));
            // V1.5 uploads carry V15DataLogFiles, which must not be empty.
            Assert.That(Uploaded("20240002", "dataLog").Single().GetProperty("DeviceDataLogFiles").GetArrayLength(), Is.EqualTo(tetra3.PortableDeviceDataLog.V15DataLogFiles.Count).And.GreaterThan(0));
        }

        [Test]
        public async Task ADeviceWithNothingReadHasNoDataToUpdateAndSendsNothing()
        {
            await SignIn();
            IPortableDevice unread = NewDevice("20240001");

            // No request may be sent at all, which the device's empty Uploads confirms.
            Assert.That(await portalManager.V15UploadEventLog(unread), Is.EqualTo(PortalOperationStatus.NoDataToUpdate));
            Assert.That(await portalManager.V15UploadDataLog(unread), Is.EqualTo(PortalOperationStatus.NoDataToUpdate));
            Assert.That(await portalManager.V15UploadCalDue(unread), Is.EqualTo(PortalOperationStatus.NoDataToUpdate));
            Assert.That(portal.State.FindDevice("20240001").Uploads, Is.Empty);
        }

        [Test]
        public async Task OperatorsAreListedAndADeviceIsAssignedChangedAndUnassigned()
        {
            await SignIn();
            IPortableDevice device = NewDevice("20240002");
            // Gives Guid.Empty when the portal's device has no operator.
            Guid OperatorOnPortal() => portal.State.FindDevice("20240002").AssignedOperatorId ?? Guid.Empty;

            PortalOperatorRecord operators = await operatorServices.V15GetOperatorsList();
            // Operators are listed by integer primary id, while the portal keeps its own Guid for
            // each; that Guid is compared below.
            Assert.That(operators.AvailableOperators.Select(o => (o.OperatorPrimaryId, o.OperatorName)), Does.Contain((102, "Ben Lindqvist")).And.Contain((103, "Chloe Marsh")));

            // As OperatorListViewModel does: assign, then refresh the device from the portal.
            Assert.That(await operatorServices.V15AssignDeviceTask(device, 102), Is.True);
            // The device's fields are compared only after this refresh, not straight after
            // assigning.
            await operatorServices.V15GetDeviceDataFromPortal(device);
            Assert.That((device.OperatorAssigned, device.OperatorName, OperatorOnPortal()), Is.EqualTo((true, "Ben Lindqvist", portal.State.FindOperator(102).Id)));

            // A change of operator needs no unassignment first.
            Assert.That(await operatorServices.V15ChangeAssignmentTask(device, 103), Is.True);
            await operatorServices.V15GetDeviceDataFromPortal(device);
            Assert.That((device.OperatorName, device.OperatorDBKey, OperatorOnPortal()), Is.EqualTo(("Chloe Marsh", 103, portal.State.FindOperator(103).Id)));

            // The operator's primary id comes from the portal data of the last refresh.
            // OperatorAssigned is checked with no refresh afterwards, so unassigning updates the
            // device itself.
            Assert.That(await operatorServices.V15UnAssignDeviceTask(device, device.DevicePortalData.deviceDetails.operatorDetails.OperatorPrimaryId), Is.True);
            Assert.That((device.OperatorAssigned, OperatorOnPortal()), Is.EqualTo((false, Guid.Empty)));
        }

        [Test]
        public async Task AnOperatorThePortalDoesNotKnowLeavesTheDeviceUnassigned()
        {
            await SignIn();
            IPortableDevice device = NewDevice("20240002");

            // The portal lists no operator 999; the call returns false and neither the device nor
            // the portal changes.
            Assert.That(await operatorServices.V15AssignDeviceTask(device, 999), Is.False);
            Assert.That(device.OperatorAssigned, Is.False);
            Assert.That(portal.State.FindDevice("20240002").AssignedOperatorId, Is.Null);
        }

        [Test]
        public async Task AnUnreachablePortalGivesErrorsWithoutThrowing()
        {
            await SignIn();
            // The URL changes after sign-in, so the session token stays set and every call fails
            // on the connection instead.
            settingsHandler.SettingsData.PortalURLs[0] = "http://127.0.0.1:9";

            var signIn = await appPortalManager.V15AuthenticateUser("supervisor", "Harbour#2024");

            // Sign-in gives false and a message rather than throwing.
            Assert.That(signIn.Item1, Is.False);
            Assert.That(signIn.Item3, Does.StartWith("Unable to reach the portal"));
            Assert.That(await portalManager.V15UpdatePortalRecord(tetra3), Is.EqualTo(PortalOperationStatus.Error));
            Assert.That(await portalManager.V15UploadEventLog(tetra3), Is.EqualTo(PortalOperationStatus.Error));
            Assert.That(await portalManager.V15UploadDeviceConfig(tetra3), Is.EqualTo(PortalOperationStatus.Error));
            Assert.That(await operatorServices.V15AssignDeviceTask(tetra3, 102), Is.False);
            // The operator list comes back empty, not null.
            Assert.That((await operatorServices.V15GetOperatorsList()).AvailableOperators, Is.Empty);
        }

        [Test]
        public async Task TheSessionSignedInOnOneManagerCarriesTheOthersUploadsUntilSignOut()
        {
            // With no session token yet, the upload gives Error.
            Assert.That(await portalManager.V15UploadEventLog(tetra3), Is.EqualTo(PortalOperationStatus.Error));

            await SignIn();
            // Sent through GenericPortalManager using the session opened through PortalManager.
            PortalOperationStatus afterSignIn = await portalManager.V15UploadEventLog(tetra3);
            await portalManager.V15LogoutCurrentUser();

            Assert.That(afterSignIn, Is.EqualTo(PortalOperationStatus.Completed));
            Assert.That(Uploaded("20240002", "eventLog"), Has.Length.EqualTo(1));
            // After sign-out the shared token is gone, so PortalManager's own operator read gets
            // nothing.
            Assert.That((await appPortalManager.V15GetOperatorsList()).AvailableOperators, Is.Empty);
        }
    }
}
