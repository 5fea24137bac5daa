/*
 * Routes uEye window messages to Rx subscribers. One filter on the dispatcher's message pump
 * receives every IS_UEYE_MESSAGE. Subscriptions keyed by camera handle and message number decide
 * which driver messages are enabled for the pump's window. The first subscriber for a key enables
 * the message in the driver, and the last to leave disables it by passing a null window.
 * OnApiReady must run before any subscription, because enabling and disabling use the API without
 * a null check. One lock on the callback map serializes adding, removing and dispatching.
 */
using System.Collections.Concurrent;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MelraLin.Utils.Extensions;
using MelraLin.Video.IDS.Interop;
using MelraLin.Win32.CustomDispatcher;
using Vanara.PInvoke;
using static MelraLin.Video.IDS.Interop.uEye;

namespace MelraLin.Video.IDS;

public sealed class UEyeMessageManager : IDisposable
{
    private IuEye? _api;
    private readonly WindowMessagePumpDispatcher _messagePump;

    private bool _isDisposed = false;
    private IDisposable? _uEyeMessageFilter;

    private readonly ConcurrentDictionary<(CameraHandle cameraHandle, int message), List<CallbackEntry>> _filterCallbacks = new();

    public UEyeMessageManager(WindowMessagePumpDispatcher messagePump)
    {
        _messagePump = messagePump ?? throw new ArgumentNullException(nameof(messagePump));

        // The filter is created in the constructor, so messages can reach HandleEvent before
        // OnApiReady; dispatch itself does not use the API.
        _uEyeMessageFilter = _messagePump.CreateWindowMessageFilterCallback((uint)IS_UEYE_MESSAGE, HandleEvent);
    }

    internal void OnApiReady(IuEye api)
    {
        _api = api ?? throw new ArgumentNullException(nameof(api));
    }

    public void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            _uEyeMessageFilter?.Dispose();

            _uEyeMessageFilter = null;
        }
        finally
        {
            // Setting the flag in finally marks the manager disposed even if disposing the filter
            // throws.
            _isDisposed = true;
        }
    }

    public IObservable<Unit> RegisterMessage(CameraHandle cameraHandle, int message) =>
        Observable.Create<Unit>(observer =>
        {
            var callbackEntry = CreateOrEnableMessageCallback(cameraHandle, message, observer);
            return Disposable.Create(() => RemoveCallback(callbackEntry));
        });

    private void RemoveCallback(CallbackEntry callbackEntry)
    {
        lock (_filterCallbacks)
        {
            _filterCallbacks.RemoveAndClean((callbackEntry.CameraHandle, callbackEntry.Message), callbackEntry, out var removedLast);
            if (removedLast)
            {
                _api!.is_EnableMessage(callbackEntry.CameraHandle, callbackEntry.Message, HWND.NULL);
            }
        }
    }

    private CallbackEntry CreateOrEnableMessageCallback(CameraHandle handle, int message, IObserver<Unit> callback)
    {
        lock (_filterCallbacks)
        {
            var entry = new CallbackEntry(handle, message, callback);
            _filterCallbacks.Add((handle, message), entry, out var addedFirst);
            if (addedFirst)
            {
                _api!.is_EnableMessage(handle, message, _messagePump.WindowHandle);
            }

            return entry;
        }
    }

    private nint? HandleEvent(HWND hwnd, uint msg, nint wParam, nint lParam)
    {
        lock (_filterCallbacks)
        {
            // Entries are chosen by comparing the message number carried in wParam with each key's
            // message. Every matching list is notified, whatever its camera handle.
            foreach (var (_, value) in _filterCallbacks.Where(kvp => kvp.Key.message == wParam.ToInt64()))
            {
                foreach (var entry in value)
                {
                    entry.Callback.OnNext(Unit.Default);
                }
            }

            return null;
        }
    }

    private sealed class CallbackEntry(CameraHandle cameraHandle, int message, IObserver<Unit> callback)
    {
        public CameraHandle CameraHandle { get; } = cameraHandle;
        public int Message { get; } = message;
        public IObserver<Unit> Callback { get; } = callback;
    }
}
