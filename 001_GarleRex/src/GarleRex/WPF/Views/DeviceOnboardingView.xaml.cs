/*
 * Lets the user choose manual or automatic device onboarding and a business unit, then saves the
 * choice to the shared settings. The click handler sets the two onboarding flags as opposites,
 * publishes a matching event, and then calls UpdateSettings once. Changing the business unit
 * selection only enables the cancel button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ConnectCore;
using EvneLia.Helpers;
using AlveRio.Interfaces;
using AlveRio.V2;
using Prism.Events;
using Hyperlink = System.Windows.Documents.Hyperlink;

namespace GarleRex.WPF.Views;

/// <summary>
///     Interaction logic for DeviceOnboardingView.xaml
/// </summary>
public partial class DeviceOnboardingView : UserControl
{
    private IAppSettingsHandler _appSettingsHandler;

    private IEventAggregator _eventAggregator;

    public DeviceOnboardingView(IEventAggregator eventAggregator, IAppSettingsHandler appSettingsHandler)
    {
        InitializeComponent();
        _eventAggregator = eventAggregator;
        _appSettingsHandler = appSettingsHandler;
    }

    private void BtnBuChange_OnClick(object sender, RoutedEventArgs e)
    {
        // IsChecked is a nullable bool, so comparing it with true treats null as unchecked.
        if (ManualOnboardingRadioBtn.IsChecked == true)
        {
            // Both flags are written together so they are never both true. The event is published
            // before UpdateSettings runs at the end of the method.
            _appSettingsHandler.SettingsData.ManualDeviceOnboarding = true;
            _appSettingsHandler.SettingsData.AutomaticDeviceOnboarding = false;
            _eventAggregator.GetEvent<ManualDeviceOnboardingTurnedOnEvent>().Publish();
        }

        if (AutoOnboardingRadioBtn.IsChecked == true)
        {
            _appSettingsHandler.SettingsData.AutomaticDeviceOnboarding = true;
            _appSettingsHandler.SettingsData.ManualDeviceOnboarding = false;

            _eventAggregator.GetEvent<AutomaticDeviceOnboardingTurnedOnEvent>().Publish();
        }

        // With neither radio button checked the mode is left unchanged, but the business unit is
        // still saved as an id and name pair, when the list has one selected.
        var selectedBusinessUnit = (BusinessUnitDto)BusinessUnitComboBox.SelectedItem;
        if (selectedBusinessUnit != null)
        {
            _appSettingsHandler.SettingsData.SelectedBusinessUnitId =
                new Tuple<Guid, string>(selectedBusinessUnit.id, selectedBusinessUnit.name);
        }
        // This runs on every click, even when nothing changed, and passes back the same
        // SettingsData object it read from.
        _appSettingsHandler.UpdateSettings(_appSettingsHandler.SettingsData);
    }

    private void BusinessUnitSelectionChanged(object sender, EventArgs e)
    {
        CancelButton.IsEnabled = true;
    }
}
