#nullable enable

using System;
using System.Linq;
using System.Runtime.CompilerServices;
using MotionCatalyst.Logging;
using SpinnakerNET;
using SpinnakerNET.GenApi;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Common;
using MelraLin.Video.Common.Buffering;
using MelraLin.Video.Core;
using MelraLin.Video.GenICam;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;
using NativeImageSize = MelraLin.Video.Core.NativeImageSize;
using IVideoFrame = MelraLin.Video.Core.IVideoFrame;

namespace MelraLin.Video.Spinnaker;

public sealed partial class SpinnakerAcquisitionScope : ICameraAcquisitionScope, IDisposable
{
    private readonly IManagedCamera _camera;
    private readonly Ref<IPrecisionClock> _clock;
    private readonly SpinnakerAcquisitionThread _acquisitionThread;
    private readonly SpinnakerTimeFromCameraTimestampStrategy _timestampStrategy;
    private readonly Ref<IVideoBufferPool> _videoBufferPool;
    private readonly SpinnakerZeroCopyBufferPool? _zeroCopyPool;
    private readonly bool _isZeroCopy;
    private readonly VideoSourceSpinnaker _videoSource;
    private readonly TimeSpan _bufferDuration;
    private bool _isDisposed;
    private readonly CameraProperties? _cameraProperties;
    private readonly Func<bool>? _isCameraListed;
    private ImageMediaType? _cachedMediaType;
    private long _unmappedPixelFormatFrames;

    internal const long UnmappedPixelFormatWarningInterval = 1000;

    /// <summary>
    /// How one acquired image is accounted before any conversion. Incomplete frames are
    /// counted as dropped frames, unusable pixel formats too, chunk-data-less GigE
    /// images are silently skipped. Surfaced for testing.
    /// </summary>
    internal enum RawImageVerdict
    {
        Usable,
        Incomplete,
        MissingChunkData,
        UnmappedPixelFormat
    }

    public SpinnakerAcquisitionScope(
        IManagedCamera camera,
        TimeSpan bufferDuration,
        IPrecisionClockFactory clockFactory,
        Ref<IVideoBufferPool> videoBufferPool,
        SpinnakerOpenScope openScope,
        VideoSourceSpinnaker videoSource,
        Func<bool>? isCameraListed = null)
    {
        ArgumentNullException.ThrowIfNull(clockFactory);
        ArgumentNullException.ThrowIfNull(openScope);

        _camera = camera ?? throw new ArgumentNullException(nameof(camera));
        _videoBufferPool = videoBufferPool;
        _videoSource = videoSource ?? throw new ArgumentNullException(nameof(videoSource));
        _isCameraListed = isCameraListed;

        // Give a quarantined camera the chance to return to service before claiming it.
        SpinnakerCameraQuarantine.TryReturnToService(_videoSource.Identifier, false);

        // A camera still quarantined must not be opened. The pool is released here because
        // the scope is never constructed in that case.
        try
        {
            SpinnakerCameraQuarantine.ThrowIfQuarantined(_videoSource.Identifier);
        }
        catch
        {
            // The caller handed ownership of the pool to this scope, and a constructor that throws
            // leaves no instance to dispose, so the pool is released here before rethrowing.
            _videoBufferPool.Dispose();
            throw;
        }

        _bufferDuration = bufferDuration;

        // Create our own clock instance
        _clock = clockFactory.CreateClock(highPrecision: true).Own();

        // Everything from here on runs under one catch that calls Dispose, so each later step may
        // throw and still have the earlier setup torn down. Fields assigned after the failure
        // point stay null or default, and Dispose has to tolerate that.
        try
        {
            // Create timestamp strategy with shared clock reference
            var clockRef = _clock.Share();
            try
            {
                _timestampStrategy = new SpinnakerTimeFromCameraTimestampStrategy(
                    clockRef,
                    _camera,
                    openScope); // will check availability.
            }
            catch
            {
                // The strategy never took ownership of this shared clock reference, so the
                // reference is released here; the owned clock itself is released by the Dispose
                // call in the outer catch.
                clockRef.Dispose();
                throw;
            }

            // Initialize camera properties for logging
            _cameraProperties = CameraProperties.Create(_camera);

            Log.Video.Info($"Camera capabilities detected for {_cameraProperties.ModelName}: {_cameraProperties.Capabilities}");

            // Configure the camera device
            ConfigureDevice(openScope);

            // Frames the buffer must hold at the camera's maximum frame rate
            var bufferFrames = (uint)Math.Ceiling(_camera.AcquisitionFrameRate.Max * bufferDuration.TotalSeconds);

            // Handle both zero-copy and normal copying modes
            switch (_videoBufferPool.Value)
            {
                case SpinnakerZeroCopyBufferPool zeroCopyPool:
                    Log.Video.Debug("Using zero-copy buffering");
                    _zeroCopyPool = zeroCopyPool;
                    _isZeroCopy = true;

                    InitializeSpinnakerZeroCopy(bufferFrames, bufferDuration);
                    break;

                case IVideoBufferPoolCopyingConstSize copyPool:
                    Log.Video.Debug("Using copy buffering");
                    _isZeroCopy = false;

                    InitializeCopyPool(copyPool, bufferFrames);
                    break;

                default:
                    // Only the zero-copy pool and the constant-size copying pool are supported.
                    // Any other pool type aborts construction, and the outer catch then disposes
                    // what was set up.
                    throw new ArgumentOutOfRangeException(nameof(videoBufferPool));
            }

            // Create and start acquisition thread
            _acquisitionThread = new SpinnakerAcquisitionThread(
                _camera,
                _timestampStrategy,
                ProcessFrame,
                ConfigureStreamBufferCountAfterAcquisitionStart,
                $"{_cameraProperties.ModelName} ({_cameraProperties.DeviceId}) [{(_cameraProperties.IsGigE ? "GigE" : "USB3")}]");

            // The acquisition thread is started last, after device configuration and buffer setup,
            // so no frame reaches ProcessFrame before the pool and the cached fields exist.
            _acquisitionThread.Start(10000);
        }
        catch
        {
            try
            {
                // Tear down whatever was set up before the failure.
                Dispose();
            }
            catch (Exception disposeException)
            {
                Log.Video.Error(disposeException, "Failed to release camera acquisition resources after startup failure");
            }

            // The original startup exception is rethrown even when cleanup also failed. The
            // cleanup failure is only logged, so it never replaces the root cause.
            throw;
        }
    }

