/*
 * Drives the force plate debug panel: it starts and stops acquisition and keeps a short,
 * downsampled history of force samples for plotting, alongside a formatted view of the latest
 * sample. Start builds a ring buffer from the hardware settings and starts the device, keeping the
 * returned scope for Stop. The device's Started event hands over the buffer, whose DataReceived
 * batches are decimated toward MaxGraphSampleRate and appended to a time-windowed list published
 * through a subject. A subscription throttles that subject to 20 ms ticks on the UI thread, where
 * it bumps the invalidate flags and refreshes LiveFrame.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using MelraLin.Collect.Core;
using MoreLinq;
using ReactiveUI;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Model.Collect;
using TelnoRen.Utilities.Threads;
using MelraLin.Utils.Types.Extensions;
using MelraLin.WPF.VM;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

public sealed class ForcePlateDebugVM : DeviceStatusDebugViewForcePlateVM, IForcePlateDebugVM
{
    private readonly IHardwareDeviceForcePlateVM _deviceVM;
    private readonly ISettingsModel _settings;

    private readonly IForcePlateDevice _device;
    private readonly DisposableGroup _subscriptions = new();
    /// <summary>
    /// Holds the frames currently plotted and starts empty; as a BehaviorSubject it keeps the
    /// latest list in Value, which OnDataReceived reads to append new samples.
    /// </summary>
    private readonly BehaviorSubject<IReadOnlyList<ForceSample>> _visibleFramesV2 = new([]);

    #region UI-bound props

    private ICommand? _clearZeroCommand;
    private DelegateCommand? _startCommand;
    private DelegateCommand? _stopCommand;
    private DelegateCommand? _zeroSetCommand;

    private ForceDataFrameV2VM? _liveFrame;
    private uint _maxGraphSampleRate;

    /// <summary>
    /// The invalidate flags carry no data; each increment raises a change notification that tells
    /// bound plots to redraw.
    /// </summary>
    private int _invalidateFlag;
    private int _invalidateFlagCoP;

    public int InvalidateFlag
    {
        get => _invalidateFlag;
        set => this.RaiseAndSetIfChanged(ref _invalidateFlag, value);
    }

    public int InvalidateFlagCoP
    {
        get => _invalidateFlagCoP;
        set => this.RaiseAndSetIfChanged(ref _invalidateFlagCoP, value);
    }

    public ForceDataFrameV2VM? LiveFrame
    {
        get => _liveFrame;
        private set => this.RaiseAndSetIfChanged(ref _liveFrame, value);
    }

    public uint MaxGraphSampleRate
    {
        get => _maxGraphSampleRate;
        set => this.RaiseAndSetIfChanged(ref _maxGraphSampleRate, value);
    }

    #endregion

    public ForcePlateDebugVM(IHardwareDeviceForcePlateVM deviceVM, ISettingsModel settings)
        : base(deviceVM)
    {
        _deviceVM = deviceVM;
        _settings = settings;
        _device = _deviceVM.DataDevice;
        // Started hands over the data buffer of each new acquisition; see OnStarted.
        _device.Started += OnStarted;
        HistoryInterval = TimeSpan.FromSeconds(3);
        MaxGraphSampleRate = 100u;

        // Get notifications of updates to the visible plot frames
        _subscriptions.Add(_visibleFramesV2.Sample(TimeSpan.FromMilliseconds(20))
            .ObserveOn(ThreadingDiscipline.UiScheduler)
            .Subscribe(OnVisibleFramesChangedAssumingUiThread));

        // Placeholder dashes are shown until the first sample arrives.
        LiveFrame = new ForceDataFrameV2VM("-", "-", "-", "-", "-", "-", "0");
    }

    #region IDisposable support

    private bool _isDisposed;
    private IForcePlateDataBuffer? _forcePlateBuffer;
    private IDisposable? _startScope;

    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            // Ends any running acquisition before the buffer handler is detached and the subject
            // is disposed.
            _startScope?.Dispose();

            if (_forcePlateBuffer != null)
            {
                _forcePlateBuffer.DataReceived -= OnDataReceived;
            }

            _visibleFramesV2.Dispose();
            _subscriptions.Dispose();
        }
        finally
        {
            // Runs in finally so the base class still detaches its monitor handlers if cleanup
            // here throws.
            base.Dispose();

            _isDisposed = true;
        }
    }

    #endregion
    #region UI-bound events

    public ICommand ClearZeroCommand => _clearZeroCommand ??= new DelegateCommand(ClearZero);
    public TimeSpan HistoryInterval { get; set; }

    public ICommand StartCommand => _startCommand ??= new DelegateCommand(Start);
    public ICommand StopCommand => _stopCommand ??= new DelegateCommand(Stop);
    public ICommand ZeroSetCommand => _zeroSetCommand ??= new DelegateCommand(ZeroSet);

    private static ForceDataFrameV2VM? ToFrameV2VM(ForceSample? d)
    {
        // Null arrives from LastOrDefault on an empty frame list, which leaves LiveFrame null.
        if (d == default)
        {
            return null;
        }

        // A fixed en-US culture keeps a dot as the decimal separator whatever the system locale.
        // The format "0.#" gives at most one decimal, so 12.34 shows as 12.3 and 12.0 as 12. The
        // time format shows only seconds and milliseconds, so a time of 1 min 5.25 s reads 05.250
        // s.
        var ci = new CultureInfo("en-US");
        return new ForceDataFrameV2VM
        {
            Fx = d.Fx.ToString("0.#", ci),
            Fy = d.Fy.ToString("0.#", ci),
            Fz = d.Fz.ToString("0.#", ci),
            Mx = d.Mx.ToString("0.#", ci),
            My = d.My.ToString("0.#", ci),
            Mz = d.Mz.ToString("0.#", ci),
            Time = d.Time.ToString("ss\\.fff") + " s"
        };
    }

    #endregion

    private void Clear()
    {
        if (_isDisposed)
        {
            return;
        }

        // Publishing an empty list resets the plot; the throttled subscription then redraws and
        // sets LiveFrame to null.
        _visibleFramesV2.OnNext([]);
    }

    private void ClearZero()
    {
    }

    private IReadOnlyList<ForceSample> GetVisibleFramesV2(IReadOnlyList<ForceSample> data,
        IReadOnlyList<ForceSample> existingVisibleFrames)
    {
        // Derives the ratio of the measured input rate to the graph cap, rounded to an integer and
        // at least 1. At 1000 samples/s with a cap of 100 the result is 10, while a zero rate
        // before any statistics exist gives 1.
        var decimationFactor = Convert.ToInt32(AverageSamplesPerSecond / MaxGraphSampleRate);
        // Skipping (Count - 1) % factor samples first aligns the stride so the newest sample is
        // always kept. With 25 samples and a factor of 10, four are skipped and TakeEvery keeps
        // indices 4, 14 and 24.
        decimationFactor = Math.Max(1, decimationFactor);

        // Downsample incoming frames
        var downsampledNewFrames =
            data
                .Skip((data.Count - 1) % decimationFactor)
                .TakeEvery(decimationFactor)
                .ToList();

        // Append them to the existing ones and drop those from the beginning that are older than 5 seconds from the
        // newest frame
        if (downsampledNewFrames.Count == 0)
        {
            // A batch that yields no frames leaves the plotted list unchanged.
            return existingVisibleFrames;
        }

        // The window is measured back from the newest incoming sample's time, not from the wall
        // clock, and SkipUntil trims the leading frames of the combined list against it.
        var lastTime = downsampledNewFrames.Last().Time;

        return
            existingVisibleFrames.Concat(downsampledNewFrames)
                .SkipUntil(f => lastTime - f.Time <= TimeSpan.FromSeconds(5))
                .ToList();
    }

    private void OnDataReceived(IReadOnlyList<ForceSample> forceSamples)
    {
        if (forceSamples.Count == 0)
        {
            return;
        }

        if (_isDisposed)
        {
            return;
        }

        var existingVisibleFrames = _visibleFramesV2.Value;
        // Each new list is built from the previous one, so frames accumulate across batches until
        // they fall out of the time window.
        var newVisibleFrames = GetVisibleFramesV2(forceSamples, existingVisibleFrames);

        _visibleFramesV2.OnNext(newVisibleFrames);

        if (newVisibleFrames.Count > 0)
        {
            // Updates LiveFrame on every batch; the throttled subscription also sets it from the
            // same list on its next tick.
            LiveFrame = ToFrameV2VM(newVisibleFrames[^1]);
        }
    }

    private void OnStarted(IForcePlateDataBuffer forcePlateDataBuffer)
    {
        // Detaching from the previous buffer first keeps an earlier acquisition from feeding
        // frames alongside the new one.
        if (_forcePlateBuffer != null)
        {
            _forcePlateBuffer.DataReceived -= OnDataReceived;
        }

        _forcePlateBuffer = forcePlateDataBuffer;
        _forcePlateBuffer.DataReceived += OnDataReceived;
        // Drops frames plotted from an earlier acquisition.
        Clear();
    }

    private void OnVisibleFramesChangedAssumingUiThread(IReadOnlyList<ForceSample> visibleFrames)
    {
        InvalidateFlag++;
        InvalidateFlagCoP++;

        var latestFrame = visibleFrames.LastOrDefault();
        LiveFrame = ToFrameV2VM(latestFrame);
    }

    private void Start()
    {
        // Starting from the debug view enables the device first if it was disabled.
        if (!_deviceVM.IsEnabled)
        {
            _deviceVM.IsEnabled = true;
        }

        // DEVICESETTINGS

        var versioning = SensorPlateVersions.GetFromVersionNumber(_settings.Hardware.SensorPlateVersion);

        // Device-specific settings and the force plate part of the sensor plate version together
        // configure the ring buffer that the device fills.
        var ultimateSettings = _settings.Hardware.GetForcePlateSettings(_device.Identifier);
        var buffer = new ForcePlateDataRingBuffer(20.s(), ultimateSettings, versioning.ForcePlate);

        // The returned scope represents the running acquisition; Stop and Dispose end it by
        // disposing it.
        _startScope = _device.Start(buffer);
    }

    private void Stop()
    {
        _startScope?.Dispose();
    }

    private void ZeroSet()
    {
    }
}
