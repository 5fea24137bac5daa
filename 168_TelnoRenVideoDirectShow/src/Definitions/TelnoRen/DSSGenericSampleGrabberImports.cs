using System;
using System.Runtime.InteropServices;
using System.Security;
using DirectShowLib;

namespace TelnoRen.Video.DirectShow.Definitions.TelnoRen
{
	/// <summary>
	/// SampleCB runs on the streaming thread, so work done there holds up delivery of samples.
	/// </summary>
	public static class DShowSampleGrabber
	{
		#region ICustomSampleGrabberCB Interface
		/// <summary>
		/// Provides SampleCB to allow consumers to receive samples from a source being connected to the SampleGrabber 
		/// that uses this interface.
		/// </summary>
		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), 
		SuppressUnmanagedCodeSecurity, Guid("9AE0D975-571C-4673-B8C0-2CCB61B2E32A")]
		public interface ICustomSampleGrabberCB
		{
			/// <summary>
			/// Sample callback called by a source filter attached to this sample grabber
			/// </summary>
			/// <param name="pSample">Media sample received</param>
			/// <returns></returns>
			[PreserveSig]
			int SampleCB(IMediaSample pSample);
		}
		#endregion
		#region ICustomSampleGrabberConfig Interface
		/// <summary>
		/// Provides SetCallback to allow consumers to provide a callback to receive samples from the pushed source
		/// </summary>
		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
		SuppressUnmanagedCodeSecurity, Guid("735CAF59-D82C-4fff-9EF8-E2C4BC95FF19")]
		public interface ICustomSampleGrabberConfig
		{
			/// <summary>
			/// Set a class that supports ICustomSampleGrabberCB to recieve media samples forwarded by this filter.
			/// </summary>
			/// <param name="pCallback"></param>
			/// <returns></returns>
			[PreserveSig]
			int SetCallback(ICustomSampleGrabberCB pCallback);

			/// <summary>
			/// Set the media type that this filter is configured to support
			/// </summary>
			/// <param name="amt"></param>
			/// <returns></returns>
			[PreserveSig]
			int SetMediaType([MarshalAs(UnmanagedType.LPStruct)] AMMediaType amt);

		}
		#endregion


	}
	/// <summary>
	/// Times are 64-bit values in the reference-time units used by DirectShow.
	/// </summary>
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
   SuppressUnmanagedCodeSecurity, Guid("9F87BD00-ADDD-4c99-ACC4-F3BDF50B7CCA")]
	public interface IBufferTrigger
	{
		/// <summary>
		/// numframes goes in as the array capacity and comes back as the count filled; the array
		/// must be at least that long.
		/// </summary>
		[PreserveSig]
		int GetBufferFrames(Int64 pStart, Int64 pStop, 
			[In, Out, MarshalAs(UnmanagedType.LPArray)] IMediaSample[] samples, 
			[In, Out] ref int numframes);
		[PreserveSig]
		int DeliverBufferFrame(IMediaSample frame);
		/// <summary>
		/// Both frame counts are output values; the callback, when given, receives progress as a
		/// percentage.
		/// </summary>
		[PreserveSig]
		int ReleaseFromBufferPosition(Int64 pStart, Int64 pStop, 
			out int deliveredFrames,
			out int totalFrames,
			IBufferTriggerProgressCallback progressCallback);
		[PreserveSig]
		int GetBufferTimes(out Int64 pStart, out Int64 pStop);
		/// <summary>
		/// Both sizes pass by reference, so the caller supplies variables the filter overwrites.
		/// </summary>
		[PreserveSig]
		int GetBufferSize(ref int bufferSize, ref int usedBuffers);
		/// <summary>
		/// The message is marshalled as a 64-bit value although it is marked in and out and passed
		/// by value, so any change the callee makes is not seen by the caller.
		/// </summary>
		[PreserveSig]
		int SetProgressNotify([In, ComAliasName("DShowStreamGMFBridgeLib.LONG_PTR")] IntPtr hwnd,
			[In, Out] Int64 msg);
	}
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
   SuppressUnmanagedCodeSecurity, Guid("47A7B614-CA79-474B-9753-8851DB9D3B3E")]
	public interface IBufferTriggerProgressCallback
	{
		/// <summary>
		/// Called during ReleaseFromBufferPosition; the return value goes back to native code as an
		/// HRESULT.
		/// </summary>
		[PreserveSig]
		int Progress(double percent);
	}
}
