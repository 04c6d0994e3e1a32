/*
 * Backs the device data summary dialog that ConnectMainViewModel.ShowDeviceSummary opens.
 * OnDialogOpened turns the passed serial number, type, upload status, extraction period and alarm
 * and fault counts into display strings. CloseDialogCommand maps the pressed button to a
 * ButtonResult and raises RequestClose for Prism's dialog service. The caller reads that result to
 * set the device's SummaryNotificationSeen.
 */
using System;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using ConnectCore;
using ConnectCore.Interfaces;

namespace GarleRex.WPF.ViewModels
{
    public class DeviceDataSummaryViewModel : BindableBase, IDialogAware
    {
        /// <summary>
        /// Created on first read of CloseDialogCommand and reused afterwards.
        /// </summary>
        private DelegateCommand<string> _closeDialogCommand;
        public DelegateCommand<string> CloseDialogCommand =>
                    _closeDialogCommand ?? (_closeDialogCommand = new DelegateCommand<string>(CloseDialog));


        private string _title;
        public string Title
        {
            get => _title;
            private set => SetProperty(ref _title, value);
        }

        public event Action<IDialogResult>? RequestClose;

        private string _deviceSerialAndType;

        public string DeviceSerialAndType
        {
            get { return _deviceSerialAndType; }
            private set { SetProperty(ref _deviceSerialAndType, value); }
        }


        private string _dataExtractionCompleteMessage;
        public string DataExtractionCompleteMessage
        {
            get { return _dataExtractionCompleteMessage; }
            private set { SetProperty(ref _dataExtractionCompleteMessage, value); }
        }

        private string _portalUploadStatusMessage;
        public string PortalUploadStatusMessage
        {
            get { return _portalUploadStatusMessage; }
            private set { SetProperty(ref _portalUploadStatusMessage, value); }
        }

        private string _extractionPeriodTitle;
        public string ExtractionPeriodTitle
        {
            get { return _extractionPeriodTitle; }
            private set { SetProperty(ref _extractionPeriodTitle, value); }
        }

        private string _extractionPeriod;
        public string ExtractionPeriod
        {
            get { return _extractionPeriod; }
            private set { SetProperty(ref _extractionPeriod, value); }
        }

        private string _alarmsCountMessage;
        public string AlarmsCountMessage
        {
            get { return _alarmsCountMessage; }
            private set { SetProperty(ref _alarmsCountMessage, value); }
        }

        private string _faultsCountMessage;
        public string FaultsCountMessage
        {
            get { return _faultsCountMessage; }
            private set { SetProperty(ref _faultsCountMessage, value); }
        }


        public bool CanCloseDialog()
        {
            return true;
        }

        /// <summary>
        /// Comparison is case-insensitive through ToLower: "OK" gives OK, "Cancel" gives Cancel,
        /// and null or any other text gives None.
        /// </summary>
        protected virtual void CloseDialog(string parameter)
        {
            var result = ButtonResult.None;

            if (parameter?.ToLower() == "ok")
                result = ButtonResult.OK;
            else if (parameter?.ToLower() == "cancel")
                result = ButtonResult.Cancel;

            RaiseRequestClose(new DialogResult(result));
        }


        public void OnDialogClosed()
        {
            // Nothing to do here
        }

        // Populates viewmodel properties to data received from parameters object.
        public void OnDialogOpened(IDialogParameters parameters)
        {
            // Title
            Title = "Summary";

            // Data Extraction Complete
            // eg. GS-611899-00003 (OneX)
            // Data Extraction Complete
            string serial = parameters.GetValue<string>("DeviceSerialNumber");
            string type = parameters.GetValue<string>("DeviceType");
            var status = parameters.GetValue<PortalOperationStatus>("PortalOperationStatus");

            // A null serial or type becomes empty text, e.g. serial null and type "X" gives "
            // (X)".
            DeviceSerialAndType = $"{serial} ({type})" ;

            DataExtractionCompleteMessage = "Data Extraction Complete";

            // Every status other than Failed, the device's overall status when a part failed, is
            // shown as a successful upload.
            if (status == PortalOperationStatus.Failed)
            {
                PortalUploadStatusMessage = "Upload to Connect Portal Failed";
            }
            else
            {
                PortalUploadStatusMessage = "Upload to Connect Portal Succeeded";
            }

            ExtractionPeriodTitle = "Event Logs extraction period:";

            // Seconds are dropped. For 1 day 2 h 30 min the result is "1 Days, 2 Hours, 30 Minutes
            // ", and exactly 2 h gives "2 Hours, ". Anything under one minute, including zero or a
            // negative span, gives "Less than a minute".
            TimeSpan extractionDuration = parameters.GetValue<TimeSpan>("ExtractionPeriod");

            // Starts empty because the checks below only append.
            ExtractionPeriod = "";

            if (extractionDuration.Days > 0)
            {
                ExtractionPeriod += $"{extractionDuration.Days} Days, ";
            }
            if (extractionDuration.Hours > 0)
            {
                ExtractionPeriod += $"{extractionDuration.Hours} Hours, ";
            }
            if (extractionDuration.Minutes > 0)
            {
                ExtractionPeriod += $"{extractionDuration.Minutes} Minutes ";
            }
            if (extractionDuration.TotalMinutes < 1)
            {
                ExtractionPeriod += "Less than a minute";
            }

            // Zero or a negative count selects the "No Alarm events" text; e.g. 3 gives "3 Alarm
            // events found in this period".
            int alarmsCount = parameters.GetValue<int>("NumberOfAlarms");
            if (alarmsCount > 0)
            {
                AlarmsCountMessage = $"{alarmsCount} Alarm events found in this period";
            }
            else
            {
                AlarmsCountMessage = "No Alarm events found in this period";
            }
            int faultsCount = parameters.GetValue<int>("NumberOfFaults");
            if (faultsCount > 0)
            {
                FaultsCountMessage = $"{faultsCount} Fault events found in this period";
            }
            else
            {
                FaultsCountMessage = "No Fault events found in this period";
            }
        }

        /// <summary>
        /// Prism's dialog service listens to RequestClose to close the window and hand dialogResult
        /// to the ShowDialog callback.
        /// </summary>
        public virtual void RaiseRequestClose(IDialogResult dialogResult)
        {
            RequestClose?.Invoke(dialogResult);
        }
    }
}
