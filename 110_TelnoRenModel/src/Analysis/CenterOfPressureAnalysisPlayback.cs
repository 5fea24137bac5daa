/*
 * Publishes the center-of-pressure view for a recorded take and recomputes it each time the base
 * stance changes. The constructor maps every base stance emission through Analyze, which chooses
 * one analysis from the sensor plate type, the Torbetro results and how many force and pressure
 * views the take has. Replay(1) with RefCount shares a single upstream subscription among
 * subscribers and hands late subscribers the most recent view. Dispose only sets a flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.Force;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using TelnoRen.Model.Interfaces.Analysis.FootPrints;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Services.Logging;

namespace TelnoRen.Model.Analysis
{
    public class CenterOfPressureAnalysisPlayback : ICenterOfPressureAnalysis, IDisposable
    {
        #region Properties
        /// <summary>
        /// Emits None when the analysis throws or no supported plate layout matches, otherwise the
        /// view for the latest base stance.
        /// </summary>
        public INonBlockingObservable<Optional<ICenterOfPressureView>> CenterOfPressure { get; }
        #endregion // Properties

        #region Constructors
        public CenterOfPressureAnalysisPlayback(
            IBaseStanceAnalysisPlayback baseStance,
            ITakeDataView dataView,
            ITorbetroForceAnalysis? forceAnalysisResult, // Can be null
            IStanceAnalysisPlayback stanceAnalysis)
        {
            CenterOfPressure = baseStance.BaseStance
                .Select(bs =>
                {
                    // A failed analysis gives None for this base stance only, so later base
                    // stance changes are still analysed.
                    try
                    {
                        // A base stance without a value is passed on as null, and missing force
                        // analysis results become null, which rules out the Torbetro branch.
                        return Analyze(
                            bs.ValueOrDefault(),
                            stanceAnalysis,
                            dataView.SensorPlateVersion,
                            dataView.PressurePad,
                            dataView.ForceWithLayout,
                            forceAnalysisResult?.Results.ValueOrDefault(),
                            dataView.DeviceLayout,
                            dataView.IsLeftHanded);
                    }
                    catch (Exception e)
                    {
                        Log.Model.Warn(e, "Failed to create CenterOfPressureView");
                        return Optional<ICenterOfPressureView>.None;
                    }
                })
                .Catch<Optional<ICenterOfPressureView>, Exception>(e =>
                {
                    // An error of the base stance source ends the sequence, so after this fallback
                    // no further base stance changes are analysed.
                    Log.Model.Warn(e, "Failed to create CenterOfPressureView");
                    return Observable.Return(Optional<ICenterOfPressureView>.None);
                })
                .Replay(1)
                .RefCount().CastToNonBlocking();
        }
        #endregion // Constructors

        #region CenterOfPressureAnalysis
        /// <summary>
        /// The checks run in a fixed order: baseball plate with Torbetro results, exactly two force
        /// views, pressure pad with one force view, pressure pad alone, one force view alone,
        /// otherwise None. For example, a non-baseball plate with a pressure pad and one force view
        /// takes the third branch and matches force samples against the stance playback samples.
        /// </summary>
        public static Optional<ICenterOfPressureView> Analyze(
            IStanceInfo? baseStance,
            IStanceAnalysisPlayback stanceAnalysis,
            ISensorPlateVersion sensorPlateVersion,
            IPressurePadView? ppView,
            IReadOnlyList<IForcePlateView?>? fpViewList,
            List<TorbetroForceAnalysisResult>? forceAnalysisResult,
            DeviceLayoutSetting? deviceLayout,
            bool isLeftHanded)
        {
            // Checked before the baseball branch, so a null list throws even when Torbetro results
            // would be used.
            if (fpViewList == null) throw new ArgumentNullException(nameof(fpViewList));

            // Baseball plates with Torbetro results take priority over every force and pressure
            // layout below.
            if (sensorPlateVersion is BaseballSensorPlateVersion baseballSensorPlateVersion && forceAnalysisResult != null)
            {
                // Only this branch and the two-plate branch need the device layout; the others
                // ignore it.
                if (deviceLayout == null)
                    throw new ArgumentNullException(nameof(deviceLayout), "Torbetro CoP requires a device layout");

                return CenterOfPressureAnalysisTorbetro.Analyze(
                    baseballSensorPlateVersion,
                    forceAnalysisResult,
                    baseStance,
                    deviceLayout,
                    isLeftHanded);
            }

            // Exactly two force views always use the dual-force analysis, even when a pressure pad
            // exists. Three or more views fall through to the pressure-only branch if there is a
            // pressure pad, else to None.
            if (fpViewList!.Count == 2)
            {
                if (deviceLayout == null)
                    throw new ArgumentNullException(nameof(deviceLayout), "Dual force CoP requires a device layout");
                // A two-plate take whose plate version is not dual force throws here; in the
                // constructor that exception becomes None for this base stance.
                if (!(sensorPlateVersion is DualForceSensorPlateVersion dualForceSensorPlateVersion))
                    throw new ArgumentException("Sensor plate must be a dual force type to support CoP analysis of multiple forceplates",
                        nameof(sensorPlateVersion))
                        .AddVar(() => sensorPlateVersion);

                return CenterOfPressureAnalysisDualForce.Analyze(
                    dualForceSensorPlateVersion,
                    fpViewList,
                    baseStance,
                    deviceLayout,
                    isLeftHanded);
            }

            // A null entry in the list reaches the force analysis as a null view, which returns
            // the empty view.
            if (ppView != null && fpViewList!.Count == 1)
            {
                return CenterOfPressureAnalysisForceAndPressure.Analyze(
                    sensorPlateVersion,
                    fpViewList.First()!,
                    baseStance,
                    stanceAnalysis.Samples,
                    isLeftHanded);
            }

            // Reached with zero or three or more force views; the CoP then comes only from the
            // stance samples and the pressure pad's layout, and the force views are not used.
            if (ppView != null)
            {
                return CenterOfPressureAnalysisPressure.Analyze(
                    sensorPlateVersion,
                    baseStance,
                    stanceAnalysis.Samples,
                    ppView.PhysicalLayoutRect,
                    isLeftHanded);
            }

            // Without a pressure pad no stance samples are passed, so every CoP sample has no
            // stance.
            if (fpViewList!.Count == 1)
            {
                return CenterOfPressureAnalysisForceAndPressure.Analyze(
                    sensorPlateVersion,
                    fpViewList.First()!,
                    baseStance,
                    null, // No stance checking for analysis
                    isLeftHanded);
            }

            // No pressure pad and zero or three or more force views, with no Torbetro results for
            // a baseball plate.
            return Optional<ICenterOfPressureView>.None;
        }
        #endregion // CenterOfPressureAnalysis

        #region Disposable
        private bool _isDisposed;

        /// <summary>
        /// Later calls return at the guard; disposing does not touch the CenterOfPressure stream.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) return;
            try
            {
            }
            finally
            {
                _isDisposed = true;
            }
        }
        #endregion // Disposable
    }
}
