/*
 * View model for the top bar: it exposes the login/logout and settings commands and keeps the
 * button text and login flags in step with the static AppGlobals state. Login takes one of two
 * routes chosen by SettingsData.AppIsUsingV2Portal. On the V2 route it gets an MSAL token (silent,
 * then interactive, with a reset-password retry), reads the user name from the ID token, loads
 * business units and user info, settles device onboarding and fetches operators. On the other
 * route a LoginView dialog signs in and its result updates the same state. Logout awaits the
 * portal manager and then clears the globals, and changes reach other parts through Prism events,
 * including SettingsChangedEvent, which this class also subscribes to in order to refresh its own
 * button text.
 */
using ConnectCore;
using GarleRex.WPF.Views;
using EvneLia.Helpers;
using AlveRio.Interfaces;
using AlveRio.PortalCommunication;
using AlveRio.V2;
using AlveRio.V2.Helpers;
using Microsoft.Identity.Client;
using Newtonsoft.Json.Linq;
using NLog;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Unity;

namespace GarleRex.WPF.ViewModels
{
    public class TopBarViewModel : BindableBase, INotifyPropertyChanged
    {
        private bool _userLoggedIn;

        /// <summary>
        /// Mirrors AppGlobals.IsUserLoggedIn for binding; GetLoginButtonContent copies it across
        /// and the LoginView callback sets it directly. The setter raises PropertyChanged even when
        /// the value is unchanged.
        /// </summary>
        public bool UserLoggedIn
        {
            get => _userLoggedIn;
            set
            {
                _userLoggedIn = value;
                OnPropertyChanged("UserLoggedIn");
            }
        }

        private string _loginButtonContent;

        public string LoginButtonContent
        {
            get => _loginButtonContent;
            set
            {
                _loginButtonContent = value;
                OnPropertyChanged("LoginButtonContent");
            }
        }

        private List<V2PortalOperatorRecord> _operatorsList;

        /// <summary>
        /// Holds the V2 operator list fetched by GetListOfOperators; each fetch fills either this
        /// or V15OperatorsList, chosen by AppIsUsingV2Portal.
        /// </summary>
        public List<V2PortalOperatorRecord> OperatorsList
        {
            get => _operatorsList;
            set
            {
                _operatorsList = value;
                OnPropertyChanged("OperatorsList");
            }
        }

        private PortalOperatorRecord _v15OperatorsList;
        private bool _poolFleetUserLoggedIn;
        private IRegionManager regionManager;
        private IEventAggregator eventAggregator;
        private IDialogService dialogService;
        private IGenericPortalManager _portalManager;
        private bool _userNotSignedIn;
        private IAppSettingsHandler _appSettingsHandler;
        private IGenericOperatorServices _operatorServices;
        private AzureAdB2CLogin _azureAdB2CLogin;
        private BusinessUnitHelper _businessUnitHelper;

        /// <summary>
        /// Holds the V1.5 operator result, which is a single PortalOperatorRecord rather than a
        /// list; it is published on the same GetOperatorsEvent as the V2 list.
        /// </summary>
        public PortalOperatorRecord V15OperatorsList
        {
            get => _v15OperatorsList;
            set
            {
                _v15OperatorsList = value;
                OnPropertyChanged("V15OperatorsList");
            }
        }

        /// <summary>
        /// Set from the login state in the constructor; after that, login and logout change it only
        /// while PoolFleetMode is on, and it is not recomputed when that setting changes later.
        /// </summary>
        public bool PoolFleetUserLoggedIn
        {
            get => _poolFleetUserLoggedIn;
            set
            {
                _poolFleetUserLoggedIn = value;
                OnPropertyChanged("PoolFleetUserLoggedIn");
            }
        }
        public DelegateCommand ShowLoginLogoutViewCommand { get; }
        public DelegateCommand ShowSettingsViewCommand { get; }
        /// <summary>
        /// Because the class lists INotifyPropertyChanged again and declares this event, the
        /// interface maps to this event, and every setter here raises through it via
        /// OnPropertyChanged rather than through BindableBase's SetProperty.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setters pass the property name explicitly, so CallerMemberName only matters for a call
        /// without arguments; with no listener nothing happens.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyname = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyname));
        }

