/*
 * A checkable, colored filter entry for a series graph, tied to a data box type and a list of
 * series indexes.
 */
using System.Windows.Media;
using MotionCatalyst.Settings.Gui;
using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes;

public interface ISeriesGraphFilterVM : IReactiveObject
{
    DataBoxType DataBoxType { get; }
    Color Color { get; set; }
    string Description { get; }
    List<int> SeriesIndex { get; }
    bool IsChecked { get; set; }
    bool IsEnabled { get; set; }
}
