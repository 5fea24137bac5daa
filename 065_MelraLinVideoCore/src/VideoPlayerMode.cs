namespace MelraLin.Video.Core;

/// <summary>
/// Main or preview player.
/// </summary>
public enum VideoPlayerMode
{
	Main,
	Preview
}
