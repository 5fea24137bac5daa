/*
 * Tracks whether instant replay is active as an observable flag that starts false; SetActive
 * publishes only changes, and calls after Dispose do nothing.
 */
using System;
using TelnoRen.Model.Interfaces.State;
using MelraLin.Utils.Rx;

namespace TelnoRen.Model.State;

public sealed class InstantReplayStateModel: IInstantReplayStateModel
{
    private readonly MelraLin.Utils.Rx.ObservableProperty<bool> _isActive = new(false);

    private bool _isDisposed = false;

    public IObservable<bool> IsActive => _isActive;

    public void SetActive(bool value)
    {
        if (_isDisposed) return;

        // Skipping an unchanged value keeps subscribers from getting duplicate notifications.
        if (value == _isActive.Value) return;

        _isActive.OnNext(value);
    }

    public void Dispose()
    {
        if (_isDisposed) return;

        try
        {
            _isActive.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
