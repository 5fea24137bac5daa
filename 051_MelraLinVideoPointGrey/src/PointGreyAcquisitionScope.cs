/*
 * Sets up and runs frame acquisition for one PointGrey camera. The constructor chooses a timestamp
 * strategy from the interface type and model name, then chooses callback or poll acquisition from
 * the source settings. Configure writes the Format7, embedded-info, buffering and GigE settings,
 * and only then is acquisition started. Both acquisition modes hand each raw image to
 * HandleNewFrame. That method skips warm-up frames, counts drops from the embedded frame counter,
 * and wraps the image without copying before passing a VideoFrame to the buffer pool. If
 * construction fails, the scope disposes itself and rethrows.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Common;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.PointGrey.Error;
using MelraLin.Video.PointGrey.Interop;
using static MelraLin.Video.PointGrey.Interop.FlyCapture2_C;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Extensions;
using Log = MotionCatalyst.Logging.Log;
using NativeImage = MelraLin.Video.Core.NativeImage;
using IVideoFrame = MelraLin.Video.Core.IVideoFrame;
using InterlaceOptions = MelraLin.Video.Core.InterlaceOptions;
using PixelFormat = MelraLin.Video.PointGrey.Interop.fc2PixelFormat;
using TelnoRen.Utilities.Time;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using MelraLin.Collect.Core.Video;
using MelraLin.Utils;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;

#pragma warning disable CA1062 // Validate arguments of public methods

namespace MelraLin.Video.PointGrey;


public sealed partial class PointGreyAcquisitionScope : ICameraAcquisitionScope, IDisposable
{
    /// <summary>
    /// Either AcquisitionCallback or AcquisitionPoll, fixed in the constructor.
    /// </summary>
    readonly IAcquisition _acquisition;
    readonly Ref<IPrecisionClock> _clock;
    /// <summary>
    /// Configure sets it, and its final state is what the camera reports after the read-back.
    /// </summary>
    fc2EmbeddedImageInfo _embeddedInfo;
    readonly PointGreyContextHandle _pContext;
    /// <summary>
    /// Drop counting starts only once a frame's clock time is more than 500 ms past this value.
    /// </summary>
    readonly TimeSpan _startTime;
    readonly Common.ITimeStampingStrategy<fc2TimeStamp> _timestampStrategy;
    readonly VideoSourcePointGrey _videoSource;
    readonly Ref<IVideoBufferPool> _videoBufferPool;

    bool _isDisposed;
    /// <summary>
    /// Null until the first delivered frame; while null, no drop check is made.
    /// </summary>
    uint? _lastFrameCounter;

    /// <summary>
    /// The configuration as applied; its numBuffers sets the warm-up length in HandleNewFrame.
    /// </summary>
    fc2Config _config;
    /// <summary>
    /// Counts every non-empty frame, including skipped warm-up frames.
    /// </summary>
    int _internalFrameCounter;

    public unsafe PointGreyAcquisitionScope(PointGreyContextHandle pContext, PointGreyGigEContextHandle pContextGigE,
        TimeSpan bufferingTime,
        IPrecisionClockFactory clockFactory,
        Ref<IVideoBufferPool> videoBufferPoolRef, PointGreyOpenScope openScope,
        VideoSourcePointGrey videoSource)
    {

        ArgumentNullException.ThrowIfNull(pContextGigE);
        ArgumentNullException.ThrowIfNull(openScope);


        _pContext = pContext ?? throw new ArgumentNullException(nameof(pContext));
        _videoBufferPool = videoBufferPoolRef;
        _videoSource = videoSource ?? throw new ArgumentNullException(nameof(videoSource));
        // The scope owns the clock; each acquisition receives a share of it.
        _clock = clockFactory.CreateClock(highPrecision: true).Own();

        var cameraInfo = openScope.CameraInfo;

        switch (cameraInfo.interfaceType)
        {
            case fc2InterfaceType.FC2_INTERFACE_IEEE1394:
            case fc2InterfaceType.FC2_INTERFACE_USB_2:
            case fc2InterfaceType.FC2_INTERFACE_USB_3:
            {
                var modelName = Marshal.PtrToStringAnsi(
                    new IntPtr(cameraInfo.modelName));
                // USB and IEEE1394 cameras whose model name contains this text are timestamped
                // with system time on receipt. All other cameras on these interfaces read the time
                // from the camera.
                if (modelName is not null && modelName.Contains("FRefly MV"))
                {
                    _timestampStrategy =
                        new Common.SystemTimeWhenFrameReceivedTimestampStrategy<fc2TimeStamp>();
                }
                else
                {
                    _timestampStrategy =
                        new PointGreyReadTimeFromCameraTimestampStrategy(Clock, _pContext, pContextGigE,
                            cameraInfo);
                }

                break;
            }
            // GigE cameras are always timestamped when the frame is received.
            case fc2InterfaceType.FC2_INTERFACE_GIGE:
                _timestampStrategy =
                    new Common.SystemTimeWhenFrameReceivedTimestampStrategy<fc2TimeStamp>();
                break;
            case fc2InterfaceType.FC2_INTERFACE_UNKNOWN:
            default:
                throw new ArgumentOutOfRangeException();
        }

        // Both modes receive HandleNewFrame as a delegate stored in a field, which keeps it
        // reachable while capture runs.
        if (videoSource.SettingsPointGrey.UseCallbackAcquisition2)
        {
            _acquisition = new AcquisitionCallback(_pContext, _timestampStrategy, _clock.Share(), HandleNewFrame);
        }
        else
        {
            _acquisition = new AcquisitionPoll(_pContext, _timestampStrategy, _clock.Share(), videoBufferPoolRef, HandleNewFrame);
        }

        Log.Video.Debug("Restoring settings from channel 1");
        try
        {
            // Configure must finish before Start. It calls _acquisition.SetConfig and applies the
            // camera configuration that capture then uses.
            Configure(pContextGigE, bufferingTime, openScope, cameraInfo);

            _startTime = _acquisition.Start();
        }
        catch (Exception e)
        {
            Log.Video.Warn(e);
            // Tears down the partly built scope. A failure here is only logged, so the bare throw
            // rethrows the original exception.
            try
            {
                Dispose(true);
            }
            catch (Exception ex)
            {
                Log.Video.Error(ex, "");
            }

            throw;
        }
    }

    /// <summary>
    /// The order matters. The settings are restored from channel 1 and the supported formats read.
    /// Format7 is then written, embedded info enabled, and the capture config set. The buffer pool
    /// is resized last, with GigE packet resend enabled only on GigE cameras.
    /// </summary>
    unsafe void Configure(PointGreyGigEContextHandle pContextGigE, TimeSpan bufferingTime, PointGreyOpenScope openScope, fc2CameraInfo cameraInfo)
    {
        //Restore the Format7 settings from channel 1
        //http://softwareservices.ptgrey.com/FlyCapture/latest/Default.htm#Cameras/TechRef/Settings.html%3FTocPath%3DTechnical%2520Application%2520Notes%7CConfigure%2520camera%7C_____11
        //http://softwareservices.ptgrey.com/FlyCapture/latest/Default.htm#Cameras/TechRef/Loading.html
        var ret = FlyCapture2_C.fc2RestoreFromMemoryChannel(_pContext, channel: 1);
        PointGreyError.ThrowExceptionForError(ret);

        //Read back the Format7 settings to determine the pixel format used in channel 1.
        fc2Format7Info fc2Format7Info = default;
        int bIsValid1 = 0;
        ret = FlyCapture2_C.fc2GetFormat7Info(_pContext, &fc2Format7Info, &bIsValid1);
        PointGreyError.ThrowExceptionForError(ret);

        // The bit field is cast to the flag enum and split into single flags; at least one of RAW8
        // or MONO8 must be present.
        var pixelFormats = ((PixelFormat)fc2Format7Info.pixelFormatBitField).GetFlags();
        if (!(pixelFormats.Contains(PixelFormat.FC2_PIXEL_FORMAT_RAW8) ||
              pixelFormats.Contains(PixelFormat.FC2_PIXEL_FORMAT_MONO8)))
        {
            throw new NotSupportedException("Camera does not support RAW8/MONO8 pixel formats")
                .AddData(pixelFormats, nameof(pixelFormats));
        }

        // Color cameras (isColorCamera == 1) get RAW8, which IsBayerFormat treats as Bayer; all
        // others get MONO8.
        var pixelFormat = cameraInfo.isColorCamera == 1 ? PixelFormat.FC2_PIXEL_FORMAT_RAW8 : PixelFormat.FC2_PIXEL_FORMAT_MONO8;

        fc2Format7ImageSettings fc2Format7ImageSettings;
        fc2Format7PacketInfo camFormat7PacketInfo = default;
        int valid2;
        uint packetSize = 0;
        float percentage = 0;

        // On success this fills the current image settings and packetSize; its result is
        // deliberately not thrown.
        ret = FlyCapture2_C.fc2GetFormat7Configuration(_pContext, &fc2Format7ImageSettings, &packetSize, &percentage);

        if (ret != fc2Error.FC2_ERROR_OK)
        {
            // If reading fails, the camera falls back to the full sensor at offset 0, and
            // packetSize stays 0.
            fc2Format7ImageSettings = new fc2Format7ImageSettings
            {
                offsetX = 0,
                offsetY = 0,
                pixelFormat = pixelFormat,
                mode = fc2Mode.FC2_MODE_0,
                width = fc2Format7Info.maxWidth,
                height = fc2Format7Info.maxHeight
            };
        }

        var height = fc2Format7ImageSettings.height - (fc2Format7ImageSettings.height % 4); // hardware forces width & height to be divisible by 4, but AttachFile1 image sink will not accept image whose data size is not a multiple of 4.  
        // Width is rounded down the same way, e.g. 1282 - 1282 % 4 = 1280; values already
        // divisible by 4 stay unchanged.
        var width = fc2Format7ImageSettings.width - (fc2Format7ImageSettings.width % 4);

        // Rebuilt from the current offsets, but with the chosen pixel format, mode 0 and the
        // rounded size.
        fc2Format7ImageSettings = new fc2Format7ImageSettings
        {
            offsetX = fc2Format7ImageSettings.offsetX,
            offsetY = fc2Format7ImageSettings.offsetY,
            pixelFormat = pixelFormat,
            mode = fc2Mode.FC2_MODE_0,
            width = width,
            height = height
        };

        ret = FlyCapture2_C.fc2ValidateFormat7Settings(_pContext, &fc2Format7ImageSettings, &valid2, &camFormat7PacketInfo);
        PointGreyError.ThrowExceptionForError(ret);

        // A successful call can still report the settings as invalid, which is treated as an
        // error.
        if (valid2 == 0)
        {
            throw new VideoExceptionPointGrey(ret, "Format 7 settings are not valid for camera");
        }

        ret = FlyCapture2_C.fc2SetFormat7ConfigurationPacket(_pContext, &fc2Format7ImageSettings, packetSize);
        PointGreyError.ThrowExceptionForError(ret);

        //image info embedded
        _embeddedInfo = default;
        ret = FlyCapture2_C.fc2GetEmbeddedImageInfo(_pContext, ref _embeddedInfo);
        PointGreyError.ThrowExceptionForError(ret);

        // Timestamp, shutter, exposure and frame counter are turned on. HandleNewFrame reads the
        // frame counter and shutter values from each image's metadata.
        _embeddedInfo = SetEmbeddedInfo(_embeddedInfo);

        ret = FlyCapture2_C.fc2SetEmbeddedImageInfo(_pContext, ref _embeddedInfo);
        PointGreyError.ThrowExceptionForError(ret);

        //Verify embedded image information has been enabled.
        ret = FlyCapture2_C.fc2GetEmbeddedImageInfo(_pContext, ref _embeddedInfo);
        PointGreyError.ThrowExceptionForError(ret);

        var maxFps = openScope.GetMaxFrameRate();

        var config = default(fc2Config);
        ret = FlyCapture2_C.fc2GetConfiguration(_pContext, &config);
        PointGreyError.ThrowExceptionForError(ret);
        //https://pointgreydata.blob.core.windows.net/flycapture2/FlyCapture2_SDK_Users_Guide.pdf#page=19
        config.numBuffers = (uint)(maxFps / 2).Clamp(10, 32);// was 24 - could require too much buffer space
        // meaning it, will hold that many images internally if retrieveBuffer is not called immediately!
        // better to do it yourself inside high speed callback! or retrieve it in a thread
        
        config.grabMode = fc2GrabMode.FC2_BUFFER_FRAMES;
        config.grabTimeout = -1; // FlyCapture2_C.FC2_TIMEOUT_INFINITE;

        config.highPerformanceRetrieveBuffer = 1; //don't copy!

        // Lets the chosen acquisition adjust the config before it is written to the camera.
        config = _acquisition.SetConfig(config);

        ret = FlyCapture2_C.fc2SetConfiguration(_pContext, &config);
        PointGreyError.ThrowExceptionForError(ret);
        _config = config;

        // The buffer count below needs a positive, finite rate.
        if (maxFps <= 0 || Double.IsInfinity(maxFps))
        {
            throw new InvalidOperationException("maxFps is " + maxFps);
        }
        // Frames needed to cover the buffering time, rounded up, e.g. 60 fps × 2.5 s = 150. The
        // pool must implement IVideoBufferPoolCopyingConstSize, or the cast throws.
        var bufferCount = (uint)Math.Ceiling(maxFps * bufferingTime.TotalSeconds);
        ((IVideoBufferPoolCopyingConstSize)_videoBufferPool.Value).Resize(bufferCount);

        //https://pointgreydata.blob.core.windows.net/flycapture2/FlyCapture2_SDK_Users_Guide.pdf#page=70
        if (cameraInfo.interfaceType == fc2InterfaceType.FC2_INTERFACE_GIGE)
        {
            // GigE only: read the GigE config, turn on packet resend, and write it back.
            fc2GigEConfig fc2GetGigEConfig;
            ret = FlyCapture2_C.fc2GetGigEConfig(pContextGigE, &fc2GetGigEConfig);
            PointGreyError.ThrowExceptionForError(ret);

            fc2GetGigEConfig.enablePacketResend = 1;

            ret = FlyCapture2_C.fc2SetGigEConfig(pContextGigE, &fc2GetGigEConfig);
            PointGreyError.ThrowExceptionForError(ret);
        }

        
    }


    ~PointGreyAcquisitionScope() => Dispose(false);

    public IPrecisionClock Clock => _clock.Value;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Takes the struct by value and returns the modified copy. Exactly four fields are turned on
    /// and all others off.
    /// </summary>
    static fc2EmbeddedImageInfo SetEmbeddedInfo(fc2EmbeddedImageInfo embeddedInfo)
    {
        embeddedInfo.timestamp.onOff = 1;
        embeddedInfo.gain.onOff = 0;
        embeddedInfo.shutter.onOff = 1;
        embeddedInfo.brightness.onOff = 0;
        embeddedInfo.exposure.onOff = 1;
        embeddedInfo.whiteBalance.onOff = 0;
        embeddedInfo.frameCounter.onOff = 1;
        embeddedInfo.strobePattern.onOff = 0;
        embeddedInfo.GPIOPinState.onOff = 0;
        embeddedInfo.ROIPosition.onOff = 0;
        return embeddedInfo;
    }

    unsafe void HandleNewFrame(fc2Image* img, TimeSpan clockTime)
    {
        // Empty images are ignored without being counted as dropped.
        if (img->dataSize == 0 || (nuint)(nint)img->pData == 0)
        {
            return;
        }

        // Postfix increment: frames are skipped while the old count is at most numBuffers × 2.
        // With numBuffers 32, counts 0..64 are skipped, which is 65 frames. Skipped frames never
        // set _lastFrameCounter.
        if (_internalFrameCounter++ <= _config.numBuffers*2)
        {
            return;
        }

        fc2ImageMetadata fc2ImageMetadata = default;
        var ret = FlyCapture2_C.fc2GetImageMetadata(img, &fc2ImageMetadata);
        PointGreyError.ThrowExceptionForError(ret);

        var timeStamp = FlyCapture2_C.fc2GetImageTimeStamp(img);

        // The strategy combines the camera timestamp and the clock reading into the frame's time.
        var frameTime = _timestampStrategy.GetFrameTime(timeStamp, clockTime);

        if (clockTime > _startTime + 500.ms() && _lastFrameCounter != null)
        {
            // For example, previous counter 97 and current 100 give 100 - 98 = 2 dropped frames.
            var diff = fc2ImageMetadata.embeddedFrameCounter - (_lastFrameCounter.Value + 1);
            if (diff > 0)
            {
                _videoBufferPool.Value.FramesDropped(diff);
            }
        }

        // Updated on every delivered frame, including those inside the 500 ms grace period.
        _lastFrameCounter = fc2ImageMetadata.embeddedFrameCounter;

        ImagePixelFormatEnum responseFormatEnum;
        // A Bayer image without a tile pattern cannot be interpreted, so it is counted as one
        // dropped frame.
        if (img->IsBayerFormat() && img->bayerFormat == fc2BayerTileFormat.FC2_BT_NONE)
        {
            _videoBufferPool.Value.FramesDropped(1);
            return;
        }
        responseFormatEnum = PointGreyPixelFormatHelper
            .GetPointGreyImagePixelFormat(*img);

        // Wraps the image's own data pointer without copying, with a cached full-range BT709 media
        // type. The using releases this owner when the method ends, while the frame holds its own
        // share.
        using var pgImage = new PointGreyNativeImage(
            ImageMediaType.Cache.CreateCached(new ImageFormat(responseFormatEnum, MelraLin.MotionCatalyst.DomainModel.Video.ColorRange.Full, MelraLin.MotionCatalyst.DomainModel.Video.ColorSpace.Bt709), new Size((int)img->cols, (int)img->rows)),
            *img).Own();

        var exposureTime = frameTime;
        var shutterTime = TimeSpan.Zero;
        // Each unit of embeddedShutter adds 100 ticks (10 µs); for example, 500 gives 5 ms after
        // frameTime. Zero leaves shutterTime at TimeSpan.Zero.
        if (fc2ImageMetadata.embeddedShutter > 0)
        {
            var shutterTimeMicro = TimeSpan.FromTicks(100 * fc2ImageMetadata.embeddedShutter);
            shutterTime = frameTime + shutterTimeMicro;
        }

        try
        {
            var frame = new Common.VideoFrame(
                pgImage.ShareCast<NativeImage>(),
                exposureTime,
                shutterTime,
                _videoSource.ImageSettingsTransforms,
                default(InterlaceOptions));
            // The wrapped data is valid only during this call: poll mode destroys the image right
            // after the handler returns.
            _videoBufferPool.Value.FrameReceived(frame.Own<IVideoFrame>(), canDelayCopy: false);
        }
        catch (ReferenceCounterDisposedException)
        {
            // Frames arriving during disposal or after the pool has closed are dropped silently.
            return;
        }
        catch (Common.Buffering.VideoBufferPoolClosedException)
        {
            return;
        }
    }

    /// <summary>
    /// GC would collect if this is anoynmous because no one else holds the delegate!
    /// </summary>
    public unsafe delegate void ReceivedFrameDelegate(fc2Image* img, TimeSpan time);
}

/// <summary>
/// Non copying implementation of a Point Grey image as a <see cref="NativeImage1"/>.
/// </summary>
internal sealed class PointGreyNativeImage : NativeImage1
{
    /// <summary>
    /// Passes the image's data pointer and size, its stride, and its size and pixel format with
    /// alignment 1 to the base. The struct arrives by value, but pData still points into the
    /// camera's buffer.
    /// </summary>
    public unsafe PointGreyNativeImage(ImageMediaType mediaType, fc2Image img)
        : base(mediaType,
            new NativeBufferDummy((IntPtr)img.pData, img.dataSize),
            (int)img.stride,
            new(new Size((int)img.cols, (int)img.rows), PointGreyPixelFormatHelper.GetPointGreyImagePixelFormat(img), Align : 1))
    {
        PixelFormat = PointGreyPixelFormatHelper.GetPointGreyImagePixelFormat(img);
    }

    public ImagePixelFormatEnum PixelFormat { get; }
}
