using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Gui;
using TelnoRen.Model.Analysis.Entries;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Gui;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;


namespace TelnoRen.Model.Gui;

/// <summary>
/// The DataboxBusinessLogic class is the first port of call for the Databox system when something changes.
/// The Databox system has 2 viewports which contain slots, where each relationship between slot
/// and analysis entry will be overseen and modified as needed
///
/// This class controls which analysis entry is to be displayed in each slot
/// This class controls the data that will be displayed in each slot
/// The slot preferences will be set here too
///
/// Preferences include - what to display in the slot, whether its in live mode or not, filters, key metrics
/// </summary>
public class DataboxBusinessLogic: IDisposable
{
    private readonly AllAnalysisEntriesForViewPort _allAnalysisEntriesA;
    private readonly AllAnalysisEntriesForViewPort _allAnalysisEntriesB;
    private readonly DataBoxSlots _databoxSlotsA;
    private readonly DataBoxSlots _databoxSlotsB;
    private readonly ISettingsModel _settingsModel;
    private readonly IAnalysisViewModeModel _analysisViewModeModel;
    private readonly ISystemStateModel _systemStateModel;
    private readonly DisposableGroup _cds = new();
    private bool _isDisposed;

    public DataboxBusinessLogic(IAnalysisPlaybackModel analysisPlaybackModel,
        AnalysisEntriesLiveModel analysisEntriesLiveModel,
        ISystemStateModel systemStateModel,
        ISettingsModel settingsModel,
        IAnalysisViewModeModel analysisViewModeModel,
        ISchedulers schedulers,
        IMetricRegistryModel metricRegistryModel)
    {
        ArgumentNullException.ThrowIfNull(analysisEntriesLiveModel);
        ArgumentNullException.ThrowIfNull(metricRegistryModel);
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        _analysisViewModeModel = analysisViewModeModel ?? throw new ArgumentNullException(nameof(analysisViewModeModel));
        _systemStateModel = systemStateModel ?? throw new ArgumentNullException(nameof(systemStateModel));

        //Databoxes Viewport A
        _allAnalysisEntriesA = new(ViewPort.A,systemStateModel,
            analysisPlaybackModel.ActiveAnalysisEntriesModelA.Entries,
            analysisEntriesLiveModel.Entries,
            schedulers);
        var layoutA = new PreferredDataBoxLayoutForViewPort(ViewPort.A,systemStateModel, analysisViewModeModel, settingsModel, metricRegistryModel);
        _databoxSlotsA = new (_allAnalysisEntriesA,layoutA);

        //DataboxesViewport B
        _allAnalysisEntriesB = new (ViewPort.B,systemStateModel,
            analysisPlaybackModel.ActiveAnalysisEntriesModelB.Entries,
            analysisEntriesLiveModel.Entries,
            schedulers);
        var layoutB = new PreferredDataBoxLayoutForViewPort(ViewPort.B,systemStateModel, analysisViewModeModel, settingsModel, metricRegistryModel);
        _databoxSlotsB = new (_allAnalysisEntriesB,layoutB);
    }

    public IObservableList<Ref<IAnalysisEntry>> DataboxesAllEntriesA => _allAnalysisEntriesA.AllEntries;

    public IObservableList<Ref<IAnalysisEntry>> DataboxesAllEntriesB => _allAnalysisEntriesB.AllEntries;

    public void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            // Only _cds is disposed here; the per-viewport entry lists and slot objects are not
            // added to it.
            _cds.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public void SaveDataBoxLayout(int dataBoxIndex, ViewPort viewport, DataBoxType dataBoxType,
        string? subView = null, CardsLayoutEnum? metricsCardsLayout = null,
        List<AnalysisEntryMetrics>? metrics = null, List<ISeriesGraphFilterVM>? filters = null)
    {
        var systemState = _systemStateModel.SystemState;
        // Layouts are stored only in Capture (live) or Playback, the two states with a data box mode;
        // selections made in any other state are dropped.
        if (!systemState.IsAnyOf(SystemStateEnum.Capture, SystemStateEnum.Playback))
            return;
        
        var dataBoxMode = PreferredDataBoxLayoutForViewPort.GetDataBoxMode(systemState);
        // Activities and metrics are kept as their string forms, so renaming an enum member
        // orphans saved layout entries.
        var layoutMetricsEntry = metrics?
            .Select(static s => new DataBoxLayoutMetricsEntry
            {
                Activity = s.Activity.ToString(),
                Metrics = s.Metrics.Select(static b => b.ToString()).ToList()
            }).ToList();
        var layoutFiltersEntry = filters?.Select(static s => new DataBoxLayoutFiltersEntry
        {
            DataBoxType = s.DataBoxType,
            Description = s.Description,
            IsChecked = s.IsChecked,
            SeriesIndex = s.SeriesIndex,
        }).ToList();
        // Uses the latest view mode at the time of saving, so the entry is keyed by view mode,
        // data box mode, viewport and slot index.
        var dataBoxLayoutEntry = new DataBoxLayoutEntry(_analysisViewModeModel.AnalysisViewMode.Latest(),
            dataBoxMode, (int)viewport,
            dataBoxIndex, dataBoxType, subView, 
            metricsCardsLayout,
            layoutMetricsEntry,
            layoutFiltersEntry);

        // Writes to disk only when the layout reports a change, which avoids rewriting settings
        // for a repeated selection.
        if (_settingsModel.Gui.Layout.SetDataBoxSelection(dataBoxLayoutEntry))
            _settingsModel.Gui.Save();
    }

    /// <summary>
    /// Only viewports A and B are supported; any other value throws.
    /// </summary>
    public IObservable<Ref<AnalysisEntryAndPreferences?>> GetDataBoxEntry(ViewPort viewPort, int i) => viewPort switch
    {
        ViewPort.A => _databoxSlotsA.GetAnalysisEntryAndPreferencesForSlot(i),
        ViewPort.B => _databoxSlotsB.GetAnalysisEntryAndPreferencesForSlot(i),
        _ => throw new ArgumentOutOfRangeException(nameof(viewPort), viewPort, null)
    };
}
