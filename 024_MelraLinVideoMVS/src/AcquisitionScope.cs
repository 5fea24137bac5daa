using System;
using System.Threading;
using MelraLin.Collect.Core.Sync;
using MelraLin.Collect.Core.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Video.Common;
using MelraLin.Video.Common.Buffering;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.MVS.SDK;
using MotionCatalyst.Logging;
using MvCamCtrl.NET;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;
using static MelraLin.Video.MVS.SDK.CustomSDK;
using NativeImageSize = MelraLin.Video.Core.NativeImageSize;
using IVideoFrame = MelraLin.Video.Core.IVideoFrame;
using InterlaceOptions = MelraLin.Video.Core.InterlaceOptions;

namespace MelraLin.Video.MVS;


public sealed partial class AcquisitionScope : ICameraAcquisitionScope, IDisposable
{
    readonly MyCamera.MV_CC_DEVICE_INFO _deviceInfo;
    readonly MyCamera _camera;
    readonly Ref<IPrecisionClock> _clock;
    readonly Ref<IVideoBufferPool> _videoBufferPoolRef;
    readonly VideoSourceMVS _videoSource;
    readonly Lock _syncRoot = new();
    bool _isDisposed;
    readonly ISCLogger _logger;
    readonly TimestampStrategy _timestampStrategy;
    ulong? _lastFrameNum;
    long _incompleteFrames;
    readonly FrameTimestampGapEstimator? _timestampGapEstimator;
    long _uncorroboratedCounterSkips;
    volatile bool _stopThread;
    readonly Thread _acquisitionThread;
    readonly AcquisitionStartHandshake _startHandshake = new();
    readonly LockedNodeRecovery _lockedNodeRecovery;
    readonly ImageMediaType _imageMediaType;
    readonly FrameRelease _releaseFrame;

    // Logs and accounts for a frame that was skipped as incomplete.
    readonly Action<MV_FRAME_OUT_INFO_EX> _logIncompleteFrame;
    
    internal static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(10);

    // Once this bound for the start call passes, the camera is assumed dead and the
    // abandoned thread runs without supervision until the SDK gives up on it.
    internal static readonly TimeSpan AbandonedThreadJoinTimeout = TimeSpan.FromSeconds(10);