    private void InitializeSpinnakerZeroCopy(uint bufferFrames, TimeSpan bufferDuration)
    {
        ArgumentNullException.ThrowIfNull(_cameraProperties);

        // Use SpinnakerBufferConfiguration for proper allocation calculation
        var allocation = SpinnakerBufferConfiguration.Calculate(_camera, bufferDuration);

        // Configure the SpinnakerZeroCopyBufferPool
        if (!_zeroCopyPool!.ConfigureForCamera(_camera, bufferFrames, allocation))
        {
            // A failed configuration by itself does not quarantine the camera. Quarantine happens
            // only when the pool could not show that the transport stopped, because buffers the
            // SDK may still write into must not be reused.
            if (_zeroCopyPool.TransportTeardownUnproven)
            {
                // Configuration failed without proving the camera transport stopped.
                var description =
                    "buffer setup could not confirm the camera transport had stopped";
                SpinnakerCameraQuarantine.Quarantine(_videoSource.Identifier, description, _camera, null, false, false, null);
            }

            throw new VideoExceptionSpinnaker("Failed to configure SpinnakerZeroCopyBufferPool for camera");
        }
        Log.Video.Trace($"SpinnakerZeroCopyBufferPool initialized for camera {_cameraProperties.ModelName} " +
                        $"with {bufferDuration.TotalSeconds:F1}s buffer duration");
    }

    /// <summary>
    /// Hands acquisition-buffer ownership back to the SDK before copy capture. A failed
    /// ownership switch aborts setup; a failed diagnostic read of the user buffer count does not.
    /// </summary>
    private void RestoreSystemBufferOwnership()
    {
        try
        {
            _camera.SetBufferOwnership(BufferOwnership.SystemBuffer);
        }
        catch (Exception ex)
        {
            throw new VideoExceptionSpinnaker(
                "Failed to return camera buffer ownership to the SDK before copy capture", ex);
        }

        try
        {
            var leftover = _camera.GetUserBufferCount();
            if (leftover > 0)
            {
                Log.Video.Warn($"Camera still lists {leftover} user buffers after returning ownership to the SDK");
            }
        }
        catch (Exception ex)
        {
            // Diagnostic-only read; never allowed to turn a successful handoff into a failure.
            Log.Video.Trace(ex, "Could not read the user buffer count after returning ownership");
        }
    }

    private void InitializeCopyPool(IVideoBufferPoolCopyingConstSize copyPool, uint bufferFrames)
    {
        ArgumentNullException.ThrowIfNull(_cameraProperties);

        // Ownership goes back to the SDK before any copy capture, because a copy pool relies on
        // SDK-allocated buffers. A failure here aborts setup.
        RestoreSystemBufferOwnership();

        // Use the buffer count calculated in the constructor
        copyPool.Resize(bufferFrames);

        // This throws if the camera reports a pixel format name that PixelFormatEnums does not
        // contain, which aborts startup.
        var pixFormat = SpinnakerNativeImage.GetPixelFormat(Enum.Parse<PixelFormatEnums>(_camera.PixelFormat.Value.String));
        var size = new Size((int)_camera.Width.Value, (int)_camera.Height.Value);

        var cachedMediaType = ImageMediaType.Cache.CreateCached(
            new ImageFormat(pixFormat, ColorRange.Full, ColorSpace.UNSPECIFIED),
            size, false, default(Rational));
        copyPool.PreAllocate(
            new NativeImageDef(cachedMediaType, new NativeImageSize(size, pixFormat, 1)));
        
        Log.Video.Trace($"Copy buffer pool initialized for camera {_cameraProperties.ModelName} with {bufferFrames} frames");
    }

    public IPrecisionClock Clock => _clock.Value;

