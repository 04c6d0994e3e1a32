/*
 * Checks for and installs application updates. It reads the current release record from an Azure
 * table, runs a Squirrel update, hashes files with SHA-256 and clears the local update download
 * folder. GetLatestAppVersionInfo fills the latestAppVersionInfo property, which callers read
 * after awaiting it. The download folder is computed once in the constructor and is shared by the
 * local Squirrel update and the cleanup. Every method logs and rethrows failures except the
 * version lookup, which reports them as a status.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Azure;
using Azure.Data.Tables;
using EvneLia.Helpers;
using ConnectCore;
using NLog;
using Squirrel;

namespace GarleRex.WPF.Modules
{
    public class AppUpdateManager
    {
        private readonly NLog.Logger applicationLogger = LogManager.GetCurrentClassLogger();

        private IAppSettings _appSettings;

        /// <summary>
        /// Set in the constructor to a fixed subfolder of the user's local application data.
        /// DeleteOldAppUpdates removes this whole folder.
        /// </summary>
        private string DownloadFolderPathFull;

        private const string DownloadFolderName = "AppUpdates";

        private readonly string StorageAccount = "updatestorage";

        private readonly string TableUri = "https://updatestorage.table.example/connectpcappinfo";

        private readonly string StorageAccountKey = AppGlobals.AzureStorageAccountKey;

        private readonly string TableName = "connectpcappinfo";

        /// <summary>
        /// Replaced with a new instance on every lookup. Its ConnectPCAppVersionInfo stays null
        /// unless a latest record was found.
        /// </summary>
        public AppVersionInfo latestAppVersionInfo { get; private set; }

        public AppUpdateManager(IAppSettings appSettings)
        {
            applicationLogger.Debug("Instantiating App update manager");

            try
            {
                this._appSettings = appSettings;

                DownloadFolderPathFull = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Renriren", "Connect", DownloadFolderName);

                applicationLogger.Debug("Done Instantiating App update manager");
            }
            catch(Exception ex)
            {
                applicationLogger.Error(ex, "Failed to create AppUpdateManager object");
                throw;
            }
            finally { }
        }

        [Obsolete]
        public async Task<PortalOperationStatus> GetLatestAppVersionInfo()
        {
            applicationLogger.Info("Checking latest available app version");

            PortalOperationStatus status = PortalOperationStatus.UnknownError;

            try
            {
                latestAppVersionInfo = new AppVersionInfo();

                TableClient tableClient = new TableClient(new Uri(TableUri), TableName, new TableSharedKeyCredential(StorageAccount, StorageAccountKey));

                // The whole table is read and then filtered on the client. GetBoolean returns null
                // for a missing column, and null == true is false, so rows without IsLatest never
                // match. If several rows are flagged, the first one returned wins.
                Pageable<TableEntity> queryResultsFilter = tableClient.Query<TableEntity>();

                TableEntity version = queryResultsFilter.FirstOrDefault(q => q.GetBoolean("IsLatest") == true);

                // A matched entity with no properties counts as no data, the same as no match.
                if(version == null || !version.Any())
                {
                    status = PortalOperationStatus.NoDataAvailable;
                }
                else
                {
                    latestAppVersionInfo.ConnectPCAppVersionInfo = new PCAppVersionInfo();
                    latestAppVersionInfo.ConnectPCAppVersionInfo.Version = version.GetString("Version");
                    latestAppVersionInfo.ConnectPCAppVersionInfo.Description = version.GetString("Description");
                    latestAppVersionInfo.ConnectPCAppVersionInfo.Checksum = version.GetString("Checksum");

                    status = PortalOperationStatus.Success;
                }
            }
            catch (Exception ex)
            {                
                applicationLogger.Error(ex, "Failed to check app version");

                // Every path through the try or the catch overwrites the initial UnknownError, so
                // exceptions surface to callers as NoDataAvailable.
                status = PortalOperationStatus.NoDataAvailable;
            }
            finally { }

            return status;
        }

        public async Task<bool> UpdateApp()
        {
            applicationLogger.Info("Trying to update app");
            try
            {
                // Squirrel's UpdateManager reads the release feed at this location and downloads
                // and applies any newer release. The method returns true only after that
                // completes, and any failure is rethrown rather than turned into false.
                using (UpdateManager mgr = new(@"https://updatestorage.blob.example/connectpcappsetupfiles"))
                {
                    await mgr.UpdateApp();

                    return true;
                }    
            }
            catch(Exception ex)
            {
                applicationLogger.Error(ex, "Failed to update app");
                throw;
            }
            finally { }
        }

        private async Task UpdateAppWithSquirrel()
        {
            applicationLogger.Info("Applying app updates");

            try
            {
                // Here the update source is the local download folder rather than remote storage,
                // and Update.exe is started after the update is applied.
                using (UpdateManager manager = new UpdateManager(DownloadFolderPathFull))
                {
                    await manager.UpdateApp();

                    Process.Start("Update.exe");
                }
            }
            catch(Exception ex)
            {
                applicationLogger.Error(ex, "Failed to update app with Squirrel update manager");
                throw;
            }
            finally { }

            applicationLogger.Info("Finished Applying app updates");
        }

        public string GetHashSha256(string filename)
        {
            try
            {
                string hash = "";
                using (var sha256 = System.Security.Cryptography.SHA256.Create())
                {
                    using (var stream = File.OpenRead(filename))
                    {
                        var data = sha256.ComputeHash(stream);
                        // Each of the 32 hash bytes becomes two lowercase hex digits, for example
                        // 0x0A gives 0a, so the result is always 64 characters long.
                        foreach (var b in data)
                        {
                            hash += b.ToString("x2");
                        }
                    }
                }

                return hash;
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Failed to create SHA256 checksum");
                throw;
            }
            finally { }
        }
        public async Task DeleteOldAppUpdates()
        {
            applicationLogger.Info("Deleting old app update files");
            
            try
            {
                // A missing folder is a no-op. Otherwise the folder is deleted with everything in
                // it, and a failure is logged as a warning and rethrown.
                if (Directory.Exists(DownloadFolderPathFull))
                {
                    Directory.Delete(DownloadFolderPathFull, true);

                    applicationLogger.Debug("Old directory deleted");
                }
            }
            catch(Exception)
            {
                applicationLogger.Warn("Failed to delete old app update files");
                throw;
            }
            finally { }
        }
    }

    /// <summary>
    /// Wrapper whose PC app record GetLatestAppVersionInfo fills only from the Version, Description
    /// and Checksum columns.
    /// </summary>
    public class AppVersionInfo
    {
        public PCAppVersionInfo ConnectPCAppVersionInfo { get; set; }
    }

    /// <summary>
    /// Model class for the latest PC app version information
    /// </summary>
    public class PCAppVersionInfo
    {
        public string Version { get; set; }

        public string Checksum { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// CreatedDate and Id are never set by GetLatestAppVersionInfo, so they keep their default
        /// values there.
        /// </summary>
        public string CreatedDate { get; set; }

        public int Id { get; set; }
    }
}
