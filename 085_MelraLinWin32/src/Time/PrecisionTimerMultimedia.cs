using System;
using System.Reactive;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using MelraLin.Win32.Interop.Win32;
using TelnoRen.Utilities.Time;
using Vanara.PInvoke;

namespace MelraLin.Win32.Time;

/// <summary>
/// A periodic timer on the Windows multimedia timer: Tick and TickObs fire every Period, on the
/// timer's own thread, while the timer runs.
/// </summary>
public sealed class PrecisionTimerMultimedia : IPrecisionTimerObs
{
  private static readonly Lazy<WinMm.TIMECAPS> CapabilitiesLazy = new(() =>
  {
    WinMm.timeGetDevCaps(out var caps, (uint)Marshal.SizeOf<WinMm.TIMECAPS>());
    return caps;
  });

  /// <summary>
  /// The shortest and longest period (ms) the multimedia timer supports.
  /// </summary>
  public static WinMm.TIMECAPS Capabilities => CapabilitiesLazy.Value;

  private readonly IMultimediaTimerApi _api;
  // Kept in a field so the callback stays alive while native code holds it.
  private readonly WinMM.TimerEventHandler _handler;
  private readonly Subject<Unit> _tickSubject = new();
  private readonly object _lock = new();
  private uint _timerId;
  private bool _isDisposed;

  public PrecisionTimerMultimedia() : this(MultimediaTimerApi.Instance)
  {
  }

  internal PrecisionTimerMultimedia(IMultimediaTimerApi api)
  {
    _api = api ?? throw new ArgumentNullException(nameof(api));
    _handler = OnTimerEvent;
  }

  /// <summary>
  /// Time between two ticks, whole milliseconds, at least 1 ms. A change applies at the next Start.
  /// </summary>
  public TimeSpan Period { get; set; } = TimeSpan.FromMilliseconds(1);

  public event Action Tick;

  public IObservable<Unit> TickObs => _tickSubject;

  public bool IsRunning
  {
    get
    {
      lock (_lock)
        return _timerId != 0;
    }
  }

  /// <summary>
  /// Starting a running timer does nothing. Throws InvalidOperationException when Windows cannot
  /// create the timer.
  /// </summary>
  public void Start()
  {
    lock (_lock)
    {
      if (_isDisposed)
        throw new ObjectDisposedException(nameof(PrecisionTimerMultimedia));

      if (_timerId != 0)
        return;

      var delayMs = (uint)Math.Max(1, Math.Round(Period.TotalMilliseconds));
      // Resolution 0 asks for the greatest accuracy the system can give.
      _timerId = _api.SetEvent(delayMs, 0, _handler, (uint)TimerMode.Periodic);
      if (_timerId == 0)
        throw new InvalidOperationException("The multimedia timer could not be created");
    }
  }

  /// <summary>
  /// Stopping a stopped timer does nothing.
  /// </summary>
  public void Stop()
  {
    lock (_lock)
    {
      if (_timerId == 0)
        return;

      _api.KillEvent(_timerId);
      _timerId = 0;
    }
  }

  private void OnTimerEvent(uint id, uint msg, UIntPtr user, UIntPtr dw1, UIntPtr dw2)
  {
    Tick?.Invoke();
    _tickSubject.OnNext(Unit.Default);
  }

  public void Dispose()
  {
    lock (_lock)
    {
      if (_isDisposed)
        return;
      _isDisposed = true;
    }

    Stop();
    _tickSubject.OnCompleted();
    _tickSubject.Dispose();
  }
}
