/*
 * Backs a Prism settings dialog that edits a deep copy of the application settings and writes it
 * back only when the user saves. The constructor builds the copy and a selectable list of the
 * communicator's available handles, then decides which sections the view shows; OnDialogOpened
 * relies on that copy already existing. SaveSettings applies the checked handles and the dependent
 * flags to the copy and compares it with the live settings to publish events for modes switched
 * on. It then replaces the live settings, announces the change, writes the file and closes with
 * OK, while Cancel closes without touching the live settings.
 */
using GarleRex.WPF.Modules;
using GarleRex.WPF.Views;
using EvneLia.Helpers;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ConnectCore;
using ConnectCore.Interfaces;

namespace GarleRex.WPF.ViewModels
{
    public class SettingsViewModel : BindableBase, IDialogAware,INotifyPropertyChanged
    {
        IAppSettingsHandler _appSettingsHandler;
        IPortableCommunicator _communicator;
        IEventAggregator _eventAggregator;
        private bool _showOnboardingDataError;
        private string _portalUrl;

        #region Commands
        public event Action<IDialogResult> RequestClose;          
        public DelegateCommand SaveSettingsCommand { get; }
        public DelegateCommand CloseDialogCommand { get; }
        #endregion

        public string PortalURL 
        {
            get => _portalUrl;
            set
            {
                _portalUrl = value; 
                RaisePropertyChanged("PortalURL");
            }
        }
        public IAppSettings appSettingsCopy { get; set; }
        public bool IsDataLogFeatureEnabled { get; set; }
        public bool IsUserLogged { get; set; }
        public ObservableCollection<SelectableObject> AllCOMPortList { get; set; }
        public bool ShowAdvancedOptions { get; private set; }
        public bool ShowPortalURLList { get; private set; }
        public bool ShowDemoMode { get; private set; }
        public bool ShowOnboardingSettings { get; private set; }
        public bool ShowDiagnosticSettings { get; private set; }
        public bool ShowOnboardingDataError 
        {
            get
            {
                return _showOnboardingDataError;
            }
            set
            {
                _showOnboardingDataError = value;
                OnPropertyChanged();
            }
        }
        public string Title { get; set; }

        #region Constructor

        public SettingsViewModel(IAppSettingsHandler appSettingsHandler, IPortableCommunicator communicator,IEventAggregator eventAggregator)
        {
            this._appSettingsHandler = appSettingsHandler;
            this._communicator = communicator;
            this._eventAggregator = eventAggregator;
            SaveSettingsCommand = new DelegateCommand(SaveSettings);
            CloseDialogCommand = new DelegateCommand(CloseDialog);
            IsDataLogFeatureEnabled = AppGlobals.EnableDataLogFeature;
            IsUserLogged = !AppGlobals.IsUserLoggedIn;
            IAppSettings settings = appSettingsHandler.SettingsData;
            
            // Index 3 is shown as the fixed label "V2 Portal"; any other index is looked up in
            // PortalURLs, so it must lie within that list's bounds.
            if(settings.SelectedPortalURL == 3)
            {
                PortalURL = "V2 Portal";
            }
            else
            {
                PortalURL = settings.PortalURLs[settings.SelectedPortalURL];
            }
            ShowOnboardingDataError = false;
            ShowDiagnosticSettings = false;
            // Must run before OnDialogOpened, which reads appSettingsCopy.
            ReadAppSettings();
            ShowAdvancedOptions = true;
            ShowPortalURLList = true;
            ShowDemoMode = false;
            // ShowOnboardingSettings stays at its default of false unless the feature flag is on.
            if (AppGlobals.EnableDeviceOnboardingFeature)
                ShowOnboardingSettings = true;
        }
        #endregion

