/*
 * The states of a media graph, from Null through Running.
 */
namespace MelraLin.Video.Core
{
	public enum GraphStateEnum
	{
		Null,
		Stopped,
		Paused,
		Running
	}
}