    public AcquisitionScope(VideoSourceIdentifier id, MyCamera.MV_CC_DEVICE_INFO deviceInfo, OpenScope openScope, MyCamera camera, Ref<IVideoBufferPool> videoBufferPoolRef, IPrecisionClockFactory clockFactory, VideoSourceMVS videoSource, TimeSpan bufferDuration)
    {
        ArgumentNullException.ThrowIfNull(clockFactory);
        _logger = Log.Video.CreatePrefixedLogger(id.ToString());
        _deviceInfo = deviceInfo;
        _camera = camera ?? throw new ArgumentNullException(nameof(camera));
        _videoBufferPoolRef = videoBufferPoolRef;
        _videoSource = videoSource ?? throw new ArgumentNullException(nameof(videoSource));
        _lockedNodeRecovery = new LockedNodeRecovery(ReleaseStaleStream);
        _releaseFrame = (ref MV_FRAME_OUT f) => CustomSDK.MV_CC_FreeImageBuffer(_camera.GetCameraHandle(), ref f);
        _logIncompleteFrame = info => OnFrameSkipped(in info);

        var pixelFormat = SetPixelFormat();
        SetImageEmbeddedData(camera);
        DisableOnboardCcm(camera);

        var maxFrameRate = openScope.GetMaxFrameRate();

        // The count of buffered frames covers bufferDuration at the maximum rate. For example, 200
        // fps over 1.5 s gives 300 frames, rounded up.
        var bufferFrames = (uint)Math.Ceiling(maxFrameRate * bufferDuration.TotalSeconds);
        switch (videoBufferPoolRef.Value)
        {
            case IVideoBufferPoolZeroCopy bufferPool:
                // NativeImageMVS
                Log.Video.Debug("Using zero-copy buffering");
                bufferPool.ResizePoolSize(bufferFrames);
                
                break;
            case IVideoBufferPoolCopyingConstSize bufferPool:
            {
                // NativeImageFromBuffer
                bufferPool.Resize(bufferFrames);
                MyCamera.MVCC_INTVALUE_EX param = default;
                VideoExceptionMVS.ThrowIfError(_camera.MV_CC_GetIntValueEx_NET("Width", ref param), nameof(_camera.MV_CC_GetIntValueEx_NET));
                MyCamera.MVCC_INTVALUE_EX param2 = default;
                VideoExceptionMVS.ThrowIfError(_camera.MV_CC_GetIntValueEx_NET("Height", ref param2), nameof(_camera.MV_CC_GetIntValueEx_NET));
                var format = new ImageFormat(
                    pixelFormat,
                    MelraLin.MotionCatalyst.DomainModel.Video.ColorRange.Full,
                    MelraLin.MotionCatalyst.DomainModel.Video.ColorSpace.BT709);
                _imageMediaType = ImageMediaType.Cache.CreateCached(
                    format,
                    new Size((int)param.nCurValue, (int)param2.nCurValue));
                var imageDef = new NativeImageDef(
                    _imageMediaType,
                    new NativeImageSize(new Size((int)param.nCurValue, (int)param2.nCurValue), pixelFormat, 1));
                bufferPool.PreAllocate(imageDef);
                break;
            }
            default:
                throw new ArgumentOutOfRangeException(nameof(videoBufferPoolRef.Value));
        }
        
        SetGrabStrategy(camera, videoSource, maxFrameRate, bufferFrames);
        SetEthernetParameters(openScope);
        // The clock and timestamp strategy are created only after every camera node has been
        // written. BeforeStartCapture must run before the acquisition thread calls StartGrabbing.
        _clock = clockFactory.CreateClock(true).Own();
        _timestampStrategy = new TimestampStrategy(_clock.Share(), _camera, openScope);
        _timestampStrategy.BeforeStartCapture();
        // With no usable frame rate there is no expected frame interval. Every counter skip is
        // then counted as dropped.
        _timestampGapEstimator = maxFrameRate > 0
            ? new FrameTimestampGapEstimator(TimeSpan.FromSeconds(1.0 / maxFrameRate))
            : null;

        _acquisitionThread = new Thread(GrabImages)
        {
            Name = $"Acquisition: {id}",
            Priority = ThreadPriority.AboveNormal
        };
        _acquisitionThread.Start();

        // Block the caller until the camera has actually started streaming.
        if (!_startHandshake.WaitForStart(StartTimeout))
        {
            // The start call is blocked in the SDK. StopGrabbing waits on that same call,
            // so it cannot be cancelled from here; the thread stops the stream itself when
            // the call returns.
            _stopThread = true;
            if (!_acquisitionThread.Join(AbandonedThreadJoinTimeout))
                _logger.Error("Acquisition thread is still blocked in the SDK start call; it stops the stream itself when the call returns");

            throw new TimeoutException("Camera acquisition thread failed to start within timeout");
        }
    }

    // The TLParamsLocked segment cannot be validated, so the camera cannot tell a segment
    // written by a previous raw-SDK process from our own.
    void ReleaseStaleStream()
    {
        // The three return codes are only logged. The locked write is retried whatever these calls
        // return.
        var stopGrabbingRet = _camera.MV_CC_StopGrabbing_NET();
        var acquisitionStopRet = _camera.MV_CC_SetCommandValue_NET("AcquisitionStop");
        var relockRet = _camera.MV_CC_SetIntValueEx_NET("TLParamsLocked", 0);
        _logger.Warn($"A camera node was locked during start, so the camera is probably still streaming from an earlier start. " +
                     $"Stopped the stream and retrying the write (StopGrabbing=0x{stopGrabbingRet:X8}, AcquisitionStop=0x{acquisitionStopRet:X8}, TLParamsLocked=0x{relockRet:X8}).");
    }

