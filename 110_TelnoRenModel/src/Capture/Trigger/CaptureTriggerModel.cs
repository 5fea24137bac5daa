/*
 * Merges the trigger sources of the current capture into one Trigger event, and switches the live
 * force and centre-of-pressure detectors on and off with the live analysis. Capture sources that
 * implement ITriggerSource are joined with five built-in trigger models. Each resulting source
 * gets a TriggerEntry, which forwards its Trigger events and their time to this class's Trigger
 * event. Separately, every change in the running flag or in the capture parameters re-runs
 * ActivateTriggers, which tears down and rebuilds the subscriptions that feed live data into the
 * jump-off, force-peak and COP-shift detectors. Disposing the model ends both pipelines and
 * disposes the live model and those three detectors.
 */
using DynamicData;
using MelraLin.MotionCatalyst.Contexts;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Extensions.ObservableSelect;
using MotionCatalyst.Logging;
using TelnoRen.Model.Analysis.Live;
using TelnoRen.Model.Capture;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Utilities;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using TriggerSource = MelraLin.MotionCatalyst.DomainModel.Collect.ITriggerSource;

namespace TelnoRen.Model.Capture.Trigger;

public sealed class CaptureTriggerModel : IDisposable, ICaptureTriggerModel
{
    private readonly AnalysisLiveModel _liveModel;
    private readonly JumpOffTriggerModel _jumpOffTriggerModel;
    private readonly ForcePeakTriggerModel _forcePeakTriggerModel;
    private readonly CopDistributionShiftTriggerModel _copDistributionShiftTriggerModel;
    /// <summary>
    /// Keeps the source-list pipeline alive; disposing it also disposes every TriggerEntry through
    /// DisposeMany, which unhooks their event handlers.
    /// </summary>
    private readonly IDisposable _triggersSub;
    private readonly IDisposable _analysisStartedSub;
    /// <summary>
    /// Live-data subscriptions of the three detectors; ActivateTriggers replaces them, and each
    /// stays null until its trigger is first enabled while running.
    /// </summary>
    private IDisposable? _jumpOffTriggerSub;
    private IDisposable? _forcePeakTriggerSub;
    private IDisposable? _copShiftTriggerSub;
    
    private bool _isDisposed;

    public event Action<TimeSpan?>? Trigger;

    public CaptureTriggerModel(
        ICaptureModel captureModel,
        ICurrentCaptureParametersModel currentCaptureParameters,
        AnalysisLiveModel liveModel,
        CountdownTriggerModel countdownTriggerModel,
        ManualTriggerModel manualTriggerModel,
        JumpOffTriggerModel jumpOffTriggerModel,
        ForcePeakTriggerModel forcePeakTriggerModel,
        CopDistributionShiftTriggerModel copDistributionShiftTriggerModel
    ) 
    {
        ArgumentNullException.ThrowIfNull(captureModel);
        ArgumentNullException.ThrowIfNull(currentCaptureParameters);
        ArgumentNullException.ThrowIfNull(manualTriggerModel);

        _liveModel = liveModel ?? throw new ArgumentNullException(nameof(liveModel));
        _jumpOffTriggerModel = jumpOffTriggerModel ?? throw new ArgumentNullException(nameof(jumpOffTriggerModel));
        _forcePeakTriggerModel = forcePeakTriggerModel ?? throw new ArgumentNullException(nameof(forcePeakTriggerModel));
        _copDistributionShiftTriggerModel = copDistributionShiftTriggerModel ??
            throw new ArgumentNullException(nameof(copDistributionShiftTriggerModel));

        // CombineLatest waits until both streams have produced a value, then calls
        // ActivateTriggers on every change of either; DistinctUntilChanged keeps repeated
        // identical running flags from rebuilding the subscriptions, though a new parameters value
        // still does.
        _analysisStartedSub = liveModel.IsRunning
            .DistinctUntilChanged()
            .CombineLatest(currentCaptureParameters.CurrentCaptureParameters,
                (isRunning, captureParameters) => (isRunning, captureParameters))
            .SubCatchLog(onNext: next =>
            {
                var (isRunning, captureParameters) = next;
                ActivateTriggers(isRunning, captureParameters);
            });

        // Built-in trigger models that are not capture sources; manual and countdown are here only
        // for their Trigger events, while the other three also get live data through
        // ActivateTriggers.
        var customTriggersCache = new SourceList<TriggerSource>();
        customTriggersCache.Add(manualTriggerModel);
        customTriggersCache.Add(countdownTriggerModel);
        customTriggersCache.Add(jumpOffTriggerModel);
        customTriggersCache.Add(forcePeakTriggerModel);
        customTriggersCache.Add(copDistributionShiftTriggerModel);

        // The 'as' cast turns capture sources without the trigger interface into null, which the
        // Filter drops; Or then unites them with the built-in list, and each item gets a
        // TriggerEntry that DisposeMany disposes when the item leaves the list or the subscription
        // ends.
        _triggersSub = captureModel.CaptureSources.Connect()
            .Transform(v => v as TriggerSource)
            .Filter(v => v != null)
            .Or(customTriggersCache.Connect())
            .Transform(CreateTrigger)
            .DisposeMany()
            .SubCatchLog();
    }

