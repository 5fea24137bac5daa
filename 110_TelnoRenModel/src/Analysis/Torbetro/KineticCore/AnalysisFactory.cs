/*
 * Builds analysis objects from a take's data view, passing the single KCS API instance received at
 * construction to each KCS analysis it creates.
 */
using HardwareInformation;
using static HardwareInformation.Information.CPU;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using TelnoRen.Model.Analysis.CenterOfPressure;
using TelnoRen.Model.Analysis.Data;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Torbetro;

namespace TelnoRen.Model.Analysis.Torbetro.KineticCore
{
    /// <summary>
    /// Factory for TorbetroKcsAnalysis.
    /// </summary>
    public sealed class AnalysisFactory : IAnalysisFactory
    {
        private readonly ITorbetroKcsApi _torbetroKcsApi;

        public AnalysisFactory(ITorbetroKcsApi torbetroKcsApi)
        {
            // Rejects a null API at construction, so the failure surfaces here rather than inside
            // a created analysis.
            _torbetroKcsApi = torbetroKcsApi ?? throw new ArgumentNullException(nameof(torbetroKcsApi));
        }

        public ITorbetroKcsAnalysis CreateTorbetroKcsAnalysis(ITakeDataView dataView, ISettingsModel settingsModel, ISchedulers schedulers)
        {
            // Only dataView is checked here; settingsModel and schedulers are passed on as given.
            ArgumentNullException.ThrowIfNull(dataView, nameof(dataView));

            // Unpacks the view into its separate parts instead of passing the view itself.
            return new TorbetroKcsAnalysis(
                dataView.Activity,
                dataView.ForceWithLayout,
                dataView.DeviceLayout,
                dataView.SensorPlateVersion,
                dataView.SynchronizedForceView,
                dataView.UserWeight,
                settingsModel,
                schedulers,
                _torbetroKcsApi);
        }

        public ICenterOfPressureAnalysis CreateCenterOfPressureAnalysisPlayback(
            ITakeDataView dataView,
            IBaseStanceAnalysisPlayback baseStance,
            IStanceAnalysisPlayback stance)
        {
            // Uses neither the KCS API nor the schedulers, and each call creates a new
            // CenterOfPressureViewFactory. The constructor takes baseStance before dataView,
            // unlike this method's parameter order.
            return new CenterOfPressureAnalysisPlayback(baseStance, dataView, stance, new CenterOfPressureViewFactory());
        }
    }
}
