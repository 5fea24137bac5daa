/*
 * Builds and runs a libavfilter video graph. The constructor places a buffer source and a
 * buffersink around a caller-supplied filter description, configures the graph, and reads the
 * negotiated output size, pixel format, aspect ratio and time base from the sink's input link.
 * Frames go in through Push and come out through Receive. Push, Receive and Dispose all take the
 * same lock, so the native graph is not freed while one of them is running. CreateFilterString is
 * a static helper that turns an ImageProcessingTransforms description into a comma-separated
 * filter chain in a fixed order, and it returns "null" (a pass-through filter) when no step
 * applies.
 */
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg.Interop;
using MelraLin.Video.FFmpeg.Utils;
using MotionCatalyst.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using FF = FFmpeg.AutoGen.Bindings.DllImport.ffmpeg;
using FormattableString = System.FormattableString;

namespace MelraLin.Video.FFmpeg.Filtering;

public sealed class FFFilterVideo : IDisposable
{
    /// <summary>
    /// Time base of the frames pushed in. It is also written into the buffer source arguments, so
    /// input pts must be expressed in this base.
    /// </summary>
    private readonly AVRational _inTimeBase;

    /// <summary>
    /// The sink and source contexts belong to _graphContext and are released when the graph is
    /// freed, so Dispose only clears these pointers.
    /// </summary>
    private unsafe AVFilterContext* _bufferSinkCtx;

    private unsafe AVFilterContext* _bufferSrcCtx;

    private unsafe AVFilterGraph* _graphContext;

    private bool _disposed;

    /// <summary>
    /// Input link of the sink, read once after configuration. Its format, size, aspect ratio and
    /// time base describe the frames Receive returns.
    /// </summary>
    private unsafe AVFilterLink* _outputLink;

    /// <summary>
    /// Taken from the configured link, so it can differ from the input time base when filters in
    /// the chain change it.
    /// </summary>
    private AVRational _outTimeBase;

    /// <summary>
    /// Serializes construction, Push, Receive and Dispose against the native graph.
    /// </summary>
    private readonly System.Threading.Lock _syncRoot = new();

    public AVRational InTimeBase => _inTimeBase;
    public AVRational OutTimeBase => _outTimeBase;

    public ImageMediaType OutputMediaType { get; }

