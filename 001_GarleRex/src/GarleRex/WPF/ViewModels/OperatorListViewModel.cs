/*
 * Backs a Prism dialog that shows which operator a portable device is assigned to and lets the
 * user assign, change or remove that operator through the operator services. Every operation
 * branches on AppIsUsingV2Portal: that path works with V2PortalOperatorRecord items and Guid ids,
 * the other with OperatorModel items, a PortalOperatorRecord list and int ids. OnDialogOpened
 * seeds the device, the assignment flag and the current operator from the dialog parameters and
 * starts loading the operator list; the commands then read and update that shared state. After
 * each successful portal change the device data is fetched again before the displayed operator
 * fields are updated.
 */
using ConnectCore.Interfaces;
using EvneLia.Helpers;
using AlveRio.Interfaces;
using AlveRio.PortalCommunication;
using AlveRio.Services;
using AlveRio.V2;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace GarleRex.WPF.ViewModels
{
    public class OperatorListViewModel : BindableBase ,INotifyPropertyChanged, IDialogAware
    {
        private IGenericPortalManager _portalManager;
        private IGenericOperatorServices _operatorServices;
        private string _deviceSerialNumber;
        private string _currentlyAssignedOperatorMailId;
        private string _currentlyAssignedOperatorFirstName;
        private string _currentlyAssignedOperatorLastName;
        private string _currentlyAssignedOperatorName;
        private string _businessUnitName;
        private List<V2PortalOperatorRecord> _operatorsList;
        /// <summary>
        /// Filled only when not on the V2 portal; its AvailableOperators collection is what the
        /// assign button check counts on that path.
        /// </summary>
        private PortalOperatorRecord _v15OperatorsList;
        private bool _isOperatorAssigned;
        /// <summary>
        /// Device handed in by the opener; every assign, change and unassign call passes it to the
        /// operator services.
        /// </summary>
        private IPortableDevice selectedDevice;
        /// <summary>
        /// Current operator id for the non-V2 path; null when none is assigned or after an
        /// unassign, and passed to the unassign call.
        /// </summary>
        private int? _currentlyAssignedIntOperatorPrimaryId;
        /// <summary>
        /// Current operator id for the V2 path, compared with the selected record's id to detect a
        /// repeat assignment.
        /// </summary>
        private Guid? _currentlyAssignedOperatorPrimaryId;
        private bool _operationInProgress;
        private string _statusMessage;
        private string _title;
        /// <summary>
        /// Settings object taken from the handler at construction; AppIsUsingV2Portal is read from
        /// it each time an operation runs.
        /// </summary>
        IAppSettings _appSettings;

        #region Commands
        public DelegateCommand<object> AssignOrChangeAssignmentCommand { get ; set ; }
        public DelegateCommand UnAssignCommand { get ; set ; }
        public DelegateCommand CloseDialogCommand { get ; set ; }
        #endregion

        #region Bindable properties
        public string DeviceSerialNumber 
        { 
            get => _deviceSerialNumber;
            set
            {
                _deviceSerialNumber = value;
                OnPropertyChanged();
            }
        }
        public string CurrentlyAssignedOperatorMailID 
        {
            get => _currentlyAssignedOperatorMailId;
            set
            {
                _currentlyAssignedOperatorMailId = value;
                OnPropertyChanged();
            }
        }
        public string CurrentlyAssignedOperatorFirstName 
        {
            get => _currentlyAssignedOperatorFirstName;
            set
            {
                _currentlyAssignedOperatorFirstName = value;
                OnPropertyChanged();
            }
        }
        public string CurrentlyAssignedOperatorLastName
        {
            get => _currentlyAssignedOperatorLastName;
            set
            {
                _currentlyAssignedOperatorLastName = value;
                OnPropertyChanged();
            }
        }
        public string CurrentlyAssignedOperatorName 
        {
            get => _currentlyAssignedOperatorName;
            set
            {
                _currentlyAssignedOperatorName = value;
                OnPropertyChanged();
            }
        }
        public string BusinessUnitName
        {
            get
            {
                return _businessUnitName;
            }
            set { _businessUnitName = value; OnPropertyChanged(); }
        }
        public List<V2PortalOperatorRecord> OperatorsList 
        {
            get => _operatorsList;
            set
            {
                _operatorsList = value;
                OnPropertyChanged();
                // Raised as well because IsAssignButtonEnabled is computed from this list.
                OnPropertyChanged("IsAssignButtonEnabled");
            }
        }
        public PortalOperatorRecord V15OperatorsList
        {
            get => _v15OperatorsList;
            set
            {
                _v15OperatorsList = value;
                OnPropertyChanged();
                // Same dependent notification as OperatorsList, for the non-V2 list.
                OnPropertyChanged("IsAssignButtonEnabled");
            }
        }
        /// <summary>
        /// True when either list has at least one entry. A null list makes its comparison null,
        /// which counts as false. So with OperatorsList null and two AvailableOperators in
        /// V15OperatorsList the result is true, and with both null it is false.
        /// </summary>
        public bool IsAssignButtonEnabled 
        {
            get
            {
                if ((OperatorsList?.Count > 0) || (V15OperatorsList?.AvailableOperators.Count > 0))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        public bool IsOperatorAssigned 
        {
            get
            {
                return _isOperatorAssigned;
            }
            set
            {
                _isOperatorAssigned = value;
                OnPropertyChanged();
            }
        }
        public int? CurrentlyAssignedIntOperatorPrimaryId
        {
            get
            {
                return _currentlyAssignedIntOperatorPrimaryId;
            }
            set
            {
                _currentlyAssignedIntOperatorPrimaryId = value;
                OnPropertyChanged();
            }
        }
        public Guid? CurrentlyAssignedOperatorPrimaryID 
        { 
            get
            {
                return _currentlyAssignedOperatorPrimaryId;    
            }
            set
            {
                _currentlyAssignedOperatorPrimaryId = value;
                OnPropertyChanged();
            }       
        }
        public bool OperationInProgress 
        {
            get => _operationInProgress;
            set
            {
                _operationInProgress = value; 
                OnPropertyChanged();
            }
        }
        public string StatusMessage 
        {
            get => _statusMessage; 
            set 
            { 
                _statusMessage = value; 
                OnPropertyChanged();
            }
        }
        public string Title 
        {
            get => _title;
        }

        #endregion
        public event Action<IDialogResult> RequestClose;
        #region Constructors
        public OperatorListViewModel(IEventAggregator EventAggregator, IGenericPortalManager portalManager, IGenericOperatorServices operatorServices, IAppSettingsHandler appSettingsHandler)
        {
            _portalManager = portalManager;
            _operatorServices = operatorServices;
            _appSettings = appSettingsHandler.SettingsData;
            // The commands are created once here and bound by the view for the dialog's lifetime.
            AssignOrChangeAssignmentCommand = new DelegateCommand<object>(AssignOrChangeAssignment);
            UnAssignCommand = new DelegateCommand(UnAssignDevice);
            CloseDialogCommand = new DelegateCommand(CloseDialog);

            
        }
        #endregion

        #region Dialog Related
        public bool CanCloseDialog() 
        {
            return true;
        }
        public void OnDialogClosed()
        {
        }

        /// <summary>
        /// Closing always reports OK without parameters, so the opener receives no assignment
        /// result through the dialog.
        /// </summary>
        public void CloseDialog()
        {
            RaiseRequestClose(new DialogResult(ButtonResult.OK));
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // Get values from outside vm
            selectedDevice = parameters.GetValue<IPortableDevice>("SelectedDevice");
            DeviceSerialNumber = selectedDevice?.SerialNumber;
            // When this flag is false, the id, name and business unit keys are not read at all.
            IsOperatorAssigned = parameters.GetValue<bool>("IsOperatorAssigned");
            if (IsOperatorAssigned)
            {
                if(_appSettings.AppIsUsingV2Portal)
                {
                    // V2 ids are read as a Guid under "Id", while the other path reads an int
                    // under "OperatorPrimaryId"; the opener must supply the type that matches the
                    // mode.
                    CurrentlyAssignedOperatorPrimaryID = parameters.GetValue<Guid>("Id");
                    CurrentlyAssignedOperatorName = parameters.GetValue<string>("FullName");
                    BusinessUnitName = parameters.GetValue<string>("BusinessUnit");
                }
                else
                {
                    CurrentlyAssignedIntOperatorPrimaryId = parameters.GetValue<int>("OperatorPrimaryId");
                    CurrentlyAssignedOperatorName = parameters.GetValue<string>("FullName");
                    BusinessUnitName = parameters.GetValue<string>("BusinessUnit");
                }
            }
            
            // Raised on the calling thread before either fetch starts, so the view can show a busy
            // state as soon as the dialog opens.
            OperationInProgress = true;
            if (_appSettings.AppIsUsingV2Portal)
            {
                // The list is fetched on a worker thread and this method returns without waiting.
                // The setter raises its change notification from that thread when the result
                // arrives, and the busy flag is cleared only then.
                Task.Run(async () => 
                { 
                    OperatorsList = await _operatorServices.GetOperatorsList();
                    OperationInProgress = false;
                });
            }
            else
            {
                Task.Run(async () => 
                { 
                  V15OperatorsList  = await _operatorServices.V15GetOperatorsList();
                  OperationInProgress = false;
                });
            }
        }
        #endregion

        #region Functions
        /// <summary>
        /// Handles the assign command for the operator chosen in the view. The argument is cast to
        /// V2PortalOperatorRecord or OperatorModel according to the portal mode, so the view's
        /// items must match the mode. If an operator is already assigned, the same id is rejected
        /// with a message and no call is made, while a different id goes through the
        /// change-assignment call. With none assigned, the assign call is used. OperationInProgress
        /// covers the whole method, including the rejected case.
        /// </summary>
        async void AssignOrChangeAssignment(object obj)
        {
            bool operationResult = false;
            OperationInProgress = true;
            if (_appSettings.AppIsUsingV2Portal)
            {
                V2PortalOperatorRecord opr = (V2PortalOperatorRecord)obj;
                if (IsOperatorAssigned)
                {
                    // Lifted comparison of the record's Guid with the nullable current id.
                    if (opr.id == CurrentlyAssignedOperatorPrimaryID)
                    {
                        StatusMessage = "Selected operator is already assigned to the device.";
                        operationResult = false;
                    }
                    else
                    {
                        bool result = await _operatorServices.ChangeAssignmentTask(selectedDevice, opr.id);
                        if (result)
                        {
                            StatusMessage = "Changed assignment of the device to the selected operator.";
                            operationResult = true;
                            // The device data is refreshed from the portal before the displayed
                            // operator is replaced. The name joins first and last name with one
                            // space, so "Ann" and "Lee" give "Ann Lee".
                            await _operatorServices.GetDeviceDataFromPortal(selectedDevice);
                            CurrentlyAssignedOperatorPrimaryID = opr.id;
                            CurrentlyAssignedOperatorName = opr.firstName + " " + opr.lastName;
                        }
                        else
                        {
                            StatusMessage = "An error occured while changing assignment of the device to selected operator.";
                            operationResult = false;
                        }
                    }
                }
                else
                {
                    bool result = await _operatorServices.AssignDeviceTask(selectedDevice, opr.id);
                    if (result)
                    {
                        StatusMessage = "Assigned selected operator to the device";
                        operationResult = true;
                        await _operatorServices.GetDeviceDataFromPortal(selectedDevice);
                        CurrentlyAssignedOperatorPrimaryID = opr.id;
                        CurrentlyAssignedOperatorName = opr.firstName + " " + opr.lastName;
                        // Only the fresh-assign path sets IsOperatorAssigned; a change leaves it
                        // true.
                        IsOperatorAssigned = true;
                    }
                    else
                    {
                        StatusMessage = "An error occured while assigning the device to selected operator.";
                        operationResult = false;
                    }
                }
                // Cleared after every outcome of the V2 branch: success, failure or an already
                // assigned operator.
                OperationInProgress = false;
            }
            else
            {
                OperatorModel opr = (OperatorModel)obj;
                if (IsOperatorAssigned)
                {
                    // The same repeat check on int ids, comparing the record's int with the
                    // nullable current id.
                    if (opr.OperatorPrimaryId == CurrentlyAssignedIntOperatorPrimaryId)
                    {
                        StatusMessage = "Selected operator is already assigned to the device.";
                        operationResult = false;
                    }
                    else
                    {
                        bool result = await _operatorServices.V15ChangeAssignmentTask(selectedDevice, opr.OperatorPrimaryId);
                        if (result)
                        {
                            StatusMessage = "Changed assignment of the device to the selected operator.";
                            operationResult = true;
                            await _operatorServices.V15GetDeviceDataFromPortal(selectedDevice);
                            CurrentlyAssignedIntOperatorPrimaryId = opr.OperatorPrimaryId;
                            CurrentlyAssignedOperatorName = opr.OperatorName;
                            // This path also records the operator's email, which the V2 branch
                            // leaves unchanged.
                            CurrentlyAssignedOperatorMailID = opr.Email;
                        }
                        else
                        {
                            StatusMessage = "An error occured while changing assignment of the device to selected operator.";
                            operationResult = false;
                        }
                    }
                }
                else
                {
                    bool result = await _operatorServices.V15AssignDeviceTask(selectedDevice, opr.OperatorPrimaryId);
                    if (result)
                    {
                        StatusMessage = "Assigned selected operator to the device";
                        operationResult = true;
                        await _operatorServices.V15GetDeviceDataFromPortal(selectedDevice);
                        CurrentlyAssignedIntOperatorPrimaryId = opr.OperatorPrimaryId;
                        CurrentlyAssignedOperatorName = opr.OperatorName;
                        CurrentlyAssignedOperatorMailID = opr.Email;
                        IsOperatorAssigned = true;
                    }
                    else
                    {
                        StatusMessage = "An error occured while assigning the device to selected operator.";
                        operationResult = false;
                    }
                }
                // Cleared after every outcome of the non-V2 branch, matching the V2 branch.
                OperationInProgress = false;
            }
        }
        /// <summary>
        /// Removes the current operator from the device. With nothing assigned, it only sets a
        /// status message and never touches OperationInProgress; otherwise the busy flag wraps the
        /// portal call. The V2 call needs only the device, while the other path also passes the
        /// current int id.
        /// </summary>
        async void UnAssignDevice()
        {
            bool operationResult = false;
            if (_appSettings.AppIsUsingV2Portal)
            {
                if (IsOperatorAssigned)
                {
                    OperationInProgress = true;
                    bool result = await _operatorServices.UnAssignDeviceTask(selectedDevice);
                    if (result)
                    {
                        StatusMessage = "Unassigned device";
                        operationResult = true;
                        await _operatorServices.GetDeviceDataFromPortal(selectedDevice);
                        // After a successful unassign and device refresh, the id becomes null and
                        // the name an empty string, which puts the dialog in the same state as
                        // before any assignment.
                        CurrentlyAssignedOperatorPrimaryID = null;
                        CurrentlyAssignedOperatorName = "";
                        IsOperatorAssigned = false;
                    }
                    else
                    {
                        StatusMessage = "An error occured while unassigning the device.";
                        operationResult = false;
                    }
                    OperationInProgress = false;
                }
                else
                {
                    StatusMessage = "Nothing to unassign";
                    operationResult = false;
                }


            }
            else
            {
                if (IsOperatorAssigned)
                {
                    OperationInProgress = true;
                    bool result = await _operatorServices.V15UnAssignDeviceTask(selectedDevice, CurrentlyAssignedIntOperatorPrimaryId);
                    if (result)
                    {
                        StatusMessage = "Unassigned device";
                        operationResult = true;
                        await _operatorServices.V15GetDeviceDataFromPortal(selectedDevice);
                        CurrentlyAssignedIntOperatorPrimaryId = null;
                        CurrentlyAssignedOperatorName = "";
                        // Clears the email as well, since only this path sets it.
                        CurrentlyAssignedOperatorMailID = "";
                        IsOperatorAssigned = false;
                    }
                    else
                    {
                        StatusMessage = "An error occured while unassigning the device.";
                        operationResult = false;
                    }
                    OperationInProgress = false;
                }
                else
                {
                    StatusMessage = "Nothing to unassign";
                    operationResult = false;
                }
            }
        }
        /// <summary>
        /// Declared here, and the class lists INotifyPropertyChanged again, so bindings that reach
        /// the class through that interface subscribe to this event, and OnPropertyChanged raises
        /// it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setters call this without
        /// arguments. OperatorsList passes "IsAssignButtonEnabled" explicitly to notify the
        /// dependent property.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyname = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyname));
        }
        public virtual void RaiseRequestClose(IDialogResult dialogResult)
        {
            // Does nothing when nobody has subscribed to RequestClose.
            RequestClose?.Invoke(dialogResult);
        }
        #endregion
    }
}
