using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using TelnoRen.Collect.HardwareVersions;
using MelraLin.Collect.SensorPlate;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using TelnoRen.Utilities;
using MotionCatalyst.Logging;
using Observable = System.Reactive.Linq.Observable;
using MelraLin.Collect.Core.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;
using DeviceType = MelraLin.Collect.Core.DeviceType;

namespace MelraLin.Collect.ForcePlate;

[DebuggerDisplay("ForcePlateDevice {Identifier} {Address}")]
public sealed class ForcePlateDevice : ReactiveObject, IForcePlateDevice
{
  private readonly DisposableGroup _cd;
  private readonly HardwareSettings _hwSettings;
  private readonly IForcePlateStreamer _streamer;
  private readonly ForcePlateDeviceSettings _settings;
  private readonly ForcePlateZeroLevelSerializer _zeroLevelSerializer;
  private readonly ISchedulers _schedulers;
  private readonly TimeProvider _timeProvider;
  private static readonly TimeSpan MaxWaitTime = new(0, 0, 10);
  // Minimum time between two quick tares issued by this device.
  private static readonly TimeSpan QuickTareCooldown = TimeSpan.FromSeconds(5);
  // Slow routine re-tare check cadence while buffering.
  private static readonly TimeSpan PeriodicTareCheckInterval = TimeSpan.FromMinutes(5);
  // A stored zero older than this is refreshed by the periodic re-tare check.
  private static readonly TimeSpan MaxTareAge = TimeSpan.FromHours(1);
  private static readonly int BiasRecoveryMaxAttempts = 3;
  private ForcePlateDeviceAcquisitionScope? _acquisitionScope;
  // Invoked when a capture takes the plate from a yielding holder.
  private Action? _onAcquisitionYielded;
  private NegativeFzBiasDetector? _biasDetector;
  private IDisposable? _periodicTareTimer;
  private bool _isDisposed;
  private bool _isEnabled;
  private ForcePlateError _lastError;
  private ForcePlateDeviceOpenScope? _openScope;
  private readonly ObservableAsPropertyHelper<bool> _isConnectedProp;
  private readonly Lock _syncRoot = new();
  // Mirrors whether the stored zero was last cleared, so the UI can react off
  // CalibrationRevision without polling TryGetStoredZeroLevel.
  private bool _calibrationIsCleared;
  private int _calibrationRevision;
  private long _lastQuickTareUtcTicks;
  private int _biasRecoveryRunning;
  private int _routineTareSuspensions;

  // Keeps routine re-tares and bias recovery from issuing overlapping quick tares.
  private readonly SemaphoreSlim _tareInFlight = new(1, 1);
  /// <summary>
  /// A device for the plate <paramref name="id"/>: its streamer comes from the connectivity
  /// model, its settings (enabled, rotation, stored zero level) from the hardware settings, and it
  /// reads as connected while the connectivity model lists the plate.
  /// </summary>
  public ForcePlateDevice(
    ForcePlateIdentifier id,
    IForceDeviceConnectivityModel deviceConnectivityModel,
    HardwareSettings hwSettings,
    ISchedulers schedulers)
  {
    ArgumentNullException.ThrowIfNull(deviceConnectivityModel);
    Identifier = id;
    _hwSettings = hwSettings ?? throw new ArgumentNullException(nameof(hwSettings));
    _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
    _timeProvider = TimeProvider.System;
    _cd = new DisposableGroup();
    _settings = hwSettings.GetOrCreateForcePlateSettings(id);
    _isEnabled = _settings.IsEnabled;
    _zeroLevelSerializer = new ForcePlateZeroLevelSerializer(id, _settings, hwSettings);
    _streamer = deviceConnectivityModel.TryCreateStreamer(id)
      ?? throw new ArgumentException($"No streamer for force plate {id}.", nameof(id));
    DataMonitor = new HardwareDataMonitor($"ForcePlate {id}");
    _isConnectedProp = DynamicData.ObservableListEx
      .QueryWhenChanged(deviceConnectivityModel.AvailableDevices.Connect(), devices => devices.Contains(id))
      .DistinctUntilChanged()
      .ToProperty(this, nameof(IsConnected), initialValue: deviceConnectivityModel.AvailableDevices.Items.Contains(id));
  }

