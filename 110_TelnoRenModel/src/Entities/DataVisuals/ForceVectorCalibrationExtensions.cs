/*
 * Reads, creates or updates, and deletes the force vector calibration that belongs to a video
 * clip, together with its points. The update path finds the clip and reuses or creates a
 * calibration, linking clip and calibration both ways. It then lets the caller mutate the
 * calibration, points every calibration point back at it and saves through the clip. A missing
 * clip logs a warning and changes nothing.
 */
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Model.Entities.Videos;

namespace TelnoRen.Model.Entities.DataVisuals;

public static class ForceVectorCalibrationExtensions
{
    public static ForceVectorCalibration? GetForceVectorCalibration(this IScDbContext context, int videoClipId) 
        => context.ForceVectorCalibrations.Include(c => c.Points).FirstOrDefault(f => f.VideoClip.Id == videoClipId);

    public static void UpdateForceVectorCalibration(this IScDbContext context, int videoClipId, Action<ForceVectorCalibration> updateFunc)
    {
        var videoClip = context.VideoClips.GetVideoClip(videoClipId);
        if (videoClip is null)
        {
            Log.Model.Warn($"Video clip #{videoClipId} not found.");
            return;
        }

        // Points are loaded so that the caller's update function sees the existing ones and can
        // edit them.
        var calibration = context.ForceVectorCalibrations.Include(c => c.Points)
            .FirstOrDefault(c => c.Id == videoClip.Id);
        if (calibration is null)
        {
            calibration = new ForceVectorCalibration { VideoClip = videoClip };
            context.ForceVectorCalibrations.Add(calibration);
        }

        videoClip.ForceVectorCalibration = calibration;

        // Runs before the loop below so that points the callback adds also get their parent set.
        updateFunc(calibration);

        // bind to parent entity
        foreach (var p in calibration.Points)
        {
            p.Calibration = calibration;
        }

        // saves whole tree graph
        context.VideoClips.UpdateAndSaveChanges(videoClip);

        Log.Model.Debug($"Force vector calibration for video clip #{videoClip.Id} updated.");
    }

    public static void DeleteForceVectorCalibration(this IScDbContext context, int videoClipId)
    {
        var videoClip = context.VideoClips.GetVideoClip(videoClipId);
        if (videoClip is null)
        {
            Log.Model.Warn($"Video clip #{videoClipId} not found.");
            return;
        }

        var calibration = context.ForceVectorCalibrations.FirstOrDefault(c => c.Id == videoClip.Id);
        if (calibration is null)
            return;

        // The clip's reference is cleared and staged before the calibration is removed, so the
        // clip is not left pointing at a deleted row.
        videoClip.ForceVectorCalibration = null;
        context.VideoClips.Update(videoClip);
        context.ForceVectorCalibrations.RemoveAndSaveChanges(calibration);

        Log.Model.Debug($"Force vector calibration for video clip #{videoClip.Id} deleted.");
    }
}
