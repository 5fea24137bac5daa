/*
 * Serializable video source of the UEye type; each constructor sets the type and attaches a new
 * UEye settings object, the second also handing identifier and name to the base.
 */
#region

using System;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Utils;

#endregion

namespace MelraLin.Video.Core
{
    [Serializable]
    public class VideoSourceUEye : VideoSource
    {
        public VideoSourceUEye()
        {
            Type = VideoSourceTypeEnum.UEye;
            SettingsUEye = new VideoSourceSettingsUEye();
        }

        public VideoSourceUEye(VideoSourceIdentifier identifier, string name)
            : base(identifier, name)
        {
            Type = VideoSourceTypeEnum.UEye;
            SettingsUEye = new VideoSourceSettingsUEye();
        }

        /// <summary>
        /// The public setter lets a caller swap the settings instance.
        /// </summary>
        public VideoSourceSettingsUEye SettingsUEye { get; set; }
    }
}