    /// <summary>
    /// If any step after allocation throws, the graph is still held by this instance, and the
    /// finalizer frees it.
    /// </summary>
    public unsafe FFFilterVideo(string filterString, Size inSize, ImageFormat inFormat, AVRational inTimeBase, AVRational inPixelAR, params ImageFormat[] dstFormats)
    {
        ArgumentNullException.ThrowIfNull(filterString);

        _inTimeBase = inTimeBase;
        ImageFormat outFormat;

        using (_syncRoot.EnterScope())
        {
            _graphContext = FF.avfilter_graph_alloc();
            if (_graphContext == null)
            {
                throw new OutOfMemoryException("avfilter_graph_alloc failed");
            }

            // The global filtering quality becomes swscale flags stored as the graph's
            // scale_sws_opts, so scale filters in the graph, including any inserted for
            // conversion, use them. av_strdup gives libavfilter its own copy.
            var flags = ImageFilteringQualityMode.ImageFilteringQuality.ToFFmpegSWSFlags();
            var swsOpts = FF.av_strdup($"flags={flags}");
            (*_graphContext).scale_sws_opts = swsOpts;

            (*_graphContext).thread_type = 3;
            (*_graphContext).nb_threads = 0;

            // Buffer source arguments. For example, 1920x1080 at time base 1/25 with pixel aspect
            // 0/0 yields "video_size=1920x1080:...:time_base=1/25:pixel_aspect=0/1", because
            // Math.Max keeps the denominator nonzero. Colorspace and range are passed as the
            // enums' integer values.
            string formatString = $"video_size={inSize.Width}x{inSize.Height}:pix_fmt={(int)FFmpegPixelFormatHelper.GetFFmpegFormat(inFormat.PixelFormat)}:time_base={inTimeBase.num}/{inTimeBase.den}:pixel_aspect={inPixelAR.num}/{Math.Max(1, inPixelAR.den)}";
            formatString += $":colorspace={(int)inFormat.ColorSpace}";
            formatString += $":range={(int)inFormat.ColorRange}";

            var buffersrc = FF.avfilter_get_by_name("buffer");
            if (buffersrc == null)
            {
                throw new FFmpegException("Unable to get buffer filter");
            }

            var ret = FF.avfilter_graph_create_filter(ref _bufferSrcCtx, buffersrc, "in", formatString, null, _graphContext);
            FFMpegHelper.ThrowExceptionForErr(ret, nameof(FF.avfilter_graph_create_filter));

            var buffersink = FF.avfilter_get_by_name("buffersink");
            if (buffersink == null)
            {
                throw new FFmpegException("Unable to get buffersink filter");
            }

            // Sink formats are mapped to FFmpeg values, and AV_PIX_FMT_NONE is appended as the
            // list terminator. Distinct keeps first-occurrence order, so formats A, B, A become A,
            // B, NONE.
            var outPixFmts = Enumerable.Append(dstFormats.Select(f => (int)FFmpegPixelFormatHelper.GetFFmpegFormat(f.PixelFormat)), (int)AVPixelFormat.AV_PIX_FMT_NONE).Distinct().ToArray();

            ret = FF.avfilter_graph_create_filter(ref _bufferSinkCtx, buffersink, "out", null, null, _graphContext);
            FFMpegHelper.ThrowExceptionForErr(ret, nameof(FF.avfilter_graph_create_filter));

            // Limits what the sink accepts. Format negotiation in avfilter_graph_config then
            // inserts conversions so that the output link carries one of these formats.
            ret = libavutil.av_opt_set_int_list(
                _bufferSinkCtx, 
                "pix_fmts", 
                outPixFmts, 
                -1L, 
                FF.AV_OPT_SEARCH_CHILDREN);

            FFMpegHelper.ThrowExceptionForErr(ret, nameof(libavutil.av_opt_set_int_list));

            // Endpoint descriptors for parsing. inOut labels the source's open output "in", and
            // ifCtx labels the sink's open input "out", which are the labels an unlabelled chain
            // attaches to. The finally block frees whatever parsing leaves in them.
            AVFilterInOut* inOut = null, ifCtx = null;
            try
            {
                inOut = FF.avfilter_inout_alloc();
                ifCtx = FF.avfilter_inout_alloc();

                if (inOut == null)
                {
                    throw new OutOfMemoryException("avfilter_inout_alloc failed");
                }
                if (ifCtx == null)
                {
                    throw new OutOfMemoryException("avfilter_inout_alloc failed");
                }

                inOut->name = FF.av_strdup("in");
                inOut->filter_ctx = _bufferSrcCtx;
                inOut->pad_idx = 0;
                inOut->next = null;

                ifCtx->name = FF.av_strdup("out");
                ifCtx->filter_ctx = _bufferSinkCtx;
                ifCtx->pad_idx = 0;
                ifCtx->next = null;

                // ifCtx is passed as the graph's open inputs and inOut as its open outputs.
                // Parsing links the ends of the description to them and may rewrite both lists.
                ret = FF.avfilter_graph_parse_ptr(_graphContext, filterString, &ifCtx, &inOut, null);
                FFMpegHelper.ThrowExceptionForErr(ret, $"avfilter_graph_parse failed with filter description {filterString}");

                // Configuration validates the links and negotiates formats. On failure, the
                // exception carries every constructor argument for diagnosis.
                ret = FF.avfilter_graph_config(_graphContext, null);
                if (ret < 0)
                {
                    throw new FFmpegException(ret, nameof(FF.avfilter_graph_config))
                    .AddData(filterString, $"{nameof(filterString)}")
                    .AddData(inSize, nameof(inSize))
                    .AddData(inFormat, nameof(inFormat))
                    .AddData(inTimeBase, $"{nameof(inTimeBase)}")
                    .AddData(inPixelAR, $"{nameof(inPixelAR)}")
                    .AddData(dstFormats, $"{nameof(dstFormats)}");
                }

                if (Log.Video.IsTraceEnabled)
                {
                    var graphDump = FF.avfilter_graph_dump(_graphContext, null);
                    Log.Video.Trace($"\n{new string((sbyte*)graphDump)}");
                }
            }
            finally
            {
                FF.avfilter_inout_free(ref ifCtx);
                FF.avfilter_inout_free(ref inOut);
            }
        }

        // After configuration, the sink's single input link holds the final negotiated values,
        // which become the public output description.
        _outputLink = (AVFilterLink*)(*_bufferSinkCtx).inputs[0];
        _outTimeBase = (*_outputLink).time_base;
        
        outFormat = new ImageFormat(FFmpegPixelFormatHelper.GetImagePixelFormat((AVPixelFormat)(*_outputLink).format));
        OutputMediaType = 
            ImageMediaType.Cache.CreateCached(
                outFormat, 
                new Size((*_outputLink).w, (*_outputLink).h), 
                forceOddDimensions: false, 
                pixelAspectRatio: (*_outputLink).sample_aspect_ratio.ToRational());
    }

