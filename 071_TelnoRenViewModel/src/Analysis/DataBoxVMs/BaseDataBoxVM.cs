/*
 * A base view model for one analysis data panel, built around a shared reference to an analysis
 * entry. The constructor turns the entry's branding stream, the supplied layout stream and the
 * current multi-plate layout into read-only properties that update on the UI dispatcher. It also
 * binds two source lists, the main options and the popup "other" items, to read-only collections
 * on the same dispatcher. Derived classes fill those lists through the protected helpers and set
 * the other virtual members. Dispose releases all of this once. A static counter records how many
 * instances have been constructed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows.Input;
using ReactiveUI;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings.Gui;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

[DebuggerDisplay("{GetType()}")]
internal abstract class BaseDataBoxVM : ReactiveObject, IDataBoxVM
{
    #region Fields

    /// <summary>
    /// Holds the subscriptions that keep the two list bindings alive; Dispose ends them.
    /// </summary>
    private readonly DisposableGroup _cds = new();
    private readonly Ref<IAnalysisEntry> _analysisEntry;
    /// <summary>
    /// Shared by every derived type; the constructor only ever increments it.
    /// </summary>
    private static int _instanceCount;
    private bool _isReady;
    private bool _isDisposed;
    private readonly ObservableAsPropertyHelper<BrandingEnum> _brandingTitleProp;
    private readonly ObservableAsPropertyHelper<bool> _showBrandingTitleProp;
    private readonly ObservableAsPropertyHelper<DataBoxLayout> _layoutModeProp;
    private readonly DynamicData.SourceList<IDataBoxOptionVM> _dataBoxOptions = new();
    private readonly ReadOnlyObservableCollection<IDataBoxOptionVM> _options;
    private readonly DynamicData.SourceList<IDataBoxOptionVM> _popupOtherItemsList = new();
    private readonly ReadOnlyObservableCollection<IDataBoxOptionVM> _popupOtherItems;
    private readonly ObservableAsPropertyHelper<bool> _hasMultiPlateLayout;
    private IMultiPlateLayoutVM? _multiPlateLayout;
    private ICardsLayoutEntryVM? _selectedCardsLayout;

    #endregion

    #region Constructors

    protected BaseDataBoxVM(
        Ref<IAnalysisEntry> analysisEntry,
        IObservable<DataBoxLayout> layoutObs,
        ISchedulers schedulers)
    {
        // A null scheduler set throws before any field is assigned or the instance counter moves.
        ArgumentNullException.ThrowIfNull(schedulers);

        _analysisEntry = analysisEntry;
        Type = analysisEntry.Value.Type;
        // Interlocked keeps the count exact if panels are constructed on several threads at once.
        Interlocked.Increment(ref _instanceCount);
        _warnings = new DataBoxWarningsStackVM(analysisEntry.Value.Warnings, schedulers);

        // DistinctUntilChanged means the UI is notified only when the branding value actually
        // changes.
        _brandingTitleProp = analysisEntry.Value.BrandingTitle
            .DistinctUntilChanged()
            .ToProperty(this, vm => vm.BrandingTitle, scheduler: schedulers.UiDispatcher);

        // Subscribes to the branding stream separately; for example None maps to false and any
        // other value maps to true.
        _showBrandingTitleProp = analysisEntry.Value.BrandingTitle
            .DistinctUntilChanged()
            .Select(branding => branding != BrandingEnum.None)
            .ToProperty(this, vm => vm.ShowBrandingTitle, scheduler: schedulers.UiDispatcher);

        // Starts false; only a derived class can raise it, through the protected setter.
        IsReady = false;

        _layoutModeProp = layoutObs
            .ToProperty(this, vm => vm.LayoutMode, scheduler: schedulers.UiDispatcher);

        // Switch drops the previous layout's snapshot stream whenever MultiPlateLayout is
        // replaced. A null layout yields false, a snapshot with 2 entries yields true, and a
        // snapshot with 1 entry yields false.
        _hasMultiPlateLayout = this
            .WhenAnyValue(vm => vm.MultiPlateLayout)
            .Select(v => v?.LayoutEntriesSnapshots
                .Select(entries => entries.Count > 1) ?? Observable.Return(false))
            .Switch()
            .ToProperty(this, vm => vm.HasMultiPlateLayout, scheduler: schedulers.UiDispatcher);

        // The trailing Subscribe is required because Bind does nothing until subscribed. With a
        // threshold of 25, a single change set larger than 25 items resets the bound collection
        // instead of replaying each change.
        _dataBoxOptions.Connect()
            .ObserveOn(schedulers.UiDispatcher)
            .Bind(out _options, 25).Subscribe()
            .AddTo(_cds);

        _popupOtherItemsList.Connect()
            .ObserveOn(schedulers.UiDispatcher)
            .Bind(out _popupOtherItems, 25).Subscribe()
            .AddTo(_cds);
    }

    #endregion

    /// <summary>
    /// A plain read of the counter, with no memory barrier.
    /// </summary>
    public static int InstanceCount => _instanceCount;

    #region Properties

    public abstract string Name { get; }
    public abstract bool HasHelp { get; }

    public bool IsReady
    {
        get => _isReady;
        protected set => this.RaiseAndSetIfChanged(ref _isReady, value);
    }

    public virtual ReadOnlyObservableCollection<IDataBoxOptionVM> Options => _options;

    public virtual bool ShowOptions { get; set; }

    public virtual IDataBoxSubViewVM? SelectedSubView { get; set; }

    /// <summary>
    /// An empty read-only collection; derived classes that have sub-views override it.
    /// </summary>
    public virtual ReadOnlyObservableCollection<IDataBoxSubViewVM> SubViews { get; } = new(new ObservableCollection<IDataBoxSubViewVM>());
    public virtual bool HasSubViews { get; set; }
    public virtual bool ShowInfoButton { get; } = true;
    public virtual bool ShowPopupButton { get; set; }
    public virtual bool ShowSeriesFilter { get; set; }
    public virtual bool EnablePopupButton { get; set; }
    public virtual bool HasOptionsOther { get; set; }
    public virtual ReadOnlyObservableCollection<IDataBoxOptionVM> OptionsOther => _popupOtherItems;
    public virtual ISensorPlateLayoutSettingsVM? SensorPlateLayoutSettings => null;

    private IDataBoxWarningsStackVM _warnings;
    public IDataBoxWarningsStackVM Warnings
    {
        get => _warnings;
        private set => _warnings = value;
    }
    public ICommand? ExportKeyMetricsCommand { get; set; }
    public virtual ReadOnlyObservableCollection<ICardsLayoutEntryVM> CardsLayout { get; } = new(new ObservableCollection<ICardsLayoutEntryVM>());
    public virtual bool HasCardsLayout { get; set; }
    public virtual bool ShowBrandingTitle => _showBrandingTitleProp.Value;
    public BrandingEnum BrandingTitle => _brandingTitleProp.Value;
    public virtual bool ShowExportKeyMetrics { get; set; }
    public virtual bool IsBodyWeightNormalized { get; set; }
    public virtual bool CanNormalizeToBodyWeight { get; set; }
    public virtual bool ShowRerunButton { get; set; }
    public virtual ICommand? RerunCommand { get; set; }

    public virtual ICardsLayoutEntryVM? SelectedCardsLayout
    {
        get => _selectedCardsLayout;
        set => this.RaiseAndSetIfChanged(ref _selectedCardsLayout, value);
    }
    public virtual ICommand? SwitchCardsLayoutCommand { get; protected set; }

    public bool HasMultiPlateLayout => _hasMultiPlateLayout.Value;

    public virtual IMultiPlateLayoutVM? MultiPlateLayout
    {
        get => _multiPlateLayout;
        protected set => this.RaiseAndSetIfChanged(ref _multiPlateLayout, value);
    }
    public virtual ICommand? SwitchSubViewCommand { get; protected set; }

    #endregion

    public DataBoxType Type { get; }

    public DataBoxLayout LayoutMode => _layoutModeProp.Value;

    #region Helpers

    protected void AddOptions(IDataBoxOptionVM option) => _dataBoxOptions.Add(option);

    /// <summary>
    /// Adds the group entry first and then each member as its own flat entry, so the list reads
    /// header, then its options.
    /// </summary>
    protected void AddOptionGroup(
        String groupName,
        IEnumerable<IDataBoxOptionVM> options,
        Boolean addSeparatorAbove = false)
    {
        var newOptions = new DataBoxOptionGroupVM(groupName, options)
        {
            HasSeparatorAbove = addSeparatorAbove
        };
        _dataBoxOptions.Add(newOptions);
        foreach (var loopOption in options)
        {
            _dataBoxOptions.Add(loopOption);
        }
    }

    protected void AddPopupOther(IDataBoxOptionVM option) => _popupOtherItemsList.Add(option);

    /// <summary>
    /// The same pattern as AddOptionGroup, but it fills the popup "other" list instead of the main
    /// options.
    /// </summary>
    protected void AddPopupOptionGroup(string groupName, IEnumerable<IDataBoxOptionVM> options, bool addSeparatorAbove = false)
    {
        var newOptions = new DataBoxOptionGroupVM(groupName, options)
        {
            HasSeparatorAbove = addSeparatorAbove
        };
        _popupOtherItemsList.Add(newOptions);
        foreach (IDataBoxOptionVM option in options)
        {
            _popupOtherItemsList.Add(option);
        }
    }

    /// <summary>
    /// Takes an already built group, so its members come from group.Options and not from a separate
    /// sequence.
    /// </summary>
    protected void AddPopupOtherGroup(IDataBoxOptionGroupVM group)
    {
        _popupOtherItemsList.Add(group);
        foreach (var option in group.Options)
        {
            _popupOtherItemsList.Add(option);
        }
    }

    /// <summary>
    /// Only builds the group and adds nothing to either list. Its separator default is true, unlike
    /// the add helpers, which default to false.
    /// </summary>
    protected DataBoxOptionGroupVM CreateOptionGroup(
        String groupName,
        IEnumerable<IDataBoxOptionVM> options,
        Boolean addSeparatorAbove = true)
        => new(groupName, options)
        {
            HasSeparatorAbove = addSeparatorAbove
        };

    /// <summary>
    /// Keeps at least one boolean option in the main list checked by disabling the last checked
    /// one. Checking any option re-enables all of them. For example, with 3 options of which 1 is
    /// checked, the unchecked count 2 equals 3 − 1, so that one option is disabled. With no boolean
    /// options, 0 never equals −1, so nothing happens. Popup items are not considered.
    /// </summary>
    protected void CheckOptionsLastEnabled(Boolean lastCheckValue)
    {
        var checkOptions = _dataBoxOptions.Items.OfType<IDataBoxOptionBoolVM>().ToList();
        if (lastCheckValue)
            checkOptions.ForEach(o => o.IsEnabled = true);
        else if (checkOptions.Count(o => !o.IsChecked) == checkOptions.Count - 1)
        {
            var lastChecked = checkOptions.FirstOrDefault(o => o.IsChecked);
            if (lastChecked is not null)
                lastChecked.IsEnabled = false;
        }
    }

    #endregion

    #region IDisposable

    /// <summary>
    /// Releases the subscriptions, the option lists, the warnings stack and the share of the
    /// analysis entry this panel holds (derived classes pass it over with Cast, which takes no
    /// reference of its own). A second call does nothing.
    /// </summary>
    public virtual void Dispose()
    {
        // Makes a repeated call a no-op, since the flag is set before anything is released.
        if (_isDisposed)
            return;
        _isDisposed = true;

        _cds.Dispose();
        _brandingTitleProp.Dispose();
        _showBrandingTitleProp.Dispose();
        _layoutModeProp.Dispose();
        _hasMultiPlateLayout.Dispose();
        _dataBoxOptions.Dispose();
        _popupOtherItemsList.Dispose();
        _warnings.Dispose();
        // Released last, after the warnings stack that was built from this entry's warnings.
        _analysisEntry.Dispose();
    }

    #endregion
}
