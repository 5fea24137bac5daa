/*
 * Maps a ThreeState value to Visibility. An element is shown only when the bound value equals the
 * ThreeState passed as the converter parameter; a missing parameter or a null value leaves it
 * visible. It converts one way only.
 */
using System;
using System.Windows;
using System.Windows.Data;
using MelraLin.WpfFramework.Enums;

namespace MelraLin.WpfFramework.Converters
{
    public sealed class ThreeStateToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            switch (parameter)
            {
                case null:
                    return Visibility.Visible;

                default: break;
            }

            switch (value)
            {
                case null:
                    return Visibility.Visible;

                default: break;
            }

            // Both casts throw if parameter or value is not a ThreeState, for example a string
            // parameter written in XAML without an x:Static reference.
            ThreeState target = (ThreeState)parameter;
            ThreeState current = (ThreeState)value;
            // For example, a value of Warning with a parameter of Success gives Collapsed. Any
            // target outside the three named states throws instead of choosing a visibility.
            switch (target)
            {
                case ThreeState.Success:
                    return current == ThreeState.Success ? Visibility.Visible : Visibility.Collapsed;
                case ThreeState.Warning:
                    return current == ThreeState.Warning ? Visibility.Visible : Visibility.Collapsed;
                case ThreeState.Failure:
                    return current == ThreeState.Failure ? Visibility.Visible : Visibility.Collapsed;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
