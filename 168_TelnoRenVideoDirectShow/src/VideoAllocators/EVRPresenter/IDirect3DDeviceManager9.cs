using System.Runtime.InteropServices;
using System.Security;

namespace TelnoRen.Video.DirectShow.VideoAllocators.EVRPresenter
{
    /// <summary>
    /// The DXVA2 device manager that shares one Direct3D device between the presenter and the
    /// mixer. No method is called on it here, so only its identity is declared.
    /// </summary>
    [ComImport, SuppressUnmanagedCodeSecurity,
     Guid("A0CADE0F-06D5-4CF4-A1C7-F3CDD725AA75"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDirect3DDeviceManager9
    {
    }
}
