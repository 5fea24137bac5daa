/*
 * Declares COM interfaces for sample callbacks. A grabber receives a callback object through
 * SetCallback, and SampleCB receives an IMediaSample. A separate interface reads a sample's
 * reference time. Every method here keeps its raw HRESULT through PreserveSig.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using DirectShowLib;

namespace TelnoRen.Video.DirectShow
{
    /// <summary>
    /// Unlike the other interfaces here, this one has no ComImport attribute, so it is a managed
    /// definition exposed to COM under its Guid rather than an imported one.
    /// </summary>
    [Guid("33B9EE57-1067-45fa-B12D-C37517F09FC0")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGenericSampleCB
    {
        [PreserveSig]
        int SampleCallback([In] IMediaSample pSample);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("735CAF59-D82C-4fff-9EF8-E2C4BC95FF19")]
    [SuppressUnmanagedCodeSecurity]
    public interface ICustomSampleGrabber
    {
        [PreserveSig]
        int SetCallback([In] ICustomSampleGrabberCB pCallback);
    }

    [ComImport]
    [Guid("9AE0D975-571C-4673-B8C0-2CCB61B2E32A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [SuppressUnmanagedCodeSecurity]
    public interface ICustomSampleGrabberCB
    {
        [PreserveSig]
        int SampleCB([In] IMediaSample pSample);
    }

    [ComImport]
    [SuppressUnmanagedCodeSecurity]
    [Guid("BD47063B-0931-4d0f-A698-6808F000C89C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGetSampleRefTime
    {
        [PreserveSig]
        int get_SampleRefTime(out long time);
    }
}
