using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;

using avutil=TelnoRen.Video.FFmpeg.Interop.avutil;

using TelnoRen.Services.Logging;


namespace TelnoRen.Video.FFmpeg.Interop.swresample
{
	#region Enums & Structs
	#endregion Enums & Structs

	public static partial class libswresample
	{
		#region Dll import

#if X64

        private const string SWRESAMPLE_DLL_NAME = "swresample-0.dll";

#else

        private const string SWRESAMPLE_DLL_NAME = "swresample-0.dll";

#endif

		private static bool _initialized = false;


		#endregion Dll import

		#region Enums

        public const int SWR_CH_MAX = 16;
        public const int SWR_FLAG_RESAMPLE = 1;

		#endregion Enums

		#region Structs

		#endregion Structs

		#region Delegate types

		#endregion Delegate types

		#region Constructors

		static libswresample()
		{
            // Ensure the static ctor of avutil has finished run before the static constructor of this class
            avutil.libavutil.Initialize();

            Initialize();
		}

		#endregion Constructors

		#region Properties
		
		public static unsafe string License
		{
			get
			{
				sbyte* ptr = swresample_license();
				return Marshal.PtrToStringAnsi(new IntPtr(ptr));
			}
		}

	    public static string Version
        {
            get
            {
                var verInt = swresample_version();
                var majorVer = (verInt & 0xff0000) >> 16;
                var minorVer = (verInt & 0xff00) >> 8;
                var microVer = (verInt & 0xff);

                return string.Format("{0}.{1}.{2}", majorVer, minorVer, microVer);
            }

	    }
		#endregion Properties

		#region Methods
		[DllImport(SWRESAMPLE_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity()]
		public static extern unsafe SwrContext* swr_alloc();

		[DllImport(SWRESAMPLE_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity()]
		public static extern unsafe int swr_init(SwrContext* s);

		[DllImport(SWRESAMPLE_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity()]
		public static extern unsafe SwrContext* swr_alloc_set_opts(SwrContext* s, long out_ch_layout, avutil.libavutil.AVSampleFormat out_sample_fmt, int out_sample_rate, long in_ch_layout, avutil.libavutil.AVSampleFormat in_sample_fmt, int in_sample_rate, int log_offset, void* log_ctx);

		[DllImport(SWRESAMPLE_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity()]
		public static extern unsafe void swr_free(SwrContext** s);

		[DllImport(SWRESAMPLE_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity()]
		public static extern unsafe int swr_convert(SwrContext* s, interophelpers.BytePtrArray16* @out, int out_count, interophelpers.BytePtrArray16* @in, int in_count);

		[DllImport(SWRESAMPLE_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity()]
		public static extern unsafe int swr_set_compensation(SwrContext* s, int sample_delta, int compensation_distance);

		[DllImport(SWRESAMPLE_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity()]
		public static extern unsafe int swr_set_channel_mapping(SwrContext* s, int* channel_map);

		[DllImport(SWRESAMPLE_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity()]
		public static extern uint swresample_version();

		[DllImport(SWRESAMPLE_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity()]
		public static extern unsafe sbyte* swresample_configuration();

        [DllImport(SWRESAMPLE_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity()]
        public static extern unsafe sbyte* swresample_license();

		public static bool Initialize()
		{
            if (!_initialized)
            {
                
                try
                {
                    try
                    {
                        Utilities.NativeLibLoader.LoadFromStandardPath("FFmpeg\\" + "swresample-0.dll");
                        Log.Video.Info("swresample.Initialize: Loaded native dlls, version: " + Version);
                        _initialized = true;
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Failed to load native dlls", e);
                    }
                    
            
                    var license = License;
                    if (!license.Contains("LGPL"))
                    {
                        throw new Exception("Trying to use version that is not licensed under LGPL");
                    }
         
                }
                catch (Exception e)
                {
                    Log.Video.ErrorFormat("swresample.Initialize: failed to initialize\n{0}", e);
                    throw;
                }
              }
            
			return _initialized;
		}
		#endregion Methods
    }
}
