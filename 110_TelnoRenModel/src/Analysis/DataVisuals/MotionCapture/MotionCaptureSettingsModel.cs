/*
 * Works out whether motion capture is available and whether its controls are enabled, using the
 * system state, the live analysis running state, the open takes, instant replay and the saved
 * settings. Each result is exposed as an observable property. The constructor builds every derived
 * value once, as Rx CombineLatest pipelines. Each pipeline is registered in _cds so that one
 * disposal tears them all down. Runtime engine settings are rebuilt from four settings properties
 * and held in a BehaviorSubject, so a new subscriber gets the current value straight away. Callers
 * push two inputs directly, the open-take-with-mocap flag and the initialization error flag, and
 * these feed the availability pipelines.
 */
using System.Linq;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.Utils;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;

namespace TelnoRen.Model.Analysis.DataVisuals.MotionCapture;

public sealed class MotionCaptureSettingsModel : IMotionCaptureSettingsModel
{
    /// <summary>
    /// Owns the subscriptions and derived properties created in the constructor; Dispose disposes
    /// it last, after the individual fields.
    /// </summary>
    private readonly DisposableGroup _cds;
    private readonly MotionCaptureSettings _motionCaptureSettings;
    private readonly ObservableProperty<bool> _isMocapEnabledInSettingsLive;
    private readonly ObservableProperty<bool> _isMocapEnabledInSettingsPlayback;
    // For PlaybackMode where we only need to know if we have it available to analyze
    private readonly ObservableProperty<bool> _isMocapAvailable;
    // For LiveCaptureMode where we need to know if we have it available & checked
    private readonly ObservableProperty<bool> _isMocapAvailableAndChecked;
    private readonly ObservableProperty<bool> _isMocapButtonEnabled;
    private readonly ObservableProperty<bool> _isFeatureFlagEnabled;
    private readonly ObservableProperty<bool> _hasOpenTakeWithMocap;
    private readonly ObservableProperty<bool> _hasInitializationError;
    private readonly ObservableProperty<float> _detectionConfidenceThreshold;
    private readonly ObservableProperty<float> _jointConfidenceThreshold;
    private readonly ObservableProperty<bool> _isInstantReplayActive;
    /// <summary>
    /// Seeded from the current settings in the constructor, so MocapRuntimeSettings has a value
    /// before the settings pipeline emits anything.
    /// </summary>
    private readonly BehaviorSubject<MotionCaptureRuntimeSettings> _mocapRuntimeSettings;
    private bool _isDisposed;

