/*
 * Runs KCS analysis of a recorded playback each time the chosen activity or the user weight
 * changes, and publishes the latest results and a busy flag as observables. The plate views,
 * layout, sensor plate version, synchronized view, settings and KCS API are fixed at construction;
 * only activity and weight vary. Each combined pair builds fresh AnalysisParameters and a fresh
 * provider from KcsAnalysisProviderFactory.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.Utils;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Extensions.ObservableSelect;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Analysis.Data;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Torbetro;
using TelnoRen.Model.Interfaces.Analysis.Data;
using TelnoRen.Utilities;
using UnitsNet;

namespace TelnoRen.Model.Analysis.Torbetro.KineticCore
{
    internal sealed class TorbetroKcsAnalysis : ITorbetroKcsAnalysis
    {
        private readonly IReadOnlyList<IForcePlateView> _forcePlateViews;
        private readonly DeviceLayoutSetting _deviceLayoutSetting;
        private readonly ISensorPlateVersion _sensorPlateVersion;
        private readonly ISynchronizedForcePlatesView _synchronizedForcePlatesView;
        private readonly ISettingsModel _settingsModel;
        private readonly ITorbetroKcsApi _torbetroKcsApi;
        private readonly IObservable<bool> _isBusyObs;

        public TorbetroKcsAnalysis(
            INonBlockingObservable<ActivityEnum> activity,
            IReadOnlyList<IForcePlateView> forcePlateViews,
            DeviceLayoutSetting deviceLayoutSetting,
            ISensorPlateVersion sensorPlateVersion,
            ISynchronizedForcePlatesView synchronizedForcePlatesView,
            INonBlockingObservable<Mass?> userWeight,
            ISettingsModel settingsModel,
            ISchedulers schedulers,
            ITorbetroKcsApi torbetroKcsApi)
        {
            _forcePlateViews = forcePlateViews;
            _deviceLayoutSetting = deviceLayoutSetting;
            _sensorPlateVersion = sensorPlateVersion;
            _synchronizedForcePlatesView = synchronizedForcePlatesView;
            _settingsModel = settingsModel;
            _torbetroKcsApi = torbetroKcsApi;

            // CombineLatest waits until both activity and weight have produced a value, then
            // re-runs on every change of either. ObserveOn moves the analysis to the default
            // scheduler. Replay(1) gives late subscribers the last result, and RefCount connects
            // on the first subscriber and disconnects after the last one leaves. The out argument
            // of SelectWithBusyState supplies the observable exposed as IsBusy.
            AnalysisResults = activity
                .CombineLatest(userWeight, (act, weight) => (act, weight))
                .ObserveOn(schedulers.Default)
                .SelectWithBusyState(res => GetKcsAnalysisResults(res.act, res.weight), out _isBusyObs)
                .Replay(1)
                .RefCount();
        }

        public IObservable<bool> IsBusy => _isBusyObs;
        public IObservable<IAnalysisResults> AnalysisResults { get; }

        private AnalysisResults GetKcsAnalysisResults(ActivityEnum activityEnum, Mass? userWeight)
        {
            // The two-plate flag is true only when exactly two plate views were supplied.
            var analysisParameters = new AnalysisParameters(activityEnum, _forcePlateViews.Count == 2, userWeight);
            try
            {
                var kcsAnalysisProvider = KcsAnalysisProviderFactory.CreateAnalysisProvider(analysisParameters, _torbetroKcsApi);
                return kcsAnalysisProvider.AnalyzePlayback(_forcePlateViews, _deviceLayoutSetting, _sensorPlateVersion, _synchronizedForcePlatesView, _settingsModel);
            }
            catch (Exception ex)
            {
                // Any failure, whether from creating the provider or from the analysis itself, is
                // logged with the parameters and turned into an empty result. The results stream
                // therefore keeps going instead of ending with an error.
                Log.Analysis.Warn(ex, $"KCS analysis failed for parameters: {analysisParameters}");
            }
            
            // Return empty result if anything fails
            return new AnalysisResults(analysisParameters);
        }
    }
}
