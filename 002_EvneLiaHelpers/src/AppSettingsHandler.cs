/*
 * Owns the live settings object and keeps it in step with a JSON file. The constructor works out
 * the file path. It then either loads an existing file (read, validate, copy virtual device files)
 * or creates a new one (empty file, default demo path, defaults, copy, write). Most failures are
 * logged, tagged in Exception.Data with the settings file name and rethrown; ValidateSettings and
 * CopyVirtualFiles only log. UpdateSettings changes the live object in memory only, so
 * WriteSettingsToFile must be called to persist it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;

namespace EvneLia.Helpers
{
    public class AppSettingsHandler : IAppSettingsHandler
    {
        private const string MfrFolder = @"Renriren";
        private const string AppFolder = @"Connect";
        private const string SettingsFolder = @"Settings";
        /// <summary>
        /// Used twice: as the source folder under the working directory and as the destination
        /// folder under LocalApplicationData.
        /// </summary>
        private const string VirtualDevicesFolder = @"VirtualDeviceFiles";
        private const string SettingsFileVer = @"userconfigv1";
        private const string SettingsFileNameExt = @"json";

        /// <summary>
        /// ReadSettingsFromFile replaces this object outright, so a reference taken from
        /// SettingsData earlier keeps pointing at the discarded one.
        /// </summary>
        private IAppSettings _settingsData;
        public IAppSettings SettingsData
        {
            get { return _settingsData; }
            set { _settingsData = value; }
        }

        private string _settingsFileName;
        private string _settingsFileNameFull;
        private string _settingsFilePathFull;

        //NLog - Application logger
        private readonly ILogger applicationLogger = LogManager.GetCurrentClassLogger();

        public AppSettingsHandler(IAppSettings appSettings, string settingsFile = "")
        {
            applicationLogger.Debug("Creating AppSettings Handler object");
            // A placeholder with non-null lists. The file-exists branch replaces it, and the
            // new-file branch fills it through SetDefaults.
            SettingsData = new AppSettings();

            try
            {
                //Construct the settings file name with path 
                if (string.IsNullOrEmpty(settingsFile))
                {
                    applicationLogger.Debug("Settings filename supplied is empty");
                    // Gives "userconfigv1.json" under
                    // LocalApplicationData\Renriren\Connect\Settings.
                    _settingsFileName = string.Join(".", SettingsFileVer, SettingsFileNameExt);
                    _settingsFilePathFull = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), MfrFolder, AppFolder, SettingsFolder);
                    _settingsFileNameFull = Path.Combine(_settingsFilePathFull, _settingsFileName);
                }
                else
                {
                    applicationLogger.Debug("Settings filename supplied is {value1}", settingsFile);
                    // A supplied path is used as given and split into file name and directory;
                    // CreateSettingsFile later needs that directory.
                    _settingsFileNameFull = settingsFile;
                    _settingsFileName = Path.GetFileName(settingsFile);
                    _settingsFilePathFull = Path.GetDirectoryName(settingsFile);
                }
                applicationLogger.Debug("Settings filename is {value1}", _settingsFileName);
            }
            catch (Exception exception)
            {
                applicationLogger.Error(exception, "Failed to construct settings file name");
                throw;
            }

            //If there is no settings file, create one with default settings
            //If there is a settings file, read them in from the file
            if (SettingFileExists())
            {
                try
                {
                    applicationLogger.Debug("Settings file exists. Reading from file");
                    ReadSettingsFromFile();
                    ValidateSettings();
                    CopyVirtualFiles();
                }
                catch (Exception exception)
                {
                    // The Contains check matters because ReadSettingsFromFile and
                    // CreateSettingsFile add this key before rethrowing, and Data.Add throws on a
                    // duplicate key.
                    if (!exception.Data.Contains("SettingsFileName"))
                    {
                        exception.Data.Add("SettingsFileName", _settingsFileNameFull);
                    }
                    applicationLogger.Error(exception, "Failed to read from settings file");
                    throw;
                }
            }
            else
            { 
                try
                {
                    applicationLogger.Debug("Settings file does not exist. Creating new file with default settings");
                    CreateSettingsFile();
                    // Must come before SetDefaults, which copies DefaultDemoDevicesSearchPath into
                    // DemoDevicesSearchPath.
                    SetDefaultDemoDeviceSearchPath();
                    SettingsData.SetDefaults();
                    // Runs before the write so that any DemoDevicesSearchPath it sets is saved to
                    // the file.
                    CopyVirtualFiles();
                    WriteSettingsToFile();
                }
                catch (Exception exception)
                {
                    if (!exception.Data.Contains("SettingsFileName"))
                    {
                        exception.Data.Add("SettingsFileName", _settingsFileNameFull);
                    }
                    applicationLogger.Error(exception, "Failed to create / write settings file");
                    throw;
                }
            }
        }

        /// <summary>
        /// Enforces that a log is deleted only if it is also read. Example: ReadEventLogs false
        /// with DeleteDeviceLogs true sets DeleteDeviceLogs to false and rewrites the file. The
        /// file is written only when a value changed. Errors are logged but not rethrown, so a
        /// failed write leaves the amended values in memory only.
        /// </summary>
        public void ValidateSettings()
        {
            var settingsDataAmended = false;
            try
            {
                //If reading event logs is not set, delete logs must be deselected
                if (!_settingsData.ReadEventLogs)
                {
                    if (_settingsData.DeleteDeviceLogs)
                    {
                        _settingsData.DeleteDeviceLogs = false;
                        settingsDataAmended = true;
                    }
                }

                if (!_settingsData.ReadDataLog)
                {
                    if (_settingsData.DeleteDataLog)
                    {
                        _settingsData.DeleteDataLog = false;
                        settingsDataAmended = true;
                    }
                }
                if (settingsDataAmended)
                {
                    applicationLogger.Debug("Changing deletion settings after validation");
                    WriteSettingsToFile();
                }
            }

            catch (Exception exception)
            {
                applicationLogger.Error(exception, "Failed to validate settings file");
            }
        }

        public void CreateSettingsFile()
        {
            try
            {
                //The directory structure will be created if it does not already exist
                Directory.CreateDirectory(_settingsFilePathFull);

                // CreateNew throws if the file already exists. The zero-length file is closed at
                // once and filled later by WriteSettingsToFile.
                var fileStream = new FileStream(_settingsFileNameFull, FileMode.CreateNew);
                fileStream.Close();
            }
            catch (Exception exception)
            {
                if (!exception.Data.Contains("SettingsFileName"))
                {
                    exception.Data.Add("SettingsFileName", _settingsFileNameFull);
                }
                if (!exception.Data.Contains("SettingsFilePathFull"))
                {
                    exception.Data.Add("SettingsFilePathFull", _settingsFilePathFull);
                }
                applicationLogger.Error(exception, "Failed to Create settings file");
                throw;
            }
        }

        public void WriteSettingsToFile()
        {
            try
            {
                var options = new System.Text.Json.JsonSerializerOptions()
                {
                    WriteIndented = true
                };
                // The static type here is IAppSettings, so the interface's properties are written
                // and its JsonIgnore members are left out.
                var jsonString = System.Text.Json.JsonSerializer.Serialize(_settingsData, options);

                // Replaces the whole file content on every call.
                File.WriteAllText(_settingsFileNameFull, jsonString);

                applicationLogger.Debug("Writing settings to file : ");
                // The full JSON, including PortalUID and business units, goes to the Debug log.
                applicationLogger.Debug(jsonString);

            }
            catch (Exception exception)
            {
                applicationLogger.Error(exception, "Failed to save settings file");
                throw;
            }
        }

        /// <summary>
        /// Makes sure the demo device folder holds the reference files from the VirtualDeviceFiles
        /// folder under the working directory. If the configured DemoDevicesSearchPath exists, only
        /// missing files are added. Otherwise the default folder is created and filled, and it
        /// becomes the search path. Failures are logged and not rethrown, so startup carries on.
        /// </summary>
        private void CopyVirtualFiles()
        {
            try
            {
                // Recomputed here because DefaultDemoDevicesSearchPath is not read from the file.
                SetDefaultDemoDeviceSearchPath();

                var currentDir = Path.Combine(Environment.CurrentDirectory, VirtualDevicesFolder);

                // Directory.GetFiles throws if the source folder is missing; the outer catch then
                // logs it, and DemoDevicesSearchPath stays as it was.
                var virtualDeviceReferenceFiles = Directory.GetFiles(currentDir).ToList();
                //point the search path to the default path if the directory exists
                //if the directory does not exist create it and copy all files across

                if (Directory.Exists(SettingsData.DemoDevicesSearchPath))
                {
                    //Copy only the virtual files that are missing from the search path
                    CopyNewVirtualFiles(virtualDeviceReferenceFiles);
                }
                else
                {
                    // This branch is also reached when DemoDevicesSearchPath is null or empty,
                    // since Directory.Exists returns false for those. CreateDirectory does nothing
                    // if the folder already exists.
                    Directory.CreateDirectory(SettingsData.DefaultDemoDevicesSearchPath);
                    foreach (var f in virtualDeviceReferenceFiles)
                    {
                        string newFile = Path.Combine(SettingsData.DefaultDemoDevicesSearchPath, Path.GetFileName(f));
                        try
                        {
                            // Copy does not overwrite, so a file already present throws; the
                            // per-file catch logs a warning and moves on to the next file.
                            File.Copy(f, newFile);
                        }
                        catch (Exception)
                        {
                            applicationLogger.Warn("Failed to copy virtual device file {value1}", f);
                        }
                    }
                    // Set even when some copies failed.
                    SettingsData.DemoDevicesSearchPath = SettingsData.DefaultDemoDevicesSearchPath;
                }
            }
            catch (Exception exception)
            {
                if (!exception.Data.Contains("SettingsFileName")) exception.Data.Add("SettingsFileName", _settingsFileNameFull);
                applicationLogger.Error(exception, "Failed to copy virtual device files");
            }
        }

        /// <summary>
        /// Files already present under the same name are kept as they are, even if their content
        /// differs. Unlike the else branch in CopyVirtualFiles, a failed copy here ends the loop,
        /// and CopyVirtualFiles logs it.
        /// </summary>
        private void CopyNewVirtualFiles(List<string> virtualDeviceReferenceFiles)
        {
            //Copy only the virtual files that are missing from the search path
            foreach (var newFile in virtualDeviceReferenceFiles)
            {
                var fileName = Path.GetFileName(newFile);
                var destinationFile = Path.Combine(SettingsData.DemoDevicesSearchPath, fileName);
                if (!File.Exists(destinationFile))
                {
                    File.Copy(newFile, destinationFile);
                }
            }
        }

        /// <summary>
        /// Builds the VirtualDeviceFiles path beside the Settings folder under
        /// LocalApplicationData.
        /// </summary>
        private void SetDefaultDemoDeviceSearchPath()
        {
            SettingsData.DefaultDemoDevicesSearchPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), MfrFolder, AppFolder, VirtualDevicesFolder);
        }

        public void ReadSettingsFromFile()
        {
            try
            {
                var jsonString = File.ReadAllText(_settingsFileNameFull);

                applicationLogger.Debug("Reading app settings : ");
                applicationLogger.Debug(jsonString);

                // With IgnoreNullValues, a JSON null leaves the constructor's value in place, so
                // "PortalURLs": null still gives an empty list rather than null.
                var options = new System.Text.Json.JsonSerializerOptions()
                {
                    IgnoreNullValues = true
                };

                // Deserializes to the concrete AppSettings type, since an interface cannot be
                // instantiated, and replaces the live object.
                _settingsData = System.Text.Json.JsonSerializer.Deserialize<AppSettings>(jsonString, options);
            }
            catch (Exception exception)
            {
                if (!exception.Data.Contains("SettingsFileName")) exception.Data.Add("SettingsFileName", _settingsFileNameFull);
                applicationLogger.Error(exception, "Failed to read settings file");
                throw;
            }
        }

        public bool SettingFileExists()
        {
            return File.Exists(_settingsFileNameFull);
        }

        /// <summary>
        /// Copies selected values from appSettingsCopy into the live object. Window geometry,
        /// PortalURLs, BaudRates and PortalUID are among the values left unchanged. Nothing is
        /// written to disk, and the method either returns true or throws.
        /// </summary>
        public bool UpdateSettings(IAppSettings appSettingsCopy)
        {
            try
            {
                ////Update the settings of the current object by copying from the supplied appSettings object
                ////This achieves a copy by value not by reference
                SettingsData.DemoMode = appSettingsCopy.DemoMode;
                SettingsData.PoolFleetMode = appSettingsCopy.PoolFleetMode;
                SettingsData.ManualScanSetting = appSettingsCopy.ManualScanSetting;
                SettingsData.BarcodeScanSetting = appSettingsCopy.BarcodeScanSetting;
                SettingsData.ScanAllPorts = appSettingsCopy.ScanAllPorts;
                SettingsData.DemoDevicesSearchPath = appSettingsCopy.DemoDevicesSearchPath;
                SettingsData.DeleteDeviceLogs = appSettingsCopy.DeleteDeviceLogs;
                SettingsData.ScanningTimerms = appSettingsCopy.ScanningTimerms;
                SettingsData.SelectedPortalURL = appSettingsCopy.SelectedPortalURL;
                SettingsData.TimeSync = appSettingsCopy.TimeSync;
                SettingsData.ReadDataLog = appSettingsCopy.ReadDataLog;
                SettingsData.DeleteDataLog = appSettingsCopy.DeleteDataLog;
                SettingsData.MuteDevices = appSettingsCopy.MuteDevices;
                SettingsData.ReadEventLogs = appSettingsCopy.ReadEventLogs;
                SettingsData.DeviceOnboarding = appSettingsCopy.DeviceOnboarding;
                SettingsData.ManualDeviceOnboarding = appSettingsCopy.ManualDeviceOnboarding;
                SettingsData.AutomaticDeviceOnboarding = appSettingsCopy.AutomaticDeviceOnboarding;
                SettingsData.AllDeviceSettings = appSettingsCopy.AllDeviceSettings;
                SettingsData.SelectedBusinessUnitId = appSettingsCopy.SelectedBusinessUnitId;
                // This list is shared by reference, not copied, so later changes made through
                // either object show in both.
                SettingsData.BusinessUnits = appSettingsCopy.BusinessUnits;
                SettingsData.CustomerId = appSettingsCopy.CustomerId;

                // The live list is cleared and refilled, not replaced, so any reference to it
                // stays valid. An update from the live object itself keeps its lists as they are.
                if (!ReferenceEquals(SettingsData, appSettingsCopy))
                {
                    SettingsData.SelectedCOMPortsToScan.Clear();
                    foreach (var p in appSettingsCopy.SelectedCOMPortsToScan)
                    {
                        SettingsData.SelectedCOMPortsToScan.Add(p);
                    }
                    SettingsData.SelectedBaudRates.Clear();
                    foreach (var s in appSettingsCopy.SelectedBaudRates)
                    {
                        SettingsData.SelectedBaudRates.Add(s);
                    }
                }
                // Example: SelectedPortalURL 1 gives true; 0 or 2 gives false.
                SettingsData.AppIsUsingV2Portal = appSettingsCopy.SelectedPortalURL == 1 ? true : false;

                return true;
            }
            catch (Exception exception)
            {
                // The whole copy object is attached to the exception for logging.
                if (!exception.Data.Contains("appSettingsCopy")) exception.Data.Add("appSettingsCopy", appSettingsCopy);
                applicationLogger.Error(exception, "Failed to update settings from a copy");
                throw;
            }
        }
    }
}
