// Stand-in for FFmpeg.AutoGen.Bindings.DllImport (FFmpeg bindings that call the native libraries through
// DllImport): the functions and constants the code calls, each handed on to the served FFmpeg.AutoGen
// package (FFmpeg.AutoGen.ffmpeg), which binds the same native functions. The structs and enums are the
// package's own (FFmpeg.AutoGen.*); FFmpeg.AutoGen.Bindings.DllImport.Usings.props names them for the
// code that reaches them through this namespace.
// ReSharper disable InconsistentNaming

namespace FFmpeg.AutoGen.Bindings.DllImport
{
    public static unsafe class ffmpeg
    {
        public const int AV_BUFFER_FLAG_READONLY = global::FFmpeg.AutoGen.ffmpeg.AV_BUFFER_FLAG_READONLY;
        public static readonly ulong AV_CH_LAYOUT_STEREO = global::FFmpeg.AutoGen.ffmpeg.AV_CH_LAYOUT_STEREO;
        public const int AV_CODEC_FLAG_4MV = global::FFmpeg.AutoGen.ffmpeg.AV_CODEC_FLAG_4MV;
        public const int AV_CODEC_FLAG_AC_PRED = global::FFmpeg.AutoGen.ffmpeg.AV_CODEC_FLAG_AC_PRED;
        public const int AV_CODEC_FLAG_QSCALE = global::FFmpeg.AutoGen.ffmpeg.AV_CODEC_FLAG_QSCALE;
        public const int AV_LOG_DEBUG = global::FFmpeg.AutoGen.ffmpeg.AV_LOG_DEBUG;
        public const int AV_LOG_ERROR = global::FFmpeg.AutoGen.ffmpeg.AV_LOG_ERROR;
        public const int AV_LOG_FATAL = global::FFmpeg.AutoGen.ffmpeg.AV_LOG_FATAL;
        public const int AV_LOG_INFO = global::FFmpeg.AutoGen.ffmpeg.AV_LOG_INFO;
        public const int AV_LOG_PANIC = global::FFmpeg.AutoGen.ffmpeg.AV_LOG_PANIC;
        public const int AV_LOG_TRACE = global::FFmpeg.AutoGen.ffmpeg.AV_LOG_TRACE;
        public const int AV_LOG_VERBOSE = global::FFmpeg.AutoGen.ffmpeg.AV_LOG_VERBOSE;
        public const int AV_LOG_WARNING = global::FFmpeg.AutoGen.ffmpeg.AV_LOG_WARNING;
        public static readonly long AV_NOPTS_VALUE = global::FFmpeg.AutoGen.ffmpeg.AV_NOPTS_VALUE;
        public const int AV_OPT_SEARCH_CHILDREN = global::FFmpeg.AutoGen.ffmpeg.AV_OPT_SEARCH_CHILDREN;
        public const int AV_PIX_FMT_FLAG_BITSTREAM = global::FFmpeg.AutoGen.ffmpeg.AV_PIX_FMT_FLAG_BITSTREAM;
        public const int AV_PIX_FMT_FLAG_HWACCEL = global::FFmpeg.AutoGen.ffmpeg.AV_PIX_FMT_FLAG_HWACCEL;
        public const int AV_PIX_FMT_FLAG_PAL = global::FFmpeg.AutoGen.ffmpeg.AV_PIX_FMT_FLAG_PAL;
        public static readonly int AVERROR_EOF = global::FFmpeg.AutoGen.ffmpeg.AVERROR_EOF;
        public static readonly int AVERROR_INVALIDDATA = global::FFmpeg.AutoGen.ffmpeg.AVERROR_INVALIDDATA;
        public const int AVFMT_GLOBALHEADER = global::FFmpeg.AutoGen.ffmpeg.AVFMT_GLOBALHEADER;
        public const int AVFMT_TS_NONSTRICT = global::FFmpeg.AutoGen.ffmpeg.AVFMT_TS_NONSTRICT;
        public const int AVSEEK_FLAG_BACKWARD = global::FFmpeg.AutoGen.ffmpeg.AVSEEK_FLAG_BACKWARD;
        public static readonly int EAGAIN = global::FFmpeg.AutoGen.ffmpeg.EAGAIN;
        public static readonly int EINVAL = global::FFmpeg.AutoGen.ffmpeg.EINVAL;
        public const int FF_THREAD_FRAME = global::FFmpeg.AutoGen.ffmpeg.FF_THREAD_FRAME;
        public const int FF_THREAD_SLICE = global::FFmpeg.AutoGen.ffmpeg.FF_THREAD_SLICE;
        public const int SWS_AREA = global::FFmpeg.AutoGen.ffmpeg.SWS_AREA;
        public const int INT_MAX = int.MaxValue;
        public const int SWS_BICUBIC = global::FFmpeg.AutoGen.ffmpeg.SWS_BICUBIC;
        public const int SWS_BILINEAR = global::FFmpeg.AutoGen.ffmpeg.SWS_BILINEAR;
        public const int SWS_LANCZOS = global::FFmpeg.AutoGen.ffmpeg.SWS_LANCZOS;
        public const int SWS_POINT = global::FFmpeg.AutoGen.ffmpeg.SWS_POINT;
        public static global::FFmpeg.AutoGen.AVAudioFifo* av_audio_fifo_alloc(global::FFmpeg.AutoGen.AVSampleFormat @sample_fmt, int @channels, int @nb_samples) => global::FFmpeg.AutoGen.ffmpeg.av_audio_fifo_alloc(@sample_fmt, @channels, @nb_samples);
        public static void av_audio_fifo_free(global::FFmpeg.AutoGen.AVAudioFifo* @af) => global::FFmpeg.AutoGen.ffmpeg.av_audio_fifo_free(@af);
        public static int av_audio_fifo_read(global::FFmpeg.AutoGen.AVAudioFifo* @af, void** @data, int @nb_samples) => global::FFmpeg.AutoGen.ffmpeg.av_audio_fifo_read(@af, @data, @nb_samples);
        public static int av_audio_fifo_write(global::FFmpeg.AutoGen.AVAudioFifo* @af, void** @data, int @nb_samples) => global::FFmpeg.AutoGen.ffmpeg.av_audio_fifo_write(@af, @data, @nb_samples);
        public static int av_bsf_alloc(global::FFmpeg.AutoGen.AVBitStreamFilter* @filter, global::FFmpeg.AutoGen.AVBSFContext** @ctx) => global::FFmpeg.AutoGen.ffmpeg.av_bsf_alloc(@filter, @ctx);
        public static void av_bsf_free(global::FFmpeg.AutoGen.AVBSFContext** @ctx) => global::FFmpeg.AutoGen.ffmpeg.av_bsf_free(@ctx);
        public static global::FFmpeg.AutoGen.AVBitStreamFilter* av_bsf_get_by_name(string @name) => global::FFmpeg.AutoGen.ffmpeg.av_bsf_get_by_name(@name);
        public static int av_bsf_init(global::FFmpeg.AutoGen.AVBSFContext* @ctx) => global::FFmpeg.AutoGen.ffmpeg.av_bsf_init(@ctx);
        public static int av_bsf_receive_packet(global::FFmpeg.AutoGen.AVBSFContext* @ctx, global::FFmpeg.AutoGen.AVPacket* @pkt) => global::FFmpeg.AutoGen.ffmpeg.av_bsf_receive_packet(@ctx, @pkt);
        public static int av_bsf_send_packet(global::FFmpeg.AutoGen.AVBSFContext* @ctx, global::FFmpeg.AutoGen.AVPacket* @pkt) => global::FFmpeg.AutoGen.ffmpeg.av_bsf_send_packet(@ctx, @pkt);
        public static global::FFmpeg.AutoGen.AVBufferRef* av_buffer_create(byte* @data, ulong @size, global::FFmpeg.AutoGen.av_buffer_create_free_func @free, void* @opaque, int @flags) => global::FFmpeg.AutoGen.ffmpeg.av_buffer_create(@data, @size, @free, @opaque, @flags);
        public static global::FFmpeg.AutoGen.AVBufferRef* av_buffer_ref(global::FFmpeg.AutoGen.AVBufferRef* @buf) => global::FFmpeg.AutoGen.ffmpeg.av_buffer_ref(@buf);
        public static void av_buffer_unref(global::FFmpeg.AutoGen.AVBufferRef** @buf) => global::FFmpeg.AutoGen.ffmpeg.av_buffer_unref(@buf);
        public static int av_buffersink_get_frame(global::FFmpeg.AutoGen.AVFilterContext* @ctx, global::FFmpeg.AutoGen.AVFrame* @frame) => global::FFmpeg.AutoGen.ffmpeg.av_buffersink_get_frame(@ctx, @frame);
        public static int av_buffersrc_write_frame(global::FFmpeg.AutoGen.AVFilterContext* @ctx, global::FFmpeg.AutoGen.AVFrame* @frame) => global::FFmpeg.AutoGen.ffmpeg.av_buffersrc_write_frame(@ctx, @frame);
        public static int av_channel_layout_from_mask(global::FFmpeg.AutoGen.AVChannelLayout* @channel_layout, ulong @mask) => global::FFmpeg.AutoGen.ffmpeg.av_channel_layout_from_mask(@channel_layout, @mask);
        public static void av_channel_layout_uninit(global::FFmpeg.AutoGen.AVChannelLayout* @channel_layout) => global::FFmpeg.AutoGen.ffmpeg.av_channel_layout_uninit(@channel_layout);
        public static int av_cmp_q(global::FFmpeg.AutoGen.AVRational @a, global::FFmpeg.AutoGen.AVRational @b) => global::FFmpeg.AutoGen.ffmpeg.av_cmp_q(@a, @b);
        public static global::FFmpeg.AutoGen.AVRational av_d2q(double @d, int @max) => global::FFmpeg.AutoGen.ffmpeg.av_d2q(@d, @max);
        public static void av_dict_free(global::FFmpeg.AutoGen.AVDictionary** @m) => global::FFmpeg.AutoGen.ffmpeg.av_dict_free(@m);
        public static int av_dict_set(global::FFmpeg.AutoGen.AVDictionary** @pm, string @key, string @value, int @flags) => global::FFmpeg.AutoGen.ffmpeg.av_dict_set(@pm, @key, @value, @flags);
        public static void av_dump_format(global::FFmpeg.AutoGen.AVFormatContext* @ic, int @index, string @url, int @is_output) => global::FFmpeg.AutoGen.ffmpeg.av_dump_format(@ic, @index, @url, @is_output);
        public static global::FFmpeg.AutoGen.AVFrame* av_frame_alloc() => global::FFmpeg.AutoGen.ffmpeg.av_frame_alloc();
        public static global::FFmpeg.AutoGen.AVFrame* av_frame_clone(global::FFmpeg.AutoGen.AVFrame* @src) => global::FFmpeg.AutoGen.ffmpeg.av_frame_clone(@src);
        public static void av_frame_free(global::FFmpeg.AutoGen.AVFrame** @frame) => global::FFmpeg.AutoGen.ffmpeg.av_frame_free(@frame);
        public static void av_frame_unref(global::FFmpeg.AutoGen.AVFrame* @frame) => global::FFmpeg.AutoGen.ffmpeg.av_frame_unref(@frame);
        public static void av_free(void* @ptr) => global::FFmpeg.AutoGen.ffmpeg.av_free(@ptr);
        public static int av_get_bytes_per_sample(global::FFmpeg.AutoGen.AVSampleFormat @sample_fmt) => global::FFmpeg.AutoGen.ffmpeg.av_get_bytes_per_sample(@sample_fmt);
        public static global::FFmpeg.AutoGen.AVBufferRef* av_hwdevice_ctx_alloc(global::FFmpeg.AutoGen.AVHWDeviceType @type) => global::FFmpeg.AutoGen.ffmpeg.av_hwdevice_ctx_alloc(@type);
        public static int av_hwdevice_ctx_create(global::FFmpeg.AutoGen.AVBufferRef** @device_ctx, global::FFmpeg.AutoGen.AVHWDeviceType @type, string @device, global::FFmpeg.AutoGen.AVDictionary* @opts, int @flags) => global::FFmpeg.AutoGen.ffmpeg.av_hwdevice_ctx_create(@device_ctx, @type, @device, @opts, @flags);
        public static int av_hwdevice_ctx_init(global::FFmpeg.AutoGen.AVBufferRef* @ref) => global::FFmpeg.AutoGen.ffmpeg.av_hwdevice_ctx_init(@ref);
        public static global::FFmpeg.AutoGen.AVBufferRef* av_hwframe_ctx_alloc(global::FFmpeg.AutoGen.AVBufferRef* @device_ctx) => global::FFmpeg.AutoGen.ffmpeg.av_hwframe_ctx_alloc(@device_ctx);
        public static int av_hwframe_ctx_init(global::FFmpeg.AutoGen.AVBufferRef* @ref) => global::FFmpeg.AutoGen.ffmpeg.av_hwframe_ctx_init(@ref);
        public static int av_image_check_size(uint @w, uint @h, int @log_offset, void* @log_ctx) => global::FFmpeg.AutoGen.ffmpeg.av_image_check_size(@w, @h, @log_offset, @log_ctx);
        public static void av_image_copy(ref global::FFmpeg.AutoGen.byte_ptrArray4 @dst_data, ref global::FFmpeg.AutoGen.int_array4 @dst_linesizes, ref global::FFmpeg.AutoGen.byte_ptrArray4 @src_data, ref global::FFmpeg.AutoGen.int_array4 @src_linesizes, global::FFmpeg.AutoGen.AVPixelFormat @pix_fmt, int @width, int @height) => global::FFmpeg.AutoGen.ffmpeg.av_image_copy(ref @dst_data, ref @dst_linesizes, ref @src_data, ref @src_linesizes, @pix_fmt, @width, @height);
        public static int av_image_fill_arrays(ref global::FFmpeg.AutoGen.byte_ptrArray4 @dst_data, ref global::FFmpeg.AutoGen.int_array4 @dst_linesize, byte* @src, global::FFmpeg.AutoGen.AVPixelFormat @pix_fmt, int @width, int @height, int @align) => global::FFmpeg.AutoGen.ffmpeg.av_image_fill_arrays(ref @dst_data, ref @dst_linesize, @src, @pix_fmt, @width, @height, @align);
        public static int av_image_fill_linesizes(ref global::FFmpeg.AutoGen.int_array4 @linesizes, global::FFmpeg.AutoGen.AVPixelFormat @pix_fmt, int @width) => global::FFmpeg.AutoGen.ffmpeg.av_image_fill_linesizes(ref @linesizes, @pix_fmt, @width);
        public static int av_image_get_buffer_size(global::FFmpeg.AutoGen.AVPixelFormat @pix_fmt, int @width, int @height, int @align) => global::FFmpeg.AutoGen.ffmpeg.av_image_get_buffer_size(@pix_fmt, @width, @height, @align);
        public static int av_image_get_linesize(global::FFmpeg.AutoGen.AVPixelFormat @pix_fmt, int @width, int @plane) => global::FFmpeg.AutoGen.ffmpeg.av_image_get_linesize(@pix_fmt, @width, @plane);
        public static uint av_int_list_length_for_size(uint @elsize, void* @list, ulong @term) => global::FFmpeg.AutoGen.ffmpeg.av_int_list_length_for_size(@elsize, @list, @term);
        public static int av_interleaved_write_frame(global::FFmpeg.AutoGen.AVFormatContext* @s, global::FFmpeg.AutoGen.AVPacket* @pkt) => global::FFmpeg.AutoGen.ffmpeg.av_interleaved_write_frame(@s, @pkt);
        public static void av_log_format_line(void* @ptr, int @level, string @fmt, byte* @vl, byte* @line, int @line_size, int* @print_prefix) => global::FFmpeg.AutoGen.ffmpeg.av_log_format_line(@ptr, @level, @fmt, @vl, @line, @line_size, @print_prefix);
        public static int av_log_get_level() => global::FFmpeg.AutoGen.ffmpeg.av_log_get_level();
        public static void av_log_set_callback(global::FFmpeg.AutoGen.av_log_set_callback_callback_func @callback) => global::FFmpeg.AutoGen.ffmpeg.av_log_set_callback(@callback);
        public static void av_log_set_level(int @level) => global::FFmpeg.AutoGen.ffmpeg.av_log_set_level(@level);
        public static void* av_malloc(ulong @size) => global::FFmpeg.AutoGen.ffmpeg.av_malloc(@size);
        public static int av_opt_get_int(void* @obj, string @name, int @search_flags, long* @out_val) => global::FFmpeg.AutoGen.ffmpeg.av_opt_get_int(@obj, @name, @search_flags, @out_val);
        public static int av_opt_set_bin(void* @obj, string @name, byte* @val, int @size, int @search_flags) => global::FFmpeg.AutoGen.ffmpeg.av_opt_set_bin(@obj, @name, @val, @size, @search_flags);
        public static int av_opt_set_chlayout(void* @obj, string @name, global::FFmpeg.AutoGen.AVChannelLayout* @layout, int @search_flags) => global::FFmpeg.AutoGen.ffmpeg.av_opt_set_chlayout(@obj, @name, @layout, @search_flags);
        public static int av_opt_set_int(void* @obj, string @name, long @val, int @search_flags) => global::FFmpeg.AutoGen.ffmpeg.av_opt_set_int(@obj, @name, @val, @search_flags);
        public static int av_opt_set_sample_fmt(void* @obj, string @name, global::FFmpeg.AutoGen.AVSampleFormat @fmt, int @search_flags) => global::FFmpeg.AutoGen.ffmpeg.av_opt_set_sample_fmt(@obj, @name, @fmt, @search_flags);
        public static void av_packet_free(global::FFmpeg.AutoGen.AVPacket** @pkt) => global::FFmpeg.AutoGen.ffmpeg.av_packet_free(@pkt);
        public static void av_packet_rescale_ts(global::FFmpeg.AutoGen.AVPacket* @pkt, global::FFmpeg.AutoGen.AVRational @tb_src, global::FFmpeg.AutoGen.AVRational @tb_dst) => global::FFmpeg.AutoGen.ffmpeg.av_packet_rescale_ts(@pkt, @tb_src, @tb_dst);
        public static void av_packet_unref(global::FFmpeg.AutoGen.AVPacket* @pkt) => global::FFmpeg.AutoGen.ffmpeg.av_packet_unref(@pkt);
        public static int av_pix_fmt_count_planes(global::FFmpeg.AutoGen.AVPixelFormat @pix_fmt) => global::FFmpeg.AutoGen.ffmpeg.av_pix_fmt_count_planes(@pix_fmt);
        public static global::FFmpeg.AutoGen.AVPixFmtDescriptor* av_pix_fmt_desc_get(global::FFmpeg.AutoGen.AVPixelFormat @pix_fmt) => global::FFmpeg.AutoGen.ffmpeg.av_pix_fmt_desc_get(@pix_fmt);
        public static int av_pix_fmt_get_chroma_sub_sample(global::FFmpeg.AutoGen.AVPixelFormat @pix_fmt, int* @h_shift, int* @v_shift) => global::FFmpeg.AutoGen.ffmpeg.av_pix_fmt_get_chroma_sub_sample(@pix_fmt, @h_shift, @v_shift);
        public static int av_read_frame(global::FFmpeg.AutoGen.AVFormatContext* @s, global::FFmpeg.AutoGen.AVPacket* @pkt) => global::FFmpeg.AutoGen.ffmpeg.av_read_frame(@s, @pkt);
        public static long av_rescale_q(long @a, global::FFmpeg.AutoGen.AVRational @bq, global::FFmpeg.AutoGen.AVRational @cq) => global::FFmpeg.AutoGen.ffmpeg.av_rescale_q(@a, @bq, @cq);
        public static int av_sample_fmt_is_planar(global::FFmpeg.AutoGen.AVSampleFormat @sample_fmt) => global::FFmpeg.AutoGen.ffmpeg.av_sample_fmt_is_planar(@sample_fmt);
        public static int av_seek_frame(global::FFmpeg.AutoGen.AVFormatContext* @s, int @stream_index, long @timestamp, int @flags) => global::FFmpeg.AutoGen.ffmpeg.av_seek_frame(@s, @stream_index, @timestamp, @flags);
        public static byte* av_strdup(string @s) => global::FFmpeg.AutoGen.ffmpeg.av_strdup(@s);
        public static int av_strerror(int @errnum, byte* @errbuf, ulong @errbuf_size) => global::FFmpeg.AutoGen.ffmpeg.av_strerror(@errnum, @errbuf, @errbuf_size);
        public static int av_write_trailer(global::FFmpeg.AutoGen.AVFormatContext* @s) => global::FFmpeg.AutoGen.ffmpeg.av_write_trailer(@s);
        public static global::FFmpeg.AutoGen.AVCodecContext* avcodec_alloc_context3(global::FFmpeg.AutoGen.AVCodec* @codec) => global::FFmpeg.AutoGen.ffmpeg.avcodec_alloc_context3(@codec);
        public static global::FFmpeg.AutoGen.AVCodec* avcodec_find_decoder(global::FFmpeg.AutoGen.AVCodecID @id) => global::FFmpeg.AutoGen.ffmpeg.avcodec_find_decoder(@id);
        public static global::FFmpeg.AutoGen.AVCodec* avcodec_find_encoder(global::FFmpeg.AutoGen.AVCodecID @id) => global::FFmpeg.AutoGen.ffmpeg.avcodec_find_encoder(@id);
        public static global::FFmpeg.AutoGen.AVCodec* avcodec_find_encoder_by_name(string @name) => global::FFmpeg.AutoGen.ffmpeg.avcodec_find_encoder_by_name(@name);
        public static void avcodec_flush_buffers(global::FFmpeg.AutoGen.AVCodecContext* @avctx) => global::FFmpeg.AutoGen.ffmpeg.avcodec_flush_buffers(@avctx);
        public static void avcodec_free_context(global::FFmpeg.AutoGen.AVCodecContext** @avctx) => global::FFmpeg.AutoGen.ffmpeg.avcodec_free_context(@avctx);
        public static global::FFmpeg.AutoGen.AVCodecHWConfig* avcodec_get_hw_config(global::FFmpeg.AutoGen.AVCodec* @codec, int @index) => global::FFmpeg.AutoGen.ffmpeg.avcodec_get_hw_config(@codec, @index);
        public static int avcodec_get_supported_config(global::FFmpeg.AutoGen.AVCodecContext* @avctx, global::FFmpeg.AutoGen.AVCodec* @codec, global::FFmpeg.AutoGen.AVCodecConfig @config, uint @flags, void** @out_configs, int* @out_num_configs) => global::FFmpeg.AutoGen.ffmpeg.avcodec_get_supported_config(@avctx, @codec, @config, @flags, @out_configs, @out_num_configs);
        public static string avcodec_license() => global::FFmpeg.AutoGen.ffmpeg.avcodec_license();
        public static int avcodec_parameters_copy(global::FFmpeg.AutoGen.AVCodecParameters* @dst, global::FFmpeg.AutoGen.AVCodecParameters* @src) => global::FFmpeg.AutoGen.ffmpeg.avcodec_parameters_copy(@dst, @src);
        public static int avcodec_parameters_from_context(global::FFmpeg.AutoGen.AVCodecParameters* @par, global::FFmpeg.AutoGen.AVCodecContext* @codec) => global::FFmpeg.AutoGen.ffmpeg.avcodec_parameters_from_context(@par, @codec);
        public static int avcodec_receive_frame(global::FFmpeg.AutoGen.AVCodecContext* @avctx, global::FFmpeg.AutoGen.AVFrame* @frame) => global::FFmpeg.AutoGen.ffmpeg.avcodec_receive_frame(@avctx, @frame);
        public static int avcodec_receive_packet(global::FFmpeg.AutoGen.AVCodecContext* @avctx, global::FFmpeg.AutoGen.AVPacket* @avpkt) => global::FFmpeg.AutoGen.ffmpeg.avcodec_receive_packet(@avctx, @avpkt);
        public static int avcodec_send_frame(global::FFmpeg.AutoGen.AVCodecContext* @avctx, global::FFmpeg.AutoGen.AVFrame* @frame) => global::FFmpeg.AutoGen.ffmpeg.avcodec_send_frame(@avctx, @frame);
        public static int avcodec_send_packet(global::FFmpeg.AutoGen.AVCodecContext* @avctx, global::FFmpeg.AutoGen.AVPacket* @avpkt) => global::FFmpeg.AutoGen.ffmpeg.avcodec_send_packet(@avctx, @avpkt);
        public static uint avcodec_version() => global::FFmpeg.AutoGen.ffmpeg.avcodec_version();
        public static string avdevice_license() => global::FFmpeg.AutoGen.ffmpeg.avdevice_license();
        public static uint avdevice_version() => global::FFmpeg.AutoGen.ffmpeg.avdevice_version();
        public static int AVERROR<T1>(T1 @a) => global::FFmpeg.AutoGen.ffmpeg.AVERROR(@a);
        public static global::FFmpeg.AutoGen.AVFilter* avfilter_get_by_name(string @name) => global::FFmpeg.AutoGen.ffmpeg.avfilter_get_by_name(@name);
        public static global::FFmpeg.AutoGen.AVFilterGraph* avfilter_graph_alloc() => global::FFmpeg.AutoGen.ffmpeg.avfilter_graph_alloc();
        public static int avfilter_graph_config(global::FFmpeg.AutoGen.AVFilterGraph* @graphctx, void* @log_ctx) => global::FFmpeg.AutoGen.ffmpeg.avfilter_graph_config(@graphctx, @log_ctx);
        public static int avfilter_graph_create_filter(global::FFmpeg.AutoGen.AVFilterContext** @filt_ctx, global::FFmpeg.AutoGen.AVFilter* @filt, string @name, string @args, void* @opaque, global::FFmpeg.AutoGen.AVFilterGraph* @graph_ctx) => global::FFmpeg.AutoGen.ffmpeg.avfilter_graph_create_filter(@filt_ctx, @filt, @name, @args, @opaque, @graph_ctx);
        public static byte* avfilter_graph_dump(global::FFmpeg.AutoGen.AVFilterGraph* @graph, string @options) => global::FFmpeg.AutoGen.ffmpeg.avfilter_graph_dump(@graph, @options);
        public static void avfilter_graph_free(global::FFmpeg.AutoGen.AVFilterGraph** @graph) => global::FFmpeg.AutoGen.ffmpeg.avfilter_graph_free(@graph);
        public static int avfilter_graph_parse(global::FFmpeg.AutoGen.AVFilterGraph* @graph, string @filters, global::FFmpeg.AutoGen.AVFilterInOut* @inputs, global::FFmpeg.AutoGen.AVFilterInOut* @outputs, void* @log_ctx) => global::FFmpeg.AutoGen.ffmpeg.avfilter_graph_parse(@graph, @filters, @inputs, @outputs, @log_ctx);
        public static int avfilter_graph_parse_ptr(global::FFmpeg.AutoGen.AVFilterGraph* @graph, string @filters, global::FFmpeg.AutoGen.AVFilterInOut** @inputs, global::FFmpeg.AutoGen.AVFilterInOut** @outputs, void* @log_ctx) => global::FFmpeg.AutoGen.ffmpeg.avfilter_graph_parse_ptr(@graph, @filters, @inputs, @outputs, @log_ctx);
        public static global::FFmpeg.AutoGen.AVFilterInOut* avfilter_inout_alloc() => global::FFmpeg.AutoGen.ffmpeg.avfilter_inout_alloc();
        public static void avfilter_inout_free(global::FFmpeg.AutoGen.AVFilterInOut** @inout) => global::FFmpeg.AutoGen.ffmpeg.avfilter_inout_free(@inout);
        public static string avfilter_license() => global::FFmpeg.AutoGen.ffmpeg.avfilter_license();
        public static int avfilter_link(global::FFmpeg.AutoGen.AVFilterContext* @src, uint @srcpad, global::FFmpeg.AutoGen.AVFilterContext* @dst, uint @dstpad) => global::FFmpeg.AutoGen.ffmpeg.avfilter_link(@src, @srcpad, @dst, @dstpad);
        public static uint avfilter_version() => global::FFmpeg.AutoGen.ffmpeg.avfilter_version();
        public static int avformat_alloc_output_context2(global::FFmpeg.AutoGen.AVFormatContext** @ctx, global::FFmpeg.AutoGen.AVOutputFormat* @oformat, string @format_name, string @filename) => global::FFmpeg.AutoGen.ffmpeg.avformat_alloc_output_context2(@ctx, @oformat, @format_name, @filename);
        public static void avformat_close_input(global::FFmpeg.AutoGen.AVFormatContext** @s) => global::FFmpeg.AutoGen.ffmpeg.avformat_close_input(@s);
        public static string avformat_license() => global::FFmpeg.AutoGen.ffmpeg.avformat_license();
        public static global::FFmpeg.AutoGen.AVStream* avformat_new_stream(global::FFmpeg.AutoGen.AVFormatContext* @s, global::FFmpeg.AutoGen.AVCodec* @codec) => global::FFmpeg.AutoGen.ffmpeg.avformat_new_stream(@s, @codec);
        public static uint avformat_version() => global::FFmpeg.AutoGen.ffmpeg.avformat_version();
        public static int avformat_write_header(global::FFmpeg.AutoGen.AVFormatContext* @s, global::FFmpeg.AutoGen.AVDictionary** @options) => global::FFmpeg.AutoGen.ffmpeg.avformat_write_header(@s, @options);
        public static string avutil_license() => global::FFmpeg.AutoGen.ffmpeg.avutil_license();
        public static uint avutil_version() => global::FFmpeg.AutoGen.ffmpeg.avutil_version();
        public static global::FFmpeg.AutoGen.SwrContext* swr_alloc() => global::FFmpeg.AutoGen.ffmpeg.swr_alloc();
        public static void swr_close(global::FFmpeg.AutoGen.SwrContext* @s) => global::FFmpeg.AutoGen.ffmpeg.swr_close(@s);
        public static void swr_free(global::FFmpeg.AutoGen.SwrContext** @s) => global::FFmpeg.AutoGen.ffmpeg.swr_free(@s);
        public static int swr_init(global::FFmpeg.AutoGen.SwrContext* @s) => global::FFmpeg.AutoGen.ffmpeg.swr_init(@s);
        public static string swresample_license() => global::FFmpeg.AutoGen.ffmpeg.swresample_license();
        public static uint swresample_version() => global::FFmpeg.AutoGen.ffmpeg.swresample_version();
        public static void sws_freeContext(global::FFmpeg.AutoGen.SwsContext* @swsContext) => global::FFmpeg.AutoGen.ffmpeg.sws_freeContext(@swsContext);
        public static int sws_scale(global::FFmpeg.AutoGen.SwsContext* @c, global::System.Byte*[] @srcSlice, global::System.Int32[] @srcStride, int @srcSliceY, int @srcSliceH, global::System.Byte*[] @dst, global::System.Int32[] @dstStride) => global::FFmpeg.AutoGen.ffmpeg.sws_scale(@c, @srcSlice, @srcStride, @srcSliceY, @srcSliceH, @dst, @dstStride);
        public static int sws_setColorspaceDetails(global::FFmpeg.AutoGen.SwsContext* @c, ref global::FFmpeg.AutoGen.int_array4 @inv_table, int @srcRange, ref global::FFmpeg.AutoGen.int_array4 @table, int @dstRange, int @brightness, int @contrast, int @saturation) => global::FFmpeg.AutoGen.ffmpeg.sws_setColorspaceDetails(@c, ref @inv_table, @srcRange, ref @table, @dstRange, @brightness, @contrast, @saturation);
        public static string swscale_license() => global::FFmpeg.AutoGen.ffmpeg.swscale_license();
        public static uint swscale_version() => global::FFmpeg.AutoGen.ffmpeg.swscale_version();