    /// <summary>
    /// Whether buffers must outlive disposal: unless the worker exited and the SDK confirmed
    /// the transport teardown. Internal for testing.
    /// </summary>
    internal static bool MustRetainBuffers(bool workerExited, bool sdkTeardownConfirmed)
    {
        // Buffers can be released only when both conditions hold. A worker that is still running,
        // or an unconfirmed SDK teardown, could still write into them.
        return !(workerExited && sdkTeardownConfirmed);
    }

    /// <summary>
    /// Whether the camera must be quarantined: the worker did not exit, or buffers registered
    /// with the SDK were not confirmed released.
    /// </summary>
    internal static bool MustQuarantineCamera(
        bool workerExited,
        bool sdkTeardownConfirmed,
        bool buffersRegisteredWithSdk)
    {
        // An unconfirmed teardown matters only when buffers were registered with the SDK. A worker
        // that did not exit always forces quarantine.
        return !workerExited || (buffersRegisteredWithSdk && !sdkTeardownConfirmed);
    }

    /// <summary>
    /// Shared cleanup policy for the dispose and failed-start paths: retains buffers when
    /// teardown is unproven and quarantines the camera when required, handing the worker and
    /// pool to the quarantine if the worker did not exit. Internal for testing.
    /// </summary>
    internal static void RetainIfTeardownUnproven(
        bool workerExited,
        bool sdkTeardownConfirmed,
        bool buffersRegisteredWithSdk,
        Action retainBuffers,
        string cameraId,
        IManagedCamera camera,
        CameraAcquisitionThread? worker = null,
        string? endAcquisitionResult = null,
        bool cameraUnplugged = false,
        SpinnakerZeroCopyBufferPool? retainedPool = null)
    {
        if (MustRetainBuffers(workerExited, sdkTeardownConfirmed))
        {
            retainBuffers();
        }

        if (MustQuarantineCamera(workerExited, sdkTeardownConfirmed, buffersRegisteredWithSdk))
        {
            // The message names the first failing condition. "not reached" marks a teardown that
            // never got as far as ending acquisition.
            var description = (workerExited
                                  ? "the SDK did not confirm it stopped the camera transport"
                                  : "the acquisition worker did not exit within its deadline") +
                              $" (EndAcquisition: {endAcquisitionResult ?? "not reached"})";
            // The worker and pool are handed over only while the worker is still alive. The
            // unplugged flag counts only once the worker has exited, since before that the
            // transport state is unknown.
            SpinnakerCameraQuarantine.Quarantine(
                cameraId,
                description,
                camera,
                workerExited ? null : worker,
                buffersRegisteredWithSdk,
                cameraUnplugged: workerExited && cameraUnplugged,
                retainedPool: workerExited ? null : retainedPool);
        }
    }

    /// <summary>
    /// Whether the camera has disappeared from the camera list. Without a list check, or when
    /// the check fails, the camera is reported as connected.
    /// </summary>
    internal static bool IsCameraUnplugged(Func<bool>? isCameraListed)
    {
        if (isCameraListed == null)
        {
            return false;
        }

        try
        {
            // The list check reports presence, so its result is inverted to mean "unplugged".
            return !isCameraListed();
        }
        catch (Exception ex)
        {
            Log.Video.Debug(ex, "Could not read whether the camera is still listed; reporting it as connected");
            // A failing check is reported as connected so that a flaky list read cannot mark a
            // present camera as unplugged.
            return false;
        }
    }

    private void ConfigureDevice(SpinnakerOpenScope openScope)
    {
        ArgumentNullException.ThrowIfNull(_cameraProperties);

        Log.Video.Info($"Configuring camera device: {_cameraProperties}");

        // The acquisition mode is set before the pixel format and frame-rate checks, and the GigE
        // settings come last, after the frame rate is known to be readable.
        ConfigureAcquisitionMode(openScope);
        ConfigureImageProcessing();
        ValidateFrameRate();

        // GigE-specific configuration
        if (_cameraProperties.IsGigE)
        {
            ConfigureGigESettings();
        }

        Log.Video.Info($"Camera device configuration completed: {_cameraProperties.ModelName}");
    }

