using System;
using System.Globalization;
using System.Windows.Data;
using MelraLin.Video.Core;

namespace MelraLin.WpfFramework.Converters
{
    public sealed class GammaPresetToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not a GammaPreset pass through unchanged, so bindings to other types
            // show their own text.
            if(value is not GammaPreset preset)
                return value;

            // Presets without a display name fall back to the enum member name.
            return preset switch
            {
                GammaPreset.sRGB                 => "sRGB",
                GammaPreset.Rec709               => "Rec.709",
                GammaPreset.PowerLawF1_25        => "Power Law γ=1.25",
                GammaPreset.PowerLawF1_6         => "Power Law γ=1.6",
                GammaPreset.PowerLawF2_2         => "Power Law γ=2.2",
                GammaPreset.PowerLawFCustom      => "Power Law γ=custom",
                _                                => preset.ToString()
            };
        }

        /// <summary>
        /// Only one-way bindings are supported; a two-way binding throws here.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotImplementedException();
    }
}
