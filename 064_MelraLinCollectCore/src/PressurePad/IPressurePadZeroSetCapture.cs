namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Provides zero-set baseline capture functionality for pressure pads.
/// </summary>
public interface IPressurePadZeroSetCapture
{
    /// <summary>
    /// Event fired when the zero-set baseline state changes (captured or reset).
    /// </summary>
    event Action<PressurePadIdentifier, bool>? ZeroSetBaselineStateChanged;

    /// <summary>
    /// Gets whether a zero-set baseline has been captured.
    /// </summary>
    bool IsZeroSetBaselineCaptured { get; }
    
    /// <summary>
    /// Gets the captured zero-set baseline, or null if not captured.
    /// </summary>
    int[,]? ZeroSetBaseline { get; }
    
    /// <summary>
    /// Starts capturing a zero-set baseline by collecting samples over the specified duration.
    /// </summary>
    /// <param name="durationSeconds">Duration in seconds to capture samples (default: 2 seconds).</param>
    void StartZeroSetBaseline(double durationSeconds = 2.0);

    /// <summary>
    /// Starts capturing a zero-set baseline with the specified configuration.
    /// </summary>
    /// <param name="config">Configuration including duration, threshold, and max scan count.</param>
    void StartZeroSetBaseline(BaselineConfig config);
    
    /// <summary>
    /// Captures and calculates a zero-set baseline from a specified number of samples.
    /// </summary>
    /// <param name="sampleCount">Number of samples to collect for baseline calculation (default: 100).</param>
    void CaptureZeroSetBaseline(int sampleCount = 100);
    
    /// <summary>
    /// Captures and calculates a zero-set baseline with the specified configuration.
    /// </summary>
    /// <param name="sampleCount">Number of samples to collect for baseline calculation.</param>
    /// <param name="config">Configuration including duration, threshold, and max scan count.</param>
    void CaptureZeroSetBaseline(int sampleCount, BaselineConfig config);
    
    /// <summary>
    /// Immediately captures a zero-set baseline from the provided raw pressure samples.
    /// </summary>
    /// <param name="samples">Raw pressure samples to use for baseline calculation.</param>
    void CaptureZeroSetBaseline(IEnumerable<RawPressureSample> samples);

    /// <summary>
    /// Immediately captures a zero-set baseline from the provided raw pressure samples with the specified configuration.
    /// </summary>
    /// <param name="samples">Raw pressure samples to use for baseline calculation.</param>
    /// <param name="config">Configuration including base path and max scan count.</param>
    void CaptureZeroSetBaseline(IEnumerable<RawPressureSample> samples, BaselineConfig config);
    
    /// <summary>
    /// Resets the zero-set baseline, clearing any captured values and stopping any active capture.
    /// </summary>
    void ResetZeroSetBaseline();
    
    /// <summary>
    /// Applies zero-set correction to a raw pressure sample by subtracting the captured baseline.
    /// </summary>
    /// <param name="rawSample">The raw pressure sample to correct.</param>
    /// <returns>The corrected pressure sample.</returns>
    RawPressureSample ApplyZeroSetCorrection(RawPressureSample rawSample);

    /// <summary>
    /// Saves the calculated zero-set baseline to disk.
    /// </summary>
    /// <param name="basePath">The base directory to save to. If null, uses a standard user data path.</param>
    /// <param name="captureMetadata">
    /// Optional caller-supplied capture-protocol metadata that the implementation will record alongside
    /// the baseline data.
    /// </param>
    /// <returns>Empty string if the existing on-disk calibration should be preserved; otherwise a
    /// comma-separated list of file names written for the mats in this set.</returns>
    string SaveZeroSetBaseline(string? basePath = null, string? captureMetadata = null);

    /// <summary>
    /// Loads a previously saved zero-set baseline from disk.
    /// </summary>
    /// <param name="basePath">The base directory to load from. If null, uses a standard user data path.</param>
    /// <returns>True if the baseline was loaded successfully, otherwise false.</returns>
    bool LoadZeroSetBaseline(string? basePath = null);

    /// <summary>
    /// Checks if a saved zero-set baseline exists on disk.
    /// </summary>
    /// <param name="basePath">The base directory to check. If null, uses standard user data path.</param>
    /// <returns>True if a saved baseline exists, otherwise false.</returns>
    bool HasSavedZeroSetBaseline(string? basePath = null);

    /// <summary>
    /// Deletes the saved zero-set baseline file if it exists.
    /// </summary>
    /// <param name="basePath">The base directory. If null, uses standard user data path.</param>
    /// <returns>True if a baseline file was deleted, otherwise false.</returns>
    bool DeleteSavedZeroSetBaseline(string? basePath = null);

    /// <summary>
    /// Performs a fast read of the stored zero-level calibration. Returns <c>null</c> when no calibration file
    /// exists.
    /// </summary>
    /// <param name="basePath">The base directory containing the calibration file. If null, uses a standard user data path.</param>
    /// <returns>The on-disk zero-level metadata block, or <c>null</c> if no calibration is stored.</returns>
    PressurePadZeroLevelInfo? TryGetStoredZeroLevelInfo(string? basePath = null);
}
