/*
 * Runs each incoming video frame through a CPU filter chain that outputs limited-range RGB48, and
 * copies the result into a frame backed by a shared memory section for the render source to
 * display. ProcessVideoFrame first calls PrepareBuffers, which reconfigures the chain and replaces
 * the section frame when the output media type changes. On a replacement it builds a new render
 * source over the new frame, and FilterCopy publishes that source before pushing and copying. One
 * lock guards the chain, the section frame, disposal and clearing; the filtering paths wait at
 * most one second for it and otherwise throw TimeoutException.
 */
using System;
using System.Reactive;
using System.Runtime.InteropServices;
using System.Threading;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering;
using MelraLin.Video.Filtering.Extensions;
using MelraLin.Video.Windows;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.GUI.WPF.InteropBitmap;

internal sealed partial class RenderSourceFilteringInteropBitmap : ReactiveObject, IRenderSourceFactory
{
    /// <summary>
    /// Row alignment in bytes used when sizing and laying out each section frame.
    /// </summary>
    private const int Align = 32;

    private static readonly ImageFormat InternalImageFormat =
        new(ImagePixelFormatEnum.RGB48, MotionCatalyst.DomainModel.Video.ColorRange.Limited, MotionCatalyst.DomainModel.Video.ColorSpace.RGB);

    private readonly VideoFilterChainCpu _filterChainCpu = new(true);

    private readonly Lock _syncRoot = new();
    private bool _isDisposed;
    /// <summary>
    /// Stays default until the first successful PrepareBuffers and again after Dispose; NotifyClear
    /// and ProcessVideoFrame check this to detect that nothing is allocated.
    /// </summary>
    private Ref<VideoFrameMemorySection> _memorySectionFrame;
    private RenderSourceInteropBitmap? _renderSource;

    public IRenderSource? RenderSource
    {
        get => _renderSource;
        private set => this.RaiseAndSetIfChanged(ref _renderSource, (RenderSourceInteropBitmap?)value);
    }

