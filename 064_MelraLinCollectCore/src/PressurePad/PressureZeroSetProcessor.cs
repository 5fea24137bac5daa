/*
 * Removes a per-cell zero-load offset from pressure-pad frames. A baseline matrix can come from
 * three places: frames passed through ApplyZeroSet after StartBaselineCapture (finished
 * automatically in Auto mode, or by CaptureBaselineFromCollectedSamples in Manual mode), a batch
 * given to CaptureBaseline, or SetBaseline. Collected frames are screened one by one with
 * IsValidSample, checked as a set with ValidateBaselineSamples, and reduced cell by cell by
 * CalculateStatisticalBaseline using the configured mean, median or percentile. Once a baseline is
 * active, each frame is returned as a new sample whose cells are the raw value minus baseline plus
 * offset, clamped at zero unless negatives are allowed. The collection list, start time and rate
 * estimate are mutable instance state, and the code takes no lock around them.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;

namespace MelraLin.Collect.Core.PressurePad;

using static global::MotionCatalyst.Logging.Log;

/// <summary>
/// Processor that applies zero set corrections to pressure pad samples.
/// Supports both automatic baseline capture (time-based) and manual baseline capture (on-demand).
/// </summary>
public sealed class PressureZeroSetProcessor
{
    /// <summary>
    /// Cloned frames gathered while a capture run is active. The list is cleared after a capture,
    /// on reset, on SetBaseline and when an Auto validation fails.
    /// </summary>
    private readonly List<int[,]> _baselineSamples;
    /// <summary>
    /// StartBaselineCapture sets this flag, and ResetBaseline and SetBaseline clear it.
    /// ApplyZeroSet collects frames only while it is true and no baseline is captured.
    /// </summary>
    private bool _baselineCaptureStarted;
    /// <summary>
    /// Limits the Auto-mode missing-duration warning to once per capture run.
    /// </summary>
    private bool _missingDurationWarned;
    /// <summary>
    /// Time of the first frame seen in the current run. Elapsed time and rate estimates are
    /// measured from it.
    /// </summary>
    private TimeSpan? _baselineStartTime;
    /// <summary>
    /// Estimated frames per second. It starts at 100 until UpdateSampleRateEstimate replaces it
    /// with a value clamped to 10–2000.
    /// </summary>
    private int _sampleRate;
    private const int DefaultMinimumSamplesRequired = 100;
    /// <summary>
    /// Cap on stored frames. In Auto mode, reaching it forces an attempt to finish; in Manual mode,
    /// the next frame triggers CaptureBaselineFromCollectedSamples.
    /// </summary>
    private const int MaximumSamplesAllowed = 10000;

    public PressureZeroSetProcessor(BaselineConfig config)
    {
        Config = config ?? throw new ArgumentNullException(nameof(config));
        _baselineSamples = [];
        _sampleRate = DefaultMinimumSamplesRequired;
    }

    /// <summary>
    /// Uses the configured override when it is positive. Zero or a negative value falls back to
    /// 100.
    /// </summary>
    private int MinimumSamplesRequired =>
        Config.CorrectionParameters.MinSamplesOverride > 0
            ? Config.CorrectionParameters.MinSamplesOverride
            : DefaultMinimumSamplesRequired;

    /// <summary>
    /// Gets whether baseline has been captured
    /// </summary>
    public bool IsBaselineCaptured { get; private set; }

    /// <summary>
    /// Gets the captured baseline data
    /// </summary>
    public int[,]? Baseline { get; private set; }

    /// <summary>
    /// Gets the zero set configuration (baseline mode and correction parameters)
    /// </summary>
    public BaselineConfig Config { get; }

    /// <summary>
    /// Start capturing baseline data for zero set correction
    /// </summary>
    public void StartBaselineCapture()
    {
        // Only Manual and Auto start a run. None or any other value throws, so callers must check
        // the mode first.
        switch (Config.Mode)
        {
            case BaselineCaptureMode.Manual:
            case BaselineCaptureMode.Auto:
                // Reset baseline capture state
                _baselineStartTime = null;
                // Any Baseline from an earlier run stays assigned. Because IsBaselineCaptured is
                // false, ApplyZeroSet passes frames through uncorrected until a new baseline is
                // captured.
                _baselineSamples.Clear();
                IsBaselineCaptured = false;
                _baselineCaptureStarted = true;
                _missingDurationWarned = false;

                Collect.Info($"Started baseline capture for zero set correction ({Config.Mode} mode).");
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(Config.Mode), Config.Mode, "Unknown baseline capture mode");;
        }
    }

    /// <summary>
    /// Manually capture a baseline from a single sample
    /// </summary>
    /// <param name="samples">The zero pressure sample</param>
    public void CaptureBaseline(IEnumerable<RawPressureSample> samples)
    {
        ArgumentNullException.ThrowIfNull(samples, nameof(samples));

        // Materialised once, so the count check and the copy loop enumerate the input a single
        // time.
        var sampleList = samples.ToList();
        
        // An empty batch leaves any existing baseline untouched and only logs a warning.
        if (sampleList.Count == 0)
        {
            Collect.Warn("Cannot capture baseline: no samples provided.");
            return;
        }

        try
        {
            // The batch skips IsValidSample and ValidateBaselineSamples, and the run state set by
            // StartBaselineCapture is left as it is.
            var sampleDataList = new List<int[,]>(sampleList.Count);
            for (int i = 0; i < sampleList.Count; i++)
                sampleDataList.Add(sampleList[i].Data);
            // Matrix size comes from the first sample. A later, smaller frame throws
            // IndexOutOfRangeException, which is logged and rethrown below.
            Baseline = CalculateStatisticalBaseline(sampleDataList, Config.CorrectionParameters.CalculationMethod);
            IsBaselineCaptured = true;

            Collect.Info($"Manual baseline captured from {sampleList.Count} samples using {Config.CorrectionParameters.CalculationMethod} method.");
        }
        catch (Exception ex)
        {
            Collect.Error(ex, "Failed to capture manual baseline.");
            throw;
        }
    }

    /// <summary>
    /// Capture baseline manually from currently collected samples
    /// </summary>
    public void CaptureBaselineFromCollectedSamples()
    {
        try
        {
            // Warns and returns rather than throwing, so the current baseline state is unchanged.
            if (_baselineSamples.Count == 0)
            {
                Collect.Warn("Cannot capture baseline: no samples have been collected. Call StartBaselineCapture() first.");
                return;
            }

            // Asks for about one second of frames at the estimated rate, but never fewer than
            // MinimumSamplesRequired. For example, a rate of 250 gives max(100, 250) = 250.
            int minSamples = Math.Max(MinimumSamplesRequired, (int)(_sampleRate * 1.0));
            // Too few frames, or a failed validation, only produce warnings. The baseline is still
            // computed from whatever was collected.
            if (_baselineSamples.Count < minSamples)
            {
                Collect.Warn($"Insufficient samples for robust baseline. Collected: {_baselineSamples.Count}, Minimum required: {minSamples} (based on {_sampleRate:F0}Hz sample rate). Consider collecting for longer.");
            }

            if (!ValidateBaselineSamples(_baselineSamples, Config.CorrectionParameters))
            {
                Collect.Warn("Baseline samples failed validation checks. The baseline may be unstable.");
            }

            Baseline = CalculateStatisticalBaseline(_baselineSamples, Config.CorrectionParameters.CalculationMethod);
            IsBaselineCaptured = true;

            Collect.Info($"Manual baseline captured from {_baselineSamples.Count} collected samples. Estimated sample rate: {_sampleRate:F0}Hz");
            
            // After success the stored frames are dropped. IsBaselineCaptured now stops
            // ApplyZeroSet from collecting more.
            _baselineSamples.Clear();
        }
        catch (Exception ex)
        {
            Collect.Error(ex, "Failed to capture baseline from collected samples.");
            throw;
        }
    }

    /// <summary>
    /// Apply zero set correction to a sample
    /// </summary>
    /// <param name="rawSample">The sample to correct</param>
    /// <returns>The corrected sample</returns>
    public RawPressureSample ApplyZeroSet(RawPressureSample rawSample)
    {
        ArgumentNullException.ThrowIfNull(rawSample, nameof(rawSample));

        // Handle baseline capture for auto mode or continue manual collection
        if (!IsBaselineCaptured && _baselineCaptureStarted)
        {
            // Frames go through the capture logic before the correction check. The frame that
            // completes a capture is therefore corrected against the new baseline on return.
            switch (Config.Mode)
            {
                // None collects nothing, and frames stay uncorrected until a baseline is set
                // another way.
                case BaselineCaptureMode.None:
                    break;
                case BaselineCaptureMode.Auto:
                    ProcessAutoBaseline(rawSample);
                    break;
                case BaselineCaptureMode.Manual:
                    ProcessManualBaseline(rawSample.Data, rawSample.Time);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
        }

        // If no baseline available yet, return original sample
        if (Baseline == null || !IsBaselineCaptured)
        {
            // Returns the same instance, not a copy, while no baseline is active.
            return rawSample;
        }

        // A size mismatch between frame and baseline throws inside ApplyBaselineCorrection. It is
        // logged, and the uncorrected frame is returned instead.
        try
        {
            // Apply correction
            var correctedData = ApplyBaselineCorrection(rawSample.Data, Baseline, Config.CorrectionParameters);

            // A new sample is built around the new matrix, so the input keeps its raw values.
            // Unit, scale and time are carried over.
            var correctedSample = new RawPressureSample(
                correctedData,
                rawSample.Unit,
                rawSample.Scale,
                rawSample.Time);

            return correctedSample;
        }
        catch (Exception ex)
        {
            Collect.Error(ex, "Failed to apply zero set correction, returning original sample.");
            // Return original sample on error
            return rawSample;
        }
    }

    /// <summary>
    /// Same flow as the RawPressureSample overload, but the corrected PressureSample keeps
    /// CellSpacing. Auto frames go straight to the data-and-time overload.
    /// </summary>
    public PressureSample ApplyZeroSet(PressureSample sample)
    {
        ArgumentNullException.ThrowIfNull(sample, nameof(sample));

        // Handle baseline capture for auto mode or continue manual collection
        if (!IsBaselineCaptured && _baselineCaptureStarted)
        {
            switch (Config.Mode)
            {
                case BaselineCaptureMode.None:
                    break;
                case BaselineCaptureMode.Auto:
                    ProcessAutoBaseline(sample.Data, sample.Time);
                    break;
                case BaselineCaptureMode.Manual:
                    ProcessManualBaseline(sample.Data, sample.Time);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        // If no baseline available yet, return original sample
        if (Baseline == null || !IsBaselineCaptured)
        {
            return sample;
        }

        try
        {
            // Apply correction
            var correctedData = ApplyBaselineCorrection(sample.Data, Baseline, Config.CorrectionParameters);

            var correctedSample = new PressureSample(
                correctedData,
                sample.CellSpacing,
                sample.Unit,
                sample.Scale,
                sample.Time);

            return correctedSample;
        }
        catch (Exception ex)
        {
            Collect.Error(ex, "Failed to apply zero set correction, returning original sample.");
            // Return original sample on error
            return sample;
        }
    }

    /// <summary>
    /// Reset zero baseline and recapture
    /// </summary>
    public void ResetBaseline()
    {
        // Also clears the run flag, so no frames are collected until StartBaselineCapture is
        // called again. _sampleRate keeps its last estimate.
        Baseline = null;
        IsBaselineCaptured = false;
        _baselineCaptureStarted = false;
        _baselineSamples.Clear();
        _baselineStartTime = null;

        Collect.Info("Baseline reset for zero set correction.");
    }

    /// <summary>
    /// Set custom baseline manually
    /// </summary>
    /// <param name="baseline">The custom baseline data</param>
    public void SetBaseline(int[,] baseline)
    {
        ArgumentNullException.ThrowIfNull(baseline, nameof(baseline));

        // Only empty dimensions are rejected here. Size against incoming frames is checked only
        // when a frame is corrected.
        if (baseline.GetLength(0) == 0 || baseline.GetLength(1) == 0)
            throw new ArgumentException("Baseline dimensions cannot be zero", nameof(baseline));

        // Cloned so that later edits to the caller's array do not change the correction applied.
        Baseline = (int[,])baseline.Clone();
        IsBaselineCaptured = true;
        // Any capture run in progress is abandoned and its frames are discarded.
        _baselineCaptureStarted = false;
        _baselineSamples.Clear();
        _baselineStartTime = null;
    }

    private void ProcessAutoBaseline(RawPressureSample rawSample)
    {
        ProcessAutoBaseline(rawSample.Data, rawSample.Time);
    }

    private void ProcessAutoBaseline(int[,] data, TimeSpan time)
    {
        // Without a configured duration, no frames are stored and capture never completes. The
        // warning is logged once per run.
        if (!Config.DurationSeconds.HasValue)
        {
            if (!_missingDurationWarned)
            {
                Collect.Warn("Auto baseline configuration missing duration parameter.");
                _missingDurationWarned = true;
            }
            return;
        }

        // The first frame after StartBaselineCapture, or after a failed validation cleared the
        // start time, sets the reference time.
        if (_baselineCaptureStarted && !_baselineStartTime.HasValue)
        {
            _baselineStartTime = time;
        }

        if (!_baselineStartTime.HasValue)
        {
            Collect.Error("Auto baseline processing called without a valid start time.");
            return;
        }

        double required = Config.DurationSeconds.Value;
        var elapsed = time - _baselineStartTime.Value;

        UpdateSampleRateEstimate(time, _baselineStartTime.Value);

        // The minimum frame count is the estimated rate times the duration capped at one second,
        // never below MinimumSamplesRequired. For example, rate 500 with duration 2 gives max(100,
        // 500 × 1) = 500, and duration 0.5 gives 250.
        int dynamicMinSamples = Math.Max(MinimumSamplesRequired, (int)(_sampleRate * Math.Min(required, 1.0)));

        bool durationReached = elapsed.TotalSeconds >= required;
        bool minSamplesReached = _baselineSamples.Count >= dynamicMinSamples;
        bool maxSamplesReached = _baselineSamples.Count >= MaximumSamplesAllowed;

        // Collection continues until both the duration and the minimum count are met, or until the
        // 10000-frame cap is hit. The frame that meets them is not stored.
        if ((!durationReached || !minSamplesReached) && !maxSamplesReached)
        {
            // Invalid frames are dropped silently and do not count toward the minimum.
            if (!IsValidSample(data))
                return;

            _baselineSamples.Add((int[,])data.Clone());
            return;
        }

        if (!IsBaselineCaptured)
        {
            // If validation fails, the collected frames and start time are cleared so a fresh
            // set is gathered from the next frame.
            if (minSamplesReached)
            {
                // A passing set becomes the baseline. A failing set is discarded and timing
                // restarts from the next frame, so capture repeats until a stable set arrives.
                if (ValidateBaselineSamples(_baselineSamples, Config.CorrectionParameters))
                {
                    Baseline = CalculateStatisticalBaseline(_baselineSamples, Config.CorrectionParameters.CalculationMethod);
                    IsBaselineCaptured = true;

                    // Reports which condition ended collection: the cap, or the
                    // duration-plus-count rule.
                    string reason = maxSamplesReached ? "maximum samples reached" : "duration completed";
                    Collect.Info($"Auto baseline captured from {_baselineSamples.Count} samples over {elapsed.TotalSeconds:F1} seconds ({reason}) using {Config.CorrectionParameters.CalculationMethod} method. Estimated sample rate: {_sampleRate:F0}Hz");
                    _baselineSamples.Clear();
                }
                else
                {
                    Collect.Trace($"Baseline samples failed validation - continuing collection. Current samples: {_baselineSamples.Count}");
                    _baselineSamples.Clear();
                    _baselineStartTime = null;
                }
            }
            else
            {
                // Reached only when the cap is hit before the minimum count. That requires a
                // MinSamplesOverride above 10000, and no further frames are stored then.
                Collect.Trace($"Insufficient baseline samples collected ({_baselineSamples.Count}/{dynamicMinSamples} required) - continuing collection.");
            }
        }
    }

    private void ProcessManualBaseline(int[,] data, TimeSpan time)
    {
        // Manual mode stores frames until the baseline is requested. The first frame sets the
        // start time for rate estimates.
        if (_baselineCaptureStarted && !_baselineStartTime.HasValue)
        {
            _baselineStartTime = time;
        }

        if (!_baselineStartTime.HasValue && _baselineCaptureStarted)
        {
            Collect.Warn("Manual baseline processing active but start time not set. Sample rate estimation might be affected.");
        }

        // Once the cap is reached, the next frame is not stored. Instead it finalises the baseline
        // through CaptureBaselineFromCollectedSamples.
        if (_baselineSamples.Count < MaximumSamplesAllowed)
        {
            if (IsValidSample(data))
            {
                _baselineSamples.Add((int[,])data.Clone());

                if (_baselineStartTime.HasValue)
                {
                    // The rate is updated only on stored frames and measured from the run's first
                    // frame.
                    UpdateSampleRateEstimate(time, _baselineStartTime.Value);
                }
            }
        }
        else
        {
            CaptureBaselineFromCollectedSamples();
        }
    }

    /// <summary>
    /// Calculate baseline from multiple samples using conservative statistical methods
    /// </summary>
    /// <param name="samples">Collection of sample data</param>
    /// <param name="method">Calculation method</param>
    /// <returns>Calculated baseline</returns>
    public static int[,] CalculateStatisticalBaseline(IEnumerable<int[,]> samples, BaselineCalculationMethod method = BaselineCalculationMethod.Median)
    {
        // A List is used directly to avoid a copy. Any other sequence is materialised once.
        var sampleList = samples as List<int[,]> ?? [.. samples];

        if (sampleList.Count == 0)
            throw new ArgumentException("Cannot calculate baseline from empty sample collection.");

        // Output size comes from the first frame, and each later frame must be at least this
        // large.
        var first = sampleList[0];
        int rows = first.GetLength(0);
        int cols = first.GetLength(1);
        var baseline = new int[rows, cols];

        int sampleCount = sampleList.Count;
        // One scratch buffer is reused for every cell. Sorting it in place is safe because it is
        // refilled before each cell.
        var sampleValues = new int[sampleCount];

        for (int r = 0; r < rows; r++)
        {
            for (int c = 0; c < cols; c++)
            {
                for (int s = 0; s < sampleCount; s++)
                    sampleValues[s] = sampleList[s][r, c];

                if (method == BaselineCalculationMethod.Mean)
                {
                    // Summed as a long so that many large readings cannot overflow. Integer
                    // division truncates: values 3 and 4 give 7 / 2 = 3.
                    long sum = 0;
                    for (int s = 0; s < sampleCount; s++)
                        sum += sampleValues[s];
                    baseline[r, c] = (int)(sum / sampleCount);
                }
                else
                {
                    // Picks an index after sorting. With 10 frames, Median takes index 5 (the
                    // upper middle), Percentile25 index 2 and Percentile10 index 1. Unknown
                    // methods fall back to Median.
                    Array.Sort(sampleValues);
                    baseline[r, c] = method switch
                    {
                        BaselineCalculationMethod.Median => sampleValues[sampleCount / 2],
                        BaselineCalculationMethod.Percentile25 => sampleValues[(int)(sampleCount * 0.25)],
                        BaselineCalculationMethod.Percentile10 => sampleValues[(int)(sampleCount * 0.1)],
                        _ => sampleValues[sampleCount / 2]
                    };
                }
            }
        }

        return baseline;
    }

    /// <summary>
    /// Calculate baseline from pressure samples
    /// </summary>
    public static int[,] CalculateStatisticalBaseline(IReadOnlyList<PressureSample> samples, BaselineCalculationMethod method = BaselineCalculationMethod.Median)
    {
        ArgumentNullException.ThrowIfNull(samples, nameof(samples));

        if (samples.Count == 0)
            throw new ArgumentException("Cannot calculate baseline from empty sample collection.");

        // Empty input is rejected before delegating to the matrix overload, which reads each
        // frame's Data.
        var sampleArrays = new List<int[,]>(samples.Count);
        for (int i = 0; i < samples.Count; i++)
            sampleArrays.Add(samples[i].Data);
        return CalculateStatisticalBaseline(sampleArrays, method);
    }

    /// <summary>
    /// Apply baseline correction to sample data
    /// </summary>
    private static int[,] ApplyBaselineCorrection(int[,] data, int[,] baseline, BaselineCorrectionParameters correctionParameters)
    {
        int rows = data.GetLength(0);
        int cols = data.GetLength(1);
        var correctedData = new int[rows, cols];

        // Verify dimensions match
        if (baseline?.GetLength(0) != rows || baseline.GetLength(1) != cols)
            throw new InvalidOperationException("Baseline dimensions do not match sample data dimensions.");

        // Each cell becomes raw minus (baseline + offset), with the offset cast to int. For
        // example, baseline 20, offset 5 and raw 22 give 22 − 25 = −3. That result is kept only
        // when AllowNegativeCorrection is set; otherwise it becomes 0.
        for (int row = 0; row < rows; row++)
        {
            for (int col = 0; col < cols; col++)
            {
                // Apply offset to baseline, then subtract from sample
                int adjustedBaseline = baseline[row, col] + (int)correctionParameters.BaselineOffset;
                int correctedValue = data[row, col] - adjustedBaseline;

                // Apply negative value handling based on setting
                correctedData[row, col] = correctionParameters.AllowNegativeCorrection
                    ? correctedValue
                    : Math.Max(0, correctedValue);
            }
        }

        return correctedData;
    }

    /// <summary>
    /// Estimate sample rate based on collected baseline samples and elapsed time
    /// Now properly clamped and uses real-time measurement
    /// </summary>
    private void UpdateSampleRateEstimate(TimeSpan currentTime, TimeSpan sampleCollectionStartTime)
    {
        // The estimate changes only after more than ten stored frames and at least 0.1 s elapsed.
        if (_baselineSamples.Count <= 10) return; // Wait for a few samples before estimating

        double elapsedSeconds = (currentTime - sampleCollectionStartTime).TotalSeconds;
        if (elapsedSeconds < 0.1) return; // Prevent division by unrealistically small times

        // Stored frames per elapsed second: 50 frames over 0.5 s give 100 Hz. Only stored frames
        // count, so rejected frames lower the estimate.
        double estimatedRate = _baselineSamples.Count / elapsedSeconds;

        // Clamp sample rate to realistic bounds for pressure sensors
        _sampleRate = (int)Math.Clamp(estimatedRate, 10, 2000); // 10Hz - 2000Hz range
    }

    /// <summary>
    /// Check if a sample contains valid data (not corrupted or extreme outliers)
    /// </summary>
    private static bool IsValidSample(int[,] data)
    {
        int rows = data.GetLength(0);
        int cols = data.GetLength(1);

        // Empty matrices are rejected.
        if (rows == 0 || cols == 0)
            return false;

        // A frame passes only if every cell lies in 0..100000 and at least one cell is positive,
        // so an all-zero frame is rejected. Scanning stops at the first out-of-range cell.
        bool hasReasonablePressure = false;
        bool allValuesReasonable = true;

        for (int r = 0; r < rows && allValuesReasonable; r++)
        {
            for (int c = 0; c < cols && allValuesReasonable; c++)
            {
                int value = data[r, c];

                // Check for reasonable pressure values
                if (value > 0)
                    hasReasonablePressure = true;

                // Check for extreme values that might indicate sensor errors
                if (value < 0 || value > 100000)
                {
                    allValuesReasonable = false;
                }
            }
        }

        return allValuesReasonable && hasReasonablePressure;
    }

    /// <summary>
    /// Validate baseline samples for consistency and reasonableness
    /// Enhanced to handle unloaded sensors with very low variance
    /// </summary>
    private bool ValidateBaselineSamples(List<int[,]> samples, BaselineCorrectionParameters correctionParameters)
    {
        // Fewer frames than MinimumSamplesRequired always fail.
        if (samples.Count < MinimumSamplesRequired)
            return false;

        int rows = samples[0].GetLength(0);
        int cols = samples[0].GetLength(1);

        // Sample a few cells to check stability (no LINQ projection arrays)
        var cellsToCheck = Math.Min(10, rows * cols);
        // Checks at most ten cells, walking down the first column and then the next. With 4 rows,
        // i = 0..9 visits (0,0)…(3,0), (0,1)…(3,1), (0,2) and (1,2).
        double totalVariation = 0;
        int variationCounts = 0;
        int sampleCount = samples.Count;

        for (int i = 0; i < cellsToCheck; i++)
        {
            int row = i % rows;
            int col = (i / rows) % cols;

            double sum = 0;
            for (int si = 0; si < sampleCount; si++)
                sum += samples[si][row, col];
            double average = sum / sampleCount;

            double sumSqDiff = 0;
            for (int si = 0; si < sampleCount; si++)
            {
                double diff = samples[si][row, col] - average;
                sumSqDiff += diff * diff;
            }
            // Population variance: the squared deviations are divided by the frame count, not by
            // count minus one.
            double variance = sumSqDiff / sampleCount;

            // Only cells averaging above 10 add their squared coefficient of variation (variance /
            // mean²). Near-zero means would make that ratio very large.
            if (average > 10)
            {
                totalVariation += variance / (average * average);
                variationCounts++;
            }
        }

        // Handle case where all sampled cells are very low (unloaded sensors)
        if (variationCounts == 0)
        {
            // With no busy cell among those checked, the whole matrix across all frames is
            // scanned. The set is accepted only if max − min stays under
            // UnloadedSensorRangeThreshold.
            int minValue = int.MaxValue, maxValue = int.MinValue;
            for (int si = 0; si < sampleCount; si++)
            {
                var sampleData = samples[si];
                for (int r = 0; r < rows; r++)
                    for (int c = 0; c < cols; c++)
                    {
                        int val = sampleData[r, c];
                        if (val > maxValue) maxValue = val;
                        if (val < minValue) minValue = val;
                    }
            }
            double totalRange = maxValue - minValue;

            // Use configurable threshold for unloaded sensors
            if (totalRange < correctionParameters.UnloadedSensorRangeThreshold)
            {
                Collect.Trace($"Baseline validation: unloaded sensor detected, very stable (range: {totalRange})");
                return true;
            }
            else
            {
                Collect.Warn($"Baseline validation: low pressure but high variance detected (range: {totalRange}), rejecting baseline");
                return false;
            }
        }

        // Normal case: been enough activity in the sensors to use variance calculations
        var avgVariation = Math.Sqrt(totalVariation / variationCounts);
        // Takes the root of the mean squared coefficient. For example, mean 50 and variance 25 in
        // every checked cell give 25 / 2500 = 0.01 and a root of 0.1, which must be below
        // StabilityThreshold.
        var isStable = avgVariation < correctionParameters.StabilityThreshold;

        if (!isStable)
        {
            Collect.Trace($"Baseline samples unstable: avg coefficient of variation {avgVariation:F3} exceeds threshold {correctionParameters.StabilityThreshold:F3}");
        }

        return isStable;
    }
}
