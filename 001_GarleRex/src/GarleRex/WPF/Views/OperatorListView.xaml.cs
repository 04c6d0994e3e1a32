using System.Windows.Controls;

namespace GarleRex.WPF.Views
{
    /// <summary>
    /// Interaction logic for OperatorListView.xaml
    /// </summary>
    public partial class OperatorListView : UserControl
    {
        public OperatorListView()
        {
            InitializeComponent();
        }
    }
}
