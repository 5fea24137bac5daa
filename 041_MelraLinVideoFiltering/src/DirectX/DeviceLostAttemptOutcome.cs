/*
 * The possible results of one attempt at handling a lost graphics device.
 */
namespace MelraLin.Video.Filtering.DirectX;

public enum DeviceLostAttemptOutcome
{
    Continuing,
    EpisodeStarted,
    GaveUp
}
