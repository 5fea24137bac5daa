/*
 * Runs the baseball force-plate analysis on playback data each time the sport value changes and
 * keeps the latest outcome in Results. A sport other than baseball, an empty plate view
 * collection, a missing layout, a plate version that is not the baseball type, or a layout missing
 * a device all give a null result instead of an analysis. Disposing releases the sport
 * subscription.
 */
using DynamicData.Kernel;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Analysis.Force;
using MelraLin.ObvaNex.Dto;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using System;
using System.Collections.Generic;
using static TelnoRen.Model.ProgramSettings.Program;

namespace TelnoRen.Model.Analysis
{
    public class TorbetroForceAnalysis : ITorbetroForceAnalysis
    {
        private readonly IDisposable _disposable;
        private bool _isDisposed;

        public TorbetroForceAnalysis(IReadOnlyCollection<IForcePlateView> forcePlateViews, IObservable<SportEnum> sportObs, DeviceLayoutSetting deviceLayoutSetting, ISensorPlateVersion sensorPlateVersion)
        {
            // Results is overwritten on each sport emission and holds its default until the first
            // one.
            _disposable = sportObs.SubCatchLog(s => 
            {
                Results = CreateForcePlateAnalysis(forcePlateViews, s, deviceLayoutSetting, sensorPlateVersion);
            });
        }

        public Optional<List<TorbetroForceAnalysisResult>> Results { get; private set; }

        private static Optional<List<TorbetroForceAnalysisResult>> CreateForcePlateAnalysis(IReadOnlyCollection<IForcePlateView> dataView, SportEnum sport, DeviceLayoutSetting deviceLayoutSetting, ISensorPlateVersion sensorPlateVersion)
        {
            if (sport != SportEnum.Baseball || dataView.Count == 0 || deviceLayoutSetting == null)
            {
                // The null return is converted implicitly to the Optional result type.
                return null;
            }

            var torbetroVersion = sensorPlateVersion as BaseballSensorPlateVersion;
            if (torbetroVersion == null)
            {
                return null;
            }

            try
            {
                // Only a missing-device layout error is caught here; any other exception from the
                // analysis leaves this method uncaught.
                return TorbetroForceAnalysisFactory.AnalyzePlayback(dataView, deviceLayoutSetting, torbetroVersion);
            }
            catch (DeviceLayoutMissingDeviceException e)
            {
                Log.Analysis.Warn(e);
                return null;
            }
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;

            try
            {
                _disposable?.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