    private void ConfigureStreamBufferCountAfterAcquisitionStart()
    {
        // Only zero-copy mode registers user buffers, so copy mode has no stream buffer count to
        // adjust.
        if (!_isZeroCopy)
        {
            return;
        }

        Log.Video.Info("Configuring stream buffer count after acquisition start");

        // Calculate total physical buffers needed
        var allocation = SpinnakerBufferConfiguration.Calculate(_camera, _bufferDuration).Allocation;
        var totalPhysicalBuffers = allocation.TotalBuffers;
        Log.Video.Trace($"Calculated {totalPhysicalBuffers} total physical buffers for {_bufferDuration.TotalSeconds:F1}s duration");
        Log.Video.Trace($"Allocation breakdown - Ring: {allocation.RingBuffers}, SDK: {allocation.SdkReservedBuffers}");

        // Get the TL stream node map for buffer count configuration
        var streamNodeMap = _camera.GetTLStreamNodeMap();

        // Log diagnostic information about buffer counts before adjustments
        var streamBufferCountManualBefore = streamNodeMap.GetNode<IInteger>("StreamBufferCountManual");
        
        if (streamBufferCountManualBefore?.IsReadable == true)
        {
            Log.Video.Trace($"Before adjustment - Value: {streamBufferCountManualBefore.Value}, Max: {streamBufferCountManualBefore.Max}, Min: {streamBufferCountManualBefore.Min}");
        }

        // Verify buffer changes were applied correctly

        var actualUserBufferCount = _camera.GetUserBufferCount();
        var actualBufferSize = _camera.GetUserBufferSize();
        Log.Video.Trace($"SetUserBuffers verification - Count: {actualUserBufferCount}, Size: {actualBufferSize}");

        // Check what the camera actually reports for StreamBufferCountResult
        var streamBufferResult = streamNodeMap.GetNode<IInteger>("StreamBufferCountResult");
       
        
        if (streamBufferResult?.IsReadable == true)
        {
            Log.Video.Trace($"StreamBufferCountResult (actual): {streamBufferResult.Value}");
        }
        else
        {
            Log.Video.Warn("StreamBufferCountResult not readable");
        }

        // Start from the calculated count; a different SetUserBuffers count takes precedence
        var actualBufferCount = (uint)totalPhysicalBuffers;

        // The count actually registered with SetUserBuffers takes precedence over the calculated
        // total, because the stream must not expect more buffers than exist.
        if (actualUserBufferCount != totalPhysicalBuffers)
        {
            Log.Video.Warn($"Buffer count mismatch: SetUserBuffers count ({actualUserBufferCount}) != calculated total buffers ({totalPhysicalBuffers})");
            Log.Video.Warn($"Using actual SetUserBuffers count ({actualUserBufferCount}) for StreamBufferCountManual");
            actualBufferCount = (uint)actualUserBufferCount;
        }

        // This check only logs a diagnostic. It does not change the count passed on below.
        if (ShouldTryPostAcquisitionBufferConfiguration((long)actualUserBufferCount, totalPhysicalBuffers))
        {
            Log.Video.Trace("Attempting post-acquisition buffer reconfiguration");
        }
        
        AdjustStreamBufferCountManual(streamNodeMap, actualBufferCount, allocation);
        
        // Log diagnostic information after adjustments
        if (streamBufferCountManualBefore?.IsReadable == true)
        {
            // The node read before the adjustment is read again here, so this shows its current
            // value after the write.
            Log.Video.Trace($"After adjustment - Value: {streamBufferCountManualBefore.Value}, Max: {streamBufferCountManualBefore.Max}");
        }
    }

    private void ConfigureAcquisitionMode(SpinnakerOpenScope openScope)
    {
        var enumNode = openScope.NodeMap.GetNode<IEnum>("AcquisitionMode");
        // Fails early only when the mode is readable, not already continuous and cannot be
        // written. A node that is not readable falls through to the entry check below.
        if (enumNode == null || (enumNode.IsReadable && enumNode.Value.String != "Continuous" && !enumNode.IsWritable))
        {
            throw new VideoExceptionSpinnaker("Unable to set acquisition mode to continuous (node retrieval)");
        }

        var entryNode = enumNode.GetEntryByName("Continuous");
        if (entryNode == null || !enumNode.IsReadable)
        {
            throw new VideoExceptionSpinnaker("Unable to set acquisition mode to continuous (enum entry retrieval)");
        }

        if (enumNode.Value != entryNode.Symbolic)
        {
            enumNode.Value = entryNode.Symbolic;
            Log.Video.Trace("Set acquisition mode to continuous");
        }
        else
        {
            Log.Video.Trace("Acquisition mode already continuous");
        }
    }

    private void ConfigureImageProcessing()
    {
        ArgumentNullException.ThrowIfNull(_cameraProperties);

        // Configure optimal pixel format first
        SpinnakerPixelFormatUtils.ConfigureOptimalFormat(_camera);

        // Disable ISP if possible for better performance
        if (_camera.IspEnable != null)
        {
            if (_camera.IspEnable.IsWritable)
            {
                if (_camera.IspEnable.Value)
                {
                    _camera.IspEnable.Value = false;
                    Log.Video.Trace("Disabled ISP for better performance");
                }
            }
            else
            {
                Log.Video.Warn($"{_videoSource}: Unable to disable ISP, this means we are not using the native sensor pixel format, which can lead to lower FPS");
            }
        }
    }

    private void ValidateFrameRate()
    {
        if (_camera.AcquisitionFrameRate == null || !_camera.AcquisitionFrameRate.IsReadable)
        {
            throw new VideoExceptionSpinnaker("Unable to read frame rate");
        }
    }

    private void ConfigureGigESettings()
    {
        ArgumentNullException.ThrowIfNull(_cameraProperties);

        // Configure chunk data for timestamps
        if (_cameraProperties.Capabilities.SupportsChunkData)
        {
            _camera.ChunkModeActive.Value = true;

            // Select the timestamp chunk
            var chunkValues = _camera.ChunkSelector.Symbolics;
            // First throws when no chunk symbolic contains "Timestamp", which aborts startup on
            // such a GigE camera.
            var timestampChunk = chunkValues.First(v => v.Contains("Timestamp"));
            
            _camera.ChunkSelector.Value = timestampChunk;
            _camera.ChunkEnable.Value = true;

            Log.Video.Trace("Enabled chunk data for timestamps");
        }

        ConfigureGigEPacketSize();
    }

