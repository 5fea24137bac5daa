/*
 * Binding converter that shows a speed in metres per second as a whole number of miles per hour,
 * with one-way conversion only.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace TelnoRen.Present.GUI.Views
{
    public class MsToMPHConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a double returns the integer 0, not the string "0".
            if (!(value is double)){
                return 0;
            }
            double mps = 0;
            object result;
            try
            {
                mps = (double)value;
                // The factor turns m/s into mph; 10 m/s gives 22.369…, which formats to "22".
                result = (mps * 2.23693629).ToString("#0");

            }
            catch (Exception)
            {
                result = "0" ;
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // Only display conversion is supported; binding back always yields an empty string.
            return string.Empty;

        }

    }

}
