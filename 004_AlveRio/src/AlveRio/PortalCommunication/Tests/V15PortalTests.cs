using System;
using System.IO;
using System.Threading.Tasks;
using AlveRio.PortalCommunication;
using EvneLia.Helpers;
using NUnit.Framework;
using PortalServer;

namespace AlveRio.PortalCommunication.Tests
{
    /// <summary>
    /// The V1.5 portal jobs in V1.5 mode (SelectedPortalURL 0) against the portal stand-in.
    /// </summary>
    [TestFixture]
    public class V15PortalTests
    {
        private PortalHost portal;
        private AppSettingsHandler settingsHandler;
        private string settingsFile;

        [SetUp]
        public async Task StartPortal()
        {
            portal = await PortalHost.StartAsync();
            settingsFile = Path.Combine(TestDataHome.Folder, Guid.NewGuid() + ".json");
            settingsHandler = new AppSettingsHandler(new AppSettings(), settingsFile);
            settingsHandler.SettingsData.SelectedPortalURL = 0;
            settingsHandler.SettingsData.PortalURLs[0] = portal.Url;
            AppGlobals.V15SessionToken = null;
        }

        [TearDown]
        public async Task StopPortal()
        {
            await portal.DisposeAsync();
        }

        [Test]
        public async Task SignInRefusesAWrongPasswordWithThePortalsMessageThenSignsInAndOut()
        {
            IPortalManager login = new PortalManager(settingsHandler);

            var refused = await login.V15AuthenticateUser("supervisor", "wrong");
            var accepted = await login.V15AuthenticateUser("supervisor", "Harbour#2024");

            Assert.That(refused, Is.EqualTo((false, "", "Invalid user name or password.")));
            Assert.That(accepted, Is.EqualTo((true, "Sam Patel", "")));
            Assert.That(portal.State.Sessions, Has.Count.EqualTo(1));
            Assert.That(await login.V15LogoutCurrentUser(), Is.True);
            Assert.That(portal.State.Sessions, Is.Empty);
            Assert.That((await login.V15GetOperatorsList()).AvailableOperators, Is.Empty);
        }
    }
}
