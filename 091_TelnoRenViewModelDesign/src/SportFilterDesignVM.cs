/*
 * Builds a sport filter for the designer from every entry in SportDescription.Sports, sorted by
 * description and wrapped in SportDescriptionDesignVM. Both streams are empty, so observers get
 * completion without any value.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using MelraLin.MotionCatalyst.DomainModel;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;

public class SportFilterDesignVM : ISportFilterVM
{
    public bool Active { get; set; } = true;
    public IObservable<ISportDescriptionVM> SelectedSportStream { get; } = Observable.Empty<ISportDescriptionVM>();
    public string SearchText { get; set; } = string.Empty;
    public SportFilterDesignVM()
    {
        // Needs at least one sport; with none, the [0] index throws ArgumentOutOfRangeException.
        var filteredSports =
            SportDescription.Sports.OrderBy(s => s.Description).Select(v => new SportDescriptionDesignVM(v))
                .ToList();
        SelectedSport = filteredSports[0];
        // Wraps a new ObservableCollection that nothing else references, so the list of sports is
        // fixed once built.
        FilteredSports = new ReadOnlyObservableCollection<ISportDescriptionVM>(
            new ObservableCollection<ISportDescriptionVM>(filteredSports));
    }

    public ISportDescriptionVM SelectedSport { get; set; }
    public ReadOnlyObservableCollection<ISportDescriptionVM> FilteredSports { get; }
    /// <summary>
    /// Left at 0, which matches SelectedSport being the first sorted item.
    /// </summary>
    public int SelectedSportIndex { get; set; }
    public IObservable<bool> ActiveStream => Observable.Empty<bool>();
}