    void SetGrabStrategy(MyCamera camera, VideoSourceMVS videoSource, double maxFrameRate, uint bufferFrames)
    {
        var strategy = videoSource.SettingsMVS.UseBufferingGrabStrategy
            ? MyCamera.MV_GRAB_STRATEGY.MV_GrabStrategy_LatestImages
            : MyCamera.MV_GRAB_STRATEGY.MV_GrabStrategy_OneByOne;
        VideoExceptionMVS.ThrowIfError(camera.MV_CC_SetGrabStrategy_NET(strategy), nameof(camera.MV_CC_SetGrabStrategy_NET));

        if (strategy != MyCamera.MV_GRAB_STRATEGY.MV_GrabStrategy_LatestImages)
            return;
        
        uint bufferSize;
        if (videoSource.SettingsMVS.UseZeroCopyBuffering2)
        {
            // The buffer pool plus a tenth of a second of frames - NativeImageMVS is zero copy so the pool size is irrelevant except for not freeing the NativeImage buffer as it must be pinned during copying to NativeImageFromBuffer
            var frameDuration = maxFrameRate / 10;
            // Example at 200 fps with 300 pooled frames: 300 + 20 = 320 SDK nodes.
            bufferSize = (uint)(bufferFrames + frameDuration);
        }
        else if (videoSource.SettingsMVS.OverrideOutputQueueSizeEnable)
        {
            bufferSize = videoSource.SettingsMVS.OverrideOutputQueueSize;
        }
        else
        {
            // Use a tenth of a second of frames as a default for the output queue size, but at least 10 frames
            bufferSize = (uint)Math.Max(10, maxFrameRate / 10);
        }
            
        // The node count and the output queue are both set to the same size.
        VideoExceptionMVS.ThrowIfError(camera.MV_CC_SetImageNodeNum_NET(bufferSize), nameof(camera.MV_CC_SetImageNodeNum_NET));
        VideoExceptionMVS.ThrowIfError(camera.MV_CC_SetOutputQueueSize_NET(bufferSize), nameof(camera.MV_CC_SetOutputQueueSize_NET));
    }

    void SetImageEmbeddedData(MyCamera camera)
    {
        switch (_deviceInfo.nTLayerType)
        {
            // GigE
            case MyCamera.MV_GIGE_DEVICE:
                {
                    // start the stream with the chunk schema released: a locked write at the
                    // device is answered MV_E_ACCESS.
                    VideoExceptionMVS.ThrowIfError(_lockedNodeRecovery.Write(() => camera.MV_CC_SetBoolValue_NET("ChunkModeActive", true)), nameof(camera.MV_CC_SetBoolValue_NET));
                    foreach (var chunk in new[] { "Timestamp", "Framecounter", "Exposure" })
                    {
                        VideoExceptionMVS.ThrowIfError(_lockedNodeRecovery.Write(() => camera.MV_CC_SetEnumValueByString_NET("ChunkSelector", chunk)), nameof(camera.MV_CC_SetEnumValueByString_NET));
                        VideoExceptionMVS.ThrowIfError(_lockedNodeRecovery.Write(() => camera.MV_CC_SetBoolValue_NET("ChunkEnable", true)), nameof(camera.MV_CC_SetBoolValue_NET));
                    }
                }
                break;
            
            // USB
            case MyCamera.MV_USB_DEVICE:
                {
                    // Not every camera implements the legacy FrameSpecInfoSelector node;
                    // FrameSpecInfoInq_Bit reports whether it does. Absence is not a failure:
                    // the embedded info then comes from the SDK's frame-info struct.
                    MyCamera.MVCC_INTVALUE_EX inquiry = default;
                    int inquiryRet = camera.MV_CC_GetIntValueEx_NET("FrameSpecInfoInq_Bit", ref inquiry);
                    // A failed read and a value of 0 are treated the same way, so the node is
                    // skipped without an error.
                    if (inquiryRet != MyCamera.MV_OK || inquiry.nCurValue == 0)
                    {
                        Log.Video.Info($"Camera does not implement legacy FrameSpecInfo (inq=0x{inquiryRet:X8}, val={inquiry.nCurValue}); embedded info comes from SDK frame-info struct directly.");
                        break;
                    }

                    foreach (var frameSpecInfo in new[] { "Timestamp", "Exposure", "Framecounter" })
                    {
                        VideoExceptionMVS.ThrowIfError(_lockedNodeRecovery.Write(() => camera.MV_CC_SetEnumValueByString_NET("FrameSpecInfoSelector", frameSpecInfo)), "MV_CC_SetEnumValueByString_NET FrameSpecInfoSelector=" + frameSpecInfo);
                        VideoExceptionMVS.ThrowIfError(_lockedNodeRecovery.Write(() => camera.MV_CC_SetBoolValue_NET("FrameSpecInfo", true)), "MV_CC_SetBoolValue_NET FrameSpecInfo for " + frameSpecInfo);
                    }
                }
                break;
            
            default:
                throw new ArgumentOutOfRangeException().AddData(_deviceInfo.nTLayerType, "_deviceInfo.nTLayerType");
        }
    }

