/*
 * Shared base for per-device status panels in the debug viewer: it exposes connection and enabled
 * state and relays data monitor statistics to the UI. The constructor captures the application
 * dispatcher and turns the connection and enabled streams into ReactiveUI output properties. When
 * a monitor is given, it also hooks the monitor's duplicate-timestamp and sample-batch events.
 * Those events may arrive off the UI thread, so each handler reposts itself through the dispatcher
 * before touching bound properties. Dispose detaches these handlers and releases both output
 * properties.
 */
using System;
using System.Reactive.Linq;
using ReactiveUI;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using MelraLin.Collect.Core;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MotionCatalyst.Logging;


namespace TelnoRen.ViewModel.Windows.DebugViewer;

public abstract class DeviceStatusDebugViewVM : ReactiveObject, IDeviceStatusDebugViewVM
{
    /// <summary>
    ///     UI-bound properties
    /// </summary>
    public bool IsConnected => _isConnectedProp.Value;
    /// <summary>
    /// Reads come from the output property that follows the device view model, defaulting to false;
    /// writes go straight to the device view model, and this property only changes once that change
    /// flows back through WhenAnyValue.
    /// </summary>
    public bool IsEnabled { get => _isEnabledProp?.Value ?? false; set => _deviceVM.IsEnabled = value; }

    private readonly IHardwareDeviceVM _deviceVM;
    private readonly Dispatcher _dispatcher;
    private readonly HardwareDataMonitor? _monitor;
    private readonly Random _random; // SonarQube S2245 - not cryptographically secure, only used for UI color randomness
    private Brush? _dataMonitorColorBrush;

    private uint _duplicateTimestampOccurrences;
    private readonly ObservableAsPropertyHelper<bool> _isConnectedProp;
    private bool _isDisposed;
    private readonly ObservableAsPropertyHelper<bool> _isEnabledProp;

    protected DeviceStatusDebugViewVM(HardwareDataMonitor? monitor,
        IHardwareDeviceVM deviceVM, IObservable<bool> isConnected, string deviceIdentifier)
    {
        // Taken from the running WPF application, so instances must be created while
        // Application.Current exists.
        _dispatcher = Application.Current.Dispatcher;
        _monitor = monitor;
        _deviceVM = deviceVM ?? throw new ArgumentNullException(nameof(deviceVM));
        _random = new Random();

        DeviceIdentifier = deviceIdentifier;
        _isConnectedProp = isConnected.ToProperty(this, vm => vm.IsConnected);

        // Mirrors the device view model's IsEnabled; setting IsEnabled here round-trips through
        // this subscription.
        _isEnabledProp =
            deviceVM
                .WhenAnyValue(v => v.IsEnabled)
                .Catch<bool, Exception>(e =>
                {
                    // Should never happen, but just in case
                    Log.VM.Error(e, "Error when determining the value of the IsEnabled property");
                    // Completing with no values keeps the last known IsEnabled instead of letting
                    // the error end the output property with an exception.
                    return Observable.Empty<bool>();
                })
                .ToProperty(this, vm => vm.IsEnabled);

        // Without a monitor no events are hooked, so the duplicate counter, colour brush and
        // averages never update.
        if (monitor == null) return;

        // These handlers are detached in Dispose.
        monitor.DuplicateTimestampsDetected += MonitorOnDuplicateTimestampsDetected;
        monitor.SampleBatchReceived += MonitorOnSampleBatchReceived;
    }

    public virtual void Dispose()
    {
        // Repeated calls are ignored, and the finally block marks the instance disposed even if
        // releasing a subscription throws.
        if (_isDisposed)
        {
            return;
        }

        try
        {
            if (_monitor != null)
            {
                _monitor.DuplicateTimestampsDetected -= MonitorOnDuplicateTimestampsDetected;
                _monitor.SampleBatchReceived -= MonitorOnSampleBatchReceived;
            }

            _isEnabledProp?.Dispose();
            _isConnectedProp.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// These are computed on every read and raise no notifications of their own;
    /// MonitorOnSampleBatchReceived raises them once per batch.
    /// </summary>
    public double AverageBatchesPerSecond => _monitor.AverageBatchesPerSecond;
    public double AverageSamplesPerBatch => _monitor.AverageSamplesPerBatch;
    public double AverageSamplesPerSecond => _monitor.AverageSamplesPerSecond;

    public Brush? DataMonitorColorBrush
    {
        get => _dataMonitorColorBrush;
        set => this.RaiseAndSetIfChanged(ref _dataMonitorColorBrush, value);
    }

    public string DeviceIdentifier { get; }
    public string DeviceTypeName => _deviceVM.DataDevice.DeviceTypeName;

    public uint DuplicateTimestampOccurrences
    {
        get => _duplicateTimestampOccurrences;
        set => this.RaiseAndSetIfChanged(ref _duplicateTimestampOccurrences, value);
    }

    private void MonitorOnDuplicateTimestampsDetected()
    {
        // Re-queues the same handler on the UI thread and returns, so the counter is only ever
        // changed there; BeginInvoke does not block the monitor's thread.
        if (!_dispatcher.CheckAccess())
        {
            _dispatcher.BeginInvoke(MonitorOnDuplicateTimestampsDetected);
            return;
        }

        DuplicateTimestampOccurrences++;
    }

    private void MonitorOnSampleBatchReceived()
    {
        if (!_dispatcher.CheckAccess())
        {
            _dispatcher.BeginInvoke(MonitorOnSampleBatchReceived);
            return;
        }

        // SonarQube S2245: Random used only for UI color randomness, not security
        var rgb = new byte[3];
        // A new random colour on every batch makes the brush flicker while data flows, giving a
        // visible sign that batches are arriving.
        _random.NextBytes(rgb);

        DataMonitorColorBrush = new SolidColorBrush(Color.FromRgb(rgb[0], rgb[1], rgb[2]));
        this.RaisePropertyChanged(nameof(AverageSamplesPerSecond));
        this.RaisePropertyChanged(nameof(AverageSamplesPerBatch));
        this.RaisePropertyChanged(nameof(AverageBatchesPerSecond));
    }
}