  public event Action<ForcePlateError>? LastErrorChanged;
  public ForcePlateAddress Address => Streamer.Address;
  public HardwareDataMonitor DataMonitor { get; }
  public DeviceType DeviceType => DeviceType.ForcePlate;
  public string DeviceTypeName => "Force Plate";
  public ForcePlateIdentifier Identifier { get; }
  public bool IsConnected => _isConnectedProp.Value;
  public bool IsEnabled
  {
    get => _settings.IsEnabled;
    set
    {
      _settings.IsEnabled = value;
      this.RaiseAndSetIfChanged(ref _isEnabled, value);
    }
  }
  public ForcePlateError LastError
  {
    get => _lastError;
    private set
    {
      _lastError = value;
      LastErrorChanged?.Invoke(value);
    }
  }
  public event Action<IForcePlateDataBuffer>? Started;
  public event Action? Stopped;
  public bool IsBuffering => _acquisitionScope is { HasError: false };
  public int RotateCcw
  {
    get => _settings.RotateCcw;
    set
    {
      // Returns without saving when the value is unchanged; this compares the raw value, so 360 is
      // saved as 0 even though it means no rotation.
      if (value == RotateCcw)
      {
        return;
      }
      // The stored value is reduced modulo 360, so 450 is saved as 90. C# keeps the sign of the
      // dividend, so -90 stays -90.
      _settings.RotateCcw = value % 360;
      _hwSettings.Save();
    }
  }

  /// <summary>
  /// <c>True</c> after the stored zero-level was cleared, so center-of-pressure must be blocked.
  /// Private setter: nothing but the Set/Clear paths writes it.
  /// </summary>
  public bool CalibrationIsCleared { get => _calibrationIsCleared; private set => this.RaiseAndSetIfChanged(ref _calibrationIsCleared, value); }

  /// <summary>
  /// Bumps whenever the calibration is set or cleared (the same moment
  /// <see cref="CalibrationIsCleared"/> is updated), so the UI can refresh instead of
  /// polling for "no calibration".
  /// </summary>
  public int CalibrationRevision { get => _calibrationRevision; private set => this.RaiseAndSetIfChanged(ref _calibrationRevision, value); }

  public ZeroLevelMethod ZeroLevelMethod => Streamer.ZeroLevelMethod;

  public void ClearCalibration()
  {
    SetStoredZeroLevelForDevice(null);
  }

  public void Dispose()
  {
    using (_syncRoot.EnterScope())
    {
      // Repeated calls return early; the flag is set in finally, so a throwing member dispose
      // still marks the device disposed.
      if (_isDisposed)
      {
        return;
      }

      try
      {
        // The timer is disposed first so no periodic check fires against a half-disposed
        // acquisition.
        _periodicTareTimer?.Dispose();
        _acquisitionScope?.Dispose();
        _openScope?.Dispose();
        _isConnectedProp.Dispose();
        _cd.Dispose();
        _streamer.Dispose();
        _tareInFlight.Dispose();
      }
      finally
      {
        _isDisposed = true;
      }
    }
  }

  private IForcePlateStreamer Streamer => _streamer;

  /// <summary>
  /// Replaces the stored zero-level frame and persists it through the zero-level serializer.
  /// Used by calibration / clear-calibration.
  /// </summary>
  public void SetStoredZeroLevelForDevice(RawForceZeroFrame? zeroSetFrame)
  {
    try
    {
      _zeroLevelSerializer.SetStoredZeroLevelForDevice(zeroSetFrame);
      // Set only after the serializer write succeeds, so a failed write leaves the flags
      // unchanged.
      CalibrationIsCleared = zeroSetFrame is null;
      CalibrationRevision++;
    }
    catch (ObjectDisposedException)
    {
      // Device disposed mid-write (app shutdown); nothing left to persist.
    }
  }

