/*
 * Backs a Prism sign-in dialog. The user id and password typed in the view are sent to the portal
 * manager, and the dialog closes with OK and the signed-in user's details only when authentication
 * succeeds. The sign-in button state is computed from the two input fields and the in-progress
 * flag, so each of those setters raises a change for SignInButtonEnabled as well as for itself.
 * Cancelling closes with Cancel and an AuthenticationChanged value of false, so the caller can
 * read the same key from either result.
 */
using GarleRex.WPF.Views;
using AlveRio.PortalCommunication;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;

namespace GarleRex.WPF.ViewModels
{
    public class LoginViewModel: BindableBase, IDialogAware 
    {
        private string _password;
        private string _userId;
        private string _authResultMessage;
        private bool _signInButtonEnabled;
        private bool _authInProgress;
        private DelegateCommand<string> _closeDialogCommand;

        private readonly IPortalManager _portalManager; 

        #region properties
        public string Title { get; set; }
        public string UserId 
        {
            get => _userId;
            set
            {
                _userId = value;
                RaisePropertyChanged("UserId");
                // Also notifies SignInButtonEnabled because its getter depends on UserId; without
                // this the button would not re-evaluate as the user types.
                RaisePropertyChanged("SignInButtonEnabled");
            }
        }
        public string Password
        { get => _password;
            set
            {
                 _password = value;
                RaisePropertyChanged("Password");
                // Same dependency as UserId: the button state must be recomputed whenever the
                // password changes.
                RaisePropertyChanged("SignInButtonEnabled");
            }
        }
        public string AuthResultMessage
        {
            get => _authResultMessage;
            set
            {
                SetProperty(ref _authResultMessage, value);
                RaisePropertyChanged("AuthResultMessage");
            }
        }
        /// <summary>
        /// Computed on every read rather than stored: enabled only when both fields are non-empty
        /// and no sign-in is running. For example, UserId "op1" with an empty Password gives false.
        /// </summary>
        public bool SignInButtonEnabled 
        {
            get
            {
                if (string.IsNullOrEmpty(UserId) || string.IsNullOrEmpty(Password) || AuthInProgress)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            set
            {
                _signInButtonEnabled = value;
                RaisePropertyChanged("SignInButtonEnabled");
            }
        }
        public bool AuthInProgress  
        {
            get => _authInProgress;
            set
            {
                _authInProgress= value;
                RaisePropertyChanged("AuthInProgress");
                RaisePropertyChanged("AuthNotInProgress");
                // The in-progress flag feeds the button state and its inverse AuthNotInProgress,
                // so all three notifications are raised together.
                RaisePropertyChanged("SignInButtonEnabled");
            }
        }
        public bool AuthNotInProgress => !AuthInProgress;
        public event Action<IDialogResult> RequestClose;
        #endregion

        #region Commands
        public DelegateCommand<string> CloseDialogCommand => _closeDialogCommand ?? (_closeDialogCommand = new DelegateCommand<string>(CloseDialog));
        public DelegateCommand SignInUserCommand => new DelegateCommand(SignIn);
        #endregion

        #region Constructors
        public LoginViewModel(IPortalManager portalManager)
        {
            _portalManager = portalManager;
            AuthInProgress = false;
        }
        #endregion

        #region IDialogAware related functions and events
        public bool CanCloseDialog()
        {
            return true;
        }

        protected virtual void CloseDialog(string parameter)
        {
            DialogParameters outputParams = new DialogParameters();
            outputParams.Add("AuthenticationChanged", false);
            RaiseRequestClose(new DialogResult(ButtonResult.Cancel, outputParams));
        }

        public void OnDialogClosed()
        {
        }

        /// <summary>
        /// Prefills the user id from the caller's "UserID" parameter, which through the UserId
        /// setter also refreshes the button state.
        /// </summary>
        public void OnDialogOpened(IDialogParameters parameters)
        {
            UserId = parameters.GetValue<string>("UserID");
        }
        public virtual void RaiseRequestClose(IDialogResult dialogResult)
        {
            RequestClose?.Invoke(dialogResult);
        }
        #endregion

        #region Functions
        private async void SignIn()
        {
            ButtonResult result = ButtonResult.None;
            DialogParameters resultData = new DialogParameters();
            (bool AuthenticationStatus, string FullName, string ErrorMessage) authenticationResult = (false, "", "");
            // Setting AuthInProgress first makes SignInButtonEnabled evaluate to false, so the
            // button stays disabled for the whole await and a second sign-in cannot start.
            AuthInProgress = true;
            SignInButtonEnabled = false;
            authenticationResult = await _portalManager.V15AuthenticateUser(UserId, Password);
            if (authenticationResult.AuthenticationStatus)
            {
                AuthInProgress = false;
                result = ButtonResult.OK;
                resultData.Add("AuthenticationChanged", true);
                resultData.Add("AuthenticatedUserID", UserId);
                resultData.Add("AuthenticatedUserName", authenticationResult.FullName);
                resultData.Add("AuthenticationError", "");
                AuthResultMessage = "Login to Connect Portal Successful";
                // Closing with OK passes the authenticated id and full name back to the opener
                // under these keys; AuthenticationError is empty on this path.
                RaiseRequestClose(new DialogResult(result, resultData));
            }
            else
            {
                // On failure the dialog stays open with the portal's error message and the button
                // enabled again, so the user can correct the input and retry.
                AuthInProgress = false;
                SignInButtonEnabled = true;   
                AuthResultMessage = authenticationResult.ErrorMessage;
            }

        }
        #endregion


    }
}
