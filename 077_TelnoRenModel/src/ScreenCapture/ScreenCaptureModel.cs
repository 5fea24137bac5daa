using System.Reactive.Subjects;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;

namespace MelraLin.Video.ScreenCapture;

/// <summary>
/// Runs screen recordings of one pipeline (<see cref="IScreenCaptureServiceFactory"/>) one at a time and
/// publishes their state: NotCapturing -> Starting -> Started (<-> Pausing -> Paused) -> Stopping -> Stopped
/// -> NotCapturing; Error when a start fails or a running recording fails (the recording has ended then and
/// <see cref="ErrorException"/> tells why). Calls are serialized; a call that does not fit the state does
/// nothing (pause when not started, resume when not paused, stop when nothing records).
/// </summary>
public sealed class ScreenCaptureModel : IDisposable
{
    private readonly IScreenCaptureServiceFactory _factory;
    private readonly ObservableProperty<ScreenCaptureState> _state = new(ScreenCaptureState.NotCapturing);
    private readonly Subject<ScreenCaptureAvailability> _screenAvailability = new();
    private readonly BehaviorSubject<TimeSpan> _duration = new(TimeSpan.Zero);
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly object _serviceLock = new();
    private IScreenCaptureService? _service;
    private IDisposable? _serviceSubscriptions;
    private bool _isDisposed;

    public ScreenCaptureModel(IScreenCaptureServiceFactory factory)
    {
        _factory = factory ?? throw new ArgumentNullException(nameof(factory));
    }

    public IObservableProperty<ScreenCaptureState> State => _state;

    public IObservable<ScreenCaptureAvailability> ScreenAvailability => _screenAvailability;

    /// <summary>Recorded time of the current (or last) recording.</summary>
    public IObservable<TimeSpan> Duration => _duration;

    /// <summary>Why the last recording failed; null after a start that succeeded.</summary>
    public Exception? ErrorException { get; private set; }

    public string FileExtension => _factory.FileExtension;

    public async Task StartAsync(StartArgs args)
    {
        ArgumentNullException.ThrowIfNull(args);
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            ObjectDisposedException.ThrowIf(_isDisposed, this);
            var state = _state.Value;
            if (state is ScreenCaptureState.Starting or ScreenCaptureState.Started or ScreenCaptureState.Pausing
                or ScreenCaptureState.Paused)
            {
                return;
            }

            ErrorException = null;
            _duration.OnNext(TimeSpan.Zero);
            _state.Value = ScreenCaptureState.Starting;

            var service = _factory.Create();
            IScreenCaptureService? failedService = null;
            var subscriptions = new System.Reactive.Disposables.CompositeDisposable(
                service.Duration.Subscribe(_duration.OnNext),
                service.ScreenAvailability.Subscribe(_screenAvailability.OnNext),
                service.Failed.Subscribe(ex => HandleServiceFailed(service, ex)));
            lock (_serviceLock)
            {
                _service = service;
                _serviceSubscriptions = subscriptions;
            }

            try
            {
                await service.StartAsync(args).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Video.Error(ex, "Screen capture failed to start");
                failedService = DetachService(service);
                failedService?.Dispose();
                ErrorException = ex;
                _state.Value = ScreenCaptureState.Error;
                throw;
            }

            // A failure reported while starting has already detached the service.
            lock (_serviceLock)
            {
                if (!ReferenceEquals(_service, service))
                {
                    return;
                }
            }

            _state.Value = ScreenCaptureState.Started;
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task PauseAsync()
    {
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            var service = CurrentService();
            if (service is null || _state.Value != ScreenCaptureState.Started)
            {
                return;
            }

            _state.Value = ScreenCaptureState.Pausing;
            if (await RunOrFailAsync(service, service.PauseAsync).ConfigureAwait(false))
            {
                _state.Value = ScreenCaptureState.Paused;
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task ResumeAsync()
    {
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            var service = CurrentService();
            if (service is null || _state.Value != ScreenCaptureState.Paused)
            {
                return;
            }

            if (await RunOrFailAsync(service, service.ResumeAsync).ConfigureAwait(false))
            {
                _state.Value = ScreenCaptureState.Started;
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>Completes when the recording's file is complete (at once when nothing records).</summary>
    public async Task StopAsync()
    {
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            var service = CurrentService();
            if (service is null)
            {
                return;
            }

            _state.Value = ScreenCaptureState.Stopping;
            var stopped = await RunOrFailAsync(service, service.StopAsync).ConfigureAwait(false);
            DetachService(service)?.Dispose();
            if (stopped)
            {
                _state.Value = ScreenCaptureState.Stopped;
                _state.Value = ScreenCaptureState.NotCapturing;
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        _isDisposed = true;
        IScreenCaptureService? service;
        lock (_serviceLock)
        {
            service = _service;
        }

        if (service is not null)
        {
            DetachService(service);
            try
            {
                // Disposing a recording that still runs ends it; its file may be incomplete.
                service.Dispose();
            }
            catch (Exception ex)
            {
                Log.Video.Error(ex, "Disposing the screen capture failed");
            }
        }

        _screenAvailability.OnCompleted();
        _duration.OnCompleted();
        _state.Dispose();
        _screenAvailability.Dispose();
        _duration.Dispose();
    }

    private IScreenCaptureService? CurrentService()
    {
        lock (_serviceLock)
        {
            return _service;
        }
    }

    /// <summary>Runs one step of the recording; a failure ends the recording with the Error state.</summary>
    private async Task<bool> RunOrFailAsync(IScreenCaptureService service, Func<Task> step)
    {
        try
        {
            await step().ConfigureAwait(false);
            return CurrentService() == service;
        }
        catch (Exception ex)
        {
            HandleServiceFailed(service, ex);
            return false;
        }
    }

    private void HandleServiceFailed(IScreenCaptureService service, Exception ex)
    {
        var detached = DetachService(service);
        if (detached is null)
        {
            // Already ended (stopped, or an earlier failure).
            return;
        }

        Log.Video.Error(ex, "Screen capture failed");
        ErrorException = ex;
        try
        {
            detached.Dispose();
        }
        catch (Exception dex)
        {
            Log.Video.Error(dex, "Disposing the failed screen capture failed");
        }

        if (!_isDisposed)
        {
            _state.Value = ScreenCaptureState.Error;
        }
    }

    /// <summary>Returns the service when it was the current one (and is now detached), else null.</summary>
    private IScreenCaptureService? DetachService(IScreenCaptureService service)
    {
        IDisposable? subscriptions;
        lock (_serviceLock)
        {
            if (!ReferenceEquals(_service, service))
            {
                return null;
            }

            _service = null;
            subscriptions = _serviceSubscriptions;
            _serviceSubscriptions = null;
        }

        subscriptions?.Dispose();
        return service;
    }
}
