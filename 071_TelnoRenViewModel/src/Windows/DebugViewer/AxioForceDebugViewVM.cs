/*
 * Presents live force-plate diagnostics and a few settings for debugging. Most displayed
 * properties read straight from the optional diagnostics source, with N/A, false or settings
 * fallbacks when it is absent. They raise no change notifications on their own, so Refresh
 * re-announces them and rebuilds the device list. Refresh is triggered by the refresh and sync
 * commands, or by a background loop that polls once a second while AutoRefresh is on. Clock-sync
 * mode changes go through SelectedClockSyncMode and are written to the settings only when the
 * change command runs.
 */
using System.Collections.ObjectModel;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using System.Windows;
using System.Windows.Input;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Settings.Hardware;
using Humanizer;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

public sealed class AxioForceDebugViewVM : ReactiveObject, IAxioForceDebugViewVM
{
    private readonly IAxioForceDiagnostics? _diagnostics;
    private readonly AxioForceSettings _settings;
    private readonly ObservableCollection<AxioForceDeviceStatusVM> _devicesSource = new();
    private readonly ReadOnlyObservableCollection<IAxioForceDeviceStatusVM> _devices;
    private bool _autoRefresh;
    private ICommand? _refreshCommand;
    private ICommand? _requestSyncCommand;
    private ICommand? _changeClockSyncModeCommand;
    private string? _selectedClockSyncMode;
    /// <summary>
    /// The writable collection behind Devices; RefreshDevices clears and refills it, and the
    /// read-only wrapper passes those changes on to bindings.
    /// </summary>
    private readonly ObservableCollection<IAxioForceDeviceStatusVM> _typedSource;

    public string[] AvailableClockSyncModes { get; } = { "NtpSync" };

    public AxioForceDebugViewVM(
        AxioForceSettings settings,
        IAxioForceDiagnostics? diagnostics)
    {
        _settings = settings;
        _diagnostics = diagnostics;
        _selectedClockSyncMode = settings.ClockSyncMode.ToString();

        var source = new ObservableCollection<IAxioForceDeviceStatusVM>();
        _devices = new ReadOnlyObservableCollection<IAxioForceDeviceStatusVM>(source);
        _devicesSource = [];
        _typedSource = source;

        // Started without awaiting, so the polling loop runs alongside the rest of the object and
        // the constructor returns at once.
        InitAsync();
    }

    public bool IsEnabled => _diagnostics != null;

    public bool IsInitialized => _diagnostics?.IsInitialized ?? false;

    /// <summary>
    /// Without diagnostics this reports the configured setting rather than false.
    /// </summary>
    public bool IsUsingNativeWrapper => _diagnostics?.IsUsingNativeWrapper ?? _settings.UseNativeWrapper;

    public string ClockSyncMode => _settings.ClockSyncMode.ToString();

    public string ClockSyncStrategy => _diagnostics?.ClockSyncStrategyName ?? "N/A";

    public bool IsClockSynchronized => _diagnostics?.IsClockSynchronized ?? false;

    public string EffectiveTimestampSource => _diagnostics?.EffectiveTimestampSource ?? "N/A";

    public string ClockOffset
    {
        get
        {
            var offset = _diagnostics?.ClockOffset ?? TimeSpan.Zero;
            // A zero offset, including the no-diagnostics case, shows N/A; for example, 1.23456 ms
            // becomes "1.235 ms".
            return offset != TimeSpan.Zero ? $"{offset.TotalMilliseconds:F3} ms" : "N/A";
        }
    }

    public string SdkVersion => _diagnostics?.SdkVersion ?? "N/A";

    public bool DebugLogging
    {
        get => _settings.DebugLogging;
        set
        {
            _settings.DebugLogging = value;
            this.RaisePropertyChanged();
        }
    }

    public bool AutoRefresh
    {
        get => _autoRefresh;
        set => this.RaiseAndSetIfChanged(ref _autoRefresh, value);
    }

    public ReadOnlyObservableCollection<IAxioForceDeviceStatusVM> Devices => _devices;

    /// <summary>
    /// Refresh is marshalled onto the UI dispatcher because it raises notifications and changes a
    /// bound collection.
    /// </summary>
    public ICommand RefreshCommand => _refreshCommand ??= ReactiveCommand.Create(() => Application.Current.Dispatcher.Invoke(Refresh));

    public ICommand RequestSyncCommand => _requestSyncCommand ??= ReactiveCommand.Create<string>(deviceName =>
    {
        if (_diagnostics != null && !string.IsNullOrEmpty(deviceName))
        {
            _diagnostics.RequestNtpSync(deviceName);
        }

        // Refresh runs even when no sync was requested, so the view shows the latest state either
        // way.
        Refresh();
    });

    public ICommand ChangeClockSyncModeCommand => _changeClockSyncModeCommand ??= ReactiveCommand.Create(() =>
    {
        // A null or unparsable selection leaves the settings unchanged and raises nothing.
        if (Enum.TryParse<AxioForceClockSyncMode>(_selectedClockSyncMode, out var mode))
        {
            _settings.ClockSyncMode = mode;
            this.RaisePropertyChanged(nameof(ClockSyncMode));
        }
    });

    public string? SelectedClockSyncMode
    {
        get => _selectedClockSyncMode;
        set => this.RaiseAndSetIfChanged(ref _selectedClockSyncMode, value);
    }

    private void Refresh()
    {
        this.RaisePropertyChanged(nameof(IsInitialized));
        this.RaisePropertyChanged(nameof(IsUsingNativeWrapper));
        this.RaisePropertyChanged(nameof(ClockSyncMode));
        this.RaisePropertyChanged(nameof(ClockSyncStrategy));
        this.RaisePropertyChanged(nameof(IsClockSynchronized));
        this.RaisePropertyChanged(nameof(EffectiveTimestampSource));
        this.RaisePropertyChanged(nameof(ClockOffset));
        this.RaisePropertyChanged(nameof(SdkVersion));
        RefreshDevices();
    }

    private void RefreshDevices()
    {
        // Clearing first means that with no diagnostics the list ends up empty rather than keeping
        // stale devices.
        _typedSource.Clear();

        if (_diagnostics == null)
        {
            return;
        }

        foreach (var info in _diagnostics.GetDeviceDiagnostics())
        {
            _typedSource.Add(new AxioForceDeviceStatusVM(info));
        }
    }

    private async void InitAsync()
    {
        while (true)
        {
            await Task.Delay(1.Seconds());

            // The loop keeps waking every second even while AutoRefresh is off; it just skips the
            // refresh.
            if (!_autoRefresh)
            {
                continue;
            }

            Application.Current.Dispatcher.Invoke(Refresh);
        }
    }

    public void Dispose()
    {
    }
}
