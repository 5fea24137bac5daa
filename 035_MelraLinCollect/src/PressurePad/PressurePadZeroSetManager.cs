using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Installation.Info;
using System.Linq.Expressions;

namespace MelraLin.Collect.PressurePad;

/// <summary>
/// Main application level PressurePadZeroSetManager that can manage zero set capture and persistence of baseline data and manages the connection between baseline and processing of live data.
/// </summary>
public sealed class PressurePadZeroSetManager : IPressurePadZeroSetCapture, IDisposable
{
    /// <summary>
    /// Set once in the constructor and used for serializer paths, log lines and events.
    /// </summary>
    private PressurePadIdentifier _identifier;

    /// <summary>
    /// PressurePadZeroSetManager constructor.
    /// </summary>
    /// <param name="identifier">The device identifier.</param>
    /// <param name="streamer">The streamer instance.</param>
    /// <param name="applicationPaths">The application paths info service.</param>
    /// <param name="config">The baseline configuration.</param>
    public PressurePadZeroSetManager(PressurePadIdentifier identifier, IPressurePadStreamer streamer, IApplicationPaths applicationPaths, BaselineConfig config)
    {
        _identifier = identifier;
        _streamer = streamer ?? throw new ArgumentNullException(nameof(streamer));
        // The serializer is tied to this pad's identifier, so each pad keeps its own stored
        // baseline.
        _serializer = new PressurePadZeroSetSerializer(_identifier, applicationPaths);
        _syncRoot = new();
        _config = config;
        // The processor starts with no baseline; TryLoadSavedZeroSetBaseline or a capture must run
        // before corrections have any effect.
        _processor = new PressureZeroSetProcessor(config);
    }

    /// <summary>
    /// Gets the current baseline configuration used for processing.
    /// </summary>
    public BaselineConfig Config
    {
        get
        {
            using (_syncRoot.EnterScope())
            {
                return _config;
            }
        }
    }

    /// <summary>
    /// Updates the processing configuration if it differs from the current one.
    /// </summary>
    /// <param name="config">The desired baseline configuration.</param>
    private void EnsureProcessingConfiguration(BaselineConfig config)
    {
        // Check if the effective configuration is different from the current one.
        if (_config != config || _processor == null || _processor.Config != config)
        {
            _config = config;
            _processor = new PressureZeroSetProcessor(_config);
            Log.Collect.Debug($"Processing configuration changed to {config.Mode} for device {_identifier}. Processor re-initialized.");
        }
        else
        {
            Log.Collect.Debug($"Processing configuration unchanged (type: {config.Mode}) for device {_identifier}. No action taken.");
        }
    }

    #region Events

    /// <summary>
    /// Event fired when zero set baseline state changes for a device.
    /// </summary>
    public event Action<PressurePadIdentifier, bool>? ZeroSetBaselineStateChanged;

    /// <summary>
    /// Fires <see cref="ZeroSetBaselineStateChanged"/> for any state change recorded while
    /// <see cref="_syncRoot"/> was held. Must be called as the final statement in every public
    /// mutation method — after the lock scope exits — so subscribers can safely re-enter
    /// <see cref="PressurePadZeroSetManager"/> without re-entrancy deadlock.
    /// </summary>
    private void RaisePendingStateChange()
    {
        // Nested calls run this while the outer method still holds the lock; returning here leaves
        // the pending change for the outermost caller's finally, so the event fires once and never
        // under the lock.
        if (_syncRoot.IsHeldByCurrentThread)
        {
            return;
        }

        bool? pending;
        // The pending value is read and cleared in one locked step, so two threads finishing
        // together cannot both raise the same change.
        using (_syncRoot.EnterScope())
        {
            pending = _pendingStateChange;
            _pendingStateChange = null;
        }

        if (pending.HasValue)
        {
            // The handler runs outside the lock, so a subscriber may call back into this manager
            // without deadlocking; the value raised is the last one recorded, and earlier ones in
            // the same call are lost.
            ZeroSetBaselineStateChanged?.Invoke(_identifier, pending.Value);
        }
    }

