/*
 * Static helpers for formatting: an en-GB culture with a dot decimal separator, four renderings of
 * a 32-bit seconds count, and a float read from raw bytes. Each converter adds its input to
 * Exception.Data before rethrowing; the four seconds converters also add the method name.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace EvneLia.Helpers
{
    public static class Utilities
    {
        /// <summary>
        /// Returns a new CultureInfo on each call, so changing its NumberFormat affects only that
        /// instance.
        /// </summary>
        public static CultureInfo GetRequiredCultureInfo()
        {
            var cultureInfo = new CultureInfo("en-GB");
            var numberFormatInfo = cultureInfo.NumberFormat;
            numberFormatInfo.NumberDecimalSeparator = ".";
            return cultureInfo;
        }

        public static string ConvertTimeStampToDateTimeForPortal(uint timeStampToConvert)
        {
            try
            {
                // Seconds are added to midnight on 1 January 1970 with no time zone conversion;
                // even uint.MaxValue lands in 2106, inside DateTime's range. Example: 86400 gives
                // "1970-01-02T00:00:00".
                var dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                dateTime = dateTime.AddSeconds(timeStampToConvert);

                return dateTime.ToString("yyyy-MM-ddTHH:mm:ss");
            }
            catch (Exception exception)
            {
                if (!exception.Data.Contains("InputTimeStamp")) exception.Data.Add("InputTimeStamp", timeStampToConvert);
                // The Contains checks prevent a duplicate-key exception when the same exception
                // passes through more than one of these handlers.
                if (!exception.Data.Contains("Method")) exception.Data.Add("Method", MethodBase.GetCurrentMethod()?.Name);
                throw;
            }
        }

        public static string ConvertTimeStampToOnlyDate(uint timeStampToConvert)
        {
            try
            {
                var dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                dateTime = dateTime.AddSeconds(timeStampToConvert);

                // Example: 86400 gives "1970-01-02".
                return dateTime.ToString("yyyy-MM-dd");
            }
            catch (Exception exception)
            {
                if (!exception.Data.Contains("InputTimeStamp")) exception.Data.Add("InputTimeStamp", timeStampToConvert);
                if (!exception.Data.Contains("Method")) exception.Data.Add("Method", MethodBase.GetCurrentMethod().Name);
                throw;
            }
        }

        public static string ConvertTimeStampToDateTimeForEventDescriptions(uint timeStampToConvert)
        {
            try
            {
                //To keep the timestamps consistent across all values
                //Internally, this information is stored as a Unix timestamp (i.e. seconds since 1st January 1970) using 32 bits.
                var dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                dateTime = dateTime.AddSeconds(timeStampToConvert);

                // Three y's still print a four-digit year, and the month name comes from the
                // current culture. Example: 86400 gives "02-Jan-1970 00:00:00" under an English
                // culture.
                return dateTime.ToString("dd-MMM-yyy HH:mm:ss");
            }
            catch (Exception exception)
            {
                if (!exception.Data.Contains("InputTimeStamp")) exception.Data.Add("InputTimeStamp", timeStampToConvert);
                if (!exception.Data.Contains("Method")) exception.Data.Add("Method", MethodBase.GetCurrentMethod().Name);
                throw;
            }
        }

        public static string ConvertTimeStampToTimeDuration(uint timeStampToConvert)
        {
            try
            {
                var timeSpan = TimeSpan.FromSeconds(timeStampToConvert);

                // Uses the default TimeSpan format, with days printed before a dot when they are
                // non-zero. Example: 3600 gives "01:00:00" and 90061 gives "1.01:01:01".
                return timeSpan.ToString();
            }
            catch (Exception exception)
            {
                if (!exception.Data.Contains("InputTimeStamp")) exception.Data.Add("InputTimeStamp", timeStampToConvert);
                if (!exception.Data.Contains("Method")) exception.Data.Add("Method", MethodBase.GetCurrentMethod().Name);
                throw;
            }
        }

        public static string ConvertEventDataToFloatStr(byte[] eventData)
        {
            try
            {
                // Reads the first four bytes in the machine's byte order; fewer than four bytes
                // throws.
                float returnValue = BitConverter.ToSingle(eventData);
                // Prints five decimal places with a dot in every culture; for example, 1.5 gives
                // "1.50000".
                return returnValue.ToString("f5", CultureInfo.InvariantCulture);
            }
            catch (Exception exception)
            {
                if (!exception.Data.Contains("EventData")) exception.Data.Add("EventData", eventData);
                throw;
            }
        }
    }
}