        #region Functions
        private void SaveSettings()
        {
            // The selected port list is rebuilt from the checkboxes rather than edited. A port
            // saved earlier that has no entry in AllCOMPortList, because it was not available when
            // the dialog opened, is therefore dropped.
            appSettingsCopy.SelectedCOMPortsToScan.Clear();
            foreach (var item in AllCOMPortList)
            {
                if (item.IsSelected)
                {
                    appSettingsCopy.SelectedCOMPortsToScan.Add(item.Name);
                }
            }
            // A delete flag cannot stay on without its matching read flag; for example,
            // ReadDataLog off forces DeleteDataLog off.
            if (!appSettingsCopy.ReadEventLogs)
            {
                appSettingsCopy.DeleteDeviceLogs = false;
            }
            if (!appSettingsCopy.ReadDataLog)
            {
                appSettingsCopy.DeleteDataLog = false;
            }
            // These comparisons read the live settings, so they must run before UpdateSettings.
            // Afterwards both sides are equal and no change events would fire. Only switching a
            // mode on publishes, after the live value is written so that subscribers read it.
            if (_appSettingsHandler.SettingsData.PoolFleetMode != appSettingsCopy.PoolFleetMode)
            {
                if(appSettingsCopy.PoolFleetMode)
                {
                    _appSettingsHandler.SettingsData.PoolFleetMode = appSettingsCopy.PoolFleetMode;
                    _eventAggregator?.GetEvent<PoolFleetModeSettingChangedEvent>().Publish();
                }
            }
            if (_appSettingsHandler.SettingsData.SelectedPortalURL != appSettingsCopy.SelectedPortalURL)
            {
                // Only a switch to index 3 updates the label; switching to any other index leaves
                // PortalURL as it was.
                if(appSettingsCopy.SelectedPortalURL == 3)
                {
                    PortalURL = "V2 Portal";
                }
            }

            // Turning AllDeviceSettings on forces all six device flags on in the copy. This runs
            // after the delete flags were cleared above, so the forced values survive the save.
            if (_appSettingsHandler.SettingsData.AllDeviceSettings != appSettingsCopy.AllDeviceSettings)
            {
                if (appSettingsCopy.AllDeviceSettings)
                {
                    appSettingsCopy.ReadEventLogs = true;
                    appSettingsCopy.DeleteDeviceLogs = true;
                    appSettingsCopy.TimeSync = true;
                    appSettingsCopy.MuteDevices = true;
                    appSettingsCopy.ReadDataLog = true;
                    appSettingsCopy.DeleteDataLog = true;
                }
            }
            // Checked after the block above, so a mute forced on there is published too.
            if(_appSettingsHandler.SettingsData.MuteDevices != appSettingsCopy.MuteDevices)
            {
                if(appSettingsCopy.MuteDevices)
                {
                    _appSettingsHandler.SettingsData.MuteDevices = appSettingsCopy.MuteDevices;
                    _eventAggregator?.GetEvent<MuteDevicesSettingChanged>().Publish();
                }
            }

            if (_appSettingsHandler.SettingsData.DeviceOnboarding != appSettingsCopy.DeviceOnboarding)
            {
                if (appSettingsCopy.DeviceOnboarding)
                {
                    _appSettingsHandler.SettingsData.DeviceOnboarding = appSettingsCopy.DeviceOnboarding;
                    _eventAggregator?.GetEvent<DeviceOnboardingTurnedOnEvent>().Publish();
                }
                else
                {
                    // Switching onboarding off also clears both onboarding modes in the copy, so
                    // the two checks below, which need DeviceOnboarding on, publish nothing.
                    appSettingsCopy.ManualDeviceOnboarding = false;
                    appSettingsCopy.AutomaticDeviceOnboarding = false;

                    _eventAggregator?.GetEvent<DeviceOnboardingTurnedOffEvent>().Publish();
                }
            }

            // Automatic and manual onboarding publish only when onboarding is on in the copy and
            // that mode itself is being switched on; switching a mode off publishes nothing.
            if (appSettingsCopy.DeviceOnboarding)
            {
                if (_appSettingsHandler.SettingsData.AutomaticDeviceOnboarding != appSettingsCopy.AutomaticDeviceOnboarding)
                {
                    if (appSettingsCopy.AutomaticDeviceOnboarding)
                    {
                        _eventAggregator?.GetEvent<AutomaticDeviceOnboardingTurnedOnEvent>().Publish();
                    }
                }
            }

            if (appSettingsCopy.DeviceOnboarding)
            {
                if (_appSettingsHandler.SettingsData.ManualDeviceOnboarding != appSettingsCopy.ManualDeviceOnboarding)
                {
                    if (appSettingsCopy.ManualDeviceOnboarding)
                    {
                        _eventAggregator?.GetEvent<ManualDeviceOnboardingTurnedOnEvent>().Publish();
                    }
                }
            }

            // The copy replaces the live settings first, then the general change event is
            // published and the file is written, so subscribers to SettingsChangedEvent already
            // see the new values.
            _appSettingsHandler.UpdateSettings(appSettingsCopy);
            _eventAggregator?.GetEvent<SettingsChangedEvent>().Publish();
            _appSettingsHandler.WriteSettingsToFile();
            RaiseRequestClose(new DialogResult(ButtonResult.OK));
        }
        private void ReadAppSettings()
        {
            // Edits go to this deep copy, so closing with Cancel leaves the live settings
            // unchanged.
            appSettingsCopy = _appSettingsHandler.SettingsData.GetDeepCopy();
            List<string> comPortsList = _communicator.GetAvailableHandles();
            List<string> selectedComPortList = appSettingsCopy.SelectedCOMPortsToScan;
            AllCOMPortList = new ObservableCollection<SelectableObject>();
            foreach (var comPort in comPortsList)
            {
                SelectableObject o = new SelectableObject();
                o.Name = comPort;
                // Entries are marked selected by exact string equality with the saved names.
                if (selectedComPortList.Any(p => p.Equals(comPort)))
                {
                    o.IsSelected = true;
                }
                AllCOMPortList.Add(o);
            }
        }
        #endregion

        #region IDialogAware related functions and events
        public bool CanCloseDialog()
        {
            return true;
        }
        private void CloseDialog()
        {
            RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
        }
        public void OnDialogClosed()
        {
           
        }
        public void OnDialogOpened(IDialogParameters parameters)
        {
            // The error is shown only when onboarding is enabled and BusinessUnits is an empty
            // list; a null list shows no error.
            if(appSettingsCopy.BusinessUnits != null)
            {
                if (appSettingsCopy.IsDeviceOnboardingEnabled)
                {
                    if (appSettingsCopy.BusinessUnits.Count == 0)
                        ShowOnboardingDataError = true;
                }
            }
            
            
        }
        public virtual void RaiseRequestClose(IDialogResult dialogResult)
        {
            RequestClose?.Invoke(dialogResult);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyname = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyname));
        }

        #endregion


    }
}