        private readonly NLog.Logger applicationLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Stores the injected services, builds both commands and reads the starting login state
        /// from AppGlobals and SettingsData once.
        /// </summary>
        public TopBarViewModel(IEventAggregator EventAggregator, IRegionManager RegionManager, IDialogService DialogService, IAppSettingsHandler appSettingsHandler,
            IGenericPortalManager portalManager, IGenericOperatorServices operatorServices, AzureAdB2CLogin azureAdB2CLogin, BusinessUnitHelper businessUnitHelper)
        {
            eventAggregator = EventAggregator;
            regionManager = RegionManager;
            dialogService = DialogService;
            _azureAdB2CLogin = azureAdB2CLogin;
            _businessUnitHelper = businessUnitHelper;
            ShowLoginLogoutViewCommand = new DelegateCommand(LoginCommandTask);
            ShowSettingsViewCommand = new DelegateCommand(ShowSettingsView);
            _appSettingsHandler = appSettingsHandler;
            _portalManager = portalManager;
            _operatorServices = operatorServices;

            PoolFleetUserLoggedIn = AppGlobals.IsUserLoggedIn && _appSettingsHandler.SettingsData.PoolFleetMode;

            LoginButtonContent = GetLoginButtonContent();

            // Any SettingsChangedEvent refreshes the button text; UpdateLoginButtonContent
            // publishes this event after a V2 login, which is how the text switches to the logout
            // prompt on that route.
            eventAggregator.GetEvent<SettingsChangedEvent>().Subscribe(ChangeLoginButtonContent);
        }

        private void ChangeLoginButtonContent()
        {
            LoginButtonContent = GetLoginButtonContent();
        }

        /// <summary>
        /// Besides returning the text, this syncs UserLoggedIn from AppGlobals and assigns
        /// LoginButtonContent itself, so callers that assign the result set it a second time with
        /// the same string. Example: with PoolFleetMode on and no user, it gives the Rapid
        /// Assignment prompt; with a user logged in, it gives the logout prompt in either mode.
        /// </summary>
        private string GetLoginButtonContent()
        {
            UserLoggedIn = AppGlobals.IsUserLoggedIn;
            if (_appSettingsHandler.SettingsData.PoolFleetMode)
            {
                return LoginButtonContent = AppGlobals.IsUserLoggedIn ? "Click here to logout" : "Please login to make the best use of Rapid Assignment";
            }
            else return LoginButtonContent = AppGlobals.IsUserLoggedIn ? "Click here to logout" : "Click here to login";
        }

        /// <summary>
        /// Opens the SettingsView dialog, passing the current user name under the Settings key; the
        /// null callback means nothing here reacts when it closes.
        /// </summary>
        private void ShowSettingsView()
        {
            var SettingsParams = new DialogParameters
            {
                { "Title", "Sign in to Portal" },
                { "Settings", AppGlobals.LoggedInUserName }
            };

            dialogService.ShowDialog("SettingsView", SettingsParams, null);
        }

