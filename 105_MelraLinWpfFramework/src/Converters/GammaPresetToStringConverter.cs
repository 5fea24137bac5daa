/*
 * Turns gamma presets into fixed display labels for one-way bindings.
 */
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
            // Values that are not a GammaPreset, null included, pass through unchanged.
            if(value is not GammaPreset preset)
                return value;

            // Presets without a listed label fall back to the enum member's name.
            return preset switch
            {
                GammaPreset.Srgb                 => "sRGB",
                GammaPreset.Rec709               => "Rec.709",
                GammaPreset.PowerLaw125          => "Power Law γ=1.25",
                GammaPreset.PowerLaw16           => "Power Law γ=1.6",
                GammaPreset.PowerLaw22           => "Power Law γ=2.2",
                GammaPreset.CustomPowerLaw       => "Power Law γ=custom",
                _                                => preset.ToString()
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotImplementedException();
    }
}
