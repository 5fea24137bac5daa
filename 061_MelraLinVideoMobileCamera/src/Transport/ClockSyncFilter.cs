/*
 * Estimates the offset and drift between the local clock and a remote clock from four-timestamp
 * round-trip exchanges. It uses a two-state Kalman filter (offset in ms, skew in ms per second),
 * with all state guarded by one lock. Update turns each exchange into an offset midpoint and a
 * variance sized from the round-trip width. That sample then passes a delay gate, an NIS outlier
 * gate and a CUSUM level-shift detector before it is fused, and the result is clamped to the
 * intersection of recent per-sample path bounds. FinalizeBurst ends the initial probe phase;
 * read-side properties extrapolate the last estimate by elapsed time.
 */
using MelraLin.Video.MobileCamera.Models;
using MotionCatalyst.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using TelnoRen.Utilities.Time;

namespace MelraLin.Video.MobileCamera.Transport;

/// <summary>
/// Every public and internal member takes _syncLock. The private helpers GapSec, PredictedP00 and
/// OffsetBounds read state without locking, so they must only be called while the lock is already
/// held.
/// </summary>
public sealed class ClockSyncFilter
{
    #region Constants

    /// <summary>
    /// Normalized innovation squared above this rejects a sample as an outlier; three such
    /// rejections in a row re-anchor the state.
    /// </summary>
    private const double NisGateThreshold = 25.0;
    private const int RttAsymmetryConsecutiveThreshold = 5;
    /// <summary>
    /// Used only in the outlier-adaptive variance factor (StkfDof + 1) / (StkfDof + nis). With nis
    /// = 1 the factor is 1; with nis = 25 it is 0.2, so R grows fivefold.
    /// </summary>
    private const double StkfDof = 5.0;

    #endregion

    #region State

    private readonly object _syncLock = new();
    private double _offset;
    private double _skew;
    /// <summary>
    /// Covariance entries of the offset/skew state. These starting values are replaced when the
    /// first sample seeds the filter.
    /// </summary>
    private double _p00 = 1_000_000.0;
    private double _p01;
    private double _p11 = 1000.0;
    private const double QOffset = 0.01;
    private const double QSkew = 0.0001;
    private long _lastUpdateTimeMs;
    private long _lastRttMs;
    private int _consecutiveOutliers;
    private int _consecutiveAsymmetricRtts;
    private bool _asymmetryDiagnosticEmitted;
    /// <summary>
    /// Monotonic millisecond clock used for every timestamp the filter keeps; injectable so tests
    /// can drive time.
    /// </summary>
    private readonly Func<long> _getElapsedMs;

    #endregion

    #region Delay Gate Fields

    private const double DelayGateMarginFloorMs = 3.0;
    private const double DelayGateMarginFraction = 0.25;
    private const long DelayGateWindowMs = 8000;
    private const long DelayGateStarvationMs = 4000;
    private const int DelayGateMinSamples = 8;
    /// <summary>
    /// Accumulates post-gate NIS values and signals a sustained shift that single-sample gating
    /// cannot catch.
    /// </summary>
    private readonly ClockSyncFilter.NisCusumDetector _nisCusum = new(k: 1.0, h: 5.0, targetMean: 5.0 / 6.0);

    /// <summary>
    /// Recent round-trip widths over the last DelayGateWindowMs, used to find the cleanest visible
    /// sample.
    /// </summary>
    private readonly Queue<(long TimeMs, double RttMs)> _rttWindow = new();

    // Best-pending sample held when the delay gate skips an update. Starvation
    // escape fuses it so the filter can't diverge when no low-RTT sample arrives for a
    // long span (e.g. network path change). Cleared on any gate passage.
    private (long TimeMs, double OffsetMs, double VarianceMs, double RttMs)? _bestGated;

    #endregion

    #region Skew Slew Fields

    private const double SkewClampMsPerSec = 1.0;

    #endregion

    #region Bound Window Fields

    private const long BoundWindowMs = 30000;
    private const double BoundSkewSlackMsPerSec = 0.05;
    private const int BoundDisjointResetCount = 2;

    /// <summary>
    /// Per-sample offset bounds: HiBoundMs is t2 - t1 and LoBoundMs is t3 - t4. Non-negative
    /// one-way delays place the true offset between them.
    /// </summary>
    private readonly Queue<(long TimeMs, double HiBoundMs, double LoBoundMs)> _boundWindow = new();
    private int _consecutiveDisjointBounds;

