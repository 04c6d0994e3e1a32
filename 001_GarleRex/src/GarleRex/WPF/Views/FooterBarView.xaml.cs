/*
 * Sends footer hyperlink clicks to the operating system.
 */
using System;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace GarleRex.WPF.Views
{
    /// <summary>
    /// Interaction logic for FooterBarView.xaml
    /// </summary>
    public partial class FooterBarView : UserControl
    {
        public FooterBarView()
        {
            InitializeComponent();

        }

        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute makes the shell open the URI with its default handler, such as a
            // browser, instead of trying to run it as a program.
            Process.Start(new ProcessStartInfo(e.Uri.ToString()) { UseShellExecute = true });
        }
    }
}
