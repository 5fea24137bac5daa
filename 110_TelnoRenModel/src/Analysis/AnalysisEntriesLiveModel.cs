/*
 * Keeps a live list of analysis entries, built from a live analysis source and a sensor plate
 * version source. The list starts with one empty entry. Each combined emission of the pressure pad
 * view, the centre-of-pressure analysis and the plate version then replaces the single
 * pressure-and-stance entry. Entries removed from the list are disposed, and disposing this model
 * ends the whole pipeline.
 */
namespace TelnoRen.Model.Analysis
{
    using DynamicData;
    using MelraLin.Collect.Core.SensorPlate.Versions;
    using TelnoRen.Model.Analysis.DataViews.Interfaces;
    using TelnoRen.Model.Analysis.Entries;
    using TelnoRen.Model.Analysis.Live;
    using TelnoRen.Model.Interfaces;
    using TelnoRen.Model.Interfaces.Analysis;
    using System;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Threading;

    public class AnalysisEntriesLiveModel : IAnalysisEntriesModel, IDisposable
    {
        private readonly CompositeDisposable _cd = new CompositeDisposable();
        public AnalysisEntriesLiveModel(
                   AnalysisLiveModel analysisLiveModel, ISensorPlateVersionModel sensorPlateVersionModel)
        {
            if (analysisLiveModel == null)
            {
                throw new ArgumentNullException(nameof(analysisLiveModel));
            }

            // Create runs this lambda for each subscriber, and AsObservableList below subscribes
            // once, so one backing list is built. The subscription the lambda returns is disposed
            // when that list's subscription ends.
            var obsEntries = ObservableChangeSet.Create<AnalysisEntryWithToken>(s =>
            {
                // Each subscription starts from a known state with the empty entry first, ahead of
                // any live entry.
                s.Clear();
                s.Add(new AnalysisEntryWithToken(
                    new AnalysisEntryEmpty(),
                    CancellationToken.None));

                // CombineLatest emits nothing until all three sources have produced a value; after
                // that, any one of them emitting rebuilds the live entry.
                return analysisLiveModel.PressurePadView
                    .CombineLatest(analysisLiveModel.CenterOfPressureAnalysis, sensorPlateVersionModel.SensorPlateVersion, (ppView, mpView, sensorPlateVersion) => new
                    {
                        ppView,
                        mpView,
                        sensorPlateVersion
                    }).Subscribe(v =>
                    {
                        // Each emission removes the existing pressure-and-stance entry, and a
                        // non-null centre-of-pressure view adds its replacement, so the list holds
                        // at most one such entry.
                        var toRemove = s.Items.FirstOrDefault(f => f.AnalysisEntry is AnalysisEntryPressureAndStanceLive);
                        if (toRemove != null)
                        {
                            s.Remove(toRemove);
                        }
                        // When the centre-of-pressure view is null, the list is left with only the
                        // entries that are not pressure-and-stance ones, such as the empty entry.
                        if (v.mpView != null)
                        {
                            s.Add(new AnalysisEntryWithToken(
                                new AnalysisEntryPressureAndStanceLive(
                                v.sensorPlateVersion,
                                v.mpView,
                                v.ppView),
                                CancellationToken.None));
                        }
                    });
            });

            // DisposeMany disposes each entry as it is removed, so a replaced pressure-and-stance
            // entry is disposed at once.
            _analysisEntries = obsEntries.DisposeMany().AsObservableList();
        }

        public IObservableList<AnalysisEntryWithToken> Entries => _analysisEntries;

        private readonly IObservableList<AnalysisEntryWithToken> _analysisEntries;
        private bool _isDisposed;

        public void Dispose()
        {
            // Repeated Dispose calls return here without disposing again.
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _cd.Dispose();
                // Ending the list's subscription also tears down the CombineLatest subscription
                // and disposes the entries still held.
                _analysisEntries.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