    #endregion

    #region Tracking

    private int _clampCount;
    private bool _burstComplete;
    private bool _isConverged;
    /// <summary>
    /// Offset and RTT pairs, divided by 1000 again (seconds), gathered until FinalizeBurst and then
    /// handed to the quality evaluation.
    /// </summary>
    private readonly List<(double OffsetMs, double RttMs)> _burstSamples = new();
    /// <summary>
    /// A converged filter counts as Locked up to this age since the last update, and as Holdover up
    /// to HoldoverWindowMs; after that it is Stale.
    /// </summary>
    private const long LockWindowMs = 5000;
    private const long HoldoverWindowMs = 30000;

    #endregion

    #region Adaptive Measurement Variance

    /// <summary>
    /// Floor and scale applied to the raw measurement variance, chosen per connection type in the
    /// constructor.
    /// </summary>
    private readonly double _rFloor;
    private readonly double _rAlpha;
    private double _lastR;
    private const double AdaptiveRFloorRttThresholdMs = 6.0;
    private const double AdaptiveRFloorMs = 2.0;

    #endregion

    #region Properties

    public bool IsConverged
    {
        // Becomes true after the first accepted Update and never reverts, since re-anchoring keeps
        // it set.
        get { lock (_syncLock) return _isConverged; }
    }

    public ClockSyncQualityReport? InitialQuality { get; private set; }

    /// <summary>
    /// Before the first sample this returns 0. Afterward it projects the offset forward by skew
    /// times seconds since the last update; for example, offset 12 ms with skew 0.02 ms/s, read 5 s
    /// later, gives 12.1 ms, rounded to 12.
    /// </summary>
    public long EstimatedOffsetMs
    {
        get
        {
            lock (_syncLock)
            {
                if (!_isConverged) return 0;
                double dt = (_getElapsedMs() - _lastUpdateTimeMs) / 1000.0;
                return (long)Math.Round(_offset + _skew * dt);
            }
        }
    }

    public long EstimatedOffsetUs
    {
        get
        {
            lock (_syncLock)
            {
                if (!_isConverged) return 0;
                double dt = (_getElapsedMs() - _lastUpdateTimeMs) / 1000.0;
                return (long)Math.Round((_offset + _skew * dt) * 1000.0);
            }
        }
    }

    public long EstimatedRttMs
    {
        get { lock (_syncLock) return _lastRttMs; }
    }

    public double EstimatedSkewMsPerSec
    {
        get { lock (_syncLock) return _skew; }
    }

    /// <summary>
    /// Standard deviation of the offset predicted over the gap since the last update, so it grows
    /// while no samples are fused.
    /// </summary>
    public double OffsetUncertaintyMs
    {
        get
        {
            lock (_syncLock)
            {
                return Math.Sqrt(Math.Max(PredictedP00(GapSec()), 0.0));
            }
        }
    }

    public long OffsetUncertaintyUs
    {
        get { lock (_syncLock) return (long)Math.Round(Math.Sqrt(Math.Max(PredictedP00(GapSec()), 0.0)) * 1000.0); }
    }

    public double SkewPpm
    {
        get { lock (_syncLock) return _skew * 1000.0; }
    }

    public long TimeSinceLastSampleMs
    {
        // Returns -1 before the first sample.
        get { lock (_syncLock) return _isConverged ? _getElapsedMs() - _lastUpdateTimeMs : -1; }
    }

    public ClockSyncState SyncState
    {
        get
        {
            lock (_syncLock)
            {
                if (!_isConverged) return ClockSyncState.Unsynced;
                long elapsed = _getElapsedMs() - _lastUpdateTimeMs;
                if (elapsed <= LockWindowMs) return ClockSyncState.Locked;
                if (elapsed <= HoldoverWindowMs) return ClockSyncState.Holdover;
                return ClockSyncState.Stale;
            }
        }
    }

    private double GapSec()
    {
        // Returns 0 before the first sample and also when the clock reads earlier than the last
        // update time, so the prediction never runs backward.
        if (!_isConverged) return 0.0;
        double dt = (_getElapsedMs() - _lastUpdateTimeMs) / 1000.0;
        return dt > 0 ? dt : 0.0;
    }

    /// <summary>
    /// Same offset-variance formula as the predict step in Update; the two must stay identical, or
    /// the reported uncertainty will not match the filter's own.
    /// </summary>
    private double PredictedP00(double dtSec) =>
        _p00 + 2.0 * dtSec * _p01 + dtSec * dtSec * _p11
        + QOffset * dtSec
        + QSkew * dtSec * dtSec * dtSec / 3.0;