  /// <summary>
  /// Starts buffering streamed force-plate data into <paramref name="buffer"/>. Only one
  /// caller can buffer at a time.
  /// </summary>
  /// <returns>A <see cref="System.IDisposable"/> that releases this caller's hold.</returns>
  /// <exception cref="InvalidOperationException">
  /// Another caller is already buffering — callers that treat a busy device as an
  /// outcome rather than an error should use <see cref="TryStart"/>.
  /// </exception>
  /// <exception cref="ObjectDisposedException">The device has been disposed.</exception>
  public IDisposable Start(IForcePlateDataBuffer buffer)
  {
    return TryStart(buffer)
      ?? throw new InvalidOperationException(
        "Force plate is already buffering for another caller; call TryStart instead if a "
        + "busy device is an outcome you react to rather than an error.").AddData(ToString());
  }

  /// <summary>
  /// Starts buffering if nobody else is.
  /// </summary>
  /// <returns>
  /// The releasing <see cref="System.IDisposable"/> when this caller started buffering,
  /// or <c>null</c> when the device was already buffering for another caller.
  /// </returns>
  /// <exception cref="ObjectDisposedException">The device has been disposed.</exception>
  public IDisposable? TryStart(IForcePlateDataBuffer buffer) =>
    TryStartCore(buffer, onYielded: null, takeFromYieldingHolder: false);

  /// <summary>
  /// Like <see cref="TryStart"/>, but registers <paramref name="onYielded"/>, which runs
  /// when a capture later takes the plate from this caller (see <see cref="TryStartForCapture"/>).
  /// </summary>
  public IDisposable? TryStartYielding(IForcePlateDataBuffer buffer, Action onYielded)
  {
    ArgumentNullException.ThrowIfNull(onYielded);
    return TryStartCore(buffer, onYielded, takeFromYieldingHolder: false);
  }

  /// <summary>
  /// Starts buffering for a capture. A holder that started via
  /// <see cref="TryStartYielding"/> is stopped and its callback fires; any other holder
  /// keeps the plate and <c>null</c> is returned.
  /// </summary>
  public IDisposable? TryStartForCapture(IForcePlateDataBuffer buffer) =>
    TryStartCore(buffer, onYielded: null, takeFromYieldingHolder: true);

  private IDisposable? TryStartCore(IForcePlateDataBuffer buffer, Action? onYielded, bool takeFromYieldingHolder)
  {
    ForcePlateDeviceAcquisitionScope startedScope;
    Action? yieldToNewOwner = null;
    using (_syncRoot.EnterScope())
    {
      if (_isDisposed)
      {
        throw new ObjectDisposedException(nameof(ForcePlateDevice), "The ForcePlateDevice instance is disposed, cannot start").AddData(ToString());
      }

      Log.Collect.Trace();
      if (_acquisitionScope is not null)
      {
        // Only a yielding holder gives the plate up, and only to a capture.
        if (!takeFromYieldingHolder || _onAcquisitionYielded is null)
        {
          return null;
        }

        yieldToNewOwner = _onAcquisitionYielded;
        Log.Collect.Info("Taking the force plate from a background reader so capture can start.");
        // Stops the yielding holder before the new scope is built; the callback is remembered
        // above because StopCore clears _onAcquisitionYielded.
        StopCore();
      }
      try
      {
        // The open scope is created once and reused across acquisition sessions; only Dispose
        // releases it.
        _openScope ??= new ForcePlateDeviceOpenScope(Streamer);
        // Bias detection only for hardware tare.
        Action<RawForceSampleList>? onRawSamples = null;
        if (Streamer.SupportsHardwareTare)
        {
          // A fresh detector per session, so samples from a previous session never count toward a
          // new bias trigger.
          _biasDetector = new NegativeFzBiasDetector();
          onRawSamples = OnRawSamplesForBiasDetection;
        }
        _acquisitionScope = startedScope = new ForcePlateDeviceAcquisitionScope(
          _openScope, Streamer, buffer, DataMonitor, _zeroLevelSerializer, onRawSamples);
        _onAcquisitionYielded = onYielded;
        if (Streamer.SupportsHardwareTare)
        {
          // Slow periodic re-tare check while buffering.
          _periodicTareTimer = Observable.Interval(PeriodicTareCheckInterval, _schedulers.Default)
            .Subscribe(_ => OnPeriodicTareCheck());
        }

        Log.Collect.Info("Force plate started measuring.");
        Started?.Invoke(buffer);
        if (LastError.Error != ForcePlateErrorType.OK)
        {
          LastError = default;
        }
      }
      catch (Exception)
      {
        // If construction failed after _acquisitionScope was set, or a Started handler threw, the
        // half-started session is torn down before the exception propagates.
        if (IsBuffering)
        {
          StopCore();
        }
        throw;
      }
    }

    // Runs after the lock is released, so the yielded holder's callback can call back into this
    // device (e.g. dispose its own scope) without re-entering the lock. Its scope was already
    // stopped by StopCore, and StopIfCurrent sees a different current scope and does nothing.
    yieldToNewOwner?.Invoke();
    // The releaser captures this exact scope, so disposing it after the plate was taken by a
    // capture cannot stop the capture's session.
    return Disposable.Create(() => StopIfCurrent(startedScope));
  }

