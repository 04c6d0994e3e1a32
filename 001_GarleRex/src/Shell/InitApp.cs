/*
 * Sets the calling thread's culture to en-GB with two decimal digits and a "." separator, as
 * startup also does.
 */
using System.Globalization;
using System.Threading;

namespace Shell
{
    public class InitApp
    {
        public void InitializeApp()
        {
            var cultureInfo = new CultureInfo("en-GB", false);
            cultureInfo.NumberFormat.NumberDecimalDigits = 2;
            cultureInfo.NumberFormat.NumberDecimalSeparator = ".";
            Thread.CurrentThread.CurrentCulture = cultureInfo;
        }
    }
}
