using MelraLin.Collect.Core.PressurePad;

using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Utilities.Time;

namespace TelnoRen.Model.Collect;

/// <summary>
/// Streamer implementation for take playback that decouples timing from data source.
/// Uses TakePlaybackClock for timing information while reading buffered frames from
/// PressureData (parsed from the take file by TakePlaybackController).
/// </summary>
public sealed class PressurePadStreamerTakeDriven : StreamerTakeDrivenBase<RawPressureSample>, IPressurePadStreamer
{
    private readonly ITakePlaybackDriver _takeDriver;
    private readonly PressureData _ppData;
    private int _lastSampleCount;
    private int _lastProcessedSampleCount;
    private readonly List<RawPressureSample> _cachedRawFrames = [];

    internal PressurePadStreamerTakeDriven(
        IPrecisionClockFactory clockFactory,
        ITakePlaybackDriver takeDriver,
        PressureData ppData)
        : base(clockFactory, takeDriver)
    {
        ArgumentNullException.ThrowIfNull(takeDriver);
        _takeDriver = takeDriver ?? throw new ArgumentNullException(nameof(takeDriver));
        _ppData = ppData ?? throw new ArgumentNullException(nameof(ppData));
    }    /// <summary>
         /// For take playback, retrieves frames from PressureData which is populated by
         /// TakePlaybackController._ReadIntoSensorPlates(). The _ppData property returns
         /// the pressure data from the sensor plate version buffer.
         /// Converts PressureSample to RawPressureSample for interface compliance.
         /// </summary>
    protected override IReadOnlyList<RawPressureSample> GetRawFrames()
    {
        // For take playback, _ppData.Samples is populated by TakePlaybackController.
        // Rebuild if count changed OR if sample count is stable but cache was cleared.
        var sourceCollection = _ppData.Samples;
        // An empty source resets both counters so the next non-empty take always rebuilds from
        // scratch.
        if (sourceCollection.Count == 0)
        {
            _cachedRawFrames.Clear();
            _lastSampleCount = 0;
            _lastProcessedSampleCount = 0;
            return _cachedRawFrames;
        }

        var currentCount = sourceCollection.Count;
        // Fast path: the same count was already converted and the cache is populated, so no pooled
        // samples are rented or returned.
        if (currentCount == _lastProcessedSampleCount && _cachedRawFrames.Count > 0)
        {
            return _cachedRawFrames;
        }

        // If count changed, return old samples to pool and rebuild the cache
        if (currentCount != _lastSampleCount)
        {
            // Return cached RawPressureSamples to pool before rebuilding
            ReturnCachedSamplesToPool();

            // push capacity to fit if necessary
            if (_cachedRawFrames.Capacity < currentCount)
            {
                _cachedRawFrames.Capacity = currentCount;
            }

            _cachedRawFrames.Clear();
            // Null placeholders size the list so the loop below can assign by index; a null slot
            // means nothing to return to the pool.
            for (int i = 0; i < currentCount; i++)
            {
                _cachedRawFrames.Add(null!);
            }

            _lastSampleCount = currentCount;
        }        // Copy samples directly to avoid temporary collections
        // Every slot is reconverted even when the count is unchanged, so each call past the fast
        // path rents currentCount samples and returns the ones it replaces.
        for (int i = 0; i < currentCount; i++)
        {
            var rawSample = RawPressureSamplePool.FromPressureSample(sourceCollection[i]);
            
            // Return the old sample to pool before replacing it
            if (_cachedRawFrames[i] != null)
            {
                RawPressureSamplePool.Return(_cachedRawFrames[i]);
            }
            
            _cachedRawFrames[i] = rawSample;
        }

        // Mark as processed
        _lastProcessedSampleCount = currentCount;
        return _cachedRawFrames;
    }/// <summary>
     /// Return all cached RawPressureSamples to the pool.
     /// </summary>
    private void ReturnCachedSamplesToPool()
    {
        // Iterates a snapshot so returning samples to the pool cannot disturb the enumeration of
        // the cache.
        foreach (var sample in _cachedRawFrames.ToArray())
        {
            if (sample != null)
            {
                RawPressureSamplePool.Return(sample);
            }
        }
    }

    // IPressurePadDevice implementation

    public string Name => "TakeDrivenPressurePlateDevice";

    /// <summary>
    /// Neither event is raised here; they exist only to satisfy the device interface.
    /// </summary>
    public event Action<PPDeviceState>? StateChanged;
#pragma warning disable CS0067 // Event is never used

    public event PressurePadDeviceErrorEventHandler? Error;

    public bool IsDefinitionFileLoaded => false;

    public bool IsDefinitionFileSupported => false;

    public PressurePadDeviceType DeviceType
    {
        get
        {
            var ppVer = _takeDriver.SensorPlateVersion?.PressurePad;
            if (ppVer == null)
            {
                MotionCatalyst.Logging.Log.Collect.Warn("PressurePadDeviceType: PressurePad version is null, returning Unknown");
                return PressurePadDeviceType.Unknown;
            }
            var devType = ppVer.MeasurementDeviceType;
            return devType;
        }
    }

    /// <summary>
    /// Before a playback clock exists there is no position to sample, so an empty list is returned
    /// rather than frames.
    /// </summary>
    public IReadOnlyList<RawPressureSample> Read()
    {
        if (Clock == null)
        {
            return Array.Empty<RawPressureSample>();
        }

        return GetFrames(Clock);
    }

    public LoadDefinitionFileResult LoadDefinitionFile(FileInfo calibrationFile)
    {
        return LoadDefinitionFileResult.UnsupportedFile;
    }

    public void UnloadDefinitionFile()
    {
    }

    public PressurePadAddress Address
    {
        get 
        {
            if (_takeDriver.SensorPlateVersion?.PressurePad != null)
            {
                // The take file path stands in for a hardware address, paired with the recorded
                // device type.
                return new PressurePadAddress(_takeDriver.TakeFilePath.FullName, _takeDriver.SensorPlateVersion.PressurePad.MeasurementDeviceType);
            }
            return default;
        }
    }

    public bool IsInitialized => true;

    /// <summary>
    /// The id is fixed, so every take-driven pad reports the same identifier and differs only by
    /// device type.
    /// </summary>
    public PressurePadIdentifier Identifier => new PressurePadIdentifier("FakeId", DeviceType);
}
