/*
 * Shows video frames in WPF through a render source factory, which is Direct3D-backed when
 * requested and available and an interop bitmap otherwise. A frame reaches ProcessFrame either
 * directly or, when its copy can be delayed, through the frame distributor's CurrentFrame
 * subscription. ProcessFrame updates the filter transforms when the frame's transforms change, and
 * decodes coded frames first. It then hands each result to the factory. A temporal path passes
 * neighbouring images for deinterlacing and falls back to ProcessFrame for coded frames. Each
 * method disposes the Ref values it receives and passes Share() copies onward.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.GUI.WPF.DirectX;
using MelraLin.Video.GUI.WPF.InteropBitmap;
using MelraLin.WpfFramework;
using MotionCatalyst.Logging;
using ReactiveUI;
using SharpDX;
using TelnoRen.Utilities;
using Observable = System.Reactive.Linq.Observable;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.GUI.WPF;

public sealed class VideoPresenterRenderSource : VideoPresenterWPF, IVideoPresenter
{
    private readonly IVideoFrameDistributor _videoFrameDistributor;
    private readonly IRenderSourceFactory _renderSourceFactory;
    private ImageProcessingTransforms _imageFilterTransforms;
    private bool _isDisposed;

    private readonly DisposableGroup _subscriptions = new DisposableGroup();

    /// <summary>
    /// Static and shared by all instances: after one Direct3D factory creation fails, later
    /// presenters skip Direct3D and use the interop bitmap.
    /// </summary>
    private static volatile bool _canUseD3D = true;
    public VideoPresenterRenderSource(IVideoFrameDistributor videoFrameDistributor, IShaderCompiler shaderCompiler, IVideoFilterProcessingStateModel? videoFilterProcessingStateModel = null,
        bool useDxRendering = false)
    {
        _videoFrameDistributor = videoFrameDistributor;


        if (useDxRendering && _canUseD3D)
        {
            try
            {
                _renderSourceFactory = new RenderSourceFilteringD3DImage(shaderCompiler, videoFilterProcessingStateModel);
            }
            catch (Exception e)
            {
                // Cleared before logging, so the fallback below and every later instance avoid
                // another attempt.
                _canUseD3D = false;
                LogDirectXPreviewUnavailable(e, SystemParameters.IsRemoteSession);

                _renderSourceFactory = new RenderSourceFilteringInteropBitmap();
            }
        }
        else
        {
            _renderSourceFactory = new RenderSourceFilteringInteropBitmap();
        }

        // Watches the factory's RenderSource on the dispatcher of the constructing thread.
        // DistinctUntilChanged means RenderSourceChanged fires only when the value actually
        // changes.
        var source = _renderSourceFactory.WhenAnyValue(v => v.RenderSource);
        source = Observable.SubscribeOn(source, DispatcherScheduler.Current);
        source = Observable.ObserveOn(source, DispatcherScheduler.Current);

        _subscriptions.Add(Observable.DistinctUntilChanged(source)
            .SubCatchLog(RenderSourceChanged));
        // Each frame pushed through the distributor is processed with its own shared reference,
        // which ProcessFrame disposes.
        videoFrameDistributor.CurrentFrame
            .SubCatchLog(frame => ProcessFrame(frame.Share()))
            .AddTo(_subscriptions);
    }

    /// <summary>
    /// Records the remote-session flag in the exception data. Only a D3DErrNotAvailable result in a
    /// remote session is logged as a warning. The same result in a local session, and any other
    /// failure, is logged as an error.
    /// </summary>
    internal static void LogDirectXPreviewUnavailable(Exception e, bool isRemoteSession)
    {
        e.AddData(isRemoteSession, nameof(isRemoteSession));
        if (!IsDirect3D9NotAvailable(e))
        {
            Log.Video.Error(e, "Failed to create RenderSourceFilteringD3DImage instance, falling back to RenderSourceFilteringInteropBitmap");
            return;
        }

        if (isRemoteSession)
        {
            Log.Video.Warn(e, "Direct3D 9Ex is not available in this remote session, using the CPU preview: falling back to " + nameof(RenderSourceFilteringInteropBitmap));
            return;
        }

        Log.Video.Error(e, "Direct3D 9Ex is not available in this local session, using the CPU preview: falling back to " + nameof(RenderSourceFilteringInteropBitmap));
    }

    /// <summary>
    /// Walks the whole InnerException chain, so a SharpDXException wrapped by another exception is
    /// still recognised.
    /// </summary>
    private static bool IsDirect3D9NotAvailable(Exception e)
    {
        for (; e is not null; e = e.InnerException)
        {
            if (e is SharpDXException { ResultCode.Code: D3DErrNotAvailable })
                return true;
        }

        return false;
    }

    private const int D3DErrNotAvailable = unchecked((int)0x8876086A);

    /// <summary>
    /// Stops the frame subscriptions before disposing the factory and decoder they feed. The base
    /// dispose and the flag run even if one of those throws.
    /// </summary>
    public override void Dispose()
    {
        if (_isDisposed)
            return;
        try
        {
            _subscriptions.Dispose();
            _renderSourceFactory.Dispose();
            _decoder?.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Failures are logged and not thrown; a factory that is already disposed is logged only at
    /// trace level.
    /// </summary>
    public override void NotifyClear()
    {
        try
        {
            _renderSourceFactory.NotifyClear();
        }
        catch (ObjectDisposedException e)
        {
            Log.Video.Trace(e, "Skipping clear, already disposed.");
        }
        catch (Exception e)
        {
            Log.Video.Warn(e, "Clearing the preview failed");
        }
    }

    /// <summary>
    /// A default Ref or a frame without a media type is dropped. With canDelayCopy the distributor
    /// keeps the frame and ProcessFrame runs from its subscription. Otherwise the distributor is
    /// given an empty Ref and the frame is processed at once.
    /// </summary>
    public override void NotifyNewFrame(Ref<IVideoFrame> videoFrame, bool canDelayCopy)
    {
        if (videoFrame == default(Ref<IVideoFrame>))
            return;
        if (videoFrame.Value.MediaType == null)
        {
            Log.Video.Debug("videoFrame.InputMediaType is null, can't show this video frame!");
            return;
        }

        if (canDelayCopy)
        {
            _videoFrameDistributor.NotifyNewFrame(videoFrame);
            return;
        }

        _videoFrameDistributor.NotifyNewFrame(default(Ref<IVideoFrame>));
        ProcessFrame(videoFrame);
    }

    /// <summary>
    /// The caller hands over ownership of the neighbouring images, so the early returns dispose
    /// them. Unlike NotifyNewFrame, this ignores canDelayCopy and always processes the frame
    /// directly.
    /// </summary>
    public void NotifyNewFrameWithTemporal(Ref<IVideoFrame> videoFrame, Ref<NativeImage>? temporalPrev, Ref<NativeImage>? temporalNext, int fieldParity, bool canDelayCopy)
    {
        if (videoFrame == default(Ref<IVideoFrame>))
        {
            temporalPrev?.Dispose();
            temporalNext?.Dispose();
            return;
        }
        if (videoFrame.Value.MediaType == null)
        {
            Log.Video.Debug("videoFrame.InputMediaType is null, can't show this video frame!");
            temporalPrev?.Dispose();
            temporalNext?.Dispose();
            return;
        }

        _videoFrameDistributor.NotifyNewFrame(default(Ref<IVideoFrame>));
        ProcessFrameWithTemporal(videoFrame, temporalPrev, temporalNext, fieldParity);
    }

    private void CheckDisposed()
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);
    }

    /// <summary>
    /// A null value falls back to ImageProcessingTransforms.Default. A deinterlace filter whose
    /// IsDefault is true is removed, so frames that need no deinterlacing skip it. Overlays are
    /// updated before the new transforms are stored.
    /// </summary>
    private void ParseAndUpdateNewTransforms(ImageProcessingTransforms? value)
    {
        // if value was `null` use the default transforms
        var newFilterTransforms = value ?? ImageProcessingTransforms.Default;

        // Deinterlacing is disabled for frames that do not need deinterlacing.
        if (newFilterTransforms.DeinterlaceFilter?.IsDefault ?? false)
        {
            newFilterTransforms = newFilterTransforms with
            {
                DeinterlaceFilter = null
            };
        }

        UpdateExternalOverlaysTransforms(newFilterTransforms);

        _imageFilterTransforms = newFilterTransforms;
    }

    private IVideoStreamDecoder? _decoder;
    private ImageProcessingTransforms? _lastImageProcessingTransforms;

    /// <summary>
    /// Requires a non-default Ref and disposes it on exit. Transforms are reparsed when none were
    /// seen before and the frame's are non-default, or when they differ by Equals from the last
    /// ones. For example, a first frame with default transforms causes no reparse.
    /// </summary>
    private void ProcessFrame(Ref<IVideoFrame> videoFrame)
    {
        if (videoFrame == default(Ref<IVideoFrame>)) throw new ArgumentNullException(nameof(videoFrame));
        using var _ = videoFrame;
        try
        {
            CheckDisposed();

            var isProcessingTransformsChangeByStructReference =
                (_lastImageProcessingTransforms == null && !videoFrame.Value.ProcessingTransforms.IsDefault());
            var isProcessingTransformsChangeByNonStructReference =
                (_lastImageProcessingTransforms != null && !_lastImageProcessingTransforms.Equals(videoFrame.Value.ProcessingTransforms));
            if (isProcessingTransformsChangeByStructReference || isProcessingTransformsChangeByNonStructReference)
            {
                ParseAndUpdateNewTransforms(videoFrame.Value.ProcessingTransforms);
            }

            _lastImageProcessingTransforms = videoFrame.Value.ProcessingTransforms;

            // Creates or replaces the decoder for this media type. For a coded frame, every
            // decoded frame is drained while ReceiveVideoFrame returns 0, and each is disposed
            // after a shared copy is passed to the factory.
            VideoFilterChain.CheckAndCreateDecoderIfNeeded(ref _decoder, videoFrame.Value.MediaType);

            if (_decoder is not null)
            {
                _decoder.SendFrame(videoFrame.Share());
                Ref<IVideoFrame>? frame = default;
                while (_decoder.ReceiveVideoFrame(out frame) == 0)
                {
                    using var decodedFrame = frame;
                    _renderSourceFactory.ProcessVideoFrame(decodedFrame.Value.Share(), _imageFilterTransforms);
                }
            }
            else
            {
                _renderSourceFactory.ProcessVideoFrame(videoFrame.Share(), _imageFilterTransforms);
            }
        }
        catch (ObjectDisposedException e)
        {
            Log.Video.Trace(e, "Skipping, already disposed.");
        }
        catch (Exception e)
        {
            Log.Video.Warn(e, "Frame processing failed");
        }
    }

    /// <summary>
    /// Makes the coded-frame fallback warning appear only once per presenter.
    /// </summary>
    private bool _codedTemporalFallbackLogged;

    /// <summary>
    /// All three Refs are disposed on exit; the factory receives shared copies.
    /// </summary>
    private void ProcessFrameWithTemporal(Ref<IVideoFrame> videoFrame, Ref<NativeImage>? temporalPrev, Ref<NativeImage>? temporalNext, int fieldParity)
    {
        if (videoFrame == default(Ref<IVideoFrame>)) throw new ArgumentNullException(nameof(videoFrame));
        using var _ = videoFrame;
        using var __ = temporalPrev;
        using var ___ = temporalNext;
        try
        {
            CheckDisposed();

            var isProcessingTransformsChangeByStructReference =
                (_lastImageProcessingTransforms == null && !videoFrame.Value.ProcessingTransforms.IsDefault());
            var isProcessingTransformsChangeByNonStructReference =
                (_lastImageProcessingTransforms != null && !_lastImageProcessingTransforms.Equals(videoFrame.Value.ProcessingTransforms));
            if (isProcessingTransformsChangeByStructReference || isProcessingTransformsChangeByNonStructReference)
            {
                ParseAndUpdateNewTransforms(videoFrame.Value.ProcessingTransforms);
            }

            _lastImageProcessingTransforms = videoFrame.Value.ProcessingTransforms;

            // Coded pixel formats cannot take the temporal path, so the frame goes through the
            // standard decode and the neighbouring images are dropped. ProcessFrame then sees
            // transforms equal to the last stored ones and does not reparse them.
            if (VideoFilterChain.CheckNeedDecoder(videoFrame.Value.MediaType.ImageFormat.PixelFormat))
            {
                if (!_codedTemporalFallbackLogged)
                {
                    _codedTemporalFallbackLogged = true;
                    Log.Video.Warn(FormattableStringFactory.Create(
                        "Temporal deinterlace path received a coded frame ({0}), falling back to standard decode.",
                        videoFrame.Value.MediaType.ImageFormat.PixelFormat));
                }
                ProcessFrame(videoFrame.Share());
            }
            else
            {
                _renderSourceFactory.ProcessVideoFrameWithTemporal(
                    videoFrame.Share(),
                    temporalPrev?.Share(),
                    temporalNext?.Share(),
                    fieldParity,
                    _imageFilterTransforms);
            }
        }
        catch (ObjectDisposedException e)
        {
            Log.Video.Trace(e, "Skipping, already disposed.");
        }
        catch (Exception e)
        {
            Log.Video.Warn(e, "Frame processing failed");
        }
    }
}
