using System.Windows.Controls;

namespace GarleRex.WPF.Views
{
    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
    public partial class LoginView : UserControl
    {
        /// <summary>
        /// Only loads the XAML, where the login fields and buttons are declared.
        /// </summary>
        public LoginView()
        {
            InitializeComponent();
        }
    }
}
