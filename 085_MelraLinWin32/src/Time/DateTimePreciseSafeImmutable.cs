/*
 * Holds one calibration snapshot for PrecisionDateTime. PrecisionDateTime replaces the whole
 * object at each resync, so a reader holding one reference always sees four fields from the same
 * resync.
 */
using System;

namespace MelraLin.Win32.Time;

  internal sealed class DateTimePreciseSafeImmutable
  {
    internal readonly long m_SObserved;
    internal readonly long m_StopWatchFrequency;
    internal readonly DateTime m_TBase;
    internal readonly DateTime m_TObserved;

    internal DateTimePreciseSafeImmutable(DateTime t_observed, DateTime t_base, long s_observed, long stopWatchFrequency)
    {
      m_TObserved = t_observed;
      m_TBase = t_base;
      m_SObserved = s_observed;
      m_StopWatchFrequency = stopWatchFrequency;
    }
  }
