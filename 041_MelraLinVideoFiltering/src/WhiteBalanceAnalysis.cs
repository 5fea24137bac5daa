using System;
using System.Runtime.CompilerServices;

namespace MelraLin.Video.Filtering;

/// <summary>
/// Result holding white balance gains and confidence metadata.
/// </summary>
public readonly struct WhiteBalanceResult
{
    public float GainR { get; init; }
    public float GainG { get; init; }
    public float GainB { get; init; }
    public float Confidence { get; init; }
    public float MeanLuminance { get; init; }
    public float ValidPixelRatio { get; init; }

    /// <summary>Gets a neutral white balance result with no adjustments.</summary>
    public static WhiteBalanceResult Neutral => new()
    {
        GainR = 1f,
        GainG = 1f,
        GainB = 1f,
        Confidence = 0f,
        MeanLuminance = 0f,
        ValidPixelRatio = 0f
    };

    public void Deconstruct(out float gR, out float gG, out float gB)
    {
        gR = GainR;
        gG = GainG;
        gB = GainB;
    }
}

public static class WhiteBalanceAnalysis
{
    /// <summary>
    /// Minimum luminance threshold (0..1). Frames below this are considered too dark
    /// and will return neutral gains with low confidence.
    /// </summary>
    private const double MinLuminanceThreshold = 0.01;
    /// <summary>Minimum percentage of valid (non-black/non-white) pixels required for analysis.</summary>
    private const double MinValidPixelRatio = 0.05;
    /// <summary>Minimum channel mean purely to avoid division by zero.</summary>
    private const double MinChannelMean = 0.005;
    /// <summary>Luminance threshold for "dark" confidence reduction.</summary>
    private const double LowLuminanceThreshold = 0.03;
    /// <summary>Luminance threshold for "bright" confidence reduction.</summary>
    private const double HighLuminanceThreshold = 0.15;

    /// <summary>
    /// Gray World: Shades of Gray with p=1 (mean) of linearized BGRA values.
    /// bgra: byte[H,stride,4] as B,G,R,A.
    /// Returns multipliers (UI-friendly scale): gR, gG, gB.
    /// </summary>
    public static (float gR, float gG, float gB) GrayWorld(
        byte[] bgra, int w, int h, int stride, bool inputIsLinear = false)
        => ShadesOfGray(bgra, w, h, stride, p: 1, inputIsLinear);

    /// <summary>
    /// Gray World with confidence: Returns WhiteBalanceResult with confidence scoring.
    /// </summary>
    public static WhiteBalanceResult GrayWorldWithConfidence(
        byte[] bgra, int w, int h, int stride, bool inputIsLinear = false)
        => ShadesOfGrayWithConfidence(bgra, w, h, stride, 1, inputIsLinear);

    /// <summary>
    /// Shades of Gray (Minkowski-p):
    /// p=1 ⇒ Gray World (mean); p≥5 ⇒ near Max-RGB per channel.
    /// </summary>
    public static (float gR, float gG, float gB) ShadesOfGray(
        byte[] bgra, int w, int h, int stride, int p, bool inputIsLinear = false)
    {
        var result = ShadesOfGrayWithConfidence(bgra, w, h, stride, p, inputIsLinear);
        return (result.GainR, result.GainG, result.GainB);
    }

    /// <summary>
    /// Shades of Gray with confidence: Full analysis with luminance, validity, and channel ratio assessment.
    /// </summary>
    public static WhiteBalanceResult ShadesOfGrayWithConfidence(
        byte[] bgra, int w, int h, int stride, int p, bool inputIsLinear = false)
    {
        double sumRp = 0, sumGp = 0, sumBp = 0;
        double lumSum = 0;
        long validPixelCount = 0;
        long totalPixels = (long)w * h;

        // p below 1 is raised to 1, so zero or negative Minkowski values behave as gray world.
        p = Math.Max(1, p);

        for (int y = 0; y < h; y++)
        {
            int row = y * stride;
            for (int x = 0; x < w; x++)
            {
                int o = row + x * 4; // BGRA
                byte B = bgra[o + 0];
                byte G = bgra[o + 1];
                byte R = bgra[o + 2];

                // Skip near-black and near-white pixels
                bool isValid = !(R < 4 || G < 4 || B < 4 || R > 250 || G > 250 || B > 250);
                if (!isValid) continue;

                // Linearize if needed
                double rl = ToLinear(R / 255.0, inputIsLinear);
                double gl = ToLinear(G / 255.0, inputIsLinear);
                double bl = ToLinear(B / 255.0, inputIsLinear);

                // Compute luminance (Rec.709 weights)
                double luminance = 0.2126 * rl + 0.7152 * gl + 0.0722 * bl;
                lumSum += luminance;

                // Accumulate Minkowski-p
                sumRp += Math.Pow(rl, p);
                sumGp += Math.Pow(gl, p);
                sumBp += Math.Pow(bl, p);
                validPixelCount++;
            }
        }

        float validPixelRatio = totalPixels > 0 ? (float)validPixelCount / totalPixels : 0f;
        float meanLuminance = validPixelCount > 0 ? (float)(lumSum / validPixelCount) : 0f;

        // Extremely low validity check
        if (validPixelCount < 1 || validPixelRatio < MinValidPixelRatio)
        {
            var result = WhiteBalanceResult.Neutral;
            result = result with { MeanLuminance = meanLuminance, ValidPixelRatio = validPixelRatio };
            return result;
        }

        // Compute Minkowski mean per channel, then the p-th root
        double meanInvR = Math.Pow(sumRp / validPixelCount, 1.0 / p);
        double meanInvG = Math.Pow(sumGp / validPixelCount, 1.0 / p);
        double meanInvB = Math.Pow(sumBp / validPixelCount, 1.0 / p);

        // Safety
        meanInvR = Math.Max(meanInvR, MinChannelMean);
        meanInvG = Math.Max(meanInvG, MinChannelMean);
        meanInvB = Math.Max(meanInvB, MinChannelMean);

        // Keep G as reference (no gain). Apply R,B relative to G.
        double gainR = meanInvG / meanInvR;
        double gainB = meanInvG / meanInvB;

        // Clamp for sanity
        gainR = Math.Clamp(gainR, 0.5, 3.0);
        gainB = Math.Clamp(gainB, 0.5, 3.0);

        float confidence = CalculateConfidence(meanLuminance, validPixelRatio, meanInvR, meanInvG, meanInvB);

        return new WhiteBalanceResult
        {
            GainR = (float)gainR,
            GainG = 1f,
            GainB = (float)gainB,
            Confidence = confidence,
            MeanLuminance = meanLuminance,
            ValidPixelRatio = validPixelRatio
        };
    }

