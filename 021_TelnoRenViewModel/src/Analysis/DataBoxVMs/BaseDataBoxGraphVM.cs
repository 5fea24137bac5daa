/*
 * Backs a graph data box: it turns the selected graph entry's parameter arrays, bookmarks and
 * values into axes, renderable series, annotations and key-metric rows that a chart view binds to.
 * The constructor wires everything with Rx and DynamicData. SelectedSubView drives the
 * graph-params, bookmarks and graph-values streams, and each new params/bookmarks pair rebuilds
 * the chart through SetGraphParams. That rebuild clears and refills the Y-axis, series and filter
 * source lists in a fixed order, and later steps read what earlier steps produced. The filters
 * created next to the series feed back into annotation building, axis grouping and key-metric
 * filtering through GetFilteredDataBoxTypes. Each source list is bound to a read-only collection
 * through the UI dispatcher, and every long-lived subscription goes into one disposable group.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DynamicData;
using DynamicData.Kernel;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.TimeLine;
using MelraLin.Utils;
using MelraLin.Utils.Rx;
using TimeInterval = MelraLin.Utils.Types.TimeInterval; // only this type: MelraLin.Utils.Types.TimeSample<> would clash with the DomainModel one GraphParams holds
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Gui;
using MotionCatalyst.Settings.Program;
using MotionCatalyst.SciChart;
using MotionCatalyst.SciChart.Annotations;
using MotionCatalyst.SciChart.DataSeries;
using MotionCatalyst.SciChart.RenderableSeries;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SciChart.Charting.Common.Extensions;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Framework;
using SciChart.Data.Model;
using TelnoRen.Model.Gui;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Analysis.UnitValue;
using TelnoRen.ViewModel.Analysis.DataBoxes;
using TelnoRen.ViewModel.Analysis.DataBoxVMs.Extensions;
using TelnoRen.ViewModel.Analysis.DataBoxVMs.SciChart;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Extensions.ObservableSelect;
using MelraLin.Utils.Types.Extensions;
using Log = MotionCatalyst.Logging.Log;
using Orientation = System.Windows.Controls.Orientation;
using TimeSpan = System.TimeSpan;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

/// <summary>
/// Shared view model for graph data boxes; the constructor builds the whole reactive pipeline, so
/// derived types get charting, options and sub-view switching without further wiring.
/// DataBoxMultipleForcesVM is the one type singled out: the constructor leaves out its
/// display-options group.
/// </summary>
internal abstract class BaseDataBoxGraphVM : BaseDataBoxVM, IDataBoxGraphVM
{
    /// <summary>
    /// Collects the subscriptions made in the constructor so they can be disposed as one group.
    /// </summary>
    private readonly DisposableGroup _cds = new DisposableGroup();
    private readonly ISettingsModel                                           _settingsModel;
    /// <summary>
    /// The analysis entry behind this box; its Graphs list supplies the sub views, and a Share() of
    /// it is handed to each graph entry VM and to the multi-plate layout.
    /// </summary>
    private readonly Ref<IAnalysisEntryGraphBase>                             _analysisEntry;
    /// <summary>
    /// Optional; when present, its Filters give each series' initial visibility and checked state
    /// by DataBoxType, and any type without an entry starts visible and checked.
    /// </summary>
    private readonly Ref<AnalysisEntryAndPreferences>?                        _analysisEntryAndPreferences;
    /// <summary>
    /// Sub views built from the entry's graphs and ordered by _graphEntryComparer; SwitchSubView
    /// cycles through them in this order.
    /// </summary>
    private readonly ReadOnlyObservableCollection<IDataBoxSubViewVM>          _availableSubViews;
    private readonly ObservableAsPropertyHelper<bool>                         _enablePopupButtonProp;
    private readonly ObservableAsPropertyHelper<bool>                         _hasSubViewsProp;
    /// <summary>
    /// Rows that pair each percentage value with the absolute value at the same index; SetValues
    /// replaces the whole list in one edit.
    /// </summary>
    private readonly SourceList<UnitValuePercentageAbsoluteVM>                _keyMetricsSource            = new SourceList<UnitValuePercentageAbsoluteVM>();
    private readonly ReadOnlyObservableCollection<UnitValuePercentageAbsoluteVM> _keyMetrics;
    /// <summary>
    /// The first axis added after a clear gets the Id DefaultAxisId and is treated as the
    /// percentage axis; every other axis counts as absolute in TryGetAbsoluteAxes.
    /// </summary>
    private readonly SourceList<IAxisViewModel>  _yAxesSource = new SourceList<IAxisViewModel>();
    private readonly ReadOnlyObservableCollection<IAxisViewModel>                          _yAxes;
    /// <summary>
    /// Renderable series in creation order; filters address them by position, a line graph taking
    /// one slot and a mountain graph two.
    /// </summary>
    private readonly SourceList<IRenderableSeriesViewModel>                     _chartSeriesSource = new SourceList<IRenderableSeriesViewModel>();
    private readonly ReadOnlyObservableCollection<IRenderableSeriesViewModel>  _chartSeries;
    /// <summary>
    /// One filter per graph params array; SeriesIndex points into _chartSeriesSource, and the
    /// checked filters decide which DataBoxTypes count in GetFilteredDataBoxTypes.
    /// </summary>
    private readonly SourceList<ISeriesGraphFilterVM>               _seriesFilterSource        = new SourceList<ISeriesGraphFilterVM>();
    private readonly ReadOnlyObservableCollection<ISeriesGraphFilterVM>                          _seriesFilter;
    private ICommand? _toggleSeriesFilterCommand;
    /// <summary>
    /// Raised by RefreshScaleAndRangeCommand and turned into an observable with FromEvent, so a
    /// refresh can be combined with the latest params and bookmarks.
    /// </summary>
    private Action? _onRefreshScaleAndRange;
    private ICommand? _refreshScaleAndRangeCommand;
    private readonly ObservableAsPropertyHelper<string> _nameProp;
    private readonly ObservableAsPropertyHelper<TimeSpan>? _durationProp;
    private readonly ObservableAsPropertyHelper<TimeSpan>? _positionProp;
    /// <summary>
    /// Handed to the chart through ViewportManager; after each rebuild SetGraphParams queues
    /// ZoomToLimit on it.
    /// </summary>
    private readonly CustomViewPortManager _viewportManager = new CustomViewPortManager();
    private readonly ObservableAsPropertyHelper<bool>      _showOptionsProp;
    private readonly ObservableAsPropertyHelper<bool>      _isBusyProp;
    private bool _isDisposed;
    private IDataBoxSubViewVM? _selectedSubView;
    /// <summary>
    /// The first key is false for names containing "Combined", and false sorts before true, so
    /// combined entries come first; ties are then ordered by name. Example: "Right", "Combined
    /// Plate", "Left" sort as "Combined Plate", "Left", "Right".
    /// </summary>
    private static readonly IComparer<IDataBoxGraphEntryVM> _graphEntryComparer =
        new ValueComparer<IDataBoxGraphEntryVM>(v => !v.Name.Contains("Combined"))
            .ThenBy(new ValueComparer<IDataBoxGraphEntryVM>(v => v.Name));
    /// <summary>
    /// Box drawn below the chart over the series' X extent and the ideal Y range; SetBoxAnnotation
    /// shows it only for a single graph that has an ideal range.
    /// </summary>
    private readonly BoxAnnotationViewModel                          _annotationsIdealRange;
    private readonly SourceList<IAnnotationViewModel>                _annotationsSourceList = new SourceList<IAnnotationViewModel>();
    /// <summary>
    /// Box from X = 0 up to the playback position over the full absolute scale;
    /// UpdatePlaybackPosition shows it only when several series are drawn.
    /// </summary>
    private readonly BoxAnnotationViewModel                          _trackPositionBoxAnnotationViewModel;
    /// <summary>
    /// Vertical marker at the playback sample, shown only when several series are drawn.
    /// </summary>
    private readonly VerticalLineAnnotationViewModel                 _trackPositionLineAnnotationViewModel;
    /// <summary>
    /// Horizontal line at the percentage YAxisZero, set by SetZeroLine on each rebuild.
    /// </summary>
    private readonly HorizontalLineAnnotationViewModel               _horizontalLineAnnotationViewModel;
    /// <summary>
    /// Readout of the value under the playback position, shown only when a single series is drawn.
    /// </summary>
    private readonly WrappingTextAnnotationViewModel                 _textAnnotationForPosition;
    private readonly ReadOnlyObservableCollection<IAnnotationViewModel> _annotations;
    private bool _arePhasesHighlighted;

    /// <summary>
    /// All pipelines are built here, and the property helpers use deferSubscription false, so their
    /// values already exist when construction ends.
    /// </summary>
    protected BaseDataBoxGraphVM( ISchedulers    schedulers
                                , ISettingsModel settingsModel
                                , IObservable<DataBoxLayout> layoutObs
                                , UnitValueVMFactory unitValueVMFactory
                                , Ref<IAnalysisEntryGraphBase> analysisEntry
                                , Ref<AnalysisEntryAndPreferences>? analysisEntryAndPreferences = null)
        : base( analysisEntry.Cast<IAnalysisEntry>()
              , layoutObs
              , schedulers
              )
    {
        ArgumentNullException.ThrowIfNull(unitValueVMFactory, nameof(unitValueVMFactory));
        ArgumentNullException.ThrowIfNull(layoutObs, nameof(layoutObs));
        ArgumentNullException.ThrowIfNull(unitValueVMFactory, nameof(unitValueVMFactory));

        // An unset analysisEntry is rejected before its Value is read for the layout below.
        if (analysisEntry == default) throw new ArgumentNullException(nameof(analysisEntry));
        // Only an entry with an active layout on a dual force sensor plate gets a multi-plate
        // layout; otherwise it stays null and UpdateLayoutIcon does nothing.
        MultiPlateLayout = analysisEntry.Value.ActiveLayout != null && analysisEntry.Value.SensorPlateVersion is DualForceSensorPlateVersion 
            ? new MultiPlateLayoutVM(analysisEntry.Share()) 
            : null;
        _settingsModel        = settingsModel;
        _analysisEntry        = analysisEntry;
        _analysisEntryAndPreferences = analysisEntryAndPreferences;

        // Ideal range box annotations 
        _annotationsIdealRange =
            new BoxAnnotationViewModel
            {
                StyleKey = "IdealRangeAnnotationStyle",
                AnnotationCanvas = AnnotationCanvas.BelowChart
            };
        // The fixed annotations are added once here and later only have their coordinates and
        // IsHidden changed; bookmark and phase annotations live in a separate list that is merged
        // in below.
        _annotationsSourceList.Add(_annotationsIdealRange);

        // Track position code

        _trackPositionBoxAnnotationViewModel = CreateBoxAnnotationForTrackPosition();
        _annotationsSourceList.Add(_trackPositionBoxAnnotationViewModel);

        _trackPositionLineAnnotationViewModel = CreateVerticalLineAnnotationForTrackPosition();
        _annotationsSourceList.Add(_trackPositionLineAnnotationViewModel);

        // Zero line

        _horizontalLineAnnotationViewModel =
            new HorizontalLineAnnotationViewModel
            {
                StyleKey         = "HorizontalLineAnnotationStyle",
                AnnotationCanvas = AnnotationCanvas.BelowChart
            };
        _annotationsSourceList.Add(_horizontalLineAnnotationViewModel);

        // Track position text box

        _textAnnotationForPosition =
            new WrappingTextAnnotationViewModel
            {
                StyleKey = "PlaybackLineTextAnnotationStyle",
                VerticalAnchorPoint = VerticalAnchorPoint.Bottom,
                FontFamily = new FontFamily("Segoe UI")
            };
        _annotationsSourceList.Add(_textAnnotationForPosition);

        // IsBusy mirrors the entry's busy stream, with errors logged by ToPropertyCatchLog.
        _isBusyProp = analysisEntry.Value
                                   .IsBusy
                                   .ToPropertyCatchLog(
                                                       this, p => p.IsBusy
                                                      );

        // Observables

        var dataBoxGraphEntryVm = this
                                  .WhenAnyValue(vm => vm.SelectedSubView)
                                  .Select(v => (IDataBoxGraphEntryVM?)v);

        // DistinctUntilChanged plus Switch drops the previous entry's params stream when the
        // selection changes, so an old entry's params stop reaching the chart; a null selection or
        // missing GraphParams emits a single None, which SetGraphParams treats as no data.
        var graphParamsObs = dataBoxGraphEntryVm
                        .DistinctUntilChanged()
                        .Select(v => (v?.AnalysisEntryGraphEntry.GraphParams != null)
                                         ? v.AnalysisEntryGraphEntry.GraphParams.WhereNotDefault()
                                         : Observable.Return(Optional<GraphParams[]>.None))
                        .Switch();

        // Same switching as for params, but a missing source falls back to default(BookmarkList).
        var bookmarksObs = dataBoxGraphEntryVm
                      .DistinctUntilChanged()
                      .Select(v => (v?.AnalysisEntryGraphEntry.Bookmarks != null)
                                       ? v.AnalysisEntryGraphEntry.Bookmarks.WhereNotDefault()
                                       : Observable.Return(default(BookmarkList)))
                      .Switch();

        var phasesHighlightedObs = this.WhenAnyValue(vm => vm.ArePhasesHighlighted);

        // Rebuilds the bookmark and phase annotations in a private list whenever the series
        // filters change or new bookmarks, params or the highlight flag arrive. CombineLatest
        // emits only after each of the four sources has produced a value, and the work runs on the
        // background scheduler.
        var graphAnnotationsObs =
            ObservableChangeSet.Create((ISourceList<IAnnotationViewModel> l) =>
                                        {
                                            return _seriesFilterSource
                                                  .Connect()
                                                  .WhereNotNull()
                                                  .CombineLatest( bookmarksObs
                                                                , graphParamsObs
                                                                , phasesHighlightedObs
                                                                , (_, bookmarks, graphParams, highlightPhases) => (bookmarks, graphParams, highlightPhases))
                                                  .ObserveOn(schedulers.Default)
                                                  .Subscribe(v =>
                                                             {
                                                                 // Edit wraps Clear and the adds in one change set,
                                                                 // so the merged Annotations collection receives the
                                                                 // replacement as a single update.
                                                                 l.Edit(c =>
                                                                        {
                                                                            c.Clear();
                                                                            var (bookmarks, graphParams, highlightPhases) = v;
                                                                            // Without params there is no Y baseline for the
                                                                            // labels, so the list stays empty.
                                                                            if (graphParams.HasValue == false || graphParams.Value.Length == 0)
                                                                            {
                                                                                return;
                                                                            }

                                                                            foreach (var bookmark in bookmarks)
                                                                            {
                                                                                // Each bookmark yields a name label anchored at the
                                                                                // first graph's percentage YAxisZero and a vertical
                                                                                // line at the bookmark time.
                                                                                c.Add(CreateVerticalLabelAnnotationFromBookmark(bookmark, graphParams.Value[0].Percentage.YAxisZero));
                                                                                c.Add(CreateVerticalLineAnnotationFromBookmark(bookmark));
                                                                            }

                                                                            if (highlightPhases)
                                                                            {
                                                                                // Phase annotations are added only while
                                                                                // highlighting is on, limited to the DataBoxTypes
                                                                                // whose filters are checked.
                                                                                c.SetPhaseAnnotations(graphParams, bookmarks, GetFilteredDataBoxTypes());
                                                                            }
                                                                        });
                                                             });
                                        });

        // Or merges the fixed annotations with the generated ones into a single union, which is
        // bound to Annotations on the UI dispatcher.
        _annotationsSourceList
           .Connect()
           .Or(graphAnnotationsObs.ObserveOn(schedulers.UiDispatcher))
           .ObserveOn(schedulers.UiDispatcher)
           .Bind(out _annotations)
           .Subscribe()
           .AddTo(_cds);

        // Commands
        SwitchSubViewCommand = new DelegateCommand(SwitchSubView);

        // Individual properties

        _analysisEntry.Value
                      .Graphs
                      .Connect()
                      .WhereNotNull()
                      .Transform<IAnalysisEntryGraphEntry, IDataBoxGraphEntryVM>(analysisEntryGraphEntry => new DataBoxGraphEntryVM(analysisEntry.Share(), analysisEntryGraphEntry))
                      .AutoRefresh(v => v.Name)
                      .Sort(_graphEntryComparer)
                      .DisposeMany()
                      .WhereNotNull()
                      .Transform(v => (IDataBoxSubViewVM)v)
                      .Bind(out _availableSubViews)
                      .Do(_ =>
                          {
                              // Once a sub view is chosen, later changes to the graph list leave
                              // the choice alone, even if a new default entry appears.
                              if (SelectedSubView != null) return;

                              var defaultSelection = _availableSubViews.FirstOrDefault(d => d.IsDefaultSelection);

                              if (SelectedSubView == null)
                              {
                                  // The entry flagged IsDefaultSelection wins, else the first one
                                  // in sorted order; while the list is still empty both give null
                                  // and the next change set tries again.
                                  SelectedSubView ??= defaultSelection 
                                               ?? _availableSubViews.FirstOrDefault();
                              }
                          })
                      .SubCatchLog()
                      .AddTo(_cds);

        // Each selection change refreshes which plate entries in the layout icon are highlighted.
        _cds.Add(this.WhenAnyValue(vm => vm.SelectedSubView).Subscribe(UpdateLayoutIcon));

        // Skip(1) drops the value emitted at subscription; new axes read IsGridLineVisible when
        // they are created, so only later toggles need pushing to the existing axes.
        _cds.Add(this.WhenAnyValue(vm => vm.IsGridLineVisible)
                    .Skip(1)
                    .Subscribe(UpdateYAxisGridLinesVisibility));

        // Switching only makes sense with more than one sub view; on error the message is logged
        // and the stream ends, so the property keeps its last value.
        _hasSubViewsProp = this.WhenAnyValue(v => v.SubViews)
                               .Select(v => v.Count > 1)
                               .Catch((Exception e) =>
                                      {
                                          Log.VM.Error(e, "Error when determining whether there are any subviews or not");
                                          return Observable.Empty<bool>();
                                      })
                               .ToProperty(this
                                         , vm => vm.HasSubViews
                                         , deferSubscription: false
                                          );

        // ShowOptions follows the selected entry's SupportsTwoPlots, and a null selection gives
        // false.
        _showOptionsProp = dataBoxGraphEntryVm
                          .Select(v => ((DataBoxGraphEntryVM?)v)?.AnalysisEntryGraphEntry.SupportsTwoPlots)
                          .Select(v => v ?? false)
                          .Catch((Exception e) =>
                                 {
                                     Log.VM.Error(e, "Error when determining whether to show options or not");
                                     return Observable.Empty<bool>();
                                 })
                          .ToProperty(this
                                    , vm => vm.ShowOptions
                                    , deferSubscription: false
                                     );

        // Duration and State are read with ?., so if either is null its helper stays null and
        // PlaybackDuration or PlaybackPosition reads as zero.
        _durationProp = analysisEntry.Value
                                     .Duration
                                     ?.Catch((Exception e) =>
                                             {
                                                 Log.VM.Error(e, "Error when getting playback duration");
                                                 return Observable.Empty<TimeSpan>();
                                             })
                                     .ToProperty(this, vm => vm.PlaybackDuration, deferSubscription: false);

        _positionProp = analysisEntry.Value
                                     .State
                                     ?.Select(v => v.Pos)
                                     .Catch((Exception e) =>
                                            {
                                                Log.VM.Error(e, "Error when determining the playback position");
                                                return Observable.Empty<TimeSpan>();
                                            })
                                     .ToProperty(this, vm => vm.PlaybackPosition, deferSubscription: false);

        // The key metrics are bound on the UI dispatcher because SetValues edits the source from
        // the background scheduler.
        _keyMetricsSource
                .Connect()
                .ObserveOn((schedulers.UiDispatcher))
                .Bind(out _keyMetrics)
                .SubCatchLog()
                .AddTo(_cds);
        
        // Bind and observe changes in the chart series
        _chartSeriesSource
                .Connect()
                .ObserveOn(schedulers.UiDispatcher)
                .Bind(out _chartSeries)
                .SubCatchLog()
                .AddTo(_cds);

        // Bind and observe the Y-axes
        _yAxesSource
                .Connect()
                .ObserveOn(schedulers.UiDispatcher)
                .Bind(out _yAxes)
                .SubCatchLog()
                .AddTo(_cds);
        
        // Bind and observe series filters
        _seriesFilterSource
                .Connect()
                .ObserveOn(schedulers.UiDispatcher)
                .Bind(out _seriesFilter)
                .SubCatchLog()
                .AddTo(_cds);

        var nameObs = analysisEntry.Value.Title;

        _nameProp = nameObs.Catch((Exception e) =>
                                  {
                                      Log.VM.Error(e, "Error when getting the databox name");
                                      return Observable.Empty<string>();
                                  })
                           .ToProperty(this, v => v.Name, deferSubscription: false);

        // Charting

        var chartHelper = Observable.CombineLatest( graphParamsObs
                                                  , bookmarksObs
                                                  , (graphParams, bookmarks) => SetGraphParams(graphParams, analysisEntry.Value, bookmarks))
                                    .Switch();

        // SetGraphParams runs for each new params/bookmarks pair and returns a playback-position
        // stream; Switch keeps only the newest one, so position updates always index into the
        // arrays from the latest rebuild.
        _cds.Add(chartHelper.SubCatchLog());

        // Nothing is emitted until the refresh event fires once; after that CombineLatest also
        // emits when params or bookmarks change, so RefreshVisibleRange runs again without another
        // command.
        var chartHelper2 = Observable.CombineLatest( Observable.FromEvent(a => _onRefreshScaleAndRange += a, a => _onRefreshScaleAndRange -= a)
                                                   , graphParamsObs
                                                   , bookmarksObs
                                                   , (_, graphParams, bookmarks) => (graphParams, bookmarks));

        _cds.Add(chartHelper2.Subscribe(v =>
                                        {
                                            RefreshVisibleRange(v.graphParams, v.bookmarks);
                                        }));


        // Values follow the selected sub view; Switch drops the previous entry's stream.
        var graphValuesObs =
            dataBoxGraphEntryVm
               .Select(GetGraphValues)
               .Switch();


        // ObserveLatestOn passes on at most the newest value every 100 ms on the background
        // scheduler. A present value becomes percentage and absolute lists, and the fallback gives
        // (null, null), which SetValues logs and ignores. On error the key metrics are cleared and
        // the stream ends.
        _cds.Add(graphValuesObs
                .ObserveLatestOn(100.ms(), schedulers.Default)
                .SelectOr(graphValues => GetPercentageAndAbsoluteGraphValues(unitValueVMFactory, graphValues), () => (null, null) )
                .Catch((Exception e) =>
                       {
                           Log.VM.Error(e, "Exception when setting graph values");
                           _keyMetricsSource.Clear();
                           return Observable.Empty<(List<IUnitValueVM>?, List<IUnitValueVM>?)>();
                       })
                .Subscribe(SetValues));

        // Options

        var showPercentageOptionsVm = new DataBoxOptionBoolVM(checkedValue =>
                                                       {
                                                           // Hidden rather than Collapsed keeps the axis's
                                                           // layout space while its labels disappear; the
                                                           // metric rows then recompute their visibility flags.
                                                           var axis = TryGetPercentageAxis();
                                                           if (axis != null)
                                                               axis.Visibility = checkedValue ? Visibility.Visible : Visibility.Hidden;

                                                           UpdateGraphStatsVisibility();
                                                           CheckOptionsLastEnabled(checkedValue);
                                                       }, "Show %", true);

        var showAbsoluteOptionsVm = new DataBoxOptionBoolVM(checkedValue =>
                                                            {
                                                                // Only the first absolute axis is toggled; any
                                                                // further absolute axes keep their visibility.
                                                                var axis = TryGetAbsoluteAxes().FirstOrDefault();
                                                                if (axis != null)
                                                                    axis.Visibility = checkedValue ? Visibility.Visible : Visibility.Hidden;

                                                                UpdateGraphStatsVisibility();
                                                                CheckOptionsLastEnabled(checkedValue);
                                                            }, "Show Newton", true);

        AddOptionGroup("Show data in",
                       new List<IDataBoxOptionVM>
                       {
                           showPercentageOptionsVm,
                           showAbsoluteOptionsVm
                       }, false);

        // This is an exact type check, so only DataBoxMultipleForcesVM itself goes without the
        // gridline and phase options; a subclass of it would still get them.
        if (GetType() != typeof(DataBoxMultipleForcesVM))
        {
            // The settings-backed option writes ArePhasesHighlighted, whose setter also stores the
            // value in the GUI settings.
            var highlightPhasesInGraphsOptionsVm = new DataBoxOptionSettingsBoolVM<GuiSettings>(b => ArePhasesHighlighted = b, settingsModel.Gui, s => s.HighlightPhasesInGraphs, "Highlight phases");
            var showGridLinesOptionsVm = new DataBoxOptionBoolVM(b => IsGridLineVisible = b, "Show gridlines", true);

            AddOptionGroup("Display options", new List<IDataBoxOptionVM>
                                                   {
                                                       showGridLinesOptionsVm,
                                                       highlightPhasesInGraphsOptionsVm,
                                                   }, false);
        }

        // The popup button is enabled only while the warning list is empty.
        _enablePopupButtonProp = this.WhenAnyValue(vm => vm.Warnings)
                                            .Select(v => v.Warnings)
                                            .Select(v => v.Count <= 0)
                                            .Catch((Exception e) =>
                                                   {
                                                       Log.VM.Error(e, "Error when determining whether to enable the popup button or not");
                                                       return Observable.Empty<bool>();
                                                   })
                                            .ToProperty(this, v => v.EnablePopupButton, deferSubscription: false);
    }

    public ReadOnlyObservableCollection<IAnnotationViewModel> Annotations => _annotations;

    [Reactive] public AutoRange AutoRangeX { get; set; }

    public override bool    EnablePopupButton => _enablePopupButtonProp.Value;
    public override bool    HasHelp           => true;
    public override bool    HasSubViews       => _hasSubViewsProp.Value;
    public override bool    HasOptionsOther   => true;

    [Reactive] public bool IsBookmarksNotSet { get; set; }

    [Reactive] public bool IsGridLineVisible { get; set; }

    /// <summary>
    /// The setter raises change notification, which reaches graphAnnotationsObs through
    /// WhenAnyValue, and writes the value to the GUI settings through UpdateAndSaveIfNeeded.
    /// </summary>
    public bool ArePhasesHighlighted
    {
        get => _arePhasesHighlighted;
        set
        {
            this.RaiseAndSetIfChanged(ref _arePhasesHighlighted, value);
            _settingsModel.Gui.UpdateAndSaveIfNeeded(s => s.HighlightPhasesInGraphs, value);
        }
    }

    public ReadOnlyObservableCollection<UnitValuePercentageAbsoluteVM> KeyMetrics => _keyMetrics;

    public override string Name => _nameProp.Value;
    public TimeSpan PlaybackDuration => _durationProp?.Value ?? default;
    public TimeSpan PlaybackPosition => _positionProp?.Value ?? default;
    public bool IsBusy => _isBusyProp.Value;

    /// <summary>
    /// Playback position in ticks, set by UpdatePlaybackPosition before its range checks.
    /// </summary>
    [Reactive] public double Position { get; private set; }

    /// <summary>
    /// Set on each rebuild when more than one params array arrives; it switches axis titles,
    /// alignment and styles, and chooses between the text readout (one series) and the box and line
    /// markers (several).
    /// </summary>
    [Reactive] public bool IsMultipleSeries { get; set; }

    public ReadOnlyObservableCollection<IRenderableSeriesViewModel> ChartSeries => _chartSeries;
    public ReadOnlyObservableCollection<ISeriesGraphFilterVM>       SeriesFilter => _seriesFilter;
    public ReadOnlyObservableCollection<IAxisViewModel> YAxes => _yAxes;

    public override IDataBoxSubViewVM? SelectedSubView
    {
        get => _selectedSubView;
        set => this.RaiseAndSetIfChanged(ref _selectedSubView, value);
    }

    public override bool ShowOptions       => _showOptionsProp.Value;
    public override bool ShowPopupButton   => true;
    public override ReadOnlyObservableCollection<IDataBoxSubViewVM> SubViews => _availableSubViews;
    /// <summary>
    /// Shares its backing helper with ShowOptions.
    /// </summary>
    public           bool SupportsTwoPlots => _showOptionsProp.Value;

    public IViewportManager ViewportManager => _viewportManager;
    /// <summary>
    /// SetVisibleRangeX sets the limit and the visible range to the same interval, so each rebuild
    /// starts fully zoomed out.
    /// </summary>
    [Reactive] public TimeSpanRange VisibleRangeLimitX { get; set; }
    [Reactive] public TimeSpanRange VisibleRangeX { get; set; }

    public ICommand ToggleSeriesFilterCommand =>
        _toggleSeriesFilterCommand ??= new DelegateCommand<ISeriesGraphFilterVM>(ToggleSeriesFilter);
    public event EventHandler? ToggleSeriesFilterEvent;

    /// <summary>
    /// Executing fires _onRefreshScaleAndRange, which drives the chartHelper2 pipeline in the
    /// constructor.
    /// </summary>
    public ICommand RefreshScaleAndRangeCommand =>
        _refreshScaleAndRangeCommand ??= new DelegateCommand(() => _onRefreshScaleAndRange.Invoke());

    /// <summary>
    /// Diagnostic text naming the concrete type and its data box type.
    /// </summary>
    public override string ToString()
    {
        var sb = new StringBuilder();
        sb.AppendLine($"--- {GetType()} instance ");
        sb.AppendLine($"Databox type: {Type}");
        sb.AppendLine($"--- END {GetType()} instance ");
        return sb.ToString();
    }

    /// <summary>
    /// The event is raised first, then series visibility is set from the filter's current
    /// IsChecked, and the guard that keeps the last checked filter enabled is recomputed.
    /// </summary>
    private void ToggleSeriesFilter(ISeriesGraphFilterVM currentFilter)
    {
        ToggleSeriesFilterEvent?.Invoke(this, new EventArgs());
        ToggleSeriesFilterVisibility(currentFilter);
        CheckLastSeriesFilterEnabled();
    }

    private void CheckLastSeriesFilterEnabled()
    {
        // A checked filter stays enabled only while at least two are checked, so the last visible
        // series cannot be unchecked; unchecked filters are always enabled. Example: with A and B
        // checked and C unchecked, all three are enabled; uncheck B and A is disabled while B and
        // C stay enabled.
        var atLeastTwoSeries = _seriesFilterSource.Items.Count(c => c.IsChecked) > 1;

        foreach (var series in _seriesFilterSource.Items)
        {
            series.IsEnabled = !series.IsChecked | atLeastTwoSeries;
        }
    }

    private void ToggleSeriesFilterVisibility(ISeriesGraphFilterVM currentFilter)
    {
        // SeriesIndex holds positions in this list, so both series of a mountain graph switch
        // together.
        _chartSeriesSource.Edit(series =>
                                {
                                    foreach (var visibilityIndex in currentFilter.SeriesIndex)
                                    {
                                        series[visibilityIndex].IsVisible = currentFilter.IsChecked;
                                    }

                                    // If any series just hidden was selected, selection is cleared
                                    // and opacity set back to 1 on every series.
                                    if (ShouldResetSelections(currentFilter, series))
                                    {
                                        foreach (var lineSeries in series)
                                        {
                                            lineSeries.IsSelected = false;
                                            lineSeries.Opacity = 1;
                                        }
                                    }
                                });
    }

    /// <summary>
    /// Reads the UI-bound copy of the filters, so the result matches what the view has received; an
    /// empty result means no filter is checked or none exist.
    /// </summary>
    private List<DataBoxType> GetFilteredDataBoxTypes()
    {
        return _seriesFilter
              .Where(w => w.IsChecked)
              .Select(s => s.DataBoxType)
              .ToList();
    }

    /// <summary>
    /// True only when the filter is being unchecked and at least one series it covers is selected.
    /// </summary>
    private static bool ShouldResetSelections(ISeriesGraphFilterVM currentFilter, IEnumerable<IRenderableSeriesViewModel> series)
    {
        return !currentFilter.IsChecked
            && series.Where((_, index) => currentFilter.SeriesIndex.Contains(index))
                     .Any(s => s.IsSelected);
    }

    /// <summary>
    /// The label sits at the bookmark time with its bottom anchored at the given Y; the caller
    /// passes the percentage YAxisZero.
    /// </summary>
    private VerticalBookmarkPhaseTextAnnotationViewModel CreateVerticalLabelAnnotationFromBookmark(
        Bookmark bookmark, double scalePercentageMin)
    {
        var verticalBookmarkAnnotation = new VerticalBookmarkPhaseTextAnnotationViewModel
                                         {
                                             X1 = bookmark.Time,
                                             Y1 = scalePercentageMin,
                                             StyleKey = "VerticalBookmarkPhaseTextAnnotationStyle",
                                             Text = bookmark.Name,
                                             VerticalAnchorPoint = VerticalAnchorPoint.Bottom,
                                             AnnotationCanvas = AnnotationCanvas.AboveChart,
                                             FontFamily = new FontFamily("Segoe UI")
                                         };
        return verticalBookmarkAnnotation;
    }

    private VerticalLineAnnotationViewModel CreateVerticalLineAnnotationFromBookmark(Bookmark bookmark)
    {
        var verticalLineAnnotation = new VerticalLineAnnotationViewModel
                                     {
                                         X1               = bookmark.Time,
                                         StyleKey         = "VerticalLineAnnotationStyle",
                                         LabelsOrientation = Orientation.Vertical,
                                         AnnotationCanvas = AnnotationCanvas.AboveChart
                                     };

        return verticalLineAnnotation;
    }

    /// <summary>
    /// X1 is moved to the playback sample by UpdatePlaybackPosition.
    /// </summary>
    private VerticalLineAnnotationViewModel CreateVerticalLineAnnotationForTrackPosition()
    {
        // Initialize with X = 0
        var verticalLineAnnotation = new VerticalLineAnnotationViewModel
                                     {
                                         X1               = TimeSpan.Zero,
                                         StyleKey         = "TrackPositionLineAnnotationStyle",
                                         LabelsOrientation = Orientation.Vertical,
                                         AnnotationCanvas = AnnotationCanvas.AboveChart
                                     };

        return verticalLineAnnotation;
    }

    /// <summary>
    /// X1 stays at zero while UpdatePlaybackPosition moves X2, so the box covers the span from time
    /// zero to the current position.
    /// </summary>
    private BoxAnnotationViewModel CreateBoxAnnotationForTrackPosition()
    {
        // Initialize with X = 0
        var boxAnnotation = new BoxAnnotationViewModel
                            {
                                X1 = TimeSpan.Zero,
                                X2 = TimeSpan.Zero,
                                StyleKey = "TrackPositionBoxAnnotationStyle",
                                AnnotationCanvas = AnnotationCanvas.AboveChart,
                            };

        return boxAnnotation;
    }
    
    /// <summary>
    ///     Tries to emit the graph values
    /// </summary>
    private IObservable<Optional<GraphValues[]>> GetGraphValues(IDataBoxGraphEntryVM? v)
    {
        return v?.AnalysisEntryGraphEntry.GraphValues.DistinctUntilChanged() 
               ?? Observable.Return(Optional<GraphValues[]>.None);
    }

    /// <summary>
    /// With a null or single-element array no filtering applies. With several arrays, only values
    /// of checked DataBoxTypes are kept, and absolute values also leave out Pedometry. Example:
    /// Left and Right arrays with only Left checked give percentage and absolute rows for Left
    /// only; an empty array gives two empty lists.
    /// </summary>
    private (List<IUnitValueVM>?, List<IUnitValueVM>?) GetPercentageAndAbsoluteGraphValues(UnitValueVMFactory unitValueVMFactory, GraphValues?[] graphValues)
    {
        if (graphValues is null || graphValues.Length == 1)
        {
            // ConvertOr falls back to an empty collection; a null array makes both results null,
            // which SetValues logs and ignores.
            var percentage = graphValues?.FirstOrDefault()?.Percentage.ConvertOr(unitValueVMFactory.Create, [])?.ToList();
            var absolute = graphValues?.FirstOrDefault()?.Absolute.ConvertOr(unitValueVMFactory.Create, [])?.ToList();
            
            return (percentage, absolute);
        }

        var filteredDataBoxTypes = GetFilteredDataBoxTypes();

        // Clean the GraphValues based on the filter applied, so we do not show the data contained in
        // unwanted DataBoxType
        var cleanedGraphValues = graphValues.Where(w => filteredDataBoxTypes.Contains(w.DataBoxType) || filteredDataBoxTypes.Count == 0).ToList();

        var values = cleanedGraphValues
                    .SelectMany(s => s.Percentage.ConvertOr(unitValueVMFactory.Create, []))
                    .ToList();

        var valuesAbsolute = cleanedGraphValues
                            .Where(w => w.DataBoxType != DataBoxType.Pedometry)
                            .SelectMany(s => s.Absolute.ConvertOr(unitValueVMFactory.Create, []))
                            .ToList();

        return (values, valuesAbsolute);
    }

    /// <summary>
    /// Rebuilds the chart for one params/bookmarks pair and returns a stream that moves the
    /// playback markers. An absent or empty input sets IsReady to false and returns a single Unit,
    /// which clears the previous position stream when Switch moves to it.
    /// </summary>
    private IObservable<Unit> SetGraphParams(Optional<GraphParams[]> graphParamsOpt, IAnalysisEntryGraphBase analysisEntryGraphBase, BookmarkList bookmarkList)
    {
        // No params, or arrays whose percentage values are all empty, count as no data.
        if (!graphParamsOpt.HasValue || graphParamsOpt.Value.All(p => p.Percentage.Values.IsEmpty()))
        {
            IsReady = false;
            return Observable.Return(Unit.Default);
        }

        var graphParamsArray    = graphParamsOpt.Value;
        // The combined params, built from the checked DataBoxTypes, give the display range, the
        // scales and the position readout; the individual arrays give the axes and series.
        var combinedGraphParams = GraphParamsExtensions.GetCombinedGraphParams(graphParamsArray, GetFilteredDataBoxTypes());
        // The surface is taken from the current first series before the series are replaced; on
        // the first build there is none, and using accepts null, so the rebuild runs without
        // suspension.
        var surface             = _chartSeriesSource.Items.FirstOrDefault()?.DataSeries.ParentSurface;

        var rangeToDisplay = combinedGraphParams.SetRangeToDisplay(bookmarkList);

        var scalePercentage   = combinedGraphParams.SetScalePercentage();
        // The absolute scale is derived from the percentage scale.
        var scaleAbsolute     = combinedGraphParams.SetScaleAbsolute(scalePercentage);

        // xValues is projected from yValuesPercentage, so their indices line up; the absolute
        // samples are filtered separately, which is why UpdatePlaybackPosition checks their
        // length.
        GetGraphValuesToDisplay(combinedGraphParams, rangeToDisplay, out var yValuesPercentage, out var yValuesAbsolute, out var xValues, out var yValues);
        
        if (yValuesPercentage.IsEmpty())
        {
            Log.VM.Error("The TimeSample array is empty for " + combinedGraphParams.Chart.DataBoxType);
            IsReady = false;
            return Observable.Return(Unit.Default);
        }

        using (surface?.SuspendUpdates())
        {
            // Must be set before SetAxes, because CreateYAxis reads it for titles, alignment and
            // styles.
            IsMultipleSeries = graphParamsArray.Length > 1;

            var graphScale      = new GraphScaleParameters( combinedGraphParams.Percentage.YAxisZero
                                                          , combinedGraphParams.Percentage.IdealRange
                                                          );

            SetVisibleRangeX(rangeToDisplay);
            // SetChartSeries must run before SetBoxAnnotation, which reads the new series' X
            // extent.
            SetAxes(graphParamsArray, graphScale, scalePercentage, scaleAbsolute);
            SetChartSeries(graphParamsArray, rangeToDisplay);

            SetScaleForPositionAnnotations(scaleAbsolute);
            SetBoxAnnotation(graphScale, graphParamsArray);
            SetZeroLine(combinedGraphParams);

            IsReady = true;

            // The zoom is queued on the viewport manager at Loaded priority rather than called
            // inside the suspended update.
            _viewportManager.BeginInvoke(() => _viewportManager.ZoomToLimit(), DispatchPriority.Loaded);

            var playbackPositionObs = 
                Observable.Create<Unit>(v =>
                                        {
                                            // One Unit is emitted at once so the rebuild counts as
                                            // done even before any position arrives; disposing
                                            // this subscription on the next Switch detaches the
                                            // handlers that captured the old arrays.
                                            v.OnNext(Unit.Default);
                                            return analysisEntryGraphBase
                                                  .State
                                                  .Select(a => a.Pos)
                                                  .Subscribe(b =>
                                                             {
                                                                 UpdatePlaybackPosition(b, xValues, yValuesPercentage, yValuesAbsolute,
                                                                     combinedGraphParams.Percentage.ValueFormatter,
                                                                     combinedGraphParams.Absolute?.ValueFormatter);
                                                             });
                                        });

            return playbackPositionObs;
        }

    }

    /// <summary>
    /// Percentage axes are created first so that the first one gets DefaultAxisId.
    /// </summary>
    private void SetAxes(GraphParams[] graphParamsArray
      
                             , GraphScaleParameters graphScale
                             , MinMaxValue<double> scalePercentage
                             , MinMaxValue<double> scaleAbsolute)
    {
        _yAxesSource.Clear();
        CreatePercentageYAxes(graphParamsArray, graphScale, scalePercentage);
        CreateAbsoluteAxes(graphParamsArray, graphScale, scaleAbsolute);
    }

    private void CreatePercentageYAxes(GraphParams[] graphParamsArray, GraphScaleParameters graphScale, MinMaxValue<double> scalePercentage)
    {
        // One percentage axis per unit abbreviation among the checked graphs; graphs whose
        // formatters share an abbreviation share one axis.
        var graphsValues = graphParamsArray.GetFilteredGraphParams(GetFilteredDataBoxTypes()).GroupBy(g => g.Percentage.ValueFormatter?.UnitAbbreviation);
        foreach (var group in graphsValues)
        {    
            // The first non-null formatter in the group supplies the labels for the whole axis.
            var valueFormatter = group.ToArray()
                                      .Select(graphParam => graphParam)
                                      .First(f => f.Percentage.ValueFormatter != null)
                                      .Percentage.ValueFormatter;
            
            CreateYAxis(group.Key!, valueFormatter!, graphScale.YAxisZero, scalePercentage);
        }
    }
    
    private void CreateAbsoluteAxes(GraphParams[] graphParamsArray, GraphScaleParameters graphScale, MinMaxValue<double> scaleAbsolute)
    {
        // Only graphs with absolute data get an absolute axis, one per unit abbreviation.
        var graphsValues = graphParamsArray.GetFilteredGraphParams(GetFilteredDataBoxTypes()).Where(w => w.Absolute != null).GroupBy(g => g.Absolute?.ValueFormatter?.UnitAbbreviation);
        foreach (var group in graphsValues)
        {    
            var valueFormatter = group.ToArray()
                                      .Select(graphParam => graphParam)
                                      .First(f => f.Absolute?.ValueFormatter != null)
                                      .Absolute?.ValueFormatter;
            
            CreateYAxis(group.Key!, valueFormatter!, graphScale.YAxisZero, scaleAbsolute);
        }
    }
    
    private void CreateYAxis(string unitDescription, IUnitValueFormatConfig formatter, double yAxisZero, MinMaxValue<double> scale)
    {
        // Zero axes since the last clear means this is the first one, which takes the default Id
        // and is the only one that can draw grid lines.
        var isDefaultAxis = _yAxesSource.Count == 0;
        var yAxisGridLineVisibility = IsGridLineVisible & isDefaultAxis;

        // With one series, axes are centred with no title, the percentage axis on the right and
        // absolute axes on the left. With several series, every axis sits on the right with its
        // unit as title, and the default axis takes the grid-line style.
        var yAxis = new NumericAxisViewModel
                    {
                        Id                       = isDefaultAxis ? "DefaultAxisId" : $"{unitDescription}YAxis",
                        AxisTitle                = IsMultipleSeries ? unitDescription : string.Empty,
                        IsCenterAxis             = !IsMultipleSeries,
                        LabelProvider            = new YAxesLabelProvider(formatter, !IsMultipleSeries),
                        IsLabelCullingEnabled    = true,
                        TickProvider             = new CustomTickProvider(yAxisZero),
                        DrawMajorTicks           = false,
                        DrawMinorTicks           = false,
                        MinorsPerMajor           = 1,
                        AutoRange                = AutoRange.Once,
                        VisibleRange             = new DoubleRange(scale.Min, scale.Max),
                        VisibleRangeLimit        = new DoubleRange(scale.Min, scale.Max),
                        Visibility               = Visibility.Visible,
                        DrawLabels               = true,
                        DrawMajorBands           = false, // Neutral colour bands behind the graph (to zone
                        DrawMajorGridLines       = yAxisGridLineVisibility,
                        DrawMinorGridLines       = yAxisGridLineVisibility,
                        StyleKey                 = IsMultipleSeries & isDefaultAxis ? "GridLineYAxisStyle" : "YAxisStyle",
                        AxisAlignment            = !IsMultipleSeries && !isDefaultAxis ? AxisAlignment.Left : AxisAlignment.Right
                    };
        // Freezing makes the background brush immutable, which WPF requires before a brush created
        // on one thread is used on another.
        yAxis.Background.Freeze();
        _yAxesSource.Add(yAxis);
    }

    /// <summary>
    /// Recomputes the X range and rebuilds the axes from the latest params and bookmarks, leaving
    /// series, annotations and the position stream untouched.
    /// </summary>
    private void RefreshVisibleRange(Optional<GraphParams[]> graphParamsOpt, BookmarkList? bookmarks)
    {
        if (!graphParamsOpt.HasValue || graphParamsOpt.Value.All(p => p.Percentage.Values.IsEmpty()))
        {
            return;
        }

        var graphParamsArray    = graphParamsOpt.Value;
        var combinedGraphParams = GraphParamsExtensions.GetCombinedGraphParams(graphParamsArray, GetFilteredDataBoxTypes());
        var graphScale            = new GraphScaleParameters(
                                                              combinedGraphParams.Percentage.YAxisZero,
                                                              combinedGraphParams.Percentage.IdealRange);
        var rangeToDisplay =    combinedGraphParams.SetRangeToDisplay(bookmarks);
        var scalePercentage= combinedGraphParams.SetScalePercentage();
        var scaleAbsolute = combinedGraphParams.SetScaleAbsolute(scalePercentage);

        SetVisibleRangeX(rangeToDisplay);
        SetAxes(graphParamsArray, graphScale, scalePercentage, scaleAbsolute);
    }
    
    /// <summary>
    /// Both lists are cleared together so filter indices restart at zero and match series
    /// positions.
    /// </summary>
    private void SetChartSeries(GraphParams[] graphParamsList, TimeInterval rangeToDisplay)
    {
        _chartSeriesSource.Clear();
        _seriesFilterSource.Clear();

        foreach (var graphParams in graphParamsList)
        {
            GetGraphValuesToDisplay(graphParams, rangeToDisplay, out var yValuesPercentage, out var yValuesAbsolute, out var xValues, out var yValues);
            CreateChartSeries(xValues, yValues, graphParams);
        }
    }

    /// <summary>
    /// Keeps samples whose time is within the display range, bounds included; for example, a 1 s to
    /// 3 s range keeps samples at exactly 1 s and 3 s.
    /// </summary>
    private void GetGraphValuesToDisplay(GraphParams graphParams
                                       , TimeInterval rangeToDisplay
                                       , out TimeSample<double>[] yValuesPercentage
                                       , out TimeSample<double>[]? yValuesAbsolute
                                       , out TimeSpan[] xValues
                                       , out double[] yValues)
    {
        yValuesPercentage = graphParams.Percentage.Values.Where(s => s.Time >= rangeToDisplay.Start && s.Time <= rangeToDisplay.End).ToArray();
        yValuesAbsolute   = graphParams.Absolute?.Values?.Where(s => s.Time >= rangeToDisplay.Start && s.Time <= rangeToDisplay.End).ToArray();
        
        xValues = yValuesPercentage.Select(x => x.Time).ToArray();
        yValues = yValuesPercentage.Select(x => x.Data).ToArray();

    }

    private void SetZeroLine(GraphParams graphParams)
    {
        _horizontalLineAnnotationViewModel.Y1 = graphParams.Percentage.YAxisZero;
        _horizontalLineAnnotationViewModel.Y2 = graphParams.Percentage.YAxisZero;
    }

    /// <summary>
    /// The box spans the full absolute scale vertically, Max as Y1 and Min as Y2.
    /// </summary>
    private void SetScaleForPositionAnnotations(MinMaxValue<double> scaleAbsolute)
    {
        if (scaleAbsolute == null) return;
        _trackPositionBoxAnnotationViewModel.Y1 = scaleAbsolute.Max;
        _trackPositionBoxAnnotationViewModel.Y2 = scaleAbsolute.Min;
    }

    /// <summary>
    /// The ideal range box is shown only for a single graph; its X runs from the smallest XMin to
    /// the largest XMax of the current series.
    /// </summary>
    private void SetBoxAnnotation(GraphScaleParameters graphScale, GraphParams[] graphParamsArray)
    {
        if (graphScale.IdealRange != null && graphParamsArray.Length == 1)
        {
            _annotationsIdealRange.IsHidden = false;
            _annotationsIdealRange.X1       = _chartSeriesSource.Items.Min(s => s.DataSeries.XMin);
            _annotationsIdealRange.X2       = _chartSeriesSource.Items.Max(s => s.DataSeries.XMax);
            _annotationsIdealRange.Y1       = graphScale.IdealRange.Min;
            _annotationsIdealRange.Y2       = graphScale.IdealRange.Max;
        }
        else
        {
            _annotationsIdealRange.IsHidden = true;
        }
    }

    /// <summary>
    /// Limit and visible range are equal, so the chart cannot scroll past the displayed interval.
    /// </summary>
    private void SetVisibleRangeX(TimeInterval rangeToDisplay)
    {
        VisibleRangeLimitX = new TimeSpanRange(rangeToDisplay.Start, rangeToDisplay.End);
        VisibleRangeX      = new TimeSpanRange(rangeToDisplay.Start, rangeToDisplay.End);
    }


    /// <summary>
    /// Each graph gets its own data series; any chart type other than Line or Mountain throws.
    /// </summary>
    private void CreateChartSeries(TimeSpan[] xValues, double[] yValues, GraphParams graphParams)
    {
        var dataSeries = new CustomXyDataSeries<TimeSpan, double>(xValues, yValues, graphParams);
        
        switch (graphParams.Chart.Type)
        {
            case ChartTypeEnum.Line:
                CreateLineSeries(dataSeries, graphParams);
                break;
            case ChartTypeEnum.Mountain:
                CreateMountainSeries(dataSeries, graphParams);
                break;
            default: throw new ArgumentOutOfRangeException();
        }
    }

    private void CreateLineSeries(XyDataSeries<TimeSpan, double> dataSeries, GraphParams graphParams)
    {
        // A stored preference for this DataBoxType, if any, sets both the series visibility and
        // the filter's checked state.
        var dataBoxLayoutFiltersEntry = _analysisEntryAndPreferences?
           .Value.Filters?
           .FirstOrDefault(f => f.DataBoxType == graphParams.Chart.DataBoxType);
        
        var series = new LineRenderableSeriesViewModel
                     {
                         DataSeries       = dataSeries,
                         Stroke           = GraphColorBrushes.GetChartStrokeBrush(graphParams.Chart.Color).Color,
                         ZeroLineY        = graphParams.Percentage.YAxisZero,
                         StrokeThickness  = 4,
                         StyleKey         = "RolloverTooltipStyle",
                         IsVisible        = dataBoxLayoutFiltersEntry?.IsChecked ?? true
                     };

        // Added before the filter is built, so Count - 1 is this series' index.
        _chartSeriesSource.Add(series);

        var filter = new SeriesGraphFilterVM
                         {
                             DataBoxType = graphParams.Chart.DataBoxType,
                             Description = graphParams.Chart.Title,
                             Color       = GraphColorBrushes.GetChartStrokeBrush(graphParams.Chart.Color).Color,
                             SeriesIndex = new List<int> { _chartSeriesSource.Count - 1 },
                             IsChecked   = dataBoxLayoutFiltersEntry?.IsChecked ?? true,
                         };

        _seriesFilterSource.Add(filter);
    }

    /// <summary>
    /// A filled mountain with no stroke plus a line series on the same data; one filter covers
    /// both.
    /// </summary>
    private void CreateMountainSeries(XyDataSeries<TimeSpan, double> dataSeries, GraphParams graphParams)
    {
        var dataBoxLayoutFiltersEntry = _analysisEntryAndPreferences?
           .Value.Filters?
           .FirstOrDefault(f => f.DataBoxType == graphParams.Chart.DataBoxType);
        
        var mountain = new MountainRenderableSeriesViewModel
                       {
                           DataSeries = dataSeries,
                           Fill = GraphColorBrushes.GetChartFillBrush(graphParams.Chart.Color),
                           Stroke = GraphColorBrushes.GetChartStrokeBrush(graphParams.Chart.Color).Color,
                           ZeroLineY = graphParams.Percentage.YAxisZero,
                           StrokeThickness = 0,
                           IsVisible = dataBoxLayoutFiltersEntry?.IsChecked ?? true
                       };

        var line = new FastLineWithRangeRenderableSeriesViewModel
                   {
                       DataSeries = dataSeries,
                       Stroke = GraphColorBrushes.GetChartStrokeBrush(graphParams.Chart.Color).Color,
                       ZeroLineY = graphParams.Percentage.YAxisZero,
                       StrokeThickness = 3,
                   };

        // Mountain then line, so the filter's indices are Count - 2 and Count - 1; for example,
        // after one line series at index 0, a mountain graph takes indices 1 and 2.
        _chartSeriesSource.AddRange([mountain, line]);

        var filter = new SeriesGraphFilterVM
                         {
                             DataBoxType = graphParams.Chart.DataBoxType,
                             Description = graphParams.Chart.Title,
                             Color = GraphColorBrushes.GetChartStrokeBrush(graphParams.Chart.Color).Color,
                             SeriesIndex = [_chartSeriesSource.Count - 2, _chartSeriesSource.Count - 1],
                             IsChecked   = dataBoxLayoutFiltersEntry?.IsChecked ?? true,
                         };

        _seriesFilterSource.Add(filter);
    }

    /// <summary>
    /// Pairs percentage and absolute values by index into rows; a null or empty input only logs a
    /// warning and leaves the current rows in place.
    /// </summary>
    private void SetValues((List<IUnitValueVM>? values, List<IUnitValueVM>? valuesAbsolute) d)
    {
        if (d.values == null || d.values.IsEmpty())
        {
            Log.VM.Warn($"ValuesPercentage is null or empty");
            return;
        }

        if (d.valuesAbsolute == null || d.values.IsEmpty())
        {
            Log.VM.Warn($"ValuesAbsolute is null or empty");
            return;
        }

        var values = new List<UnitValuePercentageAbsoluteVM>(d.values.Count);

        for (var index = 0; index < d.values.Count; index++)
        {
            var v  = d.values[index];
            // A shorter absolute list leaves its extra rows without an absolute value; for
            // example, three percentage and two absolute values give a third row with a percentage
            // only.
            var va = index < d.valuesAbsolute!.Count ? d.valuesAbsolute?[index] : null;
            // Visibility flags are read from the axes when the row is made; later option toggles
            // update them through UpdateGraphStatsVisibility.
            var vm = new UnitValuePercentageAbsoluteVM(v, va)
                     {
                         PercentageVisible = IsPercentageAxisVisible(),
                         AbsoluteVisible = AreAnyAbsoluteAxisVisible(),
                     };

            values.Add(vm);
        }

        _keyMetricsSource.Edit(l =>
                               {
                                   l.Clear();
                                   l.AddRange(values);
                               });
    }

    /// <summary>
    /// Moves to the next sub view and wraps around: with three views, index 2 goes to 0; a
    /// selection not in the list gives IndexOf -1 and so picks index 0.
    /// </summary>
    private void SwitchSubView()
    {
        var currentIndex = SubViews.IndexOf(SelectedSubView);
        SelectedSubView = SubViews[(currentIndex + 1) % SubViews.Count];
    }


    /// <summary>
    /// Pushes the current axis visibility into every metric row after an option toggle.
    /// </summary>
    private void UpdateGraphStatsVisibility()
    {
        foreach (var entry in _keyMetricsSource.Items)
        {
            entry.PercentageVisible = IsPercentageAxisVisible();
            entry.AbsoluteVisible = AreAnyAbsoluteAxisVisible();
        }
    }

    private IAxisViewModel? TryGetPercentageAxis()
    {
        // Depends on the rule that only the first axis after a clear gets DefaultAxisId.
        var axes = _yAxesSource.Items.FirstOrDefault(f => f.Id == "DefaultAxisId");
        return axes;
    }

    private IEnumerable<IAxisViewModel> TryGetAbsoluteAxes()
    {
        var axes = _yAxesSource.Items.Where(f => f.Id != "DefaultAxisId");
        return axes;
    }

    private bool IsPercentageAxisVisible()
    {
        var axis = TryGetPercentageAxis();
        if (axis == null) return false;

        return axis.Visibility == Visibility.Visible;
    }

    /// <summary>
    /// True when any non-default axis is visible.
    /// </summary>
    private bool AreAnyAbsoluteAxisVisible()
    {
        var axis = TryGetAbsoluteAxes();
        if (axis == null) return false;

        return axis.Any(axis => axis.Visibility == Visibility.Visible);
    }

    
    /// <summary>
    /// Highlights every layout entry whose Label appears in the sub view's name. If none matched
    /// and the name contains "Combined Plate", all entries are highlighted. Example: with labels
    /// Left and Right, "Left Plate" highlights Left only, while "Combined Plate" highlights both.
    /// </summary>
    private void UpdateLayoutIcon(IDataBoxSubViewVM? dataBoxSubViewVM)
    {
        if (MultiPlateLayout == null)
        {
            return;
        }

        foreach (var layoutEntry in MultiPlateLayout.LayoutEntries)
        {
            layoutEntry.IsHighlighted = layoutEntry.Label != null && dataBoxSubViewVM != null && dataBoxSubViewVM.Name.Contains(layoutEntry.Label);
        }

        if (!MultiPlateLayout.LayoutEntries.Any(v => v.IsHighlighted) && dataBoxSubViewVM != null && dataBoxSubViewVM.Name.Contains("Combined Plate"))
        {
            foreach (var layoutEntry in MultiPlateLayout.LayoutEntries)
            {
                layoutEntry.IsHighlighted = true;
            }
        }
    }

    /// <summary>
    /// Only the first axis draws grid lines, and only with several series; in single-series mode
    /// the flag takes effect when the axes are next built.
    /// </summary>
    private void UpdateYAxisGridLinesVisibility(bool isVisible)
    {
        if (!IsMultipleSeries || _yAxesSource.Count == 0)
        {
            return;
        }

        var firstYAxis = _yAxesSource.Items.First();
        firstYAxis.DrawMajorGridLines = isVisible;
        firstYAxis.DrawMinorGridLines = isVisible;
    }

    private void UpdatePlaybackPosition(TimeSpan sliderValue
                                         , TimeSpan[]? xValues
                                         , TimeSample<double>[]? yValuesPercentage
                                         , TimeSample<double>[]? yValuesAbsolute
                                         , IUnitValueFormatConfig? valueFormatterPercentage
                                         , IUnitValueFormatConfig? valueFormatterAbsolute)
    {

        // With no x values all three position markers are hidden.
        if (xValues == null)
        {
            _textAnnotationForPosition.IsHidden = true;
            _trackPositionLineAnnotationViewModel.IsHidden = true;
            _trackPositionBoxAnnotationViewModel.IsHidden = true;
            return;
        }

        Position = sliderValue.Ticks;
        // Finds the sample nearest to the slider time; for example, with samples at 0, 10 and 20
        // ms a slider at 14 ms picks index 1 (10 ms).
        var positionIndex = xValues.FindIndex(true, sliderValue, SearchMode.Nearest);
        var positionX     = xValues[positionIndex];

        // Outside the sample span the readout and line are hidden, but the box still stretches to
        // the nearest sample and stays visible with several series; for example, a slider past the
        // last sample makes the box reach that sample.
        if (sliderValue < xValues.First() || sliderValue > xValues.Last() || positionIndex < 0 || positionIndex > xValues.Length || yValuesPercentage == null)
        {
            _textAnnotationForPosition.IsHidden = true;
            _trackPositionLineAnnotationViewModel.IsHidden = true;
            _trackPositionBoxAnnotationViewModel.X2 = positionX;
            _trackPositionBoxAnnotationViewModel.IsHidden = !IsMultipleSeries;
            return;
        }

        var positionYPercentageValue = yValuesPercentage[positionIndex].Data;
        // A missing absolute sample at this index reads as 0.
        var positionYAbsoluteValue = yValuesAbsolute != null && yValuesAbsolute.Length > positionIndex ? yValuesAbsolute[positionIndex].Data : 0;
        var formattedPercentageValue = valueFormatterPercentage?.FormatValue(positionYPercentageValue, true);
        var formattedAbsoluteValue = valueFormatterAbsolute?.FormatValue(positionYAbsoluteValue, true);

        _textAnnotationForPosition.X1 = positionX;
        _textAnnotationForPosition.Y1 = positionYPercentageValue;
        // The readout joins the formatted percentage and absolute values with a slash.
        _textAnnotationForPosition.Text = UnitValuePercentageAbsoluteVM.ConcatenateWithSlash(formattedPercentageValue, formattedAbsoluteValue);
        // The text readout is for a single series, while the line and box markers below are for
        // several.
        _textAnnotationForPosition.IsHidden = IsMultipleSeries;

        _trackPositionLineAnnotationViewModel.X1 = positionX;
        _trackPositionLineAnnotationViewModel.IsHidden = !IsMultipleSeries;

        _trackPositionBoxAnnotationViewModel.X2 = positionX;
        _trackPositionBoxAnnotationViewModel.IsHidden = !IsMultipleSeries;
    }
}