    /// <summary>
    /// Calls to this method are compiled away outside DEBUG builds, so release builds never change
    /// the heartbeat.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    private static void ConfigureGVCPHeartbeat(IManagedCamera cam, bool enable)
    {
        var nodeMap = cam.GetNodeMap();

        if (enable)
        {
            Log.Video.Trace("Resetting heartbeat");
        }
        else
        {
            Log.Video.Trace("Disabling heartbeat");
        }

        var ptrHeartbeatDisable = nodeMap.GetNode<IBool>("GevGVCPHeartbeatDisable");
        if (ptrHeartbeatDisable == null || !ptrHeartbeatDisable.IsWritable)
        {
            Log.Video.Trace("Unable to disable heartbeat on camera. Continuing with execution as this may be non-fatal...");
        }
        else
        {
            ptrHeartbeatDisable.Value = enable;
            if (!enable)
            {
                Log.Video.Debug("WARNING: Heartbeat has been disabled for the rest of this example run.");
                Log.Video.Debug("         Heartbeat will be reset upon the completion of this run.  If the ");
                Log.Video.Debug("         example is aborted unexpectedly before the heartbeat is reset, the");
                Log.Video.Debug("         camera may need to be power cycled to reset the heartbeat.");
            }
            else
            {
                Log.Video.Debug("Heartbeat has been reset.");
            }
        }
    }

    private void ConfigureGigEPacketSize()
    {
        ArgumentNullException.ThrowIfNull(_cameraProperties);

        // Configure packet size for GigE cameras (helps with MTU optimization)
        if (_camera.GevSCPSPacketSize == null)
        {
            Log.Video.Trace("GevSCPSPacketSize node not available on this camera, skipping packet size configuration");
            return;
        }

        var currentPacketSize = _camera.GevSCPSPacketSize.Value;

        var linkMax = _cameraProperties.Capabilities.MaxPacketSize;
        var adjustedPacketSize = PacketSizeToWrite(currentPacketSize, linkMax);

        if (adjustedPacketSize.HasValue)
        {
            var packetSizeNode = _camera.GevSCPSPacketSize;
            // Anything above 1400 bytes already needs jumbo frames, so a value to write here means
            // the packet must be lowered to fit the link.
            var requiresJumboFrames = currentPacketSize > 1400;

            // A read-only packet size that exceeds the link would lose packets, so setup stops
            // instead of continuing with it.
            if (requiresJumboFrames && !packetSizeNode.IsWritable)
            {
                throw new VideoExceptionSpinnaker(
                    VideoErrorEnum.ACCESS_DENIED,
                    $"Camera packet size {currentPacketSize} is larger than the {linkMax} bytes the " +
                    $"network link carries, and the camera does not allow changing it. Enable jumbo " +
                    $"frames on the network card or lower the camera's packet size.");
            }

            if (!packetSizeNode.IsWritable)
            {
                Log.Video.Trace($"Camera packet size unchanged: {currentPacketSize} (node is read-only)");
                return;
            }

            var min = packetSizeNode.Min;
            var max = packetSizeNode.Max;
            // An increment is needed because a value between Min and Max is still rejected unless
            // it lies on one of the node's steps.
            var increment = IncrementOf(packetSizeNode);

            // Align to the node's own block size: a value between Min and Max is still
            // rejected when the camera requires a multiple of its increment. Lowering rounds
            // DOWN from the link maximum, because rounding up can exceed the link again.
            var targetPacketSize = requiresJumboFrames
                ? LowerToNode(currentPacketSize, adjustedPacketSize.Value, min, max, increment)
                : AlignToNode(adjustedPacketSize.Value, min, max, increment);

            packetSizeNode.Value = targetPacketSize;

            if (requiresJumboFrames)
            {
                Log.Video.Warn($"Lowering camera packet size to {targetPacketSize} (was {currentPacketSize}): " +
                               $"the network link carries at most {linkMax} bytes. Jumbo frames may be off on " +
                               $"the network card, or its MTU is lower than the camera's saved packet size.");
            }
            else
            {
                Log.Video.Warn($"Overriding camera packet size to {targetPacketSize} (was {currentPacketSize}) - packet size too small");
            }
        }
        else
        {
            Log.Video.Trace($"Camera packet size unchanged: {currentPacketSize}");
        }
    }

    /// <summary>
    /// The packet-size node's increment. A node whose increment cannot be read is treated
    /// as accepting arbitrary intermediate values.
    /// </summary>
    private static long IncrementOf(Integer node)
    {
        try
        {
            return node.Increment;
        }
        catch (SpinnakerException ex)
        {
            Log.Video.Trace(ex, "GevSCPSPacketSize reports no increment, treating it as 1");
            return 1L;
        }
    }

