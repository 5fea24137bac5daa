/*
 * Tuning constants for an adaptive white balance filter in three modes: Aggressive, Balanced and
 * Conservative. Each mode pairs three error thresholds with four interval scales and four alphas,
 * one each for High, Medium, Low and Stable. Within every mode, the larger the error, the smaller
 * the interval scale and the larger the alpha. Going from Aggressive to Conservative, the
 * thresholds and the stable interval scale rise while every alpha falls. Separate groups hold
 * speed thresholds, a fixed-mode alpha, per-frame gain and confidence limits, and warm-up
 * settings.
 */
namespace MelraLin.Video.Core;

/// <summary>
/// Constants for White Balance Adaptive filter modes
/// </summary>
public static class WhiteBalanceAdaptiveConstants
{
    // Aggressive mode thresholds
    public static class Aggressive
    {
        /// <summary>
        /// Lowest thresholds of the three modes, at 0.15, 0.08 and 0.03.
        /// </summary>
        public const float HighErrorThreshold = 0.15f;
        public const float MediumErrorThreshold = 0.08f;
        public const float LowErrorThreshold = 0.03f;
        /// <summary>
        /// Scales rise as error falls: 0.05, 0.1, 0.2, then 0.5 when stable, a tenfold spread.
        /// </summary>
        public const float HighErrorIntervalScale = 0.05f;
        public const float MediumErrorIntervalScale = 0.1f;
        public const float LowErrorIntervalScale = 0.2f;
        public const float StableIntervalScale = 0.5f;
        /// <summary>
        /// Alphas fall from 0.5 at high error to 0.1 when stable, five to one.
        /// </summary>
        public const float HighErrorAlpha = 0.5f;
        public const float MediumErrorAlpha = 0.35f;
        public const float LowErrorAlpha = 0.2f;
        public const float StableAlpha = 0.1f;
    }

    // Balanced mode thresholds
    public static class Balanced
    {
        public const float HighErrorThreshold = 0.2f;
        public const float MediumErrorThreshold = 0.1f;
        public const float LowErrorThreshold = 0.05f;
        /// <summary>
        /// The high-error scale matches Aggressive at 0.05; the others are larger, reaching 1 when
        /// stable.
        /// </summary>
        public const float HighErrorIntervalScale = 0.05f;
        public const float MediumErrorIntervalScale = 0.2f;
        public const float LowErrorIntervalScale = 0.5f;
        public const float StableIntervalScale = 1f;
        /// <summary>
        /// Alphas run from 0.4 down to 0.08, each below its Aggressive counterpart.
        /// </summary>
        public const float HighErrorAlpha = 0.4f;
        public const float MediumErrorAlpha = 0.25f;
        public const float LowErrorAlpha = 0.15f;
        public const float StableAlpha = 0.08f;
    }

    // Conservative mode thresholds
    public static class Conservative
    {
        /// <summary>
        /// Highest thresholds of the three modes, at 0.3, 0.2 and 0.1.
        /// </summary>
        public const float HighErrorThreshold = 0.3f;
        public const float MediumErrorThreshold = 0.2f;
        public const float LowErrorThreshold = 0.1f;
        /// <summary>
        /// Largest scales of the three modes, from 0.1 up to 1.5 when stable.
        /// </summary>
        public const float HighErrorIntervalScale = 0.1f;
        public const float MediumErrorIntervalScale = 0.4f;
        public const float LowErrorIntervalScale = 0.8f;
        public const float StableIntervalScale = 1.5f;
        /// <summary>
        /// Smallest alphas of the three modes, from 0.3 down to 0.06.
        /// </summary>
        public const float HighErrorAlpha = 0.3f;
        public const float MediumErrorAlpha = 0.2f;
        public const float LowErrorAlpha = 0.12f;
        public const float StableAlpha = 0.06f;
    }

    // Speed thresholds for adaptive filter
    public static class SpeedThresholds
    {
        /// <summary>
        /// Same three values as the Aggressive error thresholds: 0.15, 0.08 and 0.03.
        /// </summary>
        public const float FastThreshold = 0.15f;
        public const float MediumThreshold = 0.08f;
        public const float SlowThreshold = 0.03f;
    }

    // Fixed mode constants
    public const float FixedAlpha = 0.15f;

    // Adaptation thresholds
    public const float MaxGainChangePerFrame = 0.05f;
    /// <summary>
    /// Equal in value to FixedAlpha, 0.15.
    /// </summary>
    public const float MinConfidenceThreshold = 0.15f;

    // Warm-up mode constants
    public static class WarmUp
    {
        /// <summary>
        /// Five samples spaced 50 ms apart, blended with alpha 0.5, above every mode's stable
        /// alpha.
        /// </summary>
        public const int SampleCount = 5;
        public const int IntervalMs = 50;
        public const float Alpha = 0.5f;
        /// <summary>
        /// At 0.4, this is above every mode's high-error threshold, the largest of which is 0.3.
        /// </summary>
        public const float RestartErrorThreshold = 0.4f;
    }
}
