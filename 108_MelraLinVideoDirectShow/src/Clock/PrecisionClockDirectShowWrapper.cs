using System;
using System.Runtime.InteropServices;
using System.Threading;
using DirectShowLib;
using MotionCatalyst.Logging;
using static MotionCatalyst.Logging.Log;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Utilities.Time;
using Vanara.PInvoke;

// ReSharper disable RedundantArgumentDefaultValue

namespace MelraLin.Video.DirectShow.Clock;

// ReSharper disable20 InconsistentNaming

/// <summary>
/// This class is a port of Windows adjclock.cpp which provides an AdjustedClock (semantically identical to CCalloc)
/// for downstream DirectShow components.
/// </summary>
/// <remarks>
/// It also encompasses adjclock.h | CAdviseCookie, CPeriodicCookie, CTimeCookie, TIME_EVENT, SetupTimeEvent, PERIODIC_TIME_EVENT, SetupPeriodicTimeEvent, PeriodicTimerFunction, ADJ_TIME_EVENT, SetupAdjustedTimeEvent, AdjustedTimerFunction, EVENT_QUEUE, TIME_QUEUE, CLinearAdjuster, Averager, CAdjustableTimer
/// </remarks>

/*
  Clock Precedent: A hybrid clock can track reference clocks (including proxies for those clocks).
  1) An IMediaEventSink interface for a filter or the Filter Graph Manager (FGM).If the object exposes
     this interface, the hybrid clock calls IMediaEventSink::Notify to inform the object that it is the
     synchronization source and to specify whether to relax its own master clock synchronization.
  2) An IMediaClock interface that provides a proxy for another clock in the filter graph through which the
     timestamps flow.If this object is selected as the clock, the hybrid clock sets the reference clock on the
     object to the base master clock.Setting the reference clock lets the proxy clock account for the possibility
     that its own master clock is not synchronized with the underlying master clock.
  3) A clock provider returned by IReferenceClock::CreateProxyClock.The hybrid clock calls the CreateProxyClock
     method to obtain a clock provider, and then sets it as the master clock on the filter.

  Master Clock Precedent:
  For any filter graph, the hybrid clock implementation tries to locate the dominant master clock.This task is
  comprised of the following steps.
  1) The underlying master clock is determined by checking each filter in the graph for the IReferenceClock
     interface.If a filter exposes this interface, it is eligible to be selected as the underlying master
     clock.The hybrid clock considers these eligible clocks in order of their priority.Note that for the
     Filter Graph Manager the priority is set automatically to be at the end of the filter graph.
     A filter with the default priority would be built into the filter graph at the very end to utilize the
     default filter known as the Null Renderer.
  2) IMediaFilter::SetSyncSource This call is made for each filter in the filter graph to set the clock that
     the graph has chosen from the filters that exposed an IReferenceClock interface
  3) IBaseFilter::JoinFilterGraph To obtain a reference clock becoming the master clock, the Filter Graph
     Manager calls IBaseFilter::JoinFilterGraph when joining the filter graph to query for support for the
     IReferenceClock interface.Those filters that do not provide a reference clock will receive a null value.
  4) Starting Streaming
     a. IReferenceClock::GetTime - The hybrid clock uses the value of the chosen master clock to convert
        stream time into reference time so that the master clock is synchronized with the time stamps as
        they pass in the stream.
     b. IReferenceClock::Advise - The Filter Graph Manager then asks the master clock to notify it when the
        stream has used CUSHION_STARTTIME milliseconds (10 milliseconds for the RenderFile playlist) for
        the stream.
     c. IMediaFilter::Run - The Filter Graph Manager issues one final IMediaFilter::Run command to start
        the filter graph. All filters in the graph start at the same time.
 */
public sealed class PrecisionClockDirectShowWrapper: IPrecisionClock, IReferenceClock, IAMClockAdjust
{
    [DllImport("winmm.dll")]
    private static extern uint timeBeginPeriod(uint uMilliseconds);
    [DllImport("winmm.dll")]
    private static extern uint timeEndPeriod(uint uMilliseconds);

    [DllImport("kernel32", ExactSpelling = true, SetLastError = true)]
    private static extern uint WaitForSingleObject(
        nint handle,
        uint milliseconds
    );

    [StructLayout(LayoutKind.Sequential)]
    private struct TIMECAPS
    {
        public uint wPeriodMin;
        public uint wPeriodMax;
    }

    [DllImport("winmm.dll", CharSet = CharSet.Unicode)]
    private static extern uint timeGetDevCaps
    (             out TIMECAPS ptc
   , uint                      cbtc
    );

