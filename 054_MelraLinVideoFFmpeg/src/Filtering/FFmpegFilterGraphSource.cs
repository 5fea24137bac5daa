/*
 * Builds and configures an FFmpeg filter graph that runs from a named source filter, through an
 * optional filter description, to a buffersink limited to the requested pixel formats. After
 * configuration, the sink's input link supplies the negotiated size, format, color details, aspect
 * ratio and time base, which are exposed as OutputMediaType and OutTimeBase. TryPull takes
 * finished frames from the sink. One lock serializes construction, pulling and disposal. The graph
 * owns every filter context, so freeing it releases them all.
 */
using System.Text;

using FFmpeg.AutoGen.Bindings.DllImport;

using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.FFmpeg.Extensions;
using MelraLin.Video.FFmpeg.Interop;
using MelraLin.Video.FFmpeg.Utils;

using MotionCatalyst.Logging;

using static FFmpeg.AutoGen.Bindings.DllImport.ffmpeg;

namespace MelraLin.Video.FFmpeg.Filtering;


public sealed unsafe class FFmpegFilterGraphSource : IDisposable
{
    AVFilterContext* _filterSinkCtx;
    AVFilterContext* _filterSrcCtx;
    AVFilterGraph* _graphContext;
    readonly Lock _syncRoot = new Lock();

    private bool _disposed;

    /// <summary>
    /// Points at the sink's input link, which the graph owns. OutTimeBase reads it on every call.
    /// </summary>
    readonly AVFilterLink* _outputLink;

    public FFmpegFilterGraphSource(string srcName, string srcArgs, string filterDescription, params ImagePixelFormatEnum[] dstFormats)
    {
        ArgumentNullException.ThrowIfNull(srcName);
        ArgumentNullException.ThrowIfNull(srcArgs);

        using (_syncRoot.EnterScope())
        {
            _graphContext = avfilter_graph_alloc();
            if (_graphContext == null)
            {
                throw new OutOfMemoryException(nameof(avfilter_graph_alloc));
            }

            // av_strdup gives the graph its own copy of the swscale options string, which is
            // applied to any scale filters the graph inserts.
            _graphContext->scale_sws_opts = av_strdup("flags=1");
            _graphContext->thread_type = ffmpeg.FF_THREAD_FRAME | ffmpeg.FF_THREAD_SLICE;
            // Zero threads leaves the thread count to FFmpeg, and both frame and slice threading
            // are allowed.
            _graphContext->nb_threads = 0;

            var filterSrc = avfilter_get_by_name(srcName);
            if (filterSrc == null)
            {
                throw new FFmpegException("Unable to get source filter")
                    .AddData(srcName, nameof(srcName));
            }


            int ret = 0;


            /* buffer video source: the decoded frames from the decoder will be inserted here. */
            ret = avfilter_graph_create_filter(
                ref _filterSrcCtx,
                filterSrc,
                "in",
                srcArgs,
                null,
                _graphContext);
            // The source instance is labelled "in" and configured entirely by srcArgs.
            FFMpegHelper.ThrowExceptionForErr(ret, nameof(avfilter_graph_create_filter));


            var filterSink = avfilter_get_by_name("buffersink");
            if (filterSink == null)
            {
                throw new FFmpegException("Unable to get buffersink filter");
            }

            // Formats are converted to FFmpeg values, and the -1 terminator marks the end of the
            // list. Distinct drops repeats, so two equal requested formats become a single entry.
            int[] pixFmts = Enumerable.Append(dstFormats.Select(f => (int)f.GetFFmpegFormat()), -1).Distinct().ToArray();
            ret = avfilter_graph_create_filter(
                ref _filterSinkCtx,
                filterSink,
                "out",
                null,
                null,
                _graphContext);
            FFMpegHelper.ThrowExceptionForErr(ret, nameof(avfilter_graph_create_filter));

            // This restricts what the sink accepts, so that graph configuration negotiates one of
            // these formats and converts to it if needed. It must happen before
            // avfilter_graph_config.
            ret = libavutil.av_opt_set_int_list(_filterSinkCtx, "pix_fmts", pixFmts, -1, AV_OPT_SEARCH_CHILDREN);
            FFMpegHelper.ThrowExceptionForErr(ret, "av_opt_set_int_list");

            /* Endpoints for the filter graph. */
            AVFilterInOut* outputs = avfilter_inout_alloc();
            if (outputs is null)
            {
                FFMpegHelper.ThrowExceptionForErr(ret, nameof(avfilter_inout_alloc));
            }

            AVFilterInOut* inputs = avfilter_inout_alloc();
            if (inputs is null)
            {
                FFMpegHelper.ThrowExceptionForErr(ret, nameof(avfilter_inout_alloc));
            }

            // The finally block frees both endpoint lists whether parsing and configuration
            // succeed or throw.
            try
            {
                if (outputs is null)
                {
                    throw new OutOfMemoryException("avfilter_inout_alloc failed");
                }

                if (inputs is null)
                {
                    throw new OutOfMemoryException("avfilter_inout_alloc failed");
                }

                // outputs describes the source's open pad labelled "in", and inputs describes the
                // sink's open pad labelled "out". These are the labels the filter description
                // links to. Names are duplicated with av_strdup because avfilter_inout_free
                // releases them.
                outputs->name = av_strdup("in");
                outputs->filter_ctx = _filterSrcCtx;
                outputs->pad_idx = 0;
                outputs->next = null;

                inputs->name = av_strdup("out");
                inputs->filter_ctx = _filterSinkCtx;
                inputs->pad_idx = 0;
                inputs->next = null;


                // Parsing may consume or replace the endpoint lists, and the finally block frees
                // whatever remains. With no description, the source is linked straight to the
                // sink.
                if (filterDescription is not null)
                {
                    ret = avfilter_graph_parse_ptr(_graphContext, filterDescription, &inputs, &outputs, null);
                    FFMpegHelper.ThrowExceptionForErr(ret, "avfilter_graph_parse");
                }
                else
                {
                    ret = avfilter_link(_filterSrcCtx, 0, _filterSinkCtx, 0);
                    FFMpegHelper.ThrowExceptionForErr(ret, nameof(avfilter_link));
                }


                // Configuration checks every link and fixes the formats. On failure, the exception
                // carries the source name and the requested formats.
                ret = avfilter_graph_config(_graphContext, null);
                if (ret < 0)
                {
                    throw new FFmpegException(ret, "avfilter_graph_config").AddData(srcName, nameof(srcName)).AddData(dstFormats, nameof(dstFormats));
                }

                // The graph dump is built only when trace logging is on.
                if (Log.Video.IsTraceEnabled)
                {
                    byte* dump = avfilter_graph_dump(_graphContext, null);
                    StringBuilder header = new();
                    header.AppendLine();
                    header.Append(new string((sbyte*)dump));

                    Log.Video.Trace(header.ToString());
                }

            }
            finally
            {
                avfilter_inout_free(ref outputs);
                avfilter_inout_free(ref inputs);
            }
        }

        // The sink has one input. After configuration, its link carries the negotiated output
        // properties.
        _outputLink = (AVFilterLink*)_filterSinkCtx->inputs[0];

        ColorRange colorRange = (ColorRange)_outputLink->color_range;
        ColorSpace colorSpace = (ColorSpace)_outputLink->colorspace;
        ImagePixelFormatEnum outPixelFormat = ((AVPixelFormat)_outputLink->format).GetImagePixelFormat();
        Size outSize = new(_outputLink->w, _outputLink->h);

        // GuessDetails receives the link's color space and range by reference and may replace them
        // based on format and size before the ImageFormat is built.
        outPixelFormat.GuessDetails(outSize, ref colorSpace, ref colorRange);
        var imageFormat = new ImageFormat(outPixelFormat, colorRange, colorSpace);

        OutputMediaType = ImageMediaType.Cache.CreateCached(
            imageFormat,
            new Size(_outputLink->w, _outputLink->h),
            false,
            _outputLink->sample_aspect_ratio.ToRational());
    }

