/*
 * Turns local tone-map filter modes into short display labels for one-way bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using MelraLin.Video.Core;

namespace MelraLin.WpfFramework.Converters
{
    public sealed class LocalToneMapModeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or a value of another type is returned as is.
            if(value is not VideoLocalToneMapFilter.Mode mode) return value;

            // Modes without a listed label show the enum member's name.
            return mode switch
            {
                VideoLocalToneMapFilter.Mode.Disabled  => "Disabled",
                VideoLocalToneMapFilter.Mode.LogBaseGaussian => "Fast",
                VideoLocalToneMapFilter.Mode.GuidedBase => "Edge-Aware",
                VideoLocalToneMapFilter.Mode.MultiScaleGaussian => "Multi-Scale",
                _                                      => mode.ToString()
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotImplementedException();
    }
}
