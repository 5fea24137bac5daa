/*
 * Direct3D 9 scan line ordering, where zero means the ordering is unknown.
 */
using MediaFoundation.Misc;

namespace TelnoRen.Video.DirectShow.VideoAllocators.EVRPresenter
{
    [UnmanagedName("D3DSCANLINEORDERING")]
	public enum D3DSCANLINEORDERING : int
	{
		Unknown	      = 0x00000000,
		Progressive   = 0x00000001,
		Interlaced    = 0x00000002,
	}
}
