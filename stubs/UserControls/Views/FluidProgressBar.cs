// Stand-in for the UserControls assembly's FluidProgressBar (not served by NuGet), in its plainest
// working form: a thin progress bar that runs while it is shown.
using System.Windows.Controls;

namespace UserControls.Views
{
    public class FluidProgressBar : ProgressBar
    {
        public FluidProgressBar()
        {
            IsIndeterminate = true;
            Height = 4;
        }
    }
}
