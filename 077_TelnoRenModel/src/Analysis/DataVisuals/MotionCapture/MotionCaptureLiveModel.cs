/*
 * Exposes live pose-tracking streams for one video source, and builds a new motion-capture service
 * each time the runtime settings emit. One shared, replayed stream carries the current service.
 * Each public observable switches to the matching stream of whichever service is newest. When the
 * source's camera angle is not allowed, each stream is a constant single value and no service is
 * made. Dispose releases the current service through the serial holder.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Common;
using MelraLin.Video.ML.MotionCapture;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.State;

namespace TelnoRen.Model.Analysis.DataVisuals.MotionCapture;

public sealed class MotionCaptureLiveModel : IMotionCaptureLiveModel
{
    /// <summary>
    /// Holds the live service, and assigning a new one disposes the one before. It stays null when
    /// the camera angle is rejected, which Dispose handles with its null-conditional call.
    /// </summary>
    private readonly SerialDisposable _serviceDisposable;
    private bool _isDisposed = false;
    public MotionCaptureLiveModel(
        IMotionCaptureSettingsModel motionCaptureSettingsModel,
        IMotionCaptureLiveServiceFactory motionCaptureLiveServiceFactory,
        IVideoFrameDistributor videoFrameDistributor,
        VideoSource videoSource,
        ISportActivityModel sportActivityModel)
    {
        VideoSource = videoSource;

        // When camera angle is not allowed, don't create the service at all,
        // and report pose detection as successful so the UI can proceed.
        if (!AllowedCameraAngles.Allowed((MelraLin.MotionCatalyst.DomainModel.Video.CameraAngleEnum)videoSource.CameraAngle))
        {
            IsLoading = Observable.Return(false);
            IsLongLoading = Observable.Return(false);
            InitializationError = Observable.Return<Exception?>(null);
            CurrentFramePose = Observable.Return<PoseData?>(null);
            IsPersonDetected = Observable.Return(true);
            return;
        }

        _serviceDisposable = new SerialDisposable();

        // Replay(1) with RefCount makes the five streams below share one subscription. A settings
        // change therefore creates one service, not five, and a late subscriber gets the current
        // service at once. When the last subscriber leaves, the settings subscription ends.
        var motionCaptureLiveService = motionCaptureSettingsModel.MocapRuntimeSettings
            .Select(_ =>
            {
                var service = motionCaptureLiveServiceFactory.CreateMotionCaptureLiveService(
                    videoSource,
                    videoFrameDistributor,
                    sportActivityModel);
                _serviceDisposable.Disposable = service;
                return service;
            })
            .Replay(1)
            .RefCount();

        // Switch drops the previous service's stream when a new service arrives, so values from a
        // replaced, disposed service stop reaching subscribers.
        IsLoading = motionCaptureLiveService
            .Select(service => service.IsLoading)
            .Switch();

        // Emits true only after loading has held for 10 seconds with no change, and false at once,
        // so short loads never show as long.
        IsLongLoading = IsLoading
            .Select(isLoading => isLoading
                ? Observable.Return(true).Delay(TimeSpan.FromSeconds(10))
                : Observable.Return(false))
            .Switch();

        IsPersonDetected = motionCaptureLiveService
            .Select(service => service.IsPersonDetected)
            .Switch();

        InitializationError = motionCaptureLiveService
            .Select(service => service.InitializationError)
            .Switch();

        CurrentFramePose = motionCaptureLiveService
            .Select(service => service.CurrentFramePose)
            .Switch();
    }
    public IObservable<PoseData?> CurrentFramePose { get; }
    public VideoSource VideoSource { get; }
    public IObservable<bool> IsLoading { get; }
    public IObservable<bool> IsLongLoading { get; }
    public IObservable<bool> IsPersonDetected { get; }
    public IObservable<Exception?> InitializationError { get; }
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _serviceDisposable?.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
