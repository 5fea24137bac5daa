/*
 * Joins the custom sample grabber to a DirectShow graph, connects it to the video source, and
 * turns every sample the grabber hands back into a VideoFrameDS that is passed to a frame delivery
 * object. The constructor adds the filter and registers this instance as its callback. When the
 * source is set to Direct, it tries a direct pin connection through the first-tier and then
 * second-tier accepted media types; otherwise, or if that fails, it falls back to RenderStream
 * through GraphConnector and SampleGrabberConnection. It then records the negotiated media type
 * after any pixel-format replacement. SampleCallback keeps state across calls: the manual
 * timestamping switch, the first-frame floor, the last dropped-frame count and the current media
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DirectShowLib;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core;
using MelraLin.Video.DirectShow.Filters.DShowSampleGrabber2;
using MelraLin.Video.DirectShow.Graph.SourceFilter;
using MelraLin.Video.DirectShow.Misc;
using MelraLin.Video.FFmpeg;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.DirectShow.VideoRenderers;

public sealed partial class DSVideoRendererSampleGrabberCustomRenderScope :
    IDisposable,
    // cSampleGrabber Filter
    ISampleGrabberCallbacks
{
    /// <summary>
    /// Built from a subType selector and used with Intersect, so an advertised source type matches
    /// an accepted entry by subtype, whatever its format type or size.
    /// </summary>
    private static readonly ValueComparer<AMMediaType> AMMediaTypeSubTypeComparer = new(
        v => v.subType
    );

    private readonly DSVideoRendererSampleGrabberCustomCreateScope _createScope;
    private readonly DSGraphSourceFilterRenderScope _graphScope;
    /// <summary>
    /// When true, samples arriving while the graph StartTime is zero are dropped instead of
    /// delivered.
    /// </summary>
    private readonly bool _ignoreSamplesWhenZeroStartTime;
    private bool _isDisposed;
    private OwnedBaseFilterList _addedFilters;
    private readonly Ref<IVideoBufferPool> _videoBufferPool;
    private readonly SampleGrabberFrameDelivery _frameDelivery;
    /// <summary>
    /// Last cumulative dropped-frame count read from the source; only the growth since this value
    /// is reported to the pool.
    /// </summary>
    private int _lastDropped;
    private readonly IAMDroppedFrames _droppedFramesProp;
    private readonly VideoStreamerBase _streamer;
    /// <summary>
    /// Presentation time of the first accepted frame; any later frame stamped earlier than this is
    /// dropped.
    /// </summary>
    private TimeSpan? _firstFrameTimestamp;

    public DSVideoRendererSampleGrabberCustomRenderScope(
        DSGraphSourceFilterRenderScope graphScope,
        DSVideoRendererSampleGrabberCustomCreateScope createScope,
        Ref<IVideoBufferPool> videoBufferPoolRef,
        bool ignoreSamplesWhenZeroStartTime,
        VideoStreamerBase streamer = null
    )
    {
        _videoBufferPool = videoBufferPoolRef;
        _graphScope = graphScope ?? throw new ArgumentNullException(nameof(graphScope));
        _createScope = createScope ?? throw new ArgumentNullException(nameof(createScope));
        _ignoreSamplesWhenZeroStartTime = ignoreSamplesWhenZeroStartTime;
        _streamer = streamer;

        // The abort callback stops the graph without awaiting it, so the pool can shut down from
        // inside its own disposal.
        _frameDelivery = new SampleGrabberFrameDelivery(
            videoBufferPoolRef.Value,
            // Graph shutdown on framepool-abort keeps the pool disposal chain non-deadlocking.
            () => _graphScope.StopAsync().ForgetAsync(),
            null
        );

        // Add cSampleGrabber filter to the graph
        var hr = createScope.Graph.CGraphBuilder.AddFilter(
            _createScope.CSampleGrabber,
            "Custom SampleGrabber"
        );
        // A failing HRESULT throws here and aborts construction before any connection is tried.
        DsError.ThrowExceptionForHR(hr);

        // From here on the grabber calls SampleCallback for each sample it receives.
        hr = ((ISampleGrabber2)_createScope.CSampleGrabber).SetCallback(this);
        DsError.ThrowExceptionForHR(hr);

        // Only the Direct setting tries the accepted-type tables; any other setting is given a
        // failure code so that RenderStream runs at once.
        if (
            graphScope
                ._videoSource
                .SettingsDirectShow
                .MediaTypeConnection is DirectShowMediaTypeConnectionEum.Direct
        )
            hr = TryConnectDirect(createScope);
        else
            hr = -2147467259;
        // Any nonzero result from the direct attempt leads to the RenderStream fallback, which
        // throws if it cannot connect either.
        if (hr != 0)
            ConnectWithRenderStream(graphScope, createScope);

        // Reads the media type of the grabber's input pin; a null type throws, because no frame
        // format was negotiated.
        var connectionMediaType = SampleGrabberConnection.RequireConnectedMediaType(
            DSUtilities.GetConnectionMediaType(_createScope.CSampleGrabber, PinDirection.Input, 0),
            graphScope._videoSource.Name);
        var repl = _graphScope._videoSource.PixelFormatReplacements;
        // A replacement keeps the negotiated AMMediaType and its colour range and colour space but
        // swaps in the mapped pixel format; the first wrapper is disposed once the new one is
        // built.
        if (repl != null && repl.TryGetValue(connectionMediaType.ImageFormat.PixelFormat, out var newPf))
        {
            ActualSourceMediaType = new MediaTypeDS(
                connectionMediaType.AMMediaType,
                new(newPf, connectionMediaType.ImageFormat.ColorRange, connectionMediaType.ImageFormat.ColorSpace));
            connectionMediaType.Dispose();
        }
        else
        {
            ActualSourceMediaType = connectionMediaType;
        }
        Log.Video.Info($"{ActualSourceMediaType}");

        // Set the pixel format early so the preview renderer can use it
        if (_streamer != null)
            _streamer.ActivePixelFormat = ActualSourceMediaType.ImageFormat.PixelFormat;

        // _droppedFramesProp stays null unless this is set and the source filter implements
        // IAMDroppedFrames; while it is null, SampleCallback skips dropped-frame reporting.
        if (DroppedFramesEnabled)
        {
            _droppedFramesProp = _createScope.Graph.CVideoSourceFilter as IAMDroppedFrames;
        }
    }

    /// <summary>
    /// Connect directly if possible
    /// </summary>
    private int TryConnectDirect(DSVideoRendererSampleGrabberCustomCreateScope createScope)
    {
        // Only the first capture pin is used; if it does not expose IAMStreamConfig, its format
        // cannot be set, so the method returns failure.
        var capturePin = DsFindPin.ByCategory(
            createScope.Graph.CVideoSourceFilter,
            PinCategory.Capture,
            0
        );
        if (capturePin is not IAMStreamConfig videoStreamConfig)
        {
            ComUtils.ReleaseComObject(ref capturePin);
            return -2147467259;
        }

        var amMediaTypes = Array.Empty<AMMediaType>();

        try
        {
            // The enumerated types are freed in finally, which covers the early returns as well.
            amMediaTypes = DSUtilities.EnumMediaTypes(capturePin).ToArray();
            if (amMediaTypes.Length is 0)
            {
                Log.Video.Debug(
                    "Direct connection not possible due to source not advertising any supported formats"
                );
                return -2147467259; // E_FAIL
            }
            var ourAcceptedMediaTypeLists = new AMMediaType[][]
            {
                DSVideoRendererSampleGrabberCustomCreateScope.AcceptedMediaTypesFirstTier,
                DSVideoRendererSampleGrabberCustomCreateScope.AcceptedMediaTypesSecondTier,
            };

            foreach (var ourAcceptedMediaTypes in ourAcceptedMediaTypeLists)
            {
                // Intersect keeps the source's own advertised types and yields distinct elements
                // per the comparer, so when several advertised types share a subtype, only the
                // first one listed is tried.
                var sortedMediaTypes = amMediaTypes
                    .Intersect(ourAcceptedMediaTypes, AMMediaTypeSubTypeComparer)
                    .OrderBy(v => Array.IndexOf(ourAcceptedMediaTypes, v));

                if (amMediaTypes.Length == 0)
                    continue;

                if (
                    TryConnectDirect(
                        createScope,
                        sortedMediaTypes,
                        videoStreamConfig,
                        capturePin
                    ) is 0
                )
                    return 0;
            }

            // Lists every advertised subtype, so a failed direct connection shows which formats
            // the source actually offers.
            Log.Video.Debug(
                $"We failed to make a direct connection, the source supports these media types:\n"
                    + string.Join("\n", amMediaTypes.Select(v => v.subType))
            );

            return -2147467259; // E_FAIL
        }
        finally
        {
            // capturePin and videoStreamConfig are the same COM object seen through two
            // interfaces.
            ComUtils.ReleaseComObject(ref capturePin);
            ComUtils.ReleaseComObject(ref videoStreamConfig);

            foreach (var amMediaType in amMediaTypes)
                DsUtils.FreeAMMediaType(amMediaType);
        }
    }

    /// <summary>
    /// Try to make direct connection with one of the specified media types
    /// </summary>
    private int TryConnectDirect(
        DSVideoRendererSampleGrabberCustomCreateScope createScope,
        IEnumerable<AMMediaType> mediaTypesToTry,
        IAMStreamConfig videoStreamConfig,
        IPin capturePin
    )
    {
        // For each type, the source pin's format is set first and the pin is then connected
        // directly with that same type; a failing SetFormat skips the connect, and the first pair
        // that succeeds ends the loop.
        foreach (var mediaType in mediaTypesToTry)
        {
            if (
                videoStreamConfig.SetFormat(mediaType) is 0
                && DSUtilities.ConnectFilterToPinDirect(
                    createScope.Graph.CGraphBuilder,
                    capturePin,
                    _createScope.CSampleGrabber,
                    0,
                    mediaType
                )
                    is 0
            )
            {
                var s = MediaTypeDS.GetDSImagePixelFormatFromAmMediaType(mediaType);
                Log.Video.Debug($"Direct connection ({s}) to {_graphScope._videoSource.Name} succeeded");
                return 0;
            }
        }
        return -2147467259; // E_FAIL
    }

    private void ConnectWithRenderStream(
        DSGraphSourceFilterRenderScope graphScope,
        DSVideoRendererSampleGrabberCustomCreateScope createScope
    )
    {
        // A format reset is asked for only under the Direct setting, because that is the path
        // where the direct attempt may already have changed the pin's format.
        SampleGrabberConnection.ConnectWithRenderStream(
            new GraphConnector(this, graphScope, createScope),
            graphScope._videoSource.SettingsDirectShow.MediaTypeConnection is DirectShowMediaTypeConnectionEum.Direct,
            graphScope._videoSource.Name
        );
    }

    public bool DroppedFramesEnabled { get; set; }

    public MediaTypeDS ActualSourceMediaType { get; private set; }
    public bool TimeStampFixNegativeValues { get; set; }
    public bool TimeStampManually { get; set; }

    /// <summary>
    /// Called on from unmanaged DS code, it must be fast.
    ///
    /// We don't have a CMediaType unless the format change, so we provide it separately
    /// as MediaTypeDS so it holds the PixelFormat in regards, etc to source camera
    /// format that might differ during DirectShow loading in filter chain
    /// </summary>
    public int SampleCallback(
        nint pBuffer,
        int bufferSize,
        int bufferActualSize,
        ref long timeStart,
        ref long timeEnd,
        ref long mediaStartTime,
        ref long mediaEndTime,
        ref long pinStartTimeOffset,
        bool isDisc,
        bool isSync,
        bool isPreroll,
        IntPtr mType,
        ref bool typeChanged,
        IntPtr allocProperties
    )
    {
        // The switch is one-way: once a negative timeStart is seen with the fix enabled, every
        // later sample is stamped from the graph clock.
        if (TimeStampFixNegativeValues && !TimeStampManually && timeStart < 0L)
        {
            TimeStampManually = true;
            Log.Video.Warn("Switching to manual timestamping due to negative timeStart detected");
        }

        // Returning 1 drops the sample without delivering it; without a StartTime the graph has
        // not been started.
        if (_graphScope.StartTime is not { } start)
        {
            Log.Video.Debug("Graph does not have a StartTime set");
            return 1;
        }

        if (_ignoreSamplesWhenZeroStartTime && start == TimeSpan.Zero)
            return 1;

        // Manual stamping keeps the sample's duration but restarts it at the graph clock. For
        // example, timeStart -5000 and timeEnd 328333 give a duration of 333333; with the clock at
        // 10000000, the sample becomes 10000000 to 10333333. Otherwise the StartTime is added:
        // with a 2 s start, a sample at 1000000 ticks becomes 21000000.
        if (TimeStampManually && start != TimeSpan.Zero)
        {
            var duration = timeEnd - timeStart;
            timeStart = _graphScope.Clock.GetTimeSpan().Ticks;
            timeEnd = timeStart + duration;
        }
        else
        {
            timeStart += start.Ticks;
            timeEnd += start.Ticks;
        }

        var presentationTimestamp = TimeSpan.FromTicks(timeStart);

        // Reject samples from a previous session that share the same graph
        // (stop/start resets StartTime to 0, but stale captures deliver low timestamps).
        // Once valid frames arrive, lock the floor so any subsequent low-timestamp frame is dropped.
        if (!_firstFrameTimestamp.HasValue)
            _firstFrameTimestamp = presentationTimestamp;
        else if (presentationTimestamp < _firstFrameTimestamp.Value)
        {
            Log.Video.Trace($"Dropping frame with timestamp {presentationTimestamp} which appears to be from a previous session");
            return 1;
        }

        // On a mid-stream format change the media type is replaced for this and later samples, and
        // typeChanged is cleared through the ref parameter.
        if (typeChanged && mType != IntPtr.Zero)
        {
            ActualSourceMediaType.Dispose();
            var mediaType = Marshal.PtrToStructure<AMMediaType>(mType);
            ActualSourceMediaType = new(mediaType);

            // Update pixel format so the preview renderer can set up its output
            if (_streamer != null)
                _streamer.ActivePixelFormat = ActualSourceMediaType.ImageFormat.PixelFormat;
            typeChanged = false;
        }

        var its = _graphScope._videoSource.ImageSettingsTransforms;

        // The file's rotation is added to any configured rotation, so a configured 90 with a
        // metadata rotation of 90 gives 180; the with expressions build a copy, so the source's
        // settings are not changed.
        if (
            _createScope.MediaInfoHelper is { VideoStreams.Count: >= 1 }
            && _createScope.MediaInfoHelper.VideoStreams[0].Rotation is var rotation
        )
        {
            if (its.RotateFilter is null)
            {
                // No Rotation set, but MediaInfoHelper determined a needed rotation, set it
                its = its with
                {
                    RotateFilter = new VideoRotateFilter((int)rotation),
                };
            }
            else
            {
                // Rotation filter already set, add the MediaInfo rotation to it
                its = its with
                {
                    RotateFilter = new VideoRotateFilter(its.RotateFilter.Degrees + (int)rotation),
                };
            }
        }

        // Wraps the grabber's buffer only for this call, since the using declaration disposes it
        // when the method returns.
        using var nativeBuffer = new NativeBufferDummy(pBuffer, (uint)bufferSize);

        // Alignment comes from the allocator's cbAlign when allocator properties are passed, and
        // is 1 otherwise.
        var needsAlignment = allocProperties != IntPtr.Zero
            ? Marshal.PtrToStructure<AllocatorProperties>(allocProperties)?.cbAlign
                ?? throw new ArgumentException("Pointer passed to PtrStructure was null")
            : 1;

        var videoFrame = new VideoFrameDS(
            Ref.Own(FFNativeImageHelper
                .FromBuffer(nativeBuffer, ActualSourceMediaType, ActualSourceMediaType.MustSwapUv, needsAlignment)),
            ActualSourceMediaType,
            presentationTimestamp,
            TimeSpan.FromTicks(timeEnd),
            its,
            default,
            isSync,
            isDisc,
            isPreroll
        );

        if (_droppedFramesProp != null)
        {
            // GetNumDropped returns a running total, so only the increase is reported; for
            // example, a previous count of 3 and a new count of 7 report 4.
            _droppedFramesProp.GetNumDropped(out int ndropped);
            if (ndropped > _lastDropped)
            {
                _videoBufferPool.Value.FramesDropped((uint)(ndropped - _lastDropped));
                _lastDropped = ndropped;
            }
        }

        // Ownership of the frame passes to the delivery object, and its result becomes the
        // callback's return value.
        return _frameDelivery.Deliver(videoFrame.Own<IVideoFrame>());
    }

    /// <summary>
    /// Adapter that lets SampleGrabberConnection reset the pin format and run RenderStream on this
    /// graph.
    /// </summary>
    private sealed class GraphConnector(
        DSVideoRendererSampleGrabberCustomRenderScope owner,
        DSGraphSourceFilterRenderScope graphScope,
        DSVideoRendererSampleGrabberCustomCreateScope createScope) : ISampleGrabberGraphConnector
    {
        /// <summary>
        /// Returns false when the source has no configurable capture pin, so the caller logs this
        /// and still runs RenderStream. Otherwise it sets the first cached media type for this
        /// source, or passes null to reset the pin to its default format.
        /// </summary>
        public bool TryResetFormatPreference()
        {
            var capturePin = DsFindPin.ByCategory(createScope.Graph.CVideoSourceFilter, PinCategory.Capture, 0);
            if (capturePin is not IAMStreamConfig videoStreamConfig)
            {
                ComUtils.ReleaseComObject(ref capturePin);
                return false;
            }
            try
            {
                // Set our preferred format if available, otherwise reset to pipeline default
                if (DirectShowDeviceCache.TryGet(graphScope._videoSource, out var cachedMediaTypes, out _) && cachedMediaTypes.Count > 0)
                    videoStreamConfig.SetFormat(cachedMediaTypes[0].AMMediaType);
                else
                    videoStreamConfig.SetFormat(null);
            }
            finally
            {
                ComUtils.ReleaseComObject(videoStreamConfig);
            }
            return true;
        }

        public int RenderStream()
        {
            var hr = createScope.Graph.CCaptureGraphBuilder2.GetFiltergraph(out var graph);
            DsError.ThrowExceptionForHR(hr);
            try
            {
                // Takes a snapshot of the graph's filters before RenderStream, so that the filters
                // RenderStream inserted can be found afterwards and kept in _addedFilters.
                using var existingFilters = OwnedBaseFilterList.GetAllFilters(graph);
                // The null arguments leave the pin category and media type open, so RenderStream
                // may insert intermediate filters between the source and the grabber.
                hr = createScope.Graph.CCaptureGraphBuilder2.RenderStream(
                    null,
                    null,
                    createScope.Graph.CVideoSourceFilter,
                    null,
                    owner._createScope.CSampleGrabber
                );
                owner._addedFilters = existingFilters.FindAddedFilters(graph);
            }
            finally
            {
                Marshal.ReleaseComObject(graph);
            }
            // A negative hr is turned into a VideoException by SampleGrabberConnection.
            return hr;
        }
    }
}
