/*
 * Motion-capture settings contract. Runtime settings arrive as a plain stream, while availability,
 * enablement, confidence thresholds and status flags are IObservableProperty values. Live and
 * playback enablement are separate properties, and SetShowMotionCaptureInSettings takes an
 * isInPlayback flag alongside the value.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.Utils.Rx;

namespace TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;

public interface IMotionCaptureSettingsModel : IDisposable
{
    IObservable<MotionCaptureRuntimeSettings> MocapRuntimeSettings { get; }
    IObservableProperty<bool> IsMocapButtonEnabled { get; }
    IObservableProperty<bool> IsFeatureFlagEnabled { get; }
    IObservableProperty<bool> IsMocapEnabledInSettingsLive { get; }
    IObservableProperty<bool> IsMocapEnabledInSettingsPlayback { get; }
    IObservableProperty<float> DetectionConfidenceThreshold { get; }
    IObservableProperty<float> JointConfidenceThreshold { get; }
    IObservableProperty<bool> IsMocapAvailable { get; }
    IObservableProperty<bool> IsMocapAvailableAndChecked { get; }
    IObservableProperty<bool> HasOpenTakeWithMocapData { get; }
    IObservableProperty<bool> HasInitializationError { get; }

    void SetShowMotionCaptureInSettings(bool value, bool isInPlayback);
    void SetHasOpenTakeWithMocap(bool value);
    void SetHasInitializationError(bool value);
    /// <summary>
    /// Takes no argument and returns nothing, so any refreshed value reaches callers only through
    /// MocapRuntimeSettings.
    /// </summary>
    void RefreshRuntimeSettings();
}