  /// <summary>
  /// Stops buffering regardless of which caller holds the device.
  /// </summary>
  private void Stop()
  {
    using (_syncRoot.EnterScope())
    {
      StopCore();
    }
  }

  /// <summary>
  /// Released by a caller's scope: stops buffering only when that caller still owns
  /// the CURRENT session, so a scope whose session was already stopped never stops
  /// a newer holder's session.
  /// </summary>
  private void StopIfCurrent(ForcePlateDeviceAcquisitionScope scope)
  {
    using (_syncRoot.EnterScope())
    {
      if (!ReferenceEquals(_acquisitionScope, scope))
      {
        return;
      }
      StopCore();
    }
  }

  private void StopCore()
  {
    // After disposal the scopes were already disposed by Dispose, so Stopped is not raised again.
    if (_isDisposed)
    {
      return;
    }

    Log.Collect.Info();
    if (_acquisitionScope is null)
    {
      return;
    }
    // Order matters: timer and detector are dropped before the scope, so no new re-tare or bias
    // trigger starts for this session.
    _periodicTareTimer?.Dispose();
    _periodicTareTimer = null;
    _biasDetector = null;
    _onAcquisitionYielded = null;

    _acquisitionScope?.Dispose();
    _acquisitionScope = null;
    Stopped?.Invoke();
  }

  public IZeroLevelInfo? TryGetStoredZeroLevel()
  {
    return _zeroLevelSerializer.TryGetStoredZeroLevel();
  }

