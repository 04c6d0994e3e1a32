using System.Windows;
using Microsoft.Identity.Client;
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using Prism.Events;

namespace AlveRio.V2
{
    /// <summary>
    /// Signs in the application with client credentials and the user through B2C, and stores each
    /// access token in AppGlobals for later requests.
    /// </summary>
    public class AzureAdB2CLogin
    {
        private readonly Logger applicationLogger = LogManager.GetCurrentClassLogger();
        private static readonly string TenantName = "garlerex";
        private static readonly string Tenant = TenantName + ".onmicrosoft.com";
        private static readonly String AzureAdB2CHostname = TenantName + ".b2clogin.com";
        private static readonly string ClientId = "<client-id>";
        private static readonly string ClientSecret = "<client-secret>";
        private static readonly string RedirectUri = "http://localhost:3000/web";
        private static readonly string UiClientId = "<ui-client-id>";
        public string[] ApiScopes = { "https://garlerex.onmicrosoft.com/<api-client-id>/access_app_data" };
        public string[] CCApiScopes = { "https://garlerex.onmicrosoft.com/<api-client-id>/.default" };
        public static string PolicySignUpSignIn = "b2c_1A_SIGNIN_CUSTOM";
        public static string PolicyEditProfile = "b2c_1_edit_profile";
        public static string PolicyResetPassword = "b2c_1_reset";
        private static string AuthorityBase = $"https://{AzureAdB2CHostname}/tfp/{Tenant}/";
        public static string AuthoritySignUpSignIn = AuthorityBase + PolicySignUpSignIn;
        public static string AuthorityEditProfile = AuthorityBase + PolicyEditProfile;
        public string AuthorityResetPassword = AuthorityBase + PolicyResetPassword;
        private IEventAggregator eventAggregator;
        public IPublicClientApplication PublicClientApp { get; private set; }
        public IConfidentialClientApplication ClientApp { get; private set; }
        public UserInfo userInfo { get; set; }

        public AzureAdB2CLogin(IEventAggregator EventAggregator)
        {
            eventAggregator = EventAggregator;
            userInfo = new UserInfo();

            ClientApp = ConfidentialClientApplicationBuilder.Create(ClientId)
                .WithTenantId(Tenant)
                .WithClientSecret(ClientSecret)
                .Build();
  
            PublicClientApp = PublicClientApplicationBuilder.Create(UiClientId)
                .WithB2CAuthority(AuthoritySignUpSignIn)
                .WithRedirectUri(RedirectUri)
                .Build();

            // The app token is fetched in the background, so the constructor returns before
            // ClientAccessToken is set. A failure is only logged.
            Task.Run(async () =>
            {
                await GetClientAccessTokenAsync();
            });

            // Binding the encrypted file cache lets GetAccountsAsync find accounts from earlier
            // runs, so silent sign-in can work after a restart.
            TokenCacheHelper.Bind(PublicClientApp.UserTokenCache);
        }

        /// <summary>
        /// Client-credentials token for the API's .default scope. On any error the global keeps
        /// whatever value it had before.
        /// </summary>
        public async Task GetClientAccessTokenAsync()
        {
            try
            {
                var authResult = await ClientApp.AcquireTokenForClient(CCApiScopes)
                .ExecuteAsync();

                EvneLia.Helpers.AppGlobals.ClientAccessToken = authResult.AccessToken;
                applicationLogger.Info("Obtained client access token");

            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Error in acquiring client/user access token");
            }

            
        }
        /// <summary>
        /// This method returns the authentication token that can be added to a request being sent to the service owned by the client,
        /// on behalf of the currently logged in user.
        /// </summary>
        public async Task GetUserAccessTokenAsync()
        {
            // This is a hack to allow the change password flow to work. Ref: https://github.com/AzureAD/microsoft-authentication-library-for-dotnet/issues/747#issuecomment-538597053
            AuthenticationResult authResult = null;

            if (PublicClientApp != null)
            {
                try
                {
                    try
                    {
                        // try to get the token from the cache w/o prompting the user
                        IEnumerable<IAccount> accounts = await PublicClientApp.GetAccountsAsync(PolicySignUpSignIn);
                        List<IAccount> accountsList = accounts.ToList();
                        // With no cached account the user signs in interactively, as when the
                        // silent call throws MsalUiRequiredException.
                        if (accountsList.Count > 0)
                        {
                            // WithForceRefresh(true) skips any cached access token and asks the
                            // service every time, so each call returns a freshly issued token.
                            authResult = await PublicClientApp
                               .AcquireTokenSilent(ApiScopes, accountsList.FirstOrDefault())
                               .WithForceRefresh(true)
                               .ExecuteAsync();
                        }
                        else
                        {
                            authResult = await PublicClientApp.AcquireTokenInteractive(ApiScopes).ExecuteAsync();
                        }
                    }
                    catch (MsalUiRequiredException)
                    {
                        try
                        {
                            // Interactive sign-in when the silent call needs user interaction. On
                            // error it is logged and authResult stays null; the reset-password
                            // error passes on to the outer handler.
                            authResult = await PublicClientApp.AcquireTokenInteractive(ApiScopes).ExecuteAsync();
                        }
                        catch (MsalException msalex) when (!msalex.Message.Contains("AADB2C90118"))
                        {
                            applicationLogger.Error(msalex, "Error in acquiring user access token interactively");
                        }
                    }
                    catch (Exception ex) when (!ex.Message.Contains("AADB2C90118"))
                    {
                        applicationLogger.Error(ex, "Error acquiring user access token silently");
                    }


                    // saving the access token in a global variable. Generally, we do not need to do this. We can just call the code
                    // above to acquire (silently or interactively) the token and then proceed. However, our user experience would be better if we save
                    // the task result into a global variable. This way, we can just check for the task result everytime we need an access token and not wait for the entire task to
                    // finish, which might include trying to refresh the token. It is also resilient to many different scenarios.
                    if (authResult != null)
                    {
                        // A failed attempt leaves the earlier token in place instead of clearing
                        // it.
                        EvneLia.Helpers.AppGlobals.UserAccessToken = authResult.AccessToken;                   
                    }
                }
                catch (MsalException ex)
                {
                    try
                    {
                        if (ex.Message.Contains("AADB2C90118"))
                        {
                            authResult = await PublicClientApp
                                .AcquireTokenInteractive(ApiScopes)
                                .WithPrompt(Prompt.SelectAccount)
                                .WithB2CAuthority(AuthorityResetPassword)
                                .ExecuteAsync();
                            EvneLia.Helpers.AppGlobals.UserAccessToken = authResult.AccessToken;
                        }
                        else
                        {
                            applicationLogger.Error(ex);
                        }
                    }
                    catch (Exception exe)
                    {
                        applicationLogger.Error(exe);
                    }
                }
                catch (Exception ex)
                {
                    applicationLogger.Error(ex);
                }

            }

        }

        /// <summary>
        /// The Logging Action
        /// </summary>
        private static void Log(Microsoft.Identity.Client.LogLevel level, string message, bool containsPii)
        {
            var log = $@"{level} {message}{Environment.NewLine}";
            File.AppendAllText(Assembly.GetExecutingAssembly().Location + ".msalLogs.txt", log);
        }


    }

}
