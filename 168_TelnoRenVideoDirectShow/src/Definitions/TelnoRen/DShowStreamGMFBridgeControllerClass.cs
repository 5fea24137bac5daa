/*
 * Binds to a COM class that links a DirectShow source graph, which ends in a sink filter, to a
 * separate render graph, which starts with a source filter. The out filters from CreateSourceGraph
 * or InsertSinkFilter, and from CreateRenderGraph or InsertSourceFilter, are the inputs that
 * BridgeGraphs and BridgeAtDiscont take. Every method is an extern runtime call, so the CLR
 * forwards it to the COM object and returns the HRESULT unchanged.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using DirectShowLib;

namespace TelnoRen.Video.DirectShow.Definitions.TelnoRen
{
	/// <summary>
	/// FCanCreate with ComImport lets `new` create the COM object from this Guid; the event
	/// interface name in ComSourceInterfaces is terminated by the trailing \0.
	/// </summary>
	[ComImport,
	Guid ("B905DEE2-1265-4CF6-A688-D1E6A57BCEF6"),
	ComSourceInterfaces ("DShowStreamGMFBridgeLib._IDShowStreamGMFBridgeEvents\0")]
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	public class DShowStreamGMFBridgeControllerClass : DShowStreamGMFBridgeController
		, IDShowStreamGMFBridgeController2
	{
		#region IDShowStreamGMFBridgeController Methods
		/// <summary>
		/// bVideo and bDiscardUnconnected are COM BOOL ints: 0 means false and any other value
		/// means true.
		/// </summary>
		[DispId(1), PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern int AddStream(int bVideo, [ComAliasName("DShowStreamGMFBridgeLib.eFormatType")] eFormatType AllowedTypes, int bDiscardUnconnected);

		/// <summary>
		/// The inserted filter is returned through the out parameter; check the returned HRESULT
		/// before using it.
		/// </summary>
		[DispId(2), PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern int InsertSinkFilter([In] IGraphBuilder pGraph,[Out] out IBaseFilter ppFilter);

		[DispId(3), PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern int InsertSourceFilter([In] IBaseFilter pUnkSourceGraphSinkFilter,[In] IGraphBuilder pRenderGraph,[Out] out IBaseFilter ppFilter);

		[DispId(4), PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern int CreateSourceGraph([In, MarshalAs(UnmanagedType.BStr)] string strFile,[In] IGraphBuilder pGraph,[Out] out IBaseFilter pSinkFilter);

		[DispId(5), PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern int CreateRenderGraph([In] IBaseFilter pSourceGraphSinkFilter,[In] IGraphBuilder pRenderGraph,[Out] out IBaseFilter pRenderGraphSourceFilter);

		[DispId(6), PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern int BridgeGraphs([In] IBaseFilter pSourceGraphSinkFilter,[In] IBaseFilter pRenderGraphSourceFilter);

		/// <summary>
		/// The window handle and message id are passed as plain ints.
		/// </summary>
		[DispId(7), PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern int SetNotify([In, ComAliasName("DShowStreamGMFBridgeLib.LONG_PTR")] int hwnd, [In] int msg);

		/// <summary>
		/// The minimum is given in milliseconds, so 500 means half a second.
		/// </summary>
		[DispId(8), PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern int SetBufferMinimum([In] int nMillisecs);
		#endregion

		#region IDShowStreamGMFBridgeController2 Methods
		/// <summary>
		/// The segment time is returned in seconds as a double.
		/// </summary>
		[DispId(9), PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern int GetSegmentTime([Out] out double pdSeconds);

		[DispId(10), PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern int NoMoreSegments();

		[DispId(11), PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern int GetSegmentOffset([Out] out double pdOffset);

		/// <summary>
		/// bIsDiscontinuity is a COM BOOL, 0 for false and nonzero for true.
		/// </summary>
		[DispId(12), PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern int BridgeAtDiscont([In] IBaseFilter pSourceGraphSinkFilter,
			[In] IBaseFilter pRenderGraphSourceFilter, [In] int bIsDiscontinuity);
		#endregion
	}
}
