/*
 * Holds a data box slot's header state: a list of entries to offer and the chosen one, reporting
 * changes through a callback the owner supplies. Show clears the selection and reports it,
 * replaces the list only when it differs, then sets and reports the new selection.
 */
using TelnoRen.ViewModel.Interfaces;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Collections.ObjectModel;
using System.Linq;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;

namespace TelnoRen.ViewModel.Analysis;

internal sealed class DataBoxSlotHeader
{
    private readonly Action<string> _raisePropertyChanged;
    private readonly ObservableCollectionExtended<IDataBoxEntryVM> _availableEntries = new();
    private IDataBoxEntryVM _selectedEntry = null;

    public DataBoxSlotHeader(Action<string> raisePropertyChanged)
    {
        _raisePropertyChanged = raisePropertyChanged ?? throw new ArgumentNullException(nameof(raisePropertyChanged));
        AvailableEntries = new ReadOnlyObservableCollection<IDataBoxEntryVM>(_availableEntries);
    }

    public IReadOnlyCollection<IDataBoxEntryVM> AvailableEntries { get; }
    /// <summary>
    /// Yields null whenever the stored entry is absent from the current list (checked by Contains),
    /// so a stale selection is never exposed.
    /// </summary>
    public IDataBoxEntryVM? SelectedEntry => _selectedEntry is not null && _availableEntries.Contains(_selectedEntry) ? _selectedEntry : null;

    public void Show(IDataBoxEntryVM selectedEntry, IReadOnlyCollection<IDataBoxEntryVM> availableEntries)
    {
        // Clearing and reporting first means listeners read null while the list is replaced, not
        // an entry that may be missing from it.
        _selectedEntry = null!;
        _raisePropertyChanged(nameof(SelectedEntry));
        if (!_availableEntries.SequenceEqual(availableEntries))
        {
            // Suspending notifications batches the clear and add, instead of raising one change
            // per item.
            using (_availableEntries.SuspendNotifications())
            {
                _availableEntries.Clear();
                _availableEntries.AddRange(availableEntries);
            }
        }
        _selectedEntry = selectedEntry!;
        _raisePropertyChanged(nameof(SelectedEntry));
    }
}
