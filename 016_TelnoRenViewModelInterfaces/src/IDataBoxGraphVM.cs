/*
 * A data box that also implements ISciChartGraphVM. It exposes read-only playback duration and
 * position, and flags for phase highlighting and bookmark state. Key metrics and series filters
 * come as read-only observable collections, with commands to toggle the filters and refresh scale
 * and range.
 */
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Windows.Input;
using UnitsNet;


namespace TelnoRen.ViewModel.Interfaces
{
    public interface IDataBoxGraphVM : IDataBoxVM, ISciChartGraphVM
    {
        TimeSpan PlaybackDuration { get;  }
        TimeSpan PlaybackPosition { get; }
        bool IsBookmarksNotSet { get; }
        bool ArePhasesHighlighted { get; }
        ReadOnlyObservableCollection<UnitValuePercentageAbsoluteVM> KeyMetrics { get; }
        ReadOnlyObservableCollection<ISeriesGraphFilterVM> SeriesFilter { get; }
        bool SupportsTwoPlots { get; }
        ICommand ToggleSeriesFilterCommand { get; }
        ICommand RefreshScaleAndRangeCommand { get; }
        event EventHandler ToggleSeriesFilterEvent;
    }
}
