/*
 * Connects the application's services at startup and reacts to device and portal events published
 * through the Prism event aggregator. The constructor stores the injected services, subscribes
 * handlers, starts a background update check, builds the device and pool-fleet managers, and
 * starts the device scanner and the pending-upload scanner. A found device goes through
 * ProcessNewlyFoundDevices: it is created, its portal record is fetched, its operator may be
 * unassigned, its type id and onboarding flags are set, and then its extraction life cycle starts.
 * When extraction ends, UploadEventLogsCalDates uploads the device's data, writes its log files
 * and starts its poll timer. AppIsUsingV2Portal chooses between the V2 and V15 portal calls
 * throughout.
 */
using GarleRex.PoolFleetMode;
using GarleRex.PoolFleetMode.Interfaces;
using GarleRex.WPF.Modules;
using EvneLia;
using EvneLia.Helpers;
using AlveRio.Interfaces;
using AlveRio.Devices;
using AlveRio.PortalCommunication;
using AlveRio.Services;
using AlveRio.V2;
using AlveRio.WorkFlow;
using ConnectCore;
using ConnectCore.Interfaces;
using Prism.Events;
using Prism.Ioc;
using Prism.Unity;
using Squirrel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using NLog;
using AlveRio.Core;

namespace Shell.ViewModels
{
    /// <summary>
    /// Holds no UI state of its own. Prism's Subscribe without a ThreadOption delivers on the
    /// publisher's thread, so each handler below runs on the thread that published its event. That
    /// can be a scanner timer or one of the Task.Run bodies started here.
    /// </summary>
    public class ShellViewModel
    {
        ///<summary>Gets and sets DeviceMaster List</summary>
        public ConcurrentBag<IPortableDevice> DeviceMasterList { get => _deviceMasterList; private set => _deviceMasterList = value; }

        /// <summary>
        /// Gets and sets Device Types
        /// </summary>
        public List<GetDeviceTypeDto> DeviceTypes { get => _deviceTypes; set => _deviceTypes = value; }

        /// <summary>
        /// NLog logger named after this class. It is created before the constructor's try block so
        /// that the catch can always log.
        /// </summary>
        private readonly Logger applicationLogger;
        /// <summary>
        /// Static, so it is shared by every instance and holds the aggregator passed to the most
        /// recent constructor call. All subscriptions and publishes in this class go through it.
        /// </summary>
        private static IEventAggregator _eventAggregator;

        /// <summary>
        /// Stored for the pending-upload manager, which is built from it in the constructor.
        /// </summary>
        private PortableDeviceFactory _deviceFactory;
        /// <summary>
        /// Settings object read at call time by almost every handler: the portal version, pool
        /// fleet mode, onboarding switches, scan period, customer and business unit.
        /// </summary>
        private IAppSettings _appSettings;
        private IPortableCommunicator _portableCommunicator;
        /// <summary>
        /// Polls on its own timer and publishes DevicesFoundEvent. ProcessNewlyFoundDevices then
        /// reads the scanner's DeviceCandidates.
        /// </summary>
        private PortableDeviceScanner _deviceScanner;
        /// <summary>
        /// Publishes PendingLogsFoundEvent. ProcessPendingUploadFiles then reads its
        /// PendingLogFileCandidates.
        /// </summary>
        private PendingUploadFileScanner _pendingUploadScanner;
        private IContainerProvider diContainer;

