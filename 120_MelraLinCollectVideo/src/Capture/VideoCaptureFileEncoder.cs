/*
 * Encodes one captured interval of video frames to a file. It picks the container format, a
 * constant or variable frame rate time base and a GPU adapter, and falls back to a software
 * encoder when a hardware encoder fails. EncodeFramesToFileAsync fixes the file extension, times
 * the run and deletes the partial file on cancellation or when no frame was encoded.
 * EncodeFramesAsync tags a pushed Sentry scope and calls TryEncodeWithFallbackAsync, which runs
 * RunEncoderAsync once or twice. Frames reach the encoder lazily through ShareOnFirstRead, whose
 * first read sets the flag that ShouldFallBackToSoftware uses to tell startup failures from later
 * ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Collect.Core.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Encoding;
using MelraLin.Video.Core.GPU;
using MelraLin.Video.Encoding;
using MelraLin.Video.Filtering.DirectX;
using MotionCatalyst.Logging;
using Sentry;
using SharpDX.DXGI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Collect.Video.Capture;

public sealed partial class VideoCaptureFileEncoder : IDisposable
{
    /// <summary>
    /// Read through Value on every use. It supplies the frames, their timing statistics, the source
    /// format and the deinterlace settings.
    /// </summary>
    private readonly Ref<IVideoFramesForInterval>       _videoFramesForInterval;
    private readonly VideoSource                        _videoSource;
    private readonly IVideoEncodingSettingsModel        _videoEncodingSettingsModel;
    private readonly VideoFramesEncoderFactory          _videoFramesEncoderFactory;
    /// <summary>
    /// May be null, because the constructor defaults it. It is passed unchanged to the encoder
    /// factory on every run.
    /// </summary>
    private readonly IVideoFilterProcessingStateModel   _videoFilterProcessingStateModel;
    
    /// <summary>
    /// Used only when the selected encoder profile does not require a container format of its own.
    /// </summary>
    public static VideoFileContainerFormat ContainerFormat { get; } = VideoFileContainerFormat.Mp4;
    
    private bool _isDisposed;

    /// <summary>
    /// Stays null until an encoder instance has been created. After that, it holds the value
    /// reported by the most recently created encoder, so after a successful fallback it describes
    /// the software encoder.
    /// </summary>
    public bool? ColorCorrectionMatrixApplied  { get; private set; }

    internal VideoCaptureFileEncoder(
        Ref<IVideoFramesForInterval>        videoFramesForInterval,
        VideoSource                         videoSource, 
        IVideoEncodingSettingsModel         videoEncodingSettingsModel, 
        VideoFramesEncoderFactory           videoFramesEncoderFactory,
        IVideoFilterProcessingStateModel    videoFilterProcessingStateModel = null
    ) 
    {
        _videoFramesForInterval             = videoFramesForInterval;
        _videoSource                        = videoSource;
        _videoEncodingSettingsModel         = videoEncodingSettingsModel;
        _videoFramesEncoderFactory          = videoFramesEncoderFactory;
        _videoFilterProcessingStateModel    = videoFilterProcessingStateModel;

        // Used only as a prefix in log messages.
        InstanceDescription = videoSource.Name;
    }

    private string InstanceDescription { get; }

    /// <summary>
    /// Reads the latest selected profile on each call. A required container format in its encoder
    /// options wins; a null one falls back to ContainerFormat.
    /// </summary>
    private VideoFileContainerFormat GetContainerFormat()
    {
        var result = _videoEncodingSettingsModel.SelectedEncoderProfile.Latest().EncoderOptions.RequiredContainerFormat;

        return result ?? ContainerFormat;
    }

    /// <summary>
    /// Returns the number of source frames in the interval, not the number the encoder outputs. For
    /// example, 300 frames with double-rate deinterlacing returns 300, while progress counts toward
    /// 600.
    /// </summary>
    private async Task<int> EncodeFramesAsync(
        TimeSpan                                        timeOffset, 
        VideoFileContainerFormat                        destinationFileFormat,
        FileInfo                                        destinationFileName,
        VideoSource                                     videoSource,
        IProgress<double>                               progress, 
        IEncodePassObserver                             passObserver,
        CancellationToken                               cancellationToken = default
    )
    {
        var selectedEncoderProfile  = _videoEncodingSettingsModel.SelectedEncoderProfile.Latest();
        var videoFrames             = _videoFramesForInterval.Value.VideoFrames;

        // Yields 2 only when a deinterlace filter is set to double frame rate. If there are no
        // source transforms, no filter or any other mode, the null-conditional chain fails the
        // comparison and yields 1.
        var deinterlaceMultiplier = _videoFramesForInterval.Value.VideoFramesHelper.SourceTransforms?.DeinterlaceFilter?.OutputMode == VideoDeinterlaceOutputModeEnum.DoubleFramerate
            ? 2
            : 1;

        TimeBaseConfig videoTimeBaseConfig;
        // A standard deviation below 0.5 in the frame timing statistics counts as a steady rate.
        // The time base is then derived from the average frame rate, and anything above that
        // threshold uses a variable frame rate time base.
        if (_videoFramesForInterval.Value.VideoFramesHelper.VideoFramesStats.StandardDeviation < 0.5)
        {
            var frameRate       = _videoFramesForInterval.Value.VideoFramesHelper.VideoFramesStats.AverageFrameRate;
            videoTimeBaseConfig = TimeBaseConfig.ForFixedFrameRate(frameRate);
            Log.Video.Info($"{(VideoSourceIdentifier)videoSource}: Encoding with {selectedEncoderProfile.EncoderOptions.VideoAvCodecName}, CFR mode, video TimeBase {videoTimeBaseConfig.TimeBase.num}/{videoTimeBaseConfig.TimeBase.den} based on a fixed framerate of {frameRate}");
        }
        else
        {
            videoTimeBaseConfig = TimeBaseConfig.ForVariableFrameRate();
            Log.Video.Info($"{(VideoSourceIdentifier)videoSource}: Encoding with {selectedEncoderProfile.EncoderOptions.VideoAvCodecName}, VFR mode, video TimeBase {videoTimeBaseConfig.TimeBase.num}/{videoTimeBaseConfig.TimeBase.den}");
        }
        
        // Resolve the adapter the encoder should run on. Its lifetime is bound
        // by the using below, so it outlives the whole encode, fallback included.
        AdapterIdentity? adapterIdentity = RecordingAdapterSelector.GetIdentityForEncoder(
            selectedEncoderProfile.EncoderOptions,
            _videoEncodingSettingsModel.RecordingAdapterVendor);
        // When the selector returns no identity, the adapter stays null. Null is what
        // RunEncoderAsync passes to the factory for the default adapter.
        var adapter = adapterIdentity is { } identity
            ? GpuTopologyService.Default.ResolveAdapter(identity)
            : null;

        // A using statement on a null adapter is allowed and disposes nothing. Otherwise the
        // adapter is disposed only after the hardware attempt and any software fallback have both
        // finished.
        using (adapter)
        {
            // Tag {adapter, codec} onto a pushed Sentry scope before the first
            // encode attempt so any failure reports the adapter identity.
            using var sentryScopeGuard = SentrySdk.PushScope();
            // The scope was pushed on the line above, so these tags and any retagging during
            // fallback stay inside it. They are dropped when the block ends.
            TagSentryScope(adapterIdentity, selectedEncoderProfile.EncoderOptions.VideoAvCodecName);
            await TryEncodeWithFallbackAsync(
                adapterIdentity,
                adapter,
                selectedEncoderProfile,
                destinationFileName,
                destinationFileFormat,
                videoTimeBaseConfig,
                timeOffset,
                videoSource,
                videoFrames,
                deinterlaceMultiplier,
                progress,
                passObserver,
                cancellationToken);
        }
        
        // Only reached when no exception escaped the encode or its fallback.
        return videoFrames.Length;
    }

    /// <summary>
    /// Case-insensitive substring test on the codec name. For example, "h264_nvenc" and "hevc_amf"
    /// count as hardware codecs, while "libx264" does not.
    /// </summary>
    private static bool IsHardwareVendorCodec(string codecName) =>
        codecName.Contains("nvenc", StringComparison.OrdinalIgnoreCase) ||
        codecName.Contains("_qsv", StringComparison.OrdinalIgnoreCase) ||
        codecName.Contains("_amf", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Decides whether an encode failure should be retried with a software
    /// encoder.
    ///
    /// Only hardware encoders are retried, and cancellations and the
    /// "no frames encoded" case never are.
    ///
    /// A failure before the encoder started is always retried. After that,
    /// only device loss (see <see cref="DeviceLost"/>) or a codec-API
    /// failure (see <see cref="IsCodecFailure"/>) is retried.
    /// </summary>
    internal static bool ShouldFallBackToSoftware(
        Exception ex, bool isHardwareEncoder, bool encoderStarted) =>
        isHardwareEncoder
        && ex is not (OperationCanceledException or NoVideoFrameEncodedException)
        && (!encoderStarted || DeviceLost.IsDeviceLost(ex)
            || IsCodecFailure(ex));

    /// <summary>
    /// True when any exception in the chain is a libavcodec encoder-API call
    /// failing (<c>avcodec_send_frame</c> / <c>avcodec_receive_packet</c>).
    /// </summary>
    private static bool IsCodecFailure(Exception ex)
    {
        // Walks the whole InnerException chain, so a codec-call failure still matches when other
        // exceptions wrap it.
        for (var current = ex; current is not null; current = current.InnerException)
        {
            // Matches only when the FFmpeg function name is exactly one of the two encoder calls.
            // Failures in any other FFmpeg function return false.
            if (current is MelraLin.Video.FFmpeg.FFmpegException
                {
                    FFmpegFunction: "avcodec_send_frame" or "avcodec_receive_packet"
                })
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Wraps <paramref name="frames"/> so that enumerating it first invokes
    /// <paramref name="onFirstRead"/>, before any frame is handed out, and then
    /// yields shared copies of the frames. When enumeration ends, the shared
    /// copies past the handed-out count are released.
    /// </summary>
    internal static IEnumerable<Ref<IVideoFrame>> ShareOnFirstRead(
        RefArray<IVideoFrame> frames, Action onFirstRead)
    {
        // This iterator body runs on the consumer's first MoveNext, not when ShareOnFirstRead is
        // called. A consumer that never enumerates therefore never triggers the callback. A null
        // callback is allowed, which is how the fallback run passes none.
        onFirstRead?.Invoke();
        // The shared copies are what get yielded; the caller's array is left as it is.
        var shared = frames.Share();
        // Counts the frames already handed to the consumer. The finally block uses it to know
        // where releasing must start.
        var handedOut = 0;
        try
        {
            while (handedOut < shared.Length)
            {
                // The post-increment counts a frame as handed out before control leaves the
                // iterator, so a frame the consumer already received is never released here.
                yield return shared[handedOut++];
            }
        }
        finally
        {
            // Runs on normal completion, on early disposal and on exceptions. It releases only the
            // copies from index handedOut onward. For example, with 10 frames and a consumer that
            // stops after 4, the remaining 6 are released here and the first 4 belong to the
            // consumer. After a full enumeration, handedOut equals the length and nothing is
            // released.
            Releases.ReleaseEachAfterFailure((Ref<IVideoFrame>[])shared, handedOut);
        }
    }

    /// <summary>
    /// Returns the file actually written, which may differ from the one passed in because its
    /// extension can be changed.
    /// </summary>
    public async Task<FileInfo> EncodeFramesToFileAsync(
        TimeSpan                timeOffset,
        FileInfo                destinationFile,
        IProgress<double>       progress,
        IEncodePassObserver     passObserver = null,
        CancellationToken       cancellationToken = default
    )
    {
        var destinationFormat = GetContainerFormat();

        // Built from the enum name, for example ".Mp4". The comparison below ignores case, so a
        // file ending in ".mp4" is kept as it is.
        var ext = $".{destinationFormat}";
        if (!destinationFile.Extension.Equals(ext, StringComparison.InvariantCultureIgnoreCase))
        {
            // Path.ChangeExtension supplies the dot itself, so the lowercased format name is
            // enough. For example, "clip.avi" becomes "clip.mp4".
            var newName = Path.ChangeExtension(destinationFile.FullName, destinationFormat.ToString().ToLowerInvariant());
            destinationFile = new FileInfo(newName);
            Log.Video.Info($"{InstanceDescription}: Encoder requires {destinationFormat} format, changed destination to {destinationFile.Name}");
        }

        try 
        { 
            // Wall-clock timing around the whole encode, including any software fallback.
            var startTime = DateTime.Now;
            
            var frameCount = await EncodeFramesAsync(timeOffset, destinationFormat, destinationFile, _videoSource, progress, passObserver, cancellationToken);

            var endTime = DateTime.Now;
            
            var procTime = endTime - startTime;
            // Throughput is source frames divided by elapsed seconds. For example, 300 frames in
            // 10 s logs 30.00 FPS.
            Log.Video.Info($"{InstanceDescription} Capture complete, processing time: {procTime} ({(frameCount / procTime.TotalSeconds):0.00} FPS)");

            return destinationFile;
        }
        catch (Exception ex) when (
            ex is OperationCanceledException or NoVideoFrameEncodedException
        )
        {
            // A failed delete is logged and swallowed, so the original exception is still the one
            // rethrown below.
            try 
            {
                if (File.Exists(destinationFile.FullName)) 
                { 
                    destinationFile.Delete();
                    Log.Video.Debug($"{InstanceDescription} Deleted aborted file capture: {destinationFile}");
                }
            }
            catch
            {
                Log.Video.Error($"{InstanceDescription} After aborting capture, could not delete file: {destinationFile}");
            }
            
            // A bare throw keeps the original exception and its stack trace for the caller.
            throw;
        }
    }

    /// <summary>
    /// Tags the current Sentry scope with the recording adapter identity and
    /// encoder codec, and writes a breadcrumb carrying the same data.
    ///
    /// When <paramref name="identity"/> is null, explicit "default" tags
    /// replace the identity tags.
    /// </summary>
    private static void TagSentryScope(AdapterIdentity? identity, string videoAvCodecName)
    {
        // Sets tags on the current scope, which during an encode is the one pushed in
        // EncodeFramesAsync. Setting the same keys again overwrites the earlier values.
        SentrySdk.ConfigureScope(scope =>
        {
            if (identity is { } id)
            {
                // The LUID is formatted as 16 hex digits and the vendor id as 4. For example,
                // vendor id 4660 becomes "0x1234".
                scope.SetTag("video.recording_adapter.luid",       $"0x{id.Luid:X16}");
                scope.SetTag("video.recording_adapter.vendor_id",  $"0x{id.VendorId:X4}");
                scope.SetTag("video.recording_adapter.vendor",     id.Vendor.ToString());
                scope.SetTag("video.recording_adapter.description", id.Description.Trim());
                // Converts bytes to MiB with integer division. For example, 8589934592 bytes
                // becomes "8192".
                scope.SetTag("video.recording_adapter.vram_mib",   (id.DedicatedVideoMemoryBytes / (1024 * 1024)).ToString());
            }
            else
            {
                // Writing "default" on every adapter key ensures that identity tags from an
                // earlier hardware attempt cannot survive a retag for the fallback codec.
                scope.SetTag("video.recording_adapter.luid",       "default");
                scope.SetTag("video.recording_adapter.vendor_id",  "default");
                scope.SetTag("video.recording_adapter.vendor",     "default");
                scope.SetTag("video.recording_adapter.description", "default");
                scope.SetTag("video.recording_adapter.vram_mib",    "default");
            }
            scope.SetTag("video.encoder_codec", videoAvCodecName);
        });

        // The breadcrumb repeats the scope tags, so the encoder choice also appears in the event
        // trail and not only on the scope.
        var crumbData = new Dictionary<string, string>
        {
            ["video.encoder_codec"] = videoAvCodecName,
        };
        if (identity is { } bcId)
        {
            crumbData["video.recording_adapter.luid"]        = $"0x{bcId.Luid:X16}";
            crumbData["video.recording_adapter.vendor_id"]   = $"0x{bcId.VendorId:X4}";
            crumbData["video.recording_adapter.vendor"]      = bcId.Vendor.ToString();
            crumbData["video.recording_adapter.description"] = bcId.Description.Trim();
            crumbData["video.recording_adapter.vram_mib"]    = (bcId.DedicatedVideoMemoryBytes / (1024 * 1024)).ToString();
        }
        else
        {
            crumbData["video.recording_adapter.luid"]        = "default";
            crumbData["video.recording_adapter.vendor_id"]   = "default";
            crumbData["video.recording_adapter.vendor"]      = "default";
            crumbData["video.recording_adapter.description"] = "default";
            crumbData["video.recording_adapter.vram_mib"]    = "default";
        }
        SentrySdk.AddBreadcrumb("Encoder initialized", "video.encoder", data: crumbData);
    }

    /// <summary>
    /// Logs a hardware encoder failure, adds a breadcrumb and captures the
    /// exception in Sentry at warning level, tagged with codec, failure reason
    /// and adapter identity.
    /// </summary>
    private static void ReportHardwareFailure(Exception ex, AdapterIdentity? adapterIdentity, string hardCodec, EncoderFailureReason failureReason)
    {
        // Builds the adapter text inline, falling back to "default" when no identity was resolved.
        Log.Video.Warn(ex, $"Hardware encoder '{hardCodec}' failed on adapter " +
            $"[{(adapterIdentity.HasValue ? adapterIdentity.Value.ToString() : "default")}]. " +
            "Attempting software fallback.");
        SentrySdk.AddBreadcrumb(
            $"Hardware encoder '{hardCodec}' failed — attempting software fallback",
            "video.encoder",
            data: BuildEncoderFailureBreadcrumbData(adapterIdentity, hardCodec, ex),
            level: BreadcrumbLevel.Error);
        // The scope callback applies these tags only to this captured event. That lets the failing
        // hardware codec be tagged here even though the surrounding scope is later retagged for
        // the fallback codec.
        SentrySdk.CaptureException(ex, scope =>
        {
            scope.Level = SentryLevel.Warning;
            scope.SetTag("video.encoder_codec", hardCodec);
            scope.SetTag("video.encoder_failure_reason", EncoderFailureClassifier.ToTagValue(failureReason));
            // Marked "pending" because the event is captured before the software attempt has run.
            scope.SetTag("video.encoder_fallback", "pending");
            if (adapterIdentity is { } capturedIdentity)
            {
                scope.SetTag("video.recording_adapter.luid",       $"0x{capturedIdentity.Luid:X16}");
                scope.SetTag("video.recording_adapter.vendor",     capturedIdentity.Vendor.ToString());
                scope.SetTag("video.recording_adapter.description", capturedIdentity.Description.Trim());
            }
        });
    }

    /// <summary>
    /// Follows InnerException to the deepest exception and returns its message, which is used as
    /// the user-facing reason in the AMF path.
    /// </summary>
    private static string InnermostMessage(Exception ex)
    {
        var current = ex;
        while (current.InnerException != null)
        {
            current = current.InnerException;
        }
        return current.Message;
    }

    /// <summary>
    /// Records only the outermost exception's type name and the adapter's LUID, vendor and
    /// description, which is a smaller set than the scope tags.
    /// </summary>
    private static Dictionary<string, string> BuildEncoderFailureBreadcrumbData(
        AdapterIdentity? adapterIdentity, string codecName, Exception ex)
    {
        var data = new Dictionary<string, string>
        {
            ["video.encoder_codec"] = codecName,
            ["exception.type"] = ex.GetType().Name,
        };
        if (adapterIdentity is { } id)
        {
            data["video.recording_adapter.luid"]        = $"0x{id.Luid:X16}";
            data["video.recording_adapter.vendor"]      = id.Vendor.ToString();
            data["video.recording_adapter.description"] = id.Description.Trim();
        }
        return data;
    }

    /// <summary>
    /// Attempts encoding on <paramref name="adapter"/>. If a hardware encoder
    /// fails in a way <see cref="ShouldFallBackToSoftware"/> accepts, retries
    /// with the best enabled software encoder profile, preferring h264.
    /// </summary>
    private async Task TryEncodeWithFallbackAsync(
        AdapterIdentity?            adapterIdentity,
        Adapter                     adapter,
        IVideoEncoderProfile        encoderProfile,
        FileInfo                    destinationFileName,
        VideoFileContainerFormat    destinationFileFormat,
        TimeBaseConfig              videoTimeBaseConfig,
        TimeSpan                    timeOffset,
        VideoSource                 videoSource,
        RefArray<IVideoFrame>       videoFrames,
        int                         deinterlaceMultiplier,
        IProgress<double>           progress,
        IEncodePassObserver         passObserver,
        CancellationToken           cancellationToken)
    {
        // The codec name comes from the profile passed in. It names the original encoder in every
        // log line, breadcrumb and exception below.
        var hardCodec = encoderProfile.EncoderOptions.VideoAvCodecName;
        var isHardwareEncoder = IsHardwareVendorCodec(hardCodec);
        // Set to true by the callback that ShareOnFirstRead invokes when the encoder first reads
        // frames. The exception filter reads it to decide whether the encoder had started.
        var encoderInitialized = false;

        try
        {
            // On success the method returns at once and no fallback or fallback breadcrumb
            // happens.
            await RunEncoderAsync(adapter, encoderProfile.EncoderOptions, destinationFileName, destinationFileFormat, videoTimeBaseConfig, timeOffset, videoSource, videoFrames, deinterlaceMultiplier, progress, () => encoderInitialized = true, passObserver, cancellationToken);
            return;
        }
        catch (Exception ex) when (ShouldFallBackToSoftware(
            ex, isHardwareEncoder, encoderInitialized))
        {
            // The flag tells the classifier whether the failed codec is an NVENC one.
            var failureReason = EncoderFailureClassifier.Classify(
                ex, hardCodec.Contains("nvenc", StringComparison.OrdinalIgnoreCase));

            // AMF initialization failures are logged and recorded as a breadcrumb
            // only; every other failure is captured in Sentry.
            var isP4ResourceContention = failureReason == EncoderFailureReason.AmfInitFailure;
            // This path only logs at info level and adds a breadcrumb, with no Sentry event. Every
            // other reason goes through ReportHardwareFailure.
            if (isP4ResourceContention)
            {
                var innermostMessage = InnermostMessage(ex);
                Log.Video.Info($"{InstanceDescription}: {innermostMessage}. Encoding with a software encoder instead.");
                SentrySdk.AddBreadcrumb(
                    innermostMessage + ", encoding with software",
                    "video.encoder",
                    data: BuildEncoderFailureBreadcrumbData(adapterIdentity, hardCodec, ex));
            }
            else
            {
                ReportHardwareFailure(ex, adapterIdentity, hardCodec, failureReason);
            }

            // Find a software encoder profile to fall back to.
            var fallbackProfile = _videoEncodingSettingsModel.EncoderProfiles.Items
                .Where(p => p.IsEnabled && !IsHardwareVendorCodec(p.EncoderOptions.VideoAvCodecName))
                .OrderBy(p => p.EncoderOptions.VideoAvCodecName.Contains("h264", StringComparison.OrdinalIgnoreCase) ? 0 : 1)
                .ThenBy(p => p.Priority)
                .FirstOrDefault();

            // With no candidate, the original hardware failure is wrapped as the inner exception
            // and the fallback codec is null.
            if (fallbackProfile == null)
            {
                Log.Video.Error($"No software fallback encoder profile available after hardware encoder '{hardCodec}' failed.");
                throw new VideoEncoderInitializationException(adapterIdentity, hardCodec, null, ex);
            }

            var fallbackCodec = fallbackProfile.EncoderOptions.VideoAvCodecName;
            if (isP4ResourceContention)
            {
                Log.Video.Info($"{InstanceDescription}: Encoding with {fallbackCodec} in place of {hardCodec}");
            }
            else
            {
                Log.Video.Warn($"Hardware encoder {hardCodec} failed — falling back to {fallbackCodec}");
            }

            // Re-tag the current Sentry scope for the fallback codec on the default adapter.
            TagSentryScope(null, fallbackCodec);

            // Resets progress to zero, because the fallback encodes every frame again from the
            // start.
            progress?.Report(0);

            try
            {
                // Passes a null adapter and no start callback. It writes to the same destination
                // file and container format as the failed attempt.
                await RunEncoderAsync(null, fallbackProfile.EncoderOptions, destinationFileName, destinationFileFormat, videoTimeBaseConfig, timeOffset, videoSource, videoFrames, deinterlaceMultiplier, progress, null, passObserver, cancellationToken);
                // Reached only when the fallback encode completed without throwing.
                SentrySdk.AddBreadcrumb(
                    $"Software fallback encoder '{fallbackCodec}' succeeded",
                    "video.encoder",
                    data: new Dictionary<string, string>
                    {
                        ["video.encoder_codec.original"] = hardCodec,
                        ["video.encoder_codec.fallback"] = fallbackCodec,
                    });
            }
            catch (Exception fallbackEx) when (fallbackEx is not OperationCanceledException and not NoVideoFrameEncodedException)
            {
                Log.Video.Error(fallbackEx, $"Software fallback encoder '{fallbackCodec}' also failed.");
                throw new VideoEncoderInitializationException(adapterIdentity, hardCodec, fallbackCodec, ex, fallbackEx);
            }
        }
    }

    private async Task RunEncoderAsync(
        Adapter                     adapter,
        IVideoEncoderOptions        encoderOptions,
        FileInfo                    destinationFileName,
        VideoFileContainerFormat    destinationFileFormat,
        TimeBaseConfig              videoTimeBaseConfig,
        TimeSpan                    timeOffset,
        VideoSource                 videoSource,
        RefArray<IVideoFrame>       videoFrames,
        int                         deinterlaceMultiplier,
        IProgress<double>           progress,
        Action                      onEncoderStarted,
        IEncodePassObserver         passObserver,
        CancellationToken           cancellationToken)
    {
        // The encoder is disposed when this method returns or throws, so each attempt releases its
        // encoder before a fallback creates a new one.
        using var encoder = _videoFramesEncoderFactory.CreateInstance(
            destinationFileName,
            destinationFileFormat,
            new VideoStreamSetup(_videoFramesForInterval.Value.VideoFramesHelper.SourceFormat, videoTimeBaseConfig),
            null,
            encoderOptions,
            videoSource.ImageSettingsTransforms,
            filterChainSettings: _videoEncodingSettingsModel.FilterChainSettings,
            videoFilterProcessingStateModel: _videoFilterProcessingStateModel,
            adapter: adapter);

        // Recorded before any frame is encoded, so it is already set if encoding then fails.
        ColorCorrectionMatrixApplied = encoder.AppliesColorCorrectionMatrix;

        // Progress is reported against output frames. For example, 300 source frames with
        // double-rate deinterlacing gives 600, so frame 150 reports 0.25.
        var framesToEncode = videoFrames.Length * deinterlaceMultiplier;
        // With no progress sink, the encoder gets a null frame-progress reporter.
        IProgress<int> encodeFrameProgress = progress != null
            ? new SynchronousProgress<int>(frameNum => progress.Report(frameNum / (double)framesToEncode))
            : null;

        // The frame sequence is lazy, so onEncoderStarted fires only when the encoder begins
        // enumerating frames, not when this call is made.
        await encoder.EncodeFramesAsync(ShareOnFirstRead(videoFrames, onEncoderStarted), timeOffset, encodeFrameProgress, passObserver, cancellationToken);
    }
}
