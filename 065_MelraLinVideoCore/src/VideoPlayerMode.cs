namespace MelraLin.Video.Core;

/// <summary>
/// Main or preview player.
/// </summary>
public enum VideoPlayerMode
{
	Main,
	Preview,
	// Modes the player owners pass: live continuous view, playback of a source, a take file, the default player.
	Continues,
	Playback,
	TakeFile,
	Player
}