    #endregion Events

    #region IPressurePadZeroSetCapture Implementation

    /// <summary>
    /// Gets a value indicating whether baseline has been captured.
    /// </summary>
    public bool IsZeroSetBaselineCaptured
    {
        get
        {
            using (_syncRoot.EnterScope())
            {
                // Captured only when the processor and the serializer both hold a baseline; either
                // alone counts as not captured.
                return _processor?.IsBaselineCaptured == true && _serializer.IsZeroSetBaselineCaptured;
            }
        }
    }

    /// <summary>
    /// Gets the current baseline data.
    /// </summary>
    public int[,]? ZeroSetBaseline
    {
        get
        {
            using (_syncRoot.EnterScope())
            {
                // The processor's baseline wins; the serializer copy is used only when the
                // processor returns none.
                return _processor?.Baseline ?? _serializer.CurrentZeroSetBaseline;
            }
        }
    }

    /// <summary>
    /// Starts zero set baseline capture process
    /// </summary>
    public void StartZeroSetBaseline(double durationSeconds = 2.0)
    {
        // Create automatic config with the given duration
        var config = BaselineConfig.Auto(durationSeconds, null);
        StartZeroSetBaseline(config);
    }

    /// <summary>
    /// Starts zero set baseline capture process using the specified configuration
    /// </summary>
    public void StartZeroSetBaseline(BaselineConfig config)
    {
        ArgumentNullException.ThrowIfNull(config);
        using (_syncRoot.EnterScope())
        {
            // Only one timed capture runs at a time; a second request is logged and ignored, and
            // its config is dropped.
            if (_isCapturingBaseline)
            {
                Log.Collect.Warn($"Zero set baseline capture already in progress for device {_identifier}");
                return;
            }

            // A config with no duration falls back to the same 2 s default as the parameterless
            // overload.
            var duration = config.DurationSeconds ?? 2.0;

            Log.Collect.Info($"Starting automatic zero set baseline capture for device {_identifier}, duration: {duration}s");

            // Ensure processor uses the correct configuration for this capture
            EnsureProcessingConfiguration(config);

            // Tell processor to start capturing baseline (processor-level guard)
            _processor?.StartBaselineCapture();

            _isCapturingBaseline = true;
            var generation = ++_captureGeneration;
            // Start time and duration are stored before the background task is queued, because the
            // task reads them to work out when the window ends.
            _baselineCaptureStartTime = DateTime.UtcNow;
            _baselineCaptureDuration = duration;

            // Start automatic baseline collection in background
            _ = Task.Run(async () => await CollectBaselineSamplesAsync(config, generation));
        }
    }

    /// <summary>
    /// Captures zero set baseline from current streaming data.
    /// </summary>
    /// <param name="sampleCount">Number of recent samples to use for baseline calculation.</param>
    public void CaptureZeroSetBaseline(int sampleCount = 100)
    {
        CaptureZeroSetBaseline(sampleCount, Config);
    }

