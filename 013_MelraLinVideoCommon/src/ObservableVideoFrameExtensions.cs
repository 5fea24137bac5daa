/*
 * Rate-limits a stream of reference-counted video frames so that at most one frame per cooldown
 * reaches the observer, and that frame is the newest one seen. The operator owns every frame it
 * receives. Each frame is either stored as the single pending frame, released when a newer one
 * replaces it, or released right after the observer's OnNext returns, so observers only borrow it
 * for that call. One lock per subscription guards the pending frame and the cooldown flags. A
 * recursive schedule on the given scheduler does the emitting: it starts on the first frame after
 * an idle period, repeats every cooldown while frames keep arriving, and stops on the first tick
 * that finds nothing pending.
 */
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using TelnoRen.Utilities.Ref;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace MelraLin.Video.Common;

/// <summary>
/// Takes its scheduler from the caller rather than choosing one itself.
/// </summary>
internal static class ObservableVideoFrameExtensions
{
    /// <summary>
    /// Leading-edge throttle: emits the first frame immediately, then suppresses all subsequent
    /// frames for <paramref name="cooldown"/>. At the end of the cooldown, the most recently
    /// arrived frame (if any) is emitted and the cooldown restarts. If no frame arrived during
    /// the cooldown, the next arriving frame is emitted immediately.
    /// </summary>
    public static IObservable<Ref<IVideoFrame>> ThrottleLeadingEdge(
        this IObservable<Ref<IVideoFrame>> source,
        TimeSpan                           cooldown,
        IScheduler                         scheduler )
    {
        // The subscribe function runs once per subscriber, so each subscriber gets its own state
        // block, its own source subscription and its own independent throttle.
        return Observable.Create<Ref<IVideoFrame>>( observer =>
                                                    {
                                                        // Every read and write of pendingFrame, inCooldown,
                                                        // stopped and run happens under this lock, while
                                                        // observer calls are made outside it so the observer
                                                        // never runs while the lock is held.
                                                        var        gate      = new object();
                                                        Ref<IVideoFrame> pendingFrame = default;
                                                        // SerialDisposable holds only the latest tick
                                                        // chain's handle; assigning a new one disposes the
                                                        // previous one, and disposing it on unsubscribe
                                                        // cancels the running chain.
                                                        var        cooldownTimer = new SerialDisposable();
                                                        // True from the moment a chain is started until a
                                                        // tick finds no pending frame or the source
                                                        // completes; while it is true, new frames only
                                                        // replace the pending one.
                                                        bool       inCooldown = false;
                                                        // Set on unsubscribe so that frames still arriving
                                                        // afterwards are released instead of being stored
                                                        // where nothing would free them.
                                                        bool       stopped    = false;
                                                        // Counts started chains; the call that starts one
                                                        // keeps its number so it can later tell whether its
                                                        // timer handle is still the newest.
                                                        long       run        = 0;

                                                        var sourceSubscription = source.Subscribe( newFrame =>
                                                                                                   {
                                                                                                       long instance;
                                                                                                       lock ( gate )
                                                                                                       {
                                                                                                           // The frame's ownership was passed in and must still
                                                                                                           // end here, so it is released rather than dropped.
                                                                                                           if ( stopped )
                                                                                                           {
                                                                                                               newFrame.Dispose();
                                                                                                               return;
                                                                                                           }

                                                                                                           // A default reference carries no frame and needs no
                                                                                                           // release. It also drops any pending frame, so if a
                                                                                                           // chain is running, its next tick finds nothing and
                                                                                                           // ends the cooldown early.
                                                                                                           if ( newFrame == default )
                                                                                                           {
                                                                                                               // Null frame (empty buffer): discard without breaking cooldown timing.
                                                                                                               if ( pendingFrame != default )
                                                                                                               {
                                                                                                                   pendingFrame.Dispose();
                                                                                                                   pendingFrame = default;
                                                                                                               }

                                                                                                               return;
                                                                                                           }

                                                                                                           // Always keep the latest frame
                                                                                                           pendingFrame.Dispose();
                                                                                                           // The replaced frame was never emitted and is
                                                                                                           // released above; for example, frames B then C
                                                                                                           // inside one cooldown leave only C pending, and B is
                                                                                                           // freed at once.
                                                                                                           pendingFrame = newFrame;

                                                                                                           // A chain is already running and will pick this
                                                                                                           // frame up on its next tick, so nothing more is
                                                                                                           // scheduled.
                                                                                                           if ( inCooldown ) return;

                                                                                                           // Start a new cooldown window and schedule forwarding
                                                                                                           inCooldown = true;
                                                                                                           // Only the caller that flips inCooldown from false
                                                                                                           // to true gets here, so at most one chain runs at a
                                                                                                           // time per subscription.
                                                                                                           instance = ++run;
                                                                                                       }

                                                                                                       // Scheduled outside the lock with zero delay so the
                                                                                                       // first frame after an idle period goes out at once;
                                                                                                       // the tick then reschedules itself every cooldown.
                                                                                                       // With a 10 ms cooldown and frames A, B, C, D
                                                                                                       // arriving at 0, 3, 6 and 12 ms, A is emitted at
                                                                                                       // about 0, C at 10 (B was replaced), and D at 20.
                                                                                                       // The tick at 30 finds nothing and ends the
                                                                                                       // cooldown, so a frame arriving at 35 is emitted
                                                                                                       // immediately.
                                                                                                       var timer = scheduler.Schedule( TimeSpan.Zero, again =>
                                                                                                                                                          {
                                                                                                                                                              Ref<IVideoFrame> toEmit;
                                                                                                                                                              lock ( gate )
                                                                                                                                                              {
                                                                                                                                                                  // Taking and clearing the pending frame under the
                                                                                                                                                                  // lock means a frame that arrives during OnNext
                                                                                                                                                                  // becomes the next pending one rather than being
                                                                                                                                                                  // emitted twice or lost.
                                                                                                                                                                  toEmit = pendingFrame;
                                                                                                                                                                  pendingFrame = default;

                                                                                                                                                                  // Returning without calling again ends this chain,
                                                                                                                                                                  // and the next frame that arrives starts a new one.
                                                                                                                                                                  if ( toEmit == default )
                                                                                                                                                                  {
                                                                                                                                                                      // Queue drained: schedule next frame immediately without cooldown.
                                                                                                                                                                      inCooldown = false;
                                                                                                                                                                      return;
                                                                                                                                                                  }
                                                                                                                                                              }

                                                                                                                                                              try
                                                                                                                                                              {
                                                                                                                                                                  // The observer holds the frame only for the duration
                                                                                                                                                                  // of this call and must take its own share of it to
                                                                                                                                                                  // keep it.
                                                                                                                                                                  observer.OnNext( toEmit );
                                                                                                                                                              }
                                                                                                                                                              finally
                                                                                                                                                              {
                                                                                                                                                                  // Released even when OnNext throws, so an exception
                                                                                                                                                                  // in the observer cannot leak the frame.
                                                                                                                                                                  toEmit.Dispose();
                                                                                                                                                              }

                                                                                                                                                              // The next tick runs a full cooldown after this
                                                                                                                                                              // emission has finished, not after the next frame
                                                                                                                                                              // arrives.
                                                                                                                                                              again( cooldown ); // restart cooldown for the next throttled frame
                                                                                                                                                          } );

                                                                                                       // Re-checked under the lock: if run has moved on, a
                                                                                                       // later chain was started after inCooldown was
                                                                                                       // cleared, and its newer handle must not be replaced
                                                                                                       // by this one.
                                                                                                       lock ( gate )
                                                                                                       {
                                                                                                           if ( instance == run )
                                                                                                               cooldownTimer.Disposable = timer;
                                                                                                       }
                                                                                                   },
                                                                                                   observer.OnError,
                                                                                                   () =>
                                                                                                   {
                                                                                                       // On completion the pending frame is flushed right
                                                                                                       // away without waiting for the cooldown, so the
                                                                                                       // newest frame is not lost at the end of the stream.
                                                                                                       Ref<IVideoFrame> last;
                                                                                                       lock ( gate )
                                                                                                       {
                                                                                                           last = pendingFrame;
                                                                                                           pendingFrame = default;
                                                                                                           // Any tick that is still scheduled after this point
                                                                                                           // finds nothing pending and just returns.
                                                                                                           inCooldown = false;
                                                                                                       }

                                                                                                       if ( last != default )
                                                                                                       {
                                                                                                           try
                                                                                                           {
                                                                                                               // Emitted and released the same way as in the tick,
                                                                                                               // including when OnNext throws.
                                                                                                               observer.OnNext( last );
                                                                                                           }
                                                                                                           finally
                                                                                                           {
                                                                                                               last.Dispose();
                                                                                                           }
                                                                                                       }

                                                                                                       observer.OnCompleted();
                                                                                                   } );

                                                        // Dispose any retained (unconsumed) pending frame on unsubscription,
                                                        // so the NativeBuffer can return to its allocator pool immediately.
                                                        return new CompositeDisposable(
                                                                                       sourceSubscription,
                                                                                       cooldownTimer,
                                                                                       Disposable.Create( () =>
                                                                                                          {
                                                                                                              // Runs after the source subscription and the tick
                                                                                                              // chain in the composite have been disposed.
                                                                                                              lock ( gate )
                                                                                                              {
                                                                                                                  // From here on, any frame that still arrives is
                                                                                                                  // released on arrival.
                                                                                                                  stopped = true;
                                                                                                                  pendingFrame.Dispose();
                                                                                                                  pendingFrame = default;
                                                                                                              }
                                                                                                          } ) );
                                                    } );
    }
}