    public MotionCaptureSettingsModel(
        IObservable<SystemStateEnum> systemState,
        IObservable<PlaybackModelTakeEntry> takeA,
        IObservable<PlaybackModelTakeEntry> takeB,
        IObservable<InstantReplayState> instantReplayState,
        MotionCaptureSettings motionCaptureSettings,
        IAnalysisLiveModel liveModel)
    {
        ArgumentNullException.ThrowIfNull(systemState);
        ArgumentNullException.ThrowIfNull(takeA);
        ArgumentNullException.ThrowIfNull(takeB);
        ArgumentNullException.ThrowIfNull(instantReplayState);
        ArgumentNullException.ThrowIfNull(motionCaptureSettings);
        ArgumentNullException.ThrowIfNull(liveModel);

        _cds = new DisposableGroup();
        _motionCaptureSettings = motionCaptureSettings;

        // MotionCaptureSetting are read from settings. They don't change until they are checked(unchecked) in the settings window.
        _mocapRuntimeSettings = _cds.AddReturn(new BehaviorSubject<MotionCaptureRuntimeSettings>(CreateRuntimeSettings(motionCaptureSettings)));
        // CombineLatest emits only after all four reactive properties have produced a value. After
        // that, a change to any one of them rebuilds the whole runtime settings object from all
        // four current values and pushes it into the subject.
        _cds.AddReturn(motionCaptureSettings
            .GetReactiveProperty(s => s.ExecutionProvider)
            .CombineLatest(motionCaptureSettings.GetReactiveProperty(s => s.BatchSize), motionCaptureSettings.GetReactiveProperty(s => s.PersonDetectModel), motionCaptureSettings.GetReactiveProperty(s => s.TensorRTUseFP16))
            .Select(static v => CreateRuntimeSettings(v.Item1, v.Item2, v.Item3, v.Item4))
            .Subscribe(v => _mocapRuntimeSettings.OnNext(v)));

        // Starts false, so both "enabled in settings" properties stay false until this flag
        // becomes true, whatever the saved checkboxes say.
        _isFeatureFlagEnabled = _cds.AddReturn(new ObservableProperty<bool>(false));

        // Example: ShowMotionCaptureLive true with the feature flag false gives false; both must
        // be true to give true.
        _isMocapEnabledInSettingsLive = _cds.AddReturn(motionCaptureSettings
            .GetReactiveProperty(s => s.ShowMotionCaptureLive)
            .CombineLatest(_isFeatureFlagEnabled,
                static (show, isEnabled) => show && isEnabled)
            .ToObservableProperty());
        _isMocapEnabledInSettingsPlayback = _cds.AddReturn(motionCaptureSettings
            .GetReactiveProperty(s => s.ShowMotionCapturePlayback)
            .CombineLatest(_isFeatureFlagEnabled,
                static (show, isEnabled) => show && isEnabled)
            .ToObservableProperty());

        _detectionConfidenceThreshold = _cds.AddReturn(motionCaptureSettings.GetReactiveProperty(s => s.DetectionConfidenceThreshold).ToObservableProperty());
        _jointConfidenceThreshold = _cds.AddReturn(motionCaptureSettings.GetReactiveProperty(s => s.JointConfidenceThreshold).ToObservableProperty());

        // Stays false until the pipeline below emits, which requires a value from all four
        // sources, including liveModel.IsRunning.
        _isMocapButtonEnabled = _cds.AddReturn(new ObservableProperty<bool>(false));
        // The running state comes from the live model (as for the pressure distribution); any
        // change to takeA re-evaluates the button. takeB is only read when the state is REVIEW.
        _cds.AddReturn(systemState
            .CombineLatest(liveModel.IsRunning, takeA, takeB, static (state, isRunning, takeA, takeB) => (state, isRunning, takeA, takeB))
            .Subscribe(v => UpdateIsMocapButtonEnabled(v.state, v.isRunning, v.takeA, v.takeB)));

        // Only the IsInstantReplay flag of each replay state is kept, and it feeds the live branch
        // of _isMocapAvailableAndChecked.
        _isInstantReplayActive = _cds.AddReturn(new ObservableProperty<bool>(false));
        _cds.AddReturn(instantReplayState
            .Select(state => state.IsInstantReplay)
            .Subscribe(_isInstantReplayActive.OnNext));

        // Both flags start false and change only through SetHasOpenTakeWithMocap and
        // SetHasInitializationError below.
        _hasOpenTakeWithMocap = _cds.AddReturn(new ObservableProperty<bool>(false));
        _hasInitializationError = _cds.AddReturn(new ObservableProperty<bool>(false));

        // Playback availability ignores the user's checkboxes. It needs only the system state,
        // whether the live analysis is running, open mocap data and the error flag.
        _isMocapAvailable = _cds.AddReturn(
            systemState
                .CombineLatest(liveModel.IsRunning, _hasOpenTakeWithMocap, _hasInitializationError,
                    static (state, isRunning, hasMocap, hasError) => HandleIsAvailable(state, isRunning, hasMocap, hasError))
                .ToObservableProperty());
        // Unlike _isMocapAvailable, the live branch here ignores liveModel.IsRunning and uses the
        // checkbox and instant replay state instead. All six sources must emit once before any
        // value appears.
        _isMocapAvailableAndChecked = _cds.AddReturn(
            systemState
                .CombineLatest(_hasOpenTakeWithMocap, _hasInitializationError, _isMocapEnabledInSettingsLive, _isMocapEnabledInSettingsPlayback, _isInstantReplayActive,
                    static (state, hasMocap, hasError, enabledInSettingsLive, enabledInSettingsPlayback, isInstantReplayActive) => HandleIsAvailableAndChecked(state, hasMocap, hasError, enabledInSettingsLive, enabledInSettingsPlayback, isInstantReplayActive))
                .ToObservableProperty());
    }

    /// <summary>
    /// Snapshot overload used only to seed the BehaviorSubject; it reads the current setting values
    /// directly instead of waiting for the reactive properties.
    /// </summary>
    private static MotionCaptureRuntimeSettings CreateRuntimeSettings(MotionCaptureSettings motionCaptureSettings)
    {
        var ep = motionCaptureSettings.ExecutionProvider;
        var batch = motionCaptureSettings.BatchSize;
        var model = motionCaptureSettings.PersonDetectModel;
        var fp16 = motionCaptureSettings.TensorRTUseFP16;
        return CreateRuntimeSettings(ep, batch, model, fp16);
    }

    private static MotionCaptureRuntimeSettings CreateRuntimeSettings(
        ExecutionProviderEnum executionProvider,
        int batchSize,
        PersonDetectModelEnum personDetectModel,
        bool tensorRtUseFp16) =>
        new (
            executionProvider,
            batchSize,
            personDetectModel,
            tensorRtUseFp16);

    /// <summary>
    /// Example: REVIEW with hasMocap true gives true even when the live analysis is not running.
    /// LIVE with isRunning true and hasError true gives false. Any other state throws from inside
    /// the CombineLatest selector.
    /// </summary>
    private static bool HandleIsAvailable(SystemStateEnum state, bool isRunning, bool hasMocap, bool hasError) => state switch
    {
        SystemStateEnum.NO_TAKE => false,
        SystemStateEnum.REVIEW => hasMocap,
        SystemStateEnum.LIVE => isRunning && !hasError,
        _ => throw new ArgumentOutOfRangeException(nameof(state), state, null)
    };

