using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ConnectCore;
using ConnectCore.Interfaces;
using EvneLia.Helpers;
using Prism.Events;
using NLog;
using System.Threading;
using System.Transactions;
using System.Windows.Controls.Ribbon;
using AlveRio.Core;
using AlveRio.Interfaces;
using AlveRio.V2;
using Run = System.Windows.Documents.Run;
using ITimer = AlveRio.Interfaces.ITimer;
namespace GarleRex.WPF.Views
{
    /// <summary>
    /// Interaction logic for ConnectMainView.xaml
    /// </summary>
    public partial class ConnectMainView : UserControl, INotifyPropertyChanged
    {
        private readonly Logger applicationLogger = NLog.LogManager.GetCurrentClassLogger();

        private IEventAggregator _eventAggregator=null!;

        public bool IsSnackbarNotificationActive
        {
            get => _isSnackbarNotificationActive;
            set { _isSnackbarNotificationActive = value; }
        }

        public string AssignmentFeedbackMessage { get; set; }

        // storing key press time in addition to time interval is a workaround for USB scanner which buffers keys in some firmware version on device full charge
        // intervalBetweenKeys <= keyReceived - lastReceivedKeyRecord  may also be a bit risky because proper timing between keys might change after full charge, perhaps its a port power management issue.

        private TimeSpan IntervalBetweenKeys;
        private int MinCharactersInBarcode = 1; // multiple USB barcode scanners could be connected. use to weed junk by checking ship length check. Important when using different firmware versions and there is index error in buffer for keyreceived vs lastkey received. 
        private int MaxCharactersInBarcode = 25;  // an extra check to eliminate accidental hits with different length 
        private int WaitPeriodAfterScan = 2000;  //in milliseconds. use this with timer after certain number of keys have been pressed when scanning for the data barcode. this is a workaround for the different firmware versions from different barcode scanners. 
        private StringBuilder BarcodeKeyBufferBuilder;
        private DateTime LastKeyReceived;
        private DateTime KeyReceived;
        private ITimer waitPeriodTimer =null!;
        private bool _isSnackbarNotificationActive;
        private IAppSettings _appSettings = null!;
        public ConnectMainView(IEventAggregator eventAggregator, IAppSettingsHandler appSettingsHandler)
        {

            _eventAggregator = eventAggregator;

            InitializeComponent();

            // get current appsettings
            _appSettings = appSettingsHandler.SettingsData;

            waitPeriodTimer = new RenrirenTimer(5000);  //Pass any number to Poll Intervals (you need to pass some number, SO passing any number
                                                        //assuring that you pass that as well and don't set interval here.
            waitPeriodTimer.SetInterval(WaitPeriodAfterScan);


            // these are for USBHID barcode scanning
            KeyUp += OnButtonKeyUp;
            BarcodeKeyBufferBuilder = new StringBuilder();
            // A key arriving more than 500 ms after the previous one starts a new buffer and drops
            // what was collected, so when the 2000 ms wait ends only the latest burst is
            // published.
            IntervalBetweenKeys = TimeSpan.FromMilliseconds(500);

            // disable and enable scan buttons
            if (AppGlobals.IsUserLoggedIn && _appSettings.ManualScanSetting && _appSettings.PoolFleetMode)
            {

                // Manual entry is enabled only when logged in, with manual scan set and pool fleet
                // mode on.
                ScanButton.IsEnabled = true;
                OperatorEntryTxtBlock.IsEnabled = true;
            }
            else
            {
                ScanButton.IsEnabled = false;
                OperatorEntryTxtBlock.IsEnabled = false;
            }
            

            _eventAggregator?.GetEvent<AuthStatusChanged>().Subscribe(HandleAuthChanged);

            _eventAggregator?.GetEvent<SettingsChangedEvent>().Subscribe(CheckScanSettings);

            _eventAggregator?.GetEvent<AssignmentFeedbackReceived>().Subscribe(ShowAssignmentFeedback);

            // Lost devices are listed as "caption, serial" strings, and removal later matches on
            // that exact text.
            _eventAggregator?.GetEvent<DeviceLostInPoolFleetMode>().Subscribe(AddDeviceToLostDevicesBox);
            _eventAggregator?.GetEvent<LostDeviceInPoolFleetModeReturned>().Subscribe(RemoveDeviceFromLostDevicesBox);

            OperatorEntryTxtBlock.KeyUp += tb_KeyUp;

        }

