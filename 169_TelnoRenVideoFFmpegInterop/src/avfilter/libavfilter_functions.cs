using System.Runtime.InteropServices;
using System;
using System.Security;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Video.FFmpeg.Interop.avcodec;
using TelnoRen.Video.FFmpeg.Interop.avformat;
using TelnoRen.Video.FFmpeg.Interop.avutil;
using TelnoRen.Video.FFmpeg.Interop.swresample;
using TelnoRen.Video.FFmpeg.Interop.swscale;

namespace TelnoRen.Video.FFmpeg.Interop.avfilter
{
	public static unsafe partial class libavfilter
	{
		/// <summary>
		/// Versioned file name; every DllImport in this class resolves against it, so it must match
		/// the file loaded in Initialize.
		/// </summary>
		private const string AVFILTER_DLL_NAME = "avfilter-53.dll";

		/// <summary>
		/// Dependencies are initialized first so their native libraries are loaded before this one,
		/// which links against them; reordering could make loading fail.
		/// </summary>
		static libavfilter()
		{
			libavutil.Initialize();
			libswresample.Initialize();
			libswscale.Initialize();
			libavcodec.Initialize();
			libavformat.Initialize();
			Initialize();
		}
		private static bool _initialized = false;
		/// <summary>
		/// Load and initialize native part
		/// 
		/// Should be called before doing anything with this wrapper
		/// </summary>
		/// <returns></returns>
		public static bool Initialize()
		{
			// Guard makes repeated calls cheap; after a successful load later calls only return
			// true.
			if (!_initialized)
			{
				try
				{
					try
					{
						// Load from the application's FFmpeg subfolder before any P/Invoke so the
						// DllImport name resolves to this already loaded file.
						NativeLibLoader.LoadFromStandardPath("FFmpeg\\avfilter-53.dll");
						Log.Video.Info(
							"libavfilter.Initialize: Loaded native dlls, version: " + Version);
						// Set before the license check, so a rejected license still leaves the
						// flag true and a later call returns true without checking again.
						_initialized = true;
					}
					catch (Exception ex)
					{
						throw new Exception("Failed to load native dlls", ex);
					}
					// just check that GPL version is not loaded to prevent legal problems
					var license = License;
					// Any license string lacking the substring LGPL is rejected, including an
					// empty one; the check is case sensitive.
					if (!license.Contains("LGPL"))
					{
						throw new Exception("Trying to use version that is not licensed under LGPL");
					}
				}
				catch (Exception ex)
				{
					// Both load and license failures are logged here and rethrown with the
					// original stack, so callers still see the exception.
					Log.Video.ErrorFormat("libavfilter.Initialize: failed to initialize\n" + ex);
					throw;
				}
			}
			return _initialized;
		}
		/// <summary>
		/// Get license for native ffmpeg version
		/// </summary>
		public static string License
		{
			get
			{
				// Returns a pointer to a native, null-terminated ANSI string owned by the library;
				// it is read but not freed.
				var ptr = libavfilter.avfilter_license();
				return Marshal.PtrToStringAnsi(new IntPtr(ptr));
			}
		}

