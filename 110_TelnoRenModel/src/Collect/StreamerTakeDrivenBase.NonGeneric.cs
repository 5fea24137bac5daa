/*
 * Base for streamers that need a precision clock only while measuring. Start creates a clock if
 * none exists and marks the streamer as measuring. Disposing the returned handle disposes that
 * clock and clears both, so Start can be called again. Disposing the streamer itself disposes any
 * clock still held, and only the first call does so.
 */
using System;
using System.Reactive.Disposables;
using MelraLin.Utils.Time;

namespace TelnoRen.Model.Collect
{
  public class StreamerTakeDrivenBase : IDisposable
  {
    private readonly IPrecisionClockFactory _clockFactory;
    protected IPrecisionClock Clock;
    private bool _isDisposed;

    protected StreamerTakeDrivenBase(IPrecisionClockFactory clockFactory)
    {
      _clockFactory = clockFactory;
      if (clockFactory == null)
        throw new ArgumentNullException("clockFactory");
    }

    public void Dispose()
    {
      if (_isDisposed)
        return;

      try
      {
        ((IDisposable) Clock)?.Dispose();
      }
      finally
      {
        _isDisposed = true;
      }
    }

    public void Initialize()
    {
    }

    public IDisposable Start()
    {
      // Calling Start a second time before disposing the first handle throws.
      if (Measuring)
        throw new InvalidOperationException("Already started");

      if (Clock == null)
        Clock = _clockFactory.CreateClock(true);

      Measuring = true;

      return Disposable.Create(() =>
      {
        ((IDisposable) Clock)?.Dispose();
        Clock = null;
        Measuring = false;
      });
    }

    public bool Measuring { get; private set; }
  }
}
