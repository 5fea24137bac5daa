/*
 * Carries the start and stop of a selected range in a routed event, taken either from explicit
 * values or from a RangeSlider's currently selected start and stop.
 */
using System.Windows;

namespace MelraLin.WpfFramework.Controls
{
    public sealed class RangeSelectionChangedEventArgs : RoutedEventArgs
    {
        public double NewRangeStart { get; set; }
        public double NewRangeStop { get; set; }

        internal RangeSelectionChangedEventArgs(double newRangeStart, double newRangeStop)
        {
            NewRangeStart = newRangeStart;
            NewRangeStop = newRangeStop;
        }

        internal RangeSelectionChangedEventArgs(RangeSlider slider)
            : this(slider.RangeStartSelected, slider.RangeStopSelected)
        { }
    }
}