    /// <summary>
    /// Snaps a packet size to a value the node accepts: inside Min..Max and on a multiple of
    /// Increment counted from Min. Internal for testing.
    /// </summary>
    internal static long AlignToNode(long packetSize, long min, long max, long increment)
    {
        // Using Math.Max keeps the clamp valid when the node reports max below min, which would
        // otherwise make Math.Clamp throw.
        var clamped = Math.Clamp(packetSize, min, Math.Max(min, max));
        // Integer division rounds down onto the step grid counted from Min. For example, 1500 with
        // min 576, increment 4 and max 9000 gives 576 + 924/4*4 = 1500, and 1501 gives 1500.
        return increment <= 1 ? clamped : min + ((clamped - min) / increment * increment);
    }

    /// <summary>
    /// Largest value the node accepts without exceeding the link maximum, rounding DOWN: the
    /// largest accepted multiple of the increment (counted from Min) that is still within
    /// <paramref name="linkMax"/>. Throws when the node reports no valid range or the link
    /// cannot carry even the smallest packet the node accepts. Internal for testing.
    /// </summary>
    internal static long LowerToNode(
        long currentPacketSize, long linkMax, long min, long max, long increment)
    {
        if (min > max)
        {
            throw new VideoExceptionSpinnaker(
                VideoErrorEnum.ACCESS_DENIED,
                $"Camera packet size {currentPacketSize} is larger than the {linkMax} bytes the " +
                $"network link carries, and the camera reports no valid packet size range " +
                $"(minimum {min}, maximum {max}).");
        }

        var targetPacketSize = AlignToNode(linkMax, min, max, increment);
        // Rounding down from linkMax can land above it only when the node's minimum is itself
        // above linkMax.
        if (targetPacketSize > linkMax)
        {
            throw new VideoExceptionSpinnaker(
                VideoErrorEnum.ACCESS_DENIED,
                $"Camera packet size {currentPacketSize} is larger than the {linkMax} bytes the " +
                $"network link carries, and the smallest packet size the camera accepts is " +
                $"{targetPacketSize}. Enable jumbo frames on the network card.");
        }

        return targetPacketSize;
    }

    /// <summary>
    /// The packet size to program for a camera currently at <paramref name="currentPacketSize"/>.
    /// A packet of at most 1400 bytes is raised to the usable maximum (or 9000 when none is
    /// known); a larger packet that exceeds the usable maximum is lowered to it. Null means
    /// leave the node alone. Internal for testing.
    /// </summary>
    internal static long? PacketSizeToWrite(long currentPacketSize, long? maxPacketSize)
    {
        // A link maximum of 1400 bytes or less, or an unknown one, counts as unusable, so small
        // packets fall back to 9000.
        var maxSupported = maxPacketSize is > 1400 ? maxPacketSize : null;
        
        // Jumbo frames: 9000 bytes
        if (currentPacketSize <= 1400)
        {
            return maxSupported ?? 9000;
        }

        // Larger than the usable maximum.
        if (currentPacketSize > maxSupported)
        {
            return maxSupported;
        }

        return null;
    }

    private bool ProcessFrame(Ref<IManagedImage> rawImage, bool useImage)
    {
        // The incoming reference is disposed on every return path, including the early ones that
        // skip the frame.
        using var _ = rawImage; // ensure disposal of the incoming reference

        if (!ValidateRawImage(rawImage))
        {
            return true; // continue acquisition
        }

        // A frame not meant for use is still validated first, so incomplete frames are counted as
        // dropped even when they are not processed.
        if (!useImage)
        {
            return true; // continue acquisition, just don't process this frame
        }

        var cameraTimeStamp = ExtractTimestamp(rawImage);
        if (cameraTimeStamp == null)
        {
            return true; // continue acquisition
        }

        // The exposure offset is zero, so the frame time is the camera timestamp mapped straight
        // into the system clock domain.
        var cameraTimeInSystemClockDomain = _timestampStrategy.GetFrameTime(cameraTimeStamp.Value, TimeSpan.Zero);

        var mediaType = CreateMediaType(rawImage);

        return ProcessValidFrame(rawImage, mediaType, cameraTimeInSystemClockDomain);
    }

    private bool ValidateRawImage(Ref<IManagedImage> rawImage)
    {
        ArgumentNullException.ThrowIfNull(_cameraProperties);

        var verdict = ClassifyRawImage(rawImage.Value, _cameraProperties.IsGigE);

        switch (verdict)
        {
            case RawImageVerdict.MissingChunkData:
                Log.Video.Trace("Skipping image, no chunk data (no timestamp)");
                break;
            case RawImageVerdict.UnmappedPixelFormat:
                WarnUnmappedPixelFormat(rawImage.Value);
                break;
            case RawImageVerdict.Usable:
            case RawImageVerdict.Incomplete:
                break;
        }

        // The verdict is logged before its side effect is applied. Only Incomplete and
        // UnmappedPixelFormat count as dropped frames.
        return AccountForRawImage(verdict, _videoBufferPool.Value);
    }