    void DisableOnboardCcm(MyCamera camera)
    {
        // Device-level CCM stacks on top of host-side CCM when enabled, effectively double-correcting.
        // Best-effort: some cameras don't expose the node.
        var ret = camera.MV_CC_SetBoolValue_NET("CCMEnable", false);
        if (ret != MyCamera.MV_OK)
            Log.Video.Info($"Could not set CCMEnable=false (ret=0x{ret:X8}); on-camera CCM state left unchanged.");
    }

    void GrabImages()
    {
        try
        {
            var ret = _camera.MV_CC_StartGrabbing_NET();
            VideoExceptionMVS.ThrowIfError(ret, nameof(_camera.MV_CC_StartGrabbing_NET));
            // If the caller has already given up by the time the start call returns, the loop
            // never starts. The finally block then releases the stream.
            if (_startHandshake.Abandoned) 
                return;
            _timestampStrategy.AfterStartCapture();

            // Released only after the grab running on this thread has been confirmed, so a
            // caller that proceeds may tear the stream down safely.
            if (!_startHandshake.TryReportStarted())
                return;
            
            var outFrame = new MV_FRAME_OUT();
            var cameraHandle = _camera.GetCameraHandle();
            while (!_stopThread)
            {
                // The dispose flag is read under _syncRoot, so that a disposal in progress is
                // never raced by a new wait.
                lock (_syncRoot)
                    if (_isDisposed || _stopThread) return;

                // Bounded at 100 ms so that a stop request is noticed between waits.
                ret = CustomSDK.MV_CC_GetImageBuffer(cameraHandle, ref outFrame, 100);

                // 0x80000107 (GenICam timeout), 0x80000007 (no data) and 0x80000003 (call
                // order, e.g. stop raced the wait): nothing to hand on, so free the buffer
                // and pull again.
                if (ret == unchecked((int)0x80000107) || ret == unchecked((int)0x80000007) || ret == unchecked((int)0x80000003))
                {
                    CustomSDK.MV_CC_FreeImageBuffer(cameraHandle, ref outFrame);
                    continue;
                }

                // Any other error code still frees the buffer before throwing, so the SDK does not
                // keep a node held by this thread.
                if (ret != 0)
                {
                    CustomSDK.MV_CC_FreeImageBuffer(cameraHandle, ref outFrame);
                    VideoExceptionMVS.ThrowIfError(ret, nameof(_camera.MV_CC_GetImageBuffer_NET));
                }
                
                lock (_syncRoot)
                {
                    // This check is repeated after the wait, because a stop or dispose can arrive
                    // during the 100 ms. The buffer that was just taken must then be freed before
                    // returning.
                    if (_isDisposed || _stopThread)
                    {
                        CustomSDK.MV_CC_FreeImageBuffer(cameraHandle, ref outFrame);
                        return;
                    }
                }
                HandleImage(outFrame);
            }
        }
        catch (Exception e)
        {
            ReportAcquisitionFailure(_startHandshake, e);
        }
        finally
        {
            // The grabbing this thread started is still running, so nobody else can
            // understand its state: the camera would stay claimed at the OS level and the
            // next open would block on it, or abort its own grab mid-transfer if it does not.
            if (_startHandshake.Abandoned)
                ReleaseAbandonedStart();
        }
    }