        /// <summary>
        /// Owns DevicesInProcess, the pool-fleet removed and lost lists, and the COM ports in use.
        /// Nearly every handler looks devices up through it.
        /// </summary>
        private IDeviceManager _deviceManager;
        /// <summary>
        /// Assigned in the constructor only; nothing else in this class reads it.
        /// </summary>
        private IPoolFleetModeManager _poolFleetModeManager;
        /// <summary>
        /// Creates devices from leftover log files. Its PendingDevicesInProcess is the second place
        /// GetDevice searches.
        /// </summary>
        private IPendingUploadFileManager _pendingUploadManager;
        private cloudStorageDownloader _portalStorageAccount;
        private IUpdateManager _updateManager;
        /// <summary>
        /// Assign and unassign calls come in a V2 form and a V15 form. The V15 form also takes the
        /// operator's primary id.
        /// </summary>
        private IGenericOperatorServices _operatorServices;
        /// <summary>
        /// One static SHA256 instance, created once and used by GetHashSha256.
        /// </summary>
        private static readonly SHA256 Sha256 = SHA256.Create();
        /// <summary>
        /// Backing field of DeviceMasterList. The constructor sets it to an empty ConcurrentBag.
        /// </summary>
        private ConcurrentBag<IPortableDevice> _deviceMasterList;
        /// <summary>
        /// Filled only by GetDeviceTypesFromPortal, and only on the V2 portal. It stays null until
        /// that background fetch returns a value.
        /// </summary>
        private List<GetDeviceTypeDto> _deviceTypes;
        /// <summary>
        /// Static path built once, when the type is initialised: a GarleRexReleases folder under
        /// the current user's Documents folder.
        /// </summary>
        public static string localDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "GarleRexReleases");
        /// <summary>
        /// Portal gateway set once in the constructor. Methods prefixed V15 are used when
        /// AppIsUsingV2Portal is false; the unprefixed ones are used otherwise.
        /// </summary>
        private readonly IGenericPortalManager _genericPortalManager;
        /// <summary>
        /// Supplies the logged-in user's authority list, whose permissions UpdateDeviceStatus
        /// checks.
        /// </summary>
        private AzureAdB2CLogin _azureAdB2CLogin;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="eventAggregator">Event Aggregator object</param>
        /// <param name="comm">USB port enumerator</param>
        /// <param name="appSettingsHandler">Settings handle object</param>
        /// <param name="deviceFactory">To create device objects</param>
        /// <param name="genericPortalManager">To provide access to V2 or V15 portal manager</param>
        /// <param name="genericOperatorServices">To provide access to V2 or V15 operator services class</param>
        /// <param name="azureAdB2CLogin">contains current user info</param>
        public ShellViewModel(IEventAggregator eventAggregator, IPortableCommunicator comm,
            IAppSettingsHandler appSettingsHandler, PortableDeviceFactory deviceFactory, IGenericPortalManager genericPortalManager,
            IGenericOperatorServices genericOperatorServices, AzureAdB2CLogin azureAdB2CLogin)
        {

            // Created outside the try so that a failure anywhere in setup can still be logged by
            // the catch at the end.
            applicationLogger = LogManager.GetCurrentClassLogger();
            // Any exception during setup is logged and swallowed, so the object is still
            // constructed. Subscriptions made before the failure stay active, while fields
            // assigned after it keep their defaults.
            try
            {
                _portableCommunicator = comm;
                _eventAggregator = eventAggregator;
                // Only the SettingsData object is kept. The handler itself is passed on to the
                // pool-fleet manager further down.
                _appSettings = appSettingsHandler.SettingsData;
                _deviceFactory = deviceFactory;
                _azureAdB2CLogin = azureAdB2CLogin;

                _genericPortalManager = genericPortalManager;
                _operatorServices = genericOperatorServices;

                // Created before any subscription, so DeviceMasterList is never null once the
                // constructor has passed this point.
                _deviceMasterList = new();

                // The null-conditional returns null instead of throwing when there is no entry
                // assembly, for example under some test hosts. A null is then what gets logged
                // below.
                var appVersion = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version;

                // Logging
                GlobalDiagnosticsContext.Set("Application Name", "GarleRex App");
                // GlobalDiagnosticsContext values are process-wide, so every NLog layout can
                // include the name and version on every log line.
                GlobalDiagnosticsContext.Set("Version", appVersion);
                applicationLogger.Info("Instantiating ShellVM");

                // The @ prefix asks NLog to serialise the Version object structurally instead of
                // calling ToString on it.
                applicationLogger.Info("Application version is {@value1}", appVersion);

                // Get the Application instance
                diContainer = (Application.Current as PrismApplication)?.Container;

                // Subscribe for new device found event
                _eventAggregator.GetEvent<DevicesFoundEvent>().Subscribe(ProcessNewlyFoundDevices);

                // Subscribe for pending upload files event
                _eventAggregator.GetEvent<PendingLogsFoundEvent>().Subscribe(ProcessPendingUploadFiles);

                // Subscribe for Event Progress events
                _eventAggregator.GetEvent<EventLogsParsingCompleted>().Subscribe(ProcessEventLogs);
                // Handlers for the single-item completion events. Each one looks up the device by
                // GUID, refreshes its portal record if needed, and uploads one kind of data.
                _eventAggregator.GetEvent<ReadCalDueCompleted>().Subscribe(ProcessCalDue);
                // Last-calibrated completion reuses the same combined calibration-date upload as
                // calibration-due; see ProcessLastCal.
                _eventAggregator.GetEvent<ReadLastCalCompleted>().Subscribe(ProcessLastCal);

                // Subscribe for Data log events
                _eventAggregator.GetEvent<DataLogsParsingCompleted>().Subscribe(ProcessDataLogs);

                // Device configuration completion; handled by ProcessDeviceConfig.
                _eventAggregator.GetEvent<DeviceConfigCompleted>().Subscribe(ProcessDeviceConfig);

                // Subscribe for device lost event, only for active devices
                _eventAggregator.GetEvent<DeviceDisconnected>()
                    .Subscribe(ProcessDisconnectedDevice);

                // Subscribe for device changed event, only for active devices
                _eventAggregator.GetEvent<DeviceChangedEvent>()
                    .Subscribe(ProcessDeviceChangedEvent);

                // Fired when all extraction tasks for a device have finished. It drives the main
                // upload, log-file and poll-timer sequence in UploadEventLogsCalDates.
                _eventAggregator.GetEvent<AllExtractionTasksCompleted>()
                    .Subscribe(UploadEventLogsCalDates);

                // Login and logout. The device manager is told first, then pool-fleet unassignment
                // may run.
                _eventAggregator.GetEvent<AuthStatusChanged>()
                    .Subscribe(HandleAuthChanged);


                // A device removed under pool fleet mode is first parked in a removed list. When
                // its timer expires it may be declared lost.
                _eventAggregator.GetEvent<DeviceRemovedInPoolFleetMode>().Subscribe(ProcessRemovedDevicesInPoolFleetMode);
                _eventAggregator.GetEvent<DeviceRemovedInPoolFleetModeTimerExpired>().Subscribe(ProcessDeviceRemovedTimerExpired);

                // Runs whenever the pool-fleet setting changes. UnassignConnectedDevices re-reads
                // the flag, so it acts only when the mode is on at that moment.
                _eventAggregator.GetEvent<PoolFleetModeSettingChangedEvent>().Subscribe(UnassignConnectedDevices);

                // An inactive device triggers a reactivation attempt on the portal, provided the
                // user holds the needed permission.
                _eventAggregator.GetEvent<DeviceIsInactive>().Subscribe(UpdateDeviceStatus);

                // Switching onboarding on marks live devices and then runs the manual and
                // automatic sweeps.
                _eventAggregator.GetEvent<DeviceOnboardingTurnedOnEvent>().Subscribe(DeviceOnboardingOnHandler);
                _eventAggregator.GetEvent<DeviceOnboardingTurnedOffEvent>().Subscribe(DeviceOnboardingOffHandler);
                // Onboarding being disallowed is treated the same as switching it off: every
                // device's onboarding flags are cleared.
                _eventAggregator.GetEvent<DeviceOnboardingNotAllowedEvent>().Subscribe(DeviceOnboardingOffHandler);
                _eventAggregator.GetEvent<AutomaticDeviceOnboardingTurnedOnEvent>().Subscribe(AutomaticDeviceOnboardingOnHandler);
                // These two resolve to the parameterless overloads, which sweep every device
                // rather than handling a single one.
                _eventAggregator.GetEvent<ManualDeviceOnboardingTurnedOnEvent>().Subscribe(ManualDeviceOnboardingOnHandler);

                // The automatic path publishes this event from StartAutomaticDeviceOnboardingTask,
                // so building the payload leads straight to the portal add below.
                _eventAggregator.GetEvent<DeviceOnboardingPayloadCreatedEvent>().Subscribe(StartDeviceOnboardingTask);


                // Check for updates
                var appUpdateManager = new AppUpdateManager(_appSettings);

                // Squirrel install hooks. Install and uninstall add or remove Desktop and Start
                // Menu shortcuts, and every run sets the AppUserModelId. The two null arguments
                // leave those lifecycle hooks without a handler.
                SquirrelAwareApp.HandleEvents(OnAppInstall, null, null, OnAppUninstall, OnAppRun);

                // The update check is fire-and-forget, so the constructor does not wait for the
                // network. Exceptions from UpdateApp are not observed here.
                _ = Task.Run(async () =>
                {
                    await appUpdateManager.UpdateApp();
                });

                // Create a device handler to manage new and lost devices
                _deviceManager = new DeviceManager(diContainer, _eventAggregator, _appSettings, deviceFactory);

                // Create operator detail handler
                _poolFleetModeManager = new PoolFleetModeManager(_eventAggregator, appSettingsHandler, _operatorServices, _deviceManager);

                // Scan period in milliseconds, taken from settings. This timer is handed to the
                // device scanner below.
                ITimer timer  = new RenrirenTimer(_appSettings.ScanningTimerms);

                // Create a device scanner to look for new devices
                _deviceScanner = new PortableDeviceScanner(_eventAggregator,_portableCommunicator, _appSettings, timer, _deviceManager.COMPortsInProcess);
                // Started only after the device manager exists, because the scanner shares that
                // manager's COMPortsInProcess collection, so both work on the same set.
                _deviceScanner.Start();

                // Twice the device scan period; for example, 3000 ms in settings gives a
                // pending-file scan every 6000 ms.
                ITimer pendingTimer = new RenrirenTimer(_appSettings.ScanningTimerms * 2);
                // Create a event file pending upload scanner to look for old event logs
                _pendingUploadManager = new PendingUploadFileManager( _eventAggregator, _appSettings, _deviceFactory);
                // Shares the manager's PendingFilesInProcess collection with the scanner, in the
                // same way as the COM port collection above.
                _pendingUploadScanner = new PendingUploadFileScanner(_eventAggregator, pendingTimer, _pendingUploadManager.PendingFilesInProcess);

                // Get device types
                if(_appSettings.AppIsUsingV2Portal)
                    _ = Task.Run(async () =>
                    {
                        // Not awaited, and only run on V2. A device found before this returns sees
                        // DeviceTypes as null and skips the type-id mapping in
                        // ProcessNewlyFoundDevices.
                        await GetDeviceTypesFromPortal();
                    });

                // The pending-file scanner starts last, after the device scanner and after the
                // device-type fetch has been queued.
                _pendingUploadScanner.Start();

            }
            catch (Exception problem)
            {
                // Startup continues after this point. Anything not set before the failure stays
                // null.
                applicationLogger.Error(problem, "Some error occurred in starting the app.");
            }
        }

        /// <summary>
        /// Runs on first install only, creating both shortcuts for the current executable.
        /// </summary>
        static void OnAppInstall(SemanticVersion version, IAppTools tools)
        {
            tools.CreateShortcutForThisExe(ShortcutLocation.Desktop | ShortcutLocation.StartMenu);
        }

        /// <summary>
        /// Mirror of OnAppInstall, using the same shortcut locations.
        /// </summary>
        private static void OnAppUninstall(SemanticVersion version, IAppTools tools)
        {
            tools.RemoveShortcutForThisExe(ShortcutLocation.Desktop | ShortcutLocation.StartMenu);
        }

        /// <summary>
        /// Runs on every start. It sets the process AppUserModelId so that the shortcuts created at
        /// install are tied to the running process.
        /// </summary>
        static void OnAppRun(SemanticVersion version, IAppTools tools, bool firstRun)
        {
            tools.SetProcessAppUserModelId();
        }

