/*
 * Backs the main device view: it keeps an observable collection of portable devices and exposes
 * commands that act on one of those devices. A device joins the collection when a
 * NewDeviceFoundEvent arrives. It leaves through the remove command or a RemoveDeviceFromUiEvent,
 * and those event-driven changes are run on the WPF dispatcher. Each command receives the bound
 * device as a plain object and casts it to IPortableDevice. It then either publishes a Prism event
 * for other components (assignment answers, refresh, removal, onboarding payload) or opens a
 * dialog (operator list, data summary).
 */
#region USINGS

using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using ConnectCore;
using ConnectCore.Interfaces;
using GarleRex.PoolFleetMode;
using GarleRex.WPF.Helpers;
using GarleRex.WPF.Models;
using GarleRex.WPF.Views;
using EvneLia.Helpers;
using Newtonsoft.Json;
using NLog;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using AlveRio.V2;
using System.Collections.Generic;
using System.Linq; 
using GarleRex.PoolFleetMode.Interfaces;
using System.Threading.Tasks;

#endregion

namespace GarleRex.WPF.ViewModels
{
    /// <summary>
    /// Provides the datacontext and functionality for the connect Main view
    /// </summary>
    public class ConnectMainViewModel : BindableBase
    {
        #region VARIABLES

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly Prism.Services.Dialogs.IDialogService _dialogService;
        private readonly IAppSettingsHandler _appSettingsHandler;
        /// <summary>
        /// Set once in the constructor from GetDeepCopy. ShowOperatorListDialog takes its portal
        /// choice from this snapshot, while StartManualDeviceOnboardingClickTask reads the
        /// handler's SettingsData directly.
        /// </summary>
        public IAppSettings appSettingsCopy { get; set; }
        private IEventAggregator _eventAggregator;
        /// <summary>
        /// Backing field for DeviceCollection. The constructor creates it before any event
        /// subscription, so the event handlers below find it already set.
        /// </summary>
        private ObservableCollection<IPortableDevice> _deviceList;
        private object _deviceImage;
        private string _information;
        private object _message;
        private object _dateMessage;
        private object _alarmsMessage;
        private object _title;
        #endregion

        #region PROPERTIES

        /// <summary>
        /// Scanner instance
        /// </summary>
        public IScanner scanner { get; set; }

        /// <summary>
        /// Prism Command to close the close pending completed popup.
        /// </summary>
        public DelegateCommand<object> CloseButtonCommand { get; }      

        /// <summary>
        /// Prism Command to close trigger pending completed popup.
        /// </summary>
        public DelegateCommand<object> ClosePendingCompleteBtnCommand { get; }


        /// <summary>
        /// Prism Command to open device history pop up.
        /// </summary>
        public DelegateCommand<object> NotificationButtonCommand { get; }

        /// <summary>
        /// Prism Command to show operator list popup
        /// </summary>
        public DelegateCommand<object> OperatorButtonCommand { get; }

        /// <summary>
        /// Prism Command to show the device info pop up.
        /// </summary>
        public DelegateCommand<object> ShowDeviceSummaryCommand { get; }

        /// <summary>
        /// Prism Command to Remove device.
        /// </summary>
        public DelegateCommand<object> RemoveDeviceCommand { get; }

        /// <summary>
        /// Prism Command to Refresh device.
        /// </summary>
        public DelegateCommand<object> RefreshDeviceCommand { get; }

        /// <summary>
        /// Runs AssignmentConfirmationTask, which publishes AssignmentConfirmed with the bound
        /// device.
        /// </summary>
        public DelegateCommand<object> AssignmentConfirmationCommand { get; }

        /// <summary>
        /// Runs AssignmentNegationTask, which publishes AssignmentNegated with the bound device.
        /// </summary>
        public DelegateCommand<object> AssignmentNegationCommand { get; }

        /// <summary>
        /// Runs StartManualDeviceOnboardingClickTask, which builds the onboarding payload on the
        /// device and publishes it.
        /// </summary>
        public DelegateCommand<object> ManualDeviceOnboardingClickCommand { get; }

        public bool ShowPopUp { get; set; } = false;

        /// <summary>
        /// Dynamic Collection of Portable Devices.
        /// </summary>
        public ObservableCollection<IPortableDevice> DeviceCollection
        {
            get { return _deviceList; }
            // SetProperty raises PropertyChanged only when the new reference differs from the
            // stored one.
            set { SetProperty(ref _deviceList, value); }
        }

        /// <summary>
        /// Property of Device Image.
        /// </summary>
        public object DeviceImage
        {
            get { return _deviceImage; }

            set { SetProperty(ref _deviceImage, value); }
        }

        /// <summary>
        /// Device Message property.
        /// </summary>
        public object Message
        {
            get { return _message; }

            set { SetProperty(ref _message, value); }
        }

