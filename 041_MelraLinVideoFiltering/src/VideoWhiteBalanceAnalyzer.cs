using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Ref;
using IVideoFrame = MelraLin.Video.Core.IVideoFrame;

namespace MelraLin.Video.Filtering;

/// <summary>
/// Automatically analyzes video frames to compute white balance gains using chromatic adaptation algorithms.
/// Features confidence scoring, adaptive alpha smoothing, spatial sampled readback, and sudden scene recovery.
/// </summary>
public sealed class VideoWhiteBalanceAnalyzer : IDisposable
{
    /// <summary>
    /// The analysis always samples a fixed 128x128 grid whatever the frame size, so cost per
    /// analysis is constant and aspect ratio is not kept.
    /// </summary>
    private const int DownscaleWidth = 128;
    private const int DownscaleHeight = 128;
    /// <summary>Minimum interval between analyses in milliseconds (faster updates).</summary>
    private const int MinIntervalMs = 100;
    /// <summary>Maximum interval between analyses in milliseconds (slower/stable updates).</summary>
    private const int MaxIntervalMs = 10000;

    /// <summary>
    /// Elapsed time since the last accepted analysis; restarted only after gains are applied, so
    /// skipped low-confidence rounds do not delay the next attempt.
    /// </summary>
    private readonly ITimeProvider _timeProvider;
    private bool _hasAnalyzedOnce;
    private bool _isDisposed;
    private float _currentErrorMagnitude;
    private long _lastAnalysisElapsedMs;
    // Previous gains for smoothing (used for alpha blending and error calculation)
    private float _prevGainR = 1f;
    private float _prevGainG = 1f;
    private float _prevGainB = 1f;
    // Current dynamic parameters for telemetry
    private int _currentAnalysisIntervalMs = 1000;
    private float _currentAlpha = 0.15f;
    // Warm-up state for faster initial convergence
    private int _warmUpSamplesRemaining = 5;
    private bool _isInWarmUp = true;

    public VideoWhiteBalanceAnalyzer(ITimeProvider? timeProvider = null)
    {
        // Without an injected provider a stopwatch is used; tests can pass their own to control
        // elapsed time.
        _timeProvider = timeProvider ?? new StopwatchTimeProvider();
    }

    public bool InputIsLinear { get; set; } = false;
    public AppliedWhiteBalanceGains? AppliedGains { get; set; }

    /// <summary>Gets the magnitude of error between current and previous analysis results.</summary>
    public float CurrentErrorMagnitude => _currentErrorMagnitude;

    /// <summary>Gets the current dynamic analysis interval in milliseconds.</summary>
    public int CurrentAnalysisIntervalMs => _currentAnalysisIntervalMs;

    /// <summary>Gets the current smoothing alpha being applied.</summary>
    public float CurrentAlpha => _currentAlpha;

    /// <summary>Gets the effective analysis rate in Hz.</summary>
    public float AnalysisRateHz => _lastAnalysisElapsedMs > 0 ? 1000f / _lastAnalysisElapsedMs : 0f;

    /// <summary>Gets the current adaptation intensity based on analysis error.</summary>
    public AdaptationSpeed AdaptationSpeed => GetAdaptationSpeedFromError(_currentErrorMagnitude);