  /// <summary>
  /// Routine quick tare: when one is due (see <see cref="IsRoutineTareDue"/>), asks the
  /// plate to zero its load cells and stores the result as the new zero.
  /// </summary>
  /// <returns><c>true</c> only when the tare was adopted.</returns>
  /// <remarks>
  /// Best-effort by design: a busy tare gate, a recent tare or an unverified result
  /// just leaves the stored zero as-is.
  /// </remarks>
  public async Task<bool> TryQuickTareAsync(CancellationToken ct = default)
  {
    if (!IsRoutineTareDue())
    {
      return false;
    }
    // A zero timeout makes this a non-blocking try: a routine tare never queues behind another
    // tare or a bias recovery.
    if (!await _tareInFlight.WaitAsync(0, ct).ConfigureAwait(false))
    {
      return false; // another tare/recovery in flight; next tick tries again.
    }

    try
    {
      // Re-checked after taking the gate, because a recovery or another tare may have refreshed
      // the stored zero while this call was waiting.
      if (!IsRoutineTareDue())
      {
        return false;
      }
      if (IsWithinQuickTareCooldown())
      {
        // Do not issue a second tare too soon after the previous one.
        return false;
      }

      switch (await _streamer.TryQuickTareAsync(QuickTareMode.Opportunistic, ct).ConfigureAwait(false))
      {
        case QuickTareResult.Succeeded:
          // Every issued tare starts the cooldown, including unverified and residual-load results,
          // since the plate was written to in each case.
          RecordQuickTareIssued();
          // An all-zero stored frame marks the zero as owned by the hardware tare;
          // IsRoutineTareDue and HasFreshHardwareOwnedZero only act on such a zero.
          SetStoredZeroLevelForDevice(RawForceZeroFrame.EmptyZeroForV2);
          return true;
        case QuickTareResult.IssuedButVerificationUncertain:
          RecordQuickTareIssued();
          // A tare was written but could not be verified; keep the existing stored zero.
          Log.Collect.Warn(
            $"Routine quick tare for '{Identifier}' was issued but not verified — leaving the stored " +
            $"zero unrefreshed so the next capture transition re-tares.");
          return false;
        case QuickTareResult.ResidualLoad:
          RecordQuickTareIssued();
          // The tare left a residual load; the bias detector handles recovery.
          Log.Collect.Warn(
            $"Routine quick tare for '{Identifier}' left a residual load — keeping existing zero. " +
            "Bias recovery is deferred to the negative-Fz detector.");
          return false;
        default:
          return false;
      }
    }
    finally
    {
      ReleaseTareGate();
    }
  }

  /// <summary>
  /// Suspends all background routine re-tares and bias recovery until the returned
  /// token is disposed.
  /// </summary>
  public IDisposable SuspendRoutineTares()
  {
    // The count allows nested suspensions; tares resume only when every token has been disposed.
    Interlocked.Increment(ref _routineTareSuspensions);
    return Disposable.Create(() => Interlocked.Decrement(ref _routineTareSuspensions));
  }

  private bool RoutineTaresSuspended => Volatile.Read(ref _routineTareSuspensions) > 0;

  /// <summary>
  /// True while the plate is buffering, routine tares are not suspended, and the
  /// stored zero is fresh and all-zero but older than <see cref="MaxTareAge"/>.
  /// </summary>
  private bool IsRoutineTareDue()
  {
    if (!IsBuffering || RoutineTaresSuspended)
    {
      return false;
    }
    if (TryGetStoredZeroLevel() is not ForcePlateZeroLevelInfo { } zero
        || !ZeroSetHelper2.IsZeroLevelFresh(zero.LastEditedUtc, _timeProvider)
        || !IsAllZeroFrame(zero.ZeroData))
    {
      return false;
    }
    // With a one-hour MaxTareAge and a five-minute check interval, a zero edited at 10:00 becomes
    // due at the first check after 11:00.
    return _timeProvider.GetUtcNow().UtcDateTime - zero.LastEditedUtc.ToUniversalTime() > MaxTareAge;
  }

  /// <summary>
  /// True if the stored zero is fresh and all-zero, i.e. owned by the hardware tare.
  /// </summary>
  private bool HasFreshHardwareOwnedZero()
  {
    if (TryGetStoredZeroLevel() is not ForcePlateZeroLevelInfo { } zero)
    {
      return false;
    }
    return ZeroSetHelper2.IsZeroLevelFresh(zero.LastEditedUtc, _timeProvider)
      && IsAllZeroFrame(zero.ZeroData);
  }

  /// <summary>
  /// Time since the last quick tare this device issued.
  /// </summary>
  private TimeSpan TimeSinceLastQuickTare()
  {
    var issuedUtc = Volatile.Read(ref _lastQuickTareUtcTicks);
    // Before any tare, the ticks are zero, so the elapsed time is huge and the cooldown never
    // blocks the first tare.
    return _timeProvider.GetUtcNow().UtcDateTime - new DateTime(issuedUtc, DateTimeKind.Utc);
  }

