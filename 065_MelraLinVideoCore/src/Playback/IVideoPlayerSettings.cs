/*
 * Read-only per-player settings for how frames are oriented and transformed, plus frame multiplier
 * and mode.
 */
namespace MelraLin.Video.Core.Playback;

public interface IVideoPlayerSettings
{
	int Rotate { get; }
	bool Flip { get; }
	bool Mirror { get; }
	ImageProcessingTransforms ImageSettingsTransforms { get; }
	int FrameMultiplier { get; }
	VideoPlayerMode PlayerMode { get; }
}
