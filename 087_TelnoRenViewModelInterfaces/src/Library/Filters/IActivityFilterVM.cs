/*
 * Activity filter with a read-only filtered list and selection by item, by index or through an
 * IObservable stream. It also has Active and SearchText properties and is disposable.
 */
using System;
using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel.Interfaces.Library.Filters;

public interface IActivityFilterVM : IDisposable
{
    ReadOnlyObservableCollection<IActivityDescriptionVM> FilteredActivities { get; }

    IActivityDescriptionVM SelectedActivity { get; set; }
    IObservable<IActivityDescriptionVM> SelectedActivityStream { get; }
    int SelectedActivityIndex { get; set; }

    bool Active { get; set; }
    string SearchText { get; set; }
}