		/// <summary>
		/// Get version of native ffmpeg binary
		/// </summary>
		public static string Version
		{
			get
			{
				// The version packs major, minor and micro into one integer, one byte each in the
				// low three bytes.
				var ver = (uint)libavfilter.avfilter_version();
				// Example: 0x351F64 gives major 0x35 = 53, minor 0x1F = 31, micro 0x64 = 100,
				// shown as "53.31.100".
				var major = (ver & 0xFF0000) >> 16;
				var minor = (ver & 0x00FF00) >> 8;
				var micro = (ver & 0x0000FF);
				return string.Format("{0}.{1}.{2}", major, minor, micro);
			}
		}
		/// <summary>
		/// Add a video buffer reference to a buffer source.
		/// </summary>
		/// <param name="buffer_src"></param>
		/// <param name="picref"></param>
		/// <param name="flags"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_vsrc_buffer_add_video_buffer_ref", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static int av_vsrc_buffer_add_video_buffer_ref(AVFilterContext* buffer_src, AVFilterBufferRef* picref, int flags);
		/// <summary>
		/// Allocate a filter graph.
		/// </summary>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_graph_alloc", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static AVFilterGraph* avfilter_graph_alloc();
		/// <summary>
		/// Get a filter instance with name name from graph.
		/// 
		/// @return          the pointer to the found filter instance in the graph,
		/// or NULL, if no such instance is found
		/// </summary>
		/// <param name="graph"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_graph_get_filter", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static AVFilterContext* avfilter_graph_get_filter(AVFilterGraph* graph, string name);
		/// <summary>
		/// Add an existing filter instance to a filter graph.
		/// </summary>
		/// <param name="graphctx"></param>
		/// <param name="filter"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_graph_add_filter", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static int avfilter_graph_add_filter(AVFilterGraph* graphctx, AVFilterContext* filter);
		/// <summary>
		/// Create and add a filter instance into an existing graph.
		/// The filter instance is created from the filter filt and inited
		/// with the parameters args and opaque.
		/// 
		/// In case of success put in *filt_ctx the pointer to the created
		/// filter instance, otherwise set *filt_ctx to NULL.
		/// 
		/// @param name the instance name to give to the created filter instance
		/// @param graph_ctx the filter graph
		/// @return a negative AVERROR error code in case of failure, a non
		/// negative value otherwise
		/// </summary>
		/// <param name="filt_ctx"></param>
		/// <param name="filt"></param>
		/// <param name="name"></param>
		/// <param name="args"></param>
		/// <param name="opaque"></param>
		/// <param name="graph_ctx"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_graph_create_filter", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static int avfilter_graph_create_filter(AVFilterContext** filt_ctx, AVFilter* filt, string name, string args, void* opaque, AVFilterGraph* graph_ctx);
		/// <summary>
		/// Check the validity and configure all the links and formats in the graph.
		/// 
		/// @param graphctx the filter graph
		/// @param log_ctx context used for logging
		/// @return >= 0 in case of success, a negative AVERROR code otherwise
		/// </summary>
		/// <param name="graphctx"></param>
		/// <param name="log_ctx"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_graph_config", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static int avfilter_graph_config(AVFilterGraph* graphctx, void* log_ctx);
		/// <summary>
		/// Free a filter graph.
		/// 
		/// @param graph graph to free
		/// </summary>
		/// <param name="graph"></param>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_graph_free", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static void avfilter_graph_free(AVFilterGraph** graph);
		/// <summary>
		/// Allocate a single AVFilterInOut entry.
		/// Must be freed with avfilter_inout_free().
		/// @return allocated AVFilterInOut on success, NULL on failure.
		/// </summary>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_inout_alloc", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static AVFilterInOut* avfilter_inout_alloc();
		/// <summary>
		/// Free the supplied list of AVFilterInOut and set *inout to NULL.
		/// If *inout is NULL, do nothing.
		/// </summary>
		/// <param name="inout"></param>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_inout_free", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static void avfilter_inout_free(AVFilterInOut** inout);
		/// <summary>
		/// Parse a filter graph description and add the resulting filters to a filter graph.
		/// 
		/// @param graph   the filter graph where to link the parsed graph context
		/// @param filters string to be parsed
		/// @param inputs  linked list to the inputs of the graph
		/// @param outputs linked list to the outputs of the graph
		/// @return zero on success, a negative AVERROR code on error
		/// </summary>
		/// <param name="graph"></param>
		/// <param name="filters"></param>
		/// <param name="inputs"></param>
		/// <param name="outputs"></param>
		/// <param name="log_ctx"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_graph_parse", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static int avfilter_graph_parse(AVFilterGraph* graph, string filters, AVFilterInOut** inputs, AVFilterInOut** outputs, void* log_ctx);
		/// <summary>
		/// Send a command to one or more filter instances.
		/// 
		/// @param graph  the filter graph
		/// @param target the filter(s) to which the command should be sent
		///               "all" sends to all filters
		///               otherwise it can be a filter or filter instance name
		///               which will send the command to all matching filters.
		/// @param cmd    the command to sent, for handling simplicity all commands must be alphanumeric only
		/// @param arg    the argument for the command
		/// @param res    a buffer with size res_size where the filter(s) can return a response.
		///
		/// @returns >=0 on success otherwise an error code.
		///              AVERROR(ENOSYS) on unsupported commands
		/// </summary>
		/// <param name="graph"></param>
		/// <param name="target"></param>
		/// <param name="cmd"></param>
		/// <param name="arg"></param>
		/// <param name="res"></param>
		/// <param name="res_len"></param>
		/// <param name="flags"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_graph_send_command", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static int avfilter_graph_send_command(AVFilterGraph* graph, string target, string cmd, string arg, char* res, int res_len, int flags);
		/// <summary>
		/// Queue a command for one or more filter instances.
		/// 
		/// @param graph  the filter graph
		/// @param target the filter(s) to which the command should be sent
		///               "all" sends to all filters
		///               otherwise it can be a filter or filter instance name
		///               which will send the command to all matching filters.
		/// @param cmd    the command to sent, for handling simplicity all commands must be alphanumeric only
		/// @param arg    the argument for the command
		/// @param ts     time at which the command should be sent to the filter
		///
		/// @note As this executes commands after this function returns, no return code
		///       from the filter is provided, also AVFILTER_CMD_FLAG_ONE is not supported.
		/// </summary>
		/// <param name="graph"></param>
		/// <param name="target"></param>
		/// <param name="cmd"></param>
		/// <param name="arg"></param>
		/// <param name="flags"></param>
		/// <param name="ts"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_graph_queue_command", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static int avfilter_graph_queue_command(AVFilterGraph* graph, string target, string cmd, string arg, int flags, double ts);
		/// <summary>
		/// Dump a graph into a human-readable string representation.
		/// 
		/// @param graph    the graph to dump
		/// @param options  formatting options; currently ignored
		/// @return  a string, or NULL in case of memory allocation failure;
		/// the string must be freed using av_free
		/// </summary>
		/// <param name="graph"></param>
		/// <param name="options"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_graph_dump", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static char* avfilter_graph_dump(AVFilterGraph* graph, string options);
		/// <summary>
		/// Return the LIBAVFILTER_VERSION_INT constant.
		/// </summary>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_version", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static uint avfilter_version();
		/// <summary>
		/// Return the libavfilter build-time configuration.
		/// </summary>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_configuration", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static sbyte* avfilter_configuration();
		/// <summary>
		/// Return the libavfilter license.
		/// </summary>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_license", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static sbyte* avfilter_license();
		/// <summary>
		/// Add a reference to an AVFilterBufferRef.
		/// 
		/// @param ref the buffer reference to add a ref to
		/// @param pmask a bitmask containing the allowed permissions in the new reference
		/// @return      a reference to the buffer with the discarded permissions removed,
		///              or NULL if pmask contains write or preserve permissions
		/// </summary>
		/// <param name="ref"></param>
		/// <param name="pmask"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_ref_buffer", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static AVFilterBufferRef* avfilter_ref_buffer(AVFilterBufferRef* @ref, int pmask);
		/// <summary>
		/// Remove a reference to a buffer. If this is the last reference to the
		/// buffer, the buffer itself is also automatically freed.
		/// 
		/// @param ref reference to the buffer, may be NULL
		/// </summary>
		/// <param name="ref"></param>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_unref_buffer", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static void avfilter_unref_buffer(AVFilterBufferRef* @ref);
		/// <summary>
		/// Create a list of supported formats.
		/// 
		/// @param fmts list of media formats, terminated by -1
		/// @return     the format list, with no existing references
		/// </summary>
		/// <param name="fmts"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_make_format_list", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static AVFilterFormats* avfilter_make_format_list(int* fmts);
		/// <summary>
		/// Create a list of supported formats. This is intended for use in
		/// AVFilter->query_formats().
		/// 
		/// @param fmts list of media formats, terminated by -1
		/// @return     the format list, with no existing references
		/// </summary>
		/// <param name="fmts"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_make_format64_list", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static AVFilterFormats* avfilter_make_format64_list(long* fmts);
		/// <summary>
		/// Add fmt to the list of media formats contained in *avff.
		/// If *avff is NULL the function allocates the filter formats struct
		/// and puts its pointer in *avff.
		/// 
		/// @return a non negative value in case of success, or a negative
		/// value corresponding to an AVERROR code in case of error
		/// </summary>
		/// <param name="avff"></param>
		/// <param name="fmt"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_add_format", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static int avfilter_add_format(AVFilterFormats** avff, long fmt);
		/// <summary>
		/// Return a list of all formats supported by FFmpeg for the given media type.
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_all_formats", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		[Obsolete()]
		public extern static AVFilterFormats* avfilter_all_formats(libavutil.AVMediaType type);
		/// <summary>
		/// Return a list of all formats supported by FFmpeg for the given media type.
		/// 
		/// @param type AVMEDIA_TYPE_VIDEO or AVMEDIA_TYPE_AUDIO
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_make_all_formats", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static AVFilterFormats* avfilter_make_all_formats(libavutil.AVMediaType type);
		/// <summary>
		/// Return a list of all channel layouts supported by FFmpeg.
		///	
		///	@return     the format list, with no existing references
		/// </summary>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_make_all_channel_layouts", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static AVFilterFormats* avfilter_make_all_channel_layouts();
		/// <summary>
		/// Return a list of all packing formats supported by FFmpeg.
		///	
		///	@return     the format list, with no existing references
		/// </summary>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_make_all_packing_formats", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static AVFilterFormats* avfilter_make_all_packing_formats();
		/// <summary>
		/// Return a format list which contains the intersection of the formats of a and b.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_merge_formats", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static AVFilterFormats* avfilter_merge_formats(AVFilterFormats* a, AVFilterFormats* b);
		/// <summary>
		/// Add *ref as a new reference to formats.
		/// </summary>
		/// <param name="formats"></param>
		/// <param name="ref"></param>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_formats_ref", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static void avfilter_formats_ref(AVFilterFormats* formats, AVFilterFormats** @ref);
		/// <summary>
		/// Remove *ref as a reference to the format list it currently points to.
		/// </summary>
		/// <param name="ref"></param>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_formats_unref", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static void avfilter_formats_unref(AVFilterFormats** @ref);
		/// <summary>
		/// Replace the reference oldref with newref.
		/// </summary>
		/// <param name="oldref"></param>
		/// <param name="newref"></param>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_formats_changeref", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static void avfilter_formats_changeref(AVFilterFormats** oldref, AVFilterFormats** newref);
		/// <summary>
		/// Default handler for start_frame() for video inputs.
		/// </summary>
		/// <param name="link"></param>
		/// <param name="picref"></param>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_default_start_frame", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static void avfilter_default_start_frame(AVFilterLink* link, AVFilterBufferRef* picref);
		/// <summary>
		/// Default handler for draw_slice() for video inputs.
		/// </summary>
		/// <param name="link"></param>
		/// <param name="y"></param>
		/// <param name="h"></param>
		/// <param name="slice_dir"></param>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_default_draw_slice", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static void avfilter_default_draw_slice(AVFilterLink* link, int y, int h, int slice_dir);
		/// <summary>
		/// Default handler for end_frame() for video inputs.
		/// </summary>
		/// <param name="link"></param>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_default_end_frame", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static void avfilter_default_end_frame(AVFilterLink* link);
		/// <summary>
		/// Default handler for filter_samples() for audio inputs.
		/// </summary>
		/// <param name="link"></param>
		/// <param name="samplesref"></param>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_default_filter_samples", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static void avfilter_default_filter_samples(AVFilterLink* link, AVFilterBufferRef* samplesref);
		/// <summary>
		/// Default handler for get_video_buffer() for video inputs.
		/// </summary>
		/// <param name="link"></param>
		/// <param name="perms"></param>
		/// <param name="w"></param>
		/// <param name="h"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_default_get_video_buffer", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static AVFilterBufferRef* avfilter_default_get_video_buffer(AVFilterLink* link, int perms, int w, int h);
		/// <summary>
		/// Default handler for get_audio_buffer() for audio inputs.
		/// </summary>
		/// <param name="link"></param>
		/// <param name="perms"></param>
		/// <param name="nb_samples"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_default_get_audio_buffer", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static AVFilterBufferRef* avfilter_default_get_audio_buffer(AVFilterLink* link, int perms, int nb_samples);
		/// <summary>
		/// A helper for query_formats() which sets all links to the same list of
		/// formats. If there are no links hooked to this filter, the list of formats is
		/// freed.
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="formats"></param>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_set_common_pixel_formats", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static void avfilter_set_common_pixel_formats(AVFilterContext* ctx, AVFilterFormats* formats);
		/// <summary>
		/// A helper for query_formats() which sets all links to the same list of
		/// formats. If there are no links hooked to this filter, the list of formats is
		/// freed.
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="formats"></param>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_set_common_sample_formats", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static void avfilter_set_common_sample_formats(AVFilterContext* ctx, AVFilterFormats* formats);
		/// <summary>
		/// A helper for query_formats() which sets all links to the same list of
		/// formats. If there are no links hooked to this filter, the list of formats is
		/// freed.
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="formats"></param>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_set_common_channel_layouts", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static void avfilter_set_common_channel_layouts(AVFilterContext* ctx, AVFilterFormats* formats);
		/// <summary>
		/// A helper for query_formats() which sets all links to the same list of
		/// packings. If there are no links hooked to this filter, the list of packings
		/// is freed.
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="formats"></param>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_set_common_packing_formats", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static void avfilter_set_common_packing_formats(AVFilterContext* ctx, AVFilterFormats* formats);
		/// <summary>
		/// Default handler for query_formats().
		/// </summary>
		/// <param name="ctx"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_default_query_formats", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static int avfilter_default_query_formats(AVFilterContext* ctx);
		/// <summary>
		/// Pad functions for the null filter, which just passes its input to its
		/// output, un modified.
		/// </summary>
		/// <param name="link"></param>
		/// <param name="picref"></param>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_null_start_frame", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static void avfilter_null_start_frame(AVFilterLink* link, AVFilterBufferRef* picref);
		/// <summary>
		/// Pad functions for the null filter, which just passes its input to its
		/// output, un modified.
		/// </summary>
		/// <param name="link"></param>
		/// <param name="y"></param>
		/// <param name="h"></param>
		/// <param name="slice_dir"></param>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_null_draw_slice", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static void avfilter_null_draw_slice(AVFilterLink* link, int y, int h, int slice_dir);
		/// <summary>
		/// Pad functions for the null filter, which just passes its input to its
		/// output, un modified.
		/// </summary>
		/// <param name="link"></param>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_null_end_frame", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static void avfilter_null_end_frame(AVFilterLink* link);
		/// <summary>
		/// Pad functions for the null filter, which just passes its input to its
		/// output, un modified.
		/// </summary>
		/// <param name="link"></param>
		/// <param name="samplesref"></param>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_null_filter_samples", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static void avfilter_null_filter_samples(AVFilterLink* link, AVFilterBufferRef* samplesref);
		/// <summary>
		/// Pad functions for the null filter, which just passes its input to its
		/// output, un modified.
		/// </summary>
		/// <param name="link"></param>
		/// <param name="perms"></param>
		/// <param name="w"></param>
		/// <param name="h"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_null_get_video_buffer", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static AVFilterBufferRef* avfilter_null_get_video_buffer(AVFilterLink* link, int perms, int w, int h);
		/// <summary>
		/// Pad functions for the null filter, which just passes its input to its
		/// output, un modified.
		/// </summary>
		/// <param name="link"></param>
		/// <param name="perms"></param>
		/// <param name="nb_samples"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_null_get_audio_buffer", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static AVFilterBufferRef* avfilter_null_get_audio_buffer(AVFilterLink* link, int perms, int nb_samples);
		/// <summary>
		/// Link two filters together.
		/// 
		/// @param src the source filter
		/// @param srcpad index of the output pad on the source filter
		/// @param dst the destination filter
		/// @param dstpad index of the input pad on the destination filter
		/// @return     zero on success
		/// </summary>
		/// <param name="src"></param>
		/// <param name="srcpad"></param>
		/// <param name="dst"></param>
		/// <param name="dstpad"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_link", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static int avfilter_link(AVFilterContext* src, uint srcpad, AVFilterContext* dst, uint dstpad);
		/// <summary>
		/// Free the link in *link, and set its pointer to NULL.
		/// </summary>
		/// <param name="link"></param>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_link_free", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static void avfilter_link_free(AVFilterLink** link);
		/// <summary>
		/// Negotiate the media format, dimensions, etc of all inputs to a filter.
		/// 
		/// @param filter the filter to negotiate the properties for its inputs
		/// @return       zero on success
		/// </summary>
		/// <param name="filter"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_config_links", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static int avfilter_config_links(AVFilterContext* filter);
		/// <summary>
		/// Request a picture buffer with a specific set of permissions.
		/// 
		/// @param link     the output link to the filter from which the buffer will
		///                 be requested
		/// @param perms    the required access permissions
		/// @param w        the minimum width of the buffer to allocate
		/// @param h        the minimum height of the buffer to allocate
		/// @return         A reference to the buffer. This must be unreferenced with
		///                 avfilter_unref_buffer when you are finished with it.
		/// </summary>
		/// <param name="link"></param>
		/// <param name="perms"></param>
		/// <param name="w"></param>
		/// <param name="h"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_get_video_buffer", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static AVFilterBufferRef* avfilter_get_video_buffer(AVFilterLink* link, int perms, int w, int h);
		/// <summary>
		/// Create a buffer reference wrapped around an already allocated image
		/// buffer.
		/// 
		/// @param data pointers to the planes of the image to reference	
		/// @param linesize linesizes for the image in data
		/// @param perms the required access permissions
		/// @param w the width of the image specified by the data and linesize arrays
		/// @param h the height of the image specified by the data and linesize arrays
		/// @param format the pixel format of the image specified by the data and linesize arrays	
		/// </summary>
		/// <param name="data"></param>
		/// <param name="linesize"></param>
		/// <param name="perms"></param>
		/// <param name="i"></param>
		/// <param name="i1"></param>
		/// <param name="format"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_get_video_buffer_ref_from_arrays", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static AVFilterBufferRef* avfilter_get_video_buffer_ref_from_arrays(interophelpers.BytePtrArray4 data, int* linesize, int perms, int i, int i1, libavutil.PixelFormat format);
		/// <summary>
		/// Request an audio samples buffer with a specific set of permissions.
		/// 
		/// @param link           the output link to the filter from which the buffer will
		///                       be requested
		/// @param perms          the required access permissions
		/// @param nb_samples     the number of samples per channel requested
		/// @return               A reference to the samples. This must be unreferenced with
		///                       avfilter_unref_buffer when you are finished with it.
		/// </summary>
		/// <param name="link"></param>
		/// <param name="perms"></param>
		/// <param name="nb_samples"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_get_audio_buffer", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static AVFilterBufferRef* avfilter_get_audio_buffer(AVFilterLink* link, int perms, int nb_samples);
		/// <summary>
		/// Request an input frame from the filter at the other end of the link.
		/// 
		/// @param link the input link
		/// @return     zero on success
		/// </summary>
		/// <param name="link"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_request_frame", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static int avfilter_request_frame(AVFilterLink* link);
		/// <summary>
		/// Poll a frame from the filter chain.
		/// 
		/// @param  link the input link
		/// @return      the number of immediately available frames, a negative
		/// number in case of error
		/// </summary>
		/// <param name="link"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_poll_frame", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static int avfilter_poll_frame(AVFilterLink* link);
		/// <summary>
		/// Notify the next filter of the start of a frame.
		/// 
		/// @param link   the output link the frame will be sent over
		/// @param picref A reference to the frame about to be sent. The data for this
		/// frame need only be valid once draw_slice() is called for that
		/// portion. The receiving filter will free this reference when
		/// it no longer needs it.
		/// </summary>
		/// <param name="link"></param>
		/// <param name="picref"></param>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_start_frame", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static void avfilter_start_frame(AVFilterLink* link, AVFilterBufferRef* picref);
		/// <summary>
		/// Notify the next filter that the current frame has finished.
		/// 	
		///	@param link the output link the frame was sent over
		/// </summary>
		/// <param name="link"></param>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_end_frame", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static void avfilter_end_frame(AVFilterLink* link);
		/// <summary>
		/// Send a slice to the next filter.
		/// 
		/// Slices have to be provided in sequential order, either in
		/// top-bottom or bottom-top order. If slices are provided in
		/// non-sequential order the behavior of the function is undefined.
		/// 
		/// @param link the output link over which the frame is being sent
		/// @param y    offset in pixels from the top of the image for this slice
		/// @param h    height of this slice in pixels
		/// @param slice_dir the assumed direction for sending slices,
		///                  from the top slice to the bottom slice if the value is 1,
		///                  from the bottom slice to the top slice if the value is -1,
		///                  for other values the behavior of the function is undefined.
		/// </summary>
		/// <param name="link"></param>
		/// <param name="y"></param>
		/// <param name="h"></param>
		/// <param name="slice_dir"></param>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_draw_slice", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static void avfilter_draw_slice(AVFilterLink* link, int y, int h, int slice_dir);
		/// <summary>
		/// Make the filter instance process a command.
		/// 
		/// @param  cmd    the command to process, for handling simplicity all commands must be alphanumeric only
		/// @param  arg    the argument for the command
		/// @param  res    a buffer with size res_size where the filter can return a response
		/// 
		/// @returns >=0 on success otherwise an error code.
		///              AVERROR(ENOSYS) on unsupported commands
		/// </summary>
		/// <param name="filter"></param>
		/// <param name="cmd"></param>
		/// <param name="arg"></param>
		/// <param name="res"></param>
		/// <param name="res_len"></param>
		/// <param name="flags"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_process_command", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static int avfilter_process_command(AVFilterContext* filter, sbyte* cmd, sbyte* arg, sbyte* res, int res_len, int flags);
		/// <summary>
		/// Filter a samples buffer and send it to the next filter link.
		/// 
		/// @param link   the output link over which the samples are being sent
		/// @param samplesref     a reference to the samples being sent. Its
		///                       pointer area should be set to NULL when it has
		///                       been consumed by this function. The receiving
		///                       filter will free this reference when it no longer
		///                       needs it or pass it on to the next filter.
		/// </summary>
		/// <param name="link"></param>
		/// <param name="samplesref"></param>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_filter_samples", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static void avfilter_filter_samples(AVFilterLink* link, AVFilterBufferRef* samplesref);
		/// <summary>
		/// Register all the filters and image sources that FFmpeg supports.
		/// 
		/// Image sources are registered as filters of type AVMEDIA_TYPET_VIDEO.
		/// </summary>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_register_all", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static void avfilter_register_all();
		/// <summary>
		/// Uninitialize the libavfilter library
		/// </summary>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_uninit", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static void avfilter_uninit();
		/// <summary>
		/// Register a filter
		/// 
		/// @param filter the filter to register
		/// @return       0 in case of success, a negative AVERROR code otherwise
		/// </summary>
		/// <param name="filter"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_register", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static int avfilter_register(AVFilter* filter);
		/// <summary>
		/// Get a filter definition matching the given name.
		/// 
		/// @param name the filter name to find
		/// @return     the filter definition, if any matching one is registered.
		///             NULL if none found.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_get_by_name", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static AVFilter* avfilter_get_by_name(sbyte* name);
		/// <summary>
		/// If filter is NULL, returns a pointer to the first registered filter pointer,
		/// if filter is non-NULL, returns the next pointer after filter.
		/// If the returned pointer points to NULL, the last registered filter
		/// was already reached.
		/// </summary>
		/// <param name="filter"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_filter_next", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static AVFilter** av_filter_next(AVFilter** filter);
		/// <summary>
		/// Create a filter instance.
		/// 
		/// @param filter_ctx put here a pointer to the created filter context on
		/// success, NULL on failure
		/// @param filter the filter to create an instance of
		/// @param inst_name Name to give to the new instance. Can be NULL for none.
		/// @return >= 0 in case of success, a negative error code otherwise
		/// </summary>
		/// <param name="filter_ctx"></param>
		/// <param name="filter"></param>
		/// <param name="inst_name"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_open", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static int avfilter_open(AVFilterContext** filter_ctx, AVFilter* filter, sbyte* inst_name);
		/// <summary>
		/// Initialize a filter with the supplied parameters.
		/// 
		/// @param ctx  uninitialized filter context to initialize
		/// @param args Options to initialize the filter with. This must be a
		///             ':'-separated list of options in the 'key=value' form.
		///             May be NULL if the options have been set directly using
		///             the AVOptions API or there are no options that need to
		///             be set.
		/// @return 0 on success, a negative AVERROR on failure
		/// </summary>
		/// <param name="filter"></param>
		/// <param name="args"></param>
		/// <param name="opaque"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_init_filter", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static int avfilter_init_filter(AVFilterContext* filter, sbyte* args, void* opaque);
		/// <summary>
		/// Free a filter context. This will also remove the filter from its
		/// filtergraph's list of filters.
		/// 
		/// @param filter the filter to free
		/// </summary>
		/// <param name="filter"></param>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_free", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static void avfilter_free(AVFilterContext* filter);
		/// <summary>
		/// Insert a filter in the middle of an existing link.
		/// 
		/// @param link the link into which the filter should be inserted
		/// @param filt the filter to be inserted
		/// @param filt_srcpad_idx the input pad on the filter to connect
		/// @param filt_dstpad_idx the output pad on the filter to connect
		/// @return     zero on success
		/// </summary>
		/// <param name="link"></param>
		/// <param name="filt"></param>
		/// <param name="filt_srcpad_idx"></param>
		/// <param name="filt_dstpad_idx"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_insert_filter", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static int avfilter_insert_filter(AVFilterLink* link, AVFilterContext* filt, uint filt_srcpad_idx, uint filt_dstpad_idx);
		/// <summary>
		/// Insert a new pad.
		/// 
		/// @param idx Insertion point. Pad is inserted at the end if this point
		/// is beyond the end of the list of pads.
		/// @param count pointer to the number of pads in the list
		/// @param padidx_off offset within an AVFilterLink structure to the element
		/// to increment when inserting a new pad causes link
		/// numbering to change
		/// @param pads pointer to the pointer to the beginning of the list of pads
		/// @param links pointer to the pointer to the beginning of the list of links
		/// @param newpad The new pad to add. A copy is made when adding.
		/// </summary>
		/// <param name="idx"></param>
		/// <param name="count"></param>
		/// <param name="padidx_off"></param>
		/// <param name="pads"></param>
		/// <param name="links"></param>
		/// <param name="newpad"></param>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_insert_pad", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static void avfilter_insert_pad(uint idx, uint* count, UIntPtr padidx_off, AVFilterPad** pads, AVFilterLink*** links, AVFilterPad* newpad);

