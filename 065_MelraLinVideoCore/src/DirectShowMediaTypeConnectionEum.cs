/*
 * The ways a DirectShow media type connection can be chosen: default, custom index or custom.
 */
namespace MelraLin.Video.Core
{
	public enum DirectShowMediaTypeConnectionEum
	{
		Default,
		CustomIndex,
		Custom
	}
}