    internal static void ReportAcquisitionFailure(AcquisitionStartHandshake handshake, Exception e)
    {
        // USB transfer failures are logged as warnings. The handshake is told about every failure,
        // so a caller still waiting on the start sees it.
        if (e is VideoExceptionMVS { IsUsbTransferFailure: true })
        {
            Log.Video.Warn(e, "USB transfer to the camera failed in the acquisition thread");
        }
        else
        {
            Log.Video.Error(e, "Error in acquisition thread");
        }

        handshake.ReportFailed(e);
    }

    ImagePixelFormatEnum SetPixelFormat()
    {
        MyCamera.MVCC_ENUMVALUE setting = default;
        VideoExceptionMVS.ThrowIfError(_camera.MV_CC_GetEnumValue_NET("PixelFormat", ref setting), nameof(_camera.MV_CC_GetEnumValue_NET));
        var cameraPixelFormat = (MyCamera.MvGvspPixelType)setting.nCurValue;
        var pixelFormat = NativeImageMVS.GetPixelFormat(cameraPixelFormat);
        _logger.Info($"Using current pixelformat: {cameraPixelFormat} -> {pixelFormat}");
        return pixelFormat;
    }

    void SetEthernetParameters(OpenScope openScope)
    {
        if (_deviceInfo.nTLayerType != MyCamera.MV_GIGE_DEVICE)
            return;
        
        var cachedPacketSize = openScope.GetCachedOptimalPacketSize();
        MyCamera.MVCC_INTVALUE_EX packetSetting = default;
        VideoExceptionMVS.ThrowIfError(_camera.MV_CC_GetIntValueEx_NET("GevSCPSPacketSize", ref packetSetting), nameof(_camera.MV_CC_GetIntValueEx_NET));

        // The packet size is only ever raised to the cached optimum, never lowered.
        if (packetSetting.nCurValue < cachedPacketSize)
        {
            Log.Video.Warn($"Overriding camera packet size to {cachedPacketSize} (was {packetSetting.nCurValue})");
            VideoExceptionMVS.ThrowIfError(_camera.MV_CC_SetIntValueEx_NET("GevSCPSPacketSize", cachedPacketSize), nameof(_camera.MV_CC_SetIntValueEx_NET));
        }
    }

    public IPrecisionClock Clock => _clock.Value;

    internal enum FrameVerdict
    {
        // The frame holds at least the bytes its dimensions and pixel format call for.
        Usable,
        // The dimensions are missing or fewer bytes arrived than they call for.
        Incomplete,
    }

    internal static FrameVerdict ClassifyFrame(in MV_FRAME_OUT_INFO_EX frameInfo)
    {
        if (frameInfo.nWidth == 0 || frameInfo.nHeight == 0)
            return FrameVerdict.Incomplete;

        // The size the frame's width, height and pixel format call for.
        var expectedLength = (long)LineSize(NativeImageMVS.GetPixelFormat(frameInfo.enPixelType), frameInfo.nWidth)
                             * frameInfo.nHeight;
        // The length check is a lower bound. Extra bytes, such as trailing chunk data, still leave
        // the frame usable.
        return frameInfo.nFrameLen >= (ulong)expectedLength
            ? FrameVerdict.Usable
            : FrameVerdict.Incomplete;
    }

