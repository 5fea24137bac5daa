/*
 * Serves the pressure samples of a recorded take as pooled raw frames, as if they came from a live
 * pressure pad. The playback driver decides how far the take has played. GetRawFrames rebuilds a
 * cached frame list from PressureData, and the base class filters that list by take time.
 * Definition files are never loaded.
 */
using System.Reactive.Disposables;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Time;
using MelraLin.Win32.USB;
using TelnoRen.Collect.HardwareVersions;

namespace TelnoRen.Model.Collect;

public sealed class PressurePadStreamerTakeDriven : StreamerTakeDrivenBase<RawPressureSample>, IPressurePadStreamer
{
    private readonly ITakePlaybackDriver _takeDriver;
    private readonly PressureData _ppData;
    /// <summary>
    /// Sample count the list was last sized for; when the take's count differs, the list is emptied
    /// and refilled with placeholder slots.
    /// </summary>
    private int _lastSampleCount = 0;
    /// <summary>
    /// Sample count at the last full conversion; when it equals the current count and the list is
    /// non-empty, the cached list is returned unchanged.
    /// </summary>
    private int _lastProcessedSampleCount = 0;
    /// <summary>
    /// One list is reused across calls and handed out directly, so its contents change on the next
    /// call; the base class copies the frames it keeps into arrays.
    /// </summary>
    private readonly List<RawPressureSample> _cachedRawFrames = new List<RawPressureSample>();
    
    internal PressurePadStreamerTakeDriven(
        IPrecisionClockFactory clockFactory, 
        ITakePlaybackDriver takeDriver,
        PressureData ppData) : base(clockFactory, takeDriver)
    {
        ArgumentNullException.ThrowIfNull(takeDriver);
        _takeDriver = takeDriver ?? throw new ArgumentNullException(nameof(takeDriver));
        _ppData = ppData ?? throw new ArgumentNullException(nameof(ppData));
    }

    protected override IReadOnlyList<RawPressureSample> GetRawFrames()
    {
        var ppSamples = _ppData.Samples;
        if (ppSamples.Count == 0)
        {
            // An empty take resets both counts, so the next non-empty take rebuilds the list from
            // scratch.
            _cachedRawFrames.Clear();
            _lastSampleCount = 0;
            _lastProcessedSampleCount = 0;
            return _cachedRawFrames;
        }
        
        var nSamples = ppSamples.Count;
        
        // If we have already processed all samples and cached result is valid, return it directly
        if (nSamples == _lastProcessedSampleCount && _cachedRawFrames.Count > 0)
        {
            return _cachedRawFrames;
        }
        
        // Incremental update: only process new samples
        if (nSamples != _lastSampleCount)
        {
            // Return old pooled cached frames to pool before replacing them
            ReturnCachedSamplesToPool();
            
            // Pre-allocate capacity to avoid List resizes
            if (_cachedRawFrames.Capacity < nSamples)
            {
                _cachedRawFrames.Capacity = nSamples;
            }
            
            // Pre-allocate list size only if changed from previous
            _cachedRawFrames.Clear();
            
            // Null slots let the loop below assign by index; the null check before Return skips
            // them.
            for (var i = 0; i < nSamples; i++)
                _cachedRawFrames.Add(null!); // Placeholder
                
            _lastSampleCount = nSamples;
        }
        
        // Process samples - use pool for RawPressureSample (allocation reduction)
        for (var i = 0; i < nSamples; i++)
        {
            // Every sample is converted again, not only new ones: growing from 5 to 8 samples
            // returns the 5 old frames to the pool and converts all 8.
            var rawSample = RawPressureSamplePool.FromPressureSample(ppSamples[i]);
            // Return old pooled sample before replacing with new one
            if (_cachedRawFrames[i] != null)
            {
                RawPressureSamplePool.Return(_cachedRawFrames[i]);
            }
            _cachedRawFrames[i] = rawSample;
        }
        
        _lastProcessedSampleCount = nSamples;
        
        return _cachedRawFrames;
    }

    private void ReturnCachedSamplesToPool()
    {
        // Walks a copy of the list; the entries go back to the pool but stay in the list until the
        // caller clears it.
        foreach (var cachedFrame in _cachedRawFrames.ToArray())
        {
            if (cachedFrame != null)
            {
                RawPressureSamplePool.Return(cachedFrame);
            }
        }
    }
    
    public string Name => "TakeDrivenPressurePlateDevice";
    public event Action<PPDeviceState>? StateChanged;
    public event PressurePadDeviceErrorEventHandler? Error;

    public bool IsDefinitionFileLoaded => false;
    public bool IsDefinitionFileSupported => false;
    public PressurePadDeviceType DeviceType
    {
        get
        {
            PressurePadVersion? x = _takeDriver?.SensorPlateVersion?.PressurePad;
            if (x == null)
                return (PressurePadDeviceType)9999;
            
            return x.MeasurementDeviceType;
        }
    }

    public IReadOnlyList<RawPressureSample> Read()
    {
        // Clock is set only between Start and disposal of the handle Start returns, so reads
        // outside a measurement yield nothing.
        if (Clock == null)
            return Array.Empty<RawPressureSample>();

        return GetFrames(Clock);
    }

    public LoadDefinitionFileResult LoadDefinitionFile(FileInfo calibrationFile)
    {
        // Every file is rejected, in line with IsDefinitionFileSupported being false.
        return LoadDefinitionFileResult.InvalidFile;
    }

    public void UnloadDefinitionFile()
    {
        return;
    }

    public PressurePadAddress Address
    {
        get
        {
            if (_takeDriver.SensorPlateVersion?.PressurePad != null)
                return new PressurePadAddress(_takeDriver.TakeFilePath.FullName, _takeDriver.SensorPlateVersion.PressurePad.MeasurementDeviceType);
            
            // With no pressure pad version, the default address is returned instead of one built
            // from the take file path.
            return default;
        }
    } 
    public bool IsInitialized => true;
    
    /// <summary>
    /// A new identifier is built on each access from a fixed id string and the current DeviceType.
    /// </summary>
    public PressurePadIdentifier Identifier => new PressurePadIdentifier(
        "FakeId", DeviceType);
}