    private const        int     THREAD_PRIORITY_TIME_CRITICAL = 15;
    [DllImport("kernel32.dll", ExactSpelling = true)]
    private static extern IntPtr GetCurrentThread();
    
#pragma warning disable SYSLIB1054
    [DllImport("kernel32.dll")]
    private static extern bool SetThreadPriority(IntPtr hThread, int nPriority);
#pragma warning restore SYSLIB1054
    
    private const uint TIMERR_NOERROR = (uint)WinMm.MMRESULT.MMSYSERR_NOERROR; //  no error

    private readonly Thread                                         _thread;
    
    /// <summary>
    /// Two-way class.
    /// </summary>
    /// <remarks>
    /// SystemClock = time based on KeGetSystemTime<br/>
    /// PerformanceCounterClock = time based on QueryPerformanceCounter<br/>
    /// TickCountClock = time based on GetTickCount<br/>
    /// </remarks>
    /// <remarks>In concept, an adjusted clock is the same thing as a S/W based (CCritSec) CCalloc</remarks>
    private readonly IPrecisionClock _clock; // adjusted clock
    private          TimeSpan        _dwPrevSystemTime; // last sampled system time
    private          bool            _isDisposed;
    private          ReferenceTime   _rtLastGotTime;    // Last time returned by GetTime
    private          ReferenceTime   _rtNextAdvise;     // Time of next advise
    private          ReferenceTime   _rtPrivateTime;    // Last time returned.

    private readonly CriticalSection         _criticalSection = new CriticalSection();
    private readonly CAMSchedule              _schedule;
    private readonly Vanara.PInvoke.Kernel32.SafeEventHandle _scheduleHandle;
    private volatile bool                    _threadAbort;
    private readonly uint                    _timerResolution = 0;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="clockFactory"></param>
    public PrecisionClockDirectShowWrapper(Owned<IPrecisionClockFactory> clockFactory)
    {
        ArgumentNullException.ThrowIfNull(clockFactory, nameof(clockFactory));
        
        // An auto-reset event, so each SetEvent wakes the advise thread exactly once.
        _scheduleHandle = Vanara.PInvoke.Kernel32.CreateEvent(
                                                                null              /* must be null */,
                                                                bManualReset: false,
                                                                bInitialState: false,
                                                                              null /* must be null */);

        _schedule = new CAMSchedule(_scheduleHandle);

        var timecaps = new TIMECAPS();
        // Uses the finest period the timer supports, falling back to 1 ms when the query fails.
        if (timeGetDevCaps(out timecaps, (uint)Marshal.SizeOf(timecaps)) == TIMERR_NOERROR)
        {
            _timerResolution = timecaps.wPeriodMin;
        }
        else
        {
            _timerResolution = 1;
        }

        // Raises the system timer resolution so that millisecond timeouts in the advise thread are
        // honoured. Dispose undoes it with timeEndPeriod using the same value.
        timeBeginPeriod(_timerResolution);

        // Get the current time from the wave or system (if no wave)
        _clock             = clockFactory.Object.CreateClock(true);
        _dwPrevSystemTime  = _clock.GetTimeSpan();
        // Private time starts equal to the clock's time, so the two agree until a delta is
        // applied.
        _rtPrivateTime     = (ReferenceTime)_dwPrevSystemTime;

        // A background thread, so it does not keep the process alive if Dispose is never called.
        _thread = new Thread(AdviseThread)
                              {
                                  IsBackground = true
                              };
        _thread.Start();
    }

    public ClockEpoch Epoch => _clock.Epoch;