		/// <summary>
		/// Allocate an AVBufferSinkParams structure.
		/// 
		/// This structure must be freed by the caller when it is no longer
		/// needed (for example, with av_freep()).
		/// </summary>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_buffersink_params_alloc", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static AVBufferSinkParams* av_buffersink_params_alloc();
		/// <summary>
		/// Allocate an AVABufferSinkParams structure.
		/// 
		/// This structure must be freed by the caller when it is no longer
		/// needed (for example, with av_freep()).
		/// </summary>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_abuffersink_params_alloc", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static AVABufferSinkParams* av_abuffersink_params_alloc();
		/// <summary>
		/// Get a buffer with filtered data from sink and put it in buf.
		/// 
		/// @param ctx pointer to a buffersink or abuffersink AVFilterContext.
		/// @param buf pointer to the buffer will be written here if buf is non-NULL. buf
		/// must be freed by the caller using avfilter_unref_buffer().  Buf may also be
		/// NULL to query whether a buffer is ready to be output.
		/// @param flags a mask of AV_BUFFERSINK_FLAG_* defined above.
		/// </summary>
		/// <param name="buffer_sink"></param>
		/// <param name="bufref"></param>
		/// <param name="flags"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_buffersink_get_buffer_ref", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static int av_buffersink_get_buffer_ref(AVFilterContext* buffer_sink, AVFilterBufferRef** bufref, int flags);
		/// <summary>
		/// Get the number of immediately available frames in the sink.
		/// </summary>
		/// <param name="ctx"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_buffersink_poll_frame", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static int av_buffersink_poll_frame(AVFilterContext* ctx);
		/// <summary>
		/// Deprecated variant of av_buffersink_get_buffer_ref().
		/// </summary>
		/// <param name="buffer_sink"></param>
		/// <param name="picref"></param>
		/// <param name="flags"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_vsink_buffer_get_video_buffer_ref", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		[Obsolete()]
		public extern static int av_vsink_buffer_get_video_buffer_ref(AVFilterContext* buffer_sink, AVFilterBufferRef** picref, int flags);