    static int LineSize(ImagePixelFormatEnum pixelFormat, int width)
    {
        // Two pixels in three bytes.
        if (pixelFormat is ImagePixelFormatEnum.Yuv411Packed
                        or ImagePixelFormatEnum.BayerGR12Packed
                        or ImagePixelFormatEnum.BayerRG12Packed
                        or ImagePixelFormatEnum.BayerGB12Packed
                        or ImagePixelFormatEnum.BayerBG12Packed)
            return (width + 1) / 2 * 3;

        // Two pixels in four bytes.
        if (pixelFormat is ImagePixelFormatEnum.Yuyv422
                        or ImagePixelFormatEnum.Uyvy422)
            return width * 2;

        return pixelFormat.IsBayerFormat()
            ? pixelFormat.GetBayerLineSize(width)
            : pixelFormat.GetGrayLineSize(width);
    }

    // Frees a buffer grabbed from the SDK.
    internal delegate void FrameRelease(ref MV_FRAME_OUT frame);

    // Returns true when the frame was incomplete; it has then been released and reported.
    internal static bool SkipIfIncomplete(MV_FRAME_OUT frame, FrameRelease release, Action<MV_FRAME_OUT_INFO_EX> onSkipped)
    {
        // Only an Incomplete verdict leads to a skip, so any verdict added later passes through as
        // usable.
        if (ClassifyFrame(frame.stFrameInfo) != FrameVerdict.Incomplete)
            return false;
        
        // The frame info is copied before the release, because onSkipped must not read a buffer
        // that has already been handed back to the SDK.
        var frameInfo = frame.stFrameInfo;
        release(ref frame);
        onSkipped(frameInfo);
        return true;
    }
    
    internal readonly record struct FrameGap(
        ulong RealFrameNum,
        ulong FramesSinceLast,
        bool Wrapped,
        ulong FramesDropped,
        ulong IgnoredCounterSkips);

    // A counter skip only counts as dropped frames as far as the camera timestamps also
    // show missing frames; without an estimate from the estimator the whole skip counts.
    internal static ulong AccountForSkippedFrame(
        ref ulong? lastFrameNum,
        FrameTimestampGapEstimator? estimator,
        ulong frameCounterMaxValue,
        ulong frameNumber,
        TimeSpan cameraTime)
    {
        // The estimator is fed even for the first frame, so its previous timestamp stays in step
        // with the frame stream.
        var missingFrames = estimator?.Observe(cameraTime);
        if (lastFrameNum is null)
        {
            // The first frame seen only seeds the counter. It is not counted as dropped, even
            // though it was incomplete.
            lastFrameNum = frameNumber;
            return 0;
        }

        var gap = AssessGap(lastFrameNum, frameNumber, frameCounterMaxValue, missingFrames);
        lastFrameNum = gap.RealFrameNum;
        // The + 1 counts the incomplete frame itself, which is discarded, on top of any frames the
        // counter says were missed before it.
        return gap.FramesDropped + 1;
    }
    
