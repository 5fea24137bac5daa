/*
 * Direct3D 9 device type values, mirrored for interop with their native numbering.
 */
using MediaFoundation.Misc;

namespace TelnoRen.Video.DirectShow.VideoAllocators.EVRPresenter
{
	[UnmanagedName("D3DDEVTYPE")]
	public enum D3DDEVTYPE : int
	{
		HAL         = 1,
		REF         = 2,
		SW          = 3,
		NULLREF     = 4,
		FORCE_DWORD = 0x7fffffff
	}
}