        /// <summary>
        /// Message for Date and time of Calibration
        /// </summary>
        public object DateMessage
        {
            get { return _dateMessage; }

            set { SetProperty(ref _dateMessage, value); }
        }

        /// <summary>
        /// Message for Date and time of last alarms.
        /// </summary>
        public object AlarmsMessage
        {
            get { return _alarmsMessage; }

            set { SetProperty(ref _alarmsMessage, value); }
        }
        public object Title
        {
            get { return _title; }

            set { SetProperty(ref _title, value); }
        }

        public string Information
        {
            get { return _information; }

            set { SetProperty(ref _information, value); }
        }

        private bool _enableOperatorButton;

        private bool _isEnabled;

        private string _operatorName;
        public string OperatorName
        {
            get
            {
                return _operatorName;
            }
            set
            {
                SetProperty(ref _operatorName, value);
            }
        }

        private readonly IRegionManager _regionManager;
        #endregion

        #region CONSTRUCTOR

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Raises a property changed event so that the UI will update.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyname = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyname));
        }

        /// <summary>
        /// Every step runs inside one try. If a step throws, the error is logged and thrown on, so
        /// no view model is made with its commands and subscriptions unset.
        /// </summary>
        public ConnectMainViewModel(IEventAggregator eventAggregator, IRegionManager regionManager, IDialogService dialogService, IAppSettingsHandler appSettingsHandler)
        {
            try
            {
                _appSettingsHandler = appSettingsHandler;

                _dialogService = dialogService;

                _eventAggregator = eventAggregator;

                _regionManager = regionManager;

                // Snapshot of the settings; see appSettingsCopy for which methods use it and which
                // read live settings instead.
                appSettingsCopy = _appSettingsHandler.SettingsData.GetDeepCopy();

                DeviceImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Assets/Images/background.png"));

                // Created before the subscriptions below, so an event that arrives straight after
                // subscribing already has a collection to add to or remove from.
                DeviceCollection = new ObservableCollection<IPortableDevice>();

                ClosePendingCompleteBtnCommand = new DelegateCommand<object>(ClosePendingCompleteTaskClick);

                NotificationButtonCommand = new DelegateCommand<object>(ShowDeviceHistoryPopUp);

                ShowDeviceSummaryCommand = new DelegateCommand<object>(ShowDeviceSummary);

                RemoveDeviceCommand = new DelegateCommand<object>(RemoveDevice);

                RefreshDeviceCommand = new DelegateCommand<object>(RefreshDeviceHandler);

                OperatorButtonCommand = new DelegateCommand<object>(ShowOperatorListDialog);

                AssignmentConfirmationCommand = new DelegateCommand<object>(AssignmentConfirmationTask);

                AssignmentNegationCommand = new DelegateCommand<object>(AssignmentNegationTask);

                ManualDeviceOnboardingClickCommand = new DelegateCommand<object>(StartManualDeviceOnboardingClickTask);

                _eventAggregator.GetEvent<RemoveDeviceFromUiEvent>().Subscribe(RemoveDeviceFromUiTask);

                // The event can be published from any thread, while the collection is bound to the
                // view and is changed here only inside Dispatcher.Invoke. Contains uses the
                // device's equality, so a device published twice appears once, and UiStatus is
                // reset only when it is newly added.
                _eventAggregator.GetEvent<NewDeviceFoundEvent>().Subscribe(item =>
                {
                    Application.Current.Dispatcher?.Invoke(async () =>
                    {
                        if (!DeviceCollection.Contains(item))
                        {
                            DeviceCollection.Add(item);
                            item.UiStatus = UIStatus.Normal;
                        }
                    });
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Detailed exception");
                throw;
            }
        }

        #endregion


        #region METHODS
        /// <summary>
        /// The cast throws InvalidCastException if the command parameter is not an IPortableDevice.
        /// A null parameter is published as null.
        /// </summary>
        void AssignmentConfirmationTask(object obj)
        {
            var currentDevice = (IPortableDevice)obj;
            _eventAggregator?.GetEvent<AssignmentConfirmed>().Publish(currentDevice);
        }

        void AssignmentNegationTask(object obj)
        {
            var currentDevice = (IPortableDevice)obj;
            _eventAggregator?.GetEvent<AssignmentNegated>().Publish(currentDevice);
        }

        /// <summary>
        /// Marks the device's onboarding as active and trims its asset number. It then fills
        /// AddDeviceDtoForOnboarding from the device and from the live settings, and publishes the
        /// device so a listener can send the payload.
        /// </summary>
        private void StartManualDeviceOnboardingClickTask(object currentDevice)
        {
            var device = (IPortableDevice)currentDevice;

            device.DeviceOnboardingOperationStatus = DeviceOnboardingOperationStatus.Active;

            // Trim is skipped for a null asset number, which would otherwise throw; for example "
            // A12 " becomes "A12".
            if (device.AssetNumber != null)
                device.AssetNumber = device.AssetNumber.Trim();

            // SelectedBusinessUnitId is a pair: Item1 supplies the id here and Item2 the name just
            // below.
            device.AddDeviceDtoForOnboarding = new AddDeviceDto()
            {
                deviceTypeId = device.DeviceTypeId,
                customerId = _appSettingsHandler.SettingsData.CustomerId,
                businessUnitId = _appSettingsHandler.SettingsData.SelectedBusinessUnitId.Item1,
                serialNumber = device.SerialNumber,
                customerAssetNumber = device.AssetNumber,
                serviceDate = device.LastCalibratedPortalRecord,
                calibrationDueDate = device.CalibrationDuePortalRecord
            };

            device.AddDeviceDtoForOnboarding.businessUnitName =
                _appSettingsHandler.SettingsData.SelectedBusinessUnitId.Item2;

            // Published only after the DTO is complete, so a subscriber reading
            // AddDeviceDtoForOnboarding sees every field set.
            _eventAggregator.GetEvent<DeviceOnboardingPayloadCreatedEvent>().Publish(device);
        }


        /// <summary>
        /// Get the operator button content
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        private async Task<string> GetOperatorButtonContent(string serialNumber)
        {
            return "";
        }

        /// <summary>
        /// Get the operator name(s) using the serial number. 
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        private async Task<string> GetOperatorName(string serialNumber)
        {
            return "";
        }

        /// <summary>
        /// Display the operator list
        /// </summary>
        /// <param name="obj"></param>
        public async void ShowOperatorListDialog(object obj)
        {
            // Always passes Title and SelectedDevice. An operator counts as assigned in the V2
            // portal when deviceUser is non-null, and otherwise when the operator name is
            // non-empty. The keys differ by case. In the V2 branch, BusinessUnit is added only
            // when assigned. In the other branch, the operator id goes under "Id" when unassigned
            // and under "OperatorPrimaryId" when assigned.
            var device = (IPortableDevice)obj;

            IDialogParameters operatorListDialogParameters = new DialogParameters
            {
                { "Title", "Operator List" }
            };

            operatorListDialogParameters.Add("SelectedDevice", device);

            // Read from the constructor-time snapshot, so a portal switch made after this view
            // model was built does not change the branch taken here.
            if (appSettingsCopy.AppIsUsingV2Portal)
            {
                if (device.V2DevicePortalData.deviceUser == null)
                {
                    operatorListDialogParameters.Add("IsOperatorAssigned", false);
                    operatorListDialogParameters.Add("Id",null);
                    operatorListDialogParameters.Add("FullName", null);
                    operatorListDialogParameters.Add("AssignedOperatorMailId",
                        device.V2DevicePortalData.deviceUser?.uniqueId);
                }
                else
                {
                    operatorListDialogParameters.Add("IsOperatorAssigned", true);
                    operatorListDialogParameters.Add("Id", device.V2DevicePortalData.deviceUser.id);
                    operatorListDialogParameters.Add("FullName", device.V2DevicePortalData.deviceUser.fullName);
                    // Only this assigned case reads businessUnit, so V2 devices without a user
                    // never touch it.
                    operatorListDialogParameters.Add("BusinessUnit", device.V2DevicePortalData.businessUnit.name);
                    operatorListDialogParameters.Add("AssignedOperatorMailId",device.V2DevicePortalData.deviceUser.uniqueId);

                }

                // The dialog result is ignored; the callback is empty.
                _dialogService?.ShowDialog(nameof(OperatorListView), operatorListDialogParameters, _ => { });
            }
            else
            {
                // Reads the whole chain deviceDetails.operatorDetails, so a device whose portal
                // data lacks any of these objects throws here rather than opening the dialog.
                if (string.IsNullOrEmpty(device.DevicePortalData.deviceDetails.operatorDetails.OperatorName))
                {
                    operatorListDialogParameters.Add("IsOperatorAssigned", false);
                    operatorListDialogParameters.Add("Id", device.DevicePortalData.deviceDetails.operatorDetails.OperatorPrimaryId);
                    operatorListDialogParameters.Add("FullName", device.DevicePortalData.deviceDetails.operatorDetails.OperatorName);
                    operatorListDialogParameters.Add("BusinessUnit", device.DevicePortalData.deviceDetails.operatorDetails.Area);
                    operatorListDialogParameters.Add("AssignedOperatorMailId",
                        device.DevicePortalData.deviceDetails.operatorDetails.OperatorMailID);
                }
                else
                {
                    operatorListDialogParameters.Add("IsOperatorAssigned", true);
                    operatorListDialogParameters.Add("OperatorPrimaryId",
                        device.DevicePortalData.deviceDetails.operatorDetails.OperatorPrimaryId);
                    operatorListDialogParameters.Add("FullName",
                        device.DevicePortalData.deviceDetails.operatorDetails.OperatorName);
                    operatorListDialogParameters.Add("BusinessUnit",
                        device.DevicePortalData.deviceDetails.operatorDetails.Area);
                    operatorListDialogParameters.Add("AssignedOperatorMailId",
                        device.DevicePortalData.deviceDetails.operatorDetails.OperatorMailID);
                }

                _dialogService?.ShowDialog(nameof(OperatorListView), operatorListDialogParameters, _ => { });
            }
        }

        /// <summary>
        /// Closes the Trigger pending completed popup.
        /// </summary>
        /// <param name="obj"></param>
        void ClosePendingCompleteTaskClick(object obj)
        {
        }

        /// <summary>
        /// Removes the Device from the dynamic Collection with Prism Command.
        /// </summary>
        /// <param name="obj">Selected Device</param>
        void RemoveDevice(object obj)
        {
            // Events are published only when the device was actually in the collection, so a
            // second click on an already removed device publishes nothing. The info message is
            // sent before DeviceRemovedEvent.
            IPortableDevice device = (IPortableDevice)obj;

            if (DeviceCollection != null)
            {
                if (DeviceCollection.Contains(device))
                {
                    DeviceCollection.Remove(device);

                    _eventAggregator?.GetEvent<AppInfoEvent>().Publish("Device " + device.SerialNumber + " removed.");
                    _eventAggregator?.GetEvent<DeviceRemovedEvent>().Publish(device);
                }
            }
        }

        /// <summary>
        /// Removes the Device from the dynamic Collection.
        /// </summary>
        /// <param name="obj">Selected Device</param>
        void RemoveDeviceFromUiTask(IPortableDevice obj)
        {
            // Same steps as RemoveDevice, but run through Dispatcher.Invoke because the event may
            // arrive off the UI thread. Invoke is synchronous, so the publisher waits until the
            // removal and both follow-up events are done.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (DeviceCollection != null)
                {
                    if (DeviceCollection.Contains(obj))
                    {
                        DeviceCollection.Remove(obj);

                        _eventAggregator?.GetEvent<AppInfoEvent>().Publish("Device " + obj.SerialNumber + " removed.");
                        _eventAggregator?.GetEvent<DeviceRemovedEvent>().Publish(obj);
                    }
                }
            });
        }

        /// <summary>
        /// Refreshes the Device from the dynamic Collection with prism.
        /// </summary>
        /// <param name="obj">Selected Device</param>
        void RefreshDeviceHandler(object obj)
        {
            // Only devices still in the collection are refreshed. The status message names the
            // device handle rather than the serial number.
            IPortableDevice device = (IPortableDevice)obj;

            if (DeviceCollection != null)
            {
                if (DeviceCollection.Contains(device))
                {
                    _eventAggregator?.GetEvent<AppInfoEvent>().Publish("Checking for a device on " + device.DeviceHandle + ".");

                    _eventAggregator?.GetEvent<DeviceRefreshEvent>().Publish(device);
                }
            }
        }

        /// <summary>
        /// Shows the Device notification pop up history
        /// </summary>
        /// <param name="obj">Selected Device</param>
        public void ShowDeviceHistoryPopUp(object obj)
        {
            // Only sets ShowInfoPopUp on the device; nothing in this class resets it.
            IPortableDevice device = (IPortableDevice)obj;

            device.ShowInfoPopUp = true;
        }

        /// <summary>
        /// The keys and value types here must match what DeviceDataSummaryViewModel.OnDialogOpened
        /// reads: ExtractionPeriod as TimeSpan, the two counts as int and PortalOperationStatus as
        /// that enum.
        /// </summary>
        public void ShowDeviceSummary(object obj)
        {
            var dev = (IPortableDevice)obj;

            var parameters = new DialogParameters
            {
                { "Title", "Summary" },
                { "DeviceSerialNumber", dev.SerialNumber },
                { "DeviceType", dev.ProductType },
                { "ExtractionPeriod", dev.ExtractedEventLogPeriod },
                { "NumberOfAlarms", dev.NumberOfAlarms },
                { "NumberOfFaults", dev.NumberOfFaults },
                { "PortalOperationStatus", dev.OverallPortalUploadStatus }
            };

            _dialogService?.ShowDialog(nameof(DeviceDataSummaryView), parameters, result =>
            {
                // The summary dialog returns OK only for its "ok" button. Cancel, or None from any
                // other close, marks the notification as unseen.
                if (result.Result == ButtonResult.OK)
                {
                    dev.SummaryNotificationSeen = true;
                }
                else
                {
                    dev.SummaryNotificationSeen = false;
                }
            });
        }

        #endregion
    }
}