    #endregion

    #region Internal Properties (for testing)

    internal int RttAsymmetryConsecutiveCount
    {
        get { lock (_syncLock) return _consecutiveAsymmetricRtts; }
    }

    internal bool RttAsymmetryDiagnosticEmitted
    {
        get { lock (_syncLock) return _asymmetryDiagnosticEmitted; }
    }

    internal long LastUpdateTimeMs
    {
        get { lock (_syncLock) return _lastUpdateTimeMs; }
    }

    internal int ConsecutiveOutliers
    {
        get { lock (_syncLock) return _consecutiveOutliers; }
    }

    internal int ClampCount
    {
        get { lock (_syncLock) return _clampCount; }
    }

    public int BurstSampleCount
    {
        get { lock (_syncLock) return _burstSamples.Count; }
    }

    internal (double LoBoundMs, double HiBoundMs, bool Valid) CurrentOffsetBounds
    {
        get { lock (_syncLock) return OffsetBounds(_getElapsedMs()); }
    }

    internal double LastR
    {
        get { lock (_syncLock) return _lastR; }
    }

    #endregion

    #region Constructor

    public ClockSyncFilter(ConnectionType connectionType, Func<long>? getElapsedMs = null)
    {
        // The default clock starts at construction, so all stored times are relative to this
        // instance.
        var sw = Stopwatch.StartNew();
        _getElapsedMs = getElapsedMs ?? (() => sw.ElapsedMilliseconds);
        // USB uses a variance floor of 1 and scale of 1; every other connection type uses 25 and
        // 2, giving wider variances.
        _rFloor = connectionType == ConnectionType.USB ? 1.0 : 25.0;
        _rAlpha = connectionType == ConnectionType.USB ? 1.0 : 2.0;
    }

    #endregion

    #region Update

