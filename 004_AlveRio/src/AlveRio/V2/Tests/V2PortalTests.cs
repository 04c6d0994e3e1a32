/*
 * Tests the V2 portal operations against a PortalHost that is started fresh for each test, so
 * nothing one test stores on it can reach another. Before each test, SetUp saves settings whose
 * selected URL points at that host and sets a user token. Each test then drives
 * GenericPortalManager and GenericOperatorServices and checks both the device objects and the
 * host's own State. Devices are read through LookUp, which sets the serial and lets
 * GetDeviceDataFromPortal copy the portal record onto the device. The login object is static and
 * shared by every test, so user info fetched by one test stays on it until another call replaces
 * it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AlveRio.Devices;
using AlveRio.Interfaces;
using AlveRio.PortalCommunication;
using AlveRio.V2.Helpers;
using AlveRio.WorkFlow;
using ConnectCore;
using ConnectCore.Interfaces;
using EvneLia.Helpers;
using NUnit.Framework;
using PortalServer;
using Prism.Events;

namespace AlveRio.V2.Tests
{
    /// <summary>
    /// The V2 portal jobs through GenericPortalManager and GenericOperatorServices, built as App
    /// builds them in V2 mode, against the portal stand-in (a fresh one for each test).
    /// </summary>
    [TestFixture]
    public class V2PortalTests
    {
        /// <summary>
        /// Created once for the fixture and passed to every manager. GetUserInfo fills its userInfo
        /// and LogoutCurrentUser clears it, so each test that reads userInfo calls GetUserInfo
        /// itself first.
        /// </summary>
        private static AzureAdB2CLogin adB2CLogin;
        private PortalHost portal;
        private AppSettingsHandler settingsHandler;
        private EventAggregator events;
        private GenericPortalManager portalManager;
        private GenericOperatorServices operatorServices;
        /// <summary>
        /// Refers to the same object as portalManager, typed as IV2PortalManager so the tests can
        /// call the members that interface declares.
        /// </summary>
        private IV2PortalManager V2 => portalManager;

        [OneTimeSetUp]
        public void CreateLogin()
        {
            // App registers AzureAdB2CLogin as a singleton; B2C itself is not reached here.
            adB2CLogin ??= new AzureAdB2CLogin(new EventAggregator());
        }

        [SetUp]
        public async Task StartPortalInV2Mode()
        {
            // A new host for every test: assignments, onboarding and status changes made in one
            // test are not seen by the next.
            portal = await PortalHost.StartAsync();
            // A new GUID file name under TestDataHome.Folder for each test, so repeated or
            // parallel runs never share a saved settings file.
            settingsHandler = new AppSettingsHandler(new AppSettings(), Path.Combine(TestDataHome.Folder, Guid.NewGuid() + ".json"));
            // Index 1 holds this test's host URL. Because the selected index is set to 1 below,
            // every portal call goes there and the first entry is never selected.
            settingsHandler.SettingsData.PortalURLs = new List<string> { "http://127.0.0.1:9", portal.Url };
            // The selection is changed on a deep copy and applied with UpdateSettings, rather than
            // by editing SettingsData in place.
            IAppSettings copy = settingsHandler.SettingsData.GetDeepCopy();
            copy.SelectedPortalURL = 1;
            settingsHandler.UpdateSettings(copy);
            // Set in every SetUp because SignOutClearsTheUsersTokenAndDetails sets this global
            // token to null.
            AppGlobals.UserAccessToken = "user-token";
            events = new EventAggregator();

            portalManager = new GenericPortalManager(settingsHandler, adB2CLogin);
            // Built from the same settings and the shared login, so operatorServices and
            // portalManager send their requests to the same host.
            operatorServices = new GenericOperatorServices(settingsHandler, new PortalManager(settingsHandler), new V2PortalManager(settingsHandler, adB2CLogin));
        }

        [TearDown]
        public async Task StopPortal()
        {
            await portal.DisposeAsync();
        }

        /// <summary>
        /// The serial is set first because GetDeviceDataFromPortal finds the record by it. The same
        /// device object is returned so calls can be chained.
        /// </summary>
        private async Task<IPortableDevice> LookUp(IPortableDevice device, string serialNumber)
        {
            device.SerialNumber = serialNumber;
            await operatorServices.GetDeviceDataFromPortal(device);
            return device;
        }

        [Test]
        public async Task LookingUpDevicesCopiesTheirPortalRecords()
        {
            // Three seeded serials: 20240001 is on the portal with an operator, 20240002 is on it
            // without one, and 20240004 is not on it at all.
            IPortableDevice assigned = await LookUp(new PortableGasman(events, null, settingsHandler.SettingsData), "20240001");
            IPortableDevice unassigned = await LookUp(new PortableTetra3(events, null, settingsHandler.SettingsData), "20240002");
            IPortableDevice absent = await LookUp(new PortableGasPro(events, null, settingsHandler.SettingsData), "20240004");

            Assert.That((assigned.DevicePresentOnPortal, assigned.DeviceRecord.IsDeviceOnPortal, assigned.OperatorAssigned), Is.EqualTo((true, true, true)));
            Assert.That(assigned.OperatorName, Is.EqualTo("Ada Okafor"));
            Assert.That(assigned.DeviceRecord.BusinessUnit, Is.EqualTo("North Region"));
            Assert.That((unassigned.DevicePresentOnPortal, unassigned.OperatorAssigned), Is.EqualTo((true, false)));
            Assert.That(unassigned.V2DevicePortalData.deviceUser, Is.Null);
            Assert.That((absent.DevicePresentOnPortal, absent.DeviceRecord.IsDeviceOnPortal), Is.EqualTo((false, false)));
            // A serial the portal does not have still ends the lookup as Completed, not Error.
            Assert.That(absent.DevicePortalRecordUpdateStatus, Is.EqualTo(PortalOperationStatus.Completed));
        }

        [Test]
        public async Task AnInactiveDeviceIsFlaggedAndPublishedByTheDeviceManager()
        {
            // The container is null; this test only uses UpdateDevicePortalFields.
            var deviceManager = new DeviceManager(null, events, settingsHandler.SettingsData, new PortableDeviceFactory());
            IPortableDevice published = null;
            // Keeps the published device so it can be compared by reference with t4.
            events.GetEvent<DeviceIsInactive>().Subscribe(d => published = d);
            IPortableDevice t4 = new PortableT4(events, null, settingsHandler.SettingsData) { SerialNumber = "20240003" };

            // As ShellViewModel.GetDeviceDataFromPortal does it.
            t4.DevicePortalRecordUpdateStatus = await V2.UpdatePortalRecord(t4);
            // The portal status has to be stored on the device before this call.
            // UpdateDevicePortalFields is what sets IsDeviceInactive and publishes
            // DeviceIsInactive.
            deviceManager.UpdateDevicePortalFields(t4);

            Assert.That(t4.DeviceRecord.DeviceStatusOnPortal, Is.EqualTo("InActive"));
            Assert.That(t4.IsDeviceInactive, Is.True);
            Assert.That(published, Is.SameAs(t4));
        }

        [Test]
        public async Task ActivatingAnInactiveDeviceMakesItActiveOnThePortal()
        {
            IPortableDevice t4 = await LookUp(new PortableT4(events, null, settingsHandler.SettingsData), "20240003");

            // This changes only the status stored on the host. The device shows the change only
            // after the record is read again on the next line.
            PortalOperationStatus status = await portalManager.UpdateDeviceStatus(t4);
            await operatorServices.GetDeviceDataFromPortal(t4);

            Assert.That(status, Is.EqualTo(PortalOperationStatus.Completed));
            Assert.That(t4.DeviceRecord.DeviceStatusOnPortal, Is.EqualTo("Active"));
            Assert.That(t4.IsDeviceInactive, Is.False);
        }

        [Test]
        public async Task OperatorsAreListedAndADeviceAssignedChangedAndUnassigned()
        {
            List<V2PortalOperatorRecord> operators = await operatorServices.GetOperatorsList();
            IPortableDevice tetra3 = await LookUp(new PortableTetra3(events, null, settingsHandler.SettingsData), "20240002");
            // A reference into the host's live state, so changes made over HTTP show up on it
            // directly.
            Device stored = portal.State.FindDevice("20240002");
            var raised = new List<string>();
            ((INotifyPropertyChanged)tetra3).PropertyChanged += (_, e) => raised.Add(e.PropertyName);

            // The operator indexes used below depend on this listing order.
            Assert.That(operators.Select(o => o.fullName), Is.EqualTo(new[] { "Ada Okafor", "Ben Lindqvist", "Chloe Marsh" }));
            // Assign, change and unassign must run in this order, because each step starts from
            // the state the previous one left on the host.
            Assert.That(await operatorServices.AssignDeviceTask(tetra3, operators[1].id), Is.True);
            Assert.That((tetra3.OperatorAssigned, stored.AssignedOperatorId), Is.EqualTo((true, operators[1].id)));
            Assert.That(await operatorServices.ChangeAssignmentTask(tetra3, operators[2].id), Is.True);
            Assert.That(stored.AssignedOperatorId, Is.EqualTo(operators[2].id));
            Assert.That(await operatorServices.UnAssignDeviceTask(tetra3), Is.True);
            // Unassigning sets the stored id to null, not to an empty Guid.
            Assert.That((tetra3.OperatorAssigned, stored.AssignedOperatorId), Is.EqualTo((false, (Guid?)null)));
            // As the operator dialog refreshes: the row's operator button re-reads the record.
            await operatorServices.GetDeviceDataFromPortal(tetra3);
            // Reading the record again clears the operator name and raises PropertyChanged for
            // DeviceRecord, which is how a bound view learns the record changed.
            Assert.That((tetra3.DeviceRecord.AssignedOperatorName, raised.Contains(nameof(IPortableDevice.DeviceRecord))), Is.EqualTo(((string)null, true)));
        }

        [Test]
        public async Task DeviceTypesBusinessUnitsAndTheUsersInfoComeFromThePortal()
        {
            List<GetDeviceTypeDto> types = await portalManager.GetDeviceTypes();
            // BusinessUnitHelper flattens the org structure into a list whose order is asserted
            // below.
            List<BusinessUnitDto> units = await new BusinessUnitHelper().GetListOfBusinessUnits(await portalManager.GetOrgStructure());
            PortalOperationStatus userInfoStatus = await portalManager.GetUserInfo();

            Assert.That(types.Select(t => t.name), Does.Contain("Gasman").And.Contain("T4"));
            Assert.That(units.Select(u => u.name), Is.EqualTo(new[] { "Northfield Utilities", "North Region", "Harbour Depot", "South Region" }));
            Assert.That(userInfoStatus, Is.EqualTo(PortalOperationStatus.Completed));
            // These values were written onto the shared login by the GetUserInfo call above.
            Assert.That(adB2CLogin.userInfo.user.userScope, Is.EqualTo("BusinessUnitScope"));
            Assert.That(adB2CLogin.userInfo.user.customerId, Is.EqualTo(portal.State.Customer.Id));
            Assert.That(adB2CLogin.userInfo.authority.First().permissions, Does.Contain("device.write"));
        }

        [Test]
        public async Task AnOnboardedDeviceIsFoundOnThePortalAfterwards()
        {
            // GetUserInfo supplies the customerId for the AddDevice payload. settings is the same
            // object the device holds, so setting CustomerId here changes it for the device too.
            await portalManager.GetUserInfo();
            IAppSettings settings = settingsHandler.SettingsData;
            settings.CustomerId = adB2CLogin.userInfo.user.customerId;
            // Index 2 of the flattened list is the unit asserted as the device's business unit at
            // the end of the test.
            BusinessUnitDto unit = (await new BusinessUnitHelper().GetListOfBusinessUnits(await portalManager.GetOrgStructure()))[2];
            // Looked up before onboarding, while the portal does not have this serial.
            IPortableDevice gasPro = await LookUp(new PortableGasPro(events, null, settings), "20240004");

            // As ShellViewModel builds the payload for onboarding.
            PortalOperationStatus status = await portalManager.AddDevice(new AddDeviceDto
            {
                deviceTypeId = (await portalManager.GetDeviceTypes()).First(t => t.name == PortableProductType.Gaspro.ToString()).id,
                customerId = settings.CustomerId,
                businessUnitId = unit.id,
                serialNumber = gasPro.SerialNumber,
                businessUnitName = unit.name
            });
            // The record is read again so the device shows the onboarded state.
            await operatorServices.GetDeviceDataFromPortal(gasPro);

            Assert.That(status, Is.EqualTo(PortalOperationStatus.Completed));
            Assert.That((gasPro.DevicePresentOnPortal, gasPro.DeviceRecord.IsDeviceOnPortal), Is.EqualTo((true, true)));
            Assert.That(gasPro.V2DevicePortalData.deviceType, Is.EqualTo("Gaspro"));
            Assert.That(gasPro.DeviceRecord.BusinessUnit, Is.EqualTo("Harbour Depot"));
        }

        [Test]
        public async Task SignOutClearsTheUsersTokenAndDetails()
        {
            // Fills userInfo first, so that the sign-out can be seen clearing it.
            await portalManager.GetUserInfo();

            bool signedOut = await V2.LogoutCurrentUser();

            Assert.That(signedOut, Is.True);
            Assert.That(AppGlobals.UserAccessToken, Is.Null);
            Assert.That(adB2CLogin.userInfo.user.fullName, Is.Null);
        }

        [Test]
        public async Task ADeviceWithNothingReadSendsNothing()
        {
            // Only looked up, never read from the device, so it holds no event log and no
            // calibration dates to send.
            IPortableDevice gasman = await LookUp(new PortableGasman(events, null, settingsHandler.SettingsData), "20240001");

            Assert.That(await V2.UploadEventLog(gasman), Is.EqualTo(PortalOperationStatus.NoDataToUpdate));
            Assert.That(await portalManager.UploadCalDates(gasman), Is.EqualTo(PortalOperationStatus.NoDataToUpdate));
            // Both calls returned before any request reached the host.
            Assert.That(portal.State.FindDevice("20240001").Uploads, Is.Empty);
        }

        [Test]
        public async Task AnOperatorThePortalDoesNotKnowIsNotAssigned()
        {
            IPortableDevice tetra3 = await LookUp(new PortableTetra3(events, null, settingsHandler.SettingsData), "20240002");

            // A new random id that the host does not know.
            bool assigned = await operatorServices.AssignDeviceTask(tetra3, Guid.NewGuid());

            Assert.That(assigned, Is.False);
            Assert.That(tetra3.OperatorAssigned, Is.False);
            // After the refusal, neither the device nor the host's record has changed.
            Assert.That(portal.State.FindDevice("20240002").AssignedOperatorId, Is.Null);
        }
    }
}
