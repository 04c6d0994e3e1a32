using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using NLog;
using Microsoft.Identity.Client;

namespace AlveRio.V2
{
    /// <summary>
    /// Helper class used to properly bind an MSAL token cache to a PublicClientApplication.
    /// </summary>
    internal static class TokenCacheHelper 
    {
        private readonly static Logger applicationLogger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The cache file sits next to the executing assembly, for example "C:\app\AlveRio.dll"
        /// gives "C:\app\AlveRio.dll.connectapp.msalcache.bin".
        /// </summary>
        public static readonly string CacheFilePath = Assembly.GetExecutingAssembly().Location + ".connectapp.msalcache.bin";
        /// <summary>
        /// One lock serialises cache-file reads and writes between the two notifications within
        /// this process.
        /// </summary>
        private static readonly object FileLock = new object();

        /// <summary>
        /// Runs before each cache access. Data merges into memory without clearing existing
        /// entries. CurrentUser protection means only the Windows user who wrote the file can
        /// decrypt it. Read or decrypt errors are logged and MSAL continues with its in-memory
        /// cache.
        /// </summary>
        public static void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            try
            {
                lock (FileLock)
                {
                    args.TokenCache.DeserializeMsalV3(File.Exists(CacheFilePath)
                ? ProtectedData.Unprotect(File.ReadAllBytes(CacheFilePath),
                                            null,
                                            DataProtectionScope.CurrentUser)
                : null, shouldClearExistingCache: false);
                }
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex);
            }
        }

        /// <summary>
        /// Writes only when MSAL reports a change. It re-encrypts the whole serialized cache and
        /// replaces the file.
        /// </summary>
        public static void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            try
            {
                // if the access operation resulted in a cache update
                if (args.HasStateChanged)
                {
                    lock (FileLock)
                    {
                        // reflect changes in the persistent store
                        File.WriteAllBytes(CacheFilePath,
                                           ProtectedData.Protect(args.TokenCache.SerializeMsalV3(),
                                                                 null,
                                                                 DataProtectionScope.CurrentUser)
                                           );
                    }
                }
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex);
            }
        }

        /// <summary>
        /// Associates a new MSAL token cache with a public client application.
        /// </summary>
        /// <param name="tokenCache">The token cache to bind with the accompanying persistent store.</param>
        internal static void Bind(ITokenCache tokenCache)
        {
            // Both handlers are needed so the file is loaded before every read and saved after
            // every change.
            tokenCache.SetBeforeAccess(BeforeAccessNotification);
            tokenCache.SetAfterAccess(AfterAccessNotification);
        }
    }
}
