using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AlveRio.Interfaces;
using AlveRio.PortalCommunication;
using AlveRio.V2.Helpers;
using ConnectCore;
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
        private static AzureAdB2CLogin adB2CLogin;
        private PortalHost portal;
        private AppSettingsHandler settingsHandler;
        private GenericPortalManager portalManager;
        private GenericOperatorServices operatorServices;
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
            portal = await PortalHost.StartAsync();
            settingsHandler = new AppSettingsHandler(new AppSettings(), Path.Combine(TestDataHome.Folder, Guid.NewGuid() + ".json"));
            settingsHandler.SettingsData.PortalURLs = new List<string> { "http://127.0.0.1:9", portal.Url };
            IAppSettings copy = settingsHandler.SettingsData.GetDeepCopy();
            copy.SelectedPortalURL = 1;
            settingsHandler.UpdateSettings(copy);
            AppGlobals.UserAccessToken = "user-token";

            portalManager = new GenericPortalManager(settingsHandler, adB2CLogin);
            operatorServices = new GenericOperatorServices(settingsHandler, new PortalManager(settingsHandler), new V2PortalManager(settingsHandler, adB2CLogin));
        }

        [TearDown]
        public async Task StopPortal()
        {
            await portal.DisposeAsync();
        }

        [Test]
        public async Task DeviceTypesBusinessUnitsAndTheUsersInfoComeFromThePortal()
        {
            List<GetDeviceTypeDto> types = await portalManager.GetDeviceTypes();
            List<BusinessUnitDto> units = await new BusinessUnitHelper().GetListOfBusinessUnits(await portalManager.GetOrgStructure());
            PortalOperationStatus userInfoStatus = await portalManager.GetUserInfo();

            Assert.That(types.Select(t => t.name), Does.Contain("Gasman").And.Contain("T4"));
            Assert.That(units.Select(u => u.name), Is.EqualTo(new[] { "Northfield Utilities", "North Region", "Harbour Depot", "South Region" }));
            Assert.That(userInfoStatus, Is.EqualTo(PortalOperationStatus.Completed));
            Assert.That(adB2CLogin.userInfo.user.userScope, Is.EqualTo("BusinessUnitScope"));
            Assert.That(adB2CLogin.userInfo.user.customerId, Is.EqualTo(portal.State.Customer.Id));
            Assert.That(adB2CLogin.userInfo.authority.First().permissions, Does.Contain("device.write"));
        }

        [Test]
        public async Task SignOutClearsTheUsersTokenAndDetails()
        {
            await portalManager.GetUserInfo();

            bool signedOut = await V2.LogoutCurrentUser();

            Assert.That(signedOut, Is.True);
            Assert.That(AppGlobals.UserAccessToken, Is.Null);
            Assert.That(adB2CLogin.userInfo.user.fullName, Is.Null);
        }

        [Test]
        public async Task AnUnreachablePortalGivesErrorsAndEmptyAnswersWithoutThrowing()
        {
            settingsHandler.SettingsData.PortalURLs[1] = "http://127.0.0.1:9";

            Assert.That(await operatorServices.GetOperatorsList(), Is.Empty);
            Assert.That(await portalManager.GetUserInfo(), Is.EqualTo(PortalOperationStatus.Error));
            Assert.That(await portalManager.AddDevice(new AddDeviceDto { serialNumber = "20240004" }), Is.EqualTo(PortalOperationStatus.Error));
        }
    }
}
