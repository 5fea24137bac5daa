/*
 * Live motion-capture viewport view model that feeds the live model's current frame pose, paired
 * with the joint confidence threshold setting, into the base class's Update while the viewport has
 * active visuals. A long-lived HasActiveVisuals subscription creates the pose stream on activation
 * and disposes it when visuals go inactive. Dispose tears down both.
 */
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using System;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Utilities;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;

public sealed class MotionCaptureViewPortLiveVM : MotionCaptureViewPortBaseVM
{
    private bool _isDisposed;
    private readonly DisposableGroup _cds = new();
    /// <summary>
    /// Null whenever no pose stream is running; the null check on activation keeps a second stream
    /// from being created.
    /// </summary>
    private IDisposable? _motionCaptureDataSub;

    public MotionCaptureViewPortLiveVM(IMotionCaptureCenterOfMassModel motionCaptureCenterOfMassModel, IMotionCaptureCoMSettingsModel motionCaptureCoMSettingsModel, IMotionCaptureJointTrajectoryBaseModel motionCaptureJointTrajectoryBaseModel, IMotionCaptureLiveModel motionCaptureLiveModel, IMotionCaptureSettingsModel motionCaptureSettingsModel, IMotionCaptureToolsMenuModel motionCaptureToolsMenuModel, IMotionCaptureViewPortModel motionCaptureViewPortModel, ISettingsModel settingsModel, ISchedulers schedulers, DataVisualViewIdentifier identifier)
        : base(motionCaptureCenterOfMassModel,
               motionCaptureCoMSettingsModel,
               motionCaptureJointTrajectoryBaseModel,
               motionCaptureSettingsModel,
               motionCaptureToolsMenuModel,
               motionCaptureViewPortModel,
               schedulers,
               motionCaptureLiveModel,
               settingsModel,
               identifier,
               motionCaptureSettingsModel.IsMocapAvailableAndChecked)
    {
        // WithLatestFrom emits only once the threshold property has produced a value; the paired
        // threshold is not read here, since the inner stream combines it itself.
        this.WhenAnyValue(v => v.HasActiveVisuals)
            .WithLatestFrom(settingsModel.MotionCaptureSettings.GetReactiveProperty(v => v.JointConfidenceThreshold),
                (hasActiveVisuals, confidenceThreshold) => (hasActiveVisuals, confidenceThreshold))
            .SubCatchLog(res =>
            {
                if(res.Item1 && _motionCaptureDataSub == null)
                {
                    // CombineLatest calls Update only after both the pose and the threshold have
                    // produced a value, then again whenever either changes.
                    _motionCaptureDataSub = motionCaptureLiveModel
                        .CurrentFramePose
                        .CombineLatest(settingsModel
                            .MotionCaptureSettings
                            .GetReactiveProperty(v => v.JointConfidenceThreshold))
                        .ObserveLatestOn(schedulers.UiDispatcher)
                        .SubCatchLog(x => Update(x.Item1, x.Item2));
                }
                else
                {
                    _motionCaptureDataSub?.Dispose();
                    _motionCaptureDataSub = null;
                }
            })
            .AddTo(_cds);
    }

    public override void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            // Disposing the group first stops the activation handler, so it cannot create a new
            // pose stream after that stream is disposed.
            _cds.Dispose();
            _motionCaptureDataSub?.Dispose();
        }
        finally
        {
            // In finally so the base is disposed and the flag is set even if a disposal above
            // throws.
            base.Dispose();            
            _isDisposed = true;
        }
    }
}