  /// <summary>
  /// True while the previous quick tare is too recent to issue another.
  /// </summary>
  private bool IsWithinQuickTareCooldown() => TimeSinceLastQuickTare() < QuickTareCooldown;

  /// <summary>
  /// Record that a quick tare was just issued, starting the inter-tare cooldown.
  /// </summary>
  private void RecordQuickTareIssued() => Volatile.Write(ref _lastQuickTareUtcTicks, _timeProvider.GetUtcNow().UtcDateTime.Ticks);

  /// <summary>
  /// Waits out the remainder of the inter-tare cooldown (if any) before a
  /// quick-tare attempt.
  /// </summary>
  private async Task WaitOutQuickTareCooldownAsync(CancellationToken ct)
  {
    var elapsed = TimeSinceLastQuickTare();
    if (elapsed < QuickTareCooldown)
    {
      // For example, 2 seconds after the last tare this waits the remaining 3 seconds; the delay
      // goes through the TimeProvider so a fake clock can drive it.
      await Task.Delay(QuickTareCooldown - elapsed, _timeProvider, ct).ConfigureAwait(false);
    }
  }

  /// <summary>
  /// Raw-sample observer that feeds the <see cref="NegativeFzBiasDetector"/>; when it
  /// fires, a background recovery task is started so nothing here blocks on the wire.
  /// </summary>
  private void OnRawSamplesForBiasDetection(RawForceSampleList data)
  {
    // Read once into a local because StopCore can null the field from another thread between the
    // check and the Observe call.
    NegativeFzBiasDetector? detector = _biasDetector;
    if (detector is null || data is null || data.Frames.Count == 0)
    {
      return;
    }
    if (!detector.Observe(data.Frames))
    {
      return;
    }
    // Only one recovery task runs at a time; repeated detector triggers while recovery is in
    // progress are dropped. The flag is cleared in the recovery's outermost finally.
    if (Interlocked.CompareExchange(ref _biasRecoveryRunning, 1, 0) != 0)
    {
      return;
    }
    LastBiasRecoveryTask = Task.Run(RecoverFromNegativeFzBiasAsync);
  }

  /// <summary>
  /// The most recently started bias-recovery task, for tests to await without
  /// sleeping; null outside of tests.
  /// </summary>
  internal Task? LastBiasRecoveryTask { get; private set; }

  /// <summary>
  /// Tries a few paced quick tares to clear a negative-Fz bias; if none is adopted,
  /// the stored zero is cleared so a recalibration is required.
  /// </summary>
  private async Task RecoverFromNegativeFzBiasAsync()
  {
    try
    {
      // Unlike the routine tare, recovery waits for the gate, so a trigger during a routine tare
      // is deferred rather than lost.
      await _tareInFlight.WaitAsync().ConfigureAwait(false);
      try
      {
        for (var attempt = 0; attempt < BiasRecoveryMaxAttempts; attempt++)
        {
          // Recovery stops if buffering ended, tares were suspended, or the stored zero is no
          // longer a fresh hardware-owned one, e.g. a user calibration replaced it.
          if (!IsBuffering || RoutineTaresSuspended || !HasFreshHardwareOwnedZero())
          {
            return;
          }
          await WaitOutQuickTareCooldownAsync(CancellationToken.None).ConfigureAwait(false);
          // Checked again after the cooldown wait, because the session may have stopped or been
          // suspended during the delay.
          if (!IsBuffering || RoutineTaresSuspended)
          {
            return;
          }

          switch (await _streamer.TryQuickTareAsync(QuickTareMode.BiasRecovery, CancellationToken.None).ConfigureAwait(false))
          {
            case QuickTareResult.Succeeded:
              RecordQuickTareIssued();
              SetStoredZeroLevelForDevice(RawForceZeroFrame.EmptyZeroForV2);
              // Cleared so the frames that caused the trigger do not immediately trigger another
              // recovery against the new zero.
              _biasDetector?.Reset();
              Log.Collect.Info(
                $"Recovered biased hardware zero for '{Identifier}' " +
                $"after {attempt + 1} attempt(s).");
              return;
            case QuickTareResult.IssuedButVerificationUncertain:
            case QuickTareResult.ResidualLoad:
              RecordQuickTareIssued();
              break;
          }
        }

        Log.Collect.Warn(
          $"Failed to recover biased hardware zero for '{Identifier}' after {BiasRecoveryMaxAttempts} attempts — " +
          "invalidating stored zero to force recalibration.");
        // After three attempts without an adopted tare, clearing the zero sets
        // CalibrationIsCleared and forces a recalibration.
        SetStoredZeroLevelForDevice(null);
      }
      finally
      {
        ReleaseTareGate();
      }
    }
    catch (ObjectDisposedException)
    {
      // Device disposed mid-recovery; nothing left to fix.
    }
    catch (Exception e)
    {
      Log.Collect.Error(e, "Negative-Fz bias recovery failed.");
    }
    finally
    {
      // In the outermost finally so a failed or cancelled recovery never leaves the flag set and
      // blocks later recoveries.
      Volatile.Write(ref _biasRecoveryRunning, 0);
    }
  }

