/*
 * Mirrors libavfilter's native constants and structures so that unsafe code can hold and pass
 * pointers to filter graphs, links, pads and reference-counted frame buffers through the functions
 * declared in libavfilter_functions. The structs hold only value fields and raw pointers into
 * native memory. They are laid out sequentially in declaration order, so each field's offset must
 * match what the native library expects.
 */
using System;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Video.FFmpeg.Interop.avcodec;
using TelnoRen.Video.FFmpeg.Interop.avformat;
using TelnoRen.Video.FFmpeg.Interop.avutil;
using TelnoRen.Video.FFmpeg.Interop.swresample;
using TelnoRen.Video.FFmpeg.Interop.swscale;

namespace TelnoRen.Video.FFmpeg.Interop.avfilter
{
	#region (origin from file: libavfilter.h) [PARTLY]
	public static unsafe partial class libavfilter
	{
		/// <summary>
		/// Flag for the flags argument of av_vsrc_buffer_add_video_buffer_ref.
		/// </summary>
		public const int AV_VSRC_BUF_FLAG_OVERWRITE = 1;
		/// <summary>
		/// Permission bits are combined with OR into AVFilterBufferRef.perms and into perms or
		/// pmask arguments; for example READ|WRITE gives 0x3.
		/// </summary>
		public const int AV_PERM_READ = 0x1;
		public const int AV_PERM_WRITE = 0x2;
		public const int AV_PERM_PRESERVE = 0x4;
		public const int AV_PERM_REUSE = 0x8;
		public const int AV_PERM_REUSE2 = 0x10;
		public const int AV_PERM_NEG_LINESIZES = 0x20;
		public const int AV_PERM_ALIGN = 0x40;
		public const int AVFILTER_ALIGN = 16;
		/// <summary>
		/// Flags for graph command calls; they are distinct bits, so ONE|FAST gives 3.
		/// </summary>
		public const int AVFILTER_CMD_FLAG_ONE = 1;
		public const int AVFILTER_CMD_FLAG_FAST = 2;
		private enum AVFilterPacking {
			AVFILTER_PACKED,
			AVFILTER_PLANAR
		}
		/// <summary>
		/// Private fields still take their space, so removing or reordering any field in these
		/// structs, public or not, shifts every later offset read from native memory.
		/// </summary>
		public struct AVFilterBufferRef {
			public AVFilterBuffer* buf;
			/// <summary>
			/// data and linesize describe up to eight planes, and index i of one pairs with index i
			/// of the other.
			/// </summary>
			public interophelpers.BytePtrArray8 data;
			public fixed int linesize[8];
			public int format;
			public long pts;
			public long pos;
			public int perms;
			public libavutil.AVMediaType type;
			/// <summary>
			/// avfilter_copy_buffer_ref_props picks video or audio by type and copies through that
			/// pointer, so the pointer matching type must reference valid memory in both source and
			/// destination.
			/// </summary>
			public AVFilterBufferRefVideoProps* video;
			public AVFilterBufferRefAudioProps* audio;
		}
		public struct AVFilterBufferRefAudioProps {
			public ulong channel_layout;
			public int nb_samples;
			public int sample_rate;
			public int planar;
		}
		public struct AVFilterBufferRefVideoProps {
			public int w;
			private int h;
			public libavutil.AVRational sample_aspect_ratio;
			private int interlaced;
			private int top_field_first;
			private libavutil.AVPictureType pict_type;
			private int key_frame;
		}
		public struct AVFilterBuffer {
			public interophelpers.BytePtrArray8 data;
			public fixed int linesize[8];
			public uint refcount;
			public void* priv;
			/// <summary>
			/// Native function pointer kept as void*; AVFilterBuffer_free_delegate has the matching
			/// signature of a callback taking the buffer.
			/// </summary>
			public void* free;
			public int format;
			public int w;
			public int h;
		}
		public delegate void AVFilterBuffer_free_delegate(AVFilterBuffer* buf);
		public struct AVFilter {
			private sbyte* name;
			private int priv_size;
			private IntPtr init;
			private IntPtr uninit;
			private IntPtr query_formats;
			private AVFilterPad* inputs;
			private AVFilterPad* outputs;
			private sbyte* description;
			private IntPtr process_command;
		}
		public struct AVFilterContext {
			private libavutil.AVClass* av_class;
			private AVFilter* filter;
			private sbyte* name;
			private uint input_count;
			private AVFilterPad* input_pads;
			/// <summary>
			/// Points to an array of input_count link pointers.
			/// </summary>
			public AVFilterLink** inputs;
			private uint output_count;
			private AVFilterPad* output_pads;
			private AVFilterLink** outputs;
			private void* priv;
			private AVFilterCommand* command_queue;
		}
		public struct AVFilterFormats {
			private uint format_count;
			private long* formats;
			private uint refcount;
			private AVFilterFormats*** refs;
		}
		public struct AVFilterLink {
			private AVFilterContext* src;
			private AVFilterPad* srcpad;
			private AVFilterContext* dst;
			private AVFilterPad* dstpad;
			private AVFilterLinkInitState init_state;
			private libavutil.AVMediaType type;
			private int w;
			private int h;
			private libavutil.AVRational sample_aspect_ratio;
			private ulong channel_layout;
			private long sample_rate;
			private int planar;
			private int format;
			private AVFilterFormats* in_formats;
			private AVFilterFormats* out_formats;
			private AVFilterFormats* in_chlayouts;
			private AVFilterFormats* out_chlayouts;
			private AVFilterFormats* in_packing;
			private AVFilterFormats* out_packing;
			private AVFilterBufferRef* src_buf;
			private AVFilterBufferRef* cur_buf;
			private AVFilterBufferRef* out_buf;
			public libavutil.AVRational time_base;
			private AVFilterPool* pool;
		}
		public struct AVFilterPad {
			private sbyte* name;
			private libavutil.AVMediaType type;
			private int min_perms;
			private int rej_perms;
			public IntPtr start_frame;
			private IntPtr get_video_buffer;
			private IntPtr get_audio_buffer;
			private IntPtr end_frame;
			private IntPtr draw_slice;
			private IntPtr filter_samples;
			private IntPtr poll_frame;
			private IntPtr request_frame;
			private IntPtr config_props;
		}
		public struct AVFilterGraph {
			/// <summary>
			/// filters points to an array of filter_count context pointers.
			/// </summary>
			public uint filter_count;
			public AVFilterContext** filters;
			public sbyte* scale_sws_opts;
		}
		public struct AVFilterInOut {
			public sbyte* name;
			public AVFilterContext* filter_ctx;
			public int pad_idx;
			/// <summary>
			/// Singly linked list that ends at a null next; avfilter_inout_free releases the chain
			/// through a pointer-to-pointer.
			/// </summary>
			public AVFilterInOut* next;
		}
		/// <summary>
		/// Numbered 0, 1 and 2, and stored in AVFilterLink.init_state.
		/// </summary>
		public enum AVFilterLinkInitState {
			AVLINK_UNINIT = 0,
			AVLINK_STARTINIT,
			AVLINK_INIT
		}
		/// <summary>
		/// Bit for the flags argument of av_buffersink_get_buffer_ref.
		/// </summary>
		public const int AV_BUFFERSINK_FLAG_PEEK = 1;
		public struct AVBufferSinkParams {
			private libavutil.PixelFormat* pixel_fmts;
		}
		public struct AVABufferSinkParams {
			private libavutil.AVSampleFormat* sample_fmts;
			private long* channel_layouts;
			private int* packing_fmts;
		}
	}
	#endregion
}
