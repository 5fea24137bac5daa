/*
 * Tracks the system state from session, take and capture notifications. When a take closes or a
 * capture stops, it checks the playback model's A and B slots to choose between Idle and
 * NoSession. Every change goes through the SystemState setter, which raises SystemStateChanged
 * only when the value differs, and SystemStateObservable turns that event into a stream.
 */
using System;
using System.Reactive.Linq;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.State;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;

namespace TelnoRen.Model.State;

public sealed class SystemStateModel(IPlaybackModel playbackModel)
    : ISystemStateModel, IControlCaptureStateService
{
    private readonly IPlaybackModel _playbackModel =
        playbackModel ?? throw new ArgumentNullException(nameof(playbackModel));

    private bool _isDisposed;

    private SystemStateEnum _systemState;

    #region ISystemStateModel implementation
    public event Action<SystemStateEnum>? SystemStateChanged;

    public SystemStateEnum SystemState
    {
        get => _systemState;
        private set
        {
            if (_systemState == value)
            {
                return;
            }

            _systemState = value;
            SystemStateChanged?.Invoke(value);
        }
    }
    /// <summary>
    /// Defer reads _systemState at subscription time, so each subscriber first receives the current
    /// state and then every later change.
    /// </summary>
    public IObservable<SystemStateEnum> SystemStateObservable =>
        Observable.Defer(() => Observable
            .FromEvent<SystemStateEnum>(h => SystemStateChanged += h, h => SystemStateChanged -= h)
            .StartWith(_systemState));
    #endregion

    #region IDisposable implementation
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // Only sets the flag: nothing is released and SystemStateChanged subscribers stay
        // attached.
        _isDisposed = true;
    }

    #endregion

    #region IControlCaptureStateService implementation

    public void NotifyEndSession()
    {
        SystemState = SystemStateEnum.NoSession;
    }

    public void NotifyOpenTake()
    {
        SystemState = SystemStateEnum.Idle;
    }

    public void NotifyCloseTake()
    {
        // While either playback slot still holds a take, the state is left unchanged.
        if (_playbackModel.ActivePlaybackTakeA.Value?.Take == null && _playbackModel.ActivePlaybackTakeB.Value?.Take == null)
        {
            SystemState = SystemStateEnum.NoSession;
        }
    }

    public void StartCapture()
    {
        SystemState = SystemStateEnum.PreparingToCapture;
    }

    public void StopCapture()
    {
        // Only a stop that follows StartCapture changes state; for example, a call made while Idle
        // returns without raising any event.
        if (SystemState != SystemStateEnum.PreparingToCapture)
        {
            return;
        }

        if (_playbackModel.ActivePlaybackTakeA.Value?.Take == null && _playbackModel.ActivePlaybackTakeB.Value?.Take == null)
        {
            SystemState = SystemStateEnum.NoSession;
            return;
        }

        SystemState = SystemStateEnum.Idle;
    }

    #endregion
}