        /// <summary>
        /// Unassigns operators from every active device once pool fleet mode is on. Devices are
        /// handled one after another, because each await finishes before the next iteration. The
        /// method returns to the publisher at its first await.
        /// </summary>
        private async void UnassignConnectedDevices()
        {
            // Unassign all currently-connected active devices
            foreach (IPortableDevice device in _deviceManager.DevicesInProcess)
            {
                // A fresh message object for each device, so feedback published for one device
                // never carries another device's text.
                AssignmentInfo assignmentInfo = new AssignmentInfo();
                // Both conditions are checked per device. A device with no operator, or pool fleet
                // mode being off, is skipped without any feedback.
                if (device.OperatorAssigned && _appSettings.PoolFleetMode) 
                {
                    if(_appSettings.AppIsUsingV2Portal)
                    {
                        // V2 unassign needs only the device. On success the device's portal data
                        // is reloaded, so its assignment fields match the portal.
                        var isSuccessful = await _operatorServices.UnAssignDeviceTask(device);
                        if (isSuccessful)
                        {
                            await _operatorServices.GetDeviceDataFromPortal(device);
                            assignmentInfo.Message = "Device " + device.SerialNumber + " unassigned";
                            assignmentInfo.MessageType = "Info";
                            _eventAggregator.GetEvent<AssignmentFeedbackReceived>().Publish(assignmentInfo);
                        }
                        else
                        {
                            assignmentInfo.Message = " Failed to unassign Device " + device.SerialNumber;
                            assignmentInfo.MessageType = "Error";
                            _eventAggregator.GetEvent<AssignmentFeedbackReceived>().Publish(assignmentInfo);
                        }
                    }
                    else
                    {
                        // V15 also needs the operator's primary id. It is read from the portal
                        // record the device already holds, so that record must have been loaded
                        // first.
                        var isSuccessful = await _operatorServices.V15UnAssignDeviceTask(device,device.DevicePortalData.deviceDetails.operatorDetails.OperatorPrimaryId);
                        if (isSuccessful)
                        {
                            // V15 refresh after a successful unassign; it plays the same role as
                            // the V2 reload above.
                            await _operatorServices.V15GetDeviceDataFromPortal(device);
                            assignmentInfo.Message = "Device " + device.SerialNumber + " unassigned";
                            assignmentInfo.MessageType = "Info";
                            _eventAggregator.GetEvent<AssignmentFeedbackReceived>().Publish(assignmentInfo);
                        }
                        else
                        {
                            assignmentInfo.Message = " Failed to unassign Device " + device.SerialNumber;
                            assignmentInfo.MessageType = "Error";
                            _eventAggregator.GetEvent<AssignmentFeedbackReceived>().Publish(assignmentInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With onboarding on, every live device is set to AwaitingConfirmation, then the
        /// all-device manual and automatic handlers run once, so each device is sent at most once.
        /// </summary>
        private void DeviceOnboardingOnHandler()
        {
            // Marking a device only happens while the master DeviceOnboarding setting is on. Each
            // marked device ends up AwaitingConfirmation, which is the state the sweeps below
            // select on.
            foreach (IPortableDevice device in _deviceManager.DevicesInProcess)
            {
                if (_appSettings.DeviceOnboarding)
                {
                    device.EnableDeviceOnboarding = true;

                    device.DeviceOnboardingOperationStatus = DeviceOnboardingOperationStatus.AwaitingConfirmation;
                }
            }

            // Each sweep keeps only V2 devices not yet on the portal that are
            // AwaitingConfirmation. Example: with three live devices, one already on the portal,
            // and automatic on, two devices get payloads. The third stays AwaitingConfirmation
            // with onboarding enabled.
            if (_appSettings.DeviceOnboarding)
            {
                if(_appSettings.ManualDeviceOnboarding)
                    ManualDeviceOnboardingOnHandler();

                if (_appSettings.AutomaticDeviceOnboarding)
                    AutomaticDeviceOnboardingOnHandler();
            }
        }

        /// <summary>
        /// Clears all three flags on every live device. DeviceOnboardingOperationStatus is left as
        /// it was.
        /// </summary>
        private void DeviceOnboardingOffHandler()
        {
            foreach (IPortableDevice device in _deviceManager.DevicesInProcess)
            {
                device.EnableDeviceOnboarding = false;
                device.EnableManualDeviceOnboarding = false;
                device.EnableAutomaticDeviceOnboarding = false;
            }
        }

        /// <summary>
        /// Single-device automatic path, called from ProcessNewlyFoundDevices. It sets the flags,
        /// then builds and publishes the portal payload right away.
        /// </summary>
        private void AutomaticDeviceOnboardingOnHandler(IPortableDevice device)
        {
            device.EnableDeviceOnboarding = true;
            device.EnableAutomaticDeviceOnboarding = true;
            device.DeviceOnboardingOperationStatus = DeviceOnboardingOperationStatus.AwaitingConfirmation;

            // Moves the status to InProcess and publishes the payload; StartDeviceOnboardingTask
            // then performs the portal add.
            StartAutomaticDeviceOnboardingTask(device);
        }

        /// <summary>
        /// Sweeps every live device, but only on the V2 portal; on V15 it does nothing.
        /// </summary>
        private void AutomaticDeviceOnboardingOnHandler()
        {
            if (_appSettings.AppIsUsingV2Portal)
            {
                foreach (IPortableDevice device in _deviceManager.DevicesInProcess)
                {
                    if (!device.DeviceRecord.IsDeviceOnPortal)
                    {
                        // Only AwaitingConfirmation devices are picked.
                        // StartAutomaticDeviceOnboardingTask then moves them to InProcess, so
                        // running the sweep again will not send the same device a second time.
                        if (device.DeviceOnboardingOperationStatus == DeviceOnboardingOperationStatus.AwaitingConfirmation)
                        {
                            device.EnableDeviceOnboarding = true;
                            device.EnableAutomaticDeviceOnboarding = true;
                            device.DeviceOnboardingOperationStatus = DeviceOnboardingOperationStatus.AwaitingConfirmation;

                            StartAutomaticDeviceOnboardingTask(device);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Manual variant: it sets the flags and the status only. Unlike the automatic variant, it
        /// builds no payload and publishes nothing.
        /// </summary>
        private void ManualDeviceOnboardingOnHandler(IPortableDevice device)
        {
            device.EnableDeviceOnboarding = true;
            device.EnableManualDeviceOnboarding = true;
            device.DeviceOnboardingOperationStatus = DeviceOnboardingOperationStatus.AwaitingConfirmation;
        }

        /// <summary>
        /// Uses the same V2, not-on-portal and AwaitingConfirmation filter as the automatic sweep,
        /// but only sets flags.
        /// </summary>
        private void ManualDeviceOnboardingOnHandler()
        {
            if (_appSettings.AppIsUsingV2Portal)
            {
                foreach (IPortableDevice device in _deviceManager.DevicesInProcess)
                {
                    if (!device.DeviceRecord.IsDeviceOnPortal)
                    {
                        if (device.DeviceOnboardingOperationStatus == DeviceOnboardingOperationStatus.AwaitingConfirmation)
                        {
                            device.EnableDeviceOnboarding = true;
                            device.EnableManualDeviceOnboarding = true;
                            device.DeviceOnboardingOperationStatus = DeviceOnboardingOperationStatus.AwaitingConfirmation;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles DeviceOnboardingPayloadCreatedEvent by sending the prepared AddDeviceDto to the
        /// portal. Any result other than Completed or Error leaves the device's onboarding status
        /// unchanged.
        /// </summary>
        private async void StartDeviceOnboardingTask(IPortableDevice device)
        {
            device.SetExtractionStatus("Adding device to portal");

            var taskResult = await _genericPortalManager.AddDevice(device.AddDeviceDtoForOnboarding);

            if (taskResult == PortalOperationStatus.Completed)
            {
                device.IsDeviceOnboardingSuccessful = true;
                device.DeviceOnboardingOperationStatus = DeviceOnboardingOperationStatus.Completed;
                device.SetExtractionStatus("Added device to portal");
                
                // The status stays Completed for two seconds and then moves to WindowClosing. The
                // extraction status text set above remains.
                await Task.Delay(2000);
                device.DeviceOnboardingOperationStatus = DeviceOnboardingOperationStatus.WindowClosing;

            }
            else if(taskResult == PortalOperationStatus.Error)
            {
                // On error the status is also set to Completed first. Only after the two-second
                // delay does it become Failed, so Completed alone does not mean success;
                // IsDeviceOnboardingSuccessful tells the two apart.
                device.IsDeviceOnboardingSuccessful = false;
                device.DeviceOnboardingOperationStatus = DeviceOnboardingOperationStatus.Completed;
                device.SetExtractionStatus("Failed to add device to portal");

                await Task.Delay(2000);
                device.DeviceOnboardingOperationStatus = DeviceOnboardingOperationStatus.Failed;
            }
        }

        /// <summary>
        /// The device manager gets the new auth state before any portal call. Unassignment runs
        /// only on login, with pool fleet mode on, for devices that have an operator.
        /// </summary>
        private async void HandleAuthChanged(bool authStatus)
        {
            _deviceManager.UpdateAuthStatus(authStatus);

            if(authStatus && _appSettings.PoolFleetMode)
            {
                foreach (IPortableDevice device in _deviceManager.DevicesInProcess)
                {
                    AssignmentInfo assignmentInfo = new AssignmentInfo();
                    if (device.OperatorAssigned)
                    {
                        // Same V2 and V15 unassign-then-refresh pattern as
                        // UnassignConnectedDevices. Devices are handled in sequence, and each
                        // publishes Info or Error feedback.
                        if (_appSettings.AppIsUsingV2Portal)
                        {
                            var isSuccessful = await _operatorServices.UnAssignDeviceTask(device);
                            if (isSuccessful)
                            {
                                await _operatorServices.GetDeviceDataFromPortal(device);
                                assignmentInfo.Message = "Device " + device.SerialNumber + " unassigned";
                                assignmentInfo.MessageType = "Info";
                                _eventAggregator.GetEvent<AssignmentFeedbackReceived>().Publish(assignmentInfo);
                            }
                            else
                            {
                                assignmentInfo.Message = " Failed to unassign Device " + device.SerialNumber;
                                assignmentInfo.MessageType = "Error";
                                _eventAggregator.GetEvent<AssignmentFeedbackReceived>().Publish(assignmentInfo);
                            }
                        }
                        else
                        {
                            var isSuccessful = await _operatorServices.V15UnAssignDeviceTask(device,device.DevicePortalData.deviceDetails.operatorDetails.OperatorPrimaryId);
                            if (isSuccessful)
                            {
                                await _operatorServices.V15GetDeviceDataFromPortal(device);
                                assignmentInfo.Message = "Device " + device.SerialNumber + " unassigned";
                                assignmentInfo.MessageType = "Info";
                                _eventAggregator.GetEvent<AssignmentFeedbackReceived>().Publish(assignmentInfo);
                            }
                            else
                            {
                                assignmentInfo.Message = " Failed to unassign Device " + device.SerialNumber;
                                assignmentInfo.MessageType = "Error";
                                _eventAggregator.GetEvent<AssignmentFeedbackReceived>().Publish(assignmentInfo);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Frees the device's COM port so that the scanner can report it again. The error is
        /// logged, with a null-safe serial number, and then rethrown to the publisher.
        /// </summary>
        private void ProcessDeviceChangedEvent(Guid deviceGuid)
        {
            // Returns null when the GUID is in neither device collection.
            // RemoveCOMPortFromProcessing then receives null.
            var lostDevice = GetDevice(deviceGuid);
            try
            {
                _deviceManager.RemoveCOMPortFromProcessing(lostDevice);   
            }
            catch (Exception)
            {
                applicationLogger.Error("Failed to process device changed event for {value1}", lostDevice?.SerialNumber); 
                throw;
            }
        }

        /// <summary>
        /// Only announces the loss. When the GUID is unknown, the property access throws and the
        /// catch logs it.
        /// </summary>
        private void ProcessDisconnectedDevice(Guid deviceGuid)
        {
            try
            {
                var lostDevice = GetDevice(deviceGuid);
                _eventAggregator.GetEvent<AppInfoEvent>().Publish("Device " + lostDevice.SerialNumber + " lost");
            }
            catch (Exception e)
            {
                applicationLogger.Error(e);
            }
        }

        /// <summary>
        /// Appended without a duplicate check; the timer-expiry handler below removes the entry
        /// again.
        /// </summary>
        private void ProcessRemovedDevicesInPoolFleetMode(IPortableDevice device)
        {
            _deviceManager.RemovedDevicesInPoolFleetMode.Add(device);    
        }

        /// <summary>
        /// When the removal timer runs out, the device leaves the removed list. Only a device with
        /// no operator becomes lost, and only once per serial number.
        /// </summary>
        private void ProcessDeviceRemovedTimerExpired(IPortableDevice device)
        {
            _deviceManager.RemovedDevicesInPoolFleetMode.Remove(device);
            
            if(!device.OperatorAssigned)
            {
                // Matched by serial number rather than by reference. A reconnect creates a new
                // device object, and it still counts as the same device.
                if (!_deviceManager.LostDevicesInPoolFleetMode.Any(dev => dev.SerialNumber == device.SerialNumber))
                {
                    // ProcessNewlyFoundDevices removes the entry again when a device with this
                    // serial reappears.
                    _deviceManager.LostDevicesInPoolFleetMode.Add(device);
                    device.IsLostInPoolFleetMode = true;
                    _eventAggregator.GetEvent<DeviceLostInPoolFleetMode>().Publish(device);
                }

            }
        }
      
        /// <summary>
        /// Unused; originally intended for file uploads
        /// </summary>
        /// <param name="filename">A file name</param>
        /// <returns>A file hash</returns>
        [Obsolete]
        public static byte[] GetHashSha256(string filename)
        {
            using FileStream fileStream = File.OpenRead(filename);
            // Hashes the whole file as a stream, using the shared static SHA256 instance.
            return Sha256.ComputeHash(fileStream);
        }

        /// <summary>
        /// Unused; originally intended to receive file uploads
        /// </summary>
        /// <param name="bytes">Upload as bytes</param>
        /// <returns>Bytes read as string</returns>
        [Obsolete]
        public static string BytesToString(byte[] bytes)
        {
            // An empty array yields an empty string.
            string result = "";
            // Each byte becomes two lowercase hex digits; for example, {0x0A, 0xFF} becomes
            // "0aff".
            foreach (byte b in bytes) result += b.ToString("x2");
            return result;
        }

        /// <summary>
        /// Handler for the single-device Last Calibrated events
        /// </summary>
        /// <param name="deviceGuid">Device GUID</param>
        [Obsolete]
        private async void ProcessLastCal(Guid deviceGuid)
        {
            // Shares its shape with the other single-item handlers: look up the device, refresh
            // its portal record unless a refresh is already InProcess, then upload.
            var device = GetDevice(deviceGuid);

            // First check if device is present on portal
            if (device.DevicePortalRecordUpdateStatus == PortalOperationStatus.InProcess)
            {
            }
            else
            {
                // The portal lookup is awaited, so the presence check below reads its result.
                await GetDeviceDataFromPortal(device);
            }

            // With no portal record the upload is skipped and marked Error; the device log file is
            // still written below.
            if (device.DevicePresentOnPortal == false)
            {
                device.SetExtractionStatus("Last Calibration date not updated on portal. Missing device record");
                device.LastCalibratedUploadStatus = PortalOperationStatus.Error;
                _deviceManager.UpdateUploadStatus(device);
            }
            else
            {
                // Last-calibrated uses the combined calibration-date upload. A result other than
                // Completed or Error leaves LastCalibratedUploadStatus unchanged, but the manager
                // is still told to update.
                var extractionStatus = await _genericPortalManager.UploadCalDates(device);
                if (extractionStatus == PortalOperationStatus.Completed)
                {
                    device.SetExtractionStatus("Last Calibration date updated on portal");
                    device.LastCalibratedUploadStatus = PortalOperationStatus.Completed;
                }
                else if(extractionStatus == PortalOperationStatus.Error)
                {
                    device.SetExtractionStatus("Failed to update Last Calibration date on portal");
                    device.LastCalibratedUploadStatus = PortalOperationStatus.Error;
                }
                _deviceManager.UpdateUploadStatus(device);
            }            

            // Runs in both branches, so the log file reflects either outcome.
            _deviceManager.CreateOrUpdateDeviceLogFileIfPossible(device);
        }

        /// <summary>
        /// Handler for the single-device Calibration Due events
        /// </summary>
        /// <param name="deviceGuid">Device GUID</param>
        [Obsolete]
        private async void ProcessCalDue(Guid deviceGuid)
        {
            // Same flow as ProcessLastCal, but the result goes to CalibrationDueUploadStatus.
            var device = GetDevice(deviceGuid);

            if (device.DevicePortalRecordUpdateStatus == PortalOperationStatus.InProcess)
            {
            }
            else
            {
                await GetDeviceDataFromPortal(device);
            }

            if (device.DevicePresentOnPortal == false)
            {
                device.SetExtractionStatus("Calibration Due date not updated on portal. Missing device record");
                device.CalibrationDueUploadStatus = PortalOperationStatus.Error;
                _deviceManager.UpdateUploadStatus(device);
            }
            else
            {
                // The same combined call as for the last-calibrated date; only the status field
                // and the messages differ.
                var extractionStatus = await _genericPortalManager.UploadCalDates(device);
                if (extractionStatus == PortalOperationStatus.Completed)
                {
                    device.SetExtractionStatus("Calibration due date updated on portal");
                    device.CalibrationDueUploadStatus = PortalOperationStatus.Completed;
                }
                else if (extractionStatus == PortalOperationStatus.Error)
                {
                    device.SetExtractionStatus("Failed to update Calibration due date on portal");
                    device.CalibrationDueUploadStatus = PortalOperationStatus.Error;
                }

                _deviceManager.UpdateUploadStatus(device);
            }

            _deviceManager.CreateOrUpdateDeviceLogFileIfPossible(device);
        }


        /// <summary>
        /// Handler for the single-device Event Log events
        /// </summary>
        /// <param name="deviceGuid">Device GUID</param>
        [Obsolete]
        private async void ProcessEventLogs(Guid deviceGuid)
        {
            // Event-log variant. NoDataToUpdate is also accepted and stored as Completed.
            var device = GetDevice(deviceGuid);

            if (device.DevicePortalRecordUpdateStatus == PortalOperationStatus.InProcess)
            {
            }
            else
            {
                await GetDeviceDataFromPortal(device);
            }

            if (device.DevicePresentOnPortal == false)
            {
                device.SetExtractionStatus("Event logs not uploaded on portal. Missing device record");
                device.EventLogsUploadStatus = PortalOperationStatus.Error;
                _deviceManager.UpdateUploadStatus(device);
            }
            else
            {
                var extractionStatus = await _genericPortalManager.UploadEventLog(device);
                if (extractionStatus == PortalOperationStatus.Completed)
                {
                    device.SetExtractionStatus("Event logs uploaded on portal");
                    device.EventLogsUploadStatus = PortalOperationStatus.Completed;
                }
                else if (extractionStatus == PortalOperationStatus.Error)
                {
                    device.SetExtractionStatus("Failed to upload Event logs on portal");
                    device.EventLogsUploadStatus = PortalOperationStatus.Error;
                }
                else if (extractionStatus == PortalOperationStatus.NoDataToUpdate)
                {
                    // Having nothing to upload is counted as success, so the device is not retried
                    // for event logs.
                    device.SetExtractionStatus("No valid event logs to upload");
                    device.EventLogsUploadStatus = PortalOperationStatus.Completed;
                }
                _deviceManager.UpdateUploadStatus(device);
            }            

            _deviceManager.CreateOrUpdateDeviceLogFileIfPossible(device);
        }

        /// <summary>
        /// Handler for the single-device Data Log events
        /// </summary>
        /// <param name="deviceGuid">Device GUID</param>
        [Obsolete]
        private async void ProcessDataLogs(Guid deviceGuid)
        {
            // Data-log variant. Unlike the event-log and calibration handlers, it does not update
            // the device log file at the end.
            var device = GetDevice(deviceGuid);

            if (device.DevicePortalRecordUpdateStatus == PortalOperationStatus.InProcess)
            {
            }
            else
            {
                await GetDeviceDataFromPortal(device);
            }

            if (device.DevicePresentOnPortal == false)
            {
                device.SetExtractionStatus("Data logs not uploaded on portal. Missing device record");
                device.DataLogUploadStatus = PortalOperationStatus.Error;
                _deviceManager.UpdateUploadStatus(device);
            }
            else
            {
                var extractionStatus = await _genericPortalManager.UploadDataLog(device);
                if (extractionStatus == PortalOperationStatus.Completed)
                {
                    device.SetExtractionStatus("Data logs uploaded on portal");
                    device.DataLogUploadStatus = PortalOperationStatus.Completed;
                }
                else if (extractionStatus == PortalOperationStatus.Error)
                {
                    device.SetExtractionStatus("Failed to upload Data logs on portal");
                    device.DataLogUploadStatus = PortalOperationStatus.Error;
                }
                else if (extractionStatus == PortalOperationStatus.NoDataToUpdate)
                {
                    // As with event logs, an empty data log is recorded as Completed.
                    device.SetExtractionStatus("No Data logs to upload");
                    device.DataLogUploadStatus = PortalOperationStatus.Completed;
                }
                _deviceManager.UpdateUploadStatus(device);
            }
        }

        /// <summary>
        /// Handler for the single-device Device Config events
        /// </summary>
        /// <param name="deviceGuid">Device GUID</param>
        [Obsolete]
        private async void ProcessDeviceConfig(Guid deviceGuid)
        {
            // Configuration variant. Only Completed and Error change the status, and no log file
            // is written.
            var device = GetDevice(deviceGuid);

            if (device.DevicePortalRecordUpdateStatus == PortalOperationStatus.InProcess)
            {
            }
            else
            {
                await GetDeviceDataFromPortal(device);
            }

            if (device.DevicePresentOnPortal == false)
            {
                device.SetExtractionStatus("Device Configuration not uploaded on portal. Missing device record");
                device.DeviceConfigUploadStatus = PortalOperationStatus.Error;
                _deviceManager.UpdateUploadStatus(device);
            }
            else
            {
                var extractionStatus = await _genericPortalManager.UploadDeviceConfig(device);
                if (extractionStatus == PortalOperationStatus.Completed)
                {
                    device.SetExtractionStatus("Device Configuration uploaded on portal");
                    device.DeviceConfigUploadStatus = PortalOperationStatus.Completed;
                }
                else if (extractionStatus == PortalOperationStatus.Error)
                {
                    device.SetExtractionStatus("Failed to upload Device configuration on portal");
                    device.DeviceConfigUploadStatus = PortalOperationStatus.Error;
                }
                _deviceManager.UpdateUploadStatus(device);
            }
        }

        /// <summary>
        /// Private method for returning an IPortableDevice given an identifier
        /// </summary>
        /// <param name="deviceGuid">Device GUID</param>
        /// <returns>A portable device</returns>
        private IPortableDevice GetDevice(Guid deviceGuid)
        {
            // Active devices are searched before pending-upload devices, so a GUID present in both
            // returns the active one. Each branch scans its collection twice, once with Any and
            // once with FirstOrDefault.
            if (_deviceManager.DevicesInProcess.Any(d => d.DeviceGuid == deviceGuid))
            {
                return _deviceManager.DevicesInProcess.FirstOrDefault(d => d.DeviceGuid == deviceGuid);
            }
            else if (_pendingUploadManager.PendingDevicesInProcess.Any(d => d.DeviceGuid == deviceGuid))
            {
                return _pendingUploadManager.PendingDevicesInProcess.FirstOrDefault(d => d.DeviceGuid == deviceGuid);
            }
            // Callers must handle null: several handlers dereference the result straight away.
            return null;
        }

        /// <summary>
        /// Receives file candidates from the Pending File Scanner, creates new IPortableDevices, schedules them for extraction, then removes them from scanner's candidate list
        /// </summary>
        private void ProcessPendingUploadFiles()
        {
            // Queues one background task per candidate, so a slow portal call does not hold up the
            // others. Each foreach iteration has its own variable, so every lambda keeps its own
            // candidate.
            foreach (var pendingUploadCandidate in _pendingUploadScanner.PendingLogFileCandidates)
            {
                _ = Task.Run(async () =>
                {
                    try
                    {
                        // Order matters: the device is created, its portal record is fetched, and
                        // only then does extraction start.
                        var device = await _pendingUploadManager.CreateSingleDevice(pendingUploadCandidate);

                        applicationLogger.Debug("Created " + device.SerialNumber);

                        await GetDeviceDataFromPortal(device);
                        
                        applicationLogger.Debug("Updated portal data for " + device.SerialNumber);

                        device.StartExtractionLifeCycle();

                        applicationLogger.Debug("Done processing " + device.SerialNumber);
                    }
                    catch (Exception ex)
                    {
                        // Errors are caught per candidate, so one bad file does not stop the
                        // others.
                        applicationLogger.Error(ex, "Error in processing Pending upload devices");
                    }
                });

            }
        }

        /// <summary>
        /// Receives device candidates from the Device Scanner, creates new IPortableDevices, schedules them for extraction, then removes them from scanner's candidate list
        /// </summary>
        private void ProcessNewlyFoundDevices()
        {
            // Runs one task per scanned device. The steps are: create the device, fetch its portal
            // data, handle a returning lost device, unassign its operator, set its type id and
            // onboarding flags, then start extraction.
            foreach (var deviceCandidate in _deviceScanner.DeviceCandidates)
            {

                // Created per candidate but outside the task. The lambda captures it, and each
                // task gets its own instance.
                AssignmentInfo assignmentInfo = new AssignmentInfo();
                _ = Task.Run(async () =>
                {
                    var device = await _deviceManager.CreateSingleDevice(deviceCandidate);

                    applicationLogger.Debug("Created " + deviceCandidate.SerialNumber);

                    await GetDeviceDataFromPortal(device);

                    applicationLogger.Debug("Updated portal data for " + deviceCandidate.SerialNumber);

                    // Set once the fetch has returned, whatever status it produced.
                    device.DeviceRecord.IsDeviceInfoFetchedFromPortal = true;

                    // A serial number in the lost list means the device has come back. The return
                    // is announced and every entry with that serial is removed, so the device can
                    // be assigned again.
                    if (_deviceManager.LostDevicesInPoolFleetMode.Any(dev => dev.SerialNumber == device.SerialNumber))
                    {
                        _eventAggregator.GetEvent<LostDeviceInPoolFleetModeReturned>().Publish(device);
                        // Remove the device and allow device to be assigned to an operator again
                        _deviceManager.LostDevicesInPoolFleetMode.RemoveAll(x => x.SerialNumber == device.SerialNumber);
                    }

                    // Unassignment here also requires a logged-in user, unlike the setting-change
                    // path, which does not check login.
                    if (AppGlobals.IsUserLoggedIn && device.OperatorAssigned && _appSettings.PoolFleetMode)
                    {
                        if (_appSettings.AppIsUsingV2Portal)
                        {
                            var isSuccessful = await _operatorServices.UnAssignDeviceTask(device);
                            if (isSuccessful)
                            {
                                await _operatorServices.GetDeviceDataFromPortal(device);
                                assignmentInfo.Message = "Device " + device.SerialNumber + " unassigned";
                                assignmentInfo.MessageType = "Info";
                                _eventAggregator.GetEvent<AssignmentFeedbackReceived>().Publish(assignmentInfo);
                            }
                            else
                            {
                                assignmentInfo.Message = "Failed to unassign Device " + device.SerialNumber;
                                assignmentInfo.MessageType = "Error";
                                _eventAggregator.GetEvent<AssignmentFeedbackReceived>().Publish(assignmentInfo);
                            }
                        }
                        else
                        {
                            var isSuccessful = await _operatorServices.V15UnAssignDeviceTask(device,device.DevicePortalData.deviceDetails.operatorDetails.OperatorPrimaryId);
                            if (isSuccessful)
                            {
                                await _operatorServices.V15GetDeviceDataFromPortal(device);
                                assignmentInfo.Message = "Device " + device.SerialNumber + " unassigned";
                                assignmentInfo.MessageType = "Info";
                                _eventAggregator.GetEvent<AssignmentFeedbackReceived>().Publish(assignmentInfo);
                            }
                            else
                            {
                                assignmentInfo.Message = "Failed to unassign Device " + device.SerialNumber;
                                assignmentInfo.MessageType = "Error";
                                _eventAggregator.GetEvent<AssignmentFeedbackReceived>().Publish(assignmentInfo);
                            }
                        }

                    }

                    // The type id is mapped only when DeviceTypes has already loaded. Multi maps
                    // to the portal's "T3" entry and GasProBDM to "GasPro"; every other product
                    // type is matched by its enum name. With no match, FirstOrDefault leaves the
                    // default value of the id's type.
                    if (_appSettings.AppIsUsingV2Portal)
                    {
                        if(DeviceTypes != null)
                        {
                            if (device.ProductType == PortableProductType.Multi)
                            {
                                device.DeviceTypeId = DeviceTypes.Where(d=> d.name.Equals("T3")).Select(x => x.id).FirstOrDefault();
                            }
                            else if(device.ProductType == PortableProductType.GasProBDM)
                            {
                                device.DeviceTypeId = DeviceTypes.Where(d=> d.name.Equals("GasPro")).Select(x => x.id).FirstOrDefault();
                            }
                            else
                            {
                                device.DeviceTypeId = DeviceTypes.Where(d => d.name == device.ProductType.ToString()).Select(x => x.id).FirstOrDefault();
                            }
                        }
                    }

                    if (_appSettings.AppIsUsingV2Portal)
                    {
                        // Onboarding is offered only on the V2 portal, for a physical device missing
                        // from the portal, when the feature is enabled. Automatic and manual
                        // onboarding can both be set if both settings are on.
                        if (!device.DeviceRecord.IsDeviceOnPortal && device.DeviceType == PortableDeviceType.Physical)
                        {
                            if (_appSettings.IsDeviceOnboardingEnabled)
                            {
                                if (_appSettings.DeviceOnboarding && _appSettings.AutomaticDeviceOnboarding)
                                {
                                    AutomaticDeviceOnboardingOnHandler(device);
                                }
                                if (_appSettings.DeviceOnboarding && _appSettings.ManualDeviceOnboarding)
                                {
                                    ManualDeviceOnboardingOnHandler(device);
                                }
                            }
                        }
                    }

                    // Extraction starts only after the portal data, the type id and the onboarding
                    // flags are set.
                    device.StartExtractionLifeCycle();

                    applicationLogger.Debug("Done with Extraction cyle for " + deviceCandidate.SerialNumber);

                }).ContinueWith(t => applicationLogger.Error(t.Exception, "Error in processing newly found device " + deviceCandidate.SerialNumber), TaskContinuationOptions.OnlyOnFaulted);

                // Logged as soon as the task is queued, so it usually comes before that task's own
                // messages. The OnlyOnFaulted continuation logs any exception the task throws.
                applicationLogger.Debug("Started processing " + deviceCandidate.SerialNumber);
            }
        }

        /// <summary>
        /// Builds the AddDeviceDto from the device and the settings, then publishes it. The
        /// business-unit tuple provides the id as Item1 and the name as Item2.
        /// </summary>
        private void StartAutomaticDeviceOnboardingTask(IPortableDevice device)
        {
            // InProcess takes the device out of the AwaitingConfirmation filter, so the sweeps do
            // not send it again.
            device.DeviceOnboardingOperationStatus = DeviceOnboardingOperationStatus.InProcess;

            device.AddDeviceDtoForOnboarding = new AddDeviceDto
            {
                deviceTypeId = device.DeviceTypeId,
                customerId = _appSettings.CustomerId,
                businessUnitId = _appSettings.SelectedBusinessUnitId.Item1,
                serialNumber = device.SerialNumber,
                customerAssetNumber = device.AssetNumber,
                serviceDate = device.LastCalibratedPortalRecord,
                calibrationDueDate = device.CalibrationDuePortalRecord 
            };
            
            // Filled in after the initializer; the effect is the same as setting it inside it.
            device.AddDeviceDtoForOnboarding.businessUnitName = _appSettings.SelectedBusinessUnitId.Item2;
            
            // StartDeviceOnboardingTask is subscribed to this event and sends the payload to the
            // portal.
            _eventAggregator.GetEvent<DeviceOnboardingPayloadCreatedEvent>().Publish(device);
        }

        /// <summary>
        /// Runs after extraction. The steps are: recheck portal presence, recheck activity, upload
        /// what is still missing, write log files, start the poll timer, and record the attempt.
        /// Each step has its own try, so a failure in one does not skip the later ones.
        /// </summary>
        private async void UploadEventLogsCalDates(Guid deviceGuid)
        {
            var device = GetDevice(deviceGuid);
            
            applicationLogger.Debug("Trying to upload event logs and cal due dates for {0}:{1}", device.SerialNumber, device.DeviceHandle);
            // An UploadAttempt above zero marks a retry. Retries report through AppInfoEvent
            // instead of rewriting the status text.
            if (device.UploadAttempt > 0)
            {
                _eventAggregator.GetEvent<AppInfoEvent>().Publish("Trying to upload data for " + device.SerialNumber);
            }


            try
            {
                // Refetched only when no refresh is already running and the device is not yet
                // known to be on the portal.
                if (device.DevicePortalRecordUpdateStatus != PortalOperationStatus.InProcess && !device.DevicePresentOnPortal)
                {
                    applicationLogger.Debug("{0}:{1} device was not present on portal. Checking once again", device.SerialNumber, device.DeviceHandle);
                    await GetDeviceDataFromPortal(device);
                    applicationLogger.Debug("{0}:{1} device presence on portal after recheck is {2}", device.SerialNumber, device.DeviceHandle, device.DevicePresentOnPortal);
                }
                else
                {
                    applicationLogger.Debug("{0}:{1} device portal record check status is {2}", device.SerialNumber, device.DeviceHandle, device.DevicePortalRecordUpdateStatus);
                    applicationLogger.Debug("{0}:{1} device presence on portal is {2}", device.SerialNumber, device.DeviceHandle, device.DevicePresentOnPortal);
                }
            }
            catch (Exception e)
            {

                applicationLogger.Error(e, "Failed to check device portal status for {0}:{1}", device.SerialNumber, device.DeviceHandle);
                // On a retry, a failed recheck is only logged, and the earlier status text stays.
                if (device.UploadAttempt == 0)
                {
                    device.SetExtractionStatus("Unknown Error in checking portal record");
                }
            }

            try
            {
                // A device flagged inactive gets its record reloaded, in case it was reactivated
                // on the portal in the meantime.
                if (device.IsDeviceInactive)
                {
                    applicationLogger.Debug("Device inactive, checking status again");
                    await GetDeviceDataFromPortal(device);
                    applicationLogger.Debug("Device active status after checking is {0}", device.DeviceRecord.DeviceStatusOnPortal);
                }
                else
                {
                    applicationLogger.Debug("Device active status after checking is {0}", device.DeviceRecord.DeviceStatusOnPortal);
                }
            }
            catch (Exception e)
            {

                applicationLogger.Error(e, "Failed to check device status on portal");
            }

            try
            {
                // With no portal record nothing is uploaded. The first attempt marks all five
                // statuses Error, so a later retry includes every kind.
                if (!device.DevicePresentOnPortal)
                {
                    if (device.UploadAttempt == 0)
                    {
                        device.SetExtractionStatus("Device not present on portal. Upload not attempted.");
                        device.CalibrationDueUploadStatus = PortalOperationStatus.Error;
                        device.LastCalibratedUploadStatus = PortalOperationStatus.Error;
                        device.EventLogsUploadStatus = PortalOperationStatus.Error;
                        device.DeviceConfigUploadStatus = PortalOperationStatus.Error;
                        device.DataLogUploadStatus = PortalOperationStatus.Error;
                    }
                    else
                    {
                        _eventAggregator.GetEvent<AppInfoEvent>().Publish(device.SerialNumber + " not present on portal");
                    }
                }
                else
                {

                    // Same rule for an inactive device. On retries it is skipped silently, with no
                    // message.
                    if (device.IsDeviceInactive)
                    {
                        if (device.UploadAttempt == 0)
                        {
                            device.SetExtractionStatus("Device Inactive. Upload not attempted.");
                            device.CalibrationDueUploadStatus = PortalOperationStatus.Error;
                            device.LastCalibratedUploadStatus = PortalOperationStatus.Error;
                            device.EventLogsUploadStatus = PortalOperationStatus.Error;
                            device.DeviceConfigUploadStatus = PortalOperationStatus.Error;
                            device.DataLogUploadStatus = PortalOperationStatus.Error;
                        }
                    }
                    else
                    {
                        // Each kind is uploaded only while Unknown or Error, so a retry redoes
                        // just the failed parts. Example: config Completed and event logs Error
                        // means only the event logs are sent again.
                        if (device.DeviceConfigUploadStatus == PortalOperationStatus.Unknown ||
                        device.DeviceConfigUploadStatus == PortalOperationStatus.Error)
                        {
                            await UploadDeviceConfig(device);
                        }
                        // By operator precedence, an Unknown status needs HasEventLog, but an
                        // Error status is retried even without it.
                        if ((device.HasEventLog && device.EventLogsUploadStatus == PortalOperationStatus.Unknown) ||
                            device.EventLogsUploadStatus == PortalOperationStatus.Error)
                        {
                            await UploadEventLogs(device);
                        }
                        // Dates are sent when either of the two date statuses is Unknown or Error.
                        // One call updates both.
                        if ((device.CalibrationDueUploadStatus == PortalOperationStatus.Unknown ||
                             device.CalibrationDueUploadStatus == PortalOperationStatus.Error ||
                             device.LastCalibratedUploadStatus == PortalOperationStatus.Unknown)
                            || device.LastCalibratedUploadStatus == PortalOperationStatus.Error)
                        {
                            await UploadCalDates(device);
                        }
                        // Data logs are uploaded only when HasDataLog equals 1.
                        if (device.HasDataLog == 1)
                        {
                            if (device.DataLogUploadStatus == PortalOperationStatus.Unknown ||
                                device.DataLogUploadStatus == PortalOperationStatus.Error)
                            {
                                await UploadDataLogs(device);
                            }
                        }
                        else
                        {
                            // Without a data log, this also sets DeviceConfigUploadStatus to
                            // Completed, replacing the result of the config upload above.
                            device.DeviceConfigUploadStatus = PortalOperationStatus.Completed;
                            device.DataLogUploadStatus = PortalOperationStatus.Completed;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                applicationLogger.Error(e, "Failed to check device portal status for {0}:{1}", device.SerialNumber, device.DeviceHandle);
                device.SetExtractionStatus("Unknown Error in upload");
            }


            applicationLogger.Debug("Done Trying to upload event logs, cal due dates, device config and data logs");


            applicationLogger.Debug("Trying to create/update log files");
            
            try
            {
                // For other device types, a device with no DeviceDataFile yet gets new binary and
                // JSON files, and its logs are then deleted from the device. Otherwise the
                // existing file is updated.
                LogFileHandler fileHandler = new();
                if (device.DeviceType != PortableDeviceType.MultiColl_V1)
                {
                    if (String.IsNullOrEmpty(device.DeviceDataFile))
                    {
                        fileHandler.CreateBinaryLogFile(device);
                        fileHandler.CreateJSONFile(device);
                        // The device logs are deleted only after both files have been written. If
                        // writing throws, the catch is reached before this line runs.
                        device.DeleteDeviceLogs();
                        if (device.HasDataLog == 1)
                        {
                            device.DeleteDataLogs();
                        }
                    }
                    else
                    {
                        fileHandler.UpdateBinaryLogFile(device);

                        // The file moves to done only once every upload has succeeded and it still
                        // counts as pending or in progress.
                        if (device.OverallPortalUploadStatus == PortalOperationStatus.Completed && fileHandler.IsLogFilePendingOrInProgress(device))
                        {
                            fileHandler.MoveDeviceLogFileToDone(device);
                        }
                    }

                }
                else if (device.DeviceType == PortableDeviceType.MultiColl_V1)
                {
                    // MultiColl_V1 takes the update path only. No new files are created and no
                    // logs are deleted from the device.
                    fileHandler.UpdateBinaryLogFile(device);

                    if (device.OverallPortalUploadStatus == PortalOperationStatus.Completed && fileHandler.IsLogFilePendingOrInProgress(device))
                    {
                        fileHandler.MoveDeviceLogFileToDone(device);
                    }
                }
            }
            catch (Exception e)
            {
                applicationLogger.Error(e, "Failed to create / update device log file {0}:{1}", device.SerialNumber, device.DeviceHandle);
                device.SetExtractionStatus("Unknown Error device log file creation/update");
            }

            // Outcome messages are shown only on retries. A status that is neither Completed nor
            // Failed publishes nothing.
            if (device.UploadAttempt > 0)
            {
                if (device.OverallPortalUploadStatus == PortalOperationStatus.Completed)
                {
                    _eventAggregator.GetEvent<AppInfoEvent>().Publish("Upload successful for " + device.SerialNumber);
                }
                else if (device.OverallPortalUploadStatus == PortalOperationStatus.Failed)
                {
                    _eventAggregator.GetEvent<AppInfoEvent>().Publish("Upload failed for " + device.SerialNumber);
                }
            }
            

            applicationLogger.Debug("Done Trying to create/update log files");
            
            applicationLogger.Debug("Trying to start device poll timer");


            try
            {
                // MultiColl_V1 devices get no poll timer.
                if (device.DeviceType != PortableDeviceType.MultiColl_V1)
                {

                    if (!device.PollTimerStarted)
                    {
                        // A two-second poll, started only once per device.
                        device.StartPollTimer(2_000);
                    }
                }
            }
            catch (Exception e)
            {
                applicationLogger.Error(e, "Failed to start device poll timer {0}:{1}", device.SerialNumber, device.DeviceHandle);
            }

            applicationLogger.Debug("Done Trying to start device poll timer");

            // Reached after all the guarded steps, even when an upload failed, so the attempt is
            // always recorded.
            device.UploadAttemptDone();
        }

        /// <summary>
        /// Private method for Uploading device last calibrated date
        /// </summary>
        /// <param name="device">An IPortableDevice</param>
        /// <returns>True when done</returns>
        [Obsolete]
        private async Task<bool> UploadLastCal(IPortableDevice device)
        {
            // Sends nothing. It only reports LastCalibratedUploadStatus as some other upload left
            // it.
            applicationLogger.Info("Uploading Last cal date for {0}:{1}", device.SerialNumber, device.DeviceHandle);

            if (device.UploadAttempt == 0)
            {
                device.SetExtractionStatus("Uploading Last Calibration date");
            }

            applicationLogger.Info("Upload Last cal status for {0}:{1} is {2}", device.SerialNumber, device.DeviceHandle, device.LastCalibratedUploadStatus);

            if (device.LastCalibratedUploadStatus == PortalOperationStatus.Completed)
            {
                device.SetExtractionStatus("Uploaded Last Calibration date");
            }
            else
            {
                device.SetExtractionStatus("Error in uploading Last Calibration date");

            }

            applicationLogger.Info("Done Uploading Last cal date for {0}:{1}", device.SerialNumber, device.DeviceHandle);
            
            return true;
        }

        /// <summary>
        /// Private method for Uploading device calibration due date
        /// </summary>
        /// <param name="device">An IPortableDevice</param>
        /// <returns>True when done</returns>
        [Obsolete]
        private async Task<bool> UploadCalDue(IPortableDevice device)
        {
            // Report-only counterpart for the calibration-due date; it makes no portal call.
            applicationLogger.Info("Uploading Cal due date for {0}:{1}", device.SerialNumber, device.DeviceHandle);
            
            if (device.UploadAttempt == 0)
            {
                device.SetExtractionStatus("Uploading Calibration Due date");
            }
            
            applicationLogger.Info("Upload Last cal status for {0}:{1} is {2}", device.SerialNumber, device.DeviceHandle, device.CalibrationDueUploadStatus);
            
            if (device.CalibrationDueUploadStatus == PortalOperationStatus.Completed)
            {
                device.SetExtractionStatus("Uploaded Calibration Due date");
            }
            else
            {
                device.SetExtractionStatus("Error in uploading calibration due date");
            }

            applicationLogger.Info("Done Uploading Cal due date for {0}:{1}", device.SerialNumber, device.DeviceHandle);
            
            return true;
        }

        /// <summary>
        /// V2 sends both dates in one call and copies the result to both statuses. V15 makes one
        /// call per date. The message reflects only the calibration-due result.
        /// </summary>
        private async Task<bool> UploadCalDates(IPortableDevice device)
        {
            applicationLogger.Info("Uploading Cal due date and last cal date for {0}:{1}", device.SerialNumber, device.DeviceHandle);


            if (device.UploadAttempt == 0)
            {
                device.SetExtractionStatus("Uploading Calibration Dates");
            }
            

            if (_appSettings.AppIsUsingV2Portal)
            {
                device.CalibrationDueUploadStatus = await _genericPortalManager.UploadCalDates(device);
                #pragma warning disable CS0618 // Type or member is obsolete
                // CS0618 is suppressed around this assignment because a member it uses is marked
                // Obsolete.
                device.LastCalibratedUploadStatus = device.CalibrationDueUploadStatus;
                #pragma warning restore CS0618 // Type or member is obsolete
            }
            else
            {
                device.CalibrationDueUploadStatus = await _genericPortalManager.V15UploadCalDue(device);
                device.LastCalibratedUploadStatus = await _genericPortalManager.V15UploadLastCal(device);
            }
            
            applicationLogger.Info("Upload cal due and last cal status for {0}:{1} is {2} and {3}", 
                device.SerialNumber, device.DeviceHandle, device.CalibrationDueUploadStatus, device.LastCalibratedUploadStatus);

            if (device.CalibrationDueUploadStatus == PortalOperationStatus.Completed)
            {
                device.SetExtractionStatus("Uploaded Calibration Dates");
            }
            else
            {
                device.SetExtractionStatus("Error in uploading Calibration Dates");
            }

            applicationLogger.Info("Done Uploading Cal due date and last cal date for {0}:{1}", device.SerialNumber, device.DeviceHandle);
            
            return true;
        }

        /// <summary>
        /// The result is stored directly. UploadEventLogsCalDates then retries it on its next pass
        /// while it is Unknown or Error.
        /// </summary>
        private async Task<bool> UploadDeviceConfig(IPortableDevice device)
        {
            applicationLogger.Info("Uploading Device config for {0}:{1}", device.SerialNumber, device.DeviceHandle);


            if (device.UploadAttempt == 0)
            {
                device.SetExtractionStatus("Uploading Device configuration");
            }

            if(_appSettings.AppIsUsingV2Portal)
            {
                device.DeviceConfigUploadStatus =  await _genericPortalManager.UploadDeviceConfig(device); 
            }
            else
            {
                device.DeviceConfigUploadStatus =  await _genericPortalManager.V15UploadDeviceConfig(device); 
            }

            applicationLogger.Info("Upload Device config status for {0}:{1} is {2}", device.SerialNumber, device.DeviceHandle, device.DeviceConfigUploadStatus);

            if (device.DeviceConfigUploadStatus == PortalOperationStatus.Completed)
            {
                device.SetExtractionStatus("Uploaded Device configuration");
            }
            else
            {
                device.SetExtractionStatus("Error in uploading Device configuration");

            }

            applicationLogger.Info("Done Uploading Device config for {0}:{1}", device.SerialNumber, device.DeviceHandle);

            return true;
        }

        /// <summary>
        /// NoDataToUpdate is stored as it is, not turned into Completed. The retry check in
        /// UploadEventLogsCalDates looks only for Unknown and Error, so such a device is not
        /// retried.
        /// </summary>
        private async Task<bool> UploadDataLogs(IPortableDevice device)
        {
            applicationLogger.Info("Uploading Data logs for {0}:{1}", device.SerialNumber, device.DeviceHandle);


            if (device.UploadAttempt == 0)
            {
                device.SetExtractionStatus("Uploading Data logs");
            }

            if(_appSettings.AppIsUsingV2Portal)
            {
                device.DataLogUploadStatus = await _genericPortalManager.UploadDataLog(device);
            }
            else
            {
                device.DataLogUploadStatus = await _genericPortalManager.V15UploadDataLog(device);
            }

            applicationLogger.Info("Upload Data logs status for {0}:{1} is {2}", device.SerialNumber, device.DeviceHandle, device.DataLogUploadStatus);

            if (device.DataLogUploadStatus == PortalOperationStatus.Completed)
            {
                device.SetExtractionStatus("Uploaded Data logs");
            }
            else if (device.DataLogUploadStatus == PortalOperationStatus.NoDataToUpdate)
            {
                device.SetExtractionStatus("No data logs to upload");
            }
            else
            {
                device.SetExtractionStatus("Error in uploading Data logs");

            }

            applicationLogger.Info("Done Uploading Data logs for {0}:{1}", device.SerialNumber, device.DeviceHandle);

            return true;
        }

        /// <summary>
        /// Private method for Uploading device event logs
        /// </summary>
        /// <param name="device">An IPortableDevice</param>
        /// <returns>True when done</returns>
        private async Task<bool> UploadEventLogs(IPortableDevice device)
        {
            // Same pattern as UploadDataLogs, applied to event logs.
            applicationLogger.Info("Uploading Event logs for {0}:{1}", device.SerialNumber, device.DeviceHandle);

            if (device.UploadAttempt == 0)
            {
                device.SetExtractionStatus("Uploading Event logs");
            }


            if (_appSettings.AppIsUsingV2Portal)
            {
                device.EventLogsUploadStatus = await _genericPortalManager.UploadEventLog(device);
            }
            else 
            {
                device.EventLogsUploadStatus = await _genericPortalManager.V15UploadEventLog(device);
            }

            applicationLogger.Info("Upload Event logs status for {0}:{1} is {2}", device.SerialNumber, device.DeviceHandle, device.EventLogsUploadStatus);

            if (device.EventLogsUploadStatus == PortalOperationStatus.Completed)
            {
                device.SetExtractionStatus("Uploaded Event logs");
            }
            else if (device.EventLogsUploadStatus == PortalOperationStatus.NoDataToUpdate)
            {
                device.SetExtractionStatus("No event logs to upload");
            }
            else
            {
                device.SetExtractionStatus("Error in uploading Event logs");

            }

            applicationLogger.Info("Done Uploading Event logs for {0}:{1}", device.SerialNumber, device.DeviceHandle);
            
            return true;
        }

        /// <summary>
        /// Private method for getting device types from portal
        /// </summary>
        private async Task GetDeviceTypesFromPortal()
        {
            // There is no retry. On V15, or after a failed fetch, DeviceTypes stays null or empty
            // for this session, and new devices get no type id.
            applicationLogger.Info("Getting device types from portal");

            if (_appSettings.AppIsUsingV2Portal)
            {
                DeviceTypes = await _genericPortalManager.GetDeviceTypes();
            }

            if (DeviceTypes != null && DeviceTypes.Count > 0)
            {
                applicationLogger.Info("Done Getting device types from portal");
            }
            else
            {
                applicationLogger.Info("Failed to get device types from portal");
            }
        }

        /// <summary>
        /// The fetch status is stored first, and then UpdateDevicePortalFields copies the record
        /// onto the device. Callers read DevicePresentOnPortal and IsDeviceInactive only after this
        /// returns. Portal exceptions propagate to the caller.
        /// </summary>
        private async Task<bool> GetDeviceDataFromPortal(IPortableDevice device)
        {
            applicationLogger.Info("Getting device data from portal for {0}:{1}", device.SerialNumber, device.DeviceHandle);

            if (_appSettings.AppIsUsingV2Portal)
            {
                device.DevicePortalRecordUpdateStatus = await _genericPortalManager.UpdatePortalRecord(device);
            }
            else 
            {
                device.DevicePortalRecordUpdateStatus = await _genericPortalManager.V15UpdatePortalRecord(device);
            }

            applicationLogger.Info("Device data retrieval status for {0}:{1} is {2}", device.SerialNumber, device.DeviceHandle, device.DevicePortalRecordUpdateStatus);

            _deviceManager.UpdateDevicePortalFields(device);

            applicationLogger.Info("Done Getting device data from portal for {0}:{1}", device.SerialNumber, device.DeviceHandle);
            
            // Returns true on every path that completes.
            return true;
        }

        /// <summary>
        /// Private method for updating device status on portal
        /// </summary>
        /// <param name="device">An IPortableDevice</param>
        private async void UpdateDeviceStatus(IPortableDevice device)
        {
            // Reactivation needs a logged-in user whose first authority entry lists
            // "status.active.readwrite". Without that permission, UserNotLoggedInEvent is
            // published; with a null authority list, nothing happens.
            try
            {
                if (AppGlobals.IsUserLoggedIn)
                {
                    if (_azureAdB2CLogin.userInfo.authority != null)
                    {
                        // Only the first authority entry is examined. If that list is empty,
                        // FirstOrDefault returns null, and the exception is caught and logged
                        // below.
                        var permission = _azureAdB2CLogin.userInfo.authority.FirstOrDefault().permissions.Any(p => p.Contains("status.active.readwrite"));
                        {
                            if (permission)
                            {
                                device.SetExtractionStatus("Activating device on portal");

                                var deviceUpdateStatus = await _genericPortalManager.UpdateDeviceStatus(device);
                                if (deviceUpdateStatus == PortalOperationStatus.Completed)
                                {
                                    // Cleared locally at once, so the next upload pass does not
                                    // skip the device as inactive.
                                    device.IsDeviceInactive = false;
                                    // The refresh is not awaited, so the messages below are set
                                    // before it finishes. On a retry, the second message replaces
                                    // the first.
                                    _ = GetDeviceDataFromPortal(device);
                                    device.SetExtractionStatus("Device activated on portal");
                                    if (device.UploadAttempt > 0)
                                        device.SetExtractionStatus("Trying to upload logs");
                                }
                            }
                            else
                            {
                                _eventAggregator.GetEvent<UserNotLoggedInEvent>().Publish();
                            }
                        }
                    }
                }
                else
                {
                    _eventAggregator.GetEvent<UserNotLoggedInEvent>().Publish();
                }
            }
            catch (Exception ex)
            {
                // Every failure in this method ends here, including a missing authority entry and
                // portal errors.
                applicationLogger.Error(ex, "Failed to update the status of device " + device.SerialNumber);
            }
        }
    }
}
