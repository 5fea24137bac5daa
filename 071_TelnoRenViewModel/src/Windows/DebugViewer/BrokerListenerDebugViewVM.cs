/*
 * Mirrors the listener service's state into bindable properties and lets the user start or stop it
 * and copy its pipe name. State flows one way: every StateChanged event, and the end of every
 * toggle, call RefreshFromService, which overwrites IsRunning, PipeName and StatusText from the
 * service. Each command's ability to run comes from a property, so toggling is blocked while busy
 * and copying is blocked while there is no pipe name. Dispose detaches from the service event.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;

using MelraLin.Utils.Rx;

using MotionCatalyst.Logging;

using ReactiveUI;

using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

/// <summary>
/// Developer-only debug view controlling the BrokerListenerService.
/// This VM does no domain work — it only drives the service and renders its state.
/// </summary>
public sealed class BrokerListenerDebugViewVM : ReactiveObject, IBrokerListenerDebugViewVM
{
    private readonly IBrokerListenerService _service;
    private readonly ISchedulers _schedulers;
    private readonly IDisposable _stateSubscription;

    private bool _isRunning;
    private string _pipeName = string.Empty;
    private string _statusText = "Stopped — toggle to start the brokered MCP listener";
    private bool _isBusy;

    public BrokerListenerDebugViewVM(IBrokerListenerService service, ISchedulers schedulers)
    {
        _service   = service   ?? throw new ArgumentNullException(nameof(service));
        _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));

        // Can run only while IsBusy is false, which keeps a start and a stop from overlapping.
        ToggleListenerCommand = ReactiveCommand.CreateFromTask(
            ToggleAsync,
            this.WhenAnyValue(x => x.IsBusy, busy => !busy),
            schedulers.Dispatcher);

        CopyPipeNameCommand = ReactiveCommand.Create(
            CopyPipeName,
            this.WhenAnyValue(x => x.PipeName, name => !string.IsNullOrEmpty(name)),
            schedulers.Dispatcher);

        // ObserveOn moves handling onto the dispatcher scheduler, so property updates happen there
        // whichever thread raises the event.
        _stateSubscription = Observable.FromEventPattern(
                h => _service.StateChanged += h,
                h => _service.StateChanged -= h)
            .ObserveOn(schedulers.Dispatcher)
            .Subscribe(_ => RefreshFromService());

        // Initial sync so the view reflects the service before any event arrives.
        RefreshFromService();
    }

    public bool IsRunning
    {
        get => _isRunning;
        private set => this.RaiseAndSetIfChanged(ref _isRunning, value);
    }

    public string PipeName
    {
        get => _pipeName;
        private set => this.RaiseAndSetIfChanged(ref _pipeName, value);
    }

    public string StatusText
    {
        get => _statusText;
        private set => this.RaiseAndSetIfChanged(ref _statusText, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set => this.RaiseAndSetIfChanged(ref _isBusy, value);
    }

    public ICommand ToggleListenerCommand { get; }

    public ICommand CopyPipeNameCommand { get; }

    public void Dispose()
    {
        _stateSubscription.Dispose();
    }

    private async Task ToggleAsync()
    {
        IsBusy = true;
        try
        {
            // The branch uses the service's own running flag rather than the view model's cached
            // copy.
            if (_service.IsRunning)
            {
                StatusText = "Stopping…";
                // ConfigureAwait(true) resumes on the captured context, so the property setters
                // that follow run there.
                await _service.StopAsync().ConfigureAwait(true);
            }
            else
            {
                StatusText = "Starting…";
                var pipe = await _service.StartAsync().ConfigureAwait(true);
                if (string.IsNullOrEmpty(pipe))
                {
                    StatusText = "Listener not available in this build (SnoopEnabled=false)";
                }
            }
        }
        catch (Exception ex)
        {
            Log.App.Warn(ex, "Broker listener toggle failed");
            StatusText = $"Error: {ex.Message}";
        }
        finally
        {
            // Resyncs from the service whether the toggle succeeded or threw, then clears IsBusy
            // so the command becomes available again.
            RefreshFromService();
            IsBusy = false;
        }
    }

    private void CopyPipeName()
    {
        try
        {
            // Clipboard access can throw, for example when another process holds the clipboard;
            // the failure is logged and shown in StatusText rather than propagated.
            Clipboard.SetText(PipeName);
            StatusText = $"Pipe name copied: {PipeName}";
        }
        catch (Exception ex)
        {
            Log.App.Warn(ex, "Failed to copy pipe name to clipboard");
            StatusText = $"Copy failed: {ex.Message}";
        }
    }

    private void RefreshFromService()
    {
        IsRunning = _service.IsRunning;
        var pipe  = _service.PipeName;
        // A null pipe name becomes empty, which also disables the copy command.
        PipeName  = pipe ?? string.Empty;
        StatusText = IsRunning ? $"Listening on pipe '{pipe}' — attach via mc_attach" : "Stopped — toggle to start the brokered MCP listener";
    }
}
