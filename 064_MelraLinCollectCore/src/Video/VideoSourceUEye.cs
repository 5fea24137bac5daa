/*
 * A video source tagged as UEye with its own settings object; each constructor sets Type and
 * creates fresh settings, so SettingsUEye starts non-null.
 */
using MelraLin.DomainModel.Video;
using MelraLin.Video.Core;
using System;

namespace MelraLin.Collect.Core.Video
{
    [Serializable]
    public class VideoSourceUEye : VideoSource
    {
        public VideoSourceUEye()
        {
            Type = VideoSourceTypeEnum.UEye;
            SettingsUEye = new VideoSourceSettingsUEye();
        }

        public VideoSourceUEye(VideoSourceIdentifier identifier, String name)
            : base(identifier, name)
        {
            Type = VideoSourceTypeEnum.UEye;
            SettingsUEye = new VideoSourceSettingsUEye();
        }

        public VideoSourceSettingsUEye SettingsUEye { get; set; }
    }
}