    /// <summary>
    /// Analyzes the input frame based on the provided configuration settings and updates the gains.
    /// </summary>
    /// <param name="bgraFrame">The input video frame to analyze (BGRA format).</param>
    /// <param name="settings">The white balance filter settings containing analysis mode and thresholds.</param>
    /// <param name="onGainsUpdated">Callback invoked with structured result information when gains are updated.</param>
    public void AnalyzeFrameIfNeeded(
        Ref<IVideoFrame> bgraFrame,
        VideoWhiteBalanceFilterSettings settings,
        Action<float, int, float, AdaptationSpeed>? onGainsUpdated)
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);

        // A missing callback also skips analysis, so the gains in settings are only written when
        // someone is listening.
        if (settings is null || onGainsUpdated is null)
            return;

        // Once mode runs until one analysis is accepted; a low-confidence rejection does not
        // count, so it retries on the next frame.
        var shouldRunAnalysis = settings.AutoSamplingMode switch
        {
            WhiteBalanceAutoSamplingMode.Disabled => false,
            WhiteBalanceAutoSamplingMode.Once => !_hasAnalyzedOnce,
            WhiteBalanceAutoSamplingMode.Continuous => ShouldAnalyzeContinuous(settings.AutoSamplingIntervalMs, settings.AdaptivePreset),
            _ => false
        };

        if (!shouldRunAnalysis)
            return;

        PerformAnalysis(bgraFrame, settings, onGainsUpdated);
    }

    /// <summary>
    /// Forces analysis of the input frame immediately, bypassing interval checks. 
    /// Useful for auto-detecting the first frame after opening a video.
    /// </summary>
    /// <param name="bgraFrame">The input video frame to analyze (BGRA format).</param>
    /// <param name="settings">The white balance filter settings containing analysis mode and thresholds.</param>
    /// <param name="onGainsUpdated">Callback invoked with structured result information.</param>
    public void ForceAnalyze(
        Ref<IVideoFrame> bgraFrame,
        VideoWhiteBalanceFilterSettings settings,
        Action<float, int, float, AdaptationSpeed>? onGainsUpdated)
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);

        if (settings is null || onGainsUpdated is null)
            return;

        PerformAnalysis(bgraFrame, settings, onGainsUpdated);
    }

    /// <summary>
    /// Resets the internal analysis state, allowing for a new cycle.
    /// </summary>
    public void Reset()
    {
        _hasAnalyzedOnce = false;
        // Restarting the clock here means continuous mode waits one warm-up interval (50 ms)
        // before the first analysis after a reset.
        _timeProvider.Restart();
        _prevGainR = 1f;
        _prevGainG = 1f;
        _prevGainB = 1f;
        _currentErrorMagnitude = 0f;
        _currentAnalysisIntervalMs = 1000;
        _currentAlpha = 0.15f;
        _lastAnalysisElapsedMs = 0;
        _warmUpSamplesRemaining = 5;
        _isInWarmUp = true;
    }

    /// <summary>
    /// Disposes the analyzer resources.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;

        _isDisposed = true;
    }

    private void PerformAnalysis(
        Ref<IVideoFrame> bgraFrame,
        VideoWhiteBalanceFilterSettings settings,
        Action<float, int, float, AdaptationSpeed>? onGainsUpdated)
    {
        try
        {
            // Captured before the clock is restarted below, so it holds the real gap since the
            // previous accepted analysis and feeds AnalysisRateHz.
            _lastAnalysisElapsedMs = _timeProvider.ElapsedMilliseconds;
            var result = AnalyzeFrame(
                bgraFrame,
                settings.Mode,
                settings.MinkowskiP,
                settings.WhitePatchPercent);

            float gR = result.GainR;
            float gG = result.GainG;
            float gB = result.GainB;
            float confidence = result.Confidence;

            // Guard against very low confidence results (black frames, over-exposure)
            if (confidence < 0.15f)
            {
                Log.Video.Debug(
                    $"AWB analysis skipped: low confidence {confidence:F3} (luminance={result.MeanLuminance:F3}, validPixels={result.ValidPixelRatio:P0})");
                return;
            }

            // If analysis returned invalid gains (degenerate frame caught mid-change), skip this round
            if (gR <= 0f || gG <= 0f || gB <= 0f)
            {
                Log.Video.Debug($"AWB analysis returned invalid gains (R={gR:F3}, G={gG:F3}, B={gB:F3}), skipping update");
                return;
            }

            // Compose auto gains with any previously applied gains (click-to-calibrate).
            (gR, gG, gB) = ComposeWithAppliedGains(gR, gG, gB, AppliedGains);

            // Calculate error between current and previous analysis
            float deltaR = _hasAnalyzedOnce ? Math.Abs(gR - _prevGainR) : 0f;
            float deltaG = _hasAnalyzedOnce ? Math.Abs(gG - _prevGainG) : 0f;
            float deltaB = _hasAnalyzedOnce ? Math.Abs(gB - _prevGainB) : 0f;
            _currentErrorMagnitude = Math.Max(Math.Max(deltaR, deltaG), deltaB);

            // Sudden scene change detection: restart warm-up if error is massive AND analysis is high confidence
            if (!_isInWarmUp && _currentErrorMagnitude > 0.4f && confidence > 0.7f)
            {
                Log.Video.Info($"AWB error magnitude {_currentErrorMagnitude:F3} exceeds restart threshold (confidence={confidence:F3}), entering warm-up mode");
                _warmUpSamplesRemaining = 5;
                _isInWarmUp = true;
            }

            // Consistent convergence rate: ignore adaptive preset during warm-up
            // Warm-up: 0.5 factor for 5 samples (every 50ms).
            float adaptivePresetAlpha = _isInWarmUp ? 0.5f : GetAdaptiveAlpha(settings.AdaptivePreset, _currentErrorMagnitude);

            // Confidence-weighted alpha reduction
            _currentAlpha = adaptivePresetAlpha * confidence;

            if (_hasAnalyzedOnce)
            {
                // Exponential blend toward the new estimate; the first accepted result is taken
                // unblended so there is no ramp from unity.
                gR = _currentAlpha * gR + (1f - _currentAlpha) * _prevGainR;
                gG = _currentAlpha * gG + (1f - _currentAlpha) * _prevGainG;
                gB = _currentAlpha * gB + (1f - _currentAlpha) * _prevGainB;

                // Clamp to maximum change per update to prevent sudden jumps
                gR = ClampGainChange(gR, _prevGainR, maxChange: 0.05f);
                gB = ClampGainChange(gB, _prevGainB, maxChange: 0.05f);
            }

            // Save for next iteration
            _prevGainR = gR;
            _prevGainG = gG;
            _prevGainB = gB;

            // Apply updated gains
            settings.GainR = gR;
            settings.GainG = gG;
            settings.GainB = gB;

            // Decremented after the gains are stored, so the sample that finishes warm-up is still
            // blended with 0.5.
            if (_isInWarmUp)
            {
                _warmUpSamplesRemaining--;
                if (_warmUpSamplesRemaining <= 0)
                {
                    _isInWarmUp = false;
                    Log.Video.Info("AWB warm-up phase complete, transitioning to adaptive behavior");
                }
            }

            Log.Video.Trace(
                $"AWB computed gains: R={gR:F3}, G={gG:F3}, B={gB:F3} (mode={settings.Mode}, preset={settings.AdaptivePreset}, warmup={_isInWarmUp}, error={_currentErrorMagnitude:F3}, alpha={_currentAlpha:F3}, confidence={confidence:F3}, luminance={result.MeanLuminance:F3})");

            _hasAnalyzedOnce = true;
            // The interval for the next run is measured from here, after a successful update.
            _timeProvider.Restart();

            var speed = GetAdaptationSpeed(_currentErrorMagnitude);
            // This is the interval chosen by the last continuous check, before clamping, so it can
            // differ from the actual wait.
            var currentRateHz = _currentAnalysisIntervalMs > 0 ? 1000f / _currentAnalysisIntervalMs : 0f;

            onGainsUpdated?.Invoke(_currentErrorMagnitude, _currentAnalysisIntervalMs, currentRateHz, speed);
        }
        catch (Exception ex)
        {
            Log.Video.Error(ex, "Failed to perform automatic white balance analysis");
        }
    }

    /// <summary>
    /// Combines the auto-computed gains with the click-to-calibrate gains per channel
    /// (multiplicative) and re-normalizes the result to G = 1.0.
    /// <para>
    /// When no calibration gains are applied, the auto-computed gains pass through unchanged.
    /// </para>
    /// </summary>
    /// <returns>
    /// Normalized gains with G = 1.0, or the unchanged auto-computed gains if the combined G is not positive.
    /// </returns>
    internal static (float gR, float gG, float gB) ComposeWithAppliedGains(
        float gR, float gG, float gB,
        AppliedWhiteBalanceGains? applied)
    {
        // With no calibration the auto gains pass through, and G stays whatever the analysis
        // returned.
        if (applied is null)
            return (gR, gG, gB);

        // Combine the auto-computed gains with the applied gains per channel.
        float castR = gR * applied.GainR;
        float castG = gG * applied.GainG;
        float castB = gB * applied.GainB;

        // Normalize cast to G=1.0 (AWB convention: gains = white-point ratios).
        // Guard: if the combined G is degenerate (0 or negative), return the auto gains unchanged.
        if (castG <= 0)
            return (gR, gG, gB);

        // Example: auto (1.2, 1, 0.9) times applied (1.1, 0.8, 1.0) gives cast (1.32, 0.8, 0.9),
        // normalized to (1.65, 1, 1.125).
        castR = Math.Clamp(castR / castG, 0.5f, 3.0f);
        castB = Math.Clamp(castB / castG, 0.5f, 3.0f);

        // Return normalized cast — G always 1.0 for AWB display convention.
        return (castR, 1.0f, castB);
    }

    /// <summary>
    /// Clamps the gain change between two consecutive analysis results to prevent sudden jumps.
    /// </summary>
    private static float ClampGainChange(float newGain, float prevGain, float maxChange)
    {
        var delta = newGain - prevGain;
        if (Math.Abs(delta) > maxChange)
        {
            // Moves exactly maxChange toward the target: prev 1.00, new 1.20, max 0.05 gives 1.05.
            return prevGain + (Math.Sign(delta) * maxChange);
        }
        return newGain;
    }

    private WhiteBalanceResult AnalyzeFrame(
        Ref<IVideoFrame> bgraFrame,
        WhiteBalanceMode mode,
        int minkowskiP,
        double whitePatchPercent)
    {
        var frameSize = bgraFrame.Value.MediaType.Size;
        var frameWidth = frameSize.Width;
        var frameHeight = frameSize.Height;

        // A zero-sized frame returns the neutral result with zero confidence, which the caller
        // then rejects as low confidence.
        if (frameWidth == 0 || frameHeight == 0)
        {
            Log.Video.Info("AWB analysis skipped: frame size is zero");
            return WhiteBalanceResult.Neutral;
        }

        var (sampledBuffer, sampledStride) = ReadbackDownscaledBgraFromFrame(
            bgraFrame,
            frameSize,
            DownscaleWidth,
            DownscaleHeight);

        return mode switch
        {
            WhiteBalanceMode.GrayWorld => WhiteBalanceAnalysis.GrayWorldWithConfidence(
                sampledBuffer,
                DownscaleWidth,
                DownscaleHeight,
                sampledStride,
                InputIsLinear),
            WhiteBalanceMode.ShadesOfGray => WhiteBalanceAnalysis.ShadesOfGrayWithConfidence(
                sampledBuffer,
                DownscaleWidth,
                DownscaleHeight,
                sampledStride,
                minkowskiP,
                InputIsLinear),
            WhiteBalanceMode.WhitePatchPercentile => WhiteBalanceAnalysis.WhitePatchPercentileWithConfidence(
                sampledBuffer,
                DownscaleWidth,
                DownscaleHeight,
                sampledStride,
                whitePatchPercent,
                InputIsLinear),
            _ => WhiteBalanceResult.Neutral
        };
    }

    /// <summary>
    /// Reads back a downscaled BGRA frame from the IVideoFrame's CPU-accessible pixel buffer.
    /// </summary>
    private static unsafe (byte[] buffer, int stride) ReadbackDownscaledBgraFromFrame(
        Ref<IVideoFrame> frame,
        Size originalSize,
        int dstW,
        int dstH)
    {
        var image = frame.Value.Image;
        var nb = image[0];
        // Uses the row stride of the first plane, so padding at line ends is stepped over; pixels
        // are taken as 4 bytes each.
        var srcStride = image.GetLineSize(0);
        var buffer = new byte[dstW * dstH * 4];

        var srcBase = (byte*)nb.DangerousGetHandle();

        // Nearest-neighbor downsample from source to buffer
        for (int dy = 0; dy < dstH; dy++)
        {
            // Integer mapping always stays inside the source: for a 1080-row frame, dy 127 reads
            // row 127*1080/128 = 1071.
            var srcY = dy * originalSize.Height / dstH;
            for (int dx = 0; dx < dstW; dx++)
            {
                var srcX = dx * originalSize.Width / dstW;
                var srcPtr = srcBase + srcY * srcStride + srcX * 4;
                var dstOffset = (dy * dstW + dx) * 4;
                buffer[dstOffset] = srcPtr[0];     // B
                buffer[dstOffset + 1] = srcPtr[1];   // G
                buffer[dstOffset + 2] = srcPtr[2];   // R
                // Alpha is forced opaque; the analysis only reads B, G and R.
                buffer[dstOffset + 3] = 255;         // A
            }
        }

        return (buffer, dstW * 4);
    }

    private bool ShouldAnalyzeContinuous(int baseIntervalMs, WhiteBalanceAdaptivePreset preset)
    {
        // Quick warm-up sampling if actively adapting
        if (_isInWarmUp)
        {
            // During warm-up the preset and base interval are ignored and the 100 ms minimum does
            // not apply.
            _currentAnalysisIntervalMs = 50; // 20 Hz burst sampling
            return _timeProvider.ElapsedMilliseconds >= 50;
        }

        _currentAnalysisIntervalMs = GetAdaptiveInterval(preset, baseIntervalMs, _currentErrorMagnitude);
        // The adaptive interval can fall below 100 ms or above 10 s, so it is clamped here, but
        // the unclamped value is what gets reported.
        var actualIntervalMs = Math.Clamp(_currentAnalysisIntervalMs, MinIntervalMs, MaxIntervalMs);

        return _timeProvider.ElapsedMilliseconds >= actualIntervalMs;
    }

    /// <summary>
    /// Scales the base interval by a factor chosen from the preset's error thresholds.
    /// </summary>
    private static int GetAdaptiveInterval(
        WhiteBalanceAdaptivePreset preset,
        int baseIntervalMs,
        float error)
    {
        // When disabled, just return the passed base interval directly (fallback)
        if (preset == WhiteBalanceAdaptivePreset.Off)
            return baseIntervalMs;

        // Interval factor from the analysis error magnitude, per preset
        float intervalFactor = preset switch
        {
            WhiteBalanceAdaptivePreset.Aggressive => error switch
            {
                >= 0.15f => 0.05f,  // Very unstable -> very fast sampling
                >= 0.08f => 0.10f,  // Shifting -> fast sampling
                >= 0.03f => 0.20f,  // Minor changes -> moderate speed
                _ => 0.50f          // Stable
            },
            WhiteBalanceAdaptivePreset.Balanced => error switch
            {
                >= 0.20f => 0.05f,
                >= 0.10f => 0.20f,
                >= 0.05f => 0.50f,
                _ => 1.0f
            },
            WhiteBalanceAdaptivePreset.Conservative => error switch
            {
                >= 0.30f => 0.10f,
                >= 0.20f => 0.40f,
                >= 0.10f => 0.80f,
                _ => 1.5f
            },
            _ => 1.0f
        };

        // Truncates toward zero: a 1000 ms base with Reactive at error 0.15 gives 50 ms, then
        // clamped to 100 ms.
        return (int)(baseIntervalMs * intervalFactor);
    }

    private static AdaptationSpeed GetAdaptationSpeed(float error)
    {
        // Uses the same thresholds as the Reactive preset whatever preset is selected.
        return error switch
        {
            >= 0.15f => AdaptationSpeed.Fast,
            >= 0.08f => AdaptationSpeed.Medium,
            >= 0.03f => AdaptationSpeed.Slow,
            _ => AdaptationSpeed.Stable
        };
    }

    private static float GetAdaptiveAlpha(WhiteBalanceAdaptivePreset preset, float error)
    {
        if (preset == WhiteBalanceAdaptivePreset.Off)
            return 0.15f;

        // Adaptation alpha (fraction of target gains to adopt) from the error magnitude, per preset
        return preset switch
        {
            WhiteBalanceAdaptivePreset.Aggressive => error switch
            {
                >= 0.15f => 0.50f, // Massive color cast changes: fast lock-on
                >= 0.08f => 0.35f,
                >= 0.03f => 0.20f,
                _ => 0.10f
            },
            WhiteBalanceAdaptivePreset.Balanced => error switch
            {
                >= 0.20f => 0.40f,
                >= 0.10f => 0.25f,
                >= 0.05f => 0.15f,
                _ => 0.08f
            },
            WhiteBalanceAdaptivePreset.Conservative => error switch
            {
                >= 0.30f => 0.30f,
                >= 0.20f => 0.20f,
                >= 0.10f => 0.12f,
                _ => 0.06f         // Stable scene: weight mainly on history
            },
            _ => 0.15f
        };
    }

    private static AdaptationSpeed GetAdaptationSpeedFromError(float error)
    {
        return error switch
        {
            >= 0.15f => AdaptationSpeed.Fast,
            >= 0.08f => AdaptationSpeed.Medium,
            >= 0.03f => AdaptationSpeed.Slow,
            _ => AdaptationSpeed.Stable
        };
    }

    private static bool IsAutoMode(WhiteBalanceMode mode) =>
        mode is WhiteBalanceMode.GrayWorld or WhiteBalanceMode.ShadesOfGray or WhiteBalanceMode.WhitePatchPercentile;
}