    /// <summary>
    /// Takes client send (t1), remote receive (t2), remote send (t3) and client receive (t4) in
    /// microseconds. The sample may be dropped, held back by the delay gate, rejected as an
    /// outlier, trigger a re-anchor, or be fused.
    /// </summary>
    public void Update(long t1Us, long t2Us, long t3Us, long t4Us)
    {
        lock (_syncLock)
        {
            long magnitude = Math.Abs(t2Us - t1Us);
            // Rejects pairs whose difference is too large to come from one clock domain before any
            // state changes.
            if (magnitude > 100_000_000_000_000L)
            {
                Log.Video.Warn($"Mixed clock-domain timestamps: |t2-t1|={magnitude}μs exceeds plausible monotonic-skew bound, rejecting measurement (iOS unit regression?)");
                return;
            }
            double t1 = t1Us / 1000.0;
            double t2 = t2Us / 1000.0;
            double t3 = t3Us / 1000.0;
            double t4 = t4Us / 1000.0;

            double rttMs = (t4 - t1) - (t3 - t2);
            // A negative round trip means inconsistent timestamps; the sample is dropped without
            // touching the filter.
            if (rttMs < 0) return;

            // Midpoint offset, exact only when both one-way delays are equal. For example, t1=0,
            // t2=15, t3=16, t4=10 ms gives RTT 9 and offset 10.5.
            double measuredOffset = ((t2 - t1) + (t3 - t4)) / 2.0;
            long now = _getElapsedMs();

            _lastRttMs = (long)Math.Round(rttMs);

            if (!_burstComplete)
                _burstSamples.Add((measuredOffset / 1000.0, rttMs / 1000.0));

            // Delay gate
            double qDelay = t4 - t1;
            double qReturn = t3 - t2;
            double rttDev = Math.Max(qDelay, qReturn);
            // Treats the error as uniform over ±rttDev/2, whose variance is (rttDev/2)²/3. An
            // rttDev of 10 ms gives about 8.33.
            double r = (rttDev / 2.0) * (rttDev / 2.0) / 3.0;

            // window-min RTT sets the midpoint-bias floor;
            // threshold is the cleanest visible sample within the window.
            _rttWindow.Enqueue((now, rttDev));
            // Drops entries older than the window; the current sample was just added, so the
            // window is never empty here.
            while (_rttWindow.Count > 0 && now - _rttWindow.Peek().TimeMs > DelayGateWindowMs)
                _rttWindow.Dequeue();

            double windowMinRtt = rttDev;
            foreach (var (_, rtt) in _rttWindow)
                if (rtt < windowMinRtt) windowMinRtt = rtt;

            // Dynamic R-floor: lower the floor on clean steady-state paths.
            double adaptiveRFloor = _burstComplete && windowMinRtt < AdaptiveRFloorRttThresholdMs
                ? Math.Min(_rFloor, AdaptiveRFloorMs)
                : _rFloor;
            // Since r is non-negative, this equals the floor plus alpha·r. With USB and r≈8.33 it
            // gives ≈9.33.
            double r_floored = Math.Max(adaptiveRFloor, adaptiveRFloor + _rAlpha * r);
            _lastR = r_floored;

            // Path-symmetry bound window
            double delayOutboundMs = t2 - t1;
            double delayReturnMs = t3 - t4;
            // Added for every sample, including ones the gates later skip or reject, so the bounds
            // reflect all observed exchanges.
            _boundWindow.Enqueue((now, delayOutboundMs, delayReturnMs));
            while (_boundWindow.Count > 0 && now - _boundWindow.Peek().TimeMs > BoundWindowMs)
                _boundWindow.Dequeue();

            // First sample: cold-start init.
            if (!_isConverged)
            {
                // The first sample seeds the state with no prediction, zero skew and its own
                // variance, then returns.
                _offset = measuredOffset;
                _skew = 0.0;
                _p00 = r_floored;
                _p01 = 0.0;
                _p11 = 1.0;
                _lastUpdateTimeMs = now;
                _isConverged = true;
                return;
            }

            // Asymmetric RTT diagnostic: non-blocking observability.
            double delayGateMarginMs = Math.Max(DelayGateMarginFloorMs, DelayGateMarginFraction * windowMinRtt);
            double queueingOverRttMinMs = rttMs - windowMinRtt;
            if (_burstComplete && queueingOverRttMinMs > delayGateMarginMs)
            {
                _consecutiveAsymmetricRtts++;
                // Warns at 5 consecutive elevated samples and again at 10, 15 and so on, instead
                // of on every sample.
                if (_consecutiveAsymmetricRtts >= RttAsymmetryConsecutiveThreshold
                    && (_consecutiveAsymmetricRtts - RttAsymmetryConsecutiveThreshold) % RttAsymmetryConsecutiveThreshold == 0)
                {
                    _asymmetryDiagnosticEmitted = true;
                    Log.Video.Warn($"Elevated RTT over window minimum: rtt={rttMs:F1}ms exceeds floor {windowMinRtt:F1}ms by {queueingOverRttMinMs:F1}ms (> margin {delayGateMarginMs:F1}ms) for {_consecutiveAsymmetricRtts} consecutive samples — offset midpoint may carry up to ±{queueingOverRttMinMs/2.0:F1}ms one-sided path-asymmetry bias");
                }
            }
            else
            {
                // Reset streak on good samples so a burst of low-RTT readings clears prior accumulation.
                _consecutiveAsymmetricRtts = 0;
                // Re-arms the diagnostic flag so a later streak is reported again.
                _asymmetryDiagnosticEmitted = false;
            }

            // Delay gate: queueing-biased measurement -> hold best-pending sample, don't update.
            bool gateSuppressed = _burstComplete
                                  && _rttWindow.Count >= DelayGateMinSamples
                                  && rttDev > windowMinRtt + delayGateMarginMs;

            // Starved once 4 s have passed since the last state update, whether that update fused
            // a sample or only recorded a rejection.
            bool gateStarved = now - _lastUpdateTimeMs >= DelayGateStarvationMs;

            if (gateSuppressed && !gateStarved)
            {
                // Keeps only the narrowest skipped sample, together with its own time and
                // variance.
                if (_bestGated == null || rttDev < _bestGated.Value.RttMs)
                    _bestGated = (now, measuredOffset, r_floored, rttDev);
                Log.Video.Trace($"Delay gate: RTT width {rttDev:F1}ms exceeds window min {windowMinRtt:F1}ms + margin {delayGateMarginMs:F1}ms, skipping queueing-biased sample");
                return;
            }

            // Fuse the best-gated (pending) sample instead of the current one when the filter is
            // starved of clean samples but holds a cleaner one.
            if (gateSuppressed && gateStarved)
            {
                // Substitutes the pending sample only if it is narrower than the current one;
                // `now` moves back to its time, so the predict step spans up to then.
                if (_bestGated != null && _bestGated.Value.RttMs < rttDev)
                {
                    Log.Video.Debug($"Starvation escape fusing best-pending gated sample (width {_bestGated.Value.RttMs:F1}ms vs current {rttDev:F1}ms)");
                    measuredOffset = _bestGated.Value.OffsetMs;
                    r_floored = _bestGated.Value.VarianceMs;
                    now = _bestGated.Value.TimeMs;
                }
            }

            // Cleared on every path that reaches the filter, so a pending sample is never reused.
            _bestGated = null;

            // ---- Kalman predict ----
            double dt = (now - _lastUpdateTimeMs) / 1000.0;
            // Keeps a positive step when two samples share a millisecond or the substituted time
            // precedes the last update.
            if (dt < 0.001) dt = 0.001;

            double p_new = _p00 + 2.0 * dt * _p01 + dt * dt * _p11
                           + QOffset * dt
                           + QSkew * dt * dt * dt / 3.0;
            double p_offsetSkew = _p01 + dt * _p11 + QSkew * dt * dt / 2.0;
            double p_skew = _p11 + QSkew * dt;

            double offset_pred = _offset + _skew * dt;
            double skew_pred = _skew;

            // ---- NIS gate ----
            double innovation = measuredOffset - offset_pred;
            double s_var = p_new + r_floored;
            double nis = (innovation * innovation) / s_var;

            // Outlier-adaptive R
            double adaptivityFactor = (StkfDof + 1.0) / (StkfDof + nis);
            // Inflates R as NIS rises, so moderately surprising samples pull the state less
            // without being rejected outright.
            double r_adapted = r_floored / adaptivityFactor;
            double s_var_adapted = p_new + r_adapted;

            if (nis > NisGateThreshold)
            {
                _consecutiveOutliers++;

                // The third consecutive outlier is taken as a real jump, and the filter restarts
                // from that measurement.
                if (_consecutiveOutliers >= 3)
                {
                    Log.Video.Warn($"NIS={nis:F1}, {_consecutiveOutliers} consecutive outliers, resetting state");
                    ReanchorTo(measuredOffset, r_floored, now);
                    return;
                }

                Log.Video.Debug($"NIS={nis:F1}, outlier {_consecutiveOutliers}/3, rejecting measurement");
                // A rejected sample widens offset and skew variance so the next sample can move
                // the state more. Updating the time means the next prediction starts from here.
                _p00 *= 2.0;
                _p11 *= 2.0;
                _lastUpdateTimeMs = now;
                return;
            }

            _consecutiveOutliers = 0;

            // Post-gate NIS recomputed with adapted variance for the CUSUM statistic.
            double postNis = (innovation * innovation) / s_var_adapted;

            // With k=1 and target 5/6, each postNis of 4 adds about 2.17, so three in a row reach
            // 6.5 and trip the h=5 threshold.
            if (_nisCusum.Update(postNis))
            {
                Log.Video.Warn($"NIS CUSUM tripped (postNIS={postNis:F1}), sustained level shift detected, re-anchoring state");
                ReanchorTo(measuredOffset, r_adapted, now);
                return;
            }

            // ---- Kalman update ----
            double k_offset = p_new / s_var_adapted;
            double k_skew = p_offsetSkew / s_var_adapted;

            double newOffset = offset_pred + k_offset * innovation;
            double newSkew = skew_pred + k_skew * innovation;

            // Skew slew clamp
            newSkew = Math.Clamp(newSkew, -SkewClampMsPerSec, SkewClampMsPerSec);

            _offset = newOffset;
            _skew = newSkew;

            double iOffset = 1.0 - k_offset;
            // Joseph-form covariance update for a measurement of offset only, which keeps the
            // matrix symmetric and non-negative.
            _p00 = iOffset * iOffset * p_new + k_offset * k_offset * r_adapted;
            _p01 = iOffset * (-k_skew * p_new + p_offsetSkew) + k_offset * k_skew * r_adapted;
            _p11 = k_skew * k_skew * p_new - 2.0 * k_skew * p_offsetSkew + p_skew + k_skew * k_skew * r_adapted;

            // Path-symmetry bound window (CUSUM trip early-returns, so we only get here on accept).
            var (loBound, hiBound, validBound) = OffsetBounds(now);
            // Bounds apply only when the projected intervals overlap. A clamp counts in ClampCount
            // but leaves skew and covariance as they are.
            if (validBound)
            {
                _consecutiveDisjointBounds = 0;
                if (_offset > hiBound)
                {
                    Log.Video.Debug($"Offset {_offset:F2}ms clamped to Marzullo upper bound {hiBound:F2}ms");
                    _offset = hiBound;
                    _clampCount++;
                }
                else if (_offset < loBound)
                {
                    Log.Video.Debug($"Offset {_offset:F2}ms clamped to Marzullo lower bound {loBound:F2}ms");
                    _offset = loBound;
                    _clampCount++;
                }
            }
            else
            {
                // Disjoint-bound streak: 2 consecutive disjointness reports flush the window
                // and insert just the current sample.
                _consecutiveDisjointBounds++;
                // Two invalid intersections in a row mean the stored bounds conflict; the window
                // restarts from the current sample alone.
                if (_consecutiveDisjointBounds >= BoundDisjointResetCount)
                {
                    _boundWindow.Clear();
                    _boundWindow.Enqueue((now, delayOutboundMs, delayReturnMs));
                    _consecutiveDisjointBounds = 0;
                }
            }

            // Set only after a fused sample; gate skips leave the previous time in place.
            _lastUpdateTimeMs = now;
        }
    }

