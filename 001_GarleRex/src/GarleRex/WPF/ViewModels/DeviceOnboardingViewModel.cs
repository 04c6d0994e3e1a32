using GarleRex.WPF.Helpers;
using GarleRex.WPF.Models;
using EvneLia.Helpers;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System.Collections.Generic;
using System;
using System.Linq;
using NLog;
using System.ComponentModel;
using AlveRio.V2;

namespace GarleRex.WPF.ViewModels
{
    /// <summary>
    /// ViewModel for Device onboarding view.
    /// </summary>
    public class DeviceOnboardingViewModel : BindableBase, INotifyPropertyChanged, IDialogAware
    {
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();
        public IAppSettingsHandler _appSettingsHandler;
        private IEventAggregator _eventAggregator;


        /// <summary>
        /// Title of the dialog to be shown
        /// </summary>
        public string Title => "Adding Devices";

        /// <summary>
        /// Notifies host that dialog should be closed
        /// </summary>
        public event Action<IDialogResult> RequestClose;

        #region COMMAND PROPERTIES

        /// <summary>
        /// Command property to trigger the save and close event
        /// </summary>
        public DelegateCommand<object> SaveOnboardingSettingsCommand { get; }

        /// <summary>
        /// Command property to trigger the close event
        /// </summary>
        public DelegateCommand CloseDialogCommand { get; }

        #endregion COMMAND PROPERTIES

        #region PROPERTIES

        /// <summary>
        /// User's app settings
        /// </summary>
        public IAppSettings appSettings { get; set; }

        private List<BusinessUnitDto> _businessUnits;

        /// <summary>
        /// Contains a list of business units to choose from
        /// Required for asset association
        /// </summary>
        public List<BusinessUnitDto> BusinessUnits
        {
            get => _businessUnits;
            set
            {
                _businessUnits = value;
                OnPropertyChanged(nameof(BusinessUnits));
            }
        }

        private BusinessUnitDto _selectedBusinessUnitDto;

        /// <summary>
        /// Selected business unit from the list.
        /// Default value is the first business unit in the list
        /// </summary>
        public BusinessUnitDto SelectedBusinessUnit
        {
            get => _selectedBusinessUnitDto;
            set
            {
                _selectedBusinessUnitDto = value;
                OnPropertyChanged(nameof(SelectedBusinessUnit));
            }
        }

        private bool _isAuthorised;

        /// <summary>
        /// This holds the authorization status of the admin who is using the onboarding feature.
        /// </summary>
        public bool IsAuthorised
        {
            get => _isAuthorised;
            set
            {
                _isAuthorised = value;
                OnPropertyChanged(nameof(IsAuthorised));
            }
        }

        #endregion PROPERTIES

        /// <summary>
        /// IsAuthorised starts as true and keeps that value unless OnDialogOpened reads it from the
        /// parameters.
        /// </summary>
        public DeviceOnboardingViewModel(IAppSettingsHandler appSettingsHandler, IEventAggregator eventAggregator)
        {
            _appSettingsHandler = appSettingsHandler;
            _eventAggregator = eventAggregator;
            // Stored copy. CloseDialog writes to the handler's live SettingsData, not to this
            // object.
            appSettings = _appSettingsHandler.SettingsData.GetDeepCopy();
            SaveOnboardingSettingsCommand = new DelegateCommand<object>(SaveOnboardingSettings);
            CloseDialogCommand = new DelegateCommand(CloseDialog);
            IsAuthorised = true;
        }

        #region events

        /// <summary>
        /// Handles event when a dialog is closed
        /// </summary>
        /// <returns></returns>
        public bool CanCloseDialog()
        {
            return true;
        }

        /// <summary>
        /// Handles event when a dialog is closed
        /// </summary>
        public void OnDialogClosed()
        {
        }

        /// <summary>
        /// Handles event when a dialog is opened and fetches the values from the parameters object
        /// </summary>
        /// <param name="parameters"></param>
        public void OnDialogOpened(IDialogParameters parameters)
        {
            // The opener must pass a List<BusinessUnitDto> under "BusinessUnitDto" and a bool
            // under "IsAuthorised".
            try
            {
                BusinessUnits = parameters.GetValue<List<BusinessUnitDto>>("BusinessUnitDto");
                // A null list makes FirstOrDefault throw, so the IsAuthorised line is skipped and
                // its value stays true. An empty list leaves no selection.
                SelectedBusinessUnit = BusinessUnits.FirstOrDefault();
                IsAuthorised = parameters.GetValue<bool>("IsAuthorised");
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error in opening dialog for business unit selection");
            }
        }
        #endregion events

        /// <summary>
        /// Handles the onboarding window close click event
        /// </summary>
        private void CloseDialog()
        {
            // DeviceOnboarding is cleared on the shared settings before the Cancel result is
            // raised.
            _appSettingsHandler.SettingsData.DeviceOnboarding = false;
            RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
        }

        /// <summary>
        /// Handles event when the onboarding settings changed through the UI
        /// </summary>
        /// <param name="obj"></param>
        private void SaveOnboardingSettings(object obj)
        {
            // A null parameter keeps the current selection. The OK result carries no parameters,
            // so the chosen unit is available only through SelectedBusinessUnit.
            if (obj != null)
            {
                SelectedBusinessUnit = (BusinessUnitDto)obj;
            }
            RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
        }

        public virtual void RaiseRequestClose(IDialogResult dialogResult)
        {
            RequestClose?.Invoke(dialogResult);
        }

        /// <summary>
        /// The class lists INotifyPropertyChanged again, so the interface maps to this event and
        /// not to BindableBase's. The properties here therefore notify through OnPropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises a property changed event so that the UI will update.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyname = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyname));
        }

    }
}