    public AVRational OutTimeBase => _outputLink->time_base;

    public ImageMediaType OutputMediaType { get; }


    // Use C# destructor syntax for finalization code.
    ~FFmpegFilterGraphSource()
    {
        // Simply call Dispose(false).
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Freeing the graph releases both filter contexts, so their pointers are cleared. The lock
    /// keeps this from overlapping a TryPull.
    /// </summary>
    private void Dispose(bool isDisposing)
    {
        using (_syncRoot.EnterScope())
        {
            try
            {
                if (!_disposed)
                {
                    avfilter_graph_free(ref _graphContext);
                    _filterSinkCtx = null;
                    _filterSrcCtx = null;
                }
            }
            finally
            {
                _disposed = true;
            }
        }
    }

    /// <summary>
    /// Allocates a new frame on each call. When the sink needs more input (EAGAIN) or has ended
    /// (EOF), the frame is freed and null is returned. Any other error frees the frame and throws.
    /// On success, ownership of the frame passes to the caller.
    /// </summary>
    public AVFrame* TryPull()
    {
        using (_syncRoot.EnterScope())
        {

            var dstFrame = av_frame_alloc();
            var result = ffmpeg.av_buffersink_get_frame(_filterSinkCtx, dstFrame);

            if (result == ffmpeg.AVERROR(ffmpeg.EAGAIN) || result == ffmpeg.AVERROR_EOF)
            {
                av_frame_free(ref dstFrame);
                return null;
            }

            if (result < 0)
            {
                av_frame_free(ref dstFrame);
                throw new FFmpegException(result, nameof(av_buffersink_get_frame));
            }
            return dstFrame;
        }

    }
}
