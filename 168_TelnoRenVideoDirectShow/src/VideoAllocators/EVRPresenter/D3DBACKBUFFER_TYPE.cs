/*
 * Direct3D 9 back buffer type, mirrored for interop as a 32-bit enum.
 */
using MediaFoundation.Misc;

namespace TelnoRen.Video.DirectShow.VideoAllocators.EVRPresenter
{
    [UnmanagedName("D3DBACKBUFFER_TYPE")]
	public enum D3DBACKBUFFER_TYPE : int
	{
		Mono = 0,
		Left = 1,
		Right = 2,
		ForceDWORD = 0x7fffffff,
	};
}
