/*
 * Publishes the live list of analysis entries, built from two merged sources. One is an owned
 * empty entry that is always present. The other is created anew for each subscriber: it combines
 * the latest pressure pad view, centre-of-pressure analysis, stance analyser and sensor plate
 * layout. Each time any of these emits, it replaces its single entry with a new
 * pressure-and-stance entry. Dispose tears down the resulting list.
 */
using System;
using System.Reactive.Linq;
using DynamicData;
using TelnoRen.Model.Analysis.Live;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;

namespace TelnoRen.Model.Analysis.Entries;

public sealed class AnalysisEntriesLiveModel: IAnalysisEntriesModel, IDisposable
{
    /// <summary>
    /// Holds the empty entry plus at most one live entry, and disposes each entry's Ref once it
    /// leaves the list.
    /// </summary>
    private readonly IObservableList<Ref<IAnalysisEntry>> _analysisEntries;
    private readonly DisposableGroup _cd = new();
    private bool _isDisposed;

    public AnalysisEntriesLiveModel(
        AnalysisLiveModel analysisLiveModel,
        IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel,
        ISensorPlateLayoutSettingsModel sensorPlateLayoutSettingsModel,
        ISportActivityModel sportActivityModel)
    {
        ArgumentNullException.ThrowIfNull(analysisLiveModel);
        ArgumentNullException.ThrowIfNull(activeSensorPlateLayoutModel);
        ArgumentNullException.ThrowIfNull(sensorPlateLayoutSettingsModel);

        var source = new SourceList<Ref<IAnalysisEntry>>();

        // always initial empty,
        // this make sure we start over with the calculations
        source.Add(Ref.Own<IAnalysisEntry>(new AnalysisEntryEmpty()));

        // Create runs this lambda for each subscriber and disposes the returned subscription when
        // that subscriber unsubscribes; CombineLatest emits only once all four sources have
        // produced a value.
        var sourceEntries = ObservableChangeSet.Create<Ref<IAnalysisEntry>>(subscribe =>
        {
            var subscription =
                analysisLiveModel.PressurePadView
                    .CombineLatest(
                        analysisLiveModel.CenterOfPressureAnalysis,
                        analysisLiveModel.StanceAnalyser,
                        activeSensorPlateLayoutModel.SensorPlateVersionWithLayoutLive,
                        (ppView, copAnalysis, stanceAnalyser, versionWithLayout) =>
                            (ppView,  copAnalysis, stanceAnalyser, versionWithLayout))
                    .Subscribe(values =>
                    {
                        // When the analysis, the analyser or the layout is null, the live part is
                        // emptied and only the empty entry remains; the pressure pad view is not
                        // checked.
                        if (values.copAnalysis == null
                            || values.stanceAnalyser == null
                            || values.versionWithLayout == null)
                        {
                            subscribe.Clear();
                            return;
                        }

                        // Clearing and adding inside one Edit sends subscribers a single change
                        // set that swaps the old live entry for the new one.
                        subscribe.Edit(sourceList =>
                            {
                                sourceList.Clear();
                                Ref<IAnalysisEntry> selectedAnalysis = ((IAnalysisEntry)new AnalysisEntryPressureAndStanceLive(values.versionWithLayout, values.copAnalysis, values.stanceAnalyser, values.ppView, sportActivityModel)).Own();
                                sourceList.Add(selectedAnalysis);
                            });
                    });

            return subscription;
        });

        // Or yields the union of both sources, and DisposeMany disposes each removed Ref,
        // including every replaced live entry; AsObservableList keeps the pipeline subscribed
        // until it is disposed.
        this._analysisEntries = source
            .Connect()
            .Or(sourceEntries)
            .DisposeMany()
            .AsObservableList();
    }

    public IObservableList<Ref<IAnalysisEntry>> Entries => this._analysisEntries;

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            this._cd.Dispose();
            this._analysisEntries.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
