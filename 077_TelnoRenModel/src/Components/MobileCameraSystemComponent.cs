/*
 * Reports whether mobile cameras are available by relaying the hardware flag for mobile camera
 * support into a subject that starts at false. Availability only follows the flag once
 * StartInitialization has subscribed, and Dispose ends that subscription and then disposes the
 * subject.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MelraLin.MotionCatalyst.DomainModel;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Components;

public sealed class MobileCameraSystemComponent : ISystemComponent
{
    private readonly IHardwareFlagsModel _hardwareFlags;
    /// <summary>
    /// Starts false, so subscribers see unavailable until the flag's first value arrives; as a
    /// BehaviorSubject it hands each new subscriber the latest value at once.
    /// </summary>
    private readonly BehaviorSubject<bool> _isAvailable = new(false);
    private readonly DisposableGroup _subscriptions = new();

    public MobileCameraSystemComponent(IHardwareFlagsModel hardwareFlags,
        ICurrentCaptureParametersModel captureParametersModel)
    {
        _hardwareFlags = hardwareFlags;

        Log.Video.Info("MobileCameraSystemComponent: Constructor called");
    }

    public IObservable<bool> IsAvailable => _isAvailable.AsObservable();

    public void StartInitialization()
    {
        // DistinctUntilChanged drops repeated values, so only real changes are logged and pushed;
        // the subscription is kept in _subscriptions so Dispose can end it.
        _hardwareFlags.AreMobileCamerasSupported
            .DistinctUntilChanged()
            .Subscribe(isSupported =>
            {
                Log.Video.Info($"MobileCameraSystemComponent: AreMobileCamerasSupported changed to {isSupported}");
                _isAvailable.OnNext(isSupported);
            })
            .AddTo(_subscriptions);
    }

    public void Dispose()
    {
        // Subscriptions go first so the flag can no longer push into the subject after the subject
        // is disposed.
        _subscriptions.Dispose();
        _isAvailable.Dispose();
    }
}