    /// <summary>
    /// IPrecisionClock.Advise
    /// Sets up a periodic notification for the specified reference time.
    /// </summary>
    /// <param name="startTime"></param>
    /// <param name="periodTime"></param>
    /// <param name="hSemaphore"></param>
    /// <param name="pdwAdviseCookie"></param>
    // (CAMEvent, CAMSemaphore are all previously enumerated constructs)
    public int AdvisePeriodic(ReferenceTime startTime, ReferenceTime periodTime, nint hSemaphore
                            , out nuint       pdwAdviseCookie //Gets the advise cookie assigned to the request.
    )
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);
        
        pdwAdviseCookie = UIntPtr.Zero;

        HRESULT            retValue;
        // Check parameters
        if ((startTime <= 0) || (( periodTime <= 0) || (startTime == long.MaxValue)))
        {
            retValue = HRESULT.E_INVALIDARG;
            return (int)retValue;
        }

        // Schedule this event
        var cookie = _schedule.AddAdvisePacket(startTime, periodTime, hSemaphore, true);
        if (cookie != UIntPtr.Zero)
        {
            pdwAdviseCookie = cookie;
            retValue        = HRESULT.S_OK;
        }
        else
        {
            retValue = HRESULT.E_OUTOFMEMORY;
        }

        return (int)retValue;
    } // AdvisePeriodic

    /// <summary>
    /// IPrecisionClock.Advise
    /// Sets up a single shot notification for the specified reference time.
    /// </summary>
    /// <param name="hEvent"></param>
    /// <param name="pdwAdviseCookie"></param>
    public int AdviseTime(ReferenceTime baseTime, ReferenceTime streamTime, nint hEvent
                        , out nuint       pdwAdviseCookie //Gets the advise cookie assigned to the request.
    )
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);
        pdwAdviseCookie = UIntPtr.Zero;

        HRESULT            retValue;
        // Check parameters
        var time = baseTime + streamTime;
        // The absolute due time is base plus stream time. It must be positive and must not be
        // long.MaxValue.
        if ((time <= 0) || (time == long.MaxValue))
        {
            retValue = HRESULT.E_INVALIDARG;
            return (int)retValue;
        }

        // Schedule this event
        var cookie = _schedule.AddAdvisePacket(time, 0, hEvent, false);
        if (cookie != UIntPtr.Zero)
        {
            pdwAdviseCookie = cookie;
            retValue        = HRESULT.S_OK;
        }
        else
        {
            retValue = HRESULT.E_OUTOFMEMORY;
        }

        return (int)retValue;
    } // AdviseTime


    /// <summary>
    /// IPrecisionClock.GetTime
    /// </summary>
    /// <param name="pTime"></param>
    public int GetTime(out ReferenceTime pTime)
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);
        HRESULT retValue;

        using (_criticalSection.LockScope())
        {
            var rtPrivateTime = GetPrivateTime();
            // GetTime never goes backwards. When private time has not passed the last value handed
            // out, for instance after a negative delta, the cached value is returned with S_FALSE.
            if (rtPrivateTime > _rtLastGotTime)
            {
                _rtLastGotTime = rtPrivateTime; // Cache the last time we sent out
                retValue       = HRESULT.S_OK;
            }
            else
            {
                retValue = HRESULT.S_FALSE;
            }

            pTime = _rtLastGotTime;
        }

        return retValue.Code;
    } // GetTime

    /// <summary>
    /// GetTimeSpan
    /// </summary>
    /// <remarks>
    /// This method mostly exists for API compatibility with other PrecisionClock implementations. It is not part
    /// of the great clock contracts. Primarily we are just returning the underlying `wrapped` clock which was
    /// injected into the constructor. The lock is to provide compatibility with the usage of DirectShow IReferenceClock
    /// API.
    /// </remarks>
    public TimeSpan GetTimeSpan()
    {
        using (_criticalSection.LockScope())
        {
            ObjectDisposedException.ThrowIf(_isDisposed, this);
            // Returns the wrapped clock's time. Deltas applied through SetClockDelta are not
            // included.
            return _clock.GetTimeSpan();
        }
    }

    /// <summary>
    /// IAMClockAdjust.SetClockDelta
    /// </summary>
    /// <param name="rtDelta"></param>
    public int SetClockDelta(long rtDelta)
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);
        return SetTimeDelta(rtDelta);
    }

    /// <summary>
    /// IPrecisionClock.Unadvise
    /// </summary>
    /// <param name="dwAdviseCookie"></param>
    public int Unadvise(nuint dwAdviseCookie)
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);
        return _schedule.Unadvise(dwAdviseCookie);
    }

    /// <summary>
    /// AdviseThread
    /// </summary>
    private void AdviseThread()
    {
        // We set our thread to the highest priority because we want
        // to be release the semaphore as close to the requested
        // advise time as possible.
        var priorityIsSet = SetThreadPriority(GetCurrentThread(), THREAD_PRIORITY_TIME_CRITICAL);
        if (!priorityIsSet)
        {
            global::MotionCatalyst.Logging.Log.Video.Warn("Failed to set TIME_CRITICAL priority for advise thread");
        }

        // The first wait is infinite until a schedule change signals the event.
        var    dwWait = uint.MaxValue;

        // We stay in this loop waiting for an event to fire. When it does we go
        // to the schedule and ask it for the time of the next event. We then loop
        // back and wait for that event or a signal that the schedule has changed.
        while (!_threadAbort)
        {
            // Wakes either when the wait times out or when the schedule event is set by a schedule
            // change, a drift correction or Dispose.
            Vanara.PInvoke.Kernel32.WaitForSingleObject((ISyncHandle)_schedule.GetEvent(), dwWait);

            // We have been told to abort
            if (_threadAbort)
            {
                break;
            }

            // Ask for the time of the next event, the -1 means ignore
            // the advise list. Since we loop around again we will get
            // WAIT_TIMEOUT and re-evaluate wait next time around
            var rtCurrentTime = GetPrivateTime();
            // Fires every packet due within the next millisecond and returns the next due time.
            // Firing slightly early lets packets that a rounded-up wait would miss go out on this
            // pass.
            _rtNextAdvise = _schedule.Advise(rtCurrentTime + (ReferenceTime)1.ms());

            var delta = _rtNextAdvise - rtCurrentTime;
            // Calculate the next wait time. The time returned is always the
            // next time in the schedule, or -1 if there is nothing there.

            // We wait for this length of time and timeout if we don't receive
            // a rescheduling notification on the event handle first
        
            var milliseconds = (delta.Value + 10000 - 1) / 10000;
            // The wait is the time until the next advise, in 100 ns units, rounded up to whole
            // milliseconds so the thread never wakes early. For example, 15,001 gives 2 ms and
            // 10,000 gives 1 ms. Values beyond uint.MaxValue clamp to an infinite wait.
            dwWait = milliseconds > uint.MaxValue
                         ? uint.MaxValue
                         : (uint)milliseconds;
        } // for (;;)
    }

    /// <summary>
    /// Get adjusted/calibrated time between [this processes] initial call and the
    /// current time
    /// </summary>
    private ReferenceTime GetPrivateTime()
    {
        using (_criticalSection.LockScope())
        {
            // Get the current system time
            var dwTime      = _clock.GetTimeSpan();
            // Only the change since the last sample is added, so deltas applied by SetTimeDelta
            // persist. Private time stays equal to clock time plus the sum of all deltas.
            var dwTimeDiff  = dwTime - _dwPrevSystemTime;

            // Convert the system times to REFERENCE_TIMEs and add the two together
            _rtPrivateTime += (ReferenceTime)dwTimeDiff;
            // Remember the new system time
            _dwPrevSystemTime = dwTime;

            // Return the time
            return _rtPrivateTime;
        }
    } // GetPrivateTime

    /// <summary>
    /// Restart
    /// </summary>
    /// <param name="rtMinTime"></param>
    /// <remarks>I'm not convinced this is required nor makes sense (in the context of CCalloc) but have no problem keeping it </remarks>
    private void Restart(ReferenceTime rtMinTime)
    {
        using (_criticalSection.LockScope())
        {
            _rtLastGotTime = rtMinTime;
        }
    } // Restart

    /// <summary>
    /// SetTimeDelta - drift corrector
    /// </summary>
    /// <param name="timeDelta"></param>
    private int SetTimeDelta(long timeDelta)
    {
        using (_criticalSection.LockScope())
        {
            _rtPrivateTime += (ReferenceTime)timeDelta;

            // Only a forward jump of more than 5000 units (0.5 ms) with advises pending wakes the
            // advise thread, which then recomputes its wait against the moved time. Smaller or
            // negative deltas wait for the next timeout.
            if ((timeDelta > 5000) && (_schedule.GetAdviseCount() > 0))
            {
                // we want to trigger change searching at some point.
                TriggerThread();
            }
        }
        // Always returns S_OK.
        return 0;
    } // SetTimeDelta

    /// <summary>
    /// TriggerThread
    /// </summary>
    private void TriggerThread()
    {
        Vanara.PInvoke.Kernel32.SetEvent((HEVENT)_schedule.GetEvent());
    }
    
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool isDisposing)
    {
        using (_criticalSection.LockScope())
        {
            // Setting the flag under the lock makes Dispose idempotent when called from several
            // threads or from the finalizer.
            if (_isDisposed) return;

            _isDisposed = true;
        }

        // Runs on the finalizer path as well, because the timer period is process-wide state
        // rather than a managed object.
        if (_timerResolution > 0)
        {
            timeEndPeriod(_timerResolution);
        }

        if (isDisposing)
        {
            // Stop worker thread
            _threadAbort = true;
            TriggerThread();
            _thread.Join();
            _schedule.Dispose();
            _scheduleHandle.Dispose();

            _clock.Dispose();
        }
    }

    /// <summary>
    /// Class destructor
    /// </summary>
    ~PrecisionClockDirectShowWrapper()
    {
        // Touches no managed objects and only restores the timer period.
        Dispose(false);
    }
}   // CAdjustableTimer
