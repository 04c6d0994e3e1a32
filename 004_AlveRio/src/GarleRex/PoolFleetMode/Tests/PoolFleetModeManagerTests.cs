/*
 * Drives PoolFleetModeManager through rapid assignment against a local portal host. Operator IDs
 * are entered as events, and the portal's stored assignments are checked directly in its state.
 * StartInMode builds everything for one portal: index 1 uses the V2 operator services, and index 0
 * uses the V1.5 ones after signing in. It scans the demo devices with one fake timer tick,
 * connects them with the Tetra3 first, looks the Tetra3 up on the portal, marks its tasks complete
 * and publishes the operators list. Assignment feedback is queued as it arrives, so tests take it
 * in order with a time limit.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AlveRio.Devices;
using AlveRio.Interfaces;
using AlveRio.PortalCommunication;
using AlveRio.Services;
using AlveRio.V2;
using AlveRio.WorkFlow;
using AlveRio.WorkFlow.Tests;
using ConnectCore;
using ConnectCore.Interfaces;
using EvneLia.Helpers;
using GarviLix.WorkFlow;
using NUnit.Framework;
using PortalServer;
using Prism.Events;
using Prism.Unity;

namespace GarleRex.PoolFleetMode.Tests
{
    /// <summary>
    /// Rapid assignment as ShellViewModel wires it: the demo devices through DeviceManager, the
    /// operator services App registers, and the operators list TopBarViewModel publishes at
    /// sign-in, against the portal stand-in. The Tetra3 demo device (on the portal, unassigned)
    /// is marked as the physical device pool-fleet mode takes.
    /// </summary>
    [TestFixture]
    public class PoolFleetModeManagerTests
    {
        private PortalHost _portal;
        private IEventAggregator _events;
        private IAppSettingsHandler _settingsHandler;
        private IGenericOperatorServices _operatorServices;
        private DeviceManager _deviceManager;
        private PoolFleetModeManager _manager;
        private List<IPortableDevice> _devices;
        private BlockingCollection<AssignmentInfo> _feedback;

        /// <summary>
        /// 20240002 is the Tetra3's serial; Single fails unless exactly one device has it.
        /// </summary>
        private IPortableDevice Tetra3 => _devices.Single(d => d.SerialNumber == "20240002");

        private async Task StartInMode(int selectedPortalUrl)
        {
            _portal = await PortalHost.StartAsync();
            UnityContainerExtension container = DemoApp.Build();
            // The portal and operator services are registered as singletons on the demo container,
            // so the manager and the test share one instance of each.
            container.RegisterSingleton<AzureAdB2CLogin>();
            container.RegisterSingleton<IV2PortalManager, V2PortalManager>();
            container.RegisterSingleton<IPortalManager, PortalManager>();
            container.RegisterSingleton<IGenericOperatorServices, GenericOperatorServices>();
            _events = container.Resolve<IEventAggregator>();
            _settingsHandler = container.Resolve<IAppSettingsHandler>();
            // The mode is changed on a deep copy and passed to UpdateSettings, which replaces the
            // live values, as AppSettingsHandlerTests shows.
            IAppSettings copy = _settingsHandler.SettingsData.GetDeepCopy();
            copy.SelectedPortalURL = selectedPortalUrl;
            copy.PoolFleetMode = true;
            _settingsHandler.UpdateSettings(copy);
            // Both URL entries point at the local host, so either index reaches it; this is set on
            // the live settings after the update.
            _settingsHandler.SettingsData.PortalURLs = new List<string> { _portal.Url, _portal.Url };
            AppGlobals.UserAccessToken = "user-token";
            if (selectedPortalUrl == 0)
            {
                // The V1.5 routes answer 401 without a session token from the login route, so
                // index 0 signs in first.
                var (signedIn, _, _) = await container.Resolve<IPortalManager>().V15AuthenticateUser("supervisor", "Harbour#2024");
                Assert.That(signedIn);
            }
            _operatorServices = container.Resolve<IGenericOperatorServices>();
            _deviceManager = new DeviceManager(container, _events, _settingsHandler.SettingsData, container.Resolve<PortableDeviceFactory>());
            _manager = new PoolFleetModeManager(_events, _settingsHandler, _operatorServices, _deviceManager);
            _feedback = new BlockingCollection<AssignmentInfo>();
            _events.GetEvent<AssignmentFeedbackReceived>().Subscribe(_feedback.Add);

            var timer = new FakeTimer();
            // The scanner shares the manager's set of ports in process, and one fake tick fills
            // DeviceCandidates.
            var scanner = new PortableDeviceScanner(_events, container.Resolve<IPortableCommunicator>(), _settingsHandler.SettingsData, timer, _deviceManager.COMPortsInProcess);
            timer.ElapseTime();
            _devices = new List<IPortableDevice>();
            // Sorting on a 0/1 key puts the Tetra3 first, so it is created and made ready before
            // the other devices are connected.
            foreach (var candidate in scanner.DeviceCandidates.OrderBy(c => c.SerialNumber == "20240002" ? 0 : 1))
            {
                IPortableDevice device = await _deviceManager.CreateSingleDevice(candidate);
                _devices.Add(device);
                if (device.SerialNumber == "20240002")
                {
                    // The Tetra3 is looked up on the portal and finishes its tasks before the
                    // other devices are connected.
                    device.DeviceType = PortableDeviceType.Physical;
                    // Index 1 uses the V2 lookup and index 0 the V1.5 one, matching the portal
                    // that was set up.
                    if (selectedPortalUrl == 1)
                    {
                        await _operatorServices.GetDeviceDataFromPortal(device);
                    }
                    else
                    {
                        await _operatorServices.V15GetDeviceDataFromPortal(device);
                    }
                    // Announcing its tasks complete is what makes the Tetra3 a free device for
                    // assignment in these tests.
                    _events.GetEvent<DeviceAllTasksComplete>().Publish(device);
                }
            }
            // Published as sign-in would, from the list call that matches the portal version.
            _events.GetEvent<GetOperatorsEvent>().Publish(selectedPortalUrl == 1
                ? await _operatorServices.GetOperatorsList()
                : await _operatorServices.V15GetOperatorsList());
        }

        [TearDown]
        public async Task StopPortal()
        {
            // Confirmation timers are disposed so none fires after the test; the null check covers
            // a setup that failed before devices were listed.
            foreach (var device in _devices ?? new List<IPortableDevice>()) device.DeviceAssignmentConfirmationTimer?.Dispose();
            if (_portal != null)
            {
                await _portal.DisposeAsync();
            }
        }

        private AssignmentInfo NextFeedback()
        {
            // Waits up to 10 seconds for the next queued feedback, and fails the test rather than
            // hanging when none comes.
            Assert.That(_feedback.TryTake(out AssignmentInfo info, TimeSpan.FromSeconds(10)), "no assignment feedback");
            return info;
        }

        [Test]
        public async Task AnEnteredOperatorIdQueuesTheFreeDeviceAndConfirmingAssignsIt()
        {
            await StartInMode(1);

            // Entering a known operator ID queues the only free device and raises a confirmation
            // that names its serial.
            _events.GetEvent<OperatorIdEnteredEvent>().Publish("OP-102");

            Assert.That(Tetra3.DeviceQueuedInPoolFleetMode && Tetra3.IsOperatorIdScanned && Tetra3.RaiseConfirmationMessage);
            Assert.That(Tetra3.ScannedOperatorDetails.uniqueId, Is.EqualTo("OP-102"));
            Assert.That(Tetra3.ConfirmationMessage, Does.Contain("20240002"));

            _events.GetEvent<AssignmentConfirmed>().Publish(Tetra3);

            AssignmentInfo feedback = NextFeedback();
            Assert.That(feedback.MessageType, Is.EqualTo("Info"), feedback.Message);
            Assert.That(Tetra3.OperatorAssigned && !Tetra3.DeviceQueuedInPoolFleetMode && !Tetra3.RaiseConfirmationMessage);
            Assert.That(_deviceManager.HealthyDevicesForPoolFleetMode, Does.Not.Contain(Tetra3));
            // The assignment is read back from the portal's own state, not from the device.
            Assert.That(_portal.State.Devices.Single(d => d.SerialNumber == "20240002").AssignedOperatorId,
                Is.EqualTo(Guid.Parse("a0000000-0000-4000-8000-000000000002")));
        }

        [Test]
        public async Task NegatingOrLettingTheTimerRunOutFreesTheDeviceWithoutAssigningIt()
        {
            await StartInMode(1);
            _events.GetEvent<OperatorIdEnteredEvent>().Publish("OP-102");

            // Negating frees the device, so it is again among the healthy devices and can be
            // queued once more.
            _events.GetEvent<AssignmentNegated>().Publish(Tetra3);

            Assert.That(Tetra3.RaiseAssignmentCancellationMessageByUser && !Tetra3.DeviceQueuedInPoolFleetMode && !Tetra3.IsOperatorIdScanned);
            Assert.That(_deviceManager.HealthyDevicesForPoolFleetMode, Does.Contain(Tetra3));

            // A one-second timeout makes the confirmation timer run out well within the 5-second
            // wait below.
            _manager.ConfirmationTimeoutSeconds = 1;
            _events.GetEvent<OperatorIdEnteredEvent>().Publish("OP-103");
            Assert.That(Tetra3.DeviceQueuedInPoolFleetMode);
            Assert.That(() => Tetra3.RaiseAssignmentCancellationByTimerMessage, Is.True.After(5000, 100));
            Assert.That(!Tetra3.DeviceQueuedInPoolFleetMode && !Tetra3.RaiseConfirmationMessage && !Tetra3.OperatorAssigned);

            // A confirmation that comes after the cancellation assigns nothing.
            _events.GetEvent<AssignmentConfirmed>().Publish(Tetra3);
            Assert.That(_portal.State.Devices.Single(d => d.SerialNumber == "20240002").AssignedOperatorId, Is.Null);
        }

        [Test]
        public async Task AnUnknownOperatorIdAndAnIdWithNoFreeDeviceAreReportedAsErrors()
        {
            await StartInMode(1);

            _events.GetEvent<OperatorIdEnteredEvent>().Publish("OP-999");
            Assert.That(NextFeedback().MessageType, Is.EqualTo("Error"));

            // The first ID takes the only free device, so the second finds none and gets an error,
            // while the Tetra3 keeps the first operator.
            _events.GetEvent<OperatorIdEnteredEvent>().Publish("OP-102");
            _events.GetEvent<OperatorIdEnteredEvent>().Publish("OP-103");
            AssignmentInfo noDevice = NextFeedback();
            Assert.That(noDevice.MessageType, Is.EqualTo("Error"));
            Assert.That(noDevice.Message, Does.Contain("No device"));
            Assert.That(Tetra3.ScannedOperatorDetails.uniqueId, Is.EqualTo("OP-102"));
        }

        [Test]
        public async Task OnTheV15PortalTheOperatorIsLookedUpByItsOperatorIdAndAssigned()
        {
            await StartInMode(0);

            _events.GetEvent<OperatorIdEnteredEvent>().Publish("OP-103");
            // The entered ID is matched to the operator record whose numeric OperatorId is 103.
            Assert.That(Tetra3.ScannedOperatorInPoolFleetMode.OperatorId, Is.EqualTo(103));

            _events.GetEvent<AssignmentConfirmed>().Publish(Tetra3);

            AssignmentInfo feedback = NextFeedback();
            Assert.That(feedback.MessageType, Is.EqualTo("Info"), feedback.Message);
            Assert.That(_portal.State.Devices.Single(d => d.SerialNumber == "20240002").AssignedOperatorId,
                Is.EqualTo(Guid.Parse("a0000000-0000-4000-8000-000000000003")));
        }
    }
}