    /// <summary>
    /// Turns a raw frame counter into a running frame number that keeps growing across counter
    /// wraps, and splits any skip into dropped frames and skips the timestamps do not confirm. With
    /// no previous frame the current raw value is taken as is and nothing counts as skipped.
    /// </summary>
    internal static FrameGap AssessGap(ulong? lastFrameNum, ulong currentFrameNum, ulong frameCounterMaxValue, long? roomForMissingFrames)
    {
        if (lastFrameNum is not { } lastNum)
            return new FrameGap(currentFrameNum, 0, false, 0, 0);

        // Calculate the last raw frame number within the wrap period
        var lastRawInWrap = lastNum % (frameCounterMaxValue + 1);
        
        // Detect wrap: if current raw is much less than last raw, it wrapped
        var wrapped = currentFrameNum < lastRawInWrap && 
                      (lastRawInWrap - currentFrameNum) > (frameCounterMaxValue / 2);
        
        ulong realFrameNum;
        if (wrapped)
        {
            // Wrapped: calculate how many frames passed total
            // Frames from lastNum to end of wrap period + frames after wrap to current
            realFrameNum = (lastNum - lastRawInWrap) + (frameCounterMaxValue + 1) + currentFrameNum;
        }
        else
        {
            // Example without a wrap: last 131070 (raw 65534), current raw 65535. The result is
            // 65536 + 65535 = 131071.
            realFrameNum = (lastNum - lastRawInWrap) + currentFrameNum;
        }
        
        // If new frame number is less than or equal to last, something is wrong, but don't increment
        if (realFrameNum <= lastNum)
            return new FrameGap(realFrameNum, 0, wrapped, 0, 0);
        
        // Calculate frames since last (including any skipped frames)
        var framesSinceLast = realFrameNum - lastNum;
        // In the wrap example, framesSinceLast is 4, so 3 counter values were skipped.
        var framesSkipped = framesSinceLast - 1;
        // Drops are capped by the room the timestamps leave, and a negative room counts as 0. With
        // 3 skipped and room 1, FramesDropped is 1 and IgnoredCounterSkips is 2. With no estimate,
        // all 3 count as dropped.
        var framesDropped = roomForMissingFrames is { } room
            ? Math.Min(framesSkipped, (ulong)Math.Max(0L, room))
            : framesSkipped;
        return new FrameGap(realFrameNum, framesSinceLast, wrapped, framesDropped, framesSkipped - framesDropped);
    }
    
    void OnFrameSkipped(in MV_FRAME_OUT_INFO_EX frameInfo)
    {
        LogIncompleteFrame(frameInfo);

        // nDevTimeStamp is split into two 32-bit halves.
        var timestamp = ((ulong)frameInfo.nDevTimeStampHigh << 32) | frameInfo.nDevTimeStampLow;
        var droppedCount = AccountForSkippedFrame(
            ref _lastFrameNum,
            _timestampGapEstimator,
            FrameCounterMaxValue(),
            frameInfo.nFrameNum,
            _timestampStrategy.ParseCameraTime(timestamp));

        if (droppedCount > 0)
            _videoBufferPoolRef.Value.FramesDropped((uint)droppedCount);
    }

    /// <summary>
    /// The GigE frame counter wraps after 16 bits and the USB one after 32 bits. Together with
    /// AssessGap, this sets the wrap period.
    /// </summary>
    ulong FrameCounterMaxValue() => _deviceInfo.nTLayerType switch
    {
        MyCamera.MV_GIGE_DEVICE => 0xFFFF,
        MyCamera.MV_USB_DEVICE => uint.MaxValue,
        _ => throw new ArgumentOutOfRangeException().AddData(_deviceInfo.nTLayerType, "_deviceInfo.nTLayerType"),
    };

    // Logs only the first incomplete frame of the stream.
    void LogIncompleteFrame(in MV_FRAME_OUT_INFO_EX frameInfo)
    {
        // The count includes every incomplete frame, but only the first one is logged.
        if (Interlocked.Increment(ref _incompleteFrames) != 1)
            return;

        _logger.Warn($"Skipped incomplete frame {frameInfo.nFrameNum}: {frameInfo.nFrameLen} bytes for " +
            $"{frameInfo.nWidth}x{frameInfo.nHeight} {frameInfo.enPixelType}, {frameInfo.nLostPacket} packet(s) lost; " +
            "counted as dropped. Logged once per stream.");
    }