        // Opening and closing the output file of a format context.
        public const int AVFMT_NOFILE = global::FFmpeg.AutoGen.ffmpeg.AVFMT_NOFILE;
        public const int AVIO_FLAG_WRITE = global::FFmpeg.AutoGen.ffmpeg.AVIO_FLAG_WRITE;
        public static int avio_open(global::FFmpeg.AutoGen.AVIOContext** @s, string @url, int @flags) => global::FFmpeg.AutoGen.ffmpeg.avio_open(@s, @url, @flags);
        public static int avio_closep(global::FFmpeg.AutoGen.AVIOContext** @s) => global::FFmpeg.AutoGen.ffmpeg.avio_closep(@s);
        public static void avformat_free_context(global::FFmpeg.AutoGen.AVFormatContext* @s) => global::FFmpeg.AutoGen.ffmpeg.avformat_free_context(@s);

        // Opening a video encoder.
        public const int AV_CODEC_FLAG_GLOBAL_HEADER = global::FFmpeg.AutoGen.ffmpeg.AV_CODEC_FLAG_GLOBAL_HEADER;
        public static int avcodec_open2(global::FFmpeg.AutoGen.AVCodecContext* @avctx, global::FFmpeg.AutoGen.AVCodec* @codec, global::FFmpeg.AutoGen.AVDictionary** @options) => global::FFmpeg.AutoGen.ffmpeg.avcodec_open2(@avctx, @codec, @options);
        public static int av_reduce(int* @dst_num, int* @dst_den, long @num, long @den, long @max) => global::FFmpeg.AutoGen.ffmpeg.av_reduce(@dst_num, @dst_den, @num, @den, @max);

