/*
 * Backs one databox slot, picked by a viewport and an index, by building reactive pipelines in the
 * constructor. The available entries of that viewport are wrapped as entry VMs, sorted and shared.
 * The DataBox property holds a VM built inside a lifetime scope that is fed by the view mode's
 * layout and the first window's camera angle. DataBoxSlotHeader keeps the header state and raises
 * this object's property changes; the header is refreshed on the UI dispatcher from DataBox and
 * the entries. Each new DataBox gets subscriptions that save its sub-view, cards layout, key
 * metrics and series filter changes through the business logic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Autofac;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Gui;
using ReactiveUI;
using TelnoRen.Model.Gui;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Analysis.DataBoxVMs;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes;
using TelnoRen.ViewModel.Interfaces.Windows;
using DynamicData.Binding;
using DynamicData;
using DynamicData.Kernel;

namespace TelnoRen.ViewModel.Analysis;

public sealed class DataBoxSlotVM : ReactiveObject, IDataBoxSlotVM
{
    /// <summary>
    /// Sorts the entry VMs by ShortName.
    /// </summary>
    static readonly ValueComparer<IDataBoxEntryVM> EntryNameComparer = new(v => v.ShortName);

    /// <summary>
    /// Owns the lifetime scope and the constructor's subscriptions, so Dispose can end them
    /// together.
    /// </summary>
    readonly DisposableGroup _cds = new();
    readonly DataboxBusinessLogic _businessLogic;
    readonly ISchedulers _schedulers;
    readonly ObservableAsPropertyHelper<IDataBoxVM> _dataBoxProp;
    readonly DataBoxSlotHeader _header;
    readonly int _index;
    readonly ViewPort _viewPort;
    /// <summary>
    /// Lets Dispose run its work only once.
    /// </summary>
    bool _isDisposed;

    public DataBoxSlotVM(
        ISchedulers schedulers,
        ViewPort viewPort,
        int index,
        DataboxBusinessLogic businessLogic,
        IVideoViewWindowOrderVM videoViewWindowOrderVM,
        ViewModelLifeTimeScope viewModelLifeTimeScope,
        IAnalysisViewModeModel analysisViewModeModel
    )
    {
        _viewPort = viewPort;
        _index = index;
        _businessLogic = businessLogic ?? throw new ArgumentNullException(nameof(businessLogic));
        _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));

        // The header raises change notifications through this object, so bindings to
        // AvailableEntries and SelectedEntry are notified.
        _header = new DataBoxSlotHeader(name => this.RaisePropertyChanged(name));

        var layoutEntry = businessLogic.GetDataBoxEntry(viewPort, index);
        // Only A and B are accepted; any other viewport throws. Each entry is wrapped in an
        // Optional and empty ones are filtered out. DisposeMany disposes entry VMs as they leave
        // the list, and Publish().RefCount() lets every subscriber share one pipeline.
        var availableEntries = (viewPort switch
            {
                ViewPort.A => businessLogic.DataboxesAllEntriesA,
                ViewPort.B => businessLogic.DataboxesAllEntriesB,
                _ => throw new ArgumentOutOfRangeException(nameof(viewPort))
            })
            .Connect()
            .TransformTryShare(v => Optional<IDataBoxEntryVM>.Create(new DataBoxEntryVM(v)))
            .Filter(v => v.HasValue)
            .Transform(v => v.Value)
            .Sort(Observable.Return(EntryNameComparer))
            .DisposeMany()
            .ToCollection()
            .Publish()
            .RefCount();


        // Takes the camera angle of the first reordered window; a null or empty list yields
        // NotSet.
        var cameraCandidateTypeObs = videoViewWindowOrderVM
                .WhenAnyValue(vm => vm.CurrentReorderedWindowVMs)
                .Select(l => l?.Count > 0 ? l[0] : null)
                .Select(v => v is null ? CameraAngleEnum.NotSet : (CameraAngleEnum)v.VideoSource.CameraAngle);

        // Maps each view mode through GetDataBoxLayout, so the layout also depends on this slot's
        // index.
        var dataBoxLayoutObs = analysisViewModeModel
            .AnalysisViewMode
            .Select(GetDataBoxLayout);


        //
        // ----------- Create container lifetime belonging to viewmodel, using the provided context -----------
        //
        var dbg = viewModelLifeTimeScope.Ctx();
        // The scope is added to _cds so it ends when the slot is disposed.
        var lifeTime = DataBoxVMFactory.CreateDataboxesLifetimeScope(viewModelLifeTimeScope, dataBoxLayoutObs, cameraCandidateTypeObs);
        _cds.Add(lifeTime);

        // On failure the error handler returns a DataBoxErrorVM, so DataBox still gets a value. An
        // ObjectDisposedException after the scope has ended is logged only at debug level.
        _dataBoxProp = DataBoxSlotStream.ComposeScopedDataBoxStream(layoutEntry, this, dbg, v => CreateDataBoxVM(v, lifeTime), (e, scopeHasEnded) => {
                if (scopeHasEnded && e is ObjectDisposedException)
                    Log.VM.Debug(e, "Databox VM not created: the view model scope has ended");
                else
                    Log.VM.Error(e, "Failed to create databox VM");
                return new DataBoxErrorVM(e);
            })
                .ToProperty(this, vm => vm.DataBox);

        // Subscribe to active dataBox changes to update header vm
        _cds.Add(DataBoxSlotStream
            .ComposeHeaderSelectionStream(
                this.WhenAnyValue(vm => vm.DataBox),
                availableEntries)
            .ObserveOn(schedulers.UiDispatcher)
            .SubscribeOn(schedulers.UiDispatcher)
            .Synchronize(this)
            .SubCatchLog(v => _header.Show(v.SelectedEntry, v.AvailableEntries)));

        // Subscribe to dataBox changes to store the layout request and current view preferences
        _cds.Add(this.WhenAnyValue(vm => vm.DataBox)
            .Select(v => MakeDataBoxObservable(v, index, viewPort, _businessLogic))
            .Switch()
            .Subscribe()
        );

        // Stops the constructor here; the local functions below are only called by the pipelines
        // above.
        return;

        //
        // Scoped datebox VM creation (closed over the scoped container)
        //
        IDataBoxVM CreateDataBoxVM(Ref<AnalysisEntryAndPreferences> analysisEntryAndPreferences, ILifetimeScope lifeTimeScope)
        {
            // Falls back in order: the sub-view with the saved name, then the one flagged as
            // default, then the first; with no sub-views it gives null.
            IDataBoxSubViewVM? GetSubView(IDataBoxVM dataBoxVM, string subViewName) =>
                dataBoxVM.SubViews.FirstOrDefault(x => x.Name == subViewName) ??
                dataBoxVM.SubViews.FirstOrDefault(x => x.IsDefaultSelection) ??
                dataBoxVM.SubViews.FirstOrDefault();


            // A default reference means no entry, so the slot shows an empty VM with the default
            // layout.
            if (analysisEntryAndPreferences == default)
                return new DataBoxEmptyVM(Observable.Return(DataBoxLayout.Default), _schedulers);

            // A null result is logged here and replaced with an empty VM in the return below.
            var analysisEntryDataBox = DataBoxVMFactory.CreateDataBox(lifeTimeScope, analysisEntryAndPreferences!);
            if (analysisEntryDataBox is null)
                Log.VM.Warn($"Failed to create a databox vm for the analysis entry: {analysisEntryAndPreferences.Value.AnalysisEntry.GetType().Name}");

            if (analysisEntryDataBox is not null)
                analysisEntryDataBox.SelectedSubView = GetSubView(analysisEntryDataBox, analysisEntryAndPreferences.Value.SubView);

            return analysisEntryDataBox ?? new DataBoxEmptyVM(Observable.Return(DataBoxLayout.Default), _schedulers);
        }

        // For a null databox the stream is empty, so Switch just drops the previous databox's
        // subscriptions.
        static IObservable<Unit> MakeDataBoxObservable(IDataBoxVM? dataBoxToSubscribe, int index, ViewPort viewPort, DataboxBusinessLogic businessLogic) =>
            dataBoxToSubscribe is null
                ? Observable.Empty<Unit>()
                : Observable.Create<Unit>(o => {
                    // Collects this databox's subscriptions so they are disposed when Switch moves
                    // to the next databox.
                    var cds = new DisposableGroup();

                    // Either cast may be null; each save subscription only uses what the databox
                    // supports.
                    var dataBoxKeyMetrics = dataBoxToSubscribe as IDataBoxKeyMetricsVM;
                    var dataBoxMultipleGraphs = dataBoxToSubscribe as IDataBoxMultipleForcesVM;

                    // A series filter toggle saves the layout with the filter only, passing null
                    // for cards layout and metrics.
                    if (dataBoxMultipleGraphs is not null)
                        dataBoxMultipleGraphs.ToggleSeriesFilterEvent +=
                            (_, _) => businessLogic.SaveDataBoxLayout(index, viewPort, dataBoxToSubscribe.Type, dataBoxToSubscribe.SelectedSubView?.Name, null, null, dataBoxMultipleGraphs.SeriesFilter.ToList());

                    // Subscribe to sub-view changes to store layout-requests
                    if (dataBoxToSubscribe.SelectedSubView is not null)
                        dataBoxToSubscribe
                            .WhenAnyValue(vm => vm.SelectedSubView)
                            .Skip(1) // First notification should not store anything
                            .Where(v => v != null)
                            .SubCatchLog(_ =>
                                    businessLogic.SaveDataBoxLayout(index, viewPort, dataBoxToSubscribe.Type, dataBoxToSubscribe.SelectedSubView?.Name, dataBoxToSubscribe.SelectedCardsLayout?.CardsLayout, dataBoxKeyMetrics?.PreferredMetrics.ToList(), (dataBoxMultipleGraphs as IDataBoxGraphVM)?.SeriesFilter.ToList()))
                            .AddTo(cds);

                    // Subscribe to cards layout changes to store layout-requests
                    dataBoxToSubscribe
                        .WhenAnyValue(vm => vm.SelectedCardsLayout)
                        .Where(v => v != null)
                        .DistinctUntilChanged()
                        .Skip(1) // First notification should not store anything
                        .SubCatchLog(_ =>
                                businessLogic.SaveDataBoxLayout(index, viewPort, dataBoxToSubscribe.Type, dataBoxToSubscribe.SelectedSubView?.Name, dataBoxToSubscribe.SelectedCardsLayout?.CardsLayout, dataBoxKeyMetrics?.PreferredMetrics.ToList(), null))
                        .AddTo(cds);

                    // Subscribe to key metrics changes to store layout-requests
                    if (dataBoxKeyMetrics?.PreferredMetrics is { } preferredMetrics)
                        preferredMetrics
                            .ToObservableChangeSet(vm => vm)
                            .DistinctUntilChanged()
                            .ToCollection()
                            .Skip(1) // First notification should not store anything
                            .SubCatchLog(preferredMetrics =>
                                    businessLogic.SaveDataBoxLayout(index, viewPort, dataBoxToSubscribe.Type, dataBoxToSubscribe.SelectedSubView?.Name, dataBoxToSubscribe.SelectedCardsLayout?.CardsLayout, preferredMetrics.ToList(), null))
                            .AddTo(cds);

                    // Emits once so the stream stays open until Switch disposes it when DataBox
                    // changes, which disposes cds.
                    o.OnNext(Unit.Default);

                    return cds;
                });
    }

    /// <summary>
    /// Comes from the header, which is filled by the header selection stream.
    /// </summary>
    public IReadOnlyCollection<IDataBoxEntryVM> AvailableEntries => _header.AvailableEntries;
    /// <summary>
    /// Reads the value held by the property helper.
    /// </summary>
    public IDataBoxVM DataBox => _dataBoxProp.Value;
    public IDataBoxEntryVM? SelectedEntry
    {
#pragma warning disable S2376
        set
#pragma warning restore S2376
        {
            // A null or unchanged entry is ignored. Otherwise the new type is saved with the
            // current sub-view name. The setter does not touch the header; the getter only changes
            // when the header stream updates it.
            if (value is not null && value != _header.SelectedEntry)
                _businessLogic.SaveDataBoxLayout(_index, _viewPort, value.Type, DataBox?.SelectedSubView?.Name);
        }
        get => _header.SelectedEntry;
    }

    /// <summary>
    /// Repeated calls do nothing after the first.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;
        try
        {
            // Locks on the same object that Synchronize(this) uses for header updates, so disposal
            // does not overlap with a header refresh.
            lock (this)
            {
                _cds.Dispose();
                _dataBoxProp.Dispose();
            }
        }
        finally
        {
            // The slot is marked disposed even if disposal throws, so a retry does not run again.
            _isDisposed = true;
        }
    }

    /// <summary>
    /// DataCentric gives KeyMetrics only for index 0, so slot 1 gets Default. Detailed gives
    /// GraphsLarge, and an unknown mode throws.
    /// </summary>
    private DataBoxLayout GetDataBoxLayout(ViewMode viewMode) =>
        viewMode switch
        {
            ViewMode.SingleSwing or ViewMode.Compare or ViewMode.Overlay => DataBoxLayout.Default,
            ViewMode.DataCentric when _index == 0 => DataBoxLayout.KeyMetrics,
            ViewMode.DataCentric => DataBoxLayout.Default,
            ViewMode.Detailed => DataBoxLayout.GraphsLarge,
            ViewMode.Analysis => DataBoxLayout.Default,
            _ => throw new ArgumentOutOfRangeException()
        };
}
