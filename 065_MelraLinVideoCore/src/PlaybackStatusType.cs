/*
 * Playback lifecycle states, from Closed to Complete.
 */
namespace MelraLin.Video.Core
{
	public enum PlaybackStatusType
	{
		Closed,
		Opened,
		Stopped,
		Paused,
		Playing,
		Complete
	}
}
