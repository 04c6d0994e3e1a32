/*
 * Restores the main window's size, position and maximized state from the shared settings when its
 * window handle is created, and saves them back to the settings file when it closes. Stored sizes
 * below the minimum and positions outside the virtual screen are ignored on load. For a maximized
 * or minimized window the restore bounds are saved rather than the current ones.
 */
using EvneLia.Helpers;

using System;
using System.Windows;
using System.Windows.Controls;

namespace Shell.Views
    {
    /// <summary>
    /// Interaction logic for ShellView.xaml
    /// </summary>
    public partial class ShellView : Window
        {
        private IAppSettingsHandler _appSettingsHandler;
        public ShellView(IAppSettingsHandler appSettingsHandler)
        {
            InitializeComponent();
            _appSettingsHandler = appSettingsHandler;

        }

        /// <summary>
        /// Runs once the window handle exists, so the stored size and position are applied before
        /// the window first appears.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            IAppSettings appSettings = _appSettingsHandler.SettingsData;
            double width = appSettings.WindowWidth;
            double height = appSettings.WindowHeight;

            // A stored size below the minimum is ignored; with MinWidth 800 a stored width of 640
            // keeps the width from the XAML.
            if (width >= this.MinWidth)
            {
                this.Width = width;
            }
            if (height >= this.MinHeight)
            {
                this.Height = height;
            }
            // A saved position outside the virtual screen, such as one on a monitor that is no
            // longer attached, is ignored and the window opens where the system places it.
            if (appSettings.WindowLeft >= SystemParameters.VirtualScreenLeft && appSettings.WindowLeft < SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth
                && appSettings.WindowTop >= SystemParameters.VirtualScreenTop && appSettings.WindowTop < SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight)
            {
                this.Left = appSettings.WindowLeft;
                this.Top = appSettings.WindowTop;
            }
            // Maximizing after the normal bounds are set means that restoring the window brings
            // back the saved size and position.
            if (appSettings.WindowMaximized)
            {
                this.WindowState = WindowState.Maximized;
            }
        }
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
            {

            // Settings are saved after base.OnClosing whether or not a Closing handler cancelled
            // the close.
            base.OnClosing(e);
            IAppSettings appSettings = _appSettingsHandler.SettingsData;
            if (this.WindowState == WindowState.Maximized)
            {
                appSettings.WindowMaximized = true;
                // RestoreBounds holds the normal size and position, so the next start restores
                // those and then maximizes.
                appSettings.WindowHeight = this.RestoreBounds.Height;
                appSettings.WindowWidth = this.RestoreBounds.Width;
                appSettings.WindowTop = this.RestoreBounds.Top;
                appSettings.WindowLeft = this.RestoreBounds.Left;
            }
            else
            {
                appSettings.WindowMaximized = false;
                double width = this.ActualWidth;
                double height = this.ActualHeight;
                // An actual size below the minimum is not saved, so the previous stored value
                // stays.
                if (width >= this.MinWidth) 
                {
                    appSettings.WindowWidth = this.ActualWidth;
                }
                if (height >= this.MinHeight) 
                {
                    appSettings.WindowHeight = this.ActualHeight;
                }
                // A minimized window's Left and Top hold the system's off-screen placeholder, so
                // its restore bounds are saved instead.
                appSettings.WindowLeft = this.WindowState == WindowState.Minimized ? this.RestoreBounds.Left : this.Left;
                appSettings.WindowTop = this.WindowState == WindowState.Minimized ? this.RestoreBounds.Top : this.Top;
            }
            // The settings are written to the file on each close.
            _appSettingsHandler.WriteSettingsToFile();
        }
    }
}
