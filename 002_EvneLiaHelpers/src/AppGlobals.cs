/*
 * Holds process-wide login state, access tokens, storage account values, feature switches and the
 * app version as static read-write properties that any code can set or read. Nothing here loads or
 * checks the values: bools start false and strings null until something assigns them, and there is
 * no locking.
 */
namespace EvneLia.Helpers
{
    public static class AppGlobals
    {
        public static bool IsUserLoggedIn { get; set; }
        public static string LoggedInUserName { get; set; }
        public static string GetLatestAppVersionBaseURL { get; set; }
        public static string AzureStorageAccountKey { get; set; }
        public static string AzureStorageShareName { get; set; }
        public static string AzureStorageAccountName { get; set; }
        public static string AzureStorageAccountConnString { get; set; }
        public static bool EnableDataLogFeature { get; set; }
        public static string ClientAccessToken { get; set; }
        public static string UserAccessToken { get; set; }
        public static string V15SessionToken { get; set; }
        public static bool IsAppUsingV2Portal { get; set; }
        public static bool IsThisFirstTimeLogin { get; set; }
        public static bool EnableDeviceOnboardingFeature { get; set; }
        public static string AppVersion { get; set; }
    }
}
