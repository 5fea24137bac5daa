/*
 * Turns a traffic light state into tooltip text for a WPF binding. Each known state gets its own
 * status line followed by a shared hint line, and any other value gets the hint alone.
 */
using System.Globalization;
using System.Windows.Data;
using TelnoRen.ViewModel.Interfaces.Capture;

namespace MotionCatalyst.Present.Converters;

/// <summary>
/// Converts TrafficLightStateEnum to tooltip text for the traffic light indicator.
/// </summary>
public sealed class TrafficLightStateToTooltipConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is TrafficLightStateEnum state)
        {
            return state switch
            {
                TrafficLightStateEnum.Ready => "Ready to capture\nClick to show/hide details",
                TrafficLightStateEnum.Buffering => "Buffering in progress\nClick to show/hide details",
                TrafficLightStateEnum.Error => "Cannot capture - issues detected\nClick to show/hide details",
                _ => "Click to show/hide details"
            };
        }

        // Null or any input that is not a state gets only the hint line, so the tooltip text is
        // never empty.
        return "Click to show/hide details";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
