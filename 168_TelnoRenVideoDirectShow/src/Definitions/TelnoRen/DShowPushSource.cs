using System;
using System.Runtime.InteropServices;
using System.Security;
using DirectShowLib;
using TelnoRen.Video.Common;

namespace TelnoRen.Video.DirectShow.Definitions.TelnoRen
{
	// push source

	public static partial class DShowPushSource
	{
		#region IGenericSampleCB Interface
		/// <summary>
		/// Callback that receives samples from the pushed source
		/// </summary>
		[Guid("33B9EE57-1067-45fa-B12D-C37517F09FC0")]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IGenericSampleCB
		{
			/// <summary>
			/// Used when SetBitmapCB is given useFakeAllocator; the pointer and size are passed by
			/// reference so the callee can supply its own buffer.
			/// </summary>
			[PreserveSig]
			int FakeSampleCallback(ref IntPtr ptr, ref int size);

			/// <summary>
			/// The sample belongs to the graph; holding it after return needs its own COM
			/// reference.
			/// </summary>
			[PreserveSig]
			int SampleCallback(IMediaSample pSample);
		}
		#endregion

		#region IPushSourceConfig Interface
		/// <summary>
		/// Provides SetBitmapCB to allow consumers to provide a callback to receive samples from the pushed source
		/// </summary>
		[Guid("FD23DF99-9E36-40DE-861D-935BAB525AF5")]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IDShowPushSourceConfig
		{
			/// <summary>
			/// Set the media type to the same type as that connected to this source
			/// </summary>
			/// <param name="amt"></param>
			/// <param name="lBufferSize"></param>
			/// <returns></returns>
			[PreserveSig]
			int SetMediaTypeEx([MarshalAs(UnmanagedType.LPStruct)] AMMediaType amt, int lBufferSize);

			/// <summary>
			/// Set a callback to receive image data instead of rendering it.
			/// A filter must specifically implement ISetBitmapCB to support this behavior.
			/// </summary>
			/// <param name="pfn"></param>
			/// <param name="useFakeAllocator"></param>
			/// <returns></returns>
			[PreserveSig]
			int SetBitmapCB(IGenericSampleCB pfn, bool useFakeAllocator);
		}
		#endregion
	}
}
