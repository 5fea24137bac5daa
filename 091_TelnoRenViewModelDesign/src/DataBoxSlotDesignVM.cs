/*
 * Holds one data-box slot. AvailableEntries starts as an empty read-only list, while the entry and
 * the data box start null until assigned.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;

public sealed class DataBoxSlotDesignVM : ReactiveObject, IDataBoxSlotVM
{
    public IDataBoxEntryVM SelectedEntry { get; set; }
    public IDataBoxVM DataBox { get; set; }
    /// <summary>
    /// An empty list rather than null gives readers something to enumerate before any entries are
    /// set.
    /// </summary>
    public IReadOnlyCollection<IDataBoxEntryVM> AvailableEntries { get; set; } = new ReadOnlyObservableCollection<IDataBoxEntryVM>(new ObservableCollection<IDataBoxEntryVM>());
}
