using System.Reactive.Disposables;
using System.Reactive.Linq;

using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.Video.Common;
using MelraLin.Video.ML.MotionCapture;

using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.State;

namespace TelnoRen.Model.Analysis.DataVisuals.MotionCapture;

/// <summary>
/// Defines the live motion capture model.
/// </summary>
public sealed class MotionCaptureLiveModel : IMotionCaptureLiveModel
{
    /// <summary>
    /// Holds the current live service; setting a new one disposes the previous one. Left null for
    /// camera angles that are not allowed.
    /// </summary>
    private readonly SerialDisposable _serviceDisposable;

    /// <summary>
    /// Initializes a new instance of the <see cref="MotionCaptureLiveModel"/> class.
    /// </summary>
    public MotionCaptureLiveModel(
        IMotionCaptureSettingsModel motionCaptureSettingsModel,
        IMotionCaptureLiveServiceFactory motionCaptureLiveServiceFactory,
        IVideoFrameDistributor videoFrameDistributor,
        VideoSource videoSource,
        ISportActivityModel sportActivityModel)
    {
        VideoSource = videoSource;

        // Angles that are not allowed get constant streams and no service; person detected is
        // reported true, so no missing-person state is shown for them.
        if (!AllowedCameraAngles.Allowed(videoSource.CameraAngle))
        {
            IsLoading = Observable.Return(false);
            IsLongLoading = Observable.Return(false);
            InitializationError = Observable.Return<Exception?>(null);
            CurrentFramePose = Observable.Return<PoseData?>(null);
            IsPersonDetected = Observable.Return(true);
            return;
        }

        _serviceDisposable = new SerialDisposable();

        // there could be a race condition when the service is created here the type
        // that we map onto the service and thereby the service is not disposed correctly
        // but this is _probably_ very rare.
        var service = motionCaptureSettingsModel.MocapRuntimeSettings
            .Select(_ =>
            {
                // A new service is created on every runtime settings emission, replacing and
                // disposing the one before it.
                var service = motionCaptureLiveServiceFactory.CreateMotionCaptureLiveService(videoSource, videoFrameDistributor, sportActivityModel);
                _serviceDisposable.Disposable = service;
                return service;
            })
            .Replay(1)
            .RefCount();

        // Replay(1).RefCount shares one service among these subscribers; Switch follows only the
        // newest service's stream.
        IsLoading = service.Select(service => service.IsLoading).Switch();
        // True is emitted only after loading has stayed on for 10 seconds, and false at once, so
        // only long loads show up here.
        IsLongLoading = IsLoading
            .Select(isLoading => isLoading
                ? Observable.Return(true).Delay(TimeSpan.FromSeconds(10))
                : Observable.Return(false))
            .Switch();
        IsPersonDetected = service.Select(service => service.IsPersonDetected).Switch();
        InitializationError = service.Select(service => service.InitializationError).Switch();
        CurrentFramePose = service.Select(service => service.CurrentFramePose).Switch();
    }

    /// <inheritdoc/>
    public IObservable<PoseData?> CurrentFramePose { get; }

    /// <inheritdoc/>
    public VideoSource VideoSource { get; }

    /// <inheritdoc/>
    public IObservable<bool> IsLoading { get; }

    /// <inheritdoc/>
    public IObservable<bool> IsLongLoading { get; }

    /// <inheritdoc/>
    public IObservable<bool> IsPersonDetected { get; }

    /// <inheritdoc/>
    public IObservable<Exception?> InitializationError { get; }

    private bool _isDisposed;

    /// <inheritdoc/>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            // The null check covers the case where no service was created because the camera angle
            // is not allowed.
            _serviceDisposable?.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