    /// <summary>
    /// White Patch (Max-RGB) with Percentile Clipping.
    /// Estimates the white point per channel from the mean of the brightest epsilon percent of pixels.
    /// </summary>
    public static (float gR, float gG, float gB) WhitePatchPercentile(
    byte[] bgra, int w, int h, int stride,
    double epsilonPercent = 0.1, bool inputIsLinear = false)
    {
        var result = WhitePatchPercentileWithConfidence(bgra, w, h, stride, epsilonPercent, inputIsLinear);
        return (result.GainR, result.GainG, result.GainB);
    }

    /// <summary>
    /// White Patch with percentile and confidence: Returns WhiteBalanceResult with confidence scoring.
    /// </summary>
    public static WhiteBalanceResult WhitePatchPercentileWithConfidence(
        byte[] bgra, int w, int h, int stride,
        double epsilonPercent = 0.1, bool inputIsLinear = false)
    {
        var histR = new int[256];
        var histG = new int[256];
        var histB = new int[256];

        double sumLuminance = 0; // rec.709 luminance computed from *linear* values
        long validCount = 0;
        long totalPixels = (long)w * h;

        for (int y = 0; y < h; y++)
        {
            int row = y * stride;
            for (int x = 0; x < w; x++)
            {
                int o = row + x * 4;
                byte B = bgra[o + 0],
                     G = bgra[o + 1],
                     R = bgra[o + 2];

                // The histograms include every pixel, black and clipped ones too, unlike the
                // luminance and validity counts below.
                histR[R]++; histG[G]++; histB[B]++;

                // Validity (excluding near-blacks)
                if (R >= 4 && G >= 4 && B >= 4)
                {
                    double lr = ToLinear(R / 255.0, inputIsLinear);
                    double lg = ToLinear(G / 255.0, inputIsLinear);
                    double lb = ToLinear(B / 255.0, inputIsLinear);
                    sumLuminance += 0.2126 * lr + 0.7152 * lg + 0.0722 * lb;
                    validCount++;
                }
            }
        }

        float validPixelRatio = totalPixels > 0 ? (float)validCount / totalPixels : 0f;
        float meanLuminance = validCount > 0 ? (float)(sumLuminance / validCount) : 0f;

        int total = w * h;
        // epsilonPercent is a percent: 0.1 of a 128x128 grid (16384 pixels) takes 16 pixels per
        // channel, never fewer than one.
        int take = Math.Max(1, (int)(total * (epsilonPercent / 100.0)));

        // Each channel is ranked on its own, so the brightest R, G and B values can come from
        // different pixels.
        double topR = MeanOfBrightest(histR, take, out int rPeak);
        double topG = MeanOfBrightest(histG, take, out int gPeak);
        double topB = MeanOfBrightest(histB, take, out int bPeak);

        // If the brightest bin is basically black, bail out conservatively with low confidence
        double peakL = ToLinear(Math.Max(Math.Max(rPeak, gPeak), bPeak) / 255.0, inputIsLinear);

        if (peakL < MinLuminanceThreshold || validPixelRatio < MinValidPixelRatio)
        {
            var result = WhiteBalanceResult.Neutral;
            result = result with { MeanLuminance = meanLuminance, ValidPixelRatio = validPixelRatio };
            return result;
        }

        // Convert percentile values to linear then apply floor
        double rN = Math.Max(ToLinear(topR / 255.0, inputIsLinear), MinChannelMean);
        double gN = Math.Max(ToLinear(topG / 255.0, inputIsLinear), MinChannelMean);
        double bN = Math.Max(ToLinear(topB / 255.0, inputIsLinear), MinChannelMean);

        // Keep G, map R & B toward the G channel
        double gainR = gN / rN;
        double gainB = gN / bN;

        gainR = Math.Clamp(gainR, 0.5, 3.0);
        gainB = Math.Clamp(gainB, 0.5, 3.0);

        float confidence = CalculateConfidence(meanLuminance, validPixelRatio, rN, gN, bN);

        // Reduce confidence for weak white points (dark photos fooling Max-RGB)
        if (peakL < HighLuminanceThreshold)
        {
            var luminanceFactor = (float)Math.Clamp(
                (peakL - MinLuminanceThreshold) / (HighLuminanceThreshold - MinLuminanceThreshold),
                0.0, 1.0);
            confidence *= luminanceFactor;
        }

        return new WhiteBalanceResult
        {
            GainR = (float)gainR,
            GainG = 1f,
            GainB = (float)gainB,
            Confidence = confidence,
            MeanLuminance = meanLuminance,
            ValidPixelRatio = validPixelRatio
        };
    }

