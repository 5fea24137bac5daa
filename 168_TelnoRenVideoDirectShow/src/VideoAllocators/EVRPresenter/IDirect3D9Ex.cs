using System.Runtime.InteropServices;
using System.Security;

namespace TelnoRen.Video.DirectShow.VideoAllocators.EVRPresenter
{
    /// <summary>
    /// The Direct3D 9Ex object Direct3DCreate9Ex returns; devices are created from it. No method
    /// is called on it here, so only its identity is declared.
    /// </summary>
    [ComImport, SuppressUnmanagedCodeSecurity,
     Guid("02177241-69FC-400C-8FF1-93A44DF6861D"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDirect3D9Ex
    {
    }
}
