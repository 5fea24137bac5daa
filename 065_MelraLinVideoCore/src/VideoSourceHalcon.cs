/*
 * Serializable video source of the Halcon type; each constructor sets the type and attaches a new
 * Halcon settings object, the second also passing identifier and name to the base.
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
    public class VideoSourceHalcon : VideoSource
    {
        public VideoSourceHalcon()
        {
            Type = VideoSourceTypeEnum.Halcon;
            SettingsHalcon = new VideoSourceSettingsHalcon();
        }

        public VideoSourceHalcon(VideoSourceIdentifier identifier, string name)
            : base(identifier, name)
        {
            Type = VideoSourceTypeEnum.Halcon;
            SettingsHalcon = new VideoSourceSettingsHalcon();
        }

        /// <summary>
        /// The public setter lets a caller swap the settings instance.
        /// </summary>
        public VideoSourceSettingsHalcon SettingsHalcon { get; set; }
    }
}
