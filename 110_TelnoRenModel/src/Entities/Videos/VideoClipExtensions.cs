/*
 * Adds an id lookup for video clips that returns the result of the set's Find.
 */
namespace TelnoRen.Model.Entities.Videos;

using MelraLin.MotionCatalyst.Contexts.Interfaces.Core;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;

public static class VideoClipExtensions
{
    public static VideoClip? GetVideoClip(this ICustomDbSet<VideoClip> dbSet, int videoClipId)
    {
        return dbSet.Find(videoClipId);
    }
}