    /// <summary>
    /// Example: LIVE with no error and the live box checked, but instant replay active, gives
    /// false. REVIEW ignores hasError and uses only open mocap data plus the playback checkbox.
    /// </summary>
    private static bool HandleIsAvailableAndChecked(SystemStateEnum state, bool hasMocap, bool hasError, bool enabledInSettingsLive, bool enabledInSettingsPlayback, bool isInstantReplayActive) => state switch
    {
        SystemStateEnum.NO_TAKE => false,
        SystemStateEnum.REVIEW => hasMocap && enabledInSettingsPlayback,
        // Live toggle is disabled when Instant Replay is active
        SystemStateEnum.LIVE => !hasError && enabledInSettingsLive && !isInstantReplayActive,
        _ => throw new ArgumentOutOfRangeException(nameof(state), state, null)
    };

    /// <summary>
    /// Pushes a value on every emission of the combined source, even when the result is unchanged.
    /// </summary>
    private void UpdateIsMocapButtonEnabled(SystemStateEnum state, bool isRunning, PlaybackModelTakeEntry takeA, PlaybackModelTakeEntry takeB)
    {
        switch (state)
        {
            case SystemStateEnum.NO_TAKE:
                _isMocapButtonEnabled.OnNext(false);
                break;
            case SystemStateEnum.LIVE:
                _isMocapButtonEnabled.OnNext(isRunning);
                break;
            // Enabled when either take slot holds a take; the null-conditional makes a null entry
            // count as empty. Example: takeA null and takeB with a Take gives true.
            case SystemStateEnum.REVIEW:
                _isMocapButtonEnabled.OnNext(takeA?.Take is not null || takeB?.Take is not null);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(state), state, null);
        }
    }

    /// <summary>
    /// Repeated calls return early. The finally block marks the object disposed even if one Dispose
    /// throws, so a second call does not retry.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            _mocapRuntimeSettings.Dispose();
            _isMocapButtonEnabled.Dispose();
            _isFeatureFlagEnabled.Dispose();
            _isMocapEnabledInSettingsLive.Dispose();
            _isMocapEnabledInSettingsPlayback.Dispose();
            _isMocapAvailable.Dispose();
            _isMocapAvailableAndChecked.Dispose();
            _detectionConfidenceThreshold.Dispose();
            _jointConfidenceThreshold.Dispose();
            _isInstantReplayActive.Dispose();
            _hasOpenTakeWithMocap.Dispose();
            _hasInitializationError.Dispose();
            _cds.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Hands out the subject only as an observable; new values come from the settings pipeline or
    /// RefreshRuntimeSettings.
    /// </summary>
    public IObservable<MotionCaptureRuntimeSettings> MocapRuntimeSettings => _mocapRuntimeSettings;
    public IObservableProperty<bool> IsMocapButtonEnabled => _isMocapButtonEnabled;
    public IObservableProperty<bool> IsFeatureFlagEnabled => _isFeatureFlagEnabled;
    public IObservableProperty<bool> IsMocapEnabledInSettingsLive => _isMocapEnabledInSettingsLive;
    public IObservableProperty<bool> IsMocapEnabledInSettingsPlayback => _isMocapEnabledInSettingsPlayback;
    public IObservableProperty<bool> IsMocapAvailable => _isMocapAvailable;
    public IObservableProperty<bool> IsMocapAvailableAndChecked => _isMocapAvailableAndChecked;
    public IObservableProperty<float> DetectionConfidenceThreshold => _detectionConfidenceThreshold;
    public IObservableProperty<float> JointConfidenceThreshold => _jointConfidenceThreshold;

    public IObservableProperty<bool> HasOpenTakeWithMocapData => _hasOpenTakeWithMocap;
    public IObservableProperty<bool> HasInitializationError => _hasInitializationError;

    /// <summary>
    /// Only persists the setting. The matching "enabled in settings" property updates through
    /// GetReactiveProperty once the setting changes.
    /// </summary>
    public void SetShowMotionCaptureInSettings(bool value, bool isInPlayback)
    {   
        // Mocap is live only when we are not in Playback mode. Otherwise we look at the Live state.
        if (isInPlayback)
            _motionCaptureSettings.UpdateAndSaveIfNeeded(v => v.ShowMotionCapturePlayback, value);
        else
            _motionCaptureSettings.UpdateAndSaveIfNeeded(v => v.ShowMotionCaptureLive, value);
    }

    /// <summary>
    /// Skips pushing a value equal to the current one, so the availability pipelines are not
    /// re-evaluated for unchanged input.
    /// </summary>
    public void SetHasOpenTakeWithMocap(bool value)
    {
        if (value == _hasOpenTakeWithMocap.Value)
            return;
        _hasOpenTakeWithMocap.OnNext(value);
    }

    /// <summary>
    /// Same equality guard as SetHasOpenTakeWithMocap. A true value forces live availability off in
    /// both availability properties.
    /// </summary>
    public void SetHasInitializationError(bool value)
    {
        if (value == _hasInitializationError.Value)
            return;
        _hasInitializationError.OnNext(value);
    }

    /// <summary>
    /// Re-emits the current settings unchanged, so every subscriber receives them again even though
    /// no setting changed.
    /// </summary>
    public void RefreshRuntimeSettings()
    {
        _mocapRuntimeSettings.OnNext(_mocapRuntimeSettings.Value);
    }
}
