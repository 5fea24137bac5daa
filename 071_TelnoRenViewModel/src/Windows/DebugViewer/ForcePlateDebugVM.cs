/*
 * Shows live force-plate readings in a debug viewer: it decimates incoming samples into a short
 * rolling history for graphs and formats the newest sample as text. The device's Started event
 * hands over a data buffer, whose DataReceived callbacks feed OnDataReceived. That method appends
 * to the BehaviorSubject history, which is sampled every 20 ms and marshalled to the UI thread to
 * bump the redraw counters and refresh LiveFrame. Start and Stop acquire and release a yielding
 * start scope on the device, which capture can take away at any time through
 * OnPlateTakenByCapture.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using MoreLinq;
using ReactiveUI;
using TelnoRen.Model.Collect;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Utilities;
using DisposableGroup = TelnoRen.Utilities.DisposableGroup;
using ForceSample = MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate.ForceSample;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

public sealed class ForcePlateDebugVM : DeviceStatusDebugViewForcePlateVM, IForcePlateDebugVM
{
    private readonly IHardwareDeviceForcePlateVM _deviceVM;

    private readonly ISettingsModel _settings;
    private readonly DisposableGroup _subscriptions = new();
    private ICommand? _clearZeroCommand;
    /// <summary>
    /// Redraw counters: only their change matters, so each increment makes RaiseAndSetIfChanged
    /// notify bound graphs.
    /// </summary>
    private int _invalidateFlag;
    private int _invalidateFlagCoP;

    private ForceDataFrameV2VM? _liveFrame;
    private uint _maxGraphSampleRate;
    private ReactiveCommand<Unit, Unit>? _startCommand;
    private ReactiveCommand<Unit, Unit>? _stopCommand;
    private ReactiveCommand<Unit, Unit>? _zeroSetCommand;
    /// <summary>
    /// Holds the current visible history; starts empty so Value is never null in OnDataReceived.
    /// </summary>
    private readonly BehaviorSubject<IReadOnlyList<ForceSample>> _visibleFramesV2 = new([]);
    private bool _isDisposed;
    private readonly IForcePlateDevice _device;
    /// <summary>
    /// The buffer currently subscribed to; kept so its handler can be detached on restart or
    /// Dispose.
    /// </summary>
    private IForcePlateDataBuffer? _forcePlateBuffer;
    /// <summary>
    /// Non-null only while this view owns the device run; set to null when capture takes the plate.
    /// </summary>
    private IDisposable? _startScope;

    public ForcePlateDebugVM(
        IHardwareDeviceForcePlateVM deviceVM,
        ISettingsModel settings) : base(deviceVM)
    {
        _deviceVM = deviceVM;
        _settings = settings;
        _device = _deviceVM.DataDevice;
        // Subscribed before any Start so a buffer started by any caller, including capture, is
        // picked up.
        _device.Started += OnStarted;
        HistoryInterval = TimeSpan.FromSeconds(3);
        MaxGraphSampleRate = 100;

        // Sample emits at most the latest history every 20 ms, limiting UI updates however fast
        // data arrives.
        _subscriptions.Add(
            _visibleFramesV2
                .Sample(TimeSpan.FromMilliseconds(20))
                .ObserveOn(ThreadingDiscipline.UiScheduler)
                .Subscribe(OnVisibleFramesChangedAssumingUiThread));

        // Placeholder text shown until the first sample arrives.
        LiveFrame = new ForceDataFrameV2VM("-", "-", "-", "-", "-", "-", "0");
    }

    public ICommand ClearZeroCommand => _clearZeroCommand ??= ReactiveCommand.Create(ClearZero);

    public TimeSpan HistoryInterval { get; set; }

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

    public ICommand StartCommand => _startCommand ??= ReactiveCommand.Create(Start);

    public ICommand StopCommand => _stopCommand ??= ReactiveCommand.Create(Stop);

    public ICommand ZeroSetCommand => _zeroSetCommand ??= ReactiveCommand.Create(ZeroSet);

    public override void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            // Detached first so a late Started cannot subscribe a handler to a new buffer during
            // teardown.
            _device.Started -= OnStarted;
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
            // Runs in finally so the base class is disposed even if an earlier release throws.
            base.Dispose();
            _isDisposed = true;
        }
    }

    private static ForceDataFrameV2VM? ToFrameV2VM(ForceSample? d)
    {
        if (d is null) return null;

        // A fixed culture keeps a point as the decimal separator whatever the machine locale.
        var us = new CultureInfo("en-US");

        return new ForceDataFrameV2VM
        {
            Fx = d.Fx.ToString("0.#", us),
            Fy = d.Fy.ToString("0.#", us),
            Fz = d.Fz.ToString("0.#", us),
            Mx = d.Mx.ToString("0.#", us),
            My = d.My.ToString("0.#", us),
            Mz = d.Mz.ToString("0.#", us),
            Time = d.Time.ToString(@"ss\.fff") + " s"
        };
    }

    private void Clear()
    {
        if (_isDisposed) return;
        // Pushing an empty list resets the graph history and, through the sampled stream, the live
        // frame.
        _visibleFramesV2.OnNext([]);
    }

    private void ClearZero()
    {
        // nop
    }
    
    private IReadOnlyList<ForceSample> GetVisibleFramesV2(
            IReadOnlyList<ForceSample> data,
            IReadOnlyList<ForceSample> existingVisibleFrames)
        {
            // Keeps about MaxGraphSampleRate points per second: a quotient of 10 keeps one sample
            // in ten.
            var divisor = Convert.ToInt32(AverageSamplesPerSecond / MaxGraphSampleRate);

            // Bump divisor in case graph rendering max sample rate is set to a super high number
            divisor = Math.Max(1, divisor);

            // Skip aligns the divisor-th samples so that the newest sample of each batch is kept,
            // so every batch adds at least one point.
            var newSubset = data
                .Skip((data.Count - 1) % divisor)
                .TakeEvery(divisor)
                .ToList();

            // Returning the same list keeps the BehaviorSubject content unchanged when nothing new
            // qualifies.
            if (newSubset.Count == 0) return existingVisibleFrames;

            // Drops leading samples more than 5 s older than the newest kept one; SkipWhile stops
            // at the first sample inside the window.
            var lastTime = newSubset.Last().Time;
            return existingVisibleFrames
                .Concat(newSubset)
                .SkipWhile(f => lastTime - f.Time > TimeSpan.FromSeconds(5))
                .ToList();
        }

    private void OnDataReceived(IReadOnlyList<ForceSample> forceSamples)
    {
        if (forceSamples.Count == 0) return;
        if (_isDisposed) return;

        var existingVisibleFrames = _visibleFramesV2.Value;
            // Example: 25 samples with divisor 10 skip 4 and keep indices 4, 14 and 24.
            var newVisibleFrames = GetVisibleFramesV2(forceSamples, existingVisibleFrames);
            _visibleFramesV2.OnNext(newVisibleFrames);
        if (newVisibleFrames.Count > 0)
            LiveFrame = ToFrameV2VM(newVisibleFrames[^1]);
    }

    private void OnStarted(IForcePlateDataBuffer forcePlateDataBuffer)
    {
        if (_forcePlateBuffer != null)
        {
            // Detaches from the previous buffer so samples are never handled twice after a
            // restart.
            _forcePlateBuffer.DataReceived -= OnDataReceived;
        }
        _forcePlateBuffer = forcePlateDataBuffer;
        _forcePlateBuffer.DataReceived += OnDataReceived;
        // Clears the previous run's history so points from two runs are not joined on one graph.
        Clear();
    }

    private void OnVisibleFramesChangedAssumingUiThread(IReadOnlyList<ForceSample> visibleFrames)
    {
        InvalidateFlag++;
        InvalidateFlagCoP++;
        var liveFrame = visibleFrames.LastOrDefault();
        LiveFrame = ToFrameV2VM(liveFrame);
    }
    
    private void Start()
    {
        // Enables the device view model first so the device can be started.
        if (!_deviceVM.IsEnabled) _deviceVM.IsEnabled = true;

        var plateVersion = SensorPlateVersions
            .GetFromVersionNumber(_settings.Hardware.SensorPlateVersion)
            .ForcePlate;
        var plateSettings = _settings.Hardware.GetForcePlateSettings(_device.Identifier);
        // A new ring buffer is built on every Start, even when an existing scope is kept.
        var fpdBuffer = new ForcePlateDataRingBuffer(20.s(), plateSettings, plateVersion);

        // Null means another caller already owns buffering; when capture later takes the plate,
        // the callback drops the scope so Stop does not end capture's run. A second Start while
        // this view holds the plate keeps the scope, so Stop can still release it.
        _startScope ??= _device.TryStartYielding(fpdBuffer, OnPlateTakenByCapture);
        if (_startScope is null)
        {
            Log.VM.Debug($"{_device.Identifier}: already buffering for another caller; Debug Viewer Start is a no-op");
            return;
        }

        Log.VM.Info($"{_device.Identifier}: Debug Viewer holds this device until capture needs it or Stop is pressed");
    }

    private void OnPlateTakenByCapture()
    {
        _startScope = null;
        Log.VM.Info($"{_device.Identifier}: capture took this device; the Debug Viewer now reads capture's buffer");
    }
    
    private void Stop()
    {
        // Disposing the scope ends only this view's run; after capture took the plate it is
        // already null.
        _startScope?.Dispose();
        _startScope = null;
    }

    private void ZeroSet()
    {
    }
}