        // Opening a video file for decoding (055 VideoDecoderFFmpeg).
        public static int avformat_open_input(global::FFmpeg.AutoGen.AVFormatContext** @ps, string @url, global::FFmpeg.AutoGen.AVInputFormat* @fmt, global::FFmpeg.AutoGen.AVDictionary** @options) => global::FFmpeg.AutoGen.ffmpeg.avformat_open_input(@ps, @url, @fmt, @options);
        public static int avformat_find_stream_info(global::FFmpeg.AutoGen.AVFormatContext* @ic, global::FFmpeg.AutoGen.AVDictionary** @options) => global::FFmpeg.AutoGen.ffmpeg.avformat_find_stream_info(@ic, @options);
        public static int av_find_best_stream(global::FFmpeg.AutoGen.AVFormatContext* @ic, global::FFmpeg.AutoGen.AVMediaType @type, int @wanted_stream_nb, int @related_stream, global::FFmpeg.AutoGen.AVCodec** @decoder_ret, int @flags) => global::FFmpeg.AutoGen.ffmpeg.av_find_best_stream(@ic, @type, @wanted_stream_nb, @related_stream, @decoder_ret, @flags);
        public static int avcodec_parameters_to_context(global::FFmpeg.AutoGen.AVCodecContext* @codec, global::FFmpeg.AutoGen.AVCodecParameters* @par) => global::FFmpeg.AutoGen.ffmpeg.avcodec_parameters_to_context(@codec, @par);
        public static global::FFmpeg.AutoGen.AVPacket* av_packet_alloc() => global::FFmpeg.AutoGen.ffmpeg.av_packet_alloc();

