/*
 * Declares two native COM interfaces, called through runtime-callable wrappers. One sets and reads
 * a filter's sample buffers and their time range. The other passes a filter a shared-memory file
 * name. SuppressUnmanagedCodeSecurity skips the security stack walk on each call.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using DirectShowLib;

namespace TelnoRen.Video.DirectShow
{
    #region Custom GUIDs
    // {7A58B838-DC73-4bff-93EA-84E9E41C803B}
    [ComImport,
    Guid("7A58B838-DC73-4bff-93EA-84E9E41C803B"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    SuppressUnmanagedCodeSecurity]
    public interface IStreamBufferFilter
    {
        /// <summary>
        /// Only SetBuffers returns its raw HRESULT. The other methods use the default COM mapping,
        /// where a failing HRESULT throws and the int is the method's out value.
        /// </summary>
        [PreserveSig]
        int SetBuffers([In] int nBuffers);
        int GetBuffers();
        int GetFreeBuffers();
        int SetPriority(uint dwPriority);
        int ReleaseFromBuffer([In] long tStart, [In] long tEnd);
        int GetBufferTimes(out long tStart, out long tEnd);
    }

    // {DE60F718-BE79-42f2-90EE-29B4F4BDD161}
    [ComImport,
    Guid("DE60F718-BE79-42f2-90EE-29B4F4BDD161"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    SuppressUnmanagedCodeSecurity]
    public interface ITransformFilter
    {
        [PreserveSig]
        int SetSharedMemoryFileName([In, MarshalAs(UnmanagedType.LPStr)]
string strFile);
    }
    #endregion
}
