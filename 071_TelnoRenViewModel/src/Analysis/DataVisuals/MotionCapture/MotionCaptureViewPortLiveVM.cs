/*
 * Drives a motion-capture viewport from live pose frames, and subscribes to the live model's
 * current frame pose only while the viewport has active visuals. Each frame is paired with the
 * latest joint confidence threshold from settings and passed to the base class's Update on the UI
 * dispatcher. Dispose tears down both the gating subscription and any open frame subscription.
 */
using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Utilities;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;

public sealed class MotionCaptureViewPortLiveVM : MotionCaptureViewPortBaseVM {
    private bool _isDisposed = false;
    private readonly DisposableGroup        _cds = new DisposableGroup();
    private          IDisposable?           _motionCaptureDataSub;

    public MotionCaptureViewPortLiveVM(
        IMotionCaptureCenterOfMassModel motionCaptureCenterOfMassModel,
        IMotionCaptureCoMSettingsModel motionCaptureCoMSettingsModel,
        IMotionCaptureJointTrajectoryBaseModel motionCaptureJointTrajectoryBaseModel,
        IMotionCaptureLiveModel motionCaptureLiveModel,
        IMotionCaptureSettingsModel motionCaptureSettingsModel,
        IMotionCaptureToolsMenuModel motionCaptureToolsMenuModel,
        IMotionCaptureViewPortModel motionCaptureViewPortModel,
        ISettingsModel settingsModel,
        ISchedulers schedulers,
        DataVisualViewIdentifier identifier)
        : base(
        motionCaptureCenterOfMassModel,
        motionCaptureCoMSettingsModel,
        motionCaptureJointTrajectoryBaseModel,
        motionCaptureSettingsModel,
        motionCaptureToolsMenuModel,
        motionCaptureViewPortModel,
        schedulers,
        motionCaptureLiveModel,
        settingsModel,
        identifier,
        motionCaptureSettingsModel.IsMocapAvailableAndChecked) {
        // The gate fires on each HasActiveVisuals change, but WithLatestFrom holds emissions back
        // until the threshold property has produced at least one value.
        this.WhenAnyValue(x => x.HasActiveVisuals)
            .WithLatestFrom(settingsModel.MotionCaptureSettings.GetReactiveProperty(v => v.JointConfidenceThreshold),
                (hasActiveVisuals, confidenceThreshold) => (hasActiveVisuals, confidenceThreshold)
            )
            .SubCatchLog(res => {
                    // The null check keeps a repeated true from opening a second frame
                    // subscription on top of the first.
                    if (res.hasActiveVisuals && _motionCaptureDataSub == null) {
                        // CombineLatest emits again when either the pose or the threshold changes,
                        // so a threshold edit redraws the current pose without waiting for a new
                        // frame.
                        _motionCaptureDataSub =
                            motionCaptureLiveModel
                                .CurrentFramePose
                                .CombineLatest(settingsModel.MotionCaptureSettings.GetReactiveProperty(v => v.JointConfidenceThreshold))
                                .ObserveLatestOn(schedulers.UiDispatcher)
                                .SubCatchLog(v => Update(v.First, v.Second));
                    } else {
                        // Turning visuals off stops the frame feed, and the null-conditional makes
                        // this a no-op when no feed was open.
                        _motionCaptureDataSub?.Dispose();
                        _motionCaptureDataSub = null;
                    }
                }
            )
            .AddTo(_cds);
    }


    public override void Dispose() {
        // Repeated Dispose calls return here, so subscriptions and the base are released once.
        if (_isDisposed) return;

        try {
            // The gate is disposed first so it cannot open a new frame subscription after that one
            // is released.
            _cds.Dispose();
            _motionCaptureDataSub?.Dispose();
        } finally {
            // Running in finally ensures base cleanup and the flag happen even if a subscription's
            // Dispose throws.
            base.Dispose();
            _isDisposed = true;
        }
    }
}
