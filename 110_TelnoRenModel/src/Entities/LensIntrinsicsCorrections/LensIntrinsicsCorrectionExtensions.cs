/*
 * Looks up the lens intrinsics correction attached to a video clip, matching on the clip's Id, and
 * returns null when none exists.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities.LensIntrinsicsCorrections;
using MelraLin.MotionCatalyst.Contexts.Interfaces;

namespace TelnoRen.Model.Entities.LensIntrinsicsCorrections;

public static class LensIntrinsicsCorrectionExtensions
{
    public static LensIntrinsicsCorrection? GetLensIntrinsicsCorrectionByVideoClip(this IScDbContext context, int videoClipId)
        => context.LensIntrinsicsCorrections.FirstOrDefault(f => f.VideoClip.Id == videoClipId);
}