    #region Disposable

    /// <summary>
    /// Frees the native graph if Dispose was never called, including when the constructor threw.
    /// </summary>
    ~FFFilterVideo()
    {
        Dispose(isDisposing: false);
    }

    public void Dispose()
    {
        Dispose(isDisposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Freeing the graph releases every filter context, so the raw pointers are only nulled.
    /// _disposed is set in finally, so later calls skip the free even if the first one threw.
    /// </summary>
    private unsafe void Dispose(bool isDisposing)
    {
        using var _ = _syncRoot.EnterScope();
        try
        {
            if (!_disposed)
            {
                FF.avfilter_graph_free(ref _graphContext);
                _outputLink = null;
                _bufferSinkCtx = null;
                _bufferSrcCtx = null;
            }
        }
        finally
        {
            _disposed = true;
        }
    }
    #endregion

    /// <summary>
    /// Frames pushed after disposal are silently ignored. av_buffersrc_write_frame adds its own
    /// reference, so the caller keeps ownership of inputFrame. A null frame marks end of stream,
    /// after which Receive eventually returns false on AVERROR_EOF.
    /// </summary>
    public unsafe void Push(AVFrame* inputFrame)
    {
        using var _ = _syncRoot.EnterScope();
        if (_disposed)
        {
            return;
        }

        var ret = FF.av_buffersrc_write_frame(_bufferSrcCtx, inputFrame);
        FFMpegHelper.ThrowExceptionForErr(ret, nameof(FF.av_buffersrc_write_frame));
    }

    /// <summary>
    /// Pulls the next filtered frame from the sink, with the time base its pts is in. Returns false
    /// when no frame is ready yet (EAGAIN), at end of stream, or after disposal. A returned frame
    /// belongs to the caller, who unreferences and frees it.
    /// </summary>
    public unsafe bool Receive(out AVFrame* outputFrame, out AVRational timeBase)
    {
        using var _ = _syncRoot.EnterScope();
        outputFrame = null;
        timeBase = _outTimeBase;
        if (_disposed)
        {
            return false;
        }

        // A fresh frame is allocated on each call. It is freed on every path that returns false or
        // throws, and handed to the caller only on success.
        var frame = FF.av_frame_alloc();
        var ret = FF.av_buffersink_get_frame(_bufferSinkCtx, frame);
        if (ret == FF.AVERROR(FF.EAGAIN) || ret == FF.AVERROR_EOF)
        {
            FF.av_frame_free(&frame);
            return false;
        }

        if (ret < 0)
        {
            FF.av_frame_free(&frame);
            throw new FFmpegException(ret, nameof(FF.av_buffersink_get_frame));
        }

        outputFrame = frame;
        return true;
    }

    /// <summary>
    /// A fixed culture so that numbers written with string.Format use '.' decimals, for example 1.5
    /// and not 1,5, as the filter parser expects.
    /// </summary>
    private static readonly CultureInfo UsCulture = new CultureInfo("en-us");

    /// <summary>
    /// Steps are appended in this order: vflip, swapuv, custom filter, deinterlace, pad/crop,
    /// square-pixel scaling, rotation, flip, mirror, unsharp, resize. Each step sees the output of
    /// the one before it. The copies made with "with" leave the caller's transformations unchanged.
    /// </summary>
    public static string CreateFilterString(
        ImageProcessingTransforms transformations,
        Size srcSize,
        ColorRange srcColorRange = ColorRange.MPEG,
        ColorSpace srcColorSpace = ColorSpace.ITU709,
        ColorSpace dstColorSpace = ColorSpace.ITU709,
        ColorRange dstColorRange = ColorRange.MPEG,
        bool vflip = false,
        bool swapUv = false,
        bool scaleToRemoveNonSquarePixels = false,
        ChromaAlignment? cropAlignment = null
        )
    {
        if (transformations == null)
            return "null";

        var t = transformations;

        var filters = new List<string>();

        if (vflip)
        {
            filters.Add("vflip");
        }

        if (swapUv)
        {
            filters.Add("swapuv");
        }

        if (!string.IsNullOrWhiteSpace(t.CustomFilter))
        {
            filters.Add(t.CustomFilter);
        }

        // With the override set, only the vflip, swapuv and custom steps are emitted.
        if (t.CustomFilterOverridesAll)
        {
            return filters.Count == 0
                ? "null"
                : string.Join(",", filters);
        }

        // yadif outputs one frame per field or per frame, with its spatial check disabled.
        // deint=all makes it deinterlace every frame, not only those flagged as interlaced.
        if (t.DeinterlaceFilter is not null &&
            t.DeinterlaceFilter.OutputMode != VideoDeinterlaceOutputModeEnum.ExcludeDeinterlacedFrames)
        {
            var yadifFilterDescription = "yadif=";
            switch (t.DeinterlaceFilter.OutputMode)
            {
                case VideoDeinterlaceOutputModeEnum.ExcludeDeinterlacedFrames:
                case VideoDeinterlaceOutputModeEnum.OutputOneFramePerField:
                    yadifFilterDescription += "mode=send_field_nospatial";
                    break;
                case VideoDeinterlaceOutputModeEnum.OutputOneFramePerFrame:
                    yadifFilterDescription += "mode=send_frame_nospatial";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            yadifFilterDescription += ":";

            switch (t.DeinterlaceFilter.FieldOrder)
            {
                case VideoDeinterlaceFieldOrderEnum.TopFieldFirst:
                    yadifFilterDescription += "parity=tff";
                    break;
                case VideoDeinterlaceFieldOrderEnum.BottomFieldFirst:
                    yadifFilterDescription += "parity=bff";
                    break;
                case VideoDeinterlaceFieldOrderEnum.AutoDetect:
                    // idet runs ahead of yadif so that parity=auto can read the field order it
                    // detects.
                    filters.Add("idet");
                    yadifFilterDescription += "parity=auto";
                    break;
                case VideoDeinterlaceFieldOrderEnum.Unknown:
                    break; // leave to default
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // With Unknown parity nothing is appended, so the string already ends in ':'. This
            // check avoids a doubled separator, giving
            // "yadif=mode=send_frame_nospatial:deint=all".
            if (!yadifFilterDescription.EndsWith(':'))
            {
                yadifFilterDescription += ":";
            }
            yadifFilterDescription += "deint=all";

            filters.Add(yadifFilterDescription);
        }

        if (t.CropFilter is not null)
        {
            // ClampToFrame returns the same instance when the crop fits. A different instance
            // means it was adjusted, and both versions are logged.
            var crop = t.CropFilter.ClampToFrame(srcSize, cropAlignment ?? ChromaAlignment.Unknown);
            if (!ReferenceEquals(crop, t.CropFilter))
            {
                Log.Video.Warn($"Crop (left {t.CropFilter.CropLeft}, right {t.CropFilter.CropRight}, top {t.CropFilter.CropTop}, bottom {t.CropFilter.CropBottom}) " +
                    $"does not fit the {srcSize.Width}x{srcSize.Height} frame; using left {crop.CropLeft}, right {crop.CropRight}, top {crop.CropTop}, bottom {crop.CropBottom}.");
            }

            var left = crop.CropLeft;
            var right = crop.CropRight;
            var top = crop.CropTop;
            var bottom = crop.CropBottom;

            // Negative insets turn into padding and positive insets into cropping. Example: width
            // 100 with left -10 and right 20 gives a pad to w=110 with x=10, then crop
            // w=in_w-0-20, which is 90.
            var padLeft = Math.Max(-left, 0.0);
            var padRight = Math.Max(-right, 0.0);
            var padTop = Math.Max(-top, 0.0);
            var padBottom = Math.Max(-bottom, 0.0);

            var cropLeft = Math.Max(left, 0.0);
            var cropRight = Math.Max(right, 0.0);
            var cropTop = Math.Max(top, 0.0);
            var cropBottom = Math.Max(bottom, 0.0);

            var outWidth = srcSize.Width + padLeft + padRight;
            var outHeight = srcSize.Height + padTop + padBottom;

            // Negative insets expand the canvas. Pad before cropping so the expanded canvas
            // can itself be cropped by positive insets.
            if (padLeft > 0 || padRight > 0 || padTop > 0 || padBottom > 0)
            {
                // A default colour means none was set, so black is used. Otherwise #RRGGBB is
                // built from the colour's RGB components, and alpha is dropped.
                var padColor = crop.PaddingColor == default
                    ? "black"
                    : $"#{crop.PaddingColor.R:X2}{crop.PaddingColor.G:X2}{crop.PaddingColor.B:X2}";

                // Invariant formatting keeps the double values in dot-decimal form.
                var padFilterString = FormattableString.Invariant(@$"pad=w={outWidth}:h={outHeight}:x={padLeft}:y={padTop}:color={padColor}");
                filters.Add(padFilterString);
            }

            if (cropLeft > 0 || cropRight > 0 || cropTop > 0 || cropBottom > 0)
            {
                // When a pad precedes this filter, in_w and in_h are the padded size, so positive
                // insets are measured against the expanded canvas.
                var cropFilterString =
                    FormattableString.Invariant(
                        @$"crop=w=in_w-{cropLeft}-{cropRight}:h=in_h-{cropTop}-{cropBottom}:x={cropLeft}:y={cropTop}:keep_aspect={"0"}");

                filters.Add(cropFilterString);
            }
        }

        // Stretches the width by the sample aspect ratio and then declares the pixels square.
        // Because this runs after cropping, insets are measured in source pixels.
        if (scaleToRemoveNonSquarePixels)
        {
            filters.Add("scale=iw*sar:ih,setsar=1");
        }

        if (t.RotateFilter is not null)
        {
            // Wraps the angle once toward [-180, 180]. For example, 270 becomes -90 and -270
            // becomes 90.
            var degrees = t.RotateFilter.Degrees;
            if (degrees > 180)
            {
                degrees -= 360;
            }
            else if (degrees < -180)
            {
                degrees += 360;
            }

            int? nullableTransposeValue = default;
            // Quarter turns map to transpose: 2 rotates counter-clockwise and 1 rotates clockwise.
            // With Flip set, 0 and 3 add the vertical flip to the turn, and Flip is cleared so
            // vflip is not applied again. For example, 270 with Flip gives only transpose=0.
            if (degrees % 360 == -90)
            {
                if (t.Flip)
                {
                    nullableTransposeValue = 0;
                    t = t with { Flip = false };
                }
                else
                {
                    nullableTransposeValue = 2;
                }
            }
            else if (degrees % 360 == 90)
            {
                if (t.Flip)
                {
                    nullableTransposeValue = 3;
                    t = t with { Flip = false };
                }
                else
                {
                    nullableTransposeValue = 1;
                }
            }
            else if (Math.Abs(degrees % 360) == 180)
            {
                // A half turn equals a vertical plus a horizontal flip, so it toggles both. For
                // example, 180 with Flip already set leaves only hflip.
                t = t with
                {
                    Flip = !t.Flip,
                    Mirror = !t.Mirror
                };
            }

            if (nullableTransposeValue.HasValue)
            {
                var transposeValue = nullableTransposeValue.Value;
                filters.Add("transpose=" + transposeValue.ToString());
            }
        }

        if (t.Flip)
        {
            filters.Add("vflip");
        }

        if (t.Mirror)
        {
            filters.Add("hflip");
        }

        if (t.UnsharpFilter is not null)
        {
            filters.Add("format=yuv422p");

            int ClampOdd(int v) => (v % 2 == 0) ? (v - 1) : v;  // unsharp requires odd kernel sizes
            // Even sizes are stepped down, then clamped to 3..63. So 4 becomes 3, 2 becomes 1 and
            // then 3, and 64 becomes 63.
            var lumaSizeX = ClampOdd(t.UnsharpFilter.LumaSizeX).Clamp(3, 63);
            var lumaSizeY = ClampOdd(t.UnsharpFilter.LumaSizeY).Clamp(3, 63);
            var chromaSizeX = ClampOdd(t.UnsharpFilter.ChromaSizeX).Clamp(3, 63);
            var chromaSizeY = ClampOdd(t.UnsharpFilter.ChromaSizeY).Clamp(3, 63);

            var unsharpFilterString =
                string.Format(
                    UsCulture,
                    "unsharp=luma_msize_x={0}:luma_msize_y={1}:luma_amount={2}:chroma_msize_x={3}:chroma_msize_y={4}:chroma_amount={5}",
                    lumaSizeX,
                    lumaSizeY,
                    t.UnsharpFilter.LumaAmount,
                    chromaSizeX,
                    chromaSizeY,
                    t.UnsharpFilter.ChromaAmount);

            filters.Add(unsharpFilterString);
        }

        if (t.ResizeFilter is not null)
        {
            // -1 selects centred placement in the pad below. 0 puts the image at the top left.
            var center = t.ResizeFilter.Center ? -1 : 0;
            // With KeepAspect, the scale fits inside the target box and the pad then fills it to
            // the exact size. For example, 1920x1080 into 1000x1000 scales to about 1000x562, and
            // padding adds the remaining rows.
            var keepAspect = t.ResizeFilter.KeepAspect ? ":force_original_aspect_ratio=decrease" : string.Empty;

            var resizeAlgorithm = t.ResizeFilter.ResizeAlgorithm switch
            {
                ResizeAlgorithmEnum.Bilinear => "bilinear",
                ResizeAlgorithmEnum.Bicubic => "bicubic",
                ResizeAlgorithmEnum.Area => "area",
                ResizeAlgorithmEnum.Point => "neighbor",
                ResizeAlgorithmEnum.LanczosHQ => "lanczos:param0=3",
                ResizeAlgorithmEnum.LanczosUHQ => "lanczos:param0=4",
                _ => throw new ArgumentOutOfRangeException()
            };

            // The colour matrix and range options receive the enums' integer values for source and
            // destination.
            var resize = string.Format(UsCulture, "scale={0}:{1}{2}:flags={3}", t.ResizeFilter.Size.Width, t.ResizeFilter.Size.Height, keepAspect, resizeAlgorithm)
                      + $":in_color_matrix={(int)srcColorSpace}"
                      + $":out_color_matrix={(int)dstColorSpace}"
                      + $":in_range={(int)srcColorRange}"
                      + $":out_range={(int)dstColorRange}";

            if (t.ResizeFilter.KeepAspect)
            {
                var xPlacement = center == -1 ? "(ow-iw)/2" : "0";
                var yPlacement = center == -1 ? "(oh-ih)/2" : "0";
                var padColor = t.ResizeFilter.BackgroundColor == default
                    ? "black"
                    : $"#{t.ResizeFilter.BackgroundColor.R:X2}{t.ResizeFilter.BackgroundColor.G:X2}{t.ResizeFilter.BackgroundColor.B:X2}";

                resize += string.Format(
                    UsCulture,
                    ",pad={0}:{1}:{2}:{3}:color={4}",
                    t.ResizeFilter.Size.Width,
                    t.ResizeFilter.Size.Height,
                    xPlacement,
                    yPlacement,
                    padColor);
            }

            filters.Add(resize);

            // Square pixels are declared only when the target size differs from the source size.
            if (t.ResizeFilter.Size.Width != srcSize.Width || t.ResizeFilter.Size.Height != srcSize.Height)
            {
                filters.Add("setsar=1");
            }
        }

        // The steps are joined with commas into one linear chain that runs from the graph's "in"
        // to its "out".
        return filters.Count == 0
            ? "null"
            : string.Join(",", filters);
    }

}
