/*
 * Binds native FFmpeg utility functions and sets up the native library once per process, then
 * routes FFmpeg's log output into the application's logger. The static constructor creates the
 * recent-entry buffer and the callback delegate, then calls Initialize. Initialize loads the
 * native libraries, checks the license and registers LogCallback. Each native log call is
 * formatted into a stack buffer, decoded and passed to HandleLog. HandleLog demotes known noise,
 * shortens prefixes, joins partial lines into whole entries, strips control characters and picks a
 * log level. Small helpers port FFmpeg macros and rational comparison, and memoized wrappers cover
 * pixel-format and image-size queries.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Utils.Extensions;
using MelraLin.Video.FFmpeg.Utils;
using MelraLin.Win32;
using MotionCatalyst.Logging;
using Cav = System.Security.SuppressUnmanagedCodeSecurityAttribute;
using static MelraLin.Win32.Interop.Win32.Kernel32;

namespace MelraLin.Video.FFmpeg.Interop;

public static partial class libavutil {

    /// <summary>
    /// Reads up to nb_samples from the FIFO into the buffers pointed to by data, one pointer per
    /// plane, and returns the count read or a negative error code.
    /// </summary>
    [LibraryImport("avutil-if", EntryPoint = "av_audio_fifo_read", StringMarshalling = StringMarshalling.Utf8), UnmanagedCallConv(CallConvs = [typeof(CallConvCdecl)])]
    public static unsafe partial int av_audio_fifo_read(AVAudioFifo* af, void** data, int nb_samples);

    [LibraryImport("avutil-if", EntryPoint = "av_audio_fifo_write", StringMarshalling = StringMarshalling.Utf8), UnmanagedCallConv(CallConvs = [typeof(CallConvCdecl)])]
    public static unsafe partial int av_audio_fifo_write(AVAudioFifo* af, void** data, int nb_samples);

    [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl), Cav]
    public static extern unsafe void av_image_copy(byte** dst_data, int* dst_linesizes, byte** src_data, int* src_linesizes, AVPixelFormat pix_fmt, int width, int height);

    /// <summary>
    /// Same native entry point as the pointer overload, but the runtime marshals the managed
    /// line-size arrays for the duration of the call.
    /// </summary>
    [DllImport(AVUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl), Cav]
    public static extern unsafe void av_image_copy(byte** dst_data, int[] dst_linesizes, byte** src_data, int[] src_linesizes, AVPixelFormat pix_fmt, int width, int height);

    /// <summary>
    /// Holds the disposable returned when the native library directories are added, so that
    /// registration stays referenced for the life of the process.
    /// </summary>
    private static IDisposable _ffmpegLibs;
    public const string AVUTIL_DLL_NAME = "avutil-if-59.dll";
    /// <summary>
    /// Volatile, so the unlocked first check in Initialize sees a true written by another thread
    /// only after that thread has finished the setup.
    /// </summary>
    private static volatile bool _initialized;
#pragma warning disable CA1861
    private static readonly Lock _initLock = new ();

    public static readonly Func<AVPixelFormat, AVPixFmtDescriptor> GetPixelFormatDescMemoized = FuncExtensions.ThreadsafeMemoize<AVPixelFormat, AVPixFmtDescriptor>(av_pix_fmt_desc_get);
    public static readonly Func<AVPixelFormat, int> GetPixelFormatPlanesMemoized = FuncExtensions.ThreadsafeMemoize<AVPixelFormat, int>(ffmpeg.av_pix_fmt_count_planes);
    /// <summary>
    /// The private wrappers take a tuple, so multi-argument native queries fit the single-argument
    /// Func the memoizer expects.
    /// </summary>
    public static readonly Func<(AVPixelFormat, int, int), int> ImageGetLineSizeMemoized = FuncExtensions.ThreadsafeMemoize<(AVPixelFormat, int, int), int>(av_image_get_linesize);
    public static readonly Func<(AVPixelFormat, int, int, int), int> ImageGetBufferSizeMemoized = FuncExtensions.ThreadsafeMemoize<(AVPixelFormat, int, int, int), int>(av_image_get_buffer_size);

    public static string License => ffmpeg.avutil_license();

    /// <summary>
    /// Buffers text after the last newline of a log call until a later call completes the line;
    /// access is guarded by locking on this instance.
    /// </summary>
    private static readonly StringBuilder LogStringBuilder = new StringBuilder();
    internal const string NonPrintableMarker = "<non-printable data omitted>";

    static unsafe libavutil() {
        // Both fields must be set before Initialize runs, because Initialize registers
        // _logCallback and that callback writes into RecentLogEntries.
        RecentLogEntries = new SlidingBuffer<string>(10);
        _logCallback = LogCallback;
        Initialize();
    }

    public static  string Version {
        get {
            // The version packs major, minor and micro into bytes, e.g. 0x3B0864 gives 59.8.100.
            uint version = ffmpeg.avutil_version();
            uint major = (version & 0xFF0000) >> 16;
            uint minor = (version & 0x00FF00) >> 8;
            uint micro = (version & 0x0000FF);
            return $"{major}.{minor}.{micro}";
        }
    }

    public static bool Initialize() {
        // Double-checked locking: the fast path skips the lock once setup has succeeded, and the
        // check inside the lock stops a second thread repeating the work.
        if (_initialized) return _initialized;
        using Lock.Scope _ = _initLock.EnterScope();
        if (_initialized) return _initialized;


        try {
            try {
                var assemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!;
                _ffmpegLibs = AddDllDirectoriesSafe(assemblyLocation);
                Log.Video.Info($"Initialized, version: {Version}");
            } catch (Exception ex) { throw new NativeLibLoaderException("Failed to load native dlls", ex); }
            // Runs only after the libraries have loaded, because reading License calls into the
            // native library.
            FFmpegLicensingException.AssertLicenseSupported(License);

            // Registration happens only after the license check passes; on any failure the flag
            // stays false, the error is logged and rethrown, and a later call will try again.
            ffmpeg.av_log_set_callback(_logCallback);
            ffmpeg.av_log_set_level(ffmpeg.AV_LOG_WARNING);
            _initialized = true;
        } catch (Exception ex) {
            Log.Video.Error(ex, "Failed to initialize");
            throw;
        }
        return _initialized;
    }

    private static unsafe void LogCallback(void* p0, int level, string format, byte* vl) {
        // FFmpeg levels grow more verbose as the number rises, so anything above the current level
        // (warning, set in Initialize) is dropped before formatting.
        if (level > ffmpeg.av_log_get_level()) return;

        int bufSize = 1024;
        var buffer = stackalloc byte[bufSize];

        // This in/out flag is reset to 1 on each call, so FFmpeg is asked to prepend the "[name @
        // address]" context prefix every time.
        int printPrefix = 1;
        ffmpeg.av_log_format_line(p0, level, format, vl, buffer, bufSize, &printPrefix);

        var log = DecodeLogBuffer(buffer, bufSize);

        HandleLog(p0, level, log);
    }

    internal static unsafe string DecodeLogBuffer(byte* buffer, int maxLength) {
        int length = 0;
        while (length < maxLength && buffer[length] != 0) length++;
        return Encoding.UTF8.GetString(buffer, length);
    }

    private static int av_image_get_buffer_size((AVPixelFormat pix_fmt, int width, int height, int align) v) => ffmpeg.av_image_get_buffer_size(v.pix_fmt, v.width, v.height, v.align);

    /// <summary>
    /// FFmpeg's FFMAX macro: the larger of two values.
    /// </summary>
    public static int FFMAX(int a, int b) => a > b ? a : b;

    private static int av_image_get_linesize((AVPixelFormat format, int width, int plane) v) => ffmpeg.av_image_get_linesize(v.format, v.width, v.plane);

    /// <summary>
    /// Returns a copy of the native descriptor struct and throws EINVAL for an unknown format
    /// instead of handing back a null pointer.
    /// </summary>
    private static unsafe AVPixFmtDescriptor av_pix_fmt_desc_get(AVPixelFormat f) {
        var fp = ffmpeg.av_pix_fmt_desc_get(f);
        if (fp == null) throw new FFmpegException(ffmpeg.AVERROR(ffmpeg.EINVAL));
        return *fp;
    }

    /// <summary>
    /// Matches "[name @ address]" at the start of each line; Multiline makes ^ match after every
    /// newline.
    /// </summary>
    [GeneratedRegex("^\\[(.*) \\@ (.*)\\]", RegexOptions.Multiline | RegexOptions.Compiled)]
    private static partial Regex RegexPrefixMatcher();

    /// <summary>
    /// Lines matching these mjpeg and nut message fragments are demoted to trace by HandleLog, not
    /// dropped. The bare "bits" test matches any mjpeg line containing that word.
    /// </summary>
    private static bool MatchBlackList(string log) {
        if (log.Contains("[mjpeg") || log.Contains("mjpeg @")) {
            if (log.Contains("No JPEG data found in image", StringComparison.InvariantCultureIgnoreCase)) return true;
            if (log.Contains("unable to decode APP fields")) return true;
            if (log.Contains("error count")) return true;
            if (log.Contains("error dc")) return true;
            if (log.Contains("error y=")) return true;
            if (log.Contains("overread ")) return true;
            if (log.Contains("bad vlc")) return true;
            if (log.Contains("huffman table decode error")) return true;
            if (log.Contains("error using external huffman table")) return true;
            if (log.Contains("invalid id")) return true;
            if (log.Contains("dqt: invalid precision")) return true;
            if (log.Contains("unsupported coding type")) return true;
            if (log.Contains("Picture size") && log.Contains("is invalid")) return true;
            if (log.Contains("quant_index is invalid")) return true;
            if (log.Contains("decode_sos: ac/dc index out of range")) return true;
            if (log.Contains("bits")) return true;
        }

        if (log.Contains("[nut]")) {
            if (log.Contains("read_timestamp failed")) return true;
            if (log.Contains("No main startcode found")) return true;
        }


        return false;
    }

    private static bool IsUntrustedTextChar(char c) {
        if (c is '\t' or '\n' or '\r') {
            return false;
        }

        // U+FFFD counts as untrusted because UTF-8 decoding produces it for invalid bytes.
        return char.IsControl(c) || c == '\uFFFD';
    }

    private static string SanitizeNonPrintable(string log) {
        var firstUnsafeIndex = -1;

        for (var i = 0; i < log.Length; i++) {
            if (IsUntrustedTextChar(log[i])) {
                firstUnsafeIndex = i;
                break;
            }
        }

        if (firstUnsafeIndex < 0) {
            return log;
        }

        var sanitized = new StringBuilder(log.Length + NonPrintableMarker.Length);
        sanitized.Append(log, 0, firstUnsafeIndex);
        sanitized.Append(NonPrintableMarker);

        // Once an untrusted character is seen, everything up to the next newline is skipped, not
        // just the untrusted run. For example, "ab\x01cd\nef" becomes "ab<marker>\nef".
        var inUnsafeRun = true;
        for (var i = firstUnsafeIndex + 1; i < log.Length; i++) {
            var c = log[i];

            if (c == '\n') {
                sanitized.Append(c);
                inUnsafeRun = false;
                continue;
            }

            if (inUnsafeRun) {
                continue;
            }

            if (IsUntrustedTextChar(c)) {
                sanitized.Append(NonPrintableMarker);
                inUnsafeRun = true;
                continue;
            }

            sanitized.Append(c);
        }

        return sanitized.ToString();
    }

    private static unsafe void HandleLog(void* a, int level, string log) {
        // Demotion happens after LogCallback's level filter, so demoted lines are still recorded
        // and then logged at Debug.
        if (MatchBlackList(log)) level = ffmpeg.AV_LOG_TRACE;

        // Turns "[h264_qsv @ 0x1f] msg" into "[h264_qsv] msg"; the substring checks below depend
        // on this shortened form.
        log = RegexPrefixMatcher().Replace(log, match => $"[{match.Groups[1].Value}]");

        // batch incrementally
        string? finalizedLogEntry = null;
        // FFmpeg can log from several threads, so the partial-line buffer is updated under a lock.
        lock (LogStringBuilder) {
            var newlineIndex = log.LastIndexOf('\n');
            if (newlineIndex < 0) {
                LogStringBuilder.Append(log);
            } else {
                // Everything up to the last newline completes an entry, and the remainder stays
                // buffered. For example, "abc" followed by "def\nxy" produces "abcdef" and leaves
                // "xy" buffered.
                LogStringBuilder.Append(log.Substring(0, newlineIndex + 1));
                var finalized = LogStringBuilder.ToString();
                LogStringBuilder.Clear();
                LogStringBuilder.Append(log.Substring(newlineIndex + 1, log.Length - newlineIndex - 1));
                // Sanitizing runs before newlines are removed, because SanitizeNonPrintable uses
                // newlines to end a skipped run. Several lines finalized together become one
                // entry.
                finalizedLogEntry = SanitizeNonPrintable(finalized).ReplaceNewlines("");
            }
        }

        if (finalizedLogEntry is not null) {
            // Each finalized entry is recorded here, including the ones the checks below force to
            // Warn or leave out of the logger.
            lock (RecentLogEntries) RecentLogEntries.Add(finalizedLogEntry);
            if(finalizedLogEntry.Contains("[h264_qsv]") && finalizedLogEntry.Contains("MFX session: unsupported (-3)")) {
                Log.FFmpeg.Warn(finalizedLogEntry);
                return;
            }
            if(finalizedLogEntry.Contains("[h264_qsv]") && finalizedLogEntry.Contains("try next mfx implementation")) {
                Log.FFmpeg.Warn(finalizedLogEntry);
                return;
            }

            if(finalizedLogEntry.Contains("[h264_nvenc] Cannot load nvcuda.dll")) {
                Log.FFmpeg.Warn(finalizedLogEntry);
                return;
            }
            if (finalizedLogEntry.Contains("[h264_nvenc] Loaded sym")) {
                return;
            }
            if (FFmpegLogConditions.IsNvencDriverTooOld(finalizedLogEntry)) {
                Log.FFmpeg.Warn(finalizedLogEntry);
                return;
            }
            if (FFmpegLogConditions.IsCudaPrimaryContextBusy(finalizedLogEntry)) {
                Log.FFmpeg.Warn(finalizedLogEntry);
                return;
            }


            // Levels outside these cases, such as AV_LOG_QUIET, are recorded in RecentLogEntries
            // but not written to the logger.
            switch (level) {
                case ffmpeg.AV_LOG_PANIC or ffmpeg.AV_LOG_FATAL:
                    using (ErrorReportFingerprint.Use(FFmpegLogFingerprint.Create(finalizedLogEntry))) {
                        Log.FFmpeg.Fatal(finalizedLogEntry);
                    }
                    break;
                case ffmpeg.AV_LOG_ERROR:
                    using (ErrorReportFingerprint.Use(FFmpegLogFingerprint.Create(finalizedLogEntry))) {
                        Log.FFmpeg.Error(finalizedLogEntry);
                    }
                    break;
                case ffmpeg.AV_LOG_WARNING: Log.FFmpeg.Warn(finalizedLogEntry); break;
                case ffmpeg.AV_LOG_INFO or ffmpeg.AV_LOG_VERBOSE: Log.FFmpeg.Info(finalizedLogEntry); break;
                case ffmpeg.AV_LOG_DEBUG:
                case ffmpeg.AV_LOG_TRACE:
                    Log.FFmpeg.Debug(finalizedLogEntry);
                    break;
            }
        }
    }

    /// <summary>
    /// Gives tests direct access to HandleLog with a null context pointer, bypassing native
    /// formatting and the level filter.
    /// </summary>
    internal static unsafe void HandleLogForTests(int level, string log) {
        HandleLog(null, level, log);
    }

    public static SlidingBuffer<string> RecentLogEntries { get; }

    public static unsafe int av_opt_set_int_list(void* obj, string name, int[] val, long term, int flags)
    {
        fixed (void* ptr = val) {
            var len = ffmpeg.av_int_list_length_for_size((uint)Marshal.SizeOf<int>(), ptr, (ulong)term);
            // Lengths above int.MaxValue divided by the pointer size are rejected with EINVAL
            // before the byte count is computed.
            if (len > int.MaxValue / Marshal.SizeOf(typeof(void*)))
                return ffmpeg.AVERROR(ffmpeg.EINVAL);

            // Sends the elements before the terminator as raw bytes, i.e. len times 4.
            return ffmpeg.av_opt_set_bin(obj, name, (byte*)ptr, (int)len * Marshal.SizeOf<int>(), flags);
        }
    }

    public static int FFALIGN(
            int x,
            int a
        ) {
        // Rounds x up to a multiple of a, and a must be a power of two for the mask to work. For
        // example, x=13 and a=8 give (13+7) & ~7 = 16.
        int tmp = a - 1;
        return (x + tmp) & ~tmp;
    }

    public static int AV_CEIL_RSHIFT(int a, int b ) {
        // Right shift with rounding up for non-negative a. For example, a=5 and b=1 give -(-5>>1)
        // = -(-3) = 3.
        return -((-(a)) >> (b));
    }

    public static long ROUNDED_DIV(long a, long b ) {
        // Rounds half away from zero. For example, 7/2 gives (7+1)/2 = 4 and -7/2 gives (-7-1)/2 =
        // -4.
        return @a>0 ? (a + (b>>1))/b : (a - (b>>1))/b;
    }

    /// <summary>
    /// One microsecond as a rational, the time base FFmpeg uses for AV_TIME_BASE values.
    /// </summary>
    public static AVRational AV_TIME_BASE_Q = new AVRational { num = 1, den = 1000000, };

    public static int av_cmp_q(AVRational a, AVRational b) {
        long mul1 = (long)    @a.num * b.den;
        long mul2 = (long) b.num * @a.den;

        long cmp = mul1 - mul2;
        // The sign of the cross-product difference is flipped for each negative denominator, and
        // |1 turns the shifted sign into -1 or 1. For example, 1/2 against 1/3 gives cmp=1 and a
        // result of 1. Zero denominators fall through to comparing numerator signs, and 0/0 gives
        // int.MinValue.
        if (cmp != 0)
            return (int)((cmp ^ @a.den ^ b.den) >> 63 )| 1;
        else if ( b.den != 0 && @a.den != 0 )
            return 0;
        else if ( @a.num != 0 && b.num != 0 )
            return ( @a.num >> 31) - (b.num >> 31);
        else
            return int.MinValue;
    }

    /// <summary>
    /// Kept in a static field so the delegate registered with av_log_set_callback stays reachable
    /// and is not garbage-collected while native code can call it.
    /// </summary>
    private static readonly av_log_set_callback_callback _logCallback;
}
