/*
 * Exposes a playback CoP result as an observable that is recomputed whenever the phase-stance
 * results change. It also exposes a busy flag that combines its own work with the phase-stance
 * analysis. Each new phase-stance value goes to the static Analyze, which picks a view by the
 * take's hardware. Two or more force plates go to the dual or N-plate factory methods; otherwise a
 * pressure pad with or without a single plate is used, then a single plate alone, and otherwise
 * nothing. Failures in a computation are logged and become an empty Optional, and the latest
 * result is replayed to late subscribers after a leading None.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData.Kernel;
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.CenterOfPressure;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using TelnoRen.Model.Interfaces.Analysis.Stance;
using TelnoRen.Utilities.Geometry;

namespace TelnoRen.Model.Analysis.CenterOfPressure;

/// <summary>
/// Analysis object that calculates CenterOfPressureView on demand
/// </summary>
public sealed class CenterOfPressureAnalysisPlayback : ICenterOfPressureAnalysis, IDisposable
{
    private bool _isDisposed;
    private readonly BehaviorSubject<bool> _isBusySubject = new BehaviorSubject<bool>(false);

    public CenterOfPressureAnalysisPlayback(
        IPhaseStanceAnalysisPlayback phaseStance,
        ITakeDataView dataView,
        IStanceAnalysisPlayback stanceAnalysis,
        ICenterOfPressureViewFactory viewFactory)
    {
        // Busy whenever either this analysis or the phase-stance analysis is working;
        // DistinctUntilChanged passes on only real transitions.
        IsBusy = _isBusySubject
            .CombineLatest(phaseStance.IsBusy, (busy, phaseBusy) => busy || phaseBusy)
            .DistinctUntilChanged();

        // Replay(1).RefCount shares one computation among all subscribers and hands the latest
        // view to late subscribers. StartWith gives each subscriber a None first, before any
        // computed value.
        CenterOfPressure = phaseStance.PhaseStances
            .Select(bs =>
            {
                try
                {
                    // The flag is raised before each computation and lowered in the finally block,
                    // so an analysis that throws does not leave it stuck at true.
                    _isBusySubject.OnNext(true);
                    return Analyze(bs.ValueOrDefault(), stanceAnalysis, dataView, viewFactory);
                }
                catch (Exception e)
                {
                    // Errors from one computation become None here, so the stream stays alive for
                    // later phase-stance values.
                    Log.Model.Warn(e, "Failed to create CenterOfPressureView");
                    return Optional<ICenterOfPressureView>.None;
                }
                finally
                {
                    _isBusySubject.OnNext(false);
                }
            })
            .Catch<Optional<ICenterOfPressureView>, Exception>(
                e =>
                {
                    // This handler only sees errors from the upstream phase-stance stream itself,
                    // and after it the sequence ends with a single None.
                    Log.Model.Warn(e, "Failed to create CenterOfPressureView");
                    return Observable.Return(Optional<ICenterOfPressureView>.None);
                })
            .Replay(1)
            .RefCount()
            .StartWith(Optional<ICenterOfPressureView>.None)
            .CastToNonBlocking();
    }

    public INonBlockingObservable<Optional<ICenterOfPressureView>> CenterOfPressure { get; }

    public IObservable<bool> IsBusy { get; }

    public void Dispose()
    {
        // Repeated calls are ignored; setting the flag in finally marks the object disposed even
        // if disposing the subject throws.
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _isBusySubject.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// From a take (high speed video + synchronized force data + device setup information), determine where the
    /// Center of Pressure occurred at each sample in the video.
    /// </summary>
    /// <remarks>
    /// TakeDataView -> foot position
    /// Synchronized force data ->  force applied to each set of forceplates
    /// CenterOfPress need to take both of those into account to create a CenterOfPressureView.
    /// Each force point applies force from a different location on the foot.
    /// The overall effect of the force is like a single force of the total applied to the position that includes all the force points together
    /// </remarks>
    public static Optional<ICenterOfPressureView> Analyze(IPhaseStanceAnalysisResult? phaseStanceAnalysisResult, IStanceAnalysisPlayback stanceAnalysis, ITakeDataView dataView, ICenterOfPressureViewFactory viewFactory)
    {
        // A missing force layout list is treated as a caller error and throws, while a missing
        // sensor plate version below yields None.
        if (dataView.ForceWithLayout == null)
        {
            throw new ArgumentNullException(nameof(dataView.ForceWithLayout));
        }

        var dataViewSensorPlateVersion = dataView.SensorPlateVersion;
        if (dataViewSensorPlateVersion == null)
        {
            return Optional<ICenterOfPressureView>.None;
        }

        // The multi-plate path needs both at least two force layouts and a synchronized force
        // view; otherwise control falls through to the pressure and single-plate checks.
        if (dataView.ForceWithLayout.Count >= 2 && dataView.SynchronizedForceView != null)
        {
            // Compute a fallback rect once so the empty view can still carry plate geometry, but never let a
            // throw here escape and lose the whole view.
            RectWithUnits rect;
            // The layout is required here, and this throw sits outside the try block below, so it
            // escapes to the caller.
            if (dataView.DeviceLayout == null)
            {
                throw new ArgumentNullException(nameof(dataView.DeviceLayout), "Multi-plate force CoP requires a device layout");
            }
            try
            {
                rect = dataView.DeviceLayout.GetRectGlobalAllDevices(dataViewSensorPlateVersion);
                // A default rect is only logged; the value is still used for any fallback view.
                if (rect == default(RectWithUnits))
                {
                    Log.Analysis.Warn("Fallback layout rect is default (layout has no device geometry); an empty center-of-pressure fallback view cannot carry plate geometry");
                }
            }
            catch (Exception ex)
            {
                Log.Analysis.Warn(ex, "Failed to precompute layout rect for the empty center-of-pressure fallback view");
                // A failed rect lookup falls back to an empty rect instead of aborting the whole
                // analysis.
                rect = RectWithUnits.Empty;
            }

            // The dual-force check comes first, so a version implementing both interfaces takes
            // this path.
            if (dataViewSensorPlateVersion is IDualForceSensorPlateVersion twoDataViewSensorPlateVersion)
            {
                try
                {
                    return viewFactory.CreateDualForceAnalysisPlayback(
                    phaseStanceAnalysisResult,
                    twoDataViewSensorPlateVersion,
                    dataView.DeviceLayout,
                    dataView.IsLeftHanded,
                    dataView.SynchronizedForceView.Samples);
                }
                catch (Exception ex)
                {
                    Log.Analysis.Error(ex, "Failed to create dual force analysis view");
                    // A factory failure returns an empty view that still carries the layout rect,
                    // rather than None.
                    return Optional.Some<ICenterOfPressureView>(CenterOfPressureView.CreateEmpty(rect, dataView.IsLeftHanded));
                }
            }

            if (dataViewSensorPlateVersion is IMultiForceSensorPlateVersion multiDataViewSensorPlateVersion)
            {
                try
                {
                    return viewFactory.CreateNForceAnalysisPlayback(
                        phaseStanceAnalysisResult,
                        multiDataViewSensorPlateVersion,
                        dataView.DeviceLayout,
                        dataView.IsLeftHanded,
                        dataView.SynchronizedForceView.Samples);
                }
                catch (Exception ex)
                {
                    Log.Analysis.Error(ex, "Failed to create N-force analysis view");
                    return Optional.Some<ICenterOfPressureView>(CenterOfPressureView.CreateEmpty(rect, dataView.IsLeftHanded));
                }
            }

            // A version matching neither interface throws, with the version attached to the
            // exception data.
            throw new ArgumentException("Sensor plate must be a dual force or multi-force type to support CoP analysis of multiple forceplates", nameof(dataViewSensorPlateVersion))
                .AddData(dataViewSensorPlateVersion, "dataViewSensorPlateVersion");
        }

        // A pressure pad with exactly one force plate combines both sources; a pad with any other
        // plate count falls to the pressure-only view. That includes two or more plates without a
        // synchronized force view.
        if (dataView.PressurePad != null && dataView.ForceWithLayout.Count == 1)
        {
            return Optional.Some(viewFactory.CreateForceAndPressureAnalysis(
                dataViewSensorPlateVersion,
                dataView.ForceWithLayout[0],
                phaseStanceAnalysisResult,
                stanceAnalysis.Samples,
                dataView.IsLeftHanded));
        }
        else if (dataView.PressurePad != null)
        {
            return Optional.Some(viewFactory.CreatePressureAnalysisPlayback(
                dataViewSensorPlateVersion,
                phaseStanceAnalysisResult,
                stanceAnalysis.Samples,
                dataView.PressurePad.SensitiveAreaRect,
                dataView.IsLeftHanded));
        }

        // A single plate without a pressure pad uses the same factory method, called without
        // stance samples.
        if (dataView.ForceWithLayout.Count == 1)
        {
            return Optional.Some(viewFactory.CreateForceAndPressureAnalysis(
                dataViewSensorPlateVersion,
                dataView.ForceWithLayout[0],
                phaseStanceAnalysisResult,
                dataView.IsLeftHanded));
        }

        // No pressure pad and zero plates, or several plates without a synchronized view, yields
        // None.
        return Optional<ICenterOfPressureView>.None;
    }
}
