using System;
using System.Diagnostics;
using TelnoRen.Utilities.Time;

namespace MelraLin.Win32.Time;

  /// <summary>
  /// Gives UTC time extrapolated from a Stopwatch rather than read from the system clock on every
  /// call. Each snapshot pairs a stopwatch reading with a base time. Once the configured period has
  /// passed, a read resyncs against DateTime.UtcNow. The resync fits a new tick rate so the clock
  /// drifts toward system time instead of jumping to it.
  /// </summary>
  public sealed class PrecisionDateTime : IPrecisionClock
  {
    private const    long                     m_ClockTickFrequency             = TimeSpan.TicksPerSecond;
    private readonly long                     m_SynchronizePeriodStopwatchTicks;
    private          DateTimePreciseSafeImmutable m_Immutable;
    public Stopwatch m_Stopwatch;

    public PrecisionDateTime() : this(10) { }

    public PrecisionDateTime(long synchronizePeriodSeconds)
    {
      m_Stopwatch = Stopwatch.StartNew();
      m_Stopwatch.Start();

      DateTime t_base = DateTime.UtcNow;
      m_Immutable = new DateTimePreciseSafeImmutable(t_base, t_base, m_Stopwatch.ElapsedTicks, Stopwatch.Frequency);

      // The resync period is stored in stopwatch ticks. The default is 10 seconds.
      m_SynchronizePeriodStopwatchTicks = synchronizePeriodSeconds * Stopwatch.Frequency;
    }

    /// <summary>
    /// DateTime precise and independent of system clock
    /// </summary>
    public DateTime UtcNow
    {
      get
      {
        long local_STD_ElapsedTicks = m_Stopwatch.ElapsedTicks;

        DateTimePreciseSafeImmutable local_temp = m_Immutable;
        if(local_STD_ElapsedTicks < local_temp.m_SObserved + m_SynchronizePeriodStopwatchTicks)
        {
          // Converts stopwatch ticks to DateTime ticks. At a frequency of 10,000,000, an elapsed
          // 5,000,000 stopwatch ticks adds 5,000,000 ticks, which is 0.5 s.
          return local_temp.m_TBase.AddTicks((local_STD_ElapsedTicks - local_temp.m_SObserved) * m_ClockTickFrequency / local_temp.m_StopWatchFrequency);
        }

        DateTime local_NowResyncTimePoint = DateTime.UtcNow;
        DateTime local_NewTimePoint       = local_temp.m_TBase.AddTicks((local_STD_ElapsedTicks - local_temp.m_SObserved) * m_ClockTickFrequency / local_temp.m_StopWatchFrequency);

        // The new base is the extrapolated time, not system time, so returned values stay
        // continuous. The denominator equals 2(Tnow−Tobs)+(Tnow−Tnew). When Tnew equals Tnow, this
        // gives the measured stopwatch rate. When the clock lags, the rate drops and the next
        // interval runs faster.
        m_Immutable = new DateTimePreciseSafeImmutable(local_NowResyncTimePoint, local_NewTimePoint,
          local_STD_ElapsedTicks, ((local_STD_ElapsedTicks - local_temp.m_SObserved) * m_ClockTickFrequency * 2) / (local_NowResyncTimePoint.Ticks - local_temp.m_TObserved.Ticks + local_NowResyncTimePoint.Ticks + local_NowResyncTimePoint.Ticks - local_NewTimePoint.Ticks - local_temp.m_TObserved.Ticks));

        return local_NewTimePoint;
      }
    }

    /// <summary>
    /// DateTime precise and independent of system clock
    /// </summary>
    public DateTime Now => UtcNow.ToLocalTime();

    public void Dispose()
    {
    }

    private long GetTime()
    {
      // Counts ticks since 2000-01-01 UTC, matching the C2000Epoch reported by Epoch.
      return UtcNow.Ticks - new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks;
    }

    public ClockEpoch Epoch => ClockEpoch.C2000Epoch;

    public TimeSpan GetTimeSpan() { return TimeSpan.FromTicks(GetTime()); }
  }
