/*
 * A video source tagged as Ximea with its own settings object; each constructor sets Type and
 * creates fresh settings, so SettingsXimea starts non-null.
 */
using MelraLin.DomainModel.Video;
using MelraLin.Video.Core;
using System;

namespace MelraLin.Collect.Core.Video
{
    [Serializable]
    public class VideoSourceXimea : VideoSource
    {
        public VideoSourceXimea()
        {
            Type = VideoSourceTypeEnum.Ximea;
            SettingsXimea = new VideoSourceSettingsXimea();
        }

        public VideoSourceXimea(VideoSourceIdentifier identifier, String name)
            : base(identifier, name)
        {
            Type = VideoSourceTypeEnum.Ximea;
            SettingsXimea = new VideoSourceSettingsXimea();
        }

        public VideoSourceSettingsXimea SettingsXimea { get; set; }
    }
}
