using System.IO;
using MotionCatalyst.Logging;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Encoding;
using MelraLin.Video.Common;
using MelraLin.Video.Core.Filtering;
using MelraLin.Video.Encoding;
using MelraLin.Video.Filtering;
using MelraLin.MotionCatalyst.DomainModel.Video;
using SharpDX.Direct3D;
using System.Runtime.CompilerServices;
using MelraLin.Video.FFmpeg.Encoder.Profiles;
using FFNativeImageAllocator = MelraLin.Video.FFmpeg.FFNativeImageAllocator;
using MelraLin.Utils.IO;
using MelraLin.Collect.Video.Capture;
using TelnoRen.Utilities.Ref;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using MelraLin.Utils.Types;

namespace TelnoRen.Model.Collect.Video;

/// <summary>
/// Production implementation of IEncoderValidationService that performs hardware checks.
/// </summary>
public sealed class EncoderValidationService : IEncoderValidationService
{
    /// <summary>
    /// No camera driver version is read here; results are cached under this value.
    /// </summary>
    private const string UnknownDriverVersion = "Unknown";

    /// <summary>
    /// Availability results are kept by the cache manager, so each profile is tested on the
    /// hardware at most once while a result stays cached.
    /// </summary>
    private readonly IEncoderCacheManager _encoderCacheManager;
    private readonly IEncoderTestExecutor _encoderTestExecutor;

    public EncoderValidationService(IEncoderCacheManager encoderCacheManager, IApplicationPaths applicationPaths)
        : this(encoderCacheManager, new DefaultEncoderTestExecutor(applicationPaths))
    {
    }

    internal EncoderValidationService(IEncoderCacheManager encoderCacheManager, IEncoderTestExecutor encoderTestExecutor)
    {
        _encoderCacheManager = encoderCacheManager ?? throw new ArgumentNullException(nameof(encoderCacheManager));
        _encoderTestExecutor = encoderTestExecutor ?? throw new ArgumentNullException(nameof(encoderTestExecutor));
    }

    /// <summary>
    /// Checks availability of an encoder by attempting to encode a single frame.
    /// Results are cached in memory for the session.
    /// Profile UnavailabilityReason is automatically updated based on test results.
    /// </summary>
    private bool IsEncoderAvailable(IVideoEncoderProfile profile)
    {
        if (_encoderCacheManager.TryGetAvailability(profile, UnknownDriverVersion, out var cachedAvailability))
        {
            Log.Video.Trace($"Using cached availability for encoder {profile.ProfileName}: {cachedAvailability}");
            return cachedAvailability;
        }

        try
        {
            // Only a test that returns normally is cached as a success; every exception counts as
            // unavailable.
            var isAvailable = _encoderTestExecutor.RunTest(profile);
            _encoderCacheManager.UpdateCache(profile, UnknownDriverVersion, isAvailable);
            return isAvailable;
        }
        catch (Exception ex)
        {
            // NVIDIA driver compatibility errors should NOT be cached because they can be resolved
            // by upgrading drivers. Must be checked BEFORE generic FFmpeg errors because
            // NVIDIA errors contain "Error while opening encoder" which also matches Code 334.
            if (IsNvidiaDriverError(ex))
            {
                // A driver-version error is left uncached so a later check can test again.
                Log.Video.Info(ex, $"NVIDIA driver compatibility error for encoder {profile.ProfileName}, not caching (will retest on next startup)");
                profile.UnavailabilityReason = EncoderUnavailabilityReason.Other;
                return false;
            }

            // Codec not supported by hardware is an expected condition — treat as definitive unavailability.
            if (profile.IsExpectedHardwareIncompatibility(ex))
            {
                // Cached as unavailable, so this profile is not tested again while the result
                // stays cached.
                profile.UnavailabilityReason = EncoderUnavailabilityReason.CodecNotSupportedByHardware;
                _encoderCacheManager.UpdateCache(profile, UnknownDriverVersion, false);
                return false;
            }

            Log.Video.Debug(ex, $"Error during availability check for encoder {profile.ProfileName} with AvCodecName: {profile.EncoderOptions.VideoAvCodecName}.");
            // Other failures are cached as unavailable too, and are recorded with the same reason
            // as the hardware case.
            profile.UnavailabilityReason = EncoderUnavailabilityReason.CodecNotSupportedByHardware;
            _encoderCacheManager.UpdateCache(profile, UnknownDriverVersion, false);
            return false;
        }
    }