    /// <summary>
    /// Calculates confidence score (0..1) combining multiple factors.
    /// </summary>
    private static float CalculateConfidence(
        float meanLuminance,
        float validPixelRatio,
        double rN,
        double gN,
        double bN)
    {
        // Factor 1: Luminance (dark frames get low confidence)
        float lumConfidence;
        if (meanLuminance < MinLuminanceThreshold)
        {
            lumConfidence = 0f;
        }
        else if (meanLuminance < LowLuminanceThreshold)
        {
            // 0.01..0.03 => 0.2..0.6
            lumConfidence = 0.2f + 0.4f * (float)((meanLuminance - MinLuminanceThreshold) / (LowLuminanceThreshold - MinLuminanceThreshold));
        }
        else if (meanLuminance < HighLuminanceThreshold)
        {
            // 0.03..0.15 => 0.6..1.0
            lumConfidence = 0.6f + 0.4f * (float)((meanLuminance - LowLuminanceThreshold) / (HighLuminanceThreshold - LowLuminanceThreshold));
        }
        else
        {
            lumConfidence = 1.0f;
        }

        // Factor 2: Valid pixel ratio
        float validConfidence;
        if (validPixelRatio < MinValidPixelRatio)
        {
            validConfidence = 0f;
        }
        else if (validPixelRatio < 0.3f)
        {
            // 5..30% => 0.3..0.8
            validConfidence = 0.3f + 0.5f * (validPixelRatio - 0.05f) / (0.30f - 0.05f);
        }
        else
        {
            // > 30% => 0.8..1.0
            validConfidence = 0.8f + 0.2f * Math.Min((validPixelRatio - 0.3f) / 0.4f, 1.0f);
        }

        // Factor 3: Channel mean ratio (extreme ratios indicate colored lighting, not white)
        double maxOverMin = Math.Max(Math.Max(rN, gN), bN) / Math.Max(Math.Min(Math.Min(rN, gN), bN), MinChannelMean);
        float ratioConfidence;
        if (maxOverMin < 2.0)
        {
            ratioConfidence = 1.0f; // Normal white balance
        }
        else if (maxOverMin < 4.0)
        {
            // Example: a ratio of 3 gives 0.75; the 0.5 floor beyond 4 keeps strong casts from
            // zeroing confidence.
            ratioConfidence = (float)(1.0 - (maxOverMin - 2.0) / 4.0); // 2..4 => 1.0..0.5
        }
        else
        {
            ratioConfidence = 0.5f; // Extreme ratio (suspicious, colored lighting)
        }

        // Combine: geometric mean (prevents any single factor from dominating)
        return (float)Math.Pow(lumConfidence * validConfidence * ratioConfidence, 1.0 / 3.0);
    }

    // Convert possibly sRGB-encoded 8-bit to linear 0..1
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static double ToLinear(double value, bool inputIsLinear)
        => inputIsLinear ? value : SrgbInv(value);

    // sRGB display -> linear (approx γ=2.2)
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static double SrgbInv(double s)
        => Math.Pow(s, 2.2);

    /// <summary>
    /// Arithmetic mean over the top 'take' values.
    /// </summary>
    internal static double MeanOfBrightest(int[] bins, int take, out int peakValue)
    {
        long sum = 0;
        int used = 0;
        peakValue = 0;

        // Walks bins from brightest down, taking only what is needed from the last bin so exactly
        // take values are averaged.
        for (int v = 255; v >= 0 && used < take; v--)
        {
            int c = Math.Min(bins[v], take - used);
            // Peak is the first non-empty bin from the top; a frame whose brightest value is 0
            // leaves it at 0.
            if (c > 0 && peakValue == 0)
                peakValue = v;

            used += c;
            sum += (long)c * v;
        }

        // If for some reason the image had fewer than 'take' pixels (degenerate),
        // just return the brightest as fallback.
        if (used <= 0) return 255;
        return (double)sum / used;
    }
}
