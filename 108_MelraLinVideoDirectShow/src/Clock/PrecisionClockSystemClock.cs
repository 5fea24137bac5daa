/*
 * Wraps the DirectShow system reference clock, created through COM. It reports the clock's current
 * time as a TimeSpan and hands out the raw IReferenceClock for graph use. Callers register timer
 * resolution requests with AdviseRequiredResolution, and each returned disposable withdraws its
 * request. The smallest request still registered is written to the clock's default timer
 * resolution. One lock guards the COM reference, the disposed flag and the request list, so time
 * reads and resolution changes never overlap. The constructor throws
 * PrecisionClockSystemClockException if the clock cannot be created or queried.
 */
namespace MelraLin.Video.DirectShow.Clock;

using DirectShowLib;
using Lock = System.Threading.Lock;
using MelraLin.Utils;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Win32;
using MelraLin.Win32.Time;
using global::MotionCatalyst.Logging;
using System.Reactive.Disposables;
using TelnoRen.Utilities.Time;




/// <summary>
/// Wraps the DirectShow system reference clock (a COM object) and lets several callers each
/// hold a timer resolution request; the finest request among the live ones is applied to the clock.
/// </summary>
public sealed class PrecisionClockSystemClock : IPrecisionClock, IDirectshowClock, IPrecisionClockCapabilities
{
    private IReferenceClock? _clockInterface;
    private bool _isDisposed = false;
    private readonly IDisposable? _ctorResolutionScope;
    /// <summary>
    /// Live resolution requests, one entry per call. Duplicates are kept and each removal drops one
    /// entry, so requests of 1 ms, 1 ms and 5 ms still give 1 ms after one 1 ms request is
    /// disposed.
    /// </summary>
    private readonly List<TimeSpan> _resolutions = [];
    private readonly Lock _syncRoot = new();


    public PrecisionClockSystemClock(
        TimeSpan? resolution = null) // null keeps the default resolution
    {
        try
        {
            // The DirectShow system clock is created by its class id; this throws where the class
            // cannot be created (COM is Windows-only), which the catch below turns into one
            // exception type.
            _clockInterface = (IReferenceClock)Activator.CreateInstance(
                Type.GetTypeFromCLSID(typeof(SystemClock).GUID, throwOnError: true)!)!;

            // This call only probes that the object answers through the interface. Its HRESULT is
            // discarded, so only an exception thrown by the call reaches the catch.
            _clockInterface.GetTime(out _);
        }
        catch (Exception e)
        {
            Log.General.Error("SystemClock does not support ReferenceClock!");
            throw new PrecisionClockSystemClockException("SystemClock does not support ReferenceClock!", e);
        }

        // Failures to apply the resolution are logged inside AdviseRequiredResolution rather than
        // thrown, so construction still succeeds. The returned scope lives until Dispose.
        if (resolution != null)
            _ctorResolutionScope = AdviseRequiredResolution(resolution.Value);
    }


    public void Dispose()
    {
        using var guard = _syncRoot.EnterScope();
        if (_isDisposed)
            return;

        // The finally block marks the object disposed even if a release step throws, so a second
        // Dispose returns at once instead of retrying.
        try
        {
            _ctorResolutionScope?.Dispose();
            ComUtils.ReleaseComObject(_clockInterface);
        }
        finally
        {
            _isDisposed = true;
        }
    }


    /// <summary>
    /// Converts between TimeSpan and reference-clock ticks of 100 ns, so 1 ms is 10,000. The
    /// accessors throw if the OS check fails or the COM object lacks IReferenceClockTimerControl.
    /// Failing HRESULTs become exceptions through DsError.
    /// </summary>
    private TimeSpan DefaultTimerResolution
    {
        get
        {
            EnsureFeatureIsSupported();

            using var guard = _syncRoot.EnterScope();
            if (_clockInterface is not IReferenceClockTimerControl timerControl)
            {
                Log.General.Error("SystemClock does not support ReferenceClockTimerControl!");
                throw new PrecisionClockSystemClockException("SystemClock does not support ReferenceClockTimerControl!");
            }

            DsError.ThrowExceptionForHR(timerControl.GetDefaultTimerResolution(out var resol));
            return TimeSpan.FromTicks(resol);
        }
        set
        {
            EnsureFeatureIsSupported();


            using var guard = _syncRoot.EnterScope();
            if (_clockInterface is not IReferenceClockTimerControl timerControl)
            {
                Log.General.Error("SystemClock does not support ReferenceClockTimerControl!");
                throw new PrecisionClockSystemClockException("SystemClock does not support ReferenceClockTimerControl!");
            }

            DsError.ThrowExceptionForHR(timerControl.SetDefaultTimerResolution(value.Ticks));
        }
    }

    private static void EnsureFeatureIsSupported()
    {
        if (!OperatingSystem.IsWindowsVersionAtLeast(6, 0, 0, 0))
            throw new PrecisionClockSystemClockException($"Configuring Timer Resolution is not supported on this operating {Environment.OSVersion} system");
    }


    public IReferenceClock GetClock()
    {
        using var guard = _syncRoot.EnterScope();
        ObjectDisposedException.ThrowIf(_isDisposed, this);
        return _clockInterface!;
    }

    public ClockEpoch Epoch => ClockEpoch.System;

    public TimeSpan GetTimeSpan()
    {
        using var guard = _syncRoot.EnterScope();
        ObjectDisposedException.ThrowIf(_isDisposed, this);
        _clockInterface!.GetTime(out var resol);
        return resol.AsTimeSpan;
    }






    /// <summary>
    /// Adds the request, then applies the minimum of all live ones. With requests of 2 ms then 1 ms
    /// the clock runs at 1 ms. Disposing the 1 ms scope returns it to 2 ms. Disposing the last
    /// scope leaves the current value, because an empty list triggers no change. The setter
    /// re-enters _syncRoot on the same thread, which System.Threading.Lock permits.
    /// </summary>
    public IDisposable AdviseRequiredResolution(TimeSpan resolution)
    {
        using var guard = _syncRoot.EnterScope();
        _resolutions.Add(resolution);

        var minResolutionRequired = _resolutions.Min();

        try
        {
            DefaultTimerResolution = minResolutionRequired;
        }
        catch(Exception e)
        {
            Log.General.Error(e, "Unable to set clock resolution, quality of clock is lowered and time stamping accuracy may be compromised!");
        }

        return Disposable.Create(() =>
        {
            using var guard = _syncRoot.EnterScope();
            _resolutions.Remove(resolution);
            if (_resolutions.Count > 0)
            {
                var res = _resolutions.Min();
                try
                {
                    DefaultTimerResolution = res;
                }
                catch (Exception e)
                {
                    Log.General.Error(e, "Unable to recalculate clock resolution after scope disposal");
                }
            }
        });
    }







    #region Capabilities

    /// <summary>
    /// These bounds come from the multimedia timer's reported minimum and maximum periods.
    /// </summary>
    public static TimeSpan MinResolution => PrecisionTimerMultimedia.Capabilities.wPeriodMin.ms();
    public static TimeSpan MaxResolution => PrecisionTimerMultimedia.Capabilities.wPeriodMax.ms();

    TimeSpan IPrecisionClockCapabilities.MinResolution => MinResolution;
    TimeSpan IPrecisionClockCapabilities.MaxResolution => MaxResolution;

    #endregion
}
