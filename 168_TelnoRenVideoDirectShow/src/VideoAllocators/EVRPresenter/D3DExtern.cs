/*
 * Holds native entry points for creating a Direct3D 9Ex object and a DXVA2 device manager. Because
 * PreserveSig is false, a failing HRESULT is thrown as an exception instead of being returned.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace TelnoRen.Video.DirectShow.VideoAllocators.EVRPresenter
{
    public static class D3DExtern
    {
        public const int D3D_SDK_VERSION = 32;

        [DllImport("D3D9.DLL", ExactSpelling = true, PreserveSig = false), SuppressUnmanagedCodeSecurity]
        public static extern void Direct3DCreate9Ex(
            int SDKVersion,
            out IDirect3D9Ex pD3D
            );

        /// <summary>
        /// Besides the manager, this call returns a reset token through pResetToken.
        /// </summary>
        [DllImport("dxva2.DLL", ExactSpelling = true, PreserveSig = false), SuppressUnmanagedCodeSecurity]
        public static extern void DXVA2CreateDirect3DDeviceManager9(
            out int pResetToken,
            out IDirect3DDeviceManager9 ppDXVAManager);
    }
}