        // Resampling audio and cutting it into encoder frames.
        public static int swr_convert_frame(global::FFmpeg.AutoGen.SwrContext* @s, global::FFmpeg.AutoGen.AVFrame* @output, global::FFmpeg.AutoGen.AVFrame* @input) => global::FFmpeg.AutoGen.ffmpeg.swr_convert_frame(@s, @output, @input);
        public static int av_channel_layout_copy(global::FFmpeg.AutoGen.AVChannelLayout* @dst, global::FFmpeg.AutoGen.AVChannelLayout* @src) => global::FFmpeg.AutoGen.ffmpeg.av_channel_layout_copy(@dst, @src);
        public static int av_audio_fifo_size(global::FFmpeg.AutoGen.AVAudioFifo* @af) => global::FFmpeg.AutoGen.ffmpeg.av_audio_fifo_size(@af);
        public static int av_frame_get_buffer(global::FFmpeg.AutoGen.AVFrame* @frame, int @align) => global::FFmpeg.AutoGen.ffmpeg.av_frame_get_buffer(@frame, @align);

        // The calls that hand over a pointer variable by ref (the binding's form for T** parameters).
        public static void av_frame_free(ref global::FFmpeg.AutoGen.AVFrame* @frame)
        {
            fixed (global::FFmpeg.AutoGen.AVFrame** p = &@frame) global::FFmpeg.AutoGen.ffmpeg.av_frame_free(p);
        }
        public static void av_buffer_unref(ref global::FFmpeg.AutoGen.AVBufferRef* @buf)
        {
            fixed (global::FFmpeg.AutoGen.AVBufferRef** p = &@buf) global::FFmpeg.AutoGen.ffmpeg.av_buffer_unref(p);
        }
        public static int av_bsf_alloc(global::FFmpeg.AutoGen.AVBitStreamFilter* @filter, ref global::FFmpeg.AutoGen.AVBSFContext* @ctx)
        {
            fixed (global::FFmpeg.AutoGen.AVBSFContext** p = &@ctx) return global::FFmpeg.AutoGen.ffmpeg.av_bsf_alloc(@filter, p);
        }
        public static void av_bsf_free(ref global::FFmpeg.AutoGen.AVBSFContext* @ctx)
        {
            fixed (global::FFmpeg.AutoGen.AVBSFContext** p = &@ctx) global::FFmpeg.AutoGen.ffmpeg.av_bsf_free(p);
        }
        public static void avcodec_free_context(ref global::FFmpeg.AutoGen.AVCodecContext* @avctx)
        {
            fixed (global::FFmpeg.AutoGen.AVCodecContext** p = &@avctx) global::FFmpeg.AutoGen.ffmpeg.avcodec_free_context(p);
        }
        public static int avformat_alloc_output_context2(ref global::FFmpeg.AutoGen.AVFormatContext* @ctx, global::FFmpeg.AutoGen.AVOutputFormat* @oformat, string @format_name, string @filename)
        {
            fixed (global::FFmpeg.AutoGen.AVFormatContext** p = &@ctx) return global::FFmpeg.AutoGen.ffmpeg.avformat_alloc_output_context2(p, @oformat, @format_name, @filename);
        }
        public static void avfilter_graph_free(ref global::FFmpeg.AutoGen.AVFilterGraph* @graph)
        {
            fixed (global::FFmpeg.AutoGen.AVFilterGraph** p = &@graph) global::FFmpeg.AutoGen.ffmpeg.avfilter_graph_free(p);
        }
        public static void avfilter_inout_free(ref global::FFmpeg.AutoGen.AVFilterInOut* @inout)
        {
            fixed (global::FFmpeg.AutoGen.AVFilterInOut** p = &@inout) global::FFmpeg.AutoGen.ffmpeg.avfilter_inout_free(p);
        }
        public static int avfilter_graph_create_filter(ref global::FFmpeg.AutoGen.AVFilterContext* @filt_ctx, global::FFmpeg.AutoGen.AVFilter* @filt, string @name, string @args, void* @opaque, global::FFmpeg.AutoGen.AVFilterGraph* @graph_ctx)
        {
            fixed (global::FFmpeg.AutoGen.AVFilterContext** p = &@filt_ctx) return global::FFmpeg.AutoGen.ffmpeg.avfilter_graph_create_filter(p, @filt, @name, @args, @opaque, @graph_ctx);
        }
        public static int avfilter_graph_parse_ptr(global::FFmpeg.AutoGen.AVFilterGraph* @graph, string @filters, ref global::FFmpeg.AutoGen.AVFilterInOut* @inputs, ref global::FFmpeg.AutoGen.AVFilterInOut* @outputs, void* @log_ctx)
        {
            fixed (global::FFmpeg.AutoGen.AVFilterInOut** i = &@inputs)
            fixed (global::FFmpeg.AutoGen.AVFilterInOut** o = &@outputs)
                return global::FFmpeg.AutoGen.ffmpeg.avfilter_graph_parse_ptr(@graph, @filters, i, o, @log_ctx);
        }
    }
}
