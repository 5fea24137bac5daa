/*
 * Sends toast requests to the handlers subscribed to ShowToastNotification. While no handler is
 * subscribed, a toast marked KeepUntilShown is held, up to five of them, and the first handler to
 * subscribe receives them all. Other toasts are dropped.
 */
using MelraLin.Utils.Types.Extensions;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.General;

public sealed class ToastVM : ReactiveObject, IToastVM
{
    /// <summary>
    /// Once five toasts are held, any further toast is dropped and Raise returns false.
    /// </summary>
    internal const int MaxHeldToasts = 5;

    private readonly ToastOptions _defaultOptions;

    private readonly object _gate = new();
    private readonly List<ToastOptions> _heldToasts = [];

    private Action<ToastOptions>? _showToastNotification;

    public ToastVM()
    {
        _defaultOptions = new ToastOptions
        {
            HideOnClick = true,
            Duration = 3.s(),
            IsCloseButtonVisible = true
        };
    }

    public event Action<ToastOptions>? ShowToastNotification
    {
        add
        {
            ToastOptions[] drained;
            lock (_gate)
            {
                _showToastNotification += value;
                // The held toasts are taken under the lock but delivered outside it, only to the
                // newly added handler. Each held toast is therefore shown once.
                drained = _heldToasts.ToArray();
                _heldToasts.Clear();
            }

            foreach (var options in drained)
            {
                value(options);
            }
        }
        remove
        {
            lock (_gate)
            {
                _showToastNotification -= value;
            }
        }
    }

    public void ShowToast(string text)
    {
        var toastOptions = _defaultOptions with { Text = text };
        Raise(toastOptions);
    }

    public void ShowToast(ToastOptions options)
    {
        Raise(options);
    }

    public bool TryShowToast(ToastOptions options)
    {
        return Raise(options);
    }

    private bool Raise(ToastOptions options)
    {
        Action<ToastOptions>? handlers;
        lock (_gate)
        {
            // The handler list is read under the lock and invoked after the lock is released, so
            // handler code never runs while the lock is held.
            handlers = _showToastNotification;
            if (handlers is null)
            {
                // Returns false when nothing is listening and the toast is either not kept or the
                // buffer is full. Only TryShowToast passes this result back to its caller.
                if (!options.KeepUntilShown) return false;
                if (_heldToasts.Count >= MaxHeldToasts) return false;
                _heldToasts.Add(options);
                return true;
            }
        }

        handlers(options);
        return true;
    }
}