		/// <summary>
		/// Copy the frame properties of src to dst, without copying the actual
		/// image data.
		/// </summary>
		/// <param name="dst"></param>
		/// <param name="src"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_copy_frame_props", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static int avfilter_copy_frame_props(AVFilterBufferRef* dst, [In] libavcodec.AVFrame* src);
		/// <summary>
		/// Create and return a picref reference from the data and properties
		/// contained in frame.
		/// 
		/// @param perms permissions to assign to the new buffer reference
		/// </summary>
		/// <param name="frame"></param>
		/// <param name="perms"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_get_video_buffer_ref_from_frame", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static AVFilterBufferRef* avfilter_get_video_buffer_ref_from_frame([In] libavcodec.AVFrame* frame, int perms);
		/// <summary>
		/// Fill an AVFrame with the information stored in picref.
		/// </summary>
		/// <param name="frame"></param>
		/// <param name="picref"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "avfilter_fill_frame_from_video_buffer_ref", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static int avfilter_fill_frame_from_video_buffer_ref(libavcodec.AVFrame* frame, [In] AVFilterBufferRef* picref);
		/// <summary>
		/// Add a new frame to a buffer source.
		/// 
		/// @param buffer_src  pointer to a buffer source context
		/// @param frame       frame to be added. If the frame is reference counted, this
		///                    function will make a new reference to it. Otherwise the frame
		///                    data will be copied.
		/// @param flags       a combination of AV_VSRC_BUF_FLAG_*
		/// 
		/// @return            0 on success, a negative AVERROR on error
		/// </summary>
		/// <param name="buffer_src"></param>
		/// <param name="frame"></param>
		/// <param name="flags"></param>
		/// <returns></returns>
		[DllImport(AVFILTER_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "av_vsrc_buffer_add_frame", ExactSpelling = true), SuppressUnmanagedCodeSecurity()]
		public extern static int av_vsrc_buffer_add_frame(AVFilterContext* buffer_src, [In] libavcodec.AVFrame* frame, int flags);

		/// <summary>
		/// Copies pts, pos and the media-specific properties from src to dst; image or sample data
		/// is not copied.
		/// </summary>
		private static unsafe void avfilter_copy_buffer_ref_props(AVFilterBufferRef* dst, AVFilterBufferRef* src)
		{
			// copy common properties
			(*dst).pts = (*src).pts;
			(*dst).pos = (*src).pos;

			// Dispatch by src's media type; dst.video or dst.audio must already point to writable
			// storage, because the properties are copied by value into it.
			switch ((*src).type)
			{
				case libavutil.AVMediaType.AVMEDIA_TYPE_VIDEO:
					*(*dst).video = *(*src).video;
					break;
				case libavutil.AVMediaType.AVMEDIA_TYPE_AUDIO:
					*(*dst).audio = *(*src).audio;
					break;
				// Other media types copy only pts and pos.
				default:
					break;
			}
		}
	}
}
