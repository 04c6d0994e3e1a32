using System.Windows.Controls;

namespace GarleRex.WPF.Views
{
    /// <summary>
    /// Interaction logic for DeviceDataSummaryView.xaml
    /// </summary>
    public partial class DeviceDataSummaryView : UserControl
    {
        /// <summary>
        /// Only loads the XAML, whose texts bind to DeviceDataSummaryViewModel.
        /// </summary>
        public DeviceDataSummaryView()
        {
            InitializeComponent();
        }
    }
}