    /// <summary>
    /// Profiles marked always available bypass testing. Profiles without FFmpeg options or without
    /// a codec name are reported unavailable, and that result is not cached.
    /// </summary>
    public bool IsProfileAvailable(IVideoEncoderProfile profile)
    {
        // If profile is marked as always available, skip hardware validation
        if (profile.IsAlwaysAvailable)
        {
            Log.Video.Trace($"Profile {profile.ProfileName} is marked as always available, skipping hardware validation");
            return true;
        }

        // Must have valid encoder configuration for availability check
        if (profile.EncoderOptions is not FFEncoderOptions ffEncoderOptions || string.IsNullOrEmpty(ffEncoderOptions.VideoAvCodecName))
        {
            return false;
        }

        return IsEncoderAvailable(profile);
    }

    /// <summary>
    /// Ends a validation pass: the "available" results are dropped from the cache, so an encoder
    /// that has since started failing is not kept as available.
    /// </summary>
    public void CompleteValidationPass()
    {
        _encoderCacheManager.ClearAvailable();
    }

    /// <summary>
    /// Detects NVIDIA driver compatibility errors returned when the installed GPU/driver
    /// does not support the codec. These errors should not be cached because the user
    /// can resolve them by upgrading their NVIDIA driver.
    /// </summary>
    internal static bool IsNvidiaDriverError(Exception ex)
    {
        // Matches on the exception message text, case-insensitively, so it depends on the wording
        // the encoder reports.
        return ex.Message.Contains("newer driver required", StringComparison.OrdinalIgnoreCase);
    }


}
/// <summary>
/// Default implementation of IEncoderTestExecutor that runs actual encoding tests.
/// </summary>
public sealed class DefaultEncoderTestExecutor : IEncoderTestExecutor
{
    private readonly IApplicationPaths _applicationPaths;

    public DefaultEncoderTestExecutor(IApplicationPaths applicationPaths)
    {
        _applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
    }

    /// <summary>
    /// Encodes one blank frame with the profile's codec to a temporary file. It returns true only
    /// if that encode completes; any failure comes back to the caller as an exception.
    /// </summary>
    public bool RunTest(IVideoEncoderProfile profile)
    {
        // Create a basic video frame for testing using the profile's preferred encoding format
        var filterChainFactory = new VideoFilterChainFactory(
            _applicationPaths, VideoFilterChainFactory.HardwareImplementation.CPU, DriverType.Hardware, true);
        var encoderFactory = new VideoFramesEncoderFactory(filterChainFactory);

        // Get the preferred pixel format from the profile
        var preferredFormat = profile.GetPreferredPixelFormat();

        // Create images with the profile's preferred format and required dimensions
        var testImageFormat = new ImageFormat(preferredFormat, ColorRange.PC, ColorSpace.BT709);
        // Uses the profile's minimum frame dimension, so the test frame is one the encoder is
        // required to accept.
        var testRequestedSize = profile.EncoderOptions.MinimumFrameDimension;
        
        var testImageMediaType = ImageMediaType.Cache.CreateCached(
            testImageFormat, testRequestedSize, false, Rational.One);
        
        var testImageAllocator = new FFNativeImageAllocator(null);
        var testImageSizeRequirements = new NativeImageSize(testImageMediaType, 32);
        using var testImage = testImageAllocator.Alloc(testImageMediaType, testImageSizeRequirements).Own();
        // The frame shares the allocated image and lasts 1/30 s, matching the 30 fps time base set
        // up below.
        var frame = new VideoFrame(testImage.Share(), TimeSpan.Zero, TimeSpan.FromSeconds(1.0 / 30.0)).Own<IVideoFrame>();

        try
        {
            // Create encoder options using the profile's encoder options with the preferred pixel format
            var encoderOptions = new FFEncoderOptions(
                profile.EncoderOptions.VideoAvCodecName, 
                [preferredFormat])
            {
                MinimumFrameDimension = profile.EncoderOptions.MinimumFrameDimension
            };

            // Create a temporary file for the test encode
            var tempFile = new TemporaryFile(new FileInfo(Path.Combine(_applicationPaths.TempDir.FullName, Path.GetTempFileName())), false);
            
            try
            {
                // Create encoder with test settings
                var videoStreamSetup = new VideoStreamSetup(testImageMediaType, TimeBaseConfig.ForFixedFrameRate(30.0));
                using var framesEncoder = encoderFactory.CreateInstance(
                    tempFile.TempFile,
                    VideoCaptureFileEncoder.ContainerFormat,
                    videoStreamSetup,
                    null, // No audio for test
                    encoderOptions,
                    null
                );

                // Test encode just one frame
                framesEncoder.EncodeFramesAsync([frame.Share()], TimeSpan.Zero, null, System.Threading.CancellationToken.None)
                    .GetAwaiter()
                    .GetResult();

                // Reaching this line means the encoder opened and accepted a frame.
                return true;
            }
            finally
            {
                // Disposes the temporary file whether the encode succeeded or threw.
                tempFile?.Dispose();
            }
        }
        finally
        {
            // Releases this method's frame reference on every path, including when encoder setup
            // throws.
            frame.Dispose();
        }
    }
}
