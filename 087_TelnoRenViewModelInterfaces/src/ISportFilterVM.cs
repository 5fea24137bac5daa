using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// Filter over sport descriptions. When Active is set, FilteredSports shows the entries that pass
/// the filter; SearchText narrows them by name.
/// </summary>
public interface ISportFilterVM
{
    bool Active { get; set; }
    IObservable<bool> ActiveStream { get; }
    ReadOnlyObservableCollection<ISportDescriptionVM> FilteredSports { get; }
    /// <summary>
    /// The selection can be set through the item or through SelectedSportIndex. The index refers
    /// to positions in FilteredSports.
    /// </summary>
    ISportDescriptionVM SelectedSport { get; set; }
    IObservable<ISportDescriptionVM> SelectedSportStream { get; }
    int SelectedSportIndex { get; set; }
    string SearchText { get; set; }
}