    /// <summary>Marzullo intersection of bound windows, bounds grown by ±BoundSkewSlackMsPerSec·elapsed.</summary>
    private (double LoBoundMs, double HiBoundMs, bool Valid) OffsetBounds(long nowMs)
    {
        // With an empty window hi stays infinite, so the result is marked invalid.
        double hi = double.PositiveInfinity;
        double lo = double.NegativeInfinity;

        foreach (var (tsMs, d1, d2) in _boundWindow)
        {
            double elapsedSec = Math.Max(0.0, (nowMs - tsMs) / 1000.0);
            double skewShift = _skew * elapsedSec;
            // Older bounds are shifted by the current skew and widened by 0.05 ms per second of
            // age; a 10 s old sample gains ±0.5 ms.
            double slack = BoundSkewSlackMsPerSec * elapsedSec;

            hi = Math.Min(hi, d1 + skewShift + slack);
            lo = Math.Max(lo, d2 + skewShift - slack);
        }

        bool valid = lo <= hi && !double.IsPositiveInfinity(hi);
        return (lo, hi, valid);
    }

    /// <summary>
    /// Restarts the filter at a measurement with zero skew. It clears the CUSUM, bounds and pending
    /// sample so no earlier evidence contradicts the new anchor.
    /// </summary>
    private void ReanchorTo(double measuredOffset, double measurementVariance, long nowMs)
    {
        _offset = measuredOffset;
        _skew = 0.0;
        _p00 = measurementVariance;
        _p01 = 0.0;
        _p11 = 1.0;
        _consecutiveOutliers = 0;
        _nisCusum.Reset();
        _boundWindow.Clear();
        _consecutiveDisjointBounds = 0;
        _bestGated = null;
        _lastUpdateTimeMs = nowMs;
    }