    /// <summary>
    /// Classifies a raw image by its own state alone, with no port side effects. Internal
    /// for testing.
    /// </summary>
    internal static RawImageVerdict ClassifyRawImage(IManagedImage image, bool isGigE)
    {
        if (image.IsIncomplete)
        {
            return RawImageVerdict.Incomplete;
        }

        // GigE cameras have timestamps/exposure in the chunk data; if it is missing
        // the frame time cannot be established.
        if (isGigE && !image.HasChunkData)
        {
            return RawImageVerdict.MissingChunkData;
        }

        // A pixel format the pipeline cannot map is not usable.
        return !SpinnakerNativeImage.TryGetPixelFormat(image.PixelFormat, out _)
            ? RawImageVerdict.UnmappedPixelFormat
            : RawImageVerdict.Usable;
    }

    /// <summary>
    /// Applies a verdict's buffer-port side effect. Internal for testing.
    /// </summary>
    internal static bool AccountForRawImage(RawImageVerdict verdict, IVideoBufferPool pool)
    {
        switch (verdict)
        {
            case RawImageVerdict.Incomplete:
            case RawImageVerdict.UnmappedPixelFormat:
                pool.FramesDropped(1);
                return false;

            case RawImageVerdict.MissingChunkData:
                // A missing chunk is skipped without counting a drop, so it does not show up in
                // the drop statistics.
                return false;
            
            case RawImageVerdict.Usable:
            default:
                return true;
        }
    }

    private void WarnUnmappedPixelFormat(IManagedImage image)
    {
        _unmappedPixelFormatFrames++;

        // Rate-limited so the log is not flooded at the camera's acquisition rate.
        if (_unmappedPixelFormatFrames != 1 && _unmappedPixelFormatFrames % UnmappedPixelFormatWarningInterval != 0)
        {
            return;
        }

        string format;
        string status;
        try
        {
            format = image.PixelFormat.ToString();
            status = image.ImageStatus.ToString();
        }
        catch (Exception ex)
        {
            format = "unreadable";
            status = $"unreadable ({ex.Message})";
        }

        Log.Video.Warn($"{_videoSource.Identifier}: dropped a frame whose pixel format {format} the pipeline " +
                       $"cannot read (image status {status}); {_unmappedPixelFormatFrames} such frames since " +
                       $"acquisition started");
    }

    /// <summary>
    /// GigE frames take their timestamp from chunk data, other cameras from the image itself. A
    /// failed read skips the frame and keeps acquisition running.
    /// </summary>
    private ulong? ExtractTimestamp(Ref<IManagedImage> rawImage)
    {
        ArgumentNullException.ThrowIfNull(_cameraProperties);

        try
        {
            if (_cameraProperties.IsGigE)
            {
                return (ulong)rawImage.Value.ChunkData.Timestamp;
            }
            else
            {
                return rawImage.Value.TimeStamp;
            }
        }
        catch (Exception ex)
        {
            Log.Video.Warn(ex, $"Failed to extract timestamp");
            return null;
        }
    }

    private ImageMediaType CreateMediaType(Ref<IManagedImage> rawImage)
    {
        // The media type is built once, from the first usable frame, and reused for every later
        // frame. This assumes the format and size stay fixed during acquisition.
        if(_cachedMediaType == null)
        {
            var pixFormat = SpinnakerNativeImage.GetPixelFormat(rawImage.Value.PixelFormat);
            _cachedMediaType = ImageMediaType.Cache.CreateCached(
                new ImageFormat(pixFormat, ColorRange.Full, ColorSpace.UNSPECIFIED),
                new Size((int)rawImage.Value.Width, (int)rawImage.Value.Height), false, default(Rational));
        }

        return _cachedMediaType;
    }

    private bool ProcessValidFrame(Ref<IManagedImage> rawImage, ImageMediaType mediaType, TimeSpan cameraTimeInSystemClockDomain)
    {
        try
        {
            if (_isZeroCopy)
            {
                return ProcessValidFrameZeroCopy(rawImage, mediaType, cameraTimeInSystemClockDomain);
            }
            else
            {
                return ProcessValidFrameCopy(rawImage, mediaType, cameraTimeInSystemClockDomain);
            }
        }
        catch (ReferenceCounterDisposedException)
        {
            // This can happen if acquisition thread tries to process a frame
            // while the buffer pool is being flushed/disposed
            return false; // stop acquisition
        }
        catch (VideoBufferPoolClosedException)
        {
            // This can happen if acquisition thread tries to process a frame
            // while the buffer pool is being flushed/disposed
            return false; // stop acquisition
        }
    }

    /// <summary>
    /// Process valid frame using zero-copy pipeline (no memory copying)
    /// </summary>
    private bool ProcessValidFrameZeroCopy(Ref<IManagedImage> rawImage, ImageMediaType mediaType, TimeSpan cameraTimeInSystemClockDomain)
    {
        using var nativeImageRef = CreateNativeImageZeroCopy(mediaType, rawImage.Share());

        ApplyPixelCorrections(nativeImageRef);

        var videoFrame = new VideoFrame(nativeImageRef.Share(), cameraTimeInSystemClockDomain, 
                                      TimeSpan.Zero, _videoSource.ImageSettingsTransforms);

        // Frames are passed without copying. The native image keeps the SDK buffer alive until the
        // frame is released.
        _zeroCopyPool!.FrameReceived(videoFrame.Own<IVideoFrame>(), false);
        return true; // continue acquisition
    }