        /// <summary>
        /// Logs out when AppGlobals reports a signed-in user; otherwise it logs in through MSAL for
        /// the V2 portal or through the LoginView dialog. Being async void, it is awaited by
        /// nobody, so the outer catch logs exceptions from the awaited calls instead of letting
        /// them escape.
        /// </summary>
        private async void LoginCommandTask()
        {
            try
            {
                if (AppGlobals.IsUserLoggedIn) //to logout
                {
                    // Defaults to No, so pressing Enter keeps the session.
                    MessageBoxResult logoutConfirmation = MessageBox.Show("Are you sure you want to logout?", "Logout", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                    if (logoutConfirmation == MessageBoxResult.Yes)
                    {
                        if (_appSettingsHandler.SettingsData.AppIsUsingV2Portal)
                        {
                            await _portalManager.LogoutCurrentUser();
                        }
                        else
                        {
                            await _portalManager.V15LogoutCurrentUser();
                        }

                        // Local state is cleared only after the portal logout call finishes; if
                        // that call throws, the outer catch logs it and the user stays logged in
                        // locally. GetLoginButtonContent below then reads the cleared global and
                        // sets UserLoggedIn to false.
                        AppGlobals.IsUserLoggedIn = false;
                        if (_appSettingsHandler.SettingsData.PoolFleetMode) PoolFleetUserLoggedIn = false;
                        AppGlobals.LoggedInUserName = "";
                        eventAggregator.GetEvent<AuthStatusChanged>().Publish(false);

                        LoginButtonContent = GetLoginButtonContent();
                    }
                    else
                    {
                        // do nothing
                    }
                }
                else //to login
                {
                    if (_appSettingsHandler.SettingsData.AppIsUsingV2Portal)
                    {
                        AuthenticationResult authResult = null;

                        var app = _azureAdB2CLogin.PublicClientApp;
                        try
                        {
                            try
                            {
                                // Silent acquisition uses the first cached account; with none,
                                // FirstOrDefault gives null and MSAL throws
                                // MsalUiRequiredException, which leads to the interactive prompt.
                                var accounts = await app.GetAccountsAsync();

                                authResult = await app.AcquireTokenSilent(_azureAdB2CLogin.ApiScopes, accounts.FirstOrDefault()).ExecuteAsync();
                            }
                            catch (MsalUiRequiredException ex)
                            {
                                // A MsalUiRequiredException happened on AcquireTokenSilent.
                                applicationLogger.Error(ex, "MsalUiRequiredException: " + ex.Message);
                                try
                                {
                                    authResult = await app.AcquireTokenInteractive(_azureAdB2CLogin.ApiScopes)
                                        .ExecuteAsync();
                                }
                                catch (MsalException msalex) when (!msalex.Message.Contains("AADB2C90118"))
                                {
                                    // An interactive failure, including the user closing the
                                    // sign-in window, leaves authResult null. The reset-password
                                    // error passes on to the outer handler.
                                    applicationLogger.Error(msalex, "Error in acquiring user access token interactively");
                                }
                            }
                            catch (Exception ex)
                            {
                                // Catches silent failures other than MsalUiRequiredException; they
                                // are logged and leave authResult null, so no interactive prompt
                                // is tried. An exception thrown from the catch block above does
                                // not land here, since one catch of a try does not cover another.
                                applicationLogger.Error(ex, "Error acquiring token silently");
                            }

                            // A null result means no token was obtained or the sign-in was
                            // cancelled; nothing else happens then, not even the operator fetch.
                            if (authResult != null)
                            {
                                AppGlobals.UserAccessToken = authResult.AccessToken;

                                // GetBusinessUnits logs its own errors and returns an empty list,
                                // so the steps below still run when the portal call fails.
                                var businessUnitDto = await GetBusinessUnits();

                                // Tuple compares by value, so Distinct drops repeated id-name
                                // pairs: [(A,North),(A,North),(B,South)] stores two entries and
                                // selects (A,North). With no units, the list is empty and
                                // SelectedBusinessUnitId becomes null.
                                IEnumerable<Tuple<Guid, string>> businessUnitTupleList = businessUnitDto.Select(bu =>
                                new Tuple<Guid, string>(bu.id, bu.name));

                                _appSettingsHandler.SettingsData.BusinessUnits = businessUnitTupleList.Distinct().ToList();
                                _appSettingsHandler.SettingsData.SelectedBusinessUnitId = businessUnitTupleList.FirstOrDefault();
                                // Persists the business units before the onboarding steps below
                                // may change SelectedBusinessUnitId again.
                                _appSettingsHandler.UpdateSettings(_appSettingsHandler.SettingsData);

                                // Marks the user logged in from the ID token and publishes the
                                // events before user info is fetched, so listeners see the login
                                // even if GetUserInfo fails.
                                UpdateLoginButtonContent(authResult);
                                // GetUserInfo logs instead of throwing; the onboarding block reads
                                // _azureAdB2CLogin.userInfo afterwards and is skipped when it is
                                // null.
                                await GetUserInfo();

                                if (_azureAdB2CLogin.userInfo != null)
                                {
                                    applicationLogger.Debug($"Logged in user has scope : {_azureAdB2CLogin.userInfo.user.userScope}");

                                    // CustomerId changes only in memory here; of the branches
                                    // below, only the authorised Yes answer calls UpdateSettings.
                                    _appSettingsHandler.SettingsData.CustomerId = _azureAdB2CLogin.userInfo.user.customerId;

                                    // Exact, case-sensitive match; any other scope, including
                                    // null, takes the else branch that turns onboarding off.
                                    if (_azureAdB2CLogin.userInfo.user.userScope == "BusinessUnitScope")
                                    {
                                        // Only the first authority entry is checked, and the
                                        // permission match is by substring. An empty authority
                                        // list counts as no permission.
                                        if (_azureAdB2CLogin.userInfo.authority.FirstOrDefault()?.permissions.Any(p => p.Contains("device.write")) == true)
                                        {
                                            applicationLogger.Debug($"Logged in user has permission to add devices");
                                            // The onboarding events fire only when
                                            // IsDeviceOnboardingEnabled actually flips, so a
                                            // repeat login with the same permission publishes
                                            // nothing.
                                            if (!_appSettingsHandler.SettingsData.IsDeviceOnboardingEnabled)
                                            {
                                                _appSettingsHandler.SettingsData.IsDeviceOnboardingEnabled = true;
                                                eventAggregator?.GetEvent<DeviceOnboardingTurnedOnEvent>().Publish();
                                            }
                                        }
                                        else
                                        {
                                            applicationLogger.Debug($"Logged in user does not have permission to add devices");

                                            if (_appSettingsHandler.SettingsData.IsDeviceOnboardingEnabled)
                                            {
                                                _appSettingsHandler.SettingsData.IsDeviceOnboardingEnabled = false;
                                                eventAggregator?.GetEvent<DeviceOnboardingNotAllowedEvent>().Publish();
                                            }
                                        }

                                        // The quick-add question needs the feature switched on and
                                        // DeviceOnboarding still off, and it is asked at most once
                                        // because the flag is set true just before the first
                                        // prompt.
                                        if (!AppGlobals.IsThisFirstTimeLogin && AppGlobals.EnableDeviceOnboardingFeature)
                                        {
                                            if (!_appSettingsHandler.SettingsData.DeviceOnboarding)
                                            {
                                                AppGlobals.IsThisFirstTimeLogin = true;
                                                //Show quick device adding question
                                                MessageBoxResult addDevicesConfirmation = MessageBox.Show("You can now add devices straight into the portal each time a new device is detected. Would you like to start?" +
                                                    $"{Environment.NewLine}{Environment.NewLine}"+"ⓘ You can change this any time within the 'Adding Devices' tab in Settings.", 
                                                    "Quick Add Devices", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

                                                if (addDevicesConfirmation == MessageBoxResult.Yes)
                                                {
                                                    // Checks the same permission again and also needs at
                                                    // least one business unit, so a user with the
                                                    // permission but no units gets the unauthorised
                                                    // dialog and onboarding turned off.
                                                    if (_azureAdB2CLogin.userInfo.authority.FirstOrDefault()?.permissions.Any(p => p.Contains("device.write")) == true && businessUnitDto.Count > 0)
                                                    {
                                                        _appSettingsHandler.SettingsData.DeviceOnboarding = true;
                                                        //First BU for the user will be selected automatically
                                                        var defaultBusinessUnit = businessUnitDto.FirstOrDefault();
                                                        // Selects the first unit, the same pair chosen
                                                        // above, and persists it along with DeviceOnboarding
                                                        // before the dialog opens.
                                                        _appSettingsHandler.SettingsData.SelectedBusinessUnitId = Tuple.Create(defaultBusinessUnit.id, defaultBusinessUnit.name);
                                                        _appSettingsHandler.UpdateSettings(_appSettingsHandler.SettingsData);

                                                        applicationLogger.Debug("Showing bu selection dialog for user having device adding permission");
                                                        //Business units will be displayed for the user to select and he can change any anytime between the app lifetime
                                                        var deviceOnboardingDialogParameters = new DialogParameters
                                                        {
                                                            { "Title", "Adding Devices" },
                                                            { "BusinessUnitDto", businessUnitDto },
                                                            { "IsAuthorised", true }
                                                        };
                                                        // The empty callback ignores how the dialog closes;
                                                        // the flags set just above stay as they are.
                                                        dialogService?.ShowDialog("DeviceOnboardingView", deviceOnboardingDialogParameters, cb =>
                                                        {

                                                        });
                                                    }
                                                    else
                                                    {
                                                        //Business units will be displayed but user will not have authorisation to add devices, or has no business unit to add them to
                                                        applicationLogger.Debug("Showing bu selection dialog for user not having device adding permission");
                                                        var deviceOnboardingDialogParameters = new DialogParameters
                                                        {
                                                            { "Title", "Adding Devices" },
                                                            { "BusinessUnitDto", businessUnitDto },
                                                            { "IsAuthorised", false }
                                                        };
                                                        dialogService?.ShowDialog("DeviceOnboardingView", deviceOnboardingDialogParameters, cb =>
                                                        {

                                                        });
                                                        //Turn off the option and set 'no' to the question asked
                                                        _appSettingsHandler.SettingsData.DeviceOnboarding = false;
                                                        // Both flags are cleared after the dialog closes;
                                                        // unlike the permission branch above, no event is
                                                        // published and nothing is persisted.
                                                        _appSettingsHandler.SettingsData.IsDeviceOnboardingEnabled = false;
                                                    }
                                                }
                                                else
                                                {
                                                    applicationLogger.Debug("Device onboarding not turned on by the user");
                                                }
                                            }
                                        }
                                        
                                    }
                                    else
                                    {
                                        // Unlike the business-unit branch, this publishes
                                        // DeviceOnboardingNotAllowedEvent on every such login,
                                        // whether or not onboarding was already off.
                                        applicationLogger.Debug($"Device onboarding not enabled for global user");
                                        _appSettingsHandler.SettingsData.IsDeviceOnboardingEnabled = false;
                                        eventAggregator?.GetEvent<DeviceOnboardingNotAllowedEvent>().Publish();
                                    }

                                }

                                // Runs for every token obtained on this route, even when userInfo
                                // is missing.
                                await GetListOfOperators();
                            }
                        }
                        catch (MsalException ex)
                        {
                            // If the user clicked the reset password link, we get a MsalException
                            try
                            {
                                // Only an error whose message contains AADB2C90118 restarts
                                // sign-in, now against AuthorityResetPassword with the account
                                // picker; any other MSAL error is just logged.
                                if (ex.Message.Contains("AADB2C90118"))
                                {
                                    authResult = await app.AcquireTokenInteractive(_azureAdB2CLogin.ApiScopes)
                                        .WithPrompt(Prompt.SelectAccount)
                                        .WithB2CAuthority(_azureAdB2CLogin.AuthorityResetPassword).ExecuteAsync();
                                    // This route sets the token, login state and operators, but
                                    // skips the business units, user info and onboarding checks
                                    // done on the normal route.
                                    AppGlobals.UserAccessToken = authResult.AccessToken;
                                    UpdateLoginButtonContent(authResult);
                                    await GetListOfOperators();
                                }
                                else
                                {
                                    applicationLogger.Error(ex);
                                }
                            }
                            catch (Exception ex2)
                            {
                                applicationLogger.Error(ex2);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Catches non-MSAL failures from the post-login steps, such as a
                            // malformed ID token in UpdateLoginButtonContent.
                            applicationLogger.Error(ex);
                            applicationLogger.Error("Error in adb2c login");
                        }
                    }
                    else
                    {
                        // The V1.5 login is done by the LoginView dialog, prefilled with the
                        // stored PortalUID; all state changes happen in its callback when it
                        // closes.
                        var LoginParams = new DialogParameters
                        {
                            {"Title", "Sign in to Portal" },
                            {"UserID", _appSettingsHandler.SettingsData.PortalUID },
                        };

                        dialogService.ShowDialog("LoginView", LoginParams, async cb =>
                        {
                            // Nothing changes unless the dialog reports AuthenticationChanged;
                            // then OK records a new login, No clears the login state, and any
                            // other result leaves everything as it was.
                            bool AuthChanged = cb.Parameters.GetValue<bool>("AuthenticationChanged");
                            if (AuthChanged)//returned login
                            {
                                if (cb.Result == ButtonResult.OK)
                                {
                                    // The globals are set before GetLoginButtonContent runs so it
                                    // picks the logout text; PortalUID changes in memory only.
                                    UserLoggedIn = true;
                                    if (_appSettingsHandler.SettingsData.PoolFleetMode) PoolFleetUserLoggedIn = true;
                                    AppGlobals.IsUserLoggedIn = true;
                                    AppGlobals.LoggedInUserName = cb.Parameters.GetValue<string>("AuthenticatedUserName");
                                    _appSettingsHandler.SettingsData.PortalUID = cb.Parameters.GetValue<string>("AuthenticatedUserID");
                                    eventAggregator.GetEvent<AuthStatusChanged>().Publish(true);
                                    await GetListOfOperators();

                                    LoginButtonContent = GetLoginButtonContent();
                                }
                                else if (cb.Result == ButtonResult.No)
                                {
                                    UserLoggedIn = false;
                                    if (_appSettingsHandler.SettingsData.PoolFleetMode) { PoolFleetUserLoggedIn = false; }
                                    AppGlobals.IsUserLoggedIn = false;
                                    AppGlobals.LoggedInUserName = "";
                                    eventAggregator.GetEvent<AuthStatusChanged>().Publish(false);

                                    LoginButtonContent = GetLoginButtonContent();
                                }
                                //else user cancelled without doing any changes
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs any exception from the awaited calls in either branch; the user sees no
                // message, and state set before the failure stays as it is.
                applicationLogger.Error(ex, $"Error in login");
            }
        }

        /// <summary>
        /// Updates login button content and user's name with 'AuthenticationResult'
        /// </summary>
        /// <param name="authResult"></param>
        private void UpdateLoginButtonContent(AuthenticationResult authResult)
        {
            // A null result does nothing. Otherwise it sets the login globals from the ID token,
            // publishes SettingsChangedEvent, whose handler in this class refreshes the button
            // text, and then publishes AuthStatusChanged(true).
            if (authResult != null)
            {
                var parsedJson = ParseIdToken(authResult.IdToken);

                AppGlobals.IsUserLoggedIn = true;
                if (_appSettingsHandler.SettingsData.PoolFleetMode)
                {
                    PoolFleetUserLoggedIn = true;
                }
                // A token without a name claim leaves LoggedInUserName null rather than empty.
                AppGlobals.LoggedInUserName = parsedJson["name"]?.ToString();
                eventAggregator.GetEvent<SettingsChangedEvent>().Publish();
                eventAggregator.GetEvent<AuthStatusChanged>().Publish(true);
            }
        }

        /// <summary>
        /// Parses token and returns claims
        /// </summary>
        /// <param name="idToken"></param>
        /// <returns></returns>
        private JObject ParseIdToken(string idToken)
        {
            // Get the piece with actual user info
            idToken = idToken.Split('.')[1];
            // An ID token is header.payload.signature in base64url, and index 1 is the JSON claims
            // part; a token with no dot, bad base64 or bad JSON throws to the caller.
            idToken = Base64UrlDecode(idToken);
            return JObject.Parse(idToken);
        }

        private string Base64UrlDecode(string s)
        {
            // Maps the URL-safe alphabet back to standard base64 before decoding.
            s = s.Replace('-', '+').Replace('_', '/');
            // Pads to a multiple of four: length 10 gives (4 - 2) % 4 = 2 equals signs, while
            // length 12 gives (4 - 0) % 4 = 0, so a correctly sized string is left alone.
            s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
            var byteArray = Convert.FromBase64String(s);
            // The decoded bytes are read as UTF-8 text for JObject.Parse.
            return System.Text.Encoding.UTF8.GetString(byteArray, 0, byteArray.Count());
        }

        /// <summary>
        /// Fetches operators for the current portal version and broadcasts them on
        /// GetOperatorsEvent; V2 sends a List&lt;V2PortalOperatorRecord&gt; and V1.5 sends a
        /// PortalOperatorRecord, so subscribers receive either type. On failure it logs, publishes
        /// nothing and keeps the previous value.
        /// </summary>
        private async Task GetListOfOperators()
        {
            //Getting operators list after login
            try
            {
                if (_appSettingsHandler.SettingsData.AppIsUsingV2Portal)
                {
                    OperatorsList = await _operatorServices.GetOperatorsList();
                    //refresh operators list dropdown
                    eventAggregator.GetEvent<GetOperatorsEvent>().Publish(OperatorsList);
                }
                else
                {
                    V15OperatorsList = await _operatorServices.V15GetOperatorsList();
                    //refresh operators list dropdown
                    eventAggregator.GetEvent<GetOperatorsEvent>().Publish(V15OperatorsList);
                }
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, $"Error in fetching operators list after login");
            }
        }

        /// <summary>
        /// Awaits the portal manager's user-info call and logs instead of throwing, so the login
        /// flow continues and relies on its own null check of userInfo.
        /// </summary>
        private async Task GetUserInfo()
        {
            //Gettig user info after login
            try
            {
                await _portalManager.GetUserInfo();
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, $"Error in getting user info after login");
            }
        }

        /// <summary>
        /// Returns an empty list when the V2 setting is off or when either call throws; otherwise
        /// it returns what GetListOfBusinessUnits builds from the org structure.
        /// </summary>
        private async Task<List<BusinessUnitDto>> GetBusinessUnits()
        {
            List<BusinessUnitDto> businessUnitList = new List<BusinessUnitDto>();
            try
            {
                if (_appSettingsHandler.SettingsData.AppIsUsingV2Portal)
                {
                    var businessUnits = await _portalManager.GetOrgStructure();
                    businessUnitList = await _businessUnitHelper.GetListOfBusinessUnits(businessUnits);
                }
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, $"Error in fetching operators list after login");
            }
            return businessUnitList;
        }
    }
}
