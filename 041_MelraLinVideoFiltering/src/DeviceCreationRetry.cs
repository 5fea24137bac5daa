using MelraLin.Video.Filtering.DirectX;
using MotionCatalyst.Logging;

namespace MelraLin.Video.Filtering;

/// <summary>
/// Retries device creation while the GPU is resetting after a Timeout Detection and Recovery (TDR).
/// </summary>
/// <remarks>
/// When a shared GPU trips its TDR timer, the driver resets it; every device created through DXGI
/// then returns <c>DXGI_ERROR_DEVICE_HUNG</c> until the reset completes, and a few seconds later
/// presentation fails permanently with <c>DXGI_ERROR_DEVICE_REMOVED</c>. There is no call that
/// revives a hung adapter, so the next viable action is to wait for the reset and create a fresh
/// device.
/// </remarks>
internal static class DeviceCreationRetry
{
  internal static readonly TimeSpan InitialBackoff = TimeSpan.FromMilliseconds(250);
  internal static readonly TimeSpan MaxBackoff = TimeSpan.FromSeconds(2);
  internal static readonly TimeSpan RetryBudget = TimeSpan.FromSeconds(10);

  internal static T Create<T>(Func<T> create)
  {
    // Blocks the calling thread for each backoff interval.
    return Create(create, TimeProvider.System, delay => Task.Delay(delay, TimeProvider.System).GetAwaiter().GetResult());
  }

  internal static T Create<T>(Func<T> create, TimeProvider clock, Action<TimeSpan> wait)
  {
    // By default only device-lost errors are retried; out-of-memory is not included here.
    return Create(create, clock, wait, DeviceLost.IsDeviceLost);
  }

  internal static bool IsTransientCreationFailure(Exception exception)
  {
    return DeviceLost.IsDeviceLost(exception) || DeviceLost.IsOutOfMemory(exception);
  }

  internal static T Create<T>(Func<T> create, TimeProvider clock, Action<TimeSpan> wait, Func<Exception, bool> isRetryable)
  {
    var start = clock.GetTimestamp();
    var backoff = InitialBackoff;
    var attempt = 1;
    while (true)
    {
      try
      {
        var result = create();
        if (attempt > 1)
          Log.Video.Info($"Device creation succeeded on attempt {attempt} after {clock.GetElapsedTime(start).TotalMilliseconds:F0} ms of device loss");
        return result;
      }
      catch (Exception exception) when (isRetryable(exception))
      {
        var elapsed = clock.GetElapsedTime(start);
        // Gives up before a wait that would overrun the budget, so total waiting stays within
        // about 10 s.
        if (elapsed + backoff > RetryBudget)
        {
          Log.Video.Warn(exception, $"Device lost during device creation; giving up after {attempt} attempts over {elapsed.TotalMilliseconds:F0} ms");
          // Rethrows the original exception with its stack intact.
          throw;
        }

        if (attempt == 1)
          Log.Video.Warn(exception, $"Device lost during device creation; retrying with backoff for up to {RetryBudget.TotalSeconds:F0} s");
        else
          Log.Video.Debug($"Device still lost during device creation (attempt {attempt}, {elapsed.TotalMilliseconds:F0} ms elapsed); waiting {backoff.TotalMilliseconds:F0} ms");

        wait(backoff);
        // Doubles up to the cap: waits of 250, 500, 1000, 2000, 2000 ms, ending when elapsed time
        // plus the next wait would exceed 10 s.
        backoff = backoff * 2 > MaxBackoff ? MaxBackoff : backoff * 2;
        attempt++;
      }
    }
  }
}
