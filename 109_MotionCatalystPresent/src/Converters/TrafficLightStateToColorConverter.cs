/*
 * Maps a traffic light state to one of three brushes for a WPF binding, and any value that is not
 * a known state falls back to the red brush.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using TelnoRen.ViewModel.Interfaces.Capture;

namespace MotionCatalyst.Present.Converters;

/// <summary>
/// Converts TrafficLightStateEnum to Brush colors for the traffic light indicator.
/// Green = Ready, Orange = Buffering, Red = Error
/// </summary>
public sealed class TrafficLightStateToColorConverter : IValueConverter
{
    /// <summary>
    /// A brush that is never assigned stays null, so the binding gets null for that state.
    /// </summary>
    public Brush GreenBrush { get; set; }
    public Brush OrangeBrush { get; set; }
    public Brush RedBrush { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is TrafficLightStateEnum state)
        {
            return state switch
            {
                TrafficLightStateEnum.Ready => GreenBrush,
                TrafficLightStateEnum.Buffering => OrangeBrush,
                TrafficLightStateEnum.Error => RedBrush,
                _ => RedBrush
            };
        }

        // Null or any input that is not a state is shown as red, the same as Error.
        return RedBrush;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