    /// <summary>
    /// Captures zero set baseline from current streaming data using the specified configuration.
    /// </summary>
    /// <param name="sampleCount">Number of recent samples to use for baseline calculation.</param>
    /// <param name="config">The baseline configuration to use.</param>
    public void CaptureZeroSetBaseline(int sampleCount, BaselineConfig config)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(config);
            using (_syncRoot.EnterScope())
            {
                Log.Collect.Info($"Manually capturing zero set baseline for device {_identifier} using {sampleCount} samples");

                try
                {
                    EnsureProcessingConfiguration(config);

                    // Pull samples from streamer and feed processor in one scoped step
                    var rawSamples = _streamer.Read();

                    // Take only recent samples if we have more than needed
                    if (rawSamples.Count > sampleCount)
                    {
                        rawSamples = rawSamples.Skip(rawSamples.Count - sampleCount).ToList();
                    }

                    // Nothing was read, so the current baseline is left as it is and no event is
                    // raised.
                    if (!rawSamples.Any())
                    {
                        Log.Collect.Warn($"No recent samples available for zero set baseline capture on device {_identifier}");
                        return;
                    }

                    // Reuse the same path as CaptureZeroSetBaseline(IEnumerable<RawPressureSample>, BaselineConfig) so
                    // baseline capture, serializer population, state tracking, and event notification stay in one place.
                    CaptureZeroSetBaseline(rawSamples, config);
                }
                catch (Exception ex)
                {
                    Log.Collect.Error(ex, $"Failed to capture zero set baseline for device {_identifier}");
                }
            }
        }
        finally
        {
            RaisePendingStateChange();
        }
    }

    /// <summary>
    /// Captures zero set baseline from provided samples.
    /// </summary>
    /// <param name="samples">Samples to use for baseline calculation.</param>
    public void CaptureZeroSetBaseline(IEnumerable<RawPressureSample> samples)
    {
        CaptureZeroSetBaseline(samples, Config);
    }

    /// <summary>
    /// Captures zero set baseline from provided samples using the specified configuration.
    /// </summary>
    /// <param name="samples">Samples to use for baseline calculation.</param>
    /// <param name="config">The baseline configuration to use.</param>
    public void CaptureZeroSetBaseline(IEnumerable<RawPressureSample> samples, BaselineConfig config)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(samples);
            ArgumentNullException.ThrowIfNull(config);
            using (_syncRoot.EnterScope())
            {
                try
                {
                    Log.Collect.Info($"Capturing zero set baseline from provided samples for device {_identifier}");

                    EnsureProcessingConfiguration(config);

                    // The processor decides whether the samples are enough. The serializer is
                    // updated only when a baseline actually results, so a failed capture keeps the
                    // previous one.
                    _processor?.CaptureBaseline(samples);

                    if (_processor?.IsBaselineCaptured == true && _processor.Baseline != null)
                    {
                        _serializer.SetZeroSetBaseline(_processor.Baseline);
                        Log.Collect.Info($"Zero set baseline captured and applied for device {_identifier}");
                        _pendingStateChange = true;
                    }
                    else
                    {
                        Log.Collect.Warn($"Failed to capture zero set baseline for device {_identifier}");
                    }
                }
                catch (Exception ex)
                {
                    Log.Collect.Error(ex, $"Error capturing zero set baseline for device {_identifier}");
                }
            }
        }
        finally
        {
            RaisePendingStateChange();
        }
    }

    /// <summary>
    /// Sets baseline data directly (used for loading from storage).
    /// </summary>
    /// <param name="baseline">Pre-captured baseline data to load.</param>
    public void SetBaseline(int[,] baseline)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(baseline);

            using (_syncRoot.EnterScope())
            {
                Log.Collect.Trace($"Setting zero set baseline directly for device {_identifier}");

                try
                {
                    // Use manual processing config when setting baseline directly (preserves offset matrix)
                    EnsureProcessingConfiguration(BaselineConfig.Manual(null));

                    _processor?.SetBaseline(baseline);
                    // The serializer stores the processor's copy when there is one, so both hold
                    // the same matrix and IsZeroSetBaselineCaptured sees both as set.
                    _serializer.SetZeroSetBaseline(_processor?.Baseline ?? baseline);
                    // Cancels any timed capture in progress, so its background task will not
                    // overwrite this baseline when the window ends.
                    _isCapturingBaseline = false;

                    Log.Collect.Trace($"Zero set baseline applied directly for device {_identifier}");

                    _pendingStateChange = true;
                }
                catch (Exception ex)
                {
                    Log.Collect.Error(ex, $"Error setting zero set baseline for device {_identifier}");
                }
            }
        }
        finally
        {
            RaisePendingStateChange();
        }
    }

    /// <summary>
    /// Resets current baseline.
    /// </summary>
    public void ResetZeroSetBaseline()
    {
        try
        {
            using (_syncRoot.EnterScope())
            {
                Log.Collect.Info($"Resetting zero set baseline for device {_identifier}");
                _processor?.ResetBaseline();
                _serializer.ClearZeroSetBaseline();
                _isCapturingBaseline = false;
                // Always reports false, even when no baseline existed before.
                _pendingStateChange = false;
            }
        }
        finally
        {
            RaisePendingStateChange();
        }
    }

    /// <summary>
    /// Applies zero set correction to a single raw sample delegating to the processor.
    /// Returns the corrected sample.
    /// </summary>
    /// <param name="rawSample">The raw sample</param>
    /// <returns>Processed pressure pad reading</returns>
    public RawPressureSample ApplyZeroSetCorrection(RawPressureSample rawSample)
    {
        ArgumentNullException.ThrowIfNull(rawSample);

        using (_syncRoot.EnterScope())
        {
            if (_processor != null)
            {
                // A null from the processor is turned into an exception instead of being passed on
                // as a sample; this is the only case where this method throws after its argument
                // check.
                return _processor.ApplyZeroSet(rawSample) ?? throw new InvalidOperationException("ApplyZeroSet returned null");
            }

            Log.Collect.Debug($"Processor not initialized for device {_identifier}. Returning raw sample.");
            return rawSample;
        }
    }

    /// <summary>
    /// Saves current zero set baseline data to a file with config metadata
    /// </summary>
    /// <param name="basePath">Base path to save the baseline file</param>
    /// <param name="captureMetadata">Metadata about the capture process</param>
    /// <returns>The base path where the file was saved, or null if no data to save</returns>
    public string? SaveZeroSetBaseline(string basePath, string captureMetadata)
    {
        try
        {
            using (_syncRoot.EnterScope())
            {
                // The file is tagged with the current config mode, which is Manual after any
                // SetBaseline or load.
                var result = _serializer.SaveZeroSetBaseline(_config.Mode, basePath, captureMetadata);
                if (result != null)
                {
                    // A successful save raises true even though the in-memory baseline did not
                    // change.
                    _pendingStateChange = true;
                }
                return result;
            }
        }
        finally
        {
            RaisePendingStateChange();
        }
    }

    /// <summary>
    /// Loads zero set baseline data from file
    /// </summary>
    /// <param name="basePath">Path to the saved zero set baseline file (without extensions)</param>
    /// <returns>True if zero set baseline loaded successfully, false otherwise</returns>
    public bool LoadZeroSetBaseline(string? basePath = null)
    {
        try
        {
            using (_syncRoot.EnterScope())
            {
                var result = _serializer.LoadZeroSetBaseline(basePath);
                if (result)
                {
                    // Sync processor with the newly loaded baseline
                    var baseline = _serializer.CurrentZeroSetBaseline;
                    if (baseline != null)
                    {
                        // Use manual processing config when loading saved baseline (preserves offset matrix)
                        SetBaseline(baseline);

                        // Set again after SetBaseline in case that call logged an error and left
                        // the flag unset, so loading still reports the baseline as available.
                        _pendingStateChange = true;
                    }
                }
                return result;
            }
        }
        finally
        {
            RaisePendingStateChange();
        }
    }

    /// <summary>
    /// Checks if a saved zero set baseline exists
    /// </summary>
    /// <param name="basePath">Path to check for zero set baseline file</param>
    /// <returns>True if zero set baseline file exists, false otherwise</returns>
    public bool HasSavedZeroSetBaseline(string? basePath = null)
    {
        // Not locked: this only asks the serializer whether a file exists.
        return _serializer.HasSavedZeroSetBaseline(basePath);
    }

    /// <summary>
    /// Deletes saved zero set baseline file
    /// </summary>
    /// <param name="basePath">Path of the zero set baseline file to delete</param>
    /// <returns>True if zero set baseline file was deleted successfully, false otherwise</returns>
    public bool DeleteSavedZeroSetBaseline(string? basePath = null)
    {
        try
        {
            using (_syncRoot.EnterScope())
            {
                var result = _serializer.DeleteSavedZeroSetBaseline(basePath);
                if (result)
                {
                    // Deleting the saved file can change the value of IsZeroSetBaselineCaptured,
                    // which needs both the processor and the serializer to hold a baseline. The
                    // flag records that value so listeners get the state after the delete, not a
                    // fixed false.
                    _pendingStateChange = IsZeroSetBaselineCaptured;
                }
                return result;
            }
        }
        finally
        {
            RaisePendingStateChange();
        }
    }

    /// <summary>
    /// Attempts to automatically load the saved zero set baseline file for this pad.
    /// This is a convenience method that handles the common case of startup loading.
    /// If no baseline is available afterwards, this does nothing.
    /// </summary>
    public void TryLoadSavedZeroSetBaseline()
    {
        // Not locked: the serializer load runs outside the lock. SetBaseline takes the lock itself
        // and raises the event once it has finished.
        _serializer.TryLoadSavedZeroSetBaseline();

        // Sync processor with the newly loaded baseline from serializer
        var baseline = _serializer.CurrentZeroSetBaseline;
        if (baseline != null)
        {
            // Use manual processing config when loading saved baseline (preserves offset matrix)
            SetBaseline(baseline);
        }
    }

    /// <summary>
    /// Collects baseline samples over a specified duration
    /// </summary>
    private async Task CollectBaselineSamplesAsync(BaselineConfig config, int generation)
    {
        try
        {
            var samples = new List<RawPressureSample>();
            // Reads start time and duration without the lock; they are set in StartZeroSetBaseline
            // before this task is queued. Example: a start at 10:00:00.000 with 2.0 s gives an end
            // of 10:00:02.000.
            var endTime = _baselineCaptureStartTime.AddSeconds(_baselineCaptureDuration);

            Log.Collect.Debug($"Starting baseline sample collection for device {_identifier}, duration: {_baselineCaptureDuration}s");

            // Reset, SetBaseline and Dispose clear _isCapturingBaseline, which stops the loop
            // early. With a 50 ms pause, a 2 s window takes about 40 reads.
            while (DateTime.UtcNow < endTime && _isCapturingBaseline && generation == _captureGeneration)
            {
                var newSamples = _streamer.Read();
                samples.AddRange(newSamples);

                // Small delay to avoid flooding
                await Task.Delay(50);
            }

            using (_syncRoot.EnterScope())
            {
                // A capture cancelled during the wait, or a window with no samples, leaves the
                // baseline alone; the flag is still cleared below so a new capture can start.
                if (_isCapturingBaseline && generation == _captureGeneration && samples.Count > 0)
                {
                    Log.Collect.Trace($"Collected {samples.Count} samples for baseline calculation on device {_identifier}");

                    // Ensure processor is configured before updating baseline
                    EnsureProcessingConfiguration(config);

                    // Trust the processor's own state rather than re-pushing raw readings to it.
                    if (_processor is { IsBaselineCaptured: true, Baseline: { } capturedBaseline })
                    {
                        // Sync serializer from processor
                        _serializer.SetZeroSetBaseline(_processor.Baseline);
                        Log.Collect.Info($"Automatic zero set baseline capture completed (processor notified) for device {_identifier}");
                        _pendingStateChange = true;
                    }
                    else if (samples.Count > 0)
                    {
                        // Safety fallback in case the processor didn't see any frames during the timer.
                        Log.Collect.Debug($"Processor did not self-capture baseline after duration. Attempting to push {samples.Count} collected samples.");
                        _processor?.CaptureBaseline(samples);

                        if (_processor is { IsBaselineCaptured: true, Baseline: { } processedBaseline })
                        {
                            _serializer.SetZeroSetBaseline(processedBaseline);
                            Log.Collect.Info($"Automatic zero set baseline capture completed (manual push) for device {_identifier}");
                            _pendingStateChange = true;
                        }
                        else
                        {
                            Log.Collect.Warn($"Failed to capture automatic zero set baseline even after manual push for device {_identifier}");
                        }
                    }
                    else
                    {
                        Log.Collect.Warn($"Failed to capture automatic zero set baseline for device {_identifier}, no samples or processor did not complete.");
                    }
                }

                // Cleared on every exit path, including no samples or a cancel, so
                // StartZeroSetBaseline will not refuse the next capture, unless a newer capture
                // now owns the flag.
                if (generation == _captureGeneration)
                {
                    _isCapturingBaseline = false;
                }
            }
        }
        catch (Exception ex)
        {
            // On failure only the capture flag is cleared; a baseline set before the error stays
            // in place.
            using (_syncRoot.EnterScope())
            {
                if (generation == _captureGeneration)
                {
                    _isCapturingBaseline = false;
                }
            }
            Log.Collect.Error(ex, $"Error during automatic baseline capture for device {_identifier}");
        }
        finally
        {
            RaisePendingStateChange();
        }
    }

    /// <summary>
    /// Attempts to retrieve stored zero level frame information from a zero set baseline file.
    /// This method can be used independently without any active streaming.
    /// </summary>
    /// <param name="basePath">Path to the zero set baseline file; when null, no information is returned</param>
    /// <returns>Zero level information if available, null otherwise</returns>
    public PressurePadZeroLevelInfo? TryGetStoredZeroLevelInfo(string? basePath = null)
    {
        using (_syncRoot.EnterScope())
        {
            try
            {
                // Load zero set metadata if basePath provided
                if (basePath != null)
                {
                    var zeroSetData = PressurePadZeroSetSerializer.LoadBaselineMetadata(_identifier, basePath);

                    if (zeroSetData == null)
                    {
                        Log.Collect.Debug($"No stored zero set metadata found for device {_identifier}");
                        return null;
                    }

                    // Try to get baseline data
                    int[,]? baselineData = null;

                    // First check if we have current baseline data in memory
                    if (IsZeroSetBaselineCaptured && ZeroSetBaseline != null)
                    {
                        baselineData = ZeroSetBaseline;
                    }
                    // Otherwise try to load from file
                    else if (HasSavedZeroSetBaseline(basePath))
                    {
                        baselineData = PressurePadZeroSetSerializer.LoadBaselineFromFile(_identifier, basePath);
                    }

                    if (baselineData == null)
                    {
                        Log.Collect.Debug($"No baseline data available for device {_identifier}");
                        return null;
                    }

                    // Create zero frame from baseline data (keep calculations in PressurePadZeroFrame)
                    var zeroFrame = new PressurePadZeroFrame(baselineData.ConvertAll(v => (double)v));
                    return new PressurePadZeroLevelInfo(zeroSetData.CaptureTime, zeroFrame, _identifier);
                }
            }
            catch (Exception ex)
            {
                Log.Collect.Debug(ex, $"Could not retrieve stored zero level info for pressure pad {_identifier}");
                return null;
            }

            // A null basePath always returns null; there is no default file lookup here, unlike
            // load and delete.
            return null;
        }
    }

    #endregion IPressurePadZeroSetCapture Implementation

    #region Private Fields

    private readonly IPressurePadStreamer _streamer;
    private readonly PressurePadZeroSetSerializer _serializer;
    private readonly Lock _syncRoot;
    private BaselineConfig _config;
    private PressureZeroSetProcessor? _processor;
    private bool _isCapturingBaseline;
    private int _captureGeneration;
    private DateTime _baselineCaptureStartTime;
    private double _baselineCaptureDuration;
    private bool _isDisposed;

    /// <summary>
    /// Holds the latest baseline state change requested while <see cref="_syncRoot"/> was held.
    /// Set inside the lock by state-changing methods and consumed by <see cref="RaisePendingStateChange"/>
    /// immediately after the scope exits so subscribers never run with the lock held.
    /// </summary>
    private bool? _pendingStateChange;

    #endregion Private Fields

    #region IDisposable

    /// <summary>
    /// Disposes resources used by this facade instance.
    /// </summary>
    public void Dispose()
    {
        using (_syncRoot.EnterScope())
        {
            if (_isDisposed)
            {
                return;
            }

            // Stops any capture loop at its next check. The background task may still be waiting
            // and then call Read on the disposed streamer; its catch logs that and clears the
            // flag.
            _isCapturingBaseline = false;
            // The manager owns the streamer passed to its constructor and disposes it here;
            // callers should not reuse that streamer.
            _streamer.Dispose();
            _isDisposed = true;
        }
    }

    #endregion IDisposable
}