    public void Dispose()
    {
        using var scope = _syncRoot.EnterScope();

        if (_isDisposed)
            return;

        try
        {
            _filterChainCpu.Dispose();

            _memorySectionFrame.Dispose();
            _memorySectionFrame = default;
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public void NotifyClear()
    {
        using var scope = _syncRoot.EnterScope();

        if (_memorySectionFrame == default)
            return;

        using var memorySectionFrameShared
            = _memorySectionFrame.Share();

        var map = memorySectionFrameShared.Value.Image.Value.MemorySection;

        if (map.ViewHandle.IsInvalid)
            return;

        // Writes zero to every byte across the whole section, giving black in the 6-byte RGB
        // layout.
        for (ulong i = 0; i < map.Size; i++)
        {
            Marshal.WriteByte(map.Buffer, (int)i, 0);
        }

        _renderSource?.Invalidate(Unit.Default);
    }

    /// <summary>
    ///     Do not wait for UI rendering it
    /// </summary>
    public bool ProcessVideoFrame(Ref<IVideoFrame>? videoFrame, ImageProcessingTransforms imageFilterTransforms)
    {
        // A null frame returns false without touching the buffers; otherwise the using declaration
        // below disposes the incoming reference on every exit path.
        if (!videoFrame.HasValue)
            return false;

        using var _ = videoFrame;

        try
        {
            // True only when a new section frame was allocated, the only case that needs a new
            // render source.
            var newBuffer = PrepareBuffers(((IMediaFrame<ImageMediaType>)videoFrame.Value.Value).MediaType, imageFilterTransforms);

            var frameInternal = _memorySectionFrame;

            if (frameInternal == default)
                return false;

            RenderSourceInteropBitmap? newRenderSource = newBuffer
                ? CreateRenderSourceOnDispatcher(frameInternal.Share())
                : null;

            using var memorySectionFrame = frameInternal.ShareCast<IVideoFrame>();

            // A lock timeout or other failure here lands in the handlers below and yields false;
            // ObjectDisposedException is returned without logging.
            FilterCopy(videoFrame.Value, memorySectionFrame, newRenderSource);
            return true;
        }
        catch (ObjectDisposedException)
        {
            return false;
        }
        catch (Exception e)
        {
            Log.Video.Warn(e, "Failed to prepare buffers.");
            return false;
        }
    }

    private void FilterCopy(Ref<MelraLin.Video.Core.IVideoFrame> srcFrame, Ref<MelraLin.Video.Core.IVideoFrame> dstFrame,
        RenderSourceInteropBitmap? newRenderSource)
    {
        if (srcFrame == default)
            throw new ArgumentNullException(nameof(srcFrame));

        if (dstFrame == default)
            throw new ArgumentNullException(nameof(dstFrame));

        // The new render source is assigned even on timeout, because PrepareBuffers reports a
        // changed buffer only once and the source would otherwise be dropped.
        if (!_syncRoot.TryEnter(TimeSpan.FromSeconds(1)))
        {
            if (newRenderSource is not null)
                RenderSource = newRenderSource;

            throw new TimeoutException("Timed out waiting for lock.");
        }

        try
        {
            ObjectDisposedException.ThrowIf(_isDisposed, this);

            if (newRenderSource is not null)
                RenderSource = newRenderSource;

            // The chain may emit zero or more frames per push; each is copied into the same
            // target, so the last one received is what stays in the section.
            _filterChainCpu.Push(srcFrame.Share());

            Ref<MelraLin.Video.Core.IVideoFrame>? receiveResult = default;

            while (_filterChainCpu.TryReceive(out receiveResult))
                using (receiveResult)
                {
                    receiveResult!.Value.Share().Copy(dstFrame.Share());
                }

            _renderSource?.Invalidate(Unit.Default);
        }
        finally
        {
            _syncRoot.Exit();
        }
    }

    private bool PrepareBuffers(ImageMediaType mediaType, ImageProcessingTransforms imageFilterTransforms)
    {
        if (!_syncRoot.TryEnter(TimeSpan.FromSeconds(1)))
            throw new TimeoutException("Timed out waiting for lock.");

        try
        {
            ObjectDisposedException.ThrowIf(_isDisposed, this);
            // The field is reassigned even when nothing changed, since RecreateInternalMapBuffer
            // then returns the old reference.
            _memorySectionFrame = RecreateInternalMapBuffer(
                mediaType, imageFilterTransforms, _filterChainCpu, _memorySectionFrame, out bool bufferChanged);
            return bufferChanged;
        }
        finally
        {
            _syncRoot.Exit();
        }
    }

    private static Ref<VideoFrameMemorySection> RecreateInternalMapBuffer(ImageMediaType sourceMediaType,
        ImageProcessingTransforms imageFilterTransforms, VideoFilterChainCpu videoFilterChainCpu,
        Ref<VideoFrameMemorySection> memorySectionFrameOld, out bool bufferChanged)
    {
        bool bufferNeedsUpdate = NeedsUpdate(sourceMediaType, imageFilterTransforms, videoFilterChainCpu, memorySectionFrameOld);

        var outputMediaType = videoFilterChainCpu.OutputMediaType;

        // No change, or a chain with no output type, keeps the old frame, which may still be
        // default.
        if (!bufferNeedsUpdate || outputMediaType == null)
        {
            bufferChanged = false;
            return memorySectionFrameOld;
        }

        if (memorySectionFrameOld != default)
            memorySectionFrameOld.Dispose();

        var nativeImageMemorySection =
            new NativeImageMemorySection(outputMediaType, Align);

        Log.Video.Info($"{memorySectionFrameOld}");

        bufferChanged = true;

        // Timestamps, transforms and interlacing stay at defaults; this frame only serves as a
        // copy target.
        return Ref.Own(new VideoFrameMemorySection(Ref.Own(nativeImageMemorySection),
            outputMediaType, default, default, null, default));
    }

    /// <summary>
    /// Invalid sizes never ask for a new frame, and a failed Configure keeps any existing one.
    /// Otherwise a frame is needed when none exists or its media type differs from the chain's new
    /// output type, for example after a 1280x720 source becomes 1920x1080.
    /// </summary>
    private static bool NeedsUpdate(ImageMediaType sourceMediaType, ImageProcessingTransforms imageFilterTransforms,
        VideoFilterChainCpu videoFilterChainCpu, Ref<VideoFrameMemorySection> memorySectionFrame)
    {
        if (sourceMediaType == null)
            return false;

        if (sourceMediaType.Size.Width <= 0 || sourceMediaType.Size.Height <= 0)
        {
            Log.Video.Warn("Invalid source media type width/height");
            return false;
        }

        if (!videoFilterChainCpu.Configure(sourceMediaType, imageFilterTransforms, [InternalImageFormat]))
        {
            if (memorySectionFrame != default)
                return false;
        }

        return memorySectionFrame == default ||
               !memorySectionFrame.Value.MediaType.Equals(videoFilterChainCpu.OutputMediaType);
    }
}