        private void tb_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter publishes only a non-empty ID under the same checks as ScanButton_Click; the
            // box is cleared so the next ID starts empty.
            if (e.Key == Key.Enter)
                if (AppGlobals.IsUserLoggedIn && _appSettings.PoolFleetMode && _appSettings.ManualScanSetting && !string.IsNullOrEmpty(OperatorEntryTxtBlock.Text))
                {
                    _eventAggregator?.GetEvent<OperatorIdEnteredEvent>().Publish(OperatorEntryTxtBlock.Text);
                    OperatorEntryTxtBlock.Clear();

                }
        }

        private FlowDocument messageHistoryBoxFlowDoc = new FlowDocument();
        private Paragraph messageHistoryBoxPara = new Paragraph();
        /// <summary>
        /// Appends each assignment message as a coloured line to the history; any failure is
        /// logged, not thrown back to the publisher.
        /// </summary>
        private void ShowAssignmentFeedback(AssignmentInfo assignmentInfo)
        {
            try
            {
                // Prism runs subscribers on the publishing thread by default, so building WPF
                // inlines is marshalled to the UI thread.
                Dispatcher.Invoke(() =>
                    {
                        var run = new Run(assignmentInfo.Message);

                        // MessageType is matched exactly: "Error" is red, "Info" dark green, any
                        // other value black.
                        if (assignmentInfo.MessageType == "Error")
                            run.Foreground = Brushes.Red;
                        else if (assignmentInfo.MessageType == "Info")
                            run.Foreground = Brushes.DarkGreen;
                        else
                            run.Foreground = Brushes.Black;

                        // One paragraph and document are shared across calls, so runs pile up
                        // until ClearButton_OnClick empties them; the paragraph is added to the
                        // document only when it is not already in it.
                        messageHistoryBoxPara.Inlines.Add(run);
                        messageHistoryBoxPara.Inlines.Add("\n");
                        if (!messageHistoryBoxFlowDoc.Blocks.Contains(messageHistoryBoxPara))
                        {
                            messageHistoryBoxFlowDoc.Blocks.Add(messageHistoryBoxPara);
                        }

                        MessageHistoryBox.Document = messageHistoryBoxFlowDoc;
                    }
                );
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex);
            }
        }

        private void AddDeviceToLostDevicesBox(IPortableDevice device)
        {
            Dispatcher.Invoke(() =>
                LostDevicesBox.Items.Add(device.DeviceCaption + ", " + device.SerialNumber)
                );
        }

        private void RemoveDeviceFromLostDevicesBox(IPortableDevice device)
        {
            // The return is announced through the feedback event, which this view also handles, so
            // it shows as a dark green line.
            AssignmentInfo assignmentInfo = new AssignmentInfo();
            assignmentInfo.Message = $"Device {device.SerialNumber} returned";
            assignmentInfo.MessageType = "Info";
            _eventAggregator?.GetEvent<AssignmentFeedbackReceived>().Publish(assignmentInfo);

            // Remove uses string equality, so caption and serial must read as when added; with
            // duplicates only one entry goes.
            Dispatcher.Invoke(() => LostDevicesBox.Items.Remove(device.DeviceCaption + ", " + device.SerialNumber)
                );
        }

        /// <summary>
        /// When neither scan mode applies in pool fleet mode, or no user is logged in, the controls
        /// keep their current state.
        /// </summary>
        private void CheckScanSettings()
        {
            //Button availability for scanning events
            if (AppGlobals.IsUserLoggedIn && _appSettings.ManualScanSetting && _appSettings.PoolFleetMode) {
                ScanButton.IsEnabled = true;
                OperatorEntryTxtBlock.IsEnabled = true;
                } else if (AppGlobals.IsUserLoggedIn && _appSettings.BarcodeScanSetting && _appSettings.PoolFleetMode) {
                ScanButton.IsEnabled = false;
                OperatorEntryTxtBlock.IsEnabled = false;
            }
        }

        /// <summary>
        /// Logging out always disables manual entry; logging in enables it only for manual scan in
        /// pool fleet mode, and otherwise leaves it as it was.
        /// </summary>
        private void HandleAuthChanged(bool authStatus) {
            if (authStatus) {
                if (_appSettings.PoolFleetMode && _appSettings.ManualScanSetting) {
                        ScanButton.IsEnabled = true;
                        OperatorEntryTxtBlock.IsEnabled = true;
                    }
            } else {
                ScanButton.IsEnabled = false;
                OperatorEntryTxtBlock.IsEnabled = false;
            }
        }

        // needed since barcode scanners acting as USB HID keyboard have no markers  e.g ***data barcode content*** we could use for scanning
        // other barcode scanners might use  Alt+0122 or something. 
       

        private void OnButtonKeyUp(object sender, KeyEventArgs e) {
            // Only letters, top-row and numpad digits and the minus key count; Enter, Shift and
            // other keys are ignored.
            try {
                    if (AppGlobals.IsUserLoggedIn && _appSettings.PoolFleetMode && _appSettings.BarcodeScanSetting) {

                        if (string.IsNullOrEmpty(BarcodeKeyBufferBuilder.ToString()))
                            BarcodeKeyBufferBuilder = new StringBuilder();

                    var pressedKey = e.Key;
                    bool isLetter = pressedKey >= Key.A && pressedKey <= Key.Z;
                    bool isDigit = pressedKey >= Key.D0 && pressedKey <= Key.D9;
                    bool isNumPadDigit = pressedKey >= Key.NumPad0 && pressedKey <= Key.NumPad9;

                    if (isLetter || isDigit || isNumPadDigit || pressedKey == Key.OemMinus) {
                        // Key names give uppercase letters whatever the Shift state, so a scanned
                        // "ab-12" is buffered as "AB-12".
                        var valueOfKeyHitAsString = pressedKey.ToString();

                        // Digit keys are consecutive in the Key enum: Key.D7 minus Key.D0 gives 7.
                        if (isDigit)
                            valueOfKeyHitAsString = ((int)pressedKey - (int)Key.D0).ToString();

                        if (isNumPadDigit)
                            valueOfKeyHitAsString = ((int)pressedKey - (int)Key.NumPad0).ToString();

                        if (pressedKey == Key.OemMinus)
                            valueOfKeyHitAsString = "-";

                        KeyReceived = System.DateTime.Now;
                        // Stopping the timer on every key keeps it from publishing a half-read
                        // code; it is restarted below.
                        waitPeriodTimer.Stop();

                        // MinValue means no key has been received yet, so the first key skips the
                        // gap check.
                        if (LastKeyReceived != DateTime.MinValue) 
                        {
                            TimeSpan tspan = KeyReceived.Subtract(LastKeyReceived);
                       
                            if (tspan > IntervalBetweenKeys)
                                BarcodeKeyBufferBuilder = new StringBuilder();

                            }

                        BarcodeKeyBufferBuilder.Append(valueOfKeyHitAsString);
                        LastKeyReceived = KeyReceived;

                        // At 25 characters the code is published at once, without waiting for the
                        // timer.
                        if (BarcodeKeyBufferBuilder.Length >= MaxCharactersInBarcode) {
                            _eventAggregator?.GetEvent<OperatorIdEnteredEvent>().Publish(BarcodeKeyBufferBuilder.ToString());
                            BarcodeKeyBufferBuilder = new StringBuilder();
                            // list too long anyway for TAG of the QR code kind of barcode. we can check for the barcode presence using signature now
                        } else {
                            waitPeriodTimer.Start();
                            waitPeriodTimer.RegisterHandler(TimerEventHandler);
                        }
                    }

                }
            } catch (Exception ex) {
                applicationLogger.Error(ex, "Error in button key up key event handler");
            }
        }

        /// <summary>
        /// Runs once 2000 ms pass with no new key; with the minimum at 1, any non-empty buffer is
        /// published.
        /// </summary>
        private void TimerEventHandler()
        {
         // wait period has elapsed since last key event
         // various scanners with different firmware versions should not remain running in background...

            if (BarcodeKeyBufferBuilder.Length >= MinCharactersInBarcode)
            {
                _eventAggregator?.GetEvent<OperatorIdEnteredEvent>().Publish(BarcodeKeyBufferBuilder.ToString());
                BarcodeKeyBufferBuilder = new StringBuilder();
                
            }
          

        }

        /// <summary>
        /// manual scan using scan button when not using barcode scanner events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScanButton_Click(object sender, RoutedEventArgs e)
        {
            if (AppGlobals.IsUserLoggedIn && _appSettings.PoolFleetMode && _appSettings.ManualScanSetting && !string.IsNullOrEmpty(OperatorEntryTxtBlock.Text))
            {
                _eventAggregator?.GetEvent<OperatorIdEnteredEvent>().Publish(OperatorEntryTxtBlock.Text);
                OperatorEntryTxtBlock.Clear();

            }
        }

        /// <summary>
        /// Paragraph and document are reused, so all three are cleared; clearing only the shown
        /// document would let old runs return with the next message.
        /// </summary>
        private void ClearButton_OnClick(object sender, RoutedEventArgs e)
        {
            MessageHistoryBox.Document.Blocks.Clear();
            messageHistoryBoxFlowDoc.Blocks.Clear();
            messageHistoryBoxPara.Inlines.Clear();
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
