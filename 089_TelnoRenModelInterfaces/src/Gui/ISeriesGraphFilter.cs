/*
 * A checkable filter naming a data box type and the series indices it covers.
 */
using MotionCatalyst.Settings.Gui;

namespace TelnoRen.Model.Interfaces.Gui;

public interface ISeriesGraphFilter
{
    DataBoxType DataBoxType { get; }
    string Description { get; }
    List<int> SeriesIndex { get; }
    bool IsChecked { get; set; }
}
