using System;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MotionCatalyst.Logging;
using SpinnakerNET;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;

namespace MelraLin.Video.Spinnaker;

/// <summary>
/// Calculates optimal buffer configuration for Spinnaker cameras based on image dimensions, pixel format, and camera type (GigE vs USB3).
/// </summary>
public sealed class SpinnakerBufferConfiguration
{
    /// <summary>
    /// Gets the calculated buffer allocation settings.
    /// </summary>
    public BufferAllocation Allocation { get; }

    /// <summary>
    /// Gets the calculated optimal buffer size in bytes.
    /// </summary>
    public ulong BufferSize { get; }

    /// <summary>
    /// Gets the media type for the camera images.
    /// </summary>
    public ImageMediaType MediaType { get; }

    /// <summary>
    /// Gets the image size (dimensions).
    /// </summary>
    public Size ImageSize { get; }

    /// <summary>
    /// Gets the detected camera capabilities.
    /// </summary>
    public CameraCapabilities Capabilities { get; }

    /// <summary>
    /// Gets the native image definition for image allocation and reallocation.
    /// </summary>
    public NativeImageDef NativeImageDef { get; }

    internal SpinnakerBufferConfiguration(
        BufferAllocation allocation,
        ulong bufferSize,
        ImageMediaType mediaType,
        Size imageSize,
        CameraCapabilities capabilities,
        NativeImageDef nativeImageDef)
    {
        Allocation = allocation;
        BufferSize = bufferSize;
        MediaType = mediaType;
        ImageSize = imageSize;
        Capabilities = capabilities;
        NativeImageDef = nativeImageDef;
    }

    /// <summary>
    /// Calculates optimal buffer configuration for a Spinnaker camera.
    /// </summary>
    /// <param name="camera">The Spinnaker camera to configure for.</param>
    /// <param name="bufferDuration">Duration of video to buffer.</param>
    /// <returns>Buffer configuration settings.</returns>
    public static SpinnakerBufferConfiguration Calculate(IManagedCamera camera, TimeSpan bufferDuration)
    {
        ArgumentNullException.ThrowIfNull(camera);

        // Every node read below needs an initialized camera, so this fails with a clear message
        // instead of a later SDK error.
        if (!camera.IsInitialized())
            throw new InvalidOperationException("Camera must be initialized to calculate buffer configuration");

        try
        {
            // Detect camera capabilities
            var capabilities = SpinnakerHardwareDetector.DetectCapabilities(camera);

            // Get camera image parameters
            var imageSize = GetImageSize(camera);
            var pixelFormat = GetPixelFormat(camera);

            // Calculate optimal buffer allocation
            var allocation = CalculateBufferAllocation(camera, bufferDuration, capabilities);

            // Calculate optimal buffer size
            var optimalBufferSize = CalculateOptimalBufferSize(pixelFormat, imageSize, capabilities);

            // Use the larger of optimal buffer size or camera's reported payload size
            var payloadSize = (ulong)camera.PayloadSize.Value;
            // The camera's PayloadSize can exceed width * height * bytes per pixel, and a buffer
            // smaller than the payload could not hold a frame, so the larger value is used.
            var bufferSize = Math.Max(optimalBufferSize, payloadSize);

            // Align to USB3 boundary if needed
            var alignedBufferSize = capabilities.IsGigECamera
                ? bufferSize
                : CalculateUsb3AlignedSize(bufferSize);

            // Create media type and native image definition
            var mediaType = CreateMediaType(pixelFormat, imageSize);
            // This gets the unrounded optimal size, not bufferSize or alignedBufferSize, so the
            // payload size and USB3 rounding do not change the rows computed per image.
            var nativeImageDef = CreateNativeImageDef(mediaType, pixelFormat, imageSize, optimalBufferSize);

            var result = new SpinnakerBufferConfiguration(allocation, alignedBufferSize, mediaType, imageSize, capabilities, nativeImageDef);

            Log.Video.Trace($"Buffer configuration calculated: {result}");

            return result;
        }
        catch (SpinnakerException ex)
        {
            Log.Video.Warn(ex, "Failed to calculate buffer configuration");
            // Every SDK failure while reading the camera is reported as BufferFull; any other
            // failure becomes an InvalidOperationException that carries the requested duration.
            throw new VideoException(VideoErrorEnum.BufferFull, "Failed to calculate buffer configuration", ex);
        }
        catch (Exception ex)
        {
            Log.Video.Error(ex, "Failed to calculate buffer configuration");
            throw new InvalidOperationException("Failed to calculate buffer configuration", ex)
                .AddData(bufferDuration, nameof(bufferDuration));
        }
    }

    /// <summary>
    /// Creates a formatted string representation of the buffer configuration.
    /// </summary>
    public override string ToString() => $"BufferConfig: {ImageSize.Width}x{ImageSize.Height}, {MediaType.ImageFormat.PixelFormat}, bufferSize={BufferSize:N0}B, {Allocation}";

    #region Private methods

    /// <summary>
    /// Extracts image size from camera.
    /// </summary>
    private static Size GetImageSize(IManagedCamera camera) => new((int)camera.Width.Value, (int)camera.Height.Value);

    /// <summary>
    /// Extracts pixel format from camera.
    /// </summary>
    private static PixelFormatEnums GetPixelFormat(IManagedCamera camera)
    {
        var formatString = camera.PixelFormat.Value.String;
        // Relies on the camera's pixel format name exactly matching a PixelFormatEnums member; any
        // other name throws and ends up in the general catch in Calculate.
        return Enum.Parse<PixelFormatEnums>(formatString);
    }

