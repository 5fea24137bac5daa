/*
 * Provides a session holding ten sample takes for the designer. The takes live in a DynamicData
 * SourceList, and a subscription binds that list into FilteredTakes, so calls to Add and Remove
 * appear there as well. The selection, drag and command members return empty, zero, false or null.
 * Dispose ends both the list and the subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using TelnoRen.Model.Interfaces.Interaction.DragDrop;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;

public sealed partial class SessionDesignVM : ISessionVM
{
    private readonly ReadOnlyObservableCollection<IExplorerTakeVM> _filteredTakes;
    private readonly IDisposable _sub;
    private readonly SourceList<IExplorerTakeVM> _takes = new();

    public SessionDesignVM()
    {
        StudentSessionId = 1;
        GroupSessionId = 2;
        Date = DateTime.Now;
        SessionModeString = "Analysis";
        // The date and time strings come from Loc.Service. Each one reads DateTime.Now separately
        // from Date.
        SessionDateString = Loc.Service.FormatDate(DateTime.Now);
        SessionTimeString = Loc.Service.FormatTime(DateTime.Now);
        IsVisible = true;
        // Connect streams the list's changes, Bind mirrors them into the read-only collection, and
        // Subscribe starts the pipeline. The returned handle is kept so Dispose can stop it.
        _sub = _takes.Connect()
            .Bind(out _filteredTakes)
            .Subscribe();
        for (var i = 0; i < 10; i++)
            _takes.Add(new ExplorerTakeDesignVM());
        IsExpanded = true;
    }

    public bool IsSelected { get; set; }

    public IObservableList<IExplorerTakeVM> Takes => _takes;
    public ReadOnlyObservableCollection<IExplorerTakeVM> FilteredTakes => _filteredTakes;
    public IExplorerTakeVM FocusedTake
    {
        // Returns the first take, or null when the list is empty. The setter ignores assignments,
        // so the focus cannot be changed.
        get =>
            Takes.Items.FirstOrDefault();
        set { }
    }

    public string SessionModeString { get; }
    public string SessionDateString { get; }
    public string SessionTimeString { get; }
    /// <summary>
    /// Fixed at 24, regardless of the ten takes the list actually holds.
    /// </summary>
    public int TakesCount => 24;
    public bool IsVisible { get; }
    public bool IsExpanded { get; set; }

    public ICommand HandleLibraryTakeDoubleClick => null;

    public int? StudentSessionId { get; }
    public int? GroupSessionId { get; }
    public DateTime Date { get; }

    public ITakeNotifications TakeNotifications => null;

    public void StartDrag(IDragInfo dragInfo)
    {
    }

    public IEnumerable<IExplorerTakeVM> GetSelectedTakes()
    {
        return Enumerable.Empty<IExplorerTakeVM>();
    }

    public int SelectedCount => 0;
    public bool HasSelectedTakes => false;

    public ICommand SelectAllTakesInSessionCommand => null;

    public ICommand ClearSessionSelectionCommand => null;

    /// <summary>
    /// Adds to or removes from the sample takes; FilteredTakes follows through the binding.
    /// </summary>
    public void Add(IExplorerTakeVM explorerTakeVM) => _takes.Add(explorerTakeVM);

    public void Remove(IExplorerTakeVM explorerTakeVM) => _takes.Remove(explorerTakeVM);

    /// <summary>
    /// Disposes the source list before the subscription that reads from it.
    /// </summary>
    public void Dispose()
    {
        _takes.Dispose();
        _sub.Dispose();
    }
}
