/*
 * Lowers the motion-capture batch size to 12 when the person-detection or pose model runs on
 * DirectML and the adapter reports 512 MiB of dedicated memory or less; in every other case the
 * requested size passes through. The memory figure is read lazily on the first call that needs it
 * and cached under a lock; a null reading is not kept, so the reader runs again next time. The
 * public constructor reads it from the DirectML device of the best GPU, while the internal one
 * accepts any reader.
 */
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.Video.Core.GPU;
using MelraLin.Video.ML.Base;
using TelnoRen.Model.Interfaces.BatchProcessing;

namespace MelraLin.Video.ML.MotionCapture;

public sealed class SmallGpuBatchSizeLimitService : IBatchSizeLimit
{
    public SmallGpuBatchSizeLimitService(MotionCaptureSettings settings, OnnxRuntimeModel onnxRuntimeModel)
        : this(settings, () => ReadDirectMlAdapterMemory(onnxRuntimeModel))
    {
    }

    private readonly MotionCaptureSettings _settings;
    private readonly Func<long?> _readDedicatedMemoryBytes;
    private readonly object _gate = new();
    private long? _dedicatedMemoryBytes;

    public const int SmallGpuMaxBatchSize = 12;
    public const long SmallDedicatedMemoryBytes = 512L * 1024 * 1024;

    internal SmallGpuBatchSizeLimitService(MotionCaptureSettings settings, Func<long?> readDedicatedMemoryBytes)
    {
        _settings = settings;
        _readDedicatedMemoryBytes = readDedicatedMemoryBytes;
    }

    public int Apply(int batchSize)
    {
        // Sizes of 12 or less, and setups without DirectML, return early without reading adapter
        // memory.
        if (batchSize <= SmallGpuMaxBatchSize || !UsesDirectMl())
        {
            return batchSize;
        }

        // Unknown memory keeps the request. For example, 16 with 256 MiB becomes 12, 16 with
        // exactly 512 MiB also becomes 12, and 16 with 1024 MiB stays 16.
        if (GetDedicatedMemoryBytes() is not { } dedicatedMemoryBytes || dedicatedMemoryBytes > SmallDedicatedMemoryBytes)
        {
            return batchSize;
        }

        Log.Video.Info($"Motion capture batch size {batchSize} is lowered to {SmallGpuMaxBatchSize} because the DirectML adapter has only {dedicatedMemoryBytes / (1024 * 1024)} MiB of dedicated memory.");
        return SmallGpuMaxBatchSize;
    }

    private long? GetDedicatedMemoryBytes()
    {
        lock (_gate)
        {
            _dedicatedMemoryBytes ??= _readDedicatedMemoryBytes();
            return _dedicatedMemoryBytes;
        }
    }

    private bool UsesDirectMl()
    {
        // A per-model override wins over the shared provider; either model on DirectML is enough
        // to apply the limit.
        var personProvider = _settings.PersonDetectModelSettings.OverrideExecutionProvider ?? _settings.ExecutionProvider;
        if (personProvider == ExecutionProviderEnum.DirectML)
        {
            return true;
        }

        var poseProvider = _settings.PoseModelSettings.OverrideExecutionProvider ?? _settings.ExecutionProvider;
        return poseProvider == ExecutionProviderEnum.DirectML;
    }

    private static long? ReadDirectMlAdapterMemory(OnnxRuntimeModel onnxRuntimeModel)
    {
        try
        {
            var deviceId = GpuProviderFactory.GetBestGpuDevice();
            // A negative device id means no GPU was chosen, giving null, so Apply keeps the
            // requested size.
            return deviceId >= 0
                ? onnxRuntimeModel.GetOrCreateDirectMLDevice(deviceId).DedicatedVideoMemoryBytes
                : (long?)null;
        }
        catch (Exception ex)
        {
            // Any failure becomes null, which Apply treats as unknown memory and leaves the batch
            // size unchanged.
            Log.Video.Warn(ex, "The DirectML adapter could not be read for the batch size limit. Using the batch size as set.");
            return (long?)null;
        }
    }
}
