/*
 * Builds, for each of the view ports A and B, an entry list from that port's playback entries and
 * the shared live entries. It also builds data box slots that combine those entries with the
 * port's preferred layout. Per-port entry lists and per-slot entry-and-preference streams are
 * exposed to callers. A user's data box choice is written into the GUI layout settings, but only
 * while the system is in Playback or Live state. Dispose releases only the disposable group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Gui;
using TelnoRen.Model.Analysis.Entries;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Gui;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes;
using static MelraLin.Utils.Extensions.ObservableExtensions;

namespace TelnoRen.Model.Gui;

public class DataboxBusinessLogic : IDisposable
{
    private readonly AllAnalysisEntriesForViewPort _allAnalysisEntriesA;
    private readonly AllAnalysisEntriesForViewPort _allAnalysisEntriesB;

    private readonly DataBoxSlots _databoxSlotsA;
    private readonly DataBoxSlots _databoxSlotsB;

    /// <summary>
    /// Disposed once, in Dispose; guarded by _isDisposed.
    /// </summary>
    private readonly DisposableGroup               _cds = new();
    private readonly ISettingsModel                _settingsModel;
    private readonly IAnalysisViewModeModel        _analysisViewModeModel;
    private readonly ISystemStateModel             _systemStateModel;

    private bool _isDisposed;

    public DataboxBusinessLogic(IAnalysisPlaybackModel analysisPlaybackModel,
                                AnalysisEntriesLiveModel analysisEntriesLiveModel,
                                ISystemStateModel systemStateModel,
                                ISettingsModel settingsModel,
                                IAnalysisViewModeModel analysisViewModeModel,
                                ISchedulers schedulers,
                                IMetricRegistryModel metricRegistryModel)
    {
        // These two models are only passed on to the per-port objects, not stored, so they are
        // checked here.
        ArgumentNullException.ThrowIfNull(analysisEntriesLiveModel);
        ArgumentNullException.ThrowIfNull(metricRegistryModel);

        _settingsModel = settingsModel??throw new ArgumentNullException(nameof(settingsModel));
        _analysisViewModeModel = analysisViewModeModel ?? throw new ArgumentNullException(nameof(analysisViewModeModel));
        _systemStateModel = systemStateModel ?? throw new ArgumentNullException(nameof(systemStateModel));

        // Port A takes the playback model's A entries plus the live entries; port B below mirrors
        // this with the B entries, so both ports share one live source.
        _allAnalysisEntriesA = new AllAnalysisEntriesForViewPort(ViewPort.A,
                                                                 systemStateModel,
                                                                 analysisPlaybackModel.ActiveAnalysisEntriesModelA.Entries,
                                                                 analysisEntriesLiveModel.Entries,
                                                                 schedulers);

        // Each port's layout is built from system state, view mode, settings and the metric
        // registry, and DataBoxSlots matches it against that port's entries.
        var layoutA = new PreferredDataBoxLayoutForViewPort(ViewPort.A, systemStateModel, analysisViewModeModel, settingsModel, metricRegistryModel);
        _databoxSlotsA = new DataBoxSlots(_allAnalysisEntriesA, layoutA);

        _allAnalysisEntriesB = new AllAnalysisEntriesForViewPort(ViewPort.B,
                                                                 systemStateModel,
                                                                 analysisPlaybackModel.ActiveAnalysisEntriesModelB.Entries,
                                                                 analysisEntriesLiveModel.Entries,
                                                                 schedulers);

        var layoutB = new PreferredDataBoxLayoutForViewPort(ViewPort.B, systemStateModel, analysisViewModeModel, settingsModel, metricRegistryModel);
        _databoxSlotsB = new DataBoxSlots(_allAnalysisEntriesB, layoutB);
    }

    public IObservableList<Ref<IAnalysisEntry>> DataboxesAllEntriesA => _allAnalysisEntriesA.AllEntries;
    public IObservableList<Ref<IAnalysisEntry>> DataboxesAllEntriesB => _allAnalysisEntriesB.AllEntries;


    public void Dispose()
    {
        // Repeated calls return early, so the group is disposed at most once.
        if (_isDisposed)
            return;

        try
        {
            _cds.Dispose();
        }
        finally
        {
            // Set in finally, so even if disposing the group throws, later calls do not try again.
            _isDisposed = true;
        }
    }

    public void SaveDataBoxLayout(int                                          dataBoxIndex,
                                  ViewPort                                     viewport,
                                  DataBoxType                        dataBoxType,
                                  string?                                      subView            = null,
                                  CardsLayoutEnum?                             metricsCardsLayout = null,
                                  List<AnalysisEntryMetrics>?                  metrics            = null,
                                  List<ISeriesGraphFilterVM>?  filters            = null)
    {
        // In any other system state the call returns without saving anything.
        var isValid = _systemStateModel.SystemState.IsAnyOf(SystemStateEnum.Playback, SystemStateEnum.Live);
        if (!isValid)
            return;

        // The box mode comes from the same system state checked above and is stored in the layout
        // entry.
        var dataBoxMode = PreferredDataBoxLayoutForViewPort.GetDataBoxMode(_systemStateModel.SystemState);

        // A null metrics list stays null rather than becoming empty; each activity and each metric
        // is stored as its ToString text.
        var metricsList = metrics?.Select(s => new DataBoxLayoutMetricsEntry
                                          {
                                              Activity = s.Activity.ToString(),
                                              Metrics = s.Metrics.Select(b => b.ToString()).ToList()
                                          }).ToList();

        // Filters are copied field by field into settings entries; a null filters list likewise
        // stays null.
        var filtersList = filters?.Select(s => new DataBoxLayoutFiltersEntry()
                                          {
                                              DataBoxType = s.DataBoxType,
                                              Description = s.Description,
                                              IsChecked = s.IsChecked,
                                              SeriesIndex = s.SeriesIndex
                                          }).ToList();

        // The entry uses the latest view mode value and stores the viewport as its integer value.
        var entry = new DataBoxLayoutEntry(_analysisViewModeModel.AnalysisViewMode.Latest(),
                                           dataBoxMode,
                                           (int)viewport,
                                           dataBoxIndex,
                                           dataBoxType,
                                           subView,
                                           metricsCardsLayout,
                                           metricsList,
                                           filtersList);

        // Settings are written to storage only when SetDataBoxSelection returns true.
        if (_settingsModel.Gui.Layout.SetDataBoxSelection(entry))
            _settingsModel.Gui.Save();
    }

    public IObservable<Ref<AnalysisEntryAndPreferences>> GetDataBoxEntry(ViewPort viewPort, int i)
    {
        // Any viewport other than A or B throws; the slot index is passed on without being checked
        // here.
        return viewPort switch
        {
            ViewPort.A => _databoxSlotsA.GetAnalysisEntryAndPreferencesForSlot(i),
            ViewPort.B => _databoxSlotsB.GetAnalysisEntryAndPreferencesForSlot(i),
            _          => throw new ArgumentOutOfRangeException(nameof(viewPort), viewPort, null)
        };
    }
}
