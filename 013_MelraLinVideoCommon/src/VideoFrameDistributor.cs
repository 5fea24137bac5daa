/*
 * Fans incoming video frames out to CurrentFrame subscribers, throttled to at most one frame per
 * 1/120 s. NotifyNewFrame pushes frames into an internal subject reached through a ThinRefObj. The
 * leading-edge throttle keeps the newest frame per cooldown and passes it to a second subject that
 * all CurrentFrame subscribers share. Subscribers only borrow each frame, because the throttle
 * releases it after OnNext returns.
 */
using MelraLin.Utils.Extensions;
using System.Reactive.Concurrency;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace MelraLin.Video.Common;


public sealed class VideoFrameDistributor : IVideoFrameDistributor
{
    private const double MaxRenderFps = 120; // The way the UI is designed, it can't show more frames than this

    private readonly DisposableGroup _subscriptions = new();
    private readonly ThinRefObj<Subject<Ref<IVideoFrame>>>  _videoSampleInternalRef;
    private readonly Subject<Ref<IVideoFrame>>              _currentFrame = new();
    /// <summary>
    /// 1/120 s, about 8.33 ms, which caps output at roughly 120 frames per second.
    /// </summary>
    private readonly TimeSpan _throttleCooldown = TimeSpan.FromSeconds(1.0 / MaxRenderFps);
    private readonly string? _name;
    private readonly object _subscribersGate = new();
    private int _currentFrameSubscribers;
    private bool _loggedMultipleSubscribers;
    private bool _isDisposed;

    public VideoFrameDistributor( string? name = null )
    {
        _name = name;
        var subject = new Subject<Ref<IVideoFrame>>();
        _videoSampleInternalRef = new ThinRefObj<Subject<Ref<IVideoFrame>>>( subject );
        // Scheduler.Default runs ticks on the thread pool, so subscribers are called from there
        // rather than from NotifyNewFrame's thread.
        this._subscriptions.Add( subject.ThrottleLeadingEdge( _throttleCooldown, Scheduler.Default )
            .SubCatchLog( v =>
              {
                  try
                  {
                      // _currentFrame can be disposed while a tick is in flight; the exception is
                      // swallowed here, and the throttle still releases the frame.
                      this._currentFrame.OnNext( v );
                  }
                  catch ( ObjectDisposedException )
                  {
                      //ignore
                  }
              } ) );
    }

    public IObservable<Ref<IVideoFrame>> CurrentFrame =>
        Observable.Create<Ref<IVideoFrame>>( observer =>
        {
            if ( _isDisposed )
                return Disposable.Empty;

            try
            {
                IDisposable subscription;
                bool        logSubscriberCount;
                int         subscriberCount;

                lock ( _subscribersGate )
                {
                    subscription = _currentFrame.Subscribe( observer );
                    // The first time a second subscriber joins, the count is logged; the flag
                    // keeps later subscribers from logging again for this instance.
                    subscriberCount = ++_currentFrameSubscribers;
                    logSubscriberCount = subscriberCount > 1 && !_loggedMultipleSubscribers;
                    _loggedMultipleSubscribers |= logSubscriberCount;
                }

                if ( logSubscriberCount )
                {
                    Log.Video.Info( $"VideoFrameDistributor has {subscriberCount} active CurrentFrame subscribers, for {_name ?? "unnamed distributor"}" );
                }

                return Disposable.Create( () =>
                {
                    // Unsubscribing and decrementing happen together under the same gate as
                    // subscribing, so the count matches the subject's subscribers.
                    lock ( _subscribersGate )
                    {
                        subscription.Dispose();
                        _currentFrameSubscribers--;
                    }
                } );
            }
            catch ( ObjectDisposedException )
            {
                return Disposable.Empty;
            }
        } );


    public void NotifyNewFrame( Ref<IVideoFrame> videoFrame )
    {
        // The caller's ownership of videoFrame ends here: the frame is either pushed to the
        // throttle or released when no subject is available.
        using var thinRef = _videoSampleInternalRef.Use();
        var subject = thinRef.Value;
        if ( subject is null )
        {
            videoFrame.Dispose();
            return;
        }

        subject.OnNext( videoFrame );
    }

    public void Dispose()
    {
        if ( this._isDisposed )
        {
            return;
        }

        try
        {
            // The subject reference is released before the throttle subscription and the output
            // subject.
            this._videoSampleInternalRef.Dispose();
            this._subscriptions.Dispose();
            this._currentFrame.Dispose();
        }
        finally
        {
            this._isDisposed = true;
        }
    }
}
