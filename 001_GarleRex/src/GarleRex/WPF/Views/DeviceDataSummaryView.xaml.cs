using System.Windows.Controls;

namespace GarleRex.WPF.Views
{
    /// <summary>
    /// Interaction logic for DeviceDataSummaryView.xaml
    /// </summary>
    public partial class DeviceDataSummaryView : UserControl
    {
        /// <summary>
        /// Only loads the XAML, which holds an empty grid.
        /// </summary>
        public DeviceDataSummaryView()
        {
            InitializeComponent();
        }
    }
}
