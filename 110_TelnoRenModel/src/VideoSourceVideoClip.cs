/*
 * Video source that keeps only the clip's Id. When asked, it reloads that clip inside a unit of
 * work and stores the current rotation, mirror, flip and motion-capture settings on it.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;
using TelnoRen.Model.Entities.Videos;

namespace TelnoRen.Model;

[Serializable]
public class VideoSourceVideoClip : VideoSource
{
    private readonly int _videoClipId;

    public VideoSourceVideoClip(MelraLin.MotionCatalyst.DomainModel.Entities.Videos.VideoClip videoClip)
    {
        _videoClipId = videoClip.Id;
    }

    public int VideoClipId => _videoClipId;

    public void SaveVideoClip(IUnitOfWork unitOfWork)
    {
        unitOfWork.Do(ctx =>
        {
            var clip = ctx.VideoClips.GetVideoClip(VideoClipId);
            // A clip that no longer exists is skipped silently and nothing is saved.
            if (clip == null)
            {
                return;
            }

            clip.Rotation = SettingsCommon.Rotate;
            clip.Mirror = SettingsCommon.Mirror;
            clip.Flip = SettingsCommon.Flip;
            clip.IsMotionCaptureEnabled = IsMotionCaptureEnabled;
            ctx.VideoClips.UpdateAndSaveChanges(clip);
        });
    }
}
