namespace TelnoRen.Video.FFmpeg.Interop.avcodec
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;
    using TelnoRen.Services.Logging;
    using TelnoRen.Utilities;
    using TelnoRen.Video.FFmpeg.Interop.avutil;

    /// <summary>
    /// Wrapper for the native libavcodec library (avcodec-53.dll): the codec types that the
    /// avformat and avfilter wrappers pass through, and the loading of the library.
    /// </summary>
    public static unsafe class libavcodec
    {
        public const string AVCODEC_DLL_NAME = "avcodec-53.dll";

        public static bool _initialized;

        /// <summary>
        /// Codec identifiers; the native library hands them over as plain numbers.
        /// </summary>
        public enum CodecID
        {
            CODEC_ID_NONE = 0,
        }

        /// <summary>
        /// Which packets a stream throws away while demuxing; the native library hands it over as
        /// a plain number.
        /// </summary>
        public enum AVDiscard
        {
            AVDISCARD_DEFAULT = 0,
        }

        /// <summary>
        /// A compressed packet. pts and dts are counted in the stream's time base. data points to
        /// native memory whose lifetime is tied to the packet's destruct function, not to this
        /// managed copy.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVPacket
        {
            public long pts;
            public long dts;
            public byte* data;
            public int size;
            public int stream_index;
            public int flags;
            public IntPtr side_data;
            public int side_data_elems;
            public int duration;
            public IntPtr destruct;
            public IntPtr priv;
            public long pos;
            public long convergence_duration;
        }

        /// <summary>
        /// A codec of the native library; only handled through a pointer here.
        /// </summary>
        public struct AVCodec
        {
        }

        /// <summary>
        /// Codec state of one stream; only handled through a pointer here.
        /// </summary>
        public struct AVCodecContext
        {
        }

        /// <summary>
        /// Parser state of one stream; only handled through a pointer here.
        /// </summary>
        public struct AVCodecParserContext
        {
        }

        /// <summary>
        /// A decoded picture; only handled through a pointer here.
        /// </summary>
        public struct AVFrame
        {
        }

        [DllImport(AVCODEC_DLL_NAME, EntryPoint = "avcodec_version", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        public static extern uint avcodec_version();

        [DllImport(AVCODEC_DLL_NAME, EntryPoint = "avcodec_license", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        public static extern IntPtr avcodec_license();

        public static string License
        {
            get
            {
                // The string belongs to the native library: it is copied, never freed.
                return Marshal.PtrToStringAnsi(avcodec_license());
            }
        }

        public static string Version
        {
            get
            {
                // Packed as major<<16 | minor<<8 | micro.
                var ver = avcodec_version();
                return string.Format("{0}.{1}.{2}", (ver & 0xFF0000) >> 16, (ver & 0x00FF00) >> 8, ver & 0x0000FF);
            }
        }

        /// <summary>
        /// Loads avcodec-53.dll from the FFmpeg folder (after libavutil, which it needs) and checks
        /// that it is the LGPL build. Failures are logged and rethrown.
        /// </summary>
        public static bool Initialize()
        {
            if (!_initialized)
            {
                try
                {
                    libavutil.Initialize();
                    try
                    {
                        NativeLibLoader.LoadFromStandardPath("FFmpeg\\" + AVCODEC_DLL_NAME);
                        Log.Video.Info($"libavcodec.Initialize: Loaded native dlls, version: {Version}");
                        _initialized = true;
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Failed to load native dlls", e);
                    }

                    // Check the license to validate we're using an LGPL licensed dll.
                    if (!License.Contains("LGPL"))
                    {
                        throw new Exception("Trying to use version that is not licensed under LGPL");
                    }
                }
                catch (Exception ex)
                {
                    Log.Video.ErrorFormat("libavcodec.Initialize: failed to initialize\n" + ex);
                    throw;
                }
            }

            return _initialized;
        }
    }
}