    internal void HandleImage(MV_FRAME_OUT frame)
    {
        NativeImageMVS? nativeImage = null;
        try
        {
            if (SkipIfIncomplete(frame, _releaseFrame, _logIncompleteFrame))
                return;

            nativeImage = new NativeImageMVS(_imageMediaType, _camera, frame);

            // When the timestamp strategy rejects the frame, it is disposed here because it will
            // never reach the pool. The counter state is also left untouched.
            if (!_timestampStrategy.ImageEvent())
            {
                nativeImage.Dispose();
                return;
            }

            // nDevTimeStamp is split into two 32-bit halves; both are needed so the value
            // does not wrap.
            var cameraTimestamp = ((ulong)frame.stFrameInfo.nDevTimeStampHigh << 32) | frame.stFrameInfo.nDevTimeStampLow;

            var frameTime = _timestampStrategy.GetFrameTime(cameraTimestamp, default);

            // Frames the camera timestamps say are missing since the previous frame.
            var missingFrames = _timestampGapEstimator?.Observe(_timestampStrategy.ParseCameraTime(cameraTimestamp));

            // Detect frame number wrap, gaps, and calculate total frames
            // Determine frame counter max value based on device type
            var frameCounterMaxValue = _lastFrameNum is not null ? FrameCounterMaxValue() : 0;
            
            var currentFrameNum = frame.stFrameInfo.nFrameNum;
            var gap = AssessGap(_lastFrameNum, currentFrameNum, frameCounterMaxValue, missingFrames);
            var realFrameNum = gap.RealFrameNum;
            
            if (gap.Wrapped)
            {
                // The raw counter passed its maximum and started over.
                _logger.Debug($"Frame counter wrapped: raw {(_lastFrameNum.Value % (frameCounterMaxValue + 1))} -> {currentFrameNum}, real {_lastFrameNum.Value} -> {realFrameNum}");
            }
            if (gap.FramesSinceLast > 1000)
            {
                // WARNING: A jump of >1000 frames likely means the frameCounterMaxValue is wrong
                _logger.Warn($"Suspiciously large frame jump detected: {gap.FramesSinceLast} frames. Raw: {_lastFrameNum.Value % (frameCounterMaxValue + 1)} -> {currentFrameNum}. Check frameCounterMaxValue ({frameCounterMaxValue}) for device type {_deviceInfo.nTLayerType}");
            }
            
            if (gap.IgnoredCounterSkips > 0)
            {
                // Counter skips that the camera timestamps do not confirm are not counted
                // as dropped.
                var dropped = (long)gap.IgnoredCounterSkips;
                // The Add returns this skip amount only on the first non-zero addition, so the
                // message appears once per stream while the total keeps growing.
                if (Interlocked.Add(ref _uncorroboratedCounterSkips, dropped) == dropped)
                    _logger.Info($"Frame counter skipped {dropped} value(s) at frame {currentFrameNum} while the " +
                                 $"camera timestamps show no missing frame; not counted as dropped. Logged once per stream.");
            }

            if (gap.FramesDropped > 0)
                _videoBufferPoolRef.Value.FramesDropped((uint)gap.FramesDropped);

            // The running frame number is stored even for backward frames, where AssessGap may
            // have returned a value at or below the old one.
            _lastFrameNum = realFrameNum;
            
            var videoFrame = new VideoFrame(nativeImage.Own<NativeImage>(),
                frameTime,
                frameTime,
                _videoSource.ImageSettingsTransforms,
                default(InterlaceOptions));

            // Auto-tracked since frame handed over — VideoFrame.Dispose all the way down.
            _videoBufferPoolRef.Value.FrameReceived(videoFrame.Own<IVideoFrame>(), true);
        }
        catch (VideoBufferPoolClosedException)
        {
            _stopThread = true;
            _camera.MV_CC_StopGrabbing_NET();
        }
        catch (Exception e)
        {
            // nativeImage is null when the failure came before it was created. In that case, the
            // raw buffer has either been released by SkipIfIncomplete or was never wrapped.
            nativeImage?.Dispose();
            Log.Video.Error(e, "Unknown error");
            _stopThread = true;
            _camera.MV_CC_StopGrabbing_NET();
        }
    }
}