    public void FinalizeBurst()
    {
        lock (_syncLock)
        {
            // Stops burst collection and turns on the delay gate, the RTT diagnostic and the lower
            // adaptive variance floor, all of which check this flag.
            _burstComplete = true;
            if (_burstSamples.Count > 0)
            {
                // Skipped when no sample arrived, leaving InitialQuality null.
                InitialQuality = ClockSyncStatistics.EvaluateQuality(_burstSamples);
                Log.Video.Info($"Burst probe complete: {_burstSamples.Count} samples. {InitialQuality}");
            }
        }
    }

    /// <summary>
    /// Tabular CUSUM chart on the NIS time series. Reference value k and threshold h
    /// are expressed in NIS units. Target mean is 5/6.
    /// </summary>
    private sealed class NisCusumDetector
    {
        private readonly double _k;
        private readonly double _h;
        private readonly double _targetMean;
        private double _s;

        public NisCusumDetector(double k, double h, double targetMean)
        {
            _k = k;
            _h = h;
            _targetMean = targetMean;
        }

        /// <summary>Folds a single NIS value in. Returns true when CUSUM has tripped the threshold h.</summary>
        public bool Update(double nis)
        {
            // One-sided upper CUSUM: it only rises when NIS exceeds target plus k, and it never
            // drops below zero.
            _s = Math.Max(0.0, _s + (nis - _targetMean - _k));
            return _s > _h;
        }

        public void Reset() => _s = 0.0;
    }

    #endregion
}
