/*
 * Four streamer triggers with explicit values, from Open at 0 to Stop at 3.
 */
namespace MelraLin.Video.Core;

public enum StreamerTrigger : int
{
	Open = 0,
	Close = 1,
	Start = 2,
	Stop = 3
}
