/*
 * Design-time layout-favourites list that can be edited while previewing. It starts with three
 * sample layouts, with the middle one selected. The start, save and cancel commands flip
 * IsAddingNewLayout and clear NewLayoutName. A save with a non-blank name appends a layout with a
 * new GUID. The layout list is a private collection that is exposed read-only.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using DynamicData.Binding;
using ReactiveUI.SourceGenerators;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace TelnoRen.ViewModel.Design;

public sealed partial class LayoutFavoritesDesignVM : ReactiveUI.ReactiveObject, ILayoutFavoritesVM
{
    /// <summary>
    /// Holds disposables to release on Dispose.
    /// </summary>
    private readonly CompositeDisposable          _disposables = new ();
    /// <summary>
    /// Kept private and mutable; SavedLayouts exposes it read-only.
    /// </summary>
    private readonly ObservableCollectionExtended<ISavedLayoutVM> _savedLayouts = new ();
    /// <summary>
    /// Makes Dispose safe to call more than once.
    /// </summary>
    private bool                        _isDisposed;

    public LayoutFavoritesDesignVM()
    {
        // Create sample layouts for design-time preview
        var layout1 = new SavedLayoutDesignVM("1", "My Golf Setup", DateTime.Now.AddDays(-5));
        // Dates are relative to now, so the layouts show five, three and one days old.
        var layout2 = new SavedLayoutDesignVM("2", "Baseball Analysis", DateTime.Now.AddDays(-3));
        var layout3 = new SavedLayoutDesignVM("3", "Professional Comparison", DateTime.Now.AddDays(-1));

        _savedLayouts.Add(layout1);
        _savedLayouts.Add(layout2);
        _savedLayouts.Add(layout3);
        
        // Assigned through the generated reactive setter, which raises a change notification.
        SelectedLayout = layout2; // Selected middle item for demo
        
        // Initialize commands
        StartAddLayoutCommand = ReactiveUI.ReactiveCommand.Create(StartAddingNewLayout);
        // Each command runs its private method synchronously when executed.
        SaveLayoutCommand = ReactiveUI.ReactiveCommand.Create(SaveLayout);
        CancelAddLayoutCommand = ReactiveUI.ReactiveCommand.Create(CancelAddingNewLayout);
    }

    /// <summary>
    /// The source generator supplies the body of the partial property, which raises PropertyChanged
    /// when its value is set.
    /// </summary>
    [Reactive]
    public partial bool   IsAddingNewLayout { get; set; }
    [Reactive]
    public partial string NewLayoutName { get; set; }
    public IReadOnlyCollection<ISavedLayoutVM> SavedLayouts => _savedLayouts;
    public System.Windows.Input.ICommand?      StartAddLayoutCommand { get; }
    public System.Windows.Input.ICommand?      SaveLayoutCommand { get; }
    public System.Windows.Input.ICommand?      CancelAddLayoutCommand { get; }
    /// <summary>
    /// Computed on each read. With the three samples and not adding, 0 is false and 3 &lt; 10 is
    /// true, so adding is allowed. At ten layouts, or while adding, it is false.
    /// </summary>
    public bool                                CanAddNewLayout => IsAddingNewLayout == false && SavedLayouts.Count < 10;
    public INotificationSettingsVM             NotificationSettings { get; }
    [Reactive]
    public partial ISavedLayoutVM? SelectedLayout { get; set; }
    private void StartAddingNewLayout ()
    {
        this.IsAddingNewLayout = true;
        this.NewLayoutName = string.Empty;
    }

    private void SaveLayout ()
    {
        // A blank name leaves add mode open and the list unchanged.
        if (string.IsNullOrWhiteSpace (NewLayoutName))
            return;

        // A fresh GUID keeps the new ID distinct from "1", "2" and "3".
        var newLayout = new SavedLayoutDesignVM (Guid.NewGuid().ToString(), this.NewLayoutName, DateTime.Now);
        this._savedLayouts.Add (newLayout);

        this.IsAddingNewLayout = false;
        this.NewLayoutName = string.Empty;
    }

    private void CancelAddingNewLayout ()
    {
        this.IsAddingNewLayout = false;
        this.NewLayoutName = string.Empty;
    }

    public void Dispose ()
    {
        // A repeated call returns here, so the disposables are released only once.
        if (this._isDisposed)
            return;
        this._isDisposed = true;
        this._disposables.Dispose ();
    }
}
