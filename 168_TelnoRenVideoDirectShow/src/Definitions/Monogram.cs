/*
 * Declares interop types for a COM interface, identified by a fixed GUID, that reads and writes
 * x264 encoder settings. Settings and video properties pass between managed and native code
 * through structs passed by reference.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace TelnoRen.Video.DirectShow.Definitions
{
	internal class Monogram
	{
		#region Public constructors

		public Monogram()
		{
		}

		#endregion

		#region Public struct

		/// <summary>
		/// The field order and field types define the unmanaged layout, so reordering or retyping a
		/// field shifts every field after it. Each bool is marshalled as a 4-byte Win32 BOOL rather
		/// than a 1-byte value.
		/// </summary>
		public struct MONOGRAM_X264_CONFIG2
		{
			#region 

			int bitrate_kbps;

			[MarshalAs(UnmanagedType.Bool)]
			bool annexb;
			[MarshalAs(UnmanagedType.Bool)]
			bool cabac;

			int qp_min;
			int qp_max;
			int rcmethod;

			int key_int_min;
			int key_int_max;

			[MarshalAs(UnmanagedType.Bool)]
			bool mixed_references;
			int reference_frames;

			int deblock_strength;
			[MarshalAs(UnmanagedType.Bool)]
			bool deblocking;

			int subpixel_refine;

			int level;

			int const_qp;

			[MarshalAs(UnmanagedType.Bool)]
			bool interlaced;

			[MarshalAs(UnmanagedType.Bool)]
			bool periodic_intra_refresh;

			int bframes;
			int bframes_pyramid;
			int direct_mv;
			int weighted_prediction;
			int trellis;

			[MarshalAs(UnmanagedType.Bool)]
			bool parallel;

			[MarshalAs(UnmanagedType.Bool)]
			bool sliced_threading;

			int adaptive_b_frames;

			int tolerance_percent;

			int vbv_buffer_size;
			int vbv_maxrate_kbps;

			[MarshalAs(UnmanagedType.Bool)]
			bool au_delimiters;

			int partitions_inter;
			int partitions_intra;

			#endregion
		}

		public struct MONOGRAM_X264_VIDEOPROPS
		{
			#region 

			int width;

			int height;

			int fps_num;

			int fps_den;

			// FPS = fps_num/fps_den so 30 FPS = 30/1 and 29.97 FPS = 30000/1001

			#endregion
		}

		#endregion

		#region Public interfaces

		/// <summary>
		/// The interface derives from IUnknown, so its methods must stay in vtable order. A failing
		/// HRESULT from any method is raised as an exception.
		/// </summary>
		[ComImport,
		 SuppressUnmanagedCodeSecurity,
		 Guid("56263DF8-1782-4916-806B-56D0A2FB55F0"),
		 InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IMonogramX264_2
		{
			#region 

			void SetBitrate(int bitrate_kbps);

			/// <summary>
			/// The struct is passed by ref so the native side can fill in the caller's instance.
			/// </summary>
			void GetDefaults(ref MONOGRAM_X264_CONFIG2 config);

			void GetConfig(ref MONOGRAM_X264_CONFIG2 config);

			void SetConfig(ref MONOGRAM_X264_CONFIG2 config);

			void GetVideoProps(ref MONOGRAM_X264_VIDEOPROPS props);

			#endregion
		}

		#endregion
	}
}