  private void ReleaseTareGate()
  {
    // Never leak an exception from the finally path of a tare when the device
    // was disposed meanwhile.
    try
    {
      _tareInFlight.Release();
    }
    catch (ObjectDisposedException)
    {
      // Device disposed while this tare unwound; nothing waits on the gate.
    }
  }

  /// <summary>
  /// The most recently started periodic tare check, for tests to await without
  /// sleeping; null outside of tests.
  /// </summary>
  internal Task? LastPeriodicTareTask { get; private set; }

  private void OnPeriodicTareCheck()
  {
    // Cheap pre-check that avoids starting a task when no tare is due; TryQuickTareAsync checks
    // again under the gate.
    if (!IsRoutineTareDue())
    {
      return;
    }
    // Run off the timer thread so the awaited tare does not block the scheduler; exceptions are
    // logged here because nothing else observes this task.
    LastPeriodicTareTask = Task.Run(async () =>
    {
      try
      {
        await TryQuickTareAsync().ConfigureAwait(false);
      }
      catch (Exception e)
      {
        Log.Collect.Warn(e, "Periodic re-tare failed.");
      }
    });
  }

  /// <summary>
  /// True when every channel of a zero frame is exactly zero.
  /// </summary>
  private static bool IsAllZeroFrame(RawForceZeroFrame? frame)
  {
    if (frame is null)
    {
      return false;
    }
    // A null frame counts as not all-zero, so a missing zero never looks hardware-owned.
    foreach (var channel in frame.ChannelIndices)
    {
      if (frame[channel] != 0)
      {
        return false;
      }
    }
    return true;
  }

  #region Equality, and Other

  public Collect.Core.Calibration.IDeviceCalibrationTaskFactory CalibrationTaskFactory { get; }

  public bool Equals(ForcePlateIdentifier other)
  {
    return Identifier.Equals(other);
  }

  public override string ToString()
  {
    return $"ForcePlateDevice {Identifier} {Address}";
  }

  public bool Equals(IDataDeviceModel other)
  {
    return other is IForcePlateDevice device && Equals(Identifier, device.Identifier);
  }

  public bool Equals(IForcePlateDevice? other)
  {
    return other is not null && Equals(Identifier, other.Identifier);
  }

  public override bool Equals(object? obj)
  {
    if (obj is null)
    {
      return false;
    }

    return ReferenceEquals(this, obj) || obj is IForcePlateDevice other && Equals(other);
  }

  public override int GetHashCode()
  {
    // Equality and hashing both use only Identifier, so two device instances for the same plate
    // are equal.
    return Identifier?.GetHashCode() ?? 0;
  }

  #endregion
}
