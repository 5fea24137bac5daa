/*
 * Turns a uEye driver event into an Rx stream. Each subscription creates its own auto-reset wait
 * handle, gives it to the driver and converts every signal into an OnNext raised on a thread-pool
 * thread. Disposing the subscription stops the wait, releases the handle and completes the
 * observer.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MelraLin.Video.IDS.Error;
using MelraLin.Video.IDS.Interop;

namespace MelraLin.Video.IDS;

/// <summary>
/// Rx helper to observe uEye driver events.
/// </summary>
public static class UEyeEventObserverFactory
{
    /// <summary>
    /// Registers an event callback with the uEye driver, returning an <see cref="IObservable{Unit}"/>.
    /// </summary>
    public static IObservable<Unit> Create(IuEye api, CameraHandle cameraHandle, int @event)
    {
        ArgumentNullException.ThrowIfNull(api);

        return Observable.Create<Unit>(observer =>
        {
            // Because the handle is auto-reset, driver signals that arrive before the pool
            // callback runs can merge into a single OnNext.
            var waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
            // executeOnlyOnce is false, so the wait re-arms after each signal and keeps delivering
            // until it is unregistered.
            var registration = ThreadPool.RegisterWaitForSingleObject(
                waitHandle,
                (_, _) => observer.OnNext(Unit.Default),
                null,
                Timeout.Infinite,
                false);

            // setup uEye event handler
            var result = api.is_InitEvent(cameraHandle, waitHandle.SafeWaitHandle, @event);
            UEyeError.ThrowExceptionForError(api, cameraHandle, "is_InitEvent", result);
            result = api.is_EnableEvent(cameraHandle, @event);
            UEyeError.ThrowExceptionForError(api, cameraHandle, "is_EnableEvent", result);

            return Disposable.Create(() =>
            {
                registration.Unregister(waitHandle);
                waitHandle.Dispose();
                observer.OnCompleted();
            });
        });
    }
}
