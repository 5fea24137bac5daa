/*
 * Declares COM interop bindings for a bridge component that links one DirectShow filter graph to
 * another. The controller interface adds streams, inserts or creates a sink filter in a source
 * graph and a source filter in a render graph, and then bridges the two filters. A separate event
 * interface reports the end of a segment. Every method returns the native HRESULT as an int
 * instead of throwing, so callers must check it themselves.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using DirectShowLib;

namespace TelnoRen.Video.DirectShow.Definitions.TelnoRen
{
    #region Declarations

        /// <summary>
        /// COM binds these members by their position in the declaration as well as by DispId, so
        /// reordering or removing them would shift every later call.
        /// </summary>
        [TypeLibType(((System.Int16)(4160)))]
        [Guid("B685F8F3-F57C-45B4-8C57-6155CF8FACE0")]
        [ComImport()]
        public interface IDShowStreamGMFBridgeController2
        {
            /// <summary>
            /// bVideo and bDiscardUnconnected are BOOL-style ints, where zero is false and any
            /// other value is true.
            /// </summary>
            [DispId(1), PreserveSig()]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            int AddStream(
                [In()] int bVideo, 
                [ComAliasName("DShowStreamGMFBridgeLib.eFormatType")] [In()] eFormatType AllowedTypes, 
                [In()] int bDiscardUnconnected);

            /// <summary>
            /// The new filter comes back through ppFilter, which should only be used after the
            /// returned HRESULT shows success.
            /// </summary>
            [DispId(2), PreserveSig()]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            int InsertSinkFilter(
                [In()] IGraphBuilder pGraph, 
                [Out()] out IBaseFilter ppFilter);
            
            /// <summary>
            /// The first argument is the sink filter from the source graph, such as the one
            /// returned by InsertSinkFilter.
            /// </summary>
            [DispId(3), PreserveSig()]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            int InsertSourceFilter(
                [In()] IBaseFilter pUnkSourceGraphSinkFilter, 
                [In()] IGraphBuilder pRenderGraph, 
                [Out()] out IBaseFilter ppFilter);
            
            /// <summary>
            /// The file name is marshalled as a BSTR, and the sink filter that comes back is the
            /// value to pass as pSourceGraphSinkFilter.
            /// </summary>
            [DispId(4), PreserveSig()]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            int CreateSourceGraph(
                [In()] [MarshalAs(UnmanagedType.BStr)] string strFile, 
                [In()] IGraphBuilder pGraph, 
                [Out()] out IBaseFilter pSinkFilter);
            
            [DispId(5), PreserveSig()]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            int CreateRenderGraph(
                [In()] IBaseFilter pSourceGraphSinkFilter, 
                [In()] IGraphBuilder pRenderGraph, 
                [Out()] out IBaseFilter pRenderGraphSourceFilter);
            
            /// <summary>
            /// Takes one filter from each graph, as produced by the create or insert calls above.
            /// </summary>
            [DispId(6), PreserveSig()]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            int BridgeGraphs(
                [In()] IBaseFilter pSourceGraphSinkFilter, 
                [In()] IBaseFilter pRenderGraphSourceFilter);
            
            [DispId(7), PreserveSig()]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            int SetNotify(
                [In()] [ComAliasName("DShowStreamGMFBridgeLib.LONG_PTR")] int hwnd, [In()] int msg);
            
            /// <summary>
            /// The value is in milliseconds, so 500 means half a second.
            /// </summary>
            [DispId(8), PreserveSig()]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            int SetBufferMinimum([In()] int nMillisecs);
            
            [DispId(9), PreserveSig()]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            int GetSegmentTime([Out()] out double pdSeconds);
            
            [DispId(10), PreserveSig()]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            int NoMoreSegments();

            [DispId(11), PreserveSig()]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            int GetSegmentOffset([Out()] out double pdOffset);
            
            /// <summary>
            /// Takes the same two filters as BridgeGraphs, plus a BOOL-style int that marks the
            /// switch as a discontinuity.
            /// </summary>
            [DispId(12), PreserveSig()]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            int BridgeAtDiscont(
                [In()] IBaseFilter pSourceGraphSinkFilter, 
                [In()] IBaseFilter pRenderGraphSourceFilter, 
                [In()] int bIsDiscontinuity);
        }
        
        /// <summary>
        /// This event interface has one callback, which returns an HRESULT like the controller
        /// methods.
        /// </summary>
        [Guid("FAF59265-0E67-4F76-B6D9-94349DF0D42C")]
        [TypeLibType(((System.Int16)(4096)))]
        [InterfaceType(((System.Int16)(2)))]
        [ComImport()]
        public interface _IDShowStreamGMFBridgeEvents
        {
            [DispId(1), PreserveSig()]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            int OnEndOfSegment();
        }

        /// <summary>
        /// The values are implicit: eUncompressed is 0, eMuxInputs is 1 and eAny is 2, and this
        /// numbering must match the native type library.
        /// </summary>
        public enum eFormatType
        {
            eUncompressed,
            eMuxInputs,
            eAny,
        };


    #endregion
}