    /// <summary>
    /// Process valid frame using normal pipeline (with memory copying)
    /// </summary>
    private bool ProcessValidFrameCopy(Ref<IManagedImage> rawImage, ImageMediaType mediaType, TimeSpan cameraTimeInSystemClockDomain)
    {
        using var nativeImageRef = new SpinnakerNativeImage(mediaType, rawImage.Share())
                                       .Own<NativeImage>();

        ApplyPixelCorrections(nativeImageRef);

        var videoFrame = new VideoFrame(nativeImageRef.Share(), cameraTimeInSystemClockDomain, 
                                      TimeSpan.Zero, _videoSource.ImageSettingsTransforms);

        // Use the normal copying pool
        _videoBufferPool.Value.FrameReceived(videoFrame.Own<IVideoFrame>(), true);
        return true; // continue acquisition
    }

    private unsafe void ApplyPixelCorrections(Ref<NativeImage> nativeImage)
    {
        // Overwrite the first 16 bytes of the first line with those of the second line.
        try
        {
            var buffer = nativeImage.Value[0];
            var imageStride = nativeImage.Value.GetLineSize(0);

            void* basePtr = (void*)buffer.DangerousGetHandle();
            void* sourcePtr = (void*)((nint)basePtr + imageStride);

            // Manual memcpy using Unsafe intrinsic
            Unsafe.CopyBlock(basePtr, sourcePtr, 16);
           
        }
        catch (Exception ex)
        {
            Log.Video.Warn(ex, "Failed to apply pixel corrections");
        }
    }

    /// <summary>
    /// Sets StreamBufferCountManual to the buffer count, capped at the node's maximum.
    /// </summary>
    private static void AdjustStreamBufferCountManual(INodeMap streamNodeMap, uint totalPhysicalBuffers, BufferAllocation allocation)
    {
        var streamBufferCountManual = streamNodeMap.GetNode<IInteger>("StreamBufferCountManual");
        if (streamBufferCountManual != null && streamBufferCountManual.IsWritable)
        {
            var currentCount = streamBufferCountManual.Value;
            var maxCount = streamBufferCountManual.Max;

            // Defensive clamp to the node's maximum.
            var adjustedCount = Math.Min(totalPhysicalBuffers, maxCount);

            if (adjustedCount < totalPhysicalBuffers)
            {
                // For example, a maximum of 1000 buffers at 200 fps gives 5.0 s of effective
                // buffer time.
                var effectiveSeconds = maxCount / allocation.FrameRate;
                var requestedSeconds = allocation.BufferDuration.TotalSeconds;
                Log.Video.Warn($"StreamBufferCountManual capped at {adjustedCount} (requested {totalPhysicalBuffers}, max {maxCount})");
                Log.Video.Warn($"Effective buffer time: {effectiveSeconds:F1}s of requested {requestedSeconds:F1}s at {allocation.FrameRate:F1} FPS");
            }

            if (currentCount != adjustedCount)
            {
                streamBufferCountManual.Value = adjustedCount;
                Log.Video.Info($"Set StreamBufferCountManual from {currentCount} to {adjustedCount} (max available={maxCount})");
            }
            else
            {
                Log.Video.Trace($"StreamBufferCountManual already at required value {currentCount} (max available={maxCount})");
            }
        }
        else
        {
            Log.Video.Error("StreamBufferCountManual is not writable or not available");
        }
    }

    private bool ShouldTryPostAcquisitionBufferConfiguration(long currentUserBufferCount, uint desiredBufferCount)
    {
        // Detect the specific problematic pattern: large default buffer count when we want fewer
        if (Math.Abs(currentUserBufferCount - desiredBufferCount) > UnmappedPixelFormatWarningInterval &&
            currentUserBufferCount is > 3000 and < 4000)
        {
            Log.Video.Warn($"Detected problematic configuration - SetUserBuffers: {currentUserBufferCount}, Desired: {desiredBufferCount}");
            Log.Video.Trace("This matches the known frame stopping pattern - consider post-acquisition reconfiguration");
            return true;
        }
        
        return false;
    }

    private Ref<NativeImage> CreateNativeImageZeroCopy(ImageMediaType mediaType, Ref<IManagedImage> rawImage)
    {
        // The shared reference passed in is disposed on exit, and the zero-copy image keeps its
        // own share.
        using var rawImageRef = rawImage;

        // Retrieve the existing NativeImageZeroCopy from our buffer pool
        var nativeImageFromPool = _zeroCopyPool!.GetBufferForImage(rawImage.Value);
        if (nativeImageFromPool == null)
        {
            // An image that does not come from the pool's registered buffers cannot be wrapped
            // without copying, so the frame fails.
            throw new VideoExceptionSpinnaker("Received image from unknown buffer in SpinnakerZeroCopyBufferPool");
        }

        // Create SpinnakerNativeImageZeroCopy that wraps the existing buffer from pool (zero-copy)
        return new SpinnakerNativeImageZeroCopy(mediaType, nativeImageFromPool.Value, _zeroCopyPool, rawImage.Share())
            .Own<NativeImage>();
    }

    private void RetainForProcessLifetime()
    {
        _zeroCopyPool?.RetainForProcessLifetime();
    }
}