    /// <summary>
    /// Guarded by _isDisposed so a second call does nothing; the flag is set in finally, so the
    /// object counts as disposed even if one of the inner Dispose calls throws.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            _liveModel.Dispose();
            _jumpOffTriggerModel.Dispose();
            _forcePeakTriggerModel.Dispose();
            _copDistributionShiftTriggerModel.Dispose();
            _triggersSub.Dispose();
            _analysisStartedSub.Dispose();
            _jumpOffTriggerSub?.Dispose();
            _forcePeakTriggerSub?.Dispose();
            _copShiftTriggerSub?.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    private void ActivateTriggers(bool active, ICaptureParameters captureParameters)
    {
        // Old subscriptions are disposed first so a detector never receives the same data twice,
        // and so that stopping the analysis (active false) leaves every detector without input.
        _jumpOffTriggerSub?.Dispose();
        _forcePeakTriggerSub?.Dispose();
        _copShiftTriggerSub?.Dispose();

        if (!active) return;

        // Jump-off and force-peak detection need force data, so without a force stream neither is
        // wired; the COP-shift trigger below does not depend on it.
        if (_liveModel.ForceDataObs != null)
        {
            // A detector is wired only when the user setting enables it and the current capture
            // parameters include its flag in AvailableTriggerTypes.
            if (_liveModel.SettingsModel.Capture.UseJumpOffTrigger &&
                captureParameters.AvailableTriggerTypes.HasFlag(TriggerTypesEnum.JumpOffDetection))
            {
                _jumpOffTriggerSub = _liveModel
                    .ForceDataObs
                    .Subscribe(_jumpOffTriggerModel.DataReceived);
            }

            if (_liveModel.SettingsModel.Capture.UseForcePeakTrigger &&
                captureParameters.AvailableTriggerTypes.HasFlag(TriggerTypesEnum.ForcePeakDetection))
            {
                _forcePeakTriggerSub = _liveModel
                    .ForceDataObs
                    .Subscribe(_forcePeakTriggerModel.DataReceived);
            }
        }

        if (_liveModel.SettingsModel.Capture.UseCopDistributionShiftTrigger &&
            captureParameters.AvailableTriggerTypes.HasFlag(TriggerTypesEnum.CopDistributionShiftDetection))
        {
            // Drops analyses with no CenterOfPressure and flattens CenterOfPressure into one
            // stream of views; each view's Distribution.Values is passed as a list through
            // WhereHasValue to the detector.
            _copShiftTriggerSub = _liveModel
                .CenterOfPressureAnalysis
                .Where(o => o?.CenterOfPressure != null)
                .SelectMany(analysis => analysis.CenterOfPressure)
                .SelectOpt(copView => (IList<CopDistributionSample>?)copView.Distribution.Values)
                .WhereHasValue()
                .Subscribe(_copDistributionShiftTriggerModel.DataReceived);
        }
    }

    /// <summary>
    /// Used as the DynamicData Transform, so one entry is created for each trigger source in the
    /// merged list.
    /// </summary>
    private TriggerEntry CreateTrigger(TriggerSource triggerSource) => new(this, triggerSource);
    private void HandleTrigger(TimeSpan? time) => Trigger?.Invoke(time);

    /// <summary>
    /// Ties one trigger source to its owner for as long as the source is in the list: it subscribes
    /// in the constructor and unsubscribes once in Dispose.
    /// </summary>
    private sealed class TriggerEntry : IDisposable
    {
        private readonly CaptureTriggerModel _captureTriggerModel;
        private readonly TriggerSource _triggerSource;

        private bool _isDisposed;

        public TriggerEntry(CaptureTriggerModel captureTriggerModel, TriggerSource triggerSource)
        {
            _captureTriggerModel = captureTriggerModel ?? throw new ArgumentNullException(nameof(captureTriggerModel));
            _triggerSource = triggerSource ?? throw new ArgumentNullException(nameof(triggerSource));
            _triggerSource.Trigger += TriggerSource_Trigger;
        }

        public void Dispose()
        {
            if (_isDisposed) return;
            try
            {
                _triggerSource.Trigger -= TriggerSource_Trigger;
            }
            finally
            {
                _isDisposed = true;
            }
        }

        private void TriggerSource_Trigger(TimeSpan? time) 
        {   
            // Logs the concrete source type and time, then re-raises the time unchanged through
            // the owner's Trigger event; a null time passes through as null.
            Log.Model.Info($"Trigger from {_triggerSource.GetType().Name}, time {time}");
            _captureTriggerModel.HandleTrigger(time);
        }
    }
}