    /// <summary>
    /// Creates a media type for the camera images.
    /// </summary>
    private static ImageMediaType CreateMediaType(PixelFormatEnums pixelFormat, Size imageSize)
    {
        var nativePixelFormat = SpinnakerPixelFormatUtils.GetNativePixelFormat(pixelFormat);
        var imageFormat = new ImageFormat(nativePixelFormat, ColorRange.PC, ColorSpace.BT709);

        return ImageMediaType.Cache.CreateCached(imageFormat, imageSize);
    }

    /// <summary>
    /// Creates a native image definition for the Spinnaker camera.
    /// </summary>
    private static NativeImageDef CreateNativeImageDef(ImageMediaType mediaType, PixelFormatEnums pixelFormat, Size imageSize, ulong bufferSize)
    {
        var nativePixelFormat = SpinnakerPixelFormatUtils.GetNativePixelFormat(pixelFormat);
        var bytesPerPixel = SpinnakerPixelFormatUtils.GetBytesPerPixel(pixelFormat);
        var bytesPerRow = imageSize.Width * (int)bytesPerPixel;
        // Bytes available per image row. For example, 1920x1080 at 2 bytes per pixel with a
        // 4,147,200 byte buffer gives 3,840 bytes per row.
        var actualBufferSize = (int)(bufferSize / (ulong)imageSize.Height);
        // Clamped to at least 1, so a buffer smaller than one row of pixels still gives one row
        // per image.
        var rowsPerImage = Math.Max(1, actualBufferSize / bytesPerRow);
        var nativeImageSize = new NativeImageSize(imageSize, nativePixelFormat, rowsPerImage);

        return new NativeImageDef(mediaType, nativeImageSize);
    }

    /// <summary>
    /// Calculates optimal buffer size based on image dimensions, pixel format, and camera type.
    /// </summary>
    private static ulong CalculateOptimalBufferSize(PixelFormatEnums pixelFormat, Size imageSize, CameraCapabilities capabilities)
    {
        var width = (ulong)imageSize.Width;
        var height = (ulong)imageSize.Height;
        var bytesPerPixel = SpinnakerPixelFormatUtils.GetBytesPerPixel(pixelFormat);

        // Calculate required buffer size
        var requiredSize = width * height * bytesPerPixel;

        // Apply camera-type specific requirements
        ulong bufferSize;
        if (capabilities.IsGigECamera)
        {
            // GigE buffers use the exact pixel data size with no rounding.
            bufferSize = requiredSize;
            Log.Video.Trace($"Buffer size calculation (GigE): {width}x{height}, format={pixelFormat}, size={bufferSize}");
        }
        else
        {
            bufferSize = CalculateUsb3AlignedSize(requiredSize);
            Log.Video.Trace($"Buffer size calculation (USB3): {width}x{height}, format={pixelFormat}, raw={requiredSize}, aligned={bufferSize}");
        }

        return bufferSize;
    }

    /// <summary>
    /// Calculates buffer size aligned to USB3 packet boundaries.
    /// </summary>
    private static ulong CalculateUsb3AlignedSize(ulong rawSize) => (rawSize + 1024UL - 1) / 1024UL * 1024UL;

    /// <summary>
    /// Calculates optimal buffer allocation based on camera frame rate and required buffer duration.
    /// Separates buffers into SDK reserved (half second) and ring buffers (remaining time).
    /// </summary>
    private static BufferAllocation CalculateBufferAllocation(IManagedCamera camera, TimeSpan bufferDuration, CameraCapabilities capabilities)
    {
        try
        {
            // Get camera frame rate
            var frameRate = camera.AcquisitionFrameRate.Value;

            // Calculate total buffers needed for requested duration
            var totalBuffersFromDuration = (uint)Math.Ceiling(frameRate * bufferDuration.TotalSeconds);

            Log.Video.Info($"Buffer calculation: frameRate={frameRate:F1}fps, duration={bufferDuration.TotalSeconds:F1}s, calculated={totalBuffersFromDuration} buffers");

            // SDK buffers: half second reserve
            var sdkBuffersForHalfSecond = (uint)Math.Ceiling(frameRate * 0.5);

            // Ensure minimum for SDK stability
            var sdkBuffers = Math.Max(capabilities.MinSdkBuffers, sdkBuffersForHalfSecond);

            // Total buffers: the requested duration, but at least the SDK buffers plus 5 ring buffers
            var totalBuffers = Math.Max(sdkBuffers + 5, totalBuffersFromDuration);
            // Cannot underflow, because totalBuffers is at least sdkBuffers + 5, so there are
            // always at least 5 ring buffers.
            var ringBuffers = totalBuffers - sdkBuffers;

            var allocation = new BufferAllocation
            {
                TotalBuffers = totalBuffers,
                SdkReservedBuffers = sdkBuffers,
                RingBuffers = ringBuffers,
                FrameRate = frameRate,
                BufferDuration = bufferDuration
            };

            Log.Video.Trace($"Buffer allocation: total={totalBuffers}, SDK={sdkBuffers} (~{0.5:F1}s), ring={ringBuffers} (~{ringBuffers / frameRate:F1}s), frameRate={frameRate:F1}fps");

            return allocation;
        }
        catch (Exception ex)
        {
            Log.Video.Warn(ex, "Failed to calculate buffer allocation, using defaults");

            // Fallback to safe defaults
            return new BufferAllocation
            {
                TotalBuffers = 20,
                SdkReservedBuffers = 10,
                RingBuffers = 10,
                FrameRate = 30.0,
                BufferDuration = bufferDuration
            };
        }
    }

    #endregion
}
