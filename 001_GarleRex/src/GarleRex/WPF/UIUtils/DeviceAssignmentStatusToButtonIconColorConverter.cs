/*
 * Converts a device record into the brush for its button icon. It returns one colour when no
 * operator is assigned, another when one is, and UnsetValue when the record is null or has no
 * serial number.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using AlveRio.Core;

namespace GarleRex.WPF.UIUtils
{
    public class DeviceAssignmentStatusToButtonIconColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A direct cast, so a bound value of any other type throws InvalidCastException, while
            // null passes through to the check below.
            GenericDeviceRecord deviceInfo = (GenericDeviceRecord) value;

            if(deviceInfo != null && !string.IsNullOrEmpty(deviceInfo.SerialNumber))
            {
                return string.IsNullOrEmpty(deviceInfo.AssignedOperatorName) == true ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2767A4")) : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#D91544")); 
            }
            else
            {
                return DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
