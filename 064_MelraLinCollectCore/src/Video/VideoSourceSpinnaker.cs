/*
 * A video source tagged as Spinnaker that carries its own settings object; both constructors set
 * Type and create fresh settings, so SettingsSpinnaker is non-null whichever constructor is used.
 */
using MelraLin.DomainModel.Video;
using MelraLin.Video.Core;
using System;

namespace MelraLin.Collect.Core.Video
{
    [Serializable]
    public class VideoSourceSpinnaker : VideoSource
    {
        public VideoSourceSpinnaker()
        {
            Type = VideoSourceTypeEnum.Spinnaker;
            SettingsSpinnaker = new VideoSourceSettingsSpinnaker();
        }

        public VideoSourceSpinnaker(VideoSourceIdentifier identifier, String name)
            : base(identifier, name)
        {
            Type = VideoSourceTypeEnum.Spinnaker;
            SettingsSpinnaker = new VideoSourceSettingsSpinnaker();
        }

        public VideoSourceSettingsSpinnaker SettingsSpinnaker { get; set; }
    }
}
